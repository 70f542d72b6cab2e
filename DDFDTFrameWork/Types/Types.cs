// The device-driver object model shared by the device driver and the DTM side (DTM base classes, SDK manager, DDFDTFrameWorkMain):
// attribute value interfaces, flags, kinds and callbacks. Compiled into the DTM assembly only, so
// both sides see one copy. Names that the code spells in several ways are aliases of one value.
// Attribute slot numbers equal the slots of CTLOvariable/CTLOmenu/CTLOmethod (0 label, 1 help,
// 2 handling / menu items / method execution, 3 validity, 4 range, 5 unit or style, 6 type, 7 value, 8 enums).
using System;

namespace Types
{
	/// <summary>
	/// Hands an observer the new attribute value with its attribute flags, parameter flags,
	/// attribute slot number and data set. attributeId is an int while the slot enums are
	/// short-based, so an enum value needs an explicit cast to be passed.
	/// </summary>
	public delegate void tObserverCallBack(IAttributeValueBase value, tAttributeFlags attrFlags, tParamFlags paramFlags, int attributeId, eOnOfflineIdx onOffline);
	/// <summary>
	/// Same data as the observer callback but without attribute flags.
	/// </summary>
	public delegate void tSetValueCallBack(IAttributeValueBase value, tParamFlags paramFlags, int attributeId, eOnOfflineIdx onOffline);
	/// <summary>
	/// Reports the progress of a method run; the value 0 means completed.
	/// </summary>
	public delegate void tMethodExecCallBack(eMethodExecStatus status);
	public delegate void tChangeScopeCallback(eChangeScopeStatus status);

	/// <summary>Data set an attribute lives in: 0 the offline (plant) set, 1 the online (device) set.</summary>
	// lowercase online/offline stand the other way round: the CommonLibrary code handles its default set (0) as `online` and counts active device reads/writes in `offline` (1)
	public enum eOnOfflineIdx
	{
		/// <summary>
		/// Every name in this line and the next shares 0, so a comparison with any of them matches
		/// the same set; because several names share a value, ToString on it may give any one of
		/// them and must not be used to tell them apart.
		/// </summary>
		eOffline = 0, OFFLINE = 0, Offline = 0, OffLine = 0, variableOffline = 0, online = 0,
		IDX_OFFLINE = 0, offlineId = 0, offlineIdx = 0, PARAM_CACHE_IDX = 0, BOT_ALWAYS = 0,
		/// <summary>
		/// Every name here and on the next line shares 1.
		/// </summary>
		eOnline = 1, ONLINE = 1, Online = 1, OnLine = 1, ON = 1, variableOnline = 1, enOnlineIdx = 1, offline = 1,
		IDX_ONLINE = 1, onlineId = 1, onlineIdx = 1, PARAM_SWVALUE_IDX = 1
	}

	/// <summary>
	/// Based on long, so bits above bit 31 (up to 0x4000000000000) fit. Several names share a bit,
	/// so setting or testing one of them sets or tests its aliases too.
	/// </summary>
	[Flags]
	public enum tParamFlags : long
	{
		/// <summary>
		/// Dirty, PARAM_FLAG_DIRTY, InMenu and Offline are one bit, 0x1; clearing Offline also
		/// clears Dirty.
		/// </summary>
		Dirty = 0x1, PARAM_FLAG_DIRTY = Dirty, InMenu = Dirty, Offline = Dirty,
		Changed = 0x2, PARAM_FLAG_WRITE_DONE = Changed, OutMenu = Changed, FaultSensor = Changed,
		UpdateNeed = 0x4, PARAM_FLAG_WRITE_ACTIVE = UpdateNeed, OutMenuUpdate = UpdateNeed, TOutOfRange = UpdateNeed,
		Reading = 0x8,
		Writing = 0x10,
		Dynamic = 0x20,
		Hiding = 0x40,
		EditDisplay = 0x80, EDIT_DISPLAY = EditDisplay,
		OnlineOnly = 0x400,
		LinkedOffline = 0x800, PARAM_FLAG_VAR_READ_ACTIVE = LinkedOffline, InMenuUpdate = LinkedOffline, UncertainBadData = LinkedOffline,
		Irrelevant = 0x2000,
		PARAM_FLAG_VALIDATION = 0x8000, pfCommunicationError = PARAM_FLAG_VALIDATION, FLAGS_BAD = PARAM_FLAG_VALIDATION, setInvalid = PARAM_FLAG_VALIDATION,
		SingleStorage = 0x10000,
		UnsynchronizedStorages = 0x40000,
		PARAM_FLAG_DYNAMIC = 0x80000, ForceFire = PARAM_FLAG_DYNAMIC, VisualAlarm = PARAM_FLAG_DYNAMIC,
		PARAM_FLAG_EDIT_ACTIVE = 0x200000, Error = PARAM_FLAG_EDIT_ACTIVE, Highlite = PARAM_FLAG_EDIT_ACTIVE,
		eParamFlagToBeWritten = PARAM_FLAG_EDIT_ACTIVE, FLAGS_EDITED = PARAM_FLAG_EDIT_ACTIVE,
		PARAM_FLAG_EDIT_COMMITED = 0x400000, Writeable = PARAM_FLAG_EDIT_COMMITED, Highlite2 = PARAM_FLAG_EDIT_COMMITED, FLAGS_MODIFIED = PARAM_FLAG_EDIT_COMMITED,
		PARAM_FLAG_REQUEST = 0x800000, Updating = PARAM_FLAG_REQUEST,
		PARAM_FLAG_VAR_READ_DONE = 0x1000000, Static = PARAM_FLAG_VAR_READ_DONE, FLAGS_DEVICE = PARAM_FLAG_VAR_READ_DONE,
		PARAM_FLAG_TEMPORARY = 0x2000000, READONLY_VARIABLE = PARAM_FLAG_TEMPORARY, eParamFlagReadOnly = PARAM_FLAG_TEMPORARY,
		PARAM_FLAG_LOCAL = 0x4000000, FLAGS_LOCAL = PARAM_FLAG_LOCAL,
		PARAM_FLAG_NON_PERSISTENT = 0x8000000, pfTransferToSensor = PARAM_FLAG_NON_PERSISTENT,
		PARAM_FLAG_SYNCHRONIZED = 0x10000000, valueChanged = PARAM_FLAG_SYNCHRONIZED,
		PARAM_FLAG_UPLOAD = 0x20000000, FLAGS_UPLOADED = PARAM_FLAG_UPLOAD,
		PARAM_FLAG_VAR_WRITE_ACTIVE = 0x40000000,
		/// <summary>
		/// In a long enum 0x80000000 is the positive value 2147483648 (bit 31), not a negative
		/// number.
		/// </summary>
		UPDATE_UNKNOWN = 0x80000000,
		/// <summary>
		/// Bit 32 and every flag above it do not fit an int; code that holds these flags must keep
		/// the full 64-bit value.
		/// </summary>
		VARIABLE_INVALID = 0x100000000,
		SDK_enPF_IsValid = 0x200000000, SDK_enPF_IsVisible = 0x400000000, SDK_enPF_ProcessVarRevalidated = 0x800000000,
		SDK_enPF_SendOK = 0x1000000000, SDK_enPF_SetRedundantValue = 0x2000000000,
		enFuzzyFlag = 0x4000000000, enMergedFlag = 0x8000000000, pafDependency1 = 0x10000000000, pafValidityDependent = 0x20000000000,
		FLAGS_VALID = 0x40000000000, FLAGS_ONLINE = 0x80000000000, FLAGS_ADJUSTED = 0x100000000000, FLAGS_EXRATIO = 0x200000000000,
		FLAGS_SIMULATING = 0x400000000000, FLAGS_INTENTIONAL = 0x800000000000, FLAGS_OUTOFRANGE = 0x1000000000000, FLAGS_MULTIUSE = 0x2000000000000,
		/// <summary>
		/// These four bits fill gaps among the lower flags and share no bit with any other name in
		/// this enum.
		/// </summary>
		PARAM_NOT_EVAL = 0x100, PARAM_IND_HANDLING_OFF = 0x200, PARAM_REFLECT_DEVICE = 0x1000, PARAM_REFLECT_EXTERNAL = 0x4000,
		pfWriteProtected = 0x4000000000000,
		/// <summary>
		/// Equals 0x100008000, so (flags &amp; pfValueMask) != 0 is true when either the validation
		/// bit (with aliases such as pfCommunicationError) or VARIABLE_INVALID is set.
		/// </summary>
		pfValueMask = PARAM_FLAG_VALIDATION | VARIABLE_INVALID
	}

	/// <summary>
	/// Based on int; bit 0x1 alone carries seven names.
	/// </summary>
	[Flags]
	public enum tAttributeFlags
	{
		/// <summary>
		/// All seven names on this line and the next are bit 0x1; a test for any one of them is a
		/// test for all.
		/// </summary>
		AttributeChanged = 0x1, ATTR_FLAG_READ_ERROR = AttributeChanged, AttrFlagsCalculate = AttributeChanged, Dirty = AttributeChanged,
		enAttrSimul = AttributeChanged, UPDATED_NOW = AttributeChanged, ATTRIBUTE_EX_NOT_EVAL = AttributeChanged,
		AttributeValid = 0x2, afFlag_Value = AttributeValid,
		Constant = 0x4, enAttrStatic = Constant,
		ObserverListExists = 0x8,
		DefaultViewVar = 0x10,
		DefaultViewOther = 0x20,
		/// <summary>
		/// Three names, one bit 0x40.
		/// </summary>
		ATTR_FLAG_CROSS_REFERENCE = 0x40, Auxiliary = ATTR_FLAG_CROSS_REFERENCE, AttributeLocalCopy = ATTR_FLAG_CROSS_REFERENCE,
		affInactive = 0x80,
		affNoUpdate = 0x100,
		VAR_NotImplemented = 0x200
	}

	/// <summary>
	/// Object kinds numbered 0 to 17; kinds 1 to 3 carry many names each, and enTLOMeasDevData is
	/// 1, so it compares equal to variable.
	/// </summary>
	public enum eTLOKind
	{
		eUnknown = 0, TLO_INVALID = 0,
		variable = 1, enTLO = 1, eEDDLVar = 1, tlkVariable = 1, TLO_VARIABLE = 1, TLO_VAR = 1, enTLOMeasDevData = 1,
		menu = 2, TLOK_Menu = 2, TLO_MENU = 2, eTLOKindMenu = 2,
		method = 3, TLO_METHOD = 3, TLO_METH = 3,
		eEDDLVarList = 4, BlockID = 5, TLO_ARRAY = 6, TLO_RECORD = 7, TLO_EDIT_DISPLAY = 8, TLO_REFERENCE_ARRAY = 9, TLO_COLLECTION = 10,
		enTLODiscreteVariable = 11, enTLOInformationModule = 12, enTLOInputCompoundStatus = 13, enTLOInputTransMsg = 14,
		enTLOInputTransmissionState = 15, enTLOOutput = 16, enTLOOutputCompoundStatus = 17
	}

	/// <summary>
	/// The short enums from here to eAttrIDOSP each name a few slots of the same numbering, so
	/// their values convert into one another by casting, e.g.
	/// (tAttributeIds)(short)eAttrType.EnumItems gives enAttrVarEnumList, 8.
	/// </summary>
	public enum tAttributeIds : short
	{
		enAttrVarLabel = 0, enAttrVarHelp = 1, enAttrVarHandling = 2, enAttrVarValidity = 3, enAttrVarRange = 4,
		enAttrVarUnit = 5, enAttrVarType = 6, enAttrVarValue = 7, enAttrVarEnumList = 8
	}
	public enum tAttributeId : short { ID_VAR_VALUE = 7 }
	public enum eAttrType : short { ParamValueOffline = 7, EnumItems = 8 }
	public enum eParamAttributeIdx : short { ParamValueSimulation = 7 }
	public enum tTagId : short { TAG_VAR_TYPERANGEID = 4 }
	public enum enumTLOAttributeType : short
	{
		/// <summary>
		/// enHandling and enItemArray are both 2, the same slot under two names.
		/// </summary>
		enLabel = 0, enHelp = 1, enHandling = 2, enItemArray = 2, enValidityItem = 3, enRange = 4, enUnits = 5, enType = 6, enValueItem = 7, enEnums = 8
	}
	public enum eElementType : short { etMenuItems = 2, etVisibility = 3, etUnit = 5, etValue = 7, etValueList = 8 }
	public enum attrDefs : short { MethodExec = 2, ValueAttr = 7 }
	public enum eParamType : short { attrValue = 7 }
	public enum eVarAttributeTypes : short { eValue = 7 }
	public enum DataTypeDependentModuleVariableAttributes : short { enInput = 7 }
	public enum DataTypeIndependentModuleVariableAttributes : short { enDescSymbolicName = 0, enDescUnit = 5 }
	public enum eTLOTags : short { eTLOTag_DisplayItems = 2 }
	/// <summary>
	/// Label and help are slots 0 and 1 for all three kinds; MENU_ITEMS takes slot 2.
	/// </summary>
	public enum eAttrIDOSP : short { VAR_LABEL = 0, VAR_HELP = 1, VAR_ENUM = 8, MENU_LABEL = 0, MENU_HELP = 1, MENU_ITEMS = 2, METH_LABEL = 0, METH_HELP = 1 }
	/// <summary>Attribute slots of the process-automation object kinds; a measured value (enTLOMeasDevData) is a variable.</summary>
	public enum enAttribute : short
	{
		MDDTLO_iAttributeIdDescr = 0, MDDTLO_sHelpRef = 1, MDDTLO_sEditDisplay = 2, MDDTLO_tagQuality = 3, MDDTLO_eType = 6, MDDTLO_tagValue = 7,
		MDDTLO_pSElectionData = 8, MDDTLO_sEditFormat = 9, MDDTLO_sFormat = 10,
		DiscreteVariableTLO_sLabelRef = 0, DiscreteVariableTLO_sHelpRef = 1, DiscreteVariableTLO_tagQuality = 3,
		InformationModuleTLO_sLabelRef = 0, InformationModuleTLO_sHelpRef = 1, InputCompoundStatusTLO_sLabelRef = 0, OutputCompoundStatusTLO_sLabelRef = 0,
		OutputTLO_sLabelRef = 0, OutputTLO_iAttributeIdDescr = 0, OutputTLO_tagQuality = 3, OutputTLO_eType = 6, OutputTLO_value = 7,
		TrManTLO_sQualityLabel = 0, TrManTLO_enState = 7
	}

	/// <summary>
	/// READ_WRITE is Read | Write; Write and eUserHandling are one bit, so (h &amp;
	/// eHandling.Write) != 0 is true for eUserHandling and READ_WRITE too, while eServiceHandling
	/// (4) is a separate bit.
	/// </summary>
	[Flags]
	public enum eHandling
	{
		None = 0,
		Read = 1, READ = 1, RD = 1, ReadOnline = 1,
		Write = 2, WR = 2, eUserHandling = 2,
		READ_WRITE = 3,
		eServiceHandling = 4
	}

	[Flags]
	public enum tListItemFlags
	{
		/// <summary>
		/// Six names share bit 0x1.
		/// </summary>
		ilfValid = 0x1, enItemVar = ilfValid, LIF_Valid = ilfValid, eListFlagActive = ilfValid, DisplayAlways = ilfValid, LIF_USED = ilfValid,
		ilfReadOnly = 0x2,
		/// <summary>
		/// Equals 0x3, so HasFlag(Flag_Constant) is true only when both the valid and the read-only
		/// bits are set.
		/// </summary>
		Flag_Constant = ilfValid | ilfReadOnly,
		ilfInvisible = 0x4,
		enItemVisible = 0x8,
		ilfDisabled = 0x10
	}

	/// <summary>
	/// Not a flags enum; eTPSignedInteger and enPTInteger are both 0.
	/// </summary>
	public enum tParamType
	{
		eTPSignedInteger = 0, enPTInteger = 0, eTPUnsignedInteger = 1, eTPFloat = 2, eTPString = 3,
		eTPEnumeration = 4, eTPBitEnumeration = 5, eTPDate = 6, eTPTime = 7
	}

	/// <summary>
	/// ReadWrite and eMenuItemSelection are 0, the empty set: HasFlag on them is true for every
	/// value, so read-write shows as the ReadOnly bit being clear.
	/// </summary>
	[Flags]
	public enum eMenuItemQualifier { ReadWrite = 0, eMenuItemSelection = 0, ReadOnly = 1, eQualExpert = 2, eQualService = 4, eQualInvalid = 8 }
	/// <summary>
	/// 0 means success under both names; 1 means failure.
	/// </summary>
	public enum eChangeScopeStatus { NoError = 0, scopeChanged = 0, failed = 1 }
	/// <summary>
	/// Completed/executed share 0 and Failed/failed share 2.
	/// </summary>
	public enum eMethodExecStatus { Completed = 0, executed = 0, InProcess = 1, Failed = 2, failed = 2, aborted = 3 }
	public enum eResponseCode : byte { RESP_NO_ERROR = 0 }

	// ---- attribute values ----------------------------------------------------------------------
	public interface IAttributeValueBase { }
	public interface IMenuItem { }

	/// <summary>
	/// A single value can be read boxed as a ValueType or as text.
	/// </summary>
	public interface IAttrValueSingleValueBase : IAttributeValueBase
	{
		ValueType GetValueAnyType();
		string GetValueString();
	}

	/// <summary>
	/// A list value is read item by item with a ushort index; an item's flags depend on the device
	/// driver and data set passed in, so they can differ between offline and online.
	/// </summary>
	public interface IAttrValueListValueBase : IAttributeValueBase
	{
		ushort GetItemCount();
		tListItemFlags GetItem_Flags(ushort itemNo, DeviceDriverAccess.IDeviceDriver me, eOnOfflineIdx status);
	}

	public interface IAttrValueUnsignedInteger1 : IAttrValueSingleValueBase { byte GetValue(); }
	public interface IAttrValueUnsignedInteger2 : IAttrValueSingleValueBase { ushort GetValue(); }
	/// <summary>
	/// The 3-byte and 4-byte unsigned forms both return uint; the signed forms of the same widths
	/// both return int.
	/// </summary>
	public interface IAttrValueUnsignedInteger3 : IAttrValueSingleValueBase { uint GetValue(); }
	public interface IAttrValueUnsignedInteger4 : IAttrValueSingleValueBase { uint GetValue(); }
	public interface IAttrValueSignedInteger1 : IAttrValueSingleValueBase { sbyte GetValue(); }
	public interface IAttrValueSignedInteger2 : IAttrValueSingleValueBase { short GetValue(); }
	public interface IAttrValueSignedInteger3 : IAttrValueSingleValueBase { int GetValue(); }
	public interface IAttrValueSignedInteger4 : IAttrValueSingleValueBase { int GetValue(); }
	public interface IAttrValueReal4 : IAttrValueSingleValueBase { float GetValue(); }
	public interface IAttrValueReal8 : IAttrValueSingleValueBase { double GetValue(); }
	/// <summary>
	/// The Enum, BitEnum and Index interfaces add no members: they differ only by type, and the
	/// number is read through the unsigned interface of the same width.
	/// </summary>
	public interface IAttrValueEnum1 : IAttrValueUnsignedInteger1 { }
	public interface IAttrValueEnum2 : IAttrValueUnsignedInteger2 { }
	public interface IAttrValueEnum3 : IAttrValueUnsignedInteger3 { }
	public interface IAttrValueEnum4 : IAttrValueUnsignedInteger4 { }
	public interface IAttrValueBitEnum1 : IAttrValueUnsignedInteger1 { }
	public interface IAttrValueBitEnum2 : IAttrValueUnsignedInteger2 { }
	public interface IAttrValueBitEnum3 : IAttrValueUnsignedInteger3 { }
	public interface IAttrValueBitEnum4 : IAttrValueUnsignedInteger4 { }
	public interface IAttrValueIndex1 : IAttrValueUnsignedInteger1 { }
	public interface IAttrValueIndex2 : IAttrValueUnsignedInteger2 { }
	public interface IAttrValueIndex3 : IAttrValueUnsignedInteger3 { }
	public interface IAttrValueIndex4 : IAttrValueUnsignedInteger4 { }
	public interface IAttrValueBoolean : IAttrValueSingleValueBase { bool GetValue(); }
	public interface IAttrValueStringId : IAttrValueSingleValueBase { string GetValue(); }
	public interface IAttrValueHandling : IAttrValueSingleValueBase { eHandling GetValue(); }

	/// <summary>
	/// A string value comes as raw bytes, with its length available separately from the array.
	/// </summary>
	public interface IParamValueString : IAttrValueSingleValueBase
	{
		byte[] GetValue();
		int GetLength();
	}
	public interface IParamValueStringAscii : IParamValueString { }
	public interface IParamValueStringPackedAscii : IParamValueString { }
	public interface IParamValueStringPassword : IParamValueString { }
	public interface IParamValueStringOctet : IParamValueString { }
	public interface IParamValueStringBit : IParamValueString { }
	public interface IParamValueStringEUC : IParamValueString { }
	public interface IParamValueStringVisible : IParamValueString { }

	public interface IParamValueDate : IAttrValueSingleValueBase
	{
		DateTime GetDateValue();
		/// <summary>
		/// yearsSince1900 is a byte, so the year range is 1900 to 2155.
		/// </summary>
		void SetValueParts(byte dayOfMonth, byte month, byte yearsSince1900);
		void GetValueParts(out byte dayOfMonth, out byte month, out byte yearsSince1900);
	}
	public interface IParamValueTimeValue : IAttrValueSingleValueBase
	{
		TimeSpan GetTimeSpanValue();
		void SetValueParts(long numberOfMillisecondsDiv32);
		void GetValueParts(out long numberOfMillisecondsDiv32);
	}
	public interface IParamValueDateTime : IAttrValueSingleValueBase { }
	public interface IParamValueTime : IAttrValueSingleValueBase { }
	public interface IParamValueDuration : IAttrValueSingleValueBase { }

	/// <summary>
	/// Counts of enumerators and ranges are short, the byte size is int.
	/// </summary>
	public interface IAttrVariableType : IAttrValueSingleValueBase
	{
		short GetEnumerators();
		tParamType GetBaseType();
		int GetByteSize();
		short GetRanges();
		/// <summary>The value interface of the variable (hides object.GetType).</summary>
		new Type GetType();
	}

	/// <summary>
	/// Each range item gives the attribute ids of its minimum and maximum, not the limit values
	/// themselves.
	/// </summary>
	public interface IAttrValueRange : IAttrValueListValueBase
	{
		int GetMinimumAttributeId(ushort itemNo);
		int GetMaximumAttributeId(ushort itemNo);
	}

	public interface IAttrValueEnumList : IAttrValueListValueBase
	{
		/// <summary>
		/// Enumerator values are ulong, so a 64-bit enumeration fits; label and help come as int
		/// ids.
		/// </summary>
		ulong GetItem_Value(ushort itemNo);
		int GetItem_Label(ushort itemNo);
		int GetItem_Help(ushort itemNo);
	}

	public interface IAttrValueReferenceList : IAttrValueListValueBase
	{
		/// <summary>
		/// Each item refers to another object by its short TLO id, name and kind, with the rest of
		/// its attributes as int ids.
		/// </summary>
		short GetItemAttribute_TLOId(ushort itemNo);
		string GetItemAttribute_Name(ushort itemNo);
		eTLOKind GetItemAttribute_Kind(ushort itemNo);
		int GetItemAttribute_Type(ushort itemNo);
		int GetItemAttribute_Label(ushort itemNo);
		int GetItemAttribute_Help(ushort itemNo);
		int GetItemAttribute_Value(ushort itemNo);
		int GetItemAttribute_Unit(ushort itemNo);
	}

	public interface IAttrValueMenuItems : IAttrValueReferenceList
	{
		/// <summary>
		/// Menu items add a qualifier per item on top of the reference list.
		/// </summary>
		eMenuItemQualifier GetItemAttribute_Qualifier(ushort itemNo);
	}
}
