/*
 * Holds an unsigned 16-bit value, reading and writing it as two buffer bytes passed through
 * RevertByteArray. SetValueBytes decodes the new value first, sets _bValueChanged only if it
 * differs from GetValue, and then stores it. CheckValueType also admits UInt32, so the 0..65535
 * limit is enforced by CheckValueRange.
 */
using System;
using System.Linq;
using System.Text;
using Types;

namespace DeviceDriver
{
    /// <summary>
    /// attribute value of unsigned 2 Byte
    /// </summary>
    public class CAttrVarValueUInt2 : CAttrVarValue, IAttrValueUnsignedInteger2
    {
        /// <summary>
        /// The constructor
        /// </summary>
        public CAttrVarValueUInt2(UInt16 Value) : base(Value) { }
        /// <summary>
        /// The copy constructor
        /// </summary>
        public CAttrVarValueUInt2(CAttrVarValueUInt2 src) : base(src) { }
        public override CAttr Copy()
        {
            return new CAttrVarValueUInt2(this);
        }
        public override int ByteSize
        {
            get { return 2; }
        }
        public override byte[] GetValueBytes()
        {
            return RevertByteArray(BitConverter.GetBytes(Convert.ToUInt16(_value)));
        }
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
        {
            bool bParseSuccessfull = false;
            // With fewer than two bytes left after iStartIndex, the method returns false and the
            // index stays unchanged.
            if (bytes.Length >= iStartIndex + ByteSize)
            {
                //The setter methods of the attribute values are called from inside CVarAccess.LockResponseStructure on application level
                //This must not happen later (if the instance of application level CAttrVarValue is missing because of RT optimization)
                if (Constant == false)
                {
                    // RevertByteArray receives the start index and ByteSize, so only these two
                    // bytes are decoded.
                    UInt16 ui16NewValue = BitConverter.ToUInt16(RevertByteArray(bytes, iStartIndex, ByteSize), 0);
                    if (ui16NewValue != GetValue())
                        _bValueChanged = true;

                    _value = ui16NewValue;
                }
                // The index advances even for a Constant attribute, so parsing of later fields
                // stays aligned.
                iStartIndex += ByteSize;
                bParseSuccessfull = true;
            }
            return bParseSuccessfull;
        }
        virtual public UInt16 GetValue()
        {
            // Convert.ToUInt16 throws OverflowException if _value holds something above 65535 or
            // below 0.
            return Convert.ToUInt16(_value);
        }
        protected override bool CheckValueType(object value)
        {
            Type newType = value.GetType();
            // UInt32 is admitted even though it can exceed 16 bits; 70000 passes here and is
            // rejected by CheckValueRange.
            return newType == typeof(UInt32) || newType == typeof(UInt16)
                || newType == typeof(Byte);
        }
        protected override bool CheckValueRange(object value, CAttrVarValue lowerRange, CAttrVarValue upperRange)
        {
            bool bRetVal = true;

            UInt16 ui16Value = 0;

            try
            {
                // Convert.ToUInt16 throws for 70000 or negative input, and the catch turns that
                // into false.
                ui16Value = (UInt16)Convert.ToUInt16(value);
            }
            catch
            {
                bRetVal = false;
            }

            if (bRetVal == true && lowerRange != null)
            {
                // Bounds are converted to UInt16 and compared; a null bound leaves that side open.
                UInt16 ui16TmpLowerRange = Convert.ToUInt16(lowerRange.GetValueAnyType());
                bRetVal = ui16TmpLowerRange <= ui16Value;
            }

            if (bRetVal == true && upperRange != null)
            {
                UInt16 ui16TmpUpperRange = Convert.ToUInt16(upperRange.GetValueAnyType());
                bRetVal = ui16TmpUpperRange >= ui16Value;
            }

            return bRetVal;
        }
    }
}
