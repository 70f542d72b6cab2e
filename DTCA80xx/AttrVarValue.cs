using System;
using System.Text;
using System.Collections;

using Types;

namespace DeviceDriver
{
    /// <summary>
    /// 
    /// </summary>
    public class CAttrVarValue :
        CAttr,
        IAttrValueSingleValueBase
    {
        protected const int _ciSizeOfUint32 = 4;

        /// <summary>
        /// 
        /// </summary>
        protected object _value = null;

        /// <summary>
        /// 
        /// </summary>
        protected bool _bValueChanged = false;

        /// <summary>
        /// 
        /// </summary>
        private ArrayList _alReadCmds = new ArrayList();

        /// <summary>
        /// 
        /// </summary>
        private ArrayList _alWriteCmds = new ArrayList();

        /// <summary>
        /// 
        /// </summary>
        private Queue _quWrite = new Queue();

        /// <summary>
        /// 
        /// </summary>
        private byte _byLastResponseCode = (byte)eResponseCode.RESP_NO_ERROR;

        /// <summary>
        /// 
        /// </summary>
        private System.DateTime _oTimeStampRead = System.DateTime.MinValue;

        /// <summary>
        /// instead of separated varibles bVariableClass and bConstant --> somewhere in the code there are different values used for '0'
        /// </summary>
        private bool _bReadOnly = false;

        /// <summary>
        /// 
        /// </summary>
        private ArrayList _alRefreshRelations = new ArrayList();

        /// <summary>
        /// 
        /// </summary>
        private enumTLO _TLO = enumTLO.empty;

        /// <summary>
        /// 
        /// </summary>
        private bool _bEditErrorSet = false;

        /// <summary>
        /// 
        /// </summary>
        public delegate void delPostRead(ref bool bRun, ref bool bSucc, ref byte byRspCode, ref string sResponseCodeMessage);

        /// <summary>
        /// 
        /// </summary>
        public event delPostRead OnPostRead;

        /// <summary>
        /// 
        /// </summary>
        protected CAttrVarValue(object Value) : base((short)tAttributeId.ID_VAR_VALUE)
        {
            // The constructor is protected, so only subclasses create instances with an initial
            // value.
            _value = Value;
        }

        /// <summary>
        /// duplication constructor
        /// </summary>
        /// <param name="src"></param>
        public CAttrVarValue(CAttrVarValue src) : base(src)
        {
            _value = src._value;
            _bReadOnly = src._bReadOnly;
            // The lists are assigned by reference, so a copy shares its read commands, write
            // commands and refresh relations with the source, and adding to either one changes
            // both. _quWrite, the response code, the read time stamp and the change flag are not
            // copied and start fresh.
            _alReadCmds = src._alReadCmds;
            _alWriteCmds = src._alWriteCmds;
            _alRefreshRelations = src._alRefreshRelations;
            _TLO = src._TLO;
            // Delegates are immutable, so the copy keeps the subscribers present at this moment.
            // Later subscriptions on either object do not reach the other.
            OnPostRead = src.OnPostRead;
        }

        /// <summary>
        /// 
        /// </summary>
        public override CAttr Copy()
        {
            return new CAttrVarValue(this);
        }

        /// <summary>
        /// returns a shallow copy in case that this attribute is just a cross reference,
        /// otherwise null
        /// </summary>
        public override CAttr GetCopiedRef()
        {
            CAttr retVal = null;
            if( SingleStorage )
            {	// only cross references to the same source may call GetCopiedRef, this applies to normal attributes too
                retVal = this;
            }
            else
            {
                retVal = _CopiedRef;
            }
            return retVal;
        }

        /// <summary>
        /// 
        /// </summary>
        public void SetValueAndFlags(object value)
        {
            ValueSetValue(value);

            _enAttrFlags &= ~tAttributeFlags.ATTR_FLAG_READ_ERROR;

            // Online, an accepted value counts as a finished read that is no longer dirty.
            // Offline, it counts as edited and synchronized with no write in progress.
            if (OnOffline == eOnOfflineIdx.variableOnline)
            {
                _enParamFlags |= tParamFlags.PARAM_FLAG_VAR_READ_DONE;

                _enParamFlags &= ~(tParamFlags.PARAM_FLAG_VAR_READ_ACTIVE | tParamFlags.PARAM_FLAG_DIRTY);
            }
            else
            {
                _enParamFlags |= (tParamFlags.PARAM_FLAG_SYNCHRONIZED | tParamFlags.PARAM_FLAG_EDIT_ACTIVE);

                _enParamFlags &= ~(tParamFlags.PARAM_FLAG_WRITE_ACTIVE | tParamFlags.PARAM_FLAG_WRITE_DONE);

            }
        }

        /// <summary>
        /// 
        /// </summary>
        public void SetDynamic()
        {
            _enParamFlags |= tParamFlags.PARAM_FLAG_DYNAMIC;
        }

        /// <summary>
        /// 
        /// </summary>
        public void EditActive()
        {
            _enParamFlags |= (tParamFlags.PARAM_FLAG_EDIT_ACTIVE | tParamFlags.PARAM_FLAG_EDIT_COMMITED);
            // Starting an edit clears the write-active and read-active flags.
            _enParamFlags &= ~(tParamFlags.PARAM_FLAG_WRITE_ACTIVE | tParamFlags.PARAM_FLAG_VAR_READ_ACTIVE);
        }

        /// <summary>
        /// 
        /// </summary>
        public void EditDone()
        {
            _enParamFlags &= ~(tParamFlags.PARAM_FLAG_EDIT_ACTIVE | tParamFlags.PARAM_FLAG_EDIT_COMMITED);
        }

        /// <summary>
        /// 
        /// </summary>
        public void SetTemporary()
        {
            // A temporary variable is also local and non-persistent. Online, SetValue therefore
            // never sends it to the device, and offline it is not marked as edited.
            _enParamFlags |= (tParamFlags.PARAM_FLAG_NON_PERSISTENT | tParamFlags.PARAM_FLAG_TEMPORARY | tParamFlags.PARAM_FLAG_LOCAL);
        }

        /// <summary>
        /// 
        /// </summary>
        public void SetNonPersistent()
        {
            _enParamFlags |= tParamFlags.PARAM_FLAG_NON_PERSISTENT;
        }

        /// <summary>
        /// 
        /// </summary>
        public void SetLocal()
        {
            _enParamFlags |= tParamFlags.PARAM_FLAG_LOCAL;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void ValueSetValue(object value)
        {
            if (!this.Constant)
            {
                // Object operands compare by reference, so a newly boxed equal value still counts
                // as a change. Only the same instance does not. Constant variables ignore every
                // write.
                if (_value != value)
                {
                    _bValueChanged = true;
                }
                _value = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual int ByteSize
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual byte[] GetValueBytes()
        {
            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual bool SetValueBytes(byte[] bytes, ref int iStartIndex)
        {
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        public byte[] ByteArrayValue
        {
            get
            {
                return this.GetValueBytes();
            }
            set
            {
                // The index advanced by SetValueBytes is discarded, and the array is always read
                // from offset 0.
                int i = 0;
                SetValueBytes(value, ref i);
            }
        }

        /// <summary>
        /// instead of separated varibles bVariableClass and bConstant --> somewhere in the code there are different values used for '0'
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return _bReadOnly;
            }
            set
            {
                _bReadOnly = value;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public string HexStringValue
        {
            get
            {
                return ConvertByteArrayToString(ByteArrayValue);
            }
            set
            {
                // An odd-length hex string passes null to SetValueBytes.
                ByteArrayValue = ConvertStringToByteArray(value);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public byte LastResponseCode
        {
            get
            {
                return _byLastResponseCode;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public System.DateTime TimeStampRead
        {
            get
            {
                return _oTimeStampRead;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public void AddReadCmd(CCmd cmd)
        {
            _alReadCmds.Add(cmd);
            // A variable that can be read from the device is not constant, so ValueSetValue stores
            // values for it.
            this.Constant = false;
        }

        /// <summary>
        /// 
        /// </summary>
        public void AddWriteCmd(CCmd cmd)
        {
            _alWriteCmds.Add(cmd);
        }

        /// <summary>
        /// 
        /// </summary>
        public CCmd GetReadCmd()
        {
            CCmd retVal = null;
            // Only the first registered read command is used; the result is null when none exist.
            if (_alReadCmds.Count > 0)
            {
                retVal = (CCmd)_alReadCmds[0];
            }
            return retVal;
        }

        /// <summary>
        /// returns the write command with the fewest write varIDs. This is caused by
        /// an existing preference for type-specific commands over generic commands
        /// </summary>
        public CCmd GetWriteCmd()
        {
            CCmd retVal = null;

            int iSmallest = 0;
            // Picks the command with the fewest write var IDs, and ties keep the earliest added.
            // Example: lengths 3, 1, 1 select the second. Returns null when none are registered.
            for (int i = 0; i < _alWriteCmds.Count; i++)
            {
                if (null == retVal)
                {
                    retVal = (CCmd)_alWriteCmds[i];
                    iSmallest = retVal.WriteVarIds.Length;
                }
                else
                {
                    if (((CCmd)_alWriteCmds[i]).WriteVarIds.Length < iSmallest)
                    {
                        retVal = (CCmd)_alWriteCmds[i];
                        iSmallest = retVal.WriteVarIds.Length;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        ///  called by the dialog to write a new value to the device
        ///  entry point to write data to the device, here you have to check for the correct type, etc...
        /// </summary>
        public virtual void SetValue(object value, tSetValueCallBack callBack)
        {
            bool b = CheckTypeAndRange(value);

            // Invalid values end here both online and offline. Nothing is stored, but callBack and
            // CallUpdate still run so the dialog can close with the validation state.
            if (!b || this.OnOffline == eOnOfflineIdx.variableOffline)
            {
                if (b)
                {
                    ValueSetValue(value);

                    // Non-persistent variables, temporary ones included, are stored without being
                    // marked as edited.
                    if (0 == (_enParamFlags & tParamFlags.PARAM_FLAG_NON_PERSISTENT))
                    {
                        _enParamFlags |= tParamFlags.PARAM_FLAG_EDIT_ACTIVE;
                    }                    
                                        
                    _enParamFlags |= tParamFlags.PARAM_FLAG_SYNCHRONIZED;
                    _enParamFlags &= ~tParamFlags.PARAM_FLAG_WRITE_ACTIVE;

                    RunRefreshRelations();
                }

                // call the setvalue callbackfunction. The dialog will allways close after a setvalue
                if (callBack != null)
                {
                    try
                    {
                        // The validation bit is added when the local check failed, so the dialog
                        // sees the error. Exceptions from the callback are swallowed so CallUpdate
                        // still runs.
                        callBack(this, this.ParamFlags | (_bEditErrorSet ? tParamFlags.PARAM_FLAG_VALIDATION : 0), this.AttrId, this.OnOffline);
                    }
                    catch (Exception) { }
                }
                CallUpdate();
            } //  if (!b || this.OnOffline == eOnOfflineIdx.variableOffline) 
            else
            {
                // Local variables never reach the device. WriteActiveInc and the write-side
                // CommunicationDone, which decrements again, keep the write-active counter
                // balanced. CommunicationDone also raises the update.
                if (0 != (_enParamFlags & tParamFlags.PARAM_FLAG_LOCAL))
                {
                    ValueSetValue(value);
                    WriteActiveInc();
                    CommunicationDone(true, (byte)eResponseCode.RESP_NO_ERROR, false);
                    RunRefreshRelations();
                    if (callBack != null)
                    {
                        try
                        {
                            callBack(this, this.ParamFlags, this.AttrId, this.OnOffline);
                        }
                        catch (Exception) { }
                    }
                    return;
                }

                StrucSetValueItem SVI = new StrucSetValueItem();
                SVI._callBack = callBack;
                SVI._value = value;
                SVI._cmd = GetWriteCmd();
                // With no write command registered, nothing is queued and callBack is never
                // invoked.
                if (SVI._cmd != null)
                {
                    lock (_quWrite.SyncRoot)
                    {
                        _quWrite.Enqueue(SVI);
                    }

                    // Passing true starts an observer on every write parameter not yet read, and
                    // their callbacks retry CheckWriteStart later. If all parameters are ready,
                    // the write starts now.
                    if (CmdHasAllRequiredWriteParameters(SVI._cmd, true))
                    {
                        CheckWriteStart();
                    }
                }
            }
        }

        /// <summary>
        /// this is true if the command has 
        ///  all varialbe makred write observer attributes in reach upload state, and
        ///  also has all variable dependend read observer attributes in reach upload state we need
        ///  when the command uses any checksums for read commands
        /// </summary>
        private bool CmdHasAllRequiredWriteParameters(CCmd writeCmd, bool bStartObserver)
        {
            bool bResult = true;
            short shThisTloId = CDataBase.AttrId2TloId(this.AttrId);
            for (int i = 0; i < writeCmd.WriteVarIds.Length; i++)
            {
                // The variable being written does not wait on itself.
                if (shThisTloId != writeCmd.WriteVarIds[i])
                {
                    CAttrVarValue vv = DataBase.GetAttrVarValue(eOnOfflineIdx.variableOnline, writeCmd.WriteVarIds[i]);
                    if (vv != null)
                    {
                        if ( 0 == (vv._enParamFlags & tParamFlags.PARAM_FLAG_VAR_READ_DONE) ||
                             0 != (vv._enParamFlags & tParamFlags.PARAM_FLAG_DIRTY) )
                        {
                            // Read-only and constant parameters never block a write, even when
                            // unread or dirty. Parameters not found in the online set are ignored.
                            if (!vv.ReadOnly && !vv.Constant)
                            {
                                bResult = false;
                                // Without observers the search can stop at the first missing
                                // parameter. With them it must continue, so that every missing one
                                // gets observed.
                                if (bStartObserver)
                                {
                                    vv.StartObserve(vv.AttrId, new tObserverCallBack(ObserverCallBack));
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }

                }

            }
            return bResult;
        }// CmdHasAllRequiredWriteParameters 

        /// <summary>
        /// callback function used when CmdHasAllRequiredWriteParameters with StartObserver = true
        /// </summary>
        private void ObserverCallBack(IAttributeValueBase val, tAttributeFlags attrFlags, tParamFlags paramFlags, int attr, eOnOfflineIdx onOffline)
        {		
            // This acts only once the observed parameter has been read and is not dirty.
            if ( !(0 == (paramFlags & tParamFlags.PARAM_FLAG_VAR_READ_DONE) ||
                   0 != (paramFlags & tParamFlags.PARAM_FLAG_DIRTY)) )
            {
                // A new delegate for the same method and target compares equal to the one passed
                // to StartObserve, so StopObserve can remove it.
                CAttrVarValue vv = DataBase.GetAttr(attr, onOffline) as CAttrVarValue;
                if (vv != null)
                { // no chance to touch the next variable if we did not receive it yet, so we have
                    // to stop this one observer
                    vv.StopObserve(attr, new tObserverCallBack(ObserverCallBack));
                    CheckWriteStart();
                }
            }
        } // ObserverCallBack 

        private struct StrucSetValueItem
        {
            public object _value;
            public tSetValueCallBack _callBack;
            public CCmd _cmd;
        }

        /// <summary>
        /// Checks the WriteQueue and puts a new command to the communication queue
        /// </summary>
        private void CheckWriteStart()
        {
            StrucSetValueItem SVI;
            SVI = new StrucSetValueItem();

            bool bStart = false;
            lock (_quWrite.SyncRoot)
            {
                if (_quWrite.Count > 0)
                {
                    // Only the head of the queue is examined, so writes keep their order. A later
                    // value never starts while an earlier one still waits for its parameters.
                    SVI = (StrucSetValueItem)_quWrite.Peek();
                    if (CmdHasAllRequiredWriteParameters(SVI._cmd, false))
                    {
                        _quWrite.Dequeue();
                        bStart = true;
                    }
                }
            }		

            if (bStart)
            {	
                // set all write values to active
                for (int i = 0; i < SVI._cmd.WriteVarIds.Length; i++)
                {
                    CAttrVarValue vv = DataBase.GetAttrVarValue(eOnOfflineIdx.variableOnline, SVI._cmd.WriteVarIds[i]);
                    if (vv != null)
                    {
                        vv.WriteActiveInc();                       
                    }								
                }

                // set all read values to active, e.g. for the Checksum
                if (SVI._cmd.ReadVarIds != null)
                {
                    for (int i = 0; i < SVI._cmd.ReadVarIds.Length; i++)
                    {
                        CAttrVarValue vv = DataBase.GetAttrVarValue(eOnOfflineIdx.variableOnline, SVI._cmd.ReadVarIds[i]);
                        if (vv != null)
                        {
                            vv.ReadActiveInc();
                        }								
                    }
                }

                DataBase.AddWriteTransactionRequest(new CCmdQueueItem(this.DataBase, SVI._cmd, this, SVI._value, SVI._callBack));
                // Monitor locks are reentrant, so the recursive call below can take this lock
                // again on the same thread without blocking. Each further ready entry adds one
                // level of recursion.
                lock (_quWrite.SyncRoot)
                {
                    // requested attribute will be given away to transfer-queue or discarded completely,
                    // anyway: already removed from _quWrite above

                    if (_quWrite.Count > 0)
                    {
                        // more value sets pending: rekursion:
                        CheckWriteStart();
                    }
                }
            }
        } // CheckWriteStart

        /// <summary>
        /// this method checks the type and range of the used value
        /// is useful if there is an entry in the TLOVariableid-Datafield
        /// </summary>
        protected virtual bool CheckTypeAndRange(object value)
        {
            bool retVal = CheckValueType(value);
            if (retVal)
            {
                bool bRangeChecked = false;
                int iRangeAttrId = DataBase.GetTLOAttributeId(CDataBase.AttrId2TloId(this.AttrId), (int)tTagId.TAG_VAR_TYPERANGEID);
                if (iRangeAttrId != 0)
                {
                    CAttrVarRange enumeration = DataBase.GetAttr(iRangeAttrId, this.OnOffline) as CAttrVarRange;
                    if (enumeration != null)
                    {
                        // The loop stops at the first range item that has a bound and accepts the
                        // value. A failing item lets the next one try, so the value passes if any
                        // one range accepts it. If all fail, the last result stands. Items with
                        // both bounds missing are skipped and leave retVal unchanged.
                        for (ushort i = 0; !(bRangeChecked && retVal) && i < enumeration.GetItemCount(); i++)
                        {
                            CAttrVarValue lowRange = null;
                            CAttrVarValue upRange = null;
                            int iMinAttrId = enumeration.GetMinimumAttributeId(i);
                            int iMaxAttrId = enumeration.GetMaximumAttributeId(i);
                            if (iMinAttrId != 0)
                            {
                                lowRange = DataBase.GetAttr(iMinAttrId, this.OnOffline) as CAttrVarValue;
                            }
                            if (iMaxAttrId != 0)
                            {
                                upRange = DataBase.GetAttr(iMaxAttrId, this.OnOffline) as CAttrVarValue;
                            }
                            if (lowRange != null || upRange != null)
                            {
                                retVal = CheckValueRange(value, lowRange, upRange);
                                bRangeChecked = true;
                            }
                        }
                    }
                }
                if (!bRangeChecked)
                {
                    // This is only reached with retVal true, so it reduces to the result of an
                    // unbounded CheckValueRange. The subclass decides what applies when no limits
                    // exist.
                    retVal = (CheckValueRange(value, null, null) != retVal ? false : retVal);
                }
            }

            if (retVal)
            {
                _bEditErrorSet = false;
            }
            else
            {
                // If the device already reported a validation error, a failed local check neither
                // sets the edit error nor drops SYNCHRONIZED.
                if (0 == (_enParamFlags & tParamFlags.PARAM_FLAG_VALIDATION))
                {
                    _bEditErrorSet = true;
                    _enParamFlags &= ~tParamFlags.PARAM_FLAG_SYNCHRONIZED;
                }
            }

            return retVal;
        } // CheckTypeAndRange

        /// <summary>
        /// 
        /// </summary>
        protected virtual bool CheckValueType(object value)
        {
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        protected virtual bool CheckValueRange(object value, CAttrVarValue lowerRange, CAttrVarValue upperRange)
        {
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        public bool ResponseCodeZero()
        {
            // True only when no validation error is flagged and the last response code was
            // RESP_NO_ERROR.
            bool retVal = (0 == (_enParamFlags & tParamFlags.PARAM_FLAG_VALIDATION)) && _byLastResponseCode == (byte)eResponseCode.RESP_NO_ERROR;
            return retVal;
        }

        /// <summary>
        /// 
        /// </summary>
        public void CommunicationDone(bool bSucc, byte byResponseCode, bool bRead)
        {
            _byLastResponseCode = byResponseCode;

            if (bSucc)
            {
                // VALIDATION reflects only the last transfer, and success clears it in either
                // direction.
                _enParamFlags &= ~tParamFlags.PARAM_FLAG_VALIDATION;
            }
            else
            {
                _enParamFlags |= tParamFlags.PARAM_FLAG_VALIDATION;
            }

            if (bRead)
            {
                if (bSucc)
                {
                    _enParamFlags |= (tParamFlags.PARAM_FLAG_VAR_READ_DONE);
                    _enParamFlags &= ~(tParamFlags.PARAM_FLAG_VAR_READ_ACTIVE | tParamFlags.PARAM_FLAG_REQUEST | tParamFlags.PARAM_FLAG_DIRTY);

                    _enAttrFlags &= ~tAttributeFlags.ATTR_FLAG_READ_ERROR;
                    _oTimeStampRead = System.DateTime.Now;
                }
                // This runs on failure too, so a failed read still ends the read-active state.
                ReadActiveDec();

                CallUpdate();
            }
            else
            {
                // A successful write also counts as a completed read, since the device now holds
                // this value.
                if (bSucc)
                {
                    _enParamFlags |= (tParamFlags.PARAM_FLAG_SYNCHRONIZED | tParamFlags.PARAM_FLAG_VAR_READ_DONE);
                    _enParamFlags &= ~(tParamFlags.PARAM_FLAG_VAR_READ_ACTIVE | tParamFlags.PARAM_FLAG_DIRTY);

                    _enAttrFlags &= ~tAttributeFlags.ATTR_FLAG_READ_ERROR;
                }
                WriteActiveDec();
                CallUpdate();	            
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public void DoUpdate(tSetValueCallBack callBack)
        {
            try
            {
                // A null callBack throws NullReferenceException here, which is swallowed, so a
                // null callback is simply ignored.
                callBack(this, this._enParamFlags, this.AttrId, this.OnOffline);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// while uploading the device a variable is in this state
        /// </summary>
        public void SetUploadFlags()
        {
            // Upload clears the edit and write states so that none of them survive the transfer.
            _enParamFlags &= ~(tParamFlags.PARAM_FLAG_EDIT_ACTIVE | 
                tParamFlags.PARAM_FLAG_WRITE_ACTIVE | 
                tParamFlags.PARAM_FLAG_VAR_WRITE_ACTIVE | 
                tParamFlags.PARAM_FLAG_WRITE_DONE);
            _enParamFlags |= tParamFlags.PARAM_FLAG_UPLOAD;
        }

        /// <summary>
        /// 
        /// </summary>
        public void ResetEditFlags()
        {
            _enParamFlags &= ~(tParamFlags.PARAM_FLAG_EDIT_ACTIVE | tParamFlags.PARAM_FLAG_EDIT_COMMITED);
            this.FireUpdate();
        }

        /// <summary>
        /// used to distiguish on & offline (handling)
        /// </summary>
        public void SetEditFlag()
        {
			// Offline edits are marked EDIT_ACTIVE, online edits EDIT_COMMITED.
			_enParamFlags |= (this.OnOffline == eOnOfflineIdx.variableOffline) ? tParamFlags.PARAM_FLAG_EDIT_ACTIVE : tParamFlags.PARAM_FLAG_EDIT_COMMITED;
        }

        /// <summary>
        /// 
        /// </summary>
        public void CheckRefreshTime()
        {
            if (0 != (_enParamFlags & tParamFlags.PARAM_FLAG_DYNAMIC) && 
                0 == (_enParamFlags & tParamFlags.PARAM_FLAG_REQUEST))
            {
                // _oTimeStampRead starts at DateTime.MinValue, so a dynamic variable that was
                // never read always requests on the first check. Both sides of the comparison use
                // local time.
                if ((System.DateTime.Now - _oTimeStampRead).TotalSeconds > DataBase.GetDynamicRefreshTime())
                {
                    _enParamFlags |= tParamFlags.PARAM_FLAG_REQUEST;
                    AttributeCalculation();
                }
            }
            else if ( 0 != (_enParamFlags & tParamFlags.PARAM_FLAG_VALIDATION) )
            {
                // Non-dynamic variables, and dynamic ones with a request already pending,
                // re-request on every call while a validation error remains.
                _enParamFlags |= tParamFlags.PARAM_FLAG_REQUEST;
                AttributeCalculation();
            }
        }

        /// <summary>
        /// (every) variable with config type flag 5 dynamic can be triggert to re-request
        /// </summary>
        public override void TriggerObserve(int iAttrId, tObserverCallBack observer)
        {
            base.TriggerObserve(iAttrId, observer);
            CheckRefreshTime();            
        }

        /// <summary>
        /// 
        /// </summary>
        public void AddRefreshRelation(short tloId)
        {
            _alRefreshRelations.Add(tloId);
        }

        /// <summary>
        /// 
        /// </summary>
        public void RunRefreshRelations()
        {
            // Relations run once per change, because clearing the flag turns repeated calls into
            // no-ops until the value changes again. Dependents are looked up in the same online or
            // offline set and marked dirty before recalculation. Unknown ids are skipped.
            if (_bValueChanged)
            {
                foreach (short tloId in _alRefreshRelations)
                {
                    CAttrVarValue vv = DataBase.GetAttrVarValue(OnOffline, tloId);
                    if (vv != null)
                    {
                        vv.MarkDirty();
                        vv.Recalc();
                    }
                }
                _bValueChanged = false;
            }
        }

        /// <summary>
        /// just a helper...
        /// </summary>
        internal void SetTLO(enumTLO tlo)
        {
            _TLO = tlo;
        } 

        /// <summary>
        /// Checks the CAttrVarValue on type and range
        /// </summary>
        public bool VerifyValue()
        {
            return CheckTypeAndRange(_value);
        }

        /// <summary>
        /// exclamation mark in front of TLOs offline displayed in yellow, because of edit message
        /// </summary>
        public override void ExitScope(tChangeScopeCallback callBack)
        {
            if (_bEditErrorSet)
            {
                _bEditErrorSet = false;
            }
            // The edit error is cleared before FireUpdate, so the update no longer carries it.
            FireUpdate();
            base.ExitScope(callBack);
        }

        /// <summary>
        /// 
        /// </summary>
        public void RaisePostRead(ref bool bRun, ref bool bSucc, ref byte byRspCode, ref string sResponseCodeMessage)
        {
            OnPostRead?.Invoke(ref bRun, ref bSucc, ref byRspCode, ref sResponseCodeMessage);
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual System.ValueType GetValueAnyType()
        {
            // A _value that is not a value type, such as a string, throws InvalidCastException.
            // Null returns null.
            return (System.ValueType)_value;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual string GetValueString()
        {
            // Throws NullReferenceException when _value is null.
            return _value.ToString();
        }

        /// <summary>
        /// converts byte array to string of hex characters
        /// </summary>
        public static string ConvertByteArrayToString(byte[] ByteArray, int start, int len)
        {
            StringBuilder strBuilder = new StringBuilder(ByteArray != null ? ByteArray.Length * 2 : 0);

            if (ByteArray != null)
            {
                // len becomes the end index, so start 2 and len 3 read indexes 2 to 4. Output is
                // lower-case with two digits per byte: {0x0A, 0xFF} gives "0aff". A null array
                // gives an empty string.
                len = start + len;
                for (int i = start; i < len; i++)
                {
                    strBuilder.Append(Convert.ToString(ByteArray[i], 16).PadLeft(2, '0'));
                }
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// converts byte array to string of hex characters
        /// </summary>
        public static string ConvertByteArrayToString(byte[] ByteArray)
        {
            StringBuilder strBuilder = new StringBuilder(ByteArray != null ? ByteArray.Length * 2 : 0);

            if (ByteArray != null)
            {
                foreach (Byte elem in ByteArray)
                {
                    // Lower-case, two digits per byte: {0x0A, 0xFF} gives "0aff".
                    strBuilder.Append(Convert.ToString(elem, 16).PadLeft(2, '0'));
                }
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// converts byte to string of hex characters
        /// </summary>
        public static string ConvertByteToString(byte byData)
        {
            return Convert.ToString(byData, 16).PadLeft(2, '0');
        }

        /// <summary>
        /// converts string of hex characters to byte array
        /// </summary>
        public static byte[] ConvertStringToByteArray(string str)
        {
            byte[] ba = null;
            int len = 0;
            if (str != null)
            {
                len = str.Length;

                // Odd-length strings return null, while a null string returns an empty array.
                // Pairs are parsed as hex in either letter case, and non-hex characters throw
                // FormatException. Example: "0aFF" gives {0x0A, 0xFF}.
                if (len >= 0 && len % 2 == 0)
                {
                    len = len / 2;
                    ba = new byte[len];
                    for (int i = 0; i < len; i++)
                    {
                        ba[i] = Convert.ToByte(str.Substring(i * 2, 2), 16);
                    }
                }
            }
            else
            {
                ba = new byte[0];
            }
            return ba;
        }

        /// <summary>
        /// converts ascii text string to a string with given length
        /// </summary>
        /// <param name="asciiText">string to be converted to byte array</param>
        /// <param name="length">The number of bytes to be written</param>
        /// <returns>converted byte array</returns>
        public static byte[] ConvertAsciiStringToByteArray(string asciiText, int length)
        {
            byte[] byAsciiText = new byte[length];
            if (asciiText != null && asciiText.Length > 0)
            {
                // The text is encoded as Windows-1252, then cut to length or zero-padded. Example:
                // "AB" with length 4 gives 41 42 00 00.
                byte[] by = System.Text.Encoding.GetEncoding("Windows-1252").GetBytes(asciiText);
                if (by.Length > length)
                {
                    for (int i = 0; i < length; i++)
                    {
                        byAsciiText[i] = by[i];
                    }
                }
                else
                {
                    by.CopyTo(byAsciiText, 0);
                }
            }
            return byAsciiText;
        }

        /// <summary>
        /// converts integer value to byte array
        /// </summary>
        /// <param name="val">Value to be converted as big-endian to a specific byte array length and truncate the rest</param>
        /// <param name="length">length of returned byte array</param>
        public static byte[] ConvertIntToByteArray(ulong val, int length)
        {
            byte[] byData = new byte[length];
            // Fills from the last byte backwards, so the result is big-endian and bytes above
            // length are dropped. Example: 0x1234 with length 3 gives 00 12 34, and with length 1
            // gives 34.
            int i = length;
            while (i > 0)
            {
                byData[--i] = (byte)(val & 0xff);
                val >>= 8;
            }
            return byData;
        }

        /// <summary>
        /// returns byte array with reverted elements
        /// </summary>
        public static byte[] RevertByteArray(byte[] ba)
        {
            // An empty array gives an empty array. Example: {1,2,3} gives {3,2,1}.
            byte[] ret = new byte[ba.Length];
            int end = ba.Length;
            int last = end - 1;
            for (int i = 0; i < end; i++)
            {
                ret[i] = ba[last - i];
            }
            return ret;
        }

        /// <summary>
        /// returns byte array with reverted elements
        /// </summary>
        public static byte[] RevertByteArray(byte[] ba, int start, int len)
        {
            byte[] ret = new byte[len];
            // Reverses the slice from start to start+len-1. Example: {1,2,3,4} with start 1 and
            // len 2 gives {3,2}.
            int last = start + len - 1;
            for (int i = 0; i < len; i++)
            {
                ret[i] = ba[last - i];
            }
            return ret;
        }

    }
}
