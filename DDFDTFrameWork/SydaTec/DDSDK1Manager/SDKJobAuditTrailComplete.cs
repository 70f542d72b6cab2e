namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobAuditTrailComplete.
	/// </summary>
	public class SDKJobAuditTrailComplete : clsAsyncJob
  {
    /// <summary>
    /// Holds the name of this job.
    /// </summary>
		private const string _cstrJobName = "SDKJobAuditTrailComplete";

		/// <summary>
		/// Constructor.
		/// </summary>
    internal SDKJobAuditTrailComplete(int newJobTypeID, delAsyncJobExecute execute): base(newJobTypeID, _cstrJobName, execute, false)
    {
    }

	}

}
