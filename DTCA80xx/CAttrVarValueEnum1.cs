using System;
using Types;


namespace DeviceDriver
{
	/// <summary>
	/// Represents a single byte value.
	/// </summary>
	/// <remarks>
	/// This class is used for all parameter value of type unsigned byte (<see cref="IAttrValueUnsignedInteger1"/>, <see cref="IAttrValueEnum1"/>).
	/// It may not be needed for class inheritances and may not be used in some drivers.
	/// Properties and methods in this class doc work also in case <see cref="Constant"/> is <c>true</c>, of course with the exception that the value cannot be updated, for instance by <see cref="CAttr.SetValue"/>.
	/// </remarks>
	public class CAttrVarValueEnum1: CAttrVarValue, IAttrValueEnum1
	{
		private CTLO				_TLOTimeVar = null;


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="Value">Single byte value to be stored in this instance.</param>
		/// <remarks>
		/// See <see cref="SetValueBytes"/> for detailed information about the parameters.
		/// </remarks>
		public CAttrVarValueEnum1(byte Value) : base(Value) {}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="Value">Single byte value of type UInt8 to be stored in this instance.</param>
		/// <param name="timevar">Variable linked to record start time of data logging process.</param>
		public CAttrVarValueEnum1(byte Value, CTLO timevar) : base(Value) { _TLOTimeVar = timevar; }

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="src">Source.</param>
		/// <remarks>
		/// This constructor is used by <see cref="Copy"/>.
		/// </remarks>
		public CAttrVarValueEnum1(CAttrVarValueEnum1 src) : base(src)
		{
			// A null time variable in the source stays null in the copy. Otherwise the reference
			// from GetCopiedRef is taken, and only when that is null is a new copy made with Copy.
			if (src._TLOTimeVar != null)
			{
				_TLOTimeVar = src._TLOTimeVar.GetCopiedRef();
				if (_TLOTimeVar == null)
					_TLOTimeVar = src._TLOTimeVar.Copy();
			}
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
			return new CAttrVarValueEnum1(this);
		}


        /// <summary>
        /// See <see cref="CAttrVarValue"/> 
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

			baBytes[0] = Convert.ToByte(_value);
			return baBytes;
		}

        /// <summary>
        /// See base. 
        /// </summary>
        /// <param name="bytes">See base.</param>
        /// <param name="iStartIndex">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// See remarks of <see cref="CAttrVarValueEnum1"/> for information about the decoding.
        /// </remarks>
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
		{
			bool				bRet = false;

			// Fewer than one byte left from iStartIndex returns false and leaves iStartIndex
			// unchanged.
			if (bytes.Length >= iStartIndex + ByteSize)
			{
				// A constant value keeps its content, but the index still advances below so the
				// following values in the buffer stay aligned.
				if (!Constant)
				{
					// _bValueChanged is only set here and not cleared, so it records any read that
					// differs from the stored value.
					if (bytes[iStartIndex] != ((IAttrValueUnsignedInteger1)this).GetValue())
						_bValueChanged = true;
					_value = bytes[iStartIndex];
				}

				iStartIndex += ByteSize;
				bRet = true;
			}

			/* to record start time of data logging process */
			if (bRet && _TLOTimeVar != null)
			{
				// Runs after every successful read, also for constant values and when the byte did
				// not change. A missing or differently typed time attribute is skipped.
				CAttrVarValueTimeValue4 TOFFValue = DataBase.GetAttrVarValue(OnOffline, _TLOTimeVar.TloId) as CAttrVarValueTimeValue4;
				if (TOFFValue != null)
				{
					DateTime dt = System.DateTime.Now;
					// Seconds since midnight times 32000, e.g. 01:02:03 gives 3723 * 32000 =
					// 119136000. The largest result, 86399 * 32000, exceeds Int32, hence the long
					// arithmetic.
					long tval = (((long)(dt.Hour * 60 + dt.Minute) * 60) + dt.Second) * 32000;
					TOFFValue.SetValue(tval, null);
				}
			}

			return bRet;
		}


        #region IAttrValueUnsignedInteger1 members


        /// <summary>
        /// See <see cref="IAttrValueUnsignedInteger1.GetValue"/> 
        /// </summary>
        /// <returns></returns>
        public virtual byte GetValue()
		{
			return Convert.ToByte(_value);
		}

        #endregion

        /// <summary>
        /// See <see cref="CAttrVarValue.CheckValueType"/>. 
        /// </summary>
        /// <param name="value">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// For this instance check on parameter: <see cref="System.Byte"/>, <see cref="System.Int32"/> from 0 to 255.
        /// </remarks>
        protected override bool CheckValueType(object value)
		{
			Type							type = value.GetType();
			
			// Only Byte, or Int32 from 0 to 255, passes; other integer types fail even when their
			// value is in range.
			return type == typeof(Byte) || (type == typeof(Int32) && ((Int32)value) >= 0 && !(((Int32)value)>255)) ;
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
        /// The lower and upper range are not used for <see cref="CAttrVarValueEnum1"/> values and are ignored.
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
							// The first item with a matching value decides, by bit 0 of its
							// offline flags, whatever OnOffline is; a value not in the list fails.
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
