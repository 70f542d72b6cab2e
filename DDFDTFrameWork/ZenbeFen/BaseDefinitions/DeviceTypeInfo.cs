namespace ZenbeFen.BaseDefinitions 
{
    /// <summary>
    /// Class definign the function tree of the DTM.<br/>
    /// Every DTM has to call GetChannelFuncInfo.
    /// </summary>
    public class ChannelFunctionInfo
    {
        private string     m_Functions;
        private string     m_Label;
        private string     m_Help;
        private string     m_FdtName;
        private string     m_FdtNodeId;
        private APPLIDS    m_ApplId;
        private STATUS     m_Status;
        private bool       m_bStandardFunction;
        private bool       m_bIsRoot;
        private System.Collections.ArrayList m_ArrayFunctions;
        /// <summary>
        /// Constructor to create function info base (root) element.
        /// </summary>
        public ChannelFunctionInfo()
        {
            m_Functions = "";
            m_bStandardFunction = false;
            m_ArrayFunctions = new System.Collections.ArrayList();
            m_Label = "";
            m_ApplId = APPLIDS.FDT_ID_INVALID;
            m_Help = "";
            m_FdtName = "";
            m_FdtNodeId = "";
            m_Status = 0;
            m_bIsRoot = true;
        }
        /// <summary>
        /// Constructor to create the "functions" or "standard functions" element
        /// </summary>
        /// <param name="applId">Application ID</param>
        /// <param name="help">Help id within DDXX_des.fhf</param>
        /// <param name="fdtName">Description text within DD language catalogue</param>
        /// <param name="fdtNodeId">Alias for a node id</param>
        /// <param name="iStatus">Status of the function</param>
        protected ChannelFunctionInfo(APPLIDS applId, string help, string fdtName, string fdtNodeId, STATUS iStatus)
        {
            m_Functions = "";
            m_bStandardFunction = true;
            m_ArrayFunctions = new System.Collections.ArrayList();
            m_Label = "";
            m_ApplId = applId;
            m_Help = help;
            m_FdtName = fdtName;
            m_FdtNodeId = fdtNodeId;
            m_Status = iStatus;
            m_bIsRoot = false;
        }

        /// <summary>
        /// Constructor to create user defined "functions" groups.
        /// </summary>
        /// <param name="label">The label of the group</param>
        /// <param name="help">Help id within DDXX_des.fhf</param>
        /// <param name="fdtName">Description text within DD language catalogue</param>
        /// <param name="fdtNodeId">Alias for a node id</param>
        /// <param name="iStatus">Status of the function</param>
        protected ChannelFunctionInfo(string label, string help, string fdtName, string fdtNodeId, STATUS iStatus)
        {
            m_Functions = "";
            m_bStandardFunction = false;
            m_ArrayFunctions = new System.Collections.ArrayList();
            m_Label = label;
            m_ApplId = APPLIDS.FDT_ID_INVALID;
            m_Help = help;
            m_FdtName = fdtName;
            m_FdtNodeId = fdtNodeId;
            m_Status = iStatus;
            m_bIsRoot = false;
        }

        /// <summary>
        /// Once all function info elements are added, the GetChannelFuncInfo function is to be call to build up the function tree. 
        /// </summary>
        public string GetChannelFuncInfo()
        {
            // group information element for the DTM on channel level
            string strFunctions = "<?xml version=\"1.0\"?>";
            strFunctions += "<FDT xmlns=\"x-schema:DTMChannelFunctionsSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\" ";
            strFunctions += "xmlns:appId=\"x-schema:FDTApplicationIdSchema.xml\">";
            strFunctions += "<Functions label=\"Functions\" fdt:name=\"\" help=\"\">";
            strFunctions += m_Functions;
            foreach (ChannelFunctionInfo chanFuncInfo in m_ArrayFunctions)
            {
                strFunctions += chanFuncInfo.GetChannelFuncInfoFragment();
            }
            strFunctions += "</Functions>";
            strFunctions += "</FDT>";
            return( strFunctions );
        }
        
        /// <summary>
        /// Creates a standard function group; only possible on the root element.
        /// </summary>
        /// <param name="applId">Application ID</param>
        /// <param name="help">Help id within DDXX_des.fhf</param>
        /// <param name="fdtName">Description text within DD language catalogue</param>
        /// <param name="fdtNodeId">Alias for a node id</param>
        /// <param name="iStatus">Status of the function</param>
        /// <returns>Function info element; otherwise null. </returns>
        public ChannelFunctionInfo CreateFunctionGroup(APPLIDS applId, string help, string fdtName, string fdtNodeId, STATUS iStatus)
        {
            ChannelFunctionInfo retInfo = null;
            try
            {
                if (m_bIsRoot)
                {
                    retInfo = new ChannelFunctionInfo(applId, help, fdtName, fdtNodeId, iStatus);
                    m_ArrayFunctions.Add(retInfo);
                }
            }
            catch
            {
                retInfo = null;
            }
            return( retInfo );
        }

        /// <summary>
        /// Creates a user defined function group.
        /// </summary>
        /// <param name="label">The label of the group</param>
        /// <param name="help">Help id within DDXX_des.fhf</param>
        /// <param name="fdtName">Description text within DD language catalogue</param>
        /// <param name="fdtNodeId">Alias for a node id</param>
        /// <param name="iStatus">Status of the function</param>
        /// <returns>Function info element; otherwise null. </returns>
        public ChannelFunctionInfo CreateFunctionGroup(string label, string help, string fdtName, string fdtNodeId, STATUS iStatus)
        {
            ChannelFunctionInfo retInfo = null;
            try
            {
                retInfo = new ChannelFunctionInfo(label, help, fdtName, fdtNodeId, iStatus);
                m_ArrayFunctions.Add(retInfo);
            }
            catch
            {
                retInfo = null;
            }
            return( retInfo );
        }
 
        
        /// <summary>
        /// Add a standard function element to the tree. 
        /// </summary>
        /// <param name="applId">Application ID</param>
        /// <param name="fdtName">Description text within DD language catalogue</param>
        /// <param name="help">Help id within DDXX_des.fhf</param>
        /// <param name="functionId">User defined function id</param>
        /// <param name="iStatus">Status of the function</param>
        /// <returns>True if the element was added.</returns>
        public bool AddStandardFunction(APPLIDS applId, string fdtName, string help, string functionId, STATUS iStatus)
        {
            string functionsInfo;
            bool   bRet = false;
            // function groups info element must be a standard info element
            if (m_bStandardFunction)
            {
                functionsInfo = AddFunction(true, GetApplicationElement(applId), fdtName, help, functionId, iStatus, FEATURE.FEATURE_NONE);
                if (functionsInfo != "")
                {
                    m_Functions += functionsInfo;
                    bRet = true;
                }
            }
            return( bRet );
        }
    
        /// <summary>
        /// Add a user defined function element to the tree. 
        /// </summary>
        /// <param name="label">The label of the function</param>
        /// <param name="fdtName">Description text within DD language catalogue</param>
        /// <param name="help">Help id within DDXX_des.fhf</param>
        /// <param name="functionId">User defined function id</param>
        /// <param name="iStatus">Status of the function</param>
        /// <param name="iFeature">Function features like e.g. disable resizing of windows, dialogs and so on</param>
        /// <returns>True if the element was added.</returns>
        public bool AddUserFunction(string label, string fdtName, string help, string functionId, STATUS iStatus, FEATURE iFeature)
        {
            string functionsInfo;
            bool   bRet = false;
            functionsInfo = AddFunction(false, label, fdtName, help, functionId, iStatus, iFeature);
            if (functionsInfo != "")
            {
                m_Functions += functionsInfo;
                bRet = true;
            }
            return(bRet);
        }

        /// <summary>
        /// Adding a new function and returning a string if succeeded
        /// </summary>
        /// <param name="bStandardFunction">Flag, if it's a normal function or a standard function</param>
        /// <param name="label">Description text within DD language catalogue</param>
        /// <param name="fdtName">Description text within DD language catalogue</param>
        /// <param name="help">Help id within DDXX_des.fhf</param>
        /// <param name="functionId">User defined function id</param>
        /// <param name="iStatus">Status of the function</param>
        /// <returns>FunctionInfo element otherwise empty</returns>
        protected string AddFunction(bool bStandardFunction, string label, string fdtName, string help, string functionId, STATUS iStatus, FEATURE iFeature)
        {
            string infoLocal = "";
            if (label != "")
            {
                if (bStandardFunction)
                {
                    infoLocal = "<StandardFunction ";
                }
                else
                {
                    infoLocal = "<Function ";
                    infoLocal += "label=\"" + label + "\" ";
                }
                infoLocal += "fdt:name=\"" + fdtName + "\" ";
                infoLocal += "help=\"" + help + "\" ";
                infoLocal += "functionId=\"" + functionId + "\" ";
                if (iFeature != FEATURE.FEATURE_NONE )
                {
                    if(((int)iFeature & (int)FEATURE.NONPRINTABLE) == 0)
                    {
                        infoLocal += "printable=\"1\" ";
                    }
                    else
                    {
                        infoLocal += "printable=\"0\" ";
                    }
                    if (((int)iFeature & (int)FEATURE.FIXEDAREA) > 0)
                    {
                        infoLocal += "resizable=\"0\" ";
                    }
                    else
                    {
                        infoLocal += "resizable=\"1\" ";
                    }
                }
                infoLocal += ">";
                infoLocal += GetStatusElement(iStatus);
                if (bStandardFunction)
                {
                    infoLocal += label;
                }
                if (bStandardFunction)
                {
                    infoLocal += "</StandardFunction>";
                }
                else
                {
                    infoLocal += "</Function>";
                }
            }
            return( infoLocal );
        }

        /// <summary>
        /// Add separator element.
        /// </summary>
        /// <returns>True if succeeded.</returns>
        public bool AddSeparator()
        {
            string separatorInfo;
            bool   bRet = false;
            separatorInfo = "<Function ";
            separatorInfo += "label=\"\" ";
            separatorInfo += "fdt:name=\"\" ";
            separatorInfo += "help=\"\" ";
            separatorInfo += "functionId=\"-1\">";
            separatorInfo += "<Status enabled=\"1\" hidden=\"0\" separator=\"1\"/>";
            separatorInfo += "</Function>";
            m_Functions += separatorInfo;
            bRet = true;
            return(bRet);
        }
        /// <summary>
        /// Clear all function info elements within tree and sub groups.
        /// </summary>
        public void ClearAll()
        {
            m_Functions = "";
            m_ArrayFunctions.Clear();
        }

        protected string GetChannelFuncInfoFragment()
        {
            string funcInfo;
            if (m_bStandardFunction == false)
            {
                funcInfo = "<Functions label=\"" + m_Label + "\" fdt:name=\"" + m_FdtName + "\" help=\"" + m_Help + "\">";
            }
            else
            {
                funcInfo = "<StandardFunctions fdt:name=\"" + m_FdtName + "\" help=\"" + m_Help + "\">";
                funcInfo += GetApplicationElement(m_ApplId);
                funcInfo += GetStatusElement(m_Status);
            }
            funcInfo += m_Functions;
            foreach (ChannelFunctionInfo chanFuncInfo in m_ArrayFunctions)
            {
                funcInfo += chanFuncInfo.GetChannelFuncInfoFragment();
            }
            if (m_bStandardFunction == false)
            {
                funcInfo += "</Functions>";
            }
            else
            {
                funcInfo += "</StandardFunctions>";
            }
            return( funcInfo );
        }
        /// <summary>
        /// Converting a APPLID element to a xml element for function info element.
        /// </summary>
        /// <param name="applId"></param>
        /// <returns></returns>
        private string GetApplicationElement(APPLIDS applId)
        {
            string applIdInfo  = "<appId:ApplicationId applicationId=\"";
            switch (applId)
            {
                case APPLIDS.FDT_ID_ADJUST_SETVALUE:
                    applIdInfo += "fdtAdjustSetValue";
                    break;
                case APPLIDS.FDT_ID_AUDIT_TRAIL:
                    applIdInfo += "fdtAuditTrail";
                    break;
                case APPLIDS.FDT_ID_CONFIGURATION:
                    applIdInfo += "fdtConfiguration";
                    break;
                case APPLIDS.FDT_ID_DIAGNOSIS:
                    applIdInfo += "fdtDiagnosis";
                    break;
                case APPLIDS.FDT_ID_FORCE:
                    applIdInfo += "fdtForce";
                    break;
                case APPLIDS.FDT_ID_OBSERVE:
                    applIdInfo += "fdtObserve";
                    break;
                case APPLIDS.FDT_ID_OFFLINE_COMPARE:
                    applIdInfo += "fdtOfflineCompare";
                    break;
                case APPLIDS.FDT_ID_OFFLINE_PARAMETERIZE:
                    applIdInfo += "fdtOfflineParameterize";
                    break;
                case APPLIDS.FDT_ID_ONLINE_COMPARE:
                    applIdInfo += "fdtOnlineCompare";
                    break;
                case APPLIDS.FDT_ID_ONLINE_PARAMETERIZE:
                    applIdInfo += "fdtOnlineParameterize";
                    break;
                default:
                    applIdInfo = "";
                    break;
            }
            if (applIdInfo != "")
            {
                applIdInfo += "\"/>";
            }
            return( applIdInfo );
        }

        /// <summary>
        /// Converting a STATUS element into an xmls element for a function info element.
        /// </summary>
        /// <param name="iStatus"></param>
        /// <returns></returns>
        private string GetStatusElement(STATUS iStatus)
        {
            string statusInfo = "<Status ";
            if ((iStatus & (STATUS.ENABLED | STATUS.READ)) > 0)
            {
                statusInfo += "enabled=\"1\" ";
            }
            else
            {
                statusInfo += "enabled=\"0\" ";
            }
            if ((iStatus & STATUS.HIDDEN) > 0)
            {
                statusInfo += "hidden=\"1\" ";
            }
            else
            {
                statusInfo += "hidden=\"0\" ";
            }
            statusInfo += "separator=\"0\" ";
            statusInfo += "/>";
            return( statusInfo );
        }
    }


    /// <summary>
    /// Class to create device type information element.
    /// </summary>
    public partial class DeviceTypeInfo
    {
        /// <summary>
        /// Constants to define various communication support.
        /// <ul>_cstrCommTypeBoth</ul>
        /// <ul>_cstrCommTypeRequired</ul>
        /// <ul>_cstrCommTypeSupported</ul>
        /// </summary>
        internal const string _cstrCommTypeBoth      = "both";
        internal const string _cstrCommTypeRequired  = "required";
        internal const string _cstrCommTypeSupported = "supported";
        private DTMACCESS                 _Access;
        private System.DateTime           _Date;
        private System.Collections.ArrayList _SuppLanguages; 
        private System.Collections.ArrayList _BusCategories;

        /// <summary>
        /// Get device type name.
        /// </summary>
        public string DeviceTypeName { get { return _strDeviceTypeName; } }
        /// <summary>
        /// Get device vendor.
        /// </summary>
        public string DeviceTypeVendor { get { return _strDeviceTypeVendor; } }
        /// <summary>
        /// Get manufacturer id.
        /// </summary>
        public string ManufacturerId { get { return _strManufacturerId; } }
        /// <summary>
        /// Get device type ID
        /// </summary>
        public string DeviceTypeId { get { return _strDeviceTypeId; } }
        /// <summary>
        /// Get device type revision.
        /// </summary>
        public string DeviceTypeRev { get { return _strDeviceTypeRev; } }
        /// <summary>
        /// Get DD revision.
        /// </summary>
        public string DDRev { get { return _strDDRev; } }
        /// <summary>
        /// Get classification id.
        /// </summary>
        public CLASSIFICATION ClassificationId { get { return _Classification; } }
        /// <summary>
        /// Get/Sets a free text information for device revision.
        /// </summary>
        public string Information { get { return _strInformation; } set { _strInformation = value; } }
        /// <summary>
        /// Sets the manufacturer id.
        /// </summary>
        internal string SetManufacturerId { set { _strManufacturerId = value; } }
        /// <summary>
        /// Sets the device type id.
        /// </summary>
        internal string SetDeviceTypeId { set { _strDeviceTypeId = value; } }
        /// <summary>
        /// Sets the device type rev.
        /// </summary>
        internal string SetDeviceTypeRev { set { _strDeviceTypeRev = value; } }
        /// <summary>
        /// Sets the DD rev.
        /// </summary>
        internal string SetDDRev { set { _strDDRev = value; } }
        /// <summary>
        /// Sets the classification id.
        /// </summary>
        internal CLASSIFICATION SetClassificationId { set { _Classification = value; } }

        /// <summary>
        /// Get version.
        /// </summary>
        internal string Version { get { return _Version; } }
        /// <summary>
        /// Constructor to set the necessary device type information.
        /// </summary>
        /// <param name="name">Device type name may not exceed 50 chars</param>
        /// <param name="vendor">Device type vendor name may not exceed 50 chars</param>
        /// <param name="manufacturerId">Manufacturer id</param>
        /// <param name="version">Make subsequent implementations with different functionality distinguishable</param>
        /// <param name="date">Indicates the release date of a certain Device Type</param>
        public DeviceTypeInfo(string name, string vendor, string manufacturerId, string deviceTypeId, string subDeviceType, DTMACCESS access, string version, System.DateTime date) : this(name, vendor, manufacturerId, CLASSIFICATION.CLASSIFICATION_INVALID, deviceTypeId, subDeviceType, access, version, date)
        {
        }

        private string   _strDeviceTypeName = "";
        private string   _strDeviceTypeVendor = "";
        private string   _strManufacturerId = "";
        private string   _strDeviceTypeId = "";
        private string   _strSubDeviceType = "";
        private string   _strDeviceTypeRev = "";
        private string   _strDDRev = "";
        private string   _Version = "";
        private string   _strIconPath = null;
        private string   _strGSDInfo = "";
        private CLASSIFICATION _Classification = CLASSIFICATION.CLASSIFICATION_INVALID;
        private string _strInformation = "";
        private string _strDescriptor = "";
        /// <summary>
        /// Constructor to set the necessary device type information.
        /// </summary>
        /// <param name="name">Device type name may not exceed 50 chars</param>
        /// <param name="vendor">Device type vendor name may not exceed 50 chars</param>
        /// <param name="manufacturerId">Manufacturer Id</param>
        /// <param name="version">Make subsequent implementations with different functionality distinguishable</param>
        /// <param name="date">Indicates the release date of a certain Device Type</param>
        public DeviceTypeInfo(string name, string vendor, string manufacturerId, CLASSIFICATION classification, string deviceTypeId, string subDeviceType, DTMACCESS access, string version, System.DateTime date)
        {
            _strDeviceTypeName     = name;
            _strDeviceTypeVendor   = vendor;
            _strManufacturerId     = manufacturerId;
            _strDeviceTypeId       = deviceTypeId;
            _strSubDeviceType      = subDeviceType;
            _Access       = access;
            _Version      = version;
            _Date         = date;
            _SuppLanguages = new System.Collections.ArrayList();
            _BusCategories = new System.Collections.ArrayList();
            _Classification = classification;
        }
        /// <summary>
        /// Copy not set device type information from a carrier device type.
        /// </summary>
        /// <param name="devInfo"></param>
        internal void CopyDeviceTypeInfo(DeviceTypeInfo devInfo)
        {
            foreach (string langId in devInfo._SuppLanguages)
            {
                _SuppLanguages.Add(langId);
            }
            foreach (string[] busCat in devInfo._BusCategories)
            {
                _BusCategories.Add(busCat);
            }
            if (_strIconPath == null)
            {
                _strIconPath = devInfo._strIconPath;
            }
            if (_strDeviceTypeVendor == null)
            {
                _strDeviceTypeVendor = devInfo._strDeviceTypeVendor;
            }
        }

        /// <summary>
        /// Adding a supported language to the device type file.
        /// </summary>
        /// <param name="eLangId">Language id</param>
        /// <returns>Sucess or failure (already added)</returns>
        public bool AddLanguage(LANGUAGE_ID eLangId)
        {
            return(AddLanguage(System.Convert.ToString((int)eLangId)));
        }

        /// <summary>
        /// Adding a supported language to the device type file.
        /// </summary>
        /// <param name="strLangId">Language id</param>
        /// <returns>Sucess or failure (already added)</returns>
        public bool AddLanguage(string strLangId)
        {
            bool retVal = false;
            if (!_SuppLanguages.Contains(strLangId))
            {
                _SuppLanguages.Add(strLangId);
                retVal = true;
            }
            return(retVal);
        }

        /// <summary>
        /// Adding a "bus category" to the device type file.
        /// </summary>
        /// <param name="Guid">Global unique identification identifier</param>
        /// <param name="Name">Name for display purpose (support for xml fragment; capital letters must be replaced)</param>
        /// <param name="CommType">Communication type support</param>
        /// <returns>TRue</returns>
        public bool AddBusCategory(string Guid, string Name, COMMTYPE CommType)
        {
            string[] busCategory = new string[3];
            busCategory[0] = Guid;
            busCategory[1] = Name;
            switch(CommType)
            {
                case COMMTYPE.REQUIRED:
                    busCategory[2] = _cstrCommTypeRequired;
                    break;
                case COMMTYPE.SUPPORTED:
                    busCategory[2] = _cstrCommTypeSupported;
                    break;
                case COMMTYPE.BOTH:
                    busCategory[2] = _cstrCommTypeBoth;
                    break;
            }
            _BusCategories.Add(busCategory);
            return(true);
        }
        /// <summary>
        /// Adding a "bus category" to the device type file.
        /// </summary>
        /// <param name="Category">Bus category which is to add.</param>
        /// <param name="CommType">Communication type support</param>
        /// <returns></returns>
        public bool AddBusCategory(BUSCATEGORIES Category, COMMTYPE CommType)
        {
            return(AddBusCategory(BaseFunctions.GetCategoryGUID(Category), BaseFunctions.GetCategoryDescription(Category), CommType));
        }
        /// <summary>
        /// Set device type icon.
        /// </summary>
        /// <param name="strIconPath">Path to device icon (bmp).</param>
        public void SetIcon(string strIconPath)
        {
            _strIconPath = strIconPath;
        }

        /// <summary>
        /// Add GSD file content.
        /// </summary>
        /// <param name="strGSDFilePath">GSD file.</param>
        public void AddGSDFile(string strGSDFilePath)
        {
            if (System.IO.File.Exists(strGSDFilePath) == true)
            {
                System.IO.StreamReader fileGsdInput = new System.IO.StreamReader(strGSDFilePath);
                _strGSDInfo = fileGsdInput.ReadToEnd();
                fileGsdInput.Close();
            }
            else
            {
                _strGSDInfo = "";
            }
        }
        /// <summary>
        /// Get device type element.
        /// </summary>
        /// <param name="xmlDoc">Owner document.</param>
        /// <param name="xmlParent">Parent XmlElement.</param>
        internal void GetDeviceTypeInfo(System.Xml.XmlDocument xmlDoc, System.Xml.XmlElement xmlParent)
        {
            System.Xml.XmlElement xmlRootNode, xmlNode, xmlNodeTmp, xmlCommEntry;
            string sDate = _Date.ToString("yyyy-MM-dd");
            xmlNode = xmlDoc.CreateElement("fdt", "DtmDeviceType", "x-schema:FDTDataTypesSchema.xml");
            if ((_Access == DTMACCESS.MANUF_READ_ONLY) || (_Access == DTMACCESS.MANUF_READ_WRITE))
            {
                xmlNode.SetAttribute("readAccess", "1");
            }
            else
            {
                xmlNode.SetAttribute("readAccess", "0");
            }
            if ((_Access == DTMACCESS.MANUF_WRITE_ONLY) || (_Access == DTMACCESS.MANUF_READ_WRITE))
            {
                xmlNode.SetAttribute("writeAccess", "1");
            }
            else
            {
                xmlNode.SetAttribute("writeAccess", "0");
            }
            if (_strGSDInfo.Length > 0)
            {
                System.Xml.XmlAttribute xmlAttribute = xmlDoc.CreateAttribute("deviceTypeInformation");
                xmlNode.Attributes.Prepend(xmlAttribute);
                xmlAttribute.InnerText = _strGSDInfo;     
            }
            else
            {
                xmlNode.SetAttribute("deviceTypeInformation", _strInformation);
            }
            if (_strManufacturerId.Length > 0)
            {
                xmlNode.SetAttribute("manufacturerId", this._strManufacturerId);
            }
            if (_strDeviceTypeId.Length > 0)
            {
                xmlNode.SetAttribute("deviceTypeId", this._strDeviceTypeId);
            }
            if (_strSubDeviceType.Length > 0)
            {
                xmlNode.SetAttribute("subDeviceType", this._strSubDeviceType);
            }
            if (_Classification != CLASSIFICATION.CLASSIFICATION_INVALID)
            {
                xmlNode.SetAttribute("classificationId", GetClassificationIdName(this._Classification));
            }
            xmlRootNode = (System.Xml.XmlElement)xmlParent.AppendChild(xmlNode);
            xmlNode = xmlDoc.CreateElement("fdt", "VersionInformation", "x-schema:FDTDataTypesSchema.xml");
            xmlNode.SetAttribute("name", _strDeviceTypeName);
            xmlNode.SetAttribute("vendor", _strDeviceTypeVendor);
            xmlNode.SetAttribute("version", _Version);
            xmlNode.SetAttribute("date", sDate);
            xmlRootNode.AppendChild(xmlNode);
            xmlNode = xmlDoc.CreateElement("fdt", "SupportedLanguages", "x-schema:FDTDataTypesSchema.xml");
            xmlNodeTmp = (System.Xml.XmlElement)xmlRootNode.AppendChild(xmlNode);
            foreach (string sLangId in _SuppLanguages)
            {
                xmlNode = xmlDoc.CreateElement("fdt", "LanguageId", "x-schema:FDTDataTypesSchema.xml");
                xmlNode.SetAttribute("languageId", sLangId);
                xmlNodeTmp.AppendChild(xmlNode);
            }
            xmlNode = xmlDoc.CreateElement("fdt", "BusCategories", "x-schema:FDTDataTypesSchema.xml");
            xmlNodeTmp = (System.Xml.XmlElement)xmlRootNode.AppendChild(xmlNode);
            foreach (string[] busCategory in _BusCategories)
            {
                xmlNode = xmlDoc.CreateElement("fdt", "BusCategory", "x-schema:FDTDataTypesSchema.xml");
                xmlNode.SetAttribute("busCategory", busCategory[0]);
                xmlNode.SetAttribute("busCategoryName", busCategory[1]);
                // "both" is written as two communication type entries
                xmlCommEntry = xmlDoc.CreateElement("fdt", "CommunicationTypeEntry", "x-schema:FDTDataTypesSchema.xml");
                if (busCategory[2] == _cstrCommTypeBoth)
                {
                    xmlCommEntry.SetAttribute("communicationType", _cstrCommTypeRequired);
                    xmlNode.AppendChild(xmlCommEntry);
                    xmlCommEntry = xmlDoc.CreateElement("fdt", "CommunicationTypeEntry", "x-schema:FDTDataTypesSchema.xml");
                    xmlCommEntry.SetAttribute("communicationType", _cstrCommTypeSupported);
                }
                else
                {
                    xmlCommEntry.SetAttribute("communicationType", busCategory[2]);
                }
                xmlNode.AppendChild(xmlCommEntry);
                xmlNodeTmp.AppendChild(xmlNode);
            }
            if (_strIconPath != null)
            {
                xmlNode = xmlDoc.CreateElement("fdt", "DeviceIcon", "x-schema:FDTDataTypesSchema.xml");
                xmlNode.SetAttribute("path", _strIconPath);
                xmlRootNode.AppendChild(xmlNode);
            }
        }

        /// <summary>
        /// Converts classification into xml element attribute value.
        /// </summary>
        /// <param name="classification"></param>
        /// <returns></returns>
        private string GetClassificationIdName(CLASSIFICATION classification)
        {
            string classificationString = "dtmSpecific";
            switch (classification)
            {
                case CLASSIFICATION.ACTUATOR:
                    classificationString = "actuator";
                    break;
                case CLASSIFICATION.ANALOG_INPUT:
                    classificationString = "analogInput";
                    break;
                case CLASSIFICATION.ANALOG_OUTPUT:
                    classificationString = "analogOutput";
                    break;
                case CLASSIFICATION.DIGITAL_INPUT:
                    classificationString = "digitalInput";
                    break;
                case CLASSIFICATION.DIGITAL_OUTPUT:
                    classificationString = "digitalOutput";
                    break;
                case CLASSIFICATION.DTM_SPECIFIC:
                    classificationString = "dtmSpecific";
                    break;
                case CLASSIFICATION.ELECTROCHEMICAL_ANALYZER:
                    classificationString = "electrochemicalAnalyser";
                    break;
                case CLASSIFICATION.ENCODER:
                    classificationString = "encoder";
                    break;
                case CLASSIFICATION.FLOW:
                    classificationString = "flow";
                    break;
                case CLASSIFICATION.HMI:
                    classificationString = "hmi";
                    break;
                case CLASSIFICATION.LEVEL:
                    classificationString = "level";
                    break;
                case CLASSIFICATION.NC_RC:
                    classificationString = "nc_rc";
                    break;
                case CLASSIFICATION.POSITIONER:
                    classificationString = "positioner";
                    break;
                case CLASSIFICATION.PRESSURE:
                    classificationString = "pressure";
                    break;
                case CLASSIFICATION.SPEED_DRIVE:
                    classificationString = "speedDrive";
                    break;
                case CLASSIFICATION.TEMPERATURE:
                    classificationString = "temperature";
                    break;
                case CLASSIFICATION.VALVE:
                    classificationString = "valve";
                    break;
            }
            return( classificationString );
        }
        /// <summary>
        /// Converts classification xml element attribute value into CLASSIFICATION.
        /// </summary>
        /// <param name="strClassification"></param>
        /// <returns></returns>
        private CLASSIFICATION GetClassification(string strClassification)
        {
            CLASSIFICATION classification = CLASSIFICATION.DTM_SPECIFIC;
            switch (strClassification)
            {
                case "actuator":
                    classification = CLASSIFICATION.ACTUATOR;
                    break;
                case "analogInput":
                    classification = CLASSIFICATION.ANALOG_INPUT;
                    break;
                case "analogOutput":
                    classification = CLASSIFICATION.ANALOG_OUTPUT;
                    break;
                case "digitalInput":
                    classification = CLASSIFICATION.DIGITAL_INPUT;
                    break;
                case "digitalOutput":
                    classification = CLASSIFICATION.DIGITAL_OUTPUT;
                    break;
                case "dtmSpecific":
                    classification = CLASSIFICATION.DTM_SPECIFIC;
                    break;
                case "electrochemicalAnalyser":
                    classification = CLASSIFICATION.ELECTROCHEMICAL_ANALYZER;
                    break;
                case "encoder":
                    classification = CLASSIFICATION.ENCODER;
                    break;
                case "flow":
                    classification = CLASSIFICATION.FLOW;
                    break;
                case "hmi":
                    classification = CLASSIFICATION.HMI;
                    break;
                case "level":
                    classification = CLASSIFICATION.LEVEL;
                    break;
                case "nc_rc":
                    classification = CLASSIFICATION.NC_RC;
                    break;
                case "positioner":
                    classification = CLASSIFICATION.POSITIONER;
                    break;
                case "pressure":
                    classification = CLASSIFICATION.PRESSURE;
                    break;
                case "speedDrive":
                    classification = CLASSIFICATION.SPEED_DRIVE;
                    break;
                case "temperature":
                    classification = CLASSIFICATION.TEMPERATURE;
                    break;
                case "valve":
                    classification = CLASSIFICATION.VALVE;
                    break;
            }
            return (classification);
        }
    }
}
