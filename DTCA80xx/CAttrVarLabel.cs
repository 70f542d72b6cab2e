/*
 * Stores label text that packs language variants as "default|id|text|id|text", with "||" standing
 * for a literal separator, and picks the variant for the current language id. LangText looks up
 * the id, then falls back to "en", then to the text before the first separator. GetLangText and
 * GetLangTextFrom find and cut a section, using FindSeparatorPos to skip doubled separators.
 * SplitLangTexts and MergeLangTexts turn texts into per-language tables and join two of them
 * language by language. The static helpers are also used by the help and unit attributes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Types;

namespace DeviceDriver
{
    public class CAttrVarLabel : DeviceDriver.CAttr, Types.IAttrValueStringId
    {
        /// <summary>
        /// Default language id, shared by the help and unit attributes as their initial selection
        /// and as the fallback in LangText.
        /// </summary>
        internal const string _csLangIdDefault = "en";
        internal const string _csLangIdSeparator = "|";

        /// <summary>
        /// Protected so that the referencing subclasses can overwrite it with text taken from
        /// another variable.
        /// </summary>
        protected string _sLabelText = null;
        string _sLangId = _csLangIdDefault;

        public CAttrVarLabel(string sLabelText)
            : base((Int16)tAttributeIds.enAttrVarLabel)
        {
            this._sLabelText = sLabelText;

            this.Constant = true;
        }

        public CAttrVarLabel(CAttrVarLabel src)
            : base((CAttr)src)
        {
            this._sLabelText = src._sLabelText;
        }

        public override CAttr Copy()
        {
            return new CAttrVarLabel(this);
        }

        //#################################################
        // IAttrValueStringId
        public void SetLanguageId(string sLangId)
        {
            if (sLangId != _sLangId)
            {
                _sLangId = sLangId;
                FireUpdate();
            }
        }
        //#################################################

        internal static string LangText(string sText, string sLang)
        {
            // A request for "jp" is served as if the default id had been asked for.
            if (sLang == "jp")
            {
                sLang = CAttrVarLabel._csLangIdDefault;
            }
            if (sText == null)
            {
                sText = string.Empty;
            }
            if (sLang == null)
            {
                sLang = string.Empty;
            }

            // Example: for "Speed|de|Tempo" and "de", GetLangText finds "|de|" at 5 and returns
            // "Tempo". For "fr" no "|fr|" or "|en|" exists, so the text up to the first separator,
            // "Speed", is returned. An explicitly empty variant also falls through.
            string sRetText = GetLangText(sText, sLang);
            if (sRetText == string.Empty)
            {
                sRetText = GetLangText(sText, CAttrVarLabel._csLangIdDefault);
                if (sRetText == string.Empty)
                {
                    sRetText = GetLangTextFrom(sText, 0);
                }
            }

            return sRetText;
        }

        private static System.Collections.Hashtable SplitLangTexts(string sText)
        {
            System.Collections.Hashtable lstLangText = new System.Collections.Hashtable();

            if (sText == null)
            {
                sText = string.Empty;
            }

            // When the text begins with a separator the position is 0, and no default-language
            // entry is made here.
            int iPosSplit = FindSeparatorPos(sText, 0);
            string sLang = CAttrVarLabel._csLangIdDefault;
            string sText0 = string.Empty;
            if (iPosSplit != 0)
            {
                // text before the first separator, store it under the default language id
                sText0 = sText.Substring(0, iPosSplit);
                lstLangText.Add(sLang, sText0);
            }

            // Each pass reads an "id|text" pair. Example "A|de|B": "A" is stored under "en", the
            // id is "de" (4 to 5), and the text "B" runs to the end.
            iPosSplit = iPosSplit + 1;
            while (iPosSplit < sText.Length)
            {
                // ok search for next text
                int iPos1 = FindSeparatorPos(sText, iPosSplit);
                // An id with no closing separator ends parsing, so a trailing fragment is dropped.
                if (iPos1 >= sText.Length)
                {
                    break;
                }
                sLang = sText.Substring(iPosSplit, (iPos1 - iPosSplit));

                iPosSplit = FindSeparatorPos(sText, iPos1 + 1);
                sText0 = sText.Substring(iPos1 + 1, (iPosSplit - iPos1 - 1));
                // When an id repeats, the later text replaces the earlier one.
                if (lstLangText.ContainsKey(sLang))
                {
                    lstLangText[sLang] = sText0;
                }
                else
                {
                    lstLangText.Add(sLang, sText0);
                }
                iPosSplit = iPosSplit + 1;
            }

            // Guarantees a default entry, which MergeLangTexts reads unconditionally.
            if (!lstLangText.ContainsKey(CAttrVarLabel._csLangIdDefault))
            {
                lstLangText.Add(CAttrVarLabel._csLangIdDefault, string.Empty);
            }

            return lstLangText;
        }

        /// <summary>
        /// For each language in the first text, appends the second text's variant for that
        /// language, or the second's default variant when it has none. Languages present only in
        /// the second text are added unchanged. Example: "A|de|B" merged with "X" gives en "AX" and
        /// de "BX", output as "|en|AX|de|BX" in Hashtable order, which need not match input order.
        /// </summary>
        public static string MergeLangTexts(string sText1, string sText2)
        {
            System.Collections.Hashtable LstLangText1 = SplitLangTexts(sText1);
            System.Collections.Hashtable LstLangText2 = SplitLangTexts(sText2);
            System.Collections.Hashtable LstLangTextM = new System.Collections.Hashtable();
            string sLang = LstLangText2[CAttrVarLabel._csLangIdDefault].ToString();
            foreach (string key in LstLangText1.Keys)
            {
                string sText = LstLangText1[key].ToString();
                if (LstLangText2.ContainsKey(key))
                {
                    sText += LstLangText2[key].ToString();
                    // Removing matched ids leaves only second-text-only languages for the next
                    // loop.
                    LstLangText2.Remove(key);
                }
                else
                {
                    // when not available use default sLang
                    sText += sLang;
                }

                LstLangTextM.Add(key, sText);
            }
            foreach (string key in LstLangText2.Keys)
            {
                LstLangTextM.Add(key, LstLangText2[key]);
            }

            StringBuilder result = new StringBuilder();
            foreach (string key in LstLangTextM.Keys)
            {
                result.Append(CAttrVarLabel._csLangIdSeparator);
                result.Append(key);
                result.Append(CAttrVarLabel._csLangIdSeparator);
                result.Append(LstLangTextM[key].ToString());
            }
            return result.ToString();
        }

        private static string GetLangText(string sText, string sLang)
        {
            if (sText == null)
            {
                sText = string.Empty;
            }
            if (sLang == null)
            {
                sLang = string.Empty;
            }
            string sRetLabel = string.Empty;
            // The id is wrapped in separators so that a bare "de" inside a text does not match.
            sLang = _csLangIdSeparator + sLang + _csLangIdSeparator;
            int i = sText.IndexOf(sLang);
            if (i >= 0)
            {
                sRetLabel = GetLangTextFrom(sText, (i + sLang.Length));
            }

            return sRetLabel;
        }

        /// <summary>
        /// Returns the index of the next single separator at or after iPos, skipping "||" pairs, or
        /// sText.Length when there is none. Example "a||b|c" from 0: the pair at 1 is skipped, the
        /// search resumes at 3, and 4 is returned.
        /// </summary>
        private static int FindSeparatorPos(string sText, int iPos)
        {
            bool bSearch = true;
            while (bSearch && (iPos < sText.Length))
            {
                int iPos1 = sText.IndexOf(_csLangIdSeparator, iPos);
                if (iPos1 < 0)
                {
                    bSearch = false;
                    iPos = sText.Length;
                }
                else
                {
                    iPos = iPos1;
                    if ((((iPos1 + 1) < sText.Length) && (sText.Substring((iPos1 + 1), 1) == _csLangIdSeparator)))
                    {
                        // double found some have to be replaced
                        // found but has to be continued
                        iPos = iPos + 2;
                    }
                    else
                    {
                        bSearch = false;
                    }

                }
            }
            // Still searching means the scan ran past the end right after skipping a pair, so the
            // end of the text is returned.
            if (bSearch)
            {
                iPos = sText.Length;
            }
            return iPos;
        }
        private static string GetLangTextFrom(string sText, int idx)
        {
            if (sText == null)
            {
                sText = string.Empty;
            }
            // Searching from idx + 1 includes the character at idx even when it is a separator;
            // this is why text starting with "|" yields a section beginning with "|".
            int iPos1 = FindSeparatorPos(sText, (idx + 1));

            string sLangText = sText.Substring(idx, (iPos1 - idx));
            // double separators must be replaced by one
            sLangText = sLangText.Replace("||", "|");


            return sLangText;
        }

        //#################################################
        // IAttrValueSingleValueBase
        public System.ValueType GetValueAnyType()
        {
            return null;
        }
        public string GetValueString()
        {
            return LangText(_sLabelText, _sLangId);
        }

        public string GetValue()
        {
            return LangText(_sLabelText, _sLangId);
        }
        //#################################################
    }
}
