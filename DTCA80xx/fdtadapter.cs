/*
 * Exposes the driver to the host through the framework interfaces it implements, forwarding nearly
 * every request to a CDataBase. Initialize stores the module id and SDK manager, and
 * StartDeviceDriver must follow it. StartDeviceDriver creates the database, builds the default
 * data sets, applies the stored language and starts attribute calculation with that manager. Most
 * members use _db without a null check. Online observe, set, method, upload and download calls
 * first ask the manager for an online connection, unless the cached state from
 * OnConnectionStatusChange is already ONLINE. Identity properties return literals or
 * LocalDefinitions values, and the debugger and GUI lock members do nothing.
 */
using System;
using DeviceDriverAccess;
using SDKTYPELIBLib;
using Types;

namespace DeviceDriver
{
	///<summary>
	///Summary description for CDeviceDriver.
	///</summary>
	[System.Runtime.InteropServices.GuidAttribute("EC792B5E-4B73-40E0-9223-602FA4241270")]
	public class CDeviceDriver : IDeviceDriver,
		ICommunicationCallback, ISimpleObserve,
		IControlManagement, IDriverManagement, IDebugger, IDeviceType, IAttributeIDTable, ISDKModule
	{
		private CDataBase _db = null;
		private string _sModuleID = null;
		private string _sLangId = "en";
		private int _lFunctionId = 0;
		private string _sInitialization = null;
		private ISDKManager _pSDKManager = null;
		/// <summary>
		/// Cached connection state, starting OFFLINE and changed only by OnConnectionStatusChange;
		/// RequestOnlineConnection reads it.
		/// </summary>
		private enumSDKConnectionState _enCurOnOffStatus = enumSDKConnectionState.OFFLINE;

		public CDeviceDriver()
		{
			// no initialization is done within the constructor. It is supposed to have no parameters. 
		}

		/// <summary>
		/// For the online set it asks for a connection first, then registers the observer with the
		/// database.
		/// </summary>
		public IAttributeValueBase StartObserve(int attr, eOnOfflineIdx enOnOffline, tObserverCallBack observer,
			out tAttributeFlags enAttrflags, out tParamFlags enParamflags)
		{
			if (enOnOffline == eOnOfflineIdx.ONLINE)
			{
				RequestOnlineConnection();
			}

			return _db.StartObserve(attr, enOnOffline, observer, out enAttrflags, out enParamflags);
		}

		public IAttributeValueBase TriggerObserve(int attr, eOnOfflineIdx onOffline,
			out tAttributeFlags enAttrflags, out tParamFlags enParamflags)
		{
			return _db.TriggerObserve(attr, onOffline, out enAttrflags, out enParamflags);
		}

		/// <summary>
		/// The explicit ISimpleObserve version passes the observer on, while the public overload
		/// omits it; neither requests an online connection.
		/// </summary>
		IAttributeValueBase ISimpleObserve.
			TriggerObserve(int attr, eOnOfflineIdx onOffline, tObserverCallBack observer,
				out tAttributeFlags enAttrflags, out tParamFlags enParamflags)
		{
			return _db.TriggerObserve(attr, onOffline, observer, out enAttrflags, out enParamflags);
		}

		public void StopObserve(int attr, eOnOfflineIdx enOnOffline, tObserverCallBack observer)
		{
			_db.StopObserve(attr, enOnOffline, observer);
		}

		public void MethodMenuItemExecute(int item, eOnOfflineIdx enOnOffline, tMethodExecCallBack callback)
		{
			if (enOnOffline == eOnOfflineIdx.ONLINE)
			{
				RequestOnlineConnection();
			}

			_db.MethodMenuItemExecute(item, enOnOffline, callback);
		}

		// The scope change is queued and reported through the callback; no menu item object is handed out.
		public IMenuItem AnyMenuItemEnterScope(int iTloId, eOnOfflineIdx idx, tChangeScopeCallback callback)
		{
			_db.AnyMenuItemEnterScope((short)iTloId, idx, callback);
			return null;
		}

		public IMenuItem AnyMenuItemExitScope(int iTloId, eOnOfflineIdx idx, tChangeScopeCallback callback)
		{
			_db.AnyMenuItemExitScope((short)iTloId, idx, callback);
			return null;
		}

		public void ValueMenuItemSetValue(int item, eOnOfflineIdx enOnOffline, object value, tSetValueCallBack callback)
		{
			if (enOnOffline == eOnOfflineIdx.ONLINE)
			{
				RequestOnlineConnection();
			}

			_db.ValueMenuItemSetValue(item, enOnOffline, value, callback);
		}

		/// <summary>
		/// The data sets are created before the language is applied. Calculation starts last, with
		/// the manager and module id saved by Initialize. _sLangId keeps any language set before
		/// start and defaults to en.
		/// </summary>
		public void StartDeviceDriver()
		{
			_db = new CDataBase();
			_db.CreateDefaultDataSets();
			_db.OnLanguageIDChange(_sLangId);
			_db.StartAttributeCalculation(_pSDKManager, _sModuleID);
		}

		public void CancelUpDownload()
		{
			_db.CancelUpDownload();
		}

		/// <summary>
		/// Loads the given data into the database and always returns true.
		/// </summary>
		public bool ReadPersistency(object Data)
		{
			this.SetPersistentData(Data);

			return true;
		}

		public bool PerformUploadFromDevice(bool CopyToOffline)
		{
			RequestOnlineConnection();

			return _db.PerformUploadFromDevice(CopyToOffline);
		}

		/// <summary>
		/// The parameterless interface version always copies the upload to the offline set.
		/// </summary>
		bool IDriverManagement.PerformUploadFromDevice()
		{
			return this.PerformUploadFromDevice(true);
		}

		public void StopDeviceDriver()
		{
			// no operation yet
		}

		public bool PerformDownloadToDevice()
		{
			RequestOnlineConnection();

			return _db.PerformDownloadToDevice();
		}

		public void StopTransactionCreation()
		{
			// no operation for debugging 
		}

		public object CreatePersistency()
		{
			return this.GetPersistentData();
		}

		public void TransactionEnd(object s)
		{
			// no operation for debugging 
		}

		public void SingleStep()
		{
			// no operation for debugging 
		}

		public void BreakPoint()
		{
			// no operation for debugging 
		}

		public void Modify()
		{
			// no operation for debugging 
		}

		public void Query()
		{
			// no operation for debugging 
		}

		public void Continue()
		{
			// no operation for debugging 
		}

		public uint ManufacturerId
		{
			get
			{
				return LocalDefinitions.CMANUFACTURERID;
			}
		}

		public string ClassificationName
		{
			get
			{
				return null;
			}
		}

		public string SubDeviceType
		{
			get
			{
				return "Liquiline CA80xx";
			}
		}

		public string VendorName
		{
			get
			{
				return "Landezo+Dradalio";
			}
		}

		public string Information
		{
			get
			{
				return "Liquiline CA80xx &#xA;DD-Vers.:17-159-143-1;**IDENT_NUMBER::Liquiline CA80xx;**";
			}
		}

		public string DeviceName
		{
			get
			{
				return "Liquiline CA80xx";
			}
		}

		public int ClassificationId
		{
			get
			{
				return LocalDefinitions.CCLASSIFICATIONID;
			}
		}

		public uint DeviceTypeId
		{
			get
			{
				return LocalDefinitions.CUIDEVICETYPEID;
			}
		}

		public uint DDRevisionId
		{
			get
			{
				return LocalDefinitions.CUIDDREVISIONID;
			}
		}

		public DateTime CompileDate
		{
			get
			{
				return LocalDefinitions.CCOMPILEDATE;
			}
		}

		public uint DeviceRevisionId
		{
			get
			{
				return LocalDefinitions.CUIDEVICEREVISIONID;
			}
		}

		public string DeviceTypeVersion
		{
			get
			{
				return "";
			}
		}

		public eTLOKind GetTLOKind(short TLO)
		{
			return _db.GetTLOKind(TLO);
		}

		/// <summary>
		/// Unlike most members, this tolerates a missing database and returns 0 before
		/// StartDeviceDriver has run.
		/// </summary>
		public short GetTLOId(string TLOName)
		{
			short lTLO = 0;

			if (_db != null)
			{
				lTLO = _db.GetTLOId(TLOName);
			}

			return lTLO;
		}

		public string GetTLOName(short TLO)
		{
			return _db.GetTLOName(TLO);
		}

		/// <summary>
		/// Lazy iterator: _db.Count is read on each step, so with Count 4 it yields 1, 2 and 3.
		/// </summary>
		public System.Collections.IEnumerator GetTLOEnumerator()
		{
			// TLO ids run from 1 (0 is the place holder of the data set)
			for (short i = 1; i < _db.Count; i++)
			{
				yield return i;
			}
		}

		/// <summary>
		/// Returns Empty when no offline value exists, and String or DateTime for values
		/// implementing those parameter interfaces. Otherwise it returns the TypeCode of the
		/// runtime value object, so a boxed int gives Int32.
		/// </summary>
		public TypeCode GetTLOType(short TLO)
		{
			CAttrVarValue value = _db.GetAttrVarValue(eOnOfflineIdx.eOffline, TLO);
			if (value == null)
			{
				return TypeCode.Empty;
			}
			if (value is IParamValueString)
			{
				return TypeCode.String;
			}
			if (value is IParamValueDate)
			{
				return TypeCode.DateTime;
			}
			return Type.GetTypeCode(value.GetValueAnyType().GetType());
		}

		public int GetTLOAttributeId(short TLO, short AttributeTypeId)
		{
			return _db.GetTLOAttributeId(TLO, AttributeTypeId);
		}

		/// <summary>
		/// The state is cached even before the database exists, so an early ONLINE notice still
		/// stops later connection requests.
		/// </summary>
		public void OnConnectionStatusChange(string BusID,
			enumSDKConnectionState iStatus)
		{
			_enCurOnOffStatus = iStatus;

			if (_db != null)
			{
				_db.OnConnectionStatusChange(BusID, iStatus);
			}
		}

		public void UnlockGUI()
		{
			// no need therefore no code to implement exists
		}

		public enumSDKQueryDisconnectResult QueryDestroyModule(string moduleID)
		{
			return enumSDKQueryDisconnectResult.IsOkToDisconnect;
		}

		/// <summary>
		/// Stops attribute calculation and drops the manager reference that RequestOnlineConnection
		/// uses.
		/// </summary>
		public void Disconnect()
		{
			_db.StopAttributeCalculation();
			_pSDKManager = null;
		}

		public void SetPersistentData(object varData)
		{
			_db.SetPersistentData(varData);
		}

		/// <summary>
		/// Always allows disconnecting without saving; QueryDestroyModule always allows it too.
		/// </summary>
		public enumSDKQueryDisconnectResult QueryDisconnect()
		{
			return enumSDKQueryDisconnectResult.IsOkToDisconnectNoSave;
		}

		public bool OnIdle(int lCount)
		{
			// always return false
			return false;
		}

		public bool OnPrint(ref object PrintData, int lType)
		{
			return false;
		}

		public object GetModuleKey()
		{
			// no need therefore no code to implement exists
			return null;
		}

		public void Initialize(string moduleID, int lFunctionId, string bstrInitialization, ISDKManager pSDKManager)
		{
			_sModuleID = moduleID;
			_lFunctionId = lFunctionId;
			_sInitialization = bstrInitialization;
			_pSDKManager = pSDKManager;
		}

		public object GetPersistentData()
		{
			return _db.GetPersistentData();
		}

		public void OnLanguageIDChange(string bstrNewLanguageID)
		{
			_sLangId = bstrNewLanguageID;

			if (_db != null)
			{
				_db.OnLanguageIDChange(bstrNewLanguageID);
			}
		}

		/// <summary>
		/// Leaves xmlDocument untouched and returns false.
		/// </summary>
		public bool OnFdtPrint(ref string xmlDocument)
		{
			// always recalculate all menues and attributes
			_db.RecalcDataSet(eOnOfflineIdx.OFFLINE);

			return false;
		}

		public void LockGUI()
		{
			// no need therefore no code to implement exists
		}

		/// <summary>
		/// Only the cached state is checked, and it is not updated here, so repeated calls before
		/// the host reports ONLINE each send a new request. The manager must also implement
		/// ISDKOnlineRequest, or the cast throws.
		/// </summary>
		private void RequestOnlineConnection()
		{
			if (_enCurOnOffStatus != enumSDKConnectionState.ONLINE)
			{
				// Request the online connection (resulting in a setConnectionState being called
				((ISDKOnlineRequest)_pSDKManager).RequestOnlineConnection(_sModuleID, true, null);
			}
		}
	}
}
