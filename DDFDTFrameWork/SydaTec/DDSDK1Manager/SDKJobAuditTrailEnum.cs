namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
	using SDKTYPELIBLib;


	/// <summary>
	/// Summary description for SDKJobAuditTrailEnum.
	/// </summary>
	public class SDKJobAuditTrailEnum : clsAsyncJob
  {
    /// <summary>
    /// Holds the name of this job.
    /// </summary>
		private const string _cstrJobName = "SDKJobAuditTrailEnum";

		/// <summary>
		/// Holds the AuditTrail data.
		/// </summary>
		private SDKAuditTrailData _data; 

		/// <summary>
		/// Holds whether the enumeration is a bit enumeration.
		/// </summary>
		private bool _bIsBitEnum;

		/// <summary>
		/// Property: Holds the AuditTrail data.
		/// </summary>
		internal SDKAuditTrailData Data
		{
			get { return _data; }
		}

		/// <summary>
		/// Property: Holds whether the enumeration is a bit enumeration.
		/// </summary>
		internal bool IsBitEnum
		{
			// The executor reads this flag alongside Data; it cannot differ between reads because
			// nothing can assign it after construction.
			get { return _bIsBitEnum; }
		}

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="newJobTypeID">The job type id.</param>
    /// <param name="data">Holds the AuditTrail data.</param>
    /// <param name="bIsBitEnum">Whether the enumeration is a bit enumeration.</param>
    /// <param name="execute">The job executor.</param>
    internal SDKJobAuditTrailEnum(int newJobTypeID, SDKAuditTrailData data, bool bIsBitEnum, delAsyncJobExecute execute): base(newJobTypeID, _cstrJobName, execute, false)
    {
      _data = data;
      // Both values are set only here and neither property has a setter. The job name always comes
      // from the class constant, not from the caller.
      _bIsBitEnum = bIsBitEnum;
    }

	}

}
