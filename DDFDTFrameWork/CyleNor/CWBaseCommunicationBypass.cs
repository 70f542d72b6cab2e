using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication;

namespace CyleNor
{
	/// <summary>
	/// Summary description for CWBaseCommunicationBypass.
	/// </summary>
	public abstract class CWBaseCommunicationBypass  : ITransactionCallback
	{
		/// <summary>
		/// Assigned only in the constructor and exposed without a setter, so a bypass stays bound
		/// to the comm module it was created with.
		/// </summary>
		private CWBaseComm _CommModule;

		#region Runtime
		/// <summary>
		/// Handling of async transaction responses (upload, download)
		/// </summary>
		/// <param name="TInfo"></param>
		public abstract void OnTransactionResponse(BaseTransactionInfo TInfo);

		/// <summary>
		/// Handling of state change of transaction block
		/// </summary>
		/// <param name="TBlock">block being changed</param>
		/// <param name="blockState">new block state</param>
		public abstract void OnTransactionBlockStateChange(TransactionBlock TBlock, TBLOCK_STATE blockState);
		#endregion
		
		#region Properties
		/// <summary>
		/// Returns the associated CWBaseCommunication
		/// </summary>
		public CWBaseComm CommModule
		{
			get
			{
				return _CommModule;
			}
		}
		#endregion
		
		/// <summary>
		/// The argument is stored unchecked; passing null makes CommModule return null.
		/// </summary>
		public CWBaseCommunicationBypass(CWBaseComm baseComm)
		{
			// save the comm module pointer
			_CommModule = baseComm;
		}
	}
}
