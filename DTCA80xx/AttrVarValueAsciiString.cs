/*
 * Holds a text variable that is exchanged with the device as Windows-1252 bytes and can be tied to
 * a fixed byte size in the device. Values set from code are cut to that size before the base class
 * stores them. Values decoded from a byte buffer are trimmed at the first NUL character and stored
 * unless the variable is constant. The type check accepts only String. The range check compares
 * the text length with the minimum and maximum attributes that the base class finds through the
 * range enumeration.
 */
using System;
using System.Text;

using Types;

namespace DeviceDriver
{
    /// <summary>
    /// used for .IAttrValueString
    /// </summary>
    public class CAttrVarValueAsciiString :
        CAttrVarValue,
        IParamValueStringAscii
    {
        /// <summary>
        /// attribute length in the device
        /// </summary>
        private int _iByteSizeInDevice = 0;

        /// <summary>
        /// constructor
        /// </summary>
        public CAttrVarValueAsciiString(string Value, int iByteSizeInDevice) : base(Value)
        {
            // Zero means there is no fixed size. ByteSize then falls back to the current string
            // length, and neither truncation on set nor capping on decode applies.
            this._iByteSizeInDevice = iByteSizeInDevice;
        }

        /// <summary>
        /// duplication constructor
        /// </summary>
        public CAttrVarValueAsciiString(CAttrVarValueAsciiString src) : base(src)
        {
            _iByteSizeInDevice = src._iByteSizeInDevice;
        }

        /// <summary>
        /// 
        /// </summary>
        public override CAttr Copy()
        {
            return new CAttrVarValueAsciiString(this);
        }

        /// <summary>
        /// 
        /// </summary>
        public override int ByteSize
        {
            get
            {
                int retVal = _iByteSizeInDevice;
                // With no fixed size, the size is the character count of the current value, so
                // "ABC" gives 3. A null value with no fixed size gives 0.
                if (retVal == 0 && _value != null)
                {
                    retVal = _value.ToString().Length;
                }
                return retVal;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public override byte[] GetValueBytes()
        {
            // Encodes the whole current string, so the result can differ in length from ByteSize.
            return System.Text.Encoding.GetEncoding("Windows-1252").GetBytes(_value.ToString());
        }

        /// <summary>
        /// 
        /// </summary>
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
        {
            bool retVal = false;
            // Starts with every byte left after the start index. A fixed device size caps this:
            // with 20 bytes left and a size of 8, only 8 are decoded.
            int iLength = bytes.Length - iStartIndex;

            if (_iByteSizeInDevice != 0)
            {
                iLength = Math.Min(ByteSize, iLength);
            }

            if (iLength > 0)
            {
                string str = System.Text.Encoding.GetEncoding("Windows-1252").GetString(bytes, iStartIndex, iLength);
                // Advances by ByteSize rather than by the decoded length. When no fixed size is
                // set, ByteSize here is still the length of the previous value, because _value is
                // replaced only below.
                iStartIndex += ByteSize;

                if (!this.Constant)
                {
                    string strOldValue = _value.ToString();
                    // Drops everything from the first NUL character on, so a zero-padded device
                    // field "AB\0\0" becomes "AB".
                    int iTemp = str.IndexOf('\u0000');
                    if (iTemp >= 0)
                    {
                        str = str.Substring(0, iTemp);
                    }
                    _value = str;
                    // Detects a change by string comparison. RunRefreshRelations later consumes
                    // the flag and resets it.
                    if (strOldValue != _value.ToString())
                    {
                        _bValueChanged = true;
                    }
                }
                // Returns true even for a constant variable, because the bytes were consumed and
                // the index moved on.
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// 
        /// </summary>
        public byte[] GetValue()
        {
            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        public int GetLength()
        {
            return 0;
        }

        /// <summary>
        /// only interested in asciistring parameters
        /// </summary>
        public override void ValueSetValue(object value)
        {
            // Only a positive fixed size truncates. A longer string is cut to that many
            // characters, so size 4 turns "ABCDEF" into "ABCD". Non-string values pass through
            // unchanged.
            if (_iByteSizeInDevice > 0)
            {
                string strValue = "";
                strValue = value as string;
                if (strValue != null)
                {
                    if (strValue.Length > _iByteSizeInDevice)
                    {
                        value = strValue.Substring(0, _iByteSizeInDevice);
                    }
                }
            }
            base.ValueSetValue(value);
        }

        /// <summary>
        /// 
        /// </summary>
        protected override bool CheckValueType(object value)
        {
            // Requires the value's runtime type to be exactly String.
            return (value.GetType() == typeof(String));
        }

        /// <summary>
        /// 
        /// </summary>
        protected override bool CheckValueRange(object value, CAttrVarValue lowerRange, CAttrVarValue upperRange)
        {
            bool retVal = true;
            int iLen = 0;
            try
            {
                // The range attributes bound the length in characters, not the encoded byte count.
                iLen = value.ToString().Length;
            }
            catch
            {
                retVal = false;
            }

            if (retVal && lowerRange != null)
            {
                uint iLower = Convert.ToUInt32(lowerRange.GetValueAnyType());
                // Both bounds are inclusive: a minimum of 2 and a maximum of 10 accept "abc"
                // (length 3) and reject "a".
                retVal = iLower <= iLen;
            }
            if (retVal && upperRange != null)
            {
                uint iUpper = Convert.ToUInt32(upperRange.GetValueAnyType());
                retVal = (iUpper >= iLen);
            }
            return retVal;
        }

    }
}
