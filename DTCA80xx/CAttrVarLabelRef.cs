/*
 * Builds a label whose text is the string value of a referenced variable. While observed and not
 * static, it watches that variable's value attribute. Each ASCII or packed ASCII string is trimmed
 * and stored as the label text, and observers are notified. The constructor text holds only until
 * the first callback.
 */
using System;
using Types;
using DeviceDriverAccess;

namespace DeviceDriver
{
    /// <summary>
    ///  gets the label of a variable which is given in the constructor
    /// </summary>
    public class CAttrVarLabelRef : DeviceDriver.CAttrVarLabel
    {
        DeviceDriver.CTLOvariable _CTLOVarRef = null;
        bool _bValueUpdated = false;

        //---------------------------------------------------
        public CAttrVarLabelRef(string sLabelText, DeviceDriver.CTLOvariable varRef)
            : base(sLabelText)
        {
            _CTLOVarRef = varRef;
            // The base constructor marks labels constant; this label follows the referenced
            // variable.
            Constant = false;
        }
        public CAttrVarLabelRef(CAttrVarLabelRef src)
            : base((CAttrVarLabel)src)
        {
            // A new reference object is built for the copy, and _bValueUpdated starts false, so
            // the copy takes the next value it receives.
            _CTLOVarRef = new CTLOvariable(src._CTLOVarRef);
        }
        public override CAttr Copy()
        {
            return new CAttrVarLabelRef(this);
        }
        //---------------------------------------------------

        public override void StartObserve(int iAttrId, tObserverCallBack observer)
        {
            if ((this._enAttrFlags & tAttributeFlags.enAttrStatic) == 0)
            {
                // it is dynamic
                _bValueUpdated = false;
                // Set the Observer onb the controlling variable
                _CTLOVarRef.GetAttr((int)tAttributeIds.enAttrVarValue).StartObserve(this.AttrId, new tObserverCallBack(OnValueUpdate));
            }

            base.StartObserve(iAttrId, observer);
        }
        public override void StopObserve(int iAttrId, tObserverCallBack observer)
        {
            base.StopObserve(iAttrId, observer);
            if ((this._enAttrFlags & tAttributeFlags.enAttrStatic) == 0)
            {
                // remove observer on the controling variable
                _CTLOVarRef.GetAttr((int)tAttributeIds.enAttrVarValue).StopObserve(this.AttrId, new tObserverCallBack(OnValueUpdate));
            }
        }
        private void OnValueUpdate(Types.IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx byOnline)
        {
            string sVal = null;
            // Only the two ASCII value types give text; any other value leaves sVal null.
            if (newValue is DeviceDriver.CAttrVarValueAsciiString)
            {
                DeviceDriver.CAttrVarValueAsciiString attrVarText = (DeviceDriver.CAttrVarValueAsciiString)newValue;
                sVal = attrVarText.GetValueString();
            }
            else if (newValue is DeviceDriver.CAttrVarValuePackedAsciiString)
            {
                DeviceDriver.CAttrVarValuePackedAsciiString attrVarText = (DeviceDriver.CAttrVarValuePackedAsciiString)newValue;
                sVal = attrVarText.GetValueString();
            }
            if (sVal != null)
            {
                sVal = sVal.Trim();
                // Blank text is handled the same as no text.
                if (sVal.Length == 0)
                {
                    sVal = null;
                }
            }
            // The first callback always stores its result, even null, which LangText then shows as
            // empty. After that, blank or non-string values are ignored and the last text stays:
            // "Pump" followed by "  " keeps "Pump". An equal text sends no update.
            if (!_bValueUpdated || (sVal != null && (sVal != _sLabelText)))
            {
                _sLabelText = sVal;
                _bValueUpdated = true;
                FireUpdate();
            }
        }
    }
}
