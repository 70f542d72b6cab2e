/*
 * Stores a raw unsigned 16-bit value but presents it as a double computed as raw * _dScale +
 * _dOffset. SetValue unscales an incoming engineering value before passing it to the base.
 * GetValue, GetValueAnyType and GetValueString all return the scaled form, so bounds read through
 * GetValueAnyType are scaled too. Wire bytes carry the raw value. CheckValueRange scales the
 * checked value before comparing it with bound attributes of this same type.
 */
using System;
using System.Text;
using Types;

namespace DeviceDriver
{
    /// <summary>
    /// Scalable unsigned 2 Bytes integer attribute value
    /// </summary>
    public class CAttrVarValueUInt2Scale : CAttrVarValue, IAttrValueReal8
    {
        /// <summary>
        /// Added after scaling; 0.0 together with a scale of 1.0 leaves the raw value unchanged.
        /// </summary>
        private double _dOffset = 0.0;
        private double _dScale = 1.0;

        /// <summary>
        /// The constructor
        /// </summary>
        public CAttrVarValueUInt2Scale(UInt16 Value, double offset, double scalingFactor) : base(Value) { _dOffset = offset; _dScale = scalingFactor;}

        /// <summary>
        /// The copy constructor
        /// </summary>
        public CAttrVarValueUInt2Scale(CAttrVarValueUInt2Scale src)
            : base(src)
        {
            // Both factors are copied so the new instance scales the raw value identically.
            _dOffset = src._dOffset;
            _dScale = src._dScale;
        }

        public override CAttr Copy(){
			return new CAttrVarValueUInt2Scale(this);
		}
		public override int ByteSize
		{
			get{ return 2;}
		}

        /// <summary>
        /// With offset -40 and scale 0.5, setting 10 hands the base (10 + 40) / 0.5 = 100 as the
        /// raw value.
        /// </summary>
        public override void SetValue(object value, tSetValueCallBack callBack)
        {
            double dValue = Convert.ToDouble(value);

            dValue = unscale(dValue);

            base.SetValue(dValue, callBack);
        }

		public override byte[] GetValueBytes(){
            // Convert.ToUInt16 rounds a fractional stored value to the nearest integer and throws
            // outside 0..65535.
            return RevertByteArray(BitConverter.GetBytes(Convert.ToUInt16(_value)));
        }
		public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
		{
			bool bParseSuccessfull = false;
			if(bytes.Length >= iStartIndex + ByteSize){
				//The setter methods of the attribute values are called from inside CVarAccess.LockResponseStructure on application level
				//This must not happen later (if the instance of application level CAttrVarValue is missing because of RT optimization)
				if(Constant == false)
				{
                    UInt16 ui16NewValue = BitConverter.ToUInt16(RevertByteArray(bytes, iStartIndex, ByteSize), 0);
                    // The raw values are compared before the overwrite so _bValueChanged marks a
                    // real change.
                    if (Convert.ToUInt16(_value) != ui16NewValue)
                        _bValueChanged = true;

                    _value = ui16NewValue;
				}
				// The index advances whether or not the attribute is Constant.
				iStartIndex += ByteSize;
				bParseSuccessfull = true;
			}
			return bParseSuccessfull;
		}
        protected override bool CheckValueType(object value)
        {
            Type newType = value.GetType();
            // Float and double are admitted because SetValue passes the base an unscaled double.
            return newType == typeof(UInt32) || newType == typeof(UInt16)
                || newType == typeof(Byte) || newType == typeof(float) || newType == typeof(double);
        }
        protected override bool CheckValueRange(object value, CAttrVarValue lowerRange, CAttrVarValue upperRange)
        {
            bool bRetVal = true;

            double dValue = 0.0;

            try
            {
                // The value is treated as raw and scaled, so it is compared in the same units as
                // the bounds' GetValue.
                dValue = scale(Convert.ToDouble(value));
            }
            catch
            {
                bRetVal = false;
            }

            // A bound of any other attribute type is ignored rather than converted.
            if (bRetVal == true && lowerRange != null && lowerRange is CAttrVarValueUInt2Scale)
            {
                double dTmpLowerRange = ((CAttrVarValueUInt2Scale)lowerRange).GetValue();
                bRetVal = dTmpLowerRange <= dValue;
            }

            if (bRetVal == true && upperRange != null && upperRange is CAttrVarValueUInt2Scale)
            {
                double dTmpUpperRange = ((CAttrVarValueUInt2Scale)upperRange).GetValue();
                bRetVal = dTmpUpperRange >= dValue;
            }

            return bRetVal;
        }

        private double scale(double value)
        {
            // Example: raw 100 with scale 0.5 and offset -40 gives 10.
            value = value * _dScale + _dOffset;
            return value;
        }

        private double unscale(double value)
        {
            // Inverse of scale: 10 with the same factors gives (10 + 40) / 0.5 = 100.
            value = (value - _dOffset) / _dScale;
            return value;
        }

        public double GetValue()
        {
            return scale(Convert.ToDouble(_value));
        }

        public override System.ValueType GetValueAnyType()
        {
            // Returns the scaled double boxed, so generic readers see engineering units, not the
            // raw integer.
            return GetValue();
        }

        public override String GetValueString()
        {
            // Uses the default double formatting, which follows the current culture.
            return GetValue().ToString();
        }
    }
}
