/*
 * Builds a label whose text follows the current value of a referenced enumerated variable. While
 * observed and not static, it watches that variable's value and enum-list attributes. Once both a
 * value and a list have arrived, UpdateLabelObserver finds the list item whose value matches,
 * fetches that item's label attribute from DataBase, stores its trimmed text and notifies
 * observers. StopObserve stops the base first and then removes both watches. Language selection
 * and text resolution come from CAttrVarLabel.
 */
using System;
using Types;
using DeviceDriverAccess;

namespace DeviceDriver
{
    /// <summary>
    /// gets the label of an enum list where first the values of the variable given in the constructor
    /// comes. The value-comparison uses the observer method.
    /// <Br><i>after analysing :varname/enumlist/label</i>
    /// <Br>since the Constructor only knows the variable : varname it is done after the analyzing,
    /// at StartObserve.
    /// </summary>
    public class CAttrVarLabelEnum : DeviceDriver.CAttrVarLabel
    {
        DeviceDriver.CTLOvariable _CTLOVarRef = null;
        bool _bValueUpdated = false;
        ulong _ulEnumValue = 0;
        Types.IAttrValueEnumList _CurEnumList = null;

        //---------------------------------------------------
        public CAttrVarLabelEnum(DeviceDriver.CTLOvariable varRef)
            : base(string.Empty)
        {
            _CTLOVarRef = varRef;
            // The base constructor marks labels constant; this one changes with the referenced
            // variable.
            Constant = false;
        }
        public CAttrVarLabelEnum(CAttrVarLabelEnum src)
            : base((CAttrVarLabel)src)
        {
            // The copy gets a new CTLOvariable built from the source reference. The cached value,
            // the cached list and the updated flag are not copied, so the copy waits for fresh
            // callbacks.
            _CTLOVarRef = new CTLOvariable(src._CTLOVarRef);
        }
        public override CAttr Copy()
        {
            return new CAttrVarLabelEnum(this);
        }
        //---------------------------------------------------

        public override void StartObserve(int iAttrId, tObserverCallBack observer)
        {
            // With the static flag set, no watches are installed and the label stays at the empty
            // text given to the base.
            if ((this._enAttrFlags & tAttributeFlags.enAttrStatic) == 0)
            {
                // it is dynamic
                _bValueUpdated = false;
                // Set the Observer onb the controlling variable
                _CurEnumList = null;
                _CTLOVarRef.GetAttr((int)tAttributeIds.enAttrVarValue).
                    StartObserve(this.AttrId, new tObserverCallBack(OnValueUpdate));
                _CTLOVarRef.GetAttr((int)tAttributeIds.enAttrVarEnumList).
                    StartObserve(this.AttrId, new tObserverCallBack(OnEnumUpdate));
            }

            base.StartObserve(iAttrId, observer);
        }

        public override void StopObserve(int iAttrId, tObserverCallBack observer)
        {
            // New delegate instances are passed here. .NET delegates with the same target and
            // method compare equal to the ones given in StartObserve.
            base.StopObserve(iAttrId, observer);
            if ((this._enAttrFlags & tAttributeFlags.enAttrStatic) == 0)
            {
                // remove observer on the controling variable
                _CTLOVarRef.GetAttr((int)tAttributeIds.enAttrVarValue).
                    StopObserve(this.AttrId, new tObserverCallBack(OnValueUpdate));
                _CTLOVarRef.GetAttr((int)tAttributeIds.enAttrVarEnumList).
                    StopObserve(this.AttrId, new tObserverCallBack(OnEnumUpdate));
            }
        }

        private void UpdateLabelObserver()
        {
            // A linear scan in which the first item with a matching value decides.
            ushort usItemCount = _CurEnumList.GetItemCount();
            bool bFound = false;
            string sVal = null;
            for (ushort i = 0; i < usItemCount; i++)
            {
                if (_CurEnumList.GetItem_Value(i) == this._ulEnumValue)
                {
                    // found the value
                    tListItemFlags flags = _CurEnumList.GetItem_Flags(i, null, eOnOfflineIdx.enOnlineIdx);
                    // A matching item without enItemVar ends the search unfound, so the label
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
                    sVal = attrVarLabelText.GetValue();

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
                sVal = string.Empty;
            }

            // Not found, or a null text, gives an empty label; otherwise the text is trimmed.
            // FireUpdate is called even when the text did not change.
            if (sVal != null)
            {
                sVal = sVal.Trim();
            }
            else
            {
                sVal = string.Empty; ;
            }
            // The raw text is stored, so GetValue still applies LangText with the current language
            // to it.
            _sLabelText = sVal;
            base.FireUpdate();
        }
        private void OnValueUpdate(Types.IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx byOnline)
        {
            ulong ulEnumValue = 0;
            // Values of any other type are taken as enumerator 0.
            if (newValue is DeviceDriver.CAttrVarValueEnum1)
            {
                DeviceDriver.CAttrVarValueEnum1 attrVarValue = (DeviceDriver.CAttrVarValueEnum1)newValue;
                ulEnumValue = attrVarValue.GetValue();
            }
            // Example: the first callback with 0 proceeds because _bValueUpdated is false; a later
            // 0 is ignored until the value changes.
            if (this._ulEnumValue != ulEnumValue || !_bValueUpdated)
            {
                _bValueUpdated = true;
                this._ulEnumValue = ulEnumValue;
                // Without a list the value is only remembered, and OnEnumUpdate does the lookup
                // once a list arrives.
                if (_CurEnumList != null)
                {
                    UpdateLabelObserver();
                }
            }
        }
        private void OnEnumUpdate(Types.IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx byOnline)
        {
            // A value that is not an enum list clears the cached list, and value changes then
            // cause no lookup until a list returns.
            _CurEnumList = newValue as Types.IAttrValueEnumList;
            if (_bValueUpdated && (_CurEnumList != null))
            {
                UpdateLabelObserver();
            }
        }
    }
}
