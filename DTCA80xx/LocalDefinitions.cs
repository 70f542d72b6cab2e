/*
 * Holds the fixed identification constants of this device description, such as manufacturer,
 * device type and revision ids and display names, for the rest of the driver to read.
 */
namespace DeviceDriver
{
    using System;
    
    /// <summary>
    /// definitions that relate to device description and version,
    /// adjust according to your description
    /// </summary>
    internal class LocalDefinitions
    {
        /// <summary>
        /// Declared static readonly because a DateTime cannot be a const.
        /// </summary>
        internal static readonly DateTime CCOMPILEDATE = new DateTime(2014, 03, 26);
        internal const UInt32 CMANUFACTURERID = 17;
        internal const string CCLASSIFICATIONNAME = null;
        internal const string CSUBDEVICETYPE = "Liquiline CA80xx";
        internal const string CVENDORNAME = "Landezo+Dradalio";
        internal const string CDEVICENAME = "Liquiline CA80xx";
        /// <summary>
        /// Concatenation of constant strings is folded at compile time; the character reference in
        /// the middle is an XML line feed.
        /// </summary>
        internal const string CINFORMATION = "Liquiline CA80xx " + "&#xA;" + "DD-Vers.:17-159-143-1;" + "**IDENT_NUMBER::" + CDEVICENAME + ";**";
        internal const int CCLASSIFICATIONID = 0;
        internal const UInt32 CUIDEVICETYPEID = 159;
        internal const UInt32 CUIDDREVISIONID = 1;
        internal const UInt32 CUIDEVICEREVISIONID = 143;
		internal const string CSDEVICETYPEVERSION = "";
    }
}
