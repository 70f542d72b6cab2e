/*
 * Simple process job with no parameter object, using fixed type id 0 and description "StartMenu".
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
  using SDKTYPELIBLib;


	/// <summary>
	/// Summary description for SDKJobProcessStartMenu.
	/// </summary>
	internal class SDKJobProcessStartMenu : SDKJobProcessBaseSimple
	{

		public SDKJobProcessStartMenu(SDKTYPELIBLib.ISDKDDObjectID menuObjectID, ISDKAsyncStatus pAsyncStatus, delAsyncJobExecute Executor):  base(menuObjectID, pAsyncStatus, 0, "StartMenu", Executor)
		{
		}

	}
}
