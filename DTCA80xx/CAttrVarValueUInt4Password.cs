using Types;
using System;
using System.Linq;
using System.Text;

namespace DeviceDriver
{
    /// <summary>
    /// store a unsigned 4 byte Password value
    /// </summary>
    public class CAttrVarValueUInt4Password : CAttrVarValue, IParamValueStringAscii
    {
        const Int32 _ciBaseHex = 16;
        const string _csHexFormat = "x8";

        /// <summary>
        /// The constructor
        /// </summary>
        public CAttrVarValueUInt4Password(UInt32 Value) : base(Value) { }

        /// <summary>
        /// The copy constructor
        /// </summary>
        public CAttrVarValueUInt4Password(CAttrVarValueUInt4Password src) : base(src) { }

        public override CAttr Copy()
        {
            return new CAttrVarValueUInt4Password(this);
        }
        public override void ValueSetValue(object value)
        {
            //The setter methods of the attribute values are called from inside CVarAccess.LockResponseStructure on application level
            //This must not happen later (if the instance of application level CAttrVarValue is missing because of RT optimization)
            if (Constant == false)
            {
                // If Convert2UInt32 throws, the exception is swallowed and 0 is stored.
                UInt32 ui32NewValue = 0;

                try
                {
                    ui32NewValue = Convert2UInt32(value); //Stored as 4 byte hex value, but displayed as ascii string, so convert the ascii to hex for proper sorting
                }
                catch
                {
                }

                if (Convert.ToUInt32(_value) != ui32NewValue)
                    _bValueChanged = true;

                _value = ui32NewValue;
            }

        }
        public override int ByteSize
        {
            get { return 4; }
        }
        public override byte[] GetValueBytes()
        {
            // The stored number is sent as four bytes, not as ASCII text.
            return RevertByteArray(BitConverter.GetBytes(Convert.ToUInt32(_value)));
        }
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
        {
            bool bParseSuccessfull = false;
            if (bytes.Length >= iStartIndex + ByteSize)
            {
                //The setter methods of the attribute values are called from inside CVarAccess.LockResponseStructure on application level
                //This must not happen later (if the instance of application level CAttrVarValue is missing because of RT optimization)
                if (Constant == false)
                {
                    UInt32 ui32NewValue = BitConverter.ToUInt32(RevertByteArray(bytes, iStartIndex, ByteSize), 0);
                    if (Convert.ToUInt32(_value) != ui32NewValue)
                        _bValueChanged = true;

                    _value = ui32NewValue;
                }
                iStartIndex += ByteSize;
                bParseSuccessfull = true;
            }
            return bParseSuccessfull;
        }

        public byte[] GetValue()
        {
            return null;
        }

        public int GetLength()
        {
            return 0;
        }

        public override string GetValueString()
        {
            string sRetVal = string.Empty;
            UInt32 ui32Value = 0;

            try
            {
                //Store as 4 byte hex value, but displayed as ascii string
                ui32Value = Convert2UInt32(_value);
                // The x8 format pads to eight lowercase hex digits: 0x1A2B becomes "00001a2b".
                sRetVal = ui32Value.ToString(CAttrVarValueUInt4Password._csHexFormat);
            }
            catch
            {
                // If _value cannot be converted, its plain ToString text is shown instead.
                sRetVal = _value.ToString();
            }

            return sRetVal;
        }

        protected override bool CheckValueType(object value)
        {
            Type newType = value.GetType();
            // A string is accepted here and parsed as hex in Convert2UInt32.
            return newType == typeof(string) || newType == typeof(UInt32) || newType == typeof(UInt16)
                || newType == typeof(Byte);
        }

        protected override bool CheckValueRange(object value, CAttrVarValue lowerRange, CAttrVarValue upperRange)
        {
            bool bRetVal = true;

            UInt32 ui32Value = 0;

            try
            {
                //Store as 4 byte hex value, but displayed as ascii string
                ui32Value = Convert2UInt32(value);
            }
            catch
            {
                bRetVal = false;
            }

            if (bRetVal == true && lowerRange != null)
            {
                UInt32 ui32TmpLowerRange = Convert.ToUInt32(lowerRange.GetValueAnyType());
                // The bounds are compared with the length of the x8 text, not with the value. Any
                // UInt32 formats to exactly 8 characters, so this passes only when lower <= 8 <=
                // upper.
                bRetVal = ui32TmpLowerRange <= ui32Value.ToString(CAttrVarValueUInt4Password._csHexFormat).Length;
            }

            if (bRetVal == true && upperRange != null)
            {
                UInt32 ui32TmpUpperRange = Convert.ToUInt32(upperRange.GetValueAnyType());
                bRetVal = ui32TmpUpperRange >= ui32Value.ToString(CAttrVarValueUInt4Password._csHexFormat).Length;
            }

            return bRetVal;
        }
        
        private UInt32 Convert2UInt32(object value)
        {
            UInt32 ui32Value = 0;
            if (value.GetType() == typeof(string))
            {
                // Strings are read as hex, so "1a2b" gives 0x1A2B (6699). Non-hex text throws, and
                // so do more than eight digits. Other types are read through their decimal text,
                // so (UInt16)255 gives 255.
                ui32Value = Convert.ToUInt32(value.ToString(), CAttrVarValueUInt4Password._ciBaseHex);
            }
            else
            {
                ui32Value = Convert.ToUInt32(value.ToString());
            }

            return ui32Value;
        }
    }

}
