/*
 * Value-carrying process job with fixed type id 0 and description "ExecuteWAOObject"; the WAO
 * object id lands in MenuObjectID and newValue in Value.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessExecuteWAOObject.
	/// </summary>
	internal class SDKJobProcessExecuteWAOObject : SDKJobProcessBaseValue
	{

		public SDKJobProcessExecuteWAOObject(SDKTYPELIBLib.ISDKDDObjectID WAOObjectID, SDKTYPELIBLib.ISDKDDObjectID paramObjectID, object newValue, ISDKAsyncStatus pAsyncStatus, delAsyncJobExecute Executor):  base(WAOObjectID, paramObjectID, newValue, pAsyncStatus, 0, "ExecuteWAOObject", Executor)
		{
		}

	}
}
