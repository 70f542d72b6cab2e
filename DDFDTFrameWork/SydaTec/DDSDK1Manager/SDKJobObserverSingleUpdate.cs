/*
 * Asynchronous job carrying one update value and the SDKAttrObserver.ModuleInfoType it concerns,
 * both set once in the constructor. The class, its ModuleInfo property and its constructor are
 * internal, so only this assembly can create it or read the module.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;

	/// <summary>
	/// Summary description for SDKJobObserverSingleUpdate.
	/// </summary>
	internal class SDKJobObserverSingleUpdate : clsAsyncJob
	{
    private object _objUpdateValue;
    private SDKAttrObserver.ModuleInfoType _ModuleInfo;

    public object UpdateValue
    {
      get { 
        return _objUpdateValue;
      }
    }

    internal SDKAttrObserver.ModuleInfoType ModuleInfo
    {
      get { 
        return _ModuleInfo;
      }
    }

		internal SDKJobObserverSingleUpdate(object objUpdateValue, SDKAttrObserver.ModuleInfoType moduleInfo, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(newJobTypeID, newJobTypeDescription, Executor)
		{
      _ModuleInfo = moduleInfo;
      _objUpdateValue = objUpdateValue;
		}
	}
}
