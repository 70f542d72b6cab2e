/*
 * Holds a 24-bit unsigned value in a UInt32 and transfers it as three buffer bytes. GetValueBytes
 * passes the first three bytes of BitConverter's output through RevertByteArray. SetValueBytes
 * assembles the three bytes most significant first by shifting. CheckValueType limits values to
 * 0xFFFFFF, and CheckValueRange then compares them with the bounds as UInt32.
 */
using System;
using System.Linq;
using System.Text;
using Types;

namespace DeviceDriver
{
    /// <summary>
    /// attribute value of unsigned 3 Byte
    /// </summary>
    public class CAttrVarValueUInt3 : CAttrVarValue, IAttrValueUnsignedInteger3
    {
        /// <summary>
        /// The constructor
        /// </summary>
        public CAttrVarValueUInt3(UInt32 Value) : base(Value) { }
        /// <summary>
        /// The copy constructor
        /// </summary>
        public CAttrVarValueUInt3(CAttrVarValueUInt3 src) : base(src) { }
        public override CAttr Copy()
        {
            return new CAttrVarValueUInt3(this);
        }
        public override int ByteSize
        {
            get { return 3; }
        }
        public override byte[] GetValueBytes()
        {
            // Of the four bytes BitConverter produces, only ByteSize = 3 starting at index 0 are
            // handed to RevertByteArray.
            return RevertByteArray(BitConverter.GetBytes(Convert.ToUInt32(_value)), 0, ByteSize);
        }
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
        {
            bool bParseSuccessfull = false;
            // With fewer than three bytes left, the method returns false and the index stays
            // unchanged.
            if (bytes.Length >= iStartIndex + ByteSize)
            {
                UInt32 ui32Value = 0;
                // Example: bytes 0x01, 0x02, 0x03 give 0x010203 = 66051. Each read advances
                // iStartIndex, so it moves by three before the Constant test.
                ui32Value = ((UInt32)bytes[iStartIndex++]);
                ui32Value <<= 8;
                ui32Value += ((UInt32)bytes[iStartIndex++]);
                ui32Value <<= 8;
                ui32Value += ((UInt32)bytes[iStartIndex++]);

                //The setter methods of the attribute values are called from inside CVarAccess.LockResponseStructure on application level
                //This must not happen later (if the instance of application level CAttrVarValue is missing because of RT optimization)
                if (Constant == false)
                {
                    // The comparison happens before the overwrite so the change flag reflects the
                    // previous value.
                    if (GetValue() != ui32Value)
                        _bValueChanged = true;

                    _value = ui32Value;
                }
                bParseSuccessfull = true;
            }
            return bParseSuccessfull;
        }
        public UInt32 GetValue()
        {
            return Convert.ToUInt32(_value);
        }
        protected override bool CheckValueType(object value)
        {
            Type newType = value.GetType();
            bool bRes = newType == typeof(UInt32) || newType == typeof(UInt16)
                || newType == typeof(Byte);
            if (bRes)
            {
                UInt32 newVal = Convert.ToUInt32(value);
                // 0xFFFFFF = 16777215 is the largest value three bytes can carry, so 0x1000000 is
                // rejected even though its type is allowed.
                bRes = newVal <= 0xFFFFFF;
            }

            return bRes; 
        }
        protected override bool CheckValueRange(object value, CAttrVarValue lowerRange, CAttrVarValue upperRange)
        {
            bool bRetVal = true;

            UInt32 ui32Value = 0;

            try
            {
                // Convert.ToUInt32 throws for negative or too large inputs, which makes the result
                // false.
                ui32Value = Convert.ToUInt32(value);
            }
            catch
            {
                bRetVal = false;
            }

            if (bRetVal == true && lowerRange != null)
            {
                // Bounds are compared as UInt32; a null bound leaves that side unchecked.
                UInt32 ui32TmpLowerRange = Convert.ToUInt32(lowerRange.GetValueAnyType());
                bRetVal = ui32TmpLowerRange <= ui32Value;
            }

            if (bRetVal == true && upperRange != null)
            {
                UInt32 ui32TmpUpperRange = Convert.ToUInt32(upperRange.GetValueAnyType());
                bRetVal = ui32TmpUpperRange >= ui32Value;
            }

            return bRetVal;
        }
    }
}
