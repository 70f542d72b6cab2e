/*
 * Shared compile-time constants: vendor name strings, schema URIs, the XML fragments that default
 * FDT documents are built from, license label keys and an icon file name, grouped into the nested
 * XML and FDTXML classes.
 */
namespace ZenbeFen.BaseDefinitions
{
	/// <summary>
	/// Zusammenfassung für CONST.
	/// </summary>
	public class CONST
	{
		public const int PRIORITY_NUMBER = 5;

		/// <summary>
		/// Being const, these values are copied into each referencing assembly at compile time, so
		/// a change only reaches callers that are rebuilt.
		/// </summary>
		public const string VENDORNAME_ZENBEFEN  = "ZenbeFen GmbH";
		public const string VENDORNAME_LANDEZO_AND_DRADALIO = "Landezo+Dradalio";
		public const string VENDORNAME_DORDEVEL_AND_QUADALIO = "DORDEVEL+QUADALIO GmbH";
		public const string VENDORNAME_WELBETOR = "WELBETOR";

		/// <summary>
		/// URIFDT and URIDEFAULT hold the same URI, which is also the one
		/// BaseFunctions.InitializeXMLNSManager binds to the fdt prefix when a node declares none.
		/// </summary>
		public const string URIFDT = "x-schema:FDTDataTypesSchema.xml";
		public const string URIDEFAULT = "x-schema:FDTDataTypesSchema.xml";

		#region XML
		public class XML
		{
			#region definitions
			public const string _cstrXMLVersionHeader = "<?xml version=\"1.0\"?>";
			#endregion
		}
		#endregion
		#region FDTXML
		public class FDTXML
		{
			#region definitions
			#region XML declaration
			/// <summary>
			/// EMPTY_DEFAULT and CINFORMATION_DEFAULT are identical: the XML declaration followed
			/// by an empty FDT root without namespaces.
			/// </summary>
			public const string EMPTY_DEFAULT = XML._cstrXMLVersionHeader + "<FDT></FDT>";
			/// <summary>
			/// Each xmlns fragment ends in a space so fragments can be joined directly inside a
			/// start tag, as the two function defaults below do.
			/// </summary>
			public const string CXMLNS_DATATYPES = "xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\" ";
			public const string CXMLNS_APPID = "xmlns:appId=\"x-schema:FDTApplicationIdSchema.xml\" ";		
			public const string CXMLNS_FUNCTIONS = "xmlns=\"x-schema:DTMFunctionsSchema.xml\" ";
			public const string CXMLNS_CHANNELFUNCTIONS = "xmlns=\"x-schema:DTMChannelFunctionsSchema.xml\" ";
			public const string CCHANNELFUNCTIONS_DEFAULT = XML._cstrXMLVersionHeader + "<FDT " + CXMLNS_CHANNELFUNCTIONS + CXMLNS_DATATYPES + CXMLNS_APPID + ">" + "<Functions label=\"DefaultChannelFunctions\" fdt:name=\"\" help=\"\"/></FDT>";
			public const string CFUNCTIONS_DEFAULT = XML._cstrXMLVersionHeader + "<FDT " + CXMLNS_FUNCTIONS + CXMLNS_DATATYPES + CXMLNS_APPID + ">" + "\t\t<Functions label=\"Functions\" fdt:name=\"\" help=\"\"/></FDT>";
			public const string CSCANRESPONSE_DEFAULT = XML._cstrXMLVersionHeader + "<TopologyScan xmlns=\"x-schema:DTMTopologyScanSchema.xml\" xmlns:fdthart=\"x-schema:FDTHARTCommunicationSchema.xml\" xmlns:dtminfo=\"x-schema:DTMInformationSchema.xml\" xmlns:fdthartdevice=\"x-schema:DTMHARTDeviceSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\"/>";
			/// <summary>
			/// An unclosed FDT start tag with no XML declaration; content is appended after it and
			/// _cstrXMLFDTEndElement closes it.
			/// </summary>
			public const string _cstrXMLHARTCommunicationSchema = "<FDT xmlns=\"x-schema:FDTHARTCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">";	
			public const string CINFORMATION_DEFAULT = XML._cstrXMLVersionHeader + "<FDT></FDT>";
			public const string _cstrXMLFDTEndElement = "</FDT>";
			#endregion
			public const string _cstrStandardParameterPath = "FDT";
			#endregion
		}
		#endregion

		#region LICENSE definitions
		public const string _cstrLicenseScope = "__LICENSE";
		public const string _cstrOnlineLicenseStatusTextLabel = "__ONLINE_LICENSE_STATUS_LABEL";
		public const string _cstrTestLicenseStatusTextLabel = "__TEST_LICENSE_STATUS_LABEL";
		public const string _cstrDefaultLicenseStatusTextLabel = "__DEFAULT_LICENSE_STATUS_LABEL";
		#endregion
		#region Generic icon file name
		/// <summary>
		/// Name of the device icon file.
		/// </summary>
		public const string _cstrDeviceIconFileName		= @"\Device.ico";		
		#endregion
	}
}
