// Stand-in for the parent communication DTM of the device DTM: a CDI / CDI_TCPIP HART communication DTM
// (IFdtCommunication). It offers both protocols, answers connect, data exchange and disconnect requests in FDT XML
// on IFdtCommunicationEvents from another thread, and passes the HART commands to a HartDevice stand-in.
// For tests it can fail the next transaction with a communication error and send an abort.
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml;
using Jigfdt.Fdt100;

namespace Stubs
{
	public class CommunicationDtm : IFdtCommunication
	{
		public const string CdiProtocolId = "3ADCBF59-94CD-47E8-A18C-506B4EDE2A2A";
		public const string CdiTcpIpProtocolId = "803C6465-57C1-4649-B4B8-90114CC34A85";
		private const string FdtNs = "x-schema:FDTDataTypesSchema.xml";

		private readonly HartDevice _device;
		private readonly string _host;
		private readonly int _port;
		private readonly object _lock = new object();
		private IFdtCommunicationEvents _callBack;
		private string _commRef, _nextError;

		/// <param name="device">The device behind this communication DTM.</param>
		/// <param name="host">Address of the device's web server (CDI tcpUrl, CDI_TCPIP deviceIpAddress).</param>
		/// <param name="port">Its port (tcpPort, devicePortNumber).</param>
		public CommunicationDtm(HartDevice device, string host, int port)
		{
			_device = device;
			_host = host;
			_port = port;
			SupportedProtocols = new[] { CdiProtocolId, CdiTcpIpProtocolId };
		}

		/// <summary>The bus categories offered (both by default).</summary>
		public string[] SupportedProtocols { get; set; }

		/// <summary>Communication reference of the open connection, or null.</summary>
		public string CommunicationReference { get { lock (_lock) return _commRef; } }

		/// <summary>The next transaction is answered with this fdt:CommunicationError (e.g. "timeout").</summary>
		public void FailNextTransaction(string communicationError)
		{
			lock (_lock) _nextError = communicationError;
		}

		/// <summary>Drops the connection and tells the child (OnAbort), as on a lost line.</summary>
		public void SendAbort()
		{
			IFdtCommunicationEvents callBack;
			string commRef;
			lock (_lock) { callBack = _callBack; commRef = _commRef; _commRef = null; }
			if (callBack != null && commRef != null)
				Answer(() => callBack.OnAbort(commRef));
		}

		public string GetSupportedProtocols()
		{
			StringBuilder sb = new StringBuilder("<?xml version=\"1.0\"?><FDT xmlns=\"x-schema:DTMProtocolsSchema.xml\" xmlns:fdt=\"" + FdtNs + "\"><fdt:BusCategories>");
			foreach (string id in SupportedProtocols)
				sb.Append("<fdt:BusCategory busCategory=\"" + id + "\" busCategoryName=\"" + (id == CdiProtocolId ? "CDI" : "CDI_TCPIP")
					+ "\"><fdt:CommunicationTypeEntry communicationType=\"supported\"/></fdt:BusCategory>");
			return sb.Append("</fdt:BusCategories></FDT>").ToString();
		}

		public bool ConnectRequest(IFdtCommunicationEvents callBack, string invokeId, string protocolId, string fieldbusFrame)
		{
			bool cdi = string.Equals(protocolId, CdiProtocolId, StringComparison.OrdinalIgnoreCase);
			if (callBack == null || Array.FindIndex(SupportedProtocols, p => string.Equals(p, protocolId, StringComparison.OrdinalIgnoreCase)) < 0)
				return false;
			string response;
			lock (_lock)
			{
				if (_commRef != null)
					return false;
				_callBack = callBack;
				_commRef = Guid.NewGuid().ToString();
				response = Frame(cdi ? "x-schema:FDTCDIWebProxyCommunicationSchema.xml" : "x-schema:FDTCDITCPIPCommunicationSchema.xml", "<ConnectResponse communicationReference=\"" + _commRef + "\" " + (cdi
					? "tcpUrl=\"" + _host + "\" tcpPort=\"" + _port + "\"/>"
					: "deviceIpAddress=\"" + _host + "\" devicePortNumber=\"" + _port + "\"/>"));
			}
			Answer(() => callBack.OnConnectResponse(invokeId, response));
			return true;
		}

		public bool TransactionRequest(string invokeId, string fieldbusFrame)
		{
			XmlNamespaceManager ns;
			XmlElement request = Parse(fieldbusFrame, "DataExchangeRequest", out ns);
			IFdtCommunicationEvents callBack;
			string body;
			lock (_lock)
			{
				callBack = _callBack;
				if (request == null || callBack == null)
					return false;
				string commRef = request.GetAttribute("communicationReference");
				string error = _nextError;
				_nextError = null;
				if (commRef != _commRef)
					error = "invalidCommunicationReference";
				if (error != null)
					body = "<fdt:CommunicationError communicationError=\"" + error + "\"/>";
				else
				{
					int command = int.Parse(request.GetAttribute("commandNumber"), CultureInfo.InvariantCulture);
					XmlAttribute data = (XmlAttribute)request.SelectSingleNode("fdt:CommunicationData/@byteArray", ns);
					byte responseCode, deviceStatus;
					byte[] reply = _device.Transaction(command, FromHex(data != null ? data.Value : ""), out responseCode, out deviceStatus);
					body = "<DataExchangeResponse commandNumber=\"" + command + "\" communicationReference=\"" + commRef + "\">"
						+ "<fdt:CommunicationData byteArray=\"" + ToHex(reply) + "\"/><Status deviceStatus=\"" + deviceStatus + "\">"
						+ ((responseCode & 0x80) != 0 ? "<CommunicationStatus" : "<CommandResponse") + " value=\"" + responseCode + "\"/></Status></DataExchangeResponse>";
				}
			}
			string response = Frame(request.NamespaceURI, body);
			Answer(() => callBack.OnTransactionResponse(invokeId, response));
			return true;
		}

		public bool DisconnectRequest(string invokeId, string fieldbusFrame)
		{
			XmlNamespaceManager ns;
			XmlElement request = Parse(fieldbusFrame, "DisconnectRequest", out ns);
			IFdtCommunicationEvents callBack;
			string response;
			lock (_lock)
			{
				callBack = _callBack;
				if (request == null || callBack == null)
					return false;
				string commRef = request.GetAttribute("communicationReference");
				if (commRef == _commRef)
				{
					_commRef = null;
					response = Frame(request.NamespaceURI, "<DisconnectResponse communicationReference=\"" + commRef + "\"/>");
				}
				else
					response = Frame(request.NamespaceURI, "<fdt:CommunicationError communicationError=\"invalidCommunicationReference\"/>");
			}
			Answer(() => callBack.OnDisconnectResponse(invokeId, response));
			return true;
		}

		public void Abort(string fieldbusFrame)
		{
			lock (_lock) _commRef = null;
		}

		public bool SequenceBegin(string fieldbusFrame) { return false; }
		public bool SequenceStart(string fieldbusFrame) { return false; }
		public bool SequenceEnd(string fieldbusFrame) { return false; }

		private static void Answer(Action answer)
		{
			ThreadPool.QueueUserWorkItem(_ => answer());
		}

		private static string Frame(string protocolNs, string body)
		{
			return "<?xml version=\"1.0\"?><FDT xmlns=\"" + protocolNs + "\" xmlns:fdt=\"" + FdtNs + "\">" + body + "</FDT>";
		}

		private static XmlElement Parse(string frame, string element, out XmlNamespaceManager ns)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(frame);
			ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("x", doc.DocumentElement.NamespaceURI);
			ns.AddNamespace("fdt", FdtNs);
			return (XmlElement)doc.SelectSingleNode("/x:FDT/x:" + element, ns);
		}

		private static byte[] FromHex(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
			return bytes;
		}

		private static string ToHex(byte[] bytes)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in bytes)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}
	}
}
