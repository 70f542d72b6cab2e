using System;
using Types;

namespace DeviceDriver
{
	/// <summary>
	/// Represents a single byte signed value.
	/// </summary>
	/// <remarks>
	/// This class is used for all parameter value of type signed byte (<see cref="IAttrValueSignedInteger1"/>).
	/// It may not be needed for class inheritances and may not be used in some drivers.
	/// Properties and methods in this class doc work also in case <see cref="Constant"/> is <c>true</c>, of course with the exception that the value cannot be updated, for instance by <see cref="CAttr.SetValue"/>.
	/// </remarks>
	public class CAttrVarValueInt1: CAttrVarValue, IAttrValueSignedInteger1
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="Value">Single byte value to be stored in this instance.</param>
		/// <remarks>
		/// See <see cref="SetValueBytes"/> for detailed information about the parameters.
		/// </remarks>
		public CAttrVarValueInt1(SByte Value) : base(Value) {}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="src">Source.</param>
		/// <remarks>
		/// This constructor is used by <see cref="Copy"/>.
		/// </remarks>
		public CAttrVarValueInt1(CAttrVarValueInt1 src) : base(src)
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
			return new CAttrVarValueInt1(this);
		}


        /// <summary>
        /// See <see cref="CAttrVarValue.ByteSize"/> 
        /// </summary>
        /// <value>See base.</value>
        public override int ByteSize
		{
			get { return 1; }
		}



        /// <summary>
        /// See base. 
        /// </summary>
        /// <returns>See base.</returns>
        public override byte[] GetValueBytes()
		{
			byte[]							baBytes = new byte[1];

            // Adding 256 keeps the operand non-negative for Convert.ToByte, and the mask maps it
            // back into one byte: -1 gives 255, 5 gives 261 & 0xff = 5.
            baBytes[0] = Convert.ToByte((Convert.ToInt16(_value)+256) & 0xff);

			return baBytes;
		}


        /// <summary>
        /// See base. 
        /// </summary>
        /// <param name="bytes">See base.</param>
        /// <param name="iStartIndex">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// See remarks of <see cref="CAttrVarValueInt1"/> for information about the decoding.
        /// </remarks>
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
		{
			bool				bRet = false;

			// Fewer than one byte left from iStartIndex returns false and leaves iStartIndex
			// unchanged.
			if (bytes.Length >= iStartIndex + ByteSize)
			{
                Byte tmpByte = Convert.ToByte(bytes[iStartIndex]);
                sbyte tmpSByte;
                // Two's complement decoding: 200 becomes 200 - 256 = -56, while 0 to 127 stay as
                // they are.
                if (tmpByte < 128)
                    tmpSByte = (sbyte)tmpByte;
                else
                    tmpSByte = (sbyte)(tmpByte-256);

                // A constant value is not changed, but the index still advances so the following
                // values in the buffer stay aligned.
                if (!Constant)
                {
                    if (((IAttrValueSignedInteger1)this).GetValue() != tmpSByte)
                        _bValueChanged = true;
                    _value = tmpSByte;

                }

                iStartIndex += ByteSize;
                bRet = true;
			}

			return bRet;
		}


        #region IAttrValueSignedInteger1 members


        /// <summary>
        /// See base. 
        /// </summary>
        /// <returns>See base.</returns>
        public SByte GetValue()
		{
			return (Convert.ToSByte(_value));
		}


		#endregion

        /// <summary>
        /// See <see cref="CAttrVarValue.CheckValueType"/>. 
        /// </summary>
        /// <param name="value">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// For this instance check on parameter: <see cref="System.SByte"/>.
        /// </remarks>
        protected override bool CheckValueType(object value)
		{
			// Only an exact SByte passes; an Int32 such as 5 fails even though it fits.
			return (value.GetType() == typeof(SByte));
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
			SByte						iT1 = 0;

			try 
			{ 
				// Values outside -128 to 127 throw here and make the check fail.
				iT1 = Convert.ToSByte(value);
			}
			catch { bRet = false; }

			// A null bound leaves that side open; both bounds are inclusive.
			if (bRet && lowerRange != null)
			{
				SByte			iT2 = Convert.ToSByte(lowerRange.GetValueAnyType());
				bRet = (iT2 <= iT1);
			} 

			if (bRet && upperRange != null)
			{
				SByte			iT3 = Convert.ToSByte(upperRange.GetValueAnyType());
				bRet = (iT3 >= iT1);
			} 

			return bRet;
		}
	}
}
