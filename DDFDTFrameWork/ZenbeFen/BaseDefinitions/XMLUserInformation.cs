/*
 * Reads the FDT user information document through XPath queries on the XmlSeeker base: each
 * property selects one attribute of the FDTUserInformation element below the FDT root and turns it
 * into a string, user level, flag or time. Nothing is cached, so every property read runs its
 * query again.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Security.Permissions;

using ZenbeFen.Tracer;

namespace ZenbeFen.BaseDefinitions
{
    public class XmlUserInformation : XmlSeeker
    {
        #region definitions
        /// <summary>
        /// XPath expressions.
        /// </summary>
        private static readonly string _cstrXRoot = "//" + XmlSeeker.GetPrefix(enSchemaAccess.FDTUserInformation) + ":FDT/" + XmlSeeker.GetPrefix(enSchemaAccess.FDTUserInformation) + ":FDTUserInformation/";
        /// <summary>
        /// Every path is the root path, which ends in a slash, plus an attribute step; its prefix
        /// comes from GetPrefix for the same enSchemaAccess value the constructor passes to
        /// AddNameSpaceAndSchema.
        /// </summary>
        private static readonly string _cstrProjectName = _cstrXRoot + "@projectName";
        private static readonly string _cstrUserName = _cstrXRoot + "@userName";
        private static readonly string _cstrUserLevel = _cstrXRoot + "@userLevel";
        private static readonly string _cstrOemService = _cstrXRoot + "@oemService";
        private static readonly string _cstrAdministrator = _cstrXRoot + "@administrator";
        private static readonly string _cstrLoginTime = _cstrXRoot + "@loginTime";
        private static readonly string _cstrLoginLocation = _cstrXRoot + "@loginLocation";
        private static readonly string _cstrSessionDescription = _cstrXRoot + "@sessionDescription";
        #endregion
        #region life cycle
        public XmlUserInformation(string xmlDocument, CWTracer Tracer, string strSchemaPath, string strDataPath)
            : base(xmlDocument, false, Tracer, strSchemaPath, strDataPath)
        {
            // firstItem is added before FDTUserInformation, the schema whose prefix all XPath
            // constants here use.
            AddNameSpaceAndSchema(enSchemaAccess.firstItem);
            AddNameSpaceAndSchema(enSchemaAccess.FDTUserInformation);
        }
        #endregion
        #region properties
        public string ProjectName
        {
            get
            {
                // Requires the projectName attribute to exist: a missing attribute leaves node
                // null and reading InnerXml then throws NullReferenceException; UserName behaves
                // the same.
                XmlNode node = SelectSingleNode(_cstrProjectName);
                return node.InnerXml;
            }
        }
        public string UserName
        {
            get
            {
                XmlNode node = SelectSingleNode(_cstrUserName);
                return node.InnerXml;
            }
        }
        public USERLEVEL UserLevel
        {
            get
            {
                
                // Observer is the fallback for any value outside the switch; ToUpper makes the
                // match case-insensitive, so "Maintenance" gives maintenance level. The attribute
                // must be present, since node.Value is read without a null check.
                USERLEVEL level = USERLEVEL.USER_LEVEL_OBSERVER;
                XmlNode node = SelectSingleNode(_cstrUserLevel);
                switch (node.Value.ToUpper())
                {
                    case "OBSERVER":
                        level = USERLEVEL.USER_LEVEL_OBSERVER;
                        break;
                    case "OPERATOR":
                        level = USERLEVEL.USER_LEVEL_OPERATOR;
                        break;
                    case "MAINTENANCE":
                        level = USERLEVEL.USER_LEVEL_MAINTENANCE;
                        break;
                    case "PLANNINGENGINEER":
                        level = USERLEVEL.USER_LEVEL_PLANNING_ENGINEER;
                        break;
                }
                return level;
            }
        }
        public bool IsOemService 
        {
            get
            {
                bool bOemService = false;
                XmlNode node = SelectSingleNode(_cstrOemService);
                if (node != null)
                {
                    // Only the exact text "1" counts as true; "true", "0" or a missing attribute
                    // give false. IsAdministrator applies the same test to InnerXml instead of
                    // Value.
                    bOemService = (node.Value == "1");
                }
                return bOemService;
            }
        }
        public bool IsAdministrator
        {
            get
            {
                bool bIsAdministrator = false;
                XmlNode node = SelectSingleNode(_cstrAdministrator);
                if (node != null)
                {
                    bIsAdministrator = node.InnerXml == "1";
                }
                return bIsAdministrator;
            }
        }
        public DateTime LoginTime
        {
            get
            {
                // Without the attribute the current local time is returned, so the result changes
                // between calls.
                DateTime dateTime = DateTime.Now;
                XmlNode node = SelectSingleNode(_cstrLoginTime);
                if (node != null)
                {
                    string strVal = node.Value;
                    // The value is cut at fixed positions: year 0–3, month 5–6, day 8–9, hour
                    // 11–12, minute 14–15, second 17–18; separators at 4, 7, 10, 13 and 16 are
                    // skipped and anything from index 19 on, such as fractions or a zone offset,
                    // is ignored. Strings shorter than 19 characters make Substring throw.
                    dateTime = new DateTime(System.Convert.ToInt32(strVal.Substring(0, 4)), System.Convert.ToInt32(strVal.Substring(5, 2)), System.Convert.ToInt32(strVal.Substring(8, 2)), System.Convert.ToInt32(strVal.Substring(11, 2)), System.Convert.ToInt32(strVal.Substring(14, 2)), System.Convert.ToInt32(strVal.Substring(17, 2)));
                }
                return dateTime;
            }
        }
        public string LoginLocation
        {
            get
            {
                // LoginLocation and SessionDescription return an empty string when their attribute
                // is missing.
                string strLocation = "";
                XmlNode node = SelectSingleNode(_cstrLoginLocation);
                if (node != null)
                {
                    strLocation = node.Value;
                }
                return strLocation;
            }
        }
        public string SessionDescription
        {
            get
            {
                string strDescription = "";
                XmlNode node = SelectSingleNode(_cstrSessionDescription);
                if (node != null)
                {
                    strDescription = node.Value;
                }
                return strDescription;
            }
        }
        #endregion
    }
}
