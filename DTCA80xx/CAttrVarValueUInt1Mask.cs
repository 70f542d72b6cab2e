/*
 * Derives a one-byte attribute from a bit field of another variable. It observes the source's
 * ParamValueSimulation attribute, shifts the incoming byte right by _byBitRightShift and masks it
 * with _byShiftedMask. StartObserve registers OnValueUpdate on the source before calling the base,
 * and StopObserve removes it after the base; both skip the source for a local copy. MarkDirty
 * clears _bValueUpdated and sets offline or fault flags, and AttributeCalculation clears those
 * flags once an update has arrived.
 */
using System;
using Types;

namespace DeviceDriver
{
    /// <summary>
    /// attribute value of unsigned 1 Byte for masked bytes
    /// </summary>
    public class CAttrVarValueUInt1Mask : CAttrVarValueUInt1
    {
        /// <summary>
        /// This variable's ParamValueSimulation attribute supplies the raw byte.
        /// </summary>
        private CTLOvariable _CTLOSource = null;
        private byte _byBitRightShift = 0;
        private byte _byShiftedMask = 0xFF;

        /// <summary>
        /// Holds the last extracted field value, compared against each new update.
        /// </summary>
        private byte _byCurValue = 0;
        /// <summary>
        /// OnValueUpdate sets this, and StartObserve and MarkDirty clear it. While it is false, the
        /// next update is applied unconditionally and AttributeCalculation leaves the flags alone.
        /// </summary>
        private bool _bValueUpdated = false;

        /// <summary>
        /// The constructor
        /// </summary>
        public CAttrVarValueUInt1Mask(CTLOvariable varSource, byte byBitRightShift, byte byShiftedMask)
            : base(0)
        {
            _CTLOSource = varSource;
            _byBitRightShift = byBitRightShift;
            _byShiftedMask = byShiftedMask;

            this.Constant = false; //Must not be set backwards by setting it as constant

        }
        /// <summary>
        /// The copy constructor
        /// </summary>
        public CAttrVarValueUInt1Mask(CAttrVarValueUInt1Mask src)
            : base(src)
        {
            // A new CTLOvariable is built from the source's. _byCurValue and _bValueUpdated are
            // not taken over, so the copy applies its first update unconditionally.
            if (src._CTLOSource != null)
                _CTLOSource = new CTLOvariable(src._CTLOSource);

            _byBitRightShift = src._byBitRightShift;
            _byShiftedMask = src._byShiftedMask;
        }
        public override CAttr Copy()
        {
            return new CAttrVarValueUInt1Mask(this);
        }
        public override void StartObserve(int iAttrId, tObserverCallBack observer)
        {
            // Attributes flagged AttributeLocalCopy skip the source subscription and only get the
            // base observer registration.
            if (((UInt32)_enAttrFlags & (UInt32)tAttributeFlags.AttributeLocalCopy) == 0)
            {
                // Clearing the flag first makes the first notification after subscribing fire.
                _bValueUpdated = false;

                CAttr varSource = _CTLOSource.GetAttr((int)eParamAttributeIdx.ParamValueSimulation);
                varSource.StartObserve(this.AttrId, OnValueUpdate); //AttrId is just registered as this AttrVarValue must not have an observer                
            }

            base.StartObserve(iAttrId, observer);
        }
        public override void StopObserve(int iAttrId, tObserverCallBack observer)
        {
            // The base observer is removed before detaching from the source, the reverse of
            // StartObserve's order.
            base.StopObserve(iAttrId, observer);

            if (((UInt32)_enAttrFlags & (UInt32)tAttributeFlags.AttributeLocalCopy) == 0)
            {
                CAttr varSource = _CTLOSource.GetAttr((int)eParamAttributeIdx.ParamValueSimulation);
                varSource.StopObserve(this.AttrId, OnValueUpdate); //AttrId is just registered as this AttrVarValue must not have an observer
            }
        }
        private void OnValueUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx byOnline)
        {
            byte byValueUpdate = 0;
            // Any other value type leaves the extracted field at 0.
            if (newValue is CAttrVarValueUInt1)
            {
                CAttrVarValueUInt1 attrRealValue = (CAttrVarValueUInt1)newValue;
                // Example: source 0xB4 with shift 4 and mask 0x0F gives 0xB = 11.
                byValueUpdate = (byte)((attrRealValue.GetValue() >> _byBitRightShift) & _byShiftedMask);
            }

            // An update fires on the first notification, on a changed field value, while this
            // attribute has VisualAlarm set, or when the incoming Highlite or Highlite2 bits
            // differ from the current ones.
            if (_bValueUpdated == false || byValueUpdate != _byCurValue || ((_enParamFlags & tParamFlags.VisualAlarm) != 0) || ((enFlags ^ _enParamFlags) & (tParamFlags.Highlite | tParamFlags.Highlite2)) != 0)
            {
                _byCurValue = byValueUpdate;
                SetValueAndFlags(_byCurValue);
                // Only the two highlight bits are taken from the source; all other parameter flags
                // remain this attribute's own.
                _enParamFlags &= ~(tParamFlags.Highlite | tParamFlags.Highlite2);
                _enParamFlags |= (enFlags & (tParamFlags.Highlite | tParamFlags.Highlite2));
                _bValueUpdated = true;
                FireUpdate();
            }
        }
        public override void AttributeCalculation()
        {
            if (_bValueUpdated == true)
            {
                // Calculation, offline, sensor-fault, uncertain and out-of-range flags are cleared
                // only after a value has arrived; before that, MarkDirty's flags stay in place.
                _enAttrFlags &= ~tAttributeFlags.AttrFlagsCalculate;

                _enParamFlags &= ~(tParamFlags.Offline | tParamFlags.FaultSensor);
                _enParamFlags &= ~(tParamFlags.UncertainBadData | tParamFlags.TOutOfRange | tParamFlags.FaultSensor);
            }
        }
        public override void MarkDirty()
        {
            _bValueUpdated = false;
            _enAttrFlags |= tAttributeFlags.AttrFlagsCalculate;

            // When online, the attribute is marked offline and uncertain without a notification.
            // Otherwise it is marked as a sensor fault and out of range, and FireUpdate notifies
            // at once.
            if (OnOffline == eOnOfflineIdx.ONLINE)
            {
                _enParamFlags |= tParamFlags.Offline;
                _enParamFlags |= (tParamFlags.UncertainBadData);
            }
            else
            {
                _enParamFlags |= tParamFlags.FaultSensor;
                _enParamFlags |= tParamFlags.TOutOfRange;

                FireUpdate();
            }
        }
    }
}
