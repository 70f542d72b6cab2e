/*
 * Holds a device's table of TLOs (variables, menus and methods) in a list indexed by id plus a
 * name-to-id map, and builds that table from label and enum definitions.
 * CreateDefaultOfflineDataSet first stores a placeholder at index 0, lets the subclass register
 * its entries through the AddVariable, AddIndexVariable, AddMenu, AddMethod and enum helpers, and
 * then attaches the database to each variable's attributes. Every helper ends in AddTlo, which
 * assigns the next list index as id and records the name, so lookups by name, enum or index all
 * resolve through the same two collections. Id 0 doubles as "not found": GetTLOId returns it for
 * unknown names and the index-based getters reject it. CreateOnlineDataSetFromOffline rebuilds the
 * table as copies of another data set and switches each copy online.
 */
using System;
using System.Collections;
namespace DeviceDriver
{
	/// <summary>
	///	type to store table of labels.
	/// </summary>
	///
	public abstract class CDataSetBase
	{

		#region Constructors and Destructor
		/// <summary>
		/// Constructor.
		/// </summary>
		/// 
		public CDataSetBase()
		{
			// The label table is created once here and shared by every label, help and enum-value
			// lookup below; the Labels property hands out this same instance.
			_cLabelList	= new CLabel();
		}

		#endregion

		#region Subclass Levels

		/// <summary>
		/// Five roles numbered 0 to 4 in ascending order; nothing in this class reads them.
		/// </summary>
		public enum enumUserRoleKind	: int
		{
			Observer			= 0,     //!< User role 
			Operator			= 1,     //!< User role 
			Maintenance			= 2,     //!< User role 
			PlanningEngineer	= 3,     //!< User role 
			Administrator		= 4      //!< User role 
		}

		#endregion

		#region Handling

		#region Members

		/// <summary>
		/// Subclass hook that registers the data set's TLOs; it runs after the placeholder at index
		/// 0 exists, so the first real TLO gets id 1.
		/// </summary>
		protected abstract void Handle_CreateDefaultOfflineDataSet();

		#endregion

		#endregion // Handling

		#region Members

		/// <summary>
		/// Position in this list is the TLO id; slot 0 holds the placeholder, so Count is one more
		/// than the number of real TLOs.
		/// </summary>
		protected ArrayList	_alTLOs					= new ArrayList();		//!< List of all TLOs
		/// <summary>
		/// Maps each TLO name to its id as a boxed short; Hashtable.Add throws on a duplicate or
		/// null name, so names must be unique and non-null.
		/// </summary>
		private Hashtable	_htName2TloIdx			= new Hashtable();		//!< Hashtable with "Name 2 index" associations
		private CLabel		_cLabelList				= null;					//!< List of labels 

	    /// <summary>
	    /// First real id; every loop over the table starts here to skip the placeholder.
	    /// </summary>
	    const short         _cshDataSetIndexBegin   = 1;
	    internal const int _ciUseIndex0 = 0;    // CAttrVarHandling.caUseIndex[0];
	    internal const int _ciUseIndex1 = 1;    // CAttrVarHandling.caUseIndex[1];
	    internal const int _ciUseIndex2 = 2;    // CAttrVarHandling.caUseIndex[2];
        /// <summary>
        /// Put in front of each index number when GetLabel merges indexes into a label.
        /// </summary>
        const string        _csLabelIndexSeparator  = " ";

	    #endregion

		#region Interface Methods	
		
		// **************************************************************
		//								CreateDefaultOfflineDataSet
		// **************************************************************
		public void	CreateDefaultOfflineDataSet(CDataBase dataBase)
		{
			// Fills slot 0 so that real TLOs start at id 1 and id 0 can mean "not found"; calling
			// this on a table that already holds this name throws from Hashtable.Add.
			AddTlo(new CTLOvariable("_dummy place holder_", (CAttrVarLabel) null, (CAttrVarValue) null));

			Handle_CreateDefaultOfflineDataSet();

			// Wires the given database into the value, unit, enums and label attributes of every
			// variable; the label only gets it when it is a CAttrVarLabelEnum, and attributes of
			// other runtime types are left untouched.
			for(short i=_cshDataSetIndexBegin; i<Count; i++)
			{
				CTLOvariable	var	= GetTlo(i) as CTLOvariable;
				if(var != null)
				{
					CAttr	attr	= var.GetAttr(AttributeTypes.Value) as CAttrVarValue;
					if(attr != null)
						attr.DataBase = dataBase;

					attr	= var.GetAttr(AttributeTypes.Unit) as CAttrVarUnit;
					if(attr != null)
						attr.DataBase = dataBase;

					attr	= var.GetAttr(AttributeTypes.Enums) as CAttrVarEnums;
					if(attr != null)
						attr.DataBase = dataBase;

					attr	= var.GetAttr(AttributeTypes.Label) as CAttrVarLabelEnum;
					if(attr != null)
						attr.DataBase = dataBase;
				}
			}
		}
		// **************************************************************
		//								CreateOnlineDataSetFromOffline
		// **************************************************************
		public void	CreateOnlineDataSetFromOffline(CDataSet dsOffline, CDataBase dataBase)
		{
			// CopyFrom replaces the whole table with copies, so anything registered here earlier
			// is discarded.
			CopyFrom(dsOffline);	// It works even if it is the online dataset.
			
			// Only the copies from id 1 upward are switched online; the placeholder at index 0 is
			// left as it is.
			for(short i=_cshDataSetIndexBegin; i<Count; i++)
			{
				CTLO tloMerge = GetTlo(i);
				tloMerge.SetOnline();
			}
		}

		// **************************************************************
		//								GetTlo
		// **************************************************************
		/// <summary>
		/// Returns TLO by TLO index.
		/// </summary>
		/// <param name="iTloIdx">TLO index</param>
		/// <returns>TLO reference</returns>
		/// 
		public CTLO	GetTlo(short iTloIdx)
		{
			// Returns null for id 0 (the placeholder), for negative ids and for ids at or past
			// Count, so callers can test the result instead of checking the range themselves.
			CTLO	tlo	= null;

			if(_alTLOs.Count > iTloIdx && iTloIdx > 0)
			{
				tlo = (CTLO) _alTLOs[iTloIdx];
			}

			return tlo;
		}
		public CTLO	GetTlo(string sTLOName)
		{
			 // An unknown or null name yields id 0 from GetTLOId, which in turn yields null here.
			 return GetTlo( GetTLOId(sTLOName) );
		}
		internal CTLO	GetTlo(enumTLO tlo, params int[] index)
		{
			// The enum value plus optional indexes are turned into the registered name by
			// CConsts.GetEnumDescription, the same way AddVariable names its entries, so a lookup
			// only hits when the indexes match those used at registration.
			return GetTlo( GetTLOId(CConsts.GetEnumDescription(tlo, index)) );
		}
		internal CTLOvariable	GetVar(enumTLO tlo, params int[] index)
		{
			return GetTlo(GetTLOId(CConsts.GetEnumDescription(tlo, index))) as CTLOvariable;
		}
		// **************************************************************
		//								GetVarArr
		// **************************************************************
		internal CTLOvariable[]	GetVarArr(params enumTLO[] varitems)
		{
			// Returns null rather than an empty array when varitems is null or none of the entries
			// resolve to a variable.
			CTLOvariable[]	varvals	= null;

			if(varitems != null)
			{
				ArrayList aVarList = new ArrayList();
				foreach(enumTLO tlo in varitems)
				{
					// Calls the enum overload with no indexes; entries that are missing or are not
					// variables are skipped, so the result can be shorter than varitems and
					// positions do not line up with the input.
					CTLO	ctlo	= GetTlo(tlo);

					if(ctlo != null && ctlo is CTLOvariable)
						aVarList.Add(ctlo);

				}

				// Copies the collected variables into a typed array in the order they were found.
				if(aVarList.Count > 0)
				{
					varvals		= new CTLOvariable[aVarList.Count];
					int	index	= 0;
					foreach(CTLOvariable var in aVarList)
                        varvals[index++]	= var;
				}

			}

			return varvals;
		}
		// **************************************************************
		//								TloIdx2NameId
		// **************************************************************
		public string	TloIdx2NameId(int shTloIdx)
		{
			// Inverse of GetTLOId done by a linear scan over the name map, so it costs one pass
			// per call; index 0 returns the placeholder's name and an index at or past Count
			// returns null.
			string	sResult	= null;

			if(shTloIdx < Count)
			{
				foreach(Object oKey in _htName2TloIdx.Keys)
				{
					// Ids are unique because each AddTlo call takes a new list index, so the first
					// match is the only one.
					if(Convert.ToInt16(_htName2TloIdx[oKey]) == shTloIdx)
					{
						sResult = oKey.ToString();
						break;
					}
				}
			}

			return sResult;
		}
		public string	GetTLOName(short iTloIdx)
		{
			string	sResult	= null;

			// Same range rule as GetTlo: 0, negative and out-of-range ids give null.
			if(_alTLOs.Count > iTloIdx && iTloIdx > 0)
			{
				sResult	= ((CTLO) (_alTLOs[iTloIdx])).Name;
			}

			return sResult;
		}
		internal string	GetLabel(enumTLO tlo, params int[] index)
		{
			// Example: a label text with index {3} is merged with " 3"; with {2, 5} it is merged
			// with " 2" and then with " 5" in that order. With no indexes the plain label comes
			// back.
			string	sResult = _cLabelList.GetLabel(tlo);
			
			if(index != null)
				foreach(int i in index)
					sResult	= CAttrVarLabel.MergeLangTexts(sResult,  _csLabelIndexSeparator + i);

			return sResult;
		}
		internal string	GetHelpLabel(enumTLO tlo)
		{
			// Both lookups go straight to the shared label table with no index handling.
			return _cLabelList.GetHelpLabel(tlo);
		}
		internal int	GetValue(enumTLO tlo)
		{
			// Numeric value stored for the enum in the label table; the enum-item builders below
			// use it as the value of each generated enum entry.
			return _cLabelList.GetValue(tlo);
		}
		// **************************************************************
		//								CheckRefreshTime
		// **************************************************************
		public void	CheckRefreshTime()
		{
			// Walks the whole list including the placeholder; the null check covers variables that
			// have no value attribute of the CAttrVarValue type.
			foreach(CTLO tlo in _alTLOs)
			{
				if(tlo is CTLOvariable)
				{
					CAttrVarValue	attrVarValue = tlo.GetAttr(AttributeTypes.Value) as CAttrVarValue;
					if (attrVarValue != null)
					    attrVarValue.CheckRefreshTime();
				}
			}
		}
		// **************************************************************
		//								GetTLOKind
		// **************************************************************
		public Types.eTLOKind GetTLOKind(short iTloIdx)
		{
			// eUnknown is returned for the placeholder and for any id outside the table.
			Types.eTLOKind	aKind	= Types.eTLOKind.eUnknown;

			if(_alTLOs.Count > iTloIdx && iTloIdx > 0)
			{
				aKind	= ((CTLO) (_alTLOs[iTloIdx])).Kind;
			}

			return aKind;
		}
		// **************************************************************
		//								GetTLOId
		// **************************************************************
		/// <summary>
		/// Returns TLO id by TLO name
		/// </summary>
		/// <param name="sTLOName">TLO name.</param>
		/// <returns>TLO Id.</returns>
		public short	GetTLOId(string sTLOName)
		{
			// 0 is the "not found" result, which every getter above maps back to null or eUnknown.
			short	sResult = 0;

			if(sTLOName != null && _htName2TloIdx.Contains(sTLOName))
			{
				sResult = Convert.ToInt16(_htName2TloIdx[sTLOName]);
			}

			return	sResult;
		}
		// **************************************************************
		//								GetTLOAttributeId
		// **************************************************************
		/// <summary>
		/// Returns attribute id for by TLO id and Attribute type id
		/// </summary>
		/// <param name="shTLOid">TLO Id.</param>
		/// <param name="shAttributeTypeId">Attribute type Id.</param>
		/// <returns>Attribute id.</returns>
		public int	GetTLOAttributeId(short shTLOid, short shAttributeTypeId)
		{
			// Returns 0 when the TLO id is 0 or out of range, when the attribute type id is
			// outside 0 to CTLO._ciMaxAttributes minus one, or when the TLO has no such attribute.
			int	iResult = 0;

			if(shTLOid > 0 && shTLOid <_alTLOs.Count
				&& shAttributeTypeId >= 0 && shAttributeTypeId < CTLO._ciMaxAttributes)
			{
				CTLO tlo = (CTLO)_alTLOs[shTLOid];
				if(tlo != null)
				{
					CAttr attr = tlo.GetAttr(shAttributeTypeId);
					if(attr != null)
						iResult = attr.AttrId;
				}
			}
			return iResult;
		}
		// **************************************************************
		//								SetLanguageId
		// **************************************************************
		/// <summary>
		///	Changes language id.
		/// </summary>
		/// <param name="sLangId">Language id. For example: "de", "en"...</param>
		/// 
		public void	SetLanguageId(string sLangId)
		{
			if(_alTLOs != null)
			{
				// Variables switch label, help and unit texts and refresh their enum list through
				// CallUpdate; menus and methods switch only label and help; TLOs of any other kind
				// are left alone.
				foreach(CTLO tlo in _alTLOs)
				{
					if(tlo is CTLOvariable)
					{
						CAttrVarLabel	varlabel	= tlo.GetAttr(AttributeTypes.Label) as CAttrVarLabel;
						if(varlabel != null)
							varlabel.SetLanguageId(sLangId);

						CAttrVarHelp	varhelp		= tlo.GetAttr(AttributeTypes.Help) as CAttrVarHelp;
						if(varhelp != null)
							varhelp.SetLanguageId(sLangId);

						CAttrVarUnit	varUnit		= tlo.GetAttr(AttributeTypes.Unit)	as CAttrVarUnit;
						if(varUnit != null)
							varUnit.SetLanguageId(sLangId);

						CAttrVarEnums	varEnums	= tlo.GetAttr(AttributeTypes.Enums)	as CAttrVarEnums;
						// The enum attribute is refreshed rather than given the language id.
						if(varEnums != null)
							varEnums.CallUpdate();
					}
					else
						if(tlo is CTLOmenu)
					{
						CAttrMenuLabel	menulabel	= tlo.GetAttr(AttributeTypes.Label)	as CAttrMenuLabel;
						if(menulabel != null)
							menulabel.SetLanguageId(sLangId);

						CAttrMenuHelp		menuhelp	= tlo.GetAttr(AttributeTypes.Help)	as CAttrMenuHelp;
						if(menuhelp != null)
							menuhelp.SetLanguageId(sLangId);
					}
					else
						if(tlo is CTLOmethod)
					{
						CAttrMethodLabel meththodlabel	= tlo.GetAttr(AttributeTypes.Label)	as CAttrMethodLabel;
						if(meththodlabel != null)
							meththodlabel.SetLanguageId(sLangId);

						CAttrMethodHelp	methodhelp	= tlo.GetAttr(AttributeTypes.Help)	as CAttrMethodHelp;
						if(methodhelp != null)
							methodhelp.SetLanguageId(sLangId);
					}
				}
					
			}
		}

		#endregion // Interface Methods

		#region Interface Properties
		/// <summary>
		/// Count of TLO stored in list.
		/// </summary>
		public int Count
		{
			// Includes the placeholder at index 0, so loops that stop at Count and start at
			// _cshDataSetIndexBegin cover exactly the real TLOs.
			get
			{
				return _alTLOs.Count;
			}
		}
		/// <summary>
		/// All labels stored in table.
		/// </summary>
		public CLabel Labels
		{
			get
			{
				return _cLabelList;
			}
		}

		#endregion // Interface Properties

		#region Handling		

		protected  CCmd AddCmd(ushort cmd, CTLO[] aVarWrite, CTLO[] aVarRead, params CResponseCode[] responsecode)
		{
			// The as-casts yield null for arrays whose runtime element type is CTLO rather than
			// CTLOvariable, even when every element is a variable, so callers must build these
			// arrays as CTLOvariable[] to pass them on.
			CCmd	ccmd = new CCmd(cmd, aVarWrite as CTLOvariable[], aVarRead	as CTLOvariable[], responsecode);

			AddCmd(ccmd);

			return	ccmd;
		}

		/// <summary>
		/// Registers the command on the value attribute of each variable it reads or writes. Each
		/// id must resolve to a CTLOvariable with a CAttrVarValue, otherwise the dereferences below
		/// throw NullReferenceException.
		/// </summary>
		protected void	AddCmd(CCmd cmd)
		{
			// variables which should be read
			if(cmd.ReadVarIds != null)
				foreach(short shIdx in cmd.ReadVarIds)
				{
					bool bAlreadyInWriteList = false;
					if(cmd.WriteVarIds != null)
						foreach(short i in cmd.WriteVarIds)
						{
							if(i == shIdx)
							{
								bAlreadyInWriteList = true;
								break;
							}
						}

					// A variable that the command both reads and writes is registered only once,
					// as a write target; for example read ids {4, 7} with write id {7} register a
					// read on 4 and a write on 7.
					if(bAlreadyInWriteList == false)
					{
						CTLOvariable	var				= GetTlo(shIdx) as CTLOvariable;
						CAttrVarValue	attrVarValue	= var.GetAttr(AttributeTypes.Value) as CAttrVarValue;

						attrVarValue.AddReadCmd(cmd);
					}
				}

			if(cmd.WriteVarIds != null)
				foreach(short shIdX in cmd.WriteVarIds)
				{
					CTLOvariable			var			= GetTlo(shIdX) as CTLOvariable;
					CAttrVarValue			attrvarvalue= var.GetAttr(AttributeTypes.Value) as CAttrVarValue;

					// Read-only values never get write commands, so a command that writes only
					// read-only variables ends up attached to none of them as a write.
					if(attrvarvalue.ReadOnly == false)
						attrvarvalue.AddWriteCmd(cmd);
				}
		}
				
		protected void	AddTlo(CTLO tlo)
		{
			// ArrayList.Add returns the new position, which becomes the id; Convert.ToInt16 throws
			// OverflowException once the table grows past 32767 entries.
			short	id	= Convert.ToInt16(_alTLOs.Add(tlo));
			tlo.SetId(id);
			// The name is recorded after SetId so the map and the TLO agree on the id; a duplicate
			// name makes Hashtable.Add throw after the TLO is already in the list.
			_htName2TloIdx.Add(tlo.Name, id);
		}

		protected void			CopyFrom(CDataSet src)
		{
			// Both collections are emptied first so the copies get ids 0, 1, 2, ... in the same
			// order as the source.
			_alTLOs.Clear();
			_htName2TloIdx.Clear();

			// ClearCopiedRef is called on every real source TLO before and after the copy pass, so
			// whatever copied-reference state Copy uses is reset on both sides of the loop.
			for(short i=_cshDataSetIndexBegin; i<src.Count; i++)
				src.GetTlo(i).ClearCopiedRef();

			// The source's placeholder object itself is added, not a copy, and gets id 0 again.
			AddTlo(src._alTLOs[0] as CTLO);

			for(short i=_cshDataSetIndexBegin; i<src.Count; i++)
			{
				CTLO		tlo		= src.GetTlo(i);
				AddTlo(tlo.Copy());
			}


			for(short i=_cshDataSetIndexBegin; i<src.Count; i++)
				src.GetTlo(i).ClearCopiedRef();


			
		}

		#endregion	// Handling

		#region Enum item help functions

		//-----------------------------------------------
		// Creates enum items from list of enums in ProMoStdTLO.cs

		internal CAttrVarEnums	CreateEnumItems(enumTLO enumbegin, enumTLO enumend)
		{
			// Builds one constant, local Enum1 variable per enum value from enumbegin to enumend
			// inclusive; enumbegin 10 and enumend 12 give three items. Each value comes from the
			// label table and is cast to byte, keeping only its low eight bits in an unchecked
			// context.
			int		begin		= (int)enumbegin;
			int		end			= (int)enumend;
			CTLO[]	enumitems	= new CTLO[end - begin + 1];

			int j=0;
			for(int i=begin; i<=end; i++, j++)
			{
				CAttrVarValue	attrvarvalue = new CAttrVarValueEnum1((byte) _cLabelList.GetValue((enumTLO)i));
				attrvarvalue.SetLocal();
				attrvarvalue.Constant = true;
				// AddVariable registers each item in the table under its enum description, so a
				// second call for the same range throws on the duplicate names.
				enumitems[j]= AddVariable((enumTLO)i, attrvarvalue);
			}


			return new CAttrVarEnums(enumitems);
		}
		//-----------------------------------------------
		// Creates enum items from list of enums in ProMoStdTLO.cs

		internal CAttrVarEnums	CreateEnumItems2(enumTLO enumbegin, enumTLO enumend)
		{
			int		begin		= (int)enumbegin;
			int		end			= (int)enumend;
			CTLO[]	enumitems	= new CTLO[end - begin + 1];

			int		j			= 0;
			for(int i=begin; i<=end; i++, j++)
			{
				// Same as CreateEnumItems but with Enum2 values cast to ushort.
				CAttrVarValue	attrvarvalue = new CAttrVarValueEnum2((ushort) _cLabelList.GetValue((enumTLO)i));
				attrvarvalue.SetLocal();
				attrvarvalue.Constant = true;
				enumitems[j]= AddVariable((enumTLO)i, attrvarvalue);
			}

			return new CAttrVarEnums(enumitems);
		}

		internal CTLO[]			GetEnumItems(enumTLO enumbegin, enumTLO enumend)
		{
			// Only the first enum of the range is checked; if it is registered the whole range is
			// assumed to be, and any entry that is missing comes back as null in the array.
			if(GetTLOId(CConsts.GetEnumDescription(enumbegin)) == 0)		// when  the enums are not defined, they are defined
				CreateEnumItems(enumbegin, enumend);						// it is only relevant for projects without
																			// offline dev description

			int		begin		= (int)enumbegin;
			int		end			= (int)enumend;
			CTLO[]	enumitems	= new CTLO[end - begin + 1];

			int		j			= 0;
			for(int i=begin; i<=end; i++, j++)
				enumitems[j]= GetTlo((enumTLO)i);

			return enumitems;
		}

		internal CTLO[]			GetEnumItems2(enumTLO enumbegin, enumTLO enumend)
		{
			// Same lazy creation as GetEnumItems, but missing ranges are built as two-byte Enum2
			// items.
			if(GetTLOId(CConsts.GetEnumDescription(enumbegin)) == 0)		// when  the enums are not defined, they are defined
				CreateEnumItems2(enumbegin, enumend);						// it is only relevant for projects without
																			// offline dev description

			int		begin		= (int)enumbegin;
			int		end			= (int)enumend;
			CTLO[]	enumitems	= new CTLO[end - begin + 1];

			int		j			= 0;
			for(int i=begin; i<=end; i++, j++)
				enumitems[j]= GetTlo((enumTLO)i);

			return enumitems;
		}

		/// <summary>
		/// Creation of enumerations from list of enums
		/// </summary>
		/// <param name="sName">Name prefix of the enums. For example in CA80 "rv" (kleinV")</param>
		/// <param name="sLabels">List of Labels. In CA80 "Enums.en-US.strings"</param>
		/// <returns>List of TLO's</returns>
		protected	CTLO[]	CreateEnumItems(string sName, string[] sLabels)
		{
			// Nulls in sLabels are holes: they are counted out of the result but keep their
			// position, so names and values follow the array index. Example: {"a", null, "c"}
			// gives two items named sName+"0" and sName+"2" with values 0 and 2.
			int iCount = 0;
			for(int i=0; i<sLabels.Length; i++)
				if(sLabels[i] != null)
					iCount ++;

			CTLO[] enumitems = new CTLO[iCount];

			int j=0;
			for(int i=0; i<sLabels.Length; i++)
			{
				if(sLabels[i] != null)
				{
					// The value is the array index cast to byte, so an index of 256 or more wraps
					// in an unchecked context.
					CTLOvariable var = new CTLOvariable(sName + i,
						new CAttrVarLabel(sLabels[i]),
						new CAttrVarValueEnum1((byte) i)
						);
					AddTlo(var);
					enumitems[j++] = var;
				}
			}
			return enumitems;
		}
		/// <summary>
		/// Creation of enumerations from list of enums (without holes) --> value = (1, 2, 3, 4, ...)
		/// </summary>
		/// <param name="sName">Name prefix of the enums. For example in CA80 "renderV" (enu4V)</param>
		/// <param name="sLabels">List of Labels. In CA80 "Enums4.en-US.strings"</param>
		/// <returns>List of TLO's</returns>
		protected	CTLO[]	CreateEnumItems2(string sName, string[] sLabels)
		{
			// Same hole handling as CreateEnumItems(string, string[]), producing two-byte Enum2
			// values.
			int iCount = 0;
			for(int i=0; i<sLabels.Length; i++)
				if(sLabels[i] != null)
					iCount ++;

			CTLO[] enumitems = new CTLO[iCount];

			int j=0;
			for(int i=0; i<sLabels.Length; i++)
			{
				if(sLabels[i] != null)
				{
					// The index passes through byte before ushort, so values stay within 0 to 255
					// even though Enum2 holds two bytes.
					CTLOvariable var = new CTLOvariable(sName + i,
						new CAttrVarLabel(sLabels[i]),
						new CAttrVarValueEnum2((ushort) ((byte) i))
						);
					AddTlo(var);
					enumitems[j++] = var;
				}
			}
			return enumitems;
		}

		internal CAttrVarEnums	CreateBitEnum2Items(enumTLO enumbegin, enumTLO enumend)
		{
			// Bit values are taken from the label table; Convert.ToUInt16 throws OverflowException
			// for a value below 0 or above 65535.
			int		begin		= (int)enumbegin;
			int		end			= (int)enumend;
			CTLO[]	enumitems	= new CTLO[end-begin+1];

			int		j			= 0;
			for(int i=begin; i<=end; i++, j++)
				enumitems[j]= AddVariable((enumTLO)i, new CAttrVarValueBitEnum2(Convert.ToUInt16(_cLabelList.GetValue((enumTLO)i))));

			return new CAttrVarEnums(enumitems);
		}
		internal CAttrVarEnums	CreateBitEnum1Items(enumTLO enumbegin, enumTLO enumend)
		{
			// Convert.ToByte throws OverflowException for a label value below 0 or above 255.
			int		begin		= (int)enumbegin;
			int		end			= (int)enumend;
			CTLO[]	enumitems	= new CTLO[end-begin+1];

			int		j			= 0;
			for(int i=begin; i<=end; i++, j++)
				enumitems[j]= AddVariable((enumTLO)i, new CAttrVarValueBitEnum1(Convert.ToByte(_cLabelList.GetValue((enumTLO)i))));

			return new CAttrVarEnums(enumitems);
		}

		protected CTLO[]		CreateBitEnum2Items(string sName, string[] sLabels)
		{
			int iCount = 0;
			for(int i=0; i<sLabels.Length; i++)
				if(sLabels[i] != null)
					iCount ++;

			CTLO[] enumitems = new CTLO[iCount];

			int j=0;
			// iBit doubles at every array position, holes included, so each label keeps the bit of
			// its index: {"a", null, "c"} gives values 1 and 4. Convert.ToUInt16 throws once iBit
			// reaches 65536, so at most sixteen positions can carry a label.
			for(int i=0, iBit=1; i<sLabels.Length; i++, iBit*=2)
			{
				if(sLabels[i] != null)
				{
					CTLOvariable var = new CTLOvariable(sName + i,
						new CAttrVarLabel(sLabels[i]),
						new CAttrVarValueBitEnum2(Convert.ToUInt16(iBit))
						);
					AddTlo(var);
					enumitems[j++] = var;
				}
			}
			return enumitems;
		}
		// ********************************************************************************
		//						VarValueToType
		// ********************************************************************************
		internal virtual CAttrVarType	VarValueToType(CAttrVarValue attrvarvalue)
		{
			// The tests run in order and the first matching is test wins, so a value class
			// deriving from one tested earlier gets that earlier mapping. A value of any unlisted
			// class, or null, gives null, and then AddVariable creates neither a type nor a
			// default validity.
			CAttrVarType	resulttype = null;

			if(attrvarvalue is CAttrVarValueAsciiString)
				resulttype = new CAttrVarType(Types.tParamType.eTPString, typeof(Types.IParamValueStringAscii));
			else 
				if(attrvarvalue is CAttrVarValuePackedAsciiString)
				resulttype = new CAttrVarType(Types.tParamType.eTPString, typeof(Types.IParamValueStringPackedAscii));
			else
				if(attrvarvalue is CAttrVarValueReal4)
				resulttype = new CAttrVarType(Types.tParamType.eTPFloat,  typeof(Types.IAttrValueReal4));
			else
				if(attrvarvalue is CAttrVarValueUInt1)
				resulttype = new CAttrVarType(Types.tParamType.eTPUnsignedInteger, typeof(Types.IAttrValueUnsignedInteger1));
			else
				if(attrvarvalue is CAttrVarValueUInt2)
				resulttype = new CAttrVarType(Types.tParamType.eTPUnsignedInteger, typeof(Types.IAttrValueUnsignedInteger2));
			else
				if(attrvarvalue is CAttrVarValueUInt3)
				resulttype = new CAttrVarType(Types.tParamType.eTPUnsignedInteger, typeof(Types.IAttrValueUnsignedInteger3));
			else
				if(attrvarvalue is CAttrVarValueUInt4)
				resulttype = new CAttrVarType(Types.tParamType.eTPUnsignedInteger, typeof(Types.IAttrValueUnsignedInteger4));
			else
				if(attrvarvalue is CAttrVarValueInt1)
				resulttype = new CAttrVarType(Types.tParamType.eTPSignedInteger, typeof(Types.IAttrValueSignedInteger1));
			else
				if(attrvarvalue is CAttrVarValueInt4)
				resulttype = new CAttrVarType(Types.tParamType.eTPSignedInteger, typeof(Types.IAttrValueSignedInteger4));
			else
				if(attrvarvalue is CAttrVarValueEnum1)
				resulttype = new CAttrVarType(Types.tParamType.eTPEnumeration, typeof(Types.IAttrValueEnum1));
			else
				if(attrvarvalue is CAttrVarValueEnum2)
				resulttype = new CAttrVarType(Types.tParamType.eTPEnumeration, typeof(Types.IAttrValueEnum2));
			else
				if(attrvarvalue is CAttrVarValueBitEnum1)
				resulttype = new CAttrVarType(Types.tParamType.eTPBitEnumeration, typeof(Types.IAttrValueBitEnum1));
			else
				if(attrvarvalue is CAttrVarValueBitEnum2)
				resulttype = new CAttrVarType(Types.tParamType.eTPBitEnumeration, typeof(Types.IAttrValueBitEnum2));
			else
				if(attrvarvalue is CAttrVarValueDate)
				resulttype = new CAttrVarType(Types.tParamType.eTPDate, typeof(Types.IParamValueDate));
			else
				if(attrvarvalue is CAttrVarValueTimeValue4)
				resulttype = new CAttrVarType(Types.tParamType.eTPTime, typeof(Types.IParamValueTimeValue));
			else
				if(attrvarvalue is CAttrVarValueOctetString)
				resulttype = new CAttrVarType(Types.tParamType.eTPString, typeof(Types.IParamValueStringOctet));
			else
				if(attrvarvalue is CAttrVarValueUInt4Password)
				resulttype = new CAttrVarType(Types.tParamType.eTPUnsignedInteger, typeof(Types.IParamValueStringPassword));
			else
				if(attrvarvalue is CAttrVarValuePassword)
				resulttype = new CAttrVarType(Types.tParamType.eTPString, typeof(Types.IParamValueStringPassword));
			else
				if(attrvarvalue is CAttrVarValueUInt4IPV4Address)
				resulttype = new CAttrVarType(Types.tParamType.eTPUnsignedInteger, typeof(Types.IParamValueStringAscii));
			else
				if(attrvarvalue == null)
				resulttype = null;

			return resulttype;
		}
		private CAttrVarHandling	CreateHandling(Types.eHandling handling)
		{
			CAttrVarHandling resulthandling = null;
			// eHandling.None yields no handling attribute at all instead of one holding None.
			if(handling != Types.eHandling.None)
				resulthandling = new CAttrVarHandling(handling);

			return resulthandling;
		}
		/// <summary>
		/// Creates a variable, 
		/// if the attribute value is of a basic type then the type is automatically computed from the variablevalue, 
		/// the attribute validity will always created if the type is created
		/// </summary>
		/// <param name="indexcount">Anzahl der Indizes (0, 1, 2)</param>
		/// <param name="index1">Wert des Index 1</param>
		/// <param name="index2">Wert des Index 2</param>
		internal CTLOvariable AddVariable(
			CAttrVarHandling	aHandling ,			//!< Storage CAttrHandling object, when NULL it is ignored.
			enumTLO				tlo,				//!< Storage enumTLO
			int					indexcount,
			int					index1,
			int					index2,
			bool				bIndexLabel,
			int					iLabelIndexOffset,	//!< Could be negative used to remove dependency on the index in i.e. partner EDD's		
			CAttrVarUnit		attrvarunit,		
			CAttrVarValue		attrvarvalue,		
			CAttrVarEnums		attrenums,	
			CAttrVarValidity	attrvarvalidity,
			params enumTLO[]	range)
		{
			CTLOvariable		result	= null;
			CAttrVarType		attrType= null;
			CAttrVarRange		attrrangeValue= null;

			//-------------------------------------------
			// Bildet Namen aus Objektenum und Indexes
			string sName = null;
			// indexcount must be 0, 1 or 2; any other count leaves sName null, and AddTlo then
			// throws when it uses the null name as a map key.
			switch(indexcount)
			{
				case 0: 
					sName = CConsts.GetEnumDescription(tlo);
					break;
				case 1: 
					sName = CConsts.GetEnumDescription(tlo, index1);
					break;
				case 2: 
					sName = CConsts.GetEnumDescription(tlo, index1, index2);
					break;
			}

			attrType	= VarValueToType(attrvarvalue);
			// A default validity of true is created only when a type could be derived; an explicit
			// validity is always kept.
			if(attrType != null && attrvarvalidity == null)
				attrvarvalidity= new CAttrVarValidity(true);

			//-------------------------------------
			// Ranges
			if(range != null && range.Length > 0)
			{
				CTLO[] varvals2  = new CTLO[range.Length];
				for(int i=0; i<range.Length; i++)
					varvals2[i] = GetTlo(range[i]);

				attrrangeValue = new CAttrVarRange(varvals2);
			}

			CAttrVarLabel	labelattr;

			// Indexed labels use only index1 plus iLabelIndexOffset, even for two indexes; an
			// offset of -1 with index1 = 3 gives the label merged with " 2". Every overload in
			// this class passes false, so they all take the plain label.
			if(bIndexLabel)
			{
				switch(indexcount)
				{
					case 0:
						labelattr = null;
						break;
					case 1:
					case 2:
						labelattr = new CAttrVarLabel(GetLabel(tlo, index1 + iLabelIndexOffset));
						break;
					default:
						labelattr = null;
						break;
				}
			}
			else
			{
				labelattr = new CAttrVarLabel(_cLabelList.GetLabel(tlo));
			}

			if(attrvarvalue != null)
			{
				// The value is told its enum before the variable exists; nothing is done here when
				// there is no value.
				attrvarvalue.SetTLO(tlo);

				if(aHandling != null)
				{
					// The value becomes read-only only when handling includes Read, excludes Write
					// and is marked Constant; a null handling leaves ReadOnly as the value had it.
					if((aHandling.GetValue() & Types.eHandling.Read) != Types.eHandling.None
					&& (aHandling.GetValue() & Types.eHandling.Write) == Types.eHandling.None
					&& aHandling.Constant == true)
						attrvarvalue.ReadOnly = true;
				}
			}

			// A help attribute is always created, using the label table's help text for the enum.
			result = new CTLOvariable(sName,										//- (Std) Name
									  labelattr,									//- (Optional) Label
				                      new CAttrVarHelp(_cLabelList.GetHelpLabel(tlo)),	//- (Optional) Help
									  aHandling,									//- Kind & Handling
				                      attrvarvalidity,								//- Dynamic/Constant/Local & Readonly
									  attrrangeValue,
									  attrvarunit,									//- (Optional) Unit
									  attrType,										//- Variable type
                                    attrvarvalue,                                   //- A Value (Optional), it can contain a reference that read/write a value
                                    attrenums);


			AddTlo(result); 

			return result;
		}
		//-----
		internal CTLOvariable AddVariable(
			enumTLO				tlo,				//!< Storage enumTLO
			CAttrVarValue		attrvarvalue,		
			CAttrVarHandling	aHandling ,			//!< Storage CAttrHandling object, when NULL it is ignored.
			CAttrVarUnit		attrvarunit,		
			CAttrVarValidity	attrvarvalidity,
            CAttrVarEnums		attrenums,
			params enumTLO[]	range
			)
		{
			// Argument-reordering overload with no indexes and a plain label; the remaining
			// overloads below differ only in which attributes they forward and whether handling
			// arrives as an enum through CreateHandling or as a ready object.
			return AddVariable(aHandling, tlo, 0, 0, 0, false, 0, attrvarunit, attrvarvalue, attrenums, attrvarvalidity, range);
		}
		//-----
		internal CTLOvariable	AddVariable(enumTLO tlo, CAttrVarValidity attrvarvalid )
		{
			// Creates a variable with no value, so no type is derived and only the given validity
			// is stored.
			return AddVariable(null, tlo, 0, 0, 0, false, 0, null, null, null, attrvarvalid, null);
		}
		//-----
		internal CTLOvariable	AddVariable(enumTLO tlo, Types.eHandling handling, CAttrVarValue attrvarvalue, CAttrVarEnums attrenums)
		{
			return AddVariable(CreateHandling(handling), tlo, 0, 0, 0, false, 0, null, attrvarvalue, attrenums, null);
		}
		//-----
		internal CTLOvariable	AddVariable(enumTLO tlo, CAttrVarHandling ahandling, 
									 CAttrVarValue attrvarvalue, CAttrVarEnums attrenums)
		{
			return AddVariable(ahandling, tlo, 0, 0, 0, false, 0, null, attrvarvalue, attrenums, null);
		}
		//-----
		internal CTLOvariable	AddVariable(enumTLO tlo, Types.eHandling handling, CAttrVarUnit attrvarunit, 
			CAttrVarValue attrvarvalue, params enumTLO[] range)
		{
			return AddVariable(CreateHandling(handling), tlo, 0, 0, 0, false, 0, attrvarunit, attrvarvalue, null, null, range);
		}
		//-----
		internal CTLOvariable	AddVariable(enumTLO tlo, CAttrVarHandling ahandling, 
			CAttrVarUnit attrvarunit, CAttrVarValue attrvarvalue, params enumTLO[] range)
		{
			return AddVariable(ahandling, tlo, 0, 0, 0, false, 0, attrvarunit, attrvarvalue, null, null, range);
		}
		//-----
		internal CTLOvariable	AddVariable(enumTLO tlo, Types.eHandling handling, 
			CAttrVarValue attrvarvalue, params enumTLO[] range)
		{
			return AddVariable(CreateHandling(handling), tlo, 0, 0, 0, false, 0, null, attrvarvalue, null, null, range);
		}
		//-----
		internal CTLOvariable	AddVariable(enumTLO tlo, CAttrVarHandling ahandling, 
			CAttrVarValue attrvarvalue, params enumTLO[] range)
		{
			return AddVariable(ahandling, tlo, 0, 0, 0, false, 0, null, attrvarvalue, null, null, range);
		}
		//-----
		internal CTLOvariable	AddVariable(enumTLO tlo,
			CAttrVarValue attrvarvalue)
		{
			return AddVariable(null, tlo, 0,0,0, false, 0, null, attrvarvalue, null, null);
		}
		internal CTLOvariable	AddVariable(enumTLO tlo)
		{
			return AddVariable(null, tlo, 0,0,0, false, 0, null, null, null, null);
		}
		internal CTLOvariable	AddVariable(enumTLO tlo, Types.eHandling handling,
			CAttrVarValue attrvarvalue)
		{
			return AddVariable(CreateHandling(handling), tlo, 0,0,0, false, 0, null, attrvarvalue, null, null);
		}
		//-----
		internal CTLOvariable	AddIndexVariable(
			enumTLO			tlo,
			int				index1,
			CAttrVarValidity attrvarvalidity,
			CAttrVarValue	attrvarvalue,
            CAttrVarEnums	attrenums)
		{
			// Single-index variants: the name is the enum description with index1, so one enum can
			// register many variables, one per index, as long as each index differs.
			return AddVariable(null, tlo, 1, index1, 0, false, 0, null, attrvarvalue, attrenums, attrvarvalidity);
		}
		internal CTLOvariable	AddIndexVariable(
			enumTLO				tlo,
			int					index1,
			CAttrVarValidity	attrvarvalidity,
			CAttrVarHandling	attrvarhandling,
			CAttrVarValue		attrvarvalue,
			CAttrVarEnums		attrenums)
		{
			return AddVariable(attrvarhandling, tlo, 1, index1, 0, false, 0, null, attrvarvalue, attrenums, attrvarvalidity);
		}
		//-----
		internal CTLOvariable	AddIndexVariable(
			enumTLO				tlo,
			int					index1,
			CAttrVarHandling	attrvarhandling,
			CAttrVarValue		attrvarvalue,
			CAttrVarEnums		attrenums)
		{
			return AddVariable(attrvarhandling, tlo, 1, index1, 0, false, 0, null, attrvarvalue, attrenums, null);
		}
		//-----
		internal CTLOvariable	AddIndexVariable(
			enumTLO				tlo,
			int					index1,
			CAttrVarValidity	attrvarvalidity,
			CAttrVarValue		attrvarvalue)
		{
			return AddVariable(null, tlo, 1, index1, 0 , false, 0, null, attrvarvalue, null, attrvarvalidity);
		}
		//-----
		internal CTLOvariable	AddIndexVariable(
			enumTLO				tlo,
			int					index1,
			CAttrVarValidity	attrvarvalidity,
			CAttrVarUnit		attrvarunit,
			CAttrVarValue		attrvarvalue)
		{
			return AddVariable(null, tlo, 1, index1, 0, false, 0, attrvarunit, attrvarvalue, null, attrvarvalidity);
		}
		//-----
		internal CTLOvariable	AddIndexVariable(
			enumTLO				tlo,
			int					index1,
			CAttrVarHandling	attrvarhandling,
			CAttrVarUnit		attrvarunit,
			CAttrVarValue		attrvarvalue)
		{
			return AddVariable(attrvarhandling, tlo, 1, index1, 0, false, 0, attrvarunit, attrvarvalue, null, null);
		}
		internal CTLOvariable	AddIndexVariable(
			enumTLO				tlo,
			int					index1,
			Types.eHandling handling,
			CAttrVarValue		attrvarvalue)
		{
			// Handling given as an enum goes through CreateHandling, so None produces no handling
			// attribute.
			return AddVariable(CreateHandling(handling), tlo, 1, index1, 0, false, 0, null, attrvarvalue, null, null);
		}
		internal CTLOvariable	AddIndexVariable(
			enumTLO				tlo,
			int					index1,
			CAttrVarHandling	ahandling,
			CAttrVarValue		attrvarvalue)
		{
			return AddVariable(ahandling, tlo, 1, index1, 0, false, 0, null, attrvarvalue, null, null);
		}
		//-----
		internal CTLOvariable	AddIndexVariable(
			enumTLO				tlo,
			int					index1,
			int					index2,
			CAttrVarValidity	attrvarvalidity,
			CAttrVarValue		attrvarvalue,
			CAttrVarEnums attrenums)
		{
			// Two-index variants: the name uses index1 and index2; the label stays the plain label
			// for the enum.
			return AddVariable(null, tlo, 2, index1, index2, false, 0, null, attrvarvalue, attrenums, attrvarvalidity);
		}
		internal CTLOvariable	AddIndexVariable(
			enumTLO				tlo,
			int					index1,
			int					index2,
			CAttrVarHandling	attrvarhandling,
			CAttrVarValue		attrvarvalue,
			CAttrVarEnums attrenums)
		{
			return AddVariable(attrvarhandling, tlo, 2, index1, index2, false, 0, null, attrvarvalue, attrenums, null);
		}
		//-----
		internal CTLOmethod		AddMethod(enumTLO tlo, CAttrMethodValidity attrValidity)
		{
			CTLOmethod result = null;

			// The name is the enum member's ToString() rather than CConsts.GetEnumDescription as
			// used for variables and menus; label and help texts are both read with GetLabel.
			result =new CTLOmethod(
				tlo.ToString(),
				new CAttrMethodLabel(_cLabelList.GetLabel(tlo)),
				new CAttrMethodHelp(_cLabelList.GetLabel(tlo)),
				attrValidity,
				new CAttrMethodExec()
				);

			AddTlo(result);

			return result;
		}
		//-----
		internal CTLOmethod		AddMethod(enumTLO tlo)
		{
			// Methods added this way get a validity of true.
			return AddMethod(tlo, new CAttrMethodValidity(true));
		}
		//-----
		internal CTLOmenu		AddMenu(
			enumTLO				tlo,
			CAttrMenuValidity	attrmenuvalidity,
			CAttrMenuStyle		attrmenustyle,
			Types.eMenuItemQualifier qual,
			params enumTLO[]	menuitems)
		{
			CTLOmenu			result		= null;
			CAttrMenuItems		attritems	= null;

			string				name;

			//---------------------------------
			// Bildet Namen 
			name = CConsts.GetEnumDescription(tlo);

			//-------------------------------------
			// Menuitems
			if(menuitems != null && menuitems.Length>0)
			{
				// Menu items are resolved by enum name now, so every item must be registered
				// before the menu; unresolved items are stored as null.
				CTLO[] varvals  = new CTLO[menuitems.Length];
				for(int i=0; i<menuitems.Length; i++)
					varvals[i] = GetTlo(menuitems[i]);

				attritems	= new CAttrMenuItems(varvals);
			}
			else
				attritems	= new CAttrMenuItems(new CTLO[] {});

			// The qualifier is set on the items attribute whether the list is empty or not;
			// AddMenuRO passes ReadOnly and the other overloads ReadWrite.
			attritems.SetMenuQualifiers(qual);

			// Menus get no help attribute; the validity and style may be null when a shorter
			// overload is used.
			result	=new CTLOmenu(
				name,
				new CAttrMenuLabel(_cLabelList.GetLabel(tlo)),
				null,
				attritems,
				attrmenuvalidity,
				attrmenustyle);

			AddTlo(result);

			return result;
		}
		//-----
		internal CTLOmenu		AddMenu(
			enumTLO				tlo,
			CAttrMenuStyle		attrmenustyle,
			params enumTLO[]	menuitems
			)
		{
			return AddMenu(tlo, null, attrmenustyle, Types.eMenuItemQualifier.ReadWrite, menuitems);
		}
		//-----
		internal CTLOmenu		AddMenuRO(
			enumTLO				tlo,
			params enumTLO[]	menuitems
			)
		{
			// Read-only menu with no validity and no style.
			return AddMenu(tlo, null, null, Types.eMenuItemQualifier.ReadOnly, menuitems);
		}
		//-----
		internal CTLOmenu		AddMenu(
			enumTLO				tlo,
			params enumTLO[]	menuitems
			)
		{
			return AddMenu(tlo, null, null, Types.eMenuItemQualifier.ReadWrite, menuitems);
		}
		//-----
		internal CTLOmenu AddMenu(
			enumTLO tlo,
			CAttrMenuValidity attrmenuvalidity,
			params enumTLO[] menuitems)
		{
			return AddMenu(tlo, attrmenuvalidity, null, Types.eMenuItemQualifier.ReadWrite, menuitems);
		}

		#region Attribute value helpfunctions

		internal CAttrVarValue GetAttrVarValue(enumTLO etlo, params int[] index)
		{
			CAttrVarValue attrvarvalue = null;
			// Returns null when the name is unknown, belongs to a menu or method, or the variable
			// has no value attribute of type CAttrVarValue.
			CTLOvariable tlo = GetTlo(CConsts.GetEnumDescription(etlo, index)) as CTLOvariable;
			if(tlo != null)
				attrvarvalue = tlo.GetAttr(AttributeTypes.Value) as CAttrVarValue;

			return attrvarvalue;
		}

		#endregion

		#endregion


	}
}
