/*
 * Asynchronous job that carries one BaseTransactionInfo, set once in the constructor and read back
 * as TInfo; type id, description and executor go unchanged to clsAsyncJob.
 */
namespace SydaTec.DDSDK1Manager
{
  using ZenbeFen.JobManager;
  using ZenbeFen.Communication;

	/// <summary>
	/// Summary description for SDKJobCommServerTransactionResponse.
	/// </summary>
	public class SDKJobCommServerTransactionResponse : clsAsyncJob
	{
		private BaseTransactionInfo _TransactionInfo;

		public SDKJobCommServerTransactionResponse(BaseTransactionInfo pTransactionInfo, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(newJobTypeID, newJobTypeDescription, Executor)
		{
			_TransactionInfo = pTransactionInfo;
		}

		
		public BaseTransactionInfo TInfo
		{
			get { return _TransactionInfo; }
		}
	}
}
