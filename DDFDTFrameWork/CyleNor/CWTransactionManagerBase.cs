using System;

using ZenbeFen.BaseDefinitions;

using ZenbeFen.Communication;

using ZenbeFen.Tracer;

namespace CyleNor
{
	/// <summary>
	/// Implements the basic and generic part of a transaction manger for host based CW-FDTs.
	/// </summary>
	public abstract partial class CWTransactionManagerBase : ITransactionManager
	{

		#region Variables

		/// <summary>
		/// Ids of an upload or download that waits for the connection, "" when none waits. While
		/// either is set, TriggerNextJob does not release the communication.
		/// </summary>
		private string _strDownloadRequestInvokeId = "";
		private string _strUploadRequestInvokeId = "";

		/// <summary>
		/// Was created by the DTM module. Defines the DTM should be implemented.
		/// </summary>
		private CWBaseDTM _DTMModule;
		/// <summary>
		/// Was created by the DTM module. Defines the communication part of the implemented DTM.
		/// </summary>
		private CWBaseComm _CommModule;
		/// <summary>
		/// Is the update and download interface
		/// </summary>
		private ZenbeFen.Communication.ITMUpDownload _TMUpDownload;
		/// <summary>
		/// The tracer interface.
		/// </summary>
		private ZenbeFen.Tracer.CWTracer _Tracer;
		/// <summary>
		/// The default callback
		/// </summary>
		private ZenbeFen.Communication.ITransactionCallback _pDefaultCallback;

		/// <summary>
		/// Contains all pending, waiting and suspended transactions
		/// </summary>
		internal System.Collections.Hashtable _PendingTransactions;
		/// <summary>
		/// Contains all waiting blocks
		/// </summary>
		private System.Collections.Hashtable _htWaitingTransactionBlocks;
		/// <summary>
		/// Queue with the ids of the waiting blocks. A queue for each priority.
		/// </summary>
		private System.Collections.Queue[] _queueWaitingTransactionBlocks;
		/// <summary>
		/// Queue with the ids of the suspended blocks. A queue for each priority.
		/// </summary>
		private System.Collections.Queue[] _queueSuspendedTransactionBlocks;
		/// <summary>
		/// How many transaction blocks with a priority are executed in maximum. 0 for unlimited
		/// </summary>
		private uint[] _PriorityQueueLimit;
		/// <summary>
		/// How many transaction blocks with a priority are already executed
		/// </summary>
		private uint[] _PriorityCounter;

		/// <summary>
		/// The current transaction block which transactions are currently executed
		/// </summary>
		private ZenbeFen.Communication.TransactionBlock _CurrentTransactionBlock;
		/// <summary>
		/// The level of recursion of <see cref="PerformNextJob"/>.
		/// </summary>
		private int _PerformNextJobRecursionLevel;
		/// <summary>
		/// The key for the current exclusive transaction block or <see langword="null"/>
		/// </summary>
		private string _strExclusiveKey = null;

		#endregion


		/// <summary>
		/// Creates a new instance of this type.
		/// </summary>
		/// <param name="DTMModule">References the DTM-module.</param>
		public CWTransactionManagerBase(CWBaseDTM DTMModule)
		{
			_DTMModule = DTMModule;
			_CommModule = DTMModule.CommModule;
			_Tracer = DTMModule.Tracer;
			//The IDTM interface is provided by the communication module
			//
			// this type should be able to provide communication
			_pDefaultCallback = _CommModule as ZenbeFen.Communication.ITransactionCallback;
			// Hard cast: a communication module without ITMUpDownload throws InvalidCastException
			// here, while the default callback above may just stay null.
			_TMUpDownload = (ZenbeFen.Communication.ITMUpDownload)_CommModule;
			//
			// CW-FDT internal transaction (blocks) initialisation
			_PendingTransactions = new System.Collections.Hashtable();
			//
			_queueWaitingTransactionBlocks = new System.Collections.Queue[(int)TRANSACTION_PRIORITY.TPRIO_UNDEFINED];
			_queueSuspendedTransactionBlocks = new System.Collections.Queue[(int)TRANSACTION_PRIORITY.TPRIO_UNDEFINED];
			_PriorityQueueLimit = new uint[(int)TRANSACTION_PRIORITY.TPRIO_UNDEFINED];
			_PriorityCounter = new uint[(int)TRANSACTION_PRIORITY.TPRIO_UNDEFINED];
			for (int i = 0; i < (int)TRANSACTION_PRIORITY.TPRIO_UNDEFINED; i++)
			{
				_queueWaitingTransactionBlocks[i] = new System.Collections.Queue();
				_queueSuspendedTransactionBlocks[i] = new System.Collections.Queue();
				// Default of 3 blocks in a row per priority; SetPriorityQueueLimit overrides it
				// and 0 lifts it.
				_PriorityQueueLimit[i] = 3;
				_PriorityCounter[i] = 0;
			}
			//
			_htWaitingTransactionBlocks = new System.Collections.Hashtable();
			_CurrentTransactionBlock = null;
			_PerformNextJobRecursionLevel = 0;
		}

		#region C-Helper and access methods
		/// <summary>
		/// This method should be called for each handled parameter of the type IDtmOnlineParameter_UploadRequest in <see cref="CWBaseDTM"/>.
		/// </summary>
		/// <param name="invokeId">Id of the action</param>
		/// <param name="parameterPath">Path of the parameter (not necessary)</param>
		/// <returns></returns>
		internal bool HandleIDtmOnlineParameter_UploadRequest(string invokeId, string parameterPath)
		{
			bool fResult = true;
			// Offline, the id is remembered and a connect is started; it becomes a block after an
			// exclusive block succeeds. While connecting or validating the id is only remembered.
			// Online it is queued at once. Other states return false.
			switch (DTMModule.CurrentState)
			{
				case FDT_STATE.ST_OFFLINE:
					UploadRequestInvokeId = invokeId;
					fResult = CommModule.ConnectRequest();
					// Clearing the id on a failed connect keeps TriggerNextJob from counting it as
					// waiting work.
					if (!fResult)
						UploadRequestInvokeId = "";
					break;

				case FDT_STATE.ST_ONLINE_VALIDATING:
				case FDT_STATE.ST_CONNECTING:
					 UploadRequestInvokeId = invokeId;
					break;

				case FDT_STATE.ST_ONLINE:
					TransactionRequest(PerformUpload(invokeId));
					break;

				default:
					fResult = false;
					break;
			}
			return fResult;
		}

		/// <summary>
		/// This method should be called for each handled parameter of the type IDtmOnlineParameter_DownloadRequest in <see cref="CWBaseDTM"/>.
		/// </summary>
		/// <param name="invokeId">Id of the action</param>
		/// <param name="parameterPath">Path of the parameter (not necessary)</param>
		/// <returns></returns>
		internal bool HandleIDtmOnlineParameter_DownloadRequest(string invokeId, string parameterPath)
		{
			bool fResult = true;
			switch (DTMModule.CurrentState)
			{
				case FDT_STATE.ST_OFFLINE:
					// Same handling as the upload request. When both ids are set, the upload is
					// served first in PerformNextJob.
					DownloadRequestInvokeId = invokeId;
					fResult = CommModule.ConnectRequest();
					if (!fResult)
						DownloadRequestInvokeId = "";
					break;

				case FDT_STATE.ST_ONLINE_VALIDATING:
				case FDT_STATE.ST_CONNECTING:
					DownloadRequestInvokeId = invokeId;
					break;

				case FDT_STATE.ST_ONLINE:
					TransactionRequest(PerformDownload(invokeId));
					break;

				default:
					fResult = false;
					break;
			}
			return fResult;
		}


		/// <summary>
		/// This method should be called for each handled parameter of the type IDtmOnlineParameter_CancelAction in <see cref="CWBaseDTM"/>.
		/// </summary>
		/// <param name="invokeId">Id of the action</param>
		internal bool HandleIDtmOnlineParameter_CancelAction(string invokeId)
		{
			bool fResult = false;

			TransactionBlock TLocBlock;
			// The same lock as the queue operations, so a block cannot be taken from the waiting
			// table between the check and the change.
			lock (_PendingTransactions.SyncRoot)
			{
				// #1 is this blockId the current block?
				if (_CurrentTransactionBlock != null &&
					_CurrentTransactionBlock.InvokeId == invokeId)
				{
					// BR_FAILED together with INVALID makes PerformNextJob retire an upload block
					// without a finished event; a download block still reports failure.
					_CurrentTransactionBlock.BlockResult = BLOCK_RESULT.BR_FAILED;
					_CurrentTransactionBlock.SetCurrentState = TBLOCK_STATE.TBLOCK_INVALID;	//set explicitly to avoid immediate GetCurrentState
					((System.Collections.Queue)_CurrentTransactionBlock.Transactions).Clear();
					fResult = true;
				}
				// #2 is the blockId in the waiting queue?
				else if (_htWaitingTransactionBlocks.Contains(invokeId))
				{
					TLocBlock = (TransactionBlock)_htWaitingTransactionBlocks[invokeId];
					TLocBlock.BlockResult = BLOCK_RESULT.BR_FAILED;
					TLocBlock.SetCurrentState = TBLOCK_STATE.TBLOCK_INVALID;	//set explicitly to avoid immediate GetCurrentState
					// The id stays in its priority queue; GetNextTransactionBlock drops it when
					// the table lookup returns null.
					_htWaitingTransactionBlocks.Remove(invokeId);
					fResult = true;
				}

				// A request still waiting for the connection has no block yet, so clearing the id
				// is the whole cancel.
				if (UploadRequestInvokeId == invokeId)
				{
					UploadRequestInvokeId = "";
					fResult = true;
				}
				else if (DownloadRequestInvokeId == invokeId)
				{
					DownloadRequestInvokeId = "";
					fResult = true;
				}
			}
			
			return fResult;
		}
		/// <summary>
		/// Can be called, when a communication error has occured.
		/// </summary>
		/// <param name="strErrorMessage"></param>
		internal void CancelUpDownload(string strErrorMessage)
		{
			// The DTM-user does not expect this (anymore)
			if (UploadRequestInvokeId != "")
			{
				// A null message sends only the finished event. Only one deferred request is ended
				// per call, upload before download.
				if (strErrorMessage != null)
					DTMModule.Events.OnErrorMessage("During upload " + strErrorMessage + " !");
				DTMModule.Events.OnUploadFinished(UploadRequestInvokeId, false);
				UploadRequestInvokeId = "";
			}
			else
				if (DownloadRequestInvokeId != "")
				{
					if (strErrorMessage != null)
						DTMModule.Events.OnErrorMessage("During download " + strErrorMessage + " !");
					DTMModule.Events.OnDownloadFinished(DownloadRequestInvokeId, false);
					DownloadRequestInvokeId = "";
				}
		}
		/// <summary>
		/// Returns a new transaction block for uploading
		/// </summary>
		/// <param name="invokeId"></param>
		private TransactionBlock PerformUpload(string invokeId)
		{
			Tracer.TraceIn();
			// Passed by reference so the provider can replace both the queue and the default
			// callback.
			ITransactionCallback TLocCallback = _pDefaultCallback;
			TransactionQueue TLocQueue = new TransactionQueue();

			_TMUpDownload.GetUploadTransactions(invokeId, ref TLocQueue, ref TLocCallback);
			TransactionBlock TLocBlock = null; 
			// No transactions gives null, which TransactionRequest rejects.
			if (TLocQueue.Count > 0) 
			{
				// Highest priority, so it is picked before normal requests.
				TLocBlock = new TransactionBlock(TLocQueue, TLocCallback,
					TRANSACTION_TYPE.TT_UPLOAD, TRANSACTION_PRIORITY.TPRIO_HIGHEST,
					TBLOCK_ATTRIBUTES.TATT_NORMAL, invokeId, "Upload");
			}
			Tracer.TraceOut();
			return TLocBlock;
		}

		/// <summary>
		/// Returns a new transaction block for downloading
		/// </summary>
		/// <param name="invokeId"></param>
		private TransactionBlock PerformDownload(string invokeId)
		{
			Tracer.TraceIn();
			ITransactionCallback TLocCallback = _pDefaultCallback;
			TransactionQueue TLocQueue = new TransactionQueue();
			_TMUpDownload.GetDownloadTransactions(invokeId, ref TLocQueue, ref TLocCallback);
			TransactionBlock TLocBlock = null; 
			if (TLocQueue.Count > 0)
			{
				TLocBlock = new TransactionBlock(TLocQueue, TLocCallback,
					TRANSACTION_TYPE.TT_DOWNLOAD, TRANSACTION_PRIORITY.TPRIO_HIGHEST,
					TBLOCK_ATTRIBUTES.TATT_NORMAL, invokeId, "Download");
			}
			Tracer.TraceOut();
			return TLocBlock;
		}

		/// <summary>
		/// Reserved for future use
		/// </summary>
		/// <param name="TBaseInfo"></param>
		protected void OnReceiveTransaction(BaseTransactionInfo TBaseInfo)
		{
		}

		#endregion


		#region Access members for actions and transactions.

		/// <summary>
		/// The DTM module
		/// </summary>
		protected CWBaseDTM DTMModule
		{
			get
			{
				return _DTMModule;
			}
		}

		/// <summary>
		/// The communication module 
		/// </summary>
		protected CWBaseComm CommModule
		{
			get
			{
				return _CommModule;
			}
		}


		/// <summary>
		/// Access to the device update and download interface
		/// </summary>
		public ITMUpDownload UpDownloadTransactionProvider
		{
			get
			{
				return _TMUpDownload;
			}

			set
			{
				_TMUpDownload = value;
			}
		}

		/// <summary>
		/// Tracer interface
		/// </summary>
		public ZenbeFen.Tracer.CWTracer Tracer
		{
			get
			{
				return _Tracer;
			}
		}


		/// <summary>
		/// Access to the current transaction block, if there is one
		/// </summary>
		internal ZenbeFen.Communication.TransactionBlock CurrentTransactionBlock
		{
			get
			{
				return _CurrentTransactionBlock;
			}
		}


		/// <summary>
		/// Access to the id of the last download request
		/// </summary>
		internal string DownloadRequestInvokeId
		{
			get
			{
				return _strDownloadRequestInvokeId;
			}
			set
			{
				_strDownloadRequestInvokeId = value;
			}
		}


		/// <summary>
		/// Access to the id of the last upload request
		/// </summary>
		internal string UploadRequestInvokeId
		{
			get
			{
				return _strUploadRequestInvokeId;
			}
			set
			{
				_strUploadRequestInvokeId = value;
			}
		}

		#region ITransactionManager Member

		#endregion

		#endregion


		#region Public interface methods, will be implemented in the CW-FDT dll ( COM,.NET )

		#region ITransactionManager Member


		/// <summary>
		/// Is called by communication part of CW-FDT on success of sending.
		/// Here you must access the lower communication part of your device.
		/// </summary>
		/// <param name="TBaseInfo"></param>
		/// <returns></returns>
		protected abstract bool OnSendTransaction(BaseTransactionInfo TBaseInfo);


		/// <summary>
		/// Is called by the DTM because the user wants to send a transaction.
		/// This transaction will be bundled in a new TransactionBlock.
		/// See <see cref="TransactionRequest(TransactionBlock)"/> for more information.
		/// </summary>
		/// <param name="TransInfo"></param>
		/// <returns><see cref="bool"/></returns>
		public bool TransactionRequest(BaseTransactionInfo TransInfo)
		{
			// Each single transaction gets a fresh GUID as invoke id, so it never collides with
			// another waiting block.
			return TransactionRequest(new TransactionQueue(TransInfo),
				_pDefaultCallback, TRANSACTION_PRIORITY.TPRIO_NORMAL, TRANSACTION_TYPE.TT_NORMAL,
				System.Guid.NewGuid().ToString(), null);
		}

		/// <summary>
		/// Is called by the DTM because the user wants to send a transaction.
		/// This transaction will be bundled in a new TransactionBlock.
		/// See <see cref="TransactionRequest(TransactionBlock)"/> for more information.
		/// </summary>
		/// <param name="TransInfo"></param>
		/// <param name="pCallback"></param>
		/// <returns><see cref="bool"/></returns>
		public bool TransactionRequest(BaseTransactionInfo TransInfo, ITransactionCallback pCallback)
		{
			return TransactionRequest(new TransactionQueue(TransInfo),
				pCallback, TRANSACTION_PRIORITY.TPRIO_NORMAL, TRANSACTION_TYPE.TT_NORMAL,
				System.Guid.NewGuid().ToString(), null);
		}

		/// <summary>
		/// Is called by the DTM because the user wants to send a transaction.
		/// This transaction will be bundled in a new TransactionBlock.
		/// See <see cref="TransactionRequest(TransactionBlock)"/> for more information.
		/// </summary>
		/// <param name="TransInfo"></param>
		/// <param name="pCallback"></param>
		/// <param name="nPriority"></param>
		/// <returns><see cref="bool"/></returns>
		public bool TransactionRequest(BaseTransactionInfo TransInfo, 
														ITransactionCallback pCallback, TRANSACTION_PRIORITY nPriority)
		{
			return TransactionRequest(new TransactionQueue(TransInfo),
				pCallback, nPriority, TRANSACTION_TYPE.TT_NORMAL,
				System.Guid.NewGuid().ToString(), null);
		}

		/// <summary>
		/// Is called by the DTM because the user wants to send a transaction.
		/// This transaction will be bundled in a new TransactionBlock.
		/// See <see cref="TransactionRequest(TransactionBlock)"/> for more information.
		/// </summary>
		/// <param name="TInfo"></param>
		/// <param name="nPriority"></param>
		/// <returns><see cref="bool"/></returns>
		public bool TransactionRequest(BaseTransactionInfo TInfo,
												TRANSACTION_PRIORITY nPriority)
		{
			return TransactionRequest(new TransactionQueue(TInfo),
				_pDefaultCallback, nPriority, TRANSACTION_TYPE.TT_NORMAL,
				System.Guid.NewGuid().ToString(), null);
		}

		/// <summary>
		/// Is called by the DTM because the user wants to send a transaction.
		/// This transaction will be bundled in a new transaction block without individual transaction callback.
		/// See <see cref="TransactionRequest(TransactionBlock)"/> for more information.
		/// </summary>
		/// <param name="TInfos"></param>
		/// <param name="type"></param>
		/// <param name="invokeId"></param>
		/// <param name="strProgressLabel"></param>
		/// <returns><see cref="bool"/></returns>
		public bool TransactionRequest(TransactionQueue TInfos, TRANSACTION_TYPE type,
												string invokeId, string strProgressLabel)
		{
			return TransactionRequest(TInfos, _pDefaultCallback,
				TRANSACTION_PRIORITY.TPRIO_NORMAL, type, invokeId, strProgressLabel);
		}


		/// <summary>
		/// Is called by the DTM because the user wants to send an action.
		/// This action will be bundled in a new transaction block.
		/// See <see cref="TransactionRequest(TransactionBlock)"/> for more information.
		/// </summary>
		/// <param name="TInfos"></param>
		/// <param name="pCallback"></param>
		/// <param name="nPriority"></param>
		/// <param name="type"></param>
		/// <param name="invokeId"></param>
		/// <param name="strProgressLabel"></param>
		/// <returns><see cref="bool"/></returns>
		public bool TransactionRequest(TransactionQueue TInfos, 
														ITransactionCallback pCallback,
														TRANSACTION_PRIORITY nPriority, TRANSACTION_TYPE type,
														string invokeId, string strProgressLabel)
		{
			// The caller's invoke id becomes the key in the waiting table and must differ from
			// every block still waiting.
			return TransactionRequest(new TransactionBlock(TInfos, pCallback, type, nPriority,
				TBLOCK_ATTRIBUTES.TATT_NORMAL, invokeId, strProgressLabel));
		}

		/// <summary>
		/// Adds a new transaction-block to the list of waiting jobs.
		/// This method causes a ConnectRequest to the communication module (if needed) and it starts the first job immediately, if number of pending jobs is not reached.
		/// </summary>
		/// <param name="TBlock"></param>
		/// <returns>True on success, false on failure.</returns>
		public bool TransactionRequest(TransactionBlock TBlock)
		{
			TransactionRequestErrorCode errorCode;
			return TransactionRequest(TBlock, out errorCode);
		}

		/// <summary>
		/// Adds a new transaction-block to the list of waiting jobs.
		/// This method causes a ConnectRequest to the communication module (if needed) and it starts the first job immediately, if number of pending jobs is not reached.
		/// </summary>
		/// <param name="TBlock"></param>
		/// <param name="errorCode">The error code, receives a detail reason if the method returns <see langword="false"/>.</param>
		/// <returns>True on success, false on failure.</returns>
		public bool TransactionRequest(TransactionBlock TBlock, out TransactionRequestErrorCode errorCode)
		{
			// Preset so that a null block also returns INCORRECT_STATE.
			errorCode = TransactionRequestErrorCode.INCORRECT_STATE;
			bool fResult = !(TBlock == null);
			if (fResult)
				fResult = TransactionRequestAllowed(out errorCode);
			if (fResult)
			{
				// TriggerNextJob runs after this lock is left: PerformNextJob takes lock(this)
				// before this lock, and taking them in the opposite order on two threads could
				// deadlock.
				lock (_PendingTransactions.SyncRoot)
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "Adding new TBlock [Id:"+ TBlock.InvokeId +"]");
					}
					// Hashtable.Add throws ArgumentException if a block with this invoke id is
					// still waiting.
					_htWaitingTransactionBlocks.Add(TBlock.InvokeId, TBlock);
					BaseStatusContextInfo TLocSCI;
					// #1 only needed to continue with the CW-FDT after all transactions have been send
					if (((System.Collections.Queue)TBlock.Transactions).Count > 0)
						TBlock.SetCurrentState = ZenbeFen.BaseDefinitions.TBLOCK_STATE.TBLOCK_READY;
					else
						// in this case we add an empty block - but the user should recognise
						// also when that are not all transactions in state TSTATE_FINISHED.
						TBlock.SetCurrentState = ZenbeFen.BaseDefinitions.TBLOCK_STATE.TBLOCK_FINISHED;
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "Setting BlockState [Id:" + TBlock.InvokeId + "] [NewState:" 
							+ TBlock.CurrentState + "]");
					}
					// #2 we already tell the transactions -
					//    we do not know if we can do something with them
					foreach(BaseTransactionInfo TBaseInfo in (System.Collections.Queue)TBlock.Transactions)
					{
						// PerformNextJob fails every transaction whose status is no longer
						// TSTATE_IN_QUEUE, so this mark is what lets a transaction be sent.
						TLocSCI = TBaseInfo.ContextInfo as BaseStatusContextInfo;
						if (TLocSCI != null)
							TLocSCI.ChangeStatus(enumStatus.TSTATE_IN_QUEUE);
					}
				
					// A failed connect removes the block again, so no block stays in the table
					// without a queue entry.
					if (DTMModule.CurrentState == FDT_STATE.ST_OFFLINE)
						fResult = CommModule.ConnectRequest();
					// #3 make sure that transactions are handled in the right order
					if (fResult)
					{
						// While connecting, only the current block is served, so an exclusive
						// block goes there directly and runs before anything queued; other blocks
						// wait until the state is online.
						if (DTMModule.CurrentState == FDT_STATE.ST_CONNECTING && 
							TBlock.Type == TRANSACTION_TYPE.TT_EXCLUSIVE)
						{
							_CurrentTransactionBlock = TBlock;
							_htWaitingTransactionBlocks.Remove(TBlock.InvokeId);
						}
						else
							_queueWaitingTransactionBlocks[(int)TBlock.Priority].Enqueue(TBlock.InvokeId);
					}
					else
						_htWaitingTransactionBlocks.Remove(TBlock.InvokeId);
				}
				//#4 Start transactions (if communication can do more transactions!!!)
				TriggerNextJob();
			}
			return fResult;
		}

		/// <summary>
		/// Starts the next transaction that is waiting in an allowed queue.
		/// This method must be called from the implemented <see cref="ZenbeFen.Communication.ICommunicationCallback.OnTransactionResponse(BaseTransactionInfo)"/> method 
		/// and you must make sure that this method is called as fast as possible after handling the response, to make sure that no idle intervals are generated.
		/// The method ensures that a <see cref="CommunicationConfiguration.MaxPendingJobs"/> does not exceed.
		/// </summary>
		/// <returns>True, if a next job was generated and started, false on failure. If this method returns false the communication with the device should be stopped.</returns>
		public bool TriggerNextJob()
		{
			bool fResult = false;
			Tracer.TraceIn();
			// Starts at level 0, so the recursion guard in PerformNextJob admits only the
			// outermost call of a chain.
			fResult = PerformNextJob(0);
			// A deferred upload or download counts as work, so the communication is not released
			// while it waits for the connection.
			fResult |= (DownloadRequestInvokeId != "" || UploadRequestInvokeId != "");
			// Nothing is left to do and a release was requested: disconnect now and report true.
			if (!fResult && DTMModule.ReleaseCommSignaled)
			{
				(CommModule as CWBaseCommFDTCommEvents).DisconnectRequest(CommModule.XMLConverter.ConvertDisconnectRequest(CommModule.CommunicationReference)); // INTERNAL APPLICATION AUTOSENTING
				fResult = true;
			}
			Tracer.TraceOut();
			return fResult;
		}

		#endregion

		/// <summary>
		/// Returns whether a transaction request is allowed in the current context.
		/// </summary>
		/// <param name="errorCode">The error code that identifies the requested state or result. The code specifies why the method returns <see langword="true"/> or <see langword="false"/>.</param>
		/// <returns>True if a transaction request is allowed, otherwise false.</returns>
		private bool TransactionRequestAllowed(out TransactionRequestErrorCode errorCode)
		{
			bool fResult = false;
			errorCode = TransactionRequestErrorCode.COMMUNICATION_INVALID;
			// No requests once a release was signalled. Offline is accepted only without direct
			// connect and while not releasing; the block then waits for the ConnectRequest made in
			// TransactionRequest.
			if (DTMModule != null && !DTMModule.ReleaseCommSignaled)
			{
				if (DTMModule.CurrentState == FDT_STATE.ST_ONLINE ||
					DTMModule.CurrentState == FDT_STATE.ST_CONNECTING ||
					DTMModule.CurrentState == FDT_STATE.ST_ONLINE_VALIDATING ||
					( !CommModule.Configuration.DirectConnect && 
					!DTMModule.ReleasingComm && 
					DTMModule.CurrentState == FDT_STATE.ST_OFFLINE ) )
				{
					fResult = true;
					errorCode = TransactionRequestErrorCode.SUCCESS;
				}
				else
					errorCode = TransactionRequestErrorCode.INCORRECT_STATE;
			}
			return fResult;
		}

		/// <summary>
		/// Try to perform a new job.
		/// </summary>
		/// <param name="nLevel">The recursion level. The current recursion level must be passed from a recursion. Must be zero on initial call.</param>
		/// <returns></returns>
		private bool PerformNextJob(int nLevel)
		{
			Tracer.TraceIn();
			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "Entering PerformNextJob [Level:" + nLevel + "]");
			}
			bool fResult = false;
			// control of the maximum pending jobs and update ZombieBlock
			bool fRecursionLimit = true;
			// need to call immediately
			bool fTriggerAgain = false;
			bool fDoUploadHighPriorityTransaction = false;

			BaseTransactionInfo TLocBaseInfo;
			BaseStatusContextInfo TLocSCI;
			RequestExclusiveTransaction TLocREET;
			ReleaseExclusiveTransaction TLocRELET;

			lock (this)
			{
				// or stop it if we have just a zero communication configuration
				if (CommModule.Configuration.MaxPendingJobs > 1 && _PendingTransactions.Count > 0)
				{
					fDoUploadHighPriorityTransaction = false;
				}

				// The outermost call runs with the counter at 0, and each recursion passes nLevel
				// + 1. A call with level 0 made from a callback on the same thread while a chain
				// runs is refused, because lock(this) is re-entrant; the running chain carries on
				// instead.
				if (_PerformNextJobRecursionLevel <= nLevel)
				{
					_PerformNextJobRecursionLevel++;
					try
					{
					lock(_PendingTransactions.SyncRoot)
					{
						// With MaxPendingJobs set to 0, nothing is ever started, since the count
						// is never below 0.
						fRecursionLimit = _PendingTransactions.Count >= CommModule.Configuration.MaxPendingJobs;
					}

					if (!fRecursionLimit)
					{

						TLocBaseInfo = null;
						TLocSCI = null;

						// #1 get the next job

						if (DTMModule.CurrentState == FDT_STATE.ST_ONLINE ||
							DTMModule.CurrentState == FDT_STATE.ST_CONNECTING)
						{
							// lock of transaction manager, since CurrentBlock may set to null
							lock(_PendingTransactions.SyncRoot)
							{
								if (_CurrentTransactionBlock == null)
								{
									if (Tracer.IsEnabled)
									{
										Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "CurrentBlock is NULL -> Searching for new TBlock");
									}
									// here we do not handle the high prio threads except TT_UPLOAD !!!
									if (DTMModule.CurrentState == FDT_STATE.ST_ONLINE)
									{
										_CurrentTransactionBlock = GetNextTransactionBlock(0);
										if (_CurrentTransactionBlock != null)
										{
											if (Tracer.IsEnabled)
											{
												Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "Found new TBlock [Id:" + _CurrentTransactionBlock.InvokeId + "]");
											}
											_CurrentTransactionBlock.SetCurrentState = ZenbeFen.BaseDefinitions.TBLOCK_STATE.TBLOCK_ACTIVE;
											if (Tracer.IsEnabled)
											{
												Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "Setting BlockState [Id:" + _CurrentTransactionBlock.InvokeId + "] [NewState:"
													+ _CurrentTransactionBlock.CurrentState + "]");
											}
										}
									}
								}
								
								if (_CurrentTransactionBlock != null)
								{
									// get transactions from the current block, until we have a valid one
									// or till the queue is empty
									while (((System.Collections.Queue)_CurrentTransactionBlock.Transactions).Count > 0 &&
										TLocBaseInfo == null)
									{
										if (Tracer.IsEnabled)
										{
											Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "JobQueue of TBlock is NOT empty [BlockId:" + _CurrentTransactionBlock.InvokeId + "]");
											Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "Dequeuing next job [BlockId:" + _CurrentTransactionBlock.InvokeId + "]");
										}
										TLocBaseInfo = (BaseTransactionInfo)((System.Collections.Queue)_CurrentTransactionBlock.Transactions).Dequeue();
										TLocSCI = TLocBaseInfo.ContextInfo as BaseStatusContextInfo;
										// Transactions whose status left TSTATE_IN_QUEUE are
										// failed and counted as finished instead of sent. The loop
										// goes on until a sendable one is found or the queue is
										// empty.
										if (TLocSCI != null && TLocSCI.GetCurrentState() != enumStatus.TSTATE_IN_QUEUE)
										{
											TLocSCI.ChangeStatus(enumStatus.TSTATE_FAILED);
											TLocBaseInfo.TBlock.SetFinishedTransactions++;
											// The block finishes once every transaction is
											// counted, even if none was sent.
											if (TLocBaseInfo.TBlock.NumberOfTransactions == TLocBaseInfo.TBlock.FinishedTransactions)
												TLocBaseInfo.TBlock.SetCurrentState = ZenbeFen.BaseDefinitions.TBLOCK_STATE.TBLOCK_FINISHED;
											TLocBaseInfo = null;
										}
										//
										if (_CurrentTransactionBlock.ShowProgress)
											DTMModule.Events.OnProgress(_CurrentTransactionBlock.ProgressLabel, 
												(short)(((_CurrentTransactionBlock.NumberOfTransactions - 
												((System.Collections.Queue)_CurrentTransactionBlock.Transactions).Count)*100)/_CurrentTransactionBlock.NumberOfTransactions), 
												true);
									}
									fResult = (TLocBaseInfo != null);

									// no further job, if
									if (!fResult)
									{
										// block is not an upload block to wait for or block is finished (maybe by failed/cancelled jobs) 
										if ((_CurrentTransactionBlock.Attributes != TBLOCK_ATTRIBUTES.TATT_FULL ||
											_CurrentTransactionBlock.CurrentState == TBLOCK_STATE.TBLOCK_FINISHED))
										{
											if (Tracer.IsEnabled)
											{
												Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "JobQueue of TBlock is empty [BlockId:" + 
													_CurrentTransactionBlock.InvokeId + "] [Type:" + _CurrentTransactionBlock.Type.ToString() + "]");
											}
											// PROCESSED marks a retired block. If it stays
											// current, as an exclusive block without a result
											// does, later calls only trace it as a zombie.
											_CurrentTransactionBlock.SetCurrentState = ZenbeFen.BaseDefinitions.TBLOCK_STATE.TBLOCK_PROCESSED;
											if (Tracer.IsEnabled)
											{
												Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "Setting BlockState [Id:" + _CurrentTransactionBlock.InvokeId + "] [NewState:"
													+ _CurrentTransactionBlock.CurrentState + "]");
											}
											// a new job where no further job is generated
											if (_CurrentTransactionBlock.ShowProgress)
												DTMModule.Events.OnProgress(_CurrentTransactionBlock.ProgressLabel, 100, false);
											switch (_CurrentTransactionBlock.Type)
											{
												case TRANSACTION_TYPE.TT_DOWNLOAD: // current block is downloadblock
													// Results other than succeeded or failed send no
													// event, but the block is still dropped.
													switch (_CurrentTransactionBlock.BlockResult) 
													{
														case BLOCK_RESULT.BR_SUCCEEDED: 
															// #1 we should tell the user the result before we send the new request
															DTMModule.Events.OnDownloadFinished(_CurrentTransactionBlock.InvokeId, true);
															break;

														case BLOCK_RESULT.BR_FAILED:
															// #2 we should tell the user the result
															DTMModule.Events.OnDownloadFinished(_CurrentTransactionBlock.InvokeId, false);
															break;
													}
													_CurrentTransactionBlock = null;
													break;

												case TRANSACTION_TYPE.TT_UPLOAD:  // current block is uploadblock
													switch (_CurrentTransactionBlock.BlockResult) 
													{
														case BLOCK_RESULT.BR_SUCCEEDED: 
															// #1 we should tell the user the result before we send the new request
															DTMModule.Events.OnUploadFinished(_CurrentTransactionBlock.InvokeId, true);
															break;

														case BLOCK_RESULT.BR_FAILED:
															// #2 we should tell the user the result - if not cancelled
															if (_CurrentTransactionBlock.CurrentState != TBLOCK_STATE.TBLOCK_INVALID) /*cancelled*/
																DTMModule.Events.OnUploadFinished(_CurrentTransactionBlock.InvokeId, false);
															break;
													}
													_CurrentTransactionBlock = null;
													break;
			
												case TRANSACTION_TYPE.TT_EXCLUSIVE: // current block is exclusiveblock
													// After a successful exclusive block, the deferred
													// upload or download becomes the current block
													// directly, bypassing the priority queues, upload
													// first. The state is set online further below.
													if (_CurrentTransactionBlock.BlockResult == BLOCK_RESULT.BR_SUCCEEDED)
													{
														fDoUploadHighPriorityTransaction = true;

														if (UploadRequestInvokeId != "")
														{
															// PerformUpload returns null when there are no
															// transactions, which leaves no current block.
															_CurrentTransactionBlock = PerformUpload(UploadRequestInvokeId);
															UploadRequestInvokeId = "";
														}
														else if (DownloadRequestInvokeId != "")
														{
															_CurrentTransactionBlock = PerformDownload(DownloadRequestInvokeId);
															DownloadRequestInvokeId = "";
														}
														else
															_CurrentTransactionBlock = null;
													}
													else if (_CurrentTransactionBlock.BlockResult == BLOCK_RESULT.BR_FAILED)
													{
														// #3 perform a disconnectrequest while we have already pending jobs (dangerous situation !!!)
														_CurrentTransactionBlock = null;
														// The deferred request is reported as failed before
														// the disconnect.
														CancelUpDownload("transaction request fails");
														CommModule.DisconnectRequest();
													}
													break;

												default:
													_CurrentTransactionBlock = null;
													break;
											}
											// check for next step
											fTriggerAgain = true;

										} 
										else if (_CurrentTransactionBlock.CurrentState == TBLOCK_STATE.TBLOCK_PROCESSED)
										{
											if (Tracer.IsEnabled)
											{
												Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "No new Job: CurrentBlock is ZombieBlock [BlockId:" + _CurrentTransactionBlock.InvokeId + "]");
											}
										}
										else
										{
											if (Tracer.IsEnabled)
											{
												Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "No new Job: JobQueue of TBlock is empty but unfinished [BlockId:" + _CurrentTransactionBlock.InvokeId + "]");
											}
										}
									}
								}
							}
							// Set after the lock of the pending transactions is left. The online
							// state is what lets the next level take queued blocks.
							if (fDoUploadHighPriorityTransaction)
							{
								DTMModule.SetState(FDT_STATE.ST_ONLINE);
							}
							// A retired block frees its place, so the next block is looked for at
							// once, one level deeper.
							if (fTriggerAgain)
								fTriggerAgain = PerformNextJob(nLevel+1);

						}
						else
						{
							if (Tracer.IsEnabled)
							{
								Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "No new Job: Not in state Online or OnlineValidating");
							}
						}
						// execute new transaction (sync)
						if (fResult)
						{
							//Control of ExclusiveTransactions (new transaction & new returncodes)
							if (TLocBaseInfo is RequestExclusiveTransaction)
							{
								// Exclusive requests and releases are answered here and never
								// reach the device or the pending transactions.
								if (TLocSCI != null)
									TLocSCI.ChangeStatus(enumStatus.TSTATE_DISPATCHED);
								TLocREET = TLocBaseInfo as RequestExclusiveTransaction;
								// Access goes to the first request only. GetNextTransactionBlock
								// compares this new key with each block's ExclusiveKey and
								// suspends the blocks that lack it.
								if (_strExclusiveKey == null)
								{
									_strExclusiveKey = System.Guid.NewGuid().ToString();
									TLocREET.ExclusiveKey = _strExclusiveKey;
									TLocREET.AccessGained = true;
								}
								else
								{
									TLocREET.AccessGained = false;
								}
								if (TLocSCI != null)
									TLocSCI.ChangeStatus(enumStatus.TSTATE_FINISHED);
								TLocBaseInfo.TBlock.Callback.OnTransactionResponse(TLocBaseInfo);
							}
							else if (TLocBaseInfo is ReleaseExclusiveTransaction)
							{
								if (TLocSCI != null)
									TLocSCI.ChangeStatus(enumStatus.TSTATE_DISPATCHED);
								TLocRELET = TLocBaseInfo as ReleaseExclusiveTransaction;
								// Only a block carrying the current key can release. The suspended
								// blocks are then put back ahead of newer ones.
								if (_strExclusiveKey == TLocRELET.TBlock.ExclusiveKey)
								{
									_strExclusiveKey = null;
									TLocRELET.ReleaseAccepted = true;
									ResumeSuspendedTransactionBlocks();
								}
								else
								{
									TLocRELET.ReleaseAccepted = false;
								}
								if (TLocSCI != null)
									TLocSCI.ChangeStatus(enumStatus.TSTATE_FINISHED);
								TLocBaseInfo.TBlock.Callback.OnTransactionResponse(TLocBaseInfo);
							}
							else
							{
								// The result is not used; fResult already counts the job as
								// started.
								OnSendTransaction(TLocBaseInfo);
							}
							// Fills further places until MaxPendingJobs is reached or no sendable
							// transaction is left.
							PerformNextJob(nLevel+1);
						}
					}
					else
					{
						if (Tracer.IsEnabled)
						{
							Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "No new Job: Max pending jobs reached");
						}
					}
					Tracer.TraceOut();
					}
					finally
					{
						// Decremented in finally, so an exception from a callback or
						// OnSendTransaction does not block all later calls.
						_PerformNextJobRecursionLevel--;
					}
				}
				else
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "No new Job: Max recursion depth");
					}
				}
			}
			return fResult;
		}


		/// <summary>
		/// Tries to remove a transaction-block from the list of waiting jobs.
		/// If this block is already in execution, you have no chance.
		/// </summary>
		/// <param name="invokeId"></param>
		/// <returns><see cref="bool"/></returns>
		public bool TransactionBlockCancel(string invokeId)
		{
			bool fResult = false;
			TransactionBlock TLocBlock;
			lock (_PendingTransactions.SyncRoot)
			{
				if (_htWaitingTransactionBlocks.Contains(invokeId))
				{
					TLocBlock = (TransactionBlock)_htWaitingTransactionBlocks[invokeId];
					// INVALID makes GetNextTransactionBlock drop the id still left in the priority
					// queue.
					TLocBlock.SetCurrentState = TBLOCK_STATE.TBLOCK_INVALID;
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "Setting BlockState [Id:" + TLocBlock.InvokeId + "] [NewState:"
							+ TLocBlock.CurrentState + "]");
					}
					// It makes no sense to remove the transaction from the queue. It have to be removed immediatly by GetNextTransaction
					// when indicated by the TBlock.Current State = INVALID
					_htWaitingTransactionBlocks.Remove(invokeId);
					fResult = true;
				}
				// for synchronity _CurrentTransactionBlock may be null here
				if (_CurrentTransactionBlock != null && _CurrentTransactionBlock.InvokeId == invokeId)
				{
					// The current block keeps its state, so a retired download or upload can still
					// report failure. Transactions already sent stay pending.
					_CurrentTransactionBlock.BlockResult = BLOCK_RESULT.BR_FAILED;
					((System.Collections.Queue)_CurrentTransactionBlock.Transactions).Clear();
					fResult = true;
				}
			}
			return fResult;
		}

		/// <summary>
		/// Sets the maximum number of running blocks per priority.
		/// </summary>
		/// <param name="iPriorityQueueMaximum">The maxima for the priorities{<see cref="TRANSACTION_PRIORITY.TPRIO_HIGHEST"/>..<see cref="TRANSACTION_PRIORITY.TPRIO_LOWEST"/>}; 
		/// 0 for unlimited, on overflow maximum is set to the current number of blocks.</param>
		public void SetPriorityQueueLimit(params uint[] iPriorityQueueMaximum)
		{
			int i = 0;
			foreach (uint uiMaximum in iPriorityQueueMaximum)
			{
				// Values beyond the number of priorities are ignored, priorities without a value
				// keep their limit, and the counters are not reset.
				if (i < (int)TRANSACTION_PRIORITY.TPRIO_UNDEFINED)
				{
					_PriorityQueueLimit[i] = uiMaximum;
					i++;
				}
			}
		}

		/// <summary>
		/// Aborts all pending jobs concerning a specified TransactionBlock, waiting or running
		/// </summary>
		/// <remarks>
		/// This method is used to abort pending transactions and block because a communication error was occured.
		/// </remarks>
		/// <param name="commError"></param>
		/// <param name="invokeId"></param>
		public void ClearInvokeId(COMMUNICATION_ERROR commError, string invokeId)
		{
			// #1 handle all pending jobs
			lock (_PendingTransactions.SyncRoot)
			{
				// #1.1 handle jobs from the currently executed block
				if (_CurrentTransactionBlock != null &&
					_CurrentTransactionBlock.InvokeId == invokeId)
				{
					// Releasing the key held by this block lets the suspended blocks resume at the
					// end.
					if (_strExclusiveKey != null && _CurrentTransactionBlock.ExclusiveKey == _strExclusiveKey)
						_strExclusiveKey = null;
					foreach(System.Collections.DictionaryEntry DE in _PendingTransactions)
					{
						BaseTransactionInfo ABaseInfo = (BaseTransactionInfo)DE.Value;
						// Each response gets the error before its callback. A throwing callback is
						// only traced, so the remaining transactions are still failed.
						CommModule.XMLConverter.ConvertTransactionResponse(ref ABaseInfo, commError);
						ABaseInfo.CommError = commError;
						BaseStatusContextInfo SCI = ABaseInfo.ContextInfo as BaseStatusContextInfo;
						if (SCI != null)
							SCI.ChangeStatus(enumStatus.TSTATE_FAILED);
                    
						try
						{
							// Blocks without a callback are answered through the events of the
							// communication module.
							if (ABaseInfo.TBlock.Callback != null)
								ABaseInfo.TBlock.Callback.OnTransactionResponse(ABaseInfo);
							else // LEGACY SUPPORT for method: public void TransactionRequest(BaseTransactionInfo TInfo)	
								(CommModule as CWBaseCommFDTCommEvents).OnTransactionResponse(ABaseInfo);  // INTERNAL APPLICATION
						}
						catch (Exception E)
						{
							Tracer.Exception(TRACE_MODULE.TM_COMM, "Exception while calling callback for transaction in ClearAllJobs", E);
						}

					}
					// Cleared after the loop, since a Hashtable cannot change while it is
					// enumerated.
					_PendingTransactions.Clear();

					if (_CurrentTransactionBlock != null)
					{
						while (((System.Collections.Queue)_CurrentTransactionBlock.Transactions).Count > 0)
						{
							BaseTransactionInfo TLocBaseInfo = (BaseTransactionInfo)((System.Collections.Queue)_CurrentTransactionBlock.Transactions).Dequeue();
							CommModule.XMLConverter.ConvertTransactionResponse(ref TLocBaseInfo, commError);
							TLocBaseInfo.CommError = commError;
							BaseStatusContextInfo SCI = TLocBaseInfo.ContextInfo as BaseStatusContextInfo;
							if (SCI != null)
								SCI.ChangeStatus(enumStatus.TSTATE_FAILED);
                    
							try
							{
								if (_CurrentTransactionBlock.Callback != null)
									_CurrentTransactionBlock.Callback.OnTransactionResponse(TLocBaseInfo);
								else // LEGACY SUPPORT for method: public void TransactionRequest(BaseTransactionInfo TInfo)	
									(CommModule as CWBaseCommFDTCommEvents).OnTransactionResponse(TLocBaseInfo);  // INTERNAL APPLICATION
							}
							catch (Exception E)
							{
								Tracer.Exception(TRACE_MODULE.TM_COMM, "Exception while calling callback for transaction in ClearAllJobs", E);
							}
						}
						((System.Collections.Queue)_CurrentTransactionBlock.Transactions).Clear();
						_CurrentTransactionBlock.BlockResult = BLOCK_RESULT.BR_FAILED;
						// Cancelled blocks get no finished event.
						if (_CurrentTransactionBlock.CurrentState != TBLOCK_STATE.TBLOCK_INVALID) /*cancelled*/
						{
							switch(_CurrentTransactionBlock.Type)
							{
								case TRANSACTION_TYPE.TT_DOWNLOAD: // current block is downloadblock
									DTMModule.Events.OnDownloadFinished(_CurrentTransactionBlock.InvokeId, false);
									break;

								case TRANSACTION_TYPE.TT_UPLOAD:  // current block is uploadblock
									DTMModule.Events.OnUploadFinished(_CurrentTransactionBlock.InvokeId, false);
									break;
							}
						}
						if (_CurrentTransactionBlock.ShowProgress)
							DTMModule.Events.OnProgress("", 100, false);
						_CurrentTransactionBlock.SetCurrentState = TBLOCK_STATE.TBLOCK_DELETED;
						if (Tracer.IsEnabled)
						{
							Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "Setting BlockState [Id:" + _CurrentTransactionBlock.InvokeId + "] [NewState:"
								+ _CurrentTransactionBlock.CurrentState + "]");
						}
						_CurrentTransactionBlock = null;
					}
				
				}

				// #1.2 handle jobs in the block queues
				for (int i = 0; i < (int)TRANSACTION_PRIORITY.TPRIO_UNDEFINED; i++)
				{
					// Each queue is rotated once by its starting count: other ids go back in
					// order, and every entry of this id is dropped.
					int iLocCount = _queueWaitingTransactionBlocks[i].Count;
					for (int j = 0; j < iLocCount; j++)
					{
						string strLocInvokeId = (string)_queueWaitingTransactionBlocks[i].Dequeue();
						if (strLocInvokeId != invokeId)
						{
							_queueWaitingTransactionBlocks[i].Enqueue(strLocInvokeId);
						}
					}
					iLocCount = _queueSuspendedTransactionBlocks[i].Count;
					for (int j = 0; j < iLocCount; j++)
					{
						string strLocInvokeId = (string)_queueSuspendedTransactionBlocks[i].Dequeue();
						if (strLocInvokeId != invokeId)
						{
							_queueSuspendedTransactionBlocks[i].Enqueue(strLocInvokeId);
						}
					}
				}

				// #2 handle jobs in all waiting blocks
				System.Collections.ArrayList TransactionBlocksRemove = new System.Collections.ArrayList();
				foreach(System.Collections.DictionaryEntry DE in _htWaitingTransactionBlocks)
				{
					if ((string)DE.Key == invokeId)
					{
						// Keys are collected and removed after the loop, since the table cannot
						// change while it is enumerated.
						TransactionBlocksRemove.Add((string)DE.Key);
						TransactionBlock TLocBlock = (TransactionBlock)DE.Value;
						if (_strExclusiveKey != null && TLocBlock.ExclusiveKey == _strExclusiveKey)
							_strExclusiveKey = null;
						while (((System.Collections.Queue)TLocBlock.Transactions).Count > 0)
						{
							BaseTransactionInfo TLocBaseInfo = (BaseTransactionInfo)((System.Collections.Queue)TLocBlock.Transactions).Dequeue();
							CommModule.XMLConverter.ConvertTransactionResponse(ref TLocBaseInfo, commError);
							TLocBaseInfo.CommError = commError;
							BaseStatusContextInfo SCI = TLocBaseInfo.ContextInfo as BaseStatusContextInfo;
							if (SCI != null)
								SCI.ChangeStatus(enumStatus.TSTATE_FAILED);
                    
							try
							{
								if (TLocBlock.Callback != null)
									TLocBlock.Callback.OnTransactionResponse(TLocBaseInfo);
								else // LEGACY SUPPORT for method: public void TransactionRequest(BaseTransactionInfo TInfo)	
									(CommModule as CWBaseCommFDTCommEvents).OnTransactionResponse(TLocBaseInfo);  // INTERNAL APPLICATION
							}
							catch (Exception E)
							{
								Tracer.Exception(TRACE_MODULE.TM_COMM, "Exception while calling callback for transaction in ClearAllJobs", E);
							}
						}
						if (TLocBlock.CurrentState != TBLOCK_STATE.TBLOCK_INVALID) /*cancelled*/
						{
							switch(TLocBlock.Type)
							{
								case TRANSACTION_TYPE.TT_DOWNLOAD: // current block is downloadblock
									DTMModule.Events.OnDownloadFinished(TLocBlock.InvokeId, false);
									break;
								case TRANSACTION_TYPE.TT_UPLOAD:  // current block is uploadblock
									DTMModule.Events.OnUploadFinished(TLocBlock.InvokeId, false);
									break;
							}
						}
						if (TLocBlock.ShowProgress)
							DTMModule.Events.OnProgress("", 100, false);
					}
				}
				foreach (string strInvokeId in TransactionBlocksRemove)
				{
					_htWaitingTransactionBlocks.Remove(strInvokeId);
				}
				// With no exclusive access held, the suspended blocks rejoin the waiting queues
				// ahead of the others.
				if (_strExclusiveKey == null)
					ResumeSuspendedTransactionBlocks();
			}
		}

		/// <summary>
		/// Aborts all pending jobs, waiting or running
		/// </summary>
		/// <remarks>
		/// This method is used to abort pending transactions because a communication error was occured.
		/// </remarks>
		/// <param name="commError"></param>
		public void ClearAllJobs(COMMUNICATION_ERROR commError)
		{
			Tracer.TraceIn();
			// #1 handle all pending jobs
			lock (_PendingTransactions.SyncRoot)
			{
				// #1.1 handle jobs from the pending queue
                  
				foreach(System.Collections.DictionaryEntry DE in _PendingTransactions)
				{
					BaseTransactionInfo ABaseInfo = (BaseTransactionInfo)DE.Value;
					CommModule.XMLConverter.ConvertTransactionResponse(ref ABaseInfo, commError);
					ABaseInfo.CommError = commError;
					BaseStatusContextInfo SCI = ABaseInfo.ContextInfo as BaseStatusContextInfo;
					if (SCI != null)
						SCI.ChangeStatus(enumStatus.TSTATE_FAILED);
                    
					try
					{
						// Callbacks run under the lock. Monitor is re-entrant, so a callback on
						// this thread can call back into the manager, while other threads wait.
						if (ABaseInfo.TBlock.Callback != null)
							ABaseInfo.TBlock.Callback.OnTransactionResponse(ABaseInfo);
						else // LEGACY SUPPORT for method: public void TransactionRequest(BaseTransactionInfo TInfo)	
							(CommModule as CWBaseCommFDTCommEvents).OnTransactionResponse(ABaseInfo);  // INTERNAL APPLICATION
					}
					catch (Exception E)
					{
						Tracer.Exception(TRACE_MODULE.TM_COMM, "Exception while calling callback for transaction in ClearAllJobs", E);
					}

				}
				_PendingTransactions.Clear();

				// #1.2 handle jobs from the currently executed block
				if (_CurrentTransactionBlock != null)
				{
					while (((System.Collections.Queue)_CurrentTransactionBlock.Transactions).Count > 0)
					{
						BaseTransactionInfo TLocBaseInfo = (BaseTransactionInfo)((System.Collections.Queue)_CurrentTransactionBlock.Transactions).Dequeue();
						CommModule.XMLConverter.ConvertTransactionResponse(ref TLocBaseInfo, commError);
						TLocBaseInfo.CommError = commError;
						BaseStatusContextInfo SCI = TLocBaseInfo.ContextInfo as BaseStatusContextInfo;
						if (SCI != null)
							SCI.ChangeStatus(enumStatus.TSTATE_FAILED);
                    
						try
						{
							if (_CurrentTransactionBlock.Callback != null)
								_CurrentTransactionBlock.Callback.OnTransactionResponse(TLocBaseInfo);
							else // LEGACY SUPPORT for method: public void TransactionRequest(BaseTransactionInfo TInfo)	
								(CommModule as CWBaseCommFDTCommEvents).OnTransactionResponse(TLocBaseInfo);  // INTERNAL APPLICATION
						}
						catch (Exception E)
						{
							Tracer.Exception(TRACE_MODULE.TM_COMM, "Exception while calling callback for transaction in ClearAllJobs", E);
						}
					}
					((System.Collections.Queue)_CurrentTransactionBlock.Transactions).Clear();
					_CurrentTransactionBlock.BlockResult = BLOCK_RESULT.BR_FAILED;
					if (_CurrentTransactionBlock.CurrentState != TBLOCK_STATE.TBLOCK_INVALID) /*cancelled*/
					{
						switch(_CurrentTransactionBlock.Type)
						{
							case TRANSACTION_TYPE.TT_DOWNLOAD: // current block is downloadblock
								DTMModule.Events.OnDownloadFinished(_CurrentTransactionBlock.InvokeId, false);
								break;
							case TRANSACTION_TYPE.TT_UPLOAD:  // current block is uploadblock
								DTMModule.Events.OnUploadFinished(_CurrentTransactionBlock.InvokeId, false);
								break;
						}
					}
					if (_CurrentTransactionBlock.ShowProgress)
						DTMModule.Events.OnProgress("", 100, false);
					_CurrentTransactionBlock.SetCurrentState = TBLOCK_STATE.TBLOCK_DELETED;
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.TM_TM, TRACE_LEVEL.TL_DATA_CHANGES, "Setting BlockState [Id:" + _CurrentTransactionBlock.InvokeId + "] [NewState:"
							+ _CurrentTransactionBlock.CurrentState + "]");
					}
					_CurrentTransactionBlock = null;
				}
				

				// #1.3 handle jobs in the block queues
				for (int i = 0; i < (int)TRANSACTION_PRIORITY.TPRIO_UNDEFINED; i++)
				{
					// The ids can be cleared wholesale, since the waiting table is emptied below.
					_queueWaitingTransactionBlocks[i].Clear();
					_queueSuspendedTransactionBlocks[i].Clear();
				}

				// #2 handle jobs in all waiting blocks
				foreach(System.Collections.DictionaryEntry DE in _htWaitingTransactionBlocks)
				{
					TransactionBlock TLocBlock = (TransactionBlock)DE.Value;
					while (((System.Collections.Queue)TLocBlock.Transactions).Count > 0)
					{
						BaseTransactionInfo TLocBaseInfo = (BaseTransactionInfo)((System.Collections.Queue)TLocBlock.Transactions).Dequeue();
						CommModule.XMLConverter.ConvertTransactionResponse(ref TLocBaseInfo, commError);
						TLocBaseInfo.CommError = commError;
						BaseStatusContextInfo SCI = TLocBaseInfo.ContextInfo as BaseStatusContextInfo;
						if (SCI != null)
							SCI.ChangeStatus(enumStatus.TSTATE_FAILED);
                    
						try
						{
							if (TLocBlock.Callback != null)
								TLocBlock.Callback.OnTransactionResponse(TLocBaseInfo);
							else // LEGACY SUPPORT for method: public void TransactionRequest(BaseTransactionInfo TInfo)	
								(CommModule as CWBaseCommFDTCommEvents).OnTransactionResponse(TLocBaseInfo);  // INTERNAL APPLICATION
						}
						catch (Exception E)
						{
							Tracer.Exception(TRACE_MODULE.TM_COMM, "Exception while calling callback for transaction in ClearAllJobs", E);
						}
					}
					if (TLocBlock.CurrentState != TBLOCK_STATE.TBLOCK_INVALID) /*cancelled*/
					{
						switch(TLocBlock.Type)
						{
							case TRANSACTION_TYPE.TT_DOWNLOAD: // current block is downloadblock
								DTMModule.Events.OnDownloadFinished(TLocBlock.InvokeId, false);
								break;
							case TRANSACTION_TYPE.TT_UPLOAD:  // current block is uploadblock
								DTMModule.Events.OnUploadFinished(TLocBlock.InvokeId, false);
								break;
						}
					}
					if (TLocBlock.ShowProgress)
						DTMModule.Events.OnProgress("", 100, false);
				}
				_htWaitingTransactionBlocks.Clear();
				// Any exclusive access ends with the cleared blocks; the suspended ids were
				// already dropped above.
				_strExclusiveKey = null;

				// The message is not null, so the deferred request gets an error message as well
				// as its failed event. Only one of upload or download is ended.
				CancelUpDownload("");
			}
			Tracer.TraceOut();
		}

		/// <summary>
		/// Returns the XML-Converter to build XML device parameters for most transactions (<see cref="BaseCommXMLConverter"/>).
		/// </summary>
        public BaseCommXMLConverter XMLConverter
        {
            get
            {
                return _CommModule.XMLConverter;
            }
        }
  
        #endregion
	}
}
