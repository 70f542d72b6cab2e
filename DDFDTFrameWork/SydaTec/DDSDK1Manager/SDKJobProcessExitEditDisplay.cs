/*
 * Simple process job with no parameter object, using type id 0 and description "ExitEditDisplay";
 * the edit-display id is kept as MenuObjectID.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessExitEditDisplay.
	/// </summary>
	internal class SDKJobProcessExitEditDisplay : SDKJobProcessBaseSimple
	{

		public SDKJobProcessExitEditDisplay(SDKTYPELIBLib.ISDKDDObjectID EditDisplayObjectID, ISDKAsyncStatus pAsyncStatus, delAsyncJobExecute Executor):  base(EditDisplayObjectID, pAsyncStatus, 0, "ExitEditDisplay", Executor)
		{
		}

	}
}
