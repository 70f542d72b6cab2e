namespace CyleNor
{
	/// <summary>
	/// CWBaseDeviceCommEventProcessing abstract class provides default logic for event handling & event processing on the communication interface
	/// It must be derived to adjust the implementation to device specific needs.
	/// See sample device communication logic for description
	/// </summary>
    public abstract class CWBaseDeviceComm : CWBaseCommFDTCommEvents
	{
		/// <summary>
		/// std constructor
		/// </summary>
		public CWBaseDeviceComm()
		{
			// empty
		}
	}
}
