using System;
using System.Text;
using Types;

namespace DeviceDriver
{

	/// <summary>
	/// Represents a character string packed to 3/4 of its natural size.
	/// </summary>
	/// <remarks>
	/// This class is used for all parameter value of values which are packed by using only 6 bits per character. This method is used for serial numbers. This makes only the following characters to be usable: 
	/// space, 0-9, A-Z, comma and dot. All lower case letters are converted to upper case.
	/// </remarks>
	public partial class CAttrVarValuePackedAsciiString : CAttrVarValue, IParamValueStringPackedAscii
	{
		/// <summary>
		/// Four 6-bit characters fill three bytes, so 6 packed bytes hold 8 characters.
		/// </summary>
		private const int							_ciUnpackFactor = 4;		// Each 3 bytes can be unpacked to _ciUnpackFactor bytes
		private const int							_ciUnpackDivisor = 3;
		private int									_iByteSizeInDevice = 0;		// Number of bytes in device


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="Value">Any string value which will be packed using 6 bit per byte encoding.</param>
		/// <param name="iByteSizeInDevice">This will be the value for ByteSize.</param>
		/// <remarks>
		/// See <see cref="SetValueBytes"/> for detailed information about the parameters.
		/// </remarks>
		public CAttrVarValuePackedAsciiString(string Value, int iByteSizeInDevice) : base(0)
		{
			_iByteSizeInDevice = iByteSizeInDevice;
			// The 0 passed to the base is replaced here by the packed bytes.
			_value = PackString(Value, iByteSizeInDevice);
		}


		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="src">Source.</param>
		/// <remarks>
		/// This constructor is used by <see cref="Copy"/>.
		/// </remarks>
		public CAttrVarValuePackedAsciiString(CAttrVarValuePackedAsciiString src) : base(src)
		{
			_iByteSizeInDevice = src._iByteSizeInDevice;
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
			return new CAttrVarValuePackedAsciiString(this);
		}


        /// <summary>
        /// See base. 
        /// </summary>
        /// <param name="value">See base.</param>
        /// <remarks>
        /// This method packs the ACSII string to meet the requirements in device.
        /// </remarks>
        public override void ValueSetValue(object value)
		{
			if (!Constant)
			{
				// Check if the value actually changes
				string strOld = GetValueString();
				// A byte array is unpacked and repacked so both input kinds get the same
				// upper-casing and padding. Any other type becomes null and makes PackString
				// throw.
				_value = PackString((value is byte[]) ? UnpackString((byte[])value) : value as string, ByteSize);
				// Strings are compared after TrimEnd, so a change only in trailing spaces does not
				// count.
				if (strOld != GetValueString())
					_bValueChanged = true;
			}
		}


		/// <summary>
		/// See <see cref="CAttrVarValue"/>. 
		/// </summary>
        /// <value>See base.</value>
		public override int ByteSize
		{ 
			get { return _iByteSizeInDevice; }
		}

		

        /// <summary>
        /// See base. 
        /// </summary>
        /// <returns>See base.</returns>
        public override byte[] GetValueBytes()
		{
			// Returns a clone, so callers cannot alter the stored bytes through it.
			return (byte[])(((byte[])_value).Clone());
		}


        /// <summary>
        /// See base. 
        /// </summary>
        /// <param name="bytes">See base.</param>
        /// <param name="iStartIndex">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// See remarks of <see cref="CAttrVarValuePackedAsciiString"/> for information about the decoding.
        /// </remarks>
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
		{
			bool				bRet = false;

			if (bytes.Length >= iStartIndex + ByteSize)
			{
				byte[]				baBytes = new byte[ByteSize];

				// The index advances in this loop even for a constant, keeping later values in the
				// buffer at their offsets.
				for (int i = 0; i < ByteSize; i++)
					baBytes[i] = bytes[iStartIndex++];

				if (!Constant)
				{
					string strOld = GetValueString();
					_value = baBytes;
					if (strOld != GetValueString())
						_bValueChanged = true;
				}

				bRet = true;
			}

			return bRet;
		}


        #region IParamValueStringPackedAscii members


        /// <summary>
        /// See <see cref="IParamValueString.GetValue"/>. 
        /// </summary>
        /// <returns>See base.</returns>
        public byte[] GetValue()
		{
			return null;
		}


        /// <summary>
        /// See <see cref="IParamValueString.GetLength"/>. 
        /// </summary>
        /// <returns>See base.</returns>
        public int GetLength()
		{
			return 0;
		}

		#endregion



        /// <summary>
        /// See <see cref="CAttrVarValue.GetValueString"/>. 
        /// </summary>
        /// <returns>See base.</returns>
        public override string GetValueString()
		{
			return (UnpackString((byte[])_value).TrimEnd());
		}


        /// <summary>
        /// See <see cref="CAttrVarValue.CheckValueType"/>. 
        /// </summary>
        /// <param name="value">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// For this instance check on parameter: <see cref="System.String"/>.
        /// </remarks>
        protected override bool CheckValueType(object value)
		{
			Type							type = value.GetType();
			
			return type == typeof(byte[]) || type == typeof(string);
		}


        /// <summary>
        /// See <see cref="CAttrVarValue.CheckValueRange"/>. 
        /// </summary>
        /// <param name="value">See base.</param>
        /// <param name="lowerRange">For instance minimum string length.</param>
        /// <param name="upperRange">For instance maximum string length.</param>
        /// <returns>See base.</returns>
        protected override bool CheckValueRange(object value, CAttrVarValue lowerRange, CAttrVarValue upperRange)
		{
			bool						bRet = true;
			int							iStrLen = 0;

			try 
			{ 
				if (value.GetType() == typeof(byte[]))
					iStrLen = UnpackString((byte[])value).TrimEnd().Length;
				else
					iStrLen = value.ToString().Length;
			}
			catch { bRet = false; }

			if (bRet && lowerRange != null)
			{
				// Bounds are inclusive lengths. A negative bound makes Convert.ToUInt32 throw,
				// outside the try.
				UInt32			uiT2 = Convert.ToUInt32(lowerRange.GetValueAnyType());
				bRet = (uiT2 <= (UInt32)iStrLen);
			} 

			if (bRet && upperRange != null)
			{
				UInt32			uiT3 = Convert.ToUInt32(upperRange.GetValueAnyType());
				bRet = (uiT3 >= (UInt32)iStrLen);
			} 

			return bRet;
		}



		/// <summary>
		/// Packs character string. 
		/// </summary>
		/// <param name="str">To be packed.</param>
		/// <param name="iPackedByteSize">Number of packed bytes.</param>
		/// <returns>Packed string.</returns>
		private byte[] PackString(string str, int iPackedByteSize)
		{
			// Upper-casing is needed because only the low 6 bits are kept: 'a' (0x61) would unpack
			// as '!' (0x21).
			str = str.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			// Pads with spaces to 4/3 of the packed size, so 6 bytes give 8 characters. Characters
			// beyond that length are not packed.
			str = str.PadRight(((iPackedByteSize * _ciUnpackFactor) / _ciUnpackDivisor), ' ');
			byte[]							baStrByte = Encoding.GetEncoding("windows-1252").GetBytes(str);
			byte[]							baRet = new byte[iPackedByteSize];
			int								iSourceIndex = 0, iDestinIndex = 0;

			// Each pass writes three bytes, so iPackedByteSize must be a multiple of 3. Otherwise
			// a write runs past the end of baRet.
			while (iDestinIndex < iPackedByteSize)
			{
				// Each character keeps only its low 6 bits. The first byte takes char 0 and the
				// top 2 of char 1's bits, and char 3 ends up in the low 6 bits of the third byte.
				baRet[iDestinIndex++] = (byte)(((baStrByte[iSourceIndex] << 2) | ((baStrByte[iSourceIndex + 1] >> 4) & 0x03)) & 0xff);
				baRet[iDestinIndex++] = (byte)(((baStrByte[iSourceIndex + 1] << 4) | ((baStrByte[iSourceIndex + 2] >> 2) & 0x0f)) & 0xff);
				baRet[iDestinIndex++] = (byte)(((baStrByte[iSourceIndex + 2] << 6) | (baStrByte[iSourceIndex + 3] & 0x3f)) & 0xff);
				
				iSourceIndex += _ciUnpackFactor;
			}

			return baRet;
		}
	}
}
