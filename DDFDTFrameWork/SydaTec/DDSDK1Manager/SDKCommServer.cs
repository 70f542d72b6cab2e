using System;

using CyleNor;
using DeviceDriverAccess;
using SDKTYPELIBLib;
using ZenbeFen.Communication;
using ZenbeFen.JobManager;
using ZenbeFen.Tracer;

namespace SydaTec.DDSDK1Manager
{
	/// <summary>
	/// Communication service of the SDK manager: sends a module's protocol object (e.g. ISDKHProtocol) as a transaction
	/// through the DTM's transaction manager and completes the module's async status with the response.
	/// Requests and responses are handled as jobs on the DTM's job thread.
	/// </summary>
	public class SDKCommServer : ISDKCommServer, ITransactionCallback
	{
		// a failed transaction goes back to the module at once, not repeated by the transaction manager
		private const uint c_nRetries = 0;

		private CWBaseDTM           _DTMModule;
		private ITransactionManager _TransactionManager;
		private delAsyncJobExecute  _JobExecuter;

		internal SDKCommServer( CWBaseDTM DTMModule, IDeviceDriver pDeviceDriver, ITransactionManager pTransactionManager )
		{
			_DTMModule          = DTMModule;
			_TransactionManager = pTransactionManager;
			// One delegate serves both job kinds; ExecuteCall tells them apart by job type.
			_JobExecuter        = new delAsyncJobExecute( ExecuteCall );
		}

		public void AsynchronousTransaction( ISDKAsyncStatus pAsyncStatus, object protocolData )
		{
			// Returns as soon as the job is queued. The module's status is completed later on the
			// job thread, by SendTransaction on failure or by CompleteTransaction.
			_DTMModule.JobManager.QueueJob( 
				new SDKJobCommServerAsynchronousTransaction( pAsyncStatus, protocolData, 0, "CommServerAsynchronousTransaction", _JobExecuter ) );
		}

		public void OnTransactionResponse( BaseTransactionInfo TInfo )
		{
			// The response is queued too, so it is handled on the same job thread as the requests.
			_DTMModule.JobManager.QueueJob( 
				new SDKJobCommServerTransactionResponse( TInfo, 0, "CommServerTransactionResponse", _JobExecuter ) );
		}

		public void OnTransactionBlockStateChange( TransactionBlock TBlock, ZenbeFen.BaseDefinitions.TBLOCK_STATE blockState )
		{
		}

		/// <summary>
		/// Always returns true; a job of any other type is ignored.
		/// </summary>
		private bool ExecuteCall( clsAsyncJob Job, bool bSynchronous )
		{
			if ( Job is SDKJobCommServerAsynchronousTransaction )
			{
				SDKJobCommServerAsynchronousTransaction RequestJob = (SDKJobCommServerAsynchronousTransaction) Job;
				SendTransaction( RequestJob.AsyncStatus, RequestJob.ProtocolData );
			}
			else if ( Job is SDKJobCommServerTransactionResponse )
			{
				CompleteTransaction( ((SDKJobCommServerTransactionResponse) Job).TInfo );
			}
			return true;
		}

		/// <summary>
		/// The transaction keeps its own status (owner: the module's status, worker data: the protocol object), so that the
		/// transaction manager's state changes do not complete the module's status before the response is copied.
		/// </summary>
		private void SendTransaction( ISDKAsyncStatus pAsyncStatus, object protocolData )
		{
			// Stays false if the converter is missing, conversion fails or gives no TInfo, the
			// request is refused, or anything throws. All of these end in the communication error
			// below.
			bool bSent = false;
			try
			{
				BaseTransactionInfo TInfo;
				BaseCommXMLConverter XMLConverter = _TransactionManager.XMLConverter;
				if ( XMLConverter != null && XMLConverter.ConvertSDKTransactionRequest( protocolData, out TInfo ) && TInfo != null )
				{
					SDKAsyncStatus TransactionStatus = new SDKAsyncStatus();
					TransactionStatus.OwnerData  = pAsyncStatus;
					TransactionStatus.WorkerData = protocolData;
					TInfo.ContextInfo = new SDKAsyncStatusContextInfo( TransactionStatus, c_nRetries );
					bSent = _TransactionManager.TransactionRequest( TInfo, this );
				}
			}
			catch ( Exception exc )
			{
				_DTMModule.Tracer.Exception( TRACE_MODULE.TRC_MOD_SDK_HANDLER, exc );
			}

			// Checked after the catch so that an exception also completes the module's status.
			if ( !bSent )
			{
				// The error text is set before the status, so it is already in place when the
				// status change is seen.
				pAsyncStatus.ErrorInformation = "The transaction could not be requested";
				pAsyncStatus.Status = enumSDKAsyncStatus.enumSDKRequestCommunicationError;
			}
		}

		private void CompleteTransaction( BaseTransactionInfo TInfo )
		{
			// Only transactions sent by SendTransaction carry this context; any other response is
			// ignored.
			SDKAsyncStatusContextInfo Context = TInfo.ContextInfo as SDKAsyncStatusContextInfo;
			if ( Context == null )
			{
				return;
			}
			ISDKAsyncStatus pAsyncStatus = (ISDKAsyncStatus) Context.AsyncStatus.OwnerData;

			bool bConverted = false;
			try
			{
				// Fills the protocol object kept as WorkerData. If this throws, for example on a
				// null converter, the module gets a communication error.
				bConverted = _TransactionManager.XMLConverter.ConvertSDKTransactionResponse( TInfo, Context.AsyncStatus.WorkerData );
			}
			catch ( Exception exc )
			{
				_DTMModule.Tracer.Exception( TRACE_MODULE.TRC_MOD_SDK_HANDLER, exc );
			}

			// Conversion and transaction must both succeed. A converted response to a failed
			// transaction still gives "Communication error: " followed by CommError.
			if ( bConverted && TInfo.TransactionSuccessful )
			{
				pAsyncStatus.Status = enumSDKAsyncStatus.enumSDKRequestCompleted;
			}
			else
			{
				pAsyncStatus.ErrorInformation = "Communication error: " + TInfo.CommError;
				pAsyncStatus.Status = enumSDKAsyncStatus.enumSDKRequestCommunicationError;
			}
		}
	}
}
