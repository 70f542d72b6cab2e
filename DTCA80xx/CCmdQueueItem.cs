/*
 * Carries everything one HART transaction needs through CCmdQueue: the database and command it
 * belongs to, an optional variable and value to write, and a callback. It also holds its own
 * protocol object and an asynchronous status object, which is created with a back-reference to
 * this item.
 */
namespace DeviceDriver
{
	/// <summary>
	/// Summary description for CCmdQueueItem.
	/// </summary>
	public class CCmdQueueItem
	{
		//-------------------
		// delegate declaration
		//
		public delegate void TransactionCompletedDelegate(bool bSuccess);

		private CCmd		_cmd;
		private CDataBase	_dataBase;
		private Types.tSetValueCallBack	_callBack;

		private CAttrVarValue				_attrVal;
		private	object						_value;

		private CSDKAsyncStatus				_asyncStatus;
		private CSDKHartProtocol			_hartProtocol;
		
		public enum enumQueueId {
			enCommon    = 0,
			enWrite,
			enMethod
		}

		/// <summary>
		/// Stays enCommon for reads; CCmdQueue sets enWrite or enMethod when it dequeues a write or
		/// method request, so the response releases the right in-flight flag.
		/// </summary>
		private enumQueueId	_enQueueId = enumQueueId.enCommon;

		public CCmdQueueItem(CDataBase		db,
			CCmd			cmd,
			CAttrVarValue		attrVal,
			object			value,
			Types.tSetValueCallBack	cb)
		{
			_dataBase		= db;
			_cmd			= cmd;
			_attrVal		= attrVal;
			_value			= value;
			_callBack		= cb;
			
			_asyncStatus	= new CSDKAsyncStatus(this);
			_hartProtocol	= new CSDKHartProtocol();
		}

		/// <summary>
		/// Leaves the variable, value and callback null; a null Value makes CCmdQueue skip writing
		/// a value before it builds the request data.
		/// </summary>
		public CCmdQueueItem(CDataBase		db,
			CCmd			cmd)
		{
			_dataBase		= db;
			_cmd			= cmd;
			
			_asyncStatus	= new CSDKAsyncStatus(this);
			_hartProtocol	= new CSDKHartProtocol();
		}

		public CCmd Cmd
		{
			get
			{
				return _cmd;
			}	
		}

		public CDataBase DataBase
		{
			get
			{
				return _dataBase;
			}	
		}

		public CSDKAsyncStatus AsyncStatus
		{
			get
			{
				return _asyncStatus;
			}	
		}

		public CSDKHartProtocol HartProtocol
		{
			get
			{
				return _hartProtocol;
			}	
		}

		public Types.tSetValueCallBack CallBack
		{
			get
			{
				return _callBack;
			}	
		}	

		public CAttrVarValue AttrVarValue
		{
			get
			{
				return _attrVal;
			}	
		}	
		public object Value
		{
			get
			{
				return _value;
			}	
		}	

		public enumQueueId QueueId
		{
			get
			{
				return _enQueueId;
			}
			set
			{
				_enQueueId = value;
			}
		}
	}
}
