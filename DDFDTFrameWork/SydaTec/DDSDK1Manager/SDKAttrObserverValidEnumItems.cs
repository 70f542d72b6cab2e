/*
 * Publishes the values of the currently valid items of an enumeration-list attribute as an object
 * array of ints. Only IAttrValueEnumList values are handled, on the initial update with the module
 * data and on each later update; other types send nothing. Each item's validity flag is read
 * through the device driver, online for host access and offline otherwise.
 */
using System;
using Types;
using SDKTYPELIBLib;

namespace SydaTec.DDSDK1Manager
{
    public class SDKAttrObserverValidEnumItems : SDKAttrObserver
    {
        public SDKAttrObserverValidEnumItems()
        {

        }

        protected override void OnInitialUpdate(SDKAttrObserver.ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            if (newValue is IAttrValueEnumList)
            {
                Object result = CalculateUpdate(newValue as IAttrValueEnumList);
                Update(ModuleData, result);
            }
        }

        public override void OnUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            if (newValue is IAttrValueEnumList)
            {
                Object result = CalculateUpdate(newValue as IAttrValueEnumList);
                Update(result);
            }
        }

        private Object CalculateUpdate(IAttrValueEnumList enumList) 
        {
            int itemCount = enumList.GetItemCount();
            int iItemCount = 0;
            // This is sized for all items; only the first iItemCount entries are filled.
            int[] values = new int[itemCount];
            ushort i;
            tListItemFlags iFlags;
            for(i=0; i < itemCount;i++)
            {
                iFlags = enumList.GetItem_Flags(i, DDCDeviceDriver, AccessType == enumSDKAccessType.enumSDKAccessTypeHost ? eOnOfflineIdx.IDX_ONLINE : eOnOfflineIdx.IDX_OFFLINE);
                if ((iFlags & tListItemFlags.LIF_Valid) > 0)
                {
                    values[iItemCount] = System.Convert.ToInt32(enumList.GetItem_Value(i));//wir wollen int's
                    iItemCount++;
                }
            }

            Object[] oArray = new Object[iItemCount];
            // Array.Copy boxes each int into the object array, and only the filled part is copied.
            // For example, valid values 0, 2 and 5 give an Object[3] holding those three ints.
            Array.Copy(values, oArray, iItemCount);
            return oArray;
        }
    }
}
