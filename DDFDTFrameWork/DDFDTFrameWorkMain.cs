/*
 * Implements a COM-visible device DTM that describes itself to an FDT frame, builds its function
 * menu from a device configuration XML, and bridges FDT parameter and documentation calls to
 * device-description variables. At configuration time OnConfigured sets the engine locale and
 * wires up the host resource and ActiveX open/close tracking. CalculateFunctions then validates
 * m_Comm.DeviceConfiguration against a schema and turns its Functions tree into FDT functions,
 * recording print URIs and open windows in two hashtables that the documentation and menu code
 * read back. Parameter get/set adds or consumes a TCP/IP address element in the bus information,
 * stored in two DD variables. Documentation requests fetch a packed XML over HTTP and rewrite it
 * with regular expressions into FDT documentation variables.
 */
#define USE_FDT1_2_3
#define INTERFACE_COMEX
#define FDT1_2
#define COMPLIANT

#region Using directives

using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Runtime.InteropServices;      // Necessary for dll usage
using System.Globalization;
using System.IO;                           // Necessary for File-IO
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
// General interface-, parameter- and messages-definitions
using ZenbeFen.BaseDefinitions;         // Base definitions and types (e.g. DEVICE_TYPE_INFO)
using ZenbeFen.CommonDefinitions;       // Common definitions (e.g. IToplogiInformation, ...)
using ZenbeFen.Communication;           // Communication access
using ZenbeFen.Communication.Hart;
using Jigfdt.Fdt100;
// Instance communication with central FDT
using DeviceDriverAccess;                  // device driver
using Types;
using Variables;
using CyleNor;
using TCOMM_ERROR = ZenbeFen.BaseDefinitions.COMMUNICATION_ERROR;  // the transaction result codes
using ZenbeFen.AboutBox ;
using ZenbeFen.JobManager;       // job types based on classes do_job.
#endregion

namespace DDFDTFrameWork
{ // DDDeviceFrame-Namespace
    ///	<summary>
    ///	CSPxxConfiguratorDTM main  class
    ///	
    ///	<description><p><b>Description:</b></p>
    ///	<p>CSPxx configurator with Zenbefen DD development environment.</p>
    ///	</description>
    /// </summary>
    [Guid("413C8E6D-C782-4F40-8299-9E01A8C3A05E")]
    [ComVisible(true)]
    [ProgId("DDFDTFrameWork.CyroMexStandardCode")]
    public class DDFDTFrameWorkMain : DDDeviceDTM, ZenbeFen.Communication.ITransactionCallback
    { // DDFDTFrameWorkMain-class

        #region Delegated jobs / Ausgelagerte Jobs (Ausführung durch CWJobManager)

        /// <summary>
        /// Job identifiers for work handed to the job manager; ExecuteJob itself dispatches on the
        /// job's class, not on this value.
        /// </summary>
        internal enum enumJob
        {
            JobWaitOnlineInitialized = 0
        }

        #endregion

        #region Constant definitions
        // Const values
        private const string _csHexHeader = "0X";
        /// <summary>
        /// Radix passed to Convert.ToUInt32 for strings that start with _csHexHeader, so "0x1F"
        /// gives 31.
        /// </summary>
        private const int _ciBaseHex = 16;
        // Boolean Ihs
        private const string _csBoolTrueNumber = "1";
        /// <summary>
        /// Boolean attribute texts are compared after ToUpper, so "true", "True" and "TRUE" all
        /// match this value.
        /// </summary>
        private const string _csBoolTrueString = "TRUE";
        private const string _csBoolFalseNumber = "0";
        private const string _csBoolFalseString = "FALSE";
        // XSD files
        internal static readonly string _cstrDeviceConfigurationSchema = Path.DirectorySeparatorChar + "DeviceConfigurationSchema.xsd";
        /// <summary>
        /// Both schema names begin with the directory separator because callers append them to
        /// DtmDataPath by plain string concatenation, not Path.Combine.
        /// </summary>
        internal static readonly string _cstrCM44DocumentationSchema = Path.DirectorySeparatorChar + "CM44DocumentationSchema.xsd";
        // DTM Parameters
        internal const string _cstrDTMParameterSchema = @"DTMParameterSchema.xml";
        /// <summary>
        /// Namespace URI given to the UserDefinedBus element that HandleIDtmParameter_GetParameters
        /// appends to the bus information.
        /// </summary>
        internal const string _cstrDTMParameterSchemaDef = @"x-schema:DTMParameterSchema.xml";

        // Online GUI
        internal const string _cstrParamIdUriOnlineGui = "var_online_gui_uri";
        
        // Locale variables
        private const string _cstrLocaleVarName = "__DDC_ADDONS.0.__DDC__HOSTLOCALE";

        // GalroNiaGUI
        internal const string _cstrIpAddressId = "var_ip_address";
        /// <summary>
        /// Names of the DD variables holding the TCP/IP address and port; SetParameters writes them
        /// and GetParameters reads them back.
        /// </summary>
        internal const string _cstrIpPortId = "var_ip_port";

        // xml namespaces
        private const string _cstrDefaultPraefix = "x";

        // Strings -------------------------------------------------------------------
            // Element
            private const string _cstrUserDefinedBus = "UserDefinedBus";
            private const string _cstrTCPIPAddress = "TCPIPAddress";

            // XPath
            private const string _cstrBusInformationXPath = "//" + _cstrDefaultPraefix + ":FDT/" + _cstrDefaultPraefix + ":DtmDevice/" + _cstrDefaultPraefix + ":BusInformation";
            /// <summary>
            /// The last step selects TCPIPAddress without a prefix, which matches the
            /// namespace-less element GetParameters creates; the steps above it use the x prefix
            /// that InitializeXMLNSManager maps.
            /// </summary>
            private const string _cstrTCPIPAddressXPath = "//" + _cstrDefaultPraefix + ":FDT/" + _cstrDefaultPraefix + ":DtmDevice/" + _cstrDefaultPraefix + ":BusInformation/" + _cstrDefaultPraefix + ":UserDefinedBus/TCPIPAddress";
            private const string _cstrIpAddressAttribute = "ipAddress";
            private const string _cstrIpPortAttribute = "port";

        // Functions
        private const int _ciFunctionIdOnlineParam = 2;
        /// <summary>
        /// Only _ciFunctionIdOnlineParam is accepted by GetDocumentation, and _ciFunctionIdAboutBox
        /// selects the about-box ActiveX ProgId and Guid.
        /// </summary>
        private const int _ciFunctionIdConfiguration = 10001;
        private const int _ciFunctionIdAboutBox = 20002;

        /// <summary>
        /// Prefix of the init string for XML-defined functions that have a guiURI; CreateFunction
        /// appends m_Comm.UrlBase and the URI to it.
        /// </summary>
        private const string _cstrUriGuiConst = "URIGUIconst=";

        // construct init-string for the functions
        private const string _cstrInitOnline = "OnlineDataSet=True|URIGUIparameter=" + _cstrParamIdUriOnlineGui;
        /// <summary>
        /// Init strings are pipe-separated key=value pairs handed to the GUI with a function; this
        /// one and the online variants below lock the GUI and disable the menu bar, differing in
        /// data set and RootMenu.
        /// </summary>
        private const string _cstrInitOffline = "OnlineDataSet=False|RootMenu=root_menu_offline_parameterization|EnableMenuBar=Disabled|LockGui=All";

        private const string _cstrInitObserve = "OnlineDataSet=True|RootMenu=root_menu_online_observe|EnableMenuBar=Disabled|LockGui=All";
        private const string _cstrInitSimulation = "OnlineDataSet=True|RootMenu=root_menu_online_simulation|EnableMenuBar=Disabled|LockGui=All";
        private const string _cstrInitDiagnosis = "OnlineDataSet=True|RootMenu=root_menu_online_diagnosis|EnableMenuBar=Disabled|LockGui=All";
        private const string _cstrInitReset = "OnlineDataSet=True|RootMenu=root_menu_online_reset|EnableMenuBar=Disabled|LockGui=All";
        private const string _cstrInitSelfTest = "OnlineDataSet=True|RootMenu=root_menu_online_self_test|EnableMenuBar=Disabled|LockGui=All";
        private const string _cstrInitLockUnlock = "OnlineDataSet=True|RootMenu=root_menu_online_lock|EnableMenuBar=Disabled|LockGui=All";
        private const string _cstrInitUpdateFirmware = "OnlineDataSet=True|RootMenu=root_menu_online_update|EnableMenuBar=Disabled|LockGui=All";
        private const string _cstrInitENP = "OnlineDataSet=True|RootMenu=menu_device_dtm_info|EnableMenuBar=Disabled|LockGui=All";

        /// <summary>
        /// About box init string: no data set or root menu, only a disabled menu bar and a locked
        /// GUI.
        /// </summary>
        private const string _cstrInitAbout = "EnableMenuBar=Disabled|LockGui=All";


        private const string _cstrDefaultLabelReset = "Reset";
        private const string _cstrDefaultLabelSelfTest = "Self Test";
        private const string _cstrDefaultLabelLockUnlock = "Lock / Unlock";
        private const string _cstrDefaultLabelUpdateFirmware = "Update firmware";
        private const string _cstrDefaultLabelSetDTMAddress = "Set DTM Addresses";
        private const string _cstrDefaultLabelSetDeviceAddress = "Set Device Addresses";

        private const string _cstrDefaultLabelENP = "Device DTM Info";
        private const string _cstrDefaultLabelAbout = "About ...";

        /// <summary>
        /// FDT names paired with the display labels above; the about pair is the one passed to
        /// AddUserFunction in CalculateFunctions.
        /// </summary>
        private const string _cstrFDTNameReset = "Reset";
        private const string _cstrFDTNameSelfTest = "Self Test";
        private const string _cstrFDTNameLockUnlock = "Lock / Unlock";
        private const string _cstrFDTNameUpdateFirmware = "Update firmware";
        private const string _cstrFDTNameSetDTMAddress = "SetDTMAddress";
        private const string _cstrFDTNameSetDeviceAddress = "SetDeviceAddress";

        private const string _cstrFDTNameENP = "ENP";
        private const string _cstrFDTNameAbout = "About";

        /// <summary>
        /// Icon file name resolved against DtmDataPath for the about function.
        /// </summary>
        private const string _cstrManufacturerIconPath = "Manufacturer.ico";

        // Text encoding
        private const string _csTextEncoding = "windows-1252";
        private const char _ccPadChar = ' ';

        // Device list elements and attributes
        private const string _cstrELEMENT_DEVICES = "Devices";
        /// <summary>
        /// Element and attribute names of the device list XML: OnAddressDataUpdateChanged reads
        /// systemtag, newTag and newAddress from each Device element, and GetDTMInfo writes
        /// systemtag, name, address and tag.
        /// </summary>
        private const string _cstrELEMENT_DEVICE = "Device";
        private const string _cstrATTR_SYSTEMTAG = "systemtag";
        private const string _cstrATTR_NAME = "name";
        private const string _cstrATTR_ADDRESS = "address";
        private const string _cstrATTR_TAG = "tag";
        private const string _cstrATTR_NEWTAG = "newTag";
        private const string _cstrATTR_NEWADDRESS = "newAddress";
        private const string _cstrATTR_CHANNEL = "channel";
        private const string _cstrATTR_IOCARD = "iocard";
        private const string _cstrATTR_LONGADDRESS = "longaddress";
        private const string _cstrATTR_PREAMBLE = "preamble";

        #endregion Constant definitions
        //**************************************************************************

        #region Globals

        // DTM info
        public const string DEVICE_NAME_DDFDTFrameWork = "CyroMexFdtFrameWork";
        /// <summary>
        /// Same string as the class's Guid attribute; RegisterClass and UnregisterClass pass it as
        /// the DTM class id.
        /// </summary>
        public const string DTM_CLASSID = "413C8E6D-C782-4F40-8299-9E01A8C3A05E"; // FDT DTM class id
        public const string DTM_PROGID = "DDFDTFrameWork.CyroMexStandardCode";
        public const string VENDORNAME = @"Landezo+Dradalio";
        /// <summary>
        /// Date reported with the DTM information and the parameter info.
        /// </summary>
        public readonly DateTime DTM_DATE = new DateTime(2010, 3, 11, 13, 20, 0);

        // DelegateJob for invocation
        private delAsyncJobExecute _delJobExecuter;

        // class members
        private DDFDTFrameWorkComm m_Comm;
        /// <summary>
        /// Communication module and business object created in the constructor and handed to the
        /// base class through InitializeComponents.
        /// </summary>
        private CWDDBusinessObject m_BO;

        /// <summary>
        /// Win32 call used by OnConfigured to pick the engine locale from the user's geographic
        /// location.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetUserGeoID(int geoClass);

        // Write variables ---------------------------------------------------
        private string _strValueAddressDataUpdate;
        /// <summary>
        /// The address field above holds the last device-list string seen by OnAddressDataUpdate,
        /// so callbacks with an unchanged value are skipped.
        /// </summary>
        private string _strValueDeviceAddressDataUpdate;

        /// <summary>
        /// Function IDs whose ActiveX windows are open (keys only, values null); kept by
        /// OnActiveXChanged and read by CalculateFunctions to disable the about and online
        /// functions while their window is open.
        /// </summary>
        private Hashtable _htOpenFunctions;
        /// <summary>
        /// Maps a function ID to the printURI from the device configuration; filled by
        /// CreateFunction, read by GetDocumentation.
        /// </summary>
        private Hashtable _htPrintFunctionUris;

        private const int _ciDelimiterLongFrame = 128;

        /// <summary>
        /// Request bytes that OnTransactionResponse patches and resends as command 77; it needs at
        /// least 13 bytes because offset 12 is written.
        /// </summary>
        private byte[] _abyCmdShortAddress;
        private const int _ciCmdWritePollingAddress = 6;
        private const int _ciCmdReadLoopConfiguration = 7;
        /// <summary>
        /// OnTransactionResponse uses the constants below as follows: byte 10 of the request holds
        /// the inner command length, and byte 12 holds the LCM value. Response byte 11
        /// (_ciCmd77RspOffsRC) must be zero, and response byte 13 supplies the LCM value.
        /// </summary>
        private const int _ciSubDeviceCmd = 77;
        private const int _ciSubDeviceCmd7ReqLen = 11;
        private const int _ciSubDeviceCmd6ReqLenWithoutLCR = 12;
        private const int _ciSubDeviceCmd6ReqLenWithLCR = 13;
        private const int _ciCmd77MinRspLen = 12;
        private const int _ciCmd7in77RspLen = 14;
        private const int _ciCmd77RspOffsRC = 11;
        private const int _ciCmd7in77RspOffsLCM = 13;
        private const int _ciCmd77ReqOffsLen = 10;
        private const int _ciCmd6in77ReqOffsLCM = 12;

        /// <summary>
        /// Resource provider registered with Resource in the constructor; it receives the
        /// DeviceDriver in OnConfigured and is released in ReleaseComponents.
        /// </summary>
        private CHostResource _HostResource;

        #endregion

        /// <summary>Creates the DTM's parts and joins them: comm module, business object, host resource, tables and job executer.</summary>
        public DDFDTFrameWorkMain()
        {
            // Created first so every later member that reads the tables finds them non-null.
            _htOpenFunctions = new Hashtable();
            _htPrintFunctionUris = new Hashtable();
            // Passed to JobWaitOnlineInitialized in GetDocumentation; when the job runs,
            // ExecuteJob performs its step.
            _delJobExecuter = new delAsyncJobExecute(ExecuteJob);
            m_Comm = new DDFDTFrameWorkComm();
            m_BO = new CWDDBusinessObject();
            InitializeComponents(m_Comm, m_BO);
            _HostResource = new CHostResource();
            // From here on, Resource label lookups such as those in OperationNotLicensed go
            // through this host resource.
            Resource.SetResourceManager(_HostResource);
        }

        /// <summary>
        /// COM registration hook run when the assembly is registered; registers the DTM under
        /// DTM_CLASSID.
        /// </summary>
        [ComRegisterFunctionAttribute]
        public static void RegisterClass(string key)
        {
            // register device dtm
            CyleNor.CWBaseDTM.RegisterAll(key, DTM_CLASSID);
        }

        /// <summary>
        /// COM unregistration counterpart of RegisterClass, using the same class id.
        /// </summary>
        [ComUnregisterFunctionAttribute]
        public static void UnregisterClass(string key)
        {
            // unregister device dtm
            CyleNor.CWBaseDTM.UnregisterAll(key, DTM_CLASSID);
        }

        #region DeviceDTM methods

        /// <summary>
        /// Runs once the DD is configured: it sets the engine locale variable, then gives the host
        /// resource the driver, runs the base handling and registers the ActiveX open/close
        /// callback.
        /// </summary>
        protected override void OnConfigured()
        {
            // event handler OnConfigured: DD is configured and all instances created
            // intialize GUI
            try
            {
                // Adapt GUI language settings
                string strHexLangID = "";
                int geoClassNation = 16;
                // The geo ID is formatted as uppercase hex with at least two digits behind "0X";
                // for example, ID 244 gives "0XF4".
                strHexLangID = _csHexHeader + GetUserGeoID(geoClassNation).ToString("X2");
                int iLocale = 1033; // Default en-US: 1033 decimal
                // If the formatted value equals one of the listed strings, the locale changes from
                // 1033 to 1041; any other value keeps 1033.
                if (strHexLangID.ToUpper() == "0X7A" | strHexLangID.ToUpper() == "JPN" | strHexLangID.ToUpper() == "JP") // Use hex geocoding because of problems with foreign language support - use JP translation where possible
                    iLocale = 1041;
                // Adapt engine locale setting - this is to display correct language in errors (localization) should be considered to use in future!
                short nTLOVarLocaleIdx = ((IAttributeIDTable)DeviceDriver).GetTLOId(_cstrLocaleVarName);
                int AttIdLocale;
                if (nTLOVarLocaleIdx != 0)
                {
                    AttIdLocale = ((IAttributeIDTable)DeviceDriver).GetTLOAttributeId(nTLOVarLocaleIdx, (short)Types.eVarAttributeTypes.eValue);
                    if (AttIdLocale != 0)
                    {
                        ((IControlManagement)DeviceDriver).ValueMenuItemSetValue(AttIdLocale, Types.eOnOfflineIdx.eOffline, iLocale, null);
                    }
                }
            }
            catch
            {
            }
            // Add a reference to the DeviceDriver object for reading and writing host values
            _HostResource.DeviceDriver = DeviceDriver;
            // Any exception in the locale block was swallowed above, so this always runs; the host
            // resource already has the DeviceDriver before the base handling starts.
            base.OnConfigured();
            // Registered last; OnActiveXChanged then records open and closed function windows and
            // triggers RecalculateFunctions.
            base.ActiveX.AddDelegate(OnActiveXChanged);
        }


        /// <summary>
        /// Releases the host resource once and clears the field, so a second call only reaches the
        /// base release.
        /// </summary>
        protected override bool ReleaseComponents()
        {
            // event handler ReleaseComponents: DevicFrame releases references to components e.g.
            if (_HostResource != null)
            {
                _HostResource.Release();
                _HostResource = null;
            }
            // release the host device dtm as well
            return base.ReleaseComponents();
        }

        /// <summary>
        /// Describes one device type offered on the two bus categories given by
        /// CWCDICommXmlConverter and CWCDITCPIPCommXmlConverter.
        /// </summary>
        protected override void HandleIDtmInformation_GetInformation(ref InformationInfo DtmInfo)
        {
            // event handler GetInformation: Dtm stores infos about DTM
            DtmInfo.Initialize(DEVICE_NAME_DDFDTFrameWork, VENDORNAME, DTMACCESS.DTMACCESS_OPSTANDARD, this.AssemblyVersion.ToString(4), DTM_DATE);

            // CSPxx adds one device type that is available for multiple protocols
            // Otherwise for different protocols one device type has to be added for each protocol
            DeviceTypeInfo DevTyp = new DeviceTypeInfo(DEVICE_NAME_DDFDTFrameWork, VENDORNAME, "", "", "", DTMACCESS.DTMACCESS_OPSTANDARD, AssemblyVersion.ToString(4), DTM_DATE);
            DevTyp.AddLanguage(LANGUAGE_ID.LANGUAGE_ENGLISH_US);

            CWCDICommXmlConverter cdiConverter = new CWCDICommXmlConverter();
            DevTyp.AddBusCategory(cdiConverter.ProtocolId, cdiConverter.SDKProtocolName, COMMTYPE.COMMTYPE_NORMAL);

            CWCDITCPIPCommXmlConverter cdiTcpIpConverter = new CWCDITCPIPCommXmlConverter();
            DevTyp.AddBusCategory(cdiTcpIpConverter.ProtocolId, cdiTcpIpConverter.SDKProtocolName, COMMTYPE.COMMTYPE_NORMAL);


            // The icon is optional: without Device.ico in DtmDataPath the device type has none.
            if (File.Exists(Path.Combine(DtmDataPath, "Device.ico")))
                DevTyp.SetIcon(Path.Combine(DtmDataPath, "Device.ico"));

            this.AddDeviceTypeAssemblies(ref DtmInfo, DevTyp);
        }

        /// <summary>
        /// Reports the same language and bus categories as GetInformation, plus a HART bus
        /// information object; always returns true.
        /// </summary>
        protected override bool CalculateParameters(ref ParameterInfo ParamInfo)
        {
            // event handler CalculateParameters: Dtm stores infos about DTM

            ParamInfo.Initialize(DtmDeviceName, VENDORNAME, DTMACCESS.DTMACCESS_OPSTANDARD, this.AssemblyVersion.ToString(4), DTM_DATE);
            ParamInfo.AddLanguage(LANGUAGE_ID.LANGUAGE_ENGLISH_US);

            CWCDICommXmlConverter cdiConverter = new CWCDICommXmlConverter();
            ParamInfo.AddBusCategory(cdiConverter.ProtocolId, cdiConverter.SDKProtocolName, COMMTYPE.COMMTYPE_NORMAL);

            CWCDITCPIPCommXmlConverter cdiTcpIpConverter = new CWCDITCPIPCommXmlConverter();
            ParamInfo.AddBusCategory(cdiTcpIpConverter.ProtocolId, cdiTcpIpConverter.SDKProtocolName, COMMTYPE.COMMTYPE_NORMAL);

            ParamInfo.BusInformation = new ZenbeFen.Communication.Hart.CWHartBusInformation();
            return true;
        }

        /// <summary>
        /// Rebuilds the function list: XML-defined functions when the configuration validates and
        /// converts, otherwise the fixed online parameterization function. The about function is
        /// added in both cases.
        /// </summary>
        protected override bool CalculateFunctions(ref FunctionInfo FuncInfo)
        {
            // event handler CalculateFunctions: Dtm stores infos about DTM
            // Use the translation of the device driver
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(LanguageId, false);
            // Sets the thread UI culture from LanguageId so translated labels match the host
            // language.
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            
            bool boolErr = true;
            // A null or empty configuration keeps boolErr true and leads straight to the fallback
            // function.
            if ((m_Comm != null) && (m_Comm.DeviceConfiguration != null) && (m_Comm.DeviceConfiguration != String.Empty))
            {
                XmlDocument xmlDocConf = null;
                boolErr = !ReadAndValidateXML(m_Comm.DeviceConfiguration, DtmDataPath + _cstrDeviceConfigurationSchema, ref xmlDocConf);
                if (!boolErr)
                {
                    XmlNamespaceManager xmlNsConf = new XmlNamespaceManager(xmlDocConf.NameTable);
                    InitializeXMLNSManager(ref xmlNsConf, xmlDocConf.DocumentElement);
                    // Create the functions
                    try
                    {
                        // Starts at Configuration/Functions under the x prefix; a missing node
                        // makes CreateInnerFunctionsFromXml return false. Functions added before a
                        // failure are not removed here, so the fallback is added next to them.
                        boolErr = !CreateInnerFunctionsFromXml(xmlDocConf.SelectSingleNode("//" + _cstrDefaultPraefix + ":Configuration/" + _cstrDefaultPraefix + ":Functions", xmlNsConf), xmlNsConf, ref FuncInfo);
                    }
                    catch (Exception)
                    {
                        boolErr = true;
                    }
                }
            }

            if (boolErr)
            { // offline functions
                // Disabled while its window is open (its ID is in _htOpenFunctions), enabled
                // otherwise.
                FuncInfo.AddStandardFunction(APPLIDS.APPLID_fdtOnlineParameterize, APPLIDS.APPLID_fdtOnlineParameterize.ToString(), String.Empty, _ciFunctionIdOnlineParam, _htOpenFunctions.Contains(_ciFunctionIdOnlineParam) ? STATUS.DISABLED : STATUS.ENABLED, "CSPxx.OnlineUI", _cstrInitOnline, DATASET.ONLINE);
            }

            // The conditional binds looser than |, so an open about window gives DISABLED and a
            // closed one gives ENABLED | INVISIBLE.
            FuncInfo.AddUserFunction(_cstrDefaultLabelAbout, _cstrFDTNameAbout, String.Empty, _ciFunctionIdAboutBox, _htOpenFunctions.Contains(_ciFunctionIdAboutBox) ? STATUS.DISABLED : STATUS.ENABLED | STATUS.INVISIBLE, FEATURE.DISPLAY_USE_INTERNAL_URI | FEATURE.DISPLAY_NOT_RESIZABLE, "ZenbeFen.AboutBox.CyroMexAboutBox", _cstrInitAbout, DATASET.BOTH, Path.Combine(DtmDataPath, _cstrManufacturerIconPath));
            
            return true;
        }

        /// <summary>
        /// Returns true for any device name.
        /// </summary>
        protected override bool CheckLicense(string strDtmDeviceName)
        {
            // let the device dtm automatically initialize itself with the device license (this also can be changed)
            return true;
        }

        protected override void UncheckLicense()
        {
            // support unchecking of all checked licenses
        }

        /// <summary>
        /// Shows a translated error for each listed operation, taken from the __LICENSE resource
        /// section; other values are ignored.
        /// </summary>
        protected override void OperationNotLicensed(LICENSE_OPERATION licenseOperation)
        {
            switch (licenseOperation)
            {
                case LICENSE_OPERATION.instantiation:
                    Events.OnErrorMessage(Resource.GetResourceLabel("__LICENSE", "LabelNotLicensedInstantiation"));
                    break;

                case LICENSE_OPERATION.save:
                    Events.OnErrorMessage(Resource.GetResourceLabel("__LICENSE", "LabelNotLicensedSaveOperation"));
                    break;

                case LICENSE_OPERATION.print:
                    Events.OnErrorMessage(Resource.GetResourceLabel("__LICENSE", "LabelNotLicensedPrintOperation"));
                    break;

                case LICENSE_OPERATION.online:
                    Events.OnErrorMessage(Resource.GetResourceLabel("__LICENSE", "LabelNotLicensedOnlineOperation"));
                    break;

                case LICENSE_OPERATION.module:
                    Events.OnErrorMessage(Resource.GetResourceLabel("__LICENSE", "LabelNotLicensedModule"));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Only the online parameterization function ID produces documentation; any other ID
        /// returns false and leaves the output untouched.
        /// </summary>
        protected override bool HandleIDtmDocumentation_GetDocumentation(string strXMLFDTFunctionCall, int functionId, ref string strXMLFDTDocumentation)
        {
            bool result = false;

            if (functionId == _ciFunctionIdOnlineParam)
            {
                // In ONLINE_WAIT the call blocks until the job's step has run. Documentation is
                // fetched only when the job succeeded and the state reached ONLINE_READY;
                // otherwise the job's result is returned with the output untouched.
                if (CurrentState == FDT_STATE.ONLINE_WAIT)
                {
                    // Job must be executed but wait for the end - the job executes a single step
                    JobWaitOnlineInitialized delJob = new JobWaitOnlineInitialized(_delJobExecuter, this);
                    result = JobManager.RunJob(delJob, clsInvokeManager.enumSyncWaitMethod.DoWaitForJobExecution);
                    if (!result || CurrentState != FDT_STATE.ONLINE_READY)
                    {
                        // Nothing we can do
                        return result;
                    }
                }
                strXMLFDTDocumentation = String.Empty;
                // Null unless the device configuration gave this function ID a printURI; in that
                // case the result stays false and the output empty.
                string strUri = GetPrintFunctionUri(functionId);
                if (strUri != null)
                {
                    string strHeader;
                    string strPackedXml ;
                    // Fetches the packed XML from the device's URL base plus the print URI; on
                    // HTTP failure the output stays empty and false is returned.
                    result = m_Comm.HttpGet(m_Comm.UrlBase + strUri, out strPackedXml, out strHeader);
                    if (result)
                    {
                        // Conversion errors are reported through DocError but do not change
                        // result, so true can come back with partial or empty documentation.
                        strXMLFDTDocumentation = ConvertPackedXml(strPackedXml);
                    }
                }
            }
            else
            {
                result = false;
            }
            return result;
        }

        protected override bool HandleIDtm_InvokeFunctionRequest(string invokeId, long functionId, string functionCall)
        {
            return base.HandleIDtm_InvokeFunctionRequest(invokeId, functionId, functionCall);
        }

        /// <summary>
        /// The base result is returned, but ProgId is always replaced: the about function gets its
        /// own control and every other function gets the GUI container.
        /// </summary>
        protected override bool HandleIDtmActiveXInformation_GetActiveXProgId(string functionCall, int iFunctionId, ref string ProgId)
        {
            bool boolReturn = base.HandleIDtmActiveXInformation_GetActiveXProgId(functionCall, iFunctionId, ref ProgId);

            if (iFunctionId == _ciFunctionIdAboutBox) // direct AboutBox call from the batch configuration
            {
                ProgId = "CWGC7SIMPLE.CWGC7SimpleCtrl.1";
            }
            else
            {
                ProgId = "CWGUICONTAINER.GalroNiaGUIContainer";
            }
            return boolReturn;
        }

        /// <summary>
        /// Mirrors the ProgId choice with the matching class GUIDs for the same two cases.
        /// </summary>
        protected override bool HandleIDtmActiveXInformation_GetActiveXGuid(string functionCall, int iFunctionId, ref string Guid)
        {
            bool boolReturn = base.HandleIDtmActiveXInformation_GetActiveXGuid(functionCall, iFunctionId, ref Guid);

            if (iFunctionId == _ciFunctionIdAboutBox) // direct AboutBox call from the batch configuration
            {
                Guid = "B932E95E-6DD2-40E5-954B-52334E79E75F";
            }
            else
            {
                Guid = "17668D8F-8E85-4636-9CFB-7834A1E39198";
            }
            return boolReturn;
        }

        #endregion

        #region Generic Service Methods

        /// <summary>
        /// Walks the child elements of node and adds each one to FuncInfo, recursing into groups.
        /// It stops at the first child that fails and returns false. An element with no children
        /// gives true; a null or non-element node gives false.
        /// </summary>
        private bool CreateInnerFunctionsFromXml(XmlNode node, XmlNamespaceManager nsm, ref FunctionInfo FuncInfo)
        {
            bool result = false;

            if (node != null)
            {
                XmlElement elem = node as XmlElement;
                if (elem != null)
                {
                    XmlNodeList list = elem.SelectNodes("*", nsm);
                    if (list != null)
                    {
                        result = true;

                        foreach (XmlElement el in list)
                        {
                            if (el != null)
                            {
                                // el.Name includes any prefix, so children must be written without
                                // one to match these cases; an unknown name fails the whole level.
                                switch (el.Name)
                                {
                                    case "Function":
                                    case "StandardFunction":
                                        result = CreateFunction(el, nsm, ref FuncInfo);
                                        break;

                                    // A group tied to an FDT application ID: it needs a known
                                    // FDTApplicationId and a name, while help is optional and is
                                    // empty when absent.
                                    case "StandardFunctions":
                                        {
                                            string strLabel = null;
                                            APPLIDS eAppId;
                                            result = GetApplId(el, out eAppId) && GetAttrString(el, _cstrATTR_NAME, out strLabel);
                                            if (!result)
                                                break;
                                            string strHelp;
                                            GetAttrString(el, "help", out strHelp);
                                            STATUS status = GetStatus(el, nsm);
                                            FunctionInfo subFuncInfo = FuncInfo.CreateFunctionGroup(eAppId, strHelp, strLabel, status);
                                            result = CreateInnerFunctionsFromXml(el, nsm, ref subFuncInfo);
                                            break;
                                        }

                                    // A plain group: it needs a label and a name, and its children
                                    // go into the sub FunctionInfo created for it.
                                    case "Functions":
                                        {
                                            string strId = null;
                                            string strLabel = null;
                                            result = GetAttrString(el, "label", out strLabel) && GetAttrString(el, _cstrATTR_NAME, out strId);
                                            if (!result)
                                                break;
                                            string strHelp;
                                            GetAttrString(el, "help", out strHelp);
                                            STATUS status = GetStatus(el, nsm);
                                            FunctionInfo subFuncInfo = FuncInfo.CreateFunctionGroup(strLabel, strHelp, strId, status);
                                            result = CreateInnerFunctionsFromXml(el, nsm, ref subFuncInfo);
                                            break;
                                        }

                                    default:
                                        result = false;
                                        break;
                                }
                                if (!result)
                                    break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds one function; it needs either a known FDTApplicationId or a label, plus a name and
        /// a numeric functionId.
        /// </summary>
        private bool CreateFunction(XmlElement elem, XmlNamespaceManager nsm, ref FunctionInfo FuncInfo)
        {
            APPLIDS eAppId;
            string strLabel = null;
            string strName = null;
            uint ui = 0;
            // Because of the ||, a valid application ID makes the label optional. When GetApplId
            // fails, eAppId stays APPLID_UNDEFINED and the function is added as a user function
            // with its label.
            bool result = (GetApplId(elem, out eAppId) || GetAttrString(elem, "label", out strLabel)) && GetAttrString(elem, _cstrATTR_NAME, out strName) && GetAttrUInt(elem, "functionId", out ui);

            if (result)
            {
                FEATURE function_features = FEATURE.NONE;
                string strOnlUri = String.Empty;
                string strPrntUri = String.Empty;
                string strInitString = String.Empty;
                bool boolResizable;

                // A non-empty guiURI makes the GUI load that URI: with UrlBase B and guiURI U, the
                // init string becomes "URIGUIconst=" + B + U.
                if (GetAttrString(elem, "guiURI", out strOnlUri) && strOnlUri != null && strOnlUri != String.Empty)
                {
                    function_features = FEATURE.DISPLAY_USE_INTERNAL_URI;
                    strInitString = _cstrUriGuiConst + this.m_Comm.UrlBase + strOnlUri;
                }

                // A printURI enables the documentation interface and stores the URI under the
                // function ID, replacing an earlier one stored for the same ID.
                if (GetAttrString(elem, "printURI", out strPrntUri) && strPrntUri != null && strPrntUri != String.Empty)
                {
                    function_features |= FEATURE.USE_DOCUMENTATION_INTERFACE;
                    SetPrintFunctionUri(Convert.ToInt32(ui), strPrntUri);
                }

                // Only an explicit false makes the window non-resizable; a missing or unreadable
                // attribute leaves it resizable.
                if (GetAttrBool(elem, "resizable", out boolResizable) && !boolResizable)
                {
                    function_features |= FEATURE.DISPLAY_NOT_RESIZABLE;
                }

                string strHelp;
                GetAttrString(elem, "help", out strHelp);

                STATUS status = GetStatus(elem, nsm);
                if (eAppId != APPLIDS.APPLID_UNDEFINED)
                {
                    // Both kinds use the online data set, the same GUI name and the init string
                    // built above, which is empty when there is no guiURI.
                    result = FuncInfo.AddStandardFunction(eAppId, strName, strHelp, Convert.ToInt32(ui), status, function_features, "CSPxx.OnlineUI", strInitString, DATASET.ONLINE);
                }
                else
                {
                    result = FuncInfo.AddUserFunction(strLabel, strName, strHelp, Convert.ToInt32(ui), status, function_features, "CSPxx.OnlineUI", strInitString, DATASET.ONLINE);
                }
            }

            return result;
        }

        /// <summary>
        /// Maps the FDTApplicationId attribute text to APPLIDS. Matching is case-sensitive, and a
        /// missing or unlisted value returns false with APPLID_UNDEFINED.
        /// </summary>
        private bool GetApplId(XmlElement elem, out APPLIDS appId)
        {
            string strId;
            bool result = GetAttrString(elem, "FDTApplicationId", out strId);
            appId = APPLIDS.APPLID_UNDEFINED;
            if (result)
            {
                switch (strId)
                {
                    #region switch statement return values
                    case "fdtAdjustSetValue":
                        appId = APPLIDS.APPLID_fdtAdjustSetValue;
                        break;

                    case "fdtAssetManagement":
                        appId = APPLIDS.APPLID_fdtAssetManagement;
                        break;

                    case "fdtAuditTrail":
                        appId = APPLIDS.APPLID_fdtAuditTrail;
                        break;

                    case "fdtConfiguration":
                        appId = APPLIDS.APPLID_fdtConfiguration;
                        break;

                    case "fdtDiagnosis":
                        appId = APPLIDS.APPLID_fdtDiagnosis;
                        break;

                    case "fdtForce":
                        appId = APPLIDS.APPLID_fdtForce;
                        break;

                    case "fdtManagement":
                        appId = APPLIDS.APPLID_fdtManagement;
                        break;

                    case "fdtObserve":
                        appId = APPLIDS.APPLID_fdtObserve;
                        break;

                    case "fdtOfflineCompare":
                        appId = APPLIDS.APPLID_fdtOfflineCompare;
                        break;

                    case "fdtOfflineParameterize":
                        appId = APPLIDS.APPLID_fdtOfflineParameterize;
                        break;

                    case "fdtOnlineCompare":
                        appId = APPLIDS.APPLID_fdtOnlineCompare;
                        break;

                    case "fdtOnlineParameterize":
                        appId = APPLIDS.APPLID_fdtOnlineParameterize;
                        break;
                    #endregion 

                    default: // "FDTAPPLID_OTHER"
                        appId = APPLIDS.APPLID_UNDEFINED;
                        result = false;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads an optional x:Status child; without one the function is ENABLED.
        /// </summary>
        private STATUS GetStatus(XmlElement elem, XmlNamespaceManager nsm)
        {
            STATUS status = STATUS.ENABLED;

            XmlElement ele = elem.SelectSingleNode(_cstrDefaultPraefix + ":Status", nsm) as XmlElement;
            if (ele != null)
            {
                bool boolFlag;
                // enabled="false" replaces ENABLED with DISABLED, while the other attributes add
                // flags; checked="1" and hidden="true" on an enabled item give ENABLED | CHECKED |
                // HIDDEN.
                if (GetAttrBool(ele, "enabled", out boolFlag) && !boolFlag)
                {
                    status = STATUS.DISABLED;
                }

                if (GetAttrBool(ele, "checked", out boolFlag))
                {
                    if (boolFlag) { status |= STATUS.CHECKED; }
                }

                if (GetAttrBool(ele, "hidden", out boolFlag))
                {
                    if (boolFlag) { status |= STATUS.HIDDEN; }
                }

                if (GetAttrBool(ele, "separator", out boolFlag))
                {
                    if (boolFlag) { status |= STATUS.SEPARATOR; }
                }
            }
            return status;
        }

        #endregion


        /// <summary>
        /// Registers the namespaces declared on node's own attributes: each xmlns:p under p, and
        /// the default namespace under DefaultAlias (x when empty). Without a default declaration,
        /// the alias is mapped to a fixed device configuration namespace so that x-prefixed XPaths
        /// still resolve. Declarations on descendants are not read, and the method always returns
        /// true.
        /// </summary>
        static public bool InitializeXMLNSManager(ref XmlNamespaceManager nsMgr, XmlNode node, string DefaultAlias)
        {
            bool bDefFound = false;
            if (DefaultAlias == string.Empty)
                DefaultAlias = "x";
            foreach (XmlAttribute attr in node.Attributes)
            {
                if (attr.Prefix == "xmlns")
                {
                    nsMgr.AddNamespace(attr.LocalName, attr.Value);
                }
                else if (attr.LocalName == "xmlns")
                {
                    bDefFound = true;
                    nsMgr.AddNamespace(DefaultAlias, attr.Value);
                }
            }
            if (!bDefFound)
            {
                nsMgr.AddNamespace(DefaultAlias, "http://www.zenbefen.biz/2009/DeviceConfiguration");
            }
            return true;
        }

        /// <summary>
        /// Uses the x alias in which all XPaths of this class are written.
        /// </summary>
        public bool InitializeXMLNSManager(ref XmlNamespaceManager nsMgr, XmlNode node)
        {
            return InitializeXMLNSManager(ref nsMgr, node, "x");
        }


        /// <summary>
        /// Cleared by the validation handler after it has reported a message; while it is false,
        /// further validation messages are not reported.
        /// </summary>
        private bool _readAndValidateXMLresult;

        /// <summary>
        /// Opens the schema file and loads strXmlData as an element fragment, through a
        /// schema-validating reader, into docXml. Returns false when the schema cannot be opened or
        /// loading throws. Validation messages go to xmlValidator_ValidationEventHandler and do not
        /// change the return value.
        /// </summary>
        internal bool ReadAndValidateXML(string strXmlData, string strSchemaName, ref XmlDocument docXml)
        {
            bool result = true;

            FileStream stream = null;
            try
            {
                stream = File.OpenRead(strSchemaName);
            }
            catch
            {
                result = false;
            }
            if (result)
            {
                XmlValidatingReader reader = new XmlValidatingReader(strXmlData, XmlNodeType.Element, null);
                XmlSchema schema;
                try
                {
                    try
                    {
                        schema = XmlSchema.Read(stream, null);
                        reader.Schemas.Add(schema);
                        reader.ValidationType = ValidationType.Schema;
                        // With no resolver, external references in the data are not fetched while
                        // loading.
                        reader.XmlResolver = null;
                        reader.ValidationEventHandler += this.xmlValidator_ValidationEventHandler;

                        docXml = new XmlDocument();
                        docXml.Load(reader);
                    }
                    catch (Exception e)
                    {
                        DocError("Parsing error in configuration.xml: " + e.ToString());
                        result = false;
                    }
                }
                finally
                {
                    // Detached whether loading succeeded or failed.
                    reader.ValidationEventHandler -= this.xmlValidator_ValidationEventHandler;
                }
                stream.Close();
            }
            return result;
        }

        /// <summary>
        /// Reports a validation message only while _readAndValidateXMLresult is true, then clears
        /// it, so at most one message is shown each time the flag is set.
        /// </summary>
        private void xmlValidator_ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            if (_readAndValidateXMLresult)
            {
                DocError("Parsing error in configuration.xml: " + e.Message);
            }
            _readAndValidateXMLresult = false;
        }

        /// <summary>
        /// Returns false with an empty string when elem is null, the attribute name is empty or the
        /// attribute is missing; an attribute that is present with empty text returns true with "".
        /// </summary>
        internal static bool GetAttrString(XmlElement elem, string sattr, out string sValue)
        {
            bool result = (elem != null) && (sattr != null) && (sattr != String.Empty);
            sValue = String.Empty;
            if (result)
            {
                XmlNode a = elem.Attributes.GetNamedItem(sattr);
                if (a != null)
                {
                    sValue = a.InnerText;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Accepts 1/0 and true/false in any case. Other text such as "yes" returns false with
        /// sFlag false, as does a missing attribute.
        /// </summary>
        internal static bool GetAttrBool(XmlElement elem, string sattr, out bool sFlag)
        {
            sFlag = false;
            bool result = (elem != null) && (sattr != null) && (sattr != String.Empty);
            if (result)
            {
                XmlNode a = elem.Attributes.GetNamedItem(sattr);
                if (a != null)
                {
                    string value = a.InnerText.ToUpper();
                    if ((value == _csBoolFalseNumber) || (value == _csBoolFalseString))
                    {
                        sFlag = false;
                    }
                    else if ((value == _csBoolTrueNumber) || (value == _csBoolTrueString))
                    {
                        sFlag = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Fails with 0 when the attribute is missing or its text is not a number NbrString2uint
        /// accepts.
        /// </summary>
        internal static bool GetAttrUInt(XmlElement elem, string sattr, out uint ui)
        {
            bool result = (elem != null) && (sattr != null) && (sattr != String.Empty);
            ui = 0;
            if (result)
            {
                XmlNode node = elem.Attributes.GetNamedItem(sattr);
                if (node != null)
                {
                    result &= NbrString2uint(node.InnerText, out ui);
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Trims and upper-cases the text, then parses "0X"-prefixed text as hex and anything else
        /// as decimal: " 0x1f " gives 31 and "42" gives 42. Negative, overflowing or malformed text
        /// returns false with 0, because the exception is caught.
        /// </summary>
        public static bool NbrString2uint(string sNbr, out uint uiValue)
        {
            bool bOK = false;
            uiValue = 0;
            if (sNbr != null)
            {
                sNbr = sNbr.Trim().ToUpper();
                if (sNbr.StartsWith(_csHexHeader))
                {
                    try
                    {
                        sNbr = sNbr.Substring(_csHexHeader.Length);
                        uiValue = System.Convert.ToUInt32(sNbr, _ciBaseHex);
                        bOK = true;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        uiValue = System.Convert.ToUInt32(sNbr);
                        bOK = true;
                    }
                    catch
                    {
                    }
                }
            }
            return bOK;
        }

        /// <summary>
        /// A repeated function ID overwrites the earlier URI.
        /// </summary>
        internal void SetPrintFunctionUri(int functionId, string sUri)
        {
            if (_htPrintFunctionUris.Contains(functionId))
            {
                _htPrintFunctionUris[functionId] = sUri;
            }
            else
            {
                _htPrintFunctionUris.Add(functionId, sUri);
            }
        }

        /// <summary>
        /// Null when no URI was stored for the ID.
        /// </summary>
        internal string GetPrintFunctionUri(int functionId)
        {
            string sUri = null;
            if (_htPrintFunctionUris.Contains(functionId))
            {
                sUri = _htPrintFunctionUris[functionId] as string;
            }
            return sUri;
        }

        /// <summary>
        /// Receives ActiveX open/close events: an ID is added on open and removed on close. The
        /// function list is recalculated only when the table changed, so duplicate events trigger
        /// no recalculation.
        /// </summary>
        private void OnActiveXChanged(bool bOpened, int functionId, string instanceId, int nInstances)
        {
            if (bOpened)
            {
                if (!_htOpenFunctions.Contains(functionId))
                {
                    _htOpenFunctions.Add(functionId, null);
                    RecalculateFunctions(true);
                }
            }
            else
            {
                if (_htOpenFunctions.Contains(functionId))
                {
                    _htOpenFunctions.Remove(functionId);
                    RecalculateFunctions(true);
                }
            }
        }

        /// <summary>
        /// Builds a Device element describing the DTM behind a system tag from its FDT parameters.
        /// Without a DTM, or when reading its parameters throws, the element lacks some or all
        /// attributes. Each successful GetDtmForSystemTag is paired with ReleaseDtmForSystemTag.
        /// </summary>
        private XmlElement GetDTMInfo(XmlDocument xmlDocument, string strSystemTag)
        {
            XmlElement e = xmlDocument.CreateElement(_cstrELEMENT_DEVICE);
            IDtm idtm = Topology.GetDtmForSystemTag(strSystemTag);
            if (idtm != null)
            {
                try
                {
                    IDtmParameter idtmP = idtm as IDtmParameter;
                    XmlParameters dev = new XmlParameters(idtmP.GetParameters("FDT"),
                        this.Tracer,
                        base.XMLSchemaPath,
                        this.DtmDataPath);
                    e.SetAttribute(_cstrATTR_SYSTEMTAG, strSystemTag);
                    e.SetAttribute(_cstrATTR_NAME, dev.DeviceType.VersionInformation.Name);
                    e.SetAttribute(_cstrATTR_ADDRESS, dev.SlaveAddress);
                    e.SetAttribute(_cstrATTR_TAG, dev.FDTTag);
                }
                catch (Exception)
                {}
                Topology.ReleaseDtmForSystemTag(strSystemTag);
            }
            return e;
        }

        /// <summary>
        /// Writes an offline value to a DD variable by name; a variable unknown to the DD (id 0) is
        /// silently skipped, so the code also runs with a DD that lacks it.
        /// </summary>
        internal void WriteValueToVariable(string strVarName, object oValueToWrite)
        {
            short tloId = ((IAttributeIDTable)DeviceDriver).GetTLOId(strVarName);  // Avoid exception if DDFDTFrameWork is used with different DD!
            if(tloId != 0)
            {
                int valueAttrId = ((IAttributeIDTable)DeviceDriver).GetTLOAttributeId(tloId, (short)Types.eVarAttributeTypes.eValue);
                if(valueAttrId != 0)
                {
                    ((IControlManagement)DeviceDriver).ValueMenuItemSetValue(valueAttrId, Types.eOnOfflineIdx.eOffline, oValueToWrite, null);
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the variable is missing or its value is not a string value.
        /// </summary>
        internal String ReadVariableStringValue(string strVarName)
        {
            string strReadValue = String.Empty;
            object oReadValue = ReadVariableValue(strVarName);
            if(oReadValue!= null && oReadValue is IParamValueString)
            {
                IParamValueString isValue = (IParamValueString)oReadValue;
                strReadValue = isValue.GetValueString();
            }
            
            return strReadValue;
        }

       /// <summary>
       /// Resolves the name to its value attribute and returns the offline value through
       /// TriggerObserve; returns null when the DD has no such variable.
       /// </summary>
       internal object ReadVariableValue(string strVarName)
       {
            object oDataValue = null;
            short tloId = ((IAttributeIDTable)DeviceDriver).GetTLOId(strVarName);
            if (tloId !=0)
            {
                int valueAttrId = ((IAttributeIDTable)DeviceDriver).GetTLOAttributeId(tloId, (short)Types.eVarAttributeTypes.eValue);
                if (valueAttrId != 0)        
                {
                    Types.tAttributeFlags enAttrflags;
                    Types.tParamFlags enParamflags;
                    oDataValue = ((ISimpleObserve)DeviceDriver).TriggerObserve(valueAttrId, Types.eOnOfflineIdx.eOffline, out enAttrflags, out enParamflags);
                }
            }
            return oDataValue;
        }

        /// <summary>
        /// Registers Callback for changes of the variable's offline value and returns its current
        /// string, or empty when the value is not a string or the variable is unknown.
        /// StopObservingStringValue with the same name and callback undoes the registration.
        /// </summary>
        private string StartObservingStringValue(string strVarName, tObserverCallBack Callback)
        {
            string strReadValue = String.Empty;
            short tloId = ((IAttributeIDTable)DeviceDriver).GetTLOId(strVarName);
            if (tloId != 0)
            {
                int valueAttrId = ((IAttributeIDTable)DeviceDriver).GetTLOAttributeId(tloId, (short)Types.eVarAttributeTypes.eValue);
                if (valueAttrId != 0)
                {
                    Types.tAttributeFlags enAttrflags;
                    Types.tParamFlags enParamflags;
                    Types.IAttributeValueBase vValueBase = ((ISimpleObserve)DeviceDriver).StartObserve(valueAttrId, Types.eOnOfflineIdx.eOffline, Callback, out enAttrflags, out enParamflags);
                    if (vValueBase != null && vValueBase is IParamValueString)
                    {
                        IParamValueString isValue = (IParamValueString)vValueBase;
                        strReadValue = isValue.GetValueString();
                    }
                }
            }
            return strReadValue;
        }

        /// <summary>
        /// Does nothing when no DeviceDriver is present or the variable is unknown.
        /// </summary>
        private void StopObservingStringValue(string strVarName, tObserverCallBack Callback)
        { 
            if (DeviceDriver != null)
            {
                short tloId = ((IAttributeIDTable)DeviceDriver).GetTLOId(strVarName);  // Avoid exception if DDFDTFrameWork is used with different DD!
                if (tloId != 0)
                {
                    int valueAttrId = ((IAttributeIDTable)DeviceDriver).GetTLOAttributeId(tloId, (short)Types.eVarAttributeTypes.eValue);
                    if (valueAttrId != 0)
                    {
                        ((ISimpleObserve)DeviceDriver).StopObserve(valueAttrId, Types.eOnOfflineIdx.eOffline, Callback);
                    }
                }
            }
        }
         
        /// <summary>
        /// Observer callback for the device-list variable: it ignores non-string values and values
        /// equal to the last one seen. The new value is stored only after
        /// OnAddressDataUpdateChanged returns, so if that throws, the same value is handled again
        /// on the next call.
        /// </summary>
        public void OnAddressDataUpdate(IAttributeValueBase pValue, Types.tAttributeFlags enAttrflags, Types.tParamFlags enParamflags, int Attr, Types.eOnOfflineIdx enStatus)
        {
            if (pValue != null && pValue is IParamValueString)
            {
                IParamValueString isValue = (IParamValueString)pValue;
                string strNewValue = isValue.GetValueString();
                if (strNewValue != _strValueAddressDataUpdate)
                {
                    OnAddressDataUpdateChanged(strNewValue);
                    _strValueAddressDataUpdate = strNewValue;
                }
            }
        }

        /// <summary>
        /// Returns the parameter document from Parameter.GetParameterInfo. It adds the TCP/IP
        /// address from the two DD variables when BusInformation has children and the parent
        /// supports the TCP/IP protocol. Parameters is always set; the return value only says
        /// whether BusInformation was found with children.
        /// </summary>
        protected override bool HandleIDtmParameter_GetParameters(string parameterPath, ref string Parameters)
        {
            XmlDocument xmlDocumentParameters = new XmlDocument();
            xmlDocumentParameters.LoadXml(this.Parameter.GetParameterInfo());
            XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocumentParameters.NameTable);
            InitializeXMLNSManager(ref xmlNamespaceManager, xmlDocumentParameters.DocumentElement, _cstrDefaultPraefix);
            XmlNode busInformationNode = xmlDocumentParameters.SelectSingleNode(_cstrBusInformationXPath, xmlNamespaceManager);
            bool bRet = busInformationNode != null && busInformationNode.ChildNodes.Count > 0;
            if (bRet)
            {
                CWCDITCPIPCommXmlConverter cdiTcpIpConverter = new CWCDITCPIPCommXmlConverter();
                if (this.Topology.DTMParentSupportsProtocol(cdiTcpIpConverter.ProtocolId, true))
                {
                    // UserDefinedBus gets the DTM parameter schema namespace while TCPIPAddress
                    // gets none, matching the unprefixed last step of _cstrTCPIPAddressXPath.
                    XmlElement userDefinedBusDataElement = xmlDocumentParameters.CreateElement(_cstrUserDefinedBus, _cstrDTMParameterSchemaDef);
                    XmlElement tcpIPAdrDataElement = xmlDocumentParameters.CreateElement(_cstrTCPIPAddress);
                    tcpIPAdrDataElement.SetAttribute(_cstrIpAddressAttribute, this.ReadVariableStringValue(_cstrIpAddressId));
                    tcpIPAdrDataElement.SetAttribute(_cstrIpPortAttribute, this.ReadVariableStringValue(_cstrIpPortId));
                    userDefinedBusDataElement.AppendChild(tcpIPAdrDataElement);
                    busInformationNode.AppendChild(userDefinedBusDataElement);
                }
            }
            Parameters = xmlDocumentParameters.OuterXml;
            return bRet;
        }

        /// <summary>
        /// Applies the document through the base class, then copies ipAddress and port of a
        /// TCPIPAddress element into the DD variables. An exception in the base call is swallowed
        /// and counts as success; a document that cannot be parsed returns false.
        /// </summary>
        protected override bool HandleIDtmParameter_SetParameters(string parameterPath, string FdtXmlDocument)
        {
            bool bRet = false;
            bool bBase = true; // the document's variables first: the TCP/IP address of the bus information wins over its exported copy
			try 
			{
                bBase = base.HandleIDtmParameter_SetParameters(parameterPath, FdtXmlDocument);
			} 
			catch (Exception) 
			{}
            try
            {
                XmlDocument xmlDocumentParameters = new XmlDocument();
                xmlDocumentParameters.XmlResolver = null;
                // LoadXml throws on malformed text, and the catch below turns that into false.
                xmlDocumentParameters.LoadXml(FdtXmlDocument);
                XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocumentParameters.NameTable);
                InitializeXMLNSManager(ref xmlNamespaceManager, xmlDocumentParameters.DocumentElement, _cstrDefaultPraefix);
                XmlElement userDefinedBusDataElement = xmlDocumentParameters.SelectSingleNode(_cstrTCPIPAddressXPath, xmlNamespaceManager) as XmlElement;
                // Both attributes must be present; with only one, nothing is written but the call
                // still succeeds.
                if (userDefinedBusDataElement != null && userDefinedBusDataElement.HasAttribute(_cstrIpAddressAttribute) && userDefinedBusDataElement.HasAttribute(_cstrIpPortAttribute)) // Strings correpond with "UserDefinedBus.xsd"
                {
                    this.WriteValueToVariable(_cstrIpAddressId, userDefinedBusDataElement.Attributes[_cstrIpAddressAttribute].Value.ToString());
                    this.WriteValueToVariable(_cstrIpPortId, userDefinedBusDataElement.Attributes[_cstrIpPortAttribute].Value.ToString());
                }
                bRet = true;
            }
            catch
            {
                bRet = false;
            }
            return bRet && bBase;
        }

        /// <summary>
        /// Applies a device-list XML: for each Device element, the DTM with that systemtag gets
        /// newTag as its FDT tag and newAddress as its slave address. The three attributes are read
        /// without checks, so every Device element needs them; devices whose system tag yields no
        /// DTM are skipped.
        /// </summary>
        public void OnAddressDataUpdateChanged(string strNewValue)
        {              
            XmlDocument xmldocument = new XmlDocument();
            // With no resolver, external references in the list are not loaded.
            xmldocument.XmlResolver = null;
            xmldocument.LoadXml(strNewValue);
            XmlNodeList NodeList = xmldocument.SelectNodes("//Device");
            foreach (XmlNode Node in NodeList)
            {
                string strSystemTag = Node.Attributes[_cstrATTR_SYSTEMTAG].Value;
                IDtm Dtm = Topology.GetDtmForSystemTag(strSystemTag);
                if (Dtm != null)
                {
                    IDtmParameter DtmParameter = Dtm as IDtmParameter;
                    if (DtmParameter != null)
                    {
                        // Each DTM's FDT parameters are read whole, two values are changed, and
                        // the whole document is written back.
                        XmlParameters device = new XmlParameters(DtmParameter.GetParameters("FDT"), this.Tracer, XMLSchemaPath, DtmDataPath);
                        device.FDTTag = Node.Attributes[_cstrATTR_NEWTAG].Value;
                        device.SlaveAddress = Node.Attributes[_cstrATTR_NEWADDRESS].Value;

                        DtmParameter.SetParameters("FDT", device.XmlDocument.InnerXml);
                    }
                    Topology.ReleaseDtmForSystemTag(strSystemTag);
                }
            }
        }

        /// <summary>
        /// Observer for the connection type: a change reported with offline status recalculates the
        /// function list.
        /// </summary>
        public void OnConnectionTypeUpdate(IAttributeValueBase pValue, Types.tAttributeFlags enAttrflags, Types.tParamFlags enParamflags, int Attr, Types.eOnOfflineIdx enStatus)
        {
            if (enStatus == Types.eOnOfflineIdx.eOffline)
            {
                //Show TCPIP
                RecalculateFunctions(true);
            }
        }

        // UserInvokeFrameConnect routine to interprete the job identifier and execute the appropriate job
        private bool ExecuteJob(clsAsyncJob uAsyncJob, bool bSynchronous)
        {
            bool bResult = true;

            // The exact type is matched, so a derived job class would not run; other jobs do
            // nothing and success is still returned.
            if (uAsyncJob.GetType() == typeof(JobWaitOnlineInitialized))
            {
                (uAsyncJob as JobWaitOnlineInitialized).ExecuteStep();
            }
            return bResult;
        }

        public void OnTransactionBlockStateChange(TransactionBlock TBlock, TBLOCK_STATE blockState)
        {
            // not used
        }

        /// <summary>
        /// Handles a response to command 77 that has no communication error, command response 0 and
        /// at least 12 data bytes; other responses are ignored. When response byte 11 is 0 and
        /// there are at least 14 bytes, byte 13 is copied into offset 12 of the stored request and
        /// that request is resent. Otherwise a shortened copy is sent.
        /// </summary>
        public void OnTransactionResponse(BaseTransactionInfo TInfo)
        {
            if (TInfo is HARTTransactionInfo)
            {
                HARTTransactionInfo HARTTransInfo = (HARTTransactionInfo)TInfo;
                if (HARTTransInfo.CommError == TCOMM_ERROR.COMM_NO_ERROR
                    && HARTTransInfo.CommandResponse == 0
                    && HARTTransInfo.DataResponse.Length >= _ciCmd77MinRspLen
                    )
                {
                    // subdevice response for command 77

                    if (HARTTransInfo.DataResponse[_ciCmd77RspOffsRC] == 0 && HARTTransInfo.DataResponse.Length >= _ciCmd7in77RspLen)
                    {
                        // cmd77 worked: change polling address at the cmd6 point
                        _abyCmdShortAddress[_ciCmd6in77ReqOffsLCM] = HARTTransInfo.DataResponse[_ciCmd7in77RspOffsLCM]; // LCM of response data
                        ((DDFDTFrameWorkComm)CommModule).HARTAddTransaction((long)_ciSubDeviceCmd, _abyCmdShortAddress, null);
                    }
                    else
                    {
                        // cmd77 didnt work: do polling mode
                        byte[] _abyCmdPollingAddress = new byte[12];
                        // Copies the first 12 request bytes (_ciSubDeviceCmd6ReqLenWithoutLCR),
                        // leaving out the byte at offset 12.
                        for (int i = 0; i < 12; i++)
                            _abyCmdPollingAddress[i] = _abyCmdShortAddress[i];
                        _abyCmdPollingAddress[_ciCmd77ReqOffsLen] = 1; // command 6 length
                        ((DDFDTFrameWorkComm)CommModule).HARTAddTransaction((long)_ciSubDeviceCmd, _abyCmdPollingAddress, null);
                    }
                }
            }

        }


        #region Document functions

        /// <summary>
        /// Validates the packed XML against the documentation schema, then builds an FDT
        /// documentation string from the title, the VersionInformation element, the ValueLabel and
        /// MatrixSeparator of the Config header, and the items from the root T tag onward. If
        /// validation fails, an error is shown and the empty builder gives an empty result.
        /// </summary>
        private string ConvertPackedXml(string sPackedXml)
        {
            StringBuilder s = new StringBuilder();
            XmlDocument xmlDocConf = null;
            if (ReadAndValidateXML(sPackedXml, DtmDataPath + _cstrCM44DocumentationSchema, ref xmlDocConf))
            {
                // Later regexes run on the document's re-serialized InnerXml, not on the raw
                // input.
                sPackedXml = xmlDocConf.InnerXml;

                bool ok = true;
                string sValueLabel = string.Empty;
                string sMatrixSeparator = string.Empty;

                s.Append("<?xml version=\"1.0\"?><FDT xmlns=\"x-schema:DTMDocumentationSchema.xml\" xmlns:fdt=\"x-");
                s.Append("schema:FDTDataTypesSchema.xml\" xmlns:dtmi=\"x-schema:DTMInformationSchema.xml\" title=\"");
                // Takes the first title attribute anywhere in the text; without one the title is
                // empty.
                Match m = System.Text.RegularExpressions.Regex.Match(sPackedXml, "title\\s*=\\s*\"(.*?)\"");
                if (m.Success && m.Groups.Count >= 2)
                {
                    s.Append(m.Groups[1].Value);
                }
                s.Append("\">");
                // Copies from "VersionInformation" up to the first > and prefixes "<fdt:", so
                // VersionInformation a="1"/> becomes <fdt:VersionInformation a="1"/>. The captured
                // text therefore has to close the element itself.
                m = System.Text.RegularExpressions.Regex.Match(sPackedXml, "(VersionInformation.*?>)");
                if (m.Success && m.Groups.Count >= 2)
                {
                    s.Append("<fdt:");
                    s.Append(m.Groups[1].Value);
                }
                else
                {
                    ok = DocError("VersionInformation missing!");
                }
                // Reads ValueLabel and MatrixSeparator from the Config start tag, which name the
                // vector and matrix items; a missing Config tag leaves both empty without an
                // error.
                m = System.Text.RegularExpressions.Regex.Match(sPackedXml, "<\\s*Config\\s*(.*?>)");
                if (ok && m.Success && m.Groups.Count >= 2)
                {
                    string sConfigHeader = m.Groups[1].Value;
                    m = System.Text.RegularExpressions.Regex.Match(sConfigHeader, "ValueLabel\\s*= *\"(.*?)\"");
                    if (m.Success && m.Groups.Count == 2)
                    {
                        sValueLabel = m.Groups[1].Value;
                    }
                    else
                    {
                        ok = DocError("ValueLabel missing!");
                    }
                    m = System.Text.RegularExpressions.Regex.Match(sConfigHeader, "MatrixSeparator *= *\"(.*?)\"");
                    if (ok && m.Success && m.Groups.Count == 2)
                    {
                        sMatrixSeparator = m.Groups[1].Value;
                    }
                    else
                    {
                        ok = DocError("MatrixSeparator missing!");
                    }

                }
                // pos becomes the index of the first T start tag, so item parsing begins at the
                // root menu.
                m = System.Text.RegularExpressions.Regex.Match(sPackedXml, "<\\s*T"); // root menu
                int pos = 0;
                if (ok && m.Success && m.Groups.Count > 0)
                {
                    pos = m.Groups[0].Index;
                }
                else
                {
                    pos = -1;
                }

                if (pos < 0)
                {
                    ok = DocError("Root menu missing!");
                }


                AddDocItems(sPackedXml, ref pos, sValueLabel, sMatrixSeparator, ref s);

                s.Append("</FDT>");
            }
            else
            {
                Events.OnErrorMessage("CM44 data validation failed!");
            }

            string sResult = s.ToString();

            // Replaces that two-character sequence with "Ohm" before the encoding step.
            sResult = sResult.Replace("Î©", "Ohm");

            // Chinese do not support utf-8, some DTMs can only handle 1252, but some only ISO-8859-1 (=1249)
            // Using the following code snippet gives invalid strings: byte[] bb = Encoding.Default.GetBytes( sResult );
            // So first convert utf-8 to ISO-8859-1 and then back to 1252, resulting in 140 Ω converted to 8486 Ω.
            Encoding iso = Encoding.GetEncoding("ISO-8859-1");
            Encoding utf8 = Encoding.UTF8;
            byte[] iso1 = utf8.GetBytes(sResult);
            byte[] bb = Encoding.Convert(utf8, iso, iso1);
            byte[] iso2 = Encoding.Convert(utf8, iso, bb);
            // ISO-8859-1 maps each byte to one character in U+0000 to U+00FF, so the returned
            // string holds only such characters.
            string remain = iso.GetString(iso2);
            return remain;
        }

        // Add items to document string from CM44 source (XML document string)
        // Recursive for nested menus, P tags and so on...
        // pos must be the position of the <T> root menu tag
        private bool AddDocItems(string src, ref int pos, string sValueLabel, string sMatrixSeparator, ref StringBuilder s)
        {
            bool ok = true;

            bool anythingToDo = true;

            // Matches lazily from pos up to the next tag: group 1 is a leading slash (closing
            // tag), group 2 the tag name, group 3 the attributes and group 4 a trailing slash
            // (self-closing). Because of the lazy prefix the match starts at pos, so adding its
            // length moves pos just past the tag.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(".*?<\\s*(/*)\\s*(\\w+)\\s*(.*?)(/*)\\s*>");
            // The loop ends at the closing T of the current level, at an FDT tag, when no tag is
            // left, or on the first error.
            while (anythingToDo && ok != false)
            {
                System.Text.RegularExpressions.Match m = r.Match(src, pos);
                if (!m.Success)
                {
                    anythingToDo = false;
                }
                if (m.Success && m.Groups.Count == 5)
                {
                    pos = pos + m.Length; // position after tag
                    bool bOpeningTag = (m.Groups[1].Length == 0);
                    switch (m.Groups[2].Value)
                    {
                        // An opening T with attribute n becomes a DocumentVariables group. Its
                        // contents are parsed by a recursive call that returns at the matching
                        // closing T, and pos is shared through ref so parsing resumes after it.
                        case "T":
                            if (bOpeningTag)
                            {
                                Match mm = System.Text.RegularExpressions.Regex.Match(m.Groups[3].Value, "n\\s*=\\s*\"(.*?)\"");
                                if (mm.Success && mm.Groups.Count == 2)
                                {
                                    s.Append("<DocumentVariables fdt:name=\"");
                                    s.Append(mm.Groups[1].Value);
                                    s.Append("\">");
                                    ok = AddDocItems(src, ref pos, sValueLabel, sMatrixSeparator, ref s);
                                    s.Append("</DocumentVariables>");
                                }
                                else
                                {
                                    ok = DocError("Attribute n in tag T not found", pos);
                                }
                            }
                            else
                            {
                                anythingToDo = false;
                            }
                            break;
                        case "P":
                            if (bOpeningTag)
                            {
                                Match mm = System.Text.RegularExpressions.Regex.Match(m.Groups[3].Value, "n\\s*=\\s*\"(.*?)\"");
                                if (mm.Success && mm.Groups.Count == 2)
                                {
                                    // A trailing slash marks a P element with no display text.
                                    if (m.Groups[4].Value.Length > 0) // Single element tag: <P n="YYY" />
                                    {
                                        Match mmm = System.Text.RegularExpressions.Regex.Match(m.Groups[3].Value, "u\\s*=\\s*\"(.*?)\"");
                                        string unit = null;
                                        if (mmm.Success && mmm.Groups.Count == 2)
                                        {
                                            unit = mmm.Groups[1].Value;
                                        }
                                        AppendVariable(mm.Groups[1].Value, string.Empty, unit, ref s);
                                    }
                                    else
                                    {
                                        // The display text is everything up to the next closing P
                                        // tag, and pos moves past that tag.
                                        System.Text.RegularExpressions.Regex tr = new System.Text.RegularExpressions.Regex("(.*?)<\\s*/\\s*P\\s*>");
                                        System.Text.RegularExpressions.Match tmr = tr.Match(src, pos);
                                        if (tmr.Success && tmr.Groups.Count == 2)
                                        {
                                            pos = pos + tmr.Length;

                                            Match mmm = System.Text.RegularExpressions.Regex.Match(m.Groups[3].Value, "u\\s*=\\s*\"(.*?)\"");
                                            string unit = null;
                                            if (mmm.Success && mmm.Groups.Count == 2)
                                            {
                                                unit = mmm.Groups[1].Value;
                                            }
                                            AppendVariable(mm.Groups[1].Value, tmr.Groups[1].Value, unit, ref s);
                                        }
                                        else
                                        {
                                            ok = DocError("Closing tag P not found", pos);
                                        }
                                    }
                                }
                                else
                                {
                                    ok = DocError("Attribute n in tag P not found", pos);
                                }
                            }
                            else
                            {
                                ok = DocError("Unhandled close tag P found", pos);
                            }
                            break;
                        case "V":
                            {
                                Match mm = System.Text.RegularExpressions.Regex.Match(m.Groups[3].Value, "u\\s*=\\s*\"(.*?)\"");
                                string unit = null;
                                if (mm.Success && mm.Groups.Count == 2)
                                {
                                    unit = mm.Groups[1].Value;
                                }
                                System.Text.RegularExpressions.Regex tr = new System.Text.RegularExpressions.Regex("(.*?)<\\s*/\\s*V\\s*>");
                                System.Text.RegularExpressions.Match tmr = tr.Match(src, pos);
                                if (tmr.Success && tmr.Groups.Count == 2)
                                {
                                    int element = 0;
                                    int search_pos = 0;
                                    while (true)
                                    {
                                        System.Text.RegularExpressions.Regex ir = new System.Text.RegularExpressions.Regex("\\s*<\\s*I\\s*>(.*?)<\\s*/\\s*I\\s*>");
                                        System.Text.RegularExpressions.Match imr = ir.Match(tmr.Groups[1].Value, search_pos);
                                        if (!(imr.Success && imr.Groups.Count == 2))
                                        {
                                            break;
                                        }
                                        ++element;
                                        AppendVariable(sValueLabel + element, imr.Groups[1].Value, unit, ref s);
                                        search_pos = search_pos + imr.Length;
                                    }
                                    // pos skips the whole vector body, including its closing tag.
                                    pos = pos + tmr.Length;
                                    if (element == 0)
                                    {
                                        ok = DocError("No items found in vector", pos);
                                    }
                                }
                                else
                                {
                                    ok = DocError("No closing vector tag found", pos);
                                }
                            }
                            break;
                        // Matrix: items are numbered row by row with width w and named ValueLabel
                        // + row + MatrixSeparator + column. With w="2", ValueLabel "M" and
                        // separator "_", five items give M1_1, M1_2, M2_1, M2_2 and M3_1.
                        case "M":
                            {
                                Match mm = System.Text.RegularExpressions.Regex.Match(m.Groups[3].Value, "u\\s*=\\s*\"(.*?)\"");
                                string unit = null;
                                if (mm.Success && mm.Groups.Count == 2)
                                {
                                    unit = mm.Groups[1].Value;
                                }

                                int matrix_width = 0;
                                mm = System.Text.RegularExpressions.Regex.Match(m.Groups[3].Value, "w\\s*=\\s*\"(.*?)\"");
                                if (mm.Success && mm.Groups.Count == 2)
                                {
                                    try
                                    {
                                        matrix_width = System.Convert.ToInt32(mm.Groups[1].Value);
                                    }
                                    catch
                                    {
                                        ok = DocError("Matrix width not of type integer");
                                        // ok is now false, so continue ends the outer loop.
                                        continue; // while
                                    }
                                }
                                // A missing w leaves the width at 0, which is reported as too
                                // small.
                                if (matrix_width <= 0)
                                {
                                    ok = DocError("Matrix width value too small");
                                    continue; // while
                                }

                                System.Text.RegularExpressions.Regex tr = new System.Text.RegularExpressions.Regex("(.*?)<\\s*/\\s*M\\s*>");
                                System.Text.RegularExpressions.Match tmr = tr.Match(src, pos);
                                if (tmr.Success && tmr.Groups.Count == 2)
                                {
                                    int line = 1;
                                    int column = 0;

                                    int search_pos = 0;
                                    while (true)
                                    {
                                        System.Text.RegularExpressions.Regex ir = new System.Text.RegularExpressions.Regex("\\s*<\\s*I\\s*>(.*?)<\\s*/\\s*I\\s*>");
                                        System.Text.RegularExpressions.Match imr = ir.Match(tmr.Groups[1].Value, search_pos);
                                        if (!(imr.Success && imr.Groups.Count == 2))
                                        {
                                            break;
                                        }
                                        // The column wraps to 1 and the row advances once the
                                        // column would pass the width.
                                        if (++column > matrix_width)
                                        {
                                            column = 1;
                                            ++line;
                                        }
                                        AppendVariable(sValueLabel + line + sMatrixSeparator + column, imr.Groups[1].Value, unit, ref s);
                                        search_pos = search_pos + imr.Length;
                                    }
                                    pos = pos + tmr.Length;
                                    if (line == 1 && column == 0)
                                    {
                                        ok = DocError("No items found in matrix", pos);
                                    }
                                }
                                else
                                {
                                    ok = DocError("No closing matrix tag found", pos);
                                }
                            }
                            break;
                        // Data tables are skipped as a whole; their content is not documented.
                        case "DT":
                            {
                                System.Text.RegularExpressions.Regex tr = new System.Text.RegularExpressions.Regex("(.*?)<\\s*/\\s*DT\\s*>");
                                System.Text.RegularExpressions.Match tmr = tr.Match(src, pos);
                                if (tmr.Success && tmr.Groups.Count == 2)
                                {
                                    pos = pos + tmr.Length; // ignore data table
                                }
                                else
                                {
                                    ok = DocError("No closing data table tag found", pos);
                                }
                            }
                            break;
                        // FDT ends parsing at this level.
                        case "FDT":
                            anythingToDo = false;
                            break;
                        default:
                            ok = DocError("Unhandled tag " + m.Groups[2].Value, pos);
                            break;
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// Writes one DocumentVariable with name and display text; a non-empty unit is added as a
        /// one-entry enumerator, otherwise the element is self-closed. Label, value and unit are
        /// inserted as they stand, so they must already be valid attribute text.
        /// </summary>
        private void AppendVariable(string label, string value, string unit, ref StringBuilder s)
        {
            s.Append("<DocumentVariable fdt:name=\"");
            s.Append(label);
            s.Append("\" fdt:display=\"");
            s.Append(value);
            if (unit != null && unit.Length > 0)
            {
                s.Append("\"><fdt:Unit><fdt:EnumeratorVariable><fdt:Variable><fdt:EnumeratorEntry index=\"1\" name=\"");
                s.Append(unit);
                s.Append("\"/></fdt:Variable></fdt:EnumeratorVariable></fdt:Unit></DocumentVariable>");
            }
            else
            {
                s.Append("\"/>");
            }
        }

        /// <summary>
        /// Adds the parse position to the message.
        /// </summary>
        private bool DocError(string msg, int pos)
        {
            return DocError(msg + " at position " + pos.ToString() + ".");
        }

        /// <summary>
        /// Shows the message with a GetDocumentation prefix and returns false, so callers can write
        /// ok = DocError(...).
        /// </summary>
        private bool DocError(string msg)
        {
            Events.OnErrorMessage("GetDocumentation: " + msg);
            return false;
        }

        #endregion
    }
}
