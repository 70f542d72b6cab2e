/*
 * Holds a 4-byte unsigned time value counted in units of 1/32 ms, which the conversion constants
 * fix at 312.5 TimeSpan ticks. It moves that value between wire bytes, TimeSpan ticks and an
 * hh:mm:ss.ffff string. SetValueBytes decodes ByteSize bytes at iStartIndex through
 * RevertByteArray. It raises _bValueChanged only when the 32-bit masked value read by
 * GetValueParts differs before and after the write. The static converters go between ticks and raw
 * units without an instance. CheckValueType admits four integer types, and CheckValueRange
 * compares the value and its bounds as Int64.
 */
using System;
using System.Text;
using Types;

namespace DeviceDriver
{
    /// <summary>
    /// 32 Bit unsignned Integer
    /// </summary>
    public class CAttrVarValueTimeValue4 : CAttrVarValue, IParamValueTimeValue
    {
        /// <summary>
        /// Keeps the low 32 bits; SetValueParts and GetValueParts use it to force Int64 values into
        /// the raw value range.
        /// </summary>
        const UInt32 _cui32bitmask = 0xFFFFFFFF;
        /// <summary>
        /// One raw unit is 3125 / 10 = 312.5 TimeSpan ticks; the ratio of this constant and the
        /// next drives every conversion to and from ticks.
        /// </summary>
        const Int64 _ci32msTO10ns = 3125L;
        const Int64 _ci100nsTO10ns = 10L;
        /// <summary>
        /// The constructor
        /// </summary>
        public CAttrVarValueTimeValue4(UInt32 Value) : base(Value) { }

        public override string GetValueString()
        {
            string sValueString = "";

            // Decimal division keeps the fraction of value / 32 before scaling by 10, so the
            // result counts tenths of a millisecond. The cast then truncates: 33 gives 1.03125 *
            // 10 = 10.3125, then 10.
            UInt64 ui64TimeValueDiv32 = (UInt64)(((decimal)Convert.ToUInt32(_value) / 32) * 10m);

            UInt32 ui32ValuePart = 0;
            // Fields are peeled from the least significant end: 10000 tenths make a second, then
            // 60 seconds and 60 minutes. For example, 320000 becomes 100000, giving ".0000",
            // ":10", ":00" and "00", so the string is 00:00:10.0000.
            ui32ValuePart = (UInt32)(ui64TimeValueDiv32 % 10000);
            sValueString = "." + ui32ValuePart.ToString("0000");
            ui64TimeValueDiv32 = ui64TimeValueDiv32 / 10000;
            ui32ValuePart = (UInt32)(ui64TimeValueDiv32 % 60);
            sValueString = ":" + ui32ValuePart.ToString("00") + sValueString;
            ui64TimeValueDiv32 = ui64TimeValueDiv32 / 60;
            ui32ValuePart = (UInt32)(ui64TimeValueDiv32 % 60);
            sValueString = ":" + ui32ValuePart.ToString("00") + sValueString;
            ui64TimeValueDiv32 = ui64TimeValueDiv32 / 60;
            // The remainder is hours with no wrap. The largest 32-bit input gives about 37 hours,
            // and "00" only pads to at least two digits.
            ui32ValuePart = (UInt32)(ui64TimeValueDiv32);
            sValueString = ui32ValuePart.ToString("00") + sValueString;

            return sValueString;
        }

        /// <summary>
        /// The copy constructor
        /// </summary>
        public CAttrVarValueTimeValue4(CAttrVarValueTimeValue4 src) : base(src) { }
        public override CAttr Copy()
        {
            return new CAttrVarValueTimeValue4(this);
        }
        public override int ByteSize
        {
            get { return 4; }
        }
        public override byte[] GetValueBytes()
        {
            return RevertByteArray(BitConverter.GetBytes(Convert.ToUInt32(_value)));
        }
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
        {
            bool bParseSuccessfull = false;
            // With fewer than ByteSize bytes left after iStartIndex, the method returns false and
            // leaves the index unchanged.
            if (bytes.Length >= iStartIndex + ByteSize)
            {
                //The setter methods of the attribute values are called from inside CVarAccess.LockResponseStructure on application level
                //This must not happen later (if the instance of application level CAttrVarValue is missing because of RT optimization)
                if (Constant == false)
                {
                    //Check if the value has changed
                    long NumberOfMillisecondsDiv32 = 0;
                    // The old value is read masked to 32 bits, so the comparison does not depend
                    // on which numeric type _value currently holds.
                    GetValueParts(out NumberOfMillisecondsDiv32);

                    _value = BitConverter.ToUInt32(RevertByteArray(bytes, iStartIndex, ByteSize), 0);

                    long NumberOfMillisecondsDiv32New = 0;
                    GetValueParts(out NumberOfMillisecondsDiv32New);

                    if (NumberOfMillisecondsDiv32 != NumberOfMillisecondsDiv32New)
                        _bValueChanged = true;
                }
                // The index advances even for a Constant attribute, so a caller walking a packed
                // buffer stays aligned while the value is left untouched.
                iStartIndex += ByteSize;
                bParseSuccessfull = true;
            }
            return bParseSuccessfull;
        }


        public static Int64 TimeValueToTicks(Int64 timeValue)
        {
            // Multiplies before dividing to keep integer precision; 32 raw units give 32 * 3125 /
            // 10 = 10000 ticks, one millisecond.
            return timeValue * _ci32msTO10ns / _ci100nsTO10ns;
        }

        public static Int64 TicksToTimeValue(Int64 ticks)
        {
            // Inverse of TimeValueToTicks with integer truncation: 10000 ticks give 32 units, but
            // 1 tick gives 10 / 3125 = 0.
            return ticks * _ci100nsTO10ns / _ci32msTO10ns;
        }


        public TimeSpan GetTimeSpanValue()
        {
            // Same formula as TimeValueToTicks, applied to the stored value.
            return new TimeSpan(Convert.ToInt64(_value) * _ci32msTO10ns / _ci100nsTO10ns);
        }

        public void SetValueParts(Int64 NumberOfMillisecondsDiv32)
        {
            // Only the low 32 bits are kept, so -1 stores 0xFFFFFFFF and 0x100000005 stores 5.
            _value = Convert.ToUInt32(NumberOfMillisecondsDiv32 & _cui32bitmask);
        }

        /// <summary>
        /// Both branches mask to 32 bits, so the out value lies in 0..0xFFFFFFFF.
        /// </summary>
        public void GetValueParts(out Int64 NumberOfMillisecondsDiv32)
        {
            //Value shall be a positive number
            if (_value is Int64)
                NumberOfMillisecondsDiv32 = Convert.ToInt64(_value) & _cui32bitmask;
            else
                NumberOfMillisecondsDiv32 = (Int64)Convert.ToUInt64(_value) & _cui32bitmask;
        }

        protected override bool CheckValueType(object value)
        {
            Type newType = value.GetType();
            return newType == typeof(UInt32) || newType == typeof(Int32)
                || newType == typeof(UInt64) || newType == typeof(Int64);
        }

        protected override bool CheckValueRange(object value, CAttrVarValue lowerRange, CAttrVarValue upperRange)
        {
            bool bRetVal = true;

            Int64 i64Value = 0;

            try
            {
                // Convert.ToInt64 throws for a UInt64 above Int64.MaxValue; the catch turns that
                // into a false result.
                i64Value = (Int64)Convert.ToInt64(value);
            }
            catch
            {
                bRetVal = false;
            }

            // Bounds are read through GetValueAnyType and compared as Int64; a null bound leaves
            // that side unchecked.
            if (bRetVal == true && lowerRange != null)
            {
                //Values wraparound is not allowed
                Int64 i64TmpLowerRange = Convert.ToInt64(lowerRange.GetValueAnyType());
                bRetVal = i64TmpLowerRange <= i64Value;
            }

            if (bRetVal == true && upperRange != null)
            {
                //Values wraparound is not allowed
                Int64 i64TmpUpperRange = Convert.ToInt64(upperRange.GetValueAnyType());
                bRetVal = i64TmpUpperRange >= i64Value;
            }

            return bRetVal;
        }
    }


}
