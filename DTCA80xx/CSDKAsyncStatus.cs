/*
 * Tracks the status of one asynchronous transaction for the SDK and reports its end to the owning
 * database. CCmdQueue passes it to AsynchronousTransaction. When the Status setter receives any of
 * five final states, it calls the database's AddTransactionResponse with the linked queue item.
 */
using SDKTYPELIBLib;

namespace DeviceDriver
{
	/// <summary>
	/// Summary description for CSDKAsynStatus.
	/// </summary>
	public class CSDKAsyncStatus : ISDKAsyncStatus
	{
		enumSDKAsyncStatus _enStatus = 
			enumSDKAsyncStatus.enumSDKRequestPending;
		object									_oWorkerData = null;
		object									_oResult = null;
		string									_sErrorInformation = null;

		private CCmdQueueItem					_CmdQueueItem = null;

		public CSDKAsyncStatus(CCmdQueueItem qi)
		{
			_CmdQueueItem = qi;
		}

		public CCmdQueueItem CmdQueueItem
		{
			get
			{
				return _CmdQueueItem;
			}
		}

		/// <summary>
		/// True only for RequestCompleted; errors and aborts also end the transaction but give
		/// false here.
		/// </summary>
		public bool Completed()
		{
			return (_enStatus == enumSDKAsyncStatus.enumSDKRequestCompleted);
		}

		// ISDKAsyncStatus implementation
		public object WorkerData
		{
			get
			{
				return _oWorkerData;
			}
			set
			{
				_oWorkerData = value;
			}
		}

		public object Result
		{
			get
			{
				return _oResult;
			}
			set
			{
				_oResult = value;
			}
		}

		/// <summary>
		/// Always reads as null; any value written is discarded.
		/// </summary>
		public object OwnerData
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public string ErrorInformation
		{
			get
			{
				return _sErrorInformation;
			}
			set
			{
				_sErrorInformation = value;
			}
		}

		public enumSDKAsyncStatus Status
		{
			get
			{
				return _enStatus;
			}
			// A completed, communication-error or aborted status that follows a request-error or
			// device-busy status is not reported again, since the earlier status already reported
			// the item. Other repeats, such as two completed values, are reported each time.
			set
			{
				//
				// check multiple comletion status
				bool   bAlreadyCompleted = ((_enStatus == enumSDKAsyncStatus.enumSDKRequestError) ||
					                        (_enStatus == enumSDKAsyncStatus.enumSDKDevicebusy))
					                      &&
				                          ((value == enumSDKAsyncStatus.enumSDKRequestCompleted)
                                            ||
                                           	 (value == enumSDKAsyncStatus.enumSDKRequestCommunicationError)
											||
											 (value == enumSDKAsyncStatus.enumSDKRequestMethodAborted)
				                            );

				_enStatus = value;

				// finalize transaction task, when these cases are true.
				if (_enStatus == enumSDKAsyncStatus.enumSDKRequestCompleted ||
					_enStatus == enumSDKAsyncStatus.enumSDKRequestCommunicationError ||
					_enStatus == enumSDKAsyncStatus.enumSDKRequestError ||
					_enStatus == enumSDKAsyncStatus.enumSDKDevicebusy ||
					_enStatus == enumSDKAsyncStatus.enumSDKRequestMethodAborted) 
				{
					if (bAlreadyCompleted == false)
					{
					    _CmdQueueItem.DataBase.AddTransactionResponse(
						    _CmdQueueItem);
					}
				} 
			}
		}
	}
}
