using System;
using Jigfdt.Fdt100;
using ZenbeFen.Tracer;
using ZenbeFen.BaseDefinitions;


namespace CyleNor
{
    /// <summary>
    /// Implements the FDT Interfaces   <para>
    /// 
    ///  This is an abstract class, that provides a basic
    /// implemenation of a CW Device DTM with communication. The class 
    /// can be used and enhanced by derivation in your own code. Please refer to
    /// the device Template DTMs how to implement this, or see this as example:
    /// <code>
    ///    public partial class TestDD : CWDeviceDTM, IFdtCommunicationEvents
    /// </code>
    /// 
    /// </para>IFdtCommunicationEvents are used inside your code in this way:
    /// <code> 
    ///     #region IFdtCommunicationEvents Member
    ///        /// <summary>
    ///     /// Fired after a <em>ConnectRequest</em>.
    ///     /// </summary>
    ///     /// <param name="invokeId">The invoke id of this request</param>
    ///    /// <param name="response">Return data for <em>ConnectRequest</em>.</param>
    ///     public void OnConnectResponse(string invokeId, string response)
    ///     {
    ///        ((CWBaseCommFDTCommEvents)CommModule).OnConnectResponse(invokeId, response);
    ///    }
    ///
    /// /// <summary>
    /// /// Fired after a <em>TransactionRequest</em>.
    /// /// </summary>
    /// /// <param name="invokeId">The invoke id of this request</param>
    /// /// <param name="response">Transaction result data for caller.</param>
    /// public void OnTransactionResponse(string invokeId, string response)
    /// {
    ///     ((CWBaseCommFDTCommEvents)CommModule).OnTransactionResponse(invokeId, response);
    /// }
    ///
    /// /// <summary>
    /// /// Fired after a <em>DisconnectRequest</em>.
    /// /// </summary>
    /// /// <param name="invokeId">The invoke id of this request</param>
    /// /// <param name="response">Transaction result data for caller.</param>
    /// public void OnDisconnectResponse(string invokeId, string response)
    /// {
    ///     ((CWBaseCommFDTCommEvents)CommModule).OnDisconnectResponse(invokeId, response);
    /// }
    ///
    /// /// <summary>
    /// /// Fired if any other communication object throws an error.
    /// /// </summary>
    /// /// <param name="communicationReference">The identifier of the sender communication object</param>
    /// public void OnAbort(string communicationReference)
    /// {
    ///     ((CWBaseCommFDTCommEvents)CommModule).OnAbort(communicationReference);
    /// }
    /// #endregion
    /// </code>
    /// </summary>
    public abstract class CWDeviceDTM : CWBaseDTM, IFdtCommunicationEvents,IDtmOnlineParameter 
    {


        /// <summary>
        /// Device DTMs report themselves as a single device; the gateway class sets COMMUNICATION
        /// instead. The type is set after the base constructor has run.
        /// </summary>
        public CWDeviceDTM() : base()
		{
			Configuration.DTMType = DTM_TYPE.SINGLE_DEVICE;
			
		}

        #region FDT SetComm Interface
        /// <summary>
        /// Call by Frame application to set pointer to gateway communication interface.
        /// </summary>
        protected override bool HandleIDtm_SetCommunication(IFdtCommunication communication)
        {
          // Starts false so a null interface is refused and any previously stored FdtCommunication
          // stays in place.
          bool ok = false;


          if (communication != null)
            {
                // Store pointer locally
                FdtCommunication = communication;

                // Return success
                ok = true;
            }

        return ok;

          
        }

        protected override bool HandleIDtm_PrepareToReleaseCommunication()

        {
            
            bool ok = base.HandleIDtm_PrepareToReleaseCommunication();
            // The base check runs first, so its refusal stands whatever the transfer state is.
            // Only when the base agrees is release further blocked while an upload or download is
            // active.
            if (ok)

               //check if the upload/download is in progress then don't release communication 
                ok = !Events.IsUpDownloadActive();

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

        #region IDtmOnlineParameter Member

        /// <summary>
        /// Uploads parameters from the device.
        /// </summary>
        /// <param name="invokeId">Will be given back with the response</param>
        /// <param name="parameterPath">Parameters from the upload, formatted in the
        ///                             XML parameter object schema.</param>
        /// <returns>TRUE if the command was accpeted, else FALSE</returns>		
        public bool UploadRequest(string invokeId, string parameterPath)
        {
            // The guards run in this order: no method holds the business object, the state is one
            // of four accepted states, and the dataset lock is acquired. If any guard fails,
            // retVal stays false and no started or cancelled event is sent, but the error message
            // below still goes out.
            Tracer.TraceIn();
            bool retVal = false;
            try
            {
                // Uploads are refused while a method holds the business object lock. The gateway
                // variant has no such check.
                if (!this.BOModule.IsLockedByMethod)
                {
                    if ((CurrentState == FDT_STATE.F_SM_STATE_READY) || (CurrentState == FDT_STATE.F_SM_STATE_READ_ONLY) || 
                        (CurrentState == FDT_STATE.F_SM_STATE_DEVICE_SIMULATED) || (CurrentState == FDT_STATE.F_SM_STATE_DEVICE_CONNECTED))
                    {
                        //Lock the data set if not locked 
                        if (this.LockDataset())
                        {
                            //Inform start of the upload to Frame
                            Events.OnUploadStarted(invokeId);

                            // The inner try turns an exception from the comm module into a plain
                            // false, so the cancelled event and the unlock below still run.
                            try
                            {
                                retVal = CommModule.UploadRequest(invokeId, parameterPath); //deligate to comm module
                            }
                            catch (Exception ex)
                            {
                                Tracer.Exception(TRACE_MODULE.COMM, ex);
                            }

                            // A started event is always followed by a cancelled event when
                            // delegation fails or throws. On success the dataset is still locked
                            // when this method returns.
                            if (!retVal)
                            {
                                //Inform cancel of the upload to Frame
                                Events.OnUploadCancelled(invokeId);
                                //UnLock the data set 
                                UnlockDataset();

                            }
                            
                        }
                       
                    }
                }
            }
            catch (Exception ex)
            {
                // This catches exceptions from the guards, the lock or the event calls. retVal
                // keeps whatever value it had before the throw.
                Tracer.Exception(TRACE_MODULE.COMM, ex);
            }
            Tracer.TraceOut();


            // This is raised for every false result, including guard rejections where the frame
            // never saw a started event.
            if (!retVal)
            {

                Events.OnErrorMessage("Upload could not perform!");
            }

            return retVal;
        }

        /// <summary>
        /// Parameters for download (if not present, only confirm request)
        /// </summary>
        /// <param name="invokeId">Will be given back with the response</param>
        /// <param name="parameterPath">Parameters for the download formatted in the
        ///                             XML parameter object schema.</param>
        /// <returns>TRUE if the command was accpeted, else FALSE</returns>
        public bool DownloadRequest(string invokeId, string parameterPath)
        {
            // The guards, their order and the started/cancelled pairing are the same as in
            // UploadRequest.
            Tracer.TraceIn();
            bool retVal = false;
            try
            {
                if (!this.BOModule.IsLockedByMethod)
                {
                    if ((CurrentState == FDT_STATE.F_SM_STATE_READY) || (CurrentState == FDT_STATE.F_SM_STATE_READ_ONLY) || 
                        (CurrentState == FDT_STATE.F_SM_STATE_DEVICE_SIMULATED) || (CurrentState == FDT_STATE.F_SM_STATE_DEVICE_CONNECTED))
                    {
                        //Lock the data set if not locked 
                        if (this.LockDataset())
                        {

                            Events.OnDownloadStarted(invokeId);

                            // The inner try keeps a throwing comm module from skipping the
                            // cancelled event and the unlock.
                            try
                            {
                                retVal = CommModule.DownloadRequest(invokeId, parameterPath);//deligate to comm module
                            }
                            catch (Exception ex)
                            {
                                Tracer.Exception(TRACE_MODULE.COMM, ex);
                            }

                            // A failed delegation releases the lock taken above. A successful one
                            // leaves the dataset locked after return.
                            if (!retVal)
                            {
                                Events.OnDownloadCancelled(invokeId);
                                UnlockDataset();
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Exception(TRACE_MODULE.COMM, ex);
            }
            Tracer.TraceOut();

            if (!retVal)
            {

                // This is sent for any false result, including a request refused by the guards.
                Events.OnErrorMessage("Download could not perform!");
            }
            return retVal;
        }

        /// <summary>
        /// Cancels a running communication.
        /// </summary>
        /// <param name="invokeId">The invoke id of the request that shell be canceled</param>
        /// <returns>TRUE if the command was accpeted, else FALSE</returns>
        public bool CancelAction(string invokeId)
        {
            // There is no method-lock check here, and the dataset is not unlocked by this method.
            Tracer.TraceIn();
            bool retVal = false;
            try
            {
                if ((CurrentState == FDT_STATE.F_SM_STATE_READY) || (CurrentState == FDT_STATE.F_SM_STATE_READ_ONLY) ||
                        (CurrentState == FDT_STATE.F_SM_STATE_DEVICE_SIMULATED) || (CurrentState == FDT_STATE.F_SM_STATE_DEVICE_CONNECTED))
                {
                    retVal = CommModule.CancelAction(invokeId); //deligate to comm module

                    // Only a cancel that the comm module accepted is reported to the frame.
                    if (retVal)
                    {
                        Events.OnDownloadCancelled(invokeId);


                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Exception(TRACE_MODULE.COMM, ex);
            }
            Tracer.TraceOut();

        

            // A false result raises no error message, unlike upload and download.
            return retVal;
        }

        
      
        #endregion
    }
}
