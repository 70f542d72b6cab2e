namespace DDFDTFrameWork
{
    using ZenbeFen.BaseDefinitions;
    using ZenbeFen.Communication;
    using ZenbeFen.Communication.Hart;
    using System;
    using System.Xml;

    /// <summary>Definition of CWCDITCPIPCommXmlConverter class</summary>
    public class CWCDITCPIPCommXmlConverter : CWHartCommXmlConverter
    {
        #region constants

        /// <summary>Converter schema for communication</summary>
        private const string CSCHEMA_COMMUNICATION = "FDTCDITCPIPCommunicationSchema.xml";

        /// <summary>Busgategory of interface</summary>
        private const string CBUSCATEGORY_CDI_TCPIP = "803C6465-57C1-4649-B4B8-90114CC34A85";

        /// <summary>Protocol names</summary>
        private const string CPROTOCOL_NAME_CDI_TCPIP = "CDI_TCPIP";

        /// <summary>ConnectResponse attribute address</summary>
        private const string CCONNECTRESPONSE_ATTRIBUTE_ADDR = "deviceIpAddress";

        /// <summary>ConnectResponse attribute port</summary>
        private const string CCONNECTRESPONSE_ATTRIBUTE_PORT = "devicePortNumber";

        #endregion constants

        #region internal variables

        /// <summary>TCP Uri</summary>
        private string _sTcpUri = "0.0.0.0";

        /// <summary>TCP Port</summary>
        private string _sTcpPort = "80";

        #endregion internal variables
        
        #region constructors

        /// <summary>CWCDITCPIPCommXmlConverter is the constructor of the CWCDITCPIPCommXmlConverter object</summary>
        public CWCDITCPIPCommXmlConverter() : base()
        {
        }

        #endregion constructors

        #region base xml converter functions
        /// <summary>ConvertConnectRequest converts from a given device address to the connect request</summary>
        public override string ConvertConnectRequest(object objAddress)
        {
            string strXML = "<?xml version=\"1.0\"?>" +
                                "<FDT xmlns=\"x-schema:FDTCDITCPIPCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">" +
                                    "<ConnectRequest fdt:tag=\"" + HARTTag + "\" deviceIpAddress=\"" + _sTcpUri + "\"" +
                                    " devicePortNumber=\"" + _sTcpPort + "\"></ConnectRequest>" +
                                "</FDT>";
            return strXML;
        }

        /// <summary>Parse CI answer</summary>
        public override bool ConvertConnectResponse(string strConnectResponse, ref BaseCommConnectInfo connectInfo)
        {
            // The base parse runs first. Only on success do the address and port echoed in the
            // response replace the values that were sent.
            bool bReturn = base.ConvertConnectResponse(strConnectResponse, ref connectInfo);
            if (bReturn)
            {
                // If either attribute is absent or the response does not parse, that field becomes
                // null and the connect is reported as failed. The old value is not restored, and
                // string concatenation turns null into an empty attribute value in a later connect
                // request.
                _sTcpPort = GetAttrFromConnectResponse(strConnectResponse, CCONNECTRESPONSE_ATTRIBUTE_PORT);
                _sTcpUri = GetAttrFromConnectResponse(strConnectResponse, CCONNECTRESPONSE_ATTRIBUTE_ADDR);
                bReturn = (_sTcpUri != null && _sTcpPort != null);
            }
            return bReturn;
        }

        /// <summary>ConvertDisconnectRequest for communication handles CI answer</summary>
        public override string ConvertDisconnectRequest(string strCommunicationReference)
        {
            // Same root and namespaces as the connect request, plus the communication reference
            // attribute frame from the HART helper.
            string strXML = "<?xml version=\"1.0\"?>" +
                                "<FDT xmlns=\"x-schema:FDTCDITCPIPCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">" +
                                    "<DisconnectRequest" + CWHartCommXmlConverter.BuildHARTCommunicationReferenceAttributeFrame(
                                        strCommunicationReference) + ">" +
                                    "</DisconnectRequest>" +
                                "</FDT>";
            return strXML;
        }

        /// <summary>ConvertDisconnectRequest overloaded</summary>
        public override string ConvertDisconnectRequest(BaseDisconnectInfo disconnectInfo)
        {
            // Delegates to the string overload, so both entry points build the same XML.
            return ConvertDisconnectRequest(disconnectInfo.CommunicationReference);
        }

        /// <summary>Parse CI answer</summary>
        public override bool ConvertDisconnectResponse(string strDisconnectResponse, ref BaseDisconnectInfo disconnectInfo)
        {
            // The base converter parses first. Only an accepted response is loaded again and
            // searched for a CommunicationError element.
            bool bReturn = base.ConvertDisconnectResponse(strDisconnectResponse, ref disconnectInfo);
            if (bReturn)
            {
                try
                {
                    // cw code has bugs, process answer
                    XmlSeeker xml = new XmlSeeker(strDisconnectResponse);
                    XmlNode node = xml.SelectSingleNode("//x:FDT/fdt:CommunicationError");
                    if (node != null)
                    {
                        bReturn = false;
                    }
                }
                catch (Exception)
                {
                }
            }
            return true;
        }

        /// <summary>
        /// GetAttrFromConnectResponse
        /// Helper function to extract an attribute from the connect response
        /// </summary>
        private string GetAttrFromConnectResponse(string strConnect, string strAttrId)
        {
            // Returns null for a parse exception, a missing ConnectResponse or a missing
            // attribute, and ConvertConnectResponse treats null as failure.
            string ret = null;
            try
            {
                XmlSeeker xml = new XmlSeeker(strConnect);
                // Only the first ConnectResponse under the FDT root is examined.
                XmlNode node = xml.SelectSingleNode("//x:FDT/x:ConnectResponse");
                if (node != null)
                {
                    XmlNode attrNode = node.Attributes.GetNamedItem(strAttrId);
                    if (attrNode != null)
                    {
                        ret = attrNode.InnerText;
                    }
                }
            }
            catch
            {
                ret = null;
            }
            return ret;
        }

        /// <summary>Get or set TCP uri</summary>
        public string TcpUri
        {
            get
            {
                // OnStateChange sets this from a module variable before connecting, and an
                // accepted connect response then replaces it.
                return _sTcpUri;
            }
            set
            {
                // There is no validation, and the value goes into the connect request text
                // unchanged.
                _sTcpUri = value;
            }
        }

        /// <summary>Get or set TCP port</summary>
        public string TcpPort
        {
            get
            {
                return _sTcpPort;
            }
            set
            {
                // Like TcpUri, this is set from a module variable before connecting and inserted
                // into the request as it stands.
                _sTcpPort = value;
            }
        }

        #endregion base xml converter functions


        #region ICWCommXMLConverter events and properties

        /// <summary>ProtocolId of converter</summary>  
        public override string ProtocolId
        {
            get
            {
                // DDFDTFrameWorkComm compares this against each busCategory attribute after
                // upper-casing both, so letter case does not matter.
                return CBUSCATEGORY_CDI_TCPIP;
            }
        }

        /// <summary>SDKProtocolName of communication xml converter</summary>
        public override string SDKProtocolName
        {
            get
            {
                // The protocol name reported to the SDK for this converter.
                return CPROTOCOL_NAME_CDI_TCPIP;
            }
        }

        /// <summary>AddProtocolSchemas called by FDT for adding protocl schemas</summary>
        public override void AddProtocolSchemas()
        {
            // The key is the x-schema: form used in the xmlns of the messages above, mapped to the
            // bare schema file name.
            AddSchema("x-schema:" + CSCHEMA_COMMUNICATION, CSCHEMA_COMMUNICATION);
        }

        #endregion ICWCommXmlConverter events and properties
    }
}
