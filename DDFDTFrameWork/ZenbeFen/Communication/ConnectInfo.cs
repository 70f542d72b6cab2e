using Jigfdt.Fdt100;

namespace ZenbeFen.Communication
{
    /// <summary>A connect request of the DTM to its parent and what the response gave.</summary>
    public class BaseCommConnectInfo
    {
        public BaseCommConnectInfo(string strConnectRequestFrame, string strInvokeId)
        {
            FieldbusFrameRequest = strConnectRequestFrame;
            InvokeId = strInvokeId;
            // Every new connect starts with CheckDirectResponse set.
            CheckDirectResponse = true;
        }

        public string InvokeId { get; set; }
        public string FieldbusFrameRequest { get; set; }
        public string FieldbusFrameResponse { get; set; }
        /// <summary>
        /// Null until ConvertConnectResponse takes it from a successful response.
        /// </summary>
        public string CommRef { get; set; }
        /// <summary>The state goes to "connecting" when the request is sent (true until then).</summary>
        public bool CheckDirectResponse { get; set; }
        /// <summary>Block of a connect sent as a transaction, or null.</summary>
        public TransactionBlock TBlock { get; set; }
    }

    /// <summary>A disconnect request of the DTM to its parent.</summary>
    public class BaseDisconnectInfo
    {
        public BaseDisconnectInfo(string strDisconnectRequestFrame, string strInvokeId)
        {
            FieldbusFrameRequest = strDisconnectRequestFrame;
            InvokeID = strInvokeId;
        }

        public string InvokeID { get; set; }
        public string FieldbusFrameRequest { get; set; }
        public string FieldbusFrameResponse { get; set; }
        /// <summary>
        /// Not set by the constructor. ConvertDisconnectRequest(BaseDisconnectInfo) builds the
        /// request from it, so it must be assigned first.
        /// </summary>
        public string CommunicationReference { get; set; }
        public TransactionBlock TBlock { get; set; }
    }

    /// <summary>A connect request a child DTM sent to a channel of this DTM.</summary>
    public class BaseChannelConnectInfo
    {
        public BaseChannelConnectInfo(IFdtCommunicationEvents callBack, string invokeId, string strConnectRequestDoc)
        {
            // The child's event sink, fixed at construction.
            Callback = callBack;
            InvokeId = invokeId;
            FieldbusFrameRequest = strConnectRequestDoc;
        }

        public IFdtCommunicationEvents Callback { get; private set; }
        public string InvokeId { get; set; }
        public string FieldbusFrameRequest { get; set; }
        /// <summary>
        /// Set by the channel and echoed back in the HART connect and disconnect responses.
        /// </summary>
        public string CommRef { get; set; }
    }
}
