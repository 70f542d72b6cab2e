/*
 * Keeps one device-driver attribute under observation on behalf of several SDK callbacks and
 * forwards its values to them. Each public call (attach, enable, disable, detach, update) only
 * queues a job on the DTM module's job manager. ExecuteCall later sends each job to the matching
 * Perform method, and those methods change the Hashtable of callbacks and the counters. The first
 * enabled callback starts the driver observe and enables the owning SDKObjectObserver; the last
 * one disabled stops both. Driver callbacks go to the abstract OnInitialUpdate and OnUpdate, which
 * the two subclasses turn into update values.
 */
using System;
using System.Collections;
using CyleNor;
using ZenbeFen.Tracer;

using SDKTYPELIBLib;
using DeviceDriverAccess;
using ZenbeFen.JobManager;


namespace SydaTec.DDSDK1Manager
{
	/// <summary>
	/// Summary description for SDKAttrObserver.
	/// </summary>
	public abstract class SDKAttrObserver : ISDKObserver
	{

		//-----------------------------------------------
		[System.Flags] public enum HANDLING : int
		{
			/// <summary>
			/// These are flag values, so READ_AND_WRITE is 3, and testing it with &amp; against
			/// READ or against WRITE succeeds for both.
			/// </summary>
			READ		= 1,
			WRITE		= 2,
			READ_AND_WRITE = READ | WRITE 
		}

		//-----------------------------------------------

		//-----------------------------------------------
		//Custom data classes
		protected internal  class ModuleInfoType
		{
			/// <summary>
			/// This is the handle the caller passed to Attach. It is handed back to the callback on
			/// every Update, while the Hashtable key is the internal handle that Attach returns.
			/// </summary>
			public int hCallback;
			public ISDKObserverCallback pModuleCB;
			/// <summary>
			/// Set and cleared by the job methods; PerformSingleUpdate reads it under a lock on
			/// this object.
			/// </summary>
			public bool bEnabled;
			/// <summary>
			/// Set instead of removing the entry while a full update is running;
			/// RemoveDirtyObservers deletes such entries afterwards.
			/// </summary>
			public bool bToRemove;
		}

		//-----------------------------------------------
		//Member
		#region "Member"

		private			IDeviceDriver			    _DDCDeviceDriver;		  //  will be set with AttachObserver() and cleared with DetachObserver()
		private         CWTracer                    _Tracer;
        private         SDKObjectObserver           _ObjectObserver;        // the object observer that holds the 
                                                                            // attribute observer
        private         CWBaseDTM                   _DTMModule;
        
        // parameters to use to attach or stopp the observe process
        private         enumSDKAccessType           _enAccessType;
        /// <summary>
        /// Passed as an int to SDKObjectObserver.Attach in Initialize.
        /// </summary>
        private         enumSDKStdAttributeObserver _enSDKAttributeType;
        /// <summary>
        /// The driver attribute whose observe is started on the first enable and stopped on the
        /// last disable or detach.
        /// </summary>
        private         int                         _iDDAttributeId;

        // container (Hash table) to save each callback info
        private         Hashtable                   _Modules;

        // own handle for the attribute observer to use in the object observer
        private         int                         _hObserver;

        //jobs to execute in job module
        private delAsyncJobExecute											_JobExecuter;

        /// <summary>
        /// Source of internal handles: the first Attach returns 1, the next 2, and so on, because
        /// the counter only increases.
        /// </summary>
        private int                                                         _iLastHandle =0;
                                
        // the last attribute because we want to prevent double requests for value type
        // on object observes with more then one callback object behind
        private Types.IAttributeValueBase                       _pLastAttr = null;
        /// <summary>
        /// _pLastAttr and these flags hold the latest driver value. StartObserve and each driver
        /// callback write them, and they feed the initial update of every callback enabled later.
        /// </summary>
        private Types.tAttributeFlags                            _byAttrFlags = 0;
        private Types.tParamFlags                                _enParamFlags = 0;

        // count the calls to enable respectively disable to perform 
        // the right calls to DD and object observer 
        // (enable the attribute and the object nly if the first observer calls enable)
        private         long                        _lEnabledCounter = 0;
        private         long                        _lAttachedCounter = 0;

        // Information about the attributes callbacks
        private         bool                        _bUpdating = false;
        /// <summary>
        /// _bUpdating is true only while PerformFullUpdate walks the callbacks; _bDirty records
        /// that a detach during that time left entries to remove.
        /// </summary>
        private         bool                        _bDirty = false;

		#endregion
		//-----------------------------------------------

        protected   IDeviceDriver                   DDCDeviceDriver { get { return _DDCDeviceDriver; }} 
        protected	CWTracer						Tracer	{ get { return _Tracer; } }          
        protected   SDKObjectObserver               ObjectObserver { get { return _ObjectObserver; }}
        protected   CWBaseDTM                       DTMModule { get { return _DTMModule; }}
        public   	enumSDKAccessType			    AccessType	{ get { return _enAccessType; } } 
        protected   enumSDKStdAttributeObserver     SDKAttributeType { get { return _enSDKAttributeType; }}
        protected internal int    		            DDAttributeId { get { return _iDDAttributeId; } }

        //------------------------------------
        //abstract update interface

        protected abstract void OnInitialUpdate(ModuleInfoType ModuleData, Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags, Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx byOnline);

        /// <summary>
        /// Called for driver updates that carry a value; each subclass decides what to send to the
        /// callbacks.
        /// </summary>
        public abstract void OnUpdate(Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags, Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx byOnline);

        //------------------------------------
        //maps the kind of a top level object to the SDK item kind

        public static short GetItemKind(Types.eTLOKind kind)
        {
            // Kinds not listed below keep -1, which sets an unmapped kind apart from a valid item
            // kind; for example, TLO_RECORD gives 2 and TLO_MENU gives 13.
            short iItemKind = -1;

            switch (kind)
            {
                case Types.eTLOKind.TLO_VARIABLE:
                    iItemKind = 0;
                    break;
                case Types.eTLOKind.TLO_ARRAY:
                    iItemKind = 1;
                    break;
                case Types.eTLOKind.TLO_RECORD:
                    iItemKind = 2;
                    break;
                case Types.eTLOKind.TLO_EDIT_DISPLAY:
                    iItemKind = 3;
                    break;
                case Types.eTLOKind.TLO_METHOD:
                    iItemKind = 10;
                    break;
                case Types.eTLOKind.TLO_MENU:
                    iItemKind = 13;
                    break;
                case Types.eTLOKind.TLO_REFERENCE_ARRAY:
                    iItemKind = 7;
                    break;
                case Types.eTLOKind.TLO_COLLECTION:
                    iItemKind = 9;
                    break;
            }

            return iItemKind;
        }


        public SDKAttrObserver()
		{
            _Modules = new Hashtable();
            // The delegate is created once, so every job this class queues is routed back to this
            // instance's ExecuteCall.
            _JobExecuter = new delAsyncJobExecute(this.ExecuteCall);
		}

        //--------------
        //is simulating constructor
        internal void Initialize( CWBaseDTM dtmModule, SDKObjectObserver pObjectObserver, IDeviceDriver pDeviceDriver,
                                        SDKTYPELIBLib.enumSDKAccessType enAccessType,
                                        enumSDKStdAttributeObserver idSDKAttributeType, int iInitialAttrId )
        {
            // Must run before Attach or Enable, because those use DTMModule, and the Perform
            // methods use the driver and object observer stored here.
            _enAccessType = enAccessType;
            
            _DTMModule = dtmModule;
            _ObjectObserver = pObjectObserver;
            _iDDAttributeId = iInitialAttrId;
            _enSDKAttributeType = idSDKAttributeType;
            _Tracer = dtmModule.Tracer;


            // A null driver keeps whatever driver was already stored. The object observer link is
            // made last, and its returned handle is the one Enable and Disable later pass to the
            // object observer.
            if (pDeviceDriver != null)
            {
                _DDCDeviceDriver = pDeviceDriver;
            }
            // link with the object observer
            _hObserver = _ObjectObserver.Attach((int)idSDKAttributeType, this);

        }

        //--------------
        //is simulating destructor
        internal void Release()
        {
            // remove object reference from the attribute observe container
            _ObjectObserver.Detach(_hObserver);
            
            _DDCDeviceDriver = null;
            _ObjectObserver = null;
            _Tracer = null;

            if (_Modules != null)
            {
                _Modules.Clear();
                _Modules = null;
            }

            // clear the last attribute object (just to make sure we are no more referencing something)
            _pLastAttr = null;

            // Once the DTM module is gone, ExecuteCall drops every job still queued, so no Perform
            // method reaches the cleared Hashtable or driver.
            _DTMModule = null;

            _JobExecuter = null;
		}


        //=================================
		//ISDKObserver implementation
        //=================================

        public int Attach( int hObserver, ISDKObserverCallback pSDKObserverCallback )
        {
            // The lock keeps handle numbers unique when several threads attach. The entry itself
            // is added later by PerformAttach when the queued job runs, so the returned handle may
            // not be in _Modules yet.
            lock (this)
            {
                _iLastHandle ++;
                
                ((clsInvokeManager)DTMModule.JobManager).QueueJob(new SDKJobObserverAttach(pSDKObserverCallback, hObserver, _iLastHandle, 0, "ObserverAttach", _JobExecuter));

            } // lock(this)

            return _iLastHandle;
        }

        /// <summary>
        /// Runs as the attach job. A new callback starts disabled, and Hashtable.Add throws if
        /// hInternal is already a key.
        /// </summary>
        public void PerformAttach( int hObserver, ISDKObserverCallback pSDKObserverCallback, int hInternal )
        {
            ModuleInfoType moduleItem = new ModuleInfoType();

            moduleItem.hCallback = hObserver;
            moduleItem.pModuleCB = pSDKObserverCallback;
            moduleItem.bEnabled = false;
            moduleItem.bToRemove = false;

            _Modules.Add(hInternal, moduleItem);
            _lAttachedCounter ++;
        }


        //=================================
        
        public void Enable(int hCallback)
        {
            //we need to handle up to 3 calls to the driver enable for read value and object observer
            //enable
            ((clsInvokeManager)DTMModule.JobManager).QueueJob(new SDKJobObserverEnable(hCallback, 0, "ObserverEnable", _JobExecuter));
        }

        /// <summary>
        /// Runs as the enable job for the internal handle from Attach. An unknown handle or an
        /// already enabled callback is ignored, so repeated Enable calls count only once.
        /// </summary>
        private void PerformEnable(int hCallback)
        {
            if (_Modules.Contains(hCallback))
            {
                ModuleInfoType moduleItem = (ModuleInfoType) _Modules[hCallback];

                // is module enabled?
                if (!moduleItem.bEnabled)
                {
                    // OK, mark as enabled and start the observe
                    moduleItem.bEnabled = true;

                    // on first enable call we must start the observe and enable the observer
                    if (++_lEnabledCounter == 1)
                    {
                        // Example: with two callbacks, the first enable raises the counter to 1
                        // and starts the driver observe; the second raises it to 2 and only gets
                        // an initial update from the stored value.
                        try
                        {
                            // The online index follows the access type: SDKAT_VALUE observes the
                            // cache index, and any other access type observes the software value
                            // index. The returned value and flags become the stored latest value.
                            _pLastAttr = this._DDCDeviceDriver.StartObserve(_iDDAttributeId, 
                                            this._enAccessType == enumSDKAccessType.SDKAT_VALUE ? Types.eOnOfflineIdx.PARAM_CACHE_IDX : Types.eOnOfflineIdx.PARAM_SWVALUE_IDX,
                                            new Types.tObserverCallBack( this.OnDeviceDriverUpdate ),
                                            out _byAttrFlags, out _enParamFlags);

                            // A failing OnEnabling hook is logged and ignored, so the observe
                            // stays started.
                            try
                            {
                                OnEnabling();
                            }
                            catch
                            {
                                if ( Tracer.IsEnabled && Tracer.CheckTraceLevel( TRACE_MODULE.SDK, TRACE_LEVEL.ERROR ) )
								{
									Tracer.Error( TRACE_MODULE.SDK, TRACE_LEVEL.ERROR, "SDKAttributeObserve: Ignored Exception in OnEnabling!" );
								}
                            }
                        }
                        catch (Exception e)
                        {
                            // If the start fails, nothing is stored, so no initial update is sent,
                            // but the object observer is still enabled below.
                            Tracer.Exception(TRACE_MODULE.SDK, e);
                            _pLastAttr = null;
                        }

                        _ObjectObserver.Enable(_hObserver);
                    }

                    // Perform an initial update
                    if (_pLastAttr != null)
                    {
                        // mask the Parameter flags out to hide VALUE_NOTAVAIL, EX_NOT_EVAL
                        // for READ_OBSERVER

                        try
                        {
                            // The mask is applied to the stored flags in place. ANDing again with
                            // the same mask changes nothing, so later enables send the same masked
                            // flags until a driver update replaces them.
                            if (this._enAccessType == enumSDKAccessType.SDKAT_DD_VALUE)
                            {
                                // shall we preserve the EX_xxx flags (with the or mask below)
                                _enParamFlags &= (Types.tParamFlags)0x125300;
                            }
                            else
                            {
                                // this masks out the value_available flag
                                _enParamFlags &= unchecked((Types.tParamFlags)0xFFEDACFF);
                            }

                            // For the initial update, SDKAT_DD_VALUE reports the software value
                            // index, and any other access type, SDKAT_VALUE included, reports the
                            // cache index.
                            OnInitialUpdate(moduleItem, _pLastAttr, _byAttrFlags,
                                            _enParamFlags, _iDDAttributeId,
                                            this._enAccessType == enumSDKAccessType.SDKAT_DD_VALUE ? Types.eOnOfflineIdx.PARAM_SWVALUE_IDX : Types.eOnOfflineIdx.PARAM_CACHE_IDX);
                        }
                        catch (Exception e)
                        {
                            // Errors from the subclass update are logged, and the callback stays
                            // enabled.
                            Tracer.Exception(TRACE_MODULE.SDK, e);
                        }
                    }
                }
            }
        }

        //=================================
		public void Disable( int hCallback ) 
		{
            // remove the callback and stop the attribute observe if no one is left
            if (_Modules != null)
            {
                // just stop the DTM updates, but keep the observe alive
                ((clsInvokeManager)DTMModule.JobManager).QueueJob(new SDKJobObserverDisable(hCallback, 0, "ObserverDisable", _JobExecuter));
            }
		}

        /// <summary>
        /// Runs as the disable job. Hashtable returns null for an unknown key, so unknown or
        /// already disabled handles are ignored, and the counter drops once per enabled callback.
        /// </summary>
        private void PerformDisable( int hCallback )
        {
            ModuleInfoType moduleItem = (ModuleInfoType) _Modules[hCallback];
            if (moduleItem == null || !moduleItem.bEnabled)
            {
                return;
            }
            moduleItem.bEnabled = false;

            // The hook is called and the driver observe stopped only when the last enabled
            // callback goes away. The entry stays in _Modules, so a later Enable can restart it.
            if (--_lEnabledCounter == 0)
            {
                try
                {
                    OnDisabling();
                }
                catch
                {
                    if ( Tracer.IsEnabled && Tracer.CheckTraceLevel( TRACE_MODULE.SDK, TRACE_LEVEL.ERROR ) )
					{
						Tracer.Error( TRACE_MODULE.SDK, TRACE_LEVEL.ERROR, "SDKAttributeObserve: Ignored Exception in OnDisabling!" );
					}
                }

                // The index choice matches the one in PerformEnable, so the same observe is
                // stopped.
                this._DDCDeviceDriver.StopObserve(_iDDAttributeId,
                        this._enAccessType == enumSDKAccessType.SDKAT_VALUE ? Types.eOnOfflineIdx.PARAM_CACHE_IDX : Types.eOnOfflineIdx.PARAM_SWVALUE_IDX,
                        new Types.tObserverCallBack(this.OnDeviceDriverUpdate));

                _ObjectObserver.Disable(_hObserver);
            }
        }


        //=================================
		public void Detach( int hCallback ) 
        {
            ((clsInvokeManager)DTMModule.JobManager).QueueJob(new SDKJobObserverDetach(hCallback, 0, "ObserverDetach", _JobExecuter));
        }

        /// <summary>
        /// Runs as the detach job. It disables the callback the same way PerformDisable does, then
        /// removes it either at once or, during a full update, by marking it for
        /// RemoveDirtyObservers.
        /// </summary>
        public void PerformDetach(int hCallback)
        {
            // remove the callback and stop the attribute observe if no one is left
            if (_Modules.Contains(hCallback))
            {
                
                ModuleInfoType moduleItem = (ModuleInfoType) _Modules[hCallback];

                // no more enabled? then disable the source

                // remove module enable
                if (moduleItem.bEnabled)
                {
                    moduleItem.bEnabled = false;

                    // if last enabled callback is detached -> disable
                    if (--_lEnabledCounter == 0)
                    {
                        try
                        {
                            OnDisabling();
                        }
                        catch
                        {
                            if ( Tracer.IsEnabled && Tracer.CheckTraceLevel( TRACE_MODULE.SDK, TRACE_LEVEL.ERROR ) )
							{
								Tracer.Error( TRACE_MODULE.SDK, TRACE_LEVEL.ERROR, "SDKAttributeObserve: Ignored Exception in OnDisabling!" );
							}
                        }

                        this._DDCDeviceDriver.StopObserve(_iDDAttributeId,
                                this._enAccessType == enumSDKAccessType.SDKAT_VALUE ? Types.eOnOfflineIdx.PARAM_CACHE_IDX : Types.eOnOfflineIdx.PARAM_SWVALUE_IDX,
                                new Types.tObserverCallBack(this.OnDeviceDriverUpdate));

                        _ObjectObserver.Disable(_hObserver);
                    }
                }

                // currently updating? then postpone releasing the
                // HashTable bit through an dirty flag
                if (!_bUpdating)
                {
                    // not updating, so remove the bit right away
                    _Modules.Remove( hCallback );
                }
                else
                {
                    // currently updating, so set the flag and quick-release later
                    moduleItem.bToRemove = true;
                    // Removal waits because PerformFullUpdate is walking the callbacks; the
                    // bToRemove mark also keeps the entry from getting more updates in that pass.
                    _bDirty = true;
                }           
            } // if
        }


        //===========================

        private void OnDeviceDriverUpdate(Types.IAttributeValueBase newValue,
                                          Types.tAttributeFlags byFlags,
                                          Types.tParamFlags enFlags,
                                          Int32 iAttributeId, Types.eOnOfflineIdx byOnline)
        {
            // Driver callback. The value and flags are stored unmasked, replacing the masked flags
            // left by PerformEnable, and they are what the next newly enabled callback receives.
            _pLastAttr = newValue;
            _byAttrFlags = byFlags;
            _enParamFlags = enFlags;
            
            try
            {
                //check new attribute because sometimes there is no value at all
                if (_pLastAttr == null)
                {
                    // A null value goes through OnInitialUpdate to every attached callback,
                    // enabled or not; a non-null value goes once to OnUpdate. A copy of the
                    // Hashtable is walked so that changes to _Modules during the loop do not break
                    // the enumeration.
                    Hashtable tempModules = (Hashtable) _Modules.Clone();

                    foreach (DictionaryEntry Module in tempModules )
                    {
                        ModuleInfoType moduleItemP = (ModuleInfoType)Module.Value;

                        this.OnInitialUpdate(moduleItemP, newValue, byFlags, enFlags, iAttributeId, byOnline);
                    } // foreach
                }
                else
                    OnUpdate(newValue, byFlags, enFlags, iAttributeId, byOnline);
            }
            catch ( Exception e )
            {
                // Exceptions are logged, so a failing subclass does not throw into the driver's
                // callback.
                Tracer.Exception(TRACE_MODULE.SDK,"Exception in internal attribute observer update call",e);
            }
        }

        //------------------------------------
        //interface to allow special initialisationstuff (registration of value observer, ...

        protected virtual void OnEnabling()
        {
        }

        //-------------

        protected virtual void OnDisabling()
        {
        }


        //------------------------------------

		protected void Update( object newValue )
        {
            ((clsInvokeManager)_DTMModule.JobManager).QueueJob(new SDKJobObserverFullUpdate( newValue, 0, "ObserverFullUpdate", _JobExecuter ) );
		}

        /// <summary>
        /// Runs as the full update job and fans the value out. Each enabled callback not marked for
        /// removal gets its own single update job, so the callbacks themselves are called later,
        /// one job each.
        /// </summary>
        private void PerformFullUpdate(object newValue)
        {
            Hashtable			tempModules = (Hashtable) _Modules.Clone();
            ModuleInfoType				moduleItem;

			// While this flag is set, PerformDetach marks entries instead of removing them.
			_bUpdating = true; // well, sort of, yeah.

            foreach (DictionaryEntry Module in tempModules )
            {
                moduleItem = (ModuleInfoType)Module.Value;

                if (moduleItem.bEnabled && !moduleItem.bToRemove)
                {
				    try
				    {
                        // An exception while queueing for one callback is logged, and the loop
                        // goes on with the next.
                        Update(moduleItem, newValue);
				    } catch (Exception e)
				    {
					    _Tracer.Exception(TRACE_MODULE.SDK,"Exception within update of attribute",e);
				    }
                }
            }

			// After the flag is cleared, the entries marked during the loop are removed.
			_bUpdating = false;

            // quick-remove the objects that are waiting to die
            RemoveDirtyObservers();
        }

        //----------------------------------------------
        //wrapper for saving calls to ObjectObserver.Update

        protected void Update( ModuleInfoType moduleData, object  newValue )
        {
            ((clsInvokeManager)_DTMModule.JobManager).QueueJob(new SDKJobObserverSingleUpdate(newValue, moduleData, 0, "ObserverSingleUpdate", _JobExecuter));
        }

        //---------

        private void PerformSingleUpdate(ModuleInfoType moduleData, object newValue)
        {
            // Runs as the single update job. The enabled flag is read under a lock on the entry,
            // so a callback disabled after the job was queued gets no value.
            bool enabled = false;

            lock(moduleData)
            {
                enabled = moduleData.bEnabled;
            }

            if( enabled)
            {
                // The callback receives its own handle from Attach, not the internal key.
                moduleData.pModuleCB.Update(moduleData.hCallback, newValue);
            }

        }

        //----------------------------------------------

        internal void RemoveDirtyObservers()
        {
            // postponed release objects? jet out the trash now
            if (_bDirty)
            {
                // The flag is cleared first. A copy is walked because removing keys from a
                // Hashtable that is being enumerated makes the enumerator throw.
                _bDirty = false;
                Hashtable tempModules = (Hashtable) _Modules.Clone();
                ModuleInfoType moduleItem;
                foreach ( DictionaryEntry Module  in tempModules )
                {
                    moduleItem = (ModuleInfoType)Module.Value;
                    if ( moduleItem.bToRemove )
                    {
                        _Modules.Remove( Module.Key );
                    }
                }
                tempModules = null;
            }
        }

        //===============================================================================

        #region JobModule
        //------------------------------------------------------------

        private bool ExecuteCall(clsAsyncJob Job, bool bSynchronous)
        {
            //is there already an DTM module running?
            if (_DTMModule != null)
            {
                // Each job type goes to its Perform method. When Release has cleared the DTM
                // module, every job is dropped, and the result is true whether or not a job
                // matched.
                if (Job is SDKJobObserverFullUpdate)
                {
                    SDKJobObserverFullUpdate pUpdate = Job as SDKJobObserverFullUpdate;
                    if (pUpdate != null)
                    {
                        PerformFullUpdate(pUpdate.UpdateValue);
                    }
                }//end SDKJobObserverFullUpdate
                else if( Job is SDKJobObserverSingleUpdate )
                {
                    // The is test above guarantees this cast succeeds; bEnabled is tested here and
                    // again inside PerformSingleUpdate.
                    SDKJobObserverSingleUpdate pUpdate = Job as SDKJobObserverSingleUpdate;
                    if(pUpdate.ModuleInfo.bEnabled)
                    {
                        PerformSingleUpdate(pUpdate.ModuleInfo, pUpdate.UpdateValue);
                    }
                }
                else if (Job is SDKJobObserverAttach)
                {
                    SDKJobObserverAttach sdkJobAttach = Job as SDKJobObserverAttach;

                    if (sdkJobAttach != null)
                    {
                        PerformAttach( sdkJobAttach.CallbackHandle, sdkJobAttach.Callback, sdkJobAttach.InternalHandle);
                    }

                } // end SDKJobObserverAttach
                else if (Job is SDKJobObserverEnable)
                {
                    SDKJobObserverEnable sdkJobEnable = Job as SDKJobObserverEnable;

                    if (sdkJobEnable != null)
                    {
                        PerformEnable(sdkJobEnable.CallbackHandle);
                    }

                } // end SDKJobObserverEnable 
                else if (Job is SDKJobObserverDisable)
                {
                    SDKJobObserverDisable sdkJobDisable = Job as SDKJobObserverDisable;

                    if (sdkJobDisable != null)
                    {
                        PerformDisable(sdkJobDisable.CallbackHandle);
                    }

                } // end SDKJobObserverDisable 
                else if (Job is SDKJobObserverDetach)
                {
                    SDKJobObserverDetach sdkJobDetach = Job as SDKJobObserverDetach;

                    if (sdkJobDetach != null)
                    {
                        PerformDetach(sdkJobDetach.CallbackHandle);
                    }

                } // end SDKJobObserverDetach 
            }//end if ((object)_DTMModule != null)

            return true;
        }

        //------------------------------------------------------------
        #endregion JobModule
        //------------------------------------------------------------
    }

    #region SDKAttrObserverAvailable

    /// <summary>
    /// Reports to each callback a Boolean computed from the driver's parameter flags and online
    /// index, without using the value itself.
    /// </summary>
    public class SDKAttrObserverAvailable : SDKAttrObserver
    {
        public SDKAttrObserverAvailable()
            : base()
        {
        }

        protected override void OnInitialUpdate(ModuleInfoType ModuleData, Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags, Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx bOnline)
        {
            // The initial update goes to the one callback being enabled or, for a null driver
            // value, to each attached callback.
            Update( ModuleData, CalculateUpdate( enFlags, bOnline ) );
        }

        public override void OnUpdate(Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags, Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx bOnline)
        {
            // A regular update goes through a full update job to every enabled callback.
            Update(CalculateUpdate(enFlags, bOnline));
        }

        /// <summary>
        /// True for the software value index. Otherwise it is true if PARAM_NOT_EVAL is set, or if
        /// PARAM_IND_HANDLING_OFF is set while neither PARAM_REFLECT_DEVICE nor
        /// PARAM_REFLECT_EXTERNAL is. Example: the cache index with IND_HANDLING_OFF and
        /// REFLECT_DEVICE set and NOT_EVAL clear gives false.
        /// </summary>
        private Boolean CalculateUpdate(Types.tParamFlags enFlags, Types.eOnOfflineIdx bOnline)
        {
            Boolean bValue = false;
            bValue = (bOnline == Types.eOnOfflineIdx.PARAM_SWVALUE_IDX) ? true : false;

            if (!bValue)
            {
                bValue = (((int)enFlags & (int)Types.tParamFlags.PARAM_NOT_EVAL) != 0) ? true : false;
                bValue = bValue || ((((int)enFlags & (int)Types.tParamFlags.PARAM_IND_HANDLING_OFF) != 0) && (((((int)enFlags & (int)Types.tParamFlags.PARAM_REFLECT_DEVICE) == 0) && (((int)enFlags & (int)Types.tParamFlags.PARAM_REFLECT_EXTERNAL) == 0))));
            }

            return bValue;
        }
    }

    #endregion

    #region SDKAttrObserverCurrentEnumItemLabel

    public partial class CSDKAttrObserverCurrentEnumItemLabel : SDKAttrObserver
    {
        //---------------------------
        // job executer for the attribute observer

        private delAsyncJobExecute _JobExecuter;

        //-----------------------

        private Boolean _bObserverEnabled = false;

        // save the last value attribute to use in case of update
        // performInitialUpdateValue - posts the value to the system
        // PerformSingleUpdateValue - post the value to single callback

        private Int32 _iAttrIdValue = 0;
        /// <summary>
        /// The observed attribute delivers an enum list. While enabled, this class keeps a second
        /// driver observe on the value attribute of the top level object and sends the value
        /// computed from it. _CurrentEnumList is the list that observe was started for, or null
        /// when none runs.
        /// </summary>
        private Types.IAttrValueEnumList _CurrentEnumList = null;
        /// <summary>
        /// The last value from GetCurrentValue, which is also what Update sends out.
        /// </summary>
        private Object[] _aoCurrentValue = null;

        #region "Job processing des SDKAttrObserverCurrentEnumItemLabel"


        //Constructor
        public CSDKAttrObserverCurrentEnumItemLabel()
            : base()
        {
            // This class has its own executer for its own job types. Base jobs still reach the
            // base ExecuteCall, because each class queues its jobs with its own delegate.
            _JobExecuter = new delAsyncJobExecute(this.ExecuteCall);
        }

        //------------------------
        //implememtations of SDK attribute observer abstracts 

        protected override void OnInitialUpdate(ModuleInfoType ModuleData, Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags, Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx bOnline)
        {
            ((clsInvokeManager)DTMModule.JobManager).QueueJob(new SDKJobObserverCalculateUpdate(ModuleData, newValue, 0, "ObserverCalculateUpdate", _JobExecuter, true));
        }

        /// <summary>
        /// Both initial and regular updates queue a calculation job. The initial one passes Initial
        /// as true and the module entry, which CalculateUpdateValue does not use; the regular one
        /// leaves that argument out.
        /// </summary>
        public override void OnUpdate(Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags, Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx bOnline)
        {
            ((clsInvokeManager)DTMModule.JobManager).QueueJob(new SDKJobObserverCalculateUpdate(null, newValue, 0, "ObserverCalculateUpdate", _JobExecuter));

        }

        //-----------------------
        //internal method hook for driver

        private void OnDeviceDriverValueUpdate(Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags, Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx byOnline)
        {
            ((clsInvokeManager)DTMModule.JobManager).QueueJob(new SDKJobObserverCalculateSingleUpdate(newValue, byFlags, iAttributeId, 0, "ObserverCalculateSingleUpdate", _JobExecuter));
        }

        //-------------
        //interface to allow special initialisationstuff (registration of value observer, ...

        protected override void OnEnabling()
        {
            ((clsInvokeManager)DTMModule.JobManager).QueueJob(new CSDKJobOnEnableCommonAttribute(true, 0, "OnEnableCommonAttribute", _JobExecuter));
        }

        //-------------

        protected override void OnDisabling()
        {
            ((clsInvokeManager)DTMModule.JobManager).QueueJob(new CSDKJobOnEnableCommonAttribute(false, 0, "OnEnableCommonAttribute", _JobExecuter));
        }

        /// <summary>
        /// Runs as the calculation job while enabled, and a value that is not an enum list changes
        /// nothing. Otherwise, on the initial update or when the items differ from
        /// _CurrentEnumList, any running value observe is stopped. A new one is then started on the
        /// value attribute of ObjectObserver's top level object, and its callbacks feed
        /// CalculateSingleUpdateValue.
        /// </summary>
        private void CalculateUpdateValue(Types.IAttributeValueBase newValue, Boolean bInitial)
        {
            Types.IAttrValueEnumList pNewEnumList = null;

            if (newValue is Types.IAttrValueEnumList)
            {
                pNewEnumList = (Types.IAttrValueEnumList)newValue;

                // The initial case restarts the value observe even when the list is unchanged, for
                // example when a second callback is enabled.
                if (bInitial || AreListsDifferent(pNewEnumList, _CurrentEnumList))
                {
                    // stop existing observers
                    if (_CurrentEnumList != null)
                    {
                        DDCDeviceDriver.StopObserve(_iAttrIdValue,
                                (AccessType == enumSDKAccessType.SDKAT_VALUE) ? Types.eOnOfflineIdx.PARAM_CACHE_IDX : Types.eOnOfflineIdx.PARAM_SWVALUE_IDX,
                                new Types.tObserverCallBack(OnDeviceDriverValueUpdate));
                    }


                    _CurrentEnumList = pNewEnumList;
                    _iAttrIdValue = DDCDeviceDriver.GetTLOAttributeId(ObjectObserver.TLOId, (short)Types.attrDefs.ValueAttr);
                    Types.tAttributeFlags byFlags = 0;
                    Types.tParamFlags enFlags = 0;
                    // Same index rule as the base class: SDKAT_VALUE observes the cache index, and
                    // other access types observe the software value index.
                    DDCDeviceDriver.StartObserve(_iAttrIdValue,
                            AccessType == enumSDKAccessType.SDKAT_VALUE ? Types.eOnOfflineIdx.PARAM_CACHE_IDX : Types.eOnOfflineIdx.PARAM_SWVALUE_IDX,
                            new Types.tObserverCallBack(OnDeviceDriverValueUpdate),
                            out byFlags, out enFlags);
                }
            }

        }

        /// <summary>
        /// Runs as the single calculation job for value attribute updates while enabled. The
        /// computed value is stored each time but sent to all enabled callbacks only when
        /// ATTRIBUTE_EX_NOT_EVAL is clear in the attribute flags.
        /// </summary>
        private void CalculateSingleUpdateValue(Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags, Int32 iAttributeId)
        {
            _aoCurrentValue = GetCurrentValue(newValue);

            if (((int)byFlags & (int)Types.tAttributeFlags.ATTRIBUTE_EX_NOT_EVAL) == 0)
            {
                Update(_aoCurrentValue);
            }

        }

        //-------------

        private Boolean AreListsDifferent(Types.IAttrValueEnumList List1, Types.IAttrValueEnumList List2)
        {
            // Two nulls count as equal; one null, or a different item count, counts as different.
            // Otherwise items are compared pairwise by value and label, and the first mismatch
            // ends the loop. Example: two 3-item lists that differ only in item 2's label are
            // different.
            Boolean bDifferent = true;

            if ( List1 == null && List2 == null)
            {
                bDifferent = false;
            }
            else if ((List1 != null) && (List2 != null) && (List1.GetItemCount() == List2.GetItemCount()))
            {
                Int32 iItemCount = List1.GetItemCount();
                bDifferent = false;

                for (UInt16 i = 0; i < iItemCount; i++)
                {
                    if ((List1.GetItem_Value(i) != List2.GetItem_Value(i)) ||
                        (List1.GetItem_Label(i) != List2.GetItem_Label(i)))
                    {
                        bDifferent = true;
                        break;
                    }
                }
            }

            return bDifferent;
        }

        /// <summary>
        /// Returns true for the three job types handled here and false for any other. Calculation
        /// jobs are dropped while _bObserverEnabled is false, so updates that run before the enable
        /// job or after the disable job do nothing.
        /// </summary>
        private Boolean ExecuteCall(clsAsyncJob Job, Boolean bSynchronous)
        {
            Boolean bFlag = false;

            // initial update of the attribute
            if (Job is SDKJobObserverCalculateUpdate)
            {
                if (_bObserverEnabled)
                {
                    SDKJobObserverCalculateUpdate pUpdate = Job as SDKJobObserverCalculateUpdate;
                    CalculateUpdateValue(pUpdate.UpdateValue as Types.IAttributeValueBase, pUpdate.Initial);
                }
                bFlag = true;
            }

            // single update of the attribute
            else if (Job is SDKJobObserverCalculateSingleUpdate)
            {
                if (_bObserverEnabled)
                {
                    SDKJobObserverCalculateSingleUpdate pUpdate = Job as SDKJobObserverCalculateSingleUpdate;
                    CalculateSingleUpdateValue(pUpdate.UpdateValue as Types.IAttributeValueBase, pUpdate.Flags, pUpdate.AttributeId);
                }
                bFlag = true;
            }
            else if (Job is CSDKJobOnEnableCommonAttribute)
            {
                CSDKJobOnEnableCommonAttribute jobOnENableCommonAttribute = Job as CSDKJobOnEnableCommonAttribute;
                // OnEnabling and OnDisabling only queue this job, so the flag changes when it
                // runs. PerformEnable queues it before the initial calculation job from
                // OnInitialUpdate.
                if (jobOnENableCommonAttribute.RequestToEnableObserver)
                {
                    _bObserverEnabled = true;
                    base.OnEnabling();
                }
                else
                {
                    _bObserverEnabled = false;
                    // Clearing the list after stopping keeps a later calculation from stopping the
                    // same observe twice.
                    if (_CurrentEnumList != null)
                    {
                        DDCDeviceDriver.StopObserve(_iAttrIdValue,
                            AccessType == enumSDKAccessType.SDKAT_VALUE ? Types.eOnOfflineIdx.PARAM_CACHE_IDX : Types.eOnOfflineIdx.PARAM_SWVALUE_IDX,
                            new Types.tObserverCallBack(OnDeviceDriverValueUpdate));
                        _CurrentEnumList = null;
                    }
                    base.OnDisabling();
                }
                bFlag = true;
            }

            return bFlag;
        }
        #endregion
    }
    #endregion

}
