/*
 * Builds a two-column table from an enumeration-list attribute, keeping only the items currently
 * flagged valid: each row holds an item's value and the text of its label. Both update paths
 * accept only IAttrValueEnumList values and pass the table to Update, and the initial path also
 * passes the module data. The online or offline index comes from the access type: host access
 * reads online and any other access reads offline. That index is used both for the item flags and
 * for the label lookup through the device driver.
 */
using System;

using SDKTYPELIBLib;
using Types;

namespace SydaTec.DDSDK1Manager
{
    public class CSDKAttrObserverValidEnumLabelList : SDKAttrObserver
    {
        public CSDKAttrObserverValidEnumLabelList()
        {
        }

        protected override void OnInitialUpdate(SDKAttrObserver.ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            if (newValue is IAttrValueEnumList)
            {
                Object result = CalculateUpdate((IAttrValueEnumList)newValue);
                Update(ModuleData, result);
            }
        }

        public override void OnUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            if (newValue is IAttrValueEnumList)
            {
                Object result = CalculateUpdate((IAttrValueEnumList)newValue);
                Update(result);
            }
        }

        private Object CalculateUpdate(IAttrValueEnumList enumList)
        {
            int itemCount = enumList.GetItemCount();
            int iItemCount = 0;
            // This is sized for every item because the number of valid ones is only known after
            // the loop; rows at and beyond iItemCount stay null.
            Object[,] values = new Object[itemCount,2];
            iItemCount = 0;
            ushort i;
            tListItemFlags iFlags;
            ulong ulValue;
            int iLabelId;
            IAttrValueStringId valueLabel;
            Object[,] oArray;
            ushort k;
            for (i = 0; i < itemCount; i++)
            {
                iFlags = enumList.GetItem_Flags(i, DDCDeviceDriver, AccessType == enumSDKAccessType.enumSDKAccessTypeHost ? eOnOfflineIdx.IDX_ONLINE : eOnOfflineIdx.IDX_OFFLINE);
                if ((iFlags & tListItemFlags.LIF_Valid) > 0)
                {
                    ulValue = enumList.GetItem_Value(i);
                    iLabelId = enumList.GetItem_Label(i);
                    valueLabel = null;
                    // TriggerObserve returns the label for the item's label id. A result that is
                    // not a string id becomes null here and is stored as an empty string below.
                    valueLabel = (IAttrValueStringId)DDCDeviceDriver.TriggerObserve(iLabelId, AccessType == enumSDKAccessType.enumSDKAccessTypeHost ? eOnOfflineIdx.IDX_ONLINE : eOnOfflineIdx.IDX_OFFLINE, out tAttributeFlags dummyAttrFlags, out tParamFlags arrayAttributeFlags);
                    values[iItemCount, 0] = ulValue;
                    values[iItemCount, 1] = valueLabel != null ? valueLabel.GetValue() : String.Empty;
                    iItemCount++;
                }
            }

            // Only the filled rows are copied. For example, 5 items of which 3 are valid give a 3
            // by 2 result with no trailing null rows.
            oArray = new Object[iItemCount, 2];
            for (k = 0; k < iItemCount; k++)
            {
                oArray[k, 0] = values[k, 0];
                oArray[k, 1] = values[k, 1];
            }

            return oArray;
        }
    }
}
