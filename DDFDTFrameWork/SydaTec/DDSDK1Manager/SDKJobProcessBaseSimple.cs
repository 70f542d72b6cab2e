/*
 * Abstract job base storing an object id and a status object, both set once in the constructor and
 * read-only; type id, description and executor go to clsAsyncJob.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessBaseSimple.
	/// </summary>
	internal abstract class SDKJobProcessBaseSimple : clsAsyncJob
	{
		/// <summary>
		/// Named for menus, but edit-display and WAO jobs store their object ids here as well.
		/// </summary>
		private ISDKDDObjectID _MenuObjectID;
		private ISDKAsyncStatus _AsyncStatus;

		
		public SDKJobProcessBaseSimple(ISDKDDObjectID menuObjectID, ISDKAsyncStatus pAsyncStatus, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(newJobTypeID, newJobTypeDescription, Executor)
		{
			_MenuObjectID = menuObjectID;
			_AsyncStatus = pAsyncStatus;
		}

		
		public ISDKDDObjectID MenuObjectID
		{
			get { return _MenuObjectID; }
		}
		
		public ISDKAsyncStatus AsyncStatus
		{
			get { return _AsyncStatus; }
		}

	}
}
