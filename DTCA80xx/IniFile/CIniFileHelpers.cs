using System;
using System.Collections;
using System.Globalization;
using System.IO;

namespace IniFile
{
    /// <summary>
    /// Reads the INI device database used by CIniFileDataBase.
    /// </summary>
    public static class CIniFileReader
    {
        /// <summary>
        /// Lines of section [sSection] (up to the next section, without empty lines and ';' comments); null if the file or section is missing.
        /// </summary>
        public static string[] GetIniFileSection(string sIniFile, string sSection)
        {
            if (!File.Exists(sIniFile))
                return null;
            ArrayList alLines = null;
            foreach (string sRaw in File.ReadAllLines(sIniFile))
            {
                string s = sRaw.Trim();
                if (s.StartsWith("[", StringComparison.Ordinal))
                {
                    // The next header ends the section; a later section with the same name is
                    // ignored.
                    if (alLines != null)
                        break;
                    // Section names match case-insensitively, ignoring spaces inside the brackets.
                    if (string.Compare(s.Trim('[', ']').Trim(), sSection, StringComparison.OrdinalIgnoreCase) == 0)
                        alLines = new ArrayList();
                }
                else if (alLines != null && s.Length > 0 && !s.StartsWith(";", StringComparison.Ordinal))
                {
                    alLines.Add(s);
                }
            }
            // A section that exists but has no lines gives an empty array, not null.
            return alLines == null ? null : (string[])alLines.ToArray(typeof(string));
        }

        /// <summary>
        /// Decimal or "0x" hexadecimal number to uint.
        /// </summary>
        public static bool NbrString2uint(string sNbr, out uint uiValue)
        {
            uiValue = 0;
            if (sNbr == null)
                return false;
            sNbr = sNbr.Trim();
            // Hex only with the "0x" prefix, e.g. "0x1A" gives 26 while "1A" fails. Negative or
            // too large numbers fail and leave 0.
            if (sNbr.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return uint.TryParse(sNbr.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uiValue);
            return uint.TryParse(sNbr, NumberStyles.Integer, CultureInfo.InvariantCulture, out uiValue);
        }
    }

    /// <summary>
    /// A manufacturer and its device types.
    /// </summary>
    public class CIniFileManufacturer
    {
        private Hashtable _htDevices = new Hashtable();

        public CIniFileManufacturer(string sName)
        {
            ManfacturerName = sName;
        }

        public string ManfacturerName { get; set; }

        /// <summary>
        /// Adds a device type from its INI entry "name, startup voltage, startup current, startup time, operating voltage, operating time".
        /// </summary>
        public void Add(uint uiDeviceId, string sDeviceData)
        {
            // Missing or unparsable fields stay 0 and fields after the sixth are ignored; numbers
            // use '.' as decimal point. E.g. "X, 12.5, 3.6" gives voltage 12.5, current 3.6, the
            // rest 0.
            string[] asParts = sDeviceData.Split(',');
            double[] adValues = new double[5];
            for (int i = 0; i < adValues.Length && i + 1 < asParts.Length; i++)
                double.TryParse(asParts[i + 1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out adValues[i]);
            CIniFileDeviceType ifdt = new CIniFileDeviceType();
            ifdt.Name = asParts[0].Trim();
            ifdt.StartupVoltage = adValues[0];
            ifdt.StartupCurrent = adValues[1];
            ifdt.StartupTime = adValues[2];
            ifdt.OperatingVoltage = adValues[3];
            ifdt.OperatingTime = adValues[4];
            // The same id replaces an earlier entry.
            _htDevices[uiDeviceId] = ifdt;
        }

        public bool ContainsId(uint uiDeviceId)
        {
            return _htDevices.ContainsKey(uiDeviceId);
        }

        public CIniFileDeviceType DeviceData(uint uiDeviceId)
        {
            // Null for an unknown id.
            return _htDevices[uiDeviceId] as CIniFileDeviceType;
        }

        public ICollection DeviceTypeKeys()
        {
            return _htDevices.Keys;
        }
    }

    /// <summary>
    /// Operating and start-up values of a device type.
    /// </summary>
    public class CIniFileDeviceType
    {
        public string Name { get; set; }
        public double StartupVoltage { get; set; }
        public double StartupCurrent { get; set; }
        public double StartupTime { get; set; }
        public double OperatingVoltage { get; set; }
        public double OperatingTime { get; set; }

        /// <summary>
        /// True if the INI entry gave no values (they are then taken from the minimum device type).
        /// </summary>
        public bool ValuesZero
        {
            // Also true when every field failed to parse.
            get { return StartupVoltage == 0 && StartupCurrent == 0 && StartupTime == 0 && OperatingVoltage == 0 && OperatingTime == 0; }
        }
    }
}
