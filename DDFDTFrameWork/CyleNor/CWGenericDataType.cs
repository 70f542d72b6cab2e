/*
 * Holds one typed variable value (byte, ushort, short, int, float or string) whose type is chosen
 * once from the runtime type of the initial value. Alongside it sit a unit, status, handling,
 * validity, availability, range bounds and an enum list, and changes to each are pushed to
 * subscribed delegate chains. Every constructor funnels into Initialize, which fixes DataType and
 * then calls SetRange so the bounds are converted to that type. Value, SetValue and the typed
 * properties write the single backing field that matches DataType and then notify the object,
 * value and GUI chains. WriteBinaryData and ReadBinaryData move the value to and from raw bytes,
 * and ValidateValue checks a candidate value without storing it.
 */
using System;
using ZenbeFen.BaseDefinitions;
using System.Text;

namespace CyleNor
{
	/// <summary>
	/// Summary description for CWVariable.
	/// </summary>
	public class CWGenericDataType : ICWBinaryObject
	{
		#region ICWVariable Interface

		// holds integer values in the set or NULL if not set
		int [] m_ValidEnums = null;
		/// <summary>
		/// Null until set through SetEditDisplayItems or EditDisplayItems; the class only stores
		/// this array and passes it to subscribers.
		/// </summary>
		int [] m_EditDisplayItems = null;
		/// <summary>
		/// Handled the same way as m_EditDisplayItems, through the WriteAsOneItems accessors.
		/// </summary>
		int [] m_WriteAsOneItems = null;

		/// <summary>
		/// This CWDataType is available, but not shown, yet.
		/// </summary>
		bool _bAvailable = false;

		/// <summary>
		/// Object Type.
		/// </summary>
		KIND		_Kind;

		/// <summary>
		/// Determines an Icon to be shown on a Tree
		/// </summary>
		int _IconIndex;

		/// <summary>
		/// Any object you want to assign to this object.  Useful for
		/// associating objects with objects in a Copy Session
		/// </summary>
		object _CustomInfo;

		/// <summary>
		/// Padding information - Filled with blanks by default, if not otherwise specified, for Object of type String
		/// </summary>
		char _chPaddingChar = ' ';
		/// <summary>
		/// Target length for string values. The default of 0 turns padding off, so PadString
		/// returns strings unchanged until SetPaddingInformation sets a positive size.
		/// </summary>
		int _iPaddingSize = 0;

		/// <summary>
		/// Zero until SetID is called; the constructors never assign it.
		/// </summary>
		int m_ID;
		/// <summary>
		/// Assigned only through the internal SetDataSet setter.
		/// </summary>
		ZenbeFen.BaseDefinitions.DATASET _dataset;
		string m_Name;
		/// <summary>
		/// Fixed in Initialize from the initial value's runtime type and never reassigned
		/// afterwards. It selects which one of the value fields below is live.
		/// </summary>
		ZenbeFen.BaseDefinitions.DATATYPES m_DataType;
		/// <summary>
		/// Only the field matching m_DataType carries meaning. The others keep whatever they last
		/// held and are ignored by Value, ReadBinaryData and the notifications.
		/// </summary>
		string m_String;
		byte m_Byte;
		ushort m_UShort;
		short m_Short;
		int m_Int;
		float m_Float;
		string m_Unit;
		ZenbeFen.BaseDefinitions.OBJECT_STATUS m_Status;
		ZenbeFen.BaseDefinitions.HANDLING m_Handling;
		bool m_Validity;

		/// <summary>
		/// Sets a range of valid enumerations for this variable
		/// </summary>
		public bool SetValidEnumRange (int iStart, int iEnd)
		{
			bool bRet = false;

			// The range must span at least two values. An iEnd equal to or below iStart returns
			// false and leaves ValidEnums untouched.
			if (iEnd > iStart)
			{
				// Setup the new array
				int [] iniValidEnums = new int [(iEnd - iStart + 1)];

				// Loop through the new set and initialize it
				int iIndex = iStart;
				// Fills consecutive integers, inclusive of both ends; for example iStart 3 and
				// iEnd 6 give {3, 4, 5, 6}.
				for (int i = 0; i <= (iEnd - iStart); i++)
				{
					iniValidEnums [i] = iIndex ++;
				}

				// Goes through the property so that ValidEnums subscribers see the new array.
				ValidEnums = iniValidEnums;
				bRet = true;
			}
			return bRet;
		}
		
		/// <summary>
		/// Sets the specific valid enumerations on this variable
		/// </summary>
		public bool SetValidEnums (params int [] iIndices)
		{
			// Stores the caller's array reference as is. Calling with no arguments gives an empty
			// array, which makes ValidateValue reject every integer value. Passing null clears the
			// list and lets all values through the enum check.
			ValidEnums = iIndices;
			return true;
		}
		
		/// <summary>
		/// Gets or sets the set of valid enumerations for this variable
		/// </summary>
		public int [] ValidEnums
		{
			get
			{
				return m_ValidEnums;
			}
			set
			{
				m_ValidEnums = value;
				// Subscribers are notified on every assignment, including null and unchanged
				// arrays.
				if (m_ValidEnumsDelegates != null)
				{
					m_ValidEnumsDelegates (value);
				}
			}
		}

		/// <summary>
		/// Sets the set of variable items that have to be Edited always before being written to a target.  Variable items
		/// identified in this set cannot be copied, neither be retrieved.
		/// </summary>
		public bool SetEditDisplayItems (params int [] iIdentifieres)
		{
			EditDisplayItems = iIdentifieres;
			return true;
		}

		/// <summary>
		/// Gets or sets the set of variable items that have to be Edited always before being written to a target.  Variable items
		/// identified in this set cannot be copied, neither be retrieved.
		/// </summary>
		public int [] EditDisplayItems
		{
			get
			{
				return m_EditDisplayItems;
			}
			set
			{
				m_EditDisplayItems = value;
				if (m_EditDisplayItemsDelegates != null)
				{
					m_EditDisplayItemsDelegates (value);
				}
			}
		}

		/// <summary>
		/// Sets the set of variable items that have to be written with WriteDBAsOneItem onto the target.  Variable items
		/// identified in this set cannot be copied, neither be retrieved.
		/// </summary>
		public bool SetWriteAsOneItems (params int [] iIdentifieres)
		{
			WriteAsOneItems = iIdentifieres;
			return true;
		}
		
		/// <summary>
		/// Gets or sets the set of variable items that have to be written with WriteDBAsOneItem onto the target.  Variable items
		/// identified in this set cannot be copied, neither be retrieved.
		/// </summary>
		public int [] WriteAsOneItems
		{
			get
			{
				return m_WriteAsOneItems;
			}
			set
			{
				m_WriteAsOneItems = value;
				if (m_WriteAsOneItemsDelegates != null)
				{
					m_WriteAsOneItemsDelegates (value);
				}
			}
		}
		/// <summary>
		/// Gets the object type of the respective object
		/// </summary>
		public KIND Kind
		{
			get
			{
				return _Kind;
			}
		}
		
		/// <summary>
		/// Gets or sets an index that determines the Icon to be shown on a Tree
		/// </summary>
		public int IconIndex
		{
			get
			{
				return _IconIndex;
			}
			set
			{
				// Fires the icon chain. Initialize writes the field directly with 5, so no
				// notification is sent for the initial icon.
				_IconIndex = value;
				if (m_IconDelegates != null)
				{
					m_IconDelegates (value);
				}
			}
		}
		
		/// <summary>
		/// Gets or sets an object associated with this object
		/// </summary>
		public object CustomInfo
		{
			get
			{
				return _CustomInfo;
			}
			set
			{
				_CustomInfo = value;
			}
		}

		/// <summary>
		/// Delegates for changes in value of the object
		/// </summary>
		ObjectChanged m_Delegates = null;
		/// <summary>
		/// Unlike the other chains, this GUI chain is replaced by plain assignment rather than
		/// combined, so setting it drops any earlier handler. It receives the same typed value as
		/// the value chain.
		/// </summary>
		public ValueChanged ValueGUIDelegates
		{
			set
			{
				m_ValueGUIDelegates = value;
			}
			get
			{
				return m_ValueGUIDelegates;
			}
		}
		#endregion

		#region Delegates
		/// <summary>
		/// Each chain stays null until a handler is added. Every raise is guarded by a null check,
		/// so an object with no subscribers simply notifies nobody.
		/// </summary>
		HandlingChanged m_HandlingDelegates = null;
		ValidityChanged m_ValidityDelegates = null;
		AvailableChanged m_AvailableDelegates = null;
		UnitChanged m_UnitDelegates = null;
		StatusChanged m_StatusDelegates = null;
		ValueChanged m_ValueDelegates = null;
		RangeChanged m_RangeDelegates = null;
		ValidEnumsChanged m_ValidEnumsDelegates = null;
		EditDisplayItemsChanged m_EditDisplayItemsDelegates = null;
		WriteAsOneItemsChanged m_WriteAsOneItemsDelegates = null;
		IconChanged m_IconDelegates = null;
		ValueChanged m_ValueGUIDelegates = null;

		/// <summary>
		/// Delegate += and -= combine handlers into, and detach them from, the multicast chain.
		/// Removing a handler that was never added leaves the chain unchanged, and removing the
		/// last one sets it back to null.
		/// </summary>
		public void AddDelegate (ObjectChanged Delegates)
		{
			m_Delegates += Delegates;
		}
		public void RemoveDelegate (ObjectChanged Delegates)
		{
			m_Delegates -= Delegates;
		}

		public void AddHandlingDelegate (HandlingChanged Delegates)
		{
			m_HandlingDelegates += Delegates;
		}
		public void RemoveHandlingDelegate (HandlingChanged Delegates)
		{
			m_HandlingDelegates -= Delegates;
		}

		public void AddValidityDelegate (ValidityChanged Delegates)
		{
			m_ValidityDelegates += Delegates;
		}
		public void RemoveValidityDelegate (ValidityChanged Delegates)
		{
			m_ValidityDelegates -= Delegates;
		}

		public void AddAvailableDelegate (AvailableChanged Delegates)
		{
			m_AvailableDelegates += Delegates;
		}
		public void RemoveAvailableDelegate (AvailableChanged Delegates)
		{
			m_AvailableDelegates -= Delegates;
		}

		public void AddUnitDelegate (UnitChanged Delegates)
		{
			m_UnitDelegates += Delegates;
		}
		public void RemoveUnitDelegate (UnitChanged Delegates)
		{
			m_UnitDelegates -= Delegates;
		}
		
		public void AddStatusDelegate (StatusChanged Delegates)
		{
			m_StatusDelegates += Delegates;
		}
		public void RemoveStatusDelegate (StatusChanged Delegates)
		{
			m_StatusDelegates -= Delegates;
		}
		
		public void AddValueDelegate (ValueChanged Delegates)
		{
			m_ValueDelegates += Delegates;
		}
		public void RemoveValueDelegate (ValueChanged Delegates)
		{
			m_ValueDelegates -= Delegates;
		}
		
		public void AddRangeDelegate (RangeChanged Delegates)
		{
			m_RangeDelegates += Delegates;
		}
		public void RemoveRangeDelegate (RangeChanged Delegates)
		{
			m_RangeDelegates -= Delegates;
		}

		public void AddValidEnumsDelegate (ValidEnumsChanged Delegates)
		{
			m_ValidEnumsDelegates += Delegates;
		}
		public void RemoveValidEnumsDelegate (ValidEnumsChanged Delegates)
		{
			m_ValidEnumsDelegates -= Delegates;
		}

		public void AddEditDisplayItemsDelegate (EditDisplayItemsChanged Delegates)
		{
			m_EditDisplayItemsDelegates += Delegates;
		}
		public void RemoveEditDisplayItemsDelegate (EditDisplayItemsChanged Delegates)
		{
			m_EditDisplayItemsDelegates -= Delegates;
		}

		public void AddWriteAsOneItemsDelegate (WriteAsOneItemsChanged Delegates)
		{
			m_WriteAsOneItemsDelegates += Delegates;
		}
		public void RemoveWriteAsOneItemsDelegate (WriteAsOneItemsChanged Delegates)
		{
			m_WriteAsOneItemsDelegates -= Delegates;
		}
		public void AddIconDelegate (IconChanged Delegates)
		{
			m_IconDelegates += Delegates;
		}
		public void RemoveIconDelegate (IconChanged Delegates)
		{
			m_IconDelegates -= Delegates;
		}
		#endregion
		
		public CWGenericDataType(string NewName, object NewValue, string NewUnit)
		{
			// Defaults are read-write handling, valid, LOCAL kind, no bounds, TEMPORARY
			// persistence and not exported.
			Initialize(NewName, NewValue, NewUnit, HANDLING.READ_WRITE, true, KIND.LOCAL, null, null, ZenbeFen.BaseDefinitions.PERSISTENT.TEMPORARY, false);
		}
		public CWGenericDataType(string NewName, object NewValue, string NewUnit, PERSISTENT persistentType)
		{
			Initialize(NewName, NewValue, NewUnit, HANDLING.READ_WRITE, true, KIND.LOCAL, null, null, persistentType, false);
		}
		/// <summary>
		/// Bounds are converted to the type picked from NewValue, so passing 0 and 100 for a float
		/// variable stores 0f and 100f.
		/// </summary>
		public CWGenericDataType(string NewName, object NewValue, string NewUnit, object LowerRange, object UpperRange, ZenbeFen.BaseDefinitions.PERSISTENT persistentType)
		{
			Initialize(NewName, NewValue, NewUnit, HANDLING.READ_WRITE, true, KIND.LOCAL, LowerRange, UpperRange, persistentType, false);
		}
		public CWGenericDataType(string NewName, object NewValue, string NewUnit, ZenbeFen.BaseDefinitions.HANDLING NewHandling, bool NewValidity, ZenbeFen.BaseDefinitions.PERSISTENT persistentType)
		{
			Initialize(NewName, NewValue, NewUnit, NewHandling, NewValidity, KIND.LOCAL, null, null, persistentType, false);
		}
		public CWGenericDataType(string NewName, object NewValue, string NewUnit, ZenbeFen.BaseDefinitions.HANDLING NewHandling, bool NewValidity, KIND kind, object LowerRange, object UpperRange, ZenbeFen.BaseDefinitions.PERSISTENT persistentType)
		{
			Initialize(NewName, NewValue, NewUnit, NewHandling, NewValidity, kind, LowerRange, UpperRange, persistentType, false);
		}
		public CWGenericDataType(CWGenericDataType data)
		{
			// Copies name, value, unit, handling, validity, kind, persistence and the export flag.
			// ValidEnums, padding, scaling factor, ID, data set, icon, custom info, Available and
			// all subscribers start fresh. data.Value is boxed as its own type, so the copy picks
			// the same DataType.
			Initialize(data.Name, data.Value, data.Unit, data.Handling, data.Validity, data.Kind, null, null, data.MakePersistent, data.ExportVariable);
			// Bounds are reapplied after Initialize has already set Ranges to a pair of nulls. A
			// source whose Ranges is null therefore yields a copy with that pair of nulls.
			if (data.Ranges != null)
			{
				SetRange (data.Ranges[0], data.Ranges[1]);
			}
		}

		private void Initialize(string NewName, object NewValue, string NewUnit, ZenbeFen.BaseDefinitions.HANDLING NewHandling, bool NewValidity, object LowerRange, object UpperRange, ZenbeFen.BaseDefinitions.PERSISTENT persistentType)
		{
			// Forwards with LOCAL kind and the export flag off.
			Initialize (NewName, NewValue, NewUnit, NewHandling, NewValidity, KIND.LOCAL, LowerRange, UpperRange, persistentType, false);
		}
		private void Initialize(string NewName, object NewValue, string NewUnit, ZenbeFen.BaseDefinitions.HANDLING NewHandling, bool NewValidity, KIND kind, object LowerRange, object UpperRange, ZenbeFen.BaseDefinitions.PERSISTENT persistentType, bool bExport)
		{
			// Matching is on the exact runtime type, so a boxed long, double or uint is rejected
			// with an exception. A null NewValue throws before any field is set.
			if(NewValue.GetType() == System.Type.GetType("System.String"))
			{
				m_DataType = ZenbeFen.BaseDefinitions.DATATYPES.D_STRING;
				// PaddingSize is still 0 at this point, so the string is stored as given.
				m_String = PadString ((string)NewValue);
			}
			else if(NewValue.GetType() == System.Type.GetType("System.Byte"))
			{
				m_DataType = ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE;
				m_Byte = (byte)NewValue;
			}
			else if(NewValue.GetType() == System.Type.GetType("System.Single"))
			{
				m_DataType = ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT;
				m_Float = (float)NewValue;
			}
			else if(NewValue.GetType() == System.Type.GetType("System.Int32"))
			{
				m_DataType = ZenbeFen.BaseDefinitions.DATATYPES.D_INT;
				m_Int = (int)NewValue;
			}
			else if(NewValue.GetType() == System.Type.GetType("System.UInt16"))
			{
				m_DataType = ZenbeFen.BaseDefinitions.DATATYPES.D_WORD;
				m_UShort = (ushort)NewValue;
			}
			else if(NewValue.GetType() == System.Type.GetType("System.Int16"))
			{
				m_DataType = ZenbeFen.BaseDefinitions.DATATYPES.D_INT16;
				m_Short = (short)NewValue;
			}
			else
			{
				throw new Exception("DataType not recognized");
			}
		
			m_Name = NewName;
			m_Unit = NewUnit;
			// Every new variable starts idle. None of these assignments fires delegates, because
			// the fields are written directly and no subscriber can exist yet.
			m_Status = ZenbeFen.BaseDefinitions.OBJECT_STATUS.STATUS_IDLE;
			m_Handling = NewHandling;
			m_Validity = NewValidity;
			m_enPersistentType = persistentType;
			m_bExportVariable = bExport;

			_Kind = kind;
			_IconIndex = 5;

			// SetRange must run after m_DataType is set, because it converts the bounds to that
			// type. Both branches call it, so afterwards Ranges is a two-element array, or null if
			// a bound fails to convert.
			if (LowerRange != null || UpperRange != null)
			{
				SetRange (LowerRange, UpperRange);
			}
			else
			{
				SetRange (null, null);
			}
		}


		/// <summary>
		/// Gets the ID belonging to this variable.
		/// </summary>
		public int ID
		{
			get
			{
				return m_ID;
			}
		}

		/// <summary>
		/// Sets the ID belonging to this variable. Normally, these IDs are defined by Excel, Access or CSV via Variable
		/// definitions or Variable groups.
		/// </summary>
		internal void SetID (int NewID)
		{
			m_ID = NewID;
		}

		/// <summary>
		/// Gets or sets the belonging of a variable to a defined set of variables.  Variable definitions defined in
		/// Access, Excel or CSV define this set.
		/// </summary>
		public ZenbeFen.BaseDefinitions.DATASET DataSet
		{
			get
			{
				return _dataset;
			}
		}
		/// <summary>
		/// Write-only internal setter, paired with the read-only public DataSet property.
		/// </summary>
		internal ZenbeFen.BaseDefinitions.DATASET SetDataSet
		{
			set
			{
				_dataset = value;
			}
		}

		/// <summary>
		/// Gets the variable name.
		/// </summary>
		public string Name
		{
			get
			{
				return m_Name;
			}
		}

		/// <summary>
		/// Gets the data type of a variable.
		/// </summary>
		public ZenbeFen.BaseDefinitions.DATATYPES DataType
		{
			get
			{
				return m_DataType;
			}
		}

		/// <summary>
		/// Boxes whichever field is live; DataType decides which one.
		/// </summary>
		public object Value
		{
			get
			{
				switch (m_DataType)
				{
					case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE: return m_Byte;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD: return m_UShort;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16: return m_Short;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT: return m_Int;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT: return m_Float;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_STRING: return m_String;
					default: throw new Exception("DataType not recognized");
				}
			}
			set
			{
				// Converts through System.Convert, so strings are parsed and floats are rounded;
				// for example 2.7 on an int variable stores 3. A value outside the target range,
				// such as 300 for a byte, throws OverflowException before anything is stored or
				// notified. No range, enum or validity check is made here; ValidateValue is a
				// separate call.
				switch (m_DataType)
				{
					case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE: m_Byte = Convert.ToByte(value); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD: m_UShort = Convert.ToUInt16(value); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16: m_Short = Convert.ToInt16(value); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT: m_Int = Convert.ToInt32(value); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT: m_Float = Convert.ToSingle(value); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_STRING: m_String = PadString (Convert.ToString(value)); break;
					default: throw new Exception("DataType not recognized");
				}
				// Notifications run in this order: object chain, value chain, GUI chain, then
				// status chain with the unchanged current Status. This setter does not touch
				// Available.
				if (m_Delegates != null)
				{
					m_Delegates (this);
				}
				if (m_ValueDelegates != null)
				{
					switch (m_DataType)
					{
						case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE: m_ValueDelegates(m_Byte); break;
						case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD: m_ValueDelegates(m_UShort); break;				
						case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16: m_ValueDelegates(m_Short); break;				
						case ZenbeFen.BaseDefinitions.DATATYPES.D_INT: m_ValueDelegates(m_Int); break;
						case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT: m_ValueDelegates(m_Float); break;
						case ZenbeFen.BaseDefinitions.DATATYPES.D_STRING: m_ValueDelegates(m_String); break;
					}
				}
				// The GUI chain gets the same typed value as the value chain, and fires even when
				// Available is false.
				if (m_ValueGUIDelegates != null)
				{
					switch (m_DataType)
					{
						case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE: m_ValueGUIDelegates(m_Byte); break;
						case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD: m_ValueGUIDelegates(m_UShort); break;				
						case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16: m_ValueGUIDelegates(m_Short); break;				
						case ZenbeFen.BaseDefinitions.DATATYPES.D_INT: m_ValueGUIDelegates(m_Int); break;
						case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT: m_ValueGUIDelegates(m_Float); break;
						case ZenbeFen.BaseDefinitions.DATATYPES.D_STRING: m_ValueGUIDelegates(m_String); break;
					}
				}
				// Status is reported unchanged; nothing in this setter alters m_Status.
				if (m_StatusDelegates != null)
				{
					m_StatusDelegates (Status);
				}
			}
		}
		/// <summary>
		/// Null means no scaling. Any value that Convert.ToSingle accepts works, and it is
		/// converted again on every read of ScaledValue.
		/// </summary>
		object _ScalingFactor = null;
		public object ScaledValue
		{
			get
			{
				if (_ScalingFactor == null)
				{
					switch (m_DataType)
					{
						// Without a factor, ScaledValue returns the same boxed value as Value.
						case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE: return m_Byte;
						case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD: return m_UShort;
						case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16: return m_Short;
						case ZenbeFen.BaseDefinitions.DATATYPES.D_INT: return m_Int;
						case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT: return m_Float;
						case ZenbeFen.BaseDefinitions.DATATYPES.D_STRING: return m_String;
						default: throw new Exception("DataType not recognized");
					}
				}
				else
				{
					// Numeric values are multiplied by the factor as a float, so the result is a
					// boxed float whatever the stored numeric type; for example a short of 250
					// with factor 0.1 gives about 25.0f. Strings pass through unscaled.
					switch (m_DataType)
					{
						case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE: return m_Byte * (Convert.ToSingle(_ScalingFactor));
						case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD: return m_UShort * (Convert.ToSingle(_ScalingFactor));
						case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16: return m_Short * (Convert.ToSingle(_ScalingFactor));
						case ZenbeFen.BaseDefinitions.DATATYPES.D_INT: return m_Int * (Convert.ToSingle(_ScalingFactor));
						case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT: return m_Float * (Convert.ToSingle(_ScalingFactor));
						case ZenbeFen.BaseDefinitions.DATATYPES.D_STRING: return m_String;
						default: throw new Exception("DataType not recognized");
					}
				}
			}
		}
		/// <summary>
		/// Sets the value and the Available flag at the same time, UpdateGUI is also called
		/// </summary>
		public void SetValue(object newValue, bool bAvailable)
		{
			// Uses the same conversions as the Value setter, with the same overflow behaviour and
			// the same notification sequence.
			switch (m_DataType)
			{
				case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE: m_Byte = Convert.ToByte(newValue); break;
				case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD: m_UShort = Convert.ToUInt16(newValue); break;
				case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16: m_Short = Convert.ToInt16(newValue); break;
				case ZenbeFen.BaseDefinitions.DATATYPES.D_INT: m_Int = Convert.ToInt32(newValue); break;
				case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT: m_Float = Convert.ToSingle(newValue); break;
				case ZenbeFen.BaseDefinitions.DATATYPES.D_STRING: m_String = PadString (Convert.ToString(newValue)); break;
				default: throw new Exception("DataType not recognized");
			}
			if (m_Delegates != null)
			{
				m_Delegates (this);
			}
			if (m_ValueDelegates != null)
			{
				switch (m_DataType)
				{
					case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE: m_ValueDelegates(m_Byte); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD: m_ValueDelegates(m_UShort); break;				
					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16: m_ValueDelegates(m_Short); break;				
					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT: m_ValueDelegates(m_Int); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT: m_ValueDelegates(m_Float); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_STRING: m_ValueDelegates(m_String); break;
				}
			}
			if (m_ValueGUIDelegates != null)
			{
				switch (m_DataType)
				{
					case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE: m_ValueGUIDelegates(m_Byte); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD: m_ValueGUIDelegates(m_UShort); break;				
					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16: m_ValueGUIDelegates(m_Short); break;				
					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT: m_ValueGUIDelegates(m_Int); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT: m_ValueGUIDelegates(m_Float); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_STRING: m_ValueGUIDelegates(m_String); break;
				}
			}
			if (m_StatusDelegates != null)
			{
				m_StatusDelegates (Status);
			}
			
			// Assigned last, after all value notifications, so the availability chain fires once
			// the new value is already visible to handlers.
			Available = bAvailable;
		}

		public object InitValue
		{
			set
			{
				// Stores with the same conversions as Value, but fires no delegate and leaves
				// Available alone. Subscribers are not told about this change until something else
				// notifies them.
				switch (m_DataType)
				{
					case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE: m_Byte = Convert.ToByte(value); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD: m_UShort = Convert.ToUInt16(value); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16: m_Short = Convert.ToInt16(value); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT: m_Int = Convert.ToInt32(value); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT: m_Float = Convert.ToSingle(value); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_STRING: m_String = PadString (Convert.ToString(value)); break;
					default: throw new Exception("DataType not recognized");
				}
			}
		}
		public string String
		{
			get
			{
				// Numeric values are formatted with Convert.ToString in the current culture, so a
				// float may use a comma as its decimal separator.
				if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_STRING)
				{
					return m_String;
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE)
				{
					return Convert.ToString(m_Byte);
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_WORD)
				{
					return Convert.ToString(m_UShort);
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT16)
				{
					return Convert.ToString(m_Short);
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT)
				{
					return Convert.ToString(m_Int);
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT)
				{
					return Convert.ToString(m_Float);
				}
				else 
				{
					throw new Exception("Value is not of type String or not Convertable to String");
				}
			}
			set
			{
				// Only string variables accept text here. The value is padded, then the object,
				// value and GUI chains fire (the status chain does not) and Available is cleared.
				if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_STRING)
				{
					m_String = PadString (value);
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_String);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_String);
					}
					// Cleared after the notifications, so handlers still see the previous
					// Available state while they run.
					Available = false;
				}
				else
				{
					throw new Exception("Value is not of type String");
				}
			}
		}

		public byte Byte
		{
			get
			{
				// Wider types are narrowed with Convert.ToByte, which throws OverflowException
				// when the stored value does not fit, for example a ushort of 300. Float and
				// string variables throw.
				if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE)
				{
					return m_Byte;
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_WORD)
				{
					return Convert.ToByte(m_UShort);
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT16)
				{
					return Convert.ToByte(m_Short);
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT)
				{
					return Convert.ToByte(m_Int);
				}
				else 
				{
					throw new Exception("Value is not of type Byte or not convertable to byte");
				}
			}
			set
			{
				// A byte is accepted by any integer variable and widened into its live field.
				if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE)
				{
					m_Byte = Convert.ToByte(value);
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_Byte);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_Byte);
					}
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_WORD)
				{
					m_UShort = Convert.ToUInt16(value);
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_UShort);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_UShort);
					}
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT16)
				{
					m_Short = Convert.ToInt16(value);
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_Short);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_Short);
					}
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT)
				{
					m_Int = Convert.ToInt32(value);
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_Int);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_Int);
					}
				}
				else
				{
					throw new Exception("Value is not of type Byte or Int");
				}
				// Every successful typed write marks the value unavailable after notifying; a
				// thrown exception skips this step.
				Available = false;
			}
		}

		public ushort UShort
		{
			get
			{
				if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_WORD)
				{
					return m_UShort;
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT16)
				{
					// A negative short throws OverflowException here rather than wrapping around.
					return Convert.ToUInt16(m_Short);
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT)
				{
					return Convert.ToUInt16(m_Int);
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE)
				{
					return Convert.ToUInt16(m_Byte);
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_STRING)
				{
					// Strings are parsed. A parse or overflow failure is rethrown as a plain
					// Exception, and the original exception type is lost.
					try
					{
						return	Convert.ToUInt16(m_String);
					}
					catch
					{
						throw new Exception("Value is not convertable to ushort");
					}
				}
				else 
				{
					throw new Exception("Value is not of type UShort, Int, Byte or String");
				}
			}
			set
			{
				if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_WORD)
				{
					m_UShort = value;
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_UShort);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_UShort);
					}
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT16)
				{
					// Narrowing into a short throws OverflowException above 32767, for example for
					// 40000, before any field changes.
					m_Short = Convert.ToInt16(value);
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_Short);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_Short);
					}
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT)
				{
					m_Int = Convert.ToInt32(value);
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_Int);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_Int);
					}
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE)
				{
					m_Byte = Convert.ToByte(value);
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_Byte);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_Byte);
					}
				}
				else
				{
					throw new Exception("Value is not of type Int or Byte");
				}
				Available = false;
			}
		}

		public short Short
		{
			get
			{
				if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_WORD)
				{
					return Convert.ToInt16(m_UShort);
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT16)
				{
					return m_Short;
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT)
				{
					return Convert.ToInt16(m_Int);
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE)
				{
					return Convert.ToInt16(m_Byte);
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_STRING)
				{
					try
					{
						return	Convert.ToInt16(m_String);
					}
					catch
					{
						throw new Exception("Value is not convertable to short");
					}
				}
				else 
				{
					throw new Exception("Value is not of type UShort, Short, Int, Byte or String");
				}
			}
			set
			{
				if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_WORD)
				{
					m_UShort = Convert.ToUInt16(value);
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_UShort);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_UShort);
					}
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT16)
				{
					m_Short = Convert.ToInt16(value);
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_Short);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_Short);
					}
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT)
				{
					m_Int = Convert.ToInt32(value);
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_Int);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_Int);
					}
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE)
				{
					m_Byte = Convert.ToByte(value);
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_Byte);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_Byte);
					}
				}
				else
				{
					throw new Exception("Value is not of type Int or Byte");
				}
				Available = false;
			}
		}

		public int Int
		{
			get
			{
				// Every integer type widens into an int without loss. Strings are parsed, and
				// float variables are refused.
				if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT)
				{
					return m_Int;
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_WORD)
				{
					return Convert.ToInt32(m_UShort);
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT16)
				{
					return Convert.ToInt32(m_Short);
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE)
				{
					return Convert.ToInt32(m_Byte);
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_STRING)
				{
					try
					{
						return	Convert.ToInt32(m_String);
					}
					catch
					{
						throw new Exception("Value is not convertable to int");
					}
				}
				else 
				{
					throw new Exception("Value is not of type Int, Byte or String");
				}
			}
			set
			{
				// Narrower variables receive a converted value. Writing 300 into a byte variable
				// throws OverflowException before anything is notified, and Available stays as it
				// was.
				if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT)
				{
					m_Int = value;
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_Int);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_Int);
					}
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_WORD)
				{
					m_UShort = Convert.ToUInt16(value);
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_UShort);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_UShort);
					}
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_INT16)
				{
					m_Short = Convert.ToInt16(value);
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_Short);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_Short);
					}
				}
				else if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE)
				{
					m_Byte = Convert.ToByte(value);
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_Byte);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_Byte);
					}
				}
				else
				{
					throw new Exception("Value is not of type Int or Byte");
				}
				Available = false;
			}
		}
		
		public float Float
		{
			get
			{
				// No conversion happens in either direction; only float variables can be read or
				// written through Float.
				if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT)
				{
					return m_Float;
				}
				else 
				{
					throw new Exception("Value is not of type Float");
				}
			}
			set
			{
				if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT)
				{
					m_Float = value;
					if (m_Delegates != null)
					{
						m_Delegates (this);
					}
					if (m_ValueDelegates != null)
					{
						m_ValueDelegates(m_Float);
					}
					if (m_ValueGUIDelegates != null)
					{
						m_ValueGUIDelegates(m_Float);
					}
				}
				else
				{
					throw new Exception("Value is not of type Float");
				}
				Available = false;
			}
		}
		/// <summary>
		/// Gets or sets the unit of a variable.
		/// </summary>
		public string Unit
		{
			get
			{
				return m_Unit;
			}
			set
			{
				m_Unit = value;
				// Unit, Status, Handling, Validity and Available notify on every assignment, even
				// when the new value equals the old one.
				if (m_UnitDelegates != null)
				{
					m_UnitDelegates (value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the current status of a variable.
		/// </summary>
		public ZenbeFen.BaseDefinitions.OBJECT_STATUS Status
		{
			get
			{
				return m_Status;
			}
			set
			{
				m_Status = value;
				if (m_StatusDelegates != null)
				{
					m_StatusDelegates (value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the details of a variable's handle-ability.
		/// </summary>
		public ZenbeFen.BaseDefinitions.HANDLING Handling
		{
			get
			{
				return m_Handling;
			}
			set
			{
				m_Handling = value;
				if (m_HandlingDelegates != null)
				{
					m_HandlingDelegates (value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the variable validity.  Validity defines, whether a variable
		/// can be set from a user or whether the user must work with variable's current
		/// default values.
		/// </summary>
		public bool Validity
		{
			get
			{
				return m_Validity;
			}
			set
			{
				m_Validity = value;
				if (m_ValidityDelegates != null)
				{
					m_ValidityDelegates (value);
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the variable is available from the target or not.  If Available is
		/// set to true and UpdateGUI is called, the current value of a variable is shown, otherwise
		/// the value cannot be shown.  By default var.Available is set to false by CalmeRo's Copy
		/// Session or any other call that tries to copy / send or get the value
		/// </summary>
		public bool Available
		{
			get
			{
				return _bAvailable;
			}
			set
			{
				// This is the flag that the typed setters clear, and that SetValue or
				// WriteBinaryData(byte[], bool) set.
				_bAvailable = value;
				if (m_AvailableDelegates != null)
				{
					m_AvailableDelegates (value);
				}
			}
		}

		private PERSISTENT m_enPersistentType;
		/// <summary>
		/// The persistence and export flags carry no notification.
		/// </summary>
		public PERSISTENT MakePersistent
		{
			get
			{
				return m_enPersistentType;
			}
			set
			{
				m_enPersistentType = value;
			}
		}

		/// <summary>
		/// Read-only; padding is changed through SetPaddingInformation, which also reformats the
		/// stored string.
		/// </summary>
		public char PaddingChar
		{
			get
			{
				return _chPaddingChar;
			}
		}

		public int PaddingSize
		{
			get
			{
				return _iPaddingSize;
			}
		}

		private bool m_bExportVariable = false;
		public bool ExportVariable
		{
			get
			{
				return m_bExportVariable;
			}
			set
			{
				m_bExportVariable = value;
			}
		}
		public void SetRange (object lower, object upper)
		{
			// A fresh array is created on each call, so arrays handed out earlier through Ranges
			// or the range chain keep their old bounds.
			m_Ranges = new object [2];
			try
			{
				if (lower == null)
				{
					m_Ranges[0] = null;
				}
				if (upper == null)
				{
					m_Ranges[1] = null;
				}
				// Bounds are converted to the variable's own type. For strings the bounds are
				// lengths and are stored as ushort. A data type not listed here leaves both bounds
				// null.
				switch (m_DataType)
				{
					case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE:
						if (lower != null)
						{
							m_Ranges[0] = Convert.ToByte(lower);
						}
						if (upper != null)
						{
							m_Ranges[1] = Convert.ToByte(upper);
						}
						break;

					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT:
						if (lower != null)
						{
							m_Ranges[0] = Convert.ToInt32(lower);
						}
						if (upper != null)
						{
							m_Ranges[1] = Convert.ToInt32(upper);
						}
						break;

					case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD:
						if (lower != null)
						{
							m_Ranges[0] = Convert.ToUInt16(lower);
						}
						if (upper != null)
						{
							m_Ranges[1] = Convert.ToUInt16(upper);
						}
						break;

					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16:
						if (lower != null)
						{
							m_Ranges[0] = Convert.ToInt16(lower);
						}
						if (upper != null)
						{
							m_Ranges[1] = Convert.ToInt16(upper);
						}
						break;

					case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT:
						if (lower != null)
						{
							m_Ranges[0] = Convert.ToSingle(lower);
						}
						if (upper != null)
						{
							m_Ranges[1] = Convert.ToSingle(upper);
						}
						break;

					case ZenbeFen.BaseDefinitions.DATATYPES.D_STRING:
						if (lower != null)
						{
							m_Ranges[0] = Convert.ToUInt16(lower);
						}
						if (upper != null)
						{
							m_Ranges[1] = Convert.ToUInt16(upper);
						}
						break;
				}
			}
			catch (Exception)
			{
				// Any conversion failure drops both bounds. For example, SetRange(-1, 10) on a
				// byte variable throws OverflowException for -1 and leaves Ranges null, which
				// ValidateValue treats as unbounded.
				m_Ranges = null;
			}
			// Subscribers are told even when the range has become null.
			if (m_RangeDelegates != null)
			{
				m_RangeDelegates (m_Ranges);
			}
		}
		object[] m_Ranges = null;
		/// <summary>
		/// Index 0 holds the lower bound and index 1 the upper. Either may be null for an open
		/// side, and the whole array is null after a failed SetRange.
		/// </summary>
		public object[] Ranges
		{
			get
			{
				return m_Ranges;
			}
		}
		
		public object ScalingFactor
		{
			get
			{
				return _ScalingFactor;
			}
			set
			{
				_ScalingFactor = value;
				// Reapplies the current bounds, which reconverts them and refires the range chain.
				// SetRange does not read the factor, so the bounds themselves are not scaled.
				SetRange (m_Ranges [0], m_Ranges [1]);
			}
		}
			
		/// <summary>
		/// Pushes the current value to the GUI chain only; the object, value and status chains are
		/// not raised.
		/// </summary>
		public void UpdateGUI()
		{
			if (m_ValueGUIDelegates != null)
			{
				switch (m_DataType)
				{
					case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE: m_ValueGUIDelegates(m_Byte); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD: m_ValueGUIDelegates(m_UShort); break;				
					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16: m_ValueGUIDelegates(m_Short); break;				
					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT: m_ValueGUIDelegates(m_Int); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT: m_ValueGUIDelegates(m_Float); break;
					case ZenbeFen.BaseDefinitions.DATATYPES.D_STRING: m_ValueGUIDelegates(m_String); break;
				}
			}
		}

		public void WriteBinaryData(byte[] ByteArray, bool bSetAvailable)
		{
			// The typed setters used below clear Available, so assigning it afterwards is what
			// lets the caller mark the freshly written value as available.
			WriteBinaryData(ByteArray);
			Available = bSetAvailable;
		}
		public void WriteBinaryData(byte[] ByteArray)
		{
			// The array length must match the type exactly: 1 byte for byte, 4 for int and float,
			// 2 for ushort and short. BitConverter reads the bytes in the machine's byte order.
			// Writes go through the typed setters, so subscribers fire and Available is cleared.
			switch (m_DataType)
			{
				case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE:
					if (ByteArray.Length == 1)
					{
						this.Byte = ByteArray[0];
					}
					else throw new Exception("Expected 1 byte for Byte value");
					break;
				case ZenbeFen.BaseDefinitions.DATATYPES.D_INT:
					if (ByteArray.Length == 4)
					{
						this.Int = BitConverter.ToInt32(ByteArray, 0);
					}
					else throw new Exception("Expected 4 bytes for Int value");
					break;
				case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD:
					if (ByteArray.Length == 2)
					{
						this.UShort = BitConverter.ToUInt16(ByteArray, 0);
					}
					else throw new Exception("Expected 2 bytes for UShort value");
					break;
				case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16:
					if (ByteArray.Length == 2)
					{
						this.Short = BitConverter.ToInt16(ByteArray, 0);
					}
					else throw new Exception("Expected 2 bytes for Short value");
					break;
				case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT:
					if (ByteArray.Length == 4)
					{
						this.Float = BitConverter.ToSingle(ByteArray, 0);
					}
					else throw new Exception("Expected 4 bytes for Float value");
					break;
				case ZenbeFen.BaseDefinitions.DATATYPES.D_STRING:
					// Each byte becomes the char with the same code (0 to 255). The string is then
					// padded or cut to PaddingSize when padding is active.
					char [] chars = new char [ByteArray.Length];
					for (int i = 0; i < ByteArray.Length; i++)
					{
						chars [i] = Convert.ToChar (ByteArray[i]);
					}
					// The String setter pads once more, which leaves an already padded string
					// unchanged.
					this.String = PadString (new string (chars));
					break;
			}
		}

		public byte[] ReadBinaryData()
		{
			byte [] bRet = null;
			// Produces the same layouts that WriteBinaryData accepts, so a numeric value survives
			// a round trip unchanged.
			switch (m_DataType)
			{
				case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE:
					bRet = new byte [1];
					bRet[0] = m_Byte;
					break;
				case ZenbeFen.BaseDefinitions.DATATYPES.D_INT:
					bRet = BitConverter.GetBytes(m_Int);
					break;
				case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD:
					bRet = BitConverter.GetBytes(m_UShort);
					break;
				case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16:
					bRet = BitConverter.GetBytes(m_Short);
					break;
				case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT:
					bRet = BitConverter.GetBytes(m_Float);
					break;
				case ZenbeFen.BaseDefinitions.DATATYPES.D_STRING:
					// Each char must be at most 255, or Convert.ToByte throws OverflowException. A
					// null string leaves bRet null and ends in the Conversion failed exception.
					if (m_String != null)
					{
						bRet = new byte [m_String.Length];
						for (int i = 0; i < m_String.Length; i++)
						{
							bRet [i] = Convert.ToByte (m_String[i]);
						}
					}
					break;
			}
			if (bRet == null)
			{
				// Reached for a null string or for a data type outside the switch.
				throw new Exception ("Conversion failed");
			}
			return bRet;
		}

		public bool IsNumeric
		{
			get
			{
				// Returns false for strings and for any type other than the five numeric ones.
				switch (m_DataType)
				{
					case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE:
					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT:
					case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT:
					case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD:
					case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16:
						return true;
					default:
						return false;
				}
			}
		}
		
		public void SetPaddingInformation(int iPaddingSize, char chPaddingChar)
		{
			// Padding applies only to strings. The stored value is reformatted at once without
			// notifying anyone; for example size 5 with '0' turns "ab" into "ab000" and "abcdefg"
			// into "abcde". A size of 0 or less turns padding off but does not restore characters
			// already cut or appended.
			if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_STRING)
			{
				_chPaddingChar = chPaddingChar;
				_iPaddingSize = iPaddingSize;
				m_String = PadString (m_String);
			}
			else
				throw new Exception ("Padding information can only be set for Variables of type string");
		}
		private string PadString (string strValue)
		{
			string strRet = strValue;
			// Null is replaced by an empty string only when padding is active. With padding on, a
			// null therefore becomes a string of PaddingSize pad characters.
			if (m_DataType == ZenbeFen.BaseDefinitions.DATATYPES.D_STRING && PaddingSize > 0)
			{
				if (strRet == null)
				{
					strRet = "";
				}
				if (strRet.Length < PaddingSize)
				{
					strRet = strRet.PadRight (PaddingSize, PaddingChar);
				}
				else if (strRet.Length > PaddingSize)
				{
					strRet = strRet.Substring (0, PaddingSize);
				}
			}
			return strRet;
		}

		/// <summary>
		/// Returns true only when the variable is valid, its handling is READ_WRITE or WRITE, and
		/// newValue passes the enum and range checks for its type. A read-only or invalid variable
		/// rejects every value. Nothing is stored or notified.
		/// </summary>
		public bool ValidateValue(object newValue)
		{
			bool ValidEnum = false;
			bool InRange = false;
			
			if (this.Validity)
			{
				if (this.Handling == HANDLING.READ_WRITE || this.Handling == HANDLING.WRITE)
				{
					switch (this.m_DataType)
					{
						case ZenbeFen.BaseDefinitions.DATATYPES.D_BYTE:
						case ZenbeFen.BaseDefinitions.DATATYPES.D_INT:
						case ZenbeFen.BaseDefinitions.DATATYPES.D_WORD:
						case ZenbeFen.BaseDefinitions.DATATYPES.D_INT16:
							// This conversion sits outside the try blocks, so a value that
							// Convert.ToInt32 cannot handle, such as "abc", throws instead of
							// returning false.
							int iValue = Convert.ToInt32 (newValue);
							// Here, we need some range check now
							try
							{
								// if there are no enumerations specified, accept all valid numbers!
								if (this.ValidEnums != null)
								{
									// Membership test: with ValidEnums {1, 2, 3}, a value of 4
									// leaves ValidEnum false, and the range check below is
									// skipped.
									foreach (int ValidEnum_i in ValidEnums)
									{
										if (ValidEnum_i == iValue)
										{
											ValidEnum = true;
										}
									}
								}
								else
								{
									ValidEnum = true;
								}
							}
							catch
							{
								// A failure here counts as not being a valid enum.
								ValidEnum = false;
							}

							try
							{
								if (ValidEnum) // Only necessary if the value was found in the 
								{			   //  enumerated list
									// With no bounds, any value that passed the enum check is
									// accepted.
									if (this.Ranges != null)
									{
										// Both bounds are inclusive and a null bound is open. For
										// example, Ranges [null, 2] with ValidEnums {1, 2, 3}
										// accepts 2 and rejects 3.
										if (
												(
												((this.Ranges[0] == null) ||
												(iValue >= Convert.ToInt32(this.Ranges[0])))
												) && (
												((this.Ranges[1] == null) ||
												(iValue <= Convert.ToInt32(this.Ranges[1])))
												)
											)
										{
											InRange = true;
										}
									}
									else
									{
										InRange = true;
									}
								}
							}
							catch
							{
								// A bound that cannot be converted to int rejects the value.
								InRange = false;
							}
							break;
						case ZenbeFen.BaseDefinitions.DATATYPES.D_FLOAT:
							// Float variables skip the enum list check entirely.
							ValidEnum = true;
							if (this.Ranges != null)
							{
								// Converted only when bounds exist; a non-numeric newValue then
								// throws instead of returning false.
								float fValue = Convert.ToSingle(newValue);
								
								if (
										(((this.Ranges[0] == null) ||
										(fValue >= Convert.ToSingle(this.Ranges[0])))
										) && (
										((this.Ranges[1] == null) ||
										(fValue <= Convert.ToSingle(this.Ranges[1])))
										)
									)
								{
									InRange = true;
								} // else
							} // if
							else
							{
								InRange = true;
							}// else
							break;
						
						case ZenbeFen.BaseDefinitions.DATATYPES.D_STRING:
							ValidEnum = true;
							if (this.Ranges != null)
							{
								// The cast only happens when bounds exist, and a non-string
								// newValue then throws InvalidCastException. The bounds limit the
								// length, so Ranges [2, 5] accepts "abc" and rejects "a".
								string strValue = (string)newValue;
								if (
										(
										((this.Ranges[0] == null) ||
										(strValue.Length >= Convert.ToInt16(this.Ranges[0])))
										) && (
										((this.Ranges[1] == null) ||
										(strValue.Length <= Convert.ToInt16(this.Ranges[1])))
										)
									)
								{
									InRange = true;
								}
							}
							else
							{
								InRange = true;
							}
							break;
					} // switch
				} // if
			} // If
			// InRange is set only where ValidEnum is already true, so this returns true exactly
			// when both checks passed.
			if (InRange)
			{
				return ValidEnum;
			}
			return false;
		}

	}
}
