using System;
using Types;

namespace DeviceDriver
{

	/// <summary>
	/// Represents a calendar date value, for example 07.11.2005.
	/// </summary>
	/// <remarks>
	/// This class is used for all parameter value of type date, for example <see cref="IParamValueDate"/>.
	/// It may not be needed for class inheritances and may not be used in some drivers.
	/// <para>
	/// The date value is stored in 3 bytes according to the following scheme: byte 0 contains the day of month (1-31), byte 1 contains the month (1-12) and byte 2 contains the 
	/// years since 1900 (for example numeral 105 in byte 2 stands for 2005). The number of bytes actually used to transfer the date value depends on the TLO type.
	/// </para>
	/// <para>
	/// Properties and methods in this class doc work also in case <see cref="Constant"/> is <c>true</c>, of course with the exception that the value cannot be updated, for instance by <see cref="CAttr.SetValue"/>.
	/// </para>
	/// </remarks>
	public class CAttrVarValueDate : CAttrVarValue, IParamValueDate
	{
		/// <summary>
		/// Packed value: day &lt;&lt; 16 | month &lt;&lt; 8 | years since 1900. Example 07.11.2005:
		/// 7 &lt;&lt; 16 | 11 &lt;&lt; 8 | 105 = 461673 (0x070B69). The int-year constructor keeps
		/// only the low byte of Years - 1900, so 1899 gives 255, i.e. 2155.
		/// </summary>
		private const int	_ciYear1900		= 1900;		// Years from 1900 must be added when converting to System.DateTime
		private const int	_ciDayShift		= 16;		// Number of Bits to shift to get day
		private const int	_ciMonthShift	= 8;		// Number of Bits to shift to get month
		private const int	_ciItemShift	= 8;		// How often to shift when reading bytes
		private const int	_ciItemMask		= 0xFF;		// use to mask out a byte

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="DayOfMonth">Day of month of the date to be represented by this instance.</param>
		/// <param name="Month">Month of the date to be represented by this instance.</param>
		/// <param name="YearsSince1900">Years since 1900 of the date to be represented by this instance.</param>
		/// <remarks>See <see cref="SetValueParts"/> for detailed information about the parameters.</remarks>
		public CAttrVarValueDate(byte DayOfMonth, byte Month, byte YearsSince1900)
			: base(DayOfMonth << _ciDayShift | Month<< _ciMonthShift | YearsSince1900)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="DayOfMonth">Day of month of the date to be represented by this instance.</param>
		/// <param name="Month">Month of the date to be represented by this instance.</param>
		/// <param name="Years">Years (since 1 B.C.) of the date to be represented by this instance.</param>
		/// <remarks>
		/// See <see cref="SetValueParts"/> for detailed information about the parameters. The difference 
		/// is that instead of YearsSince1900 the parameter Years represents the year. For example it is 2005 and not 105. 
		/// </remarks>
		public CAttrVarValueDate(byte DayOfMonth, byte Month, int Years)
			: base(DayOfMonth << _ciDayShift | Month << _ciMonthShift | (Years - _ciYear1900) & _ciItemMask) 
		{			
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="src">Source.</param>
		/// <remarks>
		/// This constructor is used by <see cref="Copy"/>.
		/// </remarks>
		public CAttrVarValueDate(CAttrVarValueDate src) : base(src)
		{
			_value = src._value;
		}


		/// <summary>
		/// See <see cref="CAttr.Copy"/>.
		/// </summary>
		/// <returns>See base.</returns>
		public override CAttr Copy()
		{			
			return new CAttrVarValueDate(this);
		}

        /// <summary>
        /// See <see cref="CAttrVarValue.ByteSize"/>. 
        /// </summary>
        /// <value>See base.</value>
        public override int ByteSize
		{
			get { return 3; }
		}

        /// <summary>
        /// Returns the value as string to display it, for example in user interface. 
        /// </summary>
        /// <returns>Date as short date string.</returns>
        public override string GetValueString()
		{
			// Decoded via the bytes: [0] day, [1] month, [2] years since 1900. A stored value that
			// is no calendar date, e.g. day 0, makes DateTime throw. The format follows the
			// current culture.
			byte[] baBytes = GetValueBytes();
			DateTime	theTime = new DateTime((int)baBytes[2] + _ciYear1900, (int)baBytes[1], (int)baBytes[0]);
			return (theTime.ToShortDateString());
		}

        /// <summary>
        /// See base. 
        /// </summary>
        /// <returns>See base.</returns>
        public override byte[] GetValueBytes()
		{
			// Big-endian over ByteSize bytes: 461673 gives {7, 11, 105}. Bits above the lowest 24
			// are dropped.
			uint				iValue = Convert.ToUInt32(_value);
			byte[]				baRet = new byte[ByteSize];

			for (int i = 0; i < ByteSize; i++)
			{
				baRet[ByteSize - i - 1] = Convert.ToByte(iValue & 0xFF);
				iValue >>= 8;
			}

			return baRet;
		}

        /// <summary>
        /// See base. 
        /// </summary>
        /// <param name="bytes">See base.</param>
        /// <param name="iStartIndex">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// See remarks of <see cref="CAttrVarValueDate"/> for information about the decoding.
        /// </remarks>
        public override bool SetValueBytes(byte[] bytes, ref int iStartIndex)
		{
			bool				bRet = false;

			// Needs ByteSize bytes from iStartIndex; otherwise returns false and leaves the index
			// unchanged.
			if (bytes.Length >= iStartIndex + ByteSize)
			{
				int					iTmp = 0;

				for (int i = 0; i < ByteSize; i++)
				{
					iTmp <<= 8;
					iTmp += bytes[iStartIndex++];
				}

				// For a constant the bytes are still consumed and true is returned, but the value
				// is kept. _bValueChanged is set but not cleared here.
				if (!Constant)
				{
					if (iTmp != Convert.ToInt32(_value))
						_bValueChanged = true;
					_value = iTmp;
				}

				bRet = true;
			}

			return bRet;
		}


        /// <summary>
        /// See <see cref="IParamValueDate.GetDateValue"/>. 
        /// </summary>
        /// <returns></returns>
        public DateTime GetDateValue()
		{
			int								iTemp = Convert.ToInt32(_value);
			// Same decoding as GetValueString, with the same exception for a stored value that is
			// no calendar date.
			DateTime						dtValue = new DateTime(_ciYear1900 + (iTemp & _ciItemMask), (iTemp >> _ciItemShift) & _ciItemMask, (iTemp >> _ciDayShift) & _ciItemMask);

			return dtValue;
		}

        /// <summary>
        /// See <see cref="IParamValueDate.SetValueParts"/>. 
        /// </summary>
        /// <param name="DayOfMonth"></param>
        /// <param name="Month"></param>
        /// <param name="YearsSince1900"></param>
        public void SetValueParts(byte DayOfMonth, byte Month, byte YearsSince1900)
		{
			// Same layout as the constructor: (7, 11, 105) gives 461673.
			int								iTemp = DayOfMonth;
			iTemp <<= 8;
			iTemp += Month;
			iTemp <<= 8;
			iTemp += YearsSince1900;

			_value = iTemp;
		}

        /// <summary>
        /// See <see cref="IParamValueDate.GetValueParts"/>. 
        /// </summary>
        /// <param name="DayOfMonth"></param>
        /// <param name="Month"></param>
        /// <param name="YearsSince1900"></param>
        public void GetValueParts(out byte DayOfMonth, out byte Month, out byte YearsSince1900)
		{
			int								iTemp = Convert.ToInt32(_value);

			DayOfMonth = (byte)((iTemp >> _ciDayShift) & _ciItemMask);
			Month = (byte)((iTemp >> _ciMonthShift) & _ciItemMask);
			YearsSince1900 = (byte)((iTemp) & _ciItemMask);
		}


        /// <summary>
        /// See <see cref="CAttrVarValue.CheckValueType"/>. 
        /// </summary>
        /// <param name="value">See base.</param>
        /// <returns>See base.</returns>
        /// <remarks>
        /// For this instance check on parameter: <see cref="System.UInt32"/>, <see cref="System.Int32"/>.
        /// </remarks>
        protected override bool CheckValueType(object value)
		{
			Type							type = value.GetType();

			// Exact boxed type only; e.g. a long or ushort is rejected.
			return (type == typeof(UInt32) || type == typeof(Int32));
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
			UInt32						uiT1 = 0;

			try
			{
				// A negative Int32 or a value that is no calendar date, e.g. 31.04, throws here or
				// in DateTime and is rejected by the catch.
				uiT1 = Convert.ToUInt32(value);
                // Test if a valid calendar date can be calculated from the date parameter
				UInt32 Month = (uiT1 >> _ciMonthShift) & _ciItemMask;
				if (Month > 12)
					bRet = false;
				else
				{
					// Day is not masked, so any bits above the lowest 24 give a day over 255 and
					// the value is rejected.
					UInt32		Day =  uiT1 >> _ciDayShift;
					DateTime	theTime = new DateTime((int)((uiT1 & _ciItemMask) + _ciYear1900), (int)Month, (int)Day);
				}
			}
			catch { bRet = false; }

			// Packed values order by day first, so bounds are compared after ToSortable:
			// 31.01.2000 (0x1F0164) is above 01.02.2000 (0x010264) raw, but below it after
			// reordering (0x64011F < 0x640201).
			if (bRet && lowerRange != null)
			{
				UInt32			uiT2 = Convert.ToUInt32(lowerRange.GetValueAnyType());
				bRet = (ToSortable(uiT2) <= ToSortable(uiT1));
			} 

			if (bRet && upperRange != null)
			{
				UInt32			uiT3 = Convert.ToUInt32(upperRange.GetValueAnyType());
				bRet = (ToSortable(uiT3) >= ToSortable(uiT1));
			} 

			return bRet;
		}

		// Reorders a packed date value so that year is most significant, then month, then day
		private static UInt32 ToSortable(UInt32 uiValue)
		{
			// Swaps the day and year bytes and keeps the month; 0x070B69 becomes 0x690B07.
			return ((uiValue & _ciItemMask) << _ciDayShift) | (uiValue & (_ciItemMask << _ciMonthShift)) | ((uiValue >> _ciDayShift) & _ciItemMask);
		}
	}
}
