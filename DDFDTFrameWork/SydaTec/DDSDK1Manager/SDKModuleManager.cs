/*
 * Manages the SDK modules of a DTM. It loads module templates from a built-in set and from
 * validated SDKConf XML files, then creates instances as COM objects, .NET assembly classes or
 * host-opened ActiveX controls, and initializes each one through a queued job that ExecuteCall
 * runs. Templates live in _ModuleTemplates keyed by module name, live instances in
 * _ModuleInstances keyed by invoke id, and pending ActiveX opens in _WaitingOpenXRequests keyed by
 * function id. State-change, language-change and device driver callbacks push connection status
 * and language to the instances. The per-instance online flags, a disconnect delay timer and a
 * growing reconnect timer decide when the communication module is asked to connect or disconnect.
 * Initialize must run before any other member, since it creates the tables and hooks the events.
 */
using System;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Collections;
using System.Runtime.Remoting;
using ZenbeFen.JobManager;
using CyleNor;
using SDKTYPELIBLib;

namespace SydaTec.DDSDK1Manager
{
	/// <summary>
	/// Summary description for SDKModuleManager.
	/// </summary>

	public class SDKModuleManager
	{
		#region constants
		/// <summary>
		/// Schema file name; it is looked up in the DTM data folder, next to each configuration
		/// file passed to AddConfigurationFile.
		/// </summary>
		const string c_strSDKConfSchemaName		= "SDKConf.xsd";
		/// <summary>
		/// Has two roles: the number of fixed bytes (1, 0, 0) that lead the persistent data buffer,
		/// and the zero-padded width of the numeric suffix in GUI instance ids, so index 7 becomes
		/// "007".
		/// </summary>
		const int	 c_lPersistentPrefixSize		= 3;
		/// <summary>
		/// Size of each per-module record header in the persistent buffer: byte 0 holds the name
		/// length, bytes 1 to 8 the Int64 data length, and bytes 9 to 19 stay zero.
		/// </summary>
		const int	 c_lPersistentHeaderSize		= 20;

		/// <summary>
		/// One-shot delay in ms. When it elapses and no instance wants an online connection, a job
		/// is queued that requests a disconnect.
		/// </summary>
		const double c_dblDisconnectIntervalStart	= 1000 * 25;   // 25s
		/// <summary>
		/// Starting interval in ms of the reconnect back-off; the interval is put back to this
		/// value whenever the state becomes SLAVE_BUS_ACCESS.
		/// </summary>
		const double c_dblReconnectIntervalStart	= 1000 * 3;	   // 3s
		/// <summary>
		/// Each reconnect attempt multiplies the interval by this factor, giving 3000, 4500, 6750,
		/// 10125, 15187.5, 22781.25, 34171.875, 51257.8125 ms, then 60000 because the next step,
		/// about 76887, passes the cap.
		/// </summary>
		const double c_dblReconnectRetardationFactor = 1.5;
		/// <summary>
		/// Upper bound in ms for the reconnect interval; once it is reached the interval stops
		/// growing.
		/// </summary>
		const double c_dblReconnectMaximumInterval	= 1000 * 60;	 // 60s
		#endregion // constants

		#region state
		/// <summary>
		/// True while the latest caller of RequestOnlineConnection or any instance asks for an
		/// online connection; it is only written inside lock (_objSyncObject).
		/// </summary>
		private bool			_bOnlineNeeded			= false;
		/// <summary>
		/// Serializes changes of _bOnlineNeeded with the timer starts and stops that depend on it.
		/// Timer Elapsed handlers run on thread-pool threads because no SynchronizingObject is set.
		/// </summary>
		private object			_objSyncObject			= new object();

		private CWBaseDTM		_DTMModule;
		private DDSDKManager	_SDKManager;
		private DeviceDriverAccess.IDeviceDriver _DeviceDriver;

		/// <summary>
		/// Templates keyed by module name, or by FdtName for templates built in StartActiveXModule.
		/// One template can back several GUI instances, while every non-GUI instance gets the bare
		/// module name as its instance id.
		/// </summary>
		private ZenbeFen.BaseDefinitions.OrderedHashtable	_ModuleTemplates;
		/// <summary>
		/// Live instances (SDKModuleInstanceData) keyed by invoke id: a new GUID string for
		/// instances created here, or the id the host passes to StartActiveXModule for ActiveX
		/// controls.
		/// </summary>
		private Hashtable			_ModuleInstances;

		/// <summary>
		/// Delegate handed to every queued job, so the job manager calls back into ExecuteCall.
		/// </summary>
		private delAsyncJobExecute	_JobExecuter;

		/// <summary>
		/// Async status objects of GUI creations that wait for the host to call StartActiveXModule,
		/// keyed by function id; a stored status may be null.
		/// </summary>
		private Hashtable			_WaitingOpenXRequests;

		private System.Timers.Timer	_timerDisconnectDelay;
		private System.Timers.Timer	_timerReconnectDelay;

		/// <summary>
		/// Nesting count of LockAllModules calls not yet matched by UnlockAllModules; the GUI lock
		/// state only changes on the 0 to 1 and 1 to 0 transitions.
		/// </summary>
		private uint					_iLockCounter;
		#endregion // state


		/// <summary>
		/// Constructor.
		/// </summary>
		public SDKModuleManager()
		{
			// Both timers start disabled and with AutoReset false, so each Start gives one Elapsed
			// call at most, and every further call needs another Start.
			_JobExecuter				= new delAsyncJobExecute(ExecuteCall);
			_timerDisconnectDelay		= new System.Timers.Timer(c_dblDisconnectIntervalStart);
			_timerDisconnectDelay.Enabled  = false;
			_timerDisconnectDelay.AutoReset   = false;
			_timerDisconnectDelay.Elapsed += new System.Timers.ElapsedEventHandler(_timerDisconnectDelay_Elapsed);
			_timerReconnectDelay		= new System.Timers.Timer(c_dblReconnectIntervalStart);
			_timerReconnectDelay.Enabled   = false;
			_timerReconnectDelay.AutoReset = false;
			_timerReconnectDelay.Elapsed += new System.Timers.ElapsedEventHandler(_timerReconnectDelay_Elapsed);
		}

		/// <summary>
		/// Must be called before any other member. It stores the collaborators, creates the three
		/// tables and adds the built-in templates. Only then does it subscribe to state and
		/// language changes, so the handlers find the tables in place.
		/// </summary>
		internal void Initialize(DDSDKManager SDKManager, CyleNor.CWBaseDTM DTMModule, DeviceDriverAccess.IDeviceDriver pDeviceDriver)
		{
			_SDKManager				= SDKManager;
			_DTMModule				= DTMModule;
			_DeviceDriver			= pDeviceDriver;

			_ModuleTemplates		= new ZenbeFen.BaseDefinitions.OrderedHashtable();
			_ModuleInstances		= new Hashtable();
			_WaitingOpenXRequests	= new Hashtable();

			// Built-in templates go in first; AddConfigurationFile needs _DTMModule and so can
			// only add configured templates later.
			this.AddStandardModuleTemplates();

			DTMModule.Delegates.DelegateStateChanged += new DelegateStateChanged(OnStateChange);
			DTMModule.Delegates.DelegateLanguageChanged += new DelegateLanguageChanged(OnLanguageIdChange);
		}

		/// <summary>
		/// Stops every non-GUI instance except the device driver module, leaving GUI controls and
		/// the device driver running. Returns false if any instance refused QueryDisconnect or
		/// threw, but still tries the rest; refused instances stay in the table.
		/// </summary>
		internal bool ReleaseAllModules()
		{
			bool bSuccess		= true;
			// Iterates a shallow copy because StopSDKModule removes entries from _ModuleInstances,
			// which would invalidate an enumerator over the live table.
			Hashtable ModuleInstances = _ModuleInstances.Clone() as Hashtable;
			
			foreach (DictionaryEntry dictEntry in ModuleInstances)
			{
				SDKModuleInstanceData instanceData = dictEntry.Value as SDKModuleInstanceData;
				if (!instanceData.ModuleData.IsGUIModule && instanceData.ModuleData.ModuleName != DDSDKManager.c_strDeviceDriverModuleName)
				{
					bSuccess &= this.StopSDKModule(instanceData);
				}
			}

			return bSuccess;
		}

		/// <summary>
		/// Stops all non-GUI instances, including the device driver. Tables and references are
		/// dropped only when every one of them stopped; otherwise everything stays in place and
		/// Release can be called again. After a successful release, both timer handlers see
		/// _DTMModule as null and do nothing.
		/// </summary>
		internal bool Release()
		{
			bool bSuccess		= true;
			// Same copy-before-iterate as in ReleaseAllModules, for the same reason.
			Hashtable ModuleInstances = _ModuleInstances.Clone() as Hashtable;
			
			foreach (DictionaryEntry dictEntry in ModuleInstances)
			{
				SDKModuleInstanceData instanceData = dictEntry.Value as SDKModuleInstanceData;
				if (!instanceData.ModuleData.IsGUIModule)
				{
					bSuccess &= this.StopSDKModule(instanceData);
				}
			}

			if (bSuccess)
			{
				_ModuleInstances.Clear();
				_ModuleInstances	= null;
				_ModuleTemplates.Clear();
				_ModuleTemplates	= null;
				_WaitingOpenXRequests.Clear();
				_WaitingOpenXRequests = null;

				_DeviceDriver		= null;

				_DTMModule			= null;
				_SDKManager			= null;
				_JobExecuter		= null;
			}

			return bSuccess;
		}

		#region event handler
		/// <summary>
		/// Handles FDT state changes in three independent blocks, and several can run for one
		/// transition: entering ONLINE, entering IDLE or SLAVE_BUS_ACCESS, and the offline
		/// transitions. The final check cancels the reconnect retry whenever WAITING_FOR_ONLINE is
		/// left.
		/// </summary>
		private void OnStateChange(ZenbeFen.BaseDefinitions.FDT_STATE oldState, ZenbeFen.BaseDefinitions.FDT_STATE newState)
		{
			#region enter slave bus state 
			// Only the GOING_ONLINE to ONLINE step subscribes to the ident-check variable. Its
			// value attribute is observed in every on/offline mode, and each update arrives in
			// OnDeviceDriverUpdate.
			if (oldState == ZenbeFen.BaseDefinitions.FDT_STATE.GOING_ONLINE && newState == ZenbeFen.BaseDefinitions.FDT_STATE.ONLINE)
			{
				short sTLOIdx		= _DeviceDriver.GetTLOId(DDSDKManager.c_strIdentCheckVarName);
				int sAttributeIdx	= _DeviceDriver.GetTLOAttributeId(sTLOIdx, (short)Types.attrDefs.ValueAttr); // enTLOAttrRequestData

				Types.tAttributeFlags byFlags;
				Types.tParamFlags enFlags;
				_DeviceDriver.StartObserve(sAttributeIdx, Types.eOnOfflineIdx.BOT_ALWAYS, new Types.tObserverCallBack(OnDeviceDriverUpdate), out byFlags, out enFlags);

				// start modules flagged for direct start
				foreach (DictionaryEntry dictionary in _ModuleTemplates)
				{
					// Templates with IsStartedDirectly are created now. GetSDKModuleInstance first
					// looks for a live instance with that module name, so entering ONLINE again
					// does not create a second one. No async status is passed, so nothing is
					// reported back.
					SDKModuleData moduleData = dictionary.Value as SDKModuleData;
					if (moduleData != null)
					{
						if (moduleData.IsStartedDirectly)
						{
							GetSDKModuleInstance(moduleData.ModuleName, true, null);
						}
					}
				}
			}
			#endregion //enter slave bus state 
 
			#region enter/leave idle state
			// Entering IDLE or SLAVE_BUS_ACCESS while no instance wants to be online arms the 25 s
			// disconnect delay. The timer then queues a job that disconnects if the flag is still
			// false at that moment.
			if (newState == ZenbeFen.BaseDefinitions.FDT_STATE.IDLE || newState == ZenbeFen.BaseDefinitions.FDT_STATE.SLAVE_BUS_ACCESS)
			{
				if (!this._bOnlineNeeded)
				{
					_timerDisconnectDelay.Start();
				}

				// SLAVE_BUS_ACCESS counts as connected (the device driver instance is marked
				// online just below), so the back-off is reset to 3 s and any pending retry is
				// cancelled.
				if (newState == ZenbeFen.BaseDefinitions.FDT_STATE.SLAVE_BUS_ACCESS)
				{
					_timerReconnectDelay.Interval	= c_dblReconnectIntervalStart;
					_timerReconnectDelay.Stop();
				}
			}
			#endregion // enter/leave idle state

			#region enter/leave offline state
			// In SLAVE_BUS_ACCESS only the device driver instance is marked online. It is found by
			// module name because non-GUI instance ids equal the module name. The other instances
			// go online when the observed ident-check value reports 1.
			if (newState == ZenbeFen.BaseDefinitions.FDT_STATE.SLAVE_BUS_ACCESS)
			{
				SDKModuleInstanceData instanceData = this.GetInstanceData(DDSDKManager.c_strDeviceDriverModuleName);
				instanceData.UpdateConnectionStatus(_DTMModule.CommModule.XMLConverter.SDKProtocolName, SDKTYPELIBLib.enumSDKConnectionState.EnumSDKOnline);
			}
			else if (oldState == ZenbeFen.BaseDefinitions.FDT_STATE.SLAVE_BUS_ACCESS && newState == ZenbeFen.BaseDefinitions.FDT_STATE.IDLE_BUT_NOTIFY_OF_PRIMARY_LINE_ON)
			{
				// Leaving SLAVE_BUS_ACCESS for IDLE_BUT_NOTIFY_OF_PRIMARY_LINE_ON marks every
				// instance pending, with the device driver held back until all others have been
				// updated.
				SDKModuleInstanceData deviceDriverInstanceData = null;

				// need to clone the hashtable of connections because Disable call might lead to module shutdown which again manipulates the loop hashtable
				Hashtable connInstances			= _ModuleInstances.Clone() as Hashtable;
				foreach (DictionaryEntry dictEntry in connInstances)
				{
					SDKModuleInstanceData instance = (SDKModuleInstanceData)dictEntry.Value;
					if (instance.ModuleData.ModuleName != DDSDKManager.c_strDeviceDriverModuleName)
					{
						instance.UpdateConnectionStatus(_DTMModule.CommModule.XMLConverter.SDKProtocolName, enumSDKConnectionState.EnumSDKConnectionPending);
					}
					else
					{
						deviceDriverInstanceData = instance;
					}
				}

				if (deviceDriverInstanceData != null)
				{
					deviceDriverInstanceData.UpdateConnectionStatus(_DTMModule.CommModule.XMLConverter.SDKProtocolName, enumSDKConnectionState.EnumSDKConnectionPending);
				}
			}
			else if (newState == ZenbeFen.BaseDefinitions.FDT_STATE.WAITING_FOR_ONLINE)
			{
				// Instances are marked offline only when coming from SLAVE_BUS_ACCESS, IDLE or
				// IDLE_BUT_NOTIFY_OF_PRIMARY_LINE_ON; as above, the device driver is updated last.
				if (oldState == ZenbeFen.BaseDefinitions.FDT_STATE.SLAVE_BUS_ACCESS || oldState == ZenbeFen.BaseDefinitions.FDT_STATE.IDLE || oldState == ZenbeFen.BaseDefinitions.FDT_STATE.IDLE_BUT_NOTIFY_OF_PRIMARY_LINE_ON)
				{
					SDKModuleInstanceData moduleInstanceData = null;
					SDKModuleInstanceData deviceDriverInstanceData = null;
					foreach (DictionaryEntry dictEntry2 in _ModuleInstances)
					{
						moduleInstanceData = (SDKModuleInstanceData)dictEntry2.Value;
						if (moduleInstanceData.ModuleData.ModuleName != DDSDKManager.c_strDeviceDriverModuleName)
						{
							moduleInstanceData.UpdateConnectionStatus(_DTMModule.CommModule.XMLConverter.SDKProtocolName, enumSDKConnectionState.EnumSDKOffline);
						}
						else
						{
							deviceDriverInstanceData = moduleInstanceData;
						}
					}

					if (deviceDriverInstanceData != null)
					{
						deviceDriverInstanceData.UpdateConnectionStatus(_DTMModule.CommModule.XMLConverter.SDKProtocolName, enumSDKConnectionState.EnumSDKOffline);
					}
				}

				// If an instance still wants to be online, a drop straight from ONLINE reconnects
				// at once. Any other path into WAITING_FOR_ONLINE waits for the reconnect timer,
				// whose interval grows with each attempt.
				lock (_objSyncObject)
				{
					if (_bOnlineNeeded)
					{
						if (oldState == ZenbeFen.BaseDefinitions.FDT_STATE.ONLINE)
						{
							_DTMModule.CommModule.ConnectRequest();
						}
						else
						{
							_timerReconnectDelay.Start();
						}
					}
				}
			}

			// Any exit from WAITING_FOR_ONLINE cancels a pending retry; the grown interval is kept
			// until SLAVE_BUS_ACCESS resets it.
			if (oldState == ZenbeFen.BaseDefinitions.FDT_STATE.WAITING_FOR_ONLINE)
			{
				_timerReconnectDelay.Stop();
			}
			#endregion // enter/leave offline state
		}

		/// <summary>
		/// Converts the numeric language id to its string once, then passes that string to every
		/// live instance, the device driver and GUI controls included.
		/// </summary>
		private void OnLanguageIdChange(int iNewLang)
		{
			string languageString = _DTMModule.GetLangStringFromLangId(iNewLang);

			foreach (DictionaryEntry dictEntry in _ModuleInstances)
			{
				SDKModuleInstanceData instanceData = (SDKModuleInstanceData) dictEntry.Value;
				instanceData.Module.OnLanguageIDChange(languageString);
			}
		}

		/// <summary>
		/// Observer callback for the ident-check value. It first arms the disconnect delay if no
		/// instance wants to be online, then reads the value as an enum: 1 marks every instance
		/// except the device driver online, and 2 or more asks the communication module to
		/// disconnect. Any other value, or one that is not an IAttrValueEnum1, changes nothing.
		/// </summary>
		private void OnDeviceDriverUpdate(Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags, Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx byOnline)
		{
			lock (_objSyncObject)
			{
				if (! this._bOnlineNeeded)
				{
					_timerDisconnectDelay.Start();
				}
			}

			Types.IAttrValueEnum1 enumValue = newValue as Types.IAttrValueEnum1;
			if (enumValue != null)
			{
				if (enumValue.GetValue() == 1)
				{
					foreach (DictionaryEntry dictEntry in _ModuleInstances)
					{
						SDKModuleInstanceData instanceData = (SDKModuleInstanceData) dictEntry.Value;
						if (instanceData.ModuleData.ModuleName != DDSDKManager.c_strDeviceDriverModuleName)
						{
							instanceData.UpdateConnectionStatus(_DTMModule.CommModule.XMLConverter.SDKProtocolName, enumSDKConnectionState.EnumSDKOnline);
						}
					}
				}
				else if (enumValue.GetValue() >= 2)
				{
					_DTMModule.CommModule.DisconnectRequest();
				}
			}
		}
		#endregion // event handler

		#region other methods
		/// <summary>
		/// Stores the online wish on the instance whose InstanceModuleId equals bstrModuleId, then
		/// recomputes _bOnlineNeeded as the caller's wish ORed with every instance's flag. Example:
		/// if instance A asks for false while B still holds true, the result is true. If the caller
		/// asks for true, the result is true even when no instance id matched.
		/// </summary>
		internal void RequestOnlineConnection(string bstrModuleId, bool bRequestsOnlineConnection, SDKTYPELIBLib.ISDKAsyncStatus pAsyncStatus)
		{
			lock (_objSyncObject)
			{
				_bOnlineNeeded		= bRequestsOnlineConnection;

				// at least one module must be online => set flag
				foreach (DictionaryEntry dictEntry in _ModuleInstances)
				{
					SDKModuleInstanceData instanceData = dictEntry.Value as SDKModuleInstanceData;
					if (instanceData.InstanceModuleId == bstrModuleId && instanceData.RequestsOnlineConnection != bRequestsOnlineConnection)
					{
						instanceData.RequestsOnlineConnection = bRequestsOnlineConnection;
					}

					_bOnlineNeeded |= instanceData.RequestsOnlineConnection;
				}

				// When online is needed, the pending disconnect is cancelled; otherwise the 25 s
				// delay is armed, after which the check job disconnects.
				if (_bOnlineNeeded)
				{
					_timerDisconnectDelay.Stop();
				}
				else
					_timerDisconnectDelay.Start();
			}

			// Outside the lock: if the DTM is already waiting for online, it connects at once
			// instead of waiting for the reconnect timer.
			if (_bOnlineNeeded && _DTMModule.CurrentState == ZenbeFen.BaseDefinitions.FDT_STATE.WAITING_FOR_ONLINE)
			{
				_DTMModule.CommModule.ConnectRequest();
			}
		}

		/// <summary>
		/// Looks up a live instance by template module name and, if found, completes pAsyncStatus
		/// right away with that instance's module. Otherwise, with bCreate set, it creates one from
		/// the template of that name, and the status is completed later by the init job or by
		/// StartActiveXModule. With bCreate false and no match, pAsyncStatus is left untouched.
		/// </summary>
		internal void GetSDKModuleInstance(string strModuleId, bool bCreate, ZenbeFen.BaseDefinitions.ICWAsyncStatus pAsyncStatus)
		{
			bool bFound = false;

			if (_DTMModule.Tracer.IsEnabled)
			{
				_DTMModule.Tracer.Trace(ZenbeFen.Tracer.TRACE_MODULE.MODULE_CYCLIC, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_ALL, "Starting SDKModule " + strModuleId);
			}

			foreach (DictionaryEntry dictEntry in _ModuleInstances)
			{
				SDKModuleInstanceData instanceData = dictEntry.Value as SDKModuleInstanceData;
				if (instanceData != null)
				{
					// Matching on the template's ModuleName means any GUI instance of the
					// template, for example "Name-002", satisfies a request for "Name".
					if (instanceData.ModuleData.ModuleName == strModuleId)
					{
						if (pAsyncStatus != null)
						{
							pAsyncStatus.Result		= instanceData.Module;
							pAsyncStatus.Status		= ZenbeFen.BaseDefinitions.CWSTATUS.CW_S_ASYNC_OK;
						}

						bFound			= true;
						break;
					}
				}
			}
			if (!bFound && bCreate)
			{
				if (_ModuleTemplates.Contains(strModuleId))
				{
					this.CreateSDKModuleInstance(_ModuleTemplates[strModuleId] as SDKModuleData, pAsyncStatus);
				}
				else
				{
					// An unknown module name is traced as an error and reported as
					// CW_E_INVALIDARG.
					string error = "The SDK Module with name " + strModuleId + " couldn't be found by module manager";
					_DTMModule.Tracer.Error(ZenbeFen.Tracer.TRACE_MODULE.MODULE_CYCLIC, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_ALL, error);

					if (pAsyncStatus != null)
					{
						pAsyncStatus.ErrorInformation	= error;
						pAsyncStatus.Status				= ZenbeFen.BaseDefinitions.CWSTATUS.CW_E_INVALIDARG;
					}
				}
			}
		}

		/// <summary>
		/// Accepts either an instance id, searched across all instances first, or a template module
		/// name, which stops the first matching instance. Returns false if neither matches or if
		/// another instance refuses.
		/// </summary>
		internal bool RequestStopSDKModule(string strModuleId)
		{
			bool bFound								= false;
			SDKModuleInstanceData	instanceData	= null;

			foreach (DictionaryEntry dictEntry in _ModuleInstances)
			{
				instanceData = dictEntry.Value as SDKModuleInstanceData;
				if (instanceData != null)
				{
					if (instanceData.InstanceModuleId == strModuleId)
					{
						bFound			= true;
						break;
					}
				}
			}

			if (bFound)
			{
				bFound = this.RequestStopSDKModule(instanceData);
			}
			else
			{
				bFound = false;

				foreach (DictionaryEntry dictEntry in _ModuleInstances)
				{
					instanceData = dictEntry.Value as SDKModuleInstanceData;
					if (instanceData != null)
					{
						if (instanceData.ModuleData.ModuleName == strModuleId)
						{
							bFound = this.RequestStopSDKModule(instanceData);
							break;
						}
					}
				}
			}

			return bFound;
		}

		/// <summary>
		/// Asks every other live instance, through QueryDestroyModule, whether this one may go; a
		/// single refusal keeps it running. Returns whether no instance refused. The outcome of
		/// StopSDKModule, which for GUI instances only asks the host to close the control, is not
		/// part of the return value.
		/// </summary>
		internal bool RequestStopSDKModule(SDKModuleInstanceData instance)
		{
			bool							bCanClose				= true;
			SDKTYPELIBLib.enumSDKQueryDisconnectResult enumQueryResult = SDKTYPELIBLib.enumSDKQueryDisconnectResult.EnumSDKDisconnectOK;

			foreach(DictionaryEntry dictEntry in _ModuleInstances)
			{
				SDKModuleInstanceData instance2Query		= dictEntry.Value as SDKModuleInstanceData;

				if (instance2Query != instance)
				{
					try
					{
						enumQueryResult = instance2Query.Module.QueryDestroyModule(instance.InstanceModuleId);
					}
					catch(Exception e)
					{
						_DTMModule.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.MODULE_CYCLIC, e);
					}

					if (enumQueryResult == SDKTYPELIBLib.enumSDKQueryDisconnectResult.EnumSDKDisconnectRefused)
					{
						bCanClose = false;
					}
				}
			}

			if (bCanClose)
			{
				StopSDKModule(instance);
			}

			return bCanClose;
		}

		/// <summary>
		/// Entry point when the host has created an ActiveX control for functionId. A control that
		/// is not an ISDKModule is ignored, and the method returns false. Otherwise it finds or
		/// builds the template, registers the control under invokeId, picks up a waiting async
		/// status and queues initialization. Returns true only when no template could be found or
		/// built.
		/// </summary>
		internal bool StartActiveXModule(string strModuleProgId, int functionId, string invokeId, object ctrlInner)
		{
			bool bError					= false;
			ZenbeFen.BaseDefinitions.ICWAsyncStatus pAsyncStatus	= null;

			if (ctrlInner is SDKTYPELIBLib.ISDKModule)
			{
				SDKTYPELIBLib.ISDKModule	pModule				= null;
				SDKModuleInstanceData		instance			= null;
				string						strModuleInitString	= "";
				string						strModuleId			= "";

				#region find corresponding SDKModuleData and/or create it temporarily
				SDKModuleData SDKData						= this.GetModuleData(functionId);

				pModule										= ctrlInner as SDKTYPELIBLib.ISDKModule;

				// When no GUI template has this function id, one is built from the host's function
				// entry and stored under its FdtName; printable, online dataset and online status
				// come from the entry's flags. If a template of that name already exists, SDKData
				// stays null and the call reports an error.
				if (SDKData == null)
				{
					ZenbeFen.BaseDefinitions.FunctionInfo.FunctionEntry funcEntry = _DTMModule.Functions.GetFunctionEntry(functionId);

					if (funcEntry != null)
					{
						if (!_ModuleTemplates.Contains(funcEntry.FdtName))
						{
							SDKData							 = new SDKModuleData(true, functionId, funcEntry.FdtName, funcEntry.FdtName, 
												  funcEntry.ProgID, funcEntry.InitString, funcEntry.IconPath, false,
												  ((funcEntry.Feature & ZenbeFen.BaseDefinitions.FEATURE.FEATURE_PRINTABLE_FUNCTION) > 0 ? true : false), false, (funcEntry.DataSet == ZenbeFen.BaseDefinitions.DATASET.DATASET_ONLINE ? true : false),
												  ((funcEntry.Status & ZenbeFen.BaseDefinitions.STATUS.ST_ONLINE_FUNCTION) > 0 ? true : false), false);
							_ModuleTemplates.Add(funcEntry.FdtName, SDKData);
						}
					}
				}
				#endregion // find corresponding SDKModuleData and/or create it temporarily

				if (SDKData != null)
				{
					strModuleInitString	= SDKData.InitString;
					strModuleId			= SDKData.ModuleName;

					// AddInstance returns null for an invoke id that is already present, and in
					// that case no init job is queued below.
					instance			= this.AddInstance(invokeId, pModule, SDKData);
				}
				else
				{
					strModuleId			= strModuleProgId;
					bError				= true;
				}

				_DTMModule.Tracer.Trace(ZenbeFen.Tracer.TRACE_MODULE.MODULE_CYCLIC, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_ALL, "StartActiveXModule: [ModuleId:" +
																											strModuleId +
																											"]  [InitString:" +
																											strModuleInitString +
																											"]");

				#region find corresponding async status
				// The status stored by CreateSDKModuleInstance is removed here, so a later open of
				// the same function id can register a new one; controls opened without such a
				// request get a null status.
				if (_WaitingOpenXRequests.Contains(functionId))
				{
					pAsyncStatus				= _WaitingOpenXRequests[functionId] as ZenbeFen.BaseDefinitions.ICWAsyncStatus;
					_WaitingOpenXRequests.Remove(functionId);
				}
				#endregion // find corresponding async status

				// queue job to initialize module instance (has to be done asynchronously)
				if (instance != null)
				{
					_DTMModule.JobManager.QueueJob(new SDKJobInitializeModule(instance, pAsyncStatus, 0, "InitializeSDKModule", _JobExecuter));
				}
			}

			return bError;
		}

		/// <summary>
		/// Queries the module and then disconnects it whatever the query answered, and removes the
		/// entry under strInvokeId. Returns false if strInvokeId was not a key of the table.
		/// </summary>
		internal bool CloseActiveXModule(int functionId, string strInvokeId)
		{
			SDKModuleInstanceData instance = GetInstanceData(strInvokeId);
			
			instance.Module.QueryDisconnect();
			instance.Module.Disconnect();

			return RemoveInstance(strInvokeId);
		}
		
		/// <summary>
		/// Only the first of nested lock calls locks the GUI of all live instances; instances
		/// initialized while the count is above zero are locked in ExecuteCall. Example: Lock,
		/// Lock, Unlock leaves the count at 1 and the GUIs locked.
		/// </summary>
		internal void LockAllModules()
		{
			if (++_iLockCounter == 1)
			{
				foreach(DictionaryEntry dictEntry in _ModuleInstances)
				{
					SDKModuleInstanceData instance = dictEntry.Value as SDKModuleInstanceData;
					instance.LockGUI();
				}
			}
		}

		/// <summary>
		/// Only the call that brings the count back to 0 unlocks all instances.
		/// </summary>
		internal void UnlockAllModules()
		{
			if (--_iLockCounter == 0)
			{
				foreach(DictionaryEntry dictEntry in _ModuleInstances)
				{
					SDKModuleInstanceData instance = dictEntry.Value as SDKModuleInstanceData;
					instance.UnlockGUI();
				}
			}
		}

		/// <summary>
		/// Creates an instance from a template by one of three routes, checked in this order. GUI
		/// templates ask the host to open an ActiveX control and return null, because the instance
		/// arrives later through StartActiveXModule. Templates with a ProgID are created through
		/// COM, and templates with an assembly path and class are loaded from the DTM data folder.
		/// A created ISDKModule is stored under a new GUID invoke id and initialized by a queued
		/// job, which also completes pAsyncStatus.
		/// </summary>
		private SDKTYPELIBLib.ISDKModule CreateSDKModuleInstance(SDKModuleData sdkModuleData, ZenbeFen.BaseDefinitions.ICWAsyncStatus pAsyncStatus)
		{
			SDKTYPELIBLib.ISDKModule		SDKModule			= null;
			object							instance			= null;

			if (sdkModuleData == null)
			{
				if (_DTMModule.Tracer.IsEnabled)
				{
					_DTMModule.Tracer.Error(ZenbeFen.Tracer.TRACE_MODULE.MODULE_CYCLIC, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_ALL, "CreateModuleInstance: Got no valid data for SDKModule ");
				}

				if (pAsyncStatus != null)
				{
					pAsyncStatus.ErrorInformation  = "No template data found for module (can be added to SDKConf)";
					pAsyncStatus.Status			= ZenbeFen.BaseDefinitions.CWSTATUS.CW_E_INVALIDARG;
				}
			}
			else
			{
				if (sdkModuleData.IsGUIModule)
				{
					string invokeId			= "";

					// The status must be parked before the host is asked, because
					// StartActiveXModule looks it up by function id when the control arrives.
					// Hashtable.Add throws if a request for the same function id is still waiting.
					_WaitingOpenXRequests.Add(sdkModuleData.FunctionId, pAsyncStatus);

					// If the host refuses, the parked status is removed and the caller's status is
					// set to CW_E_INVALIDARG.
					if (!_DTMModule.ActiveX.OpenActiveXRequest(sdkModuleData.FunctionId, ref invokeId))
					{
						_WaitingOpenXRequests.Remove(sdkModuleData.FunctionId);

						if (pAsyncStatus != null)
						{
							pAsyncStatus.ErrorInformation	= "Module couldn't be created";
							pAsyncStatus.Status				= ZenbeFen.BaseDefinitions.CWSTATUS.CW_E_INVALIDARG;
						}
					}
				}
				else if (sdkModuleData.ProgID != null)
				{
					// A COM object that is not an ISDKModule is traced and leaves SDKModule null,
					// so the failure status is set further down.
					instance		= this.CreateCOMInstance(sdkModuleData.ProgID);

					if (instance != null)
					{
						SDKModule	= instance as SDKTYPELIBLib.ISDKModule;

						if (SDKModule == null)
						{
							if (_DTMModule.Tracer.IsEnabled)
							{
								_DTMModule.Tracer.Error(ZenbeFen.Tracer.TRACE_MODULE.MODULE_CYCLIC, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_ALL, "CreateModuleInstance: Control " + sdkModuleData.ModuleName + " [ProgId:" + sdkModuleData.ProgID + "] was not detected to be an SDKModule");
							}
						}
					}

					if (instance == null)
					{
						if (_DTMModule.Tracer.IsEnabled)
						{
							_DTMModule.Tracer.Error(ZenbeFen.Tracer.TRACE_MODULE.MODULE_CYCLIC, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_ALL, "CreateModuleInstance: SDKModule " + sdkModuleData.ModuleName + " [ProgId:" + sdkModuleData.ProgID + "] could not be created");
							_DTMModule.Tracer.Trace(ZenbeFen.Tracer.TRACE_MODULE.MODULE_CYCLIC, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_ALL, "Perhaps the control is not registered");
						}
					}
				}
				else if (sdkModuleData.AssemblyRelPath != null && sdkModuleData.AssemblyClassName != null)
				{
					// AssemblyRelPath is resolved against the DTM data folder; Path.Combine
					// returns it unchanged when it is already rooted.
					string AssemblyPath = System.IO.Path.Combine(_DTMModule.DtmDataPath, sdkModuleData.AssemblyRelPath);
					instance = CreateAssemblyInstance(AssemblyPath, sdkModuleData.AssemblyClassName, null);

					if (instance != null)
					{
						SDKModule = instance as SDKTYPELIBLib.ISDKModule;
					}

					if (SDKModule != null)
					{
						#region add direct DLL access to some SDK modules
						// The module named "LabelModule" gets a second object from the same
						// assembly. The last segment of its class name is replaced, so
						// "A.B.Module" becomes "A.B.SynchronousLabelModuleAccess", and that class
						// is constructed with the module instance as its single argument. The
						// object goes to the SDK manager as label resource if it implements
						// ISDKResource. Failures are only traced, and the module itself is still
						// used.
						if (sdkModuleData.ModuleName == "LabelModule")
						{
							object[]	args		= new object[1];
							args[0]					= instance;
							string	className		= sdkModuleData.AssemblyClassName.Substring(0, sdkModuleData.AssemblyClassName.LastIndexOf('.'));
							className			+= ".SynchronousLabelModuleAccess";

							object	SynchLabelModuleAccess = CreateAssemblyInstance(AssemblyPath, className, args);
							if (SynchLabelModuleAccess != null)
							{
								if (SynchLabelModuleAccess is ISDKResource)
								{
									_SDKManager.SetLabelResource(SynchLabelModuleAccess as ISDKResource);
								}
								else
								{
									_DTMModule.Tracer.Trace(ZenbeFen.Tracer.TRACE_MODULE.MODULE_STATECHANGE, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_ALL, "LabelModule doesn#t support ISDKResource -> direct access ignored");
								}
							}
							else
							{
								_DTMModule.Tracer.Trace(ZenbeFen.Tracer.TRACE_MODULE.MODULE_STATECHANGE, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_ALL, "Activation of direct access failed " + AssemblyPath);
							}
						}
						#endregion // add direct DLL access to some SDK modules
					}
				}

				if (SDKModule != null)
				{
					try
					{
						// Instances created here get a fresh GUID as invoke id, while their
						// instance id comes from GetInstanceModuleId.
						string invokeId			= System.Guid.NewGuid().ToString();
						SDKModuleInstanceData instanceData = new SDKModuleInstanceData(this.GetInstanceModuleId(sdkModuleData), invokeId, SDKModule, sdkModuleData);
						// The instance is in the table before its init job runs, so lookups and
						// language broadcasts reach it before Initialize has been called on the
						// module.
						_ModuleInstances.Add(invokeId, instanceData);
				
						_DTMModule.JobManager.QueueJob(new SDKJobInitializeModule(instanceData, pAsyncStatus, 0, "InitializeSDKModule", _JobExecuter));

						if (_DTMModule.Tracer.IsEnabled)
						{
							_DTMModule.Tracer.Trace(ZenbeFen.Tracer.TRACE_MODULE.MODULE_CYCLIC, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_ALL, "CreateModuleInstance: Control " + sdkModuleData.ModuleName + " [ProgId:" + sdkModuleData.ProgID + "] successfully initialized");
						}
					}
					catch(Exception e)
					{
						// An exception in this block is only traced; pAsyncStatus is not completed
						// in that case.
						_DTMModule.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.MODULE_CYCLIC, "An error occured while initializing SDKModule " + sdkModuleData.ModuleName + " [ProgId:" + sdkModuleData.ProgID + "]", e);
					}
				}
				else if (!sdkModuleData.IsGUIModule)
				{
					// A non-GUI creation that produced no ISDKModule fails the status with
					// CW_E_INVALIDARG; GUI failures were already handled above.
					if (pAsyncStatus != null)
					{
						pAsyncStatus.ErrorInformation	= "Module couldn't be created";
						pAsyncStatus.Status				= ZenbeFen.BaseDefinitions.CWSTATUS.CW_E_INVALIDARG;
					}
				}
			}
			return SDKModule;
		}

		// maintain COM access to this module
		private object CreateCOMInstance(string strProgId)
		{
			// Looks up the class by ProgID and activates it. An unregistered ProgID yields a null
			// type, which makes Activator throw, so such failures end as a traced exception and a
			// null return.
			object instance							= null;
		
			try
			{
				Type classType						= Type.GetTypeFromProgID(strProgId);
				instance							= Activator.CreateInstance(classType);
			}
			catch(Exception e)
			{
				_DTMModule.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.MODULE_CYCLIC, e);
				instance							= null;
			}

			return instance;
		}

		// maintain accecss to .NET module dlls
		private object CreateAssemblyInstance(string strAssemblyPath, string strAssemblyClassName, object[] objArray)
		{
			// Returns null when the file is missing, the assembly cannot be loaded or the class
			// cannot be activated; each of these failures is traced.
			object instance							= null;

			if(File.Exists(strAssemblyPath))
			{ 
				_DTMModule.Tracer.Trace(ZenbeFen.Tracer.TRACE_MODULE.MODULE_STATECHANGE, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_ALL, "Checking dll '" + strAssemblyPath + "'");

				// Create an instance of an assembly.
				Assembly assembly				= null;
				try
				{
					assembly					= Assembly.LoadFrom(strAssemblyPath);
				}
				catch(Exception e)
				{
					_DTMModule.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.MODULE_STATECHANGE, e);
				}
      
				if (assembly != null)
				{
					_DTMModule.Tracer.Trace(ZenbeFen.Tracer.TRACE_MODULE.MODULE_STATECHANGE, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_ALL,strAssemblyPath + " successfully loaded");
      
					try
					{
						// The class name is matched ignoring case (the third argument is true),
						// and objArray supplies the constructor arguments, with null selecting the
						// parameterless constructor. The assembly is named by the FullName
						// obtained from LoadFrom.
						ObjectHandle instanceHandler = Activator.CreateInstance
											 (
											  assembly.FullName,
											  strAssemblyClassName,
											  true,
  											  BindingFlags.Default,
											  null,
											  objArray,
											  null,
											  null,
											  null
											);

						if (instanceHandler != null)
						{
							// Unwrap returns the created object, which the caller casts to
							// ISDKModule.
							instance				= instanceHandler.Unwrap();
							_DTMModule.Tracer.Trace(ZenbeFen.Tracer.TRACE_MODULE.MODULE_STATECHANGE, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_ALL, "Activation successful " + strAssemblyPath);
						}
						else
							_DTMModule.Tracer.Trace(ZenbeFen.Tracer.TRACE_MODULE.MODULE_STATECHANGE, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_ALL, "Activation failed " + strAssemblyPath);
					}
					catch (Exception e)
					{
						_DTMModule.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.MODULE_STATECHANGE, e);
					}
				}
			}

			return instance;
		}

		/// <summary>
		/// GUI instances are closed by asking the host; the method returns false for them, and
		/// their entry stays in _ModuleInstances here. Non-GUI instances are disconnected and
		/// removed only if QueryDisconnect answers DisconnectOK, and a query that throws counts as
		/// a refusal.
		/// </summary>
		private bool StopSDKModule(SDKModuleInstanceData instanceData)
		{
			bool					bCanStop				= false;

			if (instanceData.ModuleData.IsGUIModule)
			{
				_DTMModule.ActiveX.CloseActiveXRequest(instanceData.InvokeId);
			}
			else
			{
				try
				{
					bCanStop		= instanceData.Module.QueryDisconnect() == SDKTYPELIBLib.enumSDKQueryDisconnectResult.EnumSDKDisconnectOK;
				}
				catch (Exception e)
				{
					_DTMModule.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.MODULE_CYCLIC, e);
				}

				if (bCanStop)
				{
					instanceData.Module.Disconnect();
					_ModuleInstances.Remove(instanceData.InvokeId);
				}
			}

			return bCanStop;
		}

		/// <summary>
		/// A non-GUI instance id is the module name itself. A GUI id appends the smallest free
		/// index for that template, found by testing 1, 2, 3 and so on against the endings of the
		/// existing ids. Example: with "Name-001" and "Name-003" live, the result is "Name-002";
		/// beyond 999 the suffix has four digits.
		/// </summary>
		private string GetInstanceModuleId(SDKModuleData sdkModuleData)
		{
			string strRetVal;

			if (sdkModuleData.IsGUIModule)
			{
				int		index = 1;
				bool	bMatch = false;
				string  indexStr = null;

				// find unallocated index for unique ModuleId
				do
				{
					indexStr = index.ToString().PadLeft(c_lPersistentPrefixSize, '0');
					bMatch = false;

					foreach (DictionaryEntry dictEntry in _ModuleInstances)
					{
						SDKModuleInstanceData instanceData = dictEntry.Value as SDKModuleInstanceData;
						// Templates are compared by reference, so only instances created from this
						// very SDKModuleData object count.
						if (instanceData.ModuleData == sdkModuleData && instanceData.InstanceModuleId.EndsWith(indexStr))
						{
							bMatch = true;
						}
					}
					++index;
				} while (bMatch);

				strRetVal = sdkModuleData.ModuleName + "-" + indexStr;
			}
			else
			{
				strRetVal = sdkModuleData.ModuleName;
			}

			return strRetVal;
		}
		#endregion // other methods

		#region configuration
		/// <summary>
		/// Null or empty names are ignored. The file and the SDKConf.xsd schema are both taken from
		/// the DTM data folder. A missing file or a failed validation is reported through
		/// OnErrorMessage and adds no templates.
		/// </summary>
		internal void AddConfigurationFile(string strSDKConfFileName)
		{
			if (strSDKConfFileName != null && strSDKConfFileName.Length > 0)
			{
				// 1. Configuration
				strSDKConfFileName				= System.IO.Path.Combine(_DTMModule.DtmDataPath, strSDKConfFileName);
				string	strSDKConfSchemaFile	= System.IO.Path.Combine(_DTMModule.DtmDataPath, c_strSDKConfSchemaName);

				if(File.Exists(strSDKConfFileName))
				{ 
					XmlDocument xmlSDKConf = null;
					if(ZenbeFen.BaseDefinitions.BaseFunctions.ReadAndValidateXML(strSDKConfFileName, strSDKConfSchemaFile, ref xmlSDKConf, _DTMModule.Tracer))
					{
						this.AddModuleInfo(xmlSDKConf);
					}
					else
						_DTMModule.Events.OnErrorMessage("Reading/Validating " + strSDKConfFileName + " against " + strSDKConfSchemaFile + " failed");
				}
				else
					_DTMModule.Events.OnErrorMessage(strSDKConfFileName + " not found!");
			}			
		}

		/// <summary>
		/// Adds the device driver and test tool templates unless they are already present. Both are
		/// non-GUI with function id -1; the test tool gets DDSDKManager's test tool ProgID and the
		/// device driver an empty one.
		/// </summary>
		private void AddStandardModuleTemplates()
		{
			if (!_ModuleTemplates.Contains(DDSDKManager.c_strDeviceDriverModuleName))
			{
				SDKModuleData deviceDriverModule	= new SDKModuleData(false, -1, DDSDKManager.c_strDeviceDriverModuleName, null,
																		"", "", null, false,
																		false, true, false,
																		false, false);
				_ModuleTemplates.Add(DDSDKManager.c_strDeviceDriverModuleName, deviceDriverModule);
			}
			if (!_ModuleTemplates.Contains(DDSDKManager.c_strTestToolModuleName))
			{
				SDKModuleData testToolModule		= new SDKModuleData(false, -1, DDSDKManager.c_strTestToolModuleName, null,
																		DDSDKManager.c_strTestToolProgId, "", null, false,
																		false, false, false,
																		false, false);
				_ModuleTemplates.Add(DDSDKManager.c_strTestToolModuleName, testToolModule);
			}
		}

		/// <summary>
		/// Reads every GUI element anywhere in the document, then every SDKModule element; elements
		/// without an id attribute are skipped. Each remaining element becomes a template keyed by
		/// its id.
		/// </summary>
		private void AddModuleInfo(XmlDocument xmlSDKConf)
		{
			_DTMModule.Tracer.Assert(((xmlSDKConf != null)? true : false), "SDKModuleManager::AddModuleInfo: Module data could not be retrieved!");

			SDKModuleData sdkModuleData;

			// 2. add GUI modules
			XmlNodeList guis				= xmlSDKConf.SelectNodes("//GUI");
			foreach (XmlNode node in guis)
			{
				// Only the text "1" sets a flag; any other text or a missing element gives false,
				// except AuditTrail, which defaults to true when absent. functionID defaults to
				// -1, and Convert.ToInt32 throws on non-numeric text.
				XmlNode child			= node.SelectSingleNode("@id");
				string strModuleName;
				string strIconPath;
				string strProgId;
				string strLabel;
				int    iFunctionId;
				string strInitString;

				bool	bIsOnline;
				bool	bPrintable;
				bool	bRequiresOnline;
				bool	bAuditTrail;


				if(child != null)
				{
					// Ids
					strModuleName		= child.InnerText;
					child				= node.SelectSingleNode("@functionID");
					if (child != null)
						iFunctionId		= Convert.ToInt32(child.InnerText);
					else
						iFunctionId		= -1;
					child				= node.SelectSingleNode("ProgID/@value");
					if (child != null)
						strProgId		= child.InnerText;
					else
						strProgId		= null;
					child				= node.SelectSingleNode("Initialization/@value");
					if (child != null)
						strInitString	= child.InnerText;
					else
						strInitString	= null;


					// function information
					child				= node.SelectSingleNode("Icon/@value");
					if (child != null)
						strIconPath		= System.IO.Path.Combine(_DTMModule.DtmDataPath, child.InnerText);
					else
						strIconPath		= null;
					child				= node.SelectSingleNode("Label/@value");
					if (child != null)
						strLabel		= child.InnerText;
					else
						strLabel		= null;
					child				= node.SelectSingleNode("IsOnline/@value");
					if (child != null)
						bIsOnline		= (child.InnerText == "1");
					else
						bIsOnline		= false;
					child				= node.SelectSingleNode("IsPrintable/@value");
					if (child != null)
						bPrintable		= (child.InnerText == "1");
					else
						bPrintable		= false;
					child				= node.SelectSingleNode("RequiresOnline/@value");
					if (child != null)
						bRequiresOnline	= (child.InnerText == "1");
					else
						bRequiresOnline	= false;
					child				= node.SelectSingleNode("AuditTrail/@value");
					if (child != null)
						bAuditTrail		= (child.InnerText == "1");
					else
						bAuditTrail		= true;

					sdkModuleData		= new SDKModuleData(true, iFunctionId, strModuleName, strLabel,
																		strProgId, strInitString, strIconPath, false,
																		bPrintable, false, bIsOnline,
																		bRequiresOnline, bAuditTrail);

					_ModuleTemplates.Add(sdkModuleData.ModuleName, sdkModuleData);
				}
			}

			// 3. add none GUI modules
			XmlNodeList modules				= xmlSDKConf.SelectNodes("//SDKModule");
			foreach (XmlNode node in modules)
			{
				XmlNode child			= node.SelectSingleNode("@id");
				string strModuleName;
				string strPathAssembly;
				string strClassAssembly;
				string strInitString;

				string strProgId;

				bool	bUsesImportExport;
				bool	bLaunch;
				bool	bAuditTrail;

				if(child != null)
				{
					// Ids
					strModuleName		= child.InnerText;
					strPathAssembly		= null;
					strClassAssembly	= null;
					strProgId			= null;

					#region read module data
					sdkModuleData		= null;

					// A ProgID wins over an Assembly element. An assembly entry needs filepath,
					// while its class is optional and may stay null; a module with neither is
					// skipped.
					child				= node.SelectSingleNode("ProgID/@value");
					if (child != null)
					{
						strProgId		= child.InnerText;
					}
					else
					{
						child			= node.SelectSingleNode("Assembly/@filepath");
						if (child != null)
						{
							strPathAssembly		= child.InnerText;

							child			= node.SelectSingleNode("Assembly/@class");
							if (child != null)
							{
								strClassAssembly	= child.InnerText;
							}
						}
					}

					child				= node.SelectSingleNode("Initialization/@value");
					if (child != null)
					{
						strInitString	= child.InnerText;
					}
					else
					{
						strInitString	= null;
					}
					child				= node.SelectSingleNode("UsesImportExport/@value");
					if (child != null)
					{
						bUsesImportExport	= (child.InnerText == "1");
					}
					else
					{
						bUsesImportExport	= false;
					}


					// Only the exact value "StartUp" sets bLaunch.
					child		= node.SelectSingleNode("@launch");
					if (child != null && child.InnerText == "StartUp")
					{
						bLaunch	= true;
					}
					else
					{
						bLaunch		= false;
					}

					child				= node.SelectSingleNode("AuditTrail/@value");
					if (child != null)
					{
						bAuditTrail		= (child.InnerText == "1");
					}
					else
					{
						bAuditTrail		= true;
					}

					if (strProgId != null)
					{
						sdkModuleData	= new SDKModuleData(false, -1, strModuleName, null,
																	strProgId, strInitString, null, bLaunch,
																	false, bUsesImportExport, false,
																	false, bAuditTrail);
					}
					else if (strPathAssembly != null)
					{
						// This overload takes the assembly path and class ahead of the remaining
						// arguments, which otherwise match the ProgID case.
						sdkModuleData	= new SDKModuleData(false, -1, strModuleName, null, strPathAssembly, strClassAssembly, 
																	strInitString, null, bLaunch,
																	false, bUsesImportExport, false,
																	false, bAuditTrail);					
					}
					#endregion // read module data


					#region add template
					if (sdkModuleData != null)
					{
						_ModuleTemplates.Add(sdkModuleData.ModuleName, sdkModuleData);
					}
					#endregion // add template
				}
			}
		}

		/// <summary>
		/// Publishes GUI templates as host functions; non-GUI templates are not listed. Function
		/// ids 2 to 6, 8, 9 and 13 map to standard applications with a fixed status and dataset.
		/// Ids 7001 to 7004 are bundled into a "Text export" group and a "Print" group. Any other
		/// id becomes a user function whose status and dataset follow IsOnline.
		/// </summary>
		internal void GetFunctions(ref ZenbeFen.BaseDefinitions.FunctionInfo FuncInfo)
		{
			ZenbeFen.BaseDefinitions.FunctionInfo funcGroupTextExport			= null;
			ZenbeFen.BaseDefinitions.FunctionInfo funcGroupPrint				= null;

			foreach (DictionaryEntry dictEntry in _ModuleTemplates)
			{
				SDKModuleData sdkModuleData = (SDKModuleData) dictEntry.Value;
				if (sdkModuleData.IsGUIModule)
				{
					switch (sdkModuleData.FunctionId)
					{
						case 2:
							// Printable templates add FEATURE_PRINTABLE_FUNCTION to the default
							// features; each standard case uses the same rule.
							FuncInfo.AddStandardFunction(ZenbeFen.BaseDefinitions.APPLIDS.OP_ONPARAMETRIZE, sdkModuleData.ModuleName,
													"Online Parametrization", sdkModuleData.FunctionId,
													ZenbeFen.BaseDefinitions.STATUS.ST_ONLINE_FUNCTION,
													sdkModuleData.IsPrintable ? ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT | ZenbeFen.BaseDefinitions.FEATURE.FEATURE_PRINTABLE_FUNCTION : ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT, 
													sdkModuleData.ProgID, 
													sdkModuleData.InitString, 
													ZenbeFen.BaseDefinitions.DATASET.DATASET_ONLINE,
													sdkModuleData.IconPath);
							break;
						case 3:
							FuncInfo.AddStandardFunction(ZenbeFen.BaseDefinitions.APPLIDS.OP_ONCOMPARISON, sdkModuleData.ModuleName,
													"Online Compare", sdkModuleData.FunctionId, 
													ZenbeFen.BaseDefinitions.STATUS.ST_ONLINE_FUNCTION,
													sdkModuleData.IsPrintable ? ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT | ZenbeFen.BaseDefinitions.FEATURE.FEATURE_PRINTABLE_FUNCTION : ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT, 
													sdkModuleData.ProgID, 
													sdkModuleData.InitString, 
													ZenbeFen.BaseDefinitions.DATASET.DATASET_ONLINE,
													sdkModuleData.IconPath);
							break;
						case 4:
							FuncInfo.AddStandardFunction(ZenbeFen.BaseDefinitions.APPLIDS.OP_OFFPARAMETRIZE, sdkModuleData.ModuleName,
													"Offline Parametrization", sdkModuleData.FunctionId, 
													ZenbeFen.BaseDefinitions.STATUS.ST_OFFLINE_FUNCTION,
													sdkModuleData.IsPrintable ? ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT | ZenbeFen.BaseDefinitions.FEATURE.FEATURE_PRINTABLE_FUNCTION : ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT,
													sdkModuleData.ProgID, 
													sdkModuleData.InitString, 
													ZenbeFen.BaseDefinitions.DATASET.DATASET_OFFLINE,
													sdkModuleData.IconPath);
							break;
						case 5:
							FuncInfo.AddStandardFunction(ZenbeFen.BaseDefinitions.APPLIDS.OP_DEVICESDAT, sdkModuleData.ModuleName,
													"Configuration", sdkModuleData.FunctionId, 
													ZenbeFen.BaseDefinitions.STATUS.ST_OFFLINE_FUNCTION,
													sdkModuleData.IsPrintable ? ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT | ZenbeFen.BaseDefinitions.FEATURE.FEATURE_PRINTABLE_FUNCTION : ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT,
													sdkModuleData.ProgID, 
													sdkModuleData.InitString,
													ZenbeFen.BaseDefinitions.DATASET.DATASET_OFFLINE,
													sdkModuleData.IconPath);
							break;
						case 6:
							FuncInfo.AddStandardFunction(ZenbeFen.BaseDefinitions.APPLIDS.OP_MONITOR, sdkModuleData.ModuleName,
													"Observe", sdkModuleData.FunctionId, 
													ZenbeFen.BaseDefinitions.STATUS.ST_ONLINE_FUNCTION,
													sdkModuleData.IsPrintable ? ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT | ZenbeFen.BaseDefinitions.FEATURE.FEATURE_PRINTABLE_FUNCTION : ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT,
													sdkModuleData.ProgID, 
													sdkModuleData.InitString, 
													ZenbeFen.BaseDefinitions.DATASET.DATASET_ONLINE,
													sdkModuleData.IconPath);
							break;
						case 8:
							FuncInfo.AddStandardFunction(ZenbeFen.BaseDefinitions.APPLIDS.OP_PARAMETERFORCE, sdkModuleData.ModuleName,
													"Force", sdkModuleData.FunctionId, 
													ZenbeFen.BaseDefinitions.STATUS.ST_ONLINE_FUNCTION,
													sdkModuleData.IsPrintable ? ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT | ZenbeFen.BaseDefinitions.FEATURE.FEATURE_PRINTABLE_FUNCTION : ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT,
													sdkModuleData.ProgID, 
													sdkModuleData.InitString, 
													ZenbeFen.BaseDefinitions.DATASET.DATASET_ONLINE,
													sdkModuleData.IconPath);
							break;
						case 9:
							FuncInfo.AddStandardFunction(ZenbeFen.BaseDefinitions.APPLIDS.OP_DIAGNOSTIC, sdkModuleData.ModuleName,
													"Diagnosis", sdkModuleData.FunctionId, 
													ZenbeFen.BaseDefinitions.STATUS.ST_ONLINE_FUNCTION,
													sdkModuleData.IsPrintable ? ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT | ZenbeFen.BaseDefinitions.FEATURE.FEATURE_PRINTABLE_FUNCTION : ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT,
													sdkModuleData.ProgID, 
													sdkModuleData.InitString, 
													ZenbeFen.BaseDefinitions.DATASET.DATASET_ONLINE,
													sdkModuleData.IconPath);
							break;
						case 13:
							FuncInfo.AddStandardFunction(ZenbeFen.BaseDefinitions.APPLIDS.OP_SIMULATIONANALOGVALUE, sdkModuleData.ModuleName,
													"Adjust Set Value", sdkModuleData.FunctionId, 
													ZenbeFen.BaseDefinitions.STATUS.ST_ONLINE_FUNCTION,
													sdkModuleData.IsPrintable ? ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT | ZenbeFen.BaseDefinitions.FEATURE.FEATURE_PRINTABLE_FUNCTION : ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT,
													sdkModuleData.ProgID, 
													sdkModuleData.InitString,
													ZenbeFen.BaseDefinitions.DATASET.DATASET_ONLINE,
													sdkModuleData.IconPath);
							break;


						#region function bundling: TextExport
						case 7001:
							// Each group is created by its first member, which also gives the
							// group its module name; later members only add to it. Grouped entries
							// carry no ProgID or init string and an empty feature set.
							if (funcGroupTextExport == null)
							{
								funcGroupTextExport		= FuncInfo.CreateFunctionGroup("Text export", sdkModuleData.ModuleName, "TextExport", ZenbeFen.BaseDefinitions.STATUS.ST_OFFLINE_FUNCTION);
							}
							funcGroupTextExport.AddUserFunction(sdkModuleData.Label, sdkModuleData.ModuleName, "Offline text export", 
																sdkModuleData.FunctionId, 
																ZenbeFen.BaseDefinitions.STATUS.ST_OFFLINE_FUNCTION,
																ZenbeFen.BaseDefinitions.FEATURE.FEATURE_EMPTY,
																"", "",
																ZenbeFen.BaseDefinitions.DATASET.DATASET_OFFLINE,
																sdkModuleData.IconPath);
							break;
						case 7002:
							if (funcGroupTextExport == null)
							{
								funcGroupTextExport		= FuncInfo.CreateFunctionGroup("Text export", sdkModuleData.ModuleName, "TextExport", ZenbeFen.BaseDefinitions.STATUS.ST_OFFLINE_FUNCTION);
							}
							funcGroupTextExport.AddUserFunction(sdkModuleData.Label, sdkModuleData.ModuleName, "Online text export", 
																sdkModuleData.FunctionId, 
																ZenbeFen.BaseDefinitions.STATUS.ST_ONLINE_FUNCTION,
																ZenbeFen.BaseDefinitions.FEATURE.FEATURE_EMPTY,
																"", "",
																ZenbeFen.BaseDefinitions.DATASET.DATASET_ONLINE,
																sdkModuleData.IconPath);
							break;
						#endregion // function bundling: TextExport

						#region function bundling: Print
						case 7003:
							if (funcGroupPrint == null)
							{
								funcGroupPrint		= FuncInfo.CreateFunctionGroup("Print", sdkModuleData.ModuleName, "Print", ZenbeFen.BaseDefinitions.STATUS.ST_OFFLINE_FUNCTION);
							}
							funcGroupPrint.AddUserFunction(sdkModuleData.Label, sdkModuleData.ModuleName, "Offline print", 
														sdkModuleData.FunctionId, 
														ZenbeFen.BaseDefinitions.STATUS.ST_OFFLINE_FUNCTION,
														ZenbeFen.BaseDefinitions.FEATURE.FEATURE_EMPTY,
														"", "",
														ZenbeFen.BaseDefinitions.DATASET.DATASET_OFFLINE,
														sdkModuleData.IconPath);
							break;
						case 7004:
							if (funcGroupPrint == null)
							{
								funcGroupPrint		= FuncInfo.CreateFunctionGroup("Print", sdkModuleData.ModuleName, "Print", ZenbeFen.BaseDefinitions.STATUS.ST_OFFLINE_FUNCTION);
							}
							funcGroupPrint.AddUserFunction(sdkModuleData.Label, sdkModuleData.ModuleName, "Online print", 
														sdkModuleData.FunctionId, 
														ZenbeFen.BaseDefinitions.STATUS.ST_ONLINE_FUNCTION,
														ZenbeFen.BaseDefinitions.FEATURE.FEATURE_EMPTY,
														"", "",
														ZenbeFen.BaseDefinitions.DATASET.DATASET_ONLINE,
														sdkModuleData.IconPath);
							break;
						#endregion // function bundling: Print

						#region GUI module: create stand-alone function
						default:
							FuncInfo.AddUserFunction(sdkModuleData.Label, sdkModuleData.ModuleName, "",
													sdkModuleData.FunctionId, 
													sdkModuleData.IsOnline ? ZenbeFen.BaseDefinitions.STATUS.ST_ONLINE_FUNCTION : ZenbeFen.BaseDefinitions.STATUS.ST_OFFLINE_FUNCTION,
													sdkModuleData.IsPrintable ? ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT | ZenbeFen.BaseDefinitions.FEATURE.FEATURE_PRINTABLE_FUNCTION : ZenbeFen.BaseDefinitions.FEATURE.FEATURE_DEFAULT,
													sdkModuleData.ProgID, 
													sdkModuleData.InitString,
													sdkModuleData.IsOnline ? ZenbeFen.BaseDefinitions.DATASET.DATASET_ONLINE : ZenbeFen.BaseDefinitions.DATASET.DATASET_OFFLINE,
													sdkModuleData.IconPath);
						
							break;
						#endregion // GUI module: create stand-alone function

					}
				}

			}
		}
		#endregion // configuration

		#region change module instances and data
		/// <summary>
		/// Searches GUI templates only; the first one with a matching function id wins, and null is
		/// returned if none has it.
		/// </summary>
		internal SDKModuleData GetModuleData(int iFunctionId)
		{
			SDKModuleData testData						= null;

			foreach (DictionaryEntry dictEntry in _ModuleTemplates)
			{
				testData = (SDKModuleData) dictEntry.Value;
				if (testData.IsGUIModule && testData.FunctionId == iFunctionId)
				{
					return testData;
				}
			}

			return null;
		}

		/// <summary>
		/// Searches all templates, GUI or not, by exact module name, returning null if none
		/// matches.
		/// </summary>
		internal SDKModuleData GetModuleData(string strModuleName)
		{
			SDKModuleData testData = null;

			foreach (DictionaryEntry dictEntry in _ModuleTemplates)
			{
				testData = (SDKModuleData) dictEntry.Value;
				if (testData.ModuleName == strModuleName)
				{
					return testData;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns null and adds nothing when invokeId is already a key, so a repeated
		/// StartActiveXModule call does not replace the existing instance.
		/// </summary>
		internal SDKModuleInstanceData AddInstance(string invokeId, SDKTYPELIBLib.ISDKModule pModule, SDKModuleData data)
		{
			SDKModuleInstanceData instance				= null;

			if (!_ModuleInstances.Contains(invokeId))
			{
				instance				= new SDKModuleInstanceData(this.GetInstanceModuleId(data), invokeId, pModule, data);
				if (instance != null)
				{
					_ModuleInstances.Add(invokeId, instance);
				}
			}

			return instance;
		}

		internal bool RemoveInstance(string invokeId)
		{
			bool bRemoved									= false;

			if (_ModuleInstances.Contains(invokeId))
			{
				_ModuleInstances.Remove(invokeId);

				bRemoved									= true;
			}

			return bRemoved;
		}

		/// <summary>
		/// Tries the argument as invoke id first, then as instance id, such as "Name-001" or a
		/// non-GUI module name. With several matches, the last one enumerated is returned; with
		/// none, null.
		/// </summary>
		internal SDKModuleInstanceData GetInstanceData(string strInvokeOrModuleId)
		{
			SDKModuleInstanceData instance					= null;

			if (_ModuleInstances.Contains(strInvokeOrModuleId))
			{
				instance				= _ModuleInstances[strInvokeOrModuleId] as SDKModuleInstanceData;
			}
			else
			{
				foreach (DictionaryEntry dictEntry in _ModuleInstances)
				{
					SDKModuleInstanceData testInstance = dictEntry.Value as SDKModuleInstanceData;

					if (testInstance != null)
					{
						if (testInstance.InstanceModuleId == strInvokeOrModuleId)
						{
							instance = testInstance;
						}
					}
				}
			}

			return instance;
		}
		#endregion // change module instances and data


		#region module calls
		/// <summary>
		/// Runs queued jobs for the job manager and returns true in every case. An init job sets
		/// the connection status from the current state, then the language, then calls Initialize
		/// with a proxy to the SDK manager and device driver. After that come the stored persistent
		/// data, the initialized flag, a GUI lock if locks are pending, and finally the async
		/// status.
		/// </summary>
		private bool ExecuteCall(clsAsyncJob job, bool bSynchronous)
		{
			if (job is SDKJobInitializeModule)
			{
				SDKJobInitializeModule initJob							= job as SDKJobInitializeModule;

				if (initJob.ModuleInstanceData.Module != null)
				{
					if (_DTMModule.CurrentState == ZenbeFen.BaseDefinitions.FDT_STATE.SLAVE_BUS_ACCESS)
					{
						initJob.ModuleInstanceData.UpdateConnectionStatus(_DTMModule.CommModule.XMLConverter.SDKProtocolName, enumSDKConnectionState.EnumSDKOnline);
					}
					else
					{
						initJob.ModuleInstanceData.UpdateConnectionStatus(_DTMModule.CommModule.XMLConverter.SDKProtocolName, enumSDKConnectionState.EnumSDKOffline);
					}

					initJob.ModuleInstanceData.Module.OnLanguageIDChange(_DTMModule.GetCurrentLangIdString());
					initJob.ModuleInstanceData.Module.Initialize(initJob.ModuleInstanceData.InstanceModuleId, initJob.ModuleInstanceData.ModuleData.FunctionId, initJob.ModuleInstanceData.ModuleData.InitString, new SDKManagerProxy4Modules(_SDKManager, _DeviceDriver, initJob.ModuleInstanceData));
					// Import/export modules receive whatever the template last got from
					// SetPersistentData or GetPersistentData, which may be null.
					if (initJob.ModuleInstanceData.ModuleData.IsInvolvedInImportExport)
					{
						initJob.ModuleInstanceData.Module.SetPersistentData(initJob.ModuleInstanceData.ModuleData.PersistentData);
					}

					initJob.ModuleInstanceData.IsInitialized			= true;
					if (_iLockCounter > 0)
					{
						initJob.ModuleInstanceData.LockGUI();
					}
					if (initJob.AsyncStatus != null)
					{
						initJob.AsyncStatus.Result						= initJob.ModuleInstanceData.Module;
						initJob.AsyncStatus.Status						= ZenbeFen.BaseDefinitions.CWSTATUS.CW_S_ASYNC_OK;
					}
				}
			}
			else if (job is SDKJobObserverCheckOnlineConditions)
			{
				// The flag is checked again when the job runs, because RequestOnlineConnection may
				// have set it after the disconnect timer queued this job.
				if (!this._bOnlineNeeded)
				{
					if (_DTMModule != null)
					{
						_DTMModule.CommModule.DisconnectRequest();
					}
				}
			}

			return true;
		}
		#endregion // module calls


		#region persistent data
		/// <summary>
		/// Builds the buffer in two passes over the templates, sizes first and bytes second, so
		/// both loops must apply the same IsInvolvedInImportExport filter. Live instances are
		/// polled first and their data copied to their templates. A template without a live
		/// instance contributes data from an earlier call, or an empty record.
		/// </summary>
		internal byte[] GetPersistentData()
		{
			// poll instances for persistent data
			foreach (DictionaryEntry dictEntry in _ModuleInstances)
			{
				SDKModuleInstanceData instData = (SDKModuleInstanceData) dictEntry.Value;
				if (instData.ModuleData.IsInvolvedInImportExport)
				{
					// A failing GetPersistentData is traced, and the template keeps its previous
					// data.
					try
					{
						instData.ModuleData.PersistentData		= (byte[]) instData.Module.GetPersistentData();
					}
					catch (Exception e)
					{
						_DTMModule.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.MODULE_CYCLIC, e);
					}
				}
			}

			// fetch entire length of all persistant data
			long lDataLength			= c_lPersistentPrefixSize;
			// Example: one module "Label" with 10 bytes of data gives 3 + 20 + 5 + 10 = 38 bytes.
			foreach (DictionaryEntry dictEntry in _ModuleTemplates)
			{
				SDKModuleData moduleData			= (SDKModuleData) dictEntry.Value;
				if (moduleData.IsInvolvedInImportExport)
				{
					lDataLength						+= c_lPersistentHeaderSize;
					lDataLength						+= moduleData.ModuleName.Length;

					if (moduleData.PersistentData != null)
					{
						lDataLength					+= moduleData.PersistentData.GetLength(0);
					}
				}
			}

			//		Persistent data consists of prefix [0]=1, [1]=0, [2]=0 followed by a list of subheaders (length 20)
			//		[0] ModuleId name length, [1..8] length of PersistentData, [9..19] unused
			byte[] allPersistentData	= new byte[lDataLength];
			// For that example: bytes 0 to 2 are 1, 0, 0 and byte 3 is 5. Bytes 4 to 11 hold 10 as
			// an Int64 in BitConverter's machine byte order, and bytes 12 to 22 stay zero. Bytes
			// 23 to 27 hold the name and bytes 28 to 37 the data.
			allPersistentData[0]		= 1;
			allPersistentData[1]		= 0;
			allPersistentData[2]		= 0;
			int iInsertOffset = c_lPersistentPrefixSize;
			foreach (DictionaryEntry dictEntry in _ModuleTemplates)
			{
				SDKModuleData moduleData			= (SDKModuleData) dictEntry.Value;
				if (moduleData.IsInvolvedInImportExport)
				{
					byte[] header					= new byte[c_lPersistentHeaderSize];
					// Convert.ToByte throws OverflowException for a name longer than 255
					// characters, and in the loop below for any character above 255.
					header[0]						= Convert.ToByte(moduleData.ModuleName.Length);

					byte[] persistentDataLength		=  null;
					if (moduleData.PersistentData != null)
					{
						persistentDataLength		= BitConverter.GetBytes(moduleData.PersistentData.LongLength);
					}
					else
					{
						// A null data block is written with length 0 and no data bytes.
						persistentDataLength		= BitConverter.GetBytes(Convert.ToInt64(0));
					}
				
					Buffer.BlockCopy(persistentDataLength, 0, header, 1, 8);

					byte[] moduleId					= new byte[moduleData.ModuleName.Length];
					for (int i = 0; i < moduleData.ModuleName.Length; ++i)
					{
						moduleId[i]					= Convert.ToByte(moduleData.ModuleName[i]);
					}
				
					Buffer.BlockCopy(header,	0, allPersistentData, iInsertOffset, c_lPersistentHeaderSize);
					iInsertOffset						+= c_lPersistentHeaderSize;
				
					Buffer.BlockCopy(moduleId, 0, allPersistentData, iInsertOffset, moduleId.Length);
					iInsertOffset						+= moduleId.Length;

					if (moduleData.PersistentData != null)
					{
						Buffer.BlockCopy(moduleData.PersistentData,	0, allPersistentData, iInsertOffset, moduleData.PersistentData.GetLength(0));
						iInsertOffset					+= moduleData.PersistentData.GetLength(0);
					}
				}
			}

			return allPersistentData;
		}

		/// <summary>
		/// Parses the buffer written by GetPersistentData record by record. Each block is stored on
		/// the template of that name, then on every live instance of it. Buffers shorter than 3
		/// bytes or without the 1, 0, 0 prefix are ignored. A truncated header, name or data block
		/// stops parsing, and records already applied stay applied.
		/// </summary>
		internal void SetPersistentData(byte[] data)
		{
			long iRestPtr		= c_lPersistentPrefixSize;

			//		Persistent data consists of prefix [0]=1, [1]=0, [2]=0 followed by a list of subheaders (length 20)
			//		[0] ModuleId name length, [1..8] length of PersistentData, [9..19] unused
			if (data != null)
			{
				// data.Length > 2 means the three prefix bytes are present.
				if (data.Length > c_lPersistentPrefixSize - 1 && data[0] == 1 && data[1] == 0 && data[2] == 0)
				{
					while (iRestPtr < data.Length)
					{
						if (data.Length - iRestPtr < c_lPersistentHeaderSize)
						{
							break;
						}

						byte[] header	= new byte[c_lPersistentHeaderSize];
						Buffer.BlockCopy(data, Convert.ToInt32(iRestPtr), header, 0, c_lPersistentHeaderSize);
						iRestPtr		+= c_lPersistentHeaderSize;

						byte	nameSize= header[0];
						// The length is read with BitConverter in machine byte order, as
						// GetPersistentData wrote it. A length of 0 or less gives a null block.
						long	dataSize= BitConverter.ToInt64(header, 1);

						if (data.Length - iRestPtr < nameSize)
						{
							break;
						}

						byte[] moduleId	= new byte[nameSize];
						Buffer.BlockCopy(data, Convert.ToInt32(iRestPtr), moduleId, 0, nameSize);
						iRestPtr		+= nameSize;

						string moduleIdStr = "";
						for (int i = 0; i < nameSize; ++i)
						{
							// Each byte becomes one char, the inverse of the writing loop.
							moduleIdStr += Convert.ToChar(moduleId[i]);
						}

						byte[] specificData = null;
						if (dataSize > 0)
						{
							if (dataSize > data.Length - iRestPtr)
							{
								break;
							}

							specificData = new byte[dataSize];
							Buffer.BlockCopy(data, Convert.ToInt32(iRestPtr), specificData, 0, Convert.ToInt32(dataSize));
							iRestPtr		+= dataSize;
						}

						// distribute specific data to templates
						SDKModuleData templateData		= this.GetModuleData(moduleIdStr);
						// A name without a template, or a template not marked for import/export,
						// is skipped, and parsing continues with the next record.
						if (templateData != null && templateData.IsInvolvedInImportExport)
						{
							templateData.PersistentData	= specificData;

							// set data to existing instances
							foreach (DictionaryEntry dictEntry in _ModuleInstances)
							{
								SDKModuleInstanceData instanceData = dictEntry.Value as SDKModuleInstanceData;
								if (instanceData != null)
								{
									if (instanceData.ModuleData.ModuleName == moduleIdStr)
									{
										if (instanceData.ModuleData.IsInvolvedInImportExport)
										{
											instanceData.Module.SetPersistentData(specificData);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		#endregion // persistent data

		/// <summary>
		/// Runs on a timer thread after the 25 s delay. The flag is tested under the lock because a
		/// request may have arrived meanwhile, and the queued job tests it once more before
		/// disconnecting.
		/// </summary>
		private void _timerDisconnectDelay_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			lock (_objSyncObject)
			{
				if (_DTMModule != null && this._bOnlineNeeded == false)
				{
					_DTMModule.JobManager.QueueJob(new SDKJobObserverCheckOnlineConditions(0, "CheckOnlineCondition", _JobExecuter));
				}
			}
		}

		/// <summary>
		/// Acts only while the state is still WAITING_FOR_ONLINE: it requests a connection and
		/// grows the interval by 1.5, up to 60 s, for the next attempt. The timer is left stopped;
		/// the next retry is armed by OnStateChange when the state falls back into
		/// WAITING_FOR_ONLINE from anything but ONLINE.
		/// </summary>
		private void _timerReconnectDelay_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (_DTMModule != null && _DTMModule.CurrentState == ZenbeFen.BaseDefinitions.FDT_STATE.WAITING_FOR_ONLINE)
			{
				_DTMModule.CommModule.ConnectRequest();
				if (_timerReconnectDelay.Interval < c_dblReconnectMaximumInterval)
				{
					// Example: 51257.8 ms times 1.5 is about 76887, which is above the cap, so the
					// interval becomes exactly 60000.
					if (_timerReconnectDelay.Interval * c_dblReconnectRetardationFactor > c_dblReconnectMaximumInterval)
					{
						_timerReconnectDelay.Interval	= c_dblReconnectMaximumInterval;
					}
					else
					{
						_timerReconnectDelay.Interval	*= c_dblReconnectRetardationFactor;
					}
				}
				_timerReconnectDelay.Stop();
			}
		}
	}
}
