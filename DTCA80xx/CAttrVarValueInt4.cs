using System;
using Types;

namespace DeviceDriver
{
	/// <summary>
	/// Represents a 4 byte signed value.
	/// </summary>
	/// <remarks>
	/// This class is used for all parameter value of type signed 4 byte integer (<see cref="IAttrValueSignedInteger4"/>).
	/// It may not be needed for class inheritances and may not be used in some drivers.
	/// Properties and methods in this class doc work also in case <see cref="Constant"/> is <c>true</c>, of course with the exception that the value cannot be updated, for instance by <see cref="CAttr.SetValue"/>.
	/// </remarks>
	public class CAttrVarValueInt4: CAttrVarValue, IAttrValueSignedInteger4
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="Value">4 byte signed value to be stored in this instance.</param>
		/// <remarks>
		/// See <see cref="SetValueBytes"/> for detailed information about the parameters.
		/// </remarks>
		public CAttrVarValueInt4(Int32 Value) : base(Value) {}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="src">Source.</param>
		/// <remarks>
		/// This constructor is used by <see cref="Copy"/>.
		/// </remarks>
		public CAttrVarValueInt4(CAttrVarValueInt4 src) : base(src)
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
			return new CAttrVarValueInt4(this);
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
			// Both GetValueBytes and SetValueBytes pass the bytes through RevertByteArray, so an
			// encoded value decodes back to itself. Change one side only together with the other.
			// Convert.ToInt32 throws if _value holds a number outside Int32 range.
			return RevertByteArray(BitConverter.GetBytes(Convert.ToInt32(_value)));
		}


        /// <summary>
        /// See base. 
        /// </summary>
        /// <param name="bytes">See base.</param>
        /// <param name="iStartIndex">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// See remarks of <see cref="CAttrVarValueInt4"/> for information about the decoding.
        /// </remarks>
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
		{
			bool				bRet = false;

			// A buffer too short for 4 bytes from iStartIndex returns false and leaves iStartIndex
			// unchanged.
			if (bytes.Length >= iStartIndex + ByteSize)
			{
				if (!Constant)
				{
					Int32			iT = BitConverter.ToInt32(RevertByteArray(bytes, iStartIndex, ByteSize), 0);
					// The change flag is only set here, never cleared, so reading an equal value
					// leaves an earlier change marked.
					if (((IAttrValueSignedInteger4)this).GetValue() != iT)
						_bValueChanged = true;
					_value = iT;
				}

				// The index advances even for a constant, so following values in the same buffer
				// still decode at the right offset.
				iStartIndex += ByteSize;
				bRet = true;
			}

			return bRet;
		}


		#region IAttrValueSignedInteger4 members


        /// <summary>
        /// See base. 
        /// </summary>
        /// <returns>See base.</returns>
        Int32 IAttrValueSignedInteger4.GetValue()
		{
			return (Convert.ToInt32(_value));
		}

		#endregion



        /// <summary>
        /// See <see cref="CAttrVarValue.CheckValueType"/>. 
        /// </summary>
        /// <param name="value">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// For this instance check on parameter: <see cref="System.Int32"/>, <see cref="System.UInt16"/>, <see cref="System.Int16"/>, <see cref="System.Byte"/> and <see cref="System.SByte"/>.
        /// </remarks>
        protected override bool CheckValueType(object value)
		{
			Type							type = value.GetType();
			
			// A null value throws here rather than returning false. UInt32 is not accepted because
			// its values can exceed Int32.MaxValue.
			return type == typeof(Int32) || type == typeof(UInt16) || type == typeof(Int16) ||
				type == typeof(Byte) || type == typeof(SByte);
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
			Int32						iT1 = 0;

			try 
			{ 
				// A value Convert.ToInt32 cannot convert, including an out-of-range number, fails
				// the check instead of throwing.
				iT1 = Convert.ToInt32(value);
			}
			catch { bRet = false; }

			if (bRet && lowerRange != null)
			{
				// Bounds are inclusive and a null bound means no limit. A bound that cannot
				// convert throws, since it lies outside the try.
				Int32			iT2 = Convert.ToInt32(lowerRange.GetValueAnyType());
				bRet = (iT2 <= iT1);
			} 

			if (bRet && upperRange != null)
			{
				Int32			iT3 = Convert.ToInt32(upperRange.GetValueAnyType());
				bRet = (iT3 >= iT1);
			} 

			return bRet;
		}
	}
}
