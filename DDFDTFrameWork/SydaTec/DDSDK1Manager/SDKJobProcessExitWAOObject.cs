/*
 * Complex process job with fixed type id 0 and description "ExitWAOObject"; the WAO object id is
 * stored in the base's MenuObjectID slot.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessExitWAOObject.
	/// </summary>
	internal class SDKJobProcessExitWAOObject : SDKJobProcessBaseComplex
	{

		public SDKJobProcessExitWAOObject(SDKTYPELIBLib.ISDKDDObjectID WAOObjectID, SDKTYPELIBLib.ISDKDDObjectID paramObjectID, ISDKAsyncStatus pAsyncStatus, delAsyncJobExecute Executor):  base(WAOObjectID, paramObjectID, pAsyncStatus, 0, "ExitWAOObject", Executor)
		{
		}

	}
}
