/*
 * A Boolean validity attribute that is either fixed or derived from a comparison set up in
 * CAttrCompare. OnVarsUpdate either compares values, or combines the validity of one or two other
 * variables with CompareLogic, and stores the result. Flags are reset and observers notified only
 * on the first evaluation or when the validity changes. Comparison-based instances start as
 * invalid.
 */
using System;
using Types;

namespace DeviceDriver
{
    public class CAttrVarValidity : DeviceDriver.CAttrCompare, Types.IAttrValueBoolean
    {
        bool _bValidity = true;

        public CAttrVarValidity(bool bValidity)
            : base((Int16)tAttributeIds.enAttrVarValidity)
        {
            this._bValidity = bValidity;
        }

        public CAttrVarValidity(CTLOvariable varA, enumValueComparison enCp, CTLOvariable varB)
            : base((Int16)tAttributeIds.enAttrVarValidity, varA, enCp, varB)
        {
            // Starts invalid until the first evaluation. _bFirst still forces a notification if
            // that evaluation also gives false.
            _bValidity = false;
        }

        public CAttrVarValidity(CTLOvariable varA, enumValueComparison enCp, object oValueList)
            : base((Int16)tAttributeIds.enAttrVarValidity, varA, enCp, oValueList)
        {
            _bValidity = false;
        }

        public CAttrVarValidity(CTLOvariable varA, enumLogicComparison enCp, CTLOvariable varB)
            : base((Int16)tAttributeIds.enAttrVarValidity, varA, enCp, varB)
		{
			_bValidity = false;
		}

        public CAttrVarValidity(CAttrVarValidity src)
            : base((CAttrCompare)src)
        {
            this._bValidity = src._bValidity;
        }

        public override CAttr Copy()
        {
            return new CAttrVarValidity(this);
        }

        protected override void OnVarsUpdate()
        {
            bool bComp = false;
            if (_bCpValue)
            {
                bComp = CompareValues();
            }
            else
            {
                // Reads the attribute at this attribute's index on varA and casts it to
                // CAttrVarValidity, so that attribute must be of this class.
                bool bComp0 = ((CAttrVarValidity)_varA.GetAttr(_eAttributeIdx)).GetValue();
                bool bComp1 = false;
                // For unary comparisons bComp1 stays false when passed to CompareLogic.
                if (BinaryCompare())
                {
                    bComp1 = ((CAttrVarValidity)_varB.GetAttr(_eAttributeIdx)).GetValue();
                }
                bComp = CompareLogic(bComp0, bComp1);
            }

            // Notifies on the first run, or only when the result differs from the stored validity.
            if (_bFirst || bComp != this._bValidity)
            {
                this._enAttrFlags &= ~(tAttributeFlags.enAttrSimul);
                this._enParamFlags &= ~(tParamFlags.enFuzzyFlag);
                this._enParamFlags &= ~(tParamFlags.enMergedFlag);
                this._bFirst = false;
                this._bValidity = bComp;
                FireUpdate();
            }
        }

        //#################################################
        // IAttrValueBoolean
        public bool GetValue()
        {
            return this._bValidity;
        }
        //#################################################

        //#################################################
        // IAttrValueSingleValueBase
        public System.ValueType GetValueAnyType()
        {
            return null;
        }
        public string GetValueString()
        {
            // Boolean.ToString gives "True" or "False".
            return this._bValidity.ToString();
        }
        //#################################################
    }
}
