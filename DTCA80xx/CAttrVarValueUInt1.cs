/*
 * Holds a single unsigned byte and moves it between one buffer slot and the attribute value.
 * SetValueBytes compares the incoming byte with GetValue before storing it, so _bValueChanged is
 * set only on a real change. CheckValueType admits several signed and wider integer types, and
 * CheckValueRange then enforces 0..255 through Convert.ToByte.
 */
using System;
using Types;
using System.Linq;


namespace DeviceDriver
{
    /// <summary>
    /// unsigned 1 Byte Integer attribute value
    /// </summary>
    public class CAttrVarValueUInt1 : CAttrVarValue, IAttrValueUnsignedInteger1
    {

        /// <summary>
        /// The constructor
        /// </summary>
        public CAttrVarValueUInt1(byte Value) : base(Value) { }
        /// <summary>
        /// The copy constructor
        /// </summary>
        public CAttrVarValueUInt1(CAttrVarValueUInt1 src) : base(src) { }
        public override CAttr Copy()
        {
            return new CAttrVarValueUInt1(this);
        }
        public override int ByteSize
        {
            get { return 1; }
        }
        public override byte[] GetValueBytes()
        {
            byte[] tmp = new byte[1];
            // GetValue converts _value with Convert.ToByte, so a wider integer held in _value must
            // already fit 0..255.
            tmp[0] = GetValue();
            return tmp;   
        }

        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
        {
            bool bParseSuccessfull = false;
            // With no byte left at iStartIndex, the method returns false and leaves the index
            // unchanged.
            if (bytes.Length >= iStartIndex + ByteSize)
            {
                //The setter methods of the attribute values are called from inside CVarAccess.LockResponseStructure on application level
                //This must not happen later (if the instance of application level CAttrVarValue is missing because of RT optimization)
                if (Constant == false)
                {
                    // The comparison runs before the overwrite so _bValueChanged reflects the
                    // difference from the previous byte.
                    if (GetValue() != bytes[iStartIndex])
                        _bValueChanged = true;

                    _value = bytes[iStartIndex];
                }
                // The index advances even when the attribute is Constant, keeping a caller's
                // buffer walk aligned.
                iStartIndex += ByteSize;
                bParseSuccessfull = true;
            }
            return bParseSuccessfull;
        }
        virtual public byte GetValue()
        {
            // Convert.ToByte throws OverflowException if _value holds a number outside 0..255.
            return Convert.ToByte(_value);
        }
        protected override bool CheckValueType(object value)
        {
            Type newType = value.GetType();
            // Signed and wider types pass this check; their actual range is tested separately in
            // CheckValueRange.
            return newType == typeof(Byte) || newType == typeof(SByte)
                || newType == typeof(UInt16) || newType == typeof(Int16)
                || newType == typeof(Int32) || newType == typeof(UInt32);
        }
        protected override bool CheckValueRange(object value, CAttrVarValue lowerRange, CAttrVarValue upperRange)
        {
            bool bRetVal = true;

            Byte ui8Value = 0;

            try
            {
                // Convert.ToByte throws for values outside 0..255, such as 300 or -1, and the
                // catch turns that into false.
                ui8Value = (Byte)Convert.ToByte(value);
            }
            catch
            {
                bRetVal = false;
            }

            if (bRetVal == true && lowerRange != null)
            {
                // Bounds are converted to bytes as well; a null bound leaves that side unchecked.
                Byte ui8TmpLowerRange = Convert.ToByte(lowerRange.GetValueAnyType());
                bRetVal = ui8TmpLowerRange <= ui8Value;
            }

            if (bRetVal == true && upperRange != null)
            {
                Byte ui8TmpUpperRange = Convert.ToByte(upperRange.GetValueAnyType());
                bRetVal = ui8TmpUpperRange >= ui8Value;
            }

            return bRetVal;
        }
    }
}
