/*
 * Abstract base for converting the DTM's own communication objects to and from the FDT XML of one
 * protocol. Initialize stores the schema path, empties the schema table and calls the subclass's
 * AddProtocolSchemas, which fills it through AddSchema; Validate later reads that table. The
 * default response handlers parse the parent's answer with XmlSeeker, copy the response text into
 * the info object and map communicationError names to COMMUNICATION_ERROR. Subclasses supply
 * request building and the SDK conversions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication.XmlProvider;
using ZenbeFen.Tracer;

namespace ZenbeFen.Communication
{
    /// <summary>
    /// Converts between the DTM's communication objects and the FDT XML of one protocol (connect, transaction, disconnect).
    /// </summary>
    public abstract class BaseCommXMLConverter
    {
        /// <summary>
        /// Maps a namespace URI to the full path of its schema file; AddSchema for a namespace
        /// already present replaces the earlier path.
        /// </summary>
        private readonly Dictionary<string, string> _Schemas = new Dictionary<string, string>();
        private string _strSchemaPath = "";
        /// <summary>
        /// A tracer of its own is used until SetTracer supplies another, so Tracer is not null when
        /// no tracer has been set.
        /// </summary>
        private CWTracer _Tracer = new CWTracer();
        private BaseCommXmlProvider _CommXmlProvider;

        public abstract string ProtocolId { get; }
        public abstract string SDKProtocolName { get; }
        /// <summary>Registers the schemas of the protocol with <see cref="AddSchema"/>.</summary>
        public abstract void AddProtocolSchemas();

        public abstract string ConvertConnectRequest(object objAddress);
        public abstract bool ConvertTransactionRequest(string strCommunicationReference, BaseTransactionInfo transactionInfo);
        public abstract string ConvertDisconnectRequest(string strCommunicationReference);
        public abstract bool ConvertSDKTransactionRequest(object oData, out BaseTransactionInfo TInfo);
        public abstract bool ConvertSDKTransactionResponse(BaseTransactionInfo TBaseInfo, object oProtocolData);

        protected CWTracer Tracer { get { return _Tracer; } }

        /// <summary>Provides the parameter documents of SetParameters/GetParameters.</summary>
        public virtual BaseCommXmlProvider CommXmlProvider
        {
            get
            {
                // Created on first read and the same instance is returned afterwards; a subclass
                // can override the property to supply its own provider.
                if (_CommXmlProvider == null)
                    _CommXmlProvider = new BaseCommXmlProvider();
                return _CommXmlProvider;
            }
        }

        /// <summary>Sets the frame's schema path and loads the protocol schemas.</summary>
        public void Initialize(string strSchemaPath, string strDataPath)
        {
            _strSchemaPath = strSchemaPath ?? "";
            // Clearing first means a second Initialize with another path rebuilds every entry
            // against the new path instead of keeping stale ones.
            _Schemas.Clear();
            AddProtocolSchemas();
        }

        internal void SetTracer(CWTracer tracer)
        {
            // A null tracer is ignored and the current one stays.
            if (tracer != null)
                _Tracer = tracer;
        }

        protected void AddSchema(string strNamespace, string strFileName)
        {
            // The file name is joined to the schema path given to Initialize; if that name is
            // itself a rooted path, Path.Combine returns it unchanged.
            _Schemas[strNamespace] = Path.Combine(_strSchemaPath, strFileName);
        }

        /// <summary>
        /// True if the document is well-formed and valid against those registered schemas of its namespaces that are XSD files
        /// (the FDT 1.x x-schema files are XDR, which cannot be checked here).
        /// </summary>
        protected bool Validate(string strXml)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities the document
                // refers to.
                doc.XmlResolver = null;
                doc.LoadXml(strXml);
                XmlSchemaSet schemas = new XmlSchemaSet();
                foreach (XmlAttribute attr in doc.DocumentElement.Attributes)
                {
                    string strFile;
                    // Only namespace declarations on the root element are looked at, both prefixed
                    // (xmlns:p) and default (xmlns); a namespace counts only if it was registered
                    // and its file exists on disk.
                    if ((attr.Prefix == "xmlns" || attr.Name == "xmlns") && _Schemas.TryGetValue(attr.Value, out strFile) && File.Exists(strFile))
                    {
                        // A schema file that cannot be read as XSD, such as an XDR file, is
                        // skipped without failing the check.
                        try { schemas.Add(null, strFile); }
                        catch (Exception) { }
                    }
                }
                // With no usable schema, well-formedness alone makes the document valid.
                if (schemas.Count == 0)
                    return true;
                bool bValid = true;
                doc.Schemas = schemas;
                // The handler collects the result instead of letting validation throw, so warnings
                // are ignored and any error makes the result false.
                doc.Validate((sender, e) => { if (e.Severity == XmlSeverityType.Error) bValid = false; });
                return bValid;
            }
            catch (XmlException)
            {
                // Text that is not well-formed ends here as false; exceptions of other types are
                // not caught.
                return false;
            }
        }

        /// <summary>"1" and "true" are true.</summary>
        public static bool GetBoolean(string strValue)
        {
            // Surrounding spaces and case are ignored: "1", "true" and " TRUE " give true; null,
            // "0" and "yes" give false.
            return strValue != null && (strValue.Trim() == "1" || strValue.Trim().ToLower() == "true");
        }

        /// <summary>The communicationReference of a ConnectResponse, or null.</summary>
        protected string GetCommRefInConnectResponse(string strConnectResponse)
        {
            // Prefix x is the default namespace of the response's root as XmlSeeker registers it;
            // null comes back when the attribute or the element is missing.
            XmlNode xmlCommRef = new XmlSeeker(strConnectResponse).SelectSingleNode("//x:FDT/x:ConnectResponse/@communicationReference");
            return xmlCommRef != null ? xmlCommRef.Value : null;
        }

        public virtual string ConvertConnectRequest(object objAddress, BaseCommConnectInfo connectInfo)
        {
            // The default ignores connectInfo and uses the address only.
            return ConvertConnectRequest(objAddress);
        }

        /// <summary>False when the parent answered with a communication error; otherwise takes the communication reference.</summary>
        public virtual bool ConvertConnectResponse(string strConnectResponse, ref BaseCommConnectInfo connectInfo)
        {
            try
            {
                XmlSeeker xmlSeeker = new XmlSeeker(strConnectResponse);
                // An error element or a missing ConnectResponse returns false and leaves
                // connectInfo unchanged.
                if (xmlSeeker.SelectSingleNode("//x:FDT/fdt:CommunicationError") != null || xmlSeeker.SelectSingleNode("//x:FDT/x:ConnectResponse") == null)
                    return false;
                connectInfo.FieldbusFrameResponse = strConnectResponse;
                // The text is parsed a second time here; a ConnectResponse without a
                // communicationReference still succeeds, with CommRef null.
                connectInfo.CommRef = GetCommRefInConnectResponse(strConnectResponse);
                return true;
            }
            catch (Exception e)
            {
                // Any parsing exception is traced and reported as failure.
                Tracer.Exception(TRACE_MODULE.DATA_PARSING, e);
                return false;
            }
        }

        /// <summary>A transaction that got no response: it fails with the given error.</summary>
        public virtual bool ConvertTransactionResponse(ref BaseTransactionInfo transactionInfo, COMMUNICATION_ERROR commError)
        {
            // Always succeeds; the failure is carried by CommError, not by the return value.
            transactionInfo.CommError = commError;
            return true;
        }

        /// <summary>Keeps the response and reads the communication error of the parent, if any.</summary>
        public virtual bool ConvertTransactionResponse(string strTransactionResponse, ref BaseTransactionInfo transactionInfo)
        {
            // The response is stored before parsing, so it is kept even when parsing then fails.
            transactionInfo.FieldbusFrameResponse = strTransactionResponse;
            try
            {
                XmlNode xmlError = new XmlSeeker(strTransactionResponse).SelectSingleNode("//x:FDT/fdt:CommunicationError/@communicationError");
                // No communicationError attribute means NONE; a name that GetCommunicationError
                // does not know gives UNKNOWN_ERROR.
                transactionInfo.CommError = xmlError == null ? COMMUNICATION_ERROR.NONE : GetCommunicationError(xmlError.Value);
                return true;
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.DATA_PARSING, e);
                return false;
            }
        }

        public virtual string ConvertDisconnectRequest(BaseDisconnectInfo disconnectInfo)
        {
            // The default passes only the communication reference of the info object on.
            return ConvertDisconnectRequest(disconnectInfo.CommunicationReference);
        }

        /// <summary>False when the parent answered with a communication error.</summary>
        public virtual bool ConvertDisconnectResponse(string strDisconnectResponse, ref BaseDisconnectInfo disconnectInfo)
        {
            try
            {
                // A null disconnectInfo is allowed; only the success check is done then.
                if (disconnectInfo != null)
                    disconnectInfo.FieldbusFrameResponse = strDisconnectResponse;
                // Unlike the connect case, success needs only the absence of a CommunicationError
                // element, not a DisconnectResponse element.
                return new XmlSeeker(strDisconnectResponse).SelectSingleNode("//x:FDT/fdt:CommunicationError") == null;
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.DATA_PARSING, e);
                return false;
            }
        }

        /// <summary>Called when the DTM has gone offline.</summary>
        public virtual void OnDisconnect()
        {
        }

        /// <summary>The error named by an FDT communicationError attribute.</summary>
        protected static COMMUNICATION_ERROR GetCommunicationError(string strError)
        {
            // Matching is exact and case-sensitive, so for example "Timeout" gives UNKNOWN_ERROR
            // rather than TIMEOUT.
            switch (strError)
            {
                case "abort": return COMMUNICATION_ERROR.ABORT;
                case "busy": return COMMUNICATION_ERROR.BUSY;
                case "invalidCommunicationReference": return COMMUNICATION_ERROR.INVALID_COMMREF;
                case "noConnection": return COMMUNICATION_ERROR.NO_CONNECTION;
                case "noParallelServices": return COMMUNICATION_ERROR.NO_PARALLEL_SERVICE;
                case "noPendingRequest": return COMMUNICATION_ERROR.NO_PENDING_REQUEST;
                case "timeout": return COMMUNICATION_ERROR.TIMEOUT;
                case "dtmSpecific": return COMMUNICATION_ERROR.DTM_SPECIFIC;
                default: return COMMUNICATION_ERROR.UNKNOWN_ERROR;
            }
        }
    }
}
