namespace CyleNor
{
  using System;
  using System.Collections;
  using System.Drawing;
  using System.IO;
  using ZenbeFen.Base;
  using ZenbeFen.Tracer;
  using ZenbeFen.BaseDefinitions;
  using ZenbeFen.JobManager;
  using ZenbeFen.JobManager.DTMJob;
  using ZenbeFen.JobManager.FDTJob;
  using ZenbeFen.JobManager.PacJob;
  using static ZenbeFen.BaseDefinitions.FunctionInfo;
  using Jigfdt.Fdt100;
  using CWBASEINTERFACESLib;

  /// <summary>
  /// All the ActiveX functions of PAC like opening, closing an activeX container
  /// or setting the lock image of an activeX container.
  /// </summary>
  public class PacActiveX
  {
    /// <summary>
    /// Filename of the default lock image.
    /// </summary>
    private const string _cstrOnlineDialogLockImage = "OnlineDialog.bmp";

    /// <summary>
    /// Filename of the default lock HTML.
    /// </summary>
    private const string _cstrOnlineDialogLockHTMen = "OnlineDialogEN.htm";

    /// <summary>
    /// Container for FDT1.2.1
    /// </summary>
    private IFdtActiveX _FdtActiveX = null;


    /// <summary>
    /// Set in the constructor and cleared by Release.
    /// </summary>
    private CWBaseDTM _DTMModule;
    
    /// <summary>
    /// This variable is needed to associate the open activeX control response with 
    /// our GUI container. So all GUI container are stored here which are not
    /// initialized with the correct ICWGUIInformer.
    /// </summary>
    private Hashtable _WaitingRequests;

    /// <summary>
    /// This variable stores all open HCActiveX controls.
    /// </summary>
    private Hashtable _OpenActiveXControls;

    /// <summary>
    /// Used to generate an internal count which is returned to the event handler when
    /// the ActiveX opens or closes. It counts the open ActiveX for each function.
    /// </summary>
    private Hashtable _FunctionCounter;

    /// <summary>
    /// Background color of the lock image or HTML page.
    /// </summary>
    private byte _colLockBgRed;

    /// <summary>
    /// Background color of the lock image or HTML page.
    /// </summary>
    private byte _colLockBgGreen;

    /// <summary>
    /// Background color of the lock image or HTML page.
    /// </summary>
    private byte _colLockBgBlue;

    /// <summary>
    /// Prevents subscribing OnStateChange twice. TurnOnStateChange runs for every GUI container
    /// set, and TurnOffStateChange runs when the last control closes and in Release.
    /// </summary>
    private bool _bStateChangeInitialized = false;

    /// <summary>
    /// Shows the transaction traffic on the status bar.
    /// </summary>
    private int _iCommunicationTurn = 0;

    /// <summary>
    /// The same delegate is given to every queued job, so all of them are executed by ExecuteCall.
    /// </summary>
    private delAsyncJobExecute _JobExecuter;

    /// <summary>
    /// Path to the default lock image file.
    /// </summary>
    private string _strLockImagePath = string.Empty;

    /// <summary>
    /// Is the lock image transparent or not.
    /// </summary>
    private bool _bLockImageTransparent = false;

    /// <summary>
    /// Counts open controls whose function works on the device data set (DATASET.Device).
    /// IsOnlineDialogOpened reads it.
    /// </summary>
    private int _iOpenOnlineDialogs = 0;

    DelegateActiveXChange _ActiveXInformation;




    /// <summary>
    /// Only a container implementing IFdtActiveX can open controls. Otherwise _FdtActiveX stays
    /// null, and OpenActiveXRequest and CloseActiveXRequest return false.
    /// </summary>
    internal PacActiveX(CWBaseDTM DTMModule, IFdtContainer pContainer)
    {
      if (pContainer is IFdtActiveX)
      {
        this._FdtActiveX = (IFdtActiveX)pContainer;
      }

      this._DTMModule = DTMModule;
      this._WaitingRequests = new Hashtable();
      this._OpenActiveXControls = new Hashtable();
      this._FunctionCounter = new Hashtable();
      this._ActiveXInformation = null;

      // Default background color of the lock image or HTML page.
      Color cCol = SystemColors.AppWorkspace;
      // The system color is read once here and is not followed if it changes later.
      this._colLockBgRed = cCol.R;
      this._colLockBgGreen = cCol.G;
      this._colLockBgBlue = cCol.B;

      // set default lock page 
      if (File.Exists(DTMModule.DtmDataPath + "\\" + PacActiveX._cstrOnlineDialogLockHTMen))
      {
        // The HTML page takes precedence over the bitmap. With neither file present, the path
        // stays empty.
        this._strLockImagePath = DTMModule.DtmDataPath + "\\" + _cstrOnlineDialogLockHTMen;
      }
      else if (File.Exists(DTMModule.DtmDataPath + "\\" + PacActiveX._cstrOnlineDialogLockImage))
      {
        this._strLockImagePath = DTMModule.DtmDataPath + "\\" + _cstrOnlineDialogLockImage;
      }

      // Jobs queued on the DTM's job manager run through this delegate when the job manager
      // executes them.
      this._JobExecuter = new delAsyncJobExecute(ExecuteCall);
    }
        
    /// <summary>
    /// Unsubscribes first, while _DTMModule is still set, because TurnOffStateChange needs it.
    /// </summary>
    internal void Release()
    {
      this.TurnOffStateChange();

      this._JobExecuter = null;
      this._FdtActiveX = null;
      this._DTMModule = null;

      this._WaitingRequests.Clear();
      this._WaitingRequests = null;
      this._OpenActiveXControls.Clear();
      this._OpenActiveXControls = null;
      this._FunctionCounter.Clear();
      this._FunctionCounter = null;
      this._ActiveXInformation = null;
    }

    /// <summary>
    /// Opens a PAC ActiveX container.
    /// </summary>
    /// <param name="functionId">Function which should be displayed in the ActiveX container.
    /// The function needs to have one of these STATUS: Online, Offline, OnlineOffline
    /// </param>
    /// <param name="strInstanceId">Gets an InstanceId to this action from PAC,
    /// to describe which DTM opened the window.</param>
    /// <returns>True if the open request was accepted.</returns>
    public bool OpenActiveXRequest(int functionId, ref string strInstanceId)
    {
      bool bRet = false;

      if (this._FdtActiveX != null)
      {
        try
        {
          // Only the function id varies; 12 gives func:functionId="12".
          string strFunctionCall = "<?xml version=\"1.0\"?>" +
            "<FDT xmlns=\"x-schema:DTMFunctionCallSchema.xml\"" +
            " xmlns:func=\"x-schema:DTMFunctionsSchema.xml\"" +
            " xmlns:appId=\"x-schema:FDTApplicationIdSchema.xml\" >" +
            "<FDTFunctionCall" +
            " func:functionId=\"" + functionId + "\"" +
            "></FDTFunctionCall></FDT>";

          // A fresh GUID identifies this request until ActiveXStarted receives the container's
          // invoke id.
          strInstanceId = Guid.NewGuid().ToString();
          FunctionEntry f = null;
          // Defaults when the function is not registered: usable online and offline, working on
          // the database.
          ZenbeFen.BaseDefinitions.STATUS enStatus = STATUS.BothOfflineAndOnline;
          DATASET enDataSet = DATASET.Database;

          if ((f = _DTMModule.Functions.GetFunctionEntry(functionId)) != null)
          {
            enStatus  = f.Status;
            enDataSet = f.DataSet;
          }
          // Registered before the request is sent, so a start notification can find it, and
          // removed again if the container refuses.
          _WaitingRequests.Add(strInstanceId, new ActiveXData("", strInstanceId, functionId, enStatus, enDataSet));

          bRet = this._FdtActiveX.OpenActiveXControlRequest(this._DTMModule.SystemTag, strFunctionCall);
          
          if (!bRet)
          {
            _WaitingRequests.Remove(strInstanceId);
          }
        }
        catch (Exception ex)
        {
          _DTMModule.Tracer.Exception(TRACE_MODULE.TRC_GENERIC_CWCLASSES, ex);
        }
      }
      return bRet;
    }

    /// <summary>
    /// Accepts either the invoke id of an open control or the instance id returned by
    /// OpenActiveXRequest. If neither matches, strInvokeId stays empty and is passed on as is.
    /// </summary>
    public bool CloseActiveXRequest(string strInstanceOrInvokeId)
    {
      bool bRet = false;
      string strInvokeId = "";

      if (this._FdtActiveX != null)
      {
        try
        {
          lock (this)
          {
            if (!this._OpenActiveXControls.Contains(strInstanceOrInvokeId))
            {
              foreach (DictionaryEntry entry in this._OpenActiveXControls)
              {
                ActiveXData data = (ActiveXData)entry.Value;
                if (data.InstanceId == strInstanceOrInvokeId)
                {
                  strInvokeId = data.InvokeId;
                  break;
                }
              }
            }
            else
            {
              strInvokeId = strInstanceOrInvokeId;
            }
          }

          bRet = true;
          // The close runs on a thread-pool thread, so true only means the close was queued.
          // ActiveXStopped updates the bookkeeping later.
          System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(closeActiveXControl), strInvokeId);
        }
        catch (Exception ex)
        {
          _DTMModule.Tracer.Exception(TRACE_MODULE.TRC_GENERIC_CWCLASSES, ex);
        }
      }
      return bRet;
    }

    private void closeActiveXControl(object state)
    {
      this._FdtActiveX.CloseActiveXControlRequest((string)state);
    }

    /// <summary>
    /// Called by PAC to open a PAC ActiveX control.
    /// </summary>
    /// <param name="invokeId">InvokeId which should be used to close the ActiveX control</param>
    /// <param name="functionId">Some function id but usefull if OpenActiveXControlRequest
    /// was called first.</param>
    internal void ActiveXStarted(string invokeId, int functionId)
    {
      // was the container intialized by OpenActiveXControlRequest
      ActiveXData data = null;
      // Pending requests are matched by function id only, not by instance id.
      if (this._WaitingRequests.Count > 0)
      {
        foreach (DictionaryEntry entry in this._WaitingRequests)
        {
          ActiveXData oneData = (ActiveXData)entry.Value;
          if (oneData.FunctionId == functionId)
          {
            data = oneData;
            data.InvokeId = invokeId;
          }
        }
      }

      // if the container wasn't initialized create one
      if (data == null)
      {
        ZenbeFen.BaseDefinitions.FunctionInfo.FunctionEntry f = null;
        ZenbeFen.BaseDefinitions.STATUS enStatus = ZenbeFen.BaseDefinitions.STATUS.BothOfflineAndOnline;
        ZenbeFen.BaseDefinitions.DATASET enDataSet = ZenbeFen.BaseDefinitions.DATASET.Database;

        if ((f = _DTMModule.Functions.GetFunctionEntry(functionId)) != null)
        {
          enStatus  = f.Status;
          enDataSet = f.DataSet;
        }

        // Opened without a prior OpenActiveXRequest, so there is no instance id.
        data = new ActiveXData(invokeId, "", functionId, enStatus, enDataSet);
      }
      else
      {
        _WaitingRequests.Remove(data.InstanceId);
      }

      if (data != null && data.DataSet == DATASET.Device)
      {
        this._iOpenOnlineDialogs += 1;
      }

      lock (this)
      {
          // Hashtable.Add throws if this invoke id is already registered.
          this._OpenActiveXControls.Add(data.InvokeId, data);
      }

      // Must be called inside this method because it is a critical section.
      if (this._OpenActiveXControls.Count == 1)
      {
        // The first open control locks the dataset, and ActiveXStopped queues the unlock when the
        // count drops back to zero.
        this._DTMModule.LockDataset();
      }

      if (this._FunctionCounter.Contains(functionId))
      {
        // Per-function count passed to the handlers: a second open control for function 7 reports
        // 2.
        this._FunctionCounter[functionId] = (int)this._FunctionCounter[functionId] + 1;
      }
      else
      {
        this._FunctionCounter.Add(functionId, 1);
      }

      // Notify all registered handlers that an activeX control was opened.
      if (this._ActiveXInformation != null)
      {
        this._ActiveXInformation(true, functionId, invokeId, (int)this._FunctionCounter[functionId]);
      }
    }

    /// <summary>
    /// Removes the control and adjusts the counters. Once no control is left, it queues the dataset
    /// unlock and stops listening to state changes. An unknown invoke id only produces an error
    /// message.
    /// </summary>
    internal void ActiveXStopped(string invokeId)
    {
      int iFunctionId = 0;
      bool bStoppedSuccessfully = false;

      lock (this)
      {
        if (this._OpenActiveXControls.Contains(invokeId))
        {
          ActiveXData data = (ActiveXData)this._OpenActiveXControls[invokeId];
          this._OpenActiveXControls.Remove(invokeId);
          if (data != null && data.DataSet == DATASET.Device)
          {
            this._iOpenOnlineDialogs -= 1;
          }

          // Get the information for which PAC function the ActiveX was opened.
          iFunctionId = data.FunctionId;

          // Must be called inside this method because it is a critical section.
          if (this._OpenActiveXControls.Count == 0)
          {
            // The unlock runs later through ExecuteCall, not inside this lock.
            this._DTMModule.JobManager.QueueJob(new PacJobUnlockDataset(this._JobExecuter));
            this.TurnOffStateChange();
          }

          if (this._FunctionCounter.Contains(iFunctionId))
          {
            this._FunctionCounter[iFunctionId] = (int)this._FunctionCounter[iFunctionId] - 1;
          }
          else
          {
            this._DTMModule.Events.OnErrorMessage("FunctionId missed");
          }

          bStoppedSuccessfully = true;
        }
        else
        {
          this._DTMModule.Events.OnErrorMessage("InvokeId missed");
        }
      }

      if (bStoppedSuccessfully && this._ActiveXInformation != null)
      {
        try
        {
          // Handlers are called outside the lock with the count after the decrement, e.g. 0 when
          // the last control of that function closed. Their exceptions are traced and do not leave
          // this method.
          this._ActiveXInformation(false, iFunctionId, invokeId, (int)this._FunctionCounter[iFunctionId]);
        }
        catch (System.Exception ex)
        {
          _DTMModule.Tracer.Exception(TRACE_MODULE.TRC_GENERIC_CWCLASSES, ex);
        }
      }
    }

    /// <summary>
    /// The container is attached later by ExecuteCall. It is ignored if no open control has this
    /// invoke id.
    /// </summary>
    internal void SetGUIContainer(string invokeId, CWBASEINTERFACESLib.ICWGUIInformer pGUIContainer)
    {
      this._DTMModule.JobManager.QueueJob(new GCSetGUIContainer(invokeId, pGUIContainer, this._JobExecuter));
    }

    public void AddDelegate(DelegateActiveXChange newCallback)
    {
        this._ActiveXInformation += newCallback;
    }

    public void RemoveDelegate(DelegateActiveXChange newCallback)
    {
        this._ActiveXInformation -= newCallback;
    }

    private void TurnOnStateChange() 
    {
      if (!this._bStateChangeInitialized)
      {
        this._DTMModule.Delegates.DelegateStateChanged += new DelegateStateChanged(OnStateChange);
        this._bStateChangeInitialized = true;
      }
    }

    private void TurnOffStateChange()
    {
      if (this._bStateChangeInitialized)
      {
        // Removing a new delegate instance works because delegate equality compares target and
        // method.
        this._DTMModule.Delegates.DelegateStateChanged -= new DelegateStateChanged(OnStateChange);
        this._bStateChangeInitialized = false;
      }
    }

    /// <summary>
    /// Called cyclic from PacDTMBase to shows the transaction traffic on the status bars.
    /// </summary>
    internal void TriggerCommunicationIcon()
    {
      int iImgIndex;
      ActiveXData oneData;

      // Successive calls cycle the turn 1, 2, 3, 0, which selects images 1012, 1013, 1014, 1011.
      ++this._iCommunicationTurn;
      if (this._iCommunicationTurn == 4)
      {
        this._iCommunicationTurn = 0;
      }
      switch (this._iCommunicationTurn)
      {
        case 1:
          iImgIndex = 1012;
          break;
        case 2:
          iImgIndex = 1013;
          break;
        case 3:
          iImgIndex = 1014;
          break;
        default:
          iImgIndex = 1011;
          break;
      }

      lock (this)
      {
        foreach (DictionaryEntry entry in this._OpenActiveXControls)
        {
          oneData = (ActiveXData)entry.Value;

          // Update the status bar - part with communication icon
          if (oneData.GUIContainer != null)
          {
            // Only controls that already received their GUI container are updated.
            oneData.GUIContainer.SetStatusPart((int)FDT_STATUS_FIELD.FDT_COMMUNICATION, iImgIndex, "|Transaction traffic");
          }
        }
      }
    }

    ///<summary>
    /// Change the background color of a lock image or HTML page.
    /// Default background color is SystemColors.AppWorkspace.
    /// </summary>
    public void SetLockBGColor(byte colRed, byte colGreen, byte colBlue)
    {
      _colLockBgRed = colRed;
      _colLockBgGreen = colGreen;
      _colLockBgBlue = colBlue;
    }

    /// <summary>
    /// Change the default lock image or HTML page.
    /// The default path in the DTM data directory is 
    /// 1. "OnlineDialogEN.htm" or
    /// 2. "OnlineDialog.bmp"
    /// where the html file has a priority over the bitmap if both are inside there.
    /// </summary>
    /// <param name="strFilePath">Path to the image file or HTML page which can have any format where
    /// GIF, JPEG or BMP are the recommended ones.</param>
    /// <param name="bTransparent">Should it be transparent or not.</param>
    public void SetLockBitmap(string strFilePath, bool bTransparent)
    {
      this._strLockImagePath = strFilePath;
      this._bLockImageTransparent = bTransparent;
    }

    public bool IsOnlineDialogOpened
    {
      get
      {
        return (this._iOpenOnlineDialogs > 0);
      }
    }

    internal void CloseAllActiveXControls()
    {
      if ((this._OpenActiveXControls != null) && (this._OpenActiveXControls.Count > 0))
      {
        ActiveXData oneData;

        lock (this)
        {
          // CloseActiveXRequest only queues the close, so the table is not modified during this
          // loop. Entries are removed later in ActiveXStopped.
          foreach (DictionaryEntry entry in this._OpenActiveXControls)
          {
            oneData = (ActiveXData)entry.Value;
            CloseActiveXRequest(oneData.InvokeId);
          }
        }
      }
    }

    internal int NumberOfOpenControls()
    {
      int iRet = 0;
      if (this._OpenActiveXControls != null)
      {
        iRet = this._OpenActiveXControls.Count;
      }
      return iRet;
    }

    /// <summary>
    /// CheckingDevice reuses the connecting icon, and every other state shows "No connection". The
    /// raw state value is forwarded afterwards.
    /// </summary>
    private void InformGUIContainerAboutDTMState(CWBASEINTERFACESLib.ICWGUIInformer GUIContainer, FDT_STATE enFDTState)
    {
      switch (enFDTState)
      {
        case FDT_STATE.Connecting:
          GUIContainer.SetStatusPart((int)FDT_STATUS_FIELD.FDT_MESSAGE, (int)FDT_STATUS_ICON.FDT_CONN_CONNECTING, "Connecting...");
          break;
        case FDT_STATE.Connected:
          GUIContainer.SetStatusPart((int)FDT_STATUS_FIELD.FDT_MESSAGE, (int)FDT_STATUS_ICON.FDT_CONN_CONNECTED, "Connected");
          break;
        case FDT_STATE.Disconnecting:
          GUIContainer.SetStatusPart((int)FDT_STATUS_FIELD.FDT_MESSAGE, (int)FDT_STATUS_ICON.FDT_CONN_DISCONNECTING, "Disconnecting...");
          break;
        case FDT_STATE.CheckingDevice:   
          GUIContainer.SetStatusPart((int)FDT_STATUS_FIELD.FDT_MESSAGE, (int)FDT_STATUS_ICON.FDT_CONN_CONNECTING, "Checking device...");
          break;
        default:
          GUIContainer.SetStatusPart((int)FDT_STATUS_FIELD.FDT_MESSAGE, (int)FDT_STATUS_ICON.FDT_CONN_DISCONNECTED, "No connection");
          break;
      }

      GUIContainer.OnStateChanged((int)enFDTState);
    }    

    private void OnStateChange(FDT_STATE oldState, FDT_STATE newState)
    {
      this._DTMModule.JobManager.QueueJob(new GCStateChange(oldState, newState, this._JobExecuter));
    }

    /// <summary>
    /// Dispatches queued jobs by type; other job types do nothing. Always returns true.
    /// </summary>
    private bool ExecuteCall(clsAsyncJob Job, bool bSynchronous)
    {
      if (Job is GCStateChange)
      {        
        GCStateChange stateChange = (GCStateChange)Job;

        _DTMModule.Tracer.Trace(TRACE_MODULE.TRC_GENERIC_CWCLASSES, TRACE_LEVEL.TRC_ENTER, "PacActiveX->OnStateChange");
        
        // Make a copy and forget about the original
        System.Collections.Hashtable OpenActiveXControls;
        lock (this)
        {
          // Hashtable.Clone is shallow. The GUI calls below run without holding the lock, but on
          // the same ActiveXData objects.
          OpenActiveXControls = (Hashtable)_OpenActiveXControls.Clone();
        }

        // Go through the copy only in now.
        foreach (DictionaryEntry entry in OpenActiveXControls)
        {
          try
          {
            ActiveXData data = (ActiveXData)entry.Value;
            
            // Update the status bar - part with connection state
            if (data != null && data.GUIContainer != null)
            {
              InformGUIContainerAboutDTMState(data.GUIContainer, stateChange.NewFdtState);
              // Lock if the connection state changes to connected and the device state is offline, otherwise unlock.
              if (stateChange.NewFdtState == FDT_STATE.Connected)
              {
                if (data.OnlineStatus == STATUS.BothOfflineAndOnline ||
                    data.OnlineStatus == STATUS.Online)
                {
                  data.GUIContainer.SetLock(false);
                }
                else
                {
                  data.GUIContainer.SetLock(true);
                }
              }
              else if (stateChange.OldFdtState == FDT_STATE.Connected)
              {
                if (data.OnlineStatus == STATUS.BothOfflineAndOnline ||
                    data.OnlineStatus == STATUS.Offline)
                {
                  data.GUIContainer.SetLock(false);
                }
                else
                {
                  data.GUIContainer.SetLock(true);
                }
              }
             }
          }
          catch (Exception ex)
          {
            _DTMModule.Tracer.Exception(TRACE_MODULE.TRC_GENERIC_CWCLASSES, "Caught in ActiveX->ExecuteCall OnStateChange", ex);
            // One failing container does not stop updating the others.
            continue;
          }
        }

        _DTMModule.Tracer.Trace(TRACE_MODULE.TRC_GENERIC_CWCLASSES, TRACE_LEVEL.TRC_ENTER, "PacActiveX->OnStateChange");
      }
      else if (Job is GCSetGUIContainer)
      {
        GCSetGUIContainer getGUI = (GCSetGUIContainer)Job;
        // Subscribes once the first GUI container arrives, and repeated calls have no effect.
        this.TurnOnStateChange();

        ActiveXData data;

        lock (this)
        {
            // The indexer returns null for an unknown key, so a container for a control already
            // closed is dropped.
            data = (ActiveXData)this._OpenActiveXControls[getGUI.InvokeId];
            if (data != null)
            {
                data.GUIContainer = getGUI.GUIInformer;

                ICWGUILicense pIGUILicense = getGUI.GUIInformer as ICWGUILicense;
                if (pIGUILicense != null && this._DTMModule.LicenseStatus != null)
                {
                    // Activate a new license client session for the interactive GUI client.
                    this._DTMModule.LicenseStatus.GUILicense = pIGUILicense;
                    this._DTMModule.LicenseStatus.SetLicenseStatus();
                }

                // A new container missed earlier state changes, so it first gets the current
                // state, the lock appearance and the data set field.
                this.InformGUIContainerAboutDTMState(getGUI.GUIInformer, this._DTMModule.CurrentState);
                getGUI.GUIInformer.SetCustomLock(
                  this._colLockBgRed,
                  this._colLockBgGreen,
                  this._colLockBgBlue,
                  this._strLockImagePath,
                  this._bLockImageTransparent);

                FunctionEntry f = null;
                if ((f = this._DTMModule.Functions.GetFunctionEntry(data.FunctionId)) != null)
                {                  
                    if (f.DataSet == DATASET.Database)
                    {
                        getGUI.GUIInformer.SetStatusPart((int)FDT_STATUS_FIELD.FDT_ONLINE_OFFLINE_STATE, (int)FDT_STATUS_ICON.FDT_ONLINE_OFFLINE_OFFLINE, "Database");
                    }
                    else
                    {
                        getGUI.GUIInformer.SetStatusPart((int)FDT_STATUS_FIELD.FDT_ONLINE_OFFLINE_STATE, (int)FDT_STATUS_ICON.FDT_ONLINE_OFFLINE_ONLINE, "Device");
                    }
                }

                getGUI.GUIInformer.SetStatusPart(5, (int)FDT_STATUS_ICON.FDT_COM_OFFLINE, "|Direct mode");

                // While not connected, only online-only functions are locked. Later state changes
                // keep the lock in step.
                if (this._DTMModule.CurrentState != FDT_STATE.Connected)
                {
                    if (data.OnlineStatus == STATUS.Online)
                    {
                        data.GUIContainer.SetLock(true);
                    }
                }
            }
        }
      }
      else if (Job is PacJobUnlockDataset)
      {
        // Release may already have cleared _DTMModule when this job runs.
        if (this._DTMModule != null)
        {
          this._DTMModule.UnlockDataset();
        }
      }

      return true;
    }




    /// <summary>
    /// Bookkeeping for one open control. InvokeId comes from the container, and InstanceId is set
    /// only for controls requested through OpenActiveXRequest. Status and data set are fixed at
    /// creation.
    /// </summary>
    public class ActiveXData
    {
      private string _strInvokeId;

      private int _iFunctionId;

      private string _strInstanceId;

      private STATUS _OnlineStatus;

      private DATASET _DataSet;

      private CWBASEINTERFACESLib.ICWGUIInformer _GUIContainer;

      public string InvokeId
      {
        get { return this._strInvokeId; }
        set { this._strInvokeId = value; }
      }

      public int FunctionId
      {
        get { return this._iFunctionId; }
        set { this._iFunctionId = value; }
      }

      public string InstanceId
      {
        get { return this._strInstanceId; }
        set { this._strInstanceId = value; }
      }

      public STATUS OnlineStatus
      {
        get { return this._OnlineStatus; }
      }

      public DATASET DataSet
      {
        get { return this._DataSet; }
      }

      public CWBASEINTERFACESLib.ICWGUIInformer GUIContainer
      {
        get { return this._GUIContainer; }
        set { this._GUIContainer = value; }
      }

      public ActiveXData(string strInvokeId, string strInstanceId, int iFunctionId, STATUS enOnlineStatus, DATASET enDataSet)
      {
        this._strInvokeId = strInvokeId;
        this._strInstanceId = strInstanceId;
        this._iFunctionId = iFunctionId;
        this._OnlineStatus = enOnlineStatus;
        this._DataSet = enDataSet;
      }
    }
  }
}
