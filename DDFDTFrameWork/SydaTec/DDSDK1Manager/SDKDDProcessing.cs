namespace SydaTec.DDSDK1Manager
{
    #region Using Directives

    using System;
    using System.Threading;

    using ZenbeFen.JobManager;

    using DeviceDriverAccess;

    using SDKTYPELIBLib;
    #endregion
    /// <summary>
    /// This file contains all methods of SDKDDProcessing which implements the
    /// ISDKDDProcessing interface of generic DD SDK
    /// </summary>
    public class SDKDDProcessing : ISDKDDProcessing
    {
        /// <summary>
        /// Created once in the constructor and handed to every queued job. Menu jobs and edit
        /// display jobs each have their own executer.
        /// </summary>
        private ZenbeFen.JobManager.delAsyncJobExecute _JobExecuterMenu;
        private ZenbeFen.JobManager.delAsyncJobExecute _JobExecuterEditDisplay;
        /// <summary>
        /// Counts jobs that are queued but not yet executed. It is incremented before QueueJob and
        /// decremented at the end of the executer, once the driver call has been issued.
        /// </summary>
        private int _nJobCount;
        internal int CurrentJobCount {get {return _nJobCount;}}

        #region Member Variables
        private DDSDKManager _SDKManager = null;
        private DeviceDriverAccess.IDeviceDriver _DDCDeviceDriver = null;
        private clsJobManager _JobManager = null;
        #endregion

        #region Construction/Destruction
        /// <summary>
        /// Only creates the executers. Initialize must run before any call, because the driver, the
        /// manager and the job manager are still null.
        /// </summary>
        public SDKDDProcessing()
        {
            _JobExecuterMenu = new ZenbeFen.JobManager.delAsyncJobExecute(ExecuteMenuNavigationCall);
            _JobExecuterEditDisplay = new ZenbeFen.JobManager.delAsyncJobExecute(ExecuteEditDisplayNavigationCall);
        }

        internal void Initialize(IDeviceDriver pDeviceDriver,
                                 DDSDKManager SDKManager,
                                 clsJobManager jobManager)
        {
            _DDCDeviceDriver = pDeviceDriver;
            _SDKManager = SDKManager;
            _JobManager = jobManager;
        }

        /// <summary>
        /// After Release the queued and write-as-one calls throw, because the job manager and the
        /// driver are gone.
        /// </summary>
        internal void Release()
        {
            _JobExecuterMenu = null;
            _JobExecuterEditDisplay = null;
            _JobManager = null;
            _DDCDeviceDriver = null;
            _SDKManager = null;
        }
        #endregion
        /// <summary>
        /// Start the menu on the generic device driver, the pMenuID contains the menu ID as well
        /// as the access type
        /// </summary>
        /// <param name="pMenuID">menu to be started</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void StartMenu(ISDKDDObjectID pMenuID, ISDKAsyncStatus pAsyncStatus)
        {
            // Counted before queueing, so that a job run at once cannot be decremented before it
            // was counted.
            Interlocked.Increment(ref _nJobCount);
            // Returns at once; the driver is called later on the job thread from
            // ExecuteMenuNavigationCall.
            _JobManager.QueueJob(new SDKJobProcessStartMenu(pMenuID,pAsyncStatus,_JobExecuterMenu));
        }

        /// <summary>
        /// Call the enter menu on an object in the generic device driver, the pMenuID contains the menu's ID as well
        /// as the access type
        /// </summary>
        /// <param name="pMenuID">current menu id</param>
        /// <param name="pElementID">Element to scope in</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void EnterMenuObject(ISDKDDObjectID pMenuID, ISDKDDObjectID pElementID,
                                    ISDKAsyncStatus pAsyncStatus)
        {
            Interlocked.Increment(ref _nJobCount);
            _JobManager.QueueJob(new SDKJobProcessEnterMenuObject(pMenuID, pElementID, pAsyncStatus, _JobExecuterMenu));
        }

        /// <summary>
        /// Executes a menu object, either sets a value or executes it
        /// </summary>
        /// <param name="pMenuID">current menu</param>
        /// <param name="pElementID">Element to be executed</param>
        /// <param name="NewValue">value if one should be set, null if a method should be executed</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void ExecuteMenuObject(ISDKDDObjectID pMenuID, ISDKDDObjectID pElementID, object NewValue,
                                      ISDKAsyncStatus pAsyncStatus)
        {
            Interlocked.Increment(ref _nJobCount);
            // The job carries the value as given; the executer decides between writing a value and
            // executing a method.
            _JobManager.QueueJob(new SDKJobProcessExecuteMenuObject(pMenuID, pElementID, NewValue, pAsyncStatus, _JobExecuterMenu));
        }

        /// <summary>
        /// Exits a menu object
        /// </summary>
        /// <param name="pMenuID">current menu</param>
        /// <param name="pElementID">element to be exited</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void ExitMenuObject(ISDKDDObjectID pMenuID, ISDKDDObjectID pElementID,
                                   ISDKAsyncStatus pAsyncStatus)
        {
            Interlocked.Increment(ref _nJobCount);
            _JobManager.QueueJob(new SDKJobProcessExitMenuObject(pMenuID, pElementID, pAsyncStatus, _JobExecuterMenu));
        }

        /// <summary>
        /// Should exit a menu on the device driver
        /// </summary>
        /// <param name="pMenuID">menu to be exited</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void ExitMenu(ISDKDDObjectID pMenuID, ISDKAsyncStatus pAsyncStatus)
        {
            Interlocked.Increment(ref _nJobCount);
            _JobManager.QueueJob(new SDKJobProcessExitMenu( pMenuID, pAsyncStatus, _JobExecuterMenu));
        }

        /// <summary>
        /// Should enter scope for a write as one
        /// </summary>
        /// <param name="pWriteAsOneID">current write as one</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void StartWriteAsOne(ISDKDDObjectID pWriteAsOneID,ISDKAsyncStatus pAsyncStatus)
        {
            //For write as one the access type is coded in the OnLine flag
            //Not nice, but how it is
            Types.eOnOfflineIdx enAccessType = (pWriteAsOneID.AccessMode==enumSDKAccessType.SDK_ACCESS_ONLINE)?
                Types.eOnOfflineIdx.onlineId:Types.eOnOfflineIdx.offlineId;
            // Unlike the menu calls, the write-as-one calls go to the driver directly on the
            // caller's thread and are not counted in CurrentJobCount.
            Types.tChangeScopeCallback fCallback = null;
            // Without an async status the driver gets a null callback, and nothing reports
            // completion.
            if(pAsyncStatus != null)
            {
                // The controller sets the status to RUNNING here, before the driver call, so a
                // callback made during that call still ends on FINISHED or ERROR.
                ProcessingObjectScope CallbackCtrl = new ProcessingObjectScope(pAsyncStatus);
                fCallback = new Types.tChangeScopeCallback(CallbackCtrl.ChangeScopeCallback);
            }
            // Convert.ToInt16 throws OverflowException for an ID outside -32768..32767.
            _DDCDeviceDriver.AnyMenuItemEnterScope(
                System.Convert.ToInt16(pWriteAsOneID.ID),
                enAccessType,
                fCallback);
        }

        /// <summary>
        /// Should enter scope for a write as one object
        /// </summary>
        /// <param name="pWriteAsOneID">current write as one</param>
        /// <param name="pElementID">object to be entered</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void EnterWriteAsOneObject(ISDKDDObjectID pWriteAsOneID, ISDKDDObjectID pElementID,
                                          ISDKAsyncStatus pAsyncStatus)
        {
            //For write as one the access type is coded in the OnLine flag
            //Not nice, but how it is
            Types.eOnOfflineIdx enAccessType = (pElementID.AccessMode==enumSDKAccessType.SDK_ACCESS_ONLINE)?
                Types.eOnOfflineIdx.onlineId:Types.eOnOfflineIdx.offlineId;
            // The access mode comes from the element here, while StartWriteAsOne and
            // ExitWriteAsOne use the write-as-one's own mode.
            Types.tChangeScopeCallback fCallback = null;
            if(pAsyncStatus != null)
            {
                ProcessingObjectScope CallbackCtrl = new ProcessingObjectScope(pAsyncStatus);
                fCallback = new Types.tChangeScopeCallback(CallbackCtrl.ChangeScopeCallback);
            }
            _DDCDeviceDriver.AnyMenuItemEnterScope(
                System.Convert.ToInt16(pElementID.ID),
                enAccessType,
                fCallback);
        }

        /// <summary>
        /// Should execute the write as ones object (by scoping in and exiting for variables,
        /// and executing for methods)
        /// </summary>
        /// <param name="pWriteAsOneID">current write as one object</param>
        /// <param name="pElementID">current object</param>
        /// <param name="NewValue">the value to be written for variables, null for methods</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void ExecuteWriteAsOneObject(ISDKDDObjectID pWriteAsOneID, ISDKDDObjectID pElementID, object NewValue,
                                            ISDKAsyncStatus pAsyncStatus)
        {
            //For write as one the access type is coded in the OnLine flag
            //Not nice, but how it is
            Types.eOnOfflineIdx enAccessType = (pElementID.AccessMode==enumSDKAccessType.SDK_ACCESS_ONLINE)?
                Types.eOnOfflineIdx.onlineId:Types.eOnOfflineIdx.offlineId;
            // A non-null NewValue is written and a null one executes the element's method, so null
            // itself can never be written.
            if(NewValue != null)
            {
                Types.tSetValueCallBack fCallback = null;
                if(pAsyncStatus != null)
                {
                    ProcessingObjectValue CallbackCtrl = new ProcessingObjectValue(pAsyncStatus);
                    fCallback = new Types.tSetValueCallBack(CallbackCtrl.ValueCallback);
                }
                // The value attribute of the element's TLO is written, not the TLO itself.
                int nAttrId = _DDCDeviceDriver.GetTLOAttributeId(Convert.ToInt16(pElementID.ID),(short)Types.attrDefs.ValueAttr);
                _DDCDeviceDriver.ValueMenuItemSetValue(
                    nAttrId,
                    enAccessType,
                    NewValue,
                    fCallback);
            }
            else
            {
                Types.tMethodExecCallBack fCallback = null;
                if(pAsyncStatus != null)
                {
                    // The method controller locks all modules here and unlocks them only when the
                    // driver reports executed, aborted or failed. Without an async status no lock
                    // is taken.
                    ProcessingObjectMethod CallbackCtrl = new ProcessingObjectMethod(pAsyncStatus,_SDKManager.ModuleManager);
                    fCallback = new Types.tMethodExecCallBack(CallbackCtrl.MethodCallback);
                }
                // For a method, the execution attribute of the TLO is passed to the driver instead
                // of the value attribute.
                int nAttrId = _DDCDeviceDriver.GetTLOAttributeId(Convert.ToInt16(pElementID.ID),(short)Types.attrDefs.MethodExec);
                _DDCDeviceDriver.MethodMenuItemExecute(
                    nAttrId,
                    enAccessType,
                    fCallback);
            }
        }
        /// <summary>
        /// Should exit scope on the pElementID of the write as one pWriteAsOneID
        /// </summary>
        /// <param name="pWriteAsOneID">Current write as one</param>
        /// <param name="pElementID">current object</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void ExitWriteAsOneObject(ISDKDDObjectID pWriteAsOneID, ISDKDDObjectID pElementID,
                                         ISDKAsyncStatus pAsyncStatus)
        {
            //For write as one the access type is coded in the OnLine flag
            //Not nice, but how it is
            Types.eOnOfflineIdx enAccessType = (pElementID.AccessMode==enumSDKAccessType.SDK_ACCESS_ONLINE)?
                Types.eOnOfflineIdx.onlineId:Types.eOnOfflineIdx.offlineId;
            Types.tChangeScopeCallback fCallback = null;
            if(pAsyncStatus != null)
            {
                ProcessingObjectScope CallbackCtrl = new ProcessingObjectScope(pAsyncStatus);
                fCallback = new Types.tChangeScopeCallback(CallbackCtrl.ChangeScopeCallback);
            }
            _DDCDeviceDriver.AnyMenuItemExitScope(
                System.Convert.ToInt16(pElementID.ID),
                enAccessType,
                fCallback);
        }

        /// <summary>
        /// Should exit the write as one object pWriteAsOneID
        /// </summary>
        /// <param name="pWriteAsOneID">write as one to be exited scope</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void ExitWriteAsOne(ISDKDDObjectID pWriteAsOneID, ISDKAsyncStatus pAsyncStatus)
        {
            //For write as one the access type is coded in the OnLine flag
            //Not nice, but how it is
            Types.eOnOfflineIdx enAccessType = (pWriteAsOneID.AccessMode==enumSDKAccessType.SDK_ACCESS_ONLINE)?
                Types.eOnOfflineIdx.onlineId:Types.eOnOfflineIdx.offlineId;
            // Uses the write-as-one's own access mode, the same as StartWriteAsOne.
            Types.tChangeScopeCallback fCallback = null;
            if(pAsyncStatus != null)
            {
                ProcessingObjectScope CallbackCtrl = new ProcessingObjectScope(pAsyncStatus);
                fCallback = new Types.tChangeScopeCallback(CallbackCtrl.ChangeScopeCallback);
            }
            _DDCDeviceDriver.AnyMenuItemExitScope(
                System.Convert.ToInt16(pWriteAsOneID.ID),
                enAccessType,
                fCallback);
        }

        /// <summary>
        /// Start an edit display on the generic device driver, the pEditDisplayID contains the edit display ID as well
        /// as the access type
        /// </summary>
        /// <param name="pEditDisplayID">Edit Display to be started</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void StartEditDisplay(ISDKDDObjectID pEditDisplayID, ISDKAsyncStatus pAsyncStatus)
        {
            // Queued behind earlier jobs. The edit display executer locks all modules when this
            // job runs.
            Interlocked.Increment(ref _nJobCount);
            _JobManager.QueueJob(new SDKJobProcessStartEditDisplay(pEditDisplayID,pAsyncStatus,_JobExecuterEditDisplay));
        }

        /// <summary>
        /// Call the enter scope on an object in the generic device driver,
        /// the pEditDisplayID contains the edit display's ID as well as the access type
        /// </summary>
        /// <param name="pEditDisplayID">Current edit display</param>
        /// <param name="pElementID">Element to scope in</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void EnterEditDisplayObject(ISDKDDObjectID pEditDisplayID, ISDKDDObjectID pElementID,
                                    ISDKAsyncStatus pAsyncStatus)
        {
            Interlocked.Increment(ref _nJobCount);
            _JobManager.QueueJob(new SDKJobProcessEnterEditDisplayObject(pEditDisplayID, pElementID, pAsyncStatus, _JobExecuterEditDisplay));
        }

        /// <summary>
        /// Executes an edit display object, either sets a value or executes it
        /// </summary>
        /// <param name="pEditDisplayID">Current edit display</param>
        /// <param name="pElementID">Element to be executed</param>
        /// <param name="NewValue">value if one should be set, null if a method should be executed</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void ExecuteEditDisplayObject(ISDKDDObjectID pEditDisplayID, ISDKDDObjectID pElementID, object NewValue,
                                      ISDKAsyncStatus pAsyncStatus)
        {
            Interlocked.Increment(ref _nJobCount);
            _JobManager.QueueJob(new SDKJobProcessExecuteEditDisplayObject(pEditDisplayID, pElementID, NewValue, pAsyncStatus, _JobExecuterEditDisplay));
        }

        /// <summary>
        /// Exits an edit display object
        /// </summary>
        /// <param name="pEditDisplayID">Current edit display</param>
        /// <param name="pElementID">element to be exited</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void ExitEditDisplayObject(ISDKDDObjectID pEditDisplayID, ISDKDDObjectID pElementID,
                                   ISDKAsyncStatus pAsyncStatus)
        {
            Interlocked.Increment(ref _nJobCount);
            _JobManager.QueueJob(new SDKJobProcessExitEditDisplayObject(pEditDisplayID, pElementID, pAsyncStatus, _JobExecuterEditDisplay));
        }

        /// <summary>
        /// Should exit an edit display on the device driver
        /// </summary>
        /// <param name="pEditDisplayID">Edit display to be exited</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void ExitEditDisplay(ISDKDDObjectID pEditDisplayID, ISDKAsyncStatus pAsyncStatus)
        {
            // Modules are unlocked only when this job runs, so every StartEditDisplay needs a
            // matching ExitEditDisplay.
            Interlocked.Increment(ref _nJobCount);
            _JobManager.QueueJob(new SDKJobProcessExitEditDisplay(pEditDisplayID,pAsyncStatus,_JobExecuterEditDisplay));
        }

        /// <summary>
        /// Should enter scope for a record on the pElementID of the record pRecordID
        /// </summary>
        /// <param name="pRecordID">current record</param>
        /// <param name="pElementID">object to be entered</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void EnterRecordObject(ISDKDDObjectID pRecordID, ISDKDDObjectID pElementID,
                                          ISDKAsyncStatus pAsyncStatus)
        {
            //sorry, not implemented, not in use, but got this error during pure SDK usage without
            //using the other interfaces, you shouldnt encounter it
        }

        /// <summary>
        /// Should exit the enter scope on the current element for the record
        /// </summary>
        /// <param name="pRecordID">current record</param>
        /// <param name="pElementID">current element</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void ExitRecordObject(ISDKDDObjectID pRecordID, ISDKDDObjectID pElementID,
                                         ISDKAsyncStatus pAsyncStatus)
        {
            //sorry, not implemented, not in use, but got this error during pure SDK usage without
            //using the other interfaces, you shouldnt encounter it
        }

        /// <summary>
        /// DDSDK got a record value for writing, so we should write it to the device driver now
        /// </summary>
        /// <param name="pRecordID">current record</param>
        /// <param name="pElementID">object to be written</param>
        /// <param name="NewValue">object</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void ExecuteRecordObject(ISDKDDObjectID pRecordID, ISDKDDObjectID pElementID, object NewValue,
                                            ISDKAsyncStatus pAsyncStatus)
        {
            //sorry, not implemented, not in use, but got this error during pure SDK usage without
            //using the other interfaces, you shouldnt encounter it
        }

        /// <summary>
        /// Gets an ISDKDDObjectID given its ID
        /// </summary>
        /// <param name="AccessMode">Access mode (online or offline)</param>
        /// <param name="ID">ID of the object</param>
        /// <returns>ISDKDDObjectID interface of object with the given ID and access mode</returns>
        public ISDKDDObjectID GetDDObjectIDFromID(enumSDKAccessType AccessMode, int ID)
        {
            return null;
        }

        /// <summary>
        /// Should exit scope on a record
        /// </summary>
        /// <param name="pRecordID">record to be exited scope</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void ExitRecord(ISDKDDObjectID pRecordID, ISDKAsyncStatus pAsyncStatus)
        {
            //sorry, not implemented, not in use, but got this error during pure SDK usage without
            //using the other interfaces, you shouldnt encounter it
        }

        /// <summary>
        /// Should enter scope on a record
        /// </summary>
        /// <param name="pRecordID">record to be entered scope</param>
        /// <param name="pAsyncStatus">if not null, function will return immediately and pAsyncStatus
        /// will be set if the functionality has finished</param>
        public void StartRecord(ISDKDDObjectID pRecordID,ISDKAsyncStatus pAsyncStatus)
        {
            //sorry, not implemented, not in use, but got this error during pure SDK usage without
            //using the other interfaces, you shouldnt encounter it
        }

        /// <summary>
        /// Gets an ISDKDDObjectID given its name
        /// </summary>
        /// <param name="AccessMode">Access mode (online or offline)</param>
        /// <param name="ObjectName">Name of the object</param>
        /// <returns>ISDKDDObjectID interface of object with the given name and access mode</returns>
        public ISDKDDObjectID GetDDObjectIDFromName(enumSDKAccessType AccessMode,string ObjectName)
        {
            return null;
        }

        #region Internals
        /// <summary>
        /// Runs on the job thread. Each branch builds the callback first and then calls the driver,
        /// which answers through that callback rather than through a return value.
        /// </summary>
        private bool ExecuteMenuNavigationCall(
            clsAsyncJob Job,
            bool bSynchronous)
        {
            // Any other job type does nothing, but it is still taken off the count below.
            if(Job is SDKJobProcessStartMenu)
            {
                SDKJobProcessStartMenu ProcessJob = (SDKJobProcessStartMenu)Job;
                // Start and exit use the menu's access mode; the element calls use the element's
                // mode.
                Types.eOnOfflineIdx enAccessType = (ProcessJob.MenuObjectID.AccessMode==enumSDKAccessType.SDK_ACCESS_ONLINE)?
                    Types.eOnOfflineIdx.onlineId:Types.eOnOfflineIdx.offlineId;
                Types.tChangeScopeCallback fCallback = null;
                if(ProcessJob.AsyncStatus != null)
                {
                    ProcessingObjectScope CallbackCtrl = new ProcessingObjectScope(ProcessJob.AsyncStatus);
                    fCallback = new Types.tChangeScopeCallback(CallbackCtrl.ChangeScopeCallback);
                }
                _DDCDeviceDriver.AnyMenuItemEnterScope(
                    System.Convert.ToInt16(ProcessJob.MenuObjectID.ID),
                    enAccessType,
                    fCallback);
            }
            else if(Job is SDKJobProcessEnterMenuObject)
            {
                SDKJobProcessEnterMenuObject ProcessJob = (SDKJobProcessEnterMenuObject)Job;
                Types.eOnOfflineIdx enAccessType = (ProcessJob.ParamObjectID.AccessMode==enumSDKAccessType.SDK_ACCESS_ONLINE)?
                    Types.eOnOfflineIdx.onlineId:Types.eOnOfflineIdx.offlineId;
                Types.tChangeScopeCallback fCallback = null;
                if(ProcessJob.AsyncStatus != null)
                {
                    ProcessingObjectScope CallbackCtrl = new ProcessingObjectScope(ProcessJob.AsyncStatus);
                    fCallback = new Types.tChangeScopeCallback(CallbackCtrl.ChangeScopeCallback);
                }
                _DDCDeviceDriver.AnyMenuItemEnterScope(
                    System.Convert.ToInt16(ProcessJob.ParamObjectID.ID),
                    enAccessType,
                    fCallback);
            }
            else if(Job is SDKJobProcessExecuteMenuObject)
            {
                SDKJobProcessExecuteMenuObject ProcessJob = (SDKJobProcessExecuteMenuObject)Job;
                Types.eOnOfflineIdx enAccessType = (ProcessJob.ParamObjectID.AccessMode==enumSDKAccessType.SDK_ACCESS_ONLINE)?
                    Types.eOnOfflineIdx.onlineId:Types.eOnOfflineIdx.offlineId;
                // Same rule as for write-as-one: non-null writes the value, null executes the
                // method.
                if(ProcessJob.Value != null)
                {
                    Types.tSetValueCallBack fCallback = null;
                    if(ProcessJob.AsyncStatus != null)
                    {
                        ProcessingObjectValue CallbackCtrl = new ProcessingObjectValue(ProcessJob.AsyncStatus);
                        fCallback = new Types.tSetValueCallBack(CallbackCtrl.ValueCallback);
                    }
                    int nAttrId = _DDCDeviceDriver.GetTLOAttributeId(Convert.ToInt16(ProcessJob.ParamObjectID.ID),(short)Types.attrDefs.ValueAttr);
                    _DDCDeviceDriver.ValueMenuItemSetValue(
                        nAttrId,
                        enAccessType,
                        ProcessJob.Value,
                        fCallback);
                }
                else
                {
                    Types.tMethodExecCallBack fCallback = null;
                    if(ProcessJob.AsyncStatus != null)
                    {
                        ProcessingObjectMethod CallbackCtrl = new ProcessingObjectMethod(ProcessJob.AsyncStatus,_SDKManager.ModuleManager);
                        fCallback = new Types.tMethodExecCallBack(CallbackCtrl.MethodCallback);
                    }
                    int nAttrId = _DDCDeviceDriver.GetTLOAttributeId(Convert.ToInt16(ProcessJob.ParamObjectID.ID),(short)Types.attrDefs.MethodExec);
                    _DDCDeviceDriver.MethodMenuItemExecute(
                        nAttrId,
                        enAccessType,
                        fCallback);
                }
            }
            else if(Job is SDKJobProcessExitMenuObject)
            {
                SDKJobProcessExitMenuObject ProcessJob = (SDKJobProcessExitMenuObject)Job;
                Types.eOnOfflineIdx enAccessType = (ProcessJob.ParamObjectID.AccessMode==enumSDKAccessType.SDK_ACCESS_ONLINE)?
                    Types.eOnOfflineIdx.onlineId:Types.eOnOfflineIdx.offlineId;
                Types.tChangeScopeCallback fCallback = null;
                if(ProcessJob.AsyncStatus != null)
                {
                    ProcessingObjectScope CallbackCtrl = new ProcessingObjectScope(ProcessJob.AsyncStatus);
                    fCallback = new Types.tChangeScopeCallback(CallbackCtrl.ChangeScopeCallback);
                }
                _DDCDeviceDriver.AnyMenuItemExitScope(
                    System.Convert.ToInt16(ProcessJob.ParamObjectID.ID),
                    enAccessType,
                    fCallback);
            }
            else if(Job is SDKJobProcessExitMenu)
            {
                SDKJobProcessExitMenu ProcessJob = (SDKJobProcessExitMenu)Job;
                Types.eOnOfflineIdx enAccessType = (ProcessJob.MenuObjectID.AccessMode==enumSDKAccessType.SDK_ACCESS_ONLINE)?
                    Types.eOnOfflineIdx.onlineId:Types.eOnOfflineIdx.offlineId;
                Types.tChangeScopeCallback fCallback = null;
                if(ProcessJob.AsyncStatus != null)
                {
                    ProcessingObjectScope CallbackCtrl = new ProcessingObjectScope(ProcessJob.AsyncStatus);
                    fCallback = new Types.tChangeScopeCallback(CallbackCtrl.ChangeScopeCallback);
                }
                _DDCDeviceDriver.AnyMenuItemExitScope(
                    System.Convert.ToInt16(ProcessJob.MenuObjectID.ID),
                    enAccessType,
                    fCallback);
            }
            // Reached for every job type. It runs after the driver call is issued, not after its
            // callback.
            Interlocked.Decrement(ref _nJobCount);
            return true;
        }

        /// <summary>
        /// Same steps as menu navigation, plus a lock on all modules held from the start to the
        /// exit of the edit display.
        /// </summary>
        private bool ExecuteEditDisplayNavigationCall(
            clsAsyncJob Job,
            bool bSynchronous)
        {
            if(Job is SDKJobProcessStartEditDisplay)
            {
                // Locked before the enter-scope call, so modules are already locked when the
                // driver's callback arrives.
                _SDKManager.ModuleManager.LockAllModules();
                SDKJobProcessStartEditDisplay ProcessJob = (SDKJobProcessStartEditDisplay)Job;
                // For edit display jobs the MenuObjectID field holds the edit display's ID.
                Types.eOnOfflineIdx enAccessType = (ProcessJob.MenuObjectID.AccessMode==enumSDKAccessType.SDK_ACCESS_ONLINE)?
                    Types.eOnOfflineIdx.onlineId:Types.eOnOfflineIdx.offlineId;
                Types.tChangeScopeCallback fCallback = null;
                if(ProcessJob.AsyncStatus != null)
                {
                    ProcessingObjectScope CallbackCtrl = new ProcessingObjectScope(ProcessJob.AsyncStatus);
                    fCallback = new Types.tChangeScopeCallback(CallbackCtrl.ChangeScopeCallback);
                }
                _DDCDeviceDriver.AnyMenuItemEnterScope(
                    System.Convert.ToInt16(ProcessJob.MenuObjectID.ID),
                    enAccessType,
                    fCallback);
            }
            else if(Job is SDKJobProcessEnterEditDisplayObject)
            {
                SDKJobProcessEnterEditDisplayObject ProcessJob = (SDKJobProcessEnterEditDisplayObject)Job;
                Types.eOnOfflineIdx enAccessType = (ProcessJob.ParamObjectID.AccessMode==enumSDKAccessType.SDK_ACCESS_ONLINE)?
                    Types.eOnOfflineIdx.onlineId:Types.eOnOfflineIdx.offlineId;
                Types.tChangeScopeCallback fCallback = null;
                if(ProcessJob.AsyncStatus != null)
                {
                    ProcessingObjectScope CallbackCtrl = new ProcessingObjectScope(ProcessJob.AsyncStatus);
                    fCallback = new Types.tChangeScopeCallback(CallbackCtrl.ChangeScopeCallback);
                }
                _DDCDeviceDriver.AnyMenuItemEnterScope(
                    System.Convert.ToInt16(ProcessJob.ParamObjectID.ID),
                    enAccessType,
                    fCallback);
            }
            else if(Job is SDKJobProcessExecuteEditDisplayObject)
            {
                SDKJobProcessExecuteEditDisplayObject ProcessJob = (SDKJobProcessExecuteEditDisplayObject)Job;
                Types.eOnOfflineIdx enAccessType = (ProcessJob.ParamObjectID.AccessMode==enumSDKAccessType.SDK_ACCESS_ONLINE)?
                    Types.eOnOfflineIdx.onlineId:Types.eOnOfflineIdx.offlineId;
                if(ProcessJob.Value != null)
                {
                    Types.tSetValueCallBack fCallback = null;
                    if(ProcessJob.AsyncStatus != null)
                    {
                        ProcessingObjectValue CallbackCtrl = new ProcessingObjectValue(ProcessJob.AsyncStatus);
                        fCallback = new Types.tSetValueCallBack(CallbackCtrl.ValueCallback);
                    }
                    int nAttrId = _DDCDeviceDriver.GetTLOAttributeId(Convert.ToInt16(ProcessJob.ParamObjectID.ID),(short)Types.attrDefs.ValueAttr);
                    _DDCDeviceDriver.ValueMenuItemSetValue(
                        nAttrId,
                        enAccessType,
                        ProcessJob.Value,
                        fCallback);
                }
                else
                {
                    Types.tMethodExecCallBack fCallback = null;
                    if(ProcessJob.AsyncStatus != null)
                    {
                        // On top of the edit display's lock, the method controller takes its own
                        // lock and releases it on completion.
                        ProcessingObjectMethod CallbackCtrl = new ProcessingObjectMethod(ProcessJob.AsyncStatus,_SDKManager.ModuleManager);
                        fCallback = new Types.tMethodExecCallBack(CallbackCtrl.MethodCallback);
                    }
                    int nAttrId = _DDCDeviceDriver.GetTLOAttributeId(Convert.ToInt16(ProcessJob.ParamObjectID.ID),(short)Types.attrDefs.MethodExec);
                    _DDCDeviceDriver.MethodMenuItemExecute(
                        nAttrId,
                        enAccessType,
                        fCallback);
                }
            }
            else if(Job is SDKJobProcessExitEditDisplayObject)
            {
                SDKJobProcessExitEditDisplayObject ProcessJob = (SDKJobProcessExitEditDisplayObject)Job;
                Types.eOnOfflineIdx enAccessType = (ProcessJob.ParamObjectID.AccessMode==enumSDKAccessType.SDK_ACCESS_ONLINE)?
                    Types.eOnOfflineIdx.onlineId:Types.eOnOfflineIdx.offlineId;
                Types.tChangeScopeCallback fCallback = null;
                if(ProcessJob.AsyncStatus != null)
                {
                    ProcessingObjectScope CallbackCtrl = new ProcessingObjectScope(ProcessJob.AsyncStatus);
                    fCallback = new Types.tChangeScopeCallback(CallbackCtrl.ChangeScopeCallback);
                }
                _DDCDeviceDriver.AnyMenuItemExitScope(
                    System.Convert.ToInt16(ProcessJob.ParamObjectID.ID),
                    enAccessType,
                    fCallback);
            }
            else if(Job is SDKJobProcessExitEditDisplay)
            {
                SDKJobProcessExitEditDisplay ProcessJob = (SDKJobProcessExitEditDisplay)Job;
                Types.eOnOfflineIdx enAccessType = (ProcessJob.MenuObjectID.AccessMode==enumSDKAccessType.SDK_ACCESS_ONLINE)?
                    Types.eOnOfflineIdx.onlineId:Types.eOnOfflineIdx.offlineId;
                Types.tChangeScopeCallback fCallback = null;
                if(ProcessJob.AsyncStatus != null)
                {
                    ProcessingObjectScope CallbackCtrl = new ProcessingObjectScope(ProcessJob.AsyncStatus);
                    fCallback = new Types.tChangeScopeCallback(CallbackCtrl.ChangeScopeCallback);
                }
                _DDCDeviceDriver.AnyMenuItemExitScope(
                    System.Convert.ToInt16(ProcessJob.MenuObjectID.ID),
                    enAccessType,
                    fCallback);
                // Unlocked right after the exit-scope call is issued, not when its callback
                // reports the scope change.
                _SDKManager.ModuleManager.UnlockAllModules();
            }
            Interlocked.Decrement(ref _nJobCount);
            return true;
        }
        #endregion

        #region Inner classes for processing
        /// <summary>
        /// Tracks one value write and completes the async status on the first final flag.
        /// </summary>
        protected class ProcessingObjectValue
        {
            private ISDKAsyncStatus _AsyncStatus;
            /// <summary>
            /// The driver may call back more than once; only the first final flag changes the
            /// status.
            /// </summary>
            private bool _bIsFinished = false;
            public ProcessingObjectValue(ISDKAsyncStatus pAsyncAction)
            {
                _AsyncStatus = pAsyncAction;
                if(_AsyncStatus != null)
                {
                    _AsyncStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_RUNNING;
                }
            }

            public void ValueCallback(
                Types.IAttributeValueBase value,
                Types.tParamFlags flags,
                int Attr,
                Types.eOnOfflineIdx Status)
            {
                if(_AsyncStatus != null)
                {
                    if(!_bIsFinished)
                    {
                        // valueChanged is checked first, so a callback carrying both flags ends as
                        // FINISHED. Other flags leave the status RUNNING and wait for a later
                        // callback.
                        if((flags & Types.tParamFlags.valueChanged) != 0)
                        {
                            _bIsFinished = true;
                            _AsyncStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_FINISHED;
                        }
                        else if((flags & Types.tParamFlags.setInvalid) != 0)
                        {
                            _bIsFinished = true;
                            _AsyncStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_ERROR;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tracks one method execution and holds a lock on all modules while it runs.
        /// </summary>
        protected class ProcessingObjectMethod
        {
            private ISDKAsyncStatus _AsyncStatus;
            private bool _bIsFinished = false;
            private SDKModuleManager _ModuleManager = null;
            public ProcessingObjectMethod(ISDKAsyncStatus pAsyncAction, SDKModuleManager pModuleManager)
            {
                _AsyncStatus = pAsyncAction;
                // A null module manager means no lock and no unlock.
                if(pModuleManager!=null)
                {
                    _ModuleManager = pModuleManager;
                    _ModuleManager.LockAllModules();
                }
                if(_AsyncStatus != null)
                {
                    _AsyncStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_RUNNING;
                }
            }
            public void MethodCallback(Types.eMethodExecStatus enStatus)
            {
                if(!_bIsFinished)
                {
                    // aborted counts as finished, not as an error. Any status other than these
                    // three is treated as intermediate and ignored.
                    if(enStatus == Types.eMethodExecStatus.executed || enStatus == Types.eMethodExecStatus.aborted)
                    {
                        // Set before the unlock, so a repeated final callback cannot unlock a
                        // second time.
                        _bIsFinished = true;
                        if(_AsyncStatus != null)
                        {
                            _AsyncStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_FINISHED;
                        }
                        if(_ModuleManager != null)
                        {
                            _ModuleManager.UnlockAllModules();
                        }
                    }
                    else if(enStatus == Types.eMethodExecStatus.failed)
                    {
                        _bIsFinished = true;
                        if(_AsyncStatus != null)
                        {
                            _AsyncStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_ERROR;
                        }
                        if(_ModuleManager != null)
                        {
                            _ModuleManager.UnlockAllModules();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tracks one enter-scope or exit-scope request.
        /// </summary>
        protected class ProcessingObjectScope
        {
            private ISDKAsyncStatus _AsyncStatus;
            private bool _bIsFinished = false;
            public ProcessingObjectScope(ISDKAsyncStatus pAsyncAction)
            {
                _AsyncStatus = pAsyncAction;
                if(_AsyncStatus != null)
                {
                    _AsyncStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_RUNNING;
                }
            }
            public void ChangeScopeCallback(Types.eChangeScopeStatus enStatus)
            {
                if(!_bIsFinished)
                {
                    // Set for any status, so the first callback ends tracking. A status other than
                    // scopeChanged or failed leaves the async status RUNNING for good.
                    _bIsFinished = true;
                    if(_AsyncStatus != null)
                    {
                        switch(enStatus)
                        {
                            case Types.eChangeScopeStatus.scopeChanged:
                                _AsyncStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_FINISHED;
                                return;
                            case Types.eChangeScopeStatus.failed:
                                _AsyncStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_ERROR;
                                return;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
