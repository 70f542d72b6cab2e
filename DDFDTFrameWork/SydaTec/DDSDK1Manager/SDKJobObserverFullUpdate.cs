/*
 * Asynchronous job that carries one update value as an untyped object, set in the constructor and
 * exposed read-only; no module or attribute is attached.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;

	/// <summary>
	/// Summary description for SDKJobObserverFullUpdate.
	/// </summary>
	public class SDKJobObserverFullUpdate : clsAsyncJob
	{
    private object _objUpdateValue;
    public object UpdateValue
    {
      get { return _objUpdateValue; }
    }
    public SDKJobObserverFullUpdate(object objUpdateValue, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(newJobTypeID, newJobTypeDescription, Executor)
		{
			_objUpdateValue = objUpdateValue;
		}
	}
}
