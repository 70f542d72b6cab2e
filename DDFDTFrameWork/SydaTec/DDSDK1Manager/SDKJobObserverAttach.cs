/*
 * Asynchronous job that hands an observer callback and two integer handles to its executor; all
 * three are set once in the constructor and read through properties.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
  using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobObserverAttach.
	/// </summary>
	public class SDKJobObserverAttach : clsAsyncJob
	{
    private int _hCallback;
    private int _hInternal;
    private ISDKObserverCallback _pCallback;

    public int CallbackHandle
    {
      get { return _hCallback;}
    }
    public int InternalHandle
    {
      get { return _hInternal;}
    }
    public ISDKObserverCallback Callback
    {
      get { return _pCallback;}
    }

		/// <summary>
		/// The argument order differs from the field order: callback first, then callback handle,
		/// then internal handle.
		/// </summary>
		public SDKJobObserverAttach(ISDKObserverCallback pCallback, int hCallback, int hInternal, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(newJobTypeID, newJobTypeDescription, Executor)
		{
      _pCallback  = pCallback;
			_hCallback  = hCallback;
			_hInternal  = hInternal;
		}
	}
}
