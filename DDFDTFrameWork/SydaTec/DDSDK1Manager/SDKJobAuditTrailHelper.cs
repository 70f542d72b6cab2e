namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for SDKJobAuditTrailHelper.
	/// </summary>
	internal class SDKJobAuditTrailHelper : clsAsyncJob
  {
    /// <summary>
    /// Holds the name of this job.
    /// </summary>
		private const string _cstrJobName = "SDKJobAuditTrailHelper";

		/// <summary>
		/// Holds the AuditTrail data.
		/// </summary>
		private SDKAuditTrailData _data; 

		/// <summary>
		/// Property: Holds the AuditTrail data.
		/// </summary>
		internal SDKAuditTrailData Data
		{
			get { return _data; }
		}

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="newJobTypeID">The job type id.</param>
		/// <param name="data">Holds the AuditTrail data.</param>
		/// <param name="execute">The job executor.</param>
    internal SDKJobAuditTrailHelper(int newJobTypeID, SDKAuditTrailData data, delAsyncJobExecute execute): base(newJobTypeID, _cstrJobName, execute, false)
    {
      // Data is set only here and has no setter. The job name always comes from the class
      // constant, unlike the observer jobs, which take their description from the caller.
      _data = data;
    }

	}

}
