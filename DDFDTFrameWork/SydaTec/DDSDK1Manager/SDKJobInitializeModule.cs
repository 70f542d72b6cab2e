/*
 * Asynchronous job that carries a module instance record and a status object to its executor; both
 * are set once in the constructor and exposed read-only.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
  using ZenbeFen.BaseDefinitions;

	/// <summary>
	/// Summary description for SDKJobInitializeModule.
	/// </summary>
	internal class SDKJobInitializeModule : clsAsyncJob
	{
    private SDKModuleInstanceData _ModuleInstanceData;
    /// <summary>
    /// Typed as ICWAsyncStatus from BaseDefinitions, unlike the ISDKAsyncStatus held by the process
    /// and request jobs.
    /// </summary>
    private ICWAsyncStatus        _AsyncStatus;

		public SDKJobInitializeModule(SDKModuleInstanceData moduleInstanceData, ICWAsyncStatus pAsyncStatus, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(newJobTypeID, newJobTypeDescription, Executor)
		{
			_ModuleInstanceData = moduleInstanceData;
			_AsyncStatus        = pAsyncStatus;
		}

		
		public SDKModuleInstanceData ModuleInstanceData
		{
			get { return _ModuleInstanceData; }
		}

    public ICWAsyncStatus AsyncStatus
    {
      get { return _AsyncStatus; }
    }
	}
}
