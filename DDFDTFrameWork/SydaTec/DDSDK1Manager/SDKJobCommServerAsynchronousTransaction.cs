/*
 * Asynchronous job that pairs a status object with protocol data. Both are fixed in the
 * constructor and exposed read-only, while type id, description and executor pass straight to
 * clsAsyncJob.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobCommServerAsynchronousTransaction.
	/// </summary>
	internal class SDKJobCommServerAsynchronousTransaction : clsAsyncJob
	{
		private ISDKAsyncStatus _AsyncStatus;
		/// <summary>
		/// Kept as object and returned uncast, so the executor must know its real type.
		/// </summary>
		private object _ProtocolData;

		public SDKJobCommServerAsynchronousTransaction(ISDKAsyncStatus pAsyncStatus, object objProtocolData, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(newJobTypeID, newJobTypeDescription, Executor)
		{
			_AsyncStatus = pAsyncStatus;
			_ProtocolData = objProtocolData;
		}

		
		public ISDKAsyncStatus AsyncStatus
		{
			get { return _AsyncStatus; }
		}
		
		public object ProtocolData
		{
			get { return _ProtocolData; }
		}
	}
}
