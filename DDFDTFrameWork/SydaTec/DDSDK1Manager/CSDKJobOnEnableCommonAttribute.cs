/*
 * Asynchronous job that carries one read-only flag alongside the type id, description and executor
 * it passes unchanged to clsAsyncJob.
 */
namespace SydaTec.DDSDK1Manager
{
	using ZenbeFen.JobManager;

	/// <summary>
	/// Summary description for CSDKJobOnEnableCommonAttribute.
	/// </summary>
	internal class CSDKJobOnEnableCommonAttribute : clsAsyncJob
	{
		/// <summary>
		/// Set only by the constructor; false unless the creator asks for the observer to be
		/// enabled.
		/// </summary>
		private bool _bRequestToEnableObserver = false;
    public bool RequestToEnableObserver
    {
      get { return _bRequestToEnableObserver;}
    }

    
    public CSDKJobOnEnableCommonAttribute(bool bRequestToEnableObserver, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(newJobTypeID, newJobTypeDescription, Executor)
    {
      _bRequestToEnableObserver = bRequestToEnableObserver;
    }
	}
}
