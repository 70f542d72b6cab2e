/*
 * A constant range attribute holding a flat array of objects in minimum/maximum pairs: item n's
 * minimum is element 2n and its maximum is element 2n+1. The interface returns the attribute ids
 * of their value attributes rather than the values. Copying reuses an element's already-made copy
 * when GetCopiedRef returns one, and copies the element otherwise.
 */
using System;
using Types;
using DeviceDriverAccess;

namespace DeviceDriver
{
    public class CAttrVarRange : DeviceDriver.CAttr, Types.IAttrValueRange
    {
        /// <summary>
        /// Example: item 1 uses index 2 as its minimum and index 3 as its maximum.
        /// </summary>
        const int _ciElementsPerItem = 2;
        const int _ciElementOffsetMin = 0;
        const int _ciElementOffsetMax = 1;

        //---
        DeviceDriver.CTLO[] _TLORangeItems = new DeviceDriver.CTLO[0];
        public CAttrVarRange(DeviceDriver.CTLO[] rangeItems)
            : base((Int16)tAttributeIds.enAttrVarRange)
        {
            // The caller's array is kept as is, not copied.
            this._TLORangeItems = rangeItems;

            Constant = true; 	// not variable
        }
        public CAttrVarRange(CAttrVarRange src)
            : base((CAttr)src)
        {
            this._TLORangeItems = new DeviceDriver.CTLO[src._TLORangeItems.Length];
            for (int i = 0; i < src._TLORangeItems.Length; i++)
            {
                CTLO attrSrc = src._TLORangeItems[i];
                // A non-null GetCopiedRef result is taken as that element's copy; otherwise a new
                // copy is made with Copy.
                if (attrSrc.GetCopiedRef() != null)
                {
                    _TLORangeItems[i] = attrSrc.GetCopiedRef();
                }
                else
                {
                    _TLORangeItems[i] = attrSrc.Copy();
                }
            }
        }
        public override CAttr Copy()
        {
            return new CAttrVarRange(this);
        }

        //#################################################
        // IAttrValueRange
        public int GetMinimumAttributeId(ushort ItemNo)
        {
            // An ItemNo at or past GetItemCount indexes beyond the array and throws
            // IndexOutOfRangeException.
            return _TLORangeItems[ItemNo * _ciElementsPerItem + _ciElementOffsetMin].GetAttr((Int16)(Types.tAttributeIds.enAttrVarValue)).AttrId;
        }
        public int GetMaximumAttributeId(ushort ItemNo)
        {
            return _TLORangeItems[ItemNo * _ciElementsPerItem + _ciElementOffsetMax].GetAttr((Int16)(Types.tAttributeIds.enAttrVarValue)).AttrId;
        }
        //#################################################

        //#################################################
        // IAttrValueListValueBase
        public IAttrValueSingleValueBase GetItem_Value(ushort ItemNo)
        {
            // Items have no value object; callers must go through the minimum and maximum
            // attribute ids.
            return null;
        }

        public ushort GetItemCount()
        {
            // Integer division. With 5 elements the count is 2, and the fifth element is never
            // addressed.
            return Convert.ToUInt16(_TLORangeItems.Length / _ciElementsPerItem);
        }

        public tListItemFlags GetItem_Flags(ushort ItemNo, IDeviceDriver me, eOnOfflineIdx Status)
        {
            // Every item is reported as variable and visible, whatever the arguments.
            return tListItemFlags.enItemVar | tListItemFlags.enItemVisible; ;
        }

        //#################################################
    }
}
