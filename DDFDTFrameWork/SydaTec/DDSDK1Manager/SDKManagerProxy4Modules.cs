/*
 * Wraps an SDK manager for a single module instance and reports itself as that module's
 * DD-processing object, so every menu, record, edit-display and write-as-one call passes through
 * here before reaching the real processing object. Most of these calls are passed straight on.
 * ExecuteMenuObject is the exception: when the module's audit trail is active, it reads the
 * parameter's current value from the device driver and substitutes a status wrapper for the
 * caller's async status. The wrapper writes variable-change and function-end audit events when the
 * operation's status is later set. User-interaction, online-request and audit-trail calls are
 * forwarded only if the wrapped manager implements the matching interface; otherwise they fall
 * back to neutral defaults.
 */
using System;

using DeviceDriverAccess;

using SDKTYPELIBLib;

namespace SydaTec.DDSDK1Manager
{
    /// <summary>
    /// This is a wrapper class for the ISDKManager of the SDK. 
    /// </summary>
    public class SDKManagerProxy4Modules : ISDKManager, ISDKUserInteraction, ISDKOnlineRequest, ISDKDDProcessing, ISDKAuditTrail
    {
        private ISDKManager _SDKManager = null;
        /// <summary>
        /// Cache for the wrapped manager's DD-processing object; it starts null and is filled on
        /// first use by internalDDProcessing.
        /// </summary>
        private ISDKDDProcessing _DDProcessing = null;

        private IDeviceDriver _DeviceDriver;
        /// <summary>
        /// Supplies the instance module id, the module object and the audit-trail flag used when
        /// building audit events.
        /// </summary>
        private SDKModuleInstanceData _ModuleInstanceData;

        /// <summary>
        /// Private but still reached by the nested status wrapper through its parent reference when
        /// it composes log entries.
        /// </summary>
        private SDKModuleInstanceData ModuleInstanceData
        {
            get { return _ModuleInstanceData; }
        }

        public SDKManagerProxy4Modules(ISDKManager sdkManager, IDeviceDriver deviceDriver, SDKModuleInstanceData moduleInstanceData)
        {
            _SDKManager = sdkManager;
            _DeviceDriver = deviceDriver;
            _ModuleInstanceData = moduleInstanceData;
            // Left null on purpose, so the wrapped manager's DDProcessing is not requested until
            // the first processing call arrives.
            _DDProcessing = null;
        }



        #region ISDKManager Members

        public ISDKCommServer CreateCommunicationObject()
        {
            return this._SDKManager.CreateCommunicationObject();
        }

        public ISDKDDInformation DDInformation
        {
            get { return this._SDKManager.DDInformation; }
        }

        /// <summary>
        /// Returns this proxy rather than the wrapped object, so callers' processing calls go
        /// through the interception in ExecuteMenuObject.
        /// </summary>
        public ISDKDDProcessing DDProcessing
        {
            get { return this; }
        }

        private ISDKDDProcessing internalDDProcessing
        {
            get
            {
                // Lazy fetch: the wrapped manager is asked only once; every later call reuses the
                // cached reference.
                if (_DDProcessing == null) _DDProcessing = _SDKManager.DDProcessing;
                return _DDProcessing;
            }
        }
        public enumSDKQueryDisconnectResult DestroyModule(string moduleID)
        {
            return this._SDKManager.DestroyModule(moduleID);
        }

        public void FdtPrint(string xmlDocument, ISDKAsyncStatus pAsyncStatus)
        {
            this._SDKManager.FdtPrint(xmlDocument, pAsyncStatus);
        }

        public string GetInstanceRelatedPath()
        {
            return this._SDKManager.GetInstanceRelatedPath();
        }

        public ISDKDDObjectID GetObjectID(enumSDKAccessType enAccessType, string bstrVarName)
        {
            return this._SDKManager.GetObjectID(enAccessType, bstrVarName);
        }

        public ISDKObjectObserver GetObjectObserver(ISDKDDObjectID pDDObject)
        {
            return this._SDKManager.GetObjectObserver(pDDObject);
        }

        public string GetProjectRelatedPath()
        {
            return this._SDKManager.GetProjectRelatedPath();
        }

        public void LockGUI()
        {
        }

        public void Print(object PrintData, int lType, ISDKAsyncStatus pAsyncStatus)
        {
            //not implemented
        }

        public void RequestModule(string moduleID, ISDKAsyncStatus pSDKAsyncObject)
        {
            this._SDKManager.RequestModule(moduleID, pSDKAsyncObject);
        }

        public void UnlockGUI()
        {
        }

        #endregion

        #region ISDKUserInteraction Members

        /// <summary>
        /// If the wrapped manager does not support user interaction, the method returns
        /// enumSDKMBBUnknown and no box is shown.
        /// </summary>
        public enumSDKMessageBoxButton MessageBox(string moduleID, string bstrText, enumSDKMessageBoxTypes enType, enumSDKMessageBoxButtonGroup enButtons, enumSDKMessageBoxButton enDefault)
        {
            enumSDKMessageBoxButton result = enumSDKMessageBoxButton.enumSDKMBBUnknown;
            if (_SDKManager is ISDKUserInteraction)
            {
                result = (_SDKManager as ISDKUserInteraction).MessageBox(moduleID, bstrText, enType, enButtons, enDefault);
            }
            return result;
        }

        public void ProgressBar(string moduleID, string bstrTitle, short sValue, bool bShow)
        {
            if (_SDKManager is ISDKUserInteraction) (_SDKManager as ISDKUserInteraction).ProgressBar(moduleID, bstrTitle, sValue, bShow);
        }

        public void ErrorMessage(string moduleID, string bstrErrorText)
        {
            if (_SDKManager is ISDKUserInteraction) (_SDKManager as ISDKUserInteraction).ErrorMessage(moduleID, bstrErrorText);
        }

        /// <summary>
        /// Reports false, meaning no private dialogs, when the wrapped manager lacks user
        /// interaction.
        /// </summary>
        public bool PrivateDialogEnabled()
        {
            bool result = false;
            if (_SDKManager is ISDKUserInteraction)
            {
                result = (_SDKManager as ISDKUserInteraction).PrivateDialogEnabled();
            }
            return result;
        }

        public enumSDKMessageBoxButton InputBox(string moduleID, string bstrText, enumSDKMessageBoxTypes enType, enumSDKMessageBoxButtonGroup enButtons, enumSDKMessageBoxButton enDefault, object varDefault, out object varResult)
        {
            // The out value must be assigned on every path, so it starts as null and stays null
            // when the call is not forwarded.
            varResult = null;
            enumSDKMessageBoxButton result = enumSDKMessageBoxButton.enumSDKMBBUnknown;
            if (_SDKManager is ISDKUserInteraction)
            {
                result = (_SDKManager as ISDKUserInteraction).InputBox(moduleID, bstrText, enType, enButtons, enDefault, varDefault, out varResult);
            }
            return result;
        }
        #endregion

        #region ISDKOnlineRequest Members

        public void RequestOnlineConnection(string bstrModuleId, bool bRequestsOnlineConnection, ISDKAsyncStatus pAsyncStatus)
        {
            if (_SDKManager is ISDKOnlineRequest) (_SDKManager as ISDKOnlineRequest).RequestOnlineConnection(bstrModuleId, bRequestsOnlineConnection, pAsyncStatus);
        }

        #endregion

        #region ISDKDDProcessing Members

        public void StartMenu(ISDKDDObjectID pMenuID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.StartMenu(pMenuID, pAsyncStatus);
        }

        public void EnterMenuObject(ISDKDDObjectID pMenuID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.EnterMenuObject(pMenuID, pElementID, pAsyncStatus);
        }

        /// <summary>
        /// The caller's async status is used unchanged unless the audit branch below swaps in a
        /// wrapper that logs when the operation completes.
        /// </summary>
        public void ExecuteMenuObject(ISDKDDObjectID pMenuID, ISDKDDObjectID pElementID, object NewValue, ISDKAsyncStatus pAsyncStatus)
        {
            ISDKAsyncStatus tempAsyncStatus = pAsyncStatus;
            // Audit tracking applies only when both ids are this library's SDKDDObjectID, whose
            // variable names the log needs, the element's access mode is enumSDKATRead and the
            // module has auditing switched on; otherwise the call is forwarded untouched.
            if (pMenuID is SDKDDObjectID && pElementID is SDKDDObjectID && (pElementID.AccessMode == enumSDKAccessType.enumSDKATRead) && _ModuleInstanceData.ModuleData.IsAuditTrailActive)
            {
                SDKDDObjectID varId = (SDKDDObjectID)pElementID;
                SDKDDObjectID menuId = (SDKDDObjectID)pMenuID;
                // A non-null new value is treated as a variable write; a null one as starting a
                // function.
                if (NewValue != null)
                {
                    Types.tAttributeFlags attrFlags;
                    Types.tParamFlags paramFlags;

                    Types.eOnOfflineIdx onOfflineIdx = (pElementID.AccessMode == enumSDKAccessType.enumSDKATReadOffline) ? Types.eOnOfflineIdx.offlineIdx : Types.eOnOfflineIdx.onlineIdx;
                    // Maps the element's numeric id to the attribute id of its value, so the
                    // device driver can be asked for the value held before the write.
                    int attrId = _DeviceDriver.GetTLOAttributeId(Convert.ToInt16(pElementID.ID), (short)Types.eParamType.attrValue);

                    Types.IAttributeValueBase oldValue = _DeviceDriver.TriggerObserve(attrId, onOfflineIdx, out attrFlags, out paramFlags);
                    // Only single values have a string form here; for any other value type no
                    // wrapper is created and the write is not audited.
                    if (oldValue is Types.IAttrValueSingleValueBase)
                    {
                        string oldStringValue = ((Types.IAttrValueSingleValueBase)oldValue).GetValueString();
                        // The old and new values are captured as strings now; the variable event
                        // is written only once the processing layer sets a success status on the
                        // wrapper.
                        tempAsyncStatus = new SDKManagerProxyAsyncStatus(this, pAsyncStatus, (ISDKAuditTrail)_SDKManager, varId._strVarName, menuId._strVarName, oldStringValue, NewValue.ToString());
                    }
                }
                else
                {
                    // this is a function
                    if (_SDKManager is ISDKAuditTrail)
                    {
                        // Start entry is written immediately; for instance module "M1", menu
                        // "Setup" and element "Reset" the text is "M1\Setup\Reset Start", and the
                        // matching End entry comes from the wrapper.
                        string strFuncName = _ModuleInstanceData.InstanceModuleId + "\\" + menuId._strVarName + "\\" + varId._strVarName + " Start";
                        ((ISDKAuditTrail)_SDKManager).AuditTrailFunctionEvent(_ModuleInstanceData.Module, varId._strVarName, menuId._strVarName, strFuncName);
                    }
                    tempAsyncStatus = new SDKManagerProxyAsyncStatus(this, pAsyncStatus, (ISDKAuditTrail)_SDKManager, varId._strVarName, menuId._strVarName);
                }
            }
            // Always reached, so the operation runs whether or not auditing was set up; only the
            // status object passed along differs.
            this.internalDDProcessing.ExecuteMenuObject(pMenuID, pElementID, NewValue, tempAsyncStatus);
        }

        public void ExitMenuObject(ISDKDDObjectID pMenuID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.ExitMenuObject(pMenuID, pElementID, pAsyncStatus);
        }

        public void ExitMenu(ISDKDDObjectID pMenuID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.ExitMenu(pMenuID, pAsyncStatus);
        }

        public void StartWriteAsOne(ISDKDDObjectID pWriteAsOneID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.StartWriteAsOne(pWriteAsOneID, pAsyncStatus);
        }

        public void ExitWriteAsOne(ISDKDDObjectID pWriteAsOneID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.ExitWriteAsOne(pWriteAsOneID, pAsyncStatus);
        }

        public void ExitWriteAsOneObject(ISDKDDObjectID pWriteAsOneID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.ExitWriteAsOneObject(pWriteAsOneID, pElementID, pAsyncStatus);
        }

        public void ExecuteEditDisplayObject(ISDKDDObjectID pEditDisplayID, ISDKDDObjectID pElementID, object NewValue, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.ExecuteEditDisplayObject(pEditDisplayID, pElementID, NewValue, pAsyncStatus);
        }

        public ISDKDDObjectID GetDDObjectIDFromName(enumSDKAccessType AccessMode, string ObjectName)
        {
            return this.internalDDProcessing.GetDDObjectIDFromName(AccessMode, ObjectName);
        }

        public void EnterRecordObject(ISDKDDObjectID pRecordID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.EnterRecordObject(pRecordID, pElementID, pAsyncStatus);
        }

        public void ExitRecordObject(ISDKDDObjectID pRecordID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.ExitRecordObject(pRecordID, pElementID, pAsyncStatus);
        }

        public void ExecuteRecordObject(ISDKDDObjectID pRecordID, ISDKDDObjectID pElementID, object NewValue, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.ExecuteRecordObject(pRecordID, pElementID, NewValue, pAsyncStatus);
        }

        public ISDKDDObjectID GetDDObjectIDFromID(enumSDKAccessType AccessMode, int ID)
        {
            return this.internalDDProcessing.GetDDObjectIDFromID(AccessMode, ID);
        }

        public void ExitRecord(ISDKDDObjectID pRecordID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.ExitRecord(pRecordID, pAsyncStatus);
        }

        public void StartRecord(ISDKDDObjectID pRecordID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.StartRecord(pRecordID, pAsyncStatus);
        }

        public void ExitEditDisplay(ISDKDDObjectID pEditDisplayID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.ExitEditDisplay(pEditDisplayID, pAsyncStatus);
        }

        public void ExitEditDisplayObject(ISDKDDObjectID pEditDisplayID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.ExitEditDisplayObject(pEditDisplayID, pElementID, pAsyncStatus);
        }

        public void EnterEditDisplayObject(ISDKDDObjectID pEditDisplayID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.EnterEditDisplayObject(pEditDisplayID, pElementID, pAsyncStatus);
        }

        public void ExecuteWriteAsOneObject(ISDKDDObjectID pWriteAsOneID, ISDKDDObjectID pElementID, object NewValue, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.ExecuteWriteAsOneObject(pWriteAsOneID, pElementID, NewValue, pAsyncStatus);
        }

        public void StartEditDisplay(ISDKDDObjectID pEditDisplayID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.StartEditDisplay(pEditDisplayID, pAsyncStatus);
        }

        public void EnterWriteAsOneObject(ISDKDDObjectID pWriteAsOneID, ISDKDDObjectID pElementID, ISDKAsyncStatus pAsyncStatus)
        {
            this.internalDDProcessing.EnterWriteAsOneObject(pWriteAsOneID, pElementID, pAsyncStatus);
        }

        #endregion

        #region ISDKAuditTrail Members

        /// <summary>
        /// Forwarded to the wrapped manager only if it implements the audit interface; otherwise
        /// the event is dropped.
        /// </summary>
        public void AuditTrailVariableEvent(ISDKModule pModule, string strVarKey, string strMenuKey, string strDisplay, string strFromValue, string strToValue)
        {
            if (_SDKManager is ISDKAuditTrail)
            {
                (_SDKManager as ISDKAuditTrail).AuditTrailVariableEvent(pModule, strVarKey, strMenuKey, strDisplay, strFromValue, strToValue);
            }
        }

        public void AuditTrailFunctionEvent(ISDKModule pModule, string strVarKey, string strMenuKey, string strDisplay)
        {
            if (_SDKManager is ISDKAuditTrail)
            {
                (_SDKManager as ISDKAuditTrail).AuditTrailFunctionEvent(pModule, strVarKey, strMenuKey, strDisplay);
            }
        }

        #endregion

        /// <summary>
        /// Decorates a caller's async status: data and error properties pass through, and setting
        /// Status also records an audit event for the variable or function it was created for.
        /// </summary>
        private class SDKManagerProxyAsyncStatus : ISDKAsyncStatus
        {
            private ISDKAsyncStatus _OrigAsyncStatus;
            private ISDKAuditTrail _AuditTrail;
            private SDKManagerProxy4Modules _Parent;
            private string _strKey;
            private string _strMenuKey;
            private string _strOldValue;
            private string _strNewValue;
            /// <summary>
            /// Fixed by the constructor used: the seven-argument one marks a variable write with
            /// old and new values, the five-argument one marks a function call.
            /// </summary>
            private readonly bool _bIsVaraible;
            private bool IsVariable { get { return _bIsVaraible; } }
            private bool IsFunction { get { return !_bIsVaraible; } }

            public SDKManagerProxyAsyncStatus(SDKManagerProxy4Modules parent, ISDKAsyncStatus asyncStatus, ISDKAuditTrail auditTrail, string strKey, string strMenuKey, string strOldValue, string strNewValue)
            {
                _Parent = parent;
                _OrigAsyncStatus = asyncStatus;
                _AuditTrail = auditTrail;
                _strKey = strKey;
                _strMenuKey = strMenuKey;
                _strOldValue = strOldValue;
                _strNewValue = strNewValue;
                _bIsVaraible = true;
            }

            public SDKManagerProxyAsyncStatus(SDKManagerProxy4Modules parent, ISDKAsyncStatus asyncStatus, ISDKAuditTrail auditTrail, string strKey, string strMenuKey)
            {
                _Parent = parent;
                _OrigAsyncStatus = asyncStatus;
                _AuditTrail = auditTrail;
                _strKey = strKey;
                _strMenuKey = strMenuKey;
                _bIsVaraible = false;
            }

            #region ISDKAsyncStatus Members

            public object WorkerData
            {
                get
                {
                    // Every getter copes with a missing original status by returning null, and
                    // every setter then does nothing.
                    if (_OrigAsyncStatus == null) return null;
                    return _OrigAsyncStatus.WorkerData;
                }
                set
                {
                    if (_OrigAsyncStatus != null) _OrigAsyncStatus.WorkerData = value;
                }
            }

            public object Result
            {
                get
                {
                    if (_OrigAsyncStatus == null) return null;
                    return _OrigAsyncStatus.Result;
                }
                set
                {
                    if (_OrigAsyncStatus != null) _OrigAsyncStatus.Result = value;
                }
            }
            public object OwnerData
            {
                get
                {
                    if (_OrigAsyncStatus == null) return null;
                    return _OrigAsyncStatus.OwnerData;
                }
                set
                {
                    if (_OrigAsyncStatus != null) _OrigAsyncStatus.OwnerData = value;
                }
            }

            public string ErrorInformation
            {
                get
                {
                    if (_OrigAsyncStatus == null) return null;
                    return _OrigAsyncStatus.ErrorInformation;
                }
                set
                {
                    if (_OrigAsyncStatus != null) _OrigAsyncStatus.ErrorInformation = value;
                }
            }

            public enumSDKAsyncStatus Status
            {
                get
                {
                    // With no original status to ask, the wrapper reports an error.
                    if (_OrigAsyncStatus == null) return enumSDKAsyncStatus.enumSDKASError;
                    return _OrigAsyncStatus.Status;
                }
                set
                {
                    // The caller's status is updated first; the audit event is written afterwards,
                    // even when there is no original status.
                    if (_OrigAsyncStatus != null) _OrigAsyncStatus.Status = value;
                    string logString = string.Empty;
                    // An entry is written each time Status is set to a matching value, so setting
                    // it twice writes two entries; statuses not listed here write none.
                    switch (value)
                    {
                        case enumSDKAsyncStatus.enumSDKASOk:
                        case enumSDKAsyncStatus.enumSDKASCompletedWithErrors:
                            // A variable's display text is its path without a suffix, such as
                            // "M1\Setup\Gain", and carries the old and new value strings captured
                            // before the write.
                            if (IsVariable)
                            {
                                logString = _Parent.ModuleInstanceData.InstanceModuleId + "\\" + _strMenuKey + "\\" + _strKey;
                                _AuditTrail.AuditTrailVariableEvent(_Parent.ModuleInstanceData.Module, _strKey, _strMenuKey, logString, _strOldValue, _strNewValue);
                            }
                            if (IsFunction)
                            {
                                logString = _Parent.ModuleInstanceData.InstanceModuleId + "\\" + _strMenuKey + "\\" + _strKey + " End (success)";
                                _AuditTrail.AuditTrailFunctionEvent(_Parent.ModuleInstanceData.Module, _strKey, _strMenuKey, logString);
                            }
                            break;
                        // On error only function calls get an End entry; a failed variable write
                        // is not logged, because no value change took place.
                        case enumSDKAsyncStatus.enumSDKASError:
                            if (IsFunction)
                            {
                                logString = _Parent.ModuleInstanceData.InstanceModuleId + "\\" + _strMenuKey + "\\" + _strKey + " End (error)";
                                _AuditTrail.AuditTrailFunctionEvent(_Parent.ModuleInstanceData.Module, _strKey, _strMenuKey, logString);
                            }
                            break;
                    }
                }
            }
            #endregion
        }
    }
}
