/*
 * Simple process job with no parameter object, using type id 0 and description "ExitWAO"; the WAO
 * id is kept as MenuObjectID.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessExitWAO.
	/// </summary>
	internal class SDKJobProcessExitWAO : SDKJobProcessBaseSimple
	{

		public SDKJobProcessExitWAO(SDKTYPELIBLib.ISDKDDObjectID WAOObjectID, ISDKAsyncStatus pAsyncStatus, delAsyncJobExecute Executor):  base(WAOObjectID, pAsyncStatus, 0, "ExitWAO", Executor)
		{
		}

	}
}
