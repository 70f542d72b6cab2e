/*
 * Asynchronous job holding one status object, set once by the constructor and read back through
 * AsyncStatus; the remaining arguments go unchanged to clsAsyncJob.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobCommServerRequestExclusive.
	/// </summary>
	public class SDKJobCommServerRequestExclusive : clsAsyncJob
	{
		private ISDKAsyncStatus _AsyncStatus;

		public SDKJobCommServerRequestExclusive(ISDKAsyncStatus pAsyncStatus, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(newJobTypeID, newJobTypeDescription, Executor)
		{
			_AsyncStatus = pAsyncStatus;
		}

		
		public ISDKAsyncStatus AsyncStatus
		{
			get { return _AsyncStatus; }
		}
	}
}
