using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Jigfdt.Fdt100;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication;
using ZenbeFen.Tracer;

namespace ZenbeFen.Communication.Hart
{
    /// <summary>
    /// The XML converter class for the channel.
    /// </summary>
	public class CWHartChannelXmlConverter : BaseChannelXMLConverter
	{
	    //
		// The constructor.
		// 
		public CWHartChannelXmlConverter()
		{
		}


		public override string ProtocolId
		{
			get
			{
				// The HART bus category GUID. SupportsProtocolId is not overridden, so only HART
				// is accepted.
				return BaseFunctions.GetCategoryGUID(BUSCATEGORIES.HARTBUS);
			}
		}
		//
		// Public methods
		//

		// Convert a ConnectRequest string to a BaseChannelConnectInfo.
		//   callback         = used to init BaseChannelConnect.m_CallBack
		//   invokeId         = used to init BaseChannelConnect.m_InvokeId
		//   protooolId       = used to init BaseChannelConnect.m_ProtocolId
        public override BaseChannelConnectInfo ConvertConnectRequest(IFdtCommunicationEvents callback,
                                                                      string invokeId,
                                                                      string protocolId,
                                                                      string strConnectRequest)
		{
			// The request text is kept as it is; nothing is parsed here.
			return new CWHartChannelConnectInfo(callback, invokeId, strConnectRequest);
		}

		// Convert a TransactionRequest string to a BaseTransactionInfo.
        public override BaseTransactionInfo ConvertTransactionRequest(string strTransactionRequest)
		{
			return null;
		}

		// Convert a DisconnectRequest string to a BaseDisconnectInfo.
		public override BaseDisconnectInfo ConvertDisconnectRequest(string strDisconnectRequest)
		{
			return null;
		}

		// Get the CommRef in the XML disconnect document.
		// Return value is "" if not found.
		public override string GetCommRefInDisconnectRequest(string strXMLDisconnectDoc)
		{
		string	commRef	= "";
		XmlSeeker	xmlSeeker	= new XmlSeeker(strXMLDisconnectDoc);
		// "x" is the request's default namespace. A request that does not load yields "".
		XmlNode	xmlCommRef	= xmlSeeker.SelectSingleNode("//x:FDT/x:DisconnectRequest/@communicationReference");
			if ( xmlCommRef != null)
			{
				commRef		= xmlCommRef.InnerXml;
			}
			return commRef;
		}

		// Get the CommRef in the XML transction document.
        public override string GetCommRefInTransactionRequest(string strTransactionRequest)
		{
			return null;
		}

		// Get the CommRef in the XML abort document.
		// Return value is "" if not found.
        public override string GetCommRefInAbort(string strXMLAbortDoc)
		{
		string	commRef	= "";
		XmlSeeker	xmlSeeker	= new XmlSeeker(strXMLAbortDoc);
		XmlNode	xmlCommRef	= xmlSeeker.SelectSingleNode("//x:FDT/x:Abort/@communicationReference");
			if ( xmlCommRef != null)
			{
				commRef		= xmlCommRef.InnerXml;
			}
			return commRef;
		}

		// Convert a BaseChannelConnect to a connect response string.
		public override string ConvertConnectResponse(BaseChannelConnectInfo connectInfo, bool bSuccess)
		{
		StringBuilder	sbConnectResponse	= new StringBuilder();

			sbConnectResponse.Append("<?xml version=\"1.0\"?>");
			// The default namespace is the HART communication schema; "fdt" is declared for the
			// CommunicationError element.
			sbConnectResponse.Append(@"<FDT xmlns=""x-schema:FDTHARTCommunicationSchema.xml"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"">");

			if ( bSuccess)
			{
				// A successful connect whose info is not a CWHartChannelConnectInfo yields an
				// empty FDT element.
				if ( connectInfo is CWHartChannelConnectInfo)
				{
				CWHartChannelConnectInfo	hartConnectInfo	= (CWHartChannelConnectInfo)connectInfo;
					sbConnectResponse.Append("<ConnectResponse ");
					sbConnectResponse.Append(CWHartCommXmlConverter.BuildHARTTagAttributeFrame(hartConnectInfo.Tag));
					sbConnectResponse.Append(CWHartCommXmlConverter.BuildHARTPreambleCountAttributeFrame(hartConnectInfo.PreambleCount.ToString()));
					// Written as "1" or "0", which GetBoolean reads back as true or false.
					sbConnectResponse.Append(CWHartCommXmlConverter.BuildHARTPrimaryMasterAttributeFrame(hartConnectInfo.PrimaryMaster ? "1" : "0"));
					sbConnectResponse.Append(CWHartCommXmlConverter.BuildHARTCommunicationReferenceAttributeFrame(hartConnectInfo.CommRef));
					sbConnectResponse.Append(">");
					// Addresses are child elements, so all attributes must be written before the
					// ">" that closes the start tag.
					sbConnectResponse.Append(CWHartCommXmlConverter.BuildHARTLongAddressElementFrame(hartConnectInfo.LongAddress));
					sbConnectResponse.Append(CWHartCommXmlConverter.BuildHARTShortAddressElementFrame(hartConnectInfo.ShortAddress.ToString()));
					sbConnectResponse.Append("</ConnectResponse>");
				}
			}
			else
			{
				// Every failure is reported as noConnection with an empty tag, which
				// GetCommunicationError maps to NO_CONNECTION.
				sbConnectResponse.Append(@"<fdt:CommunicationError communicationError=""noConnection"" tag=""""/>");
			}

			sbConnectResponse.Append("</FDT>");
			return sbConnectResponse.ToString();
		}

		// Convert a BaseTransactionInfo to a transaction response string.
		public override string ConvertTransactionResponse(BaseTransactionInfo transactionInfo)
		{
			return null;
		}

		// Convert a BaseChannelConnect to a disconnect response string.
		public override string ConvertDisconnectResponse(BaseChannelConnectInfo disconnectInfo, bool bSuccess)
		{
		StringBuilder	sbDisconnectResponse	= new StringBuilder();

			sbDisconnectResponse.Append("<?xml version=\"1.0\"?>");
			sbDisconnectResponse.Append(@"<FDT xmlns=""x-schema:FDTHARTCommunicationSchema.xml"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"">");

			if ( bSuccess)
			{
				sbDisconnectResponse.Append("<DisconnectResponse");
				// disconnectInfo is read only on success, so it may be null on the failure path.
				sbDisconnectResponse.Append(CWHartCommXmlConverter.BuildHARTCommunicationReferenceAttributeFrame(disconnectInfo.CommRef));
				sbDisconnectResponse.Append(">");
				sbDisconnectResponse.Append("</DisconnectResponse>");
			}
			else
			{
				sbDisconnectResponse.Append(@"<fdt:CommunicationError communicationError=""noConnection"" tag=""""/>");
			}

			sbDisconnectResponse.Append("</FDT>");
			return sbDisconnectResponse.ToString();
		}

		public override string AddSchemata(ref XmlSchemaCollection schemaCollection)
		{
			// Read from the DTM data path, so Initialize must run first. For example, data path
			// "C:\Dtm" gives "C:\Dtm\FDTHARTCommunicationSchema.xml".
			schemaCollection.Add("FDTHARTCommunicationSchema", DataPath + @"\FDTHARTCommunicationSchema.xml");
			return null;
		}
	}
}
