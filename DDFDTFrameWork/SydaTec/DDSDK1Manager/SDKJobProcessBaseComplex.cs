/*
 * Abstract job base that adds a parameter object id to the object id and status object stored by
 * SDKJobProcessBaseSimple; the first object id passes up to that base unchanged.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobProcessBaseComplex.
	/// </summary>
	internal abstract class SDKJobProcessBaseComplex : SDKJobProcessBaseSimple
	{
		private ISDKDDObjectID _ParamObjectID;

		public SDKJobProcessBaseComplex(ISDKDDObjectID menuObjectID, ISDKDDObjectID paramObjectID, ISDKAsyncStatus pAsyncStatus, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(menuObjectID, pAsyncStatus, newJobTypeID, newJobTypeDescription, Executor)
		{
			_ParamObjectID = paramObjectID;
		}

		public ISDKDDObjectID ParamObjectID
		{
			get { return _ParamObjectID; }
		}

	}
}
