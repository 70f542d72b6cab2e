using System;
using Types;
namespace DeviceDriver
{
	/// <summary>
	/// Represents a masked single byte value.
	/// </summary>
	/// <remarks>
	/// This class is used for parameter value of type enum with a subset of bits defining its value.
	/// For example in bisalarm and protalarm values, where complete byte is analyzed with a series of masks.
	/// The masked bits are extracted out of main enum variable receiving their values from specific variable TLO elements, 
	/// which may not necessarily contain individual bits of the complete byte.
	/// The value stored in the source, after masked bits extract, is again shifted left the number of bits that has been 
	/// shifted right to extract it, thus the values stored in this instance and the source differ in bit positions.
	/// We assume that the underlying datatype of TLO var element is byte only.
	/// Properties and methods in this class doc work also in case <see cref="Constant"/> is <c>false</c>, of course value update is possible.
	/// </remarks>

	public class CAttrVarValueEnum1Mask : CAttrVarValueEnum1
	{
		private CTLOvariable		_CTLOSource = null;							// Per instance reference to source variable
		private byte				_byBitRightShift = 0;						// Number of bits to shift right to get the real alarm value for allarms out of byte 220035h
		private byte				_byShiftedMask = 0xff;						// initial byte mask to extract the real alarm from byte 220035h
		private byte				_byCurValue = 0;							// store the last extracted masked value
		private bool				_bValueUpdated = false;						// flag to know if calculation of current device status extracted mask, better to know when to fire attribute
		private bool				_bUseDeviceStatus = false;					// flag to decide if it is linked to device status or not
		

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="varSource">Variable to link value from.</param>
		/// <param name="byBitRightShift">Number of bits to shift right to get the value from source.</param>
		/// <param name="byShiftedMask">Maks to be applied to define needed bits.</param>
		/// <param name="bUseDeviceStatus">Flag determines if link to device status is needed or not.</param>
		/// <remarks>
		/// See <see cref="SetValueBytes"/> for detailed information about the parameters.
		/// </remarks>
		public CAttrVarValueEnum1Mask(CTLOvariable varSource, byte byBitRightShift, byte byShiftedMask, bool bUseDeviceStatus) : base(0)
		{
			_CTLOSource = varSource;
			_byBitRightShift = byBitRightShift;
			_byShiftedMask = byShiftedMask;
			_bUseDeviceStatus = bUseDeviceStatus;
			Constant = false; // allow write access to value => value transfer to source
		}


		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="src">Source.</param>
		/// <remarks>
		/// This constructor is used by <see cref="Copy"/>.
		/// </remarks>
		public CAttrVarValueEnum1Mask(CAttrVarValueEnum1Mask src): base(src)
		{
			if (src._CTLOSource != null)
			{
				// The copy gets its own CTLOvariable instead of sharing the source one.
				// _byCurValue and _bValueUpdated start at their defaults, so the first source
				// update on the copy always fires.
				_CTLOSource = new CTLOvariable(src._CTLOSource);
			}
			_byBitRightShift = src._byBitRightShift;
			_byShiftedMask = src._byShiftedMask;
			_bUseDeviceStatus = src._bUseDeviceStatus;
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
			return new CAttrVarValueEnum1Mask(this);
		}


		/// <summary>
		/// Before setting the value, it has to be shifted left to be in its new real place inside the source element.
		/// </summary>
		/// <param name="value">Value to be set, with no bits shifted inside the byte yet.</param>
		/// <remarks>
		/// To prepare the value we must storing the value in shifted destination, calculate the mask using 
		/// byte mask inside the destination and shift them right, apply mask over destination byte and add the 
		/// shifted right value (value) to it.
		/// </remarks>
		public override void ValueSetValue(object value)
		{
			if (!Constant)
			{
				if (_value != value)
					_bValueChanged = true;
				_value = value; // Set the new value in source variable
				byte by = Convert.ToByte(_value);

				CAttrVarValueUInt1 VarCombined = _CTLOSource.GetAttr((int)eAttrType.ParamValueOffline) as CAttrVarValueUInt1;

				if (VarCombined != null)
				{
					// Prepare and send to destination variable
					byte byMask = (byte)((_byShiftedMask << _byBitRightShift) & 0xff);
					// Example with _byBitRightShift 4 and _byShiftedMask 0x03: mask 0x30,
					// destination 0xA5 cleared to 0x85, value 1 shifted to 0x10, result 0x95.
					// Value bits outside the mask are dropped, so 7 is stored as 3.
					byte byDestination = (byte)VarCombined.GetValue();
					// Clear the bits corresponding to masked value before setting the new value
					byDestination &= (byte)(~byMask);
					by <<= _byBitRightShift;
					by &= byMask;
					// now set the value inside the destination
					byDestination |= by;
					// This instance keeps the unshifted value in _value while the source holds it
					// at the shifted position.
					VarCombined.ValueSetValue(byDestination);
				}
			}	
		}


		/// <summary>
		/// See Base.
		/// </summary>
		/// <param name="value">Value to set.</param>
		/// <param name="callBack">Callback function. See <see cref="IAttrCallback.SetValue"/> for details about this function.</param>
		/// <remarks>
		/// After setting the value in instance, it has to be shifted left to be in its new real place inside the source element.
		/// Only possible in case that instance not only externally calculated from state, like in "use device status case". 
		/// </remarks>
		public override void SetValue(object value, tSetValueCallBack callBack)
		{

			// Only when the check passes is the value written into the source byte; this
			// instance's own value is not set in that branch.
			bool	resCheck = CheckTypeAndRange(value);	// Check for Type, Range

			if (resCheck)
			{
				// Get destination source instance = attribute param value in variable
				CAttrVarValueUInt1 VarCombined = _CTLOSource.GetAttr((int)eAttrType.ParamValueOffline) as CAttrVarValueUInt1;
				if (VarCombined != null)
				{
					// Prepare and send to destination variable
					byte by = Convert.ToByte(value);
					// Same merge as in ValueSetValue: only the masked bits of the source byte
					// change and all other bits keep their current state.
					byte byMask = (byte)((_byShiftedMask << _byBitRightShift) & 0xff);		// get the shifted mask
					byte byDestByte = (byte)VarCombined.GetValue();							// first get source value to be changed
					/* Clear the bits corresponding to masked value before setting the new value */
					byDestByte &= (byte)(~byMask);
					by <<= _byBitRightShift;
					by &= byMask;
					byDestByte |= by;														// now set bits in destination
					VarCombined.SetValue(byDestByte, callBack);
				}
			}
			else
				base.SetValue(value, callBack);
		}
		



		/// <summary>
		/// See Base.
		/// </summary>
		/// <param name="iAttrId">See base.</param>
		/// <param name="observer">See base.</param>
		/// <remarks>
		/// In this case start observation of source variable attribute value.
		/// </remarks>
		public override void StartObserve(int iAttrId, tObserverCallBack observer)
		{
			// Auxiliary attributes do not subscribe to the source. Resetting _bValueUpdated makes
			// the first callback after subscribing fire even if the byte is unchanged.
			if ((_enAttrFlags & tAttributeFlags.Auxiliary) == 0)
			{
				_bValueUpdated = false;
				CAttr source = _CTLOSource.GetAttr((int)eAttrType.ParamValueOffline);
				// Subscribes with AttrId and OnValueUpdate; StopObserve removes the same pair, so
				// both must use the same id and handler.
				source.StartObserve(AttrId, OnValueUpdate);
			}
			base.StartObserve(iAttrId, observer);
		}



		/// <summary>
		/// See Base.
		/// </summary>
		/// <param name="iAttrId">See base.</param>
		/// <param name="observer">See base.</param>
		/// <remarks>
		/// In this case stop observation of source variable attribute value.
		/// </remarks>
		public override void StopObserve(int iAttrId, tObserverCallBack observer)
		{
			// Teardown runs in reverse order of StartObserve: own observers first, then the
			// subscription to the source.
			base.StopObserve(iAttrId, observer);
			if ((_enAttrFlags & tAttributeFlags.Auxiliary) == 0)
			{
				// Stop observing source
				CAttr source = _CTLOSource.GetAttr((int)eAttrType.ParamValueOffline);
				source.StopObserve(AttrId, OnValueUpdate);
			}
		}



		/// <summary>
		/// <para>
		/// Callback from source variable. Gets attribute value from newValue, masks it out, and propagates it from instance.
		/// </para>
		/// <para>
		/// if _bUseDeviceStatus is true, it means we assume that actual device status is passed from host, thus no need to get new mask but use the one 
		/// linked to variable status
		/// </para>
		/// <para>
		/// if _bValueUpdated, means that values (new value and actual value) are the same, no need to fire, we know in advance 
		/// that new value and actual value are different each time, effect of fire has to be done only once.
		/// </para>
		/// <para>
		/// also fire when received callback flags from host informing to fire, aka 0x00010000 & _enParamFlags, 
		/// or when param flags are different from received ones either error or writeable => ((enFlags ^ _enParamFlags) & 0x6000)
		/// </para>
		/// </summary>
		/// <param name="newValue">If variable contains new value with the same value as old, or is going to be updated. Will be cast to real type in method.</param>
		/// <param name="enFlags">Sent from source attribute.</param>
		/// <param name="byFlags">Sent from source attribute.</param>
		/// <param name="iAttributeId">Attribute id, not used.</param>
		/// <param name="byOnline">Online/offline index.</param>
		private void OnValueUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx byOnline)
		{
			byte	byByte = 0;

			// With device status linked, the byte comes from the database and newValue is ignored.
			if (_bUseDeviceStatus)
			{
				byByte = DataBase.CurrentDeviceStatus;				// always use the actual device status
			}
			else if (newValue is CAttrVarValueEnum1)
			{
				CAttrVarValueEnum1 newEnumByte = (CAttrVarValueEnum1)newValue;
				byByte = (byte)newEnumByte.GetValue();
			}
			else if (newValue is CAttrVarValueBitEnum1)
			{
				IAttrValueUnsignedInteger1 newBitEnumByte = (IAttrValueUnsignedInteger1)newValue;
				byByte = (byte)newBitEnumByte.GetValue();
			}
			else if (newValue is CAttrVarValueUInt1)
			{
				CAttrVarValueUInt1 newBitEnumByte = (CAttrVarValueUInt1)newValue;
				byByte = (byte)newBitEnumByte.GetValue();
			}

			// Reached with 0 when newValue is none of the handled types. Example: 0xB4 with shift
			// 4 and mask 0x03 gives 0x0B & 0x03 = 0x03.
			byByte >>= _byBitRightShift;
			byByte &= _byShiftedMask;

			// Fires when nothing was delivered since the last reset, when the extracted value
			// changed, when ForceFire is set, or when Error or Writeable differ from the source
			// flags.
			if (!_bValueUpdated || (byByte != _byCurValue) || (_enParamFlags & tParamFlags.ForceFire) != 0
				|| ((enFlags ^ _enParamFlags) & (tParamFlags.Error | tParamFlags.Writeable)) != 0)
			{
				_byCurValue = byByte;

				SetValueAndFlags(_byCurValue);
				// Only Error and Writeable are taken from the source; all other param flags,
				// including ForceFire, remain as they are.
				_enParamFlags &= ~(tParamFlags.Error | tParamFlags.Writeable);
				_enParamFlags |= (enFlags & (tParamFlags.Error | tParamFlags.Writeable));
				// Set before FireUpdate, so a repeated callback with the same byte and flags does
				// not fire again.
				_bValueUpdated = true;
				FireUpdate();
			}
		}


		/// <summary>
		/// See Base. 
		/// </summary>
		/// <remarks>
		/// See remarks of <see cref="CAttrVarValueEnum1Mask"/> for more information.
		/// </remarks>
		public override void AttributeCalculation()
		{
			// Dirty and menu flags stay set until a source value has been processed since the last
			// MarkDirty.
			if (_bValueUpdated)
			{
				_enAttrFlags &= ~tAttributeFlags.Dirty;
				_enParamFlags &= ~(tParamFlags.OutMenu | tParamFlags.InMenu);
				_enParamFlags &= ~(tParamFlags.OutMenuUpdate | tParamFlags.InMenuUpdate);
			}
		}


		/// <summary>
		/// Called from CAttributeMask when source variable is dirty.
		/// <para>
		/// Mark attribute as dirty, meaning we must call AttributeCalculation in the end. Also signalize host communication driver that 
		/// this variable status has to be refreshed by setting _enParamFlags |= tParamFlags.InMenu, if currently displayed, _enParamFlags |= tParamFlags.OutMenu if not.
		/// </para>
		/// </summary>
		public override void MarkDirty()
		{
			// Cleared so the next source callback fires even with an unchanged value.
			_bValueUpdated = false;
			_enAttrFlags |= tAttributeFlags.Dirty;
			// Offline only flags the refresh for the host; online also fires immediately.
			if (OnOffline == eOnOfflineIdx.Offline)
			{
				_enParamFlags |= tParamFlags.OutMenu;
				_enParamFlags |= tParamFlags.OutMenuUpdate;
			}
			else
			{
				_enParamFlags |= tParamFlags.InMenu;
				_enParamFlags |= tParamFlags.InMenuUpdate;
				FireUpdate();
			}
		}
	}
}
