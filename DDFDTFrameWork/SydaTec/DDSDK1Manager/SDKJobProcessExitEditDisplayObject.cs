/*
 * Complex process job with fixed type id 0 and description "ExitEditDisplayObject"; the
 * edit-display object id is stored in the base's MenuObjectID slot.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessExitEditDisplayObject.
	/// </summary>
	internal class SDKJobProcessExitEditDisplayObject : SDKJobProcessBaseComplex
	{

		public SDKJobProcessExitEditDisplayObject(SDKTYPELIBLib.ISDKDDObjectID EditDisplayObjectID, SDKTYPELIBLib.ISDKDDObjectID paramObjectID, ISDKAsyncStatus pAsyncStatus, delAsyncJobExecute Executor):  base(EditDisplayObjectID, paramObjectID, pAsyncStatus, 0, "ExitEditDisplayObject", Executor)
		{
		}

	}
}
