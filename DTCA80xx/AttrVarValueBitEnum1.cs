/*
 * Stores a one-byte enumeration value that travels as a single byte and is read back through the
 * unsigned one-byte interface. A write request is accepted only for the integral types listed in
 * CheckValueType whose value lies in 0..255. It is then checked against optional minimum and
 * maximum attributes. When a time-variable object is attached, each successful decode also stamps
 * the linked time variable with the current local time of day.
 */
using System;

using Types;

namespace DeviceDriver
{
    /// <summary>
    /// used for .IAttrValueBitEnum1
    /// </summary>
    public class CAttrVarValueBitEnum1 :
        CAttrVarValue,
        IAttrValueBitEnum1
    {
        /// <summary>
        ///used for uploading timevariables
        /// </summary>
        private CTLO _TLOTimeVar = null;

        /// <summary>
        /// constructor w/o _TLOTimeVar
        /// </summary>
        public CAttrVarValueBitEnum1(byte Value) : base(Value)
        {
        }

        /// <summary>
        /// constructor w/_TLOTimeVar
        /// </summary>
        public CAttrVarValueBitEnum1(byte Value, CTLO timevar) : base(Value)
        {
            // SetValueBytes uses the linked object only to find the time-value attribute it
            // stamps.
            _TLOTimeVar = timevar;
        }

        /// <summary>
        /// duplication constructor
        /// </summary>
        public CAttrVarValueBitEnum1(CAttrVarValueBitEnum1 src) : base(src)
        {
            if (src._TLOTimeVar != null)
                {
                // Takes the reference that GetCopiedRef returns, and falls back to a separate Copy
                // only when that is null.
                _TLOTimeVar = src._TLOTimeVar.GetCopiedRef();
                if (_TLOTimeVar == null)
                {
                    _TLOTimeVar = src._TLOTimeVar.Copy();
                }
            }
        }

        /// <summary>
        /// makes a copy of the attribute (deep or shallow, depending on SingleStorage-Flag)
        /// </summary>
        public override CAttr Copy()
        {
            return new CAttrVarValueBitEnum1(this);
        }

        /// <summary>
        /// 
        /// </summary>
        public override int ByteSize
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public override byte[] GetValueBytes()
        {
            byte[] retVal = new byte[1];
            // Convert.ToByte throws for values outside 0..255, so the stored value must fit in a
            // byte.
            retVal[0] = Convert.ToByte(_value);
            return retVal;
        }

        /// <summary>
        /// 
        /// </summary>
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
        {
            bool retVal = false;
            // Needs one byte at the start index. Otherwise nothing is read, the index stays put
            // and false is returned.
            if (bytes.Length >= (iStartIndex + ByteSize))
            {
                if (!this.Constant)
                {
                    // Compares through the explicit interface accessor, which converts the old
                    // boxed value to a byte first.
                    if (bytes[iStartIndex] != ((IAttrValueUnsignedInteger1)this).GetValue())
                    {
                        _bValueChanged = true;
                    }
                    _value = bytes[iStartIndex];
                }
                // Advances the index even for a constant variable, so the following fields in the
                // buffer stay aligned.
                iStartIndex += ByteSize;
                retVal = true;
            }

            if (retVal && _TLOTimeVar != null)
            {
                // Looks up the linked time variable in the same online or offline set as this
                // variable.
                CAttrVarValueTimeValue4 t = DataBase.GetAttrVarValue(this.OnOffline, _TLOTimeVar.TloId) as CAttrVarValueTimeValue4;
                if (t != null)
                {
                    System.DateTime dt = System.DateTime.Now;
                    // Gives the time of day in units of 1/32000 s. For 12:30:05 this is
                    // (12*60+30)*60+5 = 45005 s, times 32000 = 1,440,160,000.
                    long iTime = ((dt.Hour * 60 + dt.Minute) * 60 + dt.Second) * 32000L;
                    // Calls the virtual SetValue with no callback. The base version runs the type
                    // and range check, then stores the value offline or takes the local or
                    // queued-write path online.
                    t.SetValue(iTime, null);
                }
            }
            return retVal;
        }// SetValueBytes

        /// <summary>
        /// 
        /// </summary>
        byte IAttrValueUnsignedInteger1.GetValue()
        {
            return Convert.ToByte(_value);
        }

        /// <summary>
        /// 
        /// </summary>
        protected override bool CheckValueType(object value)
        {
            Type t = value.GetType();

            // Only these integral types are accepted, so a long or a string is rejected even when
            // its value is small.
            bool retVal = (t == typeof(byte) ||
                           t == typeof(short) ||
                           t == typeof(ushort) ||
                           t == typeof(int) ||
                           t == typeof(uint));

            if (retVal)
            {
                // Handles uint separately because Convert.ToInt32 throws above int.MaxValue. For
                // the other types, a negative value such as -1 fails the 0..255 test.
                if (t == typeof(uint))
                {
                    uint val = Convert.ToUInt32(value);
                    retVal = (val <= 255);
                }
                else
                {
                    int val = Convert.ToInt32(value);
                    retVal = (val >= 0 && val <= 255);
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
            byte iVal = 0;
            try
            {
                // A value outside byte range makes Convert.ToByte throw, which is turned into a
                // failed check.
                iVal = Convert.ToByte(value);
            }
            catch
            {
                retVal = false;
            }

            if (retVal && lowerRange != null)
            {
                // Both bounds are inclusive: a minimum of 1 and a maximum of 5 accept 1 through 5.
                byte iLower = Convert.ToByte(lowerRange.GetValueAnyType());
                retVal = iLower <= iVal;
            }
            if (retVal && upperRange != null)
            {
                byte iUpper = Convert.ToByte(upperRange.GetValueAnyType());
                retVal = (iUpper >= iVal);
            }
            return retVal;
        }
    }
}
