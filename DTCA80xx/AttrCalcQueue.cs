using System;
using System.Collections;
using System.Threading;

namespace DeviceDriver
{
	public class CAttrCalcQueue   //! Die Klasse CAttrCalcQueue stellt eine Queue zur Verfügung, in der alle auf Attributobjekte
	{   								//! auszuführenden Aktionen eingetragen werden. Diese Elemente in dieser Queue werden dann asynchron
		//! abgearbeitet.
		private Queue _queue = new Queue();  //! Die Warteschlange
		private bool _bShutDown = false;       //! Schalter um anzuzeigen das die Thread zum Abarbeiten der Queue gestoppt werden soll.
		private AutoResetEvent _TriggerThread = null; //! Das EventObject mit der die Thread zum Abarbeiten der Queue gestartet wird
		/// <summary>
		/// A single worker thread, so items run one at a time in the order they were added.
		/// </summary>
		private Thread _AttrCalcThread = null;                        //! Thread zum Abarbeiten der Queue       
		private CDataBase _DataBase = null;

		public CAttrCalcQueue(CDataBase db)
		{
			_DataBase = db;
		}

		//! Object in die Queue hängen. 
		public void Add(CAttrCalcQueueItem qi)  //! Das Element qi in die Queue hängen
		{
			bool bFirst = false;
			lock (_queue.SyncRoot)
			{
				// Only the change from empty to non-empty sets the event. The worker sets it again
				// itself while items remain (see the end of its loop), so one signal is enough for
				// a burst of adds. Start must have run before this, or the event is still null.
				bFirst = (_queue.Count == 0);
				_queue.Enqueue(qi);
			}
			if (bFirst) _TriggerThread.Set();
		}

		//! Start Thread zum Abarbeiten der Queue
		public void Start()
		{
			_TriggerThread = new AutoResetEvent(false);
			ThreadStart ts = new ThreadStart(AttrCalcThread);
			_AttrCalcThread = new Thread(ts);
			_AttrCalcThread.Start();
		}

		//! Stop Thread zum Abarbeiten der Queue
		public void Stop()
		{
			// _bShutDown is never reset, so a later Start creates a thread that leaves its loop at
			// once.
			_bShutDown = true;
			// Set the event so the worker wakes now rather than after the refresh timeout. Join
			// then blocks until the item currently running has finished.
			_TriggerThread.Set();
			_AttrCalcThread.Join();
		}

		//! Threadfunktion, die die Queue abarbeitet
		private void AttrCalcThread()
		{
			while (!_bShutDown)
			{
				// The timeout is reread from the database on every pass, in seconds, so a changed
				// refresh time applies from the next wait on. A timeout (false) means no item was
				// signalled, and the refresh time is checked instead.
				bool bDQInfo = _TriggerThread.WaitOne(new TimeSpan(0, 0, _DataBase.GetDynamicRefreshTime()), false);
				// Checked after the wait and after each item so that Stop's Join returns without
				// running further items. Items still queued stay in the queue unprocessed.
				if (_bShutDown) break;
				if (bDQInfo == true)
				{
					CAttrCalcQueueItem q = null;
					lock (_queue.SyncRoot)
					{
						if (_queue.Count > 0)
						{
							q = (CAttrCalcQueueItem)_queue.Dequeue();
						}
					}
					if (_bShutDown) break;
					if (q != null)
					{
						RunQueueItem(q);
					}
					if (_bShutDown) break;
					// Set the event again because Add only signals when the queue was empty.
					// Without this, items queued while one was running would wait for the next
					// add.
					lock (_queue.SyncRoot)
					{
						if (_queue.Count > 0)
						{
							_TriggerThread.Set();
						}
					}
				}
				else
				{
					_DataBase.CheckRefreshTime();
				}
			}
			// Set to null only after the loop has ended, so the database is never used after this
			// point by this thread.
			_DataBase = null;
		}

		//! Ein einzelnes Element aus der Queue bearbeiten
		private void RunQueueItem(CAttrCalcQueueItem qi)
		{
			// Exact type comparison, not "is". CAttrCalcQueueItemTriggerObserve derives from
			// CAttrCalcQueueItemStartObserve but reaches only its own branch. An item of any type
			// not listed here is dropped without a callback.
			Type myType = qi.GetType();

			if (myType == typeof(CAttrCalcQueueItemStartObserve))
			{
				CAttrCalcQueueItemStartObserve caqi = (CAttrCalcQueueItemStartObserve)qi;
				// With a null Attr the item is skipped and the callback is never called.
				if (caqi.Attr != null)
				{
					caqi.Attr.StartObserve(caqi.AttrId, caqi.ObserverCallBack);
				}
			}
			else if (myType == typeof(CAttrCalcQueueItemStopObserve))
			{
				CAttrCalcQueueItemStopObserve caqi = (CAttrCalcQueueItemStopObserve)qi;
				if (caqi.Attr != null)
				{
					caqi.Attr.StopObserve(caqi.AttrId, caqi.ObserverCallBack);
				}
			}
			else if (myType == typeof(CAttrCalcQueueItemTriggerObserve))
			{
				CAttrCalcQueueItemTriggerObserve caqi = (CAttrCalcQueueItemTriggerObserve)qi;
				if (caqi.Attr != null)
				{
					caqi.Attr.TriggerObserve(caqi.AttrId, caqi.ObserverCallBack);
				}
			}
			else if (myType == typeof(CAttrCalcQueueItemValueSet))
			{
				CAttrCalcQueueItemValueSet caqi = (CAttrCalcQueueItemValueSet)qi;
				// Attributes that are not CAttrVarValue are dropped here, and SetValueCallBack is
				// not called.
				if ((caqi.Attr != null) && (caqi.Attr is CAttrVarValue))
				{
					CAttrVarValue av = (CAttrVarValue)caqi.Attr;
					// A true result means a method execution has taken over the value set. Only
					// false falls back to SetValue.
					if (!caqi.DataBase.Method.StartValueExecution(caqi.Attr, caqi.SetValueCallBack, caqi.NewValue))        // Check whether the value set is handled by a method execution.
						av.SetValue(caqi.NewValue,caqi.SetValueCallBack);							// No, do common setvalue.
				}
			}
			else if(myType == typeof(CAttrCalcQueueItemExecute))
			{
				CAttrCalcQueueItemExecute caqi = (CAttrCalcQueueItemExecute)qi;
				caqi.DataBase.Method.StartMethodExecution(caqi.Attr,caqi.MethodExecCallBack);
			}
			else if(myType == typeof(CAttrCalcQueueItemEnterScope))
			{
				CAttrCalcQueueItemEnterScope caqi = (CAttrCalcQueueItemEnterScope)qi;
				// If no CAttrVarValue exists for this TloId, the callback still reports NoError,
				// so callers waiting on it are always answered.
				CAttrVarValue av = caqi.DataBase.GetAttrVarValue(caqi.OnOffline, caqi.TloId);
				if (av != null)
				{
					av.EnterScope(caqi.ChangeScopeCallback);
				}
				else
				{
					if(caqi.ChangeScopeCallback != null)
						caqi.ChangeScopeCallback(Types.eChangeScopeStatus.NoError);
				}
			}
			else if(myType == typeof(CAttrCalcQueueItemExitScope))
			{
				CAttrCalcQueueItemExitScope caqi = (CAttrCalcQueueItemExitScope)qi;
				CAttrVarValue av = caqi.DataBase.GetAttrVarValue(caqi.OnOffline, caqi.TloId);
				if (av != null)
				{
					av.ExitScope(caqi.ChangeScopeCallback);
				}
				else
				{
					if(caqi.ChangeScopeCallback != null)
						caqi.ChangeScopeCallback(Types.eChangeScopeStatus.NoError);
				}
			}
			else if (myType == typeof(CAttrCalcQueueItemResponse))
			{
				CCmdQueueItem cqi = ((CAttrCalcQueueItemResponse)qi).CmdQueueItem;
				// Because of the &&, the response codes are only checked when the command
				// completed in time. A late response is never counted as OK.
				bool bInTime = cqi.AsyncStatus.Completed();
				bool bResponseOk = bInTime && cqi.HartProtocol.NoError(cqi.Cmd.ResponseCodes);
				cqi.DataBase.SetResponseDataAndFlags(cqi, bInTime, bResponseOk);
			}
		}
	}

	//! Basisklasse für die Einträge in der Queue des CAttrCalcQueue
	public class CAttrCalcQueueItem //! Die Klasse CAttrCalcQueueItem definiert die Basisklasse für die Einträge in der Queue des CAttrCalcQueue
	{
		private CAttr _Attr = null;					//! Referenz auf das Attribut
		private int _iAttrId = 0;					//! AttributeId

		//! Konstruktor um ein Element mit den uebergebenen Informationen zu erzeugen
		public CAttrCalcQueueItem(int AttrId, CAttr Attr) //! AttributeId, Referenz auf das Attribut		
		{
			_iAttrId = AttrId;
			_Attr = Attr;
		}

		//! Get Referenz auf das Attribut
		public CAttr Attr
		{
			get { return _Attr; }
		}

		//! Get AttributeId
		public int AttrId
		{
			get { return _iAttrId; }
		}
	}

	public class CAttrCalcQueueItemAsynchronize : CAttrCalcQueueItem
	{
		public delegate void QueueAsynchronizerCallBack(object obj);
		private QueueAsynchronizerCallBack _CallBack = null;
		public CAttrCalcQueueItemAsynchronize(int AttrId, CAttr Attr,
			QueueAsynchronizerCallBack CallBack)
			: base(AttrId, Attr)
		{
			_CallBack = CallBack;
		}
		public QueueAsynchronizerCallBack CallBack
		{
			get { return _CallBack; }
		}
	}

	//! Eintrag fuer die Klasse CAttrCalcQueue zum Enter Scope eines Attributes auf dem Kommunikationsmodul.
	public class CAttrCalcQueueItemEnterScope : CAttrCalcQueueItem
	{
		private Types.tChangeScopeCallback _CallBack = null;
		private CDataBase _dataBase = null;
		private short _shTloId = 0;
		private Types.eOnOfflineIdx _onOffline = Types.eOnOfflineIdx.online;

		//! Konstruktor zum Erstellen des Eintrages für die Queue zum Enter Scope eines Attributes
		public CAttrCalcQueueItemEnterScope(short shTloId, Types.eOnOfflineIdx onOffline, Types.tChangeScopeCallback ObsCallBack, CDataBase db)
			: base(0, null)
		{
			_shTloId = shTloId;
			_onOffline = onOffline;
			_CallBack = ObsCallBack;		// Referenz auf den CallBack
			_dataBase = db;
		}

		//! Get TloId
		public short TloId
		{
			get { return _shTloId; }
		}

		//! GetOnOffline
		public Types.eOnOfflineIdx OnOffline
		{
			get { return _onOffline; }
		}

		//! Get ChangeScope Callback
		public Types.tChangeScopeCallback ChangeScopeCallback
		{
			get { return _CallBack; }
		}

		//! Get DataBase object
		public CDataBase DataBase
		{
			get { return _dataBase; }
		}
	}

	//! Eintrag zum Starten einer Methode. 
	public class CAttrCalcQueueItemExecute : CAttrCalcQueueItem
	{
		private Types.tMethodExecCallBack _CallBackExecute = null;
		private CDataBase _dataBase = null;

		//! Konstruktor zum Erstellen des Eintrages für die Queue für das Execute von Methoden.
		public CAttrCalcQueueItemExecute(int AttrId, CAttr Attr, Types.tMethodExecCallBack ObsCallBack, CDataBase db)
			: base(AttrId, Attr)
		{
			_CallBackExecute = ObsCallBack; 		//! Referenz auf den CallBack
			_dataBase = db;
		}

		//! Get Method execution Callback
		public Types.tMethodExecCallBack MethodExecCallBack
		{
			get { return _CallBackExecute; }
		}

		//! Get DataBase handle
		public CDataBase DataBase
		{
			get { return _dataBase; }
		}
	}

	//! Eintrag fuer die Klasse CAttrCalcQueue zum Exit Scope eines Attributes auf dem Kommunikationsmodul.
	public class CAttrCalcQueueItemExitScope : CAttrCalcQueueItem
	{
		private Types.tChangeScopeCallback _CallBack = null;
		private CDataBase _dataBase = null;
		private short _shTloId = 0;
		private Types.eOnOfflineIdx _onOffline = Types.eOnOfflineIdx.online;

		//! Konstruktor zum Erstellen des Eintrages für die Queue zum Exit Scope eines Attributes
		public CAttrCalcQueueItemExitScope(short shTloId, Types.eOnOfflineIdx onOffline, Types.tChangeScopeCallback ObsCallBack, CDataBase db)
			: base(0, null)
		{
			_shTloId = shTloId;
			_onOffline = onOffline;
			_CallBack = ObsCallBack;		// Referenz auf den CallBack
			_dataBase = db;
		}

		//! Get TloId
		public short TloId
		{
			get { return _shTloId; }
		}

		//! Get OnOffline
		public Types.eOnOfflineIdx OnOffline
		{
			get { return _onOffline; }
		}

		//! Get ChangeScope Callback
		public Types.tChangeScopeCallback ChangeScopeCallback
		{
			get { return _CallBack; }
		}

		//! Get DataBase handle
		public CDataBase DataBase
		{
			get { return _dataBase; }
		}
	}

	//! Eintrag fuer die Klasse CAttrCalcQueue zum Starten des Empfangs einer Antwort nach einem Request.
	public class CAttrCalcQueueItemResponse : CAttrCalcQueueItem
	{
		private CCmdQueueItem _cqi = null;				// Command Queue Item object


		//! Konstruktor zum Erstellen des Eintrages für die Queue zum Starten des Empfangs einer Antwort nach einem Request.
		public CAttrCalcQueueItemResponse(CCmdQueueItem cqi)
			: base(0, null)
		{
			_cqi = cqi;			// Referenz auf das CommandQueueItem object
		}


		//! Get CommandQueueItem
		public CCmdQueueItem CmdQueueItem
		{
			get { return _cqi; }
		}
	}

	//! Eintrag fuer die Klasse CAttrCalcQueue zum Starten des Observers eines Attributes
	public class CAttrCalcQueueItemStartObserve : CAttrCalcQueueItem
	{
		private Types.tObserverCallBack _ObsCallBack = null;				// Referenz auf den CallBack

		//! Konstruktor zum Erstellen des Eintrages für die Queue zum Starten des Observers eines Attributes
		public CAttrCalcQueueItemStartObserve(int AttrId, CAttr Attr, Types.tObserverCallBack ObsCallBack)
			: base(AttrId, Attr)
		{
			_ObsCallBack = ObsCallBack;		// Referenz auf den CallBack
		}

		//! Get Observer Callback
		public Types.tObserverCallBack ObserverCallBack
		{
			get { return _ObsCallBack; }
		}
	}

	//! Eintrag fuer die Klasse CAttrCalcQueue zum Stoppen des Observers eines Attributes
	public class CAttrCalcQueueItemStopObserve : CAttrCalcQueueItem
	{
		private Types.tObserverCallBack _ObsCallBack = null;			// Referenz auf den CallBack

		//! Konstruktor zum Erstellen des Eintrages für die Queue zum Stoppen des Observers eines Attributes
		public CAttrCalcQueueItemStopObserve(int AttrId, CAttr Attr, Types.tObserverCallBack ObsCallBack)
			: base(AttrId, Attr)
		{
			_ObsCallBack = ObsCallBack;		// Referenz auf den CallBack
		}

		//! Get Observer Callback
		public Types.tObserverCallBack ObserverCallBack
		{
			get { return _ObsCallBack; }
		}
	}

	//! Eintrag fuer die Klasse CAttrCalcQueue zum Triggern der Observers
	public class CAttrCalcQueueItemTriggerObserve : CAttrCalcQueueItemStartObserve
	{
		public CAttrCalcQueueItemTriggerObserve(int AttrId, CAttr Attr, Types.tObserverCallBack ObsCallBack)
			: base(AttrId, Attr, ObsCallBack)
		{
		}
	}

	//! Eintrag fuer die Klasse CAttrCalcQueue zum Setzen von Werten
	public class CAttrCalcQueueItemValueSet : CAttrCalcQueueItem
	{
		private Types.tSetValueCallBack _CallBackSetValue = null;			// Referenz auf den CallBack
		protected object _value = null;
		private CDataBase _dataBase = null;

		//! Konstruktor zum Erstellen des Eintrages für die Queue zum Setzen eines Wertes
		public CAttrCalcQueueItemValueSet(int AttrId, CAttr Attr, object Value, Types.tSetValueCallBack ObsCallBack, CDataBase db)
			: base(AttrId, Attr)
		{
			_value = Value;
			_CallBackSetValue = ObsCallBack;		// Referenz auf den CallBack
			_dataBase = db;
		}

		//! Get SetValue Callback
		public Types.tSetValueCallBack SetValueCallBack
		{
			get { return _CallBackSetValue; }
		}
		public object NewValue
		{
			get { return _value; }
		}

		//! Get Database object
		public CDataBase DataBase
		{
			get { return _dataBase; }
		}
	}
}
