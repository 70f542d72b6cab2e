/*
 * Value-carrying process job with fixed type id 0 and description "ExecuteMenuObject"; newValue
 * passes through to SDKJobProcessBaseValue unchanged.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessExecuteMenuObject.
	/// </summary>
	internal class SDKJobProcessExecuteMenuObject : SDKJobProcessBaseValue
	{

		public SDKJobProcessExecuteMenuObject(SDKTYPELIBLib.ISDKDDObjectID menuObjectID, SDKTYPELIBLib.ISDKDDObjectID paramObjectID, object newValue, ISDKAsyncStatus pAsyncStatus, delAsyncJobExecute Executor):  base(menuObjectID, paramObjectID, newValue, pAsyncStatus, 0, "ExecuteMenuObject", Executor)
		{
		}

	}
}
