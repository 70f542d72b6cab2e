/*
 * Derives a one-byte field from another variable's value by shifting and masking it, for example a
 * bit group inside a status byte. Starting observation subscribes to the source variable's value
 * attribute. Each source update recomputes the field, stores it through SetValueAndFlags, copies
 * the source's edit flags and notifies this variable's observers. StopObserve removes that
 * subscription. MarkDirty clears the received state, so AttributeCalculation leaves the read-error
 * and active flags set until the next source update arrives. Instances flagged as cross references
 * skip the source subscription and use only the base observation.
 */
using Types;

namespace DeviceDriver
{
    /// <summary>
    /// 
    /// </summary>
    public class CAttrVarValueBitEnum1Mask :
        CAttrVarValueBitEnum1
    {
        /// <summary>
        /// 
        /// </summary>
        private CTLOvariable _CTLOSource = null;

        /// <summary>
        /// 
        /// </summary>
        private byte _byBitRightShift = 0;

        /// <summary>
        /// 
        /// </summary>
        private byte _byShiftedMask = 0xff;

        /// <summary>
        /// 
        /// </summary>
        private byte _byCurValue = 0;

        /// <summary>
        /// 
        /// </summary>
        private bool _bValueUpdated = false;

        /// <summary>
        /// add DeviceStatus-specific code when constructor bUseDeviceStatus = true
        /// </summary>
        private bool _bUseDeviceStatus = false;

        /// <summary>
        /// 
        /// </summary>
        public CAttrVarValueBitEnum1Mask(CTLOvariable varSource, byte byBitRightShift, byte byShiftedMask, bool bUseDeviceStatus) : base(0)
        {
            _CTLOSource = varSource;
            _byBitRightShift = byBitRightShift;
            _byShiftedMask = byShiftedMask;
            _bUseDeviceStatus = bUseDeviceStatus;

            // Clears Constant because ValueSetValue skips constant variables, and the derived
            // values must be stored.
            this.Constant = false;
        }

        /// <summary>
        /// 
        /// </summary>
        public CAttrVarValueBitEnum1Mask(CAttrVarValueBitEnum1Mask src) : base(src)
        {
            if (null != src._CTLOSource)
            {
                // Gives each copy its own source object instead of sharing the original's.
                _CTLOSource = new CTLOvariable(src._CTLOSource);
            }
            _byBitRightShift = src._byBitRightShift;
            _byShiftedMask = src._byShiftedMask;
            _bUseDeviceStatus = src._bUseDeviceStatus;
        }

        /// <summary>
        /// 
        /// </summary>
        public override CAttr Copy()
        {
            return new CAttrVarValueBitEnum1Mask(this);
        }

        /// <summary>
        /// 
        /// </summary>
        public override void StartObserve(int iAttrId, tObserverCallBack observer)
        {
            // Instances flagged as cross references do not subscribe to the source.
            if (0 == (_enAttrFlags & tAttributeFlags.ATTR_FLAG_CROSS_REFERENCE))
            {
                // Cleared so that the first source update after subscribing is always applied,
                // even when it matches the cached value.
                _bValueUpdated = false;
                CAttr att = _CTLOSource.GetAttr((int)tAttributeId.ID_VAR_VALUE);

                // Registers OnValueUpdate under this attribute's id, and StopObserve passes the
                // same id to unregister.
                att.StartObserve(this.AttrId, new tObserverCallBack(OnValueUpdate));
            }
            base.StartObserve(iAttrId, observer);

        }

        /// <summary>
        /// 
        /// </summary>
        public override void StopObserve(int iAttrId, tObserverCallBack observer)
        {
            // Runs in the reverse order of StartObserve: this variable's observer is removed
            // first, then the source subscription.
            base.StopObserve(iAttrId, observer);
            if (0 == (_enAttrFlags & tAttributeFlags.ATTR_FLAG_CROSS_REFERENCE))
            {
                CAttr att = _CTLOSource.GetAttr((int)tAttributeId.ID_VAR_VALUE);
                att.StopObserve(this.AttrId, new tObserverCallBack(OnValueUpdate));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnValueUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx byOnline)
        {
            byte byNewVal = 0;

            if (_bUseDeviceStatus)
            {
                // With the device-status option, the source's value is ignored and the database's
                // current device status is used; the source update only triggers the
                // recalculation.
                byNewVal = DataBase.CurrentDeviceStatus;
            }
            else if (newValue is CAttrVarValueBitEnum1)
            {
                CAttrVarValueBitEnum1 attr = (CAttrVarValueBitEnum1)newValue;
                byNewVal = (byte)attr.GetValueAnyType();
            }
            else if (newValue is CAttrVarValueUInt1)
            {
                CAttrVarValueUInt1 attr = (CAttrVarValueUInt1)newValue;
                byNewVal = attr.GetValue();
            }

            // Shift binds tighter than &, so this is (raw >> shift) & mask. Raw 0xB4 with shift 4
            // and mask 0x03 gives 0x0B & 0x03 = 3. A source of any other type contributes 0.
            byNewVal = (byte)(byNewVal >> _byBitRightShift & _byShiftedMask);

            // Applies the update on the first call after subscribing or after MarkDirty, or when
            // the value changed, or when this variable is dynamic, or when the source's edit flags
            // differ from this variable's.
            if (!_bValueUpdated ||
                    byNewVal != _byCurValue ||
                    0 != (_enParamFlags & tParamFlags.PARAM_FLAG_DYNAMIC) ||
                    0 != ((enFlags ^ this._enParamFlags) & (tParamFlags.PARAM_FLAG_EDIT_ACTIVE | tParamFlags.PARAM_FLAG_EDIT_COMMITED)))
            {
                _byCurValue = byNewVal;
                SetValueAndFlags(_byCurValue);

                this._enParamFlags &= ~(tParamFlags.PARAM_FLAG_EDIT_ACTIVE | tParamFlags.PARAM_FLAG_EDIT_COMMITED);
                // Replaces this variable's edit-active and edit-committed flags with the source's,
                // so the derived field shows the same edit state as its source.
                _enParamFlags |= ((tParamFlags.PARAM_FLAG_EDIT_ACTIVE | tParamFlags.PARAM_FLAG_EDIT_COMMITED) & enFlags);
                _bValueUpdated = true;
                FireUpdate();
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        public override void AttributeCalculation()
        {
            // Until a source update has been applied, the read-error flag and the active states
            // set by MarkDirty stay in place.
            if (_bValueUpdated)
            {
                _enAttrFlags &= ~tAttributeFlags.ATTR_FLAG_READ_ERROR;

                _enParamFlags &= ~(tParamFlags.PARAM_FLAG_WRITE_DONE | tParamFlags.PARAM_FLAG_DIRTY);
                _enParamFlags &= ~(tParamFlags.PARAM_FLAG_WRITE_ACTIVE | tParamFlags.PARAM_FLAG_VAR_READ_ACTIVE);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public override void MarkDirty()
        {
            // Makes the next source update apply unconditionally and flags a read error until
            // then. Offline this sets write active and write done. Online it sets dirty and read
            // active and notifies observers.
            _bValueUpdated = false;
            _enAttrFlags |= tAttributeFlags.ATTR_FLAG_READ_ERROR;
            if (OnOffline == eOnOfflineIdx.variableOffline)
            {
                _enParamFlags |= tParamFlags.PARAM_FLAG_WRITE_DONE;
                _enParamFlags |= tParamFlags.PARAM_FLAG_WRITE_ACTIVE;
            }
            else
            {
                _enParamFlags |= tParamFlags.PARAM_FLAG_DIRTY;
                _enParamFlags |= tParamFlags.PARAM_FLAG_VAR_READ_ACTIVE;
                FireUpdate();
            }
        }
    }
}
