/*
 * Complex process job with fixed type id 0 and description "EnterMenuObject"; callers supply only
 * the two object ids, status object and executor.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessEnterMenuObject.
	/// </summary>
	internal class SDKJobProcessEnterMenuObject : SDKJobProcessBaseComplex
	{

		public SDKJobProcessEnterMenuObject(SDKTYPELIBLib.ISDKDDObjectID menuObjectID, SDKTYPELIBLib.ISDKDDObjectID paramObjectID, ISDKAsyncStatus pAsyncStatus, delAsyncJobExecute Executor):  base(menuObjectID, paramObjectID, pAsyncStatus, 0, "EnterMenuObject", Executor)
		{
		}

	}
}
