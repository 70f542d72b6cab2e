/*
 * Stores a two-byte enumeration value that is sent and received most significant byte first, and
 * is read through the unsigned two-byte interface. A write request is accepted only for the
 * integral types listed in CheckValueType whose value lies in 0..65535. It must also lie within
 * any minimum and maximum attributes the range enumeration supplies. Decoding reads two bytes at
 * the start index and always advances past them, even for a constant variable.
 */
using System;

using Types;

namespace DeviceDriver
{
    /// <summary>
    /// 
    /// </summary>
    public class CAttrVarValueBitEnum2 :
        CAttrVarValue,
        IAttrValueBitEnum2
    {
        public CAttrVarValueBitEnum2(ushort Value) : base(Value)
        {
        }

        /// <summary>
        /// duplication constructor
        /// </summary>
        public CAttrVarValueBitEnum2(CAttrVarValueBitEnum2 src) : base(src)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        public override CAttr Copy()
        {
            return new CAttrVarValueBitEnum2(this);
        }

        /// <summary>
        /// 
        /// </summary>
        public override int ByteSize
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public override byte[] GetValueBytes()
        {
            // BitConverter uses the machine's byte order; on a little-endian host the reversal
            // gives big-endian, so 0x1234 becomes bytes 12 34.
            return RevertByteArray(BitConverter.GetBytes(Convert.ToUInt16(_value)));
        }

        /// <summary>
        /// 
        /// </summary>
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
        {
            bool retVal = false;
            // Needs two bytes from the start index. A shorter buffer reads nothing and returns
            // false.
            if (bytes.Length >= (iStartIndex + ByteSize))
            {
                if (!this.Constant)
                {
                    // Reverses the two device bytes before BitConverter, so bytes 12 34 decode to
                    // 0x1234 on a little-endian host.
                    ushort val = BitConverter.ToUInt16(RevertByteArray(bytes, iStartIndex, ByteSize), 0);
                    if (val != ((IAttrValueUnsignedInteger2)this).GetValue())
                    {
                        _bValueChanged = true;
                    }
                    _value = val;
                }
                // Advances by 2 even for a constant variable, so the following fields stay
                // aligned.
                iStartIndex += ByteSize;
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// 
        /// </summary>
        ushort IAttrValueUnsignedInteger2.GetValue()
        {
            return Convert.ToUInt16(_value);
        }

        /// <summary>
        /// 
        /// </summary>
        protected override bool CheckValueType(object value)
        {
            Type t = value.GetType();

            bool retVal = (t == typeof(byte) ||
                           t == typeof(short) ||
                           t == typeof(ushort) ||
                           t == typeof(int) ||
                           t == typeof(uint));

            if (retVal)
            {
                // Handles uint separately because Convert.ToInt32 throws above int.MaxValue. The
                // other types must lie in 0..65535, so a short -1 fails.
                if (t == typeof(uint))
                {
                    uint val = Convert.ToUInt32(value);
                    retVal = (val <= 65535);
                }
                else
                {
                    int val = Convert.ToInt32(value);
                    retVal = (val >= 0 && val <= 65535);
                }

            }
            return retVal;
        }

        /// <summary>
        /// 
        /// </summary>
        protected override bool CheckValueRange(object value, CAttrVarValue lowerRange, CAttrVarValue upperRange)
        {
            bool retVal = true;
            ushort iVal = 0;
            try
            {
                // An out-of-range value makes Convert.ToUInt16 throw, which becomes a failed
                // check.
                iVal = Convert.ToUInt16(value);
            }
            catch
            {
                retVal = false;
            }

            if (retVal && lowerRange != null)
            {
                ushort iLower = Convert.ToUInt16(lowerRange.GetValueAnyType());
                // Both bounds are inclusive: a minimum of 0x0100 and a maximum of 0x01FF accept
                // 0x0150 and reject 0x0200.
                retVal = iLower <= iVal;
            }
            if (retVal && upperRange != null)
            {
                ushort iUpper = Convert.ToUInt16(upperRange.GetValueAnyType());
                retVal = (iUpper >= iVal);
            }
            return retVal;
        }
    }
}
