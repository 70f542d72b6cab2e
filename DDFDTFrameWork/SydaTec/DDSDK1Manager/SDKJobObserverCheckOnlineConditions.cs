/*
 * Asynchronous job with no data of its own; type id, description and executor go straight to
 * clsAsyncJob, so only the executor gives it effect.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;

	/// <summary>
	/// Summary description for SDKJobObserverCheckOnlineConditions.
	/// </summary>
	public class SDKJobObserverCheckOnlineConditions : clsAsyncJob
	{
    public SDKJobObserverCheckOnlineConditions(int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(newJobTypeID, newJobTypeDescription, Executor)
    {
    }
	}

}
