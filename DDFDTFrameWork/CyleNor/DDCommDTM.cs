/*
 * Finds device-driver assemblies below the DTM data folder, registers every device type they
 * expose in the DTM information, and writes a Devices.dfo XML list of them; later, when an
 * instance is created or restored, the list or a saved assembly name selects one driver to load.
 * AddDeviceTypeAssemblies walks the subfolders, activates each driver class and passes each device
 * type it offers to AddDeviceType, which rejects duplicates through a Hashtable shared across all
 * folders. HandleIDtm_InitNew resolves the driver only through LoadDeviceOverDeviceDFO.
 * Handle_LoadPersistentData first tries the saved assembly name and falls back to the list.
 * _pDeviceDriver is set at most once, and any later load attempt is refused with an error message.
 */
using System;
using Jigfdt.Fdt100;
using ZenbeFen.Tracer;
using System.Reflection;
using System.Runtime.Remoting;
using DeviceDriverAccess;
using ZenbeFen.BaseDefinitions;
using System.IO;
using System.Windows.Forms;
using System.Resources;
using System.Xml;
using System.Collections;

namespace CyleNor
{
    /// <summary>
    /// Implements the FDT Interfaces.<para>
    /// This is an abstract class, that provides a basic
    /// implemenation of a CW DeviceDTM without communication.
    /// The specific data-handling is done in the device-modules
    /// that are loaded at runtime.
    /// This type of FDT DTMs support a pure data handling, without
    /// any communication. The data is loaded from file or downloaded
    /// to the file.</para>
    /// </summary>
    public abstract class DDCommDTM: CWCommDTM
    {
        /// <summary>
        /// Only subfolders whose names start with this prefix are scanned, and each must hold a DLL
        /// named after the folder, so a folder "DTAbc" is expected to contain "DTAbc/DTAbc.dll".
        /// </summary>
        private const string DEVICETYPE_FILEPREFIX = "DT";
        private const string DEVICETYPE_FILESUFFIX = ".dll";
        /// <summary>
        /// Full type name activated inside every driver assembly; an assembly without this type
        /// yields no device types.
        /// </summary>
        private const string DEVICEDRIVER_CLASSIDENTIFICATION = "DeviceDriver.CDeviceDriver";
        /// <summary>
        /// These attribute names match the attributes written into Devices.dfo by
        /// AddDeviceTypeAssemblies and read back by LoadDeviceOverDeviceDFO, so a change must be
        /// made on both sides.
        /// </summary>
        private const string DEVICELIST_FILE = "Devices.dfo";
        private const string DEVICELIST_ELEMENT_PATH = "//Device";
        private const string DEVICELIST_ATTRIBUTE_DEVICENAME = "name";
        private const string DEVICELIST_ATTRIBUTE_ASSEMBLYNAME = "assembly";
        private const string DEVICELIST_ATTRIBUTE_MANUFACTURERID = "manufacturerid";
        private const string DEVICELIST_ATTRIBUTE_DEVICETYPEID = "devicetypeid";
        private const string DEVICELIST_ATTRIBUTE_DEVICETYPEREV = "devicetyperev";
        private const string DEVICELIST_ATTRIBUTE_DDREV = "ddrev";
        private const string DEVICELIST_ATTRIBUTE_CLASSIFICATIONID = "classificationid";
        /// <summary>
        /// Key under which the driver assembly file name is written to and read from the persistent
        /// data set.
        /// </summary>
        private const string PERSISTENT_ASSEMBLYNAME = "_DTM_AssemblyName";
        private const string IDENTDATADAT_FILE = "identdata.dat";

        /// <summary>
        /// Driver of this instance; it is assigned only in LoadDeviceTypeAssembly and only while
        /// still null.
        /// </summary>
        private IDeviceDriver _pDeviceDriver = null;
        public IDeviceDriver DeviceDriver
        {
            get
            {
                return _pDeviceDriver;
            }
        }

        /// <summary>
        /// Assembly file name in the form "DTAbc.dll", coming from persistent data or from the
        /// device list, and saved back with the persistent data.
        /// </summary>
        private string _strAssemblyName = null;
        /// <summary>
        /// Root folder holding the DT subfolders; it is set once in the constructor and never
        /// reassigned here, so later calls to SetDtmDataPath leave it unchanged.
        /// </summary>
        private string _strDeviceTypePath = null;

        
      public DDCommDTM(): base()
        {
            Configuration.Container = GUI_CONTAINER.EXTERNAL;
            _strDeviceTypePath = DtmDataPath;
        }

      /// <summary>
      /// Checks for dll in the dtm working directory and loads them as possible device drivers.
      /// </summary>
      /// <param name="DtmInfo">Gateway DTM Informations</param>
      /// <param name="devInfoTemplate">The device type info template filled for all device types in this DTM</param>
      protected void AddDeviceTypeAssemblies(ref InformationInfo DtmInfo, DeviceTypeInfo devInfoTemplate)
      {
            // Key is vendor name plus "_" plus device name, value is the seven-field row later
            // written to Devices.dfo; one table for the whole scan lets duplicates across
            // assemblies be detected.
            Hashtable htFoundDevList = new Hashtable();

            // Get the folders
            DirectoryInfo dirInfo = new DirectoryInfo(_strDeviceTypePath);
            // Only direct subfolders are examined; DLLs lying in the root folder itself are
            // ignored.
            DirectoryInfo[] dirs = dirInfo.GetDirectories();
            foreach (DirectoryInfo dir in dirs)
            {
                IDeviceType pDevType = null;

                // check for the device type assembly DLL
                if(dir.Name.StartsWith(DEVICETYPE_FILEPREFIX, StringComparison.Ordinal))
                {
                    string strFilePath = Path.Combine(_strDeviceTypePath, dir.Name, dir.Name + DEVICETYPE_FILESUFFIX);
                    Tracer.Trace(TRACE_MODULE.DATAMODULE, TRACE_LEVEL.PATH, "Checking dll '" + strFilePath + "'");

                    if (File.Exists(strFilePath))
                    {
                        Tracer.Trace(TRACE_MODULE.DATAMODULE, TRACE_LEVEL.PATH, "Found '" + strFilePath + "'");

                        // try to load a DLL
                        Assembly device = null;
                        try
                        {
                            // A load failure is only traced, and the folder is skipped.
                            device = Assembly.LoadFrom(strFilePath);
                        }
                        catch (Exception exp)
                        {
                            Tracer.Exception(TRACE_MODULE.DATAMODULE, exp);
                        }

                        if (device != null)
                        {
                            Tracer.Trace(TRACE_MODULE.DATAMODULE, TRACE_LEVEL.PATH, strFilePath + " successfully loaded");

                            ObjectHandle hDevice = null;
                            try
                            {
                                // Instantiates the driver class by assembly full name and type
                                // name; the result is an ObjectHandle that must be unwrapped to
                                // reach the object.
                                hDevice = Activator.CreateInstance(device.FullName, DEVICEDRIVER_CLASSIDENTIFICATION);
                                if (hDevice != null)
                                {
                                    Tracer.Trace(TRACE_MODULE.DATAMODULE, TRACE_LEVEL.PATH, "Activation successful " + strFilePath);
                                    // The "as" conversion gives null for an object that does not
                                    // implement IDeviceDriver, so such a folder contributes no
                                    // device type.
                                    pDevType = hDevice.Unwrap() as IDeviceDriver;
                                }
                                else
                                {
                                    Tracer.Trace(TRACE_MODULE.DATAMODULE, TRACE_LEVEL.PATH, "Activation failed " + strFilePath);
                                }
                            }
                            catch (Exception exp)
                            {
                                Tracer.Exception(TRACE_MODULE.DATAMODULE, exp);
                            }


                            if (pDevType != null)
                            {
                                // check for the capability of the DD to serve more than one device types
                                bool bFoundSecondDeviceType=false;
                                // A driver that can be enumerated may offer several device types;
                                // each element goes through AddDeviceType, and elements that are
                                // not IDeviceType arrive as null and are rejected there.
                                if(pDevType is System.Collections.IEnumerable)
                                {
                                    System.Collections.IEnumerable devices = pDevType as System.Collections.IEnumerable;
                                    foreach(object tmp in devices)
                                    {
                                        bFoundSecondDeviceType |=AddDeviceType(DtmInfo, devInfoTemplate, tmp as IDeviceType, htFoundDevList, dir.Name, strFilePath);                                       
                                    }
                                }

                                // if this was not an array of device types add the one device type
                                if(!bFoundSecondDeviceType)
                                {
                                    // Reached when no enumerated element was accepted (driver not
                                    // enumerable, empty, or every element rejected or duplicate);
                                    // the driver object is then registered as the single device
                                    // type.
                                    AddDeviceType(DtmInfo, devInfoTemplate, pDevType, htFoundDevList, dir.Name, strFilePath);                                       
                                }

                                pDevType = null;
                            }

                            device = null;
                            // References to the driver and assembly are dropped and a collection
                            // is forced after each folder; the assembly itself stays loaded in the
                            // application domain.
                            System.GC.Collect();
                        }
                        else
                        {
                            Tracer.Trace(TRACE_MODULE.DATAMODULE, TRACE_LEVEL.PATH, "Load failed: " + strFilePath);
                        }
                    }
                    else
                    {
                        Tracer.Trace(TRACE_MODULE.DATAMODULE, TRACE_LEVEL.PATH, "Not Found '" + strFilePath + "'");
                    }
                }
            }
            
            // generate Devices.dfo with this information
            try
            {
                // create the DFO path if not existing
                string strDFOPath = GetDFOPath();
                // The list is written under GetDFOPath(), the folder is created if missing, and
                // CreateText replaces any earlier list on every scan.
                string strDFOFilePath = Path.Combine(strDFOPath, DEVICELIST_FILE);
                if (!Directory.Exists(strDFOPath))
                {
                    Directory.CreateDirectory(strDFOPath);
                }

                StreamWriter file = File.CreateText(strDFOFilePath);

                if (file != null)
                {
                    string szDevList;
                    
                    // Device elements follow Hashtable enumeration order, not folder order.
                    szDevList = "<?xml version=\"1.0\"?>";
                    szDevList += "<Devices version=\"1.2\">";

                    // List all new device types in Devices.dfo
                    foreach (DictionaryEntry de in htFoundDevList)
                    {
                        string[] str = (string[])de.Value;
                        // Indices 0 to 6 are name, assembly, manufacturer id, device type id,
                        // device type revision, DD revision and classification id, in the order
                        // AddDeviceType fills them.
                        szDevList += "<Device name=\"" + str[0] + "\" assembly=\"" + str[1]
                                   + "\" manufacturerid=\"" + str[2]
                                   + "\" devicetypeid=\"" + str[3]
                                   + "\" devicetyperev=\"" + str[4]
                                   + "\" ddrev=\"" + str[5]
                                   + "\" classificationid=\"" + str[6]
                                   + "\"/>\n";
                    }

                    szDevList += "</Devices>";
                    file.Write(szDevList);
                    file.Close();
                }

            }
            catch (Exception exp)
            {
                // Errors while writing the list are only traced; the device types already added to
                // DtmInfo remain registered.
                Tracer.Exception(TRACE_MODULE.DATAMODULE, exp);
            }
        }

        private bool LoadDeviceTypeAssembly(string strAssemblyName)
        {
            bool bRes = false;
            string strFile = strAssemblyName;

            if (_pDeviceDriver == null)
            {

                // The folder is the assembly name cut at its last dot, so "DTAbc.dll" resolves to
                // root/DTAbc/DTAbc.dll, the same layout the scan uses.
                strFile = Path.Combine(_strDeviceTypePath, strAssemblyName.Substring(0, strAssemblyName.LastIndexOf('.')), strAssemblyName);

                // check if the file exists
                if (File.Exists(strFile))
                {
                    Assembly device = null;
                    try
                    {
                        device = Assembly.LoadFrom(strFile);
                    }
                    catch (Exception exp)
                    {
                        Tracer.Exception(TRACE_MODULE.DATAMODULE, exp);
                    }

                    if (device != null)
                    {
                        Tracer.Trace(TRACE_MODULE.DATAMODULE, TRACE_LEVEL.PATH, strFile + " successfully loaded");
 
                        try
                        {
                            ObjectHandle hDevice = Activator.CreateInstance(device.FullName, DEVICEDRIVER_CLASSIDENTIFICATION);
                            // Unlike the scan, this is a direct cast, so a class that does not
                            // implement IDeviceDriver throws here; the exception is traced and the
                            // driver stays null, making the method return false.
                            _pDeviceDriver = (IDeviceDriver)hDevice.Unwrap();
                        }
                        catch (Exception exp)
                        {
                            Tracer.Exception(TRACE_MODULE.DATAMODULE, exp);
                        }

                        if (_pDeviceDriver != null)
                        {
                            bRes = true;

                            // Set data path to device directory
                            SetDtmDataPath = strFile.Substring(0, strFile.LastIndexOf("."));
                        }

                        
                    }
                }
                else
                {
                    // A missing file is reported to the frame and the method returns false, so
                    // callers may try the device list next.
                    Events.OnErrorMessage("The device type assembly \"" + strFile + "\" was not found.");
                }
            }
            else
            {
                // Once a driver is loaded, any further call is refused with a message and returns
                // false.
                Events.OnErrorMessage("A device type assembly was already loaded.");
            }

             return bRes;
        }

        #region FDT InitNew Interface
        /// <summary>
        /// Call by Frame application to create new device.
        /// </summary>
        protected override bool HandleIDtm_InitNew(string strDeviceType)
        {
          bool succeeded = false;


            // Call base implementation
          if (base.HandleIDtm_InitNew(strDeviceType))
            {
                // Runs only after the base initialisation succeeded; the device type is resolved
                // from Devices.dfo by DtmDeviceName.
                succeeded = LoadDeviceOverDeviceDFO();
            }

        return succeeded;
        }
        #endregion

        #region Load/Save Persistent Data

        /// <summary>
        /// Restores the assembly name and loads its driver before the base class reads the rest of
        /// the persistent data.
        /// </summary>
        protected internal override void Handle_LoadPersistentData(Hashtable xmlres)
        {

            // load the assembly name of the device DLL
            if (xmlres.Contains(PERSISTENT_ASSEMBLYNAME))
            {
                _strAssemblyName = (string)xmlres[PERSISTENT_ASSEMBLYNAME];
                
                //no device driver was found, check it again
                if (_pDeviceDriver == null)
                {

                    //Load the device type assembly
                    if (!LoadDeviceTypeAssembly(_strAssemblyName)
                        && !LoadDeviceOverDeviceDFO())
                    {
                        // A message box appears only when both the direct load and the device list
                        // lookup failed; the base loading still runs afterwards.
                        MessageBox.Show("The device type assembly \"" + _strAssemblyName + "\" was not found.");
                    }
                }
            }
            else
            {
                // Without the key no load is attempted at all; the condition is only traced.
                string szMessage = "AssemblyName could not be read from persistent data set";
                Tracer.Error(TRACE_MODULE.DATAMODULE, TRACE_LEVEL.PATH, szMessage);
            }


            base.Handle_LoadPersistentData(xmlres);
        }

        protected internal override void Handle_SavePersistentData(ResXResourceWriter xmlres)
        {
           // The name is stored as it stands, which is null if neither persistent data nor the
           // device list ever set it.
           xmlres.AddResource(PERSISTENT_ASSEMBLYNAME, _strAssemblyName);

            base.Handle_SavePersistentData(xmlres);
        }
        #endregion

        /// <summary>
        /// generates the device name from given information (if valid) otherwise the device name returned will be empty.
        /// </summary>
        /// <param name="pDeviceType">device type object</param>
        /// <param name="strDeviceName">OUT: generated device name</param>
        /// <param name="strDeviceTypeInformation">OUT: device type information string</param>
        /// <returns>true if device name and device information are valid, otherwise false</returns>
        protected virtual bool GenerateDeviceName(IDeviceType pDeviceType, ref string strDeviceName, ref string strDeviceTypeInformation)
        {
            // Virtual hook: derived classes can rename a device type or return false to reject it;
            // this version accepts every type unchanged.
            strDeviceName = pDeviceType.DeviceName;
            strDeviceTypeInformation = pDeviceType.Information;
            return true;
        }

        private bool AddDeviceType(InformationInfo DtmInfo, DeviceTypeInfo devInfoTemplate, IDeviceType pDeviceType, Hashtable htDeviceList, string strDirectoryName, string strFilePath)
        {
            bool retVal = false;

            if (pDeviceType != null)
            {
                // Generate the device type info object
                DeviceTypeInfo devInfo = null;

                string strDeviceName=string.Empty;
                string strDeviceTypeInformation=string.Empty;
                if(GenerateDeviceName(pDeviceType, ref strDeviceName, ref strDeviceTypeInformation))
                {

                    // Do not accept the device if it is already member of the dictionary
                    string strCompareId = pDeviceType.VendorName + "_" + strDeviceName;
                    if ((strDeviceName == null) || (strDeviceName == "the DeviceName"))
                    {
                        // A null or placeholder name is replaced with the folder name, for example
                        // "NameNotSet_DTAbc".
                        strDeviceName = "NameNotSet_" + strDirectoryName;
                    }

                    if (!htDeviceList.Contains(strCompareId))
                    {
                        // Check the vendor name for plausibility
                        string strVendorName = pDeviceType.VendorName;
                        // A placeholder vendor is passed as null to DeviceTypeInfo, while the
                        // duplicate key above still holds the original vendor string.
                        if (strVendorName == "the VendorName")
                            strVendorName = null;

                        // Every type is registered with external access and the version from the
                        // template; the numeric classification id is cast to the CLASSIFICATION
                        // enum.
                        devInfo = new DeviceTypeInfo(strDeviceName, strVendorName, pDeviceType.ManufacturerId.ToString(), (CLASSIFICATION)pDeviceType.ClassificationId,
                                                            pDeviceType.DeviceTypeId.ToString(), pDeviceType.SubDeviceType,
                                                            DTMACCESS.EXTERNAL, devInfoTemplate.Version, pDeviceType.CompileDate);
                        
                        // Information
                        if (strDeviceTypeInformation != null)
                        {
                            devInfo.Information = strDeviceTypeInformation;
                        }

                        // add optional informations
                        string strIconPath = Path.Combine(strFilePath.Substring(0, strFilePath.LastIndexOf(".")), "Device.ico");
                        if (File.Exists(strIconPath))
                            devInfo.SetIcon(strIconPath);

                        // An identdata.dat at the same location is attached through AddGSDFile
                        // when present.
                        string strIdentdataPath = Path.Combine(strFilePath.Substring(0, strFilePath.LastIndexOf(".")), IDENTDATADAT_FILE);
                        if (File.Exists(strIdentdataPath))
                            devInfo.AddGSDFile(strIdentdataPath);

                        // Copy additional device type informations from device information template
                        devInfo.CopyDeviceTypeInfo(devInfoTemplate);

                        string[] devListInfo = new string[7];
                        devListInfo[0] = strDeviceName;
                        // Stored as folder name plus ".dll", which LoadDeviceTypeAssembly turns
                        // back into root/folder/folder.dll.
                        devListInfo[1] = strDirectoryName + DEVICETYPE_FILESUFFIX;
                        devListInfo[2] = pDeviceType.ManufacturerId.ToString();
                        devListInfo[3] = pDeviceType.DeviceTypeId.ToString();
                        devListInfo[4] = pDeviceType.DeviceRevisionId.ToString();
                        devListInfo[5] = pDeviceType.DDRevisionId.ToString();
                        devListInfo[6] = pDeviceType.ClassificationId.ToString();
                        // Row and DtmInfo entry are added together, so Devices.dfo lists exactly
                        // the types that were registered.
                        htDeviceList.Add(strCompareId, devListInfo);                                            // add the device type to dictionary to check for double device types
                        DtmInfo.AddDeviceType(devInfo);                                     // add the device type to GTM informations

                        retVal = true;
                    }
                    else
                    {
                        // The first assembly scanned that offers a given vendor and name keeps the
                        // entry; later ones are reported and skipped.
                        Events.OnErrorMessage("The device type " + strDeviceName + " was already found in another device type assembly.\nThe device type found in " + strFilePath + " is ignored!");
                    }
                }
            }
            return retVal;
        }

        private bool LoadDeviceOverDeviceDFO()
        {
            bool bRes = false;

            // Get DFO path
            bool bFoundDFO = false;
            // The list is looked up under GetDFOPath() first and then under DtmDataPath; when
            // neither exists, the message names the DtmDataPath location.
            string strDFOFilePath = Path.Combine(GetDFOPath(), DEVICELIST_FILE);
            if (File.Exists(strDFOFilePath))
            {
                bFoundDFO = true;
            }
            else
            {
                strDFOFilePath = Path.Combine(DtmDataPath, DEVICELIST_FILE);
                if (File.Exists(strDFOFilePath))
                {
                    bFoundDFO = true;
                }
            }

            if (!bFoundDFO)
            {
                Events.OnErrorMessage("Severe error: DeviceList not found (" + strDFOFilePath + ")");
            }
            else
            {

                // get file content

                string szDeviceList = null;

                try
                {
                    StreamReader file = File.OpenText(strDFOFilePath);
                    szDeviceList = file.ReadToEnd();
                    file.Close();
                }
                catch (Exception exp)
                {
                    Tracer.Exception(TRACE_MODULE.COMM, exp);
                }

                // get assembly name by device name
                XmlSeeker sek = new XmlSeeker(szDeviceList);
                // Builds an XPath selecting the Device element whose name equals DtmDeviceName,
                // for example //Device[@name='Pump X'].
                string strTarget = DEVICELIST_ELEMENT_PATH + "[@" + DEVICELIST_ATTRIBUTE_DEVICENAME + "='" + DtmDeviceName + "']";

                XmlElement pElem = sek.SelectSingleNode(strTarget) as XmlElement;

                if (pElem != null)
                {
                    // The assembly name is taken from the element before the load is tried, so it
                    // changes even if loading fails.
                    _strAssemblyName = pElem.Attributes[DEVICELIST_ATTRIBUTE_ASSEMBLYNAME].InnerText;

                    //Load additional devices if it is a development device
                    if (pElem.Attributes.Count > 2)
                    {
                        if (ThisDeviceType.ManufacturerId == "")
                            ThisDeviceType.SetManufacturerId = pElem.Attributes[DEVICELIST_ATTRIBUTE_MANUFACTURERID].InnerText;

                        if (ThisDeviceType.DeviceTypeId == "")
                            ThisDeviceType.SetDeviceTypeId = pElem.Attributes[DEVICELIST_ATTRIBUTE_DEVICETYPEID].InnerText;

                        if (ThisDeviceType.DeviceTypeRev == "")
                            ThisDeviceType.SetDeviceTypeRev = pElem.Attributes[DEVICELIST_ATTRIBUTE_DEVICETYPEREV].InnerText;

                        if (ThisDeviceType.DDRev == "")
                            ThisDeviceType.SetDDRev = pElem.Attributes[DEVICELIST_ATTRIBUTE_DDREV].InnerText;

                        if (ThisDeviceType.ClassificationId == CLASSIFICATION.CLASSIFICATION_UNDEFINED)
                            ThisDeviceType.SetClassificationId = (CLASSIFICATION) Convert.ToInt16(pElem.Attributes[DEVICELIST_ATTRIBUTE_CLASSIFICATIONID].InnerText);
                 }

                    // When no element matches the device name, the method returns false without an
                    // error message.
                    bRes = LoadDeviceTypeAssembly(_strAssemblyName);
                }
            }  
            return bRes;
        }
    }
}
