using System;

namespace DeviceDriver
{
	// ===========================================================================
	//	CAttrCompare
	// ---------------------------------------------------------------------------
	// comparison attribute (Validity, Label)
	#region CAttrCompare
	public class CAttrCompare : CAttr
	{
		// -----------------------------------------------------------------------
		// constructor

		public CAttrCompare (short eAttributeIdx) : base (eAttributeIdx)
		{
			// Constant comparison without operands; StartObserve, StopObserve and
			// AttributeCalculation do nothing for it.
			_eAttributeIdx = eAttributeIdx;
			Constant       = true;
		}

		public CAttrCompare (short eAttributeIdx,
		                     CTLOvariable varA, enumValueComparison enCp, CTLOvariable varB) : base (eAttributeIdx)
		{
			_eAttributeIdx = eAttributeIdx;
			_varA          = varA;
			_enCpValue     = enCp;
			_varB          = varB;
			// true selects a value comparison on the operands' Value attribute, false a logic
			// comparison on their _eAttributeIdx attribute.
			_bCpValue      = true;
			Constant       = false;
		}

		/// <summary>
		/// List comparison with a single operand; _varB stays null, so enCp must be enIsListed or
		/// enIsUnlisted, for which BinaryCompare is false.
		/// </summary>
		public CAttrCompare(short eAttributeIdx,
		                    CTLOvariable varA, enumValueComparison enCp, object oValueList) : base(eAttributeIdx)
		{
			_eAttributeIdx = eAttributeIdx;
			_varA = varA;
			// Must be a long[] for list comparisons, since CompareValues casts it with "as" and
			// reads its Length.
			_oValueList = oValueList;
			_enCpValue = enCp;
			_bCpValue = true;
			Constant = false;
		}
        
		public CAttrCompare (short eAttributeIdx,
		                     CTLOvariable varA, enumLogicComparison enCp, CTLOvariable varB) : base (eAttributeIdx)
		{
			_eAttributeIdx = eAttributeIdx;
			_varA          = varA;
			_enCpLogic     = enCp;
			_varB          = varB;
			_bCpValue      = false;
			Constant       = false;
		}

		public CAttrCompare (CAttrCompare src) : base (src)
		{
			_eAttributeIdx = src._eAttributeIdx;
			_enCpValue     = src._enCpValue;
			_enCpLogic     = src._enCpLogic;
			_bVarAUpdated  = src._bVarAUpdated;
			_bVarBUpdated  = src._bVarBUpdated;
			_bFirst        = src._bFirst;
			_bCpValue      = src._bCpValue;
			// The value list is shared with the source, not copied.
			_oValueList    = src._oValueList;
			
			if (src._varA != null)
				_varA = (CTLOvariable)src._varA.GetCopiedRef();
			if (src._varB != null)
				_varB = (CTLOvariable)src._varB.GetCopiedRef();
		}

		public override CAttr Copy()
		{
			return new CAttrCompare (this);
		}

		// -----------------------------------------------------------------------
		// binary comparison: a second variable is involved
		// (not for list comparisons and not for the logic NOT)

		protected bool BinaryCompare ()
		{
			// True when a second operand is read; list comparisons and enNot use only _varA.
			return (_bCpValue && _enCpValue != enumValueComparison.enIsListed && _enCpValue != enumValueComparison.enIsUnlisted)
			    || (!_bCpValue && _enCpLogic != enumLogicComparison.enNot);
		}

		// -----------------------------------------------------------------------
		// overloadings

		/// <summary>
		/// Start observing attributes.
		/// </summary>
		/// <param name="iAttrId">Attribute Id</param>
		/// <param name="observer">Observer to call the update</param>
		public override void StartObserve (int iAttrId, Types.tObserverCallBack observer)
		{
			// StopObserve tests the same condition, so the Constant and inactive state must match
			// between the two calls for the subscriptions to be removed again.
			if (!Constant && (_enAttrFlags & Types.tAttributeFlags.affInactive) == 0)
			{
				_bVarAUpdated = false;
				// For a single-operand comparison B counts as already updated, so the first update
				// of A is enough to run OnVarsUpdate.
				_bVarBUpdated = !BinaryCompare ();
				// Forces the first evaluation to fire an update even if the result equals the
				// initial validity.
				_bFirst = true;
				MarkDirty ();
				
				// Logic comparisons observe the same attribute kind on the operands (e.g.
				// Validity), value comparisons always their Value.
				short szAttrTypeID = (_bCpValue ? AttributeTypes.Value : _eAttributeIdx);
				CAttr varA         = _varA.GetAttr (szAttrTypeID);
				
				// Registered under this attribute's AttrId, not iAttrId; StopObserve must use the
				// same id to unsubscribe.
				varA.StartObserve (AttrId, OnVarAUpdate);
				if (BinaryCompare ())
				{
					CAttr varB = _varB.GetAttr (szAttrTypeID);
					varB.StartObserve (AttrId, OnVarBUpdate);
				}
			}
			
			// call the base class after start of observing !!!
			base.StartObserve (iAttrId, observer);
		}

		/// <summary>
		/// stop observing attributes
		/// </summary>
		/// <param name="iAttrId">Attribute ID</param>
		/// <param name="observer">Observer to stop the update call</param>
		public override void StopObserve (int iAttrId, Types.tObserverCallBack observer)
		{
			// Teardown runs in the reverse order of StartObserve: base first, then the operands.
			base.StopObserve (iAttrId, observer);
			
			if (!Constant && (_enAttrFlags & Types.tAttributeFlags.affInactive) == 0)
			{
				short szAttrTypeID = (_bCpValue ? AttributeTypes.Value : _eAttributeIdx);
				CAttr varA         = _varA.GetAttr (szAttrTypeID);
				varA.StopObserve (AttrId, OnVarAUpdate);
				if (BinaryCompare ())
				{
					CAttr varB = _varB.GetAttr (szAttrTypeID);
					varB.StopObserve (AttrId, OnVarBUpdate);
				}
			}
		}

		// -----------------------------------------------------------------------
		// value and logic comparison

		// compare the binary values varA?varB
		protected bool CompareValues ()
		{
			// Values are always read from the Value attribute, whatever _eAttributeIdx is.
			CAttr varA = _varA.GetAttr (AttributeTypes.Value);
			CAttr varB = null;
			if (BinaryCompare ())
				varB = _varB.GetAttr (AttributeTypes.Value);
			
			bool     bIntOrLong = true;
			long vA = 0,
			     vB = 0;
			
			// The first matching interface wins; CAttrVarValueBitEnum1 implements
			// IAttrValueUnsignedInteger1 as well and is read through that branch.
			if (varA is Types.IAttrValueUnsignedInteger4)
				vA = ((Types.IAttrValueUnsignedInteger4)varA).GetValue ();
			else if (varA is Types.IAttrValueUnsignedInteger2)
				vA = ((Types.IAttrValueUnsignedInteger2)varA).GetValue ();
			else if (varA is Types.IAttrValueUnsignedInteger1)
				vA = ((Types.IAttrValueUnsignedInteger1)varA).GetValue ();
			else if (varA is Types.IAttrValueEnum1)
				vA = ((Types.IAttrValueEnum1)varA).GetValue ();
			else if (varA is Types.IAttrValueBitEnum1)
				vA = ((Types.IAttrValueBitEnum1)varA).GetValue ();
			else
				bIntOrLong = false;
			
			// If A is numeric but B is not, the whole comparison falls back to the string path
			// below.
			if (BinaryCompare () && bIntOrLong)
			{
				if (varB is Types.IAttrValueUnsignedInteger4)
					vB = ((Types.IAttrValueUnsignedInteger4)varB).GetValue ();
				else if (varB is Types.IAttrValueUnsignedInteger2)
					vB = ((Types.IAttrValueUnsignedInteger2)varB).GetValue ();
				else if (varB is Types.IAttrValueUnsignedInteger1)
					vB = ((Types.IAttrValueUnsignedInteger1)varB).GetValue ();
				else if (varB is Types.IAttrValueEnum1)
					vB = ((Types.IAttrValueEnum1)varB).GetValue ();
				else if (varB is Types.IAttrValueBitEnum1)
					vB = ((Types.IAttrValueBitEnum1)varB).GetValue ();
				else
					bIntOrLong = false;
			}
			
			// variables with Integer or LongInteger value type are compared as number
			// other types like unsigned1, Ascii string or Date with unsigned4 will be compared using GetValueString()
			if (bIntOrLong)
			{
				// Only vA is matched against the list, e.g. list {1, 3} with vA 3 gives enIsListed
				// true and enIsUnlisted false; an empty list gives false and true.
				if (_enCpValue == enumValueComparison.enIsListed || _enCpValue == enumValueComparison.enIsUnlisted)
				{
					bool bListed = false;
					long[] oValueList = _oValueList as long[];
					for (int i = 0; i < oValueList.Length; i++)
					{
						if (vA == oValueList[i])
						{
							bListed = true;
							break;
						}
					}
					if (_enCpValue == enumValueComparison.enIsUnlisted)
						bListed = !bListed;
					return bListed;
				}
				else
					switch (_enCpValue)
					{
						// Operators not handled here, such as the IgnoreCaseTrim ones, fall
						// through to the final false.
						case enumValueComparison.enEqual:              return (vA == vB);
						case enumValueComparison.enUnequal:            return (vA != vB);
						case enumValueComparison.enGreaterOrEqual:     return (vA >= vB);
						case enumValueComparison.enGreater:            return (vA > vB);
						case enumValueComparison.enLess:               return (vA < vB);
						case enumValueComparison.enLessOrEqual:        return (vA <= vB);
						// Bit test, e.g. vA 0x06 and vB 0x04 gives 0x04, so enAndIsNotNull is
						// true.
						case enumValueComparison.enAndIsNotNull:       return ((vA & vB) != 0);
						case enumValueComparison.enAndIsNull:          return ((vA & vB) == 0);
					}
			}
			else
			{
				// varB is null for list comparisons and enNot, so both "is" tests must pass and a
				// string list comparison always yields false.
				if (varA is Types.IParamValueStringAscii && varB is Types.IParamValueStringAscii) // unsigned4 values in this case compared as string e.g. DATE value strings
				{
					string sStrValueA = ((Types.IParamValueStringAscii)varA).GetValueString ();
					string sStrValueB = String.Empty;
					
					if (BinaryCompare ())
						sStrValueB = ((Types.IParamValueStringAscii)varB).GetValueString ();
					
					if (_enCpValue == enumValueComparison.enEqualIgnoreCaseTrim ||
					    _enCpValue == enumValueComparison.enUnequalIgnoreCaseTrim)
					{
						// Leading and trailing NUL and blank characters are removed and letters
						// upper-cased invariantly, so "abc\0\0" equals "ABC ".
						sStrValueA = sStrValueA.Trim ('\0', ' ').ToUpper (System.Globalization.CultureInfo.InvariantCulture);
						sStrValueB = sStrValueB.Trim ('\0', ' ').ToUpper (System.Globalization.CultureInfo.InvariantCulture);
					}
					
					// String.CompareTo uses the current culture, so greater and less follow that
					// culture's collation rather than numeric order.
					int iResult = sStrValueA.CompareTo (sStrValueB);
					switch (_enCpValue)
					{
						case enumValueComparison.enEqual:              return (iResult == 0);
						case enumValueComparison.enEqualIgnoreCaseTrim: return (iResult == 0);
						case enumValueComparison.enUnequal:            return (iResult != 0);
						case enumValueComparison.enUnequalIgnoreCaseTrim: return (iResult != 0);
						case enumValueComparison.enGreaterOrEqual:     return (iResult >= 0);
						case enumValueComparison.enGreater:            return (iResult > 0);
						case enumValueComparison.enLess:               return (iResult < 0);
						case enumValueComparison.enLessOrEqual:        return (iResult <= 0);
						case enumValueComparison.enAndIsNotNull:       return ((vA & vB) != 0);
						case enumValueComparison.enAndIsNull:          return ((vA & vB) == 0);
					}
				}
			}

			// Non-numeric operands that are not both ASCII strings, and unhandled operators, count
			// as false.
			return false;
		}

		protected bool CompareLogic (bool va, bool vb)
		{
			// enNot ignores vb; an unknown operator yields false.
			switch (_enCpLogic)
			{
				case enumLogicComparison.enAnd: return (va && vb);
				case enumLogicComparison.enNand: return !(va && vb);
				case enumLogicComparison.enOr:  return (va || vb);
				case enumLogicComparison.enNor: return !(va || vb);
				case enumLogicComparison.enXor: return (va != vb);
				case enumLogicComparison.enNot: return !va;
			}
			return false;
		}

		protected virtual void OnVarsUpdate ()
		{
		}

		private void OnVarAUpdate (Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags,
		                           Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx byOnline)
		{
			// don't perform the comparison for updates flagged as no update
			if ((byFlags & Types.tAttributeFlags.affNoUpdate) != 0)
				return;

			// Updates flagged affNoUpdate return early and neither count towards readiness nor
			// trigger; once both operands have reported, every further update re-evaluates.
			_bVarAUpdated = true;
			if (_bVarBUpdated)
				OnVarsUpdate ();
		}

		private void OnVarBUpdate (Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags,
		                           Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx byOnline)
		{
			// don't perform the comparison for updates flagged as no update
			if ((byFlags & Types.tAttributeFlags.affNoUpdate) != 0)
				return;

			_bVarBUpdated = true;
			if (_bVarAUpdated)
				OnVarsUpdate ();
		}

		public override void AttributeCalculation ()
		{
			// base runs first, then the operands' current values are replayed through the update
			// callbacks with TriggerObserve.
			base.AttributeCalculation ();
			
			if (!Constant)
			{
				// "|=" only sets the flag, so an earlier update of B is kept.
				_bVarBUpdated    |= !BinaryCompare ();
				
				short szAttrTypeID = (_bCpValue ? AttributeTypes.Value : _eAttributeIdx);
				CAttr varA         = _varA.GetAttr (szAttrTypeID);
				varA.TriggerObserve (0, OnVarAUpdate);
				if (BinaryCompare ())
				{
					CAttr varB = _varB.GetAttr (szAttrTypeID);
					varB.TriggerObserve (0, OnVarBUpdate);
				}
			}
		}

		public override void MarkDirty ()
		{
			base.MarkDirty ();
			// The next OnVarsUpdate then fires even if the result has not changed.
			_bFirst = true;
		}

		// -----------------------------------------------------------------------
		// variables

		protected bool _bFirst = true;

		//  comparison with value or with logic operation on validity
		private enumValueComparison _enCpValue = enumValueComparison.enEqual;
		private enumLogicComparison _enCpLogic = enumLogicComparison.enAnd;
		protected bool _bCpValue               = true;

		//  data A
		protected CTLOvariable _varA    = null;
		protected CTLOvariable _varB    = null;
		protected bool _bVarAUpdated    = false;
		protected bool _bVarBUpdated    = false;

		//  list for value compare
		private object _oValueList = null;

		/// <summary>
		/// Default for subclasses that only pass the index; the constructors overwrite it.
		/// </summary>
		protected short _eAttributeIdx = AttributeTypes.Validity;
	}
	#endregion // class CAttrCompare


	// ===========================================================================
	//	CAttrMenuHelp
	// ---------------------------------------------------------------------------
	// help attribute
	#region CAttrMenuHelp
	public class CAttrMenuHelp : CAttr, Types.IAttrValueStringId, Types.IAttrValueSingleValueBase, Types.IAttributeValueBase
	{
		// -----------------------------------------------------------------------
		// constructor

		public CAttrMenuHelp (string sHelpText) : base (AttributeTypes.Help)
		{
			_sHelpText = sHelpText;
			Constant   = true;
		}

		public CAttrMenuHelp (CAttrMenuHelp src) : base (src)
		{
			_sHelpText = src._sHelpText;
		}

		public override CAttr Copy()
		{
			return new CAttrMenuHelp (this);
		}

		// -----------------------------------------------------------------------
		// language id

		/// <summary>
		/// Set a new language Id for the string. If the new language differs from
		/// the old one, the value string will be updated.
		/// </summary>
		/// <param name="sLangId">The new language Id</param>
		public void SetLanguageId (string sLangId)
		{
			// Only a different language id fires an update, so observers re-read the text through
			// LangText.
			if (sLangId != _sLangId)
			{
				_sLangId = sLangId;
				FireUpdate ();
			}
		}

		// -----------------------------------------------------------------------
		// value and value as string as needed for the visualization

        public string GetValue()
        {
			return CAttrVarLabel.LangText (_sHelpText, _sLangId);
		}

		public System.ValueType GetValueAnyType ()
		{
			// the variable has to support IParamValueAnyType, 
			// the method here has to be introduced since it is inherited from IAttrValueBase (which is base for all GetValue* etc.)
			// not used here - not supported
            return null;
		}

		public string GetValueString ()
		{
			return CAttrVarLabel.LangText (_sHelpText, _sLangId);
		}

		// -----------------------------------------------------------------------
		// variables

		private string _sHelpText = null;
		private string _sLangId = "en";     // used as default fallback
	}
	#endregion // class CAttrMenuHelp


	// ===========================================================================
	//	CAttrMenuItems
	// ---------------------------------------------------------------------------
	// menu items
	#region CAttrMenuItems
	public class CAttrMenuItems : CAttr, Types.IAttrValueMenuItems, Types.IAttrValueReferenceList, Types.IAttrValueListValueBase, Types.IAttributeValueBase
	{
		// -----------------------------------------------------------------------
		// constructor

		public CAttrMenuItems (CTLO[] menuTLOItems) : base (AttributeTypes.MenuItems)
		{
			// Array.Clone is shallow: the array is new, the CTLO items are shared with the caller;
			// a null argument throws NullReferenceException.
			_menuTloItems = (CTLO[])menuTLOItems.Clone ();
			// One qualifier per item, kept the same length as _menuTloItems; all start as
			// eMenuItemSelection.
			_menuQualifiers = new Types.eMenuItemQualifier[_menuTloItems.Length];
			for (int i = 0; i < _menuQualifiers.Length; ++i)
				_menuQualifiers[i] = Types.eMenuItemQualifier.eMenuItemSelection;
			Constant = true;
		}

		public CAttrMenuItems (CAttrMenuItems src) : base (src)
		{
			// Both arrays are rebuilt with the source length so they stay parallel.
			_menuTloItems = new CTLO [src._menuTloItems.Length];
			_menuQualifiers = new Types.eMenuItemQualifier[_menuTloItems.Length];
			for (int i = 0; i < src._menuTloItems.Length; ++i)
			{
				_menuTloItems[i]   = src._menuTloItems[i].GetCopiedRef();
				_menuQualifiers[i] = src._menuQualifiers[i];
			}
		}

		public override CAttr Copy()
		{
			return new CAttrMenuItems (this);
		}

		public CTLO[] Items
		{
			// Returns the internal array, so changes by the caller affect this attribute.
			get { return _menuTloItems; }
		}
        
        //allows to overwrite menu qualifier
        public void SetMenuQualifiers(Types.eMenuItemQualifier qual)
        {
            // Overwrites every item's qualifier; there is no per-item setter.
            for (int i = 0; i < _menuQualifiers.Length; ++i)
                _menuQualifiers[i] = qual;
        }
        
		// -----------------------------------------------------------------------
		// value and value as string as needed for the visualization

		// item attributes are taken from the attribute lib within the driver if
		// a tlo id is available
		public int GetItemAttribute_Type (ushort ItemNo)
		{
			// Returns 0 for items whose TLO id is 0, see GetAttributeId.
			return GetAttributeId (ItemNo, 6);
		}

		public int GetItemAttribute_Help (ushort ItemNo)
		{
			return 0;
		}

        public Types.eMenuItemQualifier GetItemAttribute_Qualifier(ushort ItemNo)
        {
            // ItemNo must be below GetItemCount(); it is not range-checked, so a larger index
            // throws IndexOutOfRangeException.
            return _menuQualifiers[ItemNo];
		}

		public int GetItemAttribute_Value (ushort ItemNo)
		{
			return 0;
		}

		public int GetItemAttribute_Label (ushort ItemNo)
		{
			return 0;
		}

		public int GetItemAttribute_Unit (ushort ItemNo)
		{
			return 0;
		}

		// the item attributes are taken from the element data if there's no tlo id               
		public Types.eTLOKind GetItemAttribute_Kind (ushort ItemNo)
		{
			// I really return variables for methods !!! But this must be possible since
			// the method attributes are supported for the variables !!!
			return _menuTloItems[ItemNo].Kind;
		}

		public string GetItemAttribute_Name(ushort ItemNo)
		{
			return _menuTloItems[ItemNo].Name;
		}

		public short GetItemAttribute_TLOId (ushort ItemNo)
		{
			return _menuTloItems[ItemNo].TloId;
		}

		public ushort GetItemCount ()
		{
			// Convert.ToUInt16 throws OverflowException above 65535 items.
			return Convert.ToUInt16 (_menuTloItems.Length);
		}
		
		public Types.tListItemFlags GetItem_Flags (ushort ItemNo, DeviceDriverAccess.IDeviceDriver me,
		                                           Types.eOnOfflineIdx Status)
		{
			Types.tListItemFlags itemFlags = 0;
			
			short szTloId          = _menuTloItems[ItemNo].TloId;
			Types.eTLOKind enKind  = ((DeviceDriverAccess.IAttributeIDTable)me).GetTLOKind (szTloId);
			// Sub-menus are listed but marked invisible and disabled.
			if (enKind == Types.eTLOKind.TLOK_Menu)
				itemFlags |= Types.tListItemFlags.ilfInvisible | Types.tListItemFlags.ilfDisabled;

			// Valid or invalid items: either parameters in the menu are valid/invalid:
			//  => can be set by VarValidities
			// or items are invalid due coding: this gives the information overall
			// for the device's status.
			itemFlags |= Types.tListItemFlags.ilfValid;

			// Every item is marked ilfValid here; per-item validity is not evaluated.
			return itemFlags;
		}

		// -----------------------------------------------------------------------
		// helper

		private int GetAttributeId (ushort ItemNo, short AttributeTypeId)
		{
			int attributeId = 0;
			
			short szTloId          = _menuTloItems[ItemNo].TloId;
			// A TLO id of 0 means the item has no id, and 0 is returned as the attribute id.
			if (szTloId != 0)
			{
				attributeId = CDataBase.TLOAttrTypeId2AttrId (szTloId, AttributeTypeId);
			}

			// for the tlos without tlo id ATTR_ID == 0 is returned, ATTR_IDS are NEVER smaller than 0x100
			return attributeId;
		}


		// -----------------------------------------------------------------------
		// variables

		private CTLO[] _menuTloItems = new CTLO[0];
		private Types.eMenuItemQualifier[] _menuQualifiers = new Types.eMenuItemQualifier[0];
	}
	#endregion // class CAttrMenuItems


	// ===========================================================================
	//	CAttrMenuLabel
	// ---------------------------------------------------------------------------
	// label attribute
	#region CAttrMenuLabel
	public class CAttrMenuLabel : CAttr, Types.IAttrValueStringId, Types.IAttrValueSingleValueBase, Types.IAttributeValueBase
	{
		// -----------------------------------------------------------------------
		// constructor

		public CAttrMenuLabel(string sLabelText ) : base (AttributeTypes.Label)
		{
			_sLabelText = sLabelText;
			Constant    = true;
		}

		public CAttrMenuLabel ( CAttrMenuLabel src) : base (src)
		{
			_sLabelText = src._sLabelText;
		}

		public override CAttr Copy()
		{
			return new CAttrMenuLabel ( this); 
}

		// -----------------------------------------------------------------------
		// language id

		/// <summary>
		/// Set a new language Id for the string. If the new language differs from
		/// the old one, the value string will be updated.
		/// </summary>
		/// <param name="sLangId">The new language Id</param>
		public void SetLanguageId (string sLangId)
		{
			if (sLangId != _sLangId)
			{
				_sLangId = sLangId;
				FireUpdate ();
			}
		}

		// -----------------------------------------------------------------------
		// value and value as string as needed for the visualization

        public System.ValueType GetValueAnyType()
        {
            return null;
        }

        public string GetValueString()
        {
			return CAttrVarLabel.LangText (_sLabelText, _sLangId);
		}

        public string GetValue()
        {
            return CAttrVarLabel.LangText(_sLabelText, _sLangId);
        }

		// -----------------------------------------------------------------------
		// variables

		private string _sLabelText = string.Empty;
		private string _sLangId    = "en";     // used as default fallback
	}
	#endregion // class CAttrMenuLabel


	// ===========================================================================
	//	CAttrMenuStyle
	// ---------------------------------------------------------------------------
	// style attribute
	#region CAttrMenuStyle
	public class CAttrMenuStyle : CAttr, Types.IAttrValueStringId, Types.IAttrValueSingleValueBase, Types.IAttributeValueBase
	{
		// -----------------------------------------------------------------------
		// constructor

		public CAttrMenuStyle (string strStyleValue) : base (AttributeTypes.Style)
		{
			_strStyleValue = strStyleValue;
			Constant = true;
		}

		public CAttrMenuStyle (CAttrMenuStyle src) : base (src)
		{
			_strStyleValue = src._strStyleValue;
		}

		public override CAttr Copy()
		{
			return new CAttrMenuStyle (this);
		}

		// -----------------------------------------------------------------------
		// value and value as string as needed for the visualization

        public System.ValueType GetValueAnyType()
        {
            return null;
        }

        public string GetValueString()
        {
			// Style text is returned as stored, with no language lookup.
			return _strStyleValue;
		}

        public string GetValue()
        {
            return _strStyleValue;
        }

		// -----------------------------------------------------------------------
		// variables

		private string _strStyleValue = string.Empty;
	}
	#endregion // class CAttrMenuStyle


	// ===========================================================================
	//	CAttrMenuValidity
	// ---------------------------------------------------------------------------
	// comparison attribute (Validity, Label)
	#region CAttrMenuValidity
	public class CAttrMenuValidity : CAttrCompare, Types.IAttrValueBoolean, Types.IAttrValueSingleValueBase, Types.IAttributeValueBase
	{
		// -----------------------------------------------------------------------
		// constructor

		public CAttrMenuValidity (bool bValidity) : base (AttributeTypes.Validity)
		{
			// Constant validity: the base constructor sets Constant, so OnVarsUpdate never runs
			// and this value stays.
			_bValidity = bValidity;
		}

		public CAttrMenuValidity(CTLOvariable varA, enumValueComparison enCp, CTLOvariable varB)
			: base(AttributeTypes.Validity, varA, enCp, varB)
		{
			// Stays false until both operands have reported and the first comparison has run.
			_bValidity = false;
		}

		public CAttrMenuValidity(CTLOvariable varA, enumValueComparison enCp, object oValueList)
			: base(AttributeTypes.Validity, varA, enCp, oValueList)
		{
			_bValidity = false;
		}

		public CAttrMenuValidity (CTLOvariable varA, enumLogicComparison enCp, CTLOvariable varB) : base (AttributeTypes.Validity, varA, enCp, varB)
		{
			_bValidity = false;
		}

		public CAttrMenuValidity (CAttrMenuValidity src) : base (src)
		{
			_bValidity = src._bValidity;
		}

		public override CAttr Copy()
		{
            return new CAttrMenuValidity (this);
		}

		// -----------------------------------------------------------------------
		// overloadings

		protected override void OnVarsUpdate ()
		{
			bool bNewValidity = false;
			
			if (_bCpValue)
			{
				bNewValidity = CompareValues ();
			}
			else
			{
				// Logic comparisons require the operands' attribute at _eAttributeIdx to be a
				// CAttrVarValidity, otherwise the cast throws InvalidCastException.
				bool va = ((CAttrVarValidity)_varA.GetAttr (_eAttributeIdx)).GetValue ();
				bool vb = false;
				if (BinaryCompare ())
					vb = ((CAttrVarValidity)_varB.GetAttr (_eAttributeIdx)).GetValue ();

				bNewValidity = CompareLogic (va, vb);
			}

			// After the first evaluation an update fires only when the validity changes.
			if (_bFirst || bNewValidity != _bValidity)
			{
				// the no update flag is reset when the validity is overwritten
				_enAttrFlags &= ~Types.tAttributeFlags.affNoUpdate;
				
				// the dependency flags of the parameter are reset
				_enParamFlags &= ~Types.tParamFlags.pafDependency1;      //  Datendependent      (MenuItems)
				_enParamFlags &= ~Types.tParamFlags.pafValidityDependent; //  Validity dependent   (Validity)
	           
				// State is set before FireUpdate so observers read the new validity.
				_bFirst    = false;
				_bValidity = bNewValidity;
				FireUpdate ();
			}
		}

		// -----------------------------------------------------------------------
		// value and value as string as needed for the visualization

		public bool GetValue()
        {
			return _bValidity;
		}

		public System.ValueType GetValueAnyType ()
		{
			// the variable has to support IParamValueAnyType, 
			// the method here has to be introduced since it is inherited from IAttrValueBase (which is base for all GetValue* etc.)
			// not used here - not supported
			return null;
        }

        public string GetValueString()
        {
			// Gives "True" or "False".
			return _bValidity.ToString ();
		}

		// -----------------------------------------------------------------------
		// variables

		private bool _bValidity = true;
	}
	#endregion // class CAttrMenuValidity


	// ===========================================================================
	//	CAttrMethodExec
	// ---------------------------------------------------------------------------
	// execute attribute
	#region CAttrMethodExec
	public class CAttrMethodExec : CAttr
	{
		// -----------------------------------------------------------------------
		// constructor

		public CAttrMethodExec () : base (AttributeTypes.Execute)
		{
			// Carries no value; it is constant and needs no observing.
			Constant = true;
		}

		public CAttrMethodExec (CAttrMethodExec src) : base (src)
		{
		}

		public override CAttr Copy()
		{
			return new CAttrMethodExec (this);
		}
	}
	#endregion // class CAttrMethodExec


	// ===========================================================================
	//	CAttrMethodHelp
	// ---------------------------------------------------------------------------
	// help attribute
	#region CAttrMethodHelp
	public class CAttrMethodHelp : CAttr, Types.IAttrValueStringId, Types.IAttrValueSingleValueBase, Types.IAttributeValueBase
	{
		// -----------------------------------------------------------------------
		// constructor

		public CAttrMethodHelp (string sHelpText) : base (AttributeTypes.Help)
		{
			_sHelpText = sHelpText;
			Constant   = true;
		}

		public CAttrMethodHelp (CAttrMethodHelp src) : base (src)
		{
			_sHelpText = src._sHelpText;
		}

		public override CAttr Copy()
		{
			return new CAttrMethodHelp (this);
		}

		// -----------------------------------------------------------------------
		// language id

		/// <summary>
		/// Set a new language Id for the string. If the new language differs from
		/// the old one, the value string will be updated.
		/// </summary>
		/// <param name="sLangId">The new language Id</param>
		public void SetLanguageId (string sLangId)
		{
			if (sLangId != _sLangId)
			{
				_sLangId = sLangId;
				FireUpdate ();
			}
		}

		// -----------------------------------------------------------------------
		// value and value as string as needed for the visualization

        public string GetValue()
        {
			return CAttrVarLabel.LangText (_sHelpText, _sLangId);
		}

		public System.ValueType GetValueAnyType ()
		{
			// the variable has to support IParamValueAnyType, 
			// the method here has to be introduced since it is inherited from IAttrValueBase (which is base for all GetValue* etc.)
			// not used here - not supported
			return null;
		}

		public string GetValueString ()
		{
			return CAttrVarLabel.LangText (_sHelpText, _sLangId);
		}

		// -----------------------------------------------------------------------
		// variables

		private string _sHelpText = null;
		private string _sLangId = "en";     // used as default fallback
	}
	#endregion // class CAttrMethodHelp


	// ===========================================================================
	//	CAttrMethodLabel
	// ---------------------------------------------------------------------------
	// label attribute
	#region CAttrMethodLabel
	public class CAttrMethodLabel : CAttr, Types.IAttrValueStringId, Types.IAttrValueSingleValueBase, Types.IAttributeValueBase
	{
		// -----------------------------------------------------------------------
		// constructor

		public CAttrMethodLabel(string sLabelText ) : base (AttributeTypes.Label)
		{
			_sLabelText = sLabelText;
			Constant    = true;
		}

		public CAttrMethodLabel ( CAttrMethodLabel src) : base (src)
		{
			_sLabelText = src._sLabelText;
		}

		public override CAttr Copy()
		{
			return new CAttrMethodLabel ( this); 
}

		// -----------------------------------------------------------------------
		// language id

		/// <summary>
		/// Set a new language Id for the string. If the new language differs from
		/// the old one, the value string will be updated.
		/// </summary>
		/// <param name="sLangId">The new language Id</param>
		public void SetLanguageId (string sLangId)
		{
			if (sLangId != _sLangId)
			{
				_sLangId = sLangId;
				FireUpdate ();
			}
		}

		// -----------------------------------------------------------------------
		// value and value as string as needed for the visualization

		public System.ValueType GetValueAnyType()
        {
            return null;
        }

        public string GetValueString()
        {
			return CAttrVarLabel.LangText (_sLabelText, _sLangId);
		}

        public string GetValue()
        {
            return CAttrVarLabel.LangText(_sLabelText, _sLangId);
        }

		// -----------------------------------------------------------------------
		// variables

		private string _sLabelText = string.Empty;
		private string _sLangId    = "en";     // used as default fallback
	}
	#endregion // class CAttrMethodLabel


	// ===========================================================================
	//	CAttrMethodValidity
	// ---------------------------------------------------------------------------
	// comparison attribute (Validity, Label)
	#region CAttrMethodValidity
	public class CAttrMethodValidity : CAttrCompare, Types.IAttrValueBoolean, Types.IAttrValueSingleValueBase, Types.IAttributeValueBase
	{
		// -----------------------------------------------------------------------
		// constructor

		public CAttrMethodValidity (bool bValidity) : base (AttributeTypes.Validity)
		{
			_bValidity = bValidity;
		}

		public CAttrMethodValidity(CTLOvariable varA, enumValueComparison enCp, CTLOvariable varB)
			: base(AttributeTypes.Validity, varA, enCp, varB)
		{
			_bValidity = false;
		}

		public CAttrMethodValidity(CTLOvariable varA, enumValueComparison enCp, object oValueList)
			: base(AttributeTypes.Validity, varA, enCp, oValueList)
		{
			_bValidity = false;
		}

		public CAttrMethodValidity (CTLOvariable varA, enumLogicComparison enCp, CTLOvariable varB) : base (AttributeTypes.Validity, varA, enCp, varB)
		{
			_bValidity = false;
		}

		public CAttrMethodValidity (CAttrMethodValidity src) : base (src)
		{
			_bValidity = src._bValidity;
		}

		public override CAttr Copy()
		{
            return new CAttrMethodValidity (this);
		}

		// -----------------------------------------------------------------------
		// overloadings

		protected override void OnVarsUpdate ()
		{
			// Same evaluation as CAttrMenuValidity.OnVarsUpdate; changes to one should be kept in
			// step with the other.
			bool bNewValidity = false;
			
			if (_bCpValue)
			{
				bNewValidity = CompareValues ();
			}
			else
			{
				bool va = ((CAttrVarValidity)_varA.GetAttr (_eAttributeIdx)).GetValue ();
				bool vb = false;
				if (BinaryCompare ())
					vb = ((CAttrVarValidity)_varB.GetAttr (_eAttributeIdx)).GetValue ();

				bNewValidity = CompareLogic (va, vb);
			}

			if (_bFirst || bNewValidity != _bValidity)
			{
				// the no update flag is reset when the validity is overwritten
				_enAttrFlags &= ~Types.tAttributeFlags.affNoUpdate;
				
				// the dependency flags of the parameter are reset
				_enParamFlags &= ~Types.tParamFlags.pafDependency1;      //  Datendependent      (MenuItems)
				_enParamFlags &= ~Types.tParamFlags.pafValidityDependent; //  Validity dependent   (Validity)
	           
				_bFirst    = false;
				_bValidity = bNewValidity;
				FireUpdate ();
			}
		}

		// -----------------------------------------------------------------------
		// value and value as string as needed for the visualization

		public bool GetValue()
        {
			return _bValidity;
		}

		public System.ValueType GetValueAnyType ()
		{
			// the variable has to support IParamValueAnyType, 
			// the method here has to be introduced since it is inherited from IAttrValueBase (which is base for all GetValue* etc.)
			// not used here - not supported
			return null;
        }

        public string GetValueString()
        {
			return _bValidity.ToString ();
		}

		// -----------------------------------------------------------------------
		// variables

		private bool _bValidity = true;
	}
	#endregion // class CAttrMethodValidity


	// ===========================================================================
	//	CAttrVarEnums
	// ---------------------------------------------------------------------------
	#region CAttrVarEnums
	public partial class CAttrVarEnums : CAttr, Types.IAttrValueEnumList, Types.IAttrValueListValueBase, Types.IAttributeValueBase
	{
		// -----------------------------------------------------------------------
		// constructor

		public CAttrVarEnums (CTLO[] enumItems) : base (AttributeTypes.Enums)
		{
			// Constant list: _aItemFlags stays null, which GetItem_Flags allows because it reads
			// it only when Dynamic or DynamicLabels.
			_CTLOenumItems = (CTLO[])enumItems.Clone ();
			Constant = true;
		}

		protected CAttrVarEnums (CTLOvariable varDynamic, CTLO[] enumItems) : base (AttributeTypes.Enums)
		{
			_CTLOvarDynamic = varDynamic;
			_CTLOenumItems  = (CTLO[])enumItems.Clone ();
			// One flag per item, all 0 until a derived class sets them through Activate or
			// Deactivate.
			_aItemFlags     = new Types.tListItemFlags[_CTLOenumItems.Length];
			Constant        = false;
		}

		protected CAttrVarEnums(CTLOvariable varDynamic, CTLOvariable varDynamic2, CTLO[] enumItems)
            : base(AttributeTypes.Enums)
		{
			_CTLOvarDynamic  = varDynamic;
			_CTLOvarDynamic2 = varDynamic2;
			_CTLOenumItems   = (CTLO[])enumItems.Clone();
			_aItemFlags      = new Types.tListItemFlags[_CTLOenumItems.Length];
			Constant         = false;
		}

		public CAttrVarEnums (CAttrVarEnums src) : base (src)
		{
			_CTLOenumItems = new CTLO [src._CTLOenumItems.Length];
			for (int i = 0; i < src._CTLOenumItems.Length; ++i)
			{
				_CTLOenumItems[i] = src._CTLOenumItems[i].GetCopiedRef ();
			}
			
			// do this copy for _CTLOvarDynamic, otherwise there's an error
			// copying valuex-mapping in cfg'ed tlo's of type discrete
			if (src._CTLOvarDynamic != null)
				_CTLOvarDynamic  = new CTLOvariable(src._CTLOvarDynamic);
			if (src._CTLOvarDynamic2 != null)
				_CTLOvarDynamic2 = new CTLOvariable(src._CTLOvarDynamic2);
			_bDynamicLabels  = src._bDynamicLabels;
		}
		
		public override CAttr Copy()
		{
			return new CAttrVarEnums (this);
		}

		public bool DynamicLabels
		{
			get { return _bDynamicLabels; }
		}
		
		/// <summary>
		/// Array.Sort needs CTLO to be comparable, otherwise it throws InvalidOperationException.
		/// </summary>
		public void SortItems ()
		{
			// sort the items by value. This is needed for the "bit enum" and "Enum-Discrete" type
			Array.Sort (_CTLOenumItems);
		}

		// -----------------------------------------------------------------------
		// activate

		protected void Activate (params int[] itemValues)
		{
			SetFlags (true, itemValues);
		}

		protected void Deactivate (params int[] itemValues)
		{
			SetFlags (false, itemValues);
		}

		// -----------------------------------------------------------------------
		// observer stuff

		public override void StartObserve (int iAttrId, Types.tObserverCallBack observer)
		{
			// ONLY the dynamic like with discrete or with variable or mapping
			// value based is modified !!!
			if ((_enAttrFlags & Types.tAttributeFlags.affInactive) == 0)
			{
				if (Dynamic)
				{
					// Reset so the first value received after subscribing always fires an update.
					_bValueUpdated = false;
					CAttr varDynamicValue = (CAttr)_CTLOvarDynamic.GetAttr (AttributeTypes.Value);
					varDynamicValue.StartObserve (AttrId, OnValueUpdate);
					// The second variable is observed only when the first exists too.
					if (Dynamic2)
					{
						_bValueUpdated2 = false;
						varDynamicValue = (CAttr)_CTLOvarDynamic2.GetAttr (AttributeTypes.Value);
						varDynamicValue.StartObserve (AttrId, OnValueUpdate2);
					}
				}
				
				if (DynamicLabels)
				{
					foreach (CTLO item in _CTLOenumItems)
					{
						CAttr varLabel = (CAttr)item.GetAttr (AttributeTypes.Label);
						varLabel.StartObserve (AttrId, OnLabelUpdate);
					}
				}
            }
			
			// call the base class after start of observing !!!
			base.StartObserve (iAttrId, observer);
		}

		public override void StopObserve (int iAttrId, Types.tObserverCallBack observer)
		{
			base.StopObserve (iAttrId, observer);
			
			// ONLY the dynamic like with discrete or with variable or mapping
			// value based is modified !!!
			if ((_enAttrFlags & Types.tAttributeFlags.affInactive) == 0)
			{
				if (Dynamic)
				{
					CAttr varDynamicValue = (CAttr)_CTLOvarDynamic.GetAttr (AttributeTypes.Value);
					varDynamicValue.StopObserve (AttrId, OnValueUpdate);
					if (Dynamic2)
					{
						varDynamicValue = (CAttr)_CTLOvarDynamic2.GetAttr (AttributeTypes.Value);
						varDynamicValue.StopObserve (AttrId, OnValueUpdate2);
					}
				}
				
				if (DynamicLabels)
				{
					foreach (CTLO item in _CTLOenumItems)
					{
						CAttr varLabel = (CAttr)item.GetAttr (AttributeTypes.Label);
						varLabel.StopObserve (AttrId, OnLabelUpdate);
					}
				}
			}
			
		}
		
		// the size/count need not observing because this has to be defined in the constructor/derived class
		private void OnValueUpdate (Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags, Types.tParamFlags enFlags,
		                            int iAttributeId, Types.eOnOfflineIdx byOnline)
		{
			// ValueChange is evaluated first so the derived class sees every value, with bFirst
			// true on the first one; flag changes of the operand alone also trigger.
			if (ValueChange (newValue, !_bValueUpdated) || !_bValueUpdated ||
			    byFlags != _enAttrFlags || enFlags != _enParamFlags)
			{
				_enAttrFlags  = byFlags;
				_enParamFlags = enFlags;
				// With a second variable the update waits until that one has reported too.
				if (_bValueUpdated2 || !Dynamic2)
					FireUpdate ();
			}
			// Set after the test so the first call is treated as the first.
			_bValueUpdated = true;
		}
		
		private void OnValueUpdate2 (Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags,
									Types.tParamFlags enFlags,int iAttributeId,	Types.eOnOfflineIdx byOnline)
		{
			if (ValueChange2(newValue, !_bValueUpdated2) || !_bValueUpdated2 ||
			    byFlags != _enAttrFlags || enFlags != _enParamFlags)
			{
				_enAttrFlags  = byFlags;
				_enParamFlags = enFlags;
				// Fires only after the first variable has reported at least once.
				if (_bValueUpdated)
					FireUpdate ();
			}
			_bValueUpdated2 = true;
		}
		
		private void OnLabelUpdate (Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags, Types.tParamFlags enFlags,
		                            int iAttributeId, Types.eOnOfflineIdx byOnline)
		{
			// Any label change fires an update, with no comparison.
			FireUpdate ();
		}

		protected virtual bool ValueChange (Types.IAttributeValueBase newValue, bool bFirst)
		{
			// Base implementation reports no change; derived classes override it to map the value
			// onto item flags.
			return false;
		}
		
		protected virtual bool ValueChange2 (Types.IAttributeValueBase newValue, bool bFirst)
		{
			return false;
		}
		
		protected bool Dynamic
		{
			get { return (_CTLOvarDynamic != null); }
		}
		
		protected bool Dynamic2
		{
			get { return (_CTLOvarDynamic2 != null); }
		}
		
		// -----------------------------------------------------------------------
		// value and value as string as needed for the visualization
		
		public int  GetItem_Help (ushort ItemNo)
		{
			return CDataBase.TLOAttrTypeId2AttrId (_CTLOenumItems[ItemNo].TloId, AttributeTypes.Help);
		}
		
		public ulong GetItem_Value (ushort ItemNo)
		{
			// Goes through Convert.ToUInt32, so a negative item value throws OverflowException;
			// the result is widened to ulong.
			return Convert.ToUInt32 ((((CAttrVarValue)_CTLOenumItems[ItemNo].GetAttr (AttributeTypes.Value)).GetValueAnyType ()));
		}

		public int  GetItem_Label (ushort ItemNo)
		{
			return CDataBase.TLOAttrTypeId2AttrId (_CTLOenumItems[ItemNo].TloId, AttributeTypes.Label);
		}

		public ushort GetItemCount ()
		{
			return Convert.ToUInt16 (_CTLOenumItems.Length);
		}

		public Types.tListItemFlags GetItem_Flags (ushort ItemNo, DeviceDriverAccess.IDeviceDriver me, Types.eOnOfflineIdx Status)
		{
			// Static lists report every item as valid and read-only.
			Types.tListItemFlags itemFlags = Types.tListItemFlags.ilfValid | Types.tListItemFlags.ilfReadOnly;

			if (Dynamic || DynamicLabels)
				itemFlags = _aItemFlags[ItemNo];

			return itemFlags;
		}

		// -----------------------------------------------------------------------
		// variables

		private CTLO[] _CTLOenumItems         = new CTLO[0];
		private CTLOvariable _CTLOvarDynamic  = null;
		private CTLOvariable _CTLOvarDynamic2 = null;
		protected Types.tListItemFlags[] _aItemFlags;

		private bool _bValueUpdated = false;
		private bool _bValueUpdated2 = false;

		private bool _bDynamicLabels = false;
	}
	#endregion // class CAttrVarEnums
}
