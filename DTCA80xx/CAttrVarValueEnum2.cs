using System;
using Types;

namespace DeviceDriver
{
	/// <summary>
	/// Represents a double byte unsigned integer value.
	/// </summary>
	/// <remarks>
	/// This class is used for all parameter value of type unsigned double byte (<see cref="IAttrValueEnum2"/>, <see cref="IAttrValueUnsignedInteger2"/>).
	/// It may not be needed for class inheritances and may not be used in some drivers.
	/// Properties and methods in this class doc work also in case <see cref="Constant"/> is <c>true</c>, of course with the exception that the value cannot be updated, for instance by <see cref="CAttr.SetValue"/>.
	/// </remarks>
	public class CAttrVarValueEnum2: CAttrVarValue, IAttrValueEnum2
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="Value">Single 2 byte value to be stored in this instance.</param>
		/// <remarks>
		/// See <see cref="SetValueBytes"/> for detailed information about the parameters.
		/// </remarks>
		public CAttrVarValueEnum2(UInt16 Value) : base(Value) {}


		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="src">Source.</param>
		/// <remarks>
		/// This constructor is used by <see cref="Copy"/>.
		/// </remarks>
		public CAttrVarValueEnum2(CAttrVarValueEnum2 src) : base(src)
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
			return new CAttrVarValueEnum2(this);
		}


        /// <summary>
        /// See <see cref="CAttrVarValue"/> 
        /// </summary>
        /// <value>See <see cref="CAttrVarValue"/> .</value>
        public override int ByteSize
		{
			get { return 2; }
		}



        /// <summary>
        /// See base. 
        /// </summary>
        /// <returns>See base.</returns>
        public override byte[] GetValueBytes()
		{
			// The bytes from BitConverter follow the machine's byte order and pass through
			// RevertByteArray; SetValueBytes applies the same call before decoding, so encoding
			// and decoding stay symmetric.
			return RevertByteArray(BitConverter.GetBytes(Convert.ToUInt16(_value)));
		}


        /// <summary>
        /// See base. 
        /// </summary>
        /// <param name="bytes">See base.</param>
        /// <param name="iStartIndex">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// See remarks of <see cref="CAttrVarValueEnum2"/> for information about the decoding.
        /// </remarks>
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
		{
			bool				bRet = false;

			// Fewer than two bytes left from iStartIndex returns false and leaves iStartIndex
			// unchanged.
			if (bytes.Length >= iStartIndex + ByteSize)
			{
				// A constant value is not decoded, but the index still advances so the following
				// values in the buffer stay aligned.
				if (!Constant)
				{
					UInt16			uiT = BitConverter.ToUInt16(RevertByteArray(bytes, iStartIndex, ByteSize), 0);
					// _bValueChanged is only set here and not cleared, so it records any read that
					// differs from the stored value.
					if (uiT != ((IAttrValueUnsignedInteger2)this).GetValue())
						_bValueChanged = true;
					_value = uiT;
				}

				iStartIndex += ByteSize;
				bRet = true;
			}

			return bRet;
		}

		#region IAttrValueUnsignedInteger2 members


        /// <summary>
        /// See base. 
        /// </summary>
        /// <returns>See base.</returns>
        public UInt16 GetValue()
		{
			return (Convert.ToUInt16(_value));
		}

		#endregion



        /// <summary>
        /// See <see cref="CAttrVarValue.CheckValueType"/>. 
        /// </summary>
        /// <param name="value">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// For this instance check on parameter: <see cref="System.UInt16"/>, unsigned <see cref="System.Byte"/>, unsigned <see cref="System.UInt32"/> <= 0xffff, positive <see cref="System.Int32"/> <= 0xffff.
        /// </remarks>
        protected override bool CheckValueType(object value)
		{
			Type							type = value.GetType();
			
			// Int16, SByte and other types fail even when in range; UInt32 and Int32 pass only up
			// to 0xffff, Int32 only from 0.
			return type == typeof(UInt16) || type == typeof(byte)  || (type == typeof(UInt32) && ((UInt32)value) <= 0xffff) || (type == typeof(Int32) && ((Int32)value) <= 0xffff && ((Int32)value) >= 0);
		}



        /// <summary>
        /// See <see cref="CAttrVarValue.CheckValueRange"/>. 
        /// </summary>
        /// <param name="value">See base.</param>
        /// <param name="lowerRange">See base.</param>
        /// <param name="upperRange">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// <para>
        /// For this instance check on range: If parameter value is an enumeration checks if given value is member of the enumeration and the enum element can be set.
        /// </para>
        /// <para>
        /// The lower and upper range are not used for <see cref="CAttrVarValueEnum2"/> values and are ignored.
        /// </para>
        /// </remarks>
        protected override bool CheckValueRange(object value, CAttrVarValue lowerRange, CAttrVarValue upperRange)
		{
			bool						bRet = true;
			UInt32						uiT1 = 0;


			try 
			{ 
				// Negative or non-numeric values throw here and make the check fail.
				uiT1 = Convert.ToUInt32(value);
			}
			catch { bRet = false; }


			// Check on enumeration 
			if (bRet)
			{
				// Get enumeration item
				CAttrVarEnums EnumOffline = DataBase.GetAttrUnsafe(CDataBase.TLOAttrTypeId2AttrId(CDataBase.AttrId2TloId(AttrId), (int)eAttrType.EnumItems), OnOffline) as CAttrVarEnums;

				// Without an enumeration item list every convertible value is accepted.
				if (EnumOffline != null)
				{
					bRet = false;
					for (UInt16 ui = 0; ui < EnumOffline.GetItemCount(); ui++)
					{
						if (EnumOffline.GetItem_Value(ui) == uiT1)
						{
							// The first matching item decides by bit 0 of its offline flags,
							// regardless of OnOffline; a value not listed fails.
							bRet = (((int)EnumOffline.GetItem_Flags(ui, null, eOnOfflineIdx.Offline) & 1) != 0);
							break;
						}
					}
				}
			}

			return bRet;
		}
	}
}
