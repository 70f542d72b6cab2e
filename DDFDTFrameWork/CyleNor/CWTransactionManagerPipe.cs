/*
 * Transaction manager whose send step never transmits anything and reports every transaction as
 * not sent.
 */
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Tracer;
using ZenbeFen.Communication;
using ZenbeFen.Calculation;
using ZenbeFen.ApplicationDataInterface;
using ZenbeFen.Tester;
using ZenbeFen.DefinitionLoader;
using ZenbeFen.Configuration;
using ZenbeFen.Zip;

namespace CyleNor
{
	/// <summary>
	/// TransactionManager as DTM
	/// </summary>
	public class CWTransactionManagerPipe : CWTransactionManagerBase
	{
		#region Constructor / Destructor
        public CWTransactionManagerPipe(CWBaseDTM DTMModule) : base(DTMModule)
		{
		}		
		#endregion

		/// <summary>
		/// Returns false without touching the transaction or any pending state.
		/// </summary>
		protected override bool OnSendTransaction(ZenbeFen.Communication.BaseTransactionInfo TBaseInfo)
		{
			return false;
		}
	}
}
