/*
 * Discovers device driver assemblies in the subfolders of the DTM data path, registers the device
 * types they expose, and loads the one driver that a DTM instance represents.
 * AddDeviceTypeAssemblies scans folders whose names begin with DT and creates each folder's driver
 * class. It adds the driver's device types through AddDeviceType and writes every accepted type,
 * with its assembly name and IDs, to a Devices.dfo XML list. When a new instance is initialised,
 * LoadDeviceOverDeviceDFO looks up the instance's device name in that list, fills in identity
 * fields that are still empty and calls LoadDeviceTypeAssembly to create the driver. The chosen
 * assembly name is saved with the persistent data and used on load to recreate the driver; each
 * instance holds at most one driver, and a second load is refused.
 */
using System;
using System.Collections;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Runtime.Remoting;
using DeviceDriverAccess;
using ZenbeFen.Tracer;
using ZenbeFen.BaseDefinitions;
using System.Xml;

namespace CyleNor
{
    /// <summary>
    /// Abstract base for DTMs whose device behaviour comes from a driver assembly picked at runtime
    /// rather than compiled into the DTM.
    /// </summary>
    public abstract class DDDeviceDTMWithoutOnlineDataDTM : CWDeviceDTMWithoutOnlineDataDTM
    {
        /// <summary>
        /// Only subfolders whose names start with this prefix are scanned. The driver file inside
        /// the folder has the folder's name plus this suffix.
        /// </summary>
        private const string DEVICETYPE_FILEPREFIX = "DT";
        private const string DEVICETYPE_FILESUFFIX = ".dll";
        /// <summary>
        /// Full type name created with Activator in every driver assembly, both while scanning and
        /// while loading one driver.
        /// </summary>
        private const string DEVICEDRIVER_CLASSIDENTIFICATION = "DeviceDriver.CDeviceDriver";
        /// <summary>
        /// Name of the device list written by AddDeviceTypeAssemblies and read back by
        /// LoadDeviceOverDeviceDFO.
        /// </summary>
        private const string DEVICELIST_FILE = "Devices.dfo";
        /// <summary>
        /// XPath and attribute names used to read list entries; they must match the literal
        /// attribute names written in AddDeviceTypeAssemblies.
        /// </summary>
        private const string DEVICELIST_ELEMENT_PATH = "//Device";
        private const string DEVICELIST_ATTRIBUTE_DEVICENAME = "name";
        private const string DEVICELIST_ATTRIBUTE_ASSEMBLYNAME = "assembly";
        private const string DEVICELIST_ATTRIBUTE_MANUFACTURERID = "manufacturerid";
        private const string DEVICELIST_ATTRIBUTE_DEVICETYPEID = "devicetypeid";
        private const string DEVICELIST_ATTRIBUTE_DEVICETYPEREV = "devicetyperev";
        private const string DEVICELIST_ATTRIBUTE_DDREV = "ddrev";
        private const string DEVICELIST_ATTRIBUTE_CLASSIFICATIONID = "classificationid";
        /// <summary>
        /// Resource key under which the driver assembly name is saved and restored.
        /// </summary>
        private const string PERSISTENT_ASSEMBLYNAME = "_DTM_AssemblyName";
        /// <summary>
        /// Optional identification file looked up next to each driver and attached to its device
        /// type info.
        /// </summary>
        private const string IDENTDATADAT_FILE = "identdata.dat";

        public IDeviceDriver DeviceDriver
        {
            get
            {
                // Stays null until LoadDeviceTypeAssembly succeeds, either from InitNew or from
                // loading persistent data.
                return _pDeviceDriver;
            }
        }

        private IDeviceDriver _pDeviceDriver = null;
        /// <summary>
        /// Assembly file name, such as DTFoo.dll, taken from the device list or from persistent
        /// data, and saved again on save.
        /// </summary>
        private string _strAssemblyName = null;
        /// <summary>
        /// Captured once in the constructor, so later changes made through SetDtmDataPath do not
        /// move the folder that is scanned or loaded from.
        /// </summary>
        private string _strDeviceTypePath = null;

        public DDDeviceDTMWithoutOnlineDataDTM()
            :
            base()
        {
            // Sets the container mode and copies the base data path before any scan or load runs.
            Configuration.Container = GUI_CONTAINER.GUI_AUTO_CONTAINER;
            _strDeviceTypePath = DtmDataPath;
        }

        /// <summary>
        /// Builds the device type catalogue. htDeviceList is keyed by vendor and name, collects one
        /// attribute array per accepted type, and ends up as the contents of the written list file.
        /// </summary>
        protected void AddDeviceTypeAssemblies(ref InformationInfo DtmInfo, DeviceTypeInfo devInfoTemplate)
        {
            Hashtable htDeviceList = new Hashtable();
            
            DirectoryInfo diDeviceTypePath = new DirectoryInfo(_strDeviceTypePath);
            DirectoryInfo[] diTypes = diDeviceTypePath.GetDirectories();
            
            foreach (DirectoryInfo diType in diTypes)
            {
                IDeviceType pDeviceType = null;
                if (diType.Name.Substring(0, DEVICETYPE_FILEPREFIX.ToString().Length) == DEVICETYPE_FILEPREFIX)
                {
                    // For folder DTFoo this gives <path>\DTFoo\DTFoo.dll.
                    string strFilePath = Path.Combine(_strDeviceTypePath, diType.Name, diType.Name + DEVICETYPE_FILESUFFIX);
                    Tracer.Trace(TRACE_MODULE.CONFIGURATION, TRACE_LEVEL.DEBUG1_LEVEL, "Checking dll '" + strFilePath + "'");
                    if (File.Exists(strFilePath))
                    {
                        Tracer.Trace(TRACE_MODULE.CONFIGURATION, TRACE_LEVEL.DEBUG1_LEVEL, "Found '" + strFilePath + "'");
                        Assembly pDeviceAssembly = null;
                        try
                        {
                            // A load failure is traced and the folder is skipped; the scan
                            // continues with the next folder.
                            pDeviceAssembly = Assembly.LoadFrom(strFilePath);
                        }
                        catch (Exception e)
                        {
                            Tracer.Exception(TRACE_MODULE.CONFIGURATION, e);
                        }
                        if (pDeviceAssembly != null)
                        {
                            Tracer.Trace(TRACE_MODULE.CONFIGURATION, TRACE_LEVEL.DEBUG1_LEVEL, strFilePath + " successfully loaded");

                            try
                            {
                                // Creates the driver class inside the loaded assembly. A missing
                                // type or a constructor exception is caught below and leaves
                                // pDeviceType null.
                                ObjectHandle ohActivationResult = Activator.CreateInstance(pDeviceAssembly.FullName, DEVICEDRIVER_CLASSIDENTIFICATION);
                                if (ohActivationResult != null)
                                {
                                    Tracer.Trace(TRACE_MODULE.CONFIGURATION, TRACE_LEVEL.DEBUG1_LEVEL, "Activation successful " + strFilePath);
                                    // If the created object is not an IDeviceDriver, the as-cast
                                    // yields null and nothing from this assembly is added.
                                    pDeviceType = ohActivationResult.Unwrap() as IDeviceDriver;
                                }
                                else
                                {
                                    Tracer.Trace(TRACE_MODULE.CONFIGURATION, TRACE_LEVEL.DEBUG1_LEVEL, "Activation failed " + strFilePath);
                                }
                            }
                            catch (Exception e)
                            {
                                Tracer.Exception(TRACE_MODULE.CONFIGURATION, e);
                            }
                            if (pDeviceType != null)
                            {
                                bool bDeviceTypesAdded = false;
                                // A driver that also enumerates device types contributes each
                                // item. Items that are null or not IDeviceType are passed as null
                                // and AddDeviceType rejects them.
                                if (pDeviceType is System.Collections.IEnumerable)
                                {
                                    System.Collections.IEnumerable ieDeviceTypes = pDeviceType as System.Collections.IEnumerable;
                                    foreach (object enumerator in ieDeviceTypes)
                                    {
                                        bDeviceTypesAdded |= AddDeviceType(DtmInfo, devInfoTemplate, enumerator as IDeviceType, htDeviceList, diType.Name, strFilePath);
                                    }
                                }
                                // The driver itself is registered only when no enumerated item was
                                // added. Example: three items, all duplicates, gives false, so the
                                // driver's own name is tried. If one item is new, the driver
                                // itself is not added.
                                if (!bDeviceTypesAdded)
                                {
                                    AddDeviceType(DtmInfo, devInfoTemplate, pDeviceType, htDeviceList, diType.Name, strFilePath);
                                }
                                pDeviceType = null;
                            }

                            // Drops the references and forces a collection so the driver objects
                            // can be reclaimed before the next folder. The loaded assembly itself
                            // stays in the application domain.
                            pDeviceAssembly = null;
                            GC.Collect();
                        }
                        else
                        {
                            Tracer.Trace(TRACE_MODULE.CONFIGURATION, TRACE_LEVEL.DEBUG1_LEVEL, "Load failed: " + strFilePath);
                        }
                    }
                    else
                    {
                        Tracer.Trace(TRACE_MODULE.CONFIGURATION, TRACE_LEVEL.DEBUG1_LEVEL, "Not Found '" + strFilePath + "'");
                    }
                }
            }

            // write list
            try
            {
                // The list is rewritten from scratch on every scan, because File.CreateText
                // overwrites an existing file. Entry order follows Hashtable enumeration and is
                // not defined.
                string strDFOPath = GetDFOPath();
                string strFile = Path.Combine(strDFOPath, DEVICELIST_FILE);
                // create directory if any
                if (!Directory.Exists(strDFOPath))
                {
                    Directory.CreateDirectory(strDFOPath);
                    
                }
                // write file
                StreamWriter sw = File.CreateText(strFile);
                if (sw != null)
                {
                    string strListContent = "<?xml version=\"1.0\"?>";
                    strListContent += "<Devices version=\"1.2\">";
                    foreach (DictionaryEntry deDevice in htDeviceList)
                    {
                        string[] strAttributes = (string[])deDevice.Value;
                        // Array slots 0 to 6 come from AddDeviceType in the order name, assembly,
                        // manufacturer, device type, device revision, DD revision, classification.
                        // They must line up with these attribute names.
                        strListContent += "<Device name=\""
                            + strAttributes[0]
                            + "\" assembly=\""
                            + strAttributes[1]
                            + "\" manufacturerid=\""
                            + strAttributes[2]
                            + "\" devicetypeid=\""
                            + strAttributes[3]
                            + "\" devicetyperev=\""
                            + strAttributes[4]
                            + "\" ddrev=\""
                            + strAttributes[5]
                            + "\" classificationid=\""
                            + strAttributes[6]
                            + "\"/>\n";
                    }
                    strListContent += "</Devices>";
                    sw.Write(strListContent);
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.CONFIGURATION, e);
            }
        }

        /// <summary>
        /// Creates the single driver for this instance from an assembly file name. Returns true
        /// only when a driver object was obtained; an already loaded driver or a missing file
        /// raises an error event and returns false.
        /// </summary>
        private bool LoadDeviceTypeAssembly(string strAssemblyName)
        {
            bool bRes = false;
            string strDeviceTypeFile = strAssemblyName;

            if (_pDeviceDriver == null)
            {

                // Rebuilds the folder layout used by the scan: DTFoo.dll becomes
                // <path>\DTFoo\DTFoo.dll, with the folder name taken from the text before the last
                // dot.
                strDeviceTypeFile = _strDeviceTypePath
                    + Path.DirectorySeparatorChar
                    + strAssemblyName.Substring(0, strAssemblyName.LastIndexOf('.'))
                    + Path.DirectorySeparatorChar
                    + strAssemblyName;

                if (File.Exists(strDeviceTypeFile))
                {
                    Assembly DrvAssembly = null;
                    try
                    {
                        DrvAssembly = Assembly.LoadFrom(strDeviceTypeFile);
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.CONFIGURATION, e);
                    }
                    if (DrvAssembly != null)
                    {
                        Tracer.Trace(TRACE_MODULE.CONFIGURATION, TRACE_LEVEL.DEBUG1_LEVEL, strDeviceTypeFile + " successfully loaded");
                        try
                        {
                            ObjectHandle ObjHandle = Activator.CreateInstance(DrvAssembly.FullName, DEVICEDRIVER_CLASSIDENTIFICATION);
                            // A null handle or a cast to IDeviceDriver that fails throws here; it
                            // is caught and the driver stays null.
                            _pDeviceDriver = (IDeviceDriver)ObjHandle.Unwrap();
                        }
                        catch (Exception e)
                        {
                            Tracer.Exception(TRACE_MODULE.CONFIGURATION, e);
                        }
                        if (_pDeviceDriver != null)
                        {
                            bRes = true;
                            // Points the DTM data path at the driver's own subfolder. Example:
                            // <path>\DTFoo\DTFoo.dll gives <path>\DTFoo\DTFoo, the same folder
                            // where the scan looks for Device.ico and identdata.dat.
                            SetDtmDataPath = strDeviceTypeFile.Substring(0, strDeviceTypeFile.LastIndexOf("."));
                        }
                    }
                }
                else
                {
                    Events.OnErrorMessage("The device type assembly \"" + strDeviceTypeFile + "\" was not found.");
                }
            }
            else
            {
                Events.OnErrorMessage("A device type assembly was already loaded.");
            }
            return bRes;
        }

        protected override bool HandleIDtm_InitNew(string strDeviceType)
        {
            bool bRes = false;

            // The device list is consulted only after the base initialisation succeeds; otherwise
            // the method returns false and no driver is loaded.
            if (base.HandleIDtm_InitNew(strDeviceType))
            {
                bRes = LoadDeviceOverDeviceDFO();
            }

            return bRes;
        }

        private bool LoadDeviceOverDeviceDFO()
        {
            bool bRes = false;
            bool bListFound = false;

            // Prefers the list written by the scan under GetDFOPath. If it is absent, a list
            // shipped in the DTM data path is used instead, and the error message reports that
            // fallback path.
            string strListFile = Path.Combine(GetDFOPath(), DEVICELIST_FILE);
            if (File.Exists(strListFile))
            {
                bListFound = true;
            }
            else
            {
                strListFile = Path.Combine(DtmDataPath, DEVICELIST_FILE);
                if (File.Exists(strListFile))
                {
                    bListFound = true;
                }
            }

            if (!bListFound)
            {
                Events.OnErrorMessage("Severe error: DeviceList not found (" + strListFile + ")");
            }
            else
            {
                string strListContent = null;
                try
                {
                    StreamReader sr = File.OpenText(strListFile);
                    strListContent = sr.ReadToEnd();
                    sr.Close();
                }
                catch (Exception e)
                {
                    Tracer.Exception(TRACE_MODULE.CONFIGURATION, e);
                }

                XmlSeeker xs = new XmlSeeker(strListContent);
                // Example: with DtmDeviceName Sensor A, the search is //Device[@name='Sensor A'].
                // Only the first matching entry is used.
                string strSearchPath = DEVICELIST_ELEMENT_PATH + "[@" + DEVICELIST_ATTRIBUTE_DEVICENAME + "='" + DtmDeviceName + "']";
                XmlElement xe = xs.SelectSingleNode(strSearchPath) as XmlElement;
                if (xe != null)
                {
                    _strAssemblyName = xe.Attributes[DEVICELIST_ATTRIBUTE_ASSEMBLYNAME].InnerText;
                    // An entry with only the name and assembly attributes just supplies the
                    // assembly. Richer entries also fill identity fields, but only those still
                    // empty or UNDEFINED, so values already set take precedence over the list.
                    if (xe.Attributes.Count >2)
                    {
                        if (ThisDeviceType.ManufacturerId == "")
                        {
                            ThisDeviceType.SetManufacturerId = xe.Attributes[DEVICELIST_ATTRIBUTE_MANUFACTURERID].InnerText;
                        }
                        if (ThisDeviceType.DeviceTypeId == "")
                        {
                            ThisDeviceType.SetDeviceTypeId = xe.Attributes[DEVICELIST_ATTRIBUTE_DEVICETYPEID].InnerText;
                        }
                        if (ThisDeviceType.DeviceTypeRev == "")
                        {
                            ThisDeviceType.SetDeviceTypeRev = xe.Attributes[DEVICELIST_ATTRIBUTE_DEVICETYPEREV].InnerText;
                        }
                        if (ThisDeviceType.DDRev == "")
                        {
                            ThisDeviceType.SetDDRev = xe.Attributes[DEVICELIST_ATTRIBUTE_DDREV].InnerText;
                        }
                        if (ThisDeviceType.ClassificationId == CLASSIFICATION.UNDEFINED)
                        {
                            // The classification is stored as numeric text and converted through
                            // Int16 into the enum.
                            ThisDeviceType.SetClassificationId = (CLASSIFICATION)Convert.ToInt16(xe.Attributes[DEVICELIST_ATTRIBUTE_CLASSIFICATIONID].InnerText);
                        }
                    }
                    // Returns false, with no driver loaded, when no entry matches the device name.
                    bRes = LoadDeviceTypeAssembly(_strAssemblyName);
                }
            }

            return bRes;
        }

        protected internal override void Handle_LoadPersistentData(Hashtable xmlres)
        {
            // Restores the assembly name and recreates the driver before the base class reads its
            // own data. A driver already created, for example by InitNew, is kept as is.
            if (xmlres.Contains(PERSISTENT_ASSEMBLYNAME))
            {
                _strAssemblyName = (string)xmlres[PERSISTENT_ASSEMBLYNAME];
                if (_pDeviceDriver == null)
                {
                    LoadDeviceTypeAssembly(_strAssemblyName);
                }
            }
            else
            {
                string strMessage = "AssemblyName could not be read from persistent data set";
                Tracer.Error(TRACE_MODULE.CONFIGURATION, TRACE_LEVEL.DEBUG1_LEVEL, strMessage);
            }
            // Base data is loaded whether or not the assembly name was present.
            base.Handle_LoadPersistentData(xmlres);
        }

        protected internal override void Handle_SavePersistentData(ResXResourceWriter xmlres)
        {
            // Writes under the same key that Handle_LoadPersistentData reads, so a reloaded
            // instance can find its driver again.
            xmlres.AddResource(PERSISTENT_ASSEMBLYNAME, _strAssemblyName);
            base.Handle_SavePersistentData(xmlres);
        }

        /// <summary>
        /// Overridable hook that decides the display name and information text for a scanned type.
        /// Returning false makes AddDeviceType skip that type.
        /// </summary>
        protected virtual bool GenerateDeviceName(IDeviceType pDeviceType, ref string strDeviceName, ref string strDeviceTypeInformation)
        {
            strDeviceName = pDeviceType.DeviceName;
            strDeviceTypeInformation = pDeviceType.Information;
            return true;
        }

        /// <summary>
        /// Registers one device type with DtmInfo and records its list attributes. It returns true
        /// only for a newly added type, so null input, a false hook result or a duplicate key give
        /// false.
        /// </summary>
        private bool AddDeviceType(InformationInfo DtmInfo, DeviceTypeInfo devInfoTemplate, IDeviceType pDeviceType, Hashtable htDeviceList, string strDirectoryName, string strFilePath)
        {
            bool bRes = false;
            if (pDeviceType != null)
            {
                DeviceTypeInfo dtInfo;

                string strDeviceName = String.Empty;
                string strDeviceTypeInformation = String.Empty;
                if (GenerateDeviceName(pDeviceType, ref strDeviceName, ref strDeviceTypeInformation))
                {
                    // The key is built from the name as the hook returned it, before any
                    // substitution below. Example: vendor Acme and name X give Acme_X.
                    string strListIndex = pDeviceType.VendorName + "_" + strDeviceName;
                    // A null or placeholder name is shown as NameNotSet_ plus the folder name,
                    // such as NameNotSet_DTFoo.
                    if (strDeviceName == null || strDeviceName == "the DeviceName")
                    {
                        strDeviceName = "NameNotSet_" + strDirectoryName;
                    }
                    // Checking first keeps Hashtable.Add from throwing. The first assembly scanned
                    // with a given key wins, and later ones only raise an error event.
                    if (!htDeviceList.Contains(strListIndex))
                    {
                        string strDeviceVendor = pDeviceType.VendorName;
                        // A placeholder vendor string is passed on as null instead of being shown
                        // as a vendor.
                        if (strDeviceVendor == "the VendorName")
                        {
                            strDeviceVendor = null;
                        }
                        dtInfo = new DeviceTypeInfo(
                            strDeviceName,
                            strDeviceVendor,
                            pDeviceType.ManufacturerId.ToString(),
                            (CLASSIFICATION)pDeviceType.ClassificationId,
                            pDeviceType.DeviceTypeId.ToString(),
                            pDeviceType.SubDeviceType,
                            DTMACCESS.READONLY,
                            devInfoTemplate.Version,
                            pDeviceType.CompileDate);

                        if (strDeviceTypeInformation != null)
                        {
                            dtInfo.Information = strDeviceTypeInformation;
                        }

                        // Looks in the folder named after the driver file without its extension,
                        // such as <path>\DTFoo\DTFoo\Device.ico.
                        string strIconFileName = Path.Combine(strFilePath.Substring(0, strFilePath.LastIndexOf(".")), "Device.ico");
                        if (File.Exists(strIconFileName))
                        {
                            dtInfo.SetIcon(strIconFileName);
                        }

                        string strGSD = Path.Combine(strFilePath.Substring(0, strFilePath.LastIndexOf(".")), IDENTDATADAT_FILE);
                        if (File.Exists(strGSD))
                        {
                            dtInfo.AddGSDFile(strGSD);
                        }

                        dtInfo.CopyDeviceTypeInfo(devInfoTemplate);

                        string[] strAttributes = new string[7];
                        strAttributes[0] = strDeviceName;
                        // The assembly name is rebuilt from the folder name, matching the layout
                        // that LoadDeviceTypeAssembly expects.
                        strAttributes[1] = strDirectoryName+DEVICETYPE_FILESUFFIX;
                        strAttributes[2] = pDeviceType.ManufacturerId.ToString();
                        strAttributes[3] = pDeviceType.DeviceTypeId.ToString();
                        strAttributes[4] = pDeviceType.DeviceRevisionId.ToString();
                        strAttributes[5] = pDeviceType.DDRevisionId.ToString();
                        strAttributes[6] = pDeviceType.ClassificationId.ToString();
                        // Recorded only for accepted types, so the written list holds exactly the
                        // types registered here.
                        htDeviceList.Add(strListIndex, strAttributes);

                        DtmInfo.AddDeviceType(dtInfo);
                        bRes = true;
                    }
                    else
                    {
                        Events.OnErrorMessage("The device type " + strDeviceName + " was already found in another device type assembly.\nThe device type found in " + strFilePath + " is ignored!");
                    }
                }
            }
            return bRes;
        }
    }
}
