/*
 * Coordinates the asynchronous steps that turn audit trail entries into published events. Add
 * stores entries, and once the label module request has answered, a helper job per entry starts
 * SDK observers for its label, its menu label and, for variable events, its variable type.
 * Observer callbacks write labels and from/to values into the entry, and enum types trigger a
 * further job that translates values through the label module's enum list. Each callback detaches
 * itself after the update it uses, and completion jobs publish finished entries in the order they
 * were added.
 */
using System;
using System.Collections;
using SDKTYPELIBLib;
using CyleNor;
using ZenbeFen.Tracer;
using ZenbeFen.JobManager;

namespace SydaTec.DDSDK1Manager
{
  
  /// <summary>
  /// It is designed for translating generated labels and setting the from and to values for AuditTrail.
  /// </summary>
  internal class SDKAuditTrailEventHelper : ISDKLabelModuleCB
  {
    //------------------------------------------------------------------------
    // Members------------------------------------------------------------------
    private ISDKManager _SDKManager;
    private CWBaseDTM _DTMModule;
    /// <summary>
    /// Entries waiting to be published, in Add order; only the head entry is ever checked or
    /// removed.
    /// </summary>
    private ArrayList _alAuditTrailDatas;
    /// <summary>
    /// Callbacks still observing, kept so that Release can detach any that have not yet answered.
    /// </summary>
    private ArrayList _alCallbackDatas;
    private ISDKLabelModule _LabelModule;
    private int _iLabelModuleHandle;
    /// <summary>
    /// Guards _bLabelModuleResponse so that each added entry gets its helper job either from Add or
    /// from LabelModuleResponse. It also serves as the fallback lock once a list has been set to
    /// null.
    /// </summary>
    private object _oSyncLabelModuleResponse;
    private bool _bLabelModuleResponse;

    //------------------------------------------------------------------------
    // Properties--------------------------------------------------------------
    private ISDKManager SDKManager
    {
      get { return _SDKManager; }
    }
    internal CWBaseDTM DTMModule
    {
      get { return _DTMModule; }
    }
    private ISDKLabelModule LabelModule
    {
      get { return _LabelModule; }
    }

    //------------------------------------------------------------------------
    // Methods------------------------------------------------------------------
    internal SDKAuditTrailEventHelper(ISDKManager sdkManager,
      CWBaseDTM dtmModule)
    {
      _SDKManager = sdkManager;
      _DTMModule = dtmModule;
      _alAuditTrailDatas = new ArrayList();
      _alCallbackDatas = new ArrayList();
      _LabelModule = null;
      _iLabelModuleHandle = -1;
      _bLabelModuleResponse = false;
      _oSyncLabelModuleResponse = new object();
    }

    /// <summary>
    /// Starts the asynchronous label module request; LabelModuleAsyncStatus calls
    /// LabelModuleResponse when it ends, and until then Add only stores entries.
    /// </summary>
    internal void OnInitialized()
    {
      _SDKManager.RequestModule("LabelModule",
        new LabelModuleAsyncStatus(this));
    }

    internal void Release()
    {
      // Locks the list's SyncRoot, or the response lock once the list is null, so the same pattern
      // works before and after Release.
      lock (_alCallbackDatas?.SyncRoot ?? _oSyncLabelModuleResponse)
      {
        if (_alCallbackDatas != null)
        {
          foreach (Object item in _alCallbackDatas)
          {
            if (item is CallbackData)
            {
              ((CallbackData)item).Release();
            }
          }
          _alCallbackDatas.Clear();
          _alCallbackDatas = null;
        }
      }
      // After both lists are set to null, Add no longer stores entries and the queue methods see
      // nothing to return.
      lock (_alAuditTrailDatas?.SyncRoot ?? _oSyncLabelModuleResponse)
      {
        if (_alAuditTrailDatas != null)
        {
          _alAuditTrailDatas.Clear();
          _alAuditTrailDatas = null;
        }
        ReleaseLabelModule();
      }
    }

    /// <summary>
    /// Stores the entry and then, if the label module has already answered, queues its helper job.
    /// Both steps run under _oSyncLabelModuleResponse, so an entry added during LabelModuleResponse
    /// is either already listed when that method loops or sees the flag already set.
    /// </summary>
    internal void Add(SDKAuditTrailData data)
    {
      lock (_oSyncLabelModuleResponse)
      {
        lock (_alAuditTrailDatas?.SyncRoot ?? _oSyncLabelModuleResponse)
        {
          if (_alAuditTrailDatas != null)
          {
            _alAuditTrailDatas.Add(data);
            // Assigning Parent queues a completion job at once if the entry is already complete,
            // for example one built with empty keys and no from/to values.
            data.Parent = this;
          }
        }
        if (_bLabelModuleResponse)
        {
          _DTMModule.JobManager.QueueJob(
            new SDKJobAuditTrailHelper(0, data,
              new ZenbeFen.JobManager.delAsyncJobExecute(ExecuteJob)));
        }
      }
    }

    /// <summary>
    /// Looks only at the head entry, so a complete entry behind an incomplete one is not reported;
    /// an empty or released list gives false.
    /// </summary>
    private bool IsFirstComplete()
    {
      bool bIsComplete = false;
      lock (_alAuditTrailDatas?.SyncRoot ?? _oSyncLabelModuleResponse)
      {
        if (_alAuditTrailDatas != null && _alAuditTrailDatas.Count > 0)
        {
          bIsComplete = ((SDKAuditTrailData)_alAuditTrailDatas[0]).IsComplete;
        }
      }
      return bIsComplete;
    }

    private SDKAuditTrailData DequeueData()
    {
      lock (_alAuditTrailDatas?.SyncRoot ?? _oSyncLabelModuleResponse)
      {
        SDKAuditTrailData data = null;
        if (_alAuditTrailDatas != null && _alAuditTrailDatas.Count > 0)
        {
          data = (SDKAuditTrailData)_alAuditTrailDatas[0];
          _alAuditTrailDatas.Remove(data);
        }
        return data;
      }
    }

    /// <summary>
    /// Single callback for the three job kinds queued by this helper and its entries; it returns
    /// true only when the job is one of those kinds.
    /// </summary>
    internal bool ExecuteJob(clsAsyncJob job, bool state)
    {
      bool bExecutedJob = false;
      if (job is SDKJobAuditTrailHelper)
      {
        SDKJobAuditTrailHelper newJob = (SDKJobAuditTrailHelper)job;

        bExecutedJob = true;
        // For an empty key the entry has already set its label flag, so no label observer is
        // started.
        if (newJob.Data.Key != string.Empty)
        {
          StartLabelObservation(newJob);

          if (newJob.Data.IsVariableEvent)
          {
            StartTypeObservation(newJob);
          }
        }
        if (newJob.Data.MenuKey != string.Empty)
        {
          StartMenuLabelObservation(newJob);
        }
      }
      if (job is SDKJobAuditTrailEnum)
      {
        SDKJobAuditTrailEnum newJob = (SDKJobAuditTrailEnum)job;
        bExecutedJob = true;
        // Without a label module, because the request failed, was canceled or the module was
        // released, the raw from/to values are used unchanged. Assigning them still sets their
        // flags, so the entry can complete.
        if (_LabelModule != null)
        {
          CallbackData tempData;
          tempData = new LabelCallbackData(this, newJob.Data.Key,
            newJob.IsBitEnum, newJob.Data);
          _alCallbackDatas.Add(tempData);
          tempData.Initialized();
        }
        else
        {
          newJob.Data.SetToValue = newJob.Data.ToValue;
          newJob.Data.SetFromValue = newJob.Data.FromValue;
        }
      }
      if (job is SDKJobAuditTrailComplete)
      {
        bExecutedJob = true;
        FireAllComplete();
      }
      return bExecutedJob;
    }

    private void StartLabelObservation(SDKJobAuditTrailHelper job)
    {
      SDKCallbackData TmpData;
      TmpData = new SDKCallbackData(this,
        enumSDKStdAttributeObserver.ATO_CURRENT_LANGUAGE_DATA,
        job.Data, job.Data.Key, UpdateType.MainLabel);
      _alCallbackDatas.Add(TmpData);
      TmpData.Initialized();
    }

    private void StartTypeObservation(SDKJobAuditTrailHelper job)
    {
      SDKCallbackData TmpData;
      TmpData = new SDKCallbackData(this,
        enumSDKStdAttributeObserver.ATO_MAX_VALUE, job.Data, job.Data.Key,
        UpdateType.VariableType);
      _alCallbackDatas.Add(TmpData);
      TmpData.Initialized();
    }

    private void StartMenuLabelObservation(SDKJobAuditTrailHelper job)
    {
      SDKCallbackData TmpData;
      TmpData = new SDKCallbackData(this,
        enumSDKStdAttributeObserver.ATO_CURRENT_LANGUAGE_DATA,
        job.Data, job.Data.MenuKey, UpdateType.MenuLabel);
      _alCallbackDatas.Add(TmpData);
      TmpData.Initialized();
    }

    private void StopObservation(Object pCBData)
    {
      lock (_alCallbackDatas?.SyncRoot ?? _oSyncLabelModuleResponse)
      {
        _alCallbackDatas?.Remove(pCBData);
      }
      if (pCBData is CallbackData)
      {
        ((CallbackData)pCBData).Release();
      }
    }
    
    /// <summary>
    /// Publishes entries strictly in Add order. With [A incomplete, B complete] nothing is
    /// published; once A completes, its job publishes A and then B. An entry that is both a
    /// variable and a function event is reported through both calls.
    /// </summary>
    private void FireAllComplete()
    {
      while (IsFirstComplete() == true)
      {
        SDKAuditTrailData data = DequeueData();

        if (data.IsVariableEvent)
        {
          _DTMModule.AuditTrail.AuditTrailVariableEvent(data);
        }
        if (data.IsFunctionEvent)
        {
          _DTMModule.AuditTrail.AuditTrailFunctionEvent(data);
        }
      }
    }

    /// <summary>
    /// Runs when the request reaches a final status. On OK or SEMI_OK with a module, it stores and
    /// attaches to that module. On error or cancel the module stays null, and enum values later
    /// fall back to their raw text. In every case the flag is set and each entry stored so far gets
    /// its helper job.
    /// </summary>
    private void LabelModuleResponse(LabelModuleAsyncStatus asyncStat)
    {
      if (asyncStat.Status == enumSDKAsyncStatus.SDK_ASYNC_OK ||
        asyncStat.Status == enumSDKAsyncStatus.SDK_ASYNC_SEMI_OK)
      {
        if (asyncStat.LabelModule != null)
        {
          _LabelModule = asyncStat.LabelModule;
          _iLabelModuleHandle = _LabelModule.Attach(this,
            "AuditTrailModule");
        }
      }
      lock (_oSyncLabelModuleResponse)
      {
        _bLabelModuleResponse = true;
        foreach (SDKAuditTrailData data in _alAuditTrailDatas)
        {
          _DTMModule.JobManager.QueueJob(
            new SDKJobAuditTrailHelper(0, data,
              new ZenbeFen.JobManager.delAsyncJobExecute(ExecuteJob)));
        }
      }
    }
    /// <summary>
    /// Detaches from the label module under the response lock; it does nothing when no module is
    /// attached.
    /// </summary>
    public void ReleaseLabelModule()
    {
      lock (_oSyncLabelModuleResponse)
      {
        if (_LabelModule != null)
        {
          _LabelModule.Detach(_iLabelModuleHandle);
          _LabelModule = null;
          _iLabelModuleHandle = -1;
        }
      }
    }

    void ISDKLabelModuleCB.Update(int hHandle, string bstrCurrentLabel)
    {
      // Do nothing. (Different implementation in LabelCallbackData-class)
    }

    //------------------------------------------------------------------------
    // nested classes
    private class LabelModuleAsyncStatus : ISDKAsyncStatus
    {
      private object _oResult;
      private string _strErrorInformation;
      private enumSDKAsyncStatus _enStatus;

      private SDKAuditTrailEventHelper _oParent;
      private object _oWorkerData;
      private object _oOwnerData;

      /// <summary>
      /// The request result cast to the label module interface, or null when the result is anything
      /// else.
      /// </summary>
      internal ISDKLabelModule LabelModule
      {
        get
        {
          ISDKLabelModule module = null;
          if (_oResult is ISDKLabelModule)
          { module = (ISDKLabelModule)_oResult; }
          return module;
        }
      }

      public object WorkerData
      {
        set
        { _oWorkerData = value; }
        get
        { return _oWorkerData; }
      }

      public object Result
      {
        set
        { _oResult = value; }
        get
        { return _oResult; }
      }

      public object OwnerData
      {
        set
        { _oOwnerData = value; }
        get
        { return _oOwnerData; }
      }

      public string ErrorInformation
      {
        set
        { _strErrorInformation = value; }
        get
        { return _strErrorInformation; }
      }
      public enumSDKAsyncStatus Status
      {
        set
        {
          _enStatus = value;
          // Only the four final statuses report back to the parent; any other status value is just
          // stored.
          switch (_enStatus)
          {
            case enumSDKAsyncStatus.SDK_ASYNC_ERROR:
            case enumSDKAsyncStatus.SDK_ASYNC_CANCELED:
            case enumSDKAsyncStatus.SDK_ASYNC_OK:
            case enumSDKAsyncStatus.SDK_ASYNC_SEMI_OK:
              {
                _oParent.LabelModuleResponse(this);
              }
              break;
            default:
              break;
          }
        }
        get
        { return _enStatus; }
      }

      public LabelModuleAsyncStatus(SDKAuditTrailEventHelper Parent)
      {
        _oParent = Parent;
      }

    }

    /// <summary>
    /// Common base so that Release and StopObservation can end either kind of callback. Initialized
    /// starts the observation, and Release ends it and drops the links to the entry and the helper.
    /// </summary>
    private abstract class CallbackData
    {
      protected SDKAuditTrailEventHelper _pParent;
      protected SDKAuditTrailData _pData;

      internal abstract void Release();
      internal abstract void Initialized();
    }

    /// <summary>
    /// Watches one standard attribute of the object named by a key and writes the update it uses
    /// into the entry.
    /// </summary>
    private class SDKCallbackData : CallbackData, ISDKObserverCallback
    {
      //--------------------------------------------------------------------
      //Members------------------------------------------------------------
      private ISDKManager _SDKManager;
      private ISDKObserver _Observer;
      private int _iObserverHandle;
      private enumSDKStdAttributeObserver _eObserverType;
      private string _strKey;
      /// <summary>
      /// Label updates are ignored while this is 0, so the first label update after attaching is
      /// skipped and the second is used.
      /// </summary>
      private uint _uiUpdateCounter;
      private UpdateType _enUpdateType;

      //--------------------------------------------------------------------
      //Methods (private / protected)---------------------------------------
      internal SDKCallbackData(SDKAuditTrailEventHelper pParent,
        enumSDKStdAttributeObserver observerType,
        SDKAuditTrailData data, string strKey, UpdateType enUpdateType)
      {
        _pParent = pParent;
        _SDKManager = pParent.SDKManager;
        _eObserverType = observerType;
        _pData = data;
        _strKey = strKey;
        _uiUpdateCounter = 0;
        _Observer = null;
        _iObserverHandle = -1;
        _enUpdateType = enUpdateType;
      }

      //--------------------------------------------------------------------
      //Methods (public)----------------------------------------------------
      internal override void Initialized()
      {
        // Looks the object up in the online perspective. If no object observer or attribute
        // observer is available, it feeds a result through Update directly instead of waiting for
        // callbacks.
        ISDKDDObjectID objectID;
        objectID = _SDKManager.GetObjectID(
          enumSDKAccessType.perspOnline, _strKey);
        ISDKObjectObserver objectObserver;
        objectObserver = _SDKManager.GetObjectObserver(objectID);
        _Observer = objectObserver?.GetStdAttributeObserver(_eObserverType);
        if (_Observer != null)
        {
          // The update type is passed as the attach value, and Update casts its hObserver argument
          // back to UpdateType to choose its branch.
          _iObserverHandle = _Observer.Attach((int)_enUpdateType, this);
          _Observer.Enable(_iObserverHandle);
        }
        else
        {
          switch (_enUpdateType)
          {
            case UpdateType.MainLabel:
            case UpdateType.MenuLabel:
              _uiUpdateCounter++; // no observer whose first update to skip
              // The key itself is passed as the label, so the entry's display keeps the key text.
              Update((int)_enUpdateType, _strKey);
              break;
            case UpdateType.VariableType:
              Update((int)UpdateType.ToValue, _pData.ToValue);
              Update((int)UpdateType.FromValue, _pData?.FromValue);
              break;
            case UpdateType.ToValue:
              Update((int)UpdateType.ToValue, _pData.ToValue);
              break;
            case UpdateType.FromValue:
              Update((int)UpdateType.FromValue, _pData.FromValue);
              break;
          }
        }
      }

      /// <summary>
      /// Setting _pData and _pParent to null turns any update that still arrives into a no-op
      /// through the guard in Update.
      /// </summary>
      internal override void Release()
      {
        _Observer?.Disable(_iObserverHandle);
        _Observer?.Detach(_iObserverHandle);
        _pData = null;
        _pParent = null;
      }

      /// <summary>
      /// Every branch except a skipped first label update ends with StopObservation, so each
      /// callback handles one value and then detaches itself.
      /// </summary>
      public void Update(int hObserver, Object varNewValue)
      {
        if (_pData != null && _pParent != null)
        {
          switch ((UpdateType)hObserver)
          {
            case UpdateType.MainLabel:
              if (_uiUpdateCounter > 0)
              {
                if (varNewValue is string)
                {
                  _pData.Label = ((string)varNewValue);
                }
                else
                {
                  // A label that is not a string falls back to the key, so the label flag is still
                  // set.
                  _pData.Label = _pData.Key;
                }
                _pParent.StopObservation(this);
              }
              else
              {
                _uiUpdateCounter++;
              }
              break;
            case UpdateType.MenuLabel:
              if (_uiUpdateCounter > 0)
              {
                if (varNewValue is string)
                {
                  _pData.MenuLabel = ((string)varNewValue);
                }
                else
                {
                  _pData.MenuLabel = _pData.MenuKey;
                }
                _pParent.StopObservation(this);
              }
              else
              {
                _uiUpdateCounter++;
              }
              break;
            case UpdateType.ToValue:
              {
                _pParent.StopObservation(this);
              }
              break;
            case UpdateType.FromValue:
              {
                _pParent.StopObservation(this);
              }
              break;
            case UpdateType.VariableType:
              {
                if (varNewValue is enumSDKVariableType)
                {
                  HandleSDKType((enumSDKVariableType)varNewValue);
                }
                _pParent.StopObservation(this);
              }
              break;
          }
        }
      }

      /// <summary>
      /// Plain enum types are translated as bit enums and octet enums as single-value enums. Any
      /// other type keeps the raw values, and their setters complete the from/to flags.
      /// </summary>
      private void HandleSDKType(enumSDKVariableType eSDKVarType)
      {
        switch (eSDKVarType)
        {
          case enumSDKVariableType.SDK_T_ENUM_8:
          case enumSDKVariableType.SDK_T_ENUM_16:
          case enumSDKVariableType.SDK_T_ENUM_32:
          case enumSDKVariableType.SDK_T_ENUM_64:
            StartEnumLabelJob(true);
            break;
          case enumSDKVariableType.SDK_T_OCTET_ENUM_8:
          case enumSDKVariableType.SDK_T_OCTET_ENUM_16:
          case enumSDKVariableType.SDK_T_OCTET_ENUM_32:
          case enumSDKVariableType.SDK_T_OCTET_ENUM_64:
            StartEnumLabelJob(false);
            break;
          default:
            _pData.SetFromValue = _pData.FromValue;
            _pData.SetToValue = _pData.ToValue;
            break;
        }
      }

      /// <summary>
      /// The translation is queued as a job rather than run inside this callback; ExecuteJob then
      /// creates the LabelCallbackData.
      /// </summary>
      private void StartEnumLabelJob(bool bIsBitEnum)
      {
        _pParent.DTMModule.JobManager.QueueJob(
          new SDKJobAuditTrailEnum(0, _pData, bIsBitEnum,
            new ZenbeFen.JobManager.delAsyncJobExecute(
              _pParent.ExecuteJob)));
      }
    }

    /// <summary>
    /// Asks the label module for the enum list of one key and uses it to replace the entry's raw
    /// from/to values with labels.
    /// </summary>
    private class LabelCallbackData : CallbackData, ISDKLabelModuleCB
    {
      //--------------------------------------------------------------------
      //Members------------------------------------------------------------
      private int _iObserverHandle;
      private bool _bIsBitEnum;
      private ISDKLabelModule _pLabelModule;
      private string _strKey;
      private int _iLabelModuleHandle;

      //--------------------------------------------------------------------
      //Methods (private / protected)---------------------------------------
      internal LabelCallbackData(SDKAuditTrailEventHelper pParent,
        string strKey, bool bIsBitEnum, SDKAuditTrailData pData)
      {
        _pLabelModule = pParent.LabelModule;
        _strKey = strKey;
        _bIsBitEnum = bIsBitEnum;
        _pData = pData;
        _pParent = pParent;
        _iObserverHandle = -1;
        _iLabelModuleHandle = -1;
      }

      //--------------------------------------------------------------------
      //Methods (public)----------------------------------------------------
      internal override void Initialized()
      {
        // Attaches its own handle to the label module and starts an enum list observation in the
        // config perspective; the list text arrives later through Update.
        _iLabelModuleHandle = _pLabelModule.Attach(this,
          "AuditTrailModule - LabelCallbackData");
        _pLabelModule.StartEnumListObservation(
          _iLabelModuleHandle,
          enumSDKAccessType.perspConfig, _strKey, "", "", 0,
          out _iObserverHandle);
      }

      internal override void Release()
      {
        if (_pLabelModule != null)
        {
          _pLabelModule.StopObservation(_iObserverHandle);
          _pLabelModule.Detach(_iLabelModuleHandle);
        }
        _pLabelModule = null;
        _pData = null;
        _pParent = null;

      }
      /// <summary>
      /// Unlike Release, this keeps the entry and helper links, so a later Update still runs its
      /// translation.
      /// </summary>
      public void ReleaseLabelModule()
      {
        if (_pLabelModule != null)
        {
          _pLabelModule.StopObservation(_iObserverHandle);
          _pLabelModule.Detach(_iLabelModuleHandle);
        }
        _pLabelModule = null;
      }

      /// <summary>
      /// The whole label list arrives in one call, so the observation is stopped after this single
      /// update.
      /// </summary>
      public void Update(int hHandle, string bstrCurrentLabel)
      {
        if (_pData != null && _pParent != null)
        {
          if (_bIsBitEnum)
          {
            HandleBitEnumUpdate(_pData, bstrCurrentLabel);
          }
          else
          {
            HandleEnumUpdate(_pData, bstrCurrentLabel);
          }

          _pParent.StopObservation(this);
        }
      }

      /// <summary>
      /// Each set bit of the value is looked up by its decimal value, and matching labels are
      /// joined with '|'. For example, ToValue "5" with labels {"1": "A", "4": "C"} gives "A|C".
      /// When no bit has a label, the raw value is kept. An empty value counts as 0; any other text
      /// must be a decimal integer for Convert.ToInt32.
      /// </summary>
      private void HandleBitEnumUpdate(SDKAuditTrailData data, string strToParse)
      {
        Hashtable htEnumValues;
        ParseInitString(strToParse, out htEnumValues);
        string strLabels = string.Empty;

        int iTo = ((data.ToValue != string.Empty) ? Convert.ToInt32(data.ToValue) : 0);
        // The i != 0 test ends the loop once shifting moves the single bit out of the int.
        for (int i = 1; i <= iTo && i != 0; i <<= 1)
        {
          if ((i & iTo) != 0 &&
            htEnumValues.Contains(i.ToString()) == true)
          {
            if (strLabels != string.Empty)
            {
              strLabels += "|";
            }
            strLabels += (string)htEnumValues[i.ToString()];
          }
        }
        if (strLabels != string.Empty)
        {
          data.SetToValue = strLabels;
        }
        else
        {
          data.SetToValue = data.ToValue;
        }

        strLabels = string.Empty;
        int iFrom = (data.FromValue != string.Empty) ? 
          Convert.ToInt32(data.FromValue) : 0;
        for (int i = 1; i <= iFrom && i != 0; i <<= 1)
        {
          if ((i & iFrom) != 0 &&
            htEnumValues.Contains(i.ToString()) == true)
          {
            if (strLabels != string.Empty)
            {
              strLabels += "|";
            }
            strLabels += (string)htEnumValues[i.ToString()];
          }
        }
        if (strLabels != string.Empty)
        {
          data.SetFromValue = strLabels;
        }
        else
        {
          data.SetFromValue = data.FromValue;
        }
      }

      /// <summary>
      /// The whole value is looked up as one key, which GetInitParameter upper-cases; a value
      /// without an entry is kept as it is.
      /// </summary>
      private void HandleEnumUpdate(SDKAuditTrailData data, string strToParse)
      {
        string strTo = GetInitParameter(data.ToValue, strToParse);
        string strFrom = GetInitParameter(data.FromValue, strToParse);
        if (strTo != null)
        {
          data.SetToValue = strTo;
        }
        else
        {
          data.SetToValue = data.ToValue;
        }
        if (strFrom != null)
        {
          data.SetFromValue = strFrom;
        }
        else
        {
          data.SetFromValue = data.FromValue;
        }
      }
       
      public string GetInitParameter(string strParameter, string strParseString)
      {
        string strReturn = null;
        Hashtable htValues = new Hashtable();
        ParseInitString(strParseString, out htValues);

        strParameter = strParameter.ToUpper();
        if (htValues.Contains(strParameter))
        {
          strReturn = (string)htValues[strParameter];
        }
        return strReturn;
      }

      public void ParseInitString(string strParse, out Hashtable enumItems)
      {
        ArrayList arItems = null;
        ParseInitString(strParse, out enumItems, ref arItems);
      }

      /// <summary>
      /// Parses text of the form KEY=value|KEY=value into a table keyed by the upper-cased key,
      /// where '||' stands for a literal '|'. For example, "A=x||y|B=z" gives A → "x|y" and B →
      /// "z". Parsing stops at the first part with no '=' after its first character. Any exception,
      /// such as a duplicate key in Hashtable.Add, is traced and leaves the entries added so far.
      /// </summary>
      public void ParseInitString(string strParse, out Hashtable enumItems,
        ref ArrayList arItems)
      {
        enumItems = null;

        try
        {
          enumItems = new Hashtable();

          do
          {
            int iIndex = strParse.IndexOf('=');

            if (iIndex > 0)
            {

              string sKey = strParse.Substring(0, iIndex);
              string sValue;

              // Find value end
              bool bBreak = false;
              int iIdx2, iIdx3;
              iIdx2 = iIndex;
              do
              {
                // Find next '|'-character.
                iIdx3 = strParse.IndexOf('|', iIdx2);

                // A '|' followed by another '|' is escaped: one is removed, and the search resumes
                // after the one that is kept.
                if (strParse.Length >= (iIdx3 + 2) && strParse[iIdx3 + 1] == '|')
                {
                  // Double '|'-character found, i.e. only one '|' shall be
                  // added to the string.
                  // Remove one '|'-character and loop again to find the next,
                  // real, '|'-character.
                  strParse = strParse.Remove(iIdx3 + 1, 1);
                  iIdx2 = iIdx3 + 1;
                }
                else
                {
                  bBreak = true;
                }
              }
              while (!bBreak);

              // With no further '|', the rest of the text is the last value.
              if (iIdx3 > 0)
              {
                sValue = strParse.Substring(iIndex + 1, iIdx3 - iIndex - 1);
                strParse = strParse.Substring(iIdx3 + 1);
              }
              else
              {
                sValue = strParse.Substring(iIndex + 1);
                strParse = "";
              }

              sKey = sKey.ToUpper();
              enumItems.Add(sKey, sValue);
              if (arItems != null)
              {
                // arItems, when given, records the keys in the order they appear, which the table
                // does not keep.
                arItems.Add(sKey);
              }
            }
            else
            {
              strParse = "";
            }
          }
          while (strParse.Length > 0);
        }
        catch (Exception _exc)
        {
          _pParent.DTMModule.Tracer.Exception(TRACE_MODULE.mod_AP_SDK, _exc);
        }
      }
    }

    /// <summary>
    /// These values double as the attach value given to the SDK observers and are cast back in
    /// SDKCallbackData.Update.
    /// </summary>
    internal enum UpdateType
    {
      MainLabel = 0,
      MenuLabel = 1,
      VariableType = 2,
      ToValue = 3,
      FromValue = 4,
    }
  }
}
