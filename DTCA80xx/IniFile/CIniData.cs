using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace IniFile
{
    //****************************************************************************
    /// <summary>
    /// CIniFileDataBase.  This is the top level class to access the IniFileData
    /// stored in hash tables.  The data is represented as follows:
    ///  CIniFileDataBase
    ///      CIniFileManufacturer
    ///          CIniFileDeviceType
    /// </summary>
    //****************************************************************************
    public class CIniFileDataBase
    {
        // Constants ------------------------------------
        private const string _csIniFileVersion = "File Version";
        private const string _csIniChecksum = "Checksum";
        private const string _csIniChecksumSection = "[Checksum]";
        private const string _csIniManfuSection = "Manufacturers";
        private const string _csDeviceSectionHead = "0x";
        private const string _csDeviceSectionTail = " Devices";
        private const string _csFormatHex = "x";
        private const char _ccNewLine = '\n';
        private const char _ccCarriageReturn = '\r';
        private const int _ciHexadecimalBase = 16;
        private const int _ciHexByteCharLen = 2;
        private const int _ciHexDigitsUInt32 = 8;
        private const char _ccNumberPadChar = '0';
        private const uint _cuiManufacturerReserved = 0xFF;
        private const uint _cuiMinimumDevice = 0;

        // Variables ------------------------------------
        private String _sVersion = null;                    // File Version number
        /// <summary>
        /// Set only at the end of the constructor, and only when every loading step succeeded.
        /// </summary>
        private bool _bInitialized = false;                 // Initialized flag
        /// <summary>
        /// Keys are boxed uint values. A lookup made with an int of the same value does not find
        /// them, so every caller passes uint.
        /// </summary>
        private Hashtable _htManufacturers = new Hashtable();   // Hash table of device manufacturers


        //#################################################################################
        /// <summary>
        /// The following methods are used by the general public
        /// </summary>
        //#################################################################################
        #region Public Methods

        //****************************************************************************
        /// <summary>
        /// Constructor
        ///     Creates a instance of IniDataBase.
        /// </summary>
        /// <parm name="sIniFile">Full path name of the IniFile to be read.</param>
        //****************************************************************************
        public CIniFileDataBase(String sIniFile)
        {
            String[] asSection;
            bool bRes = false;

            // Verify the checksum is correct
            String[] sChecksum = CIniFileReader.GetIniFileSection(sIniFile, _csIniChecksum);
            // With no Checksum section or an empty first line, bRes stays false. Nothing is loaded
            // and the database reports as uninitialized.
            if ((sChecksum != null) && (sChecksum.Length > 0))
            {
                // Get stored checksum
                string str = sChecksum[0];
                if ((str != null) && (str != string.Empty))
                {
                    // Calculate checksum
                    Byte[] data = null;
                    Byte[] calChecksum = null;
                    int i = 0;
                    try
                    {
                        FileStream fs = new FileStream(sIniFile, FileMode.Open, FileAccess.Read);
                        BinaryReader br = new BinaryReader(fs);
                        data = br.ReadBytes((int)fs.Length);
                        br.Close();
                        bRes = true;
                    }
                    catch
                    {
                        // Any failure to open or read the file counts as a failed checksum.
                        bRes = false;
                    }

                    if (bRes == true)
                    {
                        string s = Encoding.UTF8.GetString(data);
                        // The hash covers the file from its first byte up to, but not including,
                        // the first character after the "[Checksum]" header line and any line
                        // breaks that follow it. The stored hex value below that point is
                        // therefore left out of its own hash, and anything edited above it changes
                        // the result.
                        i = s.IndexOf(_csIniChecksumSection) + _csIniChecksumSection.Length;
                        char c = '\0';
                        do // Loop trough rest of the section until there is no more text (bytes)
                        {
                            if (i >= s.Length) { break; }
                            c = s[i];
                            i++;
                        } while (c != _ccNewLine && c != _ccCarriageReturn);
                        do // Loop trough empty space betwen sections until new byte
                        {
                            if (i >= s.Length) { break; }
                            c = s[i];
                            i++;
                        } while (c == _ccNewLine || c == _ccCarriageReturn);
                        // The loop above stops one past the first non-newline character, so
                        // stepping back makes i the count of characters to hash. For example,
                        // "...[Checksum]\r\nA1B2..." ends the range just before 'A'.
                        i--; // Put back last valid index go to last byte before end of Checksum section
                        calChecksum = new MD5CryptoServiceProvider().ComputeHash(data, 0, i);
                        for (int j = 0; j < calChecksum.Length; j++)
                        {
                            // The stored checksum is read as two hex digits per byte, so byte j
                            // starts at offset 2*j. An MD5 hash is 16 bytes, so 32 hex characters
                            // are expected. A shorter string makes Substring throw, and a non-hex
                            // pair makes Convert.ToByte throw; neither is caught here, so the
                            // constructor throws.
                            if (calChecksum[j] != Convert.ToByte(str.Substring(j + j, _ciHexByteCharLen), _ciHexadecimalBase))
                            {
                                bRes = false;
                                break;
                            }
                        }
                    }
                }
            }

            if (bRes == true)
            {
                asSection = CIniFileReader.GetIniFileSection(sIniFile, _csIniFileVersion);
                if (asSection == null)
                {
                    bRes = false;
                }
                else
                {
                    for (int iLoop = 0; iLoop < asSection.Length; iLoop++)
                    {
                        string s = asSection[iLoop];
                        if ((s != null) && (s != string.Empty))
                        {
                            int i = s.IndexOf('=');
                            if (i > 0)
                            {
                                string sLabel = s.Substring(0, i).Trim();
                                string sData = s.Substring(i + 1).Trim();
                                if ((sLabel != null) && (sLabel != string.Empty) &&
                                    (sData != null) && (sData != string.Empty))
                                {
                                    // Exactly one non-empty "label=value" line is accepted as the
                                    // version. A second one fails the whole load. If there is no
                                    // valid line, _sVersion stays null and loading still goes on.
                                    if (_sVersion == null) _sVersion = sData;
                                    else bRes = false;
                                }
                            }
                        }
                    }
                }
            }

            if (bRes == true)  // If not read failure happens with version number
            {
                // Now read in all the manufacturers and their devices.
                asSection = CIniFileReader.GetIniFileSection(sIniFile, _csIniManfuSection);

                // A missing Manufacturers section leaves the database empty but still successfully
                // initialized.
                if (asSection != null)
                {
                    for (int iLoop = 0; iLoop < asSection.Length; iLoop++)
                    {
                        string s = asSection[iLoop];
                        if ((s != null) && (s != string.Empty))
                        {
                            int i = s.IndexOf('=');
                            if (i > 0)
                            {
                                string sLabel = s.Substring(0, i).Trim();
                                string sData = s.Substring(i + 1).Trim();
                                if ((sLabel != null) && (sLabel != string.Empty) &&
                                    (sData != null) && (sData != string.Empty))
                                {
                                    // Convert Manufacturer label to uint value
                                    uint uiMan = 0;
                                    // A manufacturer label that does not parse as a number is
                                    // skipped, along with its device section.
                                    if (CIniFileReader.NbrString2uint(sLabel, out uiMan))
                                    {
                                        // Add the manuf name to the dictionary
                                        Add(uiMan, sData);

                                        // Now read in a all the devices for the manufacturer
                                        string sSect = _csDeviceSectionHead + uiMan.ToString(_csFormatHex).PadLeft(_ciHexDigitsUInt32, _ccNumberPadChar).ToUpper() + _csDeviceSectionTail;
                                        String[] asDevSection = CIniFileReader.GetIniFileSection(sIniFile, sSect);
                                        if (asDevSection != null)
                                        {
                                            for (int iDevLoop = 0; iDevLoop < asDevSection.Length; iDevLoop++)
                                            {
                                                // These statements reuse s, i, sLabel and sData from
                                                // the manufacturer loop. This is possible only
                                                // because the outer loop no longer needs them once
                                                // the device section is read.
                                                s = asDevSection[iDevLoop];
                                                if ((s != null) && (s != string.Empty))
                                                {
                                                    i = s.IndexOf('=');
                                                    if (i > 0)
                                                    {
                                                        sLabel = s.Substring(0, i).Trim();
                                                        sData = s.Substring(i + 1).Trim();
                                                        if ((sLabel != null) && (sLabel != string.Empty) &&
                                                            (sData != null) && (sData != string.Empty))
                                                        {
                                                            // Convert Device label to uint value
                                                            uint uiDev = 0;
                                                            if (CIniFileReader.NbrString2uint(sLabel, out uiDev))
                                                            {
                                                                AddDevice(uiMan, uiDev, sData);  // Add the Device to the manufacturer for this section
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (bRes == true)    // If not read failure happens with device data
            {
                // Go to the minimum value (that is any device with all values equal to 0)
                CIniFileDeviceType ifdtOld = MinValueDeviceType;

                //Assign the minimum data to all unassigned values
                System.Collections.ICollection c;
                CIniFileDeviceType ifdt;
                foreach (CIniFileManufacturer ifm in _htManufacturers.Values)
                {
                    c = ifm.DeviceTypeKeys();
                    if (c != null)
                    {
                        foreach (uint uiDevice in c)
                        {
                            ifdt = ifm.DeviceData(uiDevice);
                            if (ifdt != null)
                            {
                                // Devices whose values are all zero inherit every value from the
                                // default device. This includes the default device itself, which
                                // then copies its own values.
                                if (ifdt.ValuesZero)
                                {
                                    ifdt.OperatingTime = ifdtOld.OperatingTime;
                                    ifdt.OperatingVoltage = ifdtOld.OperatingVoltage;
                                    ifdt.StartupCurrent = ifdtOld.StartupCurrent;
                                    ifdt.StartupTime = ifdtOld.StartupTime;
                                    ifdt.StartupVoltage = ifdtOld.StartupVoltage;
                                }
                            }
                        }
                    }
                }
            }

            // Later steps run only while every earlier step succeeded. If the version check fails,
            // for example, no manufacturers are loaded at all.
            _bInitialized = bRes;
        }

        #endregion

        //#################################################################################
        /// <summary>
        /// The following methods are used by the IniDataBase to build the databases
        /// </summary>
        //#################################################################################
        #region Protected Methods

        //****************************************************************************
        /// <summary>
        /// Add
        ///     Add the Id and Manufacturer name to the database.
        ///     Create new database if none exists.
        /// </summary>
        /// <parm name="uiManufId">The manufacturer dropdown id.</param>
        /// <parm name="sManufName"The manufacturer name.</param>
        //****************************************************************************
        protected void Add(uint uiManufId, String sManufName)
        {
            // A duplicate manufacturer id keeps its existing device table and only replaces the
            // name.
            if (_htManufacturers.Contains(uiManufId))
            {
                CIniFileManufacturer ifm = _htManufacturers[uiManufId] as CIniFileManufacturer;
                if (ifm != null)
                {
                    ifm.ManfacturerName = sManufName;
                }
            }
            else
            {
                _htManufacturers.Add(uiManufId, new CIniFileManufacturer(sManufName));
            }

        }

        //****************************************************************************
        /// <summary>
        /// AddDevice
        ///     Add device type to manufacturer.
        /// </summary>
        /// <parm name="uiManufId">The manufacturer dropdown id.</param>
        /// <parm name="uiDeviceId"The manufacturer name.</param>
        /// <parm name="uiDeviceId"The IniFile SDeviceData.</param>
        //****************************************************************************
        protected void AddDevice(uint uiManufId, uint uiDeviceId, String SDeviceData)
        {
            if (!_htManufacturers.Contains(uiManufId))
            {
                // A device listed for an unknown manufacturer creates that manufacturer, named by
                // its decimal id. For example, 26 becomes "26".
                Add(uiManufId, uiManufId.ToString());
            }

            CIniFileManufacturer ifm = _htManufacturers[uiManufId] as CIniFileManufacturer;
            ifm.Add(uiDeviceId, SDeviceData);
        }

        #endregion


        //#################################################################################
        /// <summary>
        /// The following methods are used by the general public
        /// </summary>
        //#################################################################################
        #region Public Properties and Methods

        //****************************************************************************
        /// <summary>
        /// ContainsId
        ///     Indicates if the Manufacturer Id is contained in the database.
        /// </summary>
        /// <parm name="uiManufId">The manufacturer dropdown id.</param>
        //****************************************************************************
        public bool ContainsId(uint uiManufId)
        {
            return _htManufacturers.ContainsKey(uiManufId);
        }

        //****************************************************************************
        /// <summary>
        /// Name
        ///     Returns the manufacturer name associated with the Id.
        /// </summary>
        /// <parm name="uiManufId">The manufacturer dropdown id.</param>
        //****************************************************************************
        public string Name(uint uiManufId)
        {
            // An unknown id yields an empty string rather than null.
            string sName = String.Empty;
            if (ContainsId(uiManufId))
            {
                CIniFileManufacturer ifm = _htManufacturers[uiManufId] as CIniFileManufacturer;
                if (ifm != null)
                {
                    sName = ifm.ManfacturerName;
                }
            }
            return sName;
        }

        //****************************************************************************
        /// <summary>
        /// ContainsDeviceId
        ///     Indicates if the Manufacturer Id and the Device Id are contained in the database.
        /// </summary>
        /// <parm name="uiManufId">The manufacturer dropdown id.</param>
        /// <parm name="uiDeviceId">The device dropdown id.</param>
        //****************************************************************************
        public bool ContainsDeviceId(uint uiManufId, uint uiDeviceId)
        {
            bool bRet = false;

            // Some device ids don't match their HART number as defined in iniFile + adjustment.dll.xml
            if (uiManufId == 0)
                uiManufId = uiDeviceId >> 8;

            if (ContainsId(uiManufId))
            {
                CIniFileManufacturer ifm = _htManufacturers[uiManufId] as CIniFileManufacturer;

                if (ifm != null)
                {
                    bRet = ifm.ContainsId(uiDeviceId);
                }
            }
            return bRet;
        }

        //****************************************************************************
        /// <summary>
        /// DeviceData
        ///     Returns the device data as an instance of CIniFileDeviceType.
        /// </summary>
        /// <parm name="uiManufId">The manufacturer dropdown id.</param>
        /// <parm name="uiDeviceId">The device dropdown id.</param>
        //****************************************************************************
        public CIniFileDeviceType DeviceData(uint uiManufId, uint uiDeviceId)
        {
            CIniFileDeviceType ifdt = null;
            CIniFileManufacturer ifm = null;

            // Some device ids don't match their HART number as defined in iniFile + adjustment.dll.xml
            if (uiManufId == 0)
                uiManufId = uiDeviceId >> 8;

            if (ContainsId(uiManufId))
            {
                ifm = _htManufacturers[uiManufId] as CIniFileManufacturer;
                if (ifm != null)
                {
                    ifdt = ifm.DeviceData(uiDeviceId);
                }
            }
            return ifdt;
        }



        /// <summary>
        /// Never returns null. This goes through DeviceData with manufacturer 0xFF, so the
        /// remapping for manufacturer 0 does not apply.
        /// </summary>
        public CIniFileDeviceType MinValueDeviceType
        {
            get
            {
                CIniFileDeviceType ifdt = DeviceData(_cuiManufacturerReserved, _cuiMinimumDevice);
                if (ifdt == null)
                {
                    ifdt = new CIniFileDeviceType();
                }
                return ifdt;
            }
        }
        #endregion
    }
}
