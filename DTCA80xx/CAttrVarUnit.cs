/*
 * Provides a variable's unit text, either fixed or taken from a unit variable. In the variable
 * form it watches the unit variable's value and enum-list attributes while observed and not
 * static, and AttributeCalculation calls TriggerObserve on both with this object's callbacks. Once
 * a value and a list are known, UpdateLabelObserver finds the list item matching the value and
 * stores the text of its label attribute from DataBase. The stored text may pack several languages
 * and is resolved on each read through CAttrVarLabel.LangText with the selected language id.
 */
using System;
using Types;
using DeviceDriverAccess;

namespace DeviceDriver
{
    public class CAttrVarUnit : DeviceDriver.CAttr, Types.IAttrValueStringId
    {
        string _sUnitText = null;
        /// <summary>
        /// Null in the fixed form; VarUnit tests this field.
        /// </summary>
        CTLOvariable _CTLOUnitVal = null;
        ulong _ulCurValue = 0;
        bool _bValueUpdated = false;
        /// <summary>
        /// The last enum list received from the unit variable; null until one arrives or after a
        /// non-list value.
        /// </summary>
        Types.IAttrValueEnumList _CurEnumList = null;
        string _sLangId = CAttrVarLabel._csLangIdDefault;

        public CAttrVarUnit(string sUnitText)
            : base((Int16)tAttributeIds.enAttrVarUnit)
        {
            this._sUnitText = sUnitText;
            this.Constant = true; 		// not variable
        }
        public CAttrVarUnit(CTLOvariable varUnit)
            : base((Int16)tAttributeIds.enAttrVarUnit)
        {
            this._CTLOUnitVal = varUnit;
            this._sUnitText = string.Empty;
            // Passing a null variable gives a fixed empty unit, and Constant is then left at
            // whatever the base set.
            if (VarUnit)
            {
                this.Constant = false; 		// not constant
            }
        }

        public CAttrVarUnit(CAttrVarUnit src)
            : base((CAttr)src)
        {
            this._sUnitText = src._sUnitText;
            // The variable is cloned only when present. The language id, cached value and list are
            // not copied.
            if (src._CTLOUnitVal != null)
            {
                this._CTLOUnitVal = new CTLOvariable(src._CTLOUnitVal);
            }
        }

        public override CAttr Copy()
        {
            return new CAttrVarUnit(this);
        }

        //#################################################
        // IAttrValueStringId
        public void SetLanguageId(string sLangId)
        {
            if (sLangId != _sLangId)
            {
                _sLangId = sLangId;
                FireUpdate();
            }
        }
        //#################################################
        public override void StartObserve(int iAttrId, tObserverCallBack observer)
        {
            // Watches are installed only in the variable form and when the attribute is not
            // static.
            if (VarUnit && ((this._enAttrFlags & tAttributeFlags.enAttrStatic) == 0))
            {
                // it is dynamic
                _bValueUpdated = false;
                _CurEnumList = null;
                // Set the Observer onb the controlling variable
                _CTLOUnitVal.GetAttr((int)tAttributeIds.enAttrVarValue).
                    StartObserve(this.AttrId, new tObserverCallBack(OnValueUpdate));
                _CTLOUnitVal.GetAttr((int)tAttributeIds.enAttrVarEnumList).
                    StartObserve(this.AttrId, new tObserverCallBack(OnEnumUpdate));
            }

            base.StartObserve(iAttrId, observer);
        }

        public override void StopObserve(int iAttrId, tObserverCallBack observer)
        {
            base.StopObserve(iAttrId, observer);
            if (VarUnit && ((this._enAttrFlags & tAttributeFlags.enAttrStatic) == 0))
            {
                // remove observer on the controling variable
                _CTLOUnitVal.GetAttr((int)tAttributeIds.enAttrVarValue).
                    StopObserve(this.AttrId, new tObserverCallBack(OnValueUpdate));
                _CTLOUnitVal.GetAttr((int)tAttributeIds.enAttrVarEnumList).
                    StopObserve(this.AttrId, new tObserverCallBack(OnEnumUpdate));
            }
        }

        private void UpdateLabelObserver()
        {
            ushort usItemCount = _CurEnumList.GetItemCount();
            bool bFound = false;
            for (ushort i = 0; i < usItemCount; i++)
            {
                if (_CurEnumList.GetItem_Value(i) == this._ulCurValue)
                {
                    // found the value
                    tListItemFlags flags = _CurEnumList.GetItem_Flags(i, null, eOnOfflineIdx.enOnlineIdx);
                    // A matching item without enItemVar ends the search unfound, so the unit
                    // becomes empty.
                    if ((flags & tListItemFlags.enItemVar) == 0)
                    {
                        break;
                    }
                    // The item's label field holds an attribute id, resolved through DataBase for
                    // this attribute's online or offline side.
                    int iAttrId = (int)_CurEnumList.GetItem_Label(i);
                    DeviceDriver.CAttrVarLabel attrVarLabelText =
                        DataBase.GetAttr(iAttrId, OnOffline) as DeviceDriver.CAttrVarLabel;
                    // Unlike the enum label, the text is stored untrimmed, and a null here is
                    // stored as null, which LangText turns into an empty string.
                    this._sUnitText = attrVarLabelText.GetValue();

                    // set back the changed parameter
                    this._enAttrFlags &= ~(tAttributeFlags.enAttrSimul);
                    this._enParamFlags &= ~(tParamFlags.enFuzzyFlag);
                    this._enParamFlags &= ~(tParamFlags.enMergedFlag);
                    bFound = true;
                    break;
                }
            }
            if (!bFound)
            {
                _sUnitText = string.Empty;
            }
            // Observers are notified after every lookup, even when the text did not change.
            base.FireUpdate();
        }
        private void OnValueUpdate(Types.IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx byOnline)
        {
            uint uiEnumValue = 0;
            // Values of any other type are taken as enumerator 0.
            if (newValue is DeviceDriver.CAttrVarValueEnum1)
            {
                DeviceDriver.CAttrVarValueEnum1 attrVarValue = (DeviceDriver.CAttrVarValueEnum1)newValue;
                uiEnumValue = attrVarValue.GetValue();
            }
            // Example: the first callback with 0 proceeds because _bValueUpdated is false; later
            // callbacks proceed only when the value changes.
            if ((!_bValueUpdated) || (uiEnumValue != this._ulCurValue))
            {
                this._ulCurValue = uiEnumValue;
                _bValueUpdated = true;
                // Without a list the value is only remembered; OnEnumUpdate does the lookup when a
                // list arrives.
                if (_CurEnumList != null)
                {
                    UpdateLabelObserver();
                }
            }
        }
        private void OnEnumUpdate(Types.IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx byOnline)
        {
            // A value that is not an enum list clears the cached list.
            _CurEnumList = newValue as Types.IAttrValueEnumList;
            if (_bValueUpdated && (_CurEnumList != null))
            {
                UpdateLabelObserver();
            }
        }

        private bool VarUnit
        {
            get { return !(_CTLOUnitVal == null); }
        }

        public override void AttributeCalculation()
        {
            base.AttributeCalculation();

            // After the base calculation, the variable form calls TriggerObserve on the value
            // attribute first and then on the enum list, with observer id 0 and the same two
            // callbacks used in StartObserve.
            if (VarUnit)
            {
                _CTLOUnitVal.GetAttr((int)tAttributeIds.enAttrVarValue).
                    TriggerObserve(0, new tObserverCallBack(OnValueUpdate));
                _CTLOUnitVal.GetAttr((int)tAttributeIds.enAttrVarEnumList).
                    TriggerObserve(0, new tObserverCallBack(OnEnumUpdate));
            }
        }

        //#################################################
        // IAttrValueSingleValueBase
        public string GetValue()
        {
            return CAttrVarLabel.LangText(_sUnitText, _sLangId);
        }
        //---------------------------------------------------
        public System.ValueType GetValueAnyType()
        {
            return null;
        }
        public string GetValueString()
        {
            return CAttrVarLabel.LangText(_sUnitText, _sLangId);
        }
        //#################################################
    }
}
