/*
 * Complex process job with fixed type id 0 and description "EnterEditDisplayObject"; the
 * edit-display object id is stored in the MenuObjectID slot of the base.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessEnterEditDisplayObject.
	/// </summary>
	internal class SDKJobProcessEnterEditDisplayObject : SDKJobProcessBaseComplex
	{

		public SDKJobProcessEnterEditDisplayObject(SDKTYPELIBLib.ISDKDDObjectID EditDisplayObjectID, SDKTYPELIBLib.ISDKDDObjectID paramObjectID, ISDKAsyncStatus pAsyncStatus, delAsyncJobExecute Executor):  base(EditDisplayObjectID, paramObjectID, pAsyncStatus, 0, "EnterEditDisplayObject", Executor)
		{
		}

	}
}
