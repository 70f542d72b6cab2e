/*
 * Runs two device methods, a persistent-data upload and a persistent-data download, as a state
 * machine driven by ExecuteState, using HTTP GET and multipart POST requests against URIs stored
 * in offline database attributes. StartMethodExecution picks the first state, and RunNewState
 * checks each step through ChangeState and runs it at once. Chains of states therefore execute
 * synchronously until a polling state arms a periodic System.Threading.Timer, whose ticks call
 * ExecuteState again on a pool thread. Upload and download paths end through FinishUpDownLoad,
 * which waits for the device to report idle, writes the final status attribute and moves to Final.
 * Final invokes the stored callback and returns the machine to idle. Initalize must run before any
 * method starts, because every step reads through the database object it stores.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using SDKTYPELIBLib;


namespace DeviceDriver
{
    public class CMethod
    {
        /// <summary>
        /// Period of the progress timer, in milliseconds; the timer advances the download progress
        /// range while the blocking POST runs.
        /// </summary>
        const int _ProgressTimerInterval = 1000;
        /// <summary>
        /// Polls allowed in GetDeviceIdle; with the 2000 ms idle check interval this waits about a
        /// minute before finishing anyway.
        /// </summary>
        const int _DeviceGetsIdleRetries = 30;

        //being optimistic, we give the device a small timeframe for an idle transition
        const int _DownloadDoneCheckRetries = 200;      
        /// <summary>
        /// Set by DeviceIsOffline and by a finished download. Polling states and the HTTP retry
        /// loop check it to stop early, and Final clears it for the next run.
        /// </summary>
        bool _DeviceDisconnected = false;
        /// <summary>
        /// Result of the multipart POST, kept across timer ticks so ProcessDownload can choose the
        /// final message after the device has been polled.
        /// </summary>
        bool _downloadSucceeded = true;
        string _downloadErrorMessage = string.Empty;

        /// <summary>
        /// Status that GetDeviceIdle writes into the up/download status attribute once waiting
        /// ends; the value empty means nothing is written.
        /// </summary>
        enumTLO _finalUpDownloadStatus = enumTLO.empty;

        /// <summary>
        /// States of one method run; ChangeState lists which transitions are legal and turns any
        /// other request into Final.
        /// </summary>
        enum MethodState
        {
            enMsIdle,
            UploadStart, UploadReady, UploadData,
            DownloadStart, ProcessDownload,
            GetDeviceIdle,
            Final,
        }

        CDataBase _db = null;
        CProgress _progress = null;
        MethodState _enState = MethodState.enMsIdle;
        /// <summary>
        /// Held as object because it stores either a method-execution callback or a set-value
        /// callback; Final tests the type to decide how to call it.
        /// </summary>
        object _CallBackOnFin = null;
        CAttr _Attr = null;
        /// <summary>
        /// Reported to a method-execution callback in Final; it is set to InProcess on start and
        /// overwritten on the early exits in StartMethodExecution.
        /// </summary>
        Types.eMethodExecStatus _eMethodExecStatus = Types.eMethodExecStatus.Completed;
        /// <summary>
        /// Written by OnTransaction from the transaction flags; true when the validation flag is
        /// absent.
        /// </summary>
        bool _bComSuccess = false;
        /// <summary>
        /// Last response code of the transacted attribute, read by ComErrorText; 0 when no
        /// attribute could be found.
        /// </summary>
        byte _byResponseCode = 0;
        object _oDeviceValue = null;

        /// <summary>
        /// Response codes for command 41, filled by the constructor; each code maps to an action
        /// and a text.
        /// </summary>
        public readonly CResponseCode[] _cCmd41RspCodes = null;

        const int _UpperProgressLimitPercent = 100;

 
        /// <summary>
        /// Upper bound of one Read in LoadDataFromDevice, so the progress value is updated at least
        /// every 1024 bytes.
        /// </summary>
        const int _HttpGetByteLoadChunkSize = 1024;
        /// <summary>
        /// HTTP GET attempts per request in GetHttpStream, each made with the 5000 ms read/write
        /// timeout of the next constant.
        /// </summary>
        const int _HttpGetRetries = 5;
        const int _HttpGetTimeout = 5000;
        /// <summary>
        /// Divisor applied to the download payload size for the progress range; a 50000-byte
        /// payload gives 10.
        /// </summary>
        const int _CDIBytesPerSecond = 5000;
        /// <summary>
        /// upload/download URI verification (/wait)
        /// </summary>
        const int _UploadBuildTimerInterval = 2000;
        /// <summary>
        /// idle state  of device
        /// </summary>
        const int _CheckDeviceIdleTimerInterval = 2000;

        /// <summary>
        /// Periodic timer that steps the download progress while DownloadData blocks; it is created
        /// and stopped inside DownloadStart.
        /// </summary>
        Timer _progressTimer = null;
        /// <summary>
        /// Shared periodic timer for every polling state, not only the upload build.
        /// StartExecuteStateTimer replaces it and StopExecuteStateTimer disarms it.
        /// </summary>
        Timer _UploadBuildTimer = null;
        /// <summary>
        /// Counts UploadReady polls against the limit of 60 in _UploadBuildProgress, giving about
        /// 120 seconds at the 2000 ms interval.
        /// </summary>
        int _uploadWaitRetries = 0;
        int _waitDeviceGetsIdleRetries = 0;
        /// <summary>
        /// Counts down from 200 in ProcessDownload; at 2000 ms per poll this allows about 400
        /// seconds.
        /// </summary>
        int _downloadDoneCheckRetries = 0;
        /// <summary>
        /// Used as the poll limit for UploadReady, not as a progress value.
        /// </summary>
        const int _UploadBuildProgress = 60;
        const string _UploadStatusUri = "status_download.xml";
        const string _DeviceStatusUri = "status.xml";
        /// <summary>
        /// Matches a Status element whose code attribute is "1", tolerating whitespace; UploadReady
        /// and IsDeviceDownloadDone treat a match as ready or done.
        /// </summary>
        const string _DeviceCodeReady = "<\\s*Status\\s*code\\s*=\\s*\"1\"";
        /// <summary>
        /// Same pattern with code "0"; DeviceIsBusy and IsDeviceDownloadDone treat a match as idle.
        /// </summary>
        const string _DeviceCodeIdle = "<\\s*Status\\s*code\\s*=\\s*\"0\"";
        /// <summary>
        /// Captures the digits of the progress attribute of a DataExchangeStatus element as group
        /// 1; the capture moves the progress bar while the device works.
        /// </summary>
        const string _UploadPreparationProgressMatch = "<\\s*DataExchangeStatus.*? progress\\s*=\\s*\"\\s*(\\d+)\\s*\"";
        /// <summary>
        /// Attribute ids of the two supported methods, resolved once in Initalize;
        /// StartMethodExecution compares the incoming attribute id with them.
        /// </summary>
        int _iAttrId_upload = 0;
        int _iAttrId_download = 0;

        public CMethod()
        {
            // Four entries: code 0 is success, and codes 6, 16 and 32 are errors.
            CResponseCode[] rspCodes = new CResponseCode[4];
            rspCodes[0] = new CResponseCode(0, CResponseCode.enResponseAction.Success, "No command-specific errors");
            rspCodes[1] = new CResponseCode(6, CResponseCode.enResponseAction.Error, "Device-specific command error");
            rspCodes[2] = new CResponseCode(16, CResponseCode.enResponseAction.Error, "Access restricted");
            rspCodes[3] = new CResponseCode(32, CResponseCode.enResponseAction.Error, "Busy (A DR could not be started)");
            _cCmd41RspCodes = rspCodes;
        }

        /// <summary>
        /// Initialization called, called on load of the driver
        /// </summary>
        /// <param name="db">Instance of the cDataBase class representing the DD module</param>
        public void Initalize(CDataBase db)
        {
            // CProgress and the attribute id lookups below both need the database, so it is stored
            // first.
            this._db = db;
            _progress = new CProgress(_db);
            // GetAttrId returns 0 when the named method attribute does not exist in the offline
            // data set.
            _iAttrId_upload = GetAttrId(CConsts.GetEnumDescription(enumTLO.method_persistent_data_upload), AttributeTypes.Execute);
            _iAttrId_download = GetAttrId(CConsts.GetEnumDescription(enumTLO.method_persistent_data_download), AttributeTypes.Execute);
        }
        public void DeviceIsOffline()
        {
            // Only raises the flag. Running polls notice it on their next tick, and GetHttpStream
            // stops before its next attempt.
            _DeviceDisconnected = true;
        }
        /// <summary>
        /// Execute one method. This method is called on running a method inside the FDT. Object dispatch is done depending on the ultimate tlo id.
        /// </summary>
        /// <param name="attr"> the TLO requried to identify (TLO_Id) and read/write (downcast) the attribute</param>
        /// <param name="callBack">required to notify the FDT after attribute changed (finished execute).</param>
        public void StartMethodExecution(CAttr attr, Types.tMethodExecCallBack callBack)
        {
            // A second start while any state other than idle is active is ignored, and its
            // callback is never called.
            if (_enState != MethodState.enMsIdle)
            {
                // no parallel execution
                return;
            }
            // Paired with MethodActivate(false) in Final.
            _db.MethodActivate(true);
            _eMethodExecStatus = Types.eMethodExecStatus.InProcess;
            _Attr = attr;
            _CallBackOnFin = callBack;
         
            // Dispatch by attribute id: the two persistent-data methods start their state chains,
            // and any other method only checks the lock status.
            if (attr.AttrId == _iAttrId_upload)
            {
                RunNewState(MethodState.UploadStart);
            }
            else if (attr.AttrId == _iAttrId_download)
            {
                RunNewState(MethodState.DownloadStart);
            }
            else
            {

                // Reads the online lock status; bit 0 set means locked, so status 0x03 is locked
                // and 0x02 is not.
                CAttrVarValue lockAttr = _db.GetAttrVarValue(Types.eOnOfflineIdx.Online, _db.GetTLOId(enumTLO.var_lock_status));
                byte status = ((Types.IAttrValueBitEnum1)lockAttr).GetValue();
                bool bIsLocked = (status & 0x01) != 0;

                if (bIsLocked)
                {
                    _eMethodExecStatus = Types.eMethodExecStatus.Completed;
                    // FinishUpDownLoad requests GetDeviceIdle, which ChangeState refuses from the
                    // idle state and replaces with Final. The user therefore sees the message and
                    // the callback is called at once with Completed.
                    FinishUpDownLoad(enumTLO.empty, "Device is locked. Method execution not possible at the moment.");
                    return;
                }
                else
                {
                    // An unlocked device still cannot run any other method, so Final reports
                    // Failed straight away.
                    _eMethodExecStatus = Types.eMethodExecStatus.Failed;
                    RunNewState(MethodState.Final);
                }
            }
        }
        /// <summary>
        /// Execute one setvalue. This method is called on running a setvalue inside the FDT. Object dispatch is done depending on the ultimate tlo id.
        /// </summary>
        /// <param name="attr"> the TLO requried to identify (TLO_Id) and read/write (downcast) the attribute</param>
        /// <param name="callBack">required to notify the FDT after attribute changed (finished execute).</param>
        public bool StartValueExecution(CAttr attr, Types.tSetValueCallBack callBack, object oNewValue)
        {
            MethodState stMethodState = MethodState.enMsIdle;
            bool bSuccess = true;

            bSuccess = false;

            if (bSuccess && _enState == MethodState.enMsIdle)
            {
                _db.MethodActivate(true);
                _eMethodExecStatus = Types.eMethodExecStatus.InProcess;
                _Attr = attr;
                _CallBackOnFin = callBack;
                _oDeviceValue = oNewValue;
                RunNewState(stMethodState);
            }
            return bSuccess;
        }


        string _sLangId = "en";
        /// <summary>
        /// The stored language id is passed to LangText whenever a message box is shown.
        /// </summary>
        public void SetLanguageId(string sLangId)
        {
            if (sLangId != _sLangId)
            {
                _sLangId = sLangId;
            }
        }

        /// <summary>
        /// ChangeState may substitute Final for an illegal target, so ExecuteState runs whatever
        /// state ChangeState accepted.
        /// </summary>
        void RunNewState(MethodState newState)
        {
            ChangeState(newState);
            ExecuteState();
        }
        /// <summary>
        /// Runs the current state's step. It is entered from RunNewState, from OnTransaction and
        /// from timer ticks, so one call may cascade through several states before returning.
        /// </summary>
        private void ExecuteState()
        {
            switch (_enState)
            {
                case MethodState.UploadStart:
                    {
                        // The upload is marked as started before any check, so each failure below
                        // is recorded as a change from started to failed.
                        SetUpDownloadStatus(enumTLO.en_up_down_load_status_up_load_started);
                        string uri = ((CAttrVarValueAsciiString)_db.GetAttrVarValue(Types.eOnOfflineIdx.Offline, _db.GetTLOId(enumTLO.var_upload_uri))).GetValueString();
                        // An empty upload URI ends the upload with the unsupported-firmware
                        // message; the message carries English text and "|de|"-marked German text
                        // for LangText.
                        if (uri == null || uri == string.Empty)
                        {
                            FinishUpDownLoad(enumTLO.en_up_down_load_status_up_load_failed, "This functionality is not supported by the firmware version of the device.|de|Diese Funktionalität wird von der Firmware-Version des Geräts nicht unterstützt.");
                            break;
                        }
                        _progress.Start("Upload preparation");
                        // Range 0 to 100 in 100 steps; GetDeviceStatus later overwrites the
                        // position with the percentage the device reports.
                        _progress.RangeStart(0, _UpperProgressLimitPercent, _UpperProgressLimitPercent);
                        _uploadWaitRetries = 0;
                        // The device must report idle before preparation is triggered; a failed
                        // status request also counts as busy here.
                        if (DeviceIsBusy())
                        {
                            FinishUpDownLoad(enumTLO.en_up_down_load_status_up_load_failed, "Device is busy. Please try again later.");
                            break;
                        }
                        // Returns null on success or the HTTP error text, which is appended to the
                        // failure message.
                        string msg = TriggerUploadPreparation();
                        if (msg != null)
                        {
                            FinishUpDownLoad(enumTLO.en_up_down_load_status_up_load_failed, @"Upload preparation failed. Please try again later." + msg);
                            break;
                        }
                        // The first readiness poll runs immediately; later polls come from the
                        // timer armed in UploadReady.
                        RunNewState(MethodState.UploadReady);
                    }
                    break;
                case MethodState.UploadReady:
                    {
                        // The periodic timer is disarmed on entry, so only a restart below arms
                        // the next poll.
                        StopExecuteStateTimer();
                        //Do request ready status
                        string strDeviceMessage = GetDeviceStatus();
                        // GetDeviceStatus returns an empty string on HTTP failure, which never
                        // matches, so a failed poll counts as not ready.
                        Match match = Regex.Match(strDeviceMessage, _DeviceCodeReady);
                        bool uploadReady = match.Success && match.Groups.Count == 1;
                        // With 60 allowed retries, a device that never reports code 1 is given up
                        // after about 120 seconds; a lost connection fails at once.
                        if (!uploadReady || _DeviceDisconnected)
                        {
                            if(_DeviceDisconnected)
                                FinishUpDownLoad(enumTLO.en_up_down_load_status_up_load_failed, "Connection to device lost. Please reconnect to device and try again.");
                            else if(_DeviceDisconnected || (++_uploadWaitRetries <= _UploadBuildProgress && !_DeviceDisconnected))
                                StartExecuteStateTimer(_UploadBuildTimerInterval);
                            else
                                FinishUpDownLoad(enumTLO.en_up_down_load_status_up_load_failed, "Preparation timed out. Please try again later.");
                           
                        }
                        else
                        {
                            // Once the device is ready, the prepared data is downloaded in the
                            // same call.
                            RunNewState(MethodState.UploadData);
                        }
                        break;
                    }
                case MethodState.UploadData:
                    {
                        //default is 'perform upload'
                        string uri = ((CAttrVarValueAsciiString)_db.GetAttrVarValue(Types.eOnOfflineIdx.Offline, _db.GetTLOId(enumTLO.var_upload_uri))).GetValueString();
                        byte[] data = null;
                        string pData;
                        string errorMessage=string.Empty;
                        // The URI is read again because this state runs from a timer tick, not
                        // with UploadStart's locals.
                        if (uri != null && uri.Length > 0)
                        {
                            // On success the bytes are turned into a string by
                            // ConvertByteArrayToString and stored in the offline persistent data
                            // attribute, which DownloadStart later reads back.
                            if (LoadDataFromDevice(uri, out data, out errorMessage))
                            {
                                pData = string.Empty;
                                if (data != null)
                                {
                                    pData = CAttrVarValue.ConvertByteArrayToString(data);
                                }
                                ((CAttrVarValueAsciiString)_db.GetAttrVarValue(Types.eOnOfflineIdx.Offline, _db.GetTLOId(enumTLO.var_persistent_data))).SetValueAndFlags(pData);
                                // A null message means success ends without a dialog.
                                FinishUpDownLoad(enumTLO.en_up_down_load_status_up_load_succeeded, null);
                            }
                            else
                            {
                                FinishUpDownLoad(enumTLO.en_up_down_load_status_up_load_failed, "Upload failed. Error:" + errorMessage);
                            }
                        }
                        else
                        {
                            FinishUpDownLoad(enumTLO.en_up_down_load_status_up_load_failed, "This functionality is not supported by the firmware version of the device.|de|Diese Funktionalität wird von der Firmware-Version des Geräts nicht unterstützt.");
                        }
                        break;
                    }
                case MethodState.DownloadStart:
                    {

                        // The user must confirm the restart; cancelling fails the download without
                        // any further dialog, because the message is null.
                        if (!UserMessage("After download of the parameters the device will restart. Continue?|de|Nach dem Herunterladen der Parameter wird das Gerät einen Neustart durchführen. Fortführen?"))
                        {
                            FinishUpDownLoad(enumTLO.en_up_down_load_status_down_load_failed, null);
                            break;
                        }
                        SetUpDownloadStatus(enumTLO.en_up_down_load_status_down_load_started);
                        string uri = ((CAttrVarValueAsciiString)_db.GetAttrVarValue(Types.eOnOfflineIdx.Offline, _db.GetTLOId(enumTLO.var_download_uri))).GetValueString();
                        // Both URIs are needed: the download URI receives the POST, while the
                        // upload URI is the base for the status URIs and is also sent as the
                        // multipart file name.
                        string refuri = ((CAttrVarValueAsciiString)_db.GetAttrVarValue(Types.eOnOfflineIdx.Offline, _db.GetTLOId(enumTLO.var_upload_uri))).GetValueString();
                        if (uri != null && uri.Length > 0 && refuri != null && refuri.Length > 0)
                        {
                            // Same idle check as for uploads; a failed status request counts as
                            // busy.
                            if (DeviceIsBusy())
                            {
                                FinishUpDownLoad(enumTLO.en_up_down_load_status_down_load_failed, "Device is busy. Please try again later.");
                                break;
                            }
                            string data = ((CAttrVarValueAsciiString)_db.GetAttrVarValue(Types.eOnOfflineIdx.Offline, _db.GetTLOId(enumTLO.var_persistent_data))).GetValueString();
                            // A null persistent data value leads to an empty payload.
                            byte[] pdata = new byte[0];
                            if (data != null)
                            {
                                pdata = CAttrVarValue.ConvertStringToByteArray(data);
                            }
                            _progress.Start("Download");
                            // The step count grows with payload size: 50000 bytes divided by 5000
                            // gives 10, while a payload under 5000 bytes gives 0.
                            _progress.RangeStart(10, _UpperProgressLimitPercent, pdata.Length / _CDIBytesPerSecond);
                            // Ticks every second on a pool thread and calls RangeStep while
                            // DownloadData below blocks this thread.
                            _progressTimer = new Timer(new TimerCallback(ProgressTimerTick), null, _ProgressTimerInterval, _ProgressTimerInterval);
                            // The result and error text are kept in fields because ProcessDownload
                            // reports them later, after polling; a failed POST still goes through
                            // the polling.
                            _downloadSucceeded = DownloadData(uri, pdata, refuri, out _downloadErrorMessage);
                            try
                            {
                                if (_progressTimer != null)
                                {
                                    // Change(-1, -1) disarms the timer; any exception here is
                                    // ignored, and the reference is dropped either way.
                                    _progressTimer.Change(-1, -1);
                                }
                            }
                            catch
                            {
                            }
                            _progressTimer = null;
                            // Resets the poll budget to 200 before the first ProcessDownload poll.
                            _downloadDoneCheckRetries = _DownloadDoneCheckRetries;
                            _progress.Start("Device tests download");
                            _progress.Set(0);
                            // The first completion check runs immediately in this call.
                            RunNewState(MethodState.ProcessDownload);
                            break;
                        }
                        else
                        {
                            FinishUpDownLoad(enumTLO.en_up_down_load_status_down_load_failed, "This functionality is not supported by the firmware version of the device.|de|Diese Funktionalität wird von der Firmware-Version des Geräts nicht unterstützt.");
                        }
                    }
                    break;
                case MethodState.ProcessDownload:
                    {
                        StopExecuteStateTimer();
                        bool rejected = false;
                        // Polling ends when the device is gone, when status reports idle or ready,
                        // or when the budget runs out. The counter is decremented only after the
                        // first two checks fail, and a budget of 200 gives 200 polls including the
                        // first.
                        if (_DeviceDisconnected || IsDeviceDownloadDone(out rejected) || (--_downloadDoneCheckRetries) <= 0)
                        {
                            //download completed
                            _DeviceDisconnected = true;
                            // The disconnect flag set above makes GetDeviceIdle skip its status
                            // polls while the device restarts after a download; Final clears it
                            // again.
                            if (rejected)
                            {
                                FinishUpDownLoad(enumTLO.en_up_down_load_status_down_load_failed, "Data rejected by device. Please verify download and device match.");
                            }
                            else if (_downloadSucceeded)
                            {
                                FinishUpDownLoad(enumTLO.en_up_down_load_status_down_load_succeeded, "Download successful. Device performs a restart and will be offline for about 3 minutes. Please reconnect later.");
                            }
                            else
                            {
                                FinishUpDownLoad(enumTLO.en_up_down_load_status_down_load_failed, "Download failed. Error:" + _downloadErrorMessage);
                            }
                        }
                        else
                        {
                            // The download is not done yet, so the status is polled again in 2000
                            // ms.
                            StartExecuteStateTimer(_CheckDeviceIdleTimerInterval);
                        }

                    }
                    break;
                case MethodState.GetDeviceIdle:
                    {
                        StopExecuteStateTimer();
                        // Waiting ends when the connection is lost, when the device reports idle,
                        // or after 30 polls. A failed status request counts as busy, so an
                        // unreachable device costs the full 30 polls, about a minute.
                        if (_DeviceDisconnected || !DeviceIsBusy() || (--_waitDeviceGetsIdleRetries) <= 0)
                        {
                            // The stored final status is written only now, after the idle wait.
                            if (_finalUpDownloadStatus != enumTLO.empty)
                            {
                                SetUpDownloadStatus(_finalUpDownloadStatus);
                            }
                            RunNewState(MethodState.Final);
                        }
                        else
                        {
                            StartExecuteStateTimer(_CheckDeviceIdleTimerInterval);
                        }
                    } break;
                case MethodState.Final:
                    {
                        // The callback is optional; with none set, the run still returns to idle.
                        if (_CallBackOnFin != null)
                        {
                            if (_CallBackOnFin is Types.tMethodExecCallBack)
                            {
                                Types.tMethodExecCallBack callBack = (Types.tMethodExecCallBack)_CallBackOnFin;
                                try
                                {
                                    // Exceptions thrown by the callback are swallowed, so the
                                    // state machine still returns to idle below.
                                    callBack(_eMethodExecStatus);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else if (_CallBackOnFin is Types.tSetValueCallBack)
                            {
                                Types.tSetValueCallBack callBack = (Types.tSetValueCallBack)_CallBackOnFin;
                                Types.tAttributeFlags enAttrF;
                                Types.tParamFlags enParamF;

                                // For a set-value callback, the attribute's current parameter
                                // flags are reused with the valid, redundant, visible and
                                // revalidated bits set and the SendOK bit cleared.
                                _Attr.GetFlags(out enAttrF, out enParamF);
                                enParamF |= Types.tParamFlags.SDK_enPF_IsValid | Types.tParamFlags.SDK_enPF_SetRedundantValue | Types.tParamFlags.SDK_enPF_IsVisible | Types.tParamFlags.SDK_enPF_ProcessVarRevalidated;
                                enParamF &= ~Types.tParamFlags.SDK_enPF_SendOK;

                                try
                                {
                                    callBack(_Attr, enParamF, _Attr.AttrId, _Attr.OnOffline);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }

                        // Clears the disconnect flag so a later run starts connected, then ends
                        // the method activation taken in StartMethodExecution.
                        _DeviceDisconnected = false;
                        _db.MethodActivate(false);
                        // ChangeState is called without ExecuteState, because idle has no step to
                        // run.
                        ChangeState(MethodState.enMsIdle);
                    }
                    break;
                case MethodState.enMsIdle:
                default:
                    break;
            }
        }

        void ChangeState(MethodState newState)
        {
            bool bChangeOk = false;

            // From idle, only UploadStart, DownloadStart and Final are accepted; any refused
            // target is replaced with Final, so idle to GetDeviceIdle becomes Final.
            switch (_enState)
            {
                case MethodState.enMsIdle:
                    switch (newState)
                    {
                        case MethodState.UploadStart:
                        case MethodState.DownloadStart:
                        case MethodState.Final:
                            bChangeOk = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case MethodState.UploadStart:
                    bChangeOk = newState == MethodState.Final
                        || newState == MethodState.GetDeviceIdle
                        || newState == MethodState.UploadReady;
                    break;
                case MethodState.UploadReady:
                    bChangeOk = newState == MethodState.GetDeviceIdle
                        || newState == MethodState.UploadData;
                    break;
                case MethodState.UploadData:
                    bChangeOk = newState == MethodState.GetDeviceIdle;
                    break;
                case MethodState.DownloadStart:
                    bChangeOk = newState == MethodState.GetDeviceIdle
                        || newState == MethodState.ProcessDownload;
                    break;
                case MethodState.ProcessDownload:
                    bChangeOk = newState == MethodState.GetDeviceIdle;
                    break;
                case MethodState.GetDeviceIdle:
                    bChangeOk = newState == MethodState.Final;
                    break;
                // Final may only go to idle; any other request leaves the state at Final.
                case MethodState.Final:
                    bChangeOk = newState == MethodState.enMsIdle;
                    break;
            }
            if (bChangeOk)
            {
                _enState = newState;
            }
            else
            {
                // Fallback for refused transitions: the following ExecuteState runs Final, which
                // calls the callback and returns to idle.
                _enState = MethodState.Final;
            }
        }

        /// <summary>
        /// Callback for queued transactions: it stores the success and response code, then advances
        /// the state machine with ExecuteState.
        /// </summary>
        private void OnTransaction(Types.IAttributeValueBase value, Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx onOffline)
        {
            _bComSuccess = (enFlags & Types.tParamFlags.PARAM_FLAG_VALIDATION) == 0;
            CAttr attr = null;

            // An attribute id that maps to TLO id 0 is not looked up, which leaves the response
            // code at 0.
            if (CDataBase.AttrId2TloId(iAttributeId) != 0)
            {
                attr = _db.GetAttrUnsafe(iAttributeId, onOffline);
            }

            if (attr != null)
            {
                _byResponseCode = (((CAttrVarValue)attr)).LastResponseCode;
            }
            else
            {
                _byResponseCode = 0;
            }
            ExecuteState();
        }
        private void OnResetWait(object sender)
        {
            ExecuteState();
        }

        /// <summary>
        /// The function will display a MessageBox that contains a message to the user
        /// and display it as a temporary "Static Popup Window"
        /// </summary>
        /// <param name="sMsg">Text to display to the user</param>
        /// <returns>false: no further execution required; true: continue embedded action</returns>
        private bool UserExclamation(string sMsg)
        {
            // Select
            return MessageBox(sMsg, enumSDKMessageBoxTypes.EXCLAMATION, enumSDKMessageBoxButtonGroup.OKCANCEL, enumSDKMessageBoxButton.CANCEL) == enumSDKMessageBoxButton.OK;
        }
        /// <summary>
        /// Uses OK as the default button and returns true only if the user pressed OK; it also
        /// returns false when the SDK call failed, since MessageBox then returns ABORT.
        /// </summary>
        private bool UserMessage(string sMsg)
        {
            return MessageBox(sMsg, enumSDKMessageBoxTypes.INFORMATION, enumSDKMessageBoxButtonGroup.OKCANCEL, enumSDKMessageBoxButton.OK) == enumSDKMessageBoxButton.OK;
        }
        /// <summary>
        /// Shows an OK-only box; its result is ignored.
        /// </summary>
        private void UserConfirm(string sMsg)
        {
            MessageBox(sMsg, enumSDKMessageBoxTypes.INFORMATION, enumSDKMessageBoxButtonGroup.OK, enumSDKMessageBoxButton.OK);
        }

        /// <summary>
        /// Asks a Yes/No question with YES as the default; returns true only for YES.
        /// </summary>
        private bool UserQuery(string sMsg)
        {
            // Select
            return MessageBox(sMsg, enumSDKMessageBoxTypes.QUESTION, enumSDKMessageBoxButtonGroup.YESNO, enumSDKMessageBoxButton.YES) == enumSDKMessageBoxButton.YES;
        }
        /// <summary>
        /// Routes every dialog through the SDK manager. The text is first localized for _sLangId by
        /// LangText and then XML-escaped, so an ampersand becomes &amp;amp;.
        /// </summary>
        private enumSDKMessageBoxButton MessageBox(string sMsgText, enumSDKMessageBoxTypes enType, enumSDKMessageBoxButtonGroup enButtons, enumSDKMessageBoxButton enDefault)
        {
            // ABORT is returned when the SDK call throws, which each wrapper treats as a negative
            // answer.
            enumSDKMessageBoxButton enButton = enumSDKMessageBoxButton.ABORT; ;

            try
            {
                enButton = ((ISDKUserInteraction)_db.SDKManager).MessageBox(_db.ModuleID, System.Security.SecurityElement.Escape(CAttrVarLabel.LangText(sMsgText, _sLangId)), enType, enButtons, enDefault);
            }
            catch (Exception)
            {
            }

            return enButton;
        }
        /// <summary>
        /// Set the device up/download status TLO
        /// </summary>
        private void SetUpDownloadStatus(enumTLO upDownloadState)
        {
            // The enum entry's database value is converted to a byte and written to the offline
            // status attribute; Convert.ToByte throws for values above 255.
            byte status = Convert.ToByte(_db.GetValue(upDownloadState));
            CAttrVarValue attr = _db.GetAttrVarValue(Types.eOnOfflineIdx.Offline, _db.GetTLOId(enumTLO.var_up_down_load_status.ToString()));
            attr.SetValue(status, null);
        }

        /// <summary>
        /// Reset the attr value objects edit flags
        /// </summary>
        private void ResetEditFlags(enumTLO tlo, params int[] idx)
        {
            // Both the offline and online copies are reset, and a missing copy is skipped.
            short shTloId = _db.GetTLOId(tlo, idx);
            CAttrVarValue attr = _db.GetAttrVarValue(Types.eOnOfflineIdx.Offline, shTloId);
            if (attr != null)
            {
                attr.ResetEditFlags();
            }
            attr = _db.GetAttrVarValue(Types.eOnOfflineIdx.Online, shTloId);
            if (attr != null)
            {
                attr.ResetEditFlags();
            }
        }
        /// <summary>
        /// Add a new transaction to the protocol. If more than one transactions are need to be processed, just set them up during the callback.
        /// This will stack them up automatically.
        /// </summary>
        private void AddMethodTransaction(string strTloName, object oValue, bool bWrite)
        {
            AddMethodTransaction(strTloName, oValue, bWrite, true);
        }
        
        /// <summary>
        /// Queues a read or write command for the online attribute; with bUseCallback set, the
        /// reply is routed to OnTransaction, which re-enters ExecuteState.
        /// </summary>
        private void AddMethodTransaction(string strTloName, object oValue, bool bWrite, bool bUseCallback)
        {
            CAttrVarValue attr = _db.GetAttrVarValue(Types.eOnOfflineIdx.Online, _db.GetTLOId(strTloName));
            
            _db.AddMethodTransaction(new CCmdQueueItem(_db, bWrite ? attr.GetWriteCmd() : attr.GetReadCmd(), attr, oValue, bUseCallback ? new Types.tSetValueCallBack(OnTransaction) : null));


        }
        /// <summary>
        /// Set the value of an offline attribute
        /// </summary>
        private void SetOfflineValue(string strTloName, object oValue)
        {
            // Writes through ValueSetValue on the offline copy only.
            CAttrVarValue attr = _db.GetAttrVarValue(Types.eOnOfflineIdx.Offline, _db.GetTLOId(strTloName));
            attr.ValueSetValue(oValue);
        }
        /// <summary>
        /// Copies a value between two attributes, chosen by the source's concrete type; a type not
        /// listed here is left uncopied without error. The destination is written with
        /// SetValueAndFlags, except time values, which go through their parts.
        /// </summary>
        private void Copy(short shTloIdSrc, Types.eOnOfflineIdx eOnfSrc, short shTloIdDst, Types.eOnOfflineIdx eOnfDst)
        {
            CAttrVarValue attr;

            attr = _db.GetAttrVarValue(eOnfSrc, shTloIdSrc);
            if (attr is CAttrVarValueUInt2)
            {
                ushort w;

                w = ((CAttrVarValueUInt2)attr).GetValue();
                _db.GetAttrVarValue(eOnfDst, shTloIdDst).SetValueAndFlags(w);
            }
            else if (attr is CAttrVarValueEnum2)
            {
                ushort w;

                w = ((CAttrVarValueEnum2)attr).GetValue();
                _db.GetAttrVarValue(eOnfDst, shTloIdDst).SetValueAndFlags(w);
            }
            else if (attr is CAttrVarValueEnum1)
            {
                byte b;
                b = ((CAttrVarValueEnum1)attr).GetValue();
                _db.GetAttrVarValue(eOnfDst, shTloIdDst).SetValueAndFlags(b);
            }
            else if (attr is CAttrVarValueBitEnum1)
            {
                byte b;
                // Read through the unsigned 1-byte interface rather than through the bit-enum
                // class.
                b = ((Types.IAttrValueUnsignedInteger1)attr).GetValue();
                _db.GetAttrVarValue(eOnfDst, shTloIdDst).SetValueAndFlags(b);
            }
            else if (attr is CAttrVarValueTimeValue4)
            {
                Int64 lValue = 0;
                ((CAttrVarValueTimeValue4)attr).GetValueParts(out lValue);
                ((CAttrVarValueTimeValue4)_db.GetAttrVarValue(eOnfDst, shTloIdDst)).SetValueParts(lValue);
            }
            else if (attr is CAttrVarValueReal4)
            {
                float flValue;
                flValue = ((CAttrVarValueReal4)attr).GetValue();
                _db.GetAttrVarValue(eOnfDst, shTloIdDst).SetValueAndFlags(flValue);
            }
        }

        /// <summary>
        /// Copy a TLO to another TLO within the current attribute's online/offline data set
        /// </summary>
        private void Copy(short shTloIdSrc, short shTloIdDst)
        {
            Copy(shTloIdSrc, _Attr.OnOffline, shTloIdDst, _Attr.OnOffline);
        }
        /// <summary>
        /// Copy a TLO to another TLO
        /// </summary>
        private void Copy(enumTLO eSrc, enumTLO eDst, params int[] index)
        {
            Copy(_db.GetTLOId(eSrc, index), _Attr.OnOffline, _db.GetTLOId(eDst, index), _Attr.OnOffline);
        }
        bool _bCopyOffline = false;
        /// <summary>
        /// With _bCopyOffline set, the source is ignored and the destination's offline value is
        /// copied to its online value; otherwise the source is copied to the destination within the
        /// current attribute's data set.
        /// </summary>
        private void CopyOE(enumTLO eSrc, enumTLO eDst, params int[] index)
        {
            if (_bCopyOffline)
            {
                Copy(_db.GetTLOId(eDst, index), Types.eOnOfflineIdx.Offline, _db.GetTLOId(eDst, index), Types.eOnOfflineIdx.Online);
            }
            else
            {
                Copy(_db.GetTLOId(eSrc, index), _Attr.OnOffline, _db.GetTLOId(eDst, index), _Attr.OnOffline);
            }
        }

        /// <summary>
        /// Returns the attribute id of the named TLO with the given attribute type, or 0 when the
        /// database is not set or the attribute does not exist.
        /// </summary>
        int GetAttrId(string sAttrName, short shAttribType)
        {
            int iCRValue = 0;

            if (_db != null)
            {
                CAttr attr = _db.GetAttr(CDataBase.TLOAttrTypeId2AttrId(_db.GetTLOId(sAttrName), shAttribType), Types.eOnOfflineIdx.Offline);
                if (attr != null)
                {
                    iCRValue = attr.AttrId;
                }
            }
            return iCRValue;
        }
        /// <summary>
        /// Error message
        /// </summary>
        private string ComErrorText()
        {
            // Text used when no response code is known; a code of 16, for example, gives "command
            // replied with response code:16".
            string sErr = "communication error";

            if (_byResponseCode != 0)
            {
                sErr = "command replied with response code:" + _byResponseCode.ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Opens a GET response and wraps it as an ASCII StreamReader, returning null on failure
        /// with the last exception text in errorMessage. The caller owns and closes the reader; on
        /// failure the response is closed here.
        /// </summary>
        private StreamReader GetHttpStream(string uri, out int length, out string errorMessage, out bool lengthKnown)
        {
            errorMessage = string.Empty;
            length = 0;
            lengthKnown = false;
            HttpWebRequest request;
            HttpWebResponse response = null;
            StreamReader result = null;
            // Up to 5 attempts, stopping early when the device is marked offline; each failed
            // attempt overwrites the error text, and the first success breaks out.
            for (int i = 0; i < _HttpGetRetries && !_DeviceDisconnected; i++)
            {
                request = (HttpWebRequest)WebRequest.Create(uri);
                // HTTP 1.0 and the 5000 ms read/write timeout are set on every attempt's new
                // request.
                request.ProtocolVersion = HttpVersion.Version10;
                request.ReadWriteTimeout = _HttpGetTimeout;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (Exception ex)
                {
                    errorMessage = ex.ToString();
                    response = null;
                    continue;
                }
                break;
            }
            // A known positive length is used as the read size; masking with Int32.MaxValue keeps
            // the low 31 bits, so the conversion cannot overflow.
            if (response != null && response.ContentLength > 0)
            {
                errorMessage = string.Empty;
                try
                {
                    length = Convert.ToInt32(response.ContentLength & Int32.MaxValue);
                    lengthKnown = true;
                    Stream receive = response.GetResponseStream();
                    result = new StreamReader(receive, Encoding.ASCII);
                }
                catch (Exception ex)
                {
                    errorMessage = ex.ToString();
                    length = 0;
                }
            }
            else if (response != null && response.ContentLength == -1)
            {
                // A ContentLength of -1 means the length is unknown; 16384 bytes is then used as
                // the buffer size, and lengthKnown stays false. A length of 0 enters neither
                // branch, and no reader is returned.
                errorMessage = string.Empty;
                try
                {
                    Stream receive = response.GetResponseStream();
                    result = new StreamReader(receive, Encoding.ASCII);
                    length = 16384;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.ToString();
                    length = 0;
                }
            }
            // Closes the response only when no reader was handed out.
            if (result == null && response != null)
            {
                response.Close();
            }
            return result;
        }


        /// <summary>
        /// Reads the whole upload body into getData in chunks of at most 1024 bytes and reports
        /// progress; returns true when the data counts as complete.
        /// </summary>
        private bool LoadDataFromDevice(string uri, out byte[] getData, out string errorMessage)
        {
            bool res = false;
            getData = null;
            int length;
            byte[] buffer = null;
            StreamReader reader = GetHttpStream(uri, out length, out errorMessage, out bool lengthKnown);
            if (reader != null)
            {
                _progress.Start("Upload");
                _progress.Set(0);
                // The buffer starts at the announced length, or at 16384 when the length is
                // unknown.
                getData = new byte[length];
                int totalRead = 0;
                for (; totalRead < length; )
                {
                    int load = length - totalRead;
                    if (load > _HttpGetByteLoadChunkSize)
                    {
                        load = _HttpGetByteLoadChunkSize;
                    }
                    int read = 0;
                    try
                    {
                        read = reader.BaseStream.Read(getData, totalRead, load);
                    }
                    catch (Exception ex)
                    {
                        errorMessage = ex.ToString();
                        break;
                    }
                    if (read <= 0)
                    {
                        break;
                    }
                    totalRead += read;
                    // Once the buffer is full, it is doubled and the data copied, so reading
                    // continues past the announced size. A 2048-byte body announced as 2048 grows
                    // the buffer to 4096, and the next read returning 0 ends the loop.
                    if (totalRead >= length)
                    {
                        int flen = length;
                        length *= 2;
                        buffer = new byte[length];
                        Array.Copy(getData, 0, buffer, 0, flen);
                        getData = buffer;
                    }
                    // The percentage is relative to the current buffer size, so it drops after
                    // each doubling: 2048 of 4096 gives 50.
                    _progress.Set((totalRead * _UpperProgressLimitPercent) / length);
                }
                res = (totalRead == length);
                // a read that failed, or stopped short of the announced length (the buffer never grew), is no upload
                if (!res && totalRead > 0 && errorMessage == string.Empty && (buffer != null || !lengthKnown))
                {
                    // Trims the array to the bytes actually read, so 2048 bytes read into 4096
                    // give a 2048-byte array, then shows 100 percent.
                    if (length > totalRead)
                    {
                        buffer = new byte[totalRead];
                        Array.Copy(getData, 0, buffer, 0, totalRead);
                        getData = buffer;
                    }
                    res = true;
                    _progress.Set(_UpperProgressLimitPercent);
                }
                reader.Close();
            }
            // Progress is stopped in every case, including when no stream could be opened.
            _progress.Stop();
            return res;
        }

        /// <summary>
        /// Check if download process is done.
        /// </summary>
        private bool IsDeviceDownloadDone(out bool dataRejectedByDevice)
        {
            // Starts as true, so a status request that fails, for example while the device
            // restarts, counts as done.
            bool res = true;
            dataRejectedByDevice = false;
            byte[] statusData = null;
            string uri = AbsoluteUri(_DeviceStatusUri);
            string strDeviceMessage;
            Match match;
            string errorMessage=null;
            if (HttpGet(uri, out statusData, out errorMessage))
            {
                res = false;
                // The status body is decoded as ASCII before the patterns are applied.
                strDeviceMessage = Encoding.ASCII.GetString(statusData);
                //Update progress
                match = Regex.Match(strDeviceMessage, _UploadPreparationProgressMatch);
                if (match.Success && match.Groups.Count == 2)
                {
                    try
                    {
                        _progress.Set(Convert.ToInt32(match.Groups[1].Value));
                    }
                    catch
                    {
                    }
                }
                // Both idle (code 0) and ready (code 1) count as done.
                match = Regex.Match(strDeviceMessage, _DeviceCodeIdle);
                if (match.Success && match.Groups.Count == 1)
                {
                    res = true;
                }
                else
                {
                    match = Regex.Match(strDeviceMessage, _DeviceCodeReady);
                    if (match.Success && match.Groups.Count == 1)
                    {
                        res = true;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Check whether the device reports a non-idle status
        /// </summary>
        private bool DeviceIsBusy()
        {
            // Starts as true, so a failed status request counts as busy.
            bool res = true;
            byte[] statusData = null;
            string uri = AbsoluteUri(_DeviceStatusUri);
            string strDeviceMessage;
            Match match;
            string errorMessage = null;
            // Without an upload URI no status URI can be built, and the device counts as not busy.
            if (uri == null)
                return false;
            if (HttpGet(uri, out statusData, out errorMessage))
            {
                strDeviceMessage = Encoding.ASCII.GetString(statusData);
                match = Regex.Match(strDeviceMessage, _DeviceCodeIdle);
                if (match.Success && match.Groups.Count == 1)
                {
                    res = false;
                }
            }
            return res;
        }

        /// <summary>
        /// Start upload preparation process 
        /// </summary>
        private string TriggerUploadPreparation()
        {
            string errorMessage=null;
            // Requesting the download status resource starts the preparation; its body is
            // discarded.
            string resource = AbsoluteUri(_UploadStatusUri);
            byte[] statusData = null;
            if (HttpGet(resource, out statusData, out errorMessage))
            {
                // Success is signalled by null; a failed GET returns its error text, which may be
                // empty.
                errorMessage = null;
            }
            return errorMessage;
        }

        private string GetDeviceStatus()
        {
            // Returns an empty string when the request fails; as a side effect, it moves the
            // progress bar to the percentage the status reports.
            string strDeviceMessage = string.Empty;
            byte[] statusData = null;
            string resource = AbsoluteUri(_DeviceStatusUri);            
            Match match;
            string errorMessage = null;
            if (HttpGet(resource, out statusData, out errorMessage))
            {
                if (statusData != null)
                {
                    strDeviceMessage = Encoding.ASCII.GetString(statusData);
                    //Update progress
                    match = Regex.Match(strDeviceMessage, _UploadPreparationProgressMatch);
                    if (match.Success && match.Groups.Count == 2)
                    {
                        try
                        {
                            // A progress value that cannot be converted is ignored.
                            _progress.Set(Convert.ToInt32(match.Groups[1].Value));
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return strDeviceMessage;
        }

        /// <summary>
        /// Resolves a resource name against the stored upload URI, which replaces its last path
        /// segment by standard Uri rules; returns null when no upload URI is stored.
        /// </summary>
        string AbsoluteUri(string resourceName)
        {
            string uri = ((CAttrVarValueAsciiString)_db.GetAttrVarValue(Types.eOnOfflineIdx.Offline, _db.GetTLOId(enumTLO.var_upload_uri))).GetValueString();
            if (string.IsNullOrEmpty(uri))
                return null;
            Uri baseUri = new Uri(uri);
            Uri absoluteUri = new Uri(baseUri, resourceName);
            return absoluteUri.AbsoluteUri;           
        }

        /// <summary>
        /// Reads at most the announced length, or 16384 bytes when the length is unknown, into
        /// getData; returns true when at least one byte arrived. getData keeps its full allocated
        /// size, so unread trailing bytes stay zero.
        /// </summary>
        private bool HttpGet(string uri, out byte[] getData, out string errorMessage)
        {
            bool res = false;
            errorMessage = string.Empty;
            getData = null;
            int length = 0;
            StreamReader reader = GetHttpStream(uri, out length, out errorMessage, out _);
            if (reader != null)
            {
                getData = new byte[length];
                int totalRead = 0;
                for (; totalRead < length; )
                {
                    int read = 0;
                    try
                    {
                        read = reader.BaseStream.Read(getData, totalRead, length - totalRead);
                    }
                    catch (Exception ex)
                    {
                        errorMessage = ex.ToString();
                        break;
                    }
                    if (read <= 0)
                    {
                        break;
                    }
                    totalRead += read;
                }
                reader.Close();
                res = (totalRead > 0);
            }
            return res;
        }

        /// <summary>
        /// Posts postData as a single multipart/form-data file part named "data" with the given
        /// file name. It returns false with the exception text on any failure; on success, res
        /// holds the response body.
        /// </summary>
        private bool DownloadData(string uri, byte[] postData, string filename, out string res)
        {
            bool ok = true;
            res = string.Empty;

            try
            {
                HttpWebRequest myRequest;
                HttpWebResponse myResp;
                Stream ReceiveStream;
                StreamReader sr;

                // The boundary is built from the current tick count in hex, prefixed with ten
                // dashes.
                string boundary = "----------" + DateTime.Now.Ticks.ToString("x");

                myRequest = (HttpWebRequest)WebRequest.Create(uri);
                myRequest.ProtocolVersion = HttpVersion.Version11;
                myRequest.Method = "POST";
                myRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                myRequest.AllowWriteStreamBuffering = true;
                StringBuilder sb = new StringBuilder();
                sb.Append("--");
                sb.Append(boundary);
                sb.Append("\r\n");
                // data Content-Disposition: form-data; name="data"; filename="filename.dtm"
                sb.Append("Content-Disposition: form-data; name=\"");
                sb.Append("data");
                sb.Append("\"; filename=\"");
                sb.Append(filename);
                sb.Append("\"");
                sb.Append("\r\n");
                sb.Append("Content-Type: ");
                sb.Append("application/xraw-stuff");
                sb.Append("\r\n");
                sb.Append("\r\n");
                byte[] head = Encoding.ASCII.GetBytes(sb.ToString());

                sb = new StringBuilder();
                sb.Append("\r\n");
                sb.Append("--");
                sb.Append(boundary);
                sb.Append("--");
                sb.Append("\r\n");
                byte[] foot = Encoding.ASCII.GetBytes(sb.ToString());
                // The content length is set exactly from head, payload and foot, since the body is
                // written in those three pieces.
                myRequest.ContentLength = head.Length + postData.Length + foot.Length;

                Stream post = myRequest.GetRequestStream();
                post.Write(head, 0, head.Length);
                post.Write(postData, 0, postData.Length);
                post.Write(foot, 0, foot.Length);
                post.Close();

                // GetResponse throws a WebException for error status codes, and the outer catch
                // turns it into a false result.
                myResp = (HttpWebResponse)myRequest.GetResponse();

                ReceiveStream = myResp.GetResponseStream();
                sr = new StreamReader(ReceiveStream);
                try
                {
                    res = sr.ReadToEnd();
                }
                catch
                {
                }
                myResp.Close();
            }
            catch (Exception ex)
            {
                res = ex.ToString();
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Disarms and drops the polling timer; exceptions from Change are ignored.
        /// </summary>
        private void StopExecuteStateTimer()
        {
            if (_UploadBuildTimer != null)
            {
                try
                {
                    _UploadBuildTimer.Change(-1, -1);
                }
                catch
                {
                }
                _UploadBuildTimer = null;
            }
        }
        /// <summary>
        /// Replaces any running polling timer with a new periodic one whose first delay and period
        /// both equal timeout.
        /// </summary>
        private void StartExecuteStateTimer(int timeout)
        {
            StopExecuteStateTimer();
            _UploadBuildTimer = new Timer(new TimerCallback(ExecuteStateTimer), null, timeout, timeout);
        }
        /// <summary>
        /// Timer callback for polling states; it runs on a pool thread, so every state step after
        /// the first poll executes off the caller's thread.
        /// </summary>
        private void ExecuteStateTimer(object sender)
        {
            ExecuteState();
        }
        /// <summary>
        /// Runs on a pool thread every second during DownloadData.
        /// </summary>
        private void ProgressTimerTick(object sender)
        {
            _progress.RangeStep();
        }
        /// <summary>
        /// Common end of upload and download: it stops progress, remembers the status for
        /// GetDeviceIdle, shows a message when one is given, then grants 30 idle polls. The message
        /// box returns only after the user closes it, so idle polling starts afterwards.
        /// </summary>
        private void FinishUpDownLoad(enumTLO status, string message)
        {
            if (_progress != null)
            {
                _progress.Stop();
            }
            _finalUpDownloadStatus = status;
            if (message != null && message != string.Empty)
            {
                UserConfirm(message);
            }
            _waitDeviceGetsIdleRetries = _DeviceGetsIdleRetries;
            RunNewState(MethodState.GetDeviceIdle);
        }
    }
}
