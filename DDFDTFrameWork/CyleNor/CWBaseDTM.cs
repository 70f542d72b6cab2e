/*
 * Implements the frame-facing side of a device DTM as a COM object. Every IDtm, IDtm2, event,
 * information and persistence entry point first checks _CurrentState, and most then call an
 * overridable Handle... hook. SetState moves the state machine forward and carries out the side
 * effects of each old→new pair on the communication module, the business object module and the
 * channels. InitializeComponents must supply these modules before configuration. Persisted data is
 * a resource table that is compressed behind a 20-byte header and shared by stream, property bag
 * and export/import. Release and release-of-communication work runs as queued jobs in ExecuteCall.
 * Dataset lock counters link UnlockDataset with the Save methods.
 */
using System;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Resources;
using System.Xml;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Jigfdt.COMInterop;
using Jigfdt.Fdt100;
using ZenbeFen.Tracer;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication;
using ZenbeFen.Communication.XmlProvider;
using ZenbeFen.JobManager;
using ZenbeFen.JobManager.FDTJob;

using CWLicenseServerWrapperLib;


namespace CyleNor
{
	/// <summary>
	/// Base implementation of the IDtm interface of the standard FDT 1.00.
	/// </summary>
	public abstract class CWBaseDTM : 
		IDtm, IDtmParameter, IDtmInformation, IDtmActiveXInformation, IDtmDocumentation, IDtmImportExport, IFdtEvents, CWBASEINTERFACESLib.ICWGUIConnProvider, UCOMIPersistStreamInit, UCOMIPersistPropertyBag, UCOMIPersist, IDtmChannel
	{
		/// <summary>
		/// Prefix for the DTM's own entries in the persisted resource table. The component
		/// manager's data is stored under this prefix plus "Components", and the other built-in
		/// keys start with the same "_DTM_" text.
		/// </summary>
		internal const string	CINTERNALPERSISTPREFIX			= "_DTM_";

		/// <summary>
		/// Persisted blob header: a 4-byte preamble, a 4-byte compressed length and a 4-byte
		/// uncompressed length fill 12 of the 20 bytes. SavePersistentData zeroes the remaining 8
		/// bytes, and the compressed data always starts at offset 20.
		/// </summary>
		const int _ciPersistentHeaderSize = 20;
		const int _ciPersistentHeaderPreambleFieldLength = 4;
		const int _ciPersistentHeaderCompressedSizeFieldLength = 4;
		const int _ciPersistentHeaderUnCompressedSizeFieldLength = 4;
		
		private const string	CSAVEDATE = "SAVEDATE";
		/// <summary>
		/// Progress text shown through Events.OnProgress while ExecuteCall requeues the shutdown
		/// job because the components could not be released yet.
		/// </summary>
		const string _cstrShutdownUserMessage = "Trigger Shut Down ...";

		#region GUI Container Guids
		/// <summary>
		/// GUID and ProgId pairs that the ActiveX lookups return when the component manager
		/// supplies none. Configuration.Container selects one pair, so each GUID must stay matched
		/// with the ProgId of the same number.
		/// </summary>
		const string GUICONTAINER1_GUID = "D6DA26C0-F84A-4FCF-8BCC-D8B9163A4629";
		const string GUICONTAINER1_PROGID = "CWBaseDTMGuiContainer.CWGuiContainer";

		const string GUICONTAINER2_GUID = "E3756265-F823-4AC2-AAE3-005F02CFE4E4";
		const string GUICONTAINER2_PROGID = "CWBaseDTMGuiContainer.CWGuiContainer2";

		const string GUICONTAINER3_GUID = "4BE9432C-3C3B-472B-B500-B7A2B87369EC";
		const string GUICONTAINER3_PROGID = "CWBaseDTMGuiContainer.CWGuiContainer3";

		const string GUICONTAINER7_GUID = "DCC7F374-2488-4936-898F-515F7077C09F";
		const string GUICONTAINER7_PROGID = "CWGUICONTAINER.GUIContainer7";
		#endregion

		#region Member variables

		/// <summary>
		/// Created on the first GetInformation call and reused afterwards. Its constructor receives
		/// whether Environment2 had run by then.
		/// </summary>
		private InformationInfo			_DtmInformation			= null;
		private ParameterInfo			_Parameter				= null;
		/// <summary>
		/// The state value that each IDtm entry point tests before acting. After construction only
		/// SetState writes it.
		/// </summary>
		private FDT_STATE				_CurrentState;
		/// <summary>
		/// Container reference handed in by Environment. ReleaseComponents sets it to null, which
		/// is why ExecuteCall reads the event interface from it before releasing.
		/// </summary>
		private IFdtContainer			_FDTContainer;
		/// <summary>
		/// Both modules are set once by InitializeComponents, which gives each module a reference
		/// to the other, and both are cleared by ReleaseComponents.
		/// </summary>
		private CWBaseComm				_CommModule;
		private CWBaseBusinessObject	_BOModule;
		private CWTracer				_Tracer;
		private DTMConfiguration		_Configuration;
		private FunctionInfo			_FunctionInfo;
		private string					_DeviceName				= "";
		private string					_DtmDataPath;
		private XmlUserInformation		_UserInfo;
		private string					_AssemblyName			= "";
		private string					_SystemTag;
		private Version					_AssemblyVersion;
		private string					_SchemaPath;
		private DeviceTypeInfo			_DeviceType;
		private bool					_PrivateDialogEnabled;
		private IFdtCommunication		_FdtCommunication;
		/// <summary>
		/// _bReleaseCommSignaled is raised by PerformPrepareToReleaseCommunication and consumed by
		/// SetState and OnPreparedToReleaseCommunication. _bReleasingComm stays true from that
		/// notification until ReleaseCommunication. _bReleaseCalled makes PrepareToRelease queue
		/// its job only once.
		/// </summary>
		private bool					_bReleaseCommSignaled	= false;
		private bool					_bReleasingComm			= false;
		private bool					_bReleaseCalled			= false;
		/// <summary>
		/// Jobs queued on this manager run through _FdtJobExecuter, that is ExecuteCall, which
		/// dispatches on the job's type.
		/// </summary>
		private clsJobManager			_JobManager;
		private delAsyncJobExecute		_FdtJobExecuter;

		/// <summary>
		/// Starts as English. SetLanguage changes it, and GetLangStringFromLangId turns it into a
		/// two-letter code.
		/// </summary>
		private int						_LanguageId				= (int)LANGUAGE_ID.LANGUAGE_ID_EN;

		/// <summary>
		/// Blob built by SavePersistentData and shared by GetSizeMax and Save, so the size reported
		/// to the frame equals the length of the bytes written afterwards. Each save path sets it
		/// back to null after writing.
		/// </summary>
		private byte[] _PersistBuffer;
		private ILicense _uLicense = null;
		
		private CLicenseStatus _LicenseStatus = null;
		private string _FrameInfo = "";
		
		#region Persistent data . . .
		/// <summary>
		/// _SyncPersistency serialises every load and save path. _bPersistRead tells Save that
		/// GetSizeMax has already filled _PersistBuffer. _bIgnoreSaveRequest is set by the
		/// save-request timeout so that the next release pass no longer asks for a save.
		/// </summary>
		private object	_SyncPersistency = new object();
		private bool	_bPersistRead		= false;
		private	bool	_bIgnoreSaveRequest	= false;
		#endregion
		#region IDtmXmlProvider
		private BaseXmlProvider			_XmlProvider;
		#endregion
		#region Timeout for storing separately controlled parameters
		/// <summary>
		/// One-shot timer that the constructor creates disabled (due time and period -1).
		/// ChangeTimer4SaveRequest arms it for two seconds when a save is requested during release.
		/// </summary>
		System.Threading.Timer			_TimeOut4SaveRequest;
		#endregion
		#region Channels. . . 
		private	CWChannelCollection		_ChannelCollection = null;
		#endregion
		#region Component Management . . .
		private ComponentManager		_PacComponents;
		#endregion
		#region PacAuditTrail . . .
		private PacAuditTrail			_PacAuditTrail;
		#endregion		
		#endregion
		/// <summary>
		/// Set by Environment2 after a successful Environment call, and passed to InformationInfo
		/// when GetInformation first builds it.
		/// </summary>
		private bool _Environment2Called=false;
		private string _SystemGuiLabel = "";
		protected abstract bool HandleIDtm_SetCommunication(IFdtCommunication communication);
		protected abstract void HandleIDtmInformation_GetInformation(ref InformationInfo DtmInfo);
		protected abstract bool CalculateParameters (ref ParameterInfo ParameterInfo );

		
		///<summary>
		/// Grants full access on the given path to everyone.
		///</summary>		
		[DllImport("GrantFileAccess")]
		public static extern bool GrantEveryoneFullAccess(string pathName);


		/// <summary>
		/// Gets the current FDT state.
		/// <x:seealso cref=	"FDT_STATE"/>
		/// </summary>
		public FDT_STATE CurrentState
		{
			get	{	return _CurrentState;	}
		}

		/// <summary>
		/// Gets the <see cref="IFdtContainer"/> interface of the Frame which offers services to be called by the DTM.
		/// </summary>
		protected internal IFdtContainer FdtContainer
		{
			get	{	return _FDTContainer;	}
		}

		/// <summary>
		/// Gets a reference to the object that contains the communication core of the DTM.
		/// </summary>
		public CWBaseComm CommModule
		{
			get	{	return _CommModule;	}
		}

		/// <summary>
		/// Gets a reference to the object that contains the business logic of the DTM.
		/// </summary>
		public CWBaseBusinessObject BOModule
		{
			get	{	return _BOModule;	}
		}

		/// <summary>
		/// Gets a reference to the object that provides dynamical switchable trace
		/// functionality.
		/// <para>Trace settings can be modified through XML configuration document
		/// DebugCfg.xml, that is located in the DTMs data path.</para>
		/// </summary>
		public CWTracer Tracer
		{
			get	{	return _Tracer;	}
		}

		/// <summary>
		/// Gets the DTM's configuration object.
		/// </summary>
		public DTMConfiguration Configuration
		{
			get { return _Configuration; }
		}

		/// <summary>
		/// Returns the actual <see cref="InformationInfo"/> object.
		/// <para>Can be evaluated when <c>IDtm.GetInformation()</c> was called.</para>
		/// </summary>
		public InformationInfo DtmInformation
		{
			get	{	return _DtmInformation;	}
		}

		/// <summary>
		/// Returns the actual <see cref="ParameterInfo"/> object.
		/// </summary>
		public ParameterInfo Parameter
		{
			get { return _Parameter; }
		}


		/// <summary>
		/// Returns the actual <see cref="FunctionInfo"/> object.
		/// Can be evaluated when <c>IDtm.GetFunctions()</c> was called.
		/// </summary>
		public FunctionInfo Functions
		{
			get	{	return _FunctionInfo;	}
		}

		/// <summary>
		/// Returns path to data (DFO) path of the DTM.
		/// </summary>
		public string DtmDataPath
		{
			get	{	return _DtmDataPath;	}
		}


		internal string SetDtmDataPath
		{
			set
			{
				// Trailing backslashes are stripped, so "C:\Data\" is stored as "C:\Data".
				_DtmDataPath = value.TrimEnd(new char[] { '\\' });
			}
		}

		///<summary>
		/// Returns user information object.
		/// </summary>
		public XmlUserInformation UserInfo
		{
			get { return _UserInfo; }
		}

		/// <summary>
		/// Returns system tag of the device the DLL is connected to.
		/// </summary>
		public string SystemTag
		{
			get { return _SystemTag; }
		}

		/// <summary>
		/// Returns Device Name.
		/// </summary>
		public string DtmDeviceName
		{
			get {	return _DeviceName;}
		}

		internal string SetDtmDeviceName
		{
			set	{	_DeviceName = value;}
		}

		/// <summary>
		/// Returns Assembly Name.
		/// </summary>
		public string AssemblyName
		{
			get	{	return _AssemblyName;	}
		}

		/// <summary>
		/// Returns values of AssemblyInfo: AssemblyVersion
		/// </summary>
		public Version AssemblyVersion
		{
			get { return _AssemblyVersion; }
		}



		/// <summary>
		/// Returns XMLSchemaPath.
		/// </summary>
		public string XMLSchemaPath
		{
			get { return _SchemaPath; }
		}


		/// <summary>
		/// <para>Returns <see cref="DeviceTypeInfo"/> object, that contains the device type and revision
		/// information of the device the DTM is a driver for.</para>
		/// </summary>
		public DeviceTypeInfo ThisDeviceType
		{
			get { return _DeviceType; }
		}

		/// <summary>
		/// <para>Returns the state of the <c>PrivateDialogEnabled</c> property.</para>
		/// </summary>
		public bool IsPrivateDialogEnabled
		{
			get { return _PrivateDialogEnabled; }
		}

		/// <summary>
		/// Gets the <see cref="IFdtCommunication"/> object of the Frame which provides communication
		/// services.
		/// </summary>
		internal IFdtCommunication FdtCommunication
		{
			get	{	return _FdtCommunication;	}
			set	{	_FdtCommunication = value;	}
		}

		/// <summary>
		/// Returns identifier of current language.
		/// </summary>
		public int LanguageId
		{
			get	{	return _LanguageId;	}
		}


		internal bool ReleaseCommSignaled
		{
			get	{	return _bReleaseCommSignaled;	}
			set	{	_bReleaseCommSignaled = value;	}
		}

		internal bool ReleasingComm
		{
			get	{	return _bReleasingComm;	}
		}

		internal bool ReleaseCalled
		{
			get	{	return _bReleaseCalled;	}
		}

		public clsJobManager JobManager
		{
			get	{	return _JobManager;	}
		}

		internal delAsyncJobExecute FdtJobExecuter
		{
			get	{	return _FdtJobExecuter;	}
		}

		public ILicense License
		{
			set	{	_uLicense = value;	}
			get	{	return _uLicense;	}
		}

		public CLicenseStatus LicenseStatus
		{
			set	{	_LicenseStatus = value;	}
			get	{	return _LicenseStatus;	}
		}

		public string FrameInfo
		{
			get
			{
				return _FrameInfo;
			}
		}

		public string SystemGuiLabel
		{
			get
			{
				return _SystemGuiLabel;
			}
		}

		public CWChannelCollection ChannelCollection
		{
			get	{	return _ChannelCollection;	}
		}

		#region DTM lifecycle methods

		/// <summary>
		/// Constructor, that initializes the DTM class. 
		/// It will be called implicitly when DTM is instanciated.
		/// </summary>
		public CWBaseDTM()
		{
			// get DTM Name
			{
				string	strFullName	= GetType().Assembly.FullName;
				_AssemblyName = strFullName.Substring(0, strFullName.IndexOf(','));
				Assembly assemblyInfo = GetType().Assembly;
				if (assemblyInfo != null )
				{ 
					AssemblyName assemlyNameObject = assemblyInfo.GetName();

					if (assemlyNameObject != null )
						_AssemblyVersion = assemlyNameObject.Version;
				}

				// The data path is the assembly location without its extension, e.g.
				// "C:\Dtm\MyDtm.dll" becomes "C:\Dtm\MyDtm". The tracer below reads DebugCfg.xml
				// from that folder.
				_DtmDataPath = GetType().Assembly.Location;
				_DtmDataPath = _DtmDataPath.Substring(0, _DtmDataPath.LastIndexOf('.'));
				
			}

			// tracer initialization. . .
			_Tracer = new CWTracer();
			// The tracer is set up before the first SetState call, so the CONSTRUCTED transition
			// is already traced.
			_Tracer.Initialize(AssemblyName, Path.Combine(DtmDataPath, "DebugCfg.xml"));

			// fdt communciation . . .
			SetState (FDT_STATE.STATE_CONSTRUCTED);

			// components? . . .
			_CommModule = null;
			_BOModule = null;

			// load default configuration . . .
			_Configuration = new DTMConfiguration();

			// create JobManager . . .
			_JobManager = new clsJobManager(false, -1, GetType(), AssemblyName);
			// ExecuteCall is the single executor for every job this class queues: release, save
			// request, closing ActiveX controls, shutdown and release of communication.
			_FdtJobExecuter				= new delAsyncJobExecute(ExecuteCall);

			// create XML provider . . .
			_XmlProvider = new BaseXmlProvider(this);

			// create Channel Collection . . .
			_ChannelCollection = new CWChannelCollection(this);

			// create TimeOut4SaveRequest . . .
			_TimeOut4SaveRequest = new System.Threading.Timer(new TimerCallback(TimeOut4SaveRequest_Callback), null, -1, -1);
		}

		/// <summary>
		/// Additional destructor is needed, in order to clean up explicitly
		/// </summary>
		~CWBaseDTM()
		{
			// The finalizer only drops the two references. Components, packages and channels are
			// released by ReleaseComponents during shutdown, not here.
			_Tracer				= null;
			_TimeOut4SaveRequest = null;
		}

		public string GetCurrentLangIdString()
		{
			return GetLangStringFromLangId (_LanguageId);
		}

		/// <summary>
		/// Identifiers that are not listed fall back to "en", the same as the default language.
		/// </summary>
		public string GetLangStringFromLangId (Int32 langId)
		{
			string _langId = "";

			switch ( (LANGUAGE_ID)langId )
			{
				case LANGUAGE_ID.LANGUAGE_ID_DE:
					_langId = "de";
					break;
				case LANGUAGE_ID.LANGUAGE_ID_EN:
					_langId = "en";
					break;
				case LANGUAGE_ID.LANGUAGE_ID_ES:
					_langId = "es";
					break;
				case LANGUAGE_ID.LANGUAGE_ID_FR:
					_langId = "fr";
					break;
				case LANGUAGE_ID.LANGUAGE_ID_IT:
					_langId = "it";
					break;
				case LANGUAGE_ID.LANGUAGE_ID_JP:
					_langId = "jp";
					break;
				case LANGUAGE_ID.LANGUAGE_ID_CN:
					_langId = "cn";
					break;
				default:
					_langId = "en";
					break;
			}
			return _langId;
		}


		#endregion
		
		#region Internal methods

		/// <summary>
		/// Locks the state machine of a DTM, so that the current state doesn't
		/// change on unexpected events in the other thread.
		/// The return value contains the information whether the DTM is locked
		/// properly.
		/// </summary>
		/// <param name="fdtStates">
		/// a list of one or more states that are queried to be the current state.
		/// </param>
		/// <returns>
		/// <c>true</c>, if the queried state is the current state
		/// <c>false</c>, if not
		/// </returns>
		internal bool CheckState(params FDT_STATE[] fdtStates)
		{
			// Returns true as soon as one of the given states equals the current state. With no
			// states given, the result is false.
			bool bResult = false;

			lock (this)
			{
				foreach (FDT_STATE state in fdtStates)
				{
					if (state == _CurrentState)
					{
						bResult = true;
						break;
					}
				}
			}

			return bResult;
		}

		/// <summary>
		/// Sets a new state.
		/// Should be called only within the IDtm interface methods of the DTM.
		/// </summary>
		/// <param name="newState">
		/// specifies the new state of the DTM.
		/// </param>
		/// <returns>
		/// always <c>true</c>.
		/// </returns>
		internal bool SetState(FDT_STATE newState)
		{
			if ((Tracer != null) && Tracer.IsEnabled)
			{
				Tracer.TraceIn();
				Tracer.Trace(TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "State change: " + _CurrentState.ToString() + "->" + newState.ToString());
			}

			// The old state is kept because most actions below depend on the pair of old and new
			// state, not on the new state alone.
			FDT_STATE oldState = _CurrentState;
			_CurrentState = newState;

			// MODULEGONE is set only after ReleaseComponents has released the delegates package.
			// Reading Delegates here would create a new package through its lazy getter.
			if (newState != FDT_STATE.STATE_MODULEGONE)
				Delegates.OnStateChange(oldState, newState);

			try
			{
				if (newState == FDT_STATE.STATE_CONFIGURED)
				{
					// Entering CONFIGURED clears the connect-attempt flag that the TRYCONNECT
					// branch sets.
					CommModule.TriedConnect = false;
					#region Call OnConfigured() after first configuration
					// Only the step from SETDTMDEVICE counts as first configuration. Later
					// arrivals in CONFIGURED come from ReleaseCommunication out of DISCONNECTED
					// and repeat neither OnConfigured nor ComponentsConfigured.
					if (oldState == FDT_STATE.STATE_SETDTMDEVICE)
					{
						// An exception from the override is only traced, so both modules still
						// receive ComponentsConfigured.
						try { OnConfigured(); }
						catch(Exception e)
						{
							Tracer.Exception(TRACE_MODULE.TRC_FDT_BASE, "Exception during DTMModule->OnConfigured call", e);
						}

						CommModule.ComponentsConfigured();
						BOModule.ComponentsConfigured();
					}
					#endregion
				}
				else if (newState == FDT_STATE.STATE_TRYCONNECT)
				{
					CommModule.TriedConnect = true;
				}
					#region handle disconnect
				else if (oldState == FDT_STATE.STATE_DISCONNECTING && newState == FDT_STATE.STATE_DISCONNECTED)
				{
					// This pair is matched here first, so it raises the offline event, informs the
					// XML converter and, when a release of communication is pending, completes it.
					// On this path the channels receive no connection result.
					Events.OnOnlineStateChanged (false);

					//other EventHolders possibly have to notify their events too
					if (CommModule.XMLConverter != null)
					{
						CommModule.XMLConverter.OnDisconnect();
					}

					if (ReleaseCommSignaled)
						OnPreparedToReleaseCommunication ();

				}
					#endregion
					#region handle connect TRY / FAIL / or SUCCESS
				else if (oldState == FDT_STATE.STATE_TRYCONNECT && newState == FDT_STATE.STATE_CONNECTING)
				{
					// If release of communication was requested while connecting, a disconnect is
					// asked for as soon as the attempt moves on. The release then completes when
					// the state reaches DISCONNECTED.
					Events.OnOnlineStateChanged (true);

					if (ReleaseCommSignaled)
						CommModule.DisconnectRequest();

				}
				else if (oldState ==  FDT_STATE.STATE_CONNECTING && newState ==  FDT_STATE.STATE_CONNECTED)
				{
					if (DTMHasChannels() == true)
					{
						// The cast to CWCommDTM needs the concrete class to derive from it.
						// DTMHasChannels is tested first, so DTMs without channels never reach the
						// cast.
						foreach (CWChannel aChannel in ((CWCommDTM)this).ChannelCollection)
							aChannel.ConnectionResult (true);
					}

					if (ReleaseCommSignaled)
						CommModule.DisconnectRequest();

				}
				else if ((oldState ==  FDT_STATE.STATE_CONNECTING && newState ==  FDT_STATE.STATE_DISCONNECTING) ||
					(oldState ==  FDT_STATE.STATE_CONNECTING && newState ==  FDT_STATE.STATE_DISCONNECTED) ||
					(oldState ==  FDT_STATE.STATE_DISCONNECTING && newState ==  FDT_STATE.STATE_DISCONNECTED)
					)
				{
					// A connect attempt that ends without CONNECTED is reported to the frame as
					// offline and to every channel as a failed connection.
					Events.OnOnlineStateChanged (false);

					//other EventHolders possibly have to notify their events too
					if (CommModule.XMLConverter != null)
					{
						CommModule.XMLConverter.OnDisconnect();
					}

					if (DTMHasChannels() == true)
					{
						foreach (CWChannel aChannel in ((CWCommDTM)this).ChannelCollection)
							aChannel.ConnectionResult (false);
					}
				}
				else if (oldState ==  FDT_STATE.STATE_CONNECTED &&
						newState ==  FDT_STATE.STATE_DISCONNECTED
						)
				{
					// Losing an established connection aborts the channels' open communication
					// links instead of reporting a connection result.
					if (DTMHasChannels() == true)
					{
						foreach (CWChannel aChannel in ((CWCommDTM)this).ChannelCollection)
							aChannel.AbortAllCommLinks ();
					}
				}
				else if (oldState ==  FDT_STATE.STATE_TRYCONNECT &&
					newState ==  FDT_STATE.STATE_CONNECTED
					)
				{
					Events.OnOnlineStateChanged (true);

					if (DTMHasChannels() == true)
					{
						foreach (CWChannel aChannel in ((CWCommDTM)this).ChannelCollection)
							aChannel.ConnectionResult (true);
					}

					if (ReleaseCommSignaled)
						CommModule.DisconnectRequest();
				}
					#endregion

				#region handle disconnect FAIL
				else if (oldState ==  FDT_STATE.STATE_DISCONNECTING &&
					newState ==  FDT_STATE.STATE_CONNECTED
					)
				{
					// A failed disconnect leaves the DTM online, and only a trace records it.
					if(Tracer != null && Tracer.IsEnabled)
						Tracer.Trace(TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_COMPLETE, "Disconnect failed. Returning to Online state");
				}
				else if (oldState ==  FDT_STATE.STATE_TRYCONNECT &&
					(newState ==  FDT_STATE.STATE_DISCONNECTED) && 
					(DTMHasChannels() == true)  
					)
				{
					foreach (CWChannel aChannel in ((CWCommDTM)this).ChannelCollection)
						aChannel.ConnectionResult (false);
				}
				#endregion
			}
			catch (Exception eSetState)
			{
				// Exceptions from any transition action are traced. The new state was already
				// stored above and stays in effect.
				Tracer.Exception (TRACE_MODULE.TRC_FDT_BASE, "Exception within handling of StateChange", eSetState);
			}

			if ((Tracer != null) && Tracer.IsEnabled)
				Tracer.TraceOut();

			return (true);
		}

		#endregion

		#region CWBaseDTM - overridables

		/// <summary>
		/// Acts only on the first call that brings a communication module while neither module is
		/// set. The business object is optional, and each module is initialised with a reference to
		/// the other. A new license status object is created on every call, whatever the result.
		/// </summary>
		protected virtual bool InitializeComponents(CWBaseComm CommModule, CWBaseBusinessObject BOModule)
		{
			Tracer.TraceIn();

			bool	bResult	= false;

			if(_CommModule == null && _BOModule == null && CommModule != null)
			{
				_CommModule		= CommModule;
				_CommModule.InitializeComponents (this, BOModule, _Tracer);

				bResult			= true;

				if (BOModule != null)
				{
					_BOModule	= BOModule;
					_BOModule.InitializeComponents (this, CommModule, _Tracer);
				}
			}
			_LicenseStatus = new CLicenseStatus(this);

			Tracer.TraceOut();

			return bResult;
		}

		/// <summary>
		/// Hook that SetState runs once, on the first SETDTMDEVICE to CONFIGURED transition, before
		/// the modules' ComponentsConfigured calls.
		/// </summary>
		protected virtual void OnConfigured()
		{
		}

		/// <summary>
		/// Returns false while the component manager refuses to release, and in that case releases
		/// nothing but the license status. ExecuteCall reads false as "try again later" and
		/// requeues the shutdown job.
		/// </summary>
		protected virtual bool ReleaseComponents()
		{
			bool	bResult	= (_PacComponents == null);

			Tracer.Trace (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "*** Releasing components ... ***");

			if (_LicenseStatus != null)
			{
				_LicenseStatus.Dispose ();
				_LicenseStatus = null;
			}

			if (_PacComponents != null)
			{
				// The assignment inside the condition lets the manager's own release result decide
				// whether everything else is released.
				if (bResult = _PacComponents.Release ( ) )
				{
					_PacComponents					= null;
				}
			}

			if (bResult == true)
			{
				if (_FunctionInfo != null)
				{
					_FunctionInfo.Release();
					_FunctionInfo = null;
				}

				if (_Parameter != null)
				{
					_Parameter						= null;
				}

				if (_CommModule != null)
				{
					_CommModule.ReleaseComponents();
					_CommModule					= null;
				}

				if (_BOModule != null)
				{
					_BOModule.ReleaseComponents();
					_BOModule						= null;
				}

				// The container reference is dropped after the modules, so anything that reads
				// FdtContainer afterwards gets null.
				_FDTContainer						= null;

				if (_PacTopology != null)
				{
					_PacTopology.Release	( );
					_PacTopology						= null;
				}

				if (_PacEvents != null)
				{
					_PacEvents.Release	( );
					_PacEvents							= null;
				}

				if (_PacScanEvents != null)
				{
					_PacScanEvents.Release	( );
					_PacScanEvents						= null;
				}

				if (_PacDelegates != null)
				{
					_PacDelegates.Release	( );
					_PacDelegates						= null;
				}

				
				if (_PacDialog != null)
				{
					_PacDialog.Release	( );
					_PacDialog							= null;
				}

				if (_PacBulkData != null)
				{
					_PacBulkData.Release	( );
					_PacBulkData						= null;
				}

				if (_PacActiveX != null)
				{
					_PacActiveX.Release	( );
					_PacActiveX						= null;
				}
				
				if (_PacResource != null)
				{
					_PacResource.Release	( );
					_PacResource							= null;
				}

				if (_ChannelCollection != null)
				{
					_ChannelCollection.Dispose  ( );
					_ChannelCollection = null;
				}


				// Configuration is read for the collection flag before it is cleared as the last
				// step.
				if (Configuration.TriggerGCOnShutDown)
					System.GC.Collect(3);

				_Configuration						= null;
			}

			return (bResult);
		}

		#endregion

		#region registry setup

		/// <summary>
		/// Creates the subkey if it is missing, reopens it for writing, and stores the same display
		/// name as the default value and as the value named "409".
		/// </summary>
		private static void CreateFDTKey (Microsoft.Win32.RegistryKey mainKey, string strSubKey, string strValue)
		{
			mainKey.CreateSubKey(strSubKey);
			Microsoft.Win32.RegistryKey subKey = mainKey.OpenSubKey(strSubKey, true);
			subKey.SetValue("", strValue);
			subKey.SetValue("409", strValue);
			subKey.Close();
		}

		/// <summary>
		/// Marks the COM class as implementing the first category listed below, and registers
		/// display names for all ten categories. OpenSubKey returns null when the class's
		/// Implemented Categories key is missing, so the class must already be registered.
		/// </summary>
		protected static void RegisterAll(string key, string ClassId)
		{
			Microsoft.Win32.RegistryKey regSubKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("CLSID\\{" + ClassId + "}\\Implemented Categories", true);
			regSubKey.CreateSubKey("{036D1490-387B-11D4-86E1-00E0987270B9}");
			regSubKey.Close();

			//reg COmponent Category
			Microsoft.Win32.RegistryKey regSubKey2 = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("Component Categories", true);

			CreateFDTKey(regSubKey2, "{036D1490-387B-11D4-86E1-00E0987270B9}", "FDT DTM");
			CreateFDTKey(regSubKey2, "{036D1493-387B-11D4-86E1-00E0987270B9}", "FDT DTM Channel");
			CreateFDTKey(regSubKey2, "{036D1494-387B-11D4-86E1-00E0987270B9}", "FDT DTM Communication");
			CreateFDTKey(regSubKey2, "{036D1491-387B-11D4-86E1-00E0987270B9}", "FDT DTM Device");
			CreateFDTKey(regSubKey2, "{036D1496-387B-11D4-86E1-00E0987270B9}", "FDT DTM Included Presentation");
			CreateFDTKey(regSubKey2, "{036D1492-387B-11D4-86E1-00E0987270B9}", "FDT DTM Module");
			CreateFDTKey(regSubKey2, "{036D1495-387B-11D4-86E1-00E0987270B9}", "FDT DTM Presentation ActiveXControl");
			CreateFDTKey(regSubKey2, "{036D1498-387B-11D4-86E1-00E0987270B9}", "FDT FIELDBUS Hart");
			CreateFDTKey(regSubKey2, "{036D1497-387B-11D4-86E1-00E0987270B9}", "FDT FIELDBUS Profibus DPV0");
			CreateFDTKey(regSubKey2, "{036D1499-387B-11D4-86E1-00E0987270B9}", "FDT FIELDBUS Profibus DPV1");
		}

		/// <summary>
		/// Removes only the category that RegisterAll added to this class. The category names under
		/// Component Categories stay registered.
		/// </summary>
		protected static void UnregisterAll(string key, string ClassId)
		{
			Microsoft.Win32.RegistryKey regSubKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("CLSID\\{" + ClassId + "}\\Implemented Categories", true);
			regSubKey.DeleteSubKey("{036D1490-387B-11D4-86E1-00E0987270B9}");
			regSubKey.Close();
		}

		#endregion
		
		#region Dataset Lock/Unlock

		/// <summary>
		/// _iHasDatasetLock counts this DTM's own nested locks. _iIsDatasetLocked counts frame
		/// notifications that another party holds the dataset. _bIsUnlockSequenceExpected marks a
		/// final unlock that waits for a Save to complete it. All three are guarded by
		/// _SyncLocking.
		/// </summary>
		bool _bIsUnlockSequenceExpected	= false;
		int _iIsDatasetLocked	= 0;
		int _iHasDatasetLock	= 0;
		object _SyncLocking					= new object();

		/// <summary>
		/// Gets whether Dataset is locked (read by someone else) at the moment.
		/// </summary>
		public bool IsDatasetLocked
		{
			get {
				lock (_SyncLocking)
					return _iIsDatasetLocked>0;
			}
		}

		/// <summary>
		/// Gets whether we have a lock on the Dataset at the moment.
		/// </summary>
		public bool HasDatasetLock
		{
			get {
				lock (_SyncLocking)
					return _iHasDatasetLock>0;
			}
		}

		/// <summary>
		/// Locks Dataset.
		/// </summary>
		/// <returns><c>true</c> if successful, otherwise <c>false</c></returns>
		internal bool LockDataset()
		{
			// Refuses while another party holds the dataset. Only the first nested call asks the
			// container; later calls just raise the count, e.g. two calls leave the count at 2
			// with one container lock.
			Tracer.TraceIn();
			bool	bResult						= false;

			lock (_SyncLocking)
			{
				// The properties take _SyncLocking again, which works because Monitor locks are
				// re-entrant for the owning thread.
				if (IsDatasetLocked == false)
				{
					if (HasDatasetLock == false)
					{
						if (FdtContainer.LockDataSet (SystemTag) == true)
						{
							if (Tracer.IsEnabled)
								Tracer.Trace(TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_COMPLETE, "Locking DataSet");

							_iHasDatasetLock++;
							bResult = true;
						}
						else
						{
							if (Tracer.IsEnabled)
								Tracer.Trace(TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_COMPLETE, "Locking of DataSet FAILED");

							// When the container refuses, the business object is told that the
							// dataset is locked, and false is returned.
							BOModule.LockDataset();
							bResult = false;
						}
					}
					else
					{
						_iHasDatasetLock++;
						bResult = true;
					}
				}
			}
			Tracer.TraceOut();
			return bResult;
		}

		/// <summary>
		/// Releases Dataset lock.
		/// </summary>
		/// <returns><c>true</c> if successful, otherwise <c>false</c></returns>
		internal bool UnlockDataset()
		{
			Tracer.TraceIn();
			bool bResult	= false;
			bool	bSaveRequest					= false;

			lock (_SyncLocking)
			{
				if (IsDatasetLocked == false)	//something has locked the read-access of the Dataset, which we should respect
				{
					if (HasDatasetLock)	//and we also have a lock
					{
						bResult = true;

						
						if (_iHasDatasetLock-1==0)	//possibly we had locked the Dataset by multuple calls to LockDataset(), so we can unlock it now only, if this is the last reference to the lock
						{
								
							// While the data is still in DOWNLOAD storage state the count is not
							// lowered here. A save request goes out after the lock is left, and
							// the stream or property-bag Save lowers the count. Example: a count
							// of 1 stays 1 until Save brings it to 0 and passes true as the
							// post-processing flag.
							if(Parameter.StorageState == ZenbeFen.BaseDefinitions.STORAGE_STATE.DOWNLOAD)
							{
								if (Tracer.IsEnabled)
									Tracer.Trace(TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "Sending SaveRequest");

								bSaveRequest						= true;
								_bIsUnlockSequenceExpected			= true;
							}
							else
							{
								// In any other storage state the count drops and the container
								// unlock is called. A refused unlock is reported to the user, and
								// the count stays lowered.
								_iHasDatasetLock--;

								if (FdtContainer.UnlockDataSet (SystemTag) == true)
								{
									if (Tracer.IsEnabled)
										Tracer.Trace(TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_COMPLETE, "Unlocking DataSet");
								}
								else
								{
									if (Tracer.IsEnabled)
										Tracer.Trace(TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_COMPLETE, "Unlocking DataSet FAILED");

									Events.OnErrorMessage ("ERROR! Cannot unlock database!");

									bResult = false;
								}
							}
						}
						else	//we don't unlock it now, possibly we have other outstanding locks!
						{
							_iHasDatasetLock--;
						}
					}
					else	//strange case: we don't have the lock at all, so how can it be a valid unlock attempt?
					{
						Tracer.Error(TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "UnlockCounter is wrong"); 
					}
				}
			}	//lock

			//following code has been pulled out of the lock block for the user could otherwise possibly
			//be blocked.
			if(bSaveRequest)
			{
				// The request goes out only when no license is attached or the license allows
				// saving. Otherwise the count is lowered only by a later save.
				if(License == null || License.SaveAllowed)
				{
					_FDTContainer.SaveRequest(SystemTag);
				}
			}

			Tracer.TraceOut();

			return bResult;
		}

		#endregion

		#region Convenience classes

		/// <summary>
		/// Each package below is created on first access and is passed the container reference held
		/// at that moment. ReleaseComponents releases and clears them, so a later access creates a
		/// fresh one.
		/// </summary>
		PacTopology					_PacTopology													= null;
		public PacTopology Topology
		{
			get	
			{
				if (_PacTopology == null)
				{
					if (Tracer.IsEnabled)
						Tracer.Trace (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "Starting Package <Topology>" );

					_PacTopology = new PacTopology (this, _FDTContainer);
				}
				return _PacTopology;
			}
		}

		PacEvents						_PacEvents												= null;
		public PacEvents Events
		{
			get	
			{
				if (_PacEvents == null)
				{
					if (Tracer.IsEnabled)
						Tracer.Trace (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "Starting Package <Events>" );

					_PacEvents = new PacEvents (this, _FDTContainer);
				}
				return _PacEvents;
			}
		}

		PacScanEvents					_PacScanEvents													= null;
		public PacScanEvents ScanEvents
		{
			get	
			{
				if (_PacScanEvents == null)
				{
					if (Tracer.IsEnabled)
						Tracer.Trace (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "Starting Package <ScanEvents>" );

					_PacScanEvents = new PacScanEvents (_FDTContainer);
				}
				return _PacScanEvents;
			}
		}

		PacDelegates					_PacDelegates													= null;

		public PacDelegates Delegates
		{
			get	
			{
				if (_PacDelegates == null)
				{
					if (Tracer.IsEnabled)
						Tracer.Trace (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "Starting Package <Delegates>" );

					_PacDelegates = new PacDelegates (this);
				}
				return _PacDelegates;
			}
		}	

		PacDialog						_PacDialog												= null;

		public PacDialog Dialog
		{
			get	
			{
				if (_PacDialog == null)
				{
					if (Tracer.IsEnabled)
						Tracer.Trace (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "Starting Package <Dialog>" );

					_PacDialog = new PacDialog (this, _FDTContainer);
				}
				return _PacDialog;
			}
		}

		PacBulkData						_PacBulkData													= null;

		public PacBulkData BulkData
		{
			get	
			{
				if (_PacBulkData == null)
				{
					if (Tracer.IsEnabled)
						Tracer.Trace (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "Starting Package <BulkData>" );

					_PacBulkData = new PacBulkData (this, _FDTContainer);
				}
				return _PacBulkData;
			}
		}
	
		PacActiveX						_PacActiveX													= null;

		public PacActiveX ActiveX 
		{
			get	
			{
				if (_PacActiveX == null)
				{
					if (Tracer.IsEnabled)
						Tracer.Trace (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "Starting Package <ActiveX>" );

					_PacActiveX = new PacActiveX (this, _FDTContainer);
				}
				return _PacActiveX;
			}
		}
	
		PacResource						_PacResource													= null;

		public PacResource Resource 
		{
			get	
			{
				if (_PacResource == null)
				{
					if (Tracer.IsEnabled)
						Tracer.Trace (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "Starting Package <Resource>" );

					_PacResource = new PacResource (this);
				}
				return _PacResource;
			}
		}

		/// <summary>
		/// Also created on first access with the modules set at that time. A first access before
		/// InitializeComponents therefore gives it null modules.
		/// </summary>
		public ComponentManager Components 
		{
			get
			{
				if (_PacComponents == null)
				{
					_PacComponents = new ComponentManager();
					_PacComponents.InitializeComponent(this, _CommModule, _BOModule);
				}
				return _PacComponents;
			}
		}
		
		public PacAuditTrail AuditTrail
		{
			get
			{
				if (_PacAuditTrail == null)	_PacAuditTrail = new PacAuditTrail (this, FdtContainer);
				return	_PacAuditTrail;
			}
		}

		#endregion

		#region Convenience Handler . . .
		/// <summary>
		/// The component manager itself serves as the GUI connector.
		/// </summary>
		protected virtual CWBASEINTERFACESLib.ICWGUIConnector HandlerICWGuiConnector_GetGuiConnector()
		{	
			return Components;
		}
		#endregion

		#region License checking methods
		/// <summary>
		/// The default accepts every device. Config refuses configuration when an override returns
		/// false.
		/// </summary>
		protected virtual bool CheckLicense (string DtmDeviceName)
		{
			return true;
		}

		protected virtual void UncheckLicense ()
		{
			;
		}

		/// <summary>
		/// Only a refused instantiation produces a message here. Other operations produce nothing
		/// unless this method is overridden.
		/// </summary>
		protected virtual void OperationNotLicensed (LICENSE_OPERATION licenseOperation)
		{
			switch (licenseOperation)
			{
				case LICENSE_OPERATION.LIC_INSTANTIATION:	//instantiation not licensed
					Events.OnErrorMessage ("You don't have a valid license for instantiation of " + DtmDeviceName);
					break;
			}
		}

		public virtual void Handle_OnLicenseServerLost()
		{
		}

		public virtual void Handle_OnLicenseStateChanged(bool bOldState, bool bNewState)
		{
		}

		/// <summary>
		/// When the default flag is set, the result is License_Default whatever the other flags
		/// say. Otherwise the test flag decides, then the online flag. The demo flag never changes
		/// the result. Example: Online and Test set with Default clear gives License_Test.
		/// </summary>
		public virtual enumLicenseStatus GetLicenseStatus()
		{
			enumLicenseStatus status = enumLicenseStatus.None;

			if (_uLicense != null)
			{
				if (_uLicense.DefaultLicense == true && _uLicense.OnlineLicense == true ||
					_uLicense.DefaultLicense == true && _uLicense.OnlineLicense == true && _uLicense.DemoLicense == true ||
					_uLicense.DefaultLicense == true && _uLicense.TestLicense == true ||
					_uLicense.DefaultLicense == true && _uLicense.TestLicense == true && _uLicense.DemoLicense == true ||
					_uLicense.DefaultLicense == true)
				{
					status = enumLicenseStatus.License_Default;
				}
				else if (_uLicense.TestLicense == true ||
					_uLicense.TestLicense == true && _uLicense.DemoLicense == true)
				{
					status = enumLicenseStatus.License_Test;
				}
				else if (_uLicense.OnlineLicense == true ||
					_uLicense.OnlineLicense == true && _uLicense.DemoLicense == true)
				{
					status = enumLicenseStatus.License_Online;
				}
			}
			return status;
		}


		/// <summary>
		/// Maps the status to labels in the "__LICENSE" resource group. With no license object, or
		/// no flags set, the status line is hidden and its text emptied.
		/// </summary>
		public virtual void ConfigureLicenseStatus()
		{
			if (_LicenseStatus != null)
			{
				enumLicenseStatus status = GetLicenseStatus();

				switch (status)
				{
					case enumLicenseStatus.None:
						_LicenseStatus.ShowStatus = false;
						_LicenseStatus.Text = string.Empty;
						break;

					case enumLicenseStatus.License_Online:
						_LicenseStatus.ShowStatus = true;
						_LicenseStatus.Text = Resource.GetResourceLabel("__LICENSE", "__ONLINE_LICENSE_STATUS_LABEL");
						break;

					case enumLicenseStatus.License_Test:
						_LicenseStatus.ShowStatus = true;
						_LicenseStatus.Text = Resource.GetResourceLabel("__LICENSE", "__TEST_LICENSE_STATUS_LABEL");
						break;

					case enumLicenseStatus.License_Default:
						_LicenseStatus.ShowStatus = true;
						_LicenseStatus.Text = Resource.GetResourceLabel("__LICENSE", "__DEFAULT_LICENSE_STATUS_LABEL");
						break;
				}
			}
		}

		#endregion

		#region Interfaces

		#region IDtm HandlerIDtm_XXX
		/// <summary>
		/// This method is called by the Config method of the IDtm interface.
		/// </summary>
		/// <param name="userInfo">
		/// A string representing an XML document, which includes user level information.
		/// </param>
		/// <returns>
		/// <c>true</c>, if the configuration request succeeded
		/// <c>false</c>, if not
		/// </returns>
		protected virtual bool HandleIDtm_Config (string userInfo)
		{
			Tracer.TraceIn();
			Tracer.TraceOut();

			return (true);
		}


		/// <summary>
		/// Is called by the Environment method of the IDtm interface.
		/// </summary>
		/// <returns>
		/// <c>true</c>, if a system tag and a container were given,
		/// <c>false</c> otherwise.
		/// </returns>
		protected bool HandleIDtm_Environment (string systemTag, IFdtContainer container)
		{
			Tracer.TraceIn();
			if (Tracer.IsEnabled)
				Tracer.Trace(TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_MINIMUM, systemTag);

			bool bResult = false;
			{
				// Tag and container are stored even when the result is false. The schema path is
				// fetched only when a container was given.
				_SystemTag							= systemTag;
				_FDTContainer						= container;

				if (_FDTContainer != null)
					_SchemaPath						= _FDTContainer.GetXmlSchemaPath();

				// Success needs a non-empty tag and a container.
				bResult								= !(_SystemTag == "" || _FDTContainer == null);
			}

			Tracer.TraceOut();
			return (bResult);
		}

		/// <summary>
		/// This method is called by the Environment2 method of the IDtm2 interface.
		/// It has to be overidden if you want to get informed about the call.
		/// </summary>
		protected virtual void HandleIDtm2_Environment2 (string systemTag, IFdtContainer container, string frameinfo)
		{ ; }

		/// <summary>
		/// This method is called by the SetSystemGuiLabel method of the IDtm2 interface.
		/// </summary>
		protected virtual bool HandleIDtm2_SetSystemGuiLabel (string systemGuiLabel)
		{ 
			return true; 
		}

		/// <summary>
		/// Returns the available functions in a string-representation <c>FktInfo</c>.
		/// This string has to be XML data of the format defined by the DTMFunctionSchema.
		/// </summary>
		/// <remarks>
		/// <para>An example for a correct <c>FuncInfo</c> is the following:</para>
		/// <code>FuncInfo = @"<?xml version=""1.0""?>
		///		<fdt:FDT name=""MyDevice"" ....>
		///		<Functions label=""Functions"">
		///		<Function label = ""OnlineParameterization"" FunctionID=""1"" />
		///		<Function label = ""OfflineParameterization"" FunctionID=""2"" />
		///		</fdt:FDT>";</code>
		/// </remarks>
		protected virtual bool HandleIDtm_GetFunctions (OPERATION_STATE operationState, ref string FktInfo)
		{
			Tracer.TraceIn();
			if (Tracer.IsEnabled)
				Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_MINIMUM, "OperationState: " + operationState);

			// Function info is built once and cached. RecalculateFunctions discards it and builds
			// it again.
			if (_FunctionInfo == null)
			{
				_FunctionInfo			= new FunctionInfo(this);
				CalculateFunctions (ref _FunctionInfo);
			}

			FktInfo					= _FunctionInfo.GetFunctionInfo();

			if (Tracer.IsEnabled)
				Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_MINIMUM, FktInfo);
		
			Tracer.TraceOut();
			return(true);
		}

		protected virtual bool HandleIDtm_InitNew (string deviceType)
		{
			Tracer.TraceIn();
			if (Tracer.IsEnabled)
				Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_MINIMUM, deviceType);

			bool bResult			= false;

			// The device type object is created from the XML even if the name lookup below fails.
			_DeviceType				= new DeviceTypeInfo( deviceType );
			XmlSeeker xpn = new XmlSeeker (deviceType);
			XmlNode vn;

			// The device name comes from the name attribute of VersionInformation. If it is
			// missing, the result stays false, but the channels are still initialised.
			if ((vn = xpn.SelectSingleNode ("//x:FDT/fdt:DtmDeviceType/fdt:VersionInformation/@name")) != null)
			{
				_DeviceName		= vn.Value;
				bResult			= true;
			}

			try
			{
				// &= keeps a false from the name lookup, and an exception from InitializeChannels
				// also gives false.
				bResult				&= InitializeChannels ( _DeviceName );
			}
			catch (Exception initChannelEx)
			{
				Tracer.Exception (TRACE_MODULE.TRC_FDT_BASE, "Exception within handling of InitNew", initChannelEx);
				bResult			= false;
			}

			Tracer.TraceOut();
			return (bResult);
		}

		/// <summary>
		/// It is called by the <see cref="IDtm"/> method InvokeFunctionRequest.
		/// Has to be overridden to handle non-GUI functions.
		/// </summary>
		/// <param name="invokeId">Identifier of the background function to be invoked.</param>
		/// <param name="functionId">Identifier of the function call.</param>
		/// <param name="functionCall">Contains an XML document with the details of the method call.</param>
		/// <returns>
		/// <c>true</c>, if the call could be made, <c>false</c>, otherwise.
		/// </returns>
		protected virtual bool HandleIDtm_InvokeFunctionRequest (string invokeId, long functionId, string functionCall)
		{
			// The base version refuses every background function and only traces a hint for
			// overriders.
			bool bResult	= false;
			if (Tracer.IsEnabled)
			{
				Tracer.TraceIn();
				Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_MINIMUM, "InvokeId:" + invokeId + "   FunctionId:" + functionId + "   FunctionCall:" + functionCall);
				Tracer.Error  (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, @"IDtm_InvokeFunctionRequest not yet supported! You have to override HandleIDtm_InvokeFunctionRequest to handle non-GUI functions!");
			}

			bResult	= false;

			if (Tracer.IsEnabled)
				Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_MINIMUM, "HandleIDtm_InvokeFunctionRequest returns " + bResult);

			Tracer.TraceOut();

			return bResult;
		}

		/// <summary>
		/// Is called by the PrepareToDelete method of the IDtm interface.
		/// </summary>
		protected virtual bool HandleIDtm_PrepareToDelete()
		{
			Tracer.TraceIn();

			bool bResult	= true;

			if (Tracer.IsEnabled)
				Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_MINIMUM, "HandleIDtm_PrepareToDelete returns " + bResult);

			Tracer.TraceOut();

			return bResult;
		}

		protected virtual void HandleIDtm_PrepareToRelease()
		{
			Tracer.TraceIn();
			Tracer.TraceOut();
		}

		/// <summary>
		/// Is called by the PrepareToReleaseCommunication method of the IDtm interface.
		/// </summary>
		protected virtual bool HandleIDtm_PrepareToReleaseCommunication()
		{
			Tracer.TraceIn();

			bool bResult	= true;

			if (Tracer.IsEnabled)
				Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_MINIMUM, "HandleIDtm_PrepareToReleaseCommunication returns " + bResult);

			Tracer.TraceOut();

			return bResult;
		}

		/// <summary>
		/// It is called by the <see cref="IDtm"/> method PrivateDialogEnabled.
		/// </summary>
		protected virtual bool HandleIDtm_PrivateDialogEnabled (bool enabled)
		{
			Tracer.TraceIn();
			if (Tracer.IsEnabled)
				Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_MINIMUM, "PrivateDialogEnabled is " + enabled);

			_PrivateDialogEnabled	= enabled;

			Tracer.TraceOut();

			return true;
		}

		/// <summary>
		/// It is called by the <see cref="IDtm"/> method ReleaseCommunication.
		/// </summary>
		protected virtual bool HandleIDtm_ReleaseCommunication()
		{
			bool bResult				= true;
			Tracer.TraceIn();
			// Only the frame's communication reference is dropped here. ReleaseCommunication has
			// already detached the communication module from it.
			_FdtCommunication			= null;

			if (Tracer.IsEnabled)
				Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_MINIMUM, "HandleIDtm_ReleaseCommunication returns " + bResult);

			Tracer.TraceOut();

			return bResult;
		}
		#endregion

		#region IDtmParameter HandlerIDtmParameter_XXX

		/// <summary>
		/// This method is called by method GetParameters of the IDtmParameter interface.
		/// </summary>
		/// <returns>
		/// <c>false</c>, to get a generic implementation of GetParameters
		/// </returns>
		protected virtual bool HandleIDtmParameter_GetParameters (string parameterPath, ref string Parameters)
		{
			Tracer.TraceIn();
			Tracer.TraceOut();

			// false makes GetParameters and OnParameterChanged fall back to the ParameterInfo
			// document.
			return false;
		}

		/// <summary>
		/// It is called by method SetParameters of the IDtmParameter interface.
		/// </summary>
		/// <param name="parameterPath">
		/// </param>
		/// <param name="FdtXmlDocument">
		/// Contains parameters in the form of the XML schemata "FDTParametersSchema.xml" or
		/// "FDTDeviceSchema.xml".
		/// </param>
		/// <returns>
		/// <c>true</c>, if no error occurrs, <c>false</c> otherwise.
		/// </returns>
		protected virtual bool HandleIDtmParameter_SetParameters (string parameterPath, string FdtXmlDocument)
		{
			bool bResult						= true;
			Tracer.TraceIn();
			// parameterPath will be ignored at the moment.

			XmlParameters Parameters			= _XmlProvider.GetInstance4SetGetParameter (FdtXmlDocument);

			// parameterPath is not read. The whole document is applied to ParameterInfo, when one
			// exists, and then imported into the business object with the configured export mode.
			if (Parameter != null)
				Parameter.SetParameterInfo( Parameters );

			bResult							= BOModule.ImportVariables( Parameters, Configuration.ExportMode);

			if (bResult == false)
				Events.OnErrorMessage("SetParameters: No data could be read from Parameters document.");

			Tracer.TraceOut();
			return (bResult);
		}

		#endregion
		
		#region IDtmInformation

		protected virtual string HandleIDtmInformation2_GetDeviceIdentificationInformation (string request, string protocolId)
		{
			return "";
		}

		#endregion

		#region IDtmActiveXInformation / IDtmDocumentation / IDtmImportExport / IPersistStreamInit / IPersistPropertyBag

		protected virtual bool HandleIDtmActiveXInformation_GetActiveXGuid (string functionCall, int iFunctionId, ref string Guid)
		{
			Tracer.TraceIn();

			bool bResult	= false;

			// Only functions that the function info reports as available get a GUID. The component
			// manager is asked first, and the constant for the configured container is the
			// fallback.
			if (Functions.IsFunctionAvailable (iFunctionId, true) == true)
			{
				bResult = Components.GetGUIContainerGuid (iFunctionId, ref Guid);

				if (bResult == false)
				{
					switch (Configuration.Container)
					{
						case GUI_CONTAINER.BaseDTMContainer:
							Guid		= GUICONTAINER1_GUID;
							bResult		= true;
							break;
						case GUI_CONTAINER.CWGUIContainer:
							Guid		= GUICONTAINER2_GUID;
							bResult		= true;
							break;
						case GUI_CONTAINER.CMMLMBContainer:
							Guid		= GUICONTAINER3_GUID;
							bResult		= true;
							break;
						case GUI_CONTAINER.CWGUIContainer2:
							Guid		= GUICONTAINER7_GUID;
							bResult		= true;
							break;
						default:
							Tracer.Error  (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, @"IDtmActiveXInformation_GetActiveXGuid not yet supported! You have to override HandleIDtmActiveXInformation_GetActiveXGuid to handle GUI functions!" );
							break;
					}
				}
			}

			Tracer.TraceOut();
			return bResult;
		}

		protected virtual bool HandleIDtmActiveXInformation_GetActiveXProgId (string functionCall, int iFunctionId, ref string ProgId)
		{
			Tracer.TraceIn();

			bool bResult	= false;

			if (Functions.IsFunctionAvailable (iFunctionId, true) == true)
			{
				// Same lookup order as for the GUID, component manager first and then the constant
				// for Configuration.Container, so both answers name the same container.
				bResult = Components.GetGUIContainerProgId (iFunctionId, ref ProgId);

				if (bResult == false)
				{
					switch (Configuration.Container)
					{
						case GUI_CONTAINER.BaseDTMContainer:
							ProgId	= GUICONTAINER1_PROGID;
							bResult = true;
							break;
						case GUI_CONTAINER.CWGUIContainer:
							ProgId	= GUICONTAINER2_PROGID;
							bResult = true;
							break;
						case GUI_CONTAINER.CMMLMBContainer:
							ProgId	= GUICONTAINER3_PROGID;
							bResult = true;
							break;
						case GUI_CONTAINER.CWGUIContainer2:
							ProgId	= GUICONTAINER7_PROGID;
							bResult = true;
							break;
						default:
							Tracer.Error  (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, @"IDtmActiveXInformation_GetActiveXProgId not yet supported! You have to override HandleIDtmActiveXInformation_GetActiveXProgId to handle GUI functions!" );
							break;
					}
				}
			}

			Tracer.TraceOut();
			return bResult;
		}

		protected virtual bool HandleIFdtEvents_OnChildParameterChanged (string systemTag)
		{
			try
			{
				Tracer.TraceIn();

				Tracer.TraceOut();

				return (true);
			}
			finally
			{
			}
		}

		protected virtual bool HandleIFdtEvents_OnLockDataSet (string systemTag, string userName)
		{
			try
			{
				Tracer.TraceIn();

				lock (_SyncLocking)
				{
					// The frame reports that another party locked the dataset. While this count is
					// above zero, LockDataset and UnlockDataset do nothing and return false.
					_iIsDatasetLocked ++;
					BOModule.LockDataset();
				}

				Tracer.TraceOut();
				return (true);
			}
			finally
			{
			}
		}

		protected virtual void HandleIFdtEvents_OnParameterChanged (string systemTag, string parameter)
		{
			Tracer.TraceIn();

			// Observers may not write, so for them a changed-parameter notification is only
			// traced. For other users the document is applied to ParameterInfo and imported.
			if( UserInfo.UserLevel != USERLEVEL.USER_LEVEL_OBSERVER )
			{
				XmlParameters _xmlDoc		= _XmlProvider.GetInstance4SetGetParameter (parameter);

				if (Parameter != null)
				{
					Parameter.SetParameterInfo( _xmlDoc );
				}

				BOModule.ImportVariables(_xmlDoc, Configuration.ExportMode);
			}
			else
			{
				if (Tracer.IsEnabled)
					Tracer.Error (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_COMPLETE, "SetParameters: Cannot write parameters if Userlevel is Observer");
			}

			Tracer.TraceOut();
		}

		protected virtual bool HandleIFdtEvents_OnUnlockDataSet	(string systemTag, string userName )
		{
			try
			{
				Tracer.TraceIn();

				lock (_SyncLocking)
				{
					// Each unlock notification undoes one lock notification. The count is not
					// checked against zero here.
					_iIsDatasetLocked --;
					BOModule.UnlockDataset();
				}

				Tracer.TraceOut();

				return (true);
			}
			finally
			{
			}
		}

		protected virtual bool HandleIDtmDocumentation_GetDocumentation (string strXMLFDTFunctionCall, int functionId, ref string strXMLFDTDocumentation)
		{
			return false; 
		}

		protected virtual bool HandleIDtmImportExport_Export(UCOMIStream streamExport)
		{
			bool	bResult		= false;

			byte[] byCreDocData;
			IntPtr nWritedBytes	= new IntPtr(0);
			// The stream receives the same header-plus-compressed blob that Save writes.
			if( bResult = SavePersistentData( out byCreDocData ) )
				streamExport.Write(byCreDocData, byCreDocData.Length, nWritedBytes);
			return bResult;
		}

		protected virtual bool HandleIDtmImportExport_Import(UCOMIStream streamImport)
		{
			bool	bResult		= false;

			byte[] byCreDocData;
			IntPtr nWritedBytes	= new IntPtr(0);
			//setting data stream at the beginning 
			streamImport.Seek(0L, 0, nWritedBytes);
			//get second created data size

			STATSTG	statstgTemp;
			// The stream is rewound first, and its Stat size decides how much is read, so the
			// whole stream is taken as one persisted blob.
			streamImport.Stat(out statstgTemp, 0);

			int nCreDataSize = (int)statstgTemp.cbSize;

			// An empty stream returns false and changes nothing.
			if(nCreDataSize > 0)
			{
				//create buffer
				byCreDocData = new byte[nCreDataSize];
				streamImport.Read(byCreDocData, nCreDataSize, nWritedBytes);

				// read the complete persistent data
				LoadPersistentData(byCreDocData);

				// After loading, the parameters get SetTransientValidModified and are recalculated
				// through the abstract CalculateParameters.
				_Parameter.SetTransientValidModified ();
				CalculateParameters(ref _Parameter);
				bResult			= true;
			}
			return bResult;
		}

		protected virtual bool CalculateFunctions (ref FunctionInfo FuncInfo)
		{
			Components.GetFunctions(ref FuncInfo);
			return true;
		}
		#endregion

		#endregion

		#region External Events----->

		/// <summary>
		/// This method updates the DTMs function list. The result can be retrieved by
		/// the GetFunctions() – method. This method is suitable in those situations when the
		/// functional scope of the DTM depends on the functional scope of the connected device
		/// or vice versa.
		/// </summary>
		/// <param name="bTriggerFrame">if <c>true</c>, the Frame is notified about the changed functions.</param>
		public bool RecalculateFunctions (bool bTriggerFrame)
		{
			Tracer.TraceIn();
			bool	bResult	= false;

			// The old info is released before a new one is built. With bTriggerFrame false, the
			// result is always true.
			if (_FunctionInfo != null)
			{
				_FunctionInfo.Release();
				_FunctionInfo = null;
			}

			_FunctionInfo = new FunctionInfo(this);

			CalculateFunctions( ref _FunctionInfo );

			if (bTriggerFrame)
				bResult = Events.OnFunctionChanged ();

			else
				bResult = true;

			Tracer.TraceOut();
			return bResult;
		}

		internal void OnPreparedToReleaseCommunication ()
		{
			Tracer.TraceIn();

			// Acts only while a release is signalled. It clears the signal and marks the release
			// as in progress, so further state changes notify the frame only once.
			if (_bReleaseCommSignaled == true)
			{
				_bReleasingComm			= true;
				_bReleaseCommSignaled		= false;

				Events.OnPreparedToReleaseCommunication ();
			}
			Tracer.TraceOut();
		}

		/// <summary>
		/// Triggers the upstream delegation of a ".OnParameterChanged" event,
		/// which disseminates the new state of a DTMs parameters.
		/// </summary>
		/// <param name="bTriggerFrame">
		/// if <c>true</c> the Frame is notified about the changed parameters.
		/// </param>
		/// <returns>
		/// the result of the notification, or <c>true</c> if the Frame was not notified.
		/// </returns>
		public bool OnParameterChanged(bool bTriggerFrame)
		{
			Tracer.TraceIn();
			bool	bResult	= false;
			string strParams = "";

			// The hook is asked with "<FDT/>" as path. If it declines, the ParameterInfo document,
			// or an empty FDT document, is sent instead.
			if(!HandleIDtmParameter_GetParameters("<FDT/>", ref strParams))
			{
				if (_Parameter != null)
					strParams = _Parameter.GetParameterInfo();
				else
					strParams = "<?xml version=\"1.0\"?><FDT></FDT>";
			}

			if (bTriggerFrame)
				bResult = Events.OnParameterChanged(strParams);

			else
				bResult = true;

			Tracer.TraceOut();
			return bResult;
		}

		#endregion

		#region IDtm - Implementation----->


		public string GetFunctions(string operationState)
		{
			Tracer.TraceIn();
			string strResult		= "";

			try
			{
				// Functions are offered from SETDTMDEVICE on. Outside these states, when the
				// operation-state XML cannot be parsed, or when the hook returns nothing, an empty
				// Functions document is returned.
				if ( _CurrentState == FDT_STATE.STATE_SETDTMDEVICE   ||
					_CurrentState == FDT_STATE.STATE_CONFIGURED      ||
					_CurrentState == FDT_STATE.STATE_DISCONNECTING ||
					_CurrentState == FDT_STATE.STATE_CONNECTED      ||
					_CurrentState == FDT_STATE.STATE_CONNECTING ||
					_CurrentState == FDT_STATE.STATE_TRYCONNECT ||
					_CurrentState == FDT_STATE.STATE_DISCONNECTED)
				{
					XmlOperationState xmlOperationState	= null; 
					if ((xmlOperationState = _XmlProvider.GetInstance4OperationState (operationState)) != null)
					{
						if (HandleIDtm_GetFunctions (xmlOperationState.OperationState, ref strResult) == false || strResult == "")
						{
							strResult	= @"<?xml version=""1.0""?><FDT xmlns=""x-schema:DTMFunctionsSchema.xml"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"" xmlns:appId=""x-schema:FDTApplicationIdSchema.xml"" >" + "\t\t" +
								@"<Functions label=""Functions"" fdt:name="""" help=""""/></FDT>";
						}
					}
				}

				if (strResult == "")
				{
					strResult	= @"<?xml version=""1.0""?><FDT xmlns=""x-schema:DTMFunctionsSchema.xml"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"" xmlns:appId=""x-schema:FDTApplicationIdSchema.xml"" >" + "\t\t" +
						@"<Functions label=""Functions"" fdt:name="""" help=""""/></FDT>";
				}
			}
			catch(Exception e)
			{
				// Any exception also produces the empty Functions document, so the frame always
				// receives a Functions document.
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);

				strResult	= @"<?xml version=""1.0""?><FDT xmlns=""x-schema:DTMFunctionsSchema.xml"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"" xmlns:appId=""x-schema:FDTApplicationIdSchema.xml"" >" + "\t\t" +
					@"<Functions label=""Functions"" fdt:name="""" help=""""/></FDT>";
			}

			if (Tracer.IsEnabled)
				Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_SUBCLASS, "GetFunctions: " + strResult);

			Tracer.TraceOut();
			return (strResult);
		}

		public bool SetLanguage(int languageId)
		{
			Tracer.TraceIn();

			bool	bResult		= false;

			try
			{
				// Without ParameterInfo every language id is accepted. With it, only ids it
				// reports as supported are accepted.
				if (_CurrentState == FDT_STATE.STATE_SETDTMDEVICE		||
					_CurrentState == FDT_STATE.STATE_CONFIGURED		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTED		||
					_CurrentState == FDT_STATE.STATE_ENVIRONMENT
					)
				{
					if (Parameter == null || Parameter.IsSuppLanguage(languageId) )
					{
						bResult		= true;
						if (_LanguageId != languageId)
						{
							if (Tracer.IsEnabled)
								Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_MINIMUM, "SetLanguage to " + languageId);

							_LanguageId = languageId;

							// Listeners are notified only when the id actually changes.
							Delegates.OnLanguageIdChange(languageId);
						}
						else
						{
							if (Tracer.IsEnabled)
								Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_MINIMUM, "Language is already set to " + languageId + " -> no action");
						}
					}
					else
					{
						if (Tracer.IsEnabled)
							Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_MINIMUM, "Language " + languageId + " is not supported");
					}
					// The license label is refreshed in every allowed state, even when the
					// language was not supported.
					ConfigureLicenseStatus();
					if (LicenseStatus != null)
					{				
						LicenseStatus.SetLicenseStatus();
					}
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}

			Tracer.TraceOut();
			return bResult;
		}
		
		public bool Config(string userInfo)
		{
			Tracer.TraceIn();

			bool	bResult							= false;

			try
			{
				// Accepted only from SETDTMDEVICE. The call parses the user information, passes
				// the user level to the business object and checks the license before anything
				// else.
				if (_CurrentState == FDT_STATE.STATE_SETDTMDEVICE)
				{
					XmlUserInformation xmlUserInfo	= null;

					if((xmlUserInfo = _XmlProvider.GetInstance4UserInformation(userInfo)) != null)
					{
						_UserInfo						= xmlUserInfo;
						BOModule.SetUserLevel			(_UserInfo.UserLevel);
						if (! (bResult = CheckLicense (_DeviceName)))
						{
							OperationNotLicensed (LICENSE_OPERATION.LIC_INSTANTIATION);
						}
						else
						{
							ConfigureLicenseStatus();
						}

						if (bResult)
						{
							// The state moves to CONFIGURED even if the override returns false;
							// only the return value carries that result. This SetState call is the
							// one that triggers OnConfigured, and the functions-changed event
							// follows it.
							bResult						= HandleIDtm_Config(userInfo);

							SetState (FDT_STATE.STATE_CONFIGURED);

							Events.OnFunctionChanged ();
						}
					}
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}

			Tracer.TraceOut();
			return bResult;
		}
		
		public bool ReleaseCommunication()
		{
			Tracer.TraceIn();

			bool	bResult										= false;

			try
			{
				// Accepted only when disconnected. The module loses its communication, the
				// override drops the frame reference, and the DTM returns to CONFIGURED.
				if (_CurrentState == FDT_STATE.STATE_DISCONNECTED)
				{
					_bReleaseCommSignaled							= false;

					if (_CommModule != null)
						_CommModule.SetCommunication (null);

					bResult											= HandleIDtm_ReleaseCommunication();

					if (bResult)
					{
						SetState (FDT_STATE.STATE_CONFIGURED);
					}

					// _bReleasingComm is cleared even when the override fails.
					_bReleasingComm									= false;
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}
			
			Tracer.TraceOut();
			return bResult;
		}
		
		public bool Environment (string systemTag, IFdtContainer container)
		{
			Tracer.TraceIn();

			bool	bResult													= false;

			try
			{
				// A new instance moves to ENVIRONMENT and then needs InitNew with a device type. A
				// loaded instance already has its device type, so it recalculates parameters and
				// goes straight to SETDTMDEVICE.
				if (_CurrentState == FDT_STATE.STATE_NEW	|| 
					_CurrentState == FDT_STATE.STATE_DATA	)
				{
					bResult							= HandleIDtm_Environment(systemTag, container);

					if (bResult)
					{
						if(_CurrentState == FDT_STATE.STATE_DATA)
						{
							CalculateParameters( ref _Parameter ); 
							SetState (FDT_STATE.STATE_SETDTMDEVICE);
						}
						else 
						{
							SetState (FDT_STATE.STATE_ENVIRONMENT);
						}
					}
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}

			Tracer.TraceOut();
			return bResult;
		}
		
		public bool PrepareToDelete()
		{
			Tracer.TraceIn();

			bool	bResult							= false;

			try
			{
				// Deletion is refused while any ActiveX control of this DTM is open.
				if (_CurrentState == FDT_STATE.STATE_CONFIGURED && ActiveX.NumberOfOpenControls() == 0 )
				{
					bResult							= HandleIDtm_PrepareToDelete();

					if (bResult)
						SetState (FDT_STATE.STATE_PREPARETODELETE);
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}


			Tracer.TraceOut();
			return bResult;
		}
		
		public bool InitNew(string deviceType)
		{
			Tracer.TraceIn();

			bool	bResult						= false;

			try
			{
				if (_CurrentState == FDT_STATE.STATE_ENVIRONMENT)
				{
					bResult							= HandleIDtm_InitNew(deviceType);

					if (bResult)
					{
						if (BOModule != null)
						{
							try
							{
								// A new dataset starts in DOWNLOAD storage state and MODIFIED
								// dataset state. UnlockDataset and the release job test for
								// DOWNLOAD when deciding whether to request a save.
								_Parameter						= new ParameterInfo(this);
								Parameter.SetStorageState		= ZenbeFen.BaseDefinitions.STORAGE_STATE.DOWNLOAD;
								Parameter.SetDataSetState		= ZenbeFen.BaseDefinitions.DATASET_STATE.MODIFIED;

								BOModule.InitializeDataSet( _DeviceName );
								CalculateParameters( ref _Parameter );
							}
							catch(Exception eInitDataSet)
							{
								Tracer.Exception (TRACE_MODULE.TRC_MAIN, eInitDataSet);
								// Dataset errors are reported to the user, but the state still
								// advances to SETDTMDEVICE.
								Events.OnErrorMessage ( "Error while initializing dataset: \n" + eInitDataSet.Message);
							}
						}

						SetState (FDT_STATE.STATE_SETDTMDEVICE);
					}
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}
			
			Tracer.TraceOut();
			return bResult;
		}

		public bool PrepareToRelease()
		{
			Tracer.TraceIn();
			bool	bResult								= false;

			try
			{
				// Also allowed in SETDTMDEVICE when an attached license reports IsLicensed false.
				if (_CurrentState == FDT_STATE.STATE_ENVIRONMENT ||
					_CurrentState == FDT_STATE.STATE_CONFIGURED ||
					_CurrentState == FDT_STATE.STATE_PREPARETODELETE || 
					(_CurrentState == FDT_STATE.STATE_SETDTMDEVICE && _uLicense != null && (_uLicense.IsLicensed == false)))
				{
					// The job is queued only once, and later calls return false. The work itself
					// runs later in ExecuteCall, which may go through the release job more than
					// once before it queues the shutdown job.
					if (! _bReleaseCalled)
					{
						_bReleaseCalled		= true;

						((clsInvokeManager)_JobManager).QueueJob(
							new clsFDTJobPrepareToRelease(_FdtJobExecuter));
						bResult				= true;
					}
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}

			Tracer.TraceOut();
			return bResult;
		}
		
		public bool PrepareToReleaseCommunication()
		{
			Tracer.TraceIn();
			bool	bResult = false;

			try
			{
				if (_CurrentState == FDT_STATE.STATE_CONNECTING	||
					_CurrentState == FDT_STATE.STATE_CONNECTED	||
					_CurrentState == FDT_STATE.STATE_DISCONNECTING	||
					_CurrentState == FDT_STATE.STATE_DISCONNECTED		||
					_CurrentState == FDT_STATE.STATE_TRYCONNECT)
				{
					// The override can refuse. Otherwise the real work is queued and done later by
					// PerformPrepareToReleaseCommunication.
					bResult = HandleIDtm_PrepareToReleaseCommunication();

					if (bResult)
					{
						bResult = ((clsInvokeManager)JobManager).QueueJob(
							new clsFDTJobPrepareToReleaseCommunication(_FdtJobExecuter));
					}
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}

			Tracer.TraceOut();
			return bResult;
		}

		private bool PerformPrepareToReleaseCommunication ()
		{
			bool	bResult	= false;

			if (_CurrentState == FDT_STATE.STATE_CONNECTING	||
				_CurrentState == FDT_STATE.STATE_CONNECTED	||
				_CurrentState == FDT_STATE.STATE_DISCONNECTING	||
				_CurrentState == FDT_STATE.STATE_DISCONNECTED		||
				_CurrentState == FDT_STATE.STATE_TRYCONNECT)
			{
				// The signal is raised first so that SetState can finish the release when a
				// pending transition completes. A connecting or connected DTM asks for a
				// disconnect. In DISCONNECTING or TRYCONNECT nothing more happens here, and
				// SetState acts on the next transition.
				ReleaseCommSignaled	= true;

				if (_CurrentState == FDT_STATE.STATE_CONNECTING	||
					_CurrentState == FDT_STATE.STATE_CONNECTED	)
				{
					bResult			= _CommModule.DisconnectRequest();
				}
				else
				{
					// Here the frame is notified at once, but the result stays false.
					if (_CurrentState == FDT_STATE.STATE_DISCONNECTED)
					{
						OnPreparedToReleaseCommunication ();
					}
				}
			}

			return	bResult;
		}
		
		public bool PrivateDialogEnabled(bool enabled)
		{
			Tracer.TraceIn();

			bool	bResult								= false;

			try
			{
				if (_CurrentState == FDT_STATE.STATE_CONFIGURED || 
					_CurrentState == FDT_STATE.STATE_CONNECTING || 
					_CurrentState == FDT_STATE.STATE_CONNECTED || 
					_CurrentState == FDT_STATE.STATE_DISCONNECTING || 
					_CurrentState == FDT_STATE.STATE_DISCONNECTED || 
					_CurrentState == FDT_STATE.STATE_TRYCONNECT)
				{
					bResult							= HandleIDtm_PrivateDialogEnabled(enabled);
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}

			Tracer.TraceOut();
			return bResult;
		}
		
		public bool SetCommunication(IFdtCommunication communication)
		{
			Tracer.TraceIn();

			bool	bResult						= false;

			try
			{
				// Accepted only from CONFIGURED. With a license attached, online use must be
				// allowed; otherwise the call is refused and reported.
				if (_CurrentState == FDT_STATE.STATE_CONFIGURED)
				{
					// Licensing
					if (_uLicense == null || _uLicense.OnlineAllowed == true)
					{
						bResult = HandleIDtm_SetCommunication(communication);

						if (bResult)
						{
							if (CommModule != null)
							{
								CommModule.SetCommunication(communication);			//set CommLayer...
								// The state moves to DISCONNECTED right after the module receives
								// the communication. A connect follows at once when direct connect
								// is configured or an online dialog is already open.
								SetState (FDT_STATE.STATE_DISCONNECTED);

								//direct communiation initiate feature...
								if (CommModule.Configuration.DirectConnect || ActiveX.IsOnlineDialogOpened)
								{
									_CommModule.ConnectRequest();
								}
							}
							else
							{
								// Without a communication module the call fails, even though the
								// override accepted it.
								bResult					= false;
							}
						}
					}
					else
					{
						Tracer.Error (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "Online operation is not licensed");
						OperationNotLicensed(LICENSE_OPERATION.LIC_ONLINE);
					}
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}


			Tracer.TraceOut();
			return bResult;
		}
		
		public bool InvokeFunctionRequest(string invokeId, string functionCall)
		{
			Tracer.TraceIn();
			bool	bResult						= false;

			try
			{
				if (_CurrentState == FDT_STATE.STATE_CONFIGURED		||
					_CurrentState == FDT_STATE.STATE_CONNECTING		||
					_CurrentState == FDT_STATE.STATE_CONNECTED		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTING		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTED		||
					_CurrentState == FDT_STATE.STATE_TRYCONNECT)
				{
					// functionId stays -1 when the call carries no functionId attribute, and that
					// value is what gets looked up in the function info.
					int functionId				= -1;
					XmlSeeker xpn				= new XmlSeeker (functionCall);
					XmlNode vn					= null;

					if ((vn = xpn.SelectSingleNode ("//x:FDT/x:FDTFunctionCall/@func:functionId")) != null)
					{
						functionId = Convert.ToInt32(vn.Value);
					}
					FunctionInfo.FunctionEntry functionEntry	= Functions.GetFunctionEntry(Convert.ToInt32(functionId));

					// An unlicensed function is reported and at once signalled to the frame as
					// finished under the given invokeId. The call itself returns false.
					if (functionEntry != null && functionEntry.IsLicensed == false)
					{
						OperationNotLicensed(LICENSE_OPERATION.LIC_FUNCTIONCALL);
						Events.OnInvokedFunctionFinished(invokeId, true);
					}
					else
					{
						bResult = HandleIDtm_InvokeFunctionRequest(invokeId, functionId, functionCall);
					}
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}

			
			Tracer.TraceOut();
			return bResult;
		}
		
		public bool SetParameters(string parameterPath, string FdtXmlDocument)
		{
			Tracer.TraceIn();
			bool				bResult						= false;

			try
			{
				if (_CurrentState == FDT_STATE.STATE_CONFIGURED		||
					_CurrentState == FDT_STATE.STATE_CONNECTING		||
					_CurrentState == FDT_STATE.STATE_CONNECTED		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTING		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTED		||
					_CurrentState == FDT_STATE.STATE_TRYCONNECT)
				{
					#region check user level

					// Observers cannot write parameters, whatever the state.
					if (UserInfo.UserLevel != USERLEVEL.USER_LEVEL_OBSERVER)
					{
						#endregion

						// Writing happens under the dataset lock, and a refused lock gives false.
						// UnlockDataset runs even when the hook throws, because that exception is
						// caught just above it.
						if (LockDataset() == true)
						{
							#region perform action in locked mode

							try
							{
								bResult					= HandleIDtmParameter_SetParameters(parameterPath, FdtXmlDocument);
							}
							catch(Exception eSetParameters)
							{
								Tracer.Exception (TRACE_MODULE.TRC_MAIN, eSetParameters);
							}
							UnlockDataset();

							#endregion
						}
					}
					else
					{
						if (Tracer.IsEnabled)
							Tracer.Error (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_COMPLETE, "SetParameters: Cannot write parameters if Userlevel is Observer");

						bResult = false;
					}
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}

			Tracer.TraceOut();
			return bResult;
		}

		public string GetParameters(string parameterPath)
		{
			Tracer.TraceIn();

			string	strResult							=	"<?xml version=\"1.0\"?><FDT></FDT>";

			try
			{
				if (_CurrentState == FDT_STATE.STATE_CONFIGURED		||
					_CurrentState == FDT_STATE.STATE_CONNECTING		||
					_CurrentState == FDT_STATE.STATE_CONNECTED		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTING		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTED		||
					_CurrentState == FDT_STATE.STATE_TRYCONNECT)
				{
					// A hook that declines or returns an empty string leads to the ParameterInfo
					// document, or the empty FDT document when none exists.
					if (HandleIDtmParameter_GetParameters (parameterPath, ref strResult) == false || strResult == "")
					{
						if (_Parameter != null)
							strResult = _Parameter.GetParameterInfo();
						else
							strResult = "<?xml version=\"1.0\"?><FDT></FDT>";
					}
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}

			Tracer.TraceOut();
			return strResult;
		}
		
		public string GetInformation ()
		{
			Tracer.TraceIn();
			string	strResult							= "";

			try
			{
				if (_CurrentState == FDT_STATE.STATE_ENVIRONMENT		||
					_CurrentState == FDT_STATE.STATE_SETDTMDEVICE		||
					_CurrentState == FDT_STATE.STATE_CONFIGURED		||
					_CurrentState == FDT_STATE.STATE_CONNECTING		||
					_CurrentState == FDT_STATE.STATE_CONNECTED		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTING		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTED		||
					_CurrentState == FDT_STATE.STATE_TRYCONNECT)
				{
					// The information object is built once and refilled by the hook on each call.
					// An uninitialised object gives an empty FDT document, and a serialisation
					// failure leaves the result as an empty string.
					if (_DtmInformation == null)
					{
						_DtmInformation				= new InformationInfo(_Environment2Called);
					}

					try
					{
						HandleIDtmInformation_GetInformation (ref _DtmInformation);
					}
					catch (Exception exHandleIdtmInformationGetInformation)
					{
						Tracer.Exception (TRACE_MODULE.TRC_FDT_BASE, "Call to HandleIDtmInformation_GetInformation threw exception", exHandleIdtmInformationGetInformation);
					}
					try
					{
						if (_DtmInformation.IsInitialized)
						{
							strResult				= _DtmInformation.GetInformationInfo();
						}
						else
						{
							strResult				= "<?xml version=\"1.0\"?><FDT></FDT>";
						}
					}
					catch (Exception exInformationinfoNotSereializable)
					{
						Tracer.Exception (TRACE_MODULE.TRC_FDT_BASE, "Creating Information document failed", exInformationinfoNotSereializable);
					}

				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}
			Tracer.TraceOut();
			return strResult;
		}

		public string GetActiveXProgId(string functionCall)
		{
			Tracer.TraceIn();

			string	strResult							= "";

			try
			{
				if (_CurrentState == FDT_STATE.STATE_ENVIRONMENT		||
					_CurrentState == FDT_STATE.STATE_SETDTMDEVICE		||
					_CurrentState == FDT_STATE.STATE_CONFIGURED		||
					_CurrentState == FDT_STATE.STATE_CONNECTING		||
					_CurrentState == FDT_STATE.STATE_CONNECTED		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTING		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTED		||
					_CurrentState == FDT_STATE.STATE_TRYCONNECT)
				{
					int functionId				= -1;
					XmlSeeker xpn = new XmlSeeker (functionCall);
					XmlNode vn;

					if (	(vn = xpn.SelectSingleNode ("//x:FDT/x:FDTFunctionCall/@func:functionId")) != null)
					{
						functionId				= Convert.ToInt32(vn.Value);
					}

					// A failed lookup always returns an empty string, whatever the hook wrote into
					// strResult.
					if ( HandleIDtmActiveXInformation_GetActiveXProgId (functionCall, functionId, ref strResult) == false )
						strResult				= "";

					if (Tracer.IsEnabled)
						Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_COMPLETE, "GetActiveXProgId for FunctionId " + functionId + ": " + strResult);
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}

			Tracer.TraceOut();
			return strResult;
		}

		public string GetActiveXGuid(string functionCall)
		{
			Tracer.TraceIn();
			string	strResult							= "";

			try
			{
				if (_CurrentState == FDT_STATE.STATE_ENVIRONMENT		||
					_CurrentState == FDT_STATE.STATE_SETDTMDEVICE		||
					_CurrentState == FDT_STATE.STATE_CONFIGURED		||
					_CurrentState == FDT_STATE.STATE_CONNECTING		||
					_CurrentState == FDT_STATE.STATE_CONNECTED		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTING		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTED		||
					_CurrentState == FDT_STATE.STATE_TRYCONNECT
					)
				{
					int functionId				= -1;

					XmlSeeker xpn				= new XmlSeeker (functionCall);
					XmlNode vn					= null;

					if ((vn = xpn.SelectSingleNode ("//x:FDT/x:FDTFunctionCall/@func:functionId")) != null)
					{
						functionId				= Convert.ToInt32(vn.Value);
					}

					if ( HandleIDtmActiveXInformation_GetActiveXGuid (functionCall, functionId, ref strResult) == false )
						strResult				= "";

					if (Tracer.IsEnabled)
						Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_COMPLETE, "GetActiveXGuid: " + strResult);
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}

			Tracer.TraceOut();
			return strResult;
		}
		#endregion

		#region IFdtEvents - Implementation

		public void OnLockDataSet(string systemTag, string userName)
		{
			Tracer.TraceIn();

			try
			{
				// Lock notifications are counted only from SETDTMDEVICE on. Earlier calls are
				// ignored.
				if (_CurrentState == FDT_STATE.STATE_SETDTMDEVICE		||
					_CurrentState == FDT_STATE.STATE_CONFIGURED		||
					_CurrentState == FDT_STATE.STATE_CONNECTING		||
					_CurrentState == FDT_STATE.STATE_CONNECTED		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTING		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTED		||
					_CurrentState == FDT_STATE.STATE_TRYCONNECT)
				{
					HandleIFdtEvents_OnLockDataSet(systemTag, userName);
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}

			Tracer.TraceOut();
		}

		public void OnParameterChanged(string systemTag, string parameter)
		{
			Tracer.TraceIn();

			try
			{
				if (_CurrentState == FDT_STATE.STATE_SETDTMDEVICE		||
					_CurrentState == FDT_STATE.STATE_CONFIGURED		||
					_CurrentState == FDT_STATE.STATE_CONNECTING		||
					_CurrentState == FDT_STATE.STATE_CONNECTED		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTING		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTED		||
					_CurrentState == FDT_STATE.STATE_TRYCONNECT)
				{
					HandleIFdtEvents_OnParameterChanged(systemTag, parameter);
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}

			Tracer.TraceOut();
		}
		
		public bool OnUnlockDataSet	(string systemTag, string userName ) 
		{
			Tracer.TraceIn();
			bool bResult		= false;

			try
			{
				if (_CurrentState == FDT_STATE.STATE_SETDTMDEVICE		||
					_CurrentState == FDT_STATE.STATE_CONFIGURED		||
					_CurrentState == FDT_STATE.STATE_CONNECTING		||
					_CurrentState == FDT_STATE.STATE_CONNECTED		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTING		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTED		||
					_CurrentState == FDT_STATE.STATE_TRYCONNECT)
				{
					bResult = HandleIFdtEvents_OnUnlockDataSet	(systemTag, userName);
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}
			Tracer.TraceOut();


			// In offline-only export mode the frame is told false, although the lock count has
			// already been lowered and the business object unlocked.
			if (bResult && Configuration.ExportMode == ZenbeFen.BaseDefinitions.EXPORT.EXPORT_ONLY_OFFLINE)
			{
				bResult = false;
			}

			return bResult;
		}
		

		public void OnChildParameterChanged(string systemTag)
		{
			Tracer.TraceIn();

			try
			{
				if (_CurrentState == FDT_STATE.STATE_SETDTMDEVICE		||
					_CurrentState == FDT_STATE.STATE_CONFIGURED		||
					_CurrentState == FDT_STATE.STATE_CONNECTING		||
					_CurrentState == FDT_STATE.STATE_CONNECTED		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTING		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTED		||
					_CurrentState == FDT_STATE.STATE_TRYCONNECT)
				{
					HandleIFdtEvents_OnChildParameterChanged(systemTag);
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}

			Tracer.TraceOut();
		}

		public string GetDocumentation(string strXMLFDTFunctionCall)
		{
			Tracer.TraceIn();

			string	strXMLFDT = "";

			try
			{
				// Without print permission the hook is skipped, and a document that carries only
				// the refusal title and the version header is returned.
				if (_uLicense == null || _uLicense.PrintAllowed == true)
				{
					int functionId						= -1 ;
					XmlSeeker xpn						= new XmlSeeker (strXMLFDTFunctionCall);
					XmlNode vn							= null;

					if ((vn = xpn.SelectSingleNode ("//x:FDT/x:FDTFunctionCall/@func:functionId")) != null)
					{
						functionId						= Convert.ToInt32(vn.Value);
					}

					if (HandleIDtmDocumentation_GetDocumentation(strXMLFDTFunctionCall, functionId, ref strXMLFDT) == false)
					{
						strXMLFDT		= "";
					}
				}
				else
				{
					Tracer.Error (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "Print operation is not licensed");
					OperationNotLicensed (LICENSE_OPERATION.LIC_PRINT);
					DATASET dataSet = DATASET.NORMAL;
					strXMLFDT = CreateDocumentation ("You don't have a valid license for printing", "", dataSet);
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
				strXMLFDT	= "";
			}

			Tracer.TraceOut();
			return strXMLFDT;
		}

		public bool Export(UCOMIStream streamExport)
		{
			Tracer.TraceIn();

			bool	bResult				= false;

			// Export works only in CONFIGURED and only for non-observers. Any other case returns
			// false.
			if (_CurrentState == FDT_STATE.STATE_CONFIGURED)
			{
				//Only non-observers can export
				if (UserInfo.UserLevel != USERLEVEL.USER_LEVEL_OBSERVER)
				{
					try
					{
						bResult			= HandleIDtmImportExport_Export(streamExport);
					}
					catch(Exception e)
					{
						Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
					}
				}
				else
				{
					if (Tracer.IsEnabled)
						Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_COMPLETE, "Export rejected due to UserLevel observer" + bResult);
				}
			}


			if (Tracer.IsEnabled)
				Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_SUBCLASS, "Export returns: " + bResult);

			Tracer.TraceOut();
			return bResult;
		}

		public bool Import(UCOMIStream streamImport)
		{
			Tracer.TraceIn();


			bool	bResult				= false;

			// Import has the same rules as Export, and a rejection is traced together with its
			// reason.
			if (_CurrentState == FDT_STATE.STATE_CONFIGURED)
			{
				//Only non-observers can import
				if (UserInfo.UserLevel != USERLEVEL.USER_LEVEL_OBSERVER)
				{
					try
					{
						bResult		= HandleIDtmImportExport_Import(streamImport);
					}
					catch(Exception e)
					{
						Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
					}
				}
				else
				{
					if (Tracer.IsEnabled)
						Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_COMPLETE, "Import rejected due to UserLevel observer" + bResult);
				}
			}
			else
			{
				if (Tracer.IsEnabled)
					Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_COMPLETE, "Import rejected due to wrong DTM state" + bResult);
			}


			if (Tracer.IsEnabled)
				Tracer.Trace (TRACE_MODULE.TRC_MAIN, TRACE_LEVEL.TRCLVL_SUBCLASS, "Import returns: " + bResult);

			Tracer.TraceOut();
			return bResult;
		}
		#endregion

		#region ICWGUIConnProvider
		public CWBASEINTERFACESLib.ICWGUIConnector GetGuiConnector()
		{
			return HandlerICWGuiConnector_GetGuiConnector();
		}
		#endregion

		#region Helper - Functions
		protected virtual string CreateDocumentation(string strTitle, string strModule, DATASET dataSet )
		{
			// Builds the documentation XML by concatenation: a root with the title, a
			// VersionInformation element with vendor, version, date (yyyy-MM-dd) and descriptor
			// when ParameterInfo exists, then the business object's content inside
			// DocumentVariables when printing is allowed.
			string strXMLDoc =			 @"<?xml version=""1.0""?><FDT xmlns=""x-schema:DTMDocumentationSchema.xml"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml""" +
				@" xmlns:dtmi=""x-schema:DTMInformationSchema.xml"" title=""" + strTitle + @""">";

			strXMLDoc = strXMLDoc + @"<fdt:VersionInformation name=""" + DtmDeviceName + @""" ";

			if (_Parameter != null)
			{
				strXMLDoc = strXMLDoc + @"vendor=""" + _Parameter.Vendor + @""" ";
				strXMLDoc = strXMLDoc + @"version=""" + _Parameter.Version + @""" ";
				strXMLDoc = strXMLDoc + @"date=""" + _Parameter.Date.ToString("yyyy-MM-dd") + @""" ";
				strXMLDoc = strXMLDoc + @"descriptor=""" + _Parameter.Description + @""" ";
			}

			strXMLDoc += @"/>";
			strXMLDoc = strXMLDoc + @"<DocumentVariables fdt:name=""" + strTitle +@""">";

			if (_uLicense == null || _uLicense.PrintAllowed == true)
			{
				strXMLDoc += BOModule.CreateDocumentation (strModule, dataSet);
			}

			strXMLDoc += @"</DocumentVariables>";
			strXMLDoc += "</FDT>";
			return strXMLDoc;
		}

		internal void ReadResources(ResXResourceReader resxml, ref Hashtable dict)
		{
			// Hashtable.Add throws ArgumentException on a repeated key.
			foreach (DictionaryEntry de in resxml)
			{
				dict.Add(de.Key, de.Value);
			}
		}


		#endregion

		#region PersistStreamInit Implementation

		public int IsDirty()
		{
			Tracer.TraceIn();


			// 0 is S_OK, which IPersistStreamInit callers read as "object has changed", so the
			// object always reports itself as changed.
			int	nResult = 0;

			Tracer.TraceOut();
			return nResult;
		}

		public void Load([In] UCOMIStream pstm)
		{
			Tracer.TraceIn();


			lock (_SyncPersistency)
			{
				IntPtr nWritedBytes		= new IntPtr(0);
				STATSTG	statstgTemp;
				// The whole stream, as sized by Stat, is read as one blob.
				pstm.Stat(out statstgTemp, 1);

				int nCreDataSize		= (int)statstgTemp.cbSize;

				if (Tracer.IsEnabled)
					Tracer.Trace (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "Persistent data length: " + nCreDataSize);
				
				
				byte[] byCreDocData		= new byte[nCreDataSize];
				pstm.Read(byCreDocData, nCreDataSize, nWritedBytes);

				try
				{
					// A failed load is traced, and the state stays where it was. Environment then
					// refuses to continue, because it accepts only NEW or DATA.
					LoadPersistentData(byCreDocData);
					SetState (FDT_STATE.STATE_DATA);
				}
				catch(Exception e)
				{
					Tracer.Exception(TRACE_MODULE.TRC_FDT_BASE, e);
				}
			}
			Tracer.TraceOut();
		}

		public virtual  void Save([In] UCOMIStream pstm, [In, MarshalAs(UnmanagedType.Bool)] bool fClearDirty)
		{
			Tracer.TraceIn();


			IntPtr nWritedBytes	= new IntPtr(0);
			
			lock (_SyncPersistency)
			{
				// If GetSizeMax already built the buffer, that buffer is written unchanged so its
				// length matches the reported size. The flag is cleared either way.
				if (_bPersistRead == false)
				{
					try
					{
						SavePersistentData(out _PersistBuffer);
					}
					catch(Exception e)
					{
						Tracer.Exception (TRACE_MODULE.TRC_FDT_BASE, e);
					}
				}
				_bPersistRead		= false;

				// Saving resets the storage state to SAVED and clears the business object's change
				// flag.
				Parameter.SetStorageState			= ZenbeFen.BaseDefinitions.STORAGE_STATE.SAVED;
				BOModule.DatasetChanged				= false;
				if (Tracer.IsEnabled)
					Tracer.Trace (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "[IPersistStream::Save] LENGTH: " + _PersistBuffer.GetLength(0));

				pstm.Write(_PersistBuffer, _PersistBuffer.GetLength(0), nWritedBytes);

				_PersistBuffer = null;


				bool	bTriggerPostProcessing			= false;
				lock(_SyncLocking)
				{
					// Completes an unlock that UnlockDataset deferred until this save. Whether the
					// count reaches zero is passed to the parameter-changed event as the
					// post-processing flag, e.g. a count of 1 with the flag set becomes 0 and the
					// event receives true.
					if (HasDatasetLock == true && _bIsUnlockSequenceExpected == true)
					{
						_bIsUnlockSequenceExpected		= false;

						//decrease lock counter
						if ( --_iHasDatasetLock == 0)
						{
							bTriggerPostProcessing = true;
						}
					}
				}

				Events.OnParameterChanged(Parameter.GetParameterInfo(), bTriggerPostProcessing);
			}

			Tracer.TraceOut();
		}

		public  void GetSizeMax(out long pcbSize)
		{
			Tracer.TraceIn();


			lock (_SyncPersistency)
			{
				try
				{
					// Builds the blob now and marks it for reuse by the next stream Save.
					_bPersistRead								= SavePersistentData (out _PersistBuffer);
				}
				catch(Exception e)
				{
					Tracer.Exception (TRACE_MODULE.TRC_FDT_BASE, e);
				}
				// The size reported is the exact length of the prepared blob.
				pcbSize										= _PersistBuffer.Length;
			}

			Tracer.TraceOut();
		}

		public  void InitNew()
		{
			Tracer.TraceIn();


			// Persistence InitNew only marks a fresh instance. The device type arrives later
			// through IDtm.InitNew.
			SetState (FDT_STATE.STATE_NEW);

			Tracer.TraceOut();
		}
		#endregion

		#region Internal Persistency operations

		internal	void LoadPersistentData(byte[] baPersistentData)
		{
			Tracer.TraceIn();

			byte[] baRawData;
			int nOffset = 0;

			// Blobs that start with "CW" are read as header plus compressed data. Anything else is
			// read as raw resource XML. Only the first two preamble bytes are checked.
			if (baPersistentData[0] == 'C' && baPersistentData[1] == 'W')
			{
				nOffset += _ciPersistentHeaderPreambleFieldLength;
				
				// The sizes follow the preamble at offsets 4 and 8, in the machine byte order that
				// BitConverter also used when writing. The compressed bytes start at offset 20,
				// e.g. a 120-byte blob with compressed size 100 copies bytes 20 to 119.
				int compressedSize		= BitConverter.ToInt32(baPersistentData, nOffset);
				nOffset += _ciPersistentHeaderCompressedSizeFieldLength;

				int unCompressedSize	= BitConverter.ToInt32(baPersistentData, nOffset);
				nOffset += _ciPersistentHeaderUnCompressedSizeFieldLength;

				byte[] baCompressedData	= new byte[compressedSize];

				System.Buffer.BlockCopy (baPersistentData, _ciPersistentHeaderSize, baCompressedData, 0, compressedSize);
				
				baRawData				= BaseFunctions.DecompressData (baCompressedData, unCompressedSize);
			}
			else
			{
				baRawData				= baPersistentData;
			}

			ResXResourceReader resxml;
			MemoryStream stream						= new MemoryStream (baRawData, false);
			resxml									= new ResXResourceReader(stream);
			Hashtable dict							= new Hashtable();
			ReadResources( resxml, ref dict );

			// Missing keys take the given defaults. The device type is rebuilt only when its XML
			// was stored.
			_DeviceName								= (string) GetEntry (dict, "_DTM_DtmDeviceName", "");
			string xDeviceTypeBase64String			= (string) GetEntry (dict, "_DTM_DeviceType", "");

			if(xDeviceTypeBase64String != "")
			{
				_DeviceType							= new DeviceTypeInfo(xDeviceTypeBase64String);
				_DeviceType.SetDeviceTypeRev		= (string) GetEntry (dict, "_DTM_DeviceTypeRev", "");
				_DeviceType.SetDDRev				= (string) GetEntry (dict, "_DTM_DDRev", "0");
				_DeviceType.SetClassificationId		= (CLASSIFICATION) Convert.ToInt16( GetEntry (dict, "_DTM_ClassificationId", "0" ) );
			}
			// A fresh ParameterInfo replaces any earlier one before the module data is loaded.
			_Parameter								= new ParameterInfo(this) ;

			// Order matters: the hook first sets up the business object's dataset and the
			// channels, then the components load, then the bus address is read.
			Handle_LoadPersistentData(dict);

			Components.LoadPersistentData( CINTERNALPERSISTPREFIX + "Components", dict);

			CommModule.BusAddress					= GetEntry (dict, "_DTM_BusAddress", "");

			resxml.Close();
			stream.Close();


			Parameter.Tag							= Convert.ToString( GetEntry(dict, "_DTM_Tag", "") );
			// The dataset state is stored as a byte. A missing entry means NORMAL, and an unknown
			// value becomes VALIDATED.
			switch ( Convert.ToByte( GetEntry(dict, "_DTM_DataSetState", (byte) ZenbeFen.BaseDefinitions.DATASET_STATE.NORMAL)) )
			{
				case (int) DATASET_STATE.MODIFIED:
					Parameter.SetDataSetState		= DATASET_STATE.MODIFIED;
					break;

				case (int) DATASET_STATE.NORMAL:
					Parameter.SetDataSetState		= DATASET_STATE.NORMAL;
					break;

				case (int) DATASET_STATE.VALIDATED:
					Parameter.SetDataSetState		= DATASET_STATE.VALIDATED;
					break;

				case (int) DATASET_STATE.CONFIRMED:
					Parameter.SetDataSetState		= DATASET_STATE.CONFIRMED;
					break;

				default:
					Parameter.SetDataSetState		= DATASET_STATE.VALIDATED;
					break;
			}
			// Loaded data always counts as SAVED, unlike IDtm.InitNew, which starts in DOWNLOAD.
			Parameter.SetStorageState				= ZenbeFen.BaseDefinitions.STORAGE_STATE.SAVED;

			Tracer.TraceOut();
		}

		private bool SavePersistentData(out byte[] baBuffer)
		{
			Tracer.TraceIn();

			bool	bResult							= false;

			lock (_SyncPersistency)
			{
				if (Tracer.IsEnabled)
					Tracer.Trace (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "Collecting persistent data...");

				// Device name and bus address are always written, whatever the license says.
				MemoryStream stream		= new MemoryStream();
				ResXResourceWriter xmlres	= new ResXResourceWriter(stream);

				//Store a key that doesnt occur in ComponentManagement so that we cant lose these settings
				xmlres.AddResource("_DTM_DtmDeviceName", _DeviceName);

				//We save BusAddress always, because it will just be nonsense accepting a project file
				//with an invalid busaddress because of the assumption we have to use the default one
				xmlres.AddResource("_DTM_BusAddress", CommModule.BusAddress);

				// Tag, dataset state and device type are stored only when ParameterInfo exists.
				// The device type is written as the inner XML of an FDT element, so
				// LoadPersistentData can rebuild it from that string.
				if (_Parameter != null)
				{
					// Saving Parameter Object
					xmlres.AddResource("_DTM_Tag", Parameter.Tag);
					xmlres.AddResource("_DTM_DataSetState", (byte) Parameter.DataSetState);

					// Saving device type information
					if (_DeviceType != null)
					{
						XmlDocument xmlDocDevTypeInfo	= new XmlDocument();
						XmlElement tmpElement			= xmlDocDevTypeInfo.AppendChild( xmlDocDevTypeInfo.CreateElement( "FDT", "x-schema:FDTDataTypesSchema.xml" ) ) as XmlElement;
						_DeviceType.GetDeviceTypeInfo( xmlDocDevTypeInfo, tmpElement );
						xmlres.AddResource("_DTM_DeviceType", xmlDocDevTypeInfo.InnerXml);
						xmlres.AddResource("_DTM_DeviceTypeRev", _DeviceType.DeviceTypeRev.ToString());
						xmlres.AddResource("_DTM_DDRev", _DeviceType.DDRev.ToString());
						xmlres.AddResource("_DTM_ClassificationId", Convert.ToInt32(_DeviceType.ClassificationId).ToString() );
					}
				}

				// Without save permission, the component, business object and hook data are left
				// out, so the blob carries only the DTM's own keys.
				if (_uLicense == null || _uLicense.SaveAllowed == true)
				{
					Components.SavePersistentData(CINTERNALPERSISTPREFIX + "Components", xmlres);
					BOModule.SavePersistentData    (xmlres);

					Handle_SavePersistentData(xmlres);
				}
				else
				{
					Tracer.Error (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "Save operation not licensed");
					OperationNotLicensed(LICENSE_OPERATION.LIC_SAVE);
				}


				// ResXResourceWriter writes its XML when it is closed, so ToArray is called only
				// after Close. ToArray still works on a closed MemoryStream.
				xmlres.Close();
				stream.Close();

				byte[] byCreDocData			= stream.ToArray();
				byte[] byCompressedData		= BaseFunctions.CompressData (byCreDocData);

				// Layout: "CW10" preamble, compressed length, uncompressed length, zero padding to
				// 20 bytes, then the data. Example: 300 bytes of XML compressed to 100 give a
				// 120-byte buffer holding 100 at offset 4 and 300 at offset 8.
				baBuffer					= new byte[_ciPersistentHeaderSize + byCompressedData.Length];
				int nOffset					= 0;
				baBuffer [ nOffset++ ]		= Convert.ToByte ('C');
				baBuffer [ nOffset++ ]		= Convert.ToByte ('W');
				baBuffer [ nOffset++ ]		= Convert.ToByte ('1');
				baBuffer [ nOffset++ ]		= Convert.ToByte ('0');

				byte[] compressedSize		= BitConverter.GetBytes (byCompressedData.Length);
				Buffer.BlockCopy (compressedSize, 0, baBuffer, nOffset, compressedSize.Length);
				nOffset						+= compressedSize.Length;

				byte[] unCompressedSize		= BitConverter.GetBytes (byCreDocData.Length);
				Buffer.BlockCopy (unCompressedSize, 0, baBuffer, nOffset, unCompressedSize.Length);
				nOffset						+= unCompressedSize.Length;

				// Bytes 12 to 19 are zeroed. LoadPersistentData does not read them.
				for (int i = nOffset; i < _ciPersistentHeaderSize; i++)
				{
					baBuffer[i] = 0x00;
				}

				Buffer.BlockCopy (byCompressedData, 0, baBuffer, _ciPersistentHeaderSize, byCompressedData.Length);

				bResult = true;
			}

			if (Tracer != null)
				Tracer.TraceOut();

			return bResult;
		}

		#region Helper Functions

		/// <summary>
		/// Returns the stored value when the key exists, even if that value is null, and the
		/// default otherwise.
		/// </summary>
		internal object GetEntry (Hashtable dict, string key, object defval)
		{
			if (dict.Contains (key))
				return dict[key];
			else
				return defval;
		}

		/// <summary>
		/// Default load hook: initialises the business object's dataset for the device name, loads
		/// its data, creates the channels and then loads the channel data.
		/// </summary>
		protected internal virtual void Handle_LoadPersistentData (Hashtable dict)
		{
			if (BOModule != null)
			{
				try
				{
					BOModule.InitializeDataSet( _DeviceName );
				}
				catch (Exception eControl)
				{
					Events.OnErrorMessage ( "Error while initializing dataset: \n" + eControl.Message);
				}
			}

			BOModule.LoadPersistentData(dict);

			InitializeChannels ( _DeviceName );

			if (ChannelCollection != null )
			{
				ChannelCollection.Load(dict);
			}
		}

		protected internal virtual void Handle_SavePersistentData (ResXResourceWriter xmlres)
		{
			if (ChannelCollection != null )
			{
				ChannelCollection.Save(xmlres);
			}
		}

		#endregion

		#region IPersistPropertyBag Implementation

		void UCOMIPersistPropertyBag.Load(UCOMIPropertyBag pPropBag, UCOMIErrorLog pErrorLog)
		{
			if (Tracer != null)
				Tracer.TraceIn();

			lock (_SyncPersistency)
			{
				object objPersistance;
				// The property bag holds the same blob as the stream form, under "PersistentData".
				// The value is cast to a byte array.
				pPropBag.Read("PersistentData", out objPersistance, null);
				LoadPersistentData((byte[])objPersistance);
				SetState (FDT_STATE.STATE_DATA);
			}

			if (Tracer != null)
				Tracer.TraceOut();
		}

		void UCOMIPersistPropertyBag.Save (UCOMIPropertyBag pPropBag, bool fClearDirty, bool fSaveAllProperties)
		{
			if (Tracer != null)
				Tracer.TraceIn();

				lock (_SyncPersistency)
				{
					try
					{
						// Unlike the stream Save, this path never reuses a buffer prepared by
						// GetSizeMax and always builds a new blob.
						SavePersistentData(out _PersistBuffer);
						Parameter.SetStorageState			= ZenbeFen.BaseDefinitions.STORAGE_STATE.SAVED;
						BOModule.DatasetChanged				= false;
					}
					catch(Exception e)
					{
						Tracer.Exception (TRACE_MODULE.TRC_FDT_BASE, e);
					}

					object objPersistance				= _PersistBuffer;
					pPropBag.Write("PersistentData", ref objPersistance);
					

					_PersistBuffer						= null;


					bool	bTriggerPostProcessing			= false;
					// Same deferred-unlock completion as in the stream Save.
					lock(_SyncLocking)
					{
						if (HasDatasetLock == true && _bIsUnlockSequenceExpected == true)
						{
							_bIsUnlockSequenceExpected		= false;

							//decrease lock counter
							if (--_iHasDatasetLock == 0)
							{
								bTriggerPostProcessing			= true;
							}
						}
					}

					Events.OnParameterChanged(Parameter.GetParameterInfo(), bTriggerPostProcessing);
				}

				if (Tracer != null)
					Tracer.TraceOut();
			}
		#endregion

		#endregion

		#region jobmanager call exucutions

		private bool ExecuteCall (clsAsyncJob Job, bool bSynchronous)
		{
			bool	bResult					= false;

			// Dispatches on the job type. Each branch checks the state again when the job runs,
			// not only when it was queued.
			if (Job is clsFDTJobTriggerShutDown)
			{
				try
				{
					if (_CurrentState == FDT_STATE.STATE_CONFIGURED		||
						_CurrentState == FDT_STATE.STATE_ENVIRONMENT		||
						_CurrentState == FDT_STATE.STATE_PREPARETODELETE	||
						(_CurrentState == FDT_STATE.STATE_SETDTMDEVICE && _uLicense != null && (_uLicense.IsLicensed == false)))
					{
						// The event interface is read before ReleaseComponents clears
						// _FDTContainer.
						IDtmEvents _Event = _FDTContainer as IDtmEvents;


						// don't release too soon
						if (ReleaseComponents() == false)
						{
							// While the component manager refuses release, progress is shown and
							// the same shutdown job is queued again, so shutdown retries until the
							// release succeeds.
							Events.OnProgress (_cstrShutdownUserMessage, 0, false);
							Thread.Sleep(0);
		
							((clsInvokeManager)_JobManager).QueueJob(
								new clsFDTJobTriggerShutDown(_FdtJobExecuter));
						}
						else
						{
							// Only after a full release does the DTM enter MODULEGONE and tell the
							// frame that it may now be released.
							SetState(FDT_STATE.STATE_MODULEGONE);
							_Event.OnPreparedToRelease(SystemTag);
						}
					}

					bResult					= true;
				}
				catch(Exception e)
				{
					Tracer.Exception(TRACE_MODULE.TRC_FDT_BASE, e);
				}
			}
			else if (Job is clsFDTJobCloseAllActiveX)
			{
				if(CurrentState == FDT_STATE.STATE_CONFIGURED ||
					CurrentState == FDT_STATE.STATE_ENVIRONMENT||
					CurrentState == FDT_STATE.STATE_PREPARETODELETE||
					(_CurrentState == FDT_STATE.STATE_SETDTMDEVICE && _uLicense != null && (_uLicense.IsLicensed == false))
					)
				{
					ActiveX.CloseAllActiveXControls ();
				}
			}
			else if (Job is clsFDTJobSaveRequest)
			{
				if(CurrentState == FDT_STATE.STATE_CONFIGURED ||
				   CurrentState == FDT_STATE.STATE_ENVIRONMENT||
				   CurrentState == FDT_STATE.STATE_PREPARETODELETE||
				    (_CurrentState == FDT_STATE.STATE_SETDTMDEVICE && _uLicense != null && (_uLicense.IsLicensed == false))
				   )
				{
					if (FdtContainer != null)
					{
						try
						{
							if (_Parameter != null && Parameter.StorageState == ZenbeFen.BaseDefinitions.STORAGE_STATE.DOWNLOAD)
							{
								if (_uLicense == null || _uLicense.SaveAllowed == true)
								{
									if (Tracer.IsEnabled)
										Tracer.Trace (TRACE_MODULE.TRC_FDT_BASE, TRACE_LEVEL.TRCLVL_COMPLETE, "Sending SaveRequest");

									FdtContainer.SaveRequest(SystemTag);
								}
							}
						}
						catch(Exception e)
						{
							Tracer.Exception(TRACE_MODULE.TRC_FDT_BASE, "SaveRequest failed", e);
						}
					}
				}
			}
			else if (Job is clsFDTJobPrepareToRelease)
			{
				if(CurrentState == FDT_STATE.STATE_CONFIGURED ||
					CurrentState == FDT_STATE.STATE_ENVIRONMENT||
					CurrentState == FDT_STATE.STATE_PREPARETODELETE||
					(_CurrentState == FDT_STATE.STATE_SETDTMDEVICE && _uLicense != null && (_uLicense.IsLicensed == false))
					)
				{
					bool bContinue		= false;

					// Open controls are first closed by a synchronous job, and this pass then ends
					// without saving or shutting down.
					if (ActiveX.NumberOfOpenControls() > 0)
					{
						((clsInvokeManager)_JobManager).RunJob (new clsFDTJobCloseAllActiveX (_FdtJobExecuter),
							clsInvokeManager.enumSyncWaitMethod.WAITANDSTAYALIVE);
						bContinue		= true;
					}

					// A save is requested only for data still in DOWNLOAD state that is not
					// MODIFIED, and only when saving is allowed. The two-second timer then queues
					// this job again with save requests ignored, so that pass goes on to shut
					// down.
					if (bContinue == false && _bIgnoreSaveRequest == false)
					{
						if (_Parameter != null && Parameter.StorageState == ZenbeFen.BaseDefinitions.STORAGE_STATE.DOWNLOAD)
						{
							if (Parameter.DataSetState != ZenbeFen.BaseDefinitions.DATASET_STATE.MODIFIED)
							{
								if (_uLicense == null || _uLicense.SaveAllowed == true)
								{
									ChangeTimer4SaveRequest (true);
									((clsInvokeManager)_JobManager).QueueJob(new clsFDTJobSaveRequest(_FdtJobExecuter));
									bContinue		= true;
								}
							}
						}
					}

					if (bContinue == false)
					{
						// Final pass: the override runs, the license is given back, and the
						// shutdown job is queued.
						HandleIDtm_PrepareToRelease();

						try
						{
							UncheckLicense ();
							((clsInvokeManager)_JobManager).QueueJob(new clsFDTJobTriggerShutDown(_FdtJobExecuter));
						}
						catch(Exception eUncheckLicense)
						{
							Tracer.Exception (TRACE_MODULE.TRC_MAIN, eUncheckLicense);
						}
					}
				}
				bResult = true;
			}
			else if (Job is clsFDTJobPrepareToReleaseCommunication)
			{
				// The release-of-communication job reports the result of
				// PerformPrepareToReleaseCommunication. The other job types return their own fixed
				// results.
				bResult = PerformPrepareToReleaseCommunication ();
			}
			return bResult;
		}

		#endregion

		#region Helper methods

		private void ChangeTimer4SaveRequest (bool start)
		{
			if (start == true)
			{
				// A due time of 2000 ms with period -1 makes a one-shot timer, and -1, -1 stops
				// it.
				_TimeOut4SaveRequest.Change(2000, -1);
			}
			else
			{
				_TimeOut4SaveRequest.Change(-1, -1);
			}
		}

		private void TimeOut4SaveRequest_Callback (object state)
		{
			ChangeTimer4SaveRequest (false);

			// The flag is set before queuing, so the requeued release job skips the save step.
			_bIgnoreSaveRequest			= true;
			((clsInvokeManager)JobManager).QueueJob(new clsFDTJobPrepareToRelease(FdtJobExecuter));
		}

		#endregion

		#region Provide write access to DFO folder

		/// <summary>
		/// Gets the main write-path that's accessible by anyone for the DTM,
		/// located below the common application data folder and named after the ProgId of the DTM.
		/// </summary>
		/// <returns>the main write-path for the DTM.</returns>
		internal string GetDFOPath ()
		{
			// The folder is named after the class's ProgId attribute, inside a vendor folder under
			// the common application data folder. Without the attribute the name part is empty,
			// and the vendor folder itself is returned.
			string strClassName			= string.Empty;

			/* retrieve ProgId through reflection */
			Attribute ATTR				= Attribute.GetCustomAttribute ( GetType (), typeof (ProgIdAttribute) );
			if ( ATTR is ProgIdAttribute )
			{
				strClassName			= ( (ProgIdAttribute) ATTR ).Value;
			}


			string strDataPath =  Path.Combine(System.Environment.GetFolderPath( System.Environment.SpecialFolder.CommonApplicationData ), "CodeWrights",
				strClassName);

			if ( Directory.Exists( strDataPath ) == false)
			{
				// Access is granted only when the folder is newly created. If the native library
				// is missing, the folder keeps its default access.
				Directory.CreateDirectory(strDataPath);
				try
				{
					GrantEveryoneFullAccess(strDataPath);
				}
				catch(DllNotFoundException)
				{
				}
			}

			return strDataPath;
		}
		#endregion

		#region Channel
		/// <summary>
		/// Return Channel Collection of the device.
		/// </summary>
		public IFdtChannelCollection GetChannels()
		{
			IFdtChannelCollection chColl=null;
			
			try
			{
				if (CurrentState == FDT_STATE.STATE_SETDTMDEVICE		||
					CurrentState == FDT_STATE.STATE_CONFIGURED		||
					CurrentState == FDT_STATE.STATE_CONNECTING		||
					CurrentState == FDT_STATE.STATE_CONNECTED		||
					CurrentState == FDT_STATE.STATE_DISCONNECTING		||
					CurrentState == FDT_STATE.STATE_DISCONNECTED		||
					CurrentState == FDT_STATE.STATE_TRYCONNECT)
				{
					// Outside these states the result is null. The override can supply its own
					// collection; otherwise the built-in one is returned.
					if (HandleIDtmChannel_GetChannels(ref chColl) == false)
					{
						chColl = _ChannelCollection;
					}
				}
			}
			catch (Exception e)
			{
				Tracer.Exception( TRACE_MODULE.TRC_MAIN, e );
			}
			
			return chColl;
		}

		/// <summary>
		/// Should be overridden by DTM if the DTM supports multichannel functionality.
		/// </summary>
		/// <param name="ChannelCollection">
		/// If the DTM supports multichannel functionality then pass the ChannelCollection
		/// object to IDtmChannel::GetChannels through this parameter.
		/// </param>
		/// <returns>
		/// If the DTM supports multichannel functionality then return true else return 
		/// false.
		/// </returns>
		protected virtual bool HandleIDtmChannel_GetChannels( ref IFdtChannelCollection ChannelCollection )
		{
			return false;
		}

		/// <summary>
		/// Check if the DTM has any channels.
		/// </summary>
		/// <returns>
		/// true if the DTM has channels else returns false.
		/// </returns>
		protected internal bool DTMHasChannels()
		{
			// SetState uses this check before each channel loop, so an empty collection skips
			// every channel notification.
			return ( _ChannelCollection != null && _ChannelCollection.Count > 0 );
		}

		/// <summary>
		/// Override this function to implement DTM with Multi channel features
		/// </summary>
		/// <returns>True if function succeeds.</returns>
		protected virtual bool InitializeChannels ( string deviceName )
		{
			return true;
		}

		
		/// <summary>
		/// Add a channel object to channel collection.
		/// </summary>
		/// <returns>True if object was added successfully else returns false.</returns>
		public bool AddChannel( CWBaseChannel Channel )
		{
			// Both helpers go straight to the built-in collection, which exists from construction
			// until ReleaseComponents disposes it.
			return ChannelCollection.AddChannel( Channel );
		}

		/// <summary>
		/// Return the channel object with name passed.
		/// </summary>
		/// <param name="strChannelName">
		/// Name of the channel.
		/// </param>
		/// <returns>
		/// Returns null if no channel is found with name passed.
		/// </returns>
		public CWBaseChannel Channel( string strChannelName )
		{
			return ChannelCollection.Channel( strChannelName );
		}
		#endregion

		#region FDT 2.0 Implementation
		public string GetDeviceIdentificationInformation(string request, string protocolId)
		{
			Tracer.TraceIn();
			// The base hook returns an empty string, which then replaces this default document.
			string	strResult							= "<?xml version=\"1.0\"?><FDT></FDT>";

			try
			{
				if (_CurrentState == FDT_STATE.STATE_ENVIRONMENT		||
					_CurrentState == FDT_STATE.STATE_SETDTMDEVICE		||
					_CurrentState == FDT_STATE.STATE_CONFIGURED		||
					_CurrentState == FDT_STATE.STATE_CONNECTING		||
					_CurrentState == FDT_STATE.STATE_CONNECTED		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTING		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTED		||
					_CurrentState == FDT_STATE.STATE_TRYCONNECT)
				{
					try
					{
						strResult	= HandleIDtmInformation2_GetDeviceIdentificationInformation (request, protocolId);
					}
					catch (Exception exHandleIdtmInformation2GetDeviceIdentificationInformation)
					{
						Tracer.Exception (TRACE_MODULE.TRC_FDT_BASE, "Call to HandleIDtmInformation2_GetDeviceIdentificationInformation threw exception", exHandleIdtmInformation2GetDeviceIdentificationInformation);
					}
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}

			Tracer.TraceOut();
			return strResult;
		}

		/// <summary>
		/// This method delivers information about the state of the frame. It performs
		/// the Environment call and stores the passed frame information.
		/// </summary>
		/// <param name="systemTag">
		/// SystemTag of the current device.
		/// Within the container, the tag is the key of a device.</param>
		/// <param name="container">
		/// Framework’s channel on to DTM.
		/// </param>
		/// <param name="frameInfo">Contains an XML string, which is an implementation of the
		/// DTMFrameInformationSchema.xml schema.</param>
		public bool Environment2(string systemTag, IFdtContainer container, string frameInfo)
		{
			Tracer.TraceIn();
			bool	bResult							= false;

			// Environment2 does everything Environment does. Frame info is stored and the hook
			// called only when that succeeds, and an exception from the hook does not change the
			// result.
			bResult								= Environment (systemTag, container);

			if (bResult == true)
			{
				//store additional frame information to be public
				_FrameInfo						= frameInfo;
				_Environment2Called				= true;			

				// overide this method if you want to get informed about the call and
				// the frame available functions
				try
				{
					HandleIDtm2_Environment2( systemTag, container, frameInfo );
				}
				catch (Exception e)
				{
					Tracer.Exception(TRACE_MODULE.TRC_MAIN, e);
				}
			}
			Tracer.TraceOut();

			return bResult;
		}

		public bool SetSystemGuiLabel(string systemGuiLabel)
		{
			Tracer.TraceIn();
			bool	bResult							= false;

			try
			{
				if (_CurrentState == FDT_STATE.STATE_ENVIRONMENT		||
					_CurrentState == FDT_STATE.STATE_SETDTMDEVICE		||
					_CurrentState == FDT_STATE.STATE_CONFIGURED		||
					_CurrentState == FDT_STATE.STATE_CONNECTING		||
					_CurrentState == FDT_STATE.STATE_CONNECTED		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTING		||
					_CurrentState == FDT_STATE.STATE_DISCONNECTED		||
					_CurrentState == FDT_STATE.STATE_TRYCONNECT)
				{
					try
					{
						bResult						= HandleIDtm2_SetSystemGuiLabel( systemGuiLabel);
					}
					catch (Exception exHandleIdtm2SetSystemGuiLabel)
					{
						Tracer.Exception (TRACE_MODULE.TRC_FDT_BASE, "Call to HandleIDtm2_SetSystemGuiLabel threw exception", exHandleIdtm2SetSystemGuiLabel);
					}
					// The label is kept only when the override accepts it.
					if (bResult)
					{
						_SystemGuiLabel				= systemGuiLabel;
					}
				}
			}
			catch(Exception e)
			{
				Tracer.Exception (TRACE_MODULE.TRC_MAIN, e);
			}
			Tracer.TraceOut();

			return bResult;
		}
		#endregion
	} // enf of CWBaseDTM
}//namespace
