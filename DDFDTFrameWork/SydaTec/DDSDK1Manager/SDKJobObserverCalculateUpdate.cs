/*
 * Asynchronous job carrying an update value together with the SDKAttrObserver.ModuleInfoType it
 * belongs to, plus an Initial flag. The shorter constructor leaves Initial false, and the longer
 * one sets it from its last argument.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;

	/// <summary>
	/// Summary description for SDKJobObserverCalculateUpdate.
	/// </summary>
	internal class SDKJobObserverCalculateUpdate : clsAsyncJob
	{
    private object _objUpdateValue;
    private SDKAttrObserver.ModuleInfoType _Module;
    /// <summary>
    /// Stays false unless the second constructor is called with bInitial true.
    /// </summary>
    private bool _bInitial=false;

    public object UpdateValue
    {
      get {
        return _objUpdateValue;
      }
    }

    public SDKAttrObserver.ModuleInfoType Module
    {
      get {
        return _Module;
      }
    }

    public bool Initial
    {
      get{
        return _bInitial;
      }
    }


    public SDKJobObserverCalculateUpdate(SDKAttrObserver.ModuleInfoType pModule, object objUpdateValue, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(newJobTypeID, newJobTypeDescription, Executor)
    {
      _Module = pModule;
      _objUpdateValue = objUpdateValue;
    }
    /// <summary>
    /// Same as the first constructor except that it also records bInitial; module comes before
    /// value here, the reverse of SDKJobObserverSingleUpdate.
    /// </summary>
    public SDKJobObserverCalculateUpdate(SDKAttrObserver.ModuleInfoType pModule, object objUpdateValue, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor, bool bInitial): base(newJobTypeID, newJobTypeDescription, Executor)
    {
      _Module = pModule;
      _objUpdateValue = objUpdateValue;
      _bInitial = bInitial;
    }
	}
}
