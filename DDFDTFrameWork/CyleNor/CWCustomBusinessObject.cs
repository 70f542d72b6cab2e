/*
 * Holds a device's parameters in two keyed sets, one online and one offline, and routes value,
 * GUI, visibility, persistence, XML import/export and documentation calls to them by set and
 * integer id. A subclass installs the two sets once through SetDataSet, and InitializeDataSet then
 * adds two internal entries at ids -1 and -3, which LockDataset, UnlockDataset and SetUserLevel
 * later read and write. AddObjectInternal registers each object in both sets under one id and
 * attaches change listeners only to the offline entry; these listeners call
 * SetTransientValidModified on the module. Persistence keys combine a fixed prefix, the set index
 * and the variable name, and XML export and import work on the offline set only.
 */
using System;
using System.Collections;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using Microsoft.Win32;
using DynamicArray;
using System.Xml;
using ZenbeFen;

namespace CyleNor
{
	#region CWCustomBusinessObject 
	/// <summary>
	/// Abstract base; a subclass must call SetDataSet before any lookup, because most accessors use
	/// the result of DataSet without checking it for null.
	/// </summary>
	public abstract class CWCustomBusinessObject : CWBaseBusinessObject
	{
		/// <summary>
		/// Start of every persistence key: with index 0 for online and 1 for offline, a variable
		/// named Speed in the offline set is stored as _MAIN_1_Speed, and a FULL entry also gets
		/// _MAIN_1_Speed_VALIDITY, _MAIN_1_Speed_HANDLING and _MAIN_1_Speed_UNIT.
		/// </summary>
		private const string CMAINPERSISTPREFIX = "_MAIN_";
		
		/// <summary>
		/// Two slots indexed by casting DATASET to int, holding the online and offline sets; each
		/// stays null until SetDataSet fills it and can be filled only once.
		/// </summary>
		private CWBaseDataSet[] m_DataSet;

		private ICWBinaryDataAccessMgr _BinaryDataAccessManager = null;
		public ICWBinaryDataAccessMgr BinaryDataAccessManager
		{
			get
			{
				// Created on first read and kept, so every later read returns the same manager
				// instance.
				if (_BinaryDataAccessManager == null)
				{
					_BinaryDataAccessManager = new CWBinaryAccessMgr();
				}

				return _BinaryDataAccessManager;
			}
		} 

		public CWCustomBusinessObject()
		{
			m_DataSet = new CWBaseDataSet[2];
		}     

		/// <summary>
		/// Detaches the listeners that AddObjectInternal attached, using the same MakePersistent
		/// test: the value listener alone for CSR, all four for FULL, none for other modes.
		/// Removing with a fresh delegate works because delegates compare equal when they wrap the
		/// same method on the same instance.
		/// </summary>
		protected override void OnRelease()
		{
			foreach (CWBaseDataSet ds in m_DataSet)
			{
				if (ds != null)
				{
					foreach (DictionaryEntry o in ds.DataHashTable)
					{
						CWGenericDataType data = (CWGenericDataType) o.Value;
						if (data.MakePersistent == ZenbeFen.BaseDefinitions.PERSISTENT.CSR)
						{
							data.RemoveValueDelegate( new ValueChanged(OnDatasetChanged) );
						}
						else
						{
							if (data.MakePersistent == ZenbeFen.BaseDefinitions.PERSISTENT.FULL)
							{
								data.RemoveValueDelegate( new ValueChanged(OnDatasetChanged) );
								data.RemoveUnitDelegate( new UnitChanged(OnDatasetUnitChanged) );
								data.RemoveHandlingDelegate( new HandlingChanged(OnDatasetHandlingChanged) );
								data.RemoveValidityDelegate( new ValidityChanged(OnDatasetValidityChanged) );
							}
						}
					}
				}
			}
		}
		
		public CWBaseDataSet DataSet(ZenbeFen.BaseDefinitions.DATASET enDataSet)
		{
				// Returns null for a set that was never installed; the callers below that index
				// the result directly need the set to exist.
				return m_DataSet[(int)enDataSet];
		}
		/// <summary>
		/// delegate returned by all device parameters, returning the value that was set
		/// </summary>
		/// <param name="newValue">the new value</param>
		internal void OnDatasetChanged (object newValue)
		{
			// These four handlers are attached only to offline entries by AddObjectInternal; each
			// ignores the new value and only marks the module parameter state through
			// SetTransientValidModified.
			DTMModule.Parameter.SetTransientValidModified();
		}
		/// <summary>
		/// delegate returned by all device parameters, returning the unit that was set
		/// </summary>
		/// <param name="newValue">the new unit</param>
		internal void OnDatasetUnitChanged (string newValue)
		{
			DTMModule.Parameter.SetTransientValidModified();
		}
		/// <summary>
		/// delegate returned by all device parameters, returning the handling that was set
		/// </summary>
		/// <param name="newValue">the new handling</param>
		internal void OnDatasetHandlingChanged (ZenbeFen.BaseDefinitions.HANDLING newValue)
		{
			DTMModule.Parameter.SetTransientValidModified();
		}
		/// <summary>
		/// delegate returned by all device parameters, returning the validity that was set
		/// </summary>
		/// <param name="newValue">the new validity</param>
		internal void OnDatasetValidityChanged (bool newValue)
		{
			DTMModule.Parameter.SetTransientValidModified();
		}
		#region IParameterService
		/// <summary>
		/// Returns the entry object itself rather than its Value, or null when the id is not in the
		/// chosen set.
		/// </summary>
		public override object GetValue(ZenbeFen.BaseDefinitions.DATASET enDataSet, int ObjectId)
		{
			if(DataSet(enDataSet).Contains(ObjectId))
			{
				return DataSet(enDataSet)[ObjectId];
			}
			return null;
		}
		/// <summary>
		/// Assigns InitValue, whereas WriteValue below assigns Value; both return false and change
		/// nothing when the id is absent.
		/// </summary>
		public override bool SetValue(ZenbeFen.BaseDefinitions.DATASET enDataSet, int ObjectId, object Value)
		{
			bool ret = false;
			if(DataSet(enDataSet).Contains(ObjectId))
			{
				DataSet(enDataSet)[ObjectId].InitValue = Value;
				ret = true;
			}
			return ret;
		}
		public override bool WriteValue(ZenbeFen.BaseDefinitions.DATASET enDataSet, int ObjectId, object Value)
		{
			bool ret = false;
			if(DataSet(enDataSet).Contains(ObjectId))
			{
				DataSet(enDataSet)[ObjectId].Value = Value;
				ret = true;
			}
			return ret;
		}

		/// <summary>
		/// No observation state is kept; start and stop requests are accepted and ignored.
		/// </summary>
		public override void StartObserveValue(ZenbeFen.BaseDefinitions.DATASET enDataSet, int ObjectId)
		{
		}
		
		public override void StopObserveValue(ZenbeFen.BaseDefinitions.DATASET enDataSet, int ObjectId)
		{
		}

		#endregion IParameterService
		#region IGUI_Manipulation interface
		/// <summary>
		/// Converts a displayed value to its stored form before validation; Value is passed by ref,
		/// so the caller sees the converted value even when validation fails. With a scaling factor
		/// the number is divided by it and converted to the entry's type: 25 with factor 0.1
		/// becomes 250 for a BYTE, while 30 gives 300, which Convert.ToByte rejects with an
		/// OverflowException. Integer conversions round the float result. The id must exist, since
		/// GetObject returns null for an unknown id and genType is used unchecked.
		/// </summary>
		public override bool PreValidateGUIValue(ZenbeFen.BaseDefinitions.DATASET enDataSet, int ObjectId, ref object Value)
		{
			CWGenericDataType genType = GetObject(enDataSet, ObjectId);
			if (genType.ScalingFactor != null)
			{
				// Types other than the five listed keep their value unchanged even when a factor
				// is set.
				switch (genType.DataType)
				{
					case ZenbeFen.BaseDefinitions.DATATYPES.BYTE:
						Value = System.Convert.ToByte(System.Convert.ToSingle(Value) / System.Convert.ToSingle(genType.ScalingFactor));
						break;
					case ZenbeFen.BaseDefinitions.DATATYPES.UINT16:
						Value = System.Convert.ToUInt16(System.Convert.ToSingle(Value) / System.Convert.ToSingle(genType.ScalingFactor));
						break;
					case ZenbeFen.BaseDefinitions.DATATYPES.INT16:
						Value = System.Convert.ToInt16(System.Convert.ToSingle(Value) / System.Convert.ToSingle(genType.ScalingFactor));
						break;
					case ZenbeFen.BaseDefinitions.DATATYPES.INT32:
						Value = System.Convert.ToInt32(System.Convert.ToSingle(Value) / System.Convert.ToSingle(genType.ScalingFactor));
						break;
					case ZenbeFen.BaseDefinitions.DATATYPES.FLOAT:
						Value = System.Convert.ToSingle(Value) / System.Convert.ToSingle(genType.ScalingFactor);
						break;
				}
			}

			// Only strings shorter than PaddingSize are padded on the right: with size 5 and a
			// space as pad, AB becomes AB followed by three spaces; longer strings pass through
			// untruncated.
			if (genType.DataType == ZenbeFen.BaseDefinitions.DATATYPES.ASCIISTRING && genType.PaddingSize > 0)
			{
				string strValue = System.Convert.ToString(Value);

				if (strValue != null && strValue.Length < genType.PaddingSize )
				{
					Value = strValue.PadRight( genType.PaddingSize, genType.PaddingChar );
				}
			}
				
			return ValidateGUIValue(enDataSet, ObjectId, Value);
		}
		/// <summary>
		/// Delegates to the entry's own ValidateValue, so the id must exist in the set.
		/// </summary>
		public override bool ValidateGUIValue(ZenbeFen.BaseDefinitions.DATASET enDataSet, int ObjectId, object Value)
		{
			return GetObject(enDataSet, ObjectId).ValidateValue(Value);
		}
		/// <summary>
		/// Same effect as WriteValue: assigns Value, or returns false for an unknown id. No
		/// conversion or validation runs here; PreValidateGUIValue is the step that does both.
		/// </summary>
		public override bool WriteGUIValue(ZenbeFen.BaseDefinitions.DATASET enDataSet, int ObjectId, object Value)
		{
			bool ret = false;
			if(DataSet(enDataSet).Contains(ObjectId))
			{
				CWGenericDataType data = DataSet(enDataSet)[ObjectId];
				
				data.Value = Value;
				ret = true;
			}
			return ret;
		}
       
		/// <summary>
		/// The menu hooks perform no action and always report success.
		/// </summary>
		public override bool StartMenu(ZenbeFen.BaseDefinitions.DATASET enDataSet, int ObjectId)
		{
			return true;
		}
       
		public override bool ExitMenu(ZenbeFen.BaseDefinitions.DATASET enDataSet, int ObjectId)
		{
			return true;
		}
       
		public override bool EnterMenuObject(ZenbeFen.BaseDefinitions.DATASET enDataSet, int MenuId, int ValueId)
		{
			return true;
		}
       
		public override bool ExitMenuObject(ZenbeFen.BaseDefinitions.DATASET enDataSet, int MenuId, int ValueId)
		{
			return true;
		}

		/// <summary>
		/// Central lookup used by the GUI, documentation and lock methods; null means the id is
		/// absent from that set.
		/// </summary>
		public override CWGenericDataType GetObject(ZenbeFen.BaseDefinitions.DATASET enDataSet, int ObjectId)
		{
			if(DataSet(enDataSet).Contains(ObjectId))
			{
				return DataSet(enDataSet)[ObjectId];
			}
			return null;
		}

		#endregion IGUI_Manipulation interface

		#region IObjectContainer
		/// <summary>
		/// Public ids must be positive; InitializeDataSet adds its negative ids by calling
		/// AddObjectInternal directly. Zero stays free because the lookups in this class treat 0 as
		/// not found.
		/// </summary>
		public override bool AddObject(int NewId, CWGenericDataType data, ObjectChanged ChangeCallBack)
		{
			bool ret = false;
			if (NewId > 0)
				ret = AddObjectInternal(NewId, data, ChangeCallBack);
			else
				throw new Exception("ID must be greater than 0");
			return ret;
		}
		/// <summary>
		/// Registers one object in both sets under the same id: the online set gets a new
		/// CWGenericDataType built from data, the offline set gets data itself after its SetDataSet
		/// is switched to Offline. Returns true only when both adds succeed, so a missing online or
		/// offline set always yields false.
		/// </summary>
		internal bool AddObjectInternal(int NewId, CWGenericDataType data, ObjectChanged ChangeCallBack)
		{
			bool bOnlineAdded = false;
			bool bOfflineAdded = false;

			// Online
			if (m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Online] != null)
			{
				CWGenericDataType newData = new CWGenericDataType(data);
				newData.SetDataSet = ZenbeFen.BaseDefinitions.DATASET.Online;
				bOnlineAdded = m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Online].AddObject(NewId, newData, ChangeCallBack);
				// Enum items are set on the online entry whether or not its add succeeded.
				newData.SetValidEnums(DTMModule.Resource.GetEnumItems(data.Name));
			}
			if (m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Offline] != null)
			{
				// Offline
				data.SetDataSet = ZenbeFen.BaseDefinitions.DATASET.Offline;
				bOfflineAdded = m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Offline].AddObject(NewId, data, ChangeCallBack);
				if (bOfflineAdded)
				{
					// Listener choice by persistence mode: CSR entries report value changes only,
					// FULL entries also report unit, handling and validity, and other modes get no
					// listener. OnRelease removes them by the same rules.
					if (m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Offline][NewId].MakePersistent == ZenbeFen.BaseDefinitions.PERSISTENT.CSR)
					{
						m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Offline][NewId].AddValueDelegate( new ValueChanged(OnDatasetChanged) );
					}
					else
					{
						if (m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Offline][NewId].MakePersistent == ZenbeFen.BaseDefinitions.PERSISTENT.FULL)
						{
							m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Offline][NewId].AddValueDelegate( new ValueChanged(OnDatasetChanged) );
							m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Offline][NewId].AddUnitDelegate( new UnitChanged(OnDatasetUnitChanged) );
							m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Offline][NewId].AddHandlingDelegate( new HandlingChanged(OnDatasetHandlingChanged) );
							m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Offline][NewId].AddValidityDelegate( new ValidityChanged(OnDatasetValidityChanged) );
						}
					}
					data.SetValidEnums(DTMModule.Resource.GetEnumItems(data.Name));
				}
			}
			return bOnlineAdded && bOfflineAdded;
		}
		
		/// <summary>
		/// Variant with automatic ids: the online set picks the id and the offline set is then
		/// given the same id; without an online set the offline set picks it. Returns 0 when
		/// neither set exists. The same data instance goes to both sets, and unlike
		/// AddObjectInternal no listeners or enum items are attached.
		/// </summary>
		public int AddObject(CWGenericDataType data, ObjectChanged ChangeCallBack)
		{
			int ret = 0;
			if (m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Online] != null)
				ret = m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Online].AddObject(data, ChangeCallBack);
			if (m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Offline] != null)
				if (ret == 0)
					ret = m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Offline].AddObject(data, ChangeCallBack);
				else
					m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Offline].AddObject(ret, data, ChangeCallBack);
			return ret;
		}

		/// <summary>
		/// A null argument leaves its slot untouched, so the two sets may be installed in separate
		/// calls; passing a set for a slot that is already filled throws.
		/// </summary>
		protected void SetDataSet(CWBaseDataSet NewOnlineDataSet, CWBaseDataSet NewOfflineDataSet)
		{
			if (NewOnlineDataSet != null)
			{
				if (m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Online] == null)
					m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Online] = NewOnlineDataSet;
				else
					throw new Exception("Online Dataset already set");
			}
			if (NewOfflineDataSet != null)
			{
				if (m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Offline] == null)
					m_DataSet[(int)ZenbeFen.BaseDefinitions.DATASET.Offline] = NewOfflineDataSet;
				else
					throw new Exception("Offline Dataset already set");
			}
		}

		/// <summary>
		/// Adds the two internal entries at ids -1 and -3 with persistence NONE, so they are never
		/// saved and are skipped by PERSISTENT export. LockDataset, UnlockDataset and SetUserLevel
		/// need these ids in the offline set. The return values are ignored, so a missing set
		/// leaves the entries out without any error.
		/// </summary>
		public override void InitializeDataSet(string DtmDeviceName)
		{
			base.InitializeDataSet(DtmDeviceName);
			AddObjectInternal(-1, new CWGenericDataType(_cstrFDTUserLevel, 0, "", ZenbeFen.BaseDefinitions.PERSISTENT.NONE), null);
			AddObjectInternal(-3, new CWGenericDataType(_cstrDataSetLockState, 0, "", ZenbeFen.BaseDefinitions.PERSISTENT.NONE), null);
		}
		/// <summary>
		/// Looks up in the offline set only; objects added through this class share one id across
		/// both sets, so the id can be used with either set.
		/// </summary>
		public int GetIdByName(string VariableName)
		{
			return GetIdByName(ZenbeFen.BaseDefinitions.DATASET.Offline, VariableName);
		}
		/// <summary>
		/// Returns 0 when the set is missing, the same value the callers treat as not found.
		/// </summary>
		public override int GetIdByName(ZenbeFen.BaseDefinitions.DATASET dataset, string VariableName)
		{
			int ret = 0;
			if (this.DataSet(dataset) != null)
			{
				ret = this.DataSet(dataset).GetIdByName(VariableName);
			}
			return ret;
		}
		/// <summary>
		/// Triggers UpdateGUI on an existing entry; false only means the set or the id is absent.
		/// </summary>
		public override bool ShowObject(ZenbeFen.BaseDefinitions.DATASET dataSet, int VariableId)
		{
			bool ret = false;
			if ( this.DataSet(dataSet) != null && this.DataSet(dataSet).Contains(VariableId) )
			{
				this.DataSet(dataSet)[VariableId].UpdateGUI();
				ret = true;
			}
			return ret;
		}
		/// <summary>
		/// Enabling sets Handling to READ_WRITE, and DisableVariable sets READ_ONLY; both return
		/// false for a missing set or id.
		/// </summary>
		public bool EnableVariable(ZenbeFen.BaseDefinitions.DATASET dataSet, int VariableId)
		{
			bool ret = false;
			if ( this.DataSet(dataSet) != null && this.DataSet(dataSet).Contains(VariableId) )
			{
				this.DataSet(dataSet)[VariableId].Handling = ZenbeFen.BaseDefinitions.HANDLING.READ_WRITE;
				ret = true;
			}
			return ret;
		}
		public bool EnableVariable(ZenbeFen.BaseDefinitions.DATASET dataSet, int VariableId, bool bEnable)
		{
			bool ret = false;
			if (bEnable)
			{
				ret = EnableVariable(dataSet, VariableId);
			}
			else
			{
				ret = DisableVariable(dataSet, VariableId);
			}
			return ret;
		}
		public bool DisableVariable(ZenbeFen.BaseDefinitions.DATASET dataSet, int VariableId)
		{
			bool ret = false;
			if ( this.DataSet(dataSet) != null && this.DataSet(dataSet).Contains(VariableId) )
			{
				this.DataSet(dataSet)[VariableId].Handling = ZenbeFen.BaseDefinitions.HANDLING.READ_ONLY;
				ret = true;
			}
			return ret;
		}

		/// <summary>
		/// The range includes both ends and needs start strictly below end, so equal start and end
		/// change nothing and return false. The result is true if at least one id in the range
		/// existed, so gaps are tolerated: 10 to 12 with only 11 present returns true.
		/// </summary>
		public bool EnableVariableRange(ZenbeFen.BaseDefinitions.DATASET dataSet, int VariableIdStart, int VariableIdEnd)
		{
			bool ret = false;
			if ( this.DataSet(dataSet) != null && VariableIdStart < VariableIdEnd )
			{
				for (int i = VariableIdStart; i <= VariableIdEnd; i++)
				{
					ret |= EnableVariable(dataSet, i);
				}
			}
			return ret;
		}
		/// <summary>
		/// Follows the same inclusive range rules as EnableVariableRange.
		/// </summary>
		public bool DisableVariableRange(ZenbeFen.BaseDefinitions.DATASET dataSet, int VariableIdStart, int VariableIdEnd)
		{
			bool ret = false;
			if ( this.DataSet(dataSet) != null && VariableIdStart < VariableIdEnd )
			{
				for (int i = VariableIdStart; i <= VariableIdEnd; i++)
				{
					ret |= DisableVariable(dataSet, i);
				}
			}
			return ret;
		}
		/// <summary>
		/// Visibility is stored in Validity; CreateDocumentation leaves out entries whose Validity
		/// is false.
		/// </summary>
		public bool ShowVariable(ZenbeFen.BaseDefinitions.DATASET dataSet, int VariableId, bool bShow)
		{
			bool ret = false;
			if (this.DataSet(dataSet) != null && this.DataSet(dataSet).Contains(VariableId))
			{
				this.DataSet(dataSet)[VariableId].Validity = bShow;
				ret = true;
			}
			return ret;
		}
		public bool ShowVariableRange(ZenbeFen.BaseDefinitions.DATASET dataSet, int VariableIdStart, int VariableIdEnd, bool bShow)
		{
			bool ret = false;
			if ( this.DataSet(dataSet) != null && VariableIdStart < VariableIdEnd )
			{
				for (int i = VariableIdStart; i <= VariableIdEnd; i++)
				{
					ret |= ShowVariable(dataSet, i, bShow);
				}
			}
			return ret;
		}
		#endregion IObjectContainer
		#endregion CWCustomBusinessObject 

		#region IPersistentService members
		/// <summary>
		/// Restores saved state for every entry in both sets, whatever its MakePersistent mode.
		/// Each lookup falls back to the entry's current value, so a missing key leaves that
		/// property as it is. Index 0 builds keys for the online set and 1 for the offline set,
		/// matching SavePersistentData.
		/// </summary>
		public override void LoadPersistentData( Hashtable dict)
		{
			// For both Datasets
			for (int i=0; i<=1; i++)
			{
				Hashtable dataTable=null;

				if (i == 0)
				{
					if (DataSet(ZenbeFen.BaseDefinitions.DATASET.Online) != null)
						dataTable
							= DataSet(ZenbeFen.BaseDefinitions.DATASET.Online).DataHashTable;
				}
				else
				{
					if (DataSet(ZenbeFen.BaseDefinitions.DATASET.Offline) != null)
						dataTable
							= DataSet(ZenbeFen.BaseDefinitions.DATASET.Offline).DataHashTable;
				}
				
				if (dataTable != null)
				{
					foreach (DictionaryEntry data in dataTable)
					{
						CWGenericDataType genType = (CWGenericDataType) data.Value;

						// Main prefix + Dataset + Variablename
						string longKey = CMAINPERSISTPREFIX + i.ToString() + "_" + genType.Name;

						// The stored value goes into InitValue; when the key is absent the current
						// Value is copied into InitValue.
						genType.InitValue = GetEntry( dict, longKey, genType.Value);
						
							// The casts need matching stored types: the validity entry must hold a
							// bool and the unit entry a string, or the cast throws
							// InvalidCastException.
							genType.Validity = (bool)       GetEntry( dict, longKey + "_VALIDITY", genType.Validity);
							genType.Handling = (ZenbeFen.BaseDefinitions.HANDLING)GetEntry( dict, longKey + "_HANDLING", genType.Handling);
							genType.Unit =     (string)     GetEntry( dict, longKey + "_UNIT", genType.Unit);
					}
				}
			}
		}

		/// <summary>
		/// Saves all data (offline, online) as resource
		/// 
		/// Entries for component : Main + Dataset + Varname
		/// </summary>
		/// <param name="resWriter"></param>
		public override void SavePersistentData(ResXResourceWriter resWriter)
		{
			// For both Datasets
			for (int i=0; i<=1; i++)
			{
				Hashtable dataTable=null;

				if (i == 0)
				{
					if (DataSet(ZenbeFen.BaseDefinitions.DATASET.Online) != null)
						dataTable
							= DataSet(ZenbeFen.BaseDefinitions.DATASET.Online).DataHashTable;
				}
				else
				{
					if (DataSet(ZenbeFen.BaseDefinitions.DATASET.Offline) != null)
						dataTable
							= DataSet(ZenbeFen.BaseDefinitions.DATASET.Offline).DataHashTable;
				}

				
				if (dataTable != null)
				{
					foreach (DictionaryEntry data in dataTable)
					{
						// NONE entries are skipped; the main value is written for CSR and FULL,
						// the three extra keys only for FULL, so on load a CSR entry keeps its
						// current validity, handling and unit.
						CWGenericDataType genType = (CWGenericDataType) data.Value;
						
						// Save all CSR and FULL parameters
						if (genType.MakePersistent != ZenbeFen.BaseDefinitions.PERSISTENT.NONE)
						{
							// Main prefix + Dataset + Variablename
							string longKey = CMAINPERSISTPREFIX + i.ToString() + "_" + genType.Name;

							resWriter.AddResource(longKey, genType.Value );

							// For FULL data variables Unit and Validity are also saved
							if (genType.MakePersistent == ZenbeFen.BaseDefinitions.PERSISTENT.FULL)
							{
								resWriter.AddResource(longKey + "_VALIDITY",	genType.Validity);
								// Handling is written as an int.
								resWriter.AddResource(longKey + "_HANDLING",	(int)genType.Handling);
								resWriter.AddResource(longKey + "_UNIT",		genType.Unit);
							}
						}
					}
				}
			}
		}
		#endregion
		/// <summary>
		/// Writes offline entries under rootNode as ExportedVariables, then DtmVariables named
		/// OfflineParameter, then one DtmVariable per entry. ALLVARIABLES exports every entry,
		/// DTMVARIABLE those flagged ExportVariable, and PERSISTENT those not NONE; any other mode
		/// writes the wrapper elements alone. In DTMVariableSelection mode, or without an offline
		/// set, nothing is written, and the result is true in every case.
		/// </summary>
		public override bool ExportVariables(XmlDocument xmlDoc, XmlNode rootNode, ZenbeFen.BaseDefinitions.EXPORT exportMode)
		{
			bool ret = true;
			if (exportMode != ZenbeFen.BaseDefinitions.EXPORT.DTMVariableSelection  &&
				DataSet(ZenbeFen.BaseDefinitions.DATASET.Offline) != null)
			{
				XmlElement subNode  = xmlDoc.CreateElement("ExportedVariables");
				XmlElement varNode = xmlDoc.CreateElement("fdt", "DtmVariables", "x-schema:FDTDataTypesSchema.xml");
				varNode.SetAttribute("name", "OfflineParameter");
				subNode.AppendChild(varNode);
				rootNode.AppendChild(subNode);

				if (DataSet(ZenbeFen.BaseDefinitions.DATASET.Offline).DataHashTable != null)
				{
					foreach (DictionaryEntry data in DataSet(ZenbeFen.BaseDefinitions.DATASET.Offline).DataHashTable)
					{
						CWGenericDataType genType = (CWGenericDataType) data.Value;
						if (exportMode == ZenbeFen.BaseDefinitions.EXPORT.ALLVARIABLES ||
							(exportMode == ZenbeFen.BaseDefinitions.EXPORT.DTMVARIABLE && genType.ExportVariable) ||
							(exportMode == ZenbeFen.BaseDefinitions.EXPORT.PERSISTENT && genType.MakePersistent != ZenbeFen.BaseDefinitions.PERSISTENT.NONE))
						{
							AddVariable (xmlDoc, varNode, genType);
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Reads each exported DtmVariable by its name attribute and writes its value into the
		/// matching offline entry, so the offline set must exist. An unknown variable, or one
		/// excluded by the mode filter, is reported through the tracer and OnErrorMessage and makes
		/// the result false, but the loop continues with the rest. A dataType that does not fit the
		/// entry's type is skipped without error, and conversion failures from Convert propagate as
		/// exceptions.
		/// </summary>
		public override bool ImportVariables(ZenbeFen.BaseDefinitions.XmlParameters xmlParameters, ZenbeFen.BaseDefinitions.EXPORT exportMode)
		{
			string dvName, dtName;
			int i;
			XmlNodeList xmlNodes;
			bool ret = true;
			XmlNodeList variableNodes = xmlParameters.ExportedVariables;
			foreach(XmlElement dv in variableNodes )
			{
				dvName = dv.GetAttribute("name");
				if((i = DataSet(ZenbeFen.BaseDefinitions.DATASET.Offline).GetIdByName(dvName))!=0)
				{
					CWGenericDataType genType = DataSet(ZenbeFen.BaseDefinitions.DATASET.Offline)[i];
					if (exportMode == ZenbeFen.BaseDefinitions.EXPORT.ALLVARIABLES ||
						(exportMode == ZenbeFen.BaseDefinitions.EXPORT.DTMVARIABLE && genType.ExportVariable) ||
						(exportMode == ZenbeFen.BaseDefinitions.EXPORT.PERSISTENT && genType.MakePersistent != ZenbeFen.BaseDefinitions.PERSISTENT.NONE))
					{
						xmlNodes= dv.GetElementsByTagName("Value","x-schema:FDTDataTypesSchema.xml");
						if (xmlNodes!=null && xmlNodes.Count>0)
						{
							xmlNodes = ((XmlElement)xmlNodes[0]).GetElementsByTagName("Variant","x-schema:FDTDataTypesSchema.xml");
							if (xmlNodes!=null && xmlNodes.Count>0)
							{
								dtName= ((XmlElement)xmlNodes[0]).GetAttribute("dataType");
								// The accepted pairs mirror AddVariable: INT16 and INT32 both
								// travel as int, so an int value is accepted for either.
								if ((dtName == "ascii" && genType.DataType == ZenbeFen.BaseDefinitions.DATATYPES.ASCIISTRING) ||
									(dtName == "int" && genType.DataType == ZenbeFen.BaseDefinitions.DATATYPES.INT32) ||
									(dtName == "int" && genType.DataType == ZenbeFen.BaseDefinitions.DATATYPES.INT16) ||
									(dtName == "unsigned" && genType.DataType == ZenbeFen.BaseDefinitions.DATATYPES.UINT16) ||
									(dtName == "byte" && genType.DataType == ZenbeFen.BaseDefinitions.DATATYPES.BYTE) ||
									(dtName == "float" && genType.DataType == ZenbeFen.BaseDefinitions.DATATYPES.FLOAT))
								{
									switch (dtName)
									{
										case "ascii":
											xmlNodes = ((XmlElement)xmlNodes[0]).GetElementsByTagName("StringData","x-schema:FDTDataTypesSchema.xml");
											if (xmlNodes!=null && xmlNodes.Count>0)
											{
												genType.String = ((XmlElement)xmlNodes[0]).GetAttribute("string");
											}
											break;
										case "int":
											xmlNodes = ((XmlElement)xmlNodes[0]).GetElementsByTagName("NumberData","x-schema:FDTDataTypesSchema.xml");
											if (xmlNodes!=null && xmlNodes.Count>0)
											{
												// INT16 values are range-checked by Convert.ToInt16,
												// so 40000 throws OverflowException, but the result
												// is stored through the Int property in both cases.
												if (genType.DataType == ZenbeFen.BaseDefinitions.DATATYPES.INT32)
												{
													genType.Int = System.Convert.ToInt32(((XmlElement)xmlNodes[0]).GetAttribute("number"), 10);
												}
												else if (genType.DataType == ZenbeFen.BaseDefinitions.DATATYPES.INT16)
												{
													genType.Int = System.Convert.ToInt16(((XmlElement)xmlNodes[0]).GetAttribute("number"), 10);
												}
											}
											break;
										case "byte":
											xmlNodes = ((XmlElement)xmlNodes[0]).GetElementsByTagName("NumberData","x-schema:FDTDataTypesSchema.xml");
											if (xmlNodes!=null && xmlNodes.Count>0)
											{
												genType.Byte = System.Convert.ToByte(((XmlElement)xmlNodes[0]).GetAttribute("number"), 10);
											}
											break;
										case "float":
											xmlNodes = ((XmlElement)xmlNodes[0]).GetElementsByTagName("NumberData","x-schema:FDTDataTypesSchema.xml");
											if (xmlNodes!=null && xmlNodes.Count>0)
											{
												// Float parsing uses the invariant culture, matching
												// AddVariable, so 1.5 reads the same under any
												// machine culture.
												genType.Float = System.Convert.ToSingle(((XmlElement)xmlNodes[0]).GetAttribute("number"), System.Globalization.CultureInfo.InvariantCulture);
											}
											break;
										case "unsigned":
											xmlNodes = ((XmlElement)xmlNodes[0]).GetElementsByTagName("NumberData","x-schema:FDTDataTypesSchema.xml");
											if (xmlNodes!=null && xmlNodes.Count >0)
											{
												genType.UShort = System.Convert.ToUInt16(((XmlElement)xmlNodes[0]).GetAttribute("number"));
											}
											break;
									}
								}
							}
						}
					}
					else
					{
						if (Tracer.IsEnabled)
						{
							Tracer.Error(ZenbeFen.Tracer.TRACE_MODULE.CWPLUGIN, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_1, "SetParameters: The variable " + dvName + " cannot be imported/exported!");
						}
						DTMModule.Events.OnErrorMessage("SetParameters: The variable " + dvName + " cannot be imported/exported!");
						ret = false;
					}
				}
				else
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Error(ZenbeFen.Tracer.TRACE_MODULE.CWPLUGIN, ZenbeFen.Tracer.TRACE_LEVEL.LEVEL_1, "SetParameters: The variable " + dvName + " doesn't exist in the DTM!");
					}
					DTMModule.Events.OnErrorMessage("SetParameters: The variable " + dvName + " doesn't exist in the DTM!");
					ret = false;
				}
			}
			return ret;
		}
		/// <summary>
		/// Builds a markup string of DocumentVariables groups, one per visible root menu of
		/// strModule. Menu names are resolved to ids through the offline set and the objects are
		/// then read from dataSet, relying on the shared ids. Root menus with no matching variable
		/// or with Validity false are left out, and the result is empty when none qualify.
		/// </summary>
		public override string CreateDocumentation(string strModule, ZenbeFen.BaseDefinitions.DATASET dataSet)
		{
			string strDocument="";
			// get the root menus of the module
			string[] strRootMenus = DTMModule.Resource.GetRootMenus(strModule);
			CWGenericDataType genType;

			foreach (string strMenu in strRootMenus)
			{
				int i = GetIdByName(strMenu);

				if (i!=0)
				{
					genType = GetObject(dataSet, i);

					if (genType.Validity)
					{
						// create the Documentation 
						CreateXPMenuDocumentation(strModule, strMenu, dataSet, ref strDocument);
					}
				}
			}
			return strDocument;
		}
		/// <summary>
		/// Appends one DocumentVariables element for strMenu. Each table row holds a name in column
		/// 0, a kind in column 1 and, when the table has a third column, an optional label. Submenu
		/// rows recurse with the same strDocument, so nested menus produce nested elements; rows of
		/// other kinds are ignored. An entry with Validity false is skipped together with its whole
		/// subtree.
		/// </summary>
		private void CreateXPMenuDocumentation(string strModule, string strMenu, ZenbeFen.BaseDefinitions.DATASET dataSet, ref string strDocument)
		{
			string[,] aXPMenuElements = DTMModule.Resource.GetMenuElements(strModule, strMenu);
			strDocument+="<DocumentVariables fdt:name=\"" + DTMModule.Resource.GetResourceLabel(strMenu) + "\">";
			for (int i=0; i<aXPMenuElements.GetLength(0); i++)
			{
				switch (aXPMenuElements[i, 1])
				{
					case _cstrDianavMENU:
					{
						// get Id of menu variable
						int nMenuVariableId = GetIdByName(aXPMenuElements[i, 0]);
						if (nMenuVariableId != 0)
						{
							CWGenericDataType menData = GetObject(dataSet, nMenuVariableId);
							// Menu variables are always of type byte, no need to test datatype of menu variable
							if (menData.Validity)
							{
								// it's a menu, create the documentation with the elements of the menu
								CreateXPMenuDocumentation(strModule, aXPMenuElements[i, 0], dataSet,ref strDocument);
							}
						}
					}
					break;
					case _cstrDianavVAR:
					{
						string strVariableString = null;

						// get Id of variable
						int nVariableId = GetIdByName(aXPMenuElements[i, 0]);
						if (nVariableId != 0)
						{
							CWGenericDataType genType = GetObject(dataSet, nVariableId);
							if (genType.Validity)
							{
								// For INT32 and BYTE entries the display text is first looked up
								// as a resource enum item for the number read through Int; a
								// negative Int makes Convert.ToUInt32 throw.
								if (genType.DataType == ZenbeFen.BaseDefinitions.DATATYPES.INT32 || genType.DataType == ZenbeFen.BaseDefinitions.DATATYPES.BYTE)
								{
									// the value has to be found in the description of the variable
									strVariableString = DTMModule.Resource.GetResourceEnumItem(aXPMenuElements[i, 0], System.Convert.ToUInt32(genType.Int));
								}
								if (strVariableString == null)
									// we didn't find the description in the resource, 
									// so the user had to enter some text before with the colon-operator
									// get the entered text
									strVariableString = genType.Value.ToString();

								// The label comes from column 2 when that column exists and is
								// non-empty, otherwise from the variable name: a row with name
								// Temp and an empty label is labelled through Temp.
								string strLabelText = (aXPMenuElements.GetLength(1) > 2 && !aXPMenuElements[i, 2].Equals(string.Empty)) ? aXPMenuElements[i, 2] : aXPMenuElements[i, 0];
							
								// Label, display text and descriptor are concatenated straight
								// into the markup, and a Unit element follows only when the unit
								// is non-empty.
								strDocument+="<DocumentVariable fdt:name=\""+DTMModule.Resource.GetResourceLabel(strLabelText)+"\" " 
									+" fdt:display=\""+ strVariableString +"\" "
									+" fdt:descriptor=\"" + DTMModule.Resource.GetResourceDescription(aXPMenuElements[i, 0]) +"\" >";
								// Unit
								if ((genType.Unit != null) && (genType.Unit.Length > 0))
									strDocument+= "<fdt:Unit> <fdt:EnumeratorVariable> <fdt:Variable> <fdt:EnumeratorEntry index=\"1\" name=\"" + genType.Unit +"\"/></fdt:Variable> </fdt:EnumeratorVariable> </fdt:Unit>";
							
								strDocument+= "</DocumentVariable>";
							}
						}
					}
					break;
				}
			}
			strDocument+="</DocumentVariables>";
		}
		/// <summary>
		/// Lock the offline Dataset
		/// </summary>
		public override void LockDataset()
		{
			// The lock state lives in the Int of the offline entry at id -3, so this must run
			// after InitializeDataSet has created that entry.
			GetObject(ZenbeFen.BaseDefinitions.DATASET.Offline, -3).Int= 1;
		}
		/// <summary>
		/// Unlock the offline dataset
		/// </summary>
		public override void UnlockDataset()
		{
			GetObject(ZenbeFen.BaseDefinitions.DATASET.Offline, -3).Int= 0;
		}
		/// <summary>
		/// Set the user level to Offline
		/// </summary>
		internal override void SetUserLevel(ZenbeFen.BaseDefinitions.USERLEVEL enLevel)
		{
			// Levels map to 0 to 3 in the offline entry at id -1; an unlisted level leaves the
			// value unchanged, and a missing entry makes the call do nothing.
			CWGenericDataType uLevel = GetObject(ZenbeFen.BaseDefinitions.DATASET.Offline, -1);
			if (uLevel!=null)
			{
				switch (enLevel)
				{
					case ZenbeFen.BaseDefinitions.USERLEVEL.F101ANYBODY:
						uLevel.Value = 0;
						break;
					case ZenbeFen.BaseDefinitions.USERLEVEL.F101MAINTENANCE:
						uLevel.Value = 1;
						break;
					case ZenbeFen.BaseDefinitions.USERLEVEL.F101COMMISSIONING:
						uLevel.Value = 2;
						break;
					case ZenbeFen.BaseDefinitions.USERLEVEL.F101SUPERVISOR:
						uLevel.Value = 3;
						break;
				}
			}
		}
		/// <summary>
		/// Builds DtmVariable, Value, Variant and a data element for one entry and appends them to
		/// xmlElement. The Variant dataType and the choice of StringData or NumberData follow the
		/// entry type, with INT16 written as int from Short; an unlisted type appends nothing.
		/// </summary>
		private void AddVariable(XmlDocument xmlDoc, XmlElement xmlElement,CWGenericDataType data)
		{
			XmlElement dvElement, valueElement,variant,datavalue;
			bool found =true;
			dvElement = xmlDoc.CreateElement("fdt","DtmVariable","x-schema:FDTDataTypesSchema.xml");
			dvElement.SetAttribute("name",data.Name);
			valueElement = xmlDoc.CreateElement("fdt","Value","x-schema:FDTDataTypesSchema.xml");
			variant = xmlDoc.CreateElement("fdt","Variant","x-schema:FDTDataTypesSchema.xml");

			switch (data.DataType)
			{
				case ZenbeFen.BaseDefinitions.DATATYPES.ASCIISTRING:
					variant.SetAttribute("dataType", "ascii");
					datavalue = xmlDoc.CreateElement("fdt","StringData","x-schema:FDTDataTypesSchema.xml");
					datavalue.SetAttribute("string", data.String);
					break;
				case ZenbeFen.BaseDefinitions.DATATYPES.BYTE:
					variant.SetAttribute("dataType", "byte");
					datavalue = xmlDoc.CreateElement("fdt","NumberData","x-schema:FDTDataTypesSchema.xml");
					datavalue.SetAttribute("number", data.Byte.ToString());
					break;
				case ZenbeFen.BaseDefinitions.DATATYPES.FLOAT:
					variant.SetAttribute("dataType", "float");
					datavalue = xmlDoc.CreateElement("fdt","NumberData","x-schema:FDTDataTypesSchema.xml");
					// The invariant culture keeps the decimal point fixed, matching the parse in
					// ImportVariables.
					datavalue.SetAttribute("number", data.Float.ToString(System.Globalization.CultureInfo.InvariantCulture));
					break;
				case ZenbeFen.BaseDefinitions.DATATYPES.INT32:
					variant.SetAttribute("dataType", "int");
					datavalue = xmlDoc.CreateElement("fdt","NumberData","x-schema:FDTDataTypesSchema.xml");
					datavalue.SetAttribute("number", data.Int.ToString());
					break;
				case ZenbeFen.BaseDefinitions.DATATYPES.UINT16:
					variant.SetAttribute("dataType", "unsigned");
					datavalue = xmlDoc.CreateElement("fdt","NumberData","x-schema:FDTDataTypesSchema.xml");
					datavalue.SetAttribute("number", data.UShort.ToString());
					break;
				case ZenbeFen.BaseDefinitions.DATATYPES.INT16:
					variant.SetAttribute("dataType", "int");
					datavalue = xmlDoc.CreateElement("fdt","NumberData","x-schema:FDTDataTypesSchema.xml");
					datavalue.SetAttribute("number", data.Short.ToString());
					break;
				default:
					datavalue = null;
					found=false;
					break;
			}
			if (found)
			{
				variant.AppendChild(datavalue);
				valueElement.AppendChild(variant);
				dvElement.AppendChild(valueElement);
				xmlElement.AppendChild(dvElement);
			}

		}

		/// <summary>
		/// Look up for a resource in the dictionary
		/// </summary>
		/// <param name="dict"></param>
		/// <param name="key"></param>
		/// <param name="defval"></param>
		/// <returns></returns>
		internal object GetEntry( Hashtable dict, string key, object defval)
		{
			// dict must not be null; only key presence is tested, so a stored null is returned as
			// it is.
			if (dict.Contains( key))
				return dict[ key];
			else
				return defval;
		}
	}
}
