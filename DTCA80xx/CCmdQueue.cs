/*
 * Serialises HART requests for one device through a single worker thread and four FIFO queues:
 * reads, writes, method steps and responses. The Add methods enqueue an item and wake the thread
 * through an auto-reset event. Each wake handles at most one item. A request is sent through the
 * database's communication server; a response is decoded and handed to the database. Start must be
 * called before any Add, MethodActivate or Stop call, because those signal the event that Start
 * creates.
 */
using System.Threading;
using System.Collections;

namespace DeviceDriver
{
	/// <summary>
	/// Summary description for CCmdQueueManager.
	/// </summary>
	public class CCmdQueue
	{
		/// <summary>
		/// All four queues are read and changed only under the lock on this queue's SyncRoot; the
		/// other queues' own sync roots are never used.
		/// </summary>
		private Queue _queueReadReq = new Queue();
		private Queue _queueWriteReq = new Queue();
		private Queue _queueMethodReq	= new Queue();
		private Queue _queueRsp = new Queue();
		
		/// <summary>
		/// Each flag is set when a write or method request is dequeued and cleared when its
		/// response is dequeued, so at most one write and one method command are in flight at a
		/// time; reads have no such limit.
		/// </summary>
		private bool _bWriteCmdActive = false;
		private bool _bMethodCmdActive = false;
		/// <summary>
		/// Set by MethodActivate. While it is true, reads and writes are held back, but method
		/// requests still go out.
		/// </summary>
		private bool _bMethodExecutionActive = false;
		private bool _bShutDown = false;

		private bool	_bOnline = false;

		private AutoResetEvent	_TriggerThread = null;
		private Thread _QueueHandleThread = null;
		
		// const
		private const byte _cbyCommunicationErrorNoConnection = 0x83;
		public CCmdQueue()
		{
		}

		public void Start()
		{
			//
			// event to Trigger things
			_TriggerThread = new AutoResetEvent(false);
			//
			// start Queue Thread
			ThreadStart ts = new ThreadStart(QueueThread);
			_QueueHandleThread = new Thread(ts);
			_QueueHandleThread.Start();
		}

		public void Stop()
		{
			// Setting the flag and then signalling lets the thread leave its wait; Join then
			// blocks until the thread has returned, after any item it is running has left
			// RunQueueItem.
			_bShutDown = true;
			//
			// ensure, Triggerthread can handle Shudown command
			_TriggerThread.Set();
			_QueueHandleThread.Join();
		}

		public void OnConnectionStatusChange(bool bOnline)
		{
			// Only a change acts. Going online wakes the thread so held reads and writes are sent;
			// going offline only blocks work, so it needs no wake. The null check covers calls
			// before Start.
			if (_bOnline != bOnline)
			{
				_bOnline = bOnline;

				if (_bOnline)
				{
					if (!_bShutDown)
					{
						if (_TriggerThread != null)
						{
							_TriggerThread.Set();
						}
					}
				}
			}
		}

		public void AddReadRequest(CCmdQueueItem qi)	
		{
			AddQueue(qi, _queueReadReq);
		}
		public void AddWriteRequest(CCmdQueueItem qi)	
		{
			AddQueue(qi, _queueWriteReq);
		}
		public void AddMethodRequest(CCmdQueueItem qi)	
		{
			AddQueue(qi, _queueMethodReq);
		}
		public void AddResponse(CCmdQueueItem qi)
		{
			AddQueue(qi, _queueRsp);
		}

		public void MethodActivate(bool bStart)
		{
			lock(_queueReadReq.SyncRoot)
			{
				_bMethodExecutionActive = bStart;
			}

			// Clearing the flag wakes the thread so reads and writes held back during the method
			// resume; setting it only blocks work, so it needs no wake.
			if (bStart == false)
			{
				_TriggerThread.Set();
			}
		}

		private void QueueThread()
		{
			while (!_bShutDown)
			{
				//
				// dormitate, until start or response is added
				_TriggerThread.WaitOne();

				if (_bShutDown)
				{
					return;
				}

				//
				// leave workset with highest prio
				// or send it
				CCmdQueueItem qi = null;
				bool bRequest = true;

				// Priority on each wake: a pending response first. Else a read, if online and no
				// method is executing. Else, if the method queue is non-empty, its head unless a
				// method command is in flight; in that case nothing is taken and writes are not
				// looked at. Else a write, if online, no method is executing and no write is in
				// flight. Example: online, with one read and one write queued, the read goes now
				// and the write on the next wake.
				lock(_queueReadReq.SyncRoot)
				{
					if(QueuesTodo())
					{
						if (_queueRsp.Count > 0)
						{
							bRequest = false;
							qi = (CCmdQueueItem) _queueRsp.Dequeue();

							// The QueueId stamped at dequeue time tells which in-flight flag this
							// response releases; reads keep enCommon and release nothing.
							switch (qi.QueueId)
							{
								case CCmdQueueItem.enumQueueId.enCommon:
								{
									break;
								}
								case CCmdQueueItem.enumQueueId.enMethod:
								{
									_bMethodCmdActive = false;
									break;
								}
								case CCmdQueueItem.enumQueueId.enWrite:
								{
									_bWriteCmdActive = false;
									break;
								}
							}
						}
						else
						{
							if (_bOnline &&
								_queueReadReq.Count > 0 &&
								!_bMethodExecutionActive)
							{
								//
								// first, execute all read requests
								// but, only when no method is running
								qi = (CCmdQueueItem) _queueReadReq.Dequeue();
							}
							else
							{
								if (_queueMethodReq.Count > 0)
								{
									//
									// execute methods
									if (!_bMethodCmdActive)
									{
										qi = 
											(CCmdQueueItem) 
											_queueMethodReq.Dequeue();
										// Method requests are taken even when offline;
										// RunQueueItem then answers them with the no-connection
										// code, and this stamp lets that response clear
										// _bMethodCmdActive.
										qi.QueueId = 
											CCmdQueueItem.enumQueueId.enMethod;
										_bMethodCmdActive = true;
									}
								}
								else
								{
									//
									// write requests
									if (_bOnline &&
										_queueWriteReq.Count > 0 &&
										!_bMethodExecutionActive && 
										!_bWriteCmdActive)
									{
										qi = 
											(CCmdQueueItem) 
											_queueWriteReq.Dequeue();
										qi.QueueId = 
											CCmdQueueItem.enumQueueId.enWrite;
										_bWriteCmdActive = true;
									}
								}
							}
						}
					}
				} // lock(_queueReadReq.SyncRoot)

				if (_bShutDown)
				{
					return;
				}
				//
				// handle
				if (qi != null)
				{
					RunQueueItem(qi, bRequest);
				}
				if (_bShutDown)
				{
					return;
				}
				//
				// Triggering work on queues if they left unhandled
				lock(_queueReadReq.SyncRoot)
				{
					// An auto-reset event folds several Set calls into one wake, and each pass
					// takes only one item, so the thread re-signals itself while work remains.
					if(QueuesTodo())
					{
						//
						// trigger next processing
						_TriggerThread.Set();
					}
				}
			} // while (!_bShutDown)
		}


		/// <summary>
		/// For a request, fills the item's protocol object, writes any value into its variable,
		/// encodes the command and starts the asynchronous transaction. When offline, it stores the
		/// no-connection code and requeues the item as a response, so the item still passes through
		/// the response path and releases its in-flight flag.
		/// </summary>
		private void RunQueueItem(CCmdQueueItem qi, bool bRequest)
		{
			// split up all data items
			if (bRequest)
			{
				//----------------------
				// build request for valid transmition
				
				qi.HartProtocol.Command = qi.Cmd.CmdNbr;
				if (qi.Value != null)
				{
					qi.AttrVarValue.ValueSetValue(qi.Value);
				}
				qi.HartProtocol.RequestData = 
					qi.DataBase.GetRequestData(qi.Cmd);
			
				qi.HartProtocol.CmdEncode();

				//----------------------
				// starts hardware communication
				if (_bOnline)
				{
					qi.DataBase.CommServer.
						AsynchronousTransaction(qi.AsyncStatus, qi.HartProtocol);
				}
				else
				{
					qi.HartProtocol.ErrorCode = _cbyCommunicationErrorNoConnection;
					AddResponse(qi);
				}
			}
			else
			{
				//----------------------
				// process Hart protocol
				// when Hart command was not supported, decoding will be ignored.
				// all other Hart errors can be processed throug the database.
				qi.HartProtocol.CmdDecode();

				//----------------------
				// give out response data to destination parser 
				//
				qi.DataBase.AddResponseData(
					qi);
			}
		}


		//--------------------
		// internals 
		//--------------------
		private bool QueuesTodo()
		{
			bool		bRes = false;

			lock(_queueReadReq.SyncRoot)
			{
				// True if a response is pending, if a read or a write with no write in flight is
				// allowed by being online with no method executing, or if a method request is
				// queued with none in flight. Monitor locks are re-entrant, so callers that
				// already hold the lock can call this.
				bRes =  
					((_queueRsp.Count > 0) 
					||
					((_queueReadReq.Count > 0) 
					&&
					(_bMethodExecutionActive == false)
					&&
					(_bOnline))
					||
					((_queueWriteReq.Count > 0 && _bWriteCmdActive == false) 
					&&
					(_bMethodExecutionActive == false)
					&&
					(_bOnline))
					||					
					((_queueMethodReq.Count > 0) 
					&&
					(_bMethodCmdActive == false)));
			}

			return bRes;
		}
		
		public void AddQueue(CCmdQueueItem cqi, Queue qu)
		{
			bool		bTrigger = false;

			lock(_queueReadReq.SyncRoot)
			{
				// The wake is sent only if nothing was pending before this enqueue; otherwise the
				// thread is already signalled or will re-signal itself after its current item.
				// Example: a read added while offline to empty queues still signals; the thread
				// wakes, finds nothing it may take, and sleeps again.
				bTrigger = !QueuesTodo();
				
				qu.Enqueue(cqi);
			}

			if (bTrigger)
			{
				_TriggerThread.Set();
			}
		}
	}
}
