using System;
using System.Collections;

using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication;
using ZenbeFen.JobManager;
using ZenbeFen.Tracer;

namespace CyleNor
{
	/// <summary>
	/// CWBaseCommEventProcessing abstract class provides default logic for event handling & event processing on the communication interface
	/// It must be derived to adjust the implementation to device or gateway specific needs.
    /// This comm version uses the Jigfdt.Fdt100 FDT 1.2 events.
    /// It may be used with DevicesComm and GatewayComm.
	/// </summary>
    public abstract class CWBaseCommFDTCommEvents : CWBaseComm, Jigfdt.Fdt100.IFdtCommunicationEvents, ITransactionCallback, ITMUpDownload
    {
        private Jigfdt.Fdt100.IFdtCommunication		_FdtCommunication;
        /// <summary>
        /// Keys are lower-case invoke ids. The response events lower-case the id before the job is
        /// queued, so lookups match.
        /// </summary>
        private Hashtable							_PendingConnectRequests;
        private Hashtable							_PendingDisconnectRequests;

        private CWTransactionManagerFDT _TransactionManager;

        private delAsyncJobExecute                  _CommJobExecuter;

        #region Device/Gateway Specific communication, implemented in derived Gateway/Device communication
        /// <summary>
        /// Provides the transactions used to validate the device after connecting
        /// </summary>
        /// <param name="TValidation">queue receiving the validation transactions</param>
        /// <param name="TCallback">callback for the validation transactions</param>
        /// <returns>true if validation transactions are available</returns>
        public abstract bool GetValidationTransactions(ref TransactionQueue TValidation, ref ITransactionCallback TCallback);

        /// <summary>
        /// Provides the transactions used for an upload
        /// </summary>
        /// <param name="strInvokeId"></param>
        /// <param name="TUpload"></param>
        /// <param name="TCallback"></param>
        public abstract void GetUploadTransactions(string strInvokeId, ref TransactionQueue TUpload, ref ITransactionCallback TCallback);

        /// <summary>
        /// Provides the transactions used for a download
        /// </summary>
        /// <param name="strInvokeId"></param>
        /// <param name="TDownload"></param>
        /// <param name="TCallback"></param>
        public abstract void GetDownloadTransactions(string strInvokeId, ref TransactionQueue TDownload, ref ITransactionCallback TCallback);
        #endregion // Device/Gateway Specific communication, implemented in derived Gateway/Device communication

        #region Construction
        public CWBaseCommFDTCommEvents()
        {
            _FdtCommunication = null;
            _PendingConnectRequests = new Hashtable();
            _PendingDisconnectRequests = new Hashtable();

            // Every queued job carries this delegate, and the job manager later runs it through
            // ExecuteCall.
            _CommJobExecuter = new delAsyncJobExecute(ExecuteCall);
        }

        #endregion //Construction

        /// <summary>
        /// If you reimplement this function, have to call this base function
        /// because only this function stores the CWTransactionManager
        /// </summary>
        /// <param name="TransactionManager"></param>
        public virtual void SetTransactionManager(CWTransactionManagerFDT TransactionManager)
        {
            // A manager set after SetCommunication does not receive the parent's communication
            // interface from this class.
            this._TransactionManager = TransactionManager;
        }

        /// <summary>
        /// FDT communication interface of the parent
        /// </summary>
        public Jigfdt.Fdt100.IFdtCommunication FdtCommunication
        {
            get
            {
                return _FdtCommunication;
            }
        }

        #region Initialization
        /// <summary>
        /// Creates the default transaction manager if none was set
        /// </summary>
        protected override void OnInitialized()
        {
            if (_TransactionManager == null)
            {
                // The default manager may be created while _FdtCommunication is still null.
                // SetCommunication passes the interface on later.
                _TransactionManager = new CWTransactionManagerFDT(_FdtCommunication, DTMModule);
            }
            base.OnInitialized();
        }

        /// <summary>
        /// Saves the FDT communication interface and passes it to the transaction manager
        /// </summary>
        /// <param name="fdtCommunication">FDT interface</param>
        internal sealed override void SetCommunication(Jigfdt.Fdt100.IFdtCommunication fdtCommunication)
        {
            _FdtCommunication = fdtCommunication;
            if (_TransactionManager != null)
            {
                _TransactionManager.FdtCommunication = _FdtCommunication;
            }
        }

        internal sealed override void ReleaseComponents()
        {
            // The executer delegate is dropped before the base releases the converter.
            _CommJobExecuter = null;
            base.ReleaseComponents();
        }
        #endregion //Initialization

        #region Code to handle the events from the DTM toolbox and call the perspective HandleIFdtCommunicationEvent_..
        /// <summary>
        /// FDT Version up to 1.2:IFdtCommunicationEvents_FdtConnectResponse
        /// FDT Version starts 1.2: IFdtCommunicationEvents_OnConnectResponse
        /// </summary>
        /// <param name="invokeId"></param>
        /// <param name="response"></param>
        public void OnConnectResponse(string invokeId, string response)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
                Tracer.Trace(TRACE_MODULE.TM_FDT_INTERFACE, TRACE_LEVEL.TL_VERBOSE, response);
            }

            // Lower-cased so it matches the keys of _PendingConnectRequests. The response is
            // handled later, on the job manager, by PerformOnConnectResponse.
            invokeId = invokeId.ToLower();

            ((clsInvokeManager)DTMModule.JobManager).QueueJob(new ZenbeFen.JobManager.FDTJob.clsFDTJobOnConnectResponse(_CommJobExecuter, invokeId, response));

            Tracer.TraceOut();
        }

        /// <summary>
        /// FDT Version up to 1.2:IFdtCommunicationEvents_FdtDisconnectResponse
        /// FDT Version starts 1.2: IFdtCommunicationEvents_OnDisconnectResponse
        /// </summary>
        /// <param name="invokeId"></param>
        /// <param name="response"></param>
        public void OnDisconnectResponse(string invokeId, string response)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
                Tracer.Trace(TRACE_MODULE.TM_FDT_INTERFACE, TRACE_LEVEL.TL_INFO, response);
            }

            // The parent may send a disconnect response without an invoke id. It stays null and is
            // then treated as a disconnect this DTM did not register.
            if (invokeId != null)
            {
                invokeId = invokeId.ToLower();
            }

            ((clsInvokeManager)DTMModule.JobManager).QueueJob(new ZenbeFen.JobManager.FDTJob.clsFDTJobOnDisconnectResponse(_CommJobExecuter, invokeId, response));

            Tracer.TraceOut();
        }
 
        /// <summary>
        /// FDT Version up to 1.2:IFdtCommunicationEvents_FdtTransactionResponse
        /// FDT Version starts 1.2: IFdtTxCommunicationEvents_OnTransactionResponse
        /// </summary>
        /// <param name="invokeId"></param>
        /// <param name="response"></param>
        public void OnTransactionResponse(string invokeId, string response)
        {
            // Transaction responses bypass the job queue and go straight to the transaction
            // manager.
            _TransactionManager.OnTransactionResponse(invokeId, response);
        }

        /// <summary>
        /// Abort of the communication reference by the parent
        /// </summary>
        /// <param name="communicationReference"></param>
        public void OnAbort(string communicationReference)
        {
            Tracer.TraceIn();
            try
            {
                // An abort in a state that is not online is only traced. Processing continues.
                if (DTMModule.CurrentState != FDT_STATE.FDT_STATE_Online &&
                    DTMModule.CurrentState != FDT_STATE.FDT_STATE_OnlineValid && 
                    DTMModule.CurrentState != FDT_STATE.FDT_STATE_OnlineConnecting && 
                    DTMModule.CurrentState != FDT_STATE.FDT_STATE_OnlineDisconnecting)
                {
                    Tracer.Error(TRACE_MODULE.TM_BASE_DEVICE, TRACE_LEVEL.TL_INFO, "Got abort in wrong state " + DTMModule.CurrentState.ToString());
                }
                if (Tracer.IsEnabled)
                {
                    Tracer.Trace(TRACE_MODULE.TM_BASE_DEVICE, TRACE_LEVEL.TL_INFO, "Abort received for CommRef: " + communicationReference);
                }
				// the primitive abort event is just resolved if the DTM will not expect it as a code "communication reference lost"
                if (communicationReference == CommunicationReference)
                {
                    // Only an abort of this DTM's own reference takes it offline. The handler runs
                    // while the reference is still set. Then come, in order: state Connected, the
                    // online-state event, clearing the reference, cancelling any up/download, and
                    // discarding queued transactions.
                    HandleIFdtCommunicationEvent_OnAbort(communicationReference);

                    DTMModule.SetState(FDT_STATE.FDT_STATE_Connected);

                    DTMModule.Events.OnOnlineStateChanged(false); 
                    SetCommunicationReference = "";

                    CancelUpDownload("OnAbort is called");    //If up/downloading is performed, abort online parameterization

    			    //Clear the transaction queue
                    ClearAllJobs(COMMUNICATION_ERROR.COMM_ERROR_None);
                }
                else
                {
                    // For a gateway, an abort of some other reference goes to the handler without
                    // changing this DTM's state.
                    if (DTMModule.Configuration.DTMType == DTM_TYPE.DTM_TYPE_Gateway)
                    {
                        HandleIFdtCommunicationEvent_OnAbort(communicationReference);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.TM_BASE_DEVICE, e);
            }
            Tracer.TraceOut();
        }

        /// <summary>
        /// Abort : when connect is in which state and receive it and which state becomes
        /// </summary>
        /// <param name="response">response of abort</param>
        protected virtual bool HandleIFdtCommunicationEvent_OnAbort(string response)
        {
            return true;
        }

        /// <summary>
        /// Response where nature of connection established
        /// </summary>
        /// <param name="bConnectSuccessful"></param>
        /// <param name="CInfo"></param>
        protected virtual void HandleIFdtCommunicationEvent_OnConnectResponse(bool bConnectSuccessful, ZenbeFen.Communication.BaseCommConnectInfo CInfo)
        {
        }

        /// <summary>
        /// Response where nature of disconnection established		
        /// </summary>
        /// <param name="bSuccess"></param>
        /// <param name="response"></param>
        protected virtual void HandleIFdtCommunicationEvent_OnDisconnectResponse(bool bSuccess, string response)
        {
        }
        #endregion //Code to handle the events from the DTM toolbox and call the perspective HandleIFdtCommunicationEvent_..

        public sealed override Boolean ConnectRequest()
        {
			bool bRet = false;

            // No connect is attempted once release of communication has been signaled. The
            // converter builds the frame from BusAddress.
            if (!DTMModule.ReleaseCommSignaled)
            {
                bRet = ConnectRequest(XMLConverter.ConvertConnectRequest(this.BusAddress));
            }
			return bRet;
        }


        public sealed override Boolean DisconnectRequest()
        {
			bool bRet = true;

			// Without PerformTransactionsOnDisconnect the disconnect is queued at once. Otherwise
			// it is queued only when TriggerNextJob starts no job. If a job was started, nothing
			// is sent now and true is returned.
			if (!Configuration.PerformTransactionsOnDisconnect)	
			{
				bRet = DisconnectRequest(XMLConverter.ConvertDisconnectRequest(CommunicationReference));
			}
			else
			{
                if (!_TransactionManager.TriggerNextJob())
                {
                    bRet = DisconnectRequest(XMLConverter.ConvertDisconnectRequest(CommunicationReference));						
				}
			}
			return bRet;
        }

        #region Transaction
        public sealed override Boolean DisconnectRequest(BaseDisconnectInfo DInfo)
        {
            bool bRet = false;

            // Locks on this, like DisconnectRequest(string).
            lock(this)
            {
                /* We need a TransactionBlock with callback to send a Disconnect via a TransactionBlock. If the Device has more than 1 Transactionpath the BusAdressframe (V2BUSADDRESS) is 
                 * needed in the DTM, because gateways etc. need this information. */
                if (DInfo.TBlock.Callback != null)
                {
                    // Stored before the parent call so a response arriving during the call finds
                    // it. Hashtable.Add throws on a duplicate invoke id. Without a callback
                    // nothing is sent and false is returned.
                    this._PendingDisconnectRequests.Add(DInfo.InvokeID.ToLower(), DInfo);
                    try
                    {
                        bRet = this._FdtCommunication.DisconnectRequest(DInfo.InvokeID.ToLower(), DInfo.FieldbusFrameRequest);
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.TM_BASE_DEVICE, "Exception in DisconnectRequest call to parent DTM", e);
                        bRet = false;
                    }
                }
            }
            return bRet;
        }
        #endregion //Transaction

        #region Communication Interface
        /// <summary>
        /// perform the connect request from the DTM to the driver
        /// </summary>
        /// <param name="FieldbusFrame">
        /// Busaddress frame request
        /// </param>
        /// <returns></returns>
        internal virtual bool ConnectRequest(String FieldbusFrame)
        {
            Tracer.TraceIn();

            bool bRet = false;
   
			//Connect-Request is just valid when device is in C-Offline state
			if ((DTMModule != null)
                && (DTMModule.CurrentState == FDT_STATE.FDT_STATE_Connected)
			    && (!DTMModule.ReleaseCommSignaled)
				&& (!DTMModule.ReleasingComm))
			{
				// A connect is only queued from state Connected and while no release is signaled
				// or running. True means queued, not connected. The invoke id is lower-cased so
				// response lookups match.
				String strInvokeId = Guid.NewGuid().ToString().ToLower();
				BaseCommConnectInfo TransInfo = new BaseCommConnectInfo(FieldbusFrame, strInvokeId);

				//Add Connect Request to jobs queue
                bRet = ((clsInvokeManager)DTMModule.JobManager).QueueJob(new ZenbeFen.JobManager.FDTJob.clsFDTJobConnectRequest(_CommJobExecuter, TransInfo));
			}
			Tracer.TraceOut();

			return bRet;
        }

        public override bool ConnectRequest(BaseCommConnectInfo CInfo)
        {
            bool bRet = false;

            // With a transaction-block callback, the request goes to the parent in any state and
            // the DTM state is not changed. Without one, it is sent only from Connected, and on
            // acceptance the state moves to OnlineConnecting.
            if (DTMModule != null)
            {
                // We need a TransactionBlock with callback to send a connect via a TransactionBlock. Otherwise we would use the 
                // onboard driver connect mechanism (typical FDT 1.2 compliant 1x1) without any additional framing information.
                if ((CInfo.TBlock.Callback != null)&& 
                    (!DTMModule.ReleaseCommSignaled)&&
                    (!DTMModule.ReleasingComm))
                {
                    // Stored before the parent call so a response arriving during the call finds
                    // it. Hashtable.Add throws on a duplicate invoke id, outside the try.
                    _PendingConnectRequests.Add(CInfo.InvokeId.ToLower(), CInfo);

                    if (Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.TM_COMM_INTERFACE, TRACE_LEVEL.TL_INFO, "Sending ConnectRequest: " + CInfo.InvokeId.ToLower());
                        Tracer.Trace(TRACE_MODULE.TM_COMM_INTERFACE, TRACE_LEVEL.TL_VERBOSE, CInfo.FieldbusFrameRequest);
                    }
                    try
                    {
                        bRet = this._FdtCommunication.ConnectRequest((Jigfdt.Fdt100.IFdtCommunicationEvents)DTMModule, CInfo.InvokeId.ToLower(), XMLConverter.ProtocolId, CInfo.FieldbusFrameRequest);
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.TM_BASE_DEVICE, "Exception in ConnectRequest call to parent DTM", e);
                        bRet = false;
                    }
                }
                else if ((DTMModule.CurrentState == FDT_STATE.FDT_STATE_Connected)&&
                    (!this.DTMModule.ReleaseCommSignaled)&&
                    (!this.DTMModule.ReleasingComm))
                {
                        // The state moves to OnlineConnecting only after the parent accepts.
                        // Connect responses are evaluated only in that state.
                        CInfo.CheckDirectResponse = true;

                    _PendingConnectRequests.Add(CInfo.InvokeId.ToLower(), CInfo);

                    if (Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.TM_COMM_INTERFACE, TRACE_LEVEL.TL_INFO, "Sending ConnectRequest: " + CInfo.InvokeId.ToLower());
                        Tracer.Trace(TRACE_MODULE.TM_COMM_INTERFACE, TRACE_LEVEL.TL_VERBOSE, CInfo.FieldbusFrameRequest);
                    }
                    try
                    {
                        bRet = this._FdtCommunication.ConnectRequest((Jigfdt.Fdt100.IFdtCommunicationEvents)DTMModule, CInfo.InvokeId.ToLower(), XMLConverter.ProtocolId, CInfo.FieldbusFrameRequest);
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.TM_BASE_DEVICE, "Exception in ConnectRequest call to parent DTM", e);
                        bRet = false;
                    }
                    if (!bRet)	// if ConnectRequest was not accepted/established anyway, don't wait for a function return and remove entry
                    {
                        if (Tracer.IsEnabled)
                        {
                            Tracer.Trace(TRACE_MODULE.TM_COMM_INTERFACE, TRACE_LEVEL.TL_INFO,
                                "ConnectRequest rejected" + CInfo.InvokeId.ToLower());
                        }
                        // A refused request is removed, so a late response with its id is ignored.
                        _PendingConnectRequests.Remove(CInfo.InvokeId.ToLower());
                    }

                    if ((bRet)&&(CInfo.CheckDirectResponse))
                    {
                        CInfo.CheckDirectResponse = false;
                        DTMModule.SetState(FDT_STATE.FDT_STATE_OnlineConnecting);
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// perform the disconnect request from the DTM to the driver
        /// </summary>
        /// <param name="FieldbusFrame">
        /// busaddress frame request
        /// </param>
        /// <returns></returns>
        internal bool DisconnectRequest(string FieldbusFrame)
        {
            bool bRet = false;
            lock (this)
            {
                // A disconnect is only queued from Online or OnlineValid. The lock serializes it
                // with the other DisconnectRequest.
                if ((DTMModule.CurrentState == FDT_STATE.FDT_STATE_Online) ||
                    (DTMModule.CurrentState == FDT_STATE.FDT_STATE_OnlineValid))
                {
                    String strInvokeId = Guid.NewGuid().ToString().ToLower();
                    BaseDisconnectInfo DInfo = new BaseDisconnectInfo(FieldbusFrame, strInvokeId);

                    //NOTE: this operation may change the DTM state from C-Online to C-OnlineDisconnecting
                    bRet = ((clsInvokeManager)DTMModule.JobManager).QueueJob(new ZenbeFen.JobManager.FDTJob.clsFDTJobDisconnectRequest(_CommJobExecuter, DInfo));
                }
            }
            return bRet;
        }

        /// <summary>
        /// private method which is used for performing Validation one Device
        /// </summary>
        /// <returns>
        /// Return value is Null if the device/devices has not validation buffer
        /// </returns>
        private TransactionBlock PerformValidation()
		{
			Tracer.TraceIn();

			// The callback defaults to this object, and GetValidationTransactions may replace it.
			// Null comes back when the device has no validation transactions, and that null is
			// handed on to the transaction manager.
			ITransactionCallback TCallback = this;
			TransactionQueue TValidation = new TransactionQueue();

            TransactionBlock TBlockValidation = null;

			if (GetValidationTransactions(ref TValidation, ref TCallback))
			{
                TBlockValidation = new TransactionBlock(TValidation, 
											TCallback,
											TRANSACTION_TYPE.TransactionTypeValidation, 
                                            TRANSACTION_PRIORITY.TransactionPriorityLow,
											TBLOCK_ATTRIBUTES.TBLOCK_ATTRIBUTE_None,
											Guid.NewGuid().ToString(),
											"");
			}

			Tracer.TraceOut();
			return TBlockValidation;
		}
		#endregion //Communication Interface

        #region Online Parameter

        protected override bool HandleIDtmOnlineParameter_DownloadRequest(string invokeId, string parameterPath)
        {
            return _TransactionManager.HandleIDtmOnlineParameter_DownloadRequest(invokeId, parameterPath);
        }

        protected override bool HandleIDtmOnlineParameter_UploadRequest(string invokeId, string parameterPath)
        {
            return _TransactionManager.HandleIDtmOnlineParameter_UploadRequest(invokeId, parameterPath);
        }

        protected override bool HandleIDtmOnlineParameter_CancelAction(string invokeId)
        {
            return _TransactionManager.HandleIDtmOnlineParameter_CancelAction(invokeId);
        }
        #endregion

        #region Variables and Properties (Attributes)
        public override ITransactionManager TransactionManager
        {
            get
            {
                return this._TransactionManager;
            }
        }
        #endregion //Variables and Properties (Attributes)

        #region Exceptions and Flags
        private void ClearAllJobs(ZenbeFen.BaseDefinitions.COMMUNICATION_ERROR commError)
        {
            this._TransactionManager.ClearAllJobs(commError);
        }

        private void CancelUpDownload(string strErrorMessage)
        {
            this._TransactionManager.CancelUpDownload(strErrorMessage);
        }
        #endregion //Exceptions and Flags

        #region Methods
        /// <summary>
        /// Handling of transaction responses, may be overridden
        /// </summary>
        public virtual void OnTransactionResponse(BaseTransactionInfo TInfo)
        {
        }

        public virtual void OnTransactionBlockStateChange(TransactionBlock TBlock, TBLOCK_STATE blockState)
        {
        }
        #endregion //Methods

        #region Jobmanager
        /// <summary>
        /// Always returns true. A job of any other type is ignored.
        /// </summary>
        private bool ExecuteCall(clsAsyncJob Job, bool bSynchronous)
        {
            if (Job is ZenbeFen.JobManager.FDTJob.clsFDTJobConnectRequest)
            {
                PerformConnectRequest((Job as ZenbeFen.JobManager.FDTJob.clsFDTJobConnectRequest).ConnectInfo);
            }
            else if (Job is ZenbeFen.JobManager.FDTJob.clsFDTJobDisconnectRequest)
            {
                PerformDisconnectRequest((Job as ZenbeFen.JobManager.FDTJob.clsFDTJobDisconnectRequest).DisconnectInfo);
            }
            else if (Job is ZenbeFen.JobManager.FDTJob.clsFDTJobOnConnectResponse)
            {
                ZenbeFen.JobManager.FDTJob.clsFDTJobOnConnectResponse ConnectResponseJob = Job as ZenbeFen.JobManager.FDTJob.clsFDTJobOnConnectResponse;
                PerformOnConnectResponse(ConnectResponseJob.InvokeId, ConnectResponseJob.Response);
            }
            else if (Job is ZenbeFen.JobManager.FDTJob.clsFDTJobOnDisconnectResponse)
            {
                ZenbeFen.JobManager.FDTJob.clsFDTJobOnDisconnectResponse DisconnectResponseJob = Job as ZenbeFen.JobManager.FDTJob.clsFDTJobOnDisconnectResponse;
                PerformOnDisconnectResponse(DisconnectResponseJob.InvokeId, DisconnectResponseJob.Response);
            }
            return true;
        }

        private void PerformConnectRequest(BaseCommConnectInfo CInfo)
        {
            //can perform a connect request if the device is in correct state
            if ((DTMModule.CurrentState == FDT_STATE.FDT_STATE_Connected)
                && (!DTMModule.ReleaseCommSignaled)
                && (!DTMModule.ReleasingComm))
            {
                // The key is used as given. Invoke ids made by ConnectRequest(string) are already
                // lower-case, so they match the lower-cased response ids.
                _PendingConnectRequests.Add(CInfo.InvokeId, CInfo);

                if (Tracer.IsEnabled)
                {
                    Tracer.Trace(TRACE_MODULE.TM_COMM_INTERFACE, TRACE_LEVEL.TL_INFO, "Sending ConnectRequest: " + CInfo.InvokeId);
                    Tracer.Trace(TRACE_MODULE.TM_COMM_INTERFACE, TRACE_LEVEL.TL_VERBOSE, CInfo.FieldbusFrameRequest);
                }
                //Request connect communication path
                bool bRet = false;
                try
                {
                    bRet = _FdtCommunication.ConnectRequest((Jigfdt.Fdt100.IFdtCommunicationEvents)DTMModule, CInfo.InvokeId, XMLConverter.ProtocolId, CInfo.FieldbusFrameRequest);
                }
                catch (Exception e)
                {
                    Tracer.Exception(TRACE_MODULE.TM_BASE_DEVICE, "Exception in ConnectRequest call to parent DTM", e);
                    bRet = false;
                }
                if (!bRet)	// if ConnectRequest was not accepted/established anyway, don't wait for a function return and remove entry
                {
                    if (Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.TM_COMM_INTERFACE, TRACE_LEVEL.TL_VERBOSE, "ConnectRequest rejected" + CInfo.InvokeId);
                    }
                    // A refused connect also cancels any running up/download, before the pending
                    // entry is removed.
                    CancelUpDownload("connect request is refused");

                    //NOTE: operation may change the DTM state
                    _PendingConnectRequests.Remove(CInfo.InvokeId);
                }

                if ((bRet)&&(CInfo.CheckDirectResponse))
                {
                    CInfo.CheckDirectResponse = false;
                    // OnlineConnecting is set only after the parent accepted the request.
                    DTMModule.SetState(FDT_STATE.FDT_STATE_OnlineConnecting);
                }
            }	// if (CurrentState != Offline)
        }

        /// <summary>
        /// Queued disconnects are not stored in _PendingDisconnectRequests, so their response takes
        /// the DInfo == null path in PerformOnDisconnectResponse. That path is the one that changes
        /// state.
        /// </summary>
        private void PerformDisconnectRequest(BaseDisconnectInfo DInfo)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.TM_COMM_INTERFACE, TRACE_LEVEL.TL_INFO, "Sending DisconnectRequest: " + DInfo.InvokeID);
                Tracer.Trace(TRACE_MODULE.TM_COMM_INTERFACE, TRACE_LEVEL.TL_VERBOSE, DInfo.FieldbusFrameRequest);
            }

            //Disconnect-Request is just valid when device is in Online or OnlineValid state
            if ((DTMModule.CurrentState == FDT_STATE.FDT_STATE_Online) ||
                 (DTMModule.CurrentState == FDT_STATE.FDT_STATE_OnlineValid))
            {
                //Request disconnect 
                bool bRet = false;
                try
                {
                    bRet = _FdtCommunication.DisconnectRequest(DInfo.InvokeID, DInfo.FieldbusFrameRequest);
                }
                catch (Exception e)
                {
                    Tracer.Exception(TRACE_MODULE.TM_BASE_DEVICE, "Exception in DisconnectRequest call to parent DTM", e);
                    bRet = false;
                }
                if (!bRet)
                {
                    if (Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.TM_COMM_INTERFACE, TRACE_LEVEL.TL_INFO, "ConnectRequest rejected" + DInfo.InvokeID);
                    }
                    // On refusal the state stays Online or OnlineValid.
                    return;
                }

				//Change to device State C-OnlineDisconnecting
                DTMModule.SetState(FDT_STATE.FDT_STATE_OnlineDisconnecting);
            }	// if Perform a disconnect
        }

        private void PerformOnConnectResponse(string strInvokeId, string strConnectResponse)
        {
            // A response for an unknown invoke id is dropped silently. The entry is removed before
            // evaluation, so a second response with the same id is dropped too.
            try
            {
                //Check if an entry of the invokeId exist
                if (_PendingConnectRequests.Contains(strInvokeId))
                {
                    //Get the information about the the previous Connect Request
                    BaseCommConnectInfo CInfo = (BaseCommConnectInfo)_PendingConnectRequests[strInvokeId];

                    //delete the entry from hashtable
                    _PendingConnectRequests.Remove(strInvokeId);

                    //Set the response to the parameter of ConnectInfo
                    CInfo.FieldbusFrameResponse = strConnectResponse;

                    // Execute the transaction, if the TransactionBlock is
                    // there. Otherwise it is spontaneous.

                    //We can handle the response when we are in Connecting state
                    if (DTMModule.CurrentState == FDT_STATE.FDT_STATE_OnlineConnecting)
                    {
                        // Execute transaction, if transaction is there				
                        if ((CInfo.TBlock == null) || (CInfo.TBlock.Callback == null))
                        {
                            //convert the Xml string data into structured data of ConnectInfo
                            bool bConnectSuccessful = XMLConverter.ConvertConnectResponse(CInfo.FieldbusFrameResponse, ref CInfo);

                            // Only requests without a transaction-block callback are evaluated
                            // here. The handler sees the result before the state changes.
                            HandleIFdtCommunicationEvent_OnConnectResponse(bConnectSuccessful, CInfo);

                            if (bConnectSuccessful)
                            {
                                //Set the new communication reference to current communication reference
                                SetCommunicationReference = CInfo.CommRef;

                                 //Change the device state for the validation
                                this.DTMModule.SetState(FDT_STATE.FDT_STATE_OnlineValid);

                                //Perform communication validation
                                if (!DTMModule.ReleaseCommSignaled)
                                {
                                    // Validation goes to the transaction manager. If release was
                                    // signaled during connecting, a disconnect is queued instead.
                                    _TransactionManager.TransactionRequest(PerformValidation());
                                }
                                else
                                {
                                    //Transmit the DisconnectRequest
                                    DisconnectRequest();
                                }

                                // Starts the next queued job, for example the validation block
                                // just handed over.
                                _TransactionManager.TriggerNextJob();
                            }
                            else
                            {
                                //connect fail, come back to C-Offline state
                                DTMModule.SetState(FDT_STATE.FDT_STATE_Connected);
                                    // On failure the state is already back to Connected.
                                    // Up/download is cancelled next, then a pending release is
                                    // completed, and last the queued transactions are failed as
                                    // refused.
                                    CancelUpDownload("connect response has some errors");
                                    if (DTMModule.ReleaseCommSignaled)
                                    {
                                        DTMModule.OnPreparedToReleaseCommunication();
                                    }
                                ClearAllJobs(COMMUNICATION_ERROR.COMM_ERROR_ConnectRequestRefused);
                            }
                        }
                    }
                    else
                    {
                        if (Tracer.IsEnabled)
                        {
                            // A response in any other state is only asserted. The entry is already
                            // removed, so the response is lost.
                            Tracer.Assert(false, "Got connect response in state " + DTMModule.CurrentState.ToString());
                        }
                        
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.TM_BASE_DEVICE, e);
            }
        }

        private void PerformOnDisconnectResponse(string strInvokeId, string strDisconnectResponse)
        {
            try
            {
                BaseDisconnectInfo DInfo = null;
                //Check if an entry of the invokeId exist
                if (strInvokeId != null && _PendingDisconnectRequests.Contains(strInvokeId))
                {
                    //Get the disconnect info for current invokeId
                    DInfo = (BaseDisconnectInfo)_PendingDisconnectRequests[strInvokeId];
                    //Remove pending connect request for current invoke id.
                    _PendingDisconnectRequests.Remove(strInvokeId);
                    //Set DISCONNECT Response to its original DInfo
                    DInfo.FieldbusFrameResponse = strDisconnectResponse;
                } 
                // Only responses with no registered entry are evaluated. A registered entry only
                // gets the response text stored, and the DTM state stays as it was.
                if(DInfo ==  null) //This is the case that disconnect call is not performed by the DTM
                {
                    try
                    {
                        // Only asserted. Evaluation continues in any state.
                        if (DTMModule.CurrentState != FDT_STATE.FDT_STATE_OnlineDisconnecting)
                        {
                            Tracer.Assert(false, "Got connect response in state " + DTMModule.CurrentState.ToString());
                        }
                        
                        //convert the Xml string data into structured data of ConnectInfo
                        bool bSuccess = XMLConverter.ConvertDisconnectResponse(strDisconnectResponse, ref DInfo);

                        // DInfo is null here, so the converter receives a null disconnect info.
                        // The handler sees the result before any state change.
                        HandleIFdtCommunicationEvent_OnDisconnectResponse(bSuccess, strDisconnectResponse);

                        if (bSuccess)
                        {
                            // On success, up/download is cancelled and the queued jobs are failed
                            // while the reference is still set. The reference is then cleared, the
                            // state becomes Connected, and a pending release is completed.
                            CancelUpDownload(null); //Abort success operations
                            ClearAllJobs(COMMUNICATION_ERROR.COMM_ERROR_ConnectRequestRefused);

                            //Reset communication session identifier when the disconnect is performed successfully
                            SetCommunicationReference = ""; 

                            //Change to device State C-Offline
                            DTMModule.SetState(FDT_STATE.FDT_STATE_Connected);
                            if (DTMModule.ReleaseCommSignaled)
                            {
                                DTMModule.OnPreparedToReleaseCommunication();
                            }
                        }
                        else
                        {
                            // A failed disconnect returns the state to Online, even when it was
                            // OnlineValid before.
                            DTMModule.SetState(FDT_STATE.FDT_STATE_Online);
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.TM_BASE_DEVICE, e);
                    }
                } // if DInfo == null
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.TM_BASE_DEVICE, e);
            }
        }

        #endregion // Jobmanager private routines
    }
}
