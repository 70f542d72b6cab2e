using ZenbeFen.BaseDefinitions;
using Jigfdt.Fdt100;
using ZenbeFen.Tracer;


namespace CyleNor
{
    /// <summary>
    /// Implements the FDT Interfaces   <para>
  /// 
  ///  This is an abstract class, that provides a basic
  /// implemenation of a CW DeviceDTM 
  /// without any further communication definintion. The class 
  /// can be used and enhanced by derivation in your own code. Please refer to
  /// the device Template DTMs how to implement this, or see this as example:
  /// <code>
  ///    public partial class TestDTM : CWDeviceDTMWithoutOnlineDataDTM
  /// </code>
  /// </para>
     /// </summary>
    public abstract class CWDeviceDTMWithoutOnlineDataDTM : CWBaseDTM, IFdtCommunicationEvents
    {
     /// <summary>
     /// The event handlers in this class pass each call on to CommModule cast to
     /// CWBaseCommFDTCommEvents. If CommModule is of another type, the cast throws
     /// InvalidCastException. If it is null, the call throws NullReferenceException.
     /// </summary>
     public CWDeviceDTMWithoutOnlineDataDTM() : base()
		{
            
		}

        #region FDT SetComm Interface
        /// <summary>
        /// Call by Frame application to set pointer to gateway communication interface.
        /// </summary>
        protected override bool HandleIDtm_SetCommunication(IFdtCommunication communication)
        {
          // Starts as failure, so a null interface falls through and reports false.
          bool ok = false;


          // A null interface leaves any earlier FdtCommunication unchanged. A non-null one
          // replaces it, so repeated calls keep only the latest.
          if (communication != null)
            {
                // Store pointer locally
                FdtCommunication = communication;

                // Return success
                ok = true;
            }

        return ok;

          
        }

        #endregion

        #region IFdtCommunicationEvents Member

        /// <summary>
        /// Fired after a <em>ConnectRequest</em>.
        /// </summary>
        /// <param name="invokeId">The invoke id of this request</param>
        /// <param name="response">Return data for <em>ConnectRequest</em>.</param>
        public void OnConnectResponse(string invokeId, string response)
        {
            ((CWBaseCommFDTCommEvents)CommModule).OnConnectResponse(invokeId, response);

        }

        /// <summary>
        /// Fired after a <em>TransactionRequest</em>.
        /// </summary>
        /// <param name="invokeId">The invoke id of this request</param>
        /// <param name="response">Transaction result data for caller.</param>
        public void OnTransactionResponse(string invokeId, string response)
        {
            ((CWBaseCommFDTCommEvents)CommModule).OnTransactionResponse(invokeId, response);
        }

        /// <summary>
        /// Fired after a <em>DisconnectRequest</em>.
        /// </summary>
        /// <param name="invokeId">The invoke id of this request</param>
        /// <param name="response">Transaction result data for caller.</param>
        public void OnDisconnectResponse(string invokeId, string response)
        {
            ((CWBaseCommFDTCommEvents)CommModule).OnDisconnectResponse(invokeId, response);
        }

        /// <summary>
        /// Fired if any other communication object throws an error.
        /// </summary>
        /// <param name="communicationReference">The identifier of the sender communication object</param>
        public void OnAbort(string communicationReference)
        {
            ((CWBaseCommFDTCommEvents)CommModule).OnAbort(communicationReference);
        }
        #endregion


    }
}
