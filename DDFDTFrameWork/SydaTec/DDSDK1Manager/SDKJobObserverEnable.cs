/*
 * Asynchronous job that carries one callback handle, set in the constructor and read through
 * CallbackHandle; the rest goes unchanged to clsAsyncJob.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;

	/// <summary>
	/// Summary description for SDKJobObserverEnable.
	/// </summary>
	public class SDKJobObserverEnable : clsAsyncJob
	{
    private int _hCallback;
    public int CallbackHandle
    {
      get { return _hCallback;}
    }
		public SDKJobObserverEnable(int hCallback, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(newJobTypeID, newJobTypeDescription, Executor)
		{
			_hCallback = hCallback;
		}
	}
}
