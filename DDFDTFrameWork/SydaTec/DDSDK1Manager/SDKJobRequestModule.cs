/*
 * Asynchronous job carrying the id of a requested module and a status object, both fixed by the
 * constructor and read-only; the string is stored as given, with no check for null or empty.
 */
namespace SydaTec.DDSDK1Manager
{
	using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobRequestModule.
	/// </summary>
	internal class SDKJobRequestModule : clsAsyncJob
	{
		private string _strRequestedModuleId;
		private ISDKAsyncStatus _AsyncStatus; 

		public SDKJobRequestModule(string strModuleId, ISDKAsyncStatus pAsyncStatus, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(newJobTypeID, newJobTypeDescription, Executor)
		{
			_strRequestedModuleId = strModuleId;
			_AsyncStatus          = pAsyncStatus;
		}

		
		public string RequestedModuleId
		{
			get { return _strRequestedModuleId; }
		}
		
		public ISDKAsyncStatus AsyncStatus
		{
			get { return _AsyncStatus; }
		}
	}
}
