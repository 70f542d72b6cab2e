/*
 * Complex process job with fixed type id 0 and description "EnterWAOObject"; the WAO object id is
 * stored in the base's MenuObjectID slot.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessEnterWAOObject.
	/// </summary>
	internal class SDKJobProcessEnterWAOObject : SDKJobProcessBaseComplex
	{

		public SDKJobProcessEnterWAOObject(SDKTYPELIBLib.ISDKDDObjectID WAOObjectID, SDKTYPELIBLib.ISDKDDObjectID paramObjectID, ISDKAsyncStatus pAsyncStatus, delAsyncJobExecute Executor):  base(WAOObjectID, paramObjectID, pAsyncStatus, 0, "EnterWAOObject", Executor)
		{
		}

	}
}
