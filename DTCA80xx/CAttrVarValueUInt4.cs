/*
 * Holds an unsigned 32-bit value and transfers it as four buffer bytes through RevertByteArray.
 * SetValueBytes decodes the new value, sets _bValueChanged only when it differs from GetValue, and
 * stores it. CheckValueType admits only unsigned types, and CheckValueRange compares the value
 * with its bounds as UInt32.
 */
using System;
using System.Linq;
using System.Text;
using Types;

namespace DeviceDriver
{
    /// <summary>
    /// attribute value of unsigned 4 Byte
    /// </summary>
    public class CAttrVarValueUInt4 : CAttrVarValue, IAttrValueUnsignedInteger4
    {
        /// <summary>
        /// The constructor
        /// </summary>
        public CAttrVarValueUInt4(UInt32 Value) : base(Value) { }
        /// <summary>
        /// The copy constructor
        /// </summary>
        public CAttrVarValueUInt4(CAttrVarValueUInt4 src) : base(src) { }
        public override CAttr Copy()
        {
            return new CAttrVarValueUInt4(this);
        }
        public override int ByteSize
        {
            get { return 4; }
        }
        public override byte[] GetValueBytes()
        {
            // All four bytes from BitConverter go through RevertByteArray, matching the decoding
            // in SetValueBytes.
            return RevertByteArray(BitConverter.GetBytes(Convert.ToUInt32(_value)));
        }
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
        {
            bool bParseSuccessfull = false;
            // With fewer than four bytes left after iStartIndex, the method returns false and the
            // index stays unchanged.
            if (bytes.Length >= iStartIndex + ByteSize)
            {
                //The setter methods of the attribute values are called from inside CVarAccess.LockResponseStructure on application level
                //This must not happen later (if the instance of application level CAttrVarValue is missing because of RT optimization)
                if (Constant == false)
                {
                    // Only the four bytes at iStartIndex are decoded, so a larger buffer may hold
                    // further fields.
                    UInt32 ui32NewValue = BitConverter.ToUInt32(RevertByteArray(bytes, iStartIndex, ByteSize), 0);
                    if(GetValue() != ui32NewValue)
                        _bValueChanged = true;

                    _value = ui32NewValue;
                }
                // The index advances even for a Constant attribute, keeping later fields aligned.
                iStartIndex += ByteSize;
                bParseSuccessfull = true;
            }
            return bParseSuccessfull;
        }
        public UInt32 GetValue()
        {
            // Convert.ToUInt32 throws if _value holds a negative number or one above
            // UInt32.MaxValue.
            return Convert.ToUInt32(_value);
        }
        protected override bool CheckValueType(object value)
        {
            Type newType = value.GetType();
            // Signed types are rejected here, so negative input never reaches the range check.
            return newType == typeof(UInt32) || newType == typeof(UInt16)
                || newType == typeof(Byte);
        }
        protected override bool CheckValueRange(object value, CAttrVarValue lowerRange, CAttrVarValue upperRange)
        {
            bool bRetVal = true;

            UInt32 ui32Value = 0;

            try
            {
                // A conversion failure, such as a value over UInt32.MaxValue, turns into false.
                ui32Value = Convert.ToUInt32(value);
            }
            catch
            {
                bRetVal = false;
            }

            if (bRetVal == true && lowerRange != null)
            {
                // Bounds are compared as UInt32; a null bound leaves that side open.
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
