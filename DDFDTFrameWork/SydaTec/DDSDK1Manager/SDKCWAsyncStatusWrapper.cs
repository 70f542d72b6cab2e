/*
 * Adapts an SDK ISDKAsyncStatus to ICWAsyncStatus. Result and ErrorInformation pass straight
 * through, and Status is translated between the two enumerations in both directions.
 */
using SDKTYPELIBLib;
using ZenbeFen.BaseDefinitions;

namespace SydaTec.DDSDK1Manager
{
	/// <summary>
	/// Lets the module manager, which reports through ICWAsyncStatus, complete a module's ISDKAsyncStatus.
	/// </summary>
	public class SDKCWAsyncStatusWrapper : ICWAsyncStatus
	{
		/// <summary>
		/// The wrapped status; every member reads or writes it directly, with no copy kept.
		/// </summary>
		private ISDKAsyncStatus _AsyncStatus;

		public SDKCWAsyncStatusWrapper( ISDKAsyncStatus pAsyncStatus )
		{
			_AsyncStatus = pAsyncStatus;
		}

		public object Result
		{
			get { return _AsyncStatus.Result; }
			set { _AsyncStatus.Result = value; }
		}

		public string ErrorInformation
		{
			get { return _AsyncStatus.ErrorInformation; }
			set { _AsyncStatus.ErrorInformation = value; }
		}

		public CWSTATUS Status
		{
			get
			{
				switch ( _AsyncStatus.Status )
				{
					// Both OK and SEMI_OK read as Done; any SDK value not listed, including the
					// error codes, reads as Error.
					case enumSDKAsyncStatus.SDK_ASYNC_OK:
					case enumSDKAsyncStatus.SDK_ASYNC_SEMI_OK:
						return CWSTATUS.Done;
					case enumSDKAsyncStatus.SDK_ASYNC_STATUS_RUNNING:
						return CWSTATUS.Running;
					case enumSDKAsyncStatus.SDK_ASYNC_CANCELED:
						return CWSTATUS.Canceled;
					case enumSDKAsyncStatus.ASYNCSTATUS_PENDING:
						return CWSTATUS.Queued;
					default:
						return CWSTATUS.Error;
				}
			}
			set
			{
				// The mapping is not one-to-one: DoneSynchronous reads back as Done, and
				// BreakByCaller reads back as Canceled.
				switch ( value )
				{
					case CWSTATUS.Done:
					case CWSTATUS.DoneSynchronous:
						_AsyncStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_OK;
						break;
					case CWSTATUS.Running:
						_AsyncStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_RUNNING;
						break;
					case CWSTATUS.Canceled:
					case CWSTATUS.BreakByCaller:
						_AsyncStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_CANCELED;
						break;
					case CWSTATUS.Error:
						_AsyncStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_ERROR;
						break;
					// Any other value, such as Queued, is written as ASYNCSTATUS_PENDING, which
					// reads back as Queued.
					default:
						_AsyncStatus.Status = enumSDKAsyncStatus.ASYNCSTATUS_PENDING;
						break;
				}
			}
		}
	}
}
