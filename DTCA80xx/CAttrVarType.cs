/*
 * A constant attribute that records a variable's base parameter type and the .NET type of its
 * value. The enumerator count, byte size and range count are all reported as 0, and it provides no
 * single value or value text.
 */
using System;
using Types;

namespace DeviceDriver
{
    public class CAttrVarType : DeviceDriver.CAttr, Types.IAttrVariableType
    {
        Types.tParamType _BaseType = Types.tParamType.enPTInteger;
        System.Type _TypeOfValue = null;

        public CAttrVarType(Types.tParamType BaseType, System.Type TypeOfValue)
            : base((Int16)tAttributeIds.enAttrVarType)
        {
            this._BaseType = BaseType;
            this._TypeOfValue = TypeOfValue;

            // Set because a variable's type does not change at runtime.
            this.Constant = true; 		// type not variable
        }

        public CAttrVarType(CAttrVarType src)
            : base((CAttr)src)
        {
            this._BaseType = src._BaseType;
            // The Type object is shared with the source, which is harmless because System.Type
            // instances are immutable.
            this._TypeOfValue = src._TypeOfValue;
        }

        public override CAttr Copy()
        {
            return new CAttrVarType(this);
        }

        //#################################################
        // IAttrVariableType
        public Int16 GetEnumerators()
        {
            return 0;
        }
        public Types.tParamType GetBaseType()
        {
            return _BaseType;
        }
        public Int32 GetByteSize()
        {
            return 0;
        }
        public Int16 GetRanges()
        {
            return 0;
        }
        /// <summary>
        /// This has the same signature as object.GetType and hides it. Called through CAttrVarType
        /// or the interface, it returns the value type; called through an object reference, it
        /// returns CAttrVarType's runtime type.
        /// </summary>
        public System.Type GetType()
        {
            return _TypeOfValue;
        }

        // IAttrValueSingleValueBase
        public System.ValueType GetValueAnyType()
        {
            return null;
        }
        public string GetValueString()
        {
            return null;
        }
        //#################################################
    }
}
