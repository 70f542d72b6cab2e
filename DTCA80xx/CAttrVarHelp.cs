/*
 * Holds a constant help text that can pack several language variants, and returns the variant for
 * the selected language through CAttrVarLabel.LangText, which handles fallback to the default
 * language. Changing the language id notifies observers only when the id really differs.
 */
using System;
using Types;

namespace DeviceDriver
{
    public class CAttrVarHelp : CAttr, Types.IAttrValueStringId
    {
        string _sHelpText = null;
        /// <summary>
        /// The language id starts at the shared default "en" and is changed only through
        /// SetLanguageId.
        /// </summary>
        string _sLangId = CAttrVarLabel._csLangIdDefault;

        public CAttrVarHelp(string sHelpText)
            : base((Int16)tAttributeIds.enAttrVarHelp)
        {
            this._sHelpText = sHelpText;
            this.Constant = true;
        }

        public CAttrVarHelp(CAttrVarHelp src)
            : base((CAttr)src)
        {
            // Only the text is copied. The copy's language id starts again at the default rather
            // than taking over the source's selection.
            this._sHelpText = src._sHelpText;
        }

        public override CAttr Copy()
        {
            return new CAttrVarHelp(this);
        }

        //#################################################
        // IAttrValueStringId
        public void SetLanguageId(string sLangId)
        {
            // Reselecting the current id sends no update.
            if (sLangId != _sLangId)
            {
                _sLangId = sLangId;
                FireUpdate();
            }
        }

        public string GetValue()
        {
            // The text is resolved on every call, so a language switch takes effect without
            // storing a per-language copy.
            return CAttrVarLabel.LangText(_sHelpText, _sLangId);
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
            return CAttrVarLabel.LangText(_sHelpText, _sLangId);
        }
        //#################################################
    }
}
