/*
 * Builds and parses the caller's side of HART communication XML. Connect, data-exchange and
 * disconnect requests are assembled as strings by the Build helpers. Responses are read back with
 * XmlSeeker into connect info and HARTTransactionInfo. The class also converts between
 * ISDKHProtocol objects and HARTTransactionInfo in both directions. ConvertConnectResponse stores
 * the received communication reference in _strCommRef, and ConvertSDKTransactionRequest copies it
 * into each new transaction, so a successful connect must come first for SDK transactions to carry
 * a reference.
 */
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication;
using ZenbeFen.Tracer;
using SDKTYPELIBLib;
using System;
using System.Xml;

namespace ZenbeFen.Communication.Hart
{
    //
    // HART protocol XML converter class
    //
    public class CWHartCommXmlConverter : BaseCommXMLConverter
    {
		//
		// Private constants
		//
		private const int	_ciHARTFieldDeviceSpecificeResponseCode		= 129;
		//
		// CommunicationCommand default attribute values
		//
		private const string	_strHARTDefaultPreambleCount		= null;
		private const string	_strHARTDefaultPrimaryMaster		= null;
		private const string	_strHARTDefaultLongFrameRequired	= null;

		//
		// CommunicationStatus and CommandResponse status: Masks
		//
		private const byte	_cbyCommunicationStatusMask			= 0x80;


		//
		// Private constants
		//
		private const string		CSCHEMA_COMMUNICATION	= "FDTHARTCommunicationSchema.xml";
		//
		// Private variables
		//
		private string		_strCommRef				= string.Empty;
		/// <summary>
		/// Set through HARTTag before building a connect request. The empty default still emits
		/// fdt:tag="", because only null omits the attribute.
		/// </summary>
		private string	_strHARTTag				= string.Empty;


	    //
	    // The constructor.
	    // 
	    public CWHartCommXmlConverter()
	    {
	    }

        //
        // Public properties
        //
        public override string	ProtocolId
        {
            get { return BaseFunctions.GetCategoryGUID(BUSCATEGORIES.HARTBUS); }
        }
        public override string SDKProtocolName
        {
            get { return "HART"; }
        }

	    //
	    // Public methods
	    //
        public override void AddProtocolSchemas()
	    {
			// Registers the HART schema under its x-schema name, so Validate can check the
			// generated ConnectRequest.
			AddSchema(@"x-schema:FDTHARTCommunicationSchema.xml", CSCHEMA_COMMUNICATION);
	    }

		//
		// Public properties
		//
		public string		HARTTag
		{ 
			get { return _strHARTTag; }
			set { _strHARTTag	= value; }
		}

	    //
	    // Public methods
	    //

		// Convert the address object to the ConnectRequest string.
        public override string ConvertConnectRequest(object objAddress)
        {
		// Only the tag and short address are sent; the null preamble, primary-master and
		// long-frame values omit those attributes. An address of 5 becomes <ShortAddress
		// shortAddress="5"/>.
		string	strConnectRequest	= BuildHARTConnectRequestFrame(	_strHARTTag,
																	    null,
																	    null,
																	    null,
																	null,
																	    Convert.ToString(objAddress));
			// Validate
			if ( Validate(strConnectRequest) == false)
			{
				Tracer.Assert(false, "Internal error: Generated ConnectRequest is not valid!");
				// An invalid document is replaced by "", so callers receive an empty string rather
				// than a request that fails validation.
				strConnectRequest	= "";
			}
			return strConnectRequest;
        }

		// Add newly retrieved connect information, for channel case, to the address object to the ConnectRequest string.
        public override string ConvertConnectRequest(object objAddress, BaseCommConnectInfo connectInfo)
		{
		// A connectInfo of another type throws InvalidCastException here, uncaught.
		CWHartCommConnectInfo	hartConnectInfo	= (CWHartCommConnectInfo)connectInfo;
		// After the short-address constructor, LongAddress is null and the output matches the
		// single-argument overload.
		string	strConnectRequest	= BuildHARTConnectRequestFrame(	_strHARTTag,
																	    null,
																	    null,
																	    null,
																    hartConnectInfo.LongAddress,
																    Convert.ToString(objAddress));
			// Validate
			if ( Validate(strConnectRequest) == false)
			{
				Tracer.Assert(false, "Internal error: Generated ConnectRequest is not valid!");
				strConnectRequest	= "";
			}
			return strConnectRequest;
		}

		// Convert the ConnectResponse string to the CommunicationReference.
		// Return true if successful.
        public override bool ConvertConnectResponse(string strConnectResponse, ref BaseCommConnectInfo connectInfo)
		{
		bool			bSuccess;
			// Cleared before parsing, so a failed response leaves no stale reference for later SDK
			// transactions.
			_strCommRef	= string.Empty;
			bSuccess	= base.ConvertConnectResponse(strConnectResponse, ref connectInfo);
			if ( bSuccess)
			{
				_strCommRef	= GetCommRefInConnectResponse(strConnectResponse);
				// A null reference turns the result into failure even when the base conversion
				// succeeded.
				if ( _strCommRef != null)
				{
					connectInfo.CommRef	= _strCommRef;
					bSuccess			= true;
				}
				else
				{
					_strCommRef				= string.Empty;
					connectInfo.CommRef		= null;
					bSuccess				= false;
				}
			}
			return bSuccess;
		}

		// Convert the CommunicationReference and TransactionInfo to the TransactionRequest string.
        public override bool ConvertTransactionRequest(string strCommunicationReference, BaseTransactionInfo transactionInfo)
		{
		bool	bSuccess		= false;

			try
			{
			// The cast sits inside the try, so a transactionInfo of the wrong type yields false
			// rather than an exception.
			HARTTransactionInfo hartTransactionInfoRef = (HARTTransactionInfo)transactionInfo;
				// Build Request
				hartTransactionInfoRef.FieldbusFrameRequest	= BuildHARTTransactionFrame(hartTransactionInfoRef.Command,
																						hartTransactionInfoRef.DataRequest,
																						strCommunicationReference);
				bSuccess						= true;
			}
			catch
			{
				bSuccess						= false;
			}
			return bSuccess;
		}
		public override bool ConvertTransactionResponse(ref BaseTransactionInfo transactionInfo, COMMUNICATION_ERROR commError)
		{
			return true;
		}

		// Convert the TransactionResponse string to the DataResponse.
        public override bool ConvertTransactionResponse(string strTransactionResponse, ref BaseTransactionInfo transactionInfo)
		{
		// This cast is outside the try, so a wrong type throws to the caller instead of returning
		// false.
		HARTTransactionInfo hartTransactionInfoRef= (HARTTransactionInfo) transactionInfo;
		bool	bSuccess		= false;
			try
			{
			string			strData;
				strData								= "";
				hartTransactionInfoRef.FieldbusFrameResponse	= strTransactionResponse;
				// Get data in the transaction response document.
			XmlSeeker		xmlSeeker				= new XmlSeeker(strTransactionResponse);
			XmlNode			xmlElement;
				// Each value is optional. A parse failure in the later Convert calls jumps to the
				// catch and returns false, keeping any fields already assigned.
				if ( (xmlElement = xmlSeeker.SelectSingleNode("//x:FDT/x:DataExchangeResponse/fdt:CommunicationData/@byteArray")) != null) strData = xmlElement.Value;
				hartTransactionInfoRef.DataResponse			= BaseFunctions.ConvertStringToByteArray(strData);
				if ( (xmlElement = xmlSeeker.SelectSingleNode("//x:FDT/x:DataExchangeResponse/x:Status/x:CommandResponse/@value")) != null) hartTransactionInfoRef.CommandResponse	= Convert.ToInt32(xmlElement.Value);
				if ( (xmlElement = xmlSeeker.SelectSingleNode("//x:FDT/x:DataExchangeResponse/x:Status/@deviceStatus")) != null) hartTransactionInfoRef.DeviceStatus		= Convert.ToByte(xmlElement.Value);

				//
				// Put communication status
				//
				hartTransactionInfoRef.CommError			= COMMUNICATION_ERROR.NOT_INIT;
				// NOT_INIT means no communication error; only a CommunicationError element changes
				// it.
				if ( (xmlElement = xmlSeeker.SelectSingleNode("//x:FDT/fdt:CommunicationError/@communicationError")) != null)
				{
					// For example "timeout" maps to TIMEOUT; any text not listed maps to UNKNOWN.
					switch (xmlElement.InnerText)
					{
					case "abort":						hartTransactionInfoRef.CommError	= COMMUNICATION_ERROR.ABORT;				break;
					case "busy":						hartTransactionInfoRef.CommError	= COMMUNICATION_ERROR.BUSY;					break;
					case "invalidCommunicationReference":	hartTransactionInfoRef.CommError	= COMMUNICATION_ERROR.INVALID_COMMREF;		break;
					case "noConnection":				hartTransactionInfoRef.CommError	= COMMUNICATION_ERROR.NO_CONNETION;			break;
					case "noParallelServices":			hartTransactionInfoRef.CommError	= COMMUNICATION_ERROR.NO_PARALLEL_SERVICE;	break;
					case "noPendingRequest":			hartTransactionInfoRef.CommError	= COMMUNICATION_ERROR.NO_PENDING_REQUEST;	break;
					case "timeout":						hartTransactionInfoRef.CommError	= COMMUNICATION_ERROR.TIMEOUT;				break;
					case "dtmSpecific":					hartTransactionInfoRef.CommError	= COMMUNICATION_ERROR.DTM_SPECIFIC;			break;
					default:							hartTransactionInfoRef.CommError	= COMMUNICATION_ERROR.UNKNOWN;				break;
					}
				}
				// True even when a communication error was found; callers must read CommError to
				// tell the cases apart.
				bSuccess									= true;
			}
			catch ( System.Exception e)
			{
				Tracer.Exception(TRACE_MODULE.DATA_PARSING, e);
			}
			return bSuccess;
		}

		// Convert the CommunicationReference to the DisconnectRequest string.
        public override string ConvertDisconnectRequest(string strCommunicationReference)
		{
			return BuildHARTDisconnectRequestFrame(strCommunicationReference);
		}

		// Convert the BaseCommDisconnectInfo to the DisconnectRequest string.
		public override string ConvertDisconnectRequest(BaseDisconnectInfo disconnectInfo)
		{
			return null;
		}

		// Convert the DisconnectResponse string to success or failure.
        public override bool ConvertDisconnectResponse(string strDisconnectResponse, ref BaseDisconnectInfo disconnectInfo)
		{
		bool		bSuccess;
			// Success is assumed. Only an fdt:FDTCommunicationError element clears it; a parse
			// exception is traced and still returns true.
			bSuccess	= true;
			try
			{
				// Check for success or failure.
				XmlSeeker		xmlSeeker				= new XmlSeeker(strDisconnectResponse);
				XmlNode			xmlFDTCommunicationError= xmlSeeker.SelectSingleNode("//x:FDT/fdt:FDTCommunicationError");
				if ( xmlFDTCommunicationError != null)
				{
					bSuccess								= false;
				}
			}
			catch ( System.Exception e)
			{
				Tracer.Exception(TRACE_MODULE.DATA_PARSING, e);
			}
			return bSuccess;
		}

		// Convert the ConnectOfflineRequest data object to the CommunicationReference and TransactionInfo.
		public override bool ConvertSDKTransactionRequest(object oData, out BaseTransactionInfo TInfo)
		{
		bool			bSuccess;
			bSuccess			= true;
			TInfo				= null;
			// Any other data type leaves TInfo null while returning true, so callers must check
			// TInfo before use.
			if ( oData is ISDKHProtocol)
			{
			ISDKHProtocol	hartProtocolSDK;
			// Each SDK request gets a new lowercase GUID as the first HARTTransactionInfo
			// argument, paired with the reference from the last connect.
			string			strGUID		= Guid.NewGuid().ToString().ToLower();
				hartProtocolSDK			= (ISDKHProtocol)oData;
				// Build Base Transaction Info
				TInfo					= new HARTTransactionInfo(	strGUID,
																			_strCommRef,
																			hartProtocolSDK.Command,
																			(byte[])hartProtocolSDK.RequestData);
			}
			return bSuccess;
		}

		// Convert the BaseTransactionInfo data object to the ConnectOfflineResponse data and COM error.
		public override bool ConvertSDKTransactionResponse(BaseTransactionInfo TBaseInfo, object oProtocolData)
		{
		bool				bSuccess;
			bSuccess			= true;
			if ( TBaseInfo is HARTTransactionInfo)
			{
			HARTTransactionInfo	TInfo			= (HARTTransactionInfo)TBaseInfo;
				if ( oProtocolData is ISDKHProtocol)
				{
				ISDKHProtocol		hartProtocolSDK	= (ISDKHProtocol)oProtocolData;
					// With no communication error, the device's response code, status and data are
					// copied out. Otherwise only ErrorCode is set, and in that branch the
					// expression always gives 129.
					if ( TInfo.CommError == COMMUNICATION_ERROR.NOT_INIT)
					{
						hartProtocolSDK.ErrorCode	= TInfo.CommandResponse;
						hartProtocolSDK.DeviceStatus = TInfo.DeviceStatus;
						hartProtocolSDK.ReplyData	= TInfo.DataResponse;
					}
					else
					{
						hartProtocolSDK.ErrorCode	= (TInfo.CommError == COMMUNICATION_ERROR.NOT_INIT ? 0 : _ciHARTFieldDeviceSpecificeResponseCode);
					}
				}
			}
			return bSuccess;
		}

		/// <summary>
		/// Attributes with null values are left out. The order is tag, preamble count, primary
		/// master, long frame, then the LongAddress and ShortAddress elements.
		/// </summary>
		private string		BuildHARTConnectRequestFrame(	string		strTag,
																string		strPreambleCount,
																string	strPrimaryMaster,
																string	strLongFrameRequired,
																byte[]	byLongAddress,
																string	strShortAddress)
		{
		string		retStr;
			retStr = "<?xml version=\"1.0\"?>" +
				@"<FDT xmlns=""x-schema:FDTHARTCommunicationSchema.xml"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"">" +
				"<ConnectRequest" +
					BuildHARTTagAttributeFrame(strTag) +
					BuildHARTPreambleCountAttributeFrame(strPreambleCount) + 
					BuildHARTPrimaryMasterAttributeFrame(strPrimaryMaster) + 
					BuildHARTLongFrameRequiredAttributeFrame(strLongFrameRequired) +
				">" +
				BuildHARTLongAddressElementFrame(byLongAddress) +
				BuildHARTShortAddressElementFrame(strShortAddress) +
				"</ConnectRequest>" +
				"</FDT>";
			return retStr;
		}
		private string	BuildHARTDisconnectRequestFrame(string		strCommunicationReference)
		{
			string		retStr;
			retStr = "<?xml version=\"1.0\"?>" +
				@"<FDT xmlns=""x-schema:FDTHARTCommunicationSchema.xml"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"">" +
				"<DisconnectRequest" +
					BuildHARTCommunicationReferenceAttributeFrame(strCommunicationReference) +
				">" +
				"</DisconnectRequest>" +
				"</FDT>";
			return retStr;
		}
		internal static string	BuildHARTLongAddressElementFrame(byte[]	byLongAddress)
		{
		string		retStr				= "";
			if ( byLongAddress != null)
			{
				// Needs at least five bytes, or indexing throws. {38,6,1,2,3} gives <LongAddress
				// manufacturerId="38" deviceTypeId="6" address1="1" address2="2" address3="3"/>.
				retStr				=   "<LongAddress manufacturerId=\"" +
										byLongAddress[0] +
										"\" deviceTypeId=\"" +
										byLongAddress[1] +
										"\" address1=\"" +
										byLongAddress[2] +
										"\" address2=\"" +
										byLongAddress[3] +
										"\" address3=\"" +
										byLongAddress[4] +
										"\"/>";
			}
			return retStr;
		}
		internal static string	BuildHARTShortAddressElementFrame(string	strShortAddress)
		{
		string		retStr				= "";
			if ( strShortAddress != null)
			{
				retStr				=   "<ShortAddress shortAddress=\"" +
										strShortAddress +
										"\"/>";
			}
			return retStr;
		}
		internal static string	BuildHARTTagAttributeFrame(string	strTag)
		{
		string		retStr				= "";
			if ( strTag != null)
			{
				// The leading space lets attribute fragments follow the element name directly;
				// null returns "", so the attribute is omitted.
				retStr				= " fdt:tag=\"" + strTag + "\"";
			}
			return retStr;
		}
		internal static string	BuildHARTPreambleCountAttributeFrame(string	strPreambleCount)
		{
		string		retStr				= "";
			if ( strPreambleCount != null)
			{
				retStr				= " preambleCount=\"" + strPreambleCount + "\"";
			}
			return retStr;
		}
		internal static string	BuildHARTPrimaryMasterAttributeFrame(string	strPrimaryMaster)
		{
		string		retStr				= "";
			if ( strPrimaryMaster != null)
			{
				retStr				= " primaryMaster=\"" + strPrimaryMaster + "\"";
			}
			return retStr;
		}
		private static string	BuildHARTLongFrameRequiredAttributeFrame(string	strLongFrameRequired)
		{
		string		retStr				= "";
			if ( strLongFrameRequired != null)
			{
				retStr				= " longFrameRequired=\"" + strLongFrameRequired + "\"";
			}
			return retStr;
		}
		public static string	BuildHARTCommunicationReferenceAttributeFrame(string	strCommunicationReference)
		{
		string		retStr				= "";
			if ( strCommunicationReference != null)
			{
				retStr				= " communicationReference=\"" + strCommunicationReference + "\"";
			}
			return retStr;
		}
		public static string	BuildHARTCommandNumberAttributeFrame(string	strCommandNumber)
		{
		string		retStr				= "";
			if ( strCommandNumber != null)
			{
				retStr				= " commandNumber=\"" + strCommandNumber + "\"";
			}
			return retStr;
		}
		public static string	BuildStatusElementFrame(string strDeviceStatus, string	strValue) // Value: CommunicationStatus value or CommandResponse value
		{
		string retStr					= "<Status" +
			BuildDeviceStatusAttributeFrame(strDeviceStatus) +
			">";
			// strValue is parsed as decimal, and bit 0x80 selects the element. "136" (0x88) gives
			// CommunicationStatus, "5" gives CommandResponse. A null parses to 0 and yields an
			// empty Status element, and values above 255 throw.
			if ( (System.Convert.ToByte(strValue, 10) & _cbyCommunicationStatusMask) != 0)
			{
				retStr	+= BuildCommunicationStatusElementFrame(strValue);
			}
			else
			{
				retStr	+= BuildCommandResponseElementFrame(strValue);
			}
			retStr			+= "</Status>";
			return retStr;
		}
		private static string	BuildDeviceStatusAttributeFrame(string	strDeviceStatus)
		{
		string		retStr				= "";
			if ( strDeviceStatus != null)
			{
				retStr				= " deviceStatus=\"" + strDeviceStatus + "\"";
			}
			return retStr;
		}
		private static string	BuildCommunicationStatusElementFrame(string	strValue)
		{
		string		retStr				= "";
			if ( strValue != null)
			{
				retStr				= "<CommunicationStatus value=\"" + strValue + "\"/>";
			}
			return retStr;
		}
		private static string	BuildCommandResponseElementFrame(string	strValue)
		{
		string		retStr				= "";
			if ( strValue != null)
			{
				retStr				= "<CommandResponse value=\"" + strValue + "\"/>";
			}
			return retStr;
		}

		/// <summary>
		/// The command is written in decimal. A null communicationReference concatenates as "", so
		/// the attribute is always present.
		/// </summary>
		public string	BuildHARTTransactionFrame(	long		command,
															byte[]	data,
															string	communicationReference)
		{
		string retStr;
			retStr = "<?xml version=\"1.0\"?>"+
				@"<FDT xmlns=""x-schema:FDTHARTCommunicationSchema.xml"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"">" +
				"<DataExchangeRequest commandNumber=\"" + Convert.ToString(command) +
				"\" communicationReference=\"" + communicationReference +
				"\">";
			if ( data != null)
			{
				retStr += "<fdt:CommunicationData byteArray=\"" + BaseFunctions.ConvertByteArrayToString(data) + "\"/>";
			}
			else
			{
				// Null data still emits an empty byteArray attribute.
				retStr += "<fdt:CommunicationData byteArray=\"\"/>";
			}
			retStr +="</DataExchangeRequest>" +
				"</FDT>";
			return retStr;
		}
    }
}
