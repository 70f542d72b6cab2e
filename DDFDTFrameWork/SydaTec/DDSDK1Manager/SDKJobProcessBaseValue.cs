/*
 * Abstract job base that adds an untyped new value on top of the two object ids and status object
 * from SDKJobProcessBaseComplex; the value is set once and read through Value.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessBaseValue.
	/// </summary>
	internal abstract class SDKJobProcessBaseValue : SDKJobProcessBaseComplex
	{
    private object _Value;

    public object Value 
    {
      get { return _Value; }
    }

		public SDKJobProcessBaseValue(SDKTYPELIBLib.ISDKDDObjectID menuObjectID, SDKTYPELIBLib.ISDKDDObjectID paramObjectID, object newValue, ISDKAsyncStatus pAsyncStatus, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(menuObjectID, paramObjectID, pAsyncStatus, newJobTypeID, newJobTypeDescription, Executor)
		{
      _Value = newValue;
		}
	}
}
