/*
 * Simple process job with no parameter object, using fixed type id 0 and description "ExitMenu".
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessExitMenu.
	/// </summary>
	internal class SDKJobProcessExitMenu : SDKJobProcessBaseSimple
	{

		public SDKJobProcessExitMenu(SDKTYPELIBLib.ISDKDDObjectID menuObjectID, ISDKAsyncStatus pAsyncStatus, delAsyncJobExecute Executor):  base(menuObjectID, pAsyncStatus, 0, "ExitMenu", Executor)
		{
		}

	}
}
