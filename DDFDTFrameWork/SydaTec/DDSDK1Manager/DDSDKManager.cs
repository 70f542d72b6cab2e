/*
 * Connects a DTM host component to SDK modules and to the DD device driver, and drives their
 * lifecycle from host state changes. The STATE_INITIALIZED transition builds the information,
 * observer, processing and module-manager components and starts the device driver. Moving from
 * initialized to configured writes the user level and may attach a test tool. Later states update
 * the connection state and create the audit trail helper. Persistent data arriving before the
 * module manager exists is buffered and handed over at startup. Most interface members forward to
 * the module manager, the resource objects or DTM services, and OnRelease tears everything down in
 * stages.
 */
using System;

using CyleNor;
using DeviceDriverAccess;
using SDKTYPELIBLib;
using ZenbeFen.Tracer;
using ZenbeFen.JobManager;
using ZenbeFen.BaseDefinitions;

namespace SydaTec.DDSDK1Manager
{
	/// <summary>
	/// Members that dereference _ModuleManager, _DDCDeviceDriver or _ObserverManager without a
	/// check require STATE_INITIALIZED to have run StartBasicSDKEnvironment first, and must not be
	/// called after a successful OnRelease, which sets these references to null.
	/// </summary>
	public class DDSDKManager : CyleNor.BaseComponent, 
		SDKTYPELIBLib.ISDKManager, 
		SDKTYPELIBLib.ISDKUserInteraction, 
		SDKTYPELIBLib.ISDKOnlineRequest, 
		CyleNor.ICompModuleProvider, 
		CyleNor.ICompPersistency, 
		CyleNor.ICompResource, 
		SDKTYPELIBLib.ISDKAuditTrail
	{
		/**************************************************************
		* 
		* 	Constants
		* 
		*/
		public const string _cstrKeyManufacturerId    = "ManufacturerId";
		/// <summary>
		/// Keys of the pipe-separated key=value init string that StartDeviceDriver passes to the
		/// device driver module.
		/// </summary>
		public const string _cstrKeyDeviceTypeId      = "DeviceTypeId";
		public const string _cstrKeyDeviceTypeVersion = "DeviceTypeVersion";
		public const string _cstrKeyDDVersion         = "DDVersion";
		public const string _cstrKeyDeviceTypeName    = "DeviceTypeName";
		public const string _cstrKeyDeviceTypeVendor  = "DeviceTypeVendor";
		public const string _cstrKeyClassificationId  = "ClassificationId";

		/// <summary>
		/// Returned by GetOuterGuid and GetOuterProgID for every function id, so every SDK module
		/// is hosted in the same outer container.
		/// </summary>
		private const string GUICONTAINER7_GUID   = "DCC7F374-2488-4936-898F-515F7077C09F";
		private const string GUICONTAINER7_PROGID = "CWGUICONTAINER.GUIContainer7";

		/// <summary>
		/// Device driver variable names resolved through GetTLOId; the user level is written in
		/// StartEnhancedSDKEnvironment and the host locale in StartDeviceDriver.
		/// </summary>
		private const string c_strUserLevelVarName = "__DDC__FDTUserLevel";
		private const string c_strLocaleVarName    = "__DDC_ADDONS.0.__DDC__HOSTLOCALE";

		internal const string c_strIdentCheckVarName      = "__DDC_ADDONS.0.__DDC__IDENTCHECKRESULT";
		/// <summary>
		/// Module key under which the device driver itself is registered; RequestModule refuses
		/// requests for this name.
		/// </summary>
		internal const string c_strDeviceDriverModuleName = "DeviceDriver";
		internal const string c_strTestToolModuleName     = "SDKTestToolModule";
		internal const string c_strSDKTestObserver        = "CWSDKTestObserver";
		internal const string c_strTestToolProgId         = "CWTESTTOOL.MODULECP";
		internal const string c_strTestObserverProgId     = "CWSDKModule.SDKTestObserver";

		private const int c_lPersistentPrefixSize = 3;
		private const int c_lPersistentHeaderSize = 20;

		/**************************************************************
		* 
		* 	Member variables
		* 
		*/
		private SDKDDProcessing      _DDProcessing;
		private SDKDDInformation     _DDInformation;
		private SDKModuleManager     _ModuleManager;
		private SDKObserverManager   _ObserverManager;
		private IDeviceDriver        _DDCDeviceDriver;
		/// <summary>
		/// Callback that queued SDKJobRequestModule jobs use to run ExecuteCall; it is created once
		/// in the constructor and set to null by a successful OnRelease.
		/// </summary>
		private delAsyncJobExecute   _JobExecuter;

		internal SDKModuleManager ModuleManager
		{
			get { return _ModuleManager; }
		}

		/// <summary>
		/// Set by dynActivate; cleared when StartBasicSDKEnvironment throws.
		/// </summary>
		private bool _bFullyInitialized    = false;
		/// <summary>
		/// Lets OnRelease stop the device driver at most once, even when a release attempt fails
		/// and is repeated.
		/// </summary>
		private bool _bDeviceDriverStopped = false;
		/// <summary>
		/// Tracked by OnStateChange and handed to the device driver instance when StartDeviceDriver
		/// registers it.
		/// </summary>
		private enumSDKConnectionState _enConnectionState = enumSDKConnectionState.SDK_CS_DISCONNECTED;
		/// <summary>
		/// Holds data from SetPersistentData while _ModuleManager is still null;
		/// StartBasicSDKEnvironment passes it on and clears it.
		/// </summary>
		private byte[] _baPersistentData = null;
		private ISDKResource _SDKLabelResource = null;
		private CyleNor.IPacResource _SDKStructureResource = null;
		private SDKAuditTrailEventHelper _AuditTrailHelper = null;
		/// <summary>
		/// Configuration file that StartBasicSDKEnvironment registers with the module manager
		/// before passing it persistent data.
		/// </summary>
		private string c_strSDKConfName = "SDKConf.xml";

		/**************************************************************
		* 
		* 	Constructors
		* 
		*/
		public DDSDKManager()
		{
			_JobExecuter = new delAsyncJobExecute( ExecuteCall );
		}

		protected override void OnInitialized()
		{
			base.OnInitialized();

			// This subscription is what triggers the whole startup, because OnStateChange builds
			// the SDK environment on STATE_INITIALIZED.
			PacDelegates Delegates = DTMModule.Delegates;
			Delegates.DelegateStateChanged += new DelegateStateChanged( OnStateChange );
		}

		protected override bool OnRelease()
		{
			// Release runs in stages, and each stage runs only while bRetval is still true, so
			// false means "not yet releasable" and the remaining components stay alive. For
			// example, if the modules release but CurrentJobCount is 2, the method returns false
			// and keeps the module manager and the device driver; the audit helper is still
			// released.
			bool bRetval = base.OnRelease();

			if ( bRetval && _ModuleManager != null )
			{
				bRetval = _ModuleManager.ReleaseAllModules();
			}

			if ( bRetval && _DDProcessing != null )
			{
				bRetval = _DDProcessing.CurrentJobCount == 0;
			}

			if ( _AuditTrailHelper != null )
			{
				_AuditTrailHelper.Release();
				_AuditTrailHelper = null;
			}

			if ( bRetval && _ModuleManager != null )
			{
				// The device driver is stopped before the module manager is released; the flag
				// prevents a second stop if _ModuleManager.Release fails and OnRelease runs again.
				if ( _DDCDeviceDriver != null && !_bDeviceDriverStopped )
				{
					((IDriverManagement) _DDCDeviceDriver).StopDeviceDriver();
					_bDeviceDriverStopped = true;
				}

				bRetval = _ModuleManager.Release();
				// References are dropped only after a successful release, so a failed attempt can
				// be retried with the same objects.
				if ( bRetval )
				{
					_ModuleManager   = null;
					_DDCDeviceDriver = null;
				}
			}

			if ( bRetval )
			{
				if ( DTMModule != null )
				{
					PacDelegates Delegates = DTMModule.Delegates;
					// Unsubscribing with a new delegate instance works because delegate equality
					// compares the target and the method.
					Delegates.DelegateStateChanged -= new DelegateStateChanged( OnStateChange );
				}

				if ( _DDInformation != null )
				{
					_DDInformation.ReleaseComponents();
					_DDInformation = null;
				}

				if ( _DDProcessing != null )
				{
					_DDProcessing.Release();
					_DDProcessing = null;
				}

				if ( _ObserverManager != null )
				{
					_ObserverManager.Release();
					_ObserverManager = null;
				}

				_JobExecuter = null;
			}

			return bRetval;
		}

		/// <summary>
		/// Returns true on every call and sets the flag the first time, so the guard in
		/// StartActiveXModule passes whenever it is reached.
		/// </summary>
		private bool dynActivate()
		{
			if ( !_bFullyInitialized )
			{
				_bFullyInitialized = true;
			}
			return _bFullyInitialized;
		}

		/**************************************************************
		* 
		* 	Startup of the SDK environment
		* 
		*/
		private void StartBasicSDKEnvironment()
		{
			try
			{
				// The device driver is fetched first because every component below is initialized
				// with it; if it is null, the components receive null.
				_DDCDeviceDriver = GetDeviceDriver();

				_DDInformation = new SDKDDInformation();
				_DDInformation.InitializeComponents( DTMModule, BOModule, _DDCDeviceDriver );

				_ObserverManager = new SDKObserverManager();
				_ObserverManager.Initialize( DTMModule, _DDCDeviceDriver, this );

				_DDProcessing = new SDKDDProcessing();
				_DDProcessing.Initialize( _DDCDeviceDriver, this, DTMModule.JobManager );

				_ModuleManager = new SDKModuleManager();
				_ModuleManager.Initialize( this, DTMModule, _DDCDeviceDriver );
				_ModuleManager.AddConfigurationFile( c_strSDKConfName );
				// Buffered persistent data is applied after the configuration file has been added
				// to the module manager.
				_ModuleManager.SetPersistentData( _baPersistentData );

				SetStructureResource( new SDKResourceManager( DTMModule.DtmDataPath ) );

				// The buffer is cleared only when every step succeeded; if an exception occurs, it
				// keeps its data and the fields created so far stay assigned.
				_baPersistentData = null;
			}
			catch ( Exception exc )
			{
				Tracer.Exception( TRACE_MODULE.TRC_MOD_SDK_HANDLER, exc );
				// A failed startup resets the flag, but StartDeviceDriver is still called next by
				// OnStateChange and ends in its own catch if the module manager is missing.
				_bFullyInitialized = false;
			}
		}

		private void StartDeviceDriver()
		{
			try
			{
				// The device driver is registered as an ordinary module instance under
				// c_strDeviceDriverModuleName; if AddInstance returns null, nothing else is
				// started.
				ISDKModule DeviceDriverModule = _DDCDeviceDriver as ISDKModule;
				SDKModuleData ModuleData = _ModuleManager.GetModuleData( c_strDeviceDriverModuleName );
				SDKModuleInstanceData InstanceData = _ModuleManager.AddInstance( c_strDeviceDriverModuleName, DeviceDriverModule, ModuleData );

				if ( InstanceData != null )
				{
					InstanceData.UpdateConnectionStatus( DTMModule.CommModule.XMLConverter.SDKProtocolName, _enConnectionState );
					DeviceDriverModule.OnLanguageIDChange( DTMModule.GetCurrentLangIdString() );

					// Stays empty when the DTM has no device type, and the driver module is then
					// initialized with an empty string.
					string strInitString = "";
					if ( DTMModule.ThisDeviceType != null )
					{
						// Produces
						// ManufacturerId=<value>|DeviceTypeId=<value>|...|ClassificationId=<number>;
						// Convert.ToInt16 throws OverflowException for values outside the Int16
						// range, which the outer catch traces, and the driver is then not
						// initialized.
						strInitString = 
							_cstrKeyManufacturerId          + "=" + DTMModule.ThisDeviceType.ManufacturerId +
							"|" + _cstrKeyDeviceTypeId      + "=" + DTMModule.ThisDeviceType.DeviceTypeId +
							"|" + _cstrKeyDeviceTypeVersion + "=" + DTMModule.ThisDeviceType.DeviceTypeRev +
							"|" + _cstrKeyDDVersion         + "=" + DTMModule.ThisDeviceType.DDRev +
							"|" + _cstrKeyDeviceTypeName    + "=" + DTMModule.ThisDeviceType.DeviceTypeName +
							"|" + _cstrKeyDeviceTypeVendor  + "=" + DTMModule.ThisDeviceType.DeviceTypeVendor +
							"|" + _cstrKeyClassificationId  + "=" + Convert.ToInt16( DTMModule.ThisDeviceType.ClassificationId ).ToString();
					}

					DeviceDriverModule.Initialize( c_strDeviceDriverModuleName, 0, strInitString, 
						new SDKManagerProxy4DeviceDriver( DTMModule, this, _DDCDeviceDriver, CommModule.TransactionManager ) );

					try
					{
						((IDriverManagement) _DDCDeviceDriver).StartDeviceDriver();

						// Stored module data is applied only after the driver has started; a
						// failure in starting it skips this and the locale step, and is traced
						// under the device-driver trace module.
						if ( ModuleData.PersistentData != null )
						{
							DeviceDriverModule.SetPersistentData( ModuleData.PersistentData );
						}

						// pass the host locale to the device driver
						short sLocaleTLOId = GetDeviceDriver().GetTLOId( c_strLocaleVarName );
						// A TLO id or attribute id of 0 is treated as "variable not present", so
						// the locale is silently not written.
						if ( sLocaleTLOId != 0 )
						{
							int lLocaleAttributeId = GetDeviceDriver().GetTLOAttributeId( sLocaleTLOId, (short)Types.attrDefs.ValueAttr );
							if ( lLocaleAttributeId != 0 )
							{
								// Passes the LCID of the current thread's culture, written to the
								// offline value.
								int lLCID = System.Threading.Thread.CurrentThread.CurrentCulture.LCID;
								GetDeviceDriver().ValueMenuItemSetValue( lLocaleAttributeId, Types.eOnOfflineIdx.eOffline, lLCID, null );
							}
						}
					}
					catch ( Exception exc )
					{
						Tracer.Exception( TRACE_MODULE.TRC_MOD_DEVICE_DRIVER, "[StartDeviceDriver failed]", exc );
					}
				}
			}
			catch ( Exception exc )
			{
				Tracer.Exception( TRACE_MODULE.TRC_MOD_SDK_HANDLER, exc );
			}
		}

		private void StartEnhancedSDKEnvironment()
		{
			// Maps host user levels to 0 through 3, for example PLANNING_ENGINEER gives 3; a level
			// not listed keeps 0, the same as OBSERVER.
			byte bUserLevel = 0;

			switch ( DTMModule.UserInfo.UserLevel )
			{
				case USERLEVEL.OBSERVER:
					bUserLevel = 0;
					break;
				case USERLEVEL.OPERATOR:
					bUserLevel = 1;
					break;
				case USERLEVEL.MAINTENANCE:
					bUserLevel = 2;
					break;
				case USERLEVEL.PLANNING_ENGINEER:
					bUserLevel = 3;
					break;
			}

			// The ids are used as returned, without the zero checks applied to the locale
			// variable.
			short sUserLevelTLOId = _DDCDeviceDriver.GetTLOId( c_strUserLevelVarName );
			int lUserLevelAttributeId = _DDCDeviceDriver.GetTLOAttributeId( sUserLevelTLOId, (short)Types.attrDefs.ValueAttr );
			_DDCDeviceDriver.ValueMenuItemSetValue( lUserLevelAttributeId, Types.eOnOfflineIdx.eOffline, bUserLevel, null );
		}

		private void OnStateChange( FDT_STATE oldState, FDT_STATE newState )
		{
			// Host state transitions sequence the startup: building and driver start on
			// STATE_INITIALIZED, then user level and test tool on configure, then connection
			// tracking and audit trail.
			switch ( newState )
			{
				case FDT_STATE.STATE_INITIALIZED:
					StartBasicSDKEnvironment();
					StartDeviceDriver();
					break;

				case FDT_STATE.STATE_CONFIGURED:
					// Runs only on the direct transition from STATE_INITIALIZED, so entering
					// STATE_CONFIGURED from another state does not rewrite the user level or
					// reconnect the test tool.
					if ( oldState == FDT_STATE.STATE_INITIALIZED )
					{
						StartEnhancedSDKEnvironment();

						// user32 exists on Windows only
						IntPtr hTestToolWindow = Environment.OSVersion.Platform == PlatformID.Win32NT ? BaseFunctions.FindWindow( null, "CWTestTool" ) : IntPtr.Zero;
						if ( hTestToolWindow != IntPtr.Zero )
						{
							if ( Tracer.IsEnabled )
							{
								Tracer.Trace( TRACE_MODULE.TRC_MOD_SDK_HANDLER, TRACE_LEVEL.TRC_LVL_INFO, "Connecting to CWTestTool..." );
							}
							_ModuleManager.GetSDKModuleInstance( c_strTestToolModuleName, true, null );
						}
					}
					break;

				case FDT_STATE.STATE_ONLINE:
					_enConnectionState = enumSDKConnectionState.SDK_CS_CONNECTED;
					break;

				case FDT_STATE.STATE_GOING_OFFLINE:
					// DISCONNECTING is set only when leaving STATE_ONLINE; other entries into
					// STATE_GOING_OFFLINE keep the current connection state.
					if ( oldState == FDT_STATE.STATE_ONLINE )
					{
						_enConnectionState = enumSDKConnectionState.SDK_CS_DISCONNECTING;
					}
					break;

				case FDT_STATE.STATE_COMMUNICATION_SET:
					_enConnectionState = enumSDKConnectionState.SDK_CS_DISCONNECTED;
					// The audit helper is created once, on the move from STATE_CONFIGURED; the
					// null check prevents a second helper on later transitions.
					if ( oldState == FDT_STATE.STATE_CONFIGURED && _AuditTrailHelper == null )
					{
						_AuditTrailHelper = new SDKAuditTrailEventHelper( this, DTMModule );
						_AuditTrailHelper.OnInitialized();
					}
					break;

				default:
					break;
			}
		}

		internal void SetLabelResource( ISDKResource pSDKResource )
		{
			_SDKLabelResource = pSDKResource;
		}

		internal void SetStructureResource( CyleNor.IPacResource pSDKResource )
		{
			_SDKStructureResource = pSDKResource;
		}

		/**************************************************************
		* 
		* 	ICompModuleProvider
		* 
		*/
		public void GetFunctions( ref FunctionInfo FuncInfo )
		{
			_ModuleManager.GetFunctions( ref FuncInfo );
		}

		public void StartModule( string strModuleName, string strModuleProgID, string strInitString, long lFlags, 
			ZenbeFen.BaseDefinitions.ICWAsyncStatus pAsyncStatus )
		{
			dynActivate();
			// Starts the named module through the module manager, with async status reporting; the
			// module manager must already exist.
			_ModuleManager.GetSDKModuleInstance( strModuleName, true, pAsyncStatus );
		}

		public bool IsHandlingFunction( int functionId )
		{
			// A function id counts as handled when the module manager has module data registered
			// for it.
			return _ModuleManager.GetModuleData( functionId ) != null;
		}

		public string GetOuterProgID( int functionId )
		{
			return GUICONTAINER7_PROGID;
		}

		public string GetOuterGuid( int functionId )
		{
			return GUICONTAINER7_GUID;
		}

		/// <summary>
		/// Returns null for a function id that has no module data.
		/// </summary>
		public string GetInnerProgID( int functionId )
		{
			string strRetval = null;
			SDKModuleData ModuleData = _ModuleManager.GetModuleData( functionId );
			if ( ModuleData != null )
			{
				strRetval = ModuleData.ProgID;
			}
			return strRetval;
		}

		public bool IsHandlingControl( object ctrlInner )
		{
			// Any control implementing ISDKModule is claimed, regardless of its function id.
			return ctrlInner is ISDKModule;
		}

		public bool StartActiveXModule( string strModuleProgId, int functionId, string invokeId, object ctrlInner )
		{
			bool bRetval = false;
			if ( dynActivate() )
			{
				bRetval = _ModuleManager.StartActiveXModule( strModuleProgId, functionId, invokeId, ctrlInner );
			}
			return bRetval;
		}

		public bool CloseActiveXModule( int functionId, string strInvokeId )
		{
			return _ModuleManager.CloseActiveXModule( functionId, strInvokeId );
		}

		/**************************************************************
		* 
		* 	ICompPersistency
		* 
		*/
		public byte[] GetPersistentData()
		{
			// Before startup, this returns whatever SetPersistentData buffered; for example, data
			// set before STATE_INITIALIZED reaches the module manager in StartBasicSDKEnvironment
			// and is returned from there afterwards.
			if ( _ModuleManager == null )
			{
				return _baPersistentData;
			}
			return _ModuleManager.GetPersistentData();
		}

		public void SetPersistentData( byte[] baData )
		{
			if ( _ModuleManager == null )
			{
				// keep data until the module manager exists
				_baPersistentData = baData;
				return;
			}
			_ModuleManager.SetPersistentData( baData );
		}

		/**************************************************************
		* 
		* 	ICompResource
		* 
		*/
		public string GetResourceLabel( string strScope, string strObjectName )
		{
			string strRetval = null;
			// Label, description and enum-item lookups return null until SetLabelResource has
			// supplied a resource.
			if ( _SDKLabelResource != null )
			{
				strRetval = _SDKLabelResource.GetLabelResource( 0, strScope, strObjectName );
			}
			return strRetval;
		}

		public string GetResourceDescription( string strScope, string strObjectName )
		{
			string strRetval = null;
			if ( _SDKLabelResource != null )
			{
				strRetval = _SDKLabelResource.GetTooltipResource( 0, strScope, strObjectName );
			}
			return strRetval;
		}

		public string GetResourceEnumItem( string strScope, string strObjectName, uint iIndex )
		{
			string strRetval = null;
			if ( _SDKLabelResource != null )
			{
				// The uint index is cast to int, so indices above int.MaxValue become negative in
				// an unchecked context.
				strRetval = _SDKLabelResource.GetEnumItemResource( 0, strScope, strObjectName, (int) iIndex );
			}
			return strRetval;
		}

		public string[] GetRootMenus( string strScope )
		{
			string[] astrRetval = null;
			// The structure resource is set in StartBasicSDKEnvironment; the explicit cast throws
			// InvalidCastException if it does not implement ICompResource.
			if ( _SDKStructureResource != null )
			{
				astrRetval = ((CyleNor.ICompResource) _SDKStructureResource).GetRootMenus( strScope );
			}
			return astrRetval;
		}

		public string[,] GetMenuElements( string strScope, string strMenuName )
		{
			string[,] astrRetval = null;
			if ( _SDKStructureResource != null )
			{
				astrRetval = ((CyleNor.ICompResource) _SDKStructureResource).GetMenuElements( strScope, strMenuName );
			}
			return astrRetval;
		}

		public int[] GetEnumItems( string strObjectName )
		{
			int[] alRetval = null;
			if ( _SDKStructureResource != null )
			{
				alRetval = ((CyleNor.ICompResource) _SDKStructureResource).GetEnumItems( strObjectName );
			}
			return alRetval;
		}

		/**************************************************************
		* 
		* 	ISDKManager
		* 
		*/
		ISDKDDInformation ISDKManager.DDInformation
		{
			get { return _DDInformation; }
		}

		ISDKDDProcessing ISDKManager.DDProcessing
		{
			get { return _DDProcessing; }
		}

		void ISDKManager.FdtPrint( string xmlDocument, ISDKAsyncStatus pAsyncStatus )
		{
		}

		ISDKCommServer ISDKManager.CreateCommunicationObject()
		{
			// Each call builds a new communication server bound to the current device driver and
			// the transaction manager.
			return new SDKCommServer( DTMModule, _DDCDeviceDriver, CommModule.TransactionManager );
		}

		void ISDKManager.LockGUI()
		{
		}

		void ISDKManager.UnlockGUI()
		{
		}

		/// <summary>
		/// Returns null when the variable name resolves to TLO id 0 or when the lookup throws; the
		/// exception is only traced.
		/// </summary>
		ISDKDDObjectID ISDKManager.GetObjectID( enumSDKAccessType enAccessType, string bstrVarName )
		{
			SDKDDObjectID ObjectId = null;
			short sTLOId = 0;

			try
			{
				sTLOId = _DDCDeviceDriver.GetTLOId( bstrVarName );
			}
			catch ( Exception exc )
			{
				Tracer.Exception( TRACE_MODULE.TRC_MOD_SDK_HANDLER, exc );
			}

			if ( sTLOId != 0 )
			{
				ObjectId = new SDKDDObjectID( enAccessType, sTLOId );
				ObjectId._strVarName = bstrVarName;
			}
			return ObjectId;
		}

		void ISDKManager.RequestModule( string moduleID, ISDKAsyncStatus pSDKAsyncObject )
		{
			// A null status object is rejected with an exception, because the result is reported
			// only through that object.
			if ( pSDKAsyncObject == null )
			{
				throw new Exception( "ISDKAsyncStatus parameter must not be null!" );
			}

			// Other modules are queued as jobs that ExecuteCall runs later; a request for the
			// device driver module fails immediately through the status object instead.
			if ( moduleID != c_strDeviceDriverModuleName )
			{
				((clsInvokeManager) DTMModule.JobManager).QueueJob( 
					new SDKJobRequestModule( moduleID, pSDKAsyncObject, 0, "RequestSDKModule", _JobExecuter ) );
			}
			else
			{
				pSDKAsyncObject.ErrorInformation = "It is not allowed to access DeviceDriver";
				pSDKAsyncObject.Status = enumSDKAsyncStatus.SDK_ASYNC_ERROR;
			}
		}

		void ISDKManager.Print( object PrintData, int lType, ISDKAsyncStatus pAsyncStatus )
		{
		}

		string ISDKManager.GetInstanceRelatedPath()
		{
			return DTMModule.BulkData.GetInstanceRelatedPath();
		}

		string ISDKManager.GetProjectRelatedPath()
		{
			return DTMModule.BulkData.GetProjectRelatedPath();
		}

		ISDKObjectObserver ISDKManager.GetObjectObserver( ISDKDDObjectID pDDObject )
		{
			return _ObserverManager.GetObjectObserver( pDDObject );
		}

		enumSDKQueryDisconnectResult ISDKManager.DestroyModule( string moduleID )
		{
			// DELAYED means the module manager accepted the stop request; otherwise the module
			// cannot be released now.
			enumSDKQueryDisconnectResult enRetval = enumSDKQueryDisconnectResult.SDK_REALEASE_NOT_POSSIBLE;
			if ( _ModuleManager.RequestStopSDKModule( moduleID ) )
			{
				enRetval = enumSDKQueryDisconnectResult.SDK_REALEASE_DELAYED;
			}
			return enRetval;
		}

		/**************************************************************
		* 
		* 	Message box mapping
		* 
		*/
		private static MSGBOXTYPE mapMessageBoxType( enumSDKMessageBoxTypes enType )
		{
			// Unknown SDK box types map to MSGBOX_NONE.
			MSGBOXTYPE enRetval;
			switch ( enType )
			{
				case enumSDKMessageBoxTypes.SDK_MBT_ERROR:
					enRetval = MSGBOXTYPE.MSGBOX_ERROR;
					break;
				case enumSDKMessageBoxTypes.SDK_MBT_QUESTION:
					enRetval = MSGBOXTYPE.MSGBOX_QUESTION;
					break;
				case enumSDKMessageBoxTypes.SDK_MBT_WARNING:
					enRetval = MSGBOXTYPE.MSGBOX_WARNING;
					break;
				case enumSDKMessageBoxTypes.SDK_MBT_INFORMATION:
					enRetval = MSGBOXTYPE.MSGBOX_INFORMATION;
					break;
				default:
					enRetval = MSGBOXTYPE.MSGBOX_NONE;
					break;
			}
			return enRetval;
		}

		private static MSGBOXBTNGROUP mapMessageBoxBtnGroup( enumSDKMessageBoxButtonGroup enButtons )
		{
			// Unknown button groups fall back to MSGBOXGRP_OK.
			MSGBOXBTNGROUP enRetval;
			switch ( enButtons )
			{
				case enumSDKMessageBoxButtonGroup.SDK_MBG_OKCANCEL:
					enRetval = MSGBOXBTNGROUP.MSGBOXGRP_OKCANCEL;
					break;
				case enumSDKMessageBoxButtonGroup.SDK_MBG_ABORTRETRYIGNORE:
					enRetval = MSGBOXBTNGROUP.MSGBOXGRP_ABORTRETRYIGNORE;
					break;
				case enumSDKMessageBoxButtonGroup.SDK_MBG_YESNOCANCEL:
					enRetval = MSGBOXBTNGROUP.MSGBOXGRP_YESNOCANCEL;
					break;
				case enumSDKMessageBoxButtonGroup.SDK_MBG_YESNO:
					enRetval = MSGBOXBTNGROUP.MSGBOXGRP_YESNO;
					break;
				case enumSDKMessageBoxButtonGroup.SDK_MBG_RETRYCANCEL:
					enRetval = MSGBOXBTNGROUP.MSGBOXGRP_RETRYCANCEL;
					break;
				case enumSDKMessageBoxButtonGroup.SDK_MBG_CANCELTRYCONTINUE:
					enRetval = MSGBOXBTNGROUP.MSGBOXGRP_CANCELTRYCONTINUE;
					break;
				default:
					enRetval = MSGBOXBTNGROUP.MSGBOXGRP_OK;
					break;
			}
			return enRetval;
		}

		private static MSGBOXBTN mapMessageBoxButton( enumSDKMessageBoxButton enDefault )
		{
			MSGBOXBTN enRetval;
			switch ( enDefault )
			{
				case enumSDKMessageBoxButton.SDK_MBB_OK:
					enRetval = MSGBOXBTN.MSGBOXBTN_OK;
					break;
				case enumSDKMessageBoxButton.SDK_MBB_IGNORE:
					enRetval = MSGBOXBTN.MSGBOXBTN_IGNORE;
					break;
				case enumSDKMessageBoxButton.SDK_MBB_ABORT:
					enRetval = MSGBOXBTN.MSGBOXBTN_ABORT;
					break;
				case enumSDKMessageBoxButton.SDK_MBB_NO:
					enRetval = MSGBOXBTN.MSGBOXBTN_NO;
					break;
				case enumSDKMessageBoxButton.SDK_MBB_RETRY:
					enRetval = MSGBOXBTN.MSGBOXBTN_RETRY;
					break;
				case enumSDKMessageBoxButton.SDK_MBB_CANCEL:
					enRetval = MSGBOXBTN.MSGBOXBTN_CANCEL;
					break;
				case enumSDKMessageBoxButton.SDK_MBB_YES:
					enRetval = MSGBOXBTN.MSGBOXBTN_YES;
					break;
				default:
					enRetval = MSGBOXBTN.MSGBOXBTN_NONE;
					break;
			}
			return enRetval;
		}

		/// <summary>
		/// Maps the host dialog result back to the SDK enum; unknown results become SDK_MBB_NONE.
		/// </summary>
		private static enumSDKMessageBoxButton mapMessageBoxButton( MSGBOXBTN btnReturn )
		{
			enumSDKMessageBoxButton enRetval;
			switch ( btnReturn )
			{
				case MSGBOXBTN.MSGBOXBTN_OK:
					enRetval = enumSDKMessageBoxButton.SDK_MBB_OK;
					break;
				case MSGBOXBTN.MSGBOXBTN_IGNORE:
					enRetval = enumSDKMessageBoxButton.SDK_MBB_IGNORE;
					break;
				case MSGBOXBTN.MSGBOXBTN_ABORT:
					enRetval = enumSDKMessageBoxButton.SDK_MBB_ABORT;
					break;
				case MSGBOXBTN.MSGBOXBTN_NO:
					enRetval = enumSDKMessageBoxButton.SDK_MBB_NO;
					break;
				case MSGBOXBTN.MSGBOXBTN_RETRY:
					enRetval = enumSDKMessageBoxButton.SDK_MBB_RETRY;
					break;
				case MSGBOXBTN.MSGBOXBTN_CANCEL:
					enRetval = enumSDKMessageBoxButton.SDK_MBB_CANCEL;
					break;
				case MSGBOXBTN.MSGBOXBTN_YES:
					enRetval = enumSDKMessageBoxButton.SDK_MBB_YES;
					break;
				default:
					enRetval = enumSDKMessageBoxButton.SDK_MBB_NONE;
					break;
			}
			return enRetval;
		}

		/**************************************************************
		* 
		* 	ISDKUserInteraction
		* 
		*/
		enumSDKMessageBoxButton ISDKUserInteraction.MessageBox( string moduleID, string bstrText, 
			enumSDKMessageBoxTypes enType, enumSDKMessageBoxButtonGroup enButtons, enumSDKMessageBoxButton enDefault )
		{
			// SDK enums are mapped to host enums, shown through the DTM dialog service with the
			// device name, and the pressed button is mapped back.
			MSGBOXTYPE     enBoxType  = mapMessageBoxType( enType );
			MSGBOXBTNGROUP enBtnGroup = mapMessageBoxBtnGroup( enButtons );
			MSGBOXBTN      enDefBtn   = mapMessageBoxButton( enDefault );

			MSGBOXBTN enResult = DTMModule.Dialog.FdtMessageBox( DTMModule.DtmDeviceName, bstrText, enBoxType, enBtnGroup, enDefBtn );

			enumSDKMessageBoxButton enRetval = mapMessageBoxButton( enResult );
			return enRetval;
		}

		void ISDKUserInteraction.ProgressBar( string moduleID, string bstrTitle, short sValue, bool bShow )
		{
			DTMModule.Events.OnProgress( bstrTitle, sValue, bShow );
		}

		void ISDKUserInteraction.ErrorMessage( string moduleID, string bstrErrorText )
		{
			DTMModule.Events.OnErrorMessage( bstrErrorText );
		}

		bool ISDKUserInteraction.PrivateDialogEnabled()
		{
			return DTMModule.IsPrivateDialogEnabled;
		}

		enumSDKMessageBoxButton ISDKUserInteraction.InputBox( string moduleID, string bstrText, 
			enumSDKMessageBoxTypes enType, enumSDKMessageBoxButtonGroup enButtons, enumSDKMessageBoxButton enDefault, 
			object varDefault, out object varResult )
		{
			MSGBOXTYPE     enBoxType  = mapMessageBoxType( enType );
			MSGBOXBTNGROUP enBtnGroup = mapMessageBoxBtnGroup( enButtons );
			MSGBOXBTN      enDefBtn   = mapMessageBoxButton( enDefault );

			// Uses the dialog overload without the device name; the entered value is returned
			// through varResult.
			MSGBOXBTN enResult = DTMModule.Dialog.FdtMessageBox( bstrText, enBoxType, enBtnGroup, enDefBtn, varDefault, out varResult );

			enumSDKMessageBoxButton enRetval = mapMessageBoxButton( enResult );
			return enRetval;
		}

		/**************************************************************
		* 
		* 	ISDKOnlineRequest
		* 
		*/
		void ISDKOnlineRequest.RequestOnlineConnection( string bstrModuleId, bool bRequestsOnlineConnection, ISDKAsyncStatus pAsyncStatus )
		{
			_ModuleManager.RequestOnlineConnection( bstrModuleId, bRequestsOnlineConnection, pAsyncStatus );
		}

		/**************************************************************
		* 
		* 	ISDKAuditTrail
		* 
		*/
		void ISDKAuditTrail.AuditTrailVariableEvent( ISDKModule pModule, string strVarKey, string strMenuKey, 
			string strDisplay, string strFromValue, string strToValue )
		{
			// The record is built in every case but kept only while the audit helper exists, that
			// is, after the configured-to-communication-set transition and before release.
			SDKAuditTrailData AuditData = new SDKAuditTrailData( strVarKey, strMenuKey, strDisplay, strFromValue, strToValue );
			if ( _AuditTrailHelper != null )
			{
				_AuditTrailHelper.Add( AuditData );
			}
		}

		void ISDKAuditTrail.AuditTrailFunctionEvent( ISDKModule pModule, string strFuncKey, string strMenuKey, string strDisplay )
		{
			SDKAuditTrailData AuditData = new SDKAuditTrailData( strFuncKey, strMenuKey, strDisplay );
			if ( _AuditTrailHelper != null )
			{
				_AuditTrailHelper.Add( AuditData );
			}
		}

		/**************************************************************
		* 
		* 	Private helpers
		* 
		*/
		private bool ExecuteCall( clsAsyncJob Job, bool bSynchronous )
		{
			// Returns true for every job; jobs of another type, or jobs running after the module
			// manager is gone, are ignored. The SDK async status is wrapped for the module
			// manager.
			SDKJobRequestModule RequestJob = Job as SDKJobRequestModule;
			if ( _ModuleManager != null && RequestJob != null )
			{
				_ModuleManager.GetSDKModuleInstance( RequestJob.RequestedModuleId, true, new SDKCWAsyncStatusWrapper( RequestJob.AsyncStatus ) );
			}
			return true;
		}

		private IDeviceDriver GetDeviceDriver()
		{
			IDeviceDriver DeviceDriver = null;

			// Tries five DTM types in order and returns null when DTMModule is none of them.
			if ( DTMModule is DDDeviceDTM )
			{
				DeviceDriver = ((DDDeviceDTM) DTMModule).DeviceDriver;
			}
			else if ( DTMModule is DDDeviceDTMWithoutOnlineDataDTM )
			{
				DeviceDriver = ((DDDeviceDTMWithoutOnlineDataDTM) DTMModule).DeviceDriver;
			}
			else if ( DTMModule is DDGatewayDTM )
			{
				DeviceDriver = ((DDGatewayDTM) DTMModule).DeviceDriver;
			}
			else if ( DTMModule is DDGatewayDTMWithoutOnlineDataDTM )
			{
				DeviceDriver = ((DDGatewayDTMWithoutOnlineDataDTM) DTMModule).DeviceDriver;
			}
			else if ( DTMModule is DDCommDTM )
			{
				DeviceDriver = ((DDCommDTM) DTMModule).DeviceDriver;
			}

			return DeviceDriver;
		}

	} // class DDSDKManager
} // namespace
