/*
 * Simple process job with no parameter object, using type id 0 and description "StartWAO"; the WAO
 * id is kept as MenuObjectID.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessStartWAO.
	/// </summary>
	internal class SDKJobProcessStartWAO : SDKJobProcessBaseSimple
	{

		public SDKJobProcessStartWAO(SDKTYPELIBLib.ISDKDDObjectID WAOObjectID, ISDKAsyncStatus pAsyncStatus, delAsyncJobExecute Executor):  base(WAOObjectID, pAsyncStatus, 0, "StartWAO", Executor)
		{
		}

	}
}
