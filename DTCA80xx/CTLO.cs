/*
 * Represents the top-level objects of a device description (menus, methods and variables), each
 * holding a fixed array of attributes indexed by attribute type id. Subclass constructors place
 * the given attributes in specific slots and leave the rest null, and every loop here skips null
 * slots. The copy constructor makes a deep copy that reuses any attribute already reporting a
 * copy, so attributes shared between objects stay shared among the copies. Each copied source
 * keeps a reference to its copy until ClearCopiedRef runs, so that call is needed before a new
 * copy pass. SetId, SetOnline, MarkDirty and Recalc pass the same operation on to each attached
 * attribute.
 */
namespace DeviceDriver
{
	using System;
    
    /// <summary>
    /// base object for all TLO objects (menues, variables)
    /// </summary>
    public class CTLO : IComparable
	{

		/// <summary>
		/// Size of the attribute array; GetAttr with an id outside 0 to 12 throws
		/// IndexOutOfRangeException.
		/// </summary>
		public const int _ciMaxAttributes = 13;
				
		private Types.eTLOKind _enKind = 0;
		private string _sIdName = string.Empty;
		private Int16 _shTloId = 0;



		// you may use an array declared in the global device description to avoid
		//  trailing behind multiple device descriptions.
		//
		protected CAttr[]	_CAttrs = new CAttr[_ciMaxAttributes];
		
		/// <summary>
		/// Set on a source object by the copy constructor to point at its copy, and cleared only by
		/// ClearCopiedRef.
		/// </summary>
		protected CTLO _CopiedRef = null;

		public CTLO(Types.eTLOKind eKind, string sIdName)
		{
			_enKind = eKind;
			_sIdName = sIdName;
		}
		/// <summary>
		/// Copies kind, name, id and attributes; if an attribute already reports a copy, that copy
		/// is reused instead of making a new one, so two objects sharing one attribute still share
		/// it after copying.
		/// </summary>
		public CTLO( CTLO src )
		{
			this._enKind 		= src._enKind;
			this._sIdName 		= src._sIdName;
			this._shTloId 		= src._shTloId;

			for( int i = 0; i < _ciMaxAttributes; i++ )
			{
                CAttr p = src._CAttrs[i];
                if (p != null)
                {
                    if (p.GetCopiedRef() != null)
                    {
                        _CAttrs[i] = p.GetCopiedRef();
                    }
                    else
                    {
                        _CAttrs[i] = p.Copy();
                    }
                }
			}

			// Records the copy on the source so later lookups in the same copy pass can find it.
			src._CopiedRef = this;
		}
		public CTLO GetCopiedRef()
		{
			return _CopiedRef;
		}
		/// <summary>
		/// Clears the copy marks on this object and its attributes, so the next copy pass makes
		/// fresh copies instead of reusing ones from an earlier pass.
		/// </summary>
		public void ClearCopiedRef()
		{
			_CopiedRef = null;
			for( int i = 0; i < _ciMaxAttributes; i++ )
			{
				CAttr p = _CAttrs[i];
				if( p != null )
				{
					p.ClearCopiedRef();
				}
			}
		}
		/// <summary>
		/// The id only reaches attributes attached at call time, which is why SetDisplayFormat and
		/// SetEditFormat call SetId again after adding one.
		/// </summary>
		public void SetId( Int16 shTloId )
		{
			_shTloId = shTloId;
			for( int i = 0; i < _ciMaxAttributes; i++ )
			{
				CAttr p = _CAttrs[i];
				if( p != null )
				{
					_CAttrs[i].SetTloId( _shTloId );
				}
			}
		}
		
		/// <summary>
		/// Returns null here; subclasses override it to return a deep copy built by their copy
		/// constructor.
		/// </summary>
		public virtual CTLO Copy()
		{
			return null;
		}
                
		/// <summary>
		/// Indexes the array directly with no bounds check and returns null for an empty slot.
		/// </summary>
		public CAttr GetAttr(Int16 iAttributeTypeId)
		{
			return _CAttrs[iAttributeTypeId];
		}
		public void SetOnline() 
		{
			for( int i = 0; i < _ciMaxAttributes; i++ )
			{	
				CAttr p = _CAttrs[i];
	            // Attributes with SingleStorage set keep their current online state.
	            if( p != null && !p.SingleStorage )
				{
					_CAttrs[i].OnOffline = Types.eOnOfflineIdx.ON;
				}
			}
		}
		public void MarkDirty()
		{
			for( int i = 0; i < _ciMaxAttributes; i++ )
			{	
				CAttr p = _CAttrs[i];
	            if( p != null )
				{
					p.MarkDirty();
				}
			}
		}
        public void Recalc()
        {
            for (int i = 0; i < _ciMaxAttributes; i++)
            {
                CAttr p = _CAttrs[i];
                if (p != null)
                {
                    p.Recalc();
                }
            }
        }
		#region Properties
		public string Name
		{
			get { return _sIdName; }
		}
		public Int16 TloId
		{
			get { return _shTloId; }
		}
		public Types.eTLOKind Kind
		{
			get { return _enKind; }
		}
		#endregion

        #region IComparable implementation
        /// <summary>
        /// Orders by id name with culture-sensitive string.Compare; an obj that is not a CTLO
        /// throws InvalidCastException.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            return string.Compare(this._sIdName, ((CTLO)obj)._sIdName);
        }
        #endregion
    }

    /// <summary>
    /// TLO menu
    /// </summary>
    public class CTLOmenu : CTLO
    {
        /// <summary>
        /// Menu slots are 0 label, 1 help, 2 items, 3 validity and 5 style; slot 4 is left empty.
        /// </summary>
        public CTLOmenu(string sIdName, 
            CAttrMenuLabel attrMenuLabel,
            CAttrMenuHelp attrMenuHelp,
            CAttrMenuItems attrMenuItems,
            CAttrMenuValidity attrMenuValidity,
            CAttrMenuStyle attrMenuStyle)
            : base(Types.eTLOKind.menu, sIdName)
        {
            _CAttrs[0] = attrMenuLabel;
            _CAttrs[1] = attrMenuHelp;
            _CAttrs[2] = attrMenuItems;
            _CAttrs[3] = attrMenuValidity;
            _CAttrs[5] = attrMenuStyle;
        }
        /// <summary>
        /// Help and validity slots stay null in this overload.
        /// </summary>
        public CTLOmenu(string sIdName,
            CAttrMenuLabel attrMenuLabel,
            CAttrMenuItems attrMenuItems, 
            CAttrMenuStyle attrMenuStyle)
            : base(Types.eTLOKind.menu, sIdName)
        {
            _CAttrs[0] = attrMenuLabel;
            _CAttrs[2] = attrMenuItems;
            _CAttrs[5] = attrMenuStyle;
        }
        public CTLOmenu(string sIdName, CAttrMenuLabel attrMenuLabel, CAttrMenuItems attrMenuItems)
            : base(Types.eTLOKind.menu, sIdName)
        {
            _CAttrs[0] = attrMenuLabel;
            _CAttrs[2] = attrMenuItems;
        }
        public CTLOmenu(CTLOmenu src)
            : base(src)
        {
        }

        public override CTLO Copy()
        {
			CTLOmenu newObject = new CTLOmenu(this);
            return newObject;
        }
    }

    /// <summary>
    /// TLO method
    /// </summary>
    public class CTLOmethod : CTLO
    {
        /// <summary>
        /// Method slots are 0 label, 1 help, 2 execution and 3 validity.
        /// </summary>
        public CTLOmethod(string sName, 
            CAttrMethodLabel attrMetLabel,
            CAttrMethodHelp attrMetHelp,
            CAttrMethodValidity attrMetValid,
            CAttrMethodExec attrMetExec)
            : base(Types.eTLOKind.method, sName)
        {
            _CAttrs[0] = attrMetLabel;
            _CAttrs[1] = attrMetHelp;
            _CAttrs[3] = attrMetValid;
            _CAttrs[2] = attrMetExec;
        }
        public CTLOmethod(CTLOmethod src)
            : base(src)
        {
        }
        public override CTLO Copy()
        {
		    CTLOmethod newObject = new CTLOmethod(this);
            return newObject;
        }

    }

    /// <summary>
    /// TLO variable
    /// </summary>
    public class CTLOvariable : CTLO
    {
        /// <summary>
        /// Variable slots are 0 label, 1 help, 2 handling, 3 validity, 4 range, 5 unit, 6 type and
        /// 7 value; 8 holds enums, 9 the edit format and 10 the display format.
        /// </summary>
        public CTLOvariable(string sName, 
            CAttrVarLabel attrVarLabel,
            CAttrVarHelp attrVarHelp,
            CAttrVarHandling attrVarHand,
            CAttrVarValidity attrVarValid,
            CAttrVarRange attrVarRange,
            CAttrVarUnit attrVarUnit,
            CAttrVarType attrVarType,
            CAttrVarValue attrVarValue)
            : base(Types.eTLOKind.variable, sName)
        {
            _CAttrs[0] = attrVarLabel;
            _CAttrs[1] = attrVarHelp;
            _CAttrs[2] = attrVarHand;
            _CAttrs[3] = attrVarValid;
            _CAttrs[4] = attrVarRange;
            _CAttrs[5] = attrVarUnit;
            _CAttrs[6] = attrVarType;
            _CAttrs[7] = attrVarValue;
        }

		public CTLOvariable(string sName,
			CAttrVarLabel attrVarLabel,
			CAttrVarHelp attrVarHelp,
			CAttrVarHandling attrVarHand,
			CAttrVarValidity attrVarValid,
			CAttrVarRange attrVarRange,
			CAttrVarUnit attrVarUnit,
			CAttrVarType attrVarType,
			CAttrVarValue attrVarValue,
			CAttrVarEnums attrVarEnums)
			: base(Types.eTLOKind.variable, sName)
		{
			_CAttrs[0] = attrVarLabel;
			_CAttrs[1] = attrVarHelp;
			_CAttrs[2] = attrVarHand;
			_CAttrs[3] = attrVarValid;
			_CAttrs[4] = attrVarRange;
			_CAttrs[5] = attrVarUnit;
			_CAttrs[6] = attrVarType;
			_CAttrs[7] = attrVarValue;
			_CAttrs[8] = attrVarEnums;
		}

        /// <summary>
        /// The shorter overloads fill only the slots they receive and leave every other slot null.
        /// </summary>
        public CTLOvariable(string sName, CAttrVarLabel attrVarLabel,
            CAttrVarHelp attrVarHelp,
            CAttrVarValue attrVarValue)
            : base(Types.eTLOKind.variable, sName)
        {
            _CAttrs[0] = attrVarLabel;
            _CAttrs[1] = attrVarHelp;
            _CAttrs[7] = attrVarValue;
        }
        public CTLOvariable(string sName, 
            CAttrVarLabel attrVarLabel,
            CAttrVarValue attrVarValue)
            : base(Types.eTLOKind.variable, sName)
        {
            _CAttrs[0] = attrVarLabel;
            _CAttrs[7] = attrVarValue;
		}
        public CTLOvariable(string sName,
            CAttrVarValue attrVarValue)
            : base(Types.eTLOKind.variable, sName)
        {
            _CAttrs[7] = attrVarValue;
        }
        public CTLOvariable(string sName,
            CAttrVarLabel attrVarLabel)
            : base(Types.eTLOKind.variable, sName)
        {
            _CAttrs[0] = attrVarLabel;
        }
        public CTLOvariable(CTLOvariable src)
            : base(src)
        {
        }

        public override CTLO Copy()
        {
        	CTLOvariable newObject = new CTLOvariable(this);
            return newObject;
        }

        public void SetDisplayFormat(CAttr displayFormatAttribute)
        {
            // Accepted only when the attribute's type id is 10; anything else is ignored without
            // error.
            if (displayFormatAttribute != null && displayFormatAttribute.AttributeTypeId == 10)
            {
                _CAttrs[10] = displayFormatAttribute;
                // Reapplies the current id so the newly attached attribute receives it.
                SetId(TloId);
            }
        }

        public void SetEditFormat(CAttr editFormatAttribute)
        {
            // Accepted only when the attribute's type id is 9; anything else is ignored without
            // error.
            if (editFormatAttribute != null && editFormatAttribute.AttributeTypeId == 9)
            {
                _CAttrs[9] = editFormatAttribute;
                SetId(TloId);
            }
        }

        #region IComparable implementation
        /// <summary>
        /// Compares by label value when slot 0 holds a CAttrVarLabel, otherwise by id name; a
        /// variable without a label therefore compares its name against the other object's label.
        /// </summary>
        public override int CompareTo(object obj)
        {
            string myName = this.Name, objName = ((CTLO)obj).Name;
            if (this._CAttrs[0] is CAttrVarLabel)
                myName = ((CAttrVarLabel)this._CAttrs[0]).GetValue();
            if (((CTLO)obj).GetAttr(0) is CAttrVarLabel)
                objName = ((CAttrVarLabel)((CTLO)obj).GetAttr(0)).GetValue();
            return string.Compare(myName, objName);
        }
        #endregion
    }
}
