/*
 * Abstract base for converting the FDT XML exchanged with child DTMs on one channel. A subclass
 * names its protocol and turns connect, transaction and disconnect requests into info objects,
 * answers them as XML, and pulls out communication references. Initialize keeps only the data
 * path; its schema path argument is not stored here.
 */
using System.Xml.Schema;
using Jigfdt.Fdt100;

namespace ZenbeFen.Communication
{
    /// <summary>Converts the FDT XML that child DTMs send to a channel of this DTM, and the answers.</summary>
    public abstract class BaseChannelXMLConverter
    {
        private string _strDataPath = "";

        public abstract string ProtocolId { get; }

        protected string DataPath { get { return _strDataPath; } }

        public void Initialize(string strXmlSchemaPath, string strDtmDataPath)
        {
            // A null path becomes "", so DataPath never returns null.
            _strDataPath = strDtmDataPath ?? "";
        }

        /// <summary>Further protocols (beside <see cref="ProtocolId"/>) the channel accepts; none by default.</summary>
        public virtual bool SupportsProtocolId(string strProtocolId)
        {
            // Unless a subclass overrides this, the channel accepts only its own ProtocolId.
            return false;
        }

        public abstract BaseChannelConnectInfo ConvertConnectRequest(IFdtCommunicationEvents callback, string invokeId, string protocolId, string strConnectRequest);
        public abstract BaseTransactionInfo ConvertTransactionRequest(string strTransactionRequest);
        public abstract BaseDisconnectInfo ConvertDisconnectRequest(string strDisconnectRequest);
        public abstract string GetCommRefInDisconnectRequest(string strXMLDisconnectDoc);
        public abstract string GetCommRefInTransactionRequest(string strTransactionRequest);
        public abstract string GetCommRefInAbort(string strXMLAbortDoc);
        public abstract string ConvertConnectResponse(BaseChannelConnectInfo connectInfo, bool bSuccess);
        public abstract string ConvertTransactionResponse(BaseTransactionInfo transactionInfo);
        public abstract string ConvertDisconnectResponse(BaseChannelConnectInfo disconnectInfo, bool bSuccess);
        public abstract string AddSchemata(ref XmlSchemaCollection schemaCollection);
    }
}
