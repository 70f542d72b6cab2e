/*
 * Sends transactions to a parent over an IFdtCommunication and matches responses back to them by
 * lower-cased invoke id. OnSendTransaction registers the transaction in _PendingTransactions,
 * converts it to a request, marks its status pending and calls TransactionRequest. A rejected or
 * throwing call undoes that registration and reports the failure to the block callback straight
 * away. OnTransactionResponse removes the pending entry, converts the response and updates the
 * block's counters, then either completes the transaction or, when a status context agrees to
 * retry, queues it again. Consecutive communication errors are counted; the count resets on a
 * clean response or on reaching the connected state, and hitting the limit raises an error message
 * and a disconnect request.
 */
using System;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Tracer;
using ZenbeFen.Configuration;
using ZenbeFen.DefinitionLoader;
using ZenbeFen.Tester;
using ZenbeFen.Calculation;
using ZenbeFen.Communication;
using ZenbeFen.ApplicationDataInterface;
using Jigfdt.Fdt100;

namespace CyleNor
{
	/// <summary>
	/// TransactionManager as DTM
	/// </summary>
	public class CWTransactionManagerFDT : CWTransactionManagerBase, IFdtCommunicationEvents
	{
        private IFdtCommunication _FdtCommunication;
        public IFdtCommunication FdtCommunication
        {
            get
            {
                return _FdtCommunication;
            }
            set
            {
                _FdtCommunication = value;
            }
        }

        /// <summary>
        /// Compared with == in OnTransactionResponse, so the disconnect fires when the consecutive
        /// failure count reaches exactly this value.
        /// </summary>
        protected int _ciMaxNumberOfFailedTransactions = 2;
        private int _iNumberOfFailedTransactions = 0;

        public int NumberOfFailedTransactions
        {
            get
            {
                return _iNumberOfFailedTransactions;
            }
            set
            {
                _iNumberOfFailedTransactions = value;
            }
        }

		#region Constructor / Destructor
		public CWTransactionManagerFDT(IFdtCommunication pFdtCommunication, CWBaseDTM DTMModule)
            : base(DTMModule)
        {
            _FdtCommunication = pFdtCommunication;

            // After a reconnect the failure count starts again from zero.
            DTMModule.Delegates.DelegateStateChanged += new DelegateStateChanged(OnStateChange);
		}

        private void OnStateChange(FDT_STATE oldState, FDT_STATE newState)
        {
            if (newState == FDT_STATE.FDT_STATE_CONNECTED)
            {
                _iNumberOfFailedTransactions = 0;
            }
        }
		#endregion

		protected override bool OnSendTransaction(ZenbeFen.Communication.BaseTransactionInfo TInfo)
		{
            bool bResult = false;

            // CWTransactionManagerFDT.OnSendTransaction
            BaseStatusContextInfo BaseStatusContext = TInfo.ContextInfo as BaseStatusContextInfo;
            
            // Registration and request conversion finish under the lock before the send, so a
            // response that arrives during TransactionRequest can already find its entry.
            lock (_PendingTransactions.SyncRoot)
            {
                DTMModule.ActiveX.TriggerCommunicationIcon();
                // Keys are lower-cased here and in OnTransactionResponse so ids match whatever
                // their case; Hashtable.Add throws if the same id is already pending.
                _PendingTransactions.Add(TInfo.InvokeID.ToLower(), TInfo);

                TInfo.TBlock.SetPendingTransactions++;

                CommModule.XMLConverter.ConvertTransactionRequest(CommModule.CommunicationReference, TInfo);

                if (BaseStatusContext != null)
                {
                    BaseStatusContext.ChangeStatus(enumStatus.PENDING);
                }
            }
            
            if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.TM, TRACE_LEVEL.INFO, "Sending TransactionRequest: " + TInfo.InvokeID.ToLower());
                Tracer.Trace(TRACE_MODULE.TM, TRACE_LEVEL.DUMP, TInfo.FieldbusFrameRequest);
            }
            
            // FDT Protocol: TransactionRequest()
            try
            {
                // An exception from the parent is treated the same as a rejected request.
                bResult = _FdtCommunication.TransactionRequest(TInfo.InvokeID.ToLower(), TInfo.FieldbusFrameRequest);
            }
            catch (Exception ex)
            {
                Tracer.Exception(TRACE_MODULE.EXCEPTION, "Exception in TransactionRequest call to parent DTM", ex);
                bResult = false;
            }

            if(bResult == false)
            {                
                if (Tracer.IsEnabled)
                {
                    Tracer.Trace(TRACE_MODULE.TM, TRACE_LEVEL.INFO, "Transaction request rejected " + TInfo.InvokeID.ToLower());
                }

                // Rollback of the registration: the transaction moves from pending to finished,
                // the callback hears of it with REQUEST_REJECTED, and the block is marked complete
                // once its finished count equals its transaction count.
                lock (_PendingTransactions.SyncRoot)
                {
                    TInfo.TBlock.SetPendingTransactions--;
                    TInfo.TBlock.SetFinishedTransactions++;
                    this.CurrentTransactionBlock.BlockResult = BLOCK_RESULT.FAIL;

                    TInfo.CommError = COMMUNICATION_ERROR.REQUEST_REJECTED;

                    if (BaseStatusContext != null)
                    {
                        BaseStatusContext.ChangeStatus(enumStatus.ERROR);
                    }
                    TInfo.TBlock.Callback.OnTransactionResponse(TInfo);

                    if (TInfo.TBlock.FinishedTransactions == TInfo.TBlock.NumberOfTransactions)
                    {
                        TInfo.TBlock.SetCurrentState = TBLOCK_STATE.COMPLETE;
                        if (Tracer.IsEnabled)
                        {
                            Tracer.Trace(TRACE_MODULE.TBLOCK, TRACE_LEVEL.INFO, "Setting BlockState [Id:" + TInfo.TBlock.InvokeId + "] [NewState:" + TInfo.TBlock.CurrentState + "]");
                        }
                    }

                    _PendingTransactions.Remove(TInfo.InvokeID.ToLower());
                }
            }

			return bResult;
		}

        #region Implementation of IFdtCommunicationEvents
        /// <summary>
        /// Connect and disconnect responses are ignored here.
        /// </summary>
        public void OnConnectResponse(string invokeId, string response)
        {
        }

        public void OnDisconnectResponse(string invokeId, string response)
        {
        }
        #endregion



        /// <summary>
		/// A TransactionResponse has been received from the external communication modul (CWComm32.dll)
		/// It is searched for the related transaction and the DelegateTransactionResponse of the transaction block is called.
		/// The next job is triggered, that is another transaction block is sent.
		/// <seealso cref="CWCommFDT32.CWCommunicationFDT"/>
		/// </summary>
		/// <param name="invokeId">Id of the transaction</param>
		/// <param name="response">Response information in XML format</param>
        #region Implementation of IFdtCommunicationEvents
        public virtual void OnTransactionResponse(string invokeId, string response)
        {      
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
                Tracer.Trace(TRACE_MODULE.TRANSLATION, TRACE_LEVEL.INFO, "TransactionResponse: " + invokeId);
                Tracer.Trace(TRACE_MODULE.TRANSLATION, TRACE_LEVEL.DUMP, response.Trim());
            }
            
            //lower case to make the id unique
            invokeId = invokeId.ToLower();

            BaseTransactionInfo ResponseTInfo = null;
            
            lock (_PendingTransactions.SyncRoot)
            {
                // The lookup and the removal happen under one lock, so each response consumes its
                // entry once. A repeated or unknown id goes to the lost branch.
                if (_PendingTransactions.Contains(invokeId))
                {
                    ResponseTInfo = (BaseTransactionInfo)_PendingTransactions[invokeId];
                    _PendingTransactions.Remove(invokeId);
                }
            }

            if (ResponseTInfo != null)  // transaction found in TransactionManager.PendingTransactions Queue
            {
                // The response is converted into the same info object that was sent, so its block,
                // context and counters carry over.
                CommModule.XMLConverter.ConvertTransactionResponse(response, ref ResponseTInfo);
                
                ResponseTInfo.TBlock.SetPendingTransactions--;
                ResponseTInfo.TBlock.SetFinishedTransactions++;

				BaseStatusContextInfo BaseStatusContext = ResponseTInfo.ContextInfo as BaseStatusContextInfo;
				// The transaction is finished here when it succeeded, has no status context, or
				// StartRetry returns false. Only a failed transaction with a context that accepts
				// a retry goes to the RESENDING branch.
				if (ResponseTInfo.TransactionSuccessful || BaseStatusContext == null || !BaseStatusContext.StartRetry())
				{
					if (BaseStatusContext != null)
					{
						BaseStatusContext.ChangeStatus(ResponseTInfo.TransactionSuccessful ? enumStatus.SUCCEEDED : enumStatus.ERROR);
					}
					ResponseTInfo.TBlock.Callback.OnTransactionResponse(ResponseTInfo);

					if (ResponseTInfo.TBlock.FinishedTransactions == ResponseTInfo.TBlock.NumberOfTransactions)
					{
						ResponseTInfo.TBlock.SetCurrentState = TBLOCK_STATE.COMPLETE;
						if (Tracer.IsEnabled)
						{
							Tracer.Trace(TRACE_MODULE.TBLOCK, TRACE_LEVEL.INFO, "Setting BlockState [Id:" + ResponseTInfo.TBlock.InvokeId + "] [NewState:" + ResponseTInfo.TBlock.CurrentState + "]");
						}
					}

                    // With a limit of 2, the first error in a row gives a count of 1 and the next
                    // job is triggered. A second error in a row gives a count of 2, which reports
                    // the error and requests a disconnect without triggering another job.
                    if (ResponseTInfo.CommError != COMMUNICATION_ERROR.NONE)
					{
                        _iNumberOfFailedTransactions++;

                        if (_iNumberOfFailedTransactions == _ciMaxNumberOfFailedTransactions)
                        {
                            DTMModule.Events.OnErrorMessage(Messages.CommunicationError + ": " + ResponseTInfo.CommError.ToString());

                            CommModule.DisconnectRequest();
                        }
                        else
                        {
                            TriggerNextJob();
                        }
					}
					else
					{
                        _iNumberOfFailedTransactions = 0;
						TriggerNextJob();
					}
				}
				else
				{
					// The pending and finished counters have already been moved, so the
					// transaction is added back to its block. A block that is not the current one
					// is submitted again through TransactionRequest.
					BaseStatusContext.ChangeStatus(enumStatus.RESENDING);
                    ResponseTInfo.TBlock.AddTransaction(ResponseTInfo);
                    if (ResponseTInfo.TBlock != CurrentTransactionBlock)
                    {
                        TransactionRequest(ResponseTInfo.TBlock);
                    }
                    TriggerNextJob();
				}
			}
			else
			// Transaction not found
			{
				//log file information with information that the transaction is lost
				if (Tracer.IsEnabled)
				{
                    // Unknown ids are only logged, and the next job is still triggered so queued
                    // work keeps moving.
                    Tracer.Error(TRACE_MODULE.TRANSLATION, TRACE_LEVEL.INFO, "TransactionInfo lost in CWBaseComm");
                }
                TriggerNextJob();
			}

			Tracer.TraceOut();
        }
        #endregion Implementation of IFdtCommunicationEvents

        /// <summary>
        /// Abort notifications are ignored; pending transactions stay as they are.
        /// </summary>
        public void OnAbort(string communicationReference)
        {

        }
    }
}
