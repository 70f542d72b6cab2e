/*
 * Runs the online side of a DTM whose device exposes a web server. It establishes the FDT
 * connection, derives the server's base URL, fetches the server's configuration, and hands
 * parameter upload and download to the device driver on pool threads. Control follows the DTM
 * module's state changes: OnInitialized subscribes OnStateChange, which swaps XML converters, sets
 * the HART tag and address, starts ConnectRequest, and later reads configuration.xml from the base
 * URL built in the connect-response handler. The base URL, last configuration and finished flag
 * are read by other classes through internal properties. OnOnlineInitializationFinished fires when
 * the web-server step ends, successfully or not.
 */
namespace DDFDTFrameWork
{
    using System;
    using ZenbeFen.BaseDefinitions;
    using ZenbeFen.Communication;
    using ZenbeFen.Communication.Hart;
    using DeviceDriverAccess;
    using CyleNor;
    using System.Runtime.InteropServices;
    using System.Net;
    using System.Text;
    using System.IO;
    using System.Threading;
    using System.Xml;

    /// <summary>Definition of IOnline interface</summary>
    [ComVisible(false)]
    public class DDFDTFrameWorkComm : CWBaseDeviceComm
    {
        #region constants

        /// <summary>Tag identifier of DTM Variable</summary>
        private const string _cstrTagId = "var_long_tag";

        /// <summary>Uri for upload configuration from device</summary>
        private const string _cstrUploadParameterId = "var_upload_uri";

        /// <summary>Uri for download configuration from device</summary>
        private const string _cstrDownloadParameterId = "var_download_uri";

        /// <summary>Uri for Online parameterization gui</summary>
        private const string _cstrOnlineParameterizeGuiURI = "index.html";

        /// <summary>Default Uri for configuration xml</summary>
        private const string _cstrConfigurationURI = "configuration.xml";

        /// <summary>Default text encodin</summary>
        public const string _cstrTextEncoding = "windows-1252";

        /// <summary>Maximum number of attempts checking web server</summary>
        private const int _ciWebServerTestMax = 15;

        /// <summary>Timeout web server test request</summary>
        private const int _ciWebServerTestTimeOut = 2000;

        /// <summary>Configuration for web server test</summary>
        private const string _cstrWebServerTestURI = "configuration.xml";

        #endregion constants

        #region public and internal variables

        /// <summary>Upload / download flag</summary>
        private bool _bUpDownloadCancelSuccess = false;

        /// <summary>Device configuration</summary>
        private string _strDeviceConfiguration = string.Empty;

        /// <summary>Base url of device web server</summary>
        private string _strUrlBase = string.Empty;

        /// <summary>Get device configuration</summary>
        internal string DeviceConfiguration
        {
            get
            {
                return _strDeviceConfiguration;
            }
        }

        /// <summary>Base Url of device web server</summary>
        internal string UrlBase
        {
            get
            {
                return _strUrlBase;
            }
        }

        /// <summary>Delegate OnOnlineInitializationFinished</summary>
        public delegate void delOnOnlineInitializationFinished();

        /// <summary>OnOnlineInitializationFinished</summary>
        public event delOnOnlineInitializationFinished OnOnlineInitializationFinished;

        /// <summary>Flag wether online initialization is finished</summary>
        private bool _bOnlineInitializationFinished = false;

        #endregion public and internal variables

        #region constructors

        /// <summary>DDFDTFrameWork communication class creator</summary>
        public DDFDTFrameWorkComm()
        {
            // The web-proxy CDI converter is the default, and OnStateChange may later replace it
            // with the TCP/IP converter.
            SetXMLConverter = new CWCDICommXmlConverter();
        }

        #endregion constructors

        #region handle IOnline functions

        /// <summary>Is called after module and communication interface is initialized.</summary>
        protected override void OnInitialized()
        {
            // The handler is added here and removed again when the module reaches the TERMINATED
            // state.
            DTMModule.Delegates.DelegateStateChanged += new DelegateStateChanged(OnStateChange);
            // The FDT-side transaction manager works over the frame's communication object, and
            // HARTAddTransaction routes requests through it.
            SetTransactionManager(new CWTransactionManagerFDT(FdtCommunication, DTMModule));
            base.OnInitialized();
        }

        /// <summary>Query a Download-Queue from the DTM Device class</summary>
        /// <param name="invokeID">invokation id for later calling the OnDownloadFinished event</param>
        /// <param name="TDownload">Return object for the download queue</param>
        /// <param name="TCallback">Callback object to notify of finished download</param>
        /// <remarks>Called when Parameter.OnDownload is called. Cancel is indicated by TCanellation queue having one element or more</remarks>
        public override void GetDownloadTransactions(string invokeID, ref ZenbeFen.Communication.TransactionQueue TDownload, ref ZenbeFen.Communication.ITransactionCallback TCallback)
        {
            // Returns at once without filling TDownload or TCallback. The driver download runs on
            // a pool thread, and completion is reported later through OnDownloadFinished with the
            // same invokeID.
            CallUpDownloadContainer cUpDown = new CallUpDownloadContainer(DTMModule, invokeID);
            ThreadPool.QueueUserWorkItem(new WaitCallback(OnPerformDownload), cUpDown);
        }

        /// <summary>Query a Upload-Queue from the DTM Device class</summary>
        /// <param name="invokeID">invokation id for later calling the OnUploadfinished event</param>
        /// <param name="TUpload">Return object for the upload queue</param>
        /// <param name="TCallback">Callback object to notify of finished upload</param>
        /// <remarks>Called when Parameter.OnUpload is called. Cancel is indicated by TCanellation queue having one element or more</remarks>
        public override void GetUploadTransactions(string invokeID, ref ZenbeFen.Communication.TransactionQueue TUpload, ref ZenbeFen.Communication.ITransactionCallback TCallback)
        {
            CallUpDownloadContainer cUpDown = new CallUpDownloadContainer(DTMModule, invokeID);
            // Returns at once without filling the queue or callback. The driver upload runs on a
            // pool thread and later reports through OnUploadFinished with this invokeID.
            ThreadPool.QueueUserWorkItem(new WaitCallback(OnPerformUpload), cUpDown);
        }

        /// <summary>Query a Validation-Queue from the DTM Device class</summary>
        /// <param name="TValidation">Return object for the validation queue</param>
        /// <param name="TCallback">Callback object to notify of finished validation</param>
        /// <returns>True, if validation is supported</returns>
        /// <remarks>Called when Parameter.OnValidation is called. Cancel is indicated by TCanellation queue having one element or more</remarks>
        public override bool GetValidationTransactions(ref ZenbeFen.Communication.TransactionQueue TValidation, ref ZenbeFen.Communication.ITransactionCallback TCallback)
        {
            // Reports validation as supported without queueing any transactions.
            return true;
        }

        /// <summary>HandleIFdtCommunicationEvent_OnDisconnectResponse</summary>
        /// <remarks>Handles OnDisconnectResponse of IFdtCommunicationEvents</remarks>
        protected override void HandleIFdtCommunicationEvent_OnDisconnectResponse(bool bSuccess, string response)
        {
            // The online GUI URI variable is emptied only when the disconnect succeeded, and
            // _strUrlBase keeps its last value.
            base.HandleIFdtCommunicationEvent_OnDisconnectResponse(bSuccess, response);
            if (bSuccess)
            {
                DDFDTFrameWorkMain dtmModule = DTMModule as DDFDTFrameWorkMain;
                if (dtmModule != null)
                {
                    dtmModule.WriteValueToVariable("var_online_gui_uri", string.Empty);
                }
            }
        }

        /// <summary>HandleIDtmOnlineParameter_CancelAction</summary>
        /// <remarks>Handles OnCancelAction of IDtmOnlineParameter</remarks>
        protected override bool HandleIDtmOnlineParameter_CancelAction(string invokeId)
        {
            base.HandleIDtmOnlineParameter_CancelAction(invokeId);
            // The flag is set before the driver is told to cancel. When the blocked Perform call
            // on the pool thread returns, the worker sees the flag and does not raise the finished
            // event.
            _bUpDownloadCancelSuccess = true;
            ((IDriverManagement)((CyleNor.DDDeviceDTM)DTMModule).DeviceDriver).CancelUpDownload();
            // The cancel is reported as accepted regardless of what the driver does.
            return true;
        }

        /// <summary>HandleIFdtCommunicationEvent_OnConnectResponse</summary>
        /// <remarks>Handles OnConnectResponse of IFdtCommunicationEvents</remarks>
        protected override void HandleIFdtCommunicationEvent_OnConnectResponse(bool bConnectSuccessful, ZenbeFen.Communication.BaseCommConnectInfo CInfo)
        {
            // On failure, only an error message is raised and the base URL keeps its previous
            // value.
            base.HandleIFdtCommunicationEvent_OnConnectResponse(bConnectSuccessful, CInfo);
            if (!bConnectSuccessful)
            {
                DTMModule.Events.OnErrorMessage("Connection to device couldn't be established");
                return;
            }
            // evaluate base url from internal xml converter
            if (XMLConverter is CWCDICommXmlConverter)
            {
                // In the web-proxy case, the URL and port from the connect response are joined, so
                // host h and port 8080 give h:8080/.
                _strUrlBase = ((CWCDICommXmlConverter)XMLConverter).TcpUri + ":" +
                    ((CWCDICommXmlConverter)XMLConverter).TcpPort + "/";
            }
            else
            {
                // Any other converter is taken to be the TCP/IP one, and its address is joined
                // with the fixed port 80, not with its TcpPort.
                _strUrlBase = ((CWCDITCPIPCommXmlConverter)XMLConverter).TcpUri + ":80/";
            }
            // add http protocol
            if (_strUrlBase.IndexOf("://") < 0)
            {
                _strUrlBase = "HTTP://" + _strUrlBase;
            }
        }

        #endregion handle IOnline functions

        #region handle state changes

        /// <summary>OnStateChange</summary>
        /// <remarks>Interface implementation for state change of main document</remarks>
        private void OnStateChange(FDT_STATE oldState, FDT_STATE newState)
        {
            switch (newState)
            {
            // Entering CONNECT installs a new web-proxy converter, dropping any TCP/IP converter
            // and address from an earlier session.
            case FDT_STATE.FDT_STATE_CONNECT:
                {
                    // connect device
                    SetXMLConverter = new CWCDICommXmlConverter();
                }
                break;

            case FDT_STATE.FDT_STATE_CONNECT_WEBSERVER:
                {
                    // set converter for CDI or CDI_TCPIP as ID varies
                    bool bProtocolFound = false;
                    // A TCP/IP converter is built up front but only installed if the frame lists
                    // its bus category.
                    CWCDITCPIPCommXmlConverter cwTCPIPXMLConverter = new CWCDITCPIPCommXmlConverter();
                    string supportedProtocols = FdtCommunication.GetSupportedProtocols();
                    XmlDocument xmlSupportedProtocols = new XmlDocument();
                    // With a null resolver, LoadXml does not fetch external resources that the
                    // document references.
                    xmlSupportedProtocols.XmlResolver = null;
                    xmlSupportedProtocols.LoadXml(supportedProtocols);
                    XmlNamespaceManager xmlSupportedProtocolsMgr = new XmlNamespaceManager(xmlSupportedProtocols.NameTable);
                    DDFDTFrameWorkMain.InitializeXMLNSManager(ref xmlSupportedProtocolsMgr, xmlSupportedProtocols.DocumentElement, "x");
                    XmlNodeList xnNodes = xmlSupportedProtocols.SelectNodes("//x:FDT/fdt:BusCategories/fdt:BusCategory", xmlSupportedProtocolsMgr);
                    foreach (XmlNode xnNode in xnNodes)
                    {
                        if (xnNode.Name == "fdt:BusCategory" && ((XmlElement)xnNode).HasAttribute("busCategory"))
                        {
                            // Both sides are upper-cased before comparing. The first match
                            // installs the TCP/IP converter and ends the scan, and with no match
                            // the converter set before stays active.
                            if (xnNode.Attributes["busCategory"].Value.ToUpper() == cwTCPIPXMLConverter.ProtocolId.ToUpper())
                            {
                                SetXMLConverter = cwTCPIPXMLConverter;
                                bProtocolFound = true;
                                break;
                            }
                        }
                    }
                    // set unique hart tag
                    CWHartCommXmlConverter hartConverter = XMLConverter as CWHartCommXmlConverter;
                    // The tag is applied to whichever converter is now active, because both derive
                    // from the HART converter. It has to be in place before ConnectRequest below
                    // builds the request.
                    DDFDTFrameWorkMain dtmModule = DTMModule as DDFDTFrameWorkMain;
                    if (dtmModule != null && hartConverter != null)
                    {
                        hartConverter.HARTTag = dtmModule.ReadVariableStringValue(_cstrTagId);
                    }
                    if (dtmModule != null)
                    {
                        // Address and port are written to the local TCP/IP converter object, which
                        // is only the active converter when a match was found.
                        if (bProtocolFound)
                        {
                            // set converter for TCPIP
                            cwTCPIPXMLConverter.TcpUri = dtmModule.ReadVariableStringValue("var_ip_address");
                            cwTCPIPXMLConverter.TcpPort = dtmModule.ReadVariableStringValue("var_ip_port");
                        }
                    }
                    // connect device only if device has already been idle
                    if (oldState == FDT_STATE.FDT_STATE_IDLE)
                    {
                        // Connecting only starts on the transition from IDLE. Entering this state
                        // from any other state only reconfigures the converter.
                        ConnectRequest();
                    }
                }
                break;

            case FDT_STATE.FDT_STATE_RETRIEVE_WEBSERVER_DATA:
                {
                    // The configuration is only fetched when coming from DOWNLOAD. Any other path
                    // finishes initialization at once, and this break leaves the switch, so the
                    // event is raised only once.
                    if (oldState != FDT_STATE.FDT_STATE_DOWNLOAD)
                    {
                        // no webserver access from any other state
                        RaiseOnOnlineInitializationFinished();
                        break;
                    }

                    // upload configuration from web server 
                    string strUpload = string.Empty;
                    string strDownload = string.Empty;
                    // The configuration and GUI addresses are all relative to the base URL set by
                    // the connect-response handler.
                    string strConfigurationURI = _strUrlBase + _cstrConfigurationURI;
                    string strOnlineGuiURI = _strUrlBase + _cstrOnlineParameterizeGuiURI;
                    string strDeviceConfigurationURI = _strUrlBase + _cstrConfigurationURI;
                    string strXMLConfiguration = string.Empty;
                    string strStatus = null;
                    int i;
                    // Makes up to 15 attempts, each with a 2000 ms timeout, so a silent server can
                    // take about 30 seconds before giving up. The loop stops at the first success.
                    for (i = 0; i < _ciWebServerTestMax; i++)
                    {
                        if (HttpGet(strConfigurationURI, _ciWebServerTestTimeOut, out strXMLConfiguration, out strStatus))
                        {
                            break;
                        }
                    }
                    // i only reaches the maximum when every attempt failed. An error is then shown
                    // and initialization still counts as finished.
                    if (i == _ciWebServerTestMax)
                    {
                        DTMModule.Events.OnErrorMessage( "Failed to connect to web server!");
                        RaiseOnOnlineInitializationFinished();
                        break;
                    }
                
                    // read device configuration
                    if (strConfigurationURI != strDeviceConfigurationURI)
                    {
                        if (!HttpGet(strDeviceConfigurationURI, out strXMLConfiguration, out strStatus))
                        {
                            strXMLConfiguration = null;
                            DTMModule.Events.OnErrorMessage( "Failed to read configuration from device!");
                        }
                    }
                    // Functions are only recalculated when a non-empty configuration differs from
                    // the stored one, so fetching an unchanged file again does not trigger it.
                    if (strXMLConfiguration != null && strXMLConfiguration != string.Empty && _strDeviceConfiguration !=
                        strXMLConfiguration)
                    {
                        // update device functions
                        _strDeviceConfiguration = strXMLConfiguration;
                        DTMModule.RecalculateFunctions(true);
                    }

                    // evaluate device configuration
                    DDFDTFrameWorkMain dtmModuleClass = DTMModule as DDFDTFrameWorkMain;
                    if (dtmModuleClass != null)
                    {
                        XmlDocument xmlConfiguration = null;
                        // The stored configuration is validated against
                        // DeviceConfigurationSchema.xsd in the DTM data path. If it is empty or
                        // invalid, the defaults are written below: empty upload and download URIs
                        // and the base URL plus index.html.
                        if (DeviceConfiguration != null && DeviceConfiguration != string.Empty &&
                            dtmModuleClass.ReadAndValidateXML(DeviceConfiguration,
                            Path.Combine(dtmModuleClass.DtmDataPath, "DeviceConfigurationSchema.xsd"), ref xmlConfiguration))
                        {
                            // read configuration store datapath
                            XmlNamespaceManager oNSMgr = new XmlNamespaceManager(xmlConfiguration.NameTable);
                            dtmModuleClass.InitializeXMLNSManager(ref oNSMgr, xmlConfiguration.DocumentElement);
                            // Errors while reading the configuration are swallowed, and whatever
                            // values were already set stay in place.
                            try
                            {
                                // gui uri
                                XmlNode xnStandardFcts = xmlConfiguration.SelectSingleNode("//x:StandardFunction[@functionId='2']", oNSMgr);
                                // A StandardFunction with functionId 2 may supply a guiURI,
                                // relative to the base URL, that replaces index.html.
                                if (xnStandardFcts != null)
                                {
                                    XmlElement standardFcts = xnStandardFcts as XmlElement;
                                    if (standardFcts != null)
                                    {
                                        string strOnlineGuiUri = null;
                                        if (DDFDTFrameWorkMain.GetAttrString(standardFcts, "guiURI", out strOnlineGuiUri) && strOnlineGuiUri != null)
                                        {
                                            strOnlineGuiURI = _strUrlBase + strOnlineGuiUri;
                                        }
                                    }
                                }
                                // The DataExchange element's uploadURI and downloadURI, when
                                // present, are made absolute by prefixing the base URL. A missing
                                // one leaves that value empty.
                                XmlNode xnAppDataCollection = xmlConfiguration.SelectSingleNode("//x:DataExchange", oNSMgr);
                                if (xnAppDataCollection != null)
                                {
                                    XmlElement collapp = xnAppDataCollection as XmlElement;
                                    if (collapp != null)
                                    {
                                        string strAppDataCollectionURI = null;
                                        if (DDFDTFrameWorkMain.GetAttrString(collapp, "uploadURI", out strAppDataCollectionURI) && strAppDataCollectionURI != null)
                                        {
                                            strUpload = _strUrlBase + strAppDataCollectionURI;                                           
                                        }
                                        if (DDFDTFrameWorkMain.GetAttrString(collapp, "downloadURI", out strAppDataCollectionURI) && strAppDataCollectionURI != null)
                                        {
                                            strDownload = _strUrlBase + strAppDataCollectionURI;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // set parameter
                        dtmModuleClass.WriteValueToVariable(_cstrUploadParameterId, strUpload);
                        // These variables are written even when the configuration was missing or
                        // invalid, so earlier values are replaced by the defaults.
                        dtmModuleClass.WriteValueToVariable(_cstrDownloadParameterId, strDownload);
                        dtmModuleClass.WriteValueToVariable("var_online_gui_uri", strOnlineGuiURI);
                    }
                }
                // Reached after a successful web-server read, and also when DTMModule is not a
                // DDFDTFrameWorkMain.
                RaiseOnOnlineInitializationFinished();
                break;

            case FDT_STATE.FDT_STATE_TERMINATED:
                // Clears the finished flag and removes the handler. A new delegate for the same
                // method and instance is enough for -= to remove the one added in OnInitialized.
                _bOnlineInitializationFinished = false;
                // unregister state change handler
                DTMModule.Delegates.DelegateStateChanged -= new DelegateStateChanged(OnStateChange);
                break;

            default:
                {
                    // Every state without its own case clears the finished flag, while CONNECT and
                    // CONNECT_WEBSERVER leave it as it is.
                    _bOnlineInitializationFinished = false;
                    break;
                }
            }
        }

        #endregion handle state changes

        #region handle uploads
        /// <summary>Calls upload of device data</summary>
        /// <remarks>DTM device class explicitly needs parameter strings as objects!</remarks>
        private void OnPerformUpload(object o)
        {
            // Runs on a pool thread. The cancel flag is cleared before the blocking driver call,
            // so only a cancel that arrives during this upload suppresses OnUploadFinished.
            string invokeID = (o as CallUpDownloadContainer).m_invokeID;
            _bUpDownloadCancelSuccess = false;

            // upload from device
            bool bUploadOk = ((IDriverManagement)((o as CallUpDownloadContainer).m_DTMModule as DDDeviceDTM).DeviceDriver).PerformUploadFromDevice();
            if (!_bUpDownloadCancelSuccess)
            {
                ((o as CallUpDownloadContainer).m_DTMModule as DDDeviceDTM).Events.OnUploadFinished(invokeID, bUploadOk);
            }
            // Reset afterwards, so a cancel does not carry over to the next operation.
            _bUpDownloadCancelSuccess = false;
        }

        /// <summary>Calls download of device data</summary>
        /// <remarks>DTM device class explicitly needs parameter strings as objects!</remarks>
        private void OnPerformDownload(object o)
        {
            // Mirrors OnPerformUpload: a cancel during the driver download suppresses
            // OnDownloadFinished, and the flag is cleared before and after.
            string invokeID = (o as CallUpDownloadContainer).m_invokeID;
            _bUpDownloadCancelSuccess = false;
            // download to device
            bool bDownloadOk = ((IDriverManagement)((o as CallUpDownloadContainer).m_DTMModule as DDDeviceDTM).DeviceDriver).PerformDownloadToDevice();
            if (!_bUpDownloadCancelSuccess)
            {
                ((o as CallUpDownloadContainer).m_DTMModule as DDDeviceDTM).Events.OnDownloadFinished(invokeID, bDownloadOk);
            }
            _bUpDownloadCancelSuccess = false;
        }

        #endregion handle uploads

        #region hart DDExpert interface implementation

        /// <summary>HART_MakeTransaction</summary>
        /// <remarks>Used by compiled DDExpert DD Driver</remarks>
        internal HARTTransactionInfo HARTMakeTransaction(long cmd, byte[] requestdata)
        {
            // Each transaction gets a new lower-case GUID as its ID and the communication
            // reference current at that moment.
            HARTTransactionInfo ti = new HARTTransactionInfo(Guid.NewGuid().ToString().ToLower(),
                CommunicationReference, cmd, requestdata);
            ti.ContextInfo = new BaseContextInfo();
            return ti;
        }

        /// <summary>HART_AddTransaction</summary>
        /// <remarks>Used by compiled DDExpert DD Driver</remarks>
        internal bool HARTAddTransaction(long cmd, byte[] requestdata, ITransactionCallback callback)
        {
            bool bOk = false;
            Tracer.TraceIn();
            bOk = TransactionManager.TransactionRequest(HARTMakeTransaction(cmd, requestdata), callback);
            Tracer.TraceOut();
            return bOk;
        }

        /// <summary>HttpGet</summary>
        /// <remarks>Used by compiled DDExpert DD Driver</remarks>
        internal bool HttpGet(string uri, int iTimeOutMs, out string getData, out string res)
        {
            bool bSuccessFull = true;
            res = string.Empty;
            getData = string.Empty;
            try
            {
                // Only an http URL with a nonzero timeout uses HttpWebRequest with HTTP/1.0 and
                // that timeout. Other schemes and the zero timeout of the two-argument overload go
                // through WebClient.
                if (uri.ToUpper().StartsWith("HTTP:") && iTimeOutMs != 0)
                {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                    req.ProtocolVersion = HttpVersion.Version10;
                    req.Timeout = iTimeOutMs;
                    HttpWebResponse response;
                    response = (HttpWebResponse)req.GetResponse();
                    Stream stream = response.GetResponseStream();
                    // The timed path decodes with StreamReader defaults (UTF-8 with
                    // byte-order-mark detection), while the WebClient path always decodes as
                    // windows-1252.
                    StreamReader sr = new StreamReader(stream);
                    getData = sr.ReadToEnd();
                    response.Close();
                }
                else
                {
                    WebClient req = new WebClient();
                    getData = Encoding.GetEncoding(_cstrTextEncoding).GetString(req.DownloadData(uri));
                }
            }
            catch (Exception e)
            {
                // Any failure, including a timeout or an HTTP error status, returns false with the
                // exception text in res.
                bSuccessFull = false;
                res = e.ToString();
            }
            return bSuccessFull;
        }

        /// <summary>HttpGet</summary>
        /// <remarks>Used by compiled DDExpert DD Driver</remarks>
        internal bool HttpGet(string uri, out string getData, out string res)
        {
            // A zero timeout sends even http URLs through the WebClient branch.
            return this.HttpGet(uri, 0, out getData, out res);
        }

        #endregion hart DDExpert interface implementation
        /// <summary>Raises the OnOnlineInitializationFinished event</summary>
        private void RaiseOnOnlineInitializationFinished()
        {
            // The flag is set before listeners run, so a handler reading
            // IsOnlineInitializationFinished already sees true. Copying the delegate to a local
            // keeps the null check and the call on the same instance.
            _bOnlineInitializationFinished = true;
            delOnOnlineInitializationFinished dlgTemp =
                this.OnOnlineInitializationFinished;
            if (dlgTemp != null)
            {
                dlgTemp();
            }
        }

        /// <summary>Get wether online initialization is finished</summary>
        internal bool IsOnlineInitializationFinished
        {
            get
            {
                return _bOnlineInitializationFinished;
            }
        }
    }

    /// <summary>CHelper class to minimize overhead for transaction callbacks</summary>
    [ComVisible(false)]
    public class CallUpDownloadContainer
    {
        #region variables

        /// <summary>DeviceDTM object</summary>
        public object m_DTMModule;

        /// <summary>invoke id (used to identify call)</summary>
        public string m_invokeID;

        #endregion variables

        /// <summary>Constructor</summary>
        public CallUpDownloadContainer(object DTMModule, string invokeID)
        {
            // The module is held as object, and the worker methods cast it to DDDeviceDTM.
            m_DTMModule = DTMModule;
            m_invokeID = invokeID;
        }
    }
}
