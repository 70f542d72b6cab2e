namespace CyleNor
{
    /// <summary>
    /// CWBaseGatewayCommEventProcessing abstract class provides default logic for event handling & event processing on the communication interface
    /// It must be derived to adjust the implementation to device specific needs.
    /// See sample device communication logic for description
    /// </summary>
    public abstract class CWBaseGatewayComm : CWBaseCommFDTCommEvents
    {
    /// <summary>
    /// std constructor
    /// </summary>
    public CWBaseGatewayComm()
    {
        // empty
    }
    }
}
