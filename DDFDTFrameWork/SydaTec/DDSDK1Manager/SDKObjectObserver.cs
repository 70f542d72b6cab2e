/*
 * Tracks one device-driver TLO, identified by its id and access type, and hands out per-attribute
 * observers for it. Initialize stores the DTM module, manager and driver, then registers with
 * SDKObserverManager. GetStdAttributeObserver asks the driver for the TLO kind, and for values
 * also its data type. It maps the requested standard observer to a TLO attribute id, creates the
 * matching SDKAttrObserver subclass and caches it. Attribute observers register callbacks through
 * Attach, Enable, Disable and Detach, which keep a handle table and a count of enabled callbacks
 * that switches the manager entry on and off. Release ends the lifetime and expects every callback
 * to be detached first.
 */
using System;

using ZenbeFen.Tracer;
using DeviceDriverAccess;
using SDKTYPELIBLib;

using SydaTec;

namespace SydaTec.DDSDK1Manager
{
	/// <summary>
	/// SDKObjectObserver
	/// </summary>
	public class SDKObjectObserver : ISDKObjectObserver
	{
		#region Private members

		CyleNor.CWBaseDTM _DTMModule;		// reference to dtm module
		IDeviceDriver			_DDCDeviceDriver;	// the DDC device driver we're handling
		SDKObserverManager		_ObserverManager;	// used to track the state of this SDKObserver
		CWTracer				_Tracer;		// reference to trace object
		enumSDKAccessType		_enAccessType;	// Access type of the DDObject
		short					_idTLO;			// the corresponding tlo id
		/// <summary>
		/// Keyed by the int value of enumSDKStdAttributeObserver, holding the SDKAttrObserver
		/// created for it; each standard observer is built at most once per object observer.
		/// </summary>
		System.Collections.Hashtable _AttributeObservers;
		/// <summary>
		/// Keyed by the handle returned from Attach, holding UpdateInfoType entries; Release
		/// expects it to be empty.
		/// </summary>
		System.Collections.Hashtable _AttachedObservers;
		string _strVarName;		// VarName of the parent ddobject

		#endregion Private members

		#region Class properties

		/// <summary>
		/// _idTLO property.
		/// </summary>
		/// <value>The TLO id.</value>
		internal short TLOId
		{
			get
			{
				return _idTLO;
			}
		}

		/// <summary>
		/// VarName property.
		/// </summary>
		/// <value>The var name.</value>
		internal string VarName
		{
			get
			{
				return _strVarName;
			}
		}

		/// <summary>
		/// Member variable Property.
		/// </summary>
		/// <value>The observer manager.</value>
		internal SDKObserverManager ObserverManager
		{
			get
			{
				return _ObserverManager;
			}
		}

		#endregion Class properties

		#region Public methods

		#region Class constructor

		/// <summary>
		/// Pre-incremented in Attach, so the first handle is 1 and 0 never names a callback.
		/// </summary>
		int _lLastSDKHandle = 0;
		/// <summary>
		/// Counts attached callbacks whose bEnabled is true; only its 0→1 and 1→0 transitions reach
		/// the manager.
		/// </summary>
		int _lEnabledCounter = 0;
		/// <summary>
		/// While true, Detach only marks entries instead of removing them, because removing from a
		/// Hashtable during a foreach over it invalidates the enumerator.
		/// </summary>
		bool _bUpdating = false;	// flag to guard updating to prevent crashes

		/// <summary>
		/// Per-callback record in _AttachedObservers: the attribute observer that attached, the
		/// caller's own handle, whether the callback is enabled, and whether it waits for deferred
		/// removal.
		/// </summary>
		private class UpdateInfoType
		{
			public SDKAttrObserver pAttrObserver;
			public int hObserver;
			public bool bEnabled;
			public bool bToRemove;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SydaTec.DDSDK1Manager.SDKObjectObserver"/> class.
		/// </summary>
		public SDKObjectObserver()
			: base()
		{
			// Both tables exist from construction, so Attach works before Initialize; Enable,
			// Disable and GetStdAttributeObserver need Initialize first for the manager, tracer
			// and driver.
			_AttributeObservers = new System.Collections.Hashtable();
			_AttachedObservers = new System.Collections.Hashtable();
		}//public SDKObjectObserver() : base()

		/// <summary>
		/// Initialize the object observer with the given parameters
		/// </summary>
		/// <param name="dtmModule"></param>
		/// <param name="pObserverManager"></param>
		/// <param name="pDeviceDriver"></param>
		/// <param name="enAccessType"></param>
		/// <param name="idTLO"></param>
		/// <param name="strVarName"></param>
		internal void Initialize(CyleNor.CWBaseDTM dtmModule, SDKObserverManager pObserverManager, IDeviceDriver pDeviceDriver, enumSDKAccessType enAccessType, short idTLO, string strVarName)
		{//internal void Initialize(CyleNor.CWBaseDTM dtmModule, SDKObserverManager pObserverManager, IDeviceDriver pDeviceDriver, enumSDKAccessType enAccessType, short idTLO, string strVarName)
			_DTMModule = dtmModule;
			_ObserverManager = pObserverManager;
			// dtmModule must not be null, because its Tracer is read here and used by every later
			// trace call.
			_Tracer = dtmModule.Tracer;
			_enAccessType = enAccessType;
			_idTLO = idTLO;

			// A null driver keeps whatever reference the field already holds, which is null on a
			// fresh instance; the driver calls in GetStdAttributeObserver then throw and are only
			// traced.
			if (null != pDeviceDriver)
			{
				_DDCDeviceDriver = pDeviceDriver;
			}//if(null!=pDeviceDriver)

			// Registers under the same TLO id and access type that Release later passes to the
			// manager's Detach, keeping the manager's attach count balanced.
			_ObserverManager.Attach(_idTLO, _enAccessType);
			_strVarName = strVarName;
		}//internal void Initialize(CyleNor.CWBaseDTM dtmModule, SDKObserverManager pObserverManager, IDeviceDriver pDeviceDriver, enumSDKAccessType enAccessType, short idTLO, string strVarName)

		#endregion Class constructor

		/// <summary>
		/// Delete internal references
		/// </summary>
		internal void Release()
		{//internal void Release()
			// Each attribute observer was handed this object, the driver and the DTM module in its
			// Initialize, so all are released before those references are cleared below.
			foreach (System.Collections.DictionaryEntry o in _AttributeObservers)
			{
				SDKAttrObserver pAttrObs = (SDKAttrObserver) o.Value;
				pAttrObs.Release();
			}//foreach(System.Collections.DictionaryEntry o in _AttributeObservers)

			_AttributeObservers.Clear();
			_AttributeObservers = null;

			// Callbacks still in the table are neither released nor detached here; the assertion
			// flags that case, and the table is dropped either way.
			_Tracer.Assert(0 == _AttachedObservers.Count, "Not all attribute observers were detached!");
			_AttachedObservers = null;

			// Undoes the Attach made in Initialize.
			_ObserverManager.Detach(_idTLO, _enAccessType);
			_ObserverManager = null;

			_DDCDeviceDriver = null;
			_Tracer = null;
		}//internal void Release()

		/// <summary>
		/// Retrieve the observer for a specific attribute
		/// </summary>
		/// <param name="strProgID">ProgID of the attribute</param>
		/// <returns>Corresponding observer object</returns>
		public SDKTYPELIBLib.ISDKObserver GetAttributeObserver(string strProgID)
		{//public SDKTYPELIBLib.ISDKObserver GetAttributeObserver(string strProgID)
			return (null);
		}//public SDKTYPELIBLib.ISDKObserver GetAttributeObserver(string strProgID)

		/// <summary>
		/// Returns the cached observer for the requested standard kind, creating it on first use.
		/// When the TLO kind or data type has no matching attribute, or the attribute id lookup
		/// yields 0, the result is null and nothing is cached, so a later call asks the driver
		/// again.
		/// </summary>
		public SDKTYPELIBLib.ISDKObserver GetStdAttributeObserver(SDKTYPELIBLib.enumSDKStdAttributeObserver idStdAttributeObserver)
		{//public SDKTYPELIBLib.ISDKObserver GetStdAttributeObserver(SDKTYPELIBLib.enumSDKStdAttributeObserver idStdAttributeObserver)
			SDKAttrObserver pAttrObserver = null;

			// Paired with the TraceOut before the return; the outer catch makes sure that line is
			// reached even when a case throws.
			_Tracer.TraceIn();

			_Tracer.Trace(TRACE_MODULE.TRC_SDK, TRACE_LEVEL.TRL_DEBUG, "Try to get GetStdAttributeObserver for " +
				idStdAttributeObserver.ToString());
			try
			{//try

				int idAttribute = 0;	// TLOAttributeId to pass to the SDKAttrObserver for initialization (can be 0)
				// A cached entry is returned without asking the driver, so the observer handed out
				// first stays in use for this standard kind.
				if (false == _AttributeObservers.Contains((int)idStdAttributeObserver))
				{
					_Tracer.Trace(TRACE_MODULE.TRC_SDK, TRACE_LEVEL.TRL_DEBUG, "No existing instance found");
					switch (idStdAttributeObserver)
					{
						// Every listed scalar type code maps to the same enInput attribute; only
						// the grouping differs. Object and any unlisted type code give id 0 and
						// therefore no observer.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvValue :
						{
							try
							{//try
								System.TypeCode TLOInType;
								// If the driver cannot report a type, the TLO kind decides: an
								// input transmission message is treated as String, anything else
								// as Object. Example: GetTLOType throws for an enTLOInputTransMsg
								// TLO, TLOInType becomes String, the enInput id is fetched, and an
								// SDKAttrObserverValue is created if that id is non-zero.
								try
								{//try
									TLOInType = _DDCDeviceDriver.GetTLOType(_idTLO);
								}//try
								catch(Exception)
								{//catch
									switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
									{
										case Types.eTLOKind.enTLOInputTransMsg :
											TLOInType = System.TypeCode.String;
											break;
										default:
											TLOInType = System.TypeCode.Object;
											break;
									}//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								}//catch

								switch (TLOInType)
								{//switch (TLOInType)
									case System.TypeCode.Boolean:
										idAttribute = GetAttributeId((short)Types.DataTypeDependentModuleVariableAttributes.enInput);
										break;
									case System.TypeCode.Byte:
									case System.TypeCode.SByte:
									case System.TypeCode.Int16:
									case System.TypeCode.Int32:
									case System.TypeCode.UInt16:
									case System.TypeCode.UInt32:
										idAttribute = GetAttributeId((short)Types.DataTypeDependentModuleVariableAttributes.enInput);
										break;
									case System.TypeCode.Single:
									case System.TypeCode.Double:
										idAttribute = GetAttributeId((short)Types.DataTypeDependentModuleVariableAttributes.enInput);
										break;
									case System.TypeCode.DateTime:
										idAttribute = GetAttributeId((short)Types.DataTypeDependentModuleVariableAttributes.enInput);
										break;
									case System.TypeCode.String:
										idAttribute = GetAttributeId((short)Types.DataTypeDependentModuleVariableAttributes.enInput);
										break;
									default:
										idAttribute = 0;
										break;
								}//switch (TLOInType)
								if (0 != idAttribute)
								{//if(0!=idAttribute)
									pAttrObserver = new SDKAttrObserverValue();
								}//if(0!=idAttribute)
							}//try
							catch(Exception ex)
							{//catch
								_Tracer.Exception(TRACE_MODULE.TRC_SDK, ex);
							}//catch
							break;
						}
				
						// Transmission state and transmission message TLOs both use the
						// transmission manager state attribute, while outputs use their quality
						// tag; other kinds leave the id at 0.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvValidValue :
						{
							try
							{//try
								switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								{//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
									case Types.eTLOKind.enTLOInputTransmissionState:
										idAttribute = GetAttributeId((short)Types.enAttribute.TrManTLO_enState);
										break;
									case Types.eTLOKind.enTLOOutput:
										idAttribute = GetAttributeId((short)Types.enAttribute.OutputTLO_tagQuality);
										break;
									case Types.eTLOKind.enTLOInputTransMsg:
										idAttribute = GetAttributeId((short)Types.enAttribute.TrManTLO_enState);
										break;
								}//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								
								if(0!=idAttribute)
								{//if(0!=idAttribute)
									pAttrObserver =new SDKAttrObserverValidValue();
								}//if(0!=idAttribute)
							}//try
							catch(Exception ex)
							{//catch
								_Tracer.Exception(TRACE_MODULE.TRC_SDK, ex);
							}//catch
							break;
						}//SDKObsrvValidValue

						// Only outputs get this observer; an input transmission message is listed
						// but breaks with id 0. This case has no inner try, so a driver error
						// reaches the outer catch and the method returns null.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvMenuItemsExt:
						{
							switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							{//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								case Types.eTLOKind.enTLOOutput:
									idAttribute = GetAttributeId((short)Types.enAttribute.OutputTLO_value);
									break;
								case Types.eTLOKind.enTLOInputTransMsg:
									break;
							}//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							
							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new SDKAttrObserverMenuItemsExt();
							}//if(0!=idAttribute)
							break;
						}//SDKAttrObsrvMenuItemsExt

						// Validity comes from the quality tag of discrete variables, measurement
						// data and outputs; any other kind gets no observer.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvValidity :
						{
							
							switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							{//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								case Types.eTLOKind.enTLODiscreteVariable:
									idAttribute = GetAttributeId((short)Types.enAttribute.DiscreteVariableTLO_tagQuality);
									break;
								case Types.eTLOKind.enTLOMeasDevData:
									idAttribute = GetAttributeId((short)Types.enAttribute.MDDTLO_tagQuality);
									break;
								case Types.eTLOKind.enTLOOutput:
									idAttribute = GetAttributeId((short)Types.enAttribute.OutputTLO_tagQuality);
									break;
							}//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							
							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new SDKAttrObserverValidity();
							}//if(0!=idAttribute)
							break;
						}//SDKAttrObsrvValidity

						// Handling info and ranges below read the same value attributes:
						// MDDTLO_tagValue for measurement data and OutputTLO_value for outputs.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvHandlingInfo :
						{
							
							switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							{//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								case Types.eTLOKind.enTLOMeasDevData:
									idAttribute = GetAttributeId((short)Types.enAttribute.MDDTLO_tagValue);
									break;
								case Types.eTLOKind.enTLOOutput:
									idAttribute = GetAttributeId((short)Types.enAttribute.OutputTLO_value);
									break;
							}//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							
							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new SDKAttrObserverHandling();
							}//if(0!=idAttribute)
							break;
						}//SDKAttrObsrvHandlingInfo

						// Both unit kinds share this branch and the SDKAttrObserverUnit class; the
						// requested kind still reaches the observer through Initialize. All three
						// listed TLO kinds use the type-independent enDescUnit attribute.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvUnitUI :
						case enumSDKStdAttributeObserver.enSDKAttrObsrvUnitUIConstDesc :
						{
							try
							{//try
								switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								{//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
									case Types.eTLOKind.enTLOMeasDevData:
										idAttribute = GetAttributeId((short)Types.DataTypeIndependentModuleVariableAttributes.enDescUnit);
										break;
									case Types.eTLOKind.enTLOOutput :
										idAttribute = GetAttributeId((short)Types.DataTypeIndependentModuleVariableAttributes.enDescUnit);
										break;
									case Types.eTLOKind.enTLOInputTransMsg :
										idAttribute = GetAttributeId((short)Types.DataTypeIndependentModuleVariableAttributes.enDescUnit);
										break;
								}//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								
								if(0!=idAttribute)
								{//if(0!=idAttribute)
									pAttrObserver = new SDKAttrObserverUnit();
								}//if(0!=idAttribute)
							}//try
							catch(Exception ex)
							{//catch
								_Tracer.Exception(TRACE_MODULE.TRC_SDK, ex);
							}//catch
							break;
						}//SDKAttrObsrvUnitUI

						// Status uses the same attributes as ValidValue for transmission state and
						// output TLOs, but creates SDKAttrObserverStatus.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvStatus :
						{
							
							switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							{//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								case Types.eTLOKind.enTLOInputTransmissionState:
									idAttribute = GetAttributeId((short)Types.enAttribute.TrManTLO_enState);
									break;
								case Types.eTLOKind.enTLOOutput :
									idAttribute = GetAttributeId((short)Types.enAttribute.OutputTLO_tagQuality);
									break;
							}//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							
							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new SDKAttrObserverStatus();
							}//if(0!=idAttribute)
							break;
						}//SDKAttrObsrvStatus

						case enumSDKStdAttributeObserver.enSDKAttrObsrvRanges :
						{
							
							switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							{//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								case Types.eTLOKind.enTLOMeasDevData:
									idAttribute = GetAttributeId((short)Types.enAttribute.MDDTLO_tagValue);
									break;
								case Types.eTLOKind.enTLOOutput:
									idAttribute = GetAttributeId((short)Types.enAttribute.OutputTLO_value);
									break;
							}//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							
							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new SDKAttrObserverRanges();
							}//if(0!=idAttribute)
							break;
						}//SDKAttrObsrvRanges

						// An output's quality label comes from its symbolic-name description
						// attribute rather than from an enAttribute entry.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvQualityLabelRefStr :
						{
							
							switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							{//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								case Types.eTLOKind.enTLOInputTransmissionState:
									idAttribute = GetAttributeId((short)Types.enAttribute.TrManTLO_sQualityLabel);
									break;
								case Types.eTLOKind.enTLOOutput:
									idAttribute = GetAttributeId((short)Types.DataTypeIndependentModuleVariableAttributes.enDescSymbolicName);
									break;
							}//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							
							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new CSDKAttrObserverLabelRefString();
							}//if(0!=idAttribute)
							break;
						}//enSDKAttrObsrvQualityLabelRefStr

						// Kinds with a label reference get CSDKAttrObserverLabel. The else branch
						// handles a 0 id in two situations: transmission state TLOs, which have no
						// case above, and compound status TLOs whose label-reference lookup
						// returned 0. In that fallback the observer reads the symbolic-name
						// attribute and is created even if that id is itself 0.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvLabel :
						{
							switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							{//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								case Types.eTLOKind.enTLODiscreteVariable:
									idAttribute = GetAttributeId((short)Types.enAttribute.DiscreteVariableTLO_sLabelRef);
									break;
								case Types.eTLOKind.enTLOInformationModule:
									idAttribute = GetAttributeId((short)Types.enAttribute.InformationModuleTLO_sLabelRef);
									break;
								case Types.eTLOKind.enTLOInputCompoundStatus:
									idAttribute = GetAttributeId((short)Types.enAttribute.InputCompoundStatusTLO_sLabelRef);
									break;
								case Types.eTLOKind.enTLOOutput:
									idAttribute = GetAttributeId((short)Types.enAttribute.OutputTLO_sLabelRef);
									break;
								case Types.eTLOKind.enTLOOutputCompoundStatus:
									idAttribute = GetAttributeId((short)Types.enAttribute.OutputCompoundStatusTLO_sLabelRef);
									break;
							}//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							
							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new CSDKAttrObserverLabel();
							}//if(0!=idAttribute)
							else
							{//else
								// GetTLOKind is asked again for each test; any kind other than
								// these three leaves pAttrObserver null.
								if(_DDCDeviceDriver.GetTLOKind(_idTLO) == Types.eTLOKind.enTLOInputTransmissionState)
								{//if
									pAttrObserver = new CSDKAttrObserverLabelOverLabelModule();
									idAttribute = GetAttributeId((short)Types.DataTypeIndependentModuleVariableAttributes.enDescSymbolicName);
								}//if
								if(_DDCDeviceDriver.GetTLOKind(_idTLO) == Types.eTLOKind.enTLOOutputCompoundStatus)
								{
									pAttrObserver = new CSDKAttrObserverLabelOverLabelModule();
									idAttribute = GetAttributeId((short)Types.DataTypeIndependentModuleVariableAttributes.enDescSymbolicName);
								}
								if(_DDCDeviceDriver.GetTLOKind(_idTLO) == Types.eTLOKind.enTLOInputCompoundStatus)
								{
									pAttrObserver = new CSDKAttrObserverLabelOverLabelModule();
									idAttribute = GetAttributeId((short)Types.DataTypeIndependentModuleVariableAttributes.enDescSymbolicName);
								}
							}//else
							break;
						}//enSDKAttrObsrvLabel

						case enumSDKStdAttributeObserver.enSDKAttrObsrvHelp :
						{
							
							switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							{//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								case Types.eTLOKind.enTLODiscreteVariable:
									idAttribute = GetAttributeId((short)Types.enAttribute.DiscreteVariableTLO_sHelpRef);
									break;
								case Types.eTLOKind.enTLOInformationModule:
									idAttribute = GetAttributeId((short)Types.enAttribute.InformationModuleTLO_sHelpRef);
									break;
								case Types.eTLOKind.enTLOMeasDevData:
									idAttribute = GetAttributeId((short)Types.enAttribute.MDDTLO_sHelpRef);
									break;
							}//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							
							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new CSDKAttrObserverHelp();
							}//if(0!=idAttribute)
							break;
						}//enSDKAttrObsrvHelp

						// Value format and edit format below are defined only for measurement data
						// TLOs; other kinds get null.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvValueFormat:
						{
							Types.eTLOKind tloKind = _DDCDeviceDriver.GetTLOKind(_idTLO);							
							if(Types.eTLOKind.enTLOMeasDevData==tloKind)
							{//if(Types.eTLOKind.enTLOMeasDevData==tloKind)
								idAttribute = GetAttributeId((short)Types.enAttribute.MDDTLO_sFormat);
							}//if(Types.eTLOKind.enTLOMeasDevData==tloKind)
							
							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new CSDKAttrObserverFormatString();
							}//if(0!=idAttribute)
							break;

						}//enSDKAttrObsrvValueFormat

						case enumSDKStdAttributeObserver.enSDKAttrObsrvEditFormatString:
						{
							Types.eTLOKind tloKind = _DDCDeviceDriver.GetTLOKind(_idTLO);							
							if(Types.eTLOKind.enTLOMeasDevData==tloKind)
							{//if(Types.eTLOKind.enTLOMeasDevData==tloKind)
								idAttribute = GetAttributeId((short)Types.enAttribute.MDDTLO_sEditFormat);
							}//if(Types.eTLOKind.enTLOMeasDevData==tloKind)
							
							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new CSDKAttrObserverEditFormatString();
							}//if(0!=idAttribute)
							break;

						}//enSDKAttrObsrvEditFormatString

						// The four enum-item observers below all read MDDTLO_pSElectionData and
						// differ only in the class created; only measurement data TLOs qualify.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvValidEnumItems:
						{
							Types.eTLOKind tloKind = _DDCDeviceDriver.GetTLOKind(_idTLO);
							
							switch(tloKind)
							{//switch(tloKind)
								case Types.eTLOKind.enTLOMeasDevData:								
									idAttribute = GetAttributeId((short)Types.enAttribute.MDDTLO_pSElectionData);
									break;
							}//switch(tloKind)

							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new SDKAttrObserverValidEnumItems();
							}//if(0!=idAttribute)
							break;
						}//enSDKAttrObsrvValidEnumItems

						case enumSDKStdAttributeObserver.enSDKAttrObsrvExtValidEnumItems:
						{
							Types.eTLOKind tloKind = _DDCDeviceDriver.GetTLOKind(_idTLO);
							
							switch(tloKind)
							{//switch(tloKind)
								case Types.eTLOKind.enTLOMeasDevData:								
									idAttribute = GetAttributeId((short)Types.enAttribute.MDDTLO_pSElectionData);
									break;
							}//switch(tloKind)

							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new SDKAttrObserverExtValidEnumItems();
							}//if(0!=idAttribute)
							break;
						}//enSDKAttrObsrvExtValidEnumItems

						case enumSDKStdAttributeObserver.enSDKAttrObsrvCurrentEnumItemLabel:
						{
							Types.eTLOKind tloKind = _DDCDeviceDriver.GetTLOKind(_idTLO);
							
							switch(tloKind)
							{//switch(tloKind)
								case Types.eTLOKind.enTLOMeasDevData:								
									idAttribute = GetAttributeId((short)Types.enAttribute.MDDTLO_pSElectionData);
									break;
							}//switch(tloKind)

							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new CSDKAttrObserverCurrentEnumItemLabel();
							}//if(0!=idAttribute)
							break;
						}//enSDKAttrObsrvCurrentEnumItemLabel

						case enumSDKStdAttributeObserver.enSDKAttrObsrvEnumLabelList:
						{
							Types.eTLOKind tloKind = _DDCDeviceDriver.GetTLOKind(_idTLO);
							
							switch(tloKind)
							{//switch(tloKind)
								case Types.eTLOKind.enTLOMeasDevData:								
									idAttribute = GetAttributeId((short)Types.enAttribute.MDDTLO_pSElectionData);
									break;
							}//switch(tloKind)

							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new CSDKAttrObserverEnumLabelList();
							}//if(0!=idAttribute)
							break;
						}//enSDKAttrObsrvEnumLabelList

						case enumSDKStdAttributeObserver.enSDKAttrObsrvValidEnumLabelList:
						{
							Types.eTLOKind tloKind = _DDCDeviceDriver.GetTLOKind(_idTLO);
							
							switch(tloKind)
							{//switch(tloKind)
								case Types.eTLOKind.enTLOMeasDevData:								
									idAttribute = GetAttributeId((short)Types.enAttribute.MDDTLO_pSElectionData);
									break;
							}//switch(tloKind)

							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new CSDKAttrObserverValidEnumLabelList();
							}//if(0!=idAttribute)
							break;
						}//enSDKAttrObsrvValidEnumLabelList

						// The type label reads MDDTLO_eType or OutputTLO_eType; other kinds get
						// null.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvOutputTypeLabel :
						{
							
							switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							{//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								case Types.eTLOKind.enTLOMeasDevData:
									idAttribute = GetAttributeId((short)Types.enAttribute.MDDTLO_eType);
									break;
								case Types.eTLOKind.enTLOOutput:
									idAttribute = GetAttributeId((short)Types.enAttribute.OutputTLO_eType);
									break;
							}//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							
							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new SDKAttrObserverType();
							}//if(0!=idAttribute)
							break;
						}//enSDKAttrObsrvOutputTypeLabel

						// Outputs use their quality tag to decide whether the item is active.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvOutputActiveLabel :
						{
							
							switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							{//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								case Types.eTLOKind.enTLOOutput:
									idAttribute = GetAttributeId((short)Types.enAttribute.OutputTLO_tagQuality);
									break;
							}//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							
							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new SDKAttrObserverAvailable();
							}//if(0!=idAttribute)
							break;
						}//enSDKAttrObsrvOutputActiveLabel

						// The three input variants share one branch and the
						// SDKAttrObserverAvailable class; both transmission kinds use the state
						// attribute.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvInTransMsgActiveLabel :
						case enumSDKStdAttributeObserver.enSDKAttrObsrvInTransStateActiveLabel :
						case enumSDKStdAttributeObserver.enSDKAttrObsrvInputActiveLabel :
						{
							Types.eTLOKind tloKind;
							switch(tloKind =_DDCDeviceDriver.GetTLOKind(_idTLO))
							{//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								case Types.eTLOKind.enTLOInputTransmissionState:
									idAttribute = GetAttributeId((short)Types.enAttribute.TrManTLO_enState);
									break;
								case Types.eTLOKind.enTLOInputTransMsg:
									idAttribute = GetAttributeId((short)Types.enAttribute.TrManTLO_enState);
									break;
							}//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							
							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new SDKAttrObserverAvailable();
							}//if(0!=idAttribute)
							break;
						}//enSDKAttrObsrvInputActiveLabel

						// Edit-display items exist only for measurement data and come from
						// MDDTLO_sEditDisplay.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvEditDisplayItems:
						{
							Types.eTLOKind tloKind = _DDCDeviceDriver.GetTLOKind(_idTLO);
							
							switch(tloKind)
							{//switch(tloKind)
								case Types.eTLOKind.enTLOMeasDevData:								
									idAttribute = GetAttributeId((short)Types.enAttribute.MDDTLO_sEditDisplay);
									break;
							}//switch(tloKind)

							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new CSDKAttrObserverEditDisplayItems();
							}//if(0!=idAttribute)
							break;
						}//enSDKAttrObsrvEditDisplayItems

						// Write-as-one items exist only for outputs and read the output value
						// attribute.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvWriteAsOneItems:
						{
							Types.eTLOKind tloKind = _DDCDeviceDriver.GetTLOKind(_idTLO);
							
							switch(tloKind)
							{//switch(tloKind)
								case Types.eTLOKind.enTLOOutput:								
									idAttribute = GetAttributeId((short)Types.enAttribute.OutputTLO_value);
									break;
							}//switch(tloKind)

							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new SDKAttrObserverWriteAsOneItems();
							}//if(0!=idAttribute)
							break;
						}//enSDKAttrObsrvWriteAsOneItems

						// Reads the attribute that holds the description attribute id, for
						// measurement data and output TLOs only.
						case enumSDKStdAttributeObserver.enSDKAttrObsrvDescription:
						{
							Types.eTLOKind tloKind = _DDCDeviceDriver.GetTLOKind(_idTLO);
							
							// get attribute id. for description
							switch(tloKind)
							{//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
								case Types.eTLOKind.enTLOMeasDevData:
									idAttribute = GetAttributeId((short)Types.enAttribute.MDDTLO_iAttributeIdDescr);
									break;
								case Types.eTLOKind.enTLOOutput:
									idAttribute = GetAttributeId((short)Types.enAttribute.OutputTLO_iAttributeIdDescr);
									break;
							}//switch(_DDCDeviceDriver.GetTLOKind(_idTLO))
							
							if(0!=idAttribute)
							{//if(0!=idAttribute)
								pAttrObserver = new CSDKAttrObserverEditFormatString();
							}//if(0!=idAttribute)
							break;
						}//enSDKAttrObsrvDescription

					}//switch (idStdAttributeObserver)


					// The observer is cached before Initialize runs, so an Initialize failure is
					// only traced; the same instance stays cached and is returned now and on later
					// calls.
					if(null!=pAttrObserver)
					{//if(null!=pAttrObserver)
						_AttributeObservers.Add((int)idStdAttributeObserver, pAttrObserver);
						try
						{//try
							pAttrObserver.Initialize(_DTMModule, this, _DDCDeviceDriver, _enAccessType, idStdAttributeObserver, idAttribute);
						}//try
						catch (System.Exception err)
						{//catch (System.Exception err)
							_Tracer.Exception(TRACE_MODULE.TRC_SDK, err);
						}//catch (System.Exception err)
						_Tracer.Trace(TRACE_MODULE.TRC_SDK, TRACE_LEVEL.TRL_DEBUG, "New created and added");
					}//if(null!=pAttrObserver)
					else
					{//else
						_Tracer.Trace(TRACE_MODULE.TRC_SDK, TRACE_LEVEL.TRL_DEBUG, "NOT created a new attribute observer!");
					}//else
				}//if(false==_AttributeObservers.Contains((int)idStdAttributeObserver))
				else
				{//else
					// The cast holds because only SDKAttrObserver instances are ever added to this
					// table.
					pAttrObserver = (SDKAttrObserver) _AttributeObservers[(int) idStdAttributeObserver];
					_Tracer.Trace(TRACE_MODULE.TRC_SDK, TRACE_LEVEL.TRL_DEBUG, "Returning existing attribute observer instance");
				}//if(false==_AttributeObservers.Contains((int)idStdAttributeObserver))
			}//try
			catch (System.Exception err)
			{//catch (System.Exception err)
				// Any other exception, including a driver failure in a case without its own try,
				// is traced, and the method returns whatever pAttrObserver held at that point.
				_Tracer.Exception(TRACE_MODULE.TRC_SDK, err);
			}//catch (System.Exception err)

			_Tracer.TraceOut();
			return (pAttrObserver);
		}//public SDKTYPELIBLib.ISDKObserver GetStdAttributeObserver(SDKTYPELIBLib.enumSDKStdAttributeObserver idStdAttributeObserver)

		/// <summary>
		/// Registers a callback and returns a new handle for later Enable, Disable and Detach
		/// calls. Entries start disabled, so the manager is not switched on until Enable is called.
		/// Handles run 1, 2, 3 and so on, and hObserver is only stored.
		/// </summary>
		public int Attach(int hObserver, SDKAttrObserver pSDKObserverCallback)
		{//public int Attach(int hObserver, SDKAttrObserver pSDKObserverCallback)
			UpdateInfoType info =  new UpdateInfoType();
			info.pAttrObserver = pSDKObserverCallback;
			info.hObserver = hObserver;
			info.bEnabled = false;
			info.bToRemove = false;
			_lLastSDKHandle++;
			_AttachedObservers[_lLastSDKHandle] = info;
			return _lLastSDKHandle;
		}//public int Attach(int hObserver, SDKAttrObserver pSDKObserverCallback)
		/// <summary>
		/// Unknown handles and repeated enables are ignored, so _lEnabledCounter counts each
		/// enabled handle once. Example: enabling handles 1 and 2 takes the counter from 0 to 1,
		/// which calls the manager's Enable, and then from 1 to 2 with no call.
		/// </summary>
		public void Enable(int hCallback)
		{//public void Enable(int hCallback);
			if(true==_AttachedObservers.Contains(hCallback))
			{//if(true==_AttachedObservers.Contains(hCallback))
				UpdateInfoType info = (UpdateInfoType) _AttachedObservers[hCallback];
				if(false==info.bEnabled)
				{//if(false==info.bEnabled)
					info.bEnabled = true;
					// Post-increment: the test sees the old value, so only the first enabled
					// callback switches the manager on.
					if(0==_lEnabledCounter++)
					{//if(0==_lEnabledCounter++)
						_ObserverManager.Enable(_idTLO, _enAccessType);
					}//if(0==_lEnabledCounter++)
				}//if(false==info.bEnabled)
			}//if(true==_AttachedObservers.Contains(hCallback))
		}//public void Enable(int hCallback);

		/// <summary>
		/// Mirrors Enable: disabling handle 1 takes the counter from 2 to 1 with no manager call,
		/// and disabling handle 2 then takes it from 1 to 0 and calls the manager's Disable.
		/// </summary>
		public void Disable(int hCallback)
		{//public void Disable(int hCallback);
			if(true==_AttachedObservers.Contains(hCallback))
			{//if(true==_AttachedObservers.Contains(hCallback))
				UpdateInfoType info = (UpdateInfoType) _AttachedObservers[hCallback];
				if(true==info.bEnabled)
				{//if(true==info.bEnabled)
					info.bEnabled = false;
					// Pre-decrement: the test sees the new value, so only the last enabled
					// callback switches the manager off.
					if(0==--_lEnabledCounter)
					{//if(0==--_lEnabledCounter)
						_ObserverManager.Disable(_idTLO, _enAccessType);
					}//if(0==--_lEnabledCounter)
				}//if(true==info.bEnabled)
			}//if(true==_AttachedObservers.Contains(hCallback))
		}//public void Disable(int hCallback);

		/// <summary>
		/// Outside an update, the entry is removed at once and its observer reference cleared.
		/// During an update, it is only disabled and flagged bToRemove, so it stays in the table.
		/// Neither path touches _lEnabledCounter or calls the manager.
		/// </summary>
		public void Detach(int hCallback)
		{//public void Detach(int hCallback)
			if(true==_AttachedObservers.Contains(hCallback))
			{//if(true==_AttachedObservers.Contains(hCallback))
				UpdateInfoType info = (UpdateInfoType) _AttachedObservers[hCallback];
				if(false==_bUpdating)
				{//if(false==_bUpdating)
					info.pAttrObserver = null;
					_AttachedObservers.Remove(hCallback);
				}//if(false==_bUpdating)
				else
				{//else
					info.bEnabled = false;
					info.bToRemove = true;
				}//else
			}//if(true==_AttachedObservers.Contains(hCallback))
		}//public void Detach(int hCallback)



		#endregion Public methods

		#region Private methods

		/// <summary>
		/// Asks the driver for the attribute id at index idx of this TLO. A driver exception is
		/// traced and turned into 0, and every caller treats 0 as no attribute, so the requested
		/// observer is simply not created.
		/// </summary>
		private int GetAttributeId(short idx)
		{//private int GetAttributeId(short idx)
			int idAttribute = 0;
			try
			{//try
				idAttribute = _DDCDeviceDriver.GetTLOAttributeId(_idTLO, idx);
			}//try
			catch(System.Exception ex)
			{//catch(System.Exception ex)
				_Tracer.Exception(TRACE_MODULE.TRC_SDK, ex);
			}//catch(System.Exception ex)
			return (idAttribute);
		}//private int GetAttributeId(short idx)
		
		

		#endregion Private methods
	}//public class SDKObjectObserver : ISDKObjectObserver

}// namespace SydaTec.DDSDK1Manager
