using System;
using Types;

namespace DeviceDriver
{
	/// <summary>
	/// Represents data of octet strings.
	/// </summary>
	/// <remarks>
	/// This class is used for a variety of different parameter string values of different maximum length.
	/// Properties and methods in this class doc work also in case <see cref="Constant"/> is <c>true</c>, of course with the exception that the value cannot be updated, for instance by <see cref="CAttr.SetValue"/>.
	/// </remarks>
	public class CAttrVarValueOctetString : CAttrVarValue, IParamValueStringOctet
	{
        private int _iByteSizeInDevice = 0;																			// The number of bytes this instance occupies in device


        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="baData">Byte array to initialize instance with.</param>
        /// <param name="iByteSizeInDevice">Size in device.</param>
        /// <remarks>
        /// See <see cref="SetValueBytes"/> for detailed information about the parameters.
        /// </remarks>
        public CAttrVarValueOctetString(byte[] baData, int iByteSizeInDevice) : base(baData)
		{
			_iByteSizeInDevice = iByteSizeInDevice;
			_value = baData;
		}




		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="src">Source.</param>
		/// <remarks>
		/// This constructor is used by <see cref="Copy"/>.
		/// </remarks>
		public CAttrVarValueOctetString(CAttrVarValueOctetString src) : base(src)
		{
			_iByteSizeInDevice = src._iByteSizeInDevice;
			// Cloned so the copy does not share its byte array with the source.
			_value = ((byte[])src._value).Clone();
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
            CAttrVarValueOctetString rCopy = new CAttrVarValueOctetString(this);
			return rCopy;
		}


        /// <summary>
        /// See <see cref="CAttrVarValue.ByteSize"/>. 
        /// </summary>
        /// <value>See base.</value>
        public override int ByteSize 
		{
			get { return _iByteSizeInDevice;  } 
		}



        /// <summary>
        /// See base. 
        /// </summary>
        /// <returns>See base.</returns>
        public override byte[] GetValueBytes()
		{
			return (byte[])_value;
		}


        /// <summary>
        /// See base. 
        /// </summary>
        /// <param name="bytes">See base.</param>
        /// <param name="iStartIndex">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// See remarks of <see cref="CAttrVarValueOctetString"/> for information about the decoding.
        /// </remarks>
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
		{
			bool					bRet = false;
			// This is negative when iStartIndex lies past the end, which the check below treats as
			// nothing to read.
			int						iBytesLeft = bytes.Length - iStartIndex;

			// With a fixed size, exactly ByteSize bytes are read or none. If 8 are expected and 5
			// are left, nothing is read and the method returns false. A size of 0 takes all
			// remaining bytes.
			if (ByteSize > 0)
			{
				if (iBytesLeft < ByteSize)
					iBytesLeft = 0;
				else
					iBytesLeft = ByteSize;
			}

			if (iBytesLeft > 0)
			{
				if (!Constant)
				{
					byte[]			baData = new byte[iBytesLeft];

					for (int i = 0; i < iBytesLeft; i++)
						baData[i] = bytes[i + iStartIndex];

					// Arrays compare by reference, so old and new contents are compared through
					// their string form to detect a change.
					string			strOld = GetValueString();
					_value = baData;
					if (strOld != GetValueString())
						_bValueChanged = true;
				}

				// Advances even for a constant, so following values in the buffer keep their
				// offsets.
				iStartIndex += ByteSize;
				bRet = true;
			}

			return bRet;
		}


		#region IParamValueStringOctet members


        /// <summary>
        /// See base. 
        /// </summary>
        /// <returns>See base.</returns>
        public byte[] GetValue()
		{
			return (GetValueBytes());
		}


        /// <summary>
        /// See base.
        /// </summary>
        /// <returns>See base.</returns>
        public int GetLength()
		{
			return ByteSize;
		}

		#endregion


        /// <summary>
        /// See base. 
        /// </summary>
        /// <returns>See base.</returns>
        public override string GetValueString()
		{
			return (ConvertByteArrayToString((byte[])_value));
		}


        /// <summary>
        /// See <see cref="CAttrVarValue.CheckValueType"/>. 
        /// </summary>
        /// <param name="value">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// For this instance check on parameter: <see cref="System.Byte"/> array of created instance size.
        /// </remarks>
        protected override bool CheckValueType(object value)
		{
			bool					bRet = false;


			if (value.GetType() == typeof(byte[]))
			{
				byte[]					baTmpVal = value as byte[];

				// Only an array of exactly ByteSize bytes is accepted. A null value throws at
				// GetType.
				bRet = (baTmpVal != null && baTmpVal.Length == ByteSize);
			}

			return bRet;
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
			String						strV = null;

			try 
			{ 
				// An argument that is not a byte array fails the check instead of throwing.
				strV = ConvertByteArrayToString((byte[])value);
			}
			catch { bRet = false; }

			if (bRet && lowerRange != null)
			{
				String						strL = lowerRange.GetValueString();
				// String.CompareTo compares by the current culture, so the order can differ from
				// plain byte order. Bounds are inclusive.
				bRet = (strL.CompareTo(strV) <= 0);
			} 

			if (bRet && upperRange != null)
			{
				String						strU = upperRange.GetValueString();
				bRet = (strU.CompareTo(strV) >= 0);
			} 

			return bRet;
		}

	}
}
