/*
 * Complex process job with fixed type id 0 and description "ExitMenuObject"; callers supply only
 * the two object ids, status object and executor.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessExitMenuObject.
	/// </summary>
	internal class SDKJobProcessExitMenuObject : SDKJobProcessBaseComplex
	{

		public SDKJobProcessExitMenuObject(SDKTYPELIBLib.ISDKDDObjectID menuObjectID, SDKTYPELIBLib.ISDKDDObjectID paramObjectID, ISDKAsyncStatus pAsyncStatus, delAsyncJobExecute Executor):  base(menuObjectID, paramObjectID, pAsyncStatus, 0, "ExitMenuObject", Executor)
		{
		}

	}
}
