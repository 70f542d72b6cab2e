using System;
using Types;

namespace DeviceDriver
{
	/// <summary>
	/// Represents a 4 byte IEEE float value.
	/// </summary>
	/// <remarks>
	/// This class is used for a variety of different parameter values of type IEEE4 (<see cref="IAttrValueReal4"/>). This class should be used when
	/// the values were cast to properiate physical units. 
	/// Properties and methods in this class doc work also in case <see cref="Constant"/> is <c>true</c>, of course with the exception that the value cannot be updated, for instance by <see cref="CAttr.SetValue"/>.
	/// </remarks>
	public class CAttrVarValueReal4: CAttrVarValue, IAttrValueReal4
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="Value">Real number value to store in this instance.</param>
		/// <remarks>
		/// See <see cref="SetValueBytes"/> for detailed information about the parameters.
		/// </remarks>
		public CAttrVarValueReal4(float Value) : base(Value) {}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="src">Source.</param>
		/// <remarks>
		/// This constructor is used by <see cref="Copy"/>.
		/// </remarks>
		public CAttrVarValueReal4(CAttrVarValueReal4 src) : base(src)
		{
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
			return new CAttrVarValueReal4(this);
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
        /// <returns>See base.</returns>
        public override byte[] GetValueBytes()
		{
			// Convert.ToSingle narrows a stored double, losing precision. RevertByteArray is
			// applied on both read and write, so an encoded value decodes back to itself.
			return RevertByteArray(BitConverter.GetBytes(Convert.ToSingle(_value)));
		}


        /// <summary>
        /// See base. 
        /// </summary>
        /// <param name="bytes">See base.</param>
        /// <param name="iStartIndex">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// See remarks of <see cref="CAttrVarValueFloat4"/> for information about the decoding.
        /// </remarks>
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
		{
			bool				bRet = false;

			// A short buffer returns false and leaves iStartIndex unchanged.
			if (bytes.Length >= iStartIndex + ByteSize)
			{
				if (!Constant)
				{
					Single			fT = BitConverter.ToSingle(RevertByteArray(bytes, iStartIndex, ByteSize), 0);
					// A NaN read never equals the stored value, so it sets the change flag every
					// time.
					if (fT != ((IAttrValueReal4)this).GetValue())
						_bValueChanged = true;
					_value = fT;
				}

				// Advances even for a constant, so following values keep their offsets.
				iStartIndex += ByteSize;
				bRet = true;
			}

			return bRet;
		}


        #region IAttrValueReal4 members


        /// <summary>
        /// See <see cref="IAttrValueReal4.GetValue"/> . 
        /// </summary>
        /// <returns></returns>
        public float GetValue()
		{
			// Convert.ToSingle accepts any numeric _value, so a stored double is narrowed here.
			return (Convert.ToSingle(_value));
		}


        #endregion

        /// <summary>
        /// See <see cref="CAttrVarValue.CheckValueType"/>. 
        /// </summary>
        /// <param name="value">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// For this instance check on parameter: <see cref="System.Single"/>, <see cref="System.Double"/> inside the <see cref="System.Single"/> range..
        /// </remarks>
        protected override bool CheckValueType(object value)
		{
			// False if new value is Double and out of Single range
			return (value.GetType() == typeof(Single) || (value.GetType() == typeof(Double) && ((double)value) >= Single.MinValue && ((double)value) <= Single.MaxValue));
		}


        /// <summary>
        /// See <see cref="CAttrVarValue.CheckValueRange"/>. 
        /// </summary>
        /// <param name="value">See base.</param>
        /// <param name="lowerRange">See base.</param>
        /// <param name="upperRange">See base.</param>
        /// <returns>See base.</returns>
        protected override bool CheckValueRange(object value, CAttrVarValue lowerRange, CAttrVarValue upperRange)
		{
			bool						bRet = true;
			Single						iT1 = 0;

			try 
			{ 
				// A double beyond Single range converts to infinity rather than failing. A value
				// that cannot convert fails the check.
				iT1 = Convert.ToSingle(value);
			}
			catch { bRet = false; }

			if (bRet && lowerRange != null)
			{
				// Bounds are inclusive. A NaN value fails any bound, but passes when there are no
				// bounds.
				Single			iT2 = Convert.ToSingle(lowerRange.GetValueAnyType());
				bRet = (iT2 <= iT1);
			} 

			if (bRet && upperRange != null)
			{
				Single			iT3 = Convert.ToSingle(upperRange.GetValueAnyType());
				bRet = (iT3 >= iT1);
			} 

			return bRet;
		}
	}
}
