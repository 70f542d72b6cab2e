using System;
using System.Collections;
using System.Threading;
using SDKTYPELIBLib;
using DeviceDriver;
using DeviceDriver.ComLib;
using DeviceDriverAccess;

namespace DeviceDriver
{
    //****************************************************************************
    /// <summary>
    /// CUpDownload
    /// </summary>
    //****************************************************************************
    public class CUpDownload
    {
        //- Declarations -------------------------------------------------------
        // Constants --------------------------------------
        public const string _csDownLoadMenuId = "__DDC__DOWNLOAD_MENU";
        public const string _csUpLoadMenuId = "__DDC__UPLOAD_MENU";

        private const Int32 _ciPercent = 100;       // Base value for progress percentage calculation
        /// <summary>
        /// The upload progress runs 2 to 4 while validity observers start, 4 to 6 while they
        /// report, 6 to 12 while parameter observers start, 12 to 98 while they report, and then
        /// 99.
        /// </summary>
        private const Int32 _ciPGULGetValiditiesStart = 2;  // Starting percentage for get validities progress steps
        private const Int32 _ciPGULGetValiditiesWait = 4;   // Intermediate percentage for get validities progress steps
        private const Int32 _ciPGULGetValiditiesFin = 6;    // Ending percentage for get validities progress steps
        private const Int32 _ciPGULGetParametersStart = 6;  // Starting percentage for get parameters progress steps
        private const Int32 _ciPGULGetParametersWait = 12;  // Intermediate percentage for get parameters progress steps
        private const Int32 _ciPGULGetParametersFin = 98;   // Ending percentage for get parameters progress steps
        private const Int32 _ciPGULStopAllObs = 99;         // Stop Observers percentage
        private const Int32 _ciPGULCopy = 99;               // Copy offline percentage
        /// <summary>
        /// The download progress is 5 once the menu arrives, then 10 to 90 across the written menu
        /// items.
        /// </summary>
        private const Int32 _ciPGDLGotMenu = 5;             // Got Download menu
        private const Int32 _ciPGDLSetValuesStart = 10;     // Starting percentage for set values progress steps
        private const Int32 _ciPGDLSetValuesWait = 15;      // Intermediate percentage for set values progress steps
        private const Int32 _ciPGDLSetValuesFin = 90;       // Ending percentage for set values progress steps

        // Data structures --------------------------------
        private class CAttrUpd
        {
            /// <summary>
            /// Per-attribute state of one parameter. A type the DD lacks is marked as received with
            /// the value true.
            /// </summary>
            public bool _bGotUpdate = false;    // Flag to indicate an update has been received
            public object _oValue = null;       // Update Value
            public bool _bHasAttr = false;      // Flag to indicate TLO contains this attribute type
            public bool _bObsActive = false;    // Flag to indicate whether an observer is active
        }
        /// <summary>
        /// One entry per upload menu item that has a value or is a method, keyed in _htVars by TLO
        /// id. AttrUpdFromIdx maps attribute types to these fields.
        /// </summary>
        private class CParam
        {
            public CAttrUpd _AuValidity = new CAttrUpd();
            public CAttrUpd _AuValue = new CAttrUpd();
            public CAttrUpd _AuUnit = new CAttrUpd();
            public CAttrUpd _AuType = new CAttrUpd();
            public CAttrUpd _AuRange = new CAttrUpd();
            public CAttrUpd _AuLabel = new CAttrUpd();
            public CAttrUpd _AuHelp = new CAttrUpd();
            public CAttrUpd _AuHandling = new CAttrUpd();
            public CAttrUpd _AuEnums = new CAttrUpd();
            /// <summary>
            /// Set when the menu item has no value attribute but is a method. Such entries are
            /// executed instead of observed.
            /// </summary>
            public bool _bIsMethod = false;
            public short _shTloId = 0;

            public CParam(short shTloId)
            {
                _shTloId = shTloId;
            }
        }

        // Variables --------------------------------------
        private CDataBase _db = null;                   // Database object used to access CFC database
        private CProgress _Progress = null;             // Progress bar object
        /// <summary>
        /// Observer callbacks touch this table from other threads, so every access takes the
        /// SyncRoot lock.
        /// </summary>
        private Hashtable _htVars = new Hashtable();    // Hash table of parameters to upload
        /// <summary>
        /// This flag is only ever set to false after construction. Once a transfer is cancelled or
        /// the device goes offline, every later call on this instance returns false.
        /// </summary>
        private bool _bRun = true;                      // Flag to indicate upload/download should continue
        /// <summary>
        /// One auto-reset event is shared by every wait, callback, cancel and online/offline call.
        /// Each Set releases a single WaitOne, so every wait loop must recheck its own condition
        /// after waking.
        /// </summary>
        private AutoResetEvent _WaitTrigger = new AutoResetEvent(false);
        /// <summary>
        /// Incremented by callbacks; each wait loop compares it with the total it started.
        /// </summary>
        private Int32 _iCntComplete = 0;                // Counter used to track of when updates have been received
        private Int32 _iUDlMenuItemId = 0;              // Upload/Download input menu item id
        private CAttrMenuItems _UDlMenu = null;         // Reference to menu object - Note: menu object destroyed on menu stop observe
        private Boolean _bDeviceIsOnline = false;       // Device online flag
        private bool _bMethodDone = false;              // Flag to indicate the executed method has completed


        //- Methods ------------------------------------------------------------
        //****************************************************************************
        /// <summary>
        /// Constructor
        ///     Use to initialize of object
        /// </summary>
        //****************************************************************************
        public CUpDownload(CDataBase dataBase)
        {
            _db = dataBase;
            _Progress = new CProgress(_db);
        }

        //****************************************************************************
        /// <summary>
        /// CancelUpDownload
        ///     Call this method to cancel upload or download 
        /// </summary>
        //****************************************************************************
        public void CancelUpDownload()
        {
            // The flag is cleared before signalling, so the waiter that wakes sees the cancel.
            _bRun = false;
            if (_WaitTrigger != null)
            {
                _WaitTrigger.Set();
            }
        }

        //****************************************************************************
        /// <summary>
        /// Online
        ///     Call this method to set device online
        /// </summary>
        //****************************************************************************
        public void DeviceIsOnline()
        {
            _bDeviceIsOnline = true;
            if (_WaitTrigger != null)
            {
                _WaitTrigger.Set();
            }
        }

        //****************************************************************************
        /// <summary>
        /// Online
        ///     Call this method to set device offline
        /// </summary>
        //****************************************************************************
        public void DeviceIsOffline()
        {
            // Only a device that was online aborts the run. The event is signalled in either case
            // so a waiter re-evaluates its condition.
            if (_bDeviceIsOnline)
            {
                _bDeviceIsOnline = false;
                _bRun = false;
            }
            if (_WaitTrigger != null)
            {
                _WaitTrigger.Set();
            }
        }

        #region Upload parameters ********************************************************

        //****************************************************************************
        /// <summary>
        /// UpLoad
        ///     Call this method to start UpLoad
        /// </summary>
        //****************************************************************************
        public bool PerformUploadFromDevice(bool CopyToOffline, bool bOnline)
        {
            _Progress.Start("Upload");

            // OR keeps an earlier DeviceIsOnline call from being lost.
            _bDeviceIsOnline |= bOnline;
            _WaitTrigger.Set();

            // Need the device to be online, so wait for the user to connect.
            while ((_bRun) && (_bDeviceIsOnline == false))
            {
                _WaitTrigger.WaitOne();
            }
            // Clears the wake-up left by the online wait so it cannot satisfy a later wait.
            _WaitTrigger.Reset();

            // Get all valid parameters
            if (_bRun)
            {
                // Validities must come first, because GetParameters observes only parameters whose
                // validity value is true.
                GetValidities();
            }

            // Step 2 - Start observing and reading all parameters
            if (_bRun)
            {
                GetParameters();
            }
            // Observers are stopped even after a cancel, so those started before it are released.
            _Progress.Set(_ciPGULStopAllObs);

            // Step 3 - Complete up load
            StopAllObs();
            _Progress.Set(_ciPGULCopy);

            // Copy all online values to offline
            if (_bRun)
            {
                if (CopyToOffline)
                {
                    //Copy all data to offline storage (only copy non-read only online parameters)
                    for (short shLoop = 0; shLoop < _db.Count; shLoop++)
                    {
                        if (_db.GetTLOKind(shLoop) == Types.eTLOKind.enTLO)
                        {
                            CAttrVarValue attrValOnl = _db.GetAttrVarValue(Types.eOnOfflineIdx.OnLine, shLoop);
                            if (attrValOnl != null)
                            {
                                // Only copy attribute if its not read only
                                Types.tAttributeFlags tEditFlag;
                                Types.tParamFlags tParamFlags;
                                attrValOnl.GetFlags(out tEditFlag, out tParamFlags);
                                if ((tParamFlags & Types.tParamFlags.READONLY_VARIABLE) == 0) 
                                {
                                    CAttrVarValue attrValOff = _db.GetAttrVarValue(Types.eOnOfflineIdx.OffLine, shLoop);
                                    if (attrValOff != null)
                                    {
                                        int iShift = 0;  // make sure collection page is cleared
                                        attrValOff.SetValueBytes(attrValOnl.GetValueBytes(), ref iShift);
                                        attrValOff.SetUploadFlags();
                                    }
                                }
                            }
                        }
                    }

                    // Update offline dataset
                    RecalcDataSet(Types.eOnOfflineIdx.OffLine);
                }
            }
            _Progress.Stop();

            // Check Up load status
            if (_bRun)
            {
                // Success requires the first byte of the offline status variable to equal the
                // upload-succeeded value. A cancel, an offline device or any other status returns
                // false.
                CAttrVarValue attrVal = _db.GetAttrVarValue(Types.eOnOfflineIdx.OffLine, _db.GetTLOId(enumTLO.var_up_down_load_status));
                byte[] bBytes = attrVal.GetValueBytes();
                _bRun = (bBytes[0] == _db.GetValue(enumTLO.en_up_down_load_status_up_load_succeeded));
            }

            return _bRun;
        } // UpLoad

        #endregion

        #region Download parameters ******************************************************

        //****************************************************************************
        /// <summary>
        /// Download
        ///     Call this method to start downloading of parameters
        /// </summary>
        //****************************************************************************
        public bool PerformDownloadToDevice(bool bOnline)
        {
            _Progress.Start("Download");

            _bDeviceIsOnline |= bOnline;
            _WaitTrigger.Set();

            // Need the device to be online, so wait for the user to connect.
            while ((_bRun) && (_bDeviceIsOnline == false))
            {
                _WaitTrigger.WaitOne();
            }

            Types.tAttributeFlags tAttrFlags;
            Types.tParamFlags tPrmFlags;
            // Step 1 - Get new download menu object
            if (_bRun)
            {
                // Discards the wake-up used by the online wait, so the next wait returns only for
                // the menu update, a cancel or an offline call.
                _WaitTrigger.Reset();
                _iUDlMenuItemId = CDataBase.TLOAttrTypeId2AttrId(_db.GetTLOId(_csDownLoadMenuId), (short)Types.enumTLOAttributeType.enItemArray);

                _db.StartObserve(_iUDlMenuItemId, Types.eOnOfflineIdx.OffLine, OnDownloadUpdate, out tAttrFlags, out tPrmFlags);
                // After a cancel or offline wake-up, the menu may not be set. Every later step
                // that uses it is guarded by the run flag.
                _WaitTrigger.WaitOne();
                _db.StopObserve(_iUDlMenuItemId, Types.eOnOfflineIdx.OffLine, OnDownloadUpdate);
                _Progress.Set(_ciPGDLGotMenu);
            }

            // Step 2 - Bring validity into device DB
            ushort shMenuCnt = 0;
            ushort shCnt = 0;
            short shTLOId = 0;
            CAttr attr;
            if (_bRun)
            {
                // The menu is walked several times. This first pass has the offline validity,
                // enums and value calculated before they are verified and written.
                shMenuCnt = _UDlMenu.GetItemCount();
                for (shCnt = 0; (_bRun) && (shCnt < shMenuCnt); shCnt++)
                {
                    shTLOId = _UDlMenu.GetItemAttribute_TLOId(shCnt);

                    // Start observing validity
                    attr = _db.GetAttrUnsafe(CDataBase.TLOAttrTypeId2AttrId(shTLOId, (short)Types.enumTLOAttributeType.enValidityItem), Types.eOnOfflineIdx.OffLine);
                    // Items without a variable validity attribute, such as methods, are skipped in
                    // this pass.
                    if ((attr != null) && (attr is CAttrVarValidity))
                    {
                        // OnOfflineValueCalculated signals only for a notification without
                        // VARIABLE_INVALID and without UPDATED_NOW. This wait lasts until such a
                        // notification arrives, or until a cancel or offline call.
                        attr.StartObserve(attr.AttrId, OnOfflineValueCalculated);
                        _WaitTrigger.WaitOne();
                        attr.StopObserve(attr.AttrId, OnOfflineValueCalculated);
                        if (((CAttrVarValidity)attr).GetValue() == true)
                        {
                            // Observe parameter properties once validity is known
                            attr = _db.GetAttrUnsafe(CDataBase.TLOAttrTypeId2AttrId(shTLOId, (short)Types.enumTLOAttributeType.enEnums), Types.eOnOfflineIdx.OffLine);
                            // Enums are calculated before the value, and only for parameters whose
                            // validity is true.
                            if (attr != null)
                            {
                                attr.StartObserve(attr.AttrId, OnOfflineValueCalculated);
                                _WaitTrigger.WaitOne();
                                attr.StopObserve(attr.AttrId, OnOfflineValueCalculated);
                            }

                            attr = _db.GetAttrUnsafe(CDataBase.TLOAttrTypeId2AttrId(shTLOId, (short)Types.enumTLOAttributeType.enValueItem), Types.eOnOfflineIdx.OffLine);
                            if (attr != null)
                            {
                                attr.StartObserve(attr.AttrId, OnOfflineValueCalculated);
                                _WaitTrigger.WaitOne();
                                attr.StopObserve(attr.AttrId, OnOfflineValueCalculated);
                            }
                        }
                    }
                    // else  it might be a method 
                } // End For
            }

            // Step 3 - Set all offline changes (for valid parameters only)
            Int32 iCntTotalDL = 0;
            CAttrVarValue VarValOff;
            Types.tAttributeFlags ttAttrFlag;
            Types.tParamFlags tePrmFlag;
            CAttrVarValue vValOnl;
            object oValue;
            string sLabel;
            CAttrVarLabel vstrLabel;
            if (_bRun)
            {
                // Every item is verified before step 4. One out-of-bounds value clears the run
                // flag, so no value is written in step 4.
                for (shCnt = 0; (_bRun) && (shCnt < shMenuCnt); shCnt++)
                {
                    shTLOId = _UDlMenu.GetItemAttribute_TLOId(shCnt);

                    // Check whether the parameter is Read Only
                    VarValOff = _db.GetAttrVarValue(Types.eOnOfflineIdx.OffLine, shTLOId);
                    if (VarValOff != null)
                    {
                        VarValOff.GetFlags(out ttAttrFlag, out tePrmFlag);
                        if ((tePrmFlag & Types.tParamFlags.READONLY_VARIABLE) == 0)
                        {
                            vValOnl = _db.GetAttrVarValue(Types.eOnOfflineIdx.OnLine, shTLOId);
                            // Only items with a write command take part in the download.
                            if ((vValOnl != null) && (vValOnl.GetWriteCmd() != null))
                            {
                                if (VarValOff is CAttrVarValueAsciiString || VarValOff is CAttrVarValuePackedAsciiString)
                                {
                                    oValue = VarValOff.GetValueString();
                                }
                                else
                                {
                                    oValue = VarValOff.GetValueAnyType();
                                }
                                // verify the valueByType
                                if (VarValOff.VerifyValue())
                                {
                                    vValOnl.SetValueAndFlags(oValue);
                                }
                                else
                                {
                                    // Report Error
                                    sLabel = string.Empty;
                                    vstrLabel = _db.GetAttr(CDataBase.TLOAttrTypeId2AttrId(shTLOId, (short)Types.enumTLOAttributeType.enLabel), Types.eOnOfflineIdx.OffLine) as CAttrVarLabel;
                                    if (vstrLabel != null)
                                    {
                                        sLabel = vstrLabel.GetValue();
                                    }
                                    // The message text is XML-escaped, so characters such as < and
                                    // & in the label are passed as entities.
                                    try
                                    {
                                        ((ISDKUserInteraction)_db.SDKManager).MessageBox(_db.ModuleID,
                                            System.Security.SecurityElement.Escape("Download not started because of an out of bounds value in parameter:" + sLabel),
                                            enumSDKMessageBoxTypes.enSMBTInfo,
                                            enumSDKMessageBoxButtonGroup.enSMBBGOKOnly,
                                            enumSDKMessageBoxButton.enSMBBNone);
                                    }
                                    catch (Exception)  // might get an exception because of parent Reset as result of the error above
                                    { }

                                    // Ends this loop. Steps 4 and the status check are skipped, so
                                    // the download returns false.
                                    _bRun = false;
                                }
                            }
                        }
                    }
                    // else  it might be a method 
                } // End For
            }

            // step 4 - write all offline changes to DD variables and on all affected variables
            if (_bRun)
            {
                // Reset here so that the final wait counts only callbacks from the writes in this
                // step.
                _iCntComplete = 0;
                // The keys are boxed short values, so lookups must also use short. A boxed int of
                // the same number does not match a boxed short in a Hashtable.
                Hashtable ht = new Hashtable();
                shMenuCnt = _UDlMenu.GetItemCount();
                _Progress.RangeStart(_ciPGDLSetValuesStart, _ciPGDLSetValuesFin, shMenuCnt);
                for (shCnt = 0; (_bRun) && (shCnt < shMenuCnt); shCnt++)
                {
                    shTLOId = _UDlMenu.GetItemAttribute_TLOId(shCnt);
                    if (!ht.ContainsKey(shTLOId))
                    {
                        VarValOff = _db.GetAttrVarValue(Types.eOnOfflineIdx.OffLine, shTLOId);
                        if (VarValOff != null)
                        {
                            VarValOff.GetFlags(out ttAttrFlag, out tePrmFlag);
                            if ((tePrmFlag & Types.tParamFlags.READONLY_VARIABLE) == 0)
                            {
                                vValOnl = _db.GetAttrVarValue(Types.eOnOfflineIdx.OnLine, shTLOId);
                                if (vValOnl != null)
                                {
                                    CCmd cmd = vValOnl.GetWriteCmd();
                                    if (cmd != null)
                                    {
                                        if (VarValOff is CAttrVarValueAsciiString || VarValOff is CAttrVarValuePackedAsciiString)
                                        {
                                            oValue = VarValOff.GetValueString();
                                        }
                                        else
                                        {
                                            oValue = VarValOff.GetValueAnyType();
                                        }

                                        // Counted before SetValue, so the total already includes
                                        // this write when its callback increments _iCntComplete.
                                        iCntTotalDL++;
                                        vValOnl.SetValue(oValue, OnSetValueUpdate);
                                        // Waits for OnSetValueUpdate or a cancel/offline signal
                                        // before the next write is issued.
                                        _WaitTrigger.WaitOne();

                                        // When EDIT_DISPLAY is clear, every variable carried by
                                        // this write command goes into ht. Later menu items with
                                        // those ids are then skipped, and their offline edit flags
                                        // are reset here.
                                        if ((vValOnl.ParamFlags & Types.tParamFlags.EDIT_DISPLAY) == 0)
                                        {
                                            for (int iLoop = 0; iLoop < cmd.WriteVarIds.Length; iLoop++)
                                            {
                                                short shWriteAttrId = cmd.WriteVarIds[iLoop];
                                                if (!ht.ContainsKey(shWriteAttrId))
                                                {
                                                    ht.Add(shWriteAttrId, null);

                                                    // Reset edit flags on the written variables to keep them in a clean state.
                                                    CAttrVarValue VarWriteVal = _db.GetAttrVarValue(Types.eOnOfflineIdx.OffLine, shWriteAttrId);
                                                    if (VarWriteVal != null)
                                                    {
                                                        VarWriteVal.ResetEditFlags();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // else  it might be a method
                        else
                        {
                            // An item without an offline value is run as a method if it has one
                            // online. Methods are not counted in the write total.
                            int iAttrId = CDataBase.TLOAttrTypeId2AttrId(shTLOId, (short)Types.enumTLOAttributeType.enItemArray);
                            CAttrMethodExec attrMethodExec = _db.GetAttr(iAttrId, Types.eOnOfflineIdx.OnLine) as CAttrMethodExec;
                            if (attrMethodExec != null)
                            {
                                _db.MethodMenuItemExecute(iAttrId, Types.eOnOfflineIdx.OnLine, OnMethodCompleted);
                                _WaitTrigger.WaitOne();
                                attrMethodExec = null;
                            }
                        }
                    } // End if
                    // The progress steps for every menu item, skipped or not, so it reaches 90
                    // after shMenuCnt steps.
                    _Progress.RangeStep();
                } // End for
                ht.Clear();
                ht = null;
            }

            // Now wait for all updates to be completed
            _WaitTrigger.Set();
            // The Set above makes the first pass return at once, so the counter is checked even if
            // all callbacks already arrived. With no writes, the loop exits after that pass.
            do
            {
                _WaitTrigger.WaitOne();
                _Progress.RangePosition(_iCntComplete);

            } while ((_bRun) && (iCntTotalDL != _iCntComplete));

            // Step 6 - Update all data in the dataset (for all valid parameters)
            RecalcDataSet(Types.eOnOfflineIdx.OnLine);
            // The dataset is recalculated and progress stopped even after a cancel.
            _Progress.Stop();

            // Check Down load status
            if (_bRun)
            {
                // Success requires the first byte of the offline status variable to equal the
                // download-succeeded value.
                CAttrVarValue attrVal = _db.GetAttrVarValue(Types.eOnOfflineIdx.OffLine, _db.GetTLOId(enumTLO.var_up_down_load_status));
                byte[] bBytes = attrVal.GetValueBytes();
                _bRun = (bBytes[0] == _db.GetValue(enumTLO.en_up_down_load_status_down_load_succeeded));
            }

            return _bRun;
        } // Download

        #endregion

        #region Local Methods ************************************************************

        //****************************************************************************
        /// <summary>
        /// RecalcDataSet
        ///     Method to recalculate the dataset.
        ///     Only valid after all parameters have values.
        /// </summary>
        //****************************************************************************
        private void RecalcDataSet(Types.eOnOfflineIdx onOffline)
        {
            _db.RecalcDataSet(onOffline);
        }

        //****************************************************************************
        /// <summary>
        /// OnSetValueUpdate
        ///     Update callback function used when setting the value of some parameters.
        /// </summary>
        //****************************************************************************
        private void OnSetValueUpdate(Types.IAttributeValueBase value, Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx onOffline)
        {
            // Debug.WriteLine is compiled only in debug builds, so this affects diagnostics only.
            if ((enFlags & Types.tParamFlags.EDIT_DISPLAY) != 0)
            {
                string strValueFromThisParameter = _db.GetTLOName(CDataBase.AttrId2TloId(iAttributeId));
                System.Diagnostics.Debug.WriteLine("Editing this: '" + strValueFromThisParameter + "' parameter caused EDIT_DISPLAY.");
            }

            // Each callback counts once; the download wait ends when the count equals the number
            // of SetValue calls.
            _iCntComplete++;
            _WaitTrigger.Set();
        }

        //****************************************************************************
        /// <summary>
        /// OnOfflineValueCalculated
        /// </summary>
        //****************************************************************************
        private void OnOfflineValueCalculated(Types.IAttributeValueBase val, Types.tAttributeFlags af, Types.tParamFlags pf, int i, Types.eOnOfflineIdx oi)
        {
            if (((pf & Types.tParamFlags.VARIABLE_INVALID) == 0) && ((af & Types.tAttributeFlags.UPDATED_NOW) == 0))
            {
                // Must have a valid offline value to continue
                _WaitTrigger.Set();
            }
        }

        //****************************************************************************
        /// <summary>
        /// OnMethodCompleted
        /// </summary>
        //****************************************************************************
        private void OnMethodCompleted(Types.eMethodExecStatus status)
        {
            // The status is ignored. The flag is set before signalling so GetParameters can tell
            // completion apart from other signals on the shared event.
            _bMethodDone = true;
            _WaitTrigger.Set();
        }

        //****************************************************************************
        /// <summary>
        /// OnDownloadUpdate
        /// </summary>
        //****************************************************************************
        private void OnDownloadUpdate(Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags, Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx byOnline)
        {
            // Used for both the upload and the download menu. Invalid or unknown updates, and
            // updates for other attribute ids, are ignored. The menu is stored before signalling
            // so the waiter can use it.
            if (((enFlags & (Types.tParamFlags.VARIABLE_INVALID | Types.tParamFlags.UPDATE_UNKNOWN)) == 0) &&
                (iAttributeId == _iUDlMenuItemId))
            {
                _UDlMenu = (CAttrMenuItems)newValue;
                _WaitTrigger.Set();
            }
        }

        #region Shared methods for download and upload *************************************

        //****************************************************************************
        /// <summary>
        /// OnUploadUpdate
        ///     Method used for all observers to indicate they have an update
        /// </summary>
        //****************************************************************************
        private void OnUploadUpdate(Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags, Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx byOnline)
        {
            // An update is accepted when neither DIRTY nor READ_ACTIVE is set, or whenever
            // EDIT_DISPLAY is set. Updates still in progress are ignored until a settled one
            // arrives.
            if (((enFlags & (Types.tParamFlags.PARAM_FLAG_DIRTY | Types.tParamFlags.PARAM_FLAG_VAR_READ_ACTIVE)) == 0) ||
                ((enFlags & Types.tParamFlags.EDIT_DISPLAY) != 0))
            {
                short shTLOId = CDataBase.AttrId2TloId(iAttributeId);

                // check if its one of our parameters
                short shAttrIdx = CDataBase.AttrId2AttrTypeId(iAttributeId);
                CParam p = null;
                CAttrUpd au = null;
                bool bFirstTime = false;
                // Thread safe the access to _htVars as we will also be deleting items in this list.
                lock (_htVars.SyncRoot)
                {
                    if (_htVars.Contains(shTLOId))
                    {
                        p = (CParam)_htVars[shTLOId];
                        au = AttrUpdFromIdx(p, shAttrIdx);
                        if ((enFlags & Types.tParamFlags.EDIT_DISPLAY) != 0)
                        {
                            string strValueFromThisParameter = _db.GetTLOName(shTLOId);
                            System.Diagnostics.Debug.WriteLine("Editing this: '" + strValueFromThisParameter + "' parameter caused EDIT_DISPLAY.");
                        }
                    }
                    // Only the first accepted update per attribute is counted. Later ones
                    // overwrite the stored value but leave the counter unchanged, so the total
                    // still matches the number of started observers.
                    bFirstTime = (au._bGotUpdate == false);
                    au._bGotUpdate = true;
                    // Validity is stored as a bool, read from either a variable or a method
                    // validity. GetParameters casts it back to bool.
                    if (shAttrIdx == (short)Types.enumTLOAttributeType.enValidityItem)
                    {
                        CAttrVarValidity attrVal = newValue as CAttrVarValidity;
                        if (attrVal != null)
                        {
                            au._oValue = attrVal.GetValue();
                        }
                        else
                        {
                            CAttrMethodValidity attrMeth = newValue as CAttrMethodValidity;
                            au._oValue = attrMeth.GetValue();
                        }
                    }
                    else
                    {
                        // Every other attribute type stores the attribute object itself.
                        au._oValue = newValue;
                    }
                }

                // Only count the first update event for parameters
                if (bFirstTime)
                {
                    // The signal is raised outside the lock, after the value is stored, so a woken
                    // waiter sees the update.
                    _iCntComplete++;
                    _WaitTrigger.Set();
                }
            }
        }

        //****************************************************************************
        /// <summary>
        /// GetValidities
        /// </summary>
        //****************************************************************************
        private void GetValidities()
        {
            // Clears any stale signal so the wait below returns only for the menu update, a cancel
            // or an offline call.
            _WaitTrigger.Reset();
            // The upload menu reuses the same id field and callback as the download menu.
            _iUDlMenuItemId = CDataBase.TLOAttrTypeId2AttrId(_db.GetTLOId(_csUpLoadMenuId), (short)Types.enumTLOAttributeType.enItemArray);
            Types.tAttributeFlags tAttrFlags;
            Types.tParamFlags tPrmFlags;
            _db.StartObserve(_iUDlMenuItemId, Types.eOnOfflineIdx.OffLine, OnDownloadUpdate, out tAttrFlags, out tPrmFlags);
            _WaitTrigger.WaitOne();
            _db.StopObserve(_iUDlMenuItemId, Types.eOnOfflineIdx.OffLine, OnDownloadUpdate);

            int iCntTotalGV = 0;
            _iCntComplete = 0;
            if (_bRun)
            {
                short shTlo;
                CAttrVarValue attrVal;

                // Start observing the validity of all menu items
                ushort shMenuCnt = _UDlMenu.GetItemCount();
                // Progress moves from 2 to 4 as observers are started, one step per menu item.
                _Progress.RangeStart(_ciPGULGetValiditiesStart, _ciPGULGetValiditiesWait, shMenuCnt);

                for (int iLoop = 0; (_bRun) && (iLoop < shMenuCnt); iLoop++)
                {
                    shTlo = _UDlMenu.GetItemAttribute_TLOId((ushort)iLoop);

                    // Observe Validity if value attribute exists
                    attrVal = _db.GetAttrVarValue(Types.eOnOfflineIdx.OffLine, shTlo);
                    // Items with an offline value become parameters. Items without one become
                    // parameters only if they are a method; others are not added to _htVars.
                    if (attrVal != null)
                    {
                        CParam p = new CParam(shTlo);
                        // Check validity attribute type
                        StartAttrObs(p, (short)Types.enumTLOAttributeType.enValidityItem, ref iCntTotalGV, true);
                    }
                    else
                    {
                        // If attrVal is null then it may be a method.
                        CAttrMethodExec me = _db.GetAttr(_db.GetTLOAttributeId(shTlo, (short)Types.enumTLOAttributeType.enItemArray), Types.eOnOfflineIdx.OffLine) as CAttrMethodExec;
                        if (me != null)
                        {
                            CParam p = new CParam(shTlo);
                            p._bIsMethod = true;
                            // Check validity attribute type
                            StartAttrObs(p, (short)Types.enumTLOAttributeType.enValidityItem, ref iCntTotalGV, true);
                        }
                        // Else.  Its may be a event (item array)
                    }
                    _Progress.RangeStep();
                } // End for
            }

            // Now wait for all updates to be completed
            _Progress.RangeStart(_ciPGULGetValiditiesWait, _ciPGULGetValiditiesFin, iCntTotalGV);
            // The Set lets the loop run once and exit if no observer was started. Otherwise it
            // waits until every started validity observer has reported once.
            _WaitTrigger.Set();
            do
            {
                _WaitTrigger.WaitOne();
                _Progress.RangePosition(_iCntComplete);
            } while ((_bRun) && (iCntTotalGV != _iCntComplete));
        }

        //****************************************************************************
        /// <summary>
        /// GetParameters
        /// </summary>
        //****************************************************************************
        private void GetParameters()
        {
            // Now get all parameter values, but only for those that have a valid validity
            int iCntTotalGP = 0;
            _iCntComplete = 0;
            IDictionaryEnumerator oEnum;
            CParam p;

            // Progress moves from 6 to 12 while observers are started, one step per parameter
            // advanced.
            lock (_htVars.SyncRoot)
            {
                _Progress.RangeStart(_ciPGULGetParametersStart, _ciPGULGetParametersWait, _htVars.Count);
            }

            oEnum = null;
            p = null;
            // Thread safe the access to _htVars as we can't alter this list while enumeration is in place
            lock (_htVars.SyncRoot)
            {
                // The enumerator is created and advanced only under the lock. StartAttrObs is
                // called with bAdd false in this loop, so the table is not modified while it is
                // being enumerated.
                oEnum = _htVars.GetEnumerator();
                if (oEnum.MoveNext())
                {
                    p = oEnum.Value as CParam;
                }
            }
            while (p != null)
            {
                CAttrUpd a = p._AuValidity;
                // The validity value must already be a bool. It is set either in OnUploadUpdate or
                // by StartAttrObs, which uses true when the DD has no validity attribute.
                if ((bool)a._oValue == true)
                {
                    // Methods with a true validity are executed online instead of observed. Other
                    // parameters get observers for their eight remaining attribute types.
                    if (p._bIsMethod)
                    {
                        int id = CDataBase.TLOAttrTypeId2AttrId(p._shTloId, (short)Types.enumTLOAttributeType.enItemArray);
                        CAttrMethodExec attrMethodExec = _db.GetAttr(id, Types.eOnOfflineIdx.OnLine) as CAttrMethodExec;
                        if (attrMethodExec != null)
                        {
                            // The flag is cleared before execution, because the shared event can
                            // also be signalled by late observer updates. Only OnMethodCompleted
                            // ends this wait, apart from cancel or offline.
                            _bMethodDone = false;
                            _db.MethodMenuItemExecute(id, Types.eOnOfflineIdx.OnLine, OnMethodCompleted);
                            while ((_bRun) && (!_bMethodDone))
                            {
                                _WaitTrigger.WaitOne();
                            }
                            attrMethodExec = null;
                        }
                    }
                    else
                    {
                        // Check label attribute type
                        StartAttrObs(p, (short)Types.enumTLOAttributeType.enLabel, ref iCntTotalGP, false);

                        // Check help attribute type
                        StartAttrObs(p, (short)Types.enumTLOAttributeType.enHelp, ref iCntTotalGP, false);

                        // Check value attribute type
                        StartAttrObs(p, (short)Types.enumTLOAttributeType.enValueItem, ref iCntTotalGP, false);

                        // Check units attribute type
                        StartAttrObs(p, (short)Types.enumTLOAttributeType.enUnits, ref iCntTotalGP, false);

                        // Check type attribute type
                        StartAttrObs(p, (short)Types.enumTLOAttributeType.enType, ref iCntTotalGP, false);

                        // Check range attribute type
                        StartAttrObs(p, (short)Types.enumTLOAttributeType.enRange, ref iCntTotalGP, false);

                        // Check enums attribute type
                        StartAttrObs(p, (short)Types.enumTLOAttributeType.enEnums, ref iCntTotalGP, false);

                        // Check handling attribute type
                        StartAttrObs(p, (short)Types.enumTLOAttributeType.enHandling, ref iCntTotalGP, false);
                    }
                }

                // Get next item if available
                lock (_htVars.SyncRoot)
                {
                    // Iteration stops early once the run flag is false.
                    if (oEnum.MoveNext() && _bRun)
                    {
                        p = oEnum.Value as CParam;
                        _Progress.RangeStep();
                    }
                    else
                    {
                        p = null;
                    }
                }
            }

            // Now wait for all updates to be completed
            _WaitTrigger.Set();
            // The first five wake-ups only count down, and the first of them is the Set just
            // above. On the sixth, the 12 to 98 range is rebased on the updates still outstanding.
            // For example, with 400 expected and 30 already in, the range covers 370 and the
            // position counts from 30. If the count completes in fewer than six wake-ups, the
            // second range is never started.
            int iLastCompleted = 0;
            int iDisplayLast = 5;
            do
            {
                _WaitTrigger.WaitOne();
                if (iDisplayLast <= 0)
                {
                    if (iDisplayLast == 0)
                    {
                        iLastCompleted = _iCntComplete;
                        _Progress.RangeStart(_ciPGULGetParametersWait, _ciPGULGetParametersFin, iCntTotalGP - iLastCompleted);
                        iDisplayLast--;
                    }
                    else
                    {
                        _Progress.RangePosition(_iCntComplete - iLastCompleted);
                    }
                }
                else
                {
                    iDisplayLast--;
                }
            } while ((_bRun) && (iCntTotalGP != _iCntComplete));
        }

        //****************************************************************************
        /// <summary>
        /// StopAllObs
        /// </summary>
        //****************************************************************************
        private void StopAllObs()
        {
            // Thread safe the access to _htVars.
            lock (_htVars.SyncRoot)
            {
                // Called under the lock. StopAttrObs releases only observers marked active, so
                // missing attribute types and observers that were never started are skipped.
                foreach (CParam p in _htVars.Values)
                {
                    // Stop observing value
                    StopAttrObs(p, (short)Types.enumTLOAttributeType.enValueItem);

                    // Stop observing validity
                    StopAttrObs(p, (short)Types.enumTLOAttributeType.enValidityItem);

                    // Stop observing units
                    StopAttrObs(p, (short)Types.enumTLOAttributeType.enUnits);

                    // Stop observing type
                    StopAttrObs(p, (short)Types.enumTLOAttributeType.enType);

                    // Stop observing range
                    StopAttrObs(p, (short)Types.enumTLOAttributeType.enRange);

                    // Stop observing labels
                    StopAttrObs(p, (short)Types.enumTLOAttributeType.enLabel);

                    // Stop observing help
                    StopAttrObs(p, (short)Types.enumTLOAttributeType.enHelp);

                    // Stop observing handling
                    StopAttrObs(p, (short)Types.enumTLOAttributeType.enHandling);

                    // Stop observing enums
                    StopAttrObs(p, (short)Types.enumTLOAttributeType.enEnums);
                }
            }
        }

        //****************************************************************************
        /// <summary>
        /// AttrUpdFromIdx
        /// 
        /// This method is used to centralize the mapping between the attribute type
        /// and its position into the CAttrUpd structure collection.
        /// <param name="p" parameter structure/param>
        /// <parm name="attridx" attribute type index.</param>
        /// <parm name="attrupdiptr" corresponding position into CAttrUpd structure collection.</param>
        /// </summary>
        //****************************************************************************
        private CAttrUpd AttrUpdFromIdx(CParam p, short attridx)
        {
            // Only the nine attribute types below map to an entry; any other type yields null.
            // Callers dereference the result, so only these types may be passed.
            CAttrUpd au = null;
            switch (attridx)
            {
                case (int)Types.enumTLOAttributeType.enValidityItem:
                    au = p._AuValidity;
                    break;

                case (int)Types.enumTLOAttributeType.enValueItem:
                    au = p._AuValue;
                    break;

                case (int)Types.enumTLOAttributeType.enUnits:
                    au = p._AuUnit;
                    break;

                case (int)Types.enumTLOAttributeType.enType:
                    au = p._AuType;
                    break;

                case (int)Types.enumTLOAttributeType.enRange:
                    au = p._AuRange;
                    break;

                case (int)Types.enumTLOAttributeType.enLabel:
                    au = p._AuLabel;
                    break;

                case (int)Types.enumTLOAttributeType.enHelp:
                    au = p._AuHelp;
                    break;

                case (int)Types.enumTLOAttributeType.enHandling:
                    au = p._AuHandling;
                    break;

                case (int)Types.enumTLOAttributeType.enEnums:
                    au = p._AuEnums;
                    break;
            }
            return au;
        }

        //****************************************************************************
        /// <summary>
        /// StartAttrObs
        /// </summary>
        //****************************************************************************
        private void StartAttrObs(CParam p, short attridx, ref Int32 iNumObsRunning, bool bAdd)
        {
            CAttrUpd au = AttrUpdFromIdx(p, attridx);
            int iAttrId = _db.GetTLOAttributeId(p._shTloId, attridx);
            // A zero id means the DD lacks this attribute type. It is marked as received with the
            // value true, so a missing validity counts as valid, and no observer or expected
            // update is added.
            if (iAttrId == 0)
            {
                // DD does not have this attribute type
                au._bHasAttr = false;
                au._bGotUpdate = true;
                au._oValue = true;
            }
            else
            {
                // The id is rebuilt with TLOAttrTypeId2AttrId, the same form StopAttrObs uses to
                // stop the observer.
                iAttrId = CDataBase.TLOAttrTypeId2AttrId(p._shTloId, attridx);
                au._bHasAttr = true;
            }

            Types.tAttributeFlags tAttrFlag;
            Types.tParamFlags evFlag;
            // Only the validity call passes bAdd, so each CParam enters _htVars once, keyed by its
            // TLO id.
            if (bAdd)
            {
                // Thread safe the access to _htVars.
                lock (_htVars.SyncRoot)
                {
                    _htVars.Add(p._shTloId, p);
                }
            }

            if (au._bHasAttr)
            {
                iNumObsRunning++;
                // Each started observer adds one expected first update, and its active flag is set
                // so StopAttrObs will release it.
                au._bObsActive = true;
                _db.StartObserve(iAttrId, Types.eOnOfflineIdx.OnLine, OnUploadUpdate, out tAttrFlag, out evFlag);
            }
        }

        //****************************************************************************
        /// <summary>
        /// StopAttrObs
        /// </summary>
        //****************************************************************************
        private void StopAttrObs(CParam p, short attridx)
        {
            CAttrUpd au = AttrUpdFromIdx(p, attridx);
            // The active flag is cleared after stopping, so calling this twice does not stop an
            // observer twice.
            if (au._bObsActive)
            {
                _db.StopObserve(CDataBase.TLOAttrTypeId2AttrId(p._shTloId, attridx), Types.eOnOfflineIdx.OnLine, OnUploadUpdate);
                au._bObsActive = false;
            }
        }

        #endregion

        #endregion
    }
}
