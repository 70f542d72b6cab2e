/*
 * Computes a read/write handling value for a variable: either a fixed value passed to the
 * constructor, or a value derived from a comparison configured in the CAttrCompare base. When the
 * base calls OnVarsUpdate, the result of a value comparison, or of a logic combination of other
 * variables' handling, decides whether the _eSetMask bits are set in or cleared from the stored
 * handling. Flags are reset and observers notified through FireUpdate only on the first evaluation
 * or when the handling actually changes. The copy constructor carries over the handling and both
 * masks.
 */
using System;
using Types;

namespace DeviceDriver
{
    public class CAttrVarHandling : DeviceDriver.CAttrCompare, Types.IAttrValueHandling
    {
        /// <summary>
        /// Both RD and WR. XOR with a mask gives a clearing mask: with _eSetMask = WR,
        /// _ceHandlingAll ^ WR = RD, so "&amp;=" with it drops WR and keeps RD.
        /// </summary>
        const eHandling _ceHandlingAll = (eHandling)(((int)eHandling.RD) | ((int)eHandling.WR));
        eHandling _eHandling = _ceHandlingAll;
        eHandling _eCpMask = eHandling.WR;
        eHandling _eSetMask = eHandling.WR;

        public CAttrVarHandling(eHandling handling)
            : base((short)tAttributeIds.enAttrVarHandling)
        {
            _eHandling = handling;
        }

        public CAttrVarHandling(CTLOvariable varA, enumValueComparison enCp, CTLOvariable varB)
            : base((short)tAttributeIds.enAttrVarHandling, varA, enCp, varB)
        {
            // A comparison-driven instance starts from RD|WR with WR cleared, which leaves RD,
            // until the first OnVarsUpdate decides.
            _eHandling &= _ceHandlingAll ^ _eSetMask; // Reset
        }

        public CAttrVarHandling(CTLOvariable varA, enumValueComparison enCp, object oValueList)
            : base((short)tAttributeIds.enAttrVarHandling, varA, enCp, oValueList)
        {
            _eHandling &= _ceHandlingAll ^ _eSetMask; // Reset
        }

        public CAttrVarHandling(CTLOvariable varA, enumLogicComparison enCp, CTLOvariable varB)
            : base((short)tAttributeIds.enAttrVarHandling, varA, enCp, varB)
        {
            _eHandling &= _ceHandlingAll ^ _eSetMask; // Reset
        }

        public CAttrVarHandling(CAttrVarHandling src)
            : base((CAttrCompare)src)
        {
            this._eHandling = src._eHandling;
            this._eCpMask = src._eCpMask;
            this._eSetMask = src._eSetMask;
        }

        public override CAttr Copy()
        {
            return new CAttrVarHandling(this);
        }

        protected override void OnVarsUpdate()
        {
            bool bComp = false;
            eHandling Res = this._eHandling;

            if (_bCpValue)
            {
                bComp = CompareValues();
            }
            else
            {
                bool bComp0 = false;
                bool bComp1 = false;
                // Reads the attribute at this attribute's index on varA and casts it to
                // CAttrVarHandling, so that attribute must be of this class.
                eHandling Var0 = ((CAttrVarHandling)_varA.GetAttr(_eAttributeIdx)).GetValue();
                // True only when every bit of _eCpMask is present. With the mask WR, a Var0 of RD
                // gives false and a Var0 of RD|WR gives true.
                bComp0 = (Var0 & _eCpMask) == _eCpMask;
                // The second variable is consulted only for binary comparisons; otherwise bComp1
                // stays false when passed to CompareLogic.
                if (BinaryCompare())
                {
                    eHandling Var1 = ((CAttrVarHandling)_varB.GetAttr(_eAttributeIdx)).GetValue();
                    bComp1 = (Var1 & _eCpMask) == _eCpMask;
                }
                bComp = CompareLogic(bComp0, bComp1);
            }

            if (bComp)
            {
                // A passed comparison adds the set-mask bits and a failed one removes them; bits
                // outside _eSetMask keep their current state.
                Res |= this._eSetMask;
            }
            else
            {
                Res &= _ceHandlingAll ^ this._eSetMask;
            }

            // _bFirst forces one notification on the first evaluation even when Res equals the
            // initial handling.
            if (_bFirst || Res != this._eHandling)
            {
                this._enAttrFlags &= ~(tAttributeFlags.enAttrSimul);
                this._enParamFlags &= ~(tParamFlags.enFuzzyFlag);
                this._enParamFlags &= ~(tParamFlags.enMergedFlag);
                this._bFirst = false;
                this._eHandling = Res;
                base.FireUpdate();
            }
        }

        //#################################################
        // IAttrValueHandling
        public eHandling GetValue()
        {
            return this._eHandling;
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
            return null;
        }
        //#################################################
    }
}
