/*
 * Simple process job with no parameter object, using type id 0 and description "StartEditDisplay";
 * the edit-display id is kept as MenuObjectID.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;


	/// <summary>
	/// Summary description for SDKJobProcessStartEditDisplay.
	/// </summary>
	internal class SDKJobProcessStartEditDisplay : SDKJobProcessBaseSimple
	{

		public SDKJobProcessStartEditDisplay(SDKTYPELIBLib.ISDKDDObjectID EditDisplayObjectID, ISDKAsyncStatus pAsyncStatus, delAsyncJobExecute Executor):  base(EditDisplayObjectID, pAsyncStatus, 0, "StartEditDisplay", Executor)
		{
		}

	}
}
