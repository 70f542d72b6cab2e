/*
 * Value-carrying process job with fixed type id 0 and description "ExecuteEditDisplayObject"; the
 * edit-display object id lands in MenuObjectID and newValue in Value.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessExecuteEditDisplayObject.
	/// </summary>
	internal class SDKJobProcessExecuteEditDisplayObject : SDKJobProcessBaseValue
	{

		public SDKJobProcessExecuteEditDisplayObject(SDKTYPELIBLib.ISDKDDObjectID EditDisplayObjectID, SDKTYPELIBLib.ISDKDDObjectID paramObjectID, object newValue, ISDKAsyncStatus pAsyncStatus, delAsyncJobExecute Executor):  base(EditDisplayObjectID, paramObjectID, newValue, pAsyncStatus, 0, "ExecuteEditDisplayObject", Executor)
		{
		}

	}
}
