using System;
using Types;

namespace DeviceDriver
{
	/// <summary>
	/// Represents a 4 byte signed value which is downsized during transfer (for example prefix 61340).
	/// </summary>
	/// <remarks>
	/// This class is used for a variety of different parameter values which are downsized during transfer. This class should be used when
	/// the values were not cast to properiate physical units. 
	/// Properties and methods in this class doc work also in case <see cref="Constant"/> is <c>true</c>, of course with the exception that the value cannot be updated, for instance by <see cref="CAttr.SetValue"/>.
	/// </remarks>
	public class CAttrVarValueInt4Scale: CAttrVarValue, IAttrValueReal8
	{
		/// <summary>
		/// A device integer d reads as d * _dScale + _dOffset. With scale 0.5 and offset 10, 40
		/// reads as 30.
		/// </summary>
		private	double			_dOffset = 0.0;					// Offset value
		private double			_dScale = 1.0;					// Scaling factor


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="Value">The 4 byte signed value to be scaled and then stored in this instance.</param>
		/// <param name="offset">Offset to add.</param>
		/// <param name="scalingFactor">The factor to scale the integer value by.</param>
		/// <remarks>
		/// See <see cref="SetValueBytes"/> for detailed information about the parameters.
		/// </remarks>
		public CAttrVarValueInt4Scale(Int32 Value, double offset, double scalingFactor) : base(Value)
		{
			// Value is passed on as given, so it is taken as the device integer, not as a scaled
			// value.
			_dOffset = offset; _dScale = scalingFactor; 
		}


		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="src">Source.</param>
		/// <remarks>
		/// This constructor is used by <see cref="Copy"/>.
		/// </remarks>
		public CAttrVarValueInt4Scale(CAttrVarValueInt4Scale src) : base(src)
		{
			_dOffset = src._dOffset;
			_dScale = src._dScale;
		}


		/// <summary>
		/// Returns a copy of this attribute value.
		/// </summary>
		/// <returns>Copy.</returns>
		/// <remarks>
		/// This method is normally not called by client code.
		/// </remarks>
		public override CAttr Copy()
		{
			CAttrVarValueInt4Scale rCopy = new CAttrVarValueInt4Scale(this);
			return rCopy;
		}


        /// <summary>
        /// See <see cref="CAttrVarValue.ByteSize"/> 
        /// </summary>
        /// <value>See base.</value>
        public override int ByteSize
		{
			get { return 4; }
		}



        /// <summary>
        /// See base. 
        /// </summary>
        /// <param name="value">See base.</param>
        /// <param name="callBack">See base.</param>
        /// <remarks>
        /// See remarks of <see cref="CAttrVarValueFloat4Scale"/> for information about the scaling policy.
        /// </remarks>
        public override void SetValue(object value, tSetValueCallBack callBack)
		{
			// The caller passes a scaled value, which is unscaled before it is handed on. With the
			// example above, setting 30 passes 40.
			double dVal = Convert.ToDouble(value);
			dVal = unscale(dVal);
			base.SetValue(dVal, callBack);
		}


        /// <summary>
        /// See base. 
        /// </summary>
        /// <returns>See base.</returns>
        public override byte[] GetValueBytes()
		{
			// Convert.ToInt32 rounds a fractional unscaled value to the nearest integer, with
			// halves going to even (2.5 becomes 2). It throws outside Int32 range.
			return RevertByteArray(BitConverter.GetBytes(Convert.ToInt32(_value)));
		}


        /// <summary>
        /// See base. 
        /// </summary>
        /// <param name="bytes">See base.</param>
        /// <param name="iStartIndex">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// See remarks of <see cref="CAttrVarValueFloat8"/> for information about the decoding.
        /// </remarks>
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
		{
			bool							bRet = false;

			if (bytes.Length >= iStartIndex + ByteSize)
			{
				if (!Constant)
				{
					Int32			iT = BitConverter.ToInt32(RevertByteArray(bytes, iStartIndex, ByteSize), 0);
					// Comparison and storage use the raw device integer. Scaling is applied only
					// when the value is read.
					if (Convert.ToInt32(_value) != iT)
						_bValueChanged = true;
					_value = iT;
				}

				iStartIndex += ByteSize;
				bRet = true;
			}

			return bRet;
		}


        /// <summary>
        /// See <see cref="CAttrVarValue.CheckValueType"/>. 
        /// </summary>
        /// <param name="value">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// For this instance check on parameter: <see cref="System.Int32"/>, <see cref="System.UInt16"/>, <see cref="System.Int16"/>, <see cref="System.Byte"/>, <see cref="System.SByte"/>,
        /// <see cref="System.Single"/> or <see cref="System.Double"/>.
        /// </remarks>
        protected override bool CheckValueType(object value)
		{
			Type							type = value.GetType();
			
			return type == typeof(Int32) || type == typeof(UInt16) || type == typeof(Int16) ||
				type == typeof(Byte) || type == typeof(SByte) || type == typeof(Single) || type == typeof(Double);
		}



        /// <summary>
        /// See <see cref="CAttrVarValue.CheckValueRange"/>. 
        /// </summary>
        /// <param name="value">See base.</param>
        /// <param name="lowerRange">See base.</param>
        /// <param name="upperRange">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// For this instance check on range: Given value must stay in the same range as the device supports after scaling.
        /// </remarks>
        protected override bool CheckValueRange(object value, CAttrVarValue lowerRange, CAttrVarValue upperRange)
		{
			bool							bRet = true;
			double							dVal = 0;


			try
			{
				// The value is treated as device form and scaled, so it can be compared with the
				// scaled bounds returned by GetValue.
				dVal = scale(Convert.ToDouble(value));
			}
			catch { bRet = false; }

			// Check on lower range value for signed data
			if (bRet && lowerRange != null && lowerRange is CAttrVarValueInt4Scale)
			{
				double dLower = ((CAttrVarValueInt4Scale)lowerRange).GetValue();
				bRet = (dLower <= dVal);
			} 

			// Check on upper range value if available
			if (bRet && upperRange != null && upperRange is CAttrVarValueInt4Scale)
			{
				double dUpper = ((CAttrVarValueInt4Scale)upperRange).GetValue();
				bRet = (dUpper >= dVal);
			} 

			return bRet;
		}


        /// <summary>
        /// Scales value. 
        /// </summary>
        /// <param name="value">Unscaled value from device value.</param>
        /// <returns>Scaled value.</returns>
        /// <remarks>
        /// Applies scaling with attribute offset and attribute scaling factor.
        /// </remarks>
        private double scale(double value)
		{
			// Scale the value
			value = (value * _dScale) + _dOffset;
			return value;
		}


        /// <summary>
        /// Unscales value, for instance to write it back to instrument. 
        /// </summary>
        /// <param name="value">Scaled value from attribute.</param>
        /// <returns>Unscaled value, ready for use in write operations.</returns>
        /// <remarks>
        /// This value can be sent to the instrument. Applies unscaling with attribute offset and attribute scaling factor.
        /// </remarks>
        private double unscale(double value)
		{
			// Unscale the value back to its original state
			value = (value - _dOffset) / _dScale;
			// This is the inverse of scale: 30 with scale 0.5 and offset 10 gives 40. A scale of 0
			// yields infinity or NaN here rather than an exception.
			return value;
		}

		/// <summary>
		/// Gets the value stored in this instance as double value and scales it with the attributes offset and factor.
		/// </summary>
		/// <returns>The value.</returns>
		public double GetValue()
		{
			double dTemp = Convert.ToDouble(_value);

			return (scale(dTemp));
		}
        

        /// <summary>
        /// See base. 
        /// </summary>
        /// <returns>See base.</returns>
        public override System.ValueType GetValueAnyType()
		{
			// Returns the scaled double, so anything reading this instance as a range bound sees
			// scaled values, not the device integer.
			return GetValue();
		}


        /// <summary>
        /// See base. 
        /// </summary>
        /// <returns>See base.</returns>
        public override string GetValueString()
		{
			// Formatting follows the current culture, so the decimal separator may be a comma.
			return GetValue().ToString();
		}
	}
}
