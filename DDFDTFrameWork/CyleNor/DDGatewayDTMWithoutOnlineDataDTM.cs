/*
 * Scans the subfolders of a data path for device-type assemblies, creates each one's driver class
 * by a fixed type name, registers the device types it exposes with the host's information
 * structure, and writes what it found as an XML device list. When a new instance is initialized,
 * or persistent data is loaded, the code finds the assembly for the current device name. It uses
 * the stored assembly name or looks the device name up in that list, fills in missing identity
 * fields, and loads the assembly into the one driver instance it holds. The assembly name links
 * persistence and loading: it is saved with the configuration and tried first on reload, and the
 * device list is the fallback. A driver can be loaded only once per instance, and a second attempt
 * reports an error.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Runtime.Remoting;
using System.Windows.Forms;
using System.Resources;
using DeviceDriverAccess;
using CW = ZenbeFen.Tracer; 
using System.Xml; 

namespace CyleNor
{ 
	/// <summary> 
	/// This class implements CalmeRo's gateway interfaces and 
	/// uses DTM devicetype files (.dll) to build listboxes, trees and dialogs 
	/// in the hosting applications 
	/// 
	/// - search for devicetype assemblies (dll's) 
	/// - create instances  
	/// - pipe device specific data (FDT_LIST) 
	/// </summary>
    public abstract class DDGatewayDTMWithoutOnlineDataDTM : CWGatewayWithoutOnlineDataDTM
    {
        #region Constants

        //set default settings to gateway; user settings from applications could destroy these defaults

        private const string DEVICETYPE_FILEPREFIX = "DT";
        /// <summary>
        /// Appended to the folder name to form the DLL name, so folder "DTAbc" is searched for
        /// "DTAbc\DTAbc.dll" and recorded in the list as "DTAbc.dll".
        /// </summary>
        private const string DEVICETYPE_FILESUFFIX = ".dll";
        /// <summary>
        /// Full type name that Activator.CreateInstance creates in every candidate assembly, in
        /// both the scan and the single load.
        /// </summary>
        private const string DEVICEDRIVER_CLASSIDENTIFICATION = "DeviceDriver.CDeviceDriver"; //interface of DTM

        /// <summary>
        /// Written by AddDeviceTypeAssemblies into the DFO folder and read back by
        /// LoadDeviceOverDeviceDFO, which also falls back to the DTM data path.
        /// </summary>
        private const string DEVICELIST_FILE = @"Devices.dfo";
        private const string DEVICELIST_ELEMENT_PATH = @"//Device"; //XPath
        private const string DEVICELIST_ATTRIBUTE_DEVICENAME = @"name";
        /// <summary>
        /// These names must match the literal attribute names that the writer emits in
        /// AddDeviceTypeAssemblies, so change both places together.
        /// </summary>
        private const string DEVICELIST_ATTRIBUTE_ASSEMBLYNAME = @"assembly";
        private const string DEVICELIST_ATTRIBUTE_MANUFACTURERID = @"manufacturerid";
        private const string DEVICELIST_ATTRIBUTE_DEVICETYPEID = @"devicetypeid";
        private const string DEVICELIST_ATTRIBUTE_DEVICETYPEREV = @"devicetyperev";
        private const string DEVICELIST_ATTRIBUTE_DDREV = @"ddrev";
        private const string DEVICELIST_ATTRIBUTE_CLASSIFICATIONID = @"classificationid";

        /// <summary>
        /// Key under which the assembly file name is stored in, and read back from, the persistent
        /// data set.
        /// </summary>
        private const string PERSISTENT_ASSEMBLYNAME = @"_DTM_AssemblyName";

        /// <summary>
        /// Looked up next to each device assembly; when present it is attached to the device type
        /// as its GSD file.
        /// </summary>
        private const string IDENTDATADAT_FILE = @"identdata.dat";
        #endregion


        #region Properties
        /// <summary>
        /// Stays null until LoadDeviceTypeAssembly succeeds, and is never reset afterwards in this
        /// class.
        /// </summary>
        public IDeviceDriver DeviceDriver
        {
            get { return _pDeviceDriver; }
        }
        #endregion


        #region members
        /// <summary> 
        /// Class instance (DTM) from the device type, exists only if a configuration dialog has been activated successfully. 
        /// </summary>

        private IDeviceDriver _pDeviceDriver = null;

        /// <summary>
        /// Assembly file name such as "DTAbc.dll", set from the device list or from persistent
        /// data, and saved as it stands by Handle_SavePersistentData.
        /// </summary>
        private string _strAssemblyName = null;
        /// <summary>
        /// Root folder whose subfolders are searched for device assemblies and from which a single
        /// assembly is loaded.
        /// </summary>
        private string _strDeviceTypePath = null;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Base construction runs first, so DtmDataPath is read only after the base type has set it
        /// up.
        /// </summary>
        public DDGatewayDTMWithoutOnlineDataDTM() : base()
        {
            //use ZenbeFen default settings
            Configuration.Container = ZenbeFen.BaseDefinitions.GUI_CONTAINER.CW_IS_APPLICATION;

            // Captured once, so values assigned later through SetDtmDataPath don't change this
            // field.
            _strDeviceTypePath = DtmDataPath; //may be overwritten
        }


        #endregion


        #region public methods
        /// <summary>
        /// Load all .dll (DTMs) in given directory (subdirectory name must start with 'DT').
        /// Create DeviceDriver instances from DTMs and describe corresponding devicetype information differentially.
        /// </summary>
        /// <param name="DtmInfo"></param>
        /// <param name="devInfoTemplate"></param>
        protected void AddDeviceTypeAssemblies(ref InformationInfo DtmInfo, ZenbeFen.BaseDefinitions.DeviceTypeInfo devInfoTemplate)
        {
            // Keyed by "vendor_devicename"; each value is a seven-string array in the order the
            // XML attributes are written. The key detects the same device type coming from several
            // assemblies, and Hashtable enumeration leaves the order of the written Device
            // elements unspecified.
            Hashtable htDeviceList = new Hashtable();

            DirectoryInfo DeviceTypeDirectories = new DirectoryInfo(_strDeviceTypePath);
            // If the root folder doesn't exist, GetDirectories throws and the exception leaves
            // this method before any list is written.
            DirectoryInfo[] DeviceTypeDirectoryArray = DeviceTypeDirectories.GetDirectories();


            IDeviceType pDeviceType = null;
            foreach (DirectoryInfo DeviceTypeDirectory in DeviceTypeDirectoryArray)
            {
                pDeviceType = null;
                // Ordinal comparison is case-sensitive, so a folder named "dtAbc" is skipped.
                if (DeviceTypeDirectory.Name.StartsWith(DEVICETYPE_FILEPREFIX, StringComparison.Ordinal))
                {
                    // Example: root "C:\Data" and folder "DTAbc" give "C:\Data\DTAbc\DTAbc.dll".
                    string strPath = Path.Combine(_strDeviceTypePath, DeviceTypeDirectory.Name, DeviceTypeDirectory.Name + DEVICETYPE_FILESUFFIX);

                    Tracer.Trace(CW.TRACE_MODULE.TM_DETAIL, CW.TRACE_LEVEL.TL_INFO, @"Checking dll '" + strPath + @"'");
                    if (File.Exists(strPath))
                    {
                        Tracer.Trace(CW.TRACE_MODULE.TM_DETAIL, CW.TRACE_LEVEL.TL_INFO, @"Found '" + strPath + @"'");
                        Assembly pAssembly = null;
                        try
                        {
                            // A load failure is only traced; pAssembly stays null and the folder
                            // is skipped.
                            pAssembly = Assembly.LoadFrom(strPath);
                        }
                        catch (Exception ex)
                        {
                            Tracer.Exception(CW.TRACE_MODULE.TM_DETAIL, ex);
                        }
                        if (pAssembly != null)
                        {
                            Tracer.Trace(CW.TRACE_MODULE.TM_DETAIL, CW.TRACE_LEVEL.TL_INFO, strPath + @" successfully loaded");
                            try
                            {
                                // Creates the driver class by assembly full name and type name, so
                                // every device assembly must contain a type with exactly that
                                // name.
                                ObjectHandle objectHandle = Activator.CreateInstance(pAssembly.FullName, DEVICEDRIVER_CLASSIDENTIFICATION);
                                if (objectHandle != null)
                                {
                                    Tracer.Trace(CW.TRACE_MODULE.TM_DETAIL, CW.TRACE_LEVEL.TL_INFO, @"Activation successful " + strPath);
                                    // If the created object isn't an IDeviceDriver, pDeviceType
                                    // stays null and nothing from this assembly is registered.
                                    pDeviceType = objectHandle.Unwrap() as IDeviceDriver;
                                }  
                                else
                                {
                                    Tracer.Trace(CW.TRACE_MODULE.TM_DETAIL, CW.TRACE_LEVEL.TL_INFO, @"Activation failed " + strPath);
                                }
                            }
                            catch (Exception ex)
                            {
                                Tracer.Exception(CW.TRACE_MODULE.TM_DETAIL, ex);
                            }
                            if (pDeviceType != null)
                            {
                                bool bCOLLECTION = false;
                                // A driver may also be a collection of device types, and each of
                                // its elements is registered separately.
                                if (pDeviceType is IEnumerable)
                                {
                                    IEnumerable pCollection = pDeviceType as IEnumerable;

                                    foreach (object pElement in pCollection)
                                    {
                                        // OR-ing keeps bCOLLECTION true once any element is added;
                                        // elements that aren't IDeviceType reach AddDeviceType as
                                        // null and return false.
                                        bCOLLECTION |= AddDeviceType(DtmInfo, devInfoTemplate, pElement as IDeviceType, htDeviceList, DeviceTypeDirectory.Name, strPath);
                                    }
                                }
                                // The driver itself is registered as one device type when it isn't
                                // enumerable, is empty, or none of its elements could be added
                                // (for example, all were duplicates).
                                if (!bCOLLECTION)
                                {
                                    AddDeviceType(DtmInfo, devInfoTemplate, pDeviceType, htDeviceList, DeviceTypeDirectory.Name, strPath);
                                }
                                pDeviceType = null;
                            }
                            pAssembly = null;
                            // Dropping the references and collecting frees the driver objects, but
                            // the loaded assembly stays in the application domain.
                            System.GC.Collect();
                        }
                        else
                        {
                            Tracer.Trace(CW.TRACE_MODULE.TM_DETAIL, CW.TRACE_LEVEL.TL_INFO, @"Load failed: " + strPath);
                        }
                    }
                    else
                    {
                        Tracer.Trace(CW.TRACE_MODULE.TM_DETAIL, CW.TRACE_LEVEL.TL_INFO, @"Not Found '" + strPath + @"'");
                    }
                }
            }

            #region writing FDO XmlFile
            // create the FDO file which is later used by DtmManagement-DTMs
            {
                // Any failure while writing the list is only traced, so the scan's registrations
                // in DtmInfo remain even if the file is missing.
                try
                {
                    string strDFOPath = GetDFOPath();
                    string strFilePath = Path.Combine(strDFOPath, DEVICELIST_FILE);
                    if (!Directory.Exists(strDFOPath))
                    {
                        Directory.CreateDirectory(strDFOPath);
                    }
                    // CreateText overwrites an existing list, and a scan that finds nothing still
                    // writes an empty Devices element.
                    StreamWriter pDeviceListFDO = File.CreateText(strFilePath);
                    if (pDeviceListFDO != null)
                    {
                        string strBuffer = "<?xml version=\"1.0\"?>";
                        strBuffer += "<Devices version=\"1.2\">";
                        foreach (DictionaryEntry DeviceList in htDeviceList)
                        {
                            string[] strDeviceInfoArray = (string[])DeviceList.Value;
                            // SecurityElement.Escape escapes the XML special characters in each
                            // value, and a null value becomes an empty attribute. Indexes 0 to 6
                            // follow the array filled in AddDeviceType.
                            strBuffer += "<Device name=\"" + System.Security.SecurityElement.Escape(strDeviceInfoArray[0]) + "\"" +
                                                 " assembly=\"" + System.Security.SecurityElement.Escape(strDeviceInfoArray[1]) + "\"" +
                                                 " manufacturerid=\"" + System.Security.SecurityElement.Escape(strDeviceInfoArray[2]) + "\"" +
                                                 " devicetypeid=\"" + System.Security.SecurityElement.Escape(strDeviceInfoArray[3]) + "\"" +
                                                 " devicetyperev=\"" + System.Security.SecurityElement.Escape(strDeviceInfoArray[4]) + "\"" +
                                                 " ddrev=\"" + System.Security.SecurityElement.Escape(strDeviceInfoArray[5]) + "\"" +
                                                 " classificationid=\"" + System.Security.SecurityElement.Escape(strDeviceInfoArray[6]) + "\"" +
                                                 "/>\n";
                        }
                        strBuffer += "</Devices>";
                        pDeviceListFDO.Write(strBuffer);
                        pDeviceListFDO.Close();
                    }
                }
                catch (Exception ex)
                {
                    Tracer.Exception(CW.TRACE_MODULE.TM_DETAIL, ex);
                }
            }
            #endregion
        }

        /// <summary>
        /// Turns a file name such as "DTAbc.dll" into "&lt;root&gt;\DTAbc\DTAbc.dll" by cutting at
        /// the last dot. It returns true only when a driver instance is created, and a name without
        /// a dot makes Substring throw.
        /// </summary>
        private bool LoadDeviceTypeAssembly(string strAssemblyName)
        {
            bool bLoaded = false;
            string strFilePath = strAssemblyName;

            // Only one driver may be held per instance, so later calls only report an error.
            if (_pDeviceDriver == null)
            {
                strFilePath = Path.Combine(_strDeviceTypePath, strAssemblyName.Substring(0, strAssemblyName.LastIndexOf('.')), strAssemblyName);
                if (File.Exists(strFilePath))
                {
                    Assembly pAssembly = null;
                    try
                    {
                        pAssembly = Assembly.LoadFrom(strFilePath);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Exception(CW.TRACE_MODULE.TM_DETAIL, ex);
                    }
                    if (pAssembly != null)
                    {
                        Tracer.Trace(CW.TRACE_MODULE.TM_DETAIL, CW.TRACE_LEVEL.TL_INFO, strFilePath + @" successfully loaded");
                        try
                        {
                            ObjectHandle objectHandle = Activator.CreateInstance(pAssembly.FullName, DEVICEDRIVER_CLASSIDENTIFICATION);
                            // A null handle or a failed cast throws here; the catch traces it and
                            // _pDeviceDriver stays null, so bLoaded stays false.
                            _pDeviceDriver = (IDeviceDriver)objectHandle.Unwrap();
                        }
                        catch (Exception ex)
                        {
                            Tracer.Exception(CW.TRACE_MODULE.TM_DETAIL, ex);
                        }
                        if (_pDeviceDriver != null)
                        {
                            bLoaded = true;
                            // Sets the data path to the DLL path without its extension, e.g.
                            // "C:\Data\DTAbc\DTAbc.dll" becomes "C:\Data\DTAbc\DTAbc".
                            SetDtmDataPath = strFilePath.Substring(0, strFilePath.LastIndexOf("."));
                        }
                    }
                }
                else
                {
                    Events.OnErrorMessage("The device type assembly \"" + strFilePath + "\" was not found.");
                }
            }
            else
            {
                Events.OnErrorMessage("A device type assembly was already loaded.");
            }
            return bLoaded;
        }

        /// <summary>
        /// The device is loaded only after base initialization succeeds; if base initialization
        /// fails, nothing is loaded and false is returned.
        /// </summary>
        protected override bool HandleIDtm_InitNew(string strDeviceType)
        {
            bool bSuccess = false;
            if (base.HandleIDtm_InitNew(strDeviceType))
            {
                bSuccess = LoadDeviceOverDeviceDFO();
            }
            return bSuccess;
        }

        /// <summary>
        /// Finds the Device element whose name equals DtmDeviceName, takes its assembly name and
        /// fills in identity fields, then loads that assembly. The DFO folder is searched first and
        /// the DTM data path second, and the result is false when no list, no entry or no driver is
        /// found.
        /// </summary>
        private bool LoadDeviceOverDeviceDFO()
        {
            bool bSuccess = false;
            bool bFolderExists = false;
            // search the device name in DeviceList.
            // The DeviceList "Devices.dfo" should be located in the "_DFO" folder
            string strFilePath = Path.Combine(GetDFOPath(), DEVICELIST_FILE);
            if (File.Exists(strFilePath))
            {
                bFolderExists = true;
            }
            else
            {
                strFilePath = Path.Combine(DtmDataPath, DEVICELIST_FILE);
                if (File.Exists(strFilePath))
                {
                    bFolderExists = true;
                }
            }
            if (!bFolderExists)
            {
                // strFilePath now holds the fallback path, so only that path appears in the
                // message.
                Events.OnErrorMessage("Severe error: DeviceList not found (" + strFilePath + ")");
            }
            else
            {
                string strXMLDocument = null;
                try
                {
                    //read DFO
                    StreamReader pDeviceListFDO = File.OpenText(strFilePath);
                    strXMLDocument = pDeviceListFDO.ReadToEnd();
                    pDeviceListFDO.Close();
                }
                catch (Exception ex)
                {
                    Tracer.Exception(CW.TRACE_MODULE.TM_DETAIL, ex);
                }

                //select node with actual devicename
                ZenbeFen.BaseDefinitions.XmlSeeker pXmlDoc = new ZenbeFen.BaseDefinitions.XmlSeeker(strXMLDocument);
                // Only the first element with a matching name is used, and the name must equal the
                // device name written during the scan, including any "NameNotSet_" placeholder.
                string strXPath = "//Device[@name='" + DtmDeviceName + "']";
                XmlElement pElement = pXmlDoc.SelectSingleNode(strXPath) as XmlElement;
                if (pElement != null)
                {
                    //DeviceList-Node found
                    _strAssemblyName = pElement.Attributes[DEVICELIST_ATTRIBUTE_ASSEMBLYNAME].InnerText;
                    // More than two attributes marks a full entry rather than one with only name
                    // and assembly; the writer in this class always emits seven.
                    if (pElement.Attributes.Count > 2)
                    {
                        // Only fields that are still empty, or unknown for the classification, are
                        // filled, so values already set on the device type are kept.
                        if (ThisDeviceType.ManufacturerId == "")
                        {
                            ThisDeviceType.SetManufacturerId = pElement.Attributes[DEVICELIST_ATTRIBUTE_MANUFACTURERID].InnerText;
                        }
                        if (ThisDeviceType.DeviceTypeId == "")
                        {
                            ThisDeviceType.SetDeviceTypeId = pElement.Attributes[DEVICELIST_ATTRIBUTE_DEVICETYPEID].InnerText;
                        }
                        if (ThisDeviceType.DeviceTypeRev == "")
                        {
                            ThisDeviceType.SetDeviceTypeRev = pElement.Attributes[DEVICELIST_ATTRIBUTE_DEVICETYPEREV].InnerText;
                        }
                        if (ThisDeviceType.DDRev == "")
                        {
                            ThisDeviceType.SetDDRev = pElement.Attributes[DEVICELIST_ATTRIBUTE_DDREV].InnerText;
                        }
                        if (ThisDeviceType.ClassificationId == ZenbeFen.BaseDefinitions.CLASSIFICATION.unknown)
                        {
                            // The text must parse as a 16-bit integer; Convert.ToInt16 throws on
                            // anything else, and no catch handles it in this method.
                            ThisDeviceType.SetClassificationId = (ZenbeFen.BaseDefinitions.CLASSIFICATION)Convert.ToInt16(pElement.Attributes[DEVICELIST_ATTRIBUTE_CLASSIFICATIONID].InnerText);
                        }
                    }

                    //DTM loads dll of the corresponding device
                    bSuccess = LoadDeviceTypeAssembly(_strAssemblyName);
                }
            }
            return bSuccess;
        }


        /// <summary>
        /// When the stored name is present, the assembly is loaded directly first, and only on
        /// failure is it found through the device list by device name, which can replace
        /// _strAssemblyName. Nothing is loaded if a driver already exists, and base loading always
        /// runs last.
        /// </summary>
        protected internal override void Handle_LoadPersistentData(Hashtable xmlres)
        {
            if (xmlres.Contains(PERSISTENT_ASSEMBLYNAME))
            {
                _strAssemblyName = (string)xmlres[PERSISTENT_ASSEMBLYNAME];

                // search the device name of the actual gateway-configuration in DeviceList.
                // The DeviceList "Devices.dfo" should be located in the "_DFO" folder
                if ((_pDeviceDriver == null) && !(LoadDeviceTypeAssembly(_strAssemblyName)) && !(LoadDeviceOverDeviceDFO()))
                {
                    // Reached only when both the direct load and the device-list lookup fail; each
                    // of them may already have raised its own error message.
                    MessageBox.Show("The device type assembly \"" + _strAssemblyName + "\" was not found.");
                }

            }
            else
            {
                string strMessage = @"AssemblyName could not be read from persistent data set";
                Tracer.Error(CW.TRACE_MODULE.TM_DETAIL, CW.TRACE_LEVEL.TL_INFO, strMessage);
            }

            base.Handle_LoadPersistentData(xmlres);
        }

        protected internal override void Handle_SavePersistentData(ResXResourceWriter xmlres)
        {
            // Stores the name used for the direct load in Handle_LoadPersistentData.
            xmlres.AddResource(PERSISTENT_ASSEMBLYNAME, _strAssemblyName);

            base.Handle_SavePersistentData(xmlres);
        }

        /// <summary>
        /// Override hook for display name and description. Returning false makes AddDeviceType skip
        /// the device type, and the default always returns true with the driver's own values.
        /// </summary>
        protected virtual bool GenerateDeviceName(IDeviceType pDeviceType, ref string strDeviceName, ref string strDeviceTypeInformation)
        {
            strDeviceName = pDeviceType.DeviceName;
            strDeviceTypeInformation = pDeviceType.Information;
            return true;
        }
        #endregion //end public methods


        #region private methods
        /// <summary>
        /// Returns true only when a new device type is added to both DtmInfo and htDeviceList; a
        /// null type, a false hook result or a duplicate key returns false.
        /// </summary>
        private bool AddDeviceType(InformationInfo DtmInfo, ZenbeFen.BaseDefinitions.DeviceTypeInfo devInfoTemplate, IDeviceType pDeviceType, Hashtable htDeviceList,
                                    string strDirectoryName, string strFilePath)
        {
            bool bOK = false;

            if (pDeviceType != null)
            {
                //create CalmeRo's structure with device type properties
                ZenbeFen.BaseDefinitions.DeviceTypeInfo devInfo;
                string strDeviceName = string.Empty;
                string strDeviceTypeInformation = string.Empty;
                if (GenerateDeviceName(pDeviceType, ref strDeviceName, ref strDeviceTypeInformation))
                {
                    // The key is built before the placeholder substitution below, so a null name
                    // from vendor "V" gives the key "V_".
                    string strDeviceId = pDeviceType.VendorName + @"_" + strDeviceName;
                    // A null name or the text "the DeviceName" counts as unset and is replaced, so
                    // folder "DTAbc" gives "NameNotSet_DTAbc".
                    if (strDeviceName == null || strDeviceName == @"the DeviceName") //Error in sub-layer DTM; but do not stop processing
                    {
                        strDeviceName = "NameNotSet_" + strDirectoryName;
                    }

                    if (!htDeviceList.Contains(strDeviceId))
                    {
                        string VendorName = pDeviceType.VendorName;
                        // The text "the VendorName" counts as no vendor and is passed on as null.
                        if (VendorName == @"the VendorName") //Error in sub-layer DTM; but do not stop processing
                        {
                            VendorName = null;
                        }
                        devInfo = new ZenbeFen.BaseDefinitions.DeviceTypeInfo(strDeviceName,                     //don't localize
                            VendorName,                                 //don't localize
                            pDeviceType.ManufacturerId.ToString(),
                            (ZenbeFen.BaseDefinitions.CLASSIFICATION)pDeviceType.ClassificationId,
                            pDeviceType.DeviceTypeId.ToString(),
                            pDeviceType.SubDeviceType,
                            ZenbeFen.BaseDefinitions.DTMACCESS.FULL_ACCESS,
                            devInfoTemplate.Version,
                            pDeviceType.CompileDate);

                        if (strDeviceTypeInformation != null)
                        {
                            devInfo.Information = strDeviceTypeInformation;
                        }

                        // The path without ".dll" is used as a folder, so the icon is looked for
                        // at "...\DTAbc\DTAbc\Device.ico".
                        string strDeviceIcon = Path.Combine(strFilePath.Substring(0, strFilePath.LastIndexOf(".")), "Device.ico");
                        if (File.Exists(strDeviceIcon))
                        {
                            devInfo.SetIcon(strDeviceIcon);
                        }

                        string strGSDPath = Path.Combine(strFilePath.Substring(0, strFilePath.LastIndexOf(".")), IDENTDATADAT_FILE);
                        if (File.Exists(strGSDPath))
                        {
                            devInfo.AddGSDFile(strGSDPath);
                        }

                        devInfo.CopyDeviceTypeInfo(devInfoTemplate);

                        // add device to DeviceList for later use by DtmManagement
                        string[] strDeviceInfoArray = new string[7];
                        strDeviceInfoArray[0] = strDeviceName;
                        // Stores the folder name plus ".dll", which LoadDeviceTypeAssembly turns
                        // back into "<root>\DTAbc\DTAbc.dll".
                        strDeviceInfoArray[1] = strDirectoryName + DEVICETYPE_FILESUFFIX;
                        strDeviceInfoArray[2] = pDeviceType.ManufacturerId.ToString();
                        strDeviceInfoArray[3] = pDeviceType.DeviceTypeId.ToString();
                        strDeviceInfoArray[4] = pDeviceType.DeviceRevisionId.ToString();
                        strDeviceInfoArray[5] = pDeviceType.DDRevisionId.ToString();
                        strDeviceInfoArray[6] = pDeviceType.ClassificationId.ToString();   //Communication == 0, etc.
                        // Hashtable.Add throws on a duplicate key, which the Contains check above
                        // prevents.
                        htDeviceList.Add(strDeviceId, strDeviceInfoArray);

                        // add device to DtmInfo  
                        DtmInfo.AddDeviceType(devInfo);

                        bOK = true;
                    }
                    else
                    {
                        // The first assembly found wins, and the order depends on how
                        // GetDirectories enumerates the folders.
                        Events.OnErrorMessage(@"The device type " + strDeviceName + " was already found in another device type assembly.\nThe device type found in " + strFilePath + @" is ignored!");
                    }
                }
            }

            return bOK;
        }
        #endregion //end private methods
    }
}
