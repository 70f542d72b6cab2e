/*
 * Turns an observed attribute value into a { value, label } pair: the label of the item in the
 * current enumeration list whose value matches, read through the device driver.
 */
using System;

using SDKTYPELIBLib;

namespace SydaTec.DDSDK1Manager
{
    public partial class CSDKAttrObserverCurrentEnumItemLabel
    {
        /// <summary>
        /// The current value of the variable and the label of its item in the current enumeration list: { value, label }.
        /// </summary>
        private Object[] GetCurrentValue(Types.IAttributeValueBase newValue)
        {
            // If newValue is not a single value, the result is { null, "" }.
            Object oValue = null;
            String strLabel = String.Empty;
            Types.IAttrValueSingleValueBase pValue = newValue as Types.IAttrValueSingleValueBase;

            if (pValue != null)
            {
                oValue = pValue.GetValueAnyType();
                // Without a current enumeration list, only the value is returned and the label
                // stays empty.
                if (_CurrentEnumList != null)
                {
                    // Item values are compared as UInt64, so the observed value must convert to
                    // it; for example, 3 matches an item of value 3.
                    UInt64 uValue = Convert.ToUInt64(oValue);
                    for (UInt16 i = 0; i < _CurrentEnumList.GetItemCount(); i++)
                    {
                        if (_CurrentEnumList.GetItem_Value(i) == uValue)
                        {
                            Types.tAttributeFlags byFlags;
                            Types.tParamFlags enFlags;
                            // The label is read from the index that matches the access type:
                            // PARAM_CACHE_IDX for SDKAT_VALUE, otherwise PARAM_SWVALUE_IDX.
                            Types.IAttrValueStringId pLabel = DDCDeviceDriver.TriggerObserve(_CurrentEnumList.GetItem_Label(i),
                                AccessType == enumSDKAccessType.SDKAT_VALUE ? Types.eOnOfflineIdx.PARAM_CACHE_IDX : Types.eOnOfflineIdx.PARAM_SWVALUE_IDX,
                                out byFlags, out enFlags) as Types.IAttrValueStringId;
                            if (pLabel != null)
                            {
                                strLabel = pLabel.GetValue();
                            }
                            // The first matching item ends the search; if its label is not an
                            // IAttrValueStringId, the label stays empty.
                            break;
                        }
                    }
                }
            }

            return new Object[] { oValue, strLabel };
        }
    }
}
