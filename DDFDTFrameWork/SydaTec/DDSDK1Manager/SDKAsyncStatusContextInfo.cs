/*
 * Ties a base status context to an ISDKAsyncStatus object so that both views of one operation stay
 * in step. Base state changes are copied into the SDK status before the base handler runs. When
 * the current state is read, an aborted SDK status turns into FAILED.
 */
using SDKTYPELIBLib;
using ZenbeFen.Communication;

namespace SydaTec.DDSDK1Manager
{
	/// <summary>
	/// Summary description for SDKAsyncStatusContextInfo.
	/// </summary>
	public class SDKAsyncStatusContextInfo : BaseStatusContextInfo
	{
		//-----------------------------------------------
		//Member

		private			ISDKAsyncStatus						_AsyncStatus;
		public	ISDKAsyncStatus								AsyncStatus { get { return _AsyncStatus; } } 

		//-----------------------------------------------

		public SDKAsyncStatusContextInfo (ISDKAsyncStatus pAsyncStatus,uint nRetries) :
			base("","",nRetries)
		{
			// May be null; every use below checks for that, so a context without an SDK status
			// behaves like its base.
			_AsyncStatus = pAsyncStatus;
		}

		//------------------------------------
		//Drittschnittstelle

		public	void							SetAsyncStatus( enumSDKAsyncStatus enNewAsyncStatus )
		{
		}

		//------------------------------------

		protected override void OnStatusChange (enumStatus newStatus )
		{   
			// STARTING, IN_PROCESS and TERMINATED map to PENDING, INPROGRESS and COMPLETED; the
			// other states leave the SDK status as it was.
			switch (newStatus)
			{
				case enumStatus.STARTING:
					if (_AsyncStatus != null) _AsyncStatus.Status = enumSDKAsyncStatus.ASYNCSTATUS_PENDING;
					break;
				case enumStatus.IN_PROCESS:
					if (_AsyncStatus != null) _AsyncStatus.Status = enumSDKAsyncStatus.ASYNCSTATUS_INPROGRESS;
					break;
				case enumStatus.TERMINATED:
					if (_AsyncStatus != null) _AsyncStatus.Status = enumSDKAsyncStatus.ASYNCSTATUS_COMPLETED; 
					break;
				case enumStatus.DONE:
					break;
				case enumStatus.FAILED:
					break;
				case enumStatus.CANCELING:
					break;
				case enumStatus.CANCELED:
					break;
			}

			base.OnStatusChange(newStatus);
		}

		//------------------------------------

		public override		enumStatus			GetCurrentState()
		{
			enumStatus	result = base.GetCurrentState();

			// Aborted overrides whatever the base reports; for example, a base state of IN_PROCESS
			// is returned as FAILED.
			if ( ( _AsyncStatus != null ) && ( _AsyncStatus.Status == enumSDKAsyncStatus.ASYNCSTATUS_ABORTED ) )
			{
				result = enumStatus.FAILED;
			}

			return result;
		}

		//-----------------------------------------------

	}
}
