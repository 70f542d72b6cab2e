/*
 * Moves a HART slave address and device tag between a driver parameter document and
 * bus-information XML. AddBusInformationToParameters reads the bus address and tag from the
 * parameters. It writes the address as a SlaveAddress element under the given bus node and copies
 * the tag onto the first DtmDevice element. RetrieveBusInformationFromParameters goes the other
 * way: it takes SlaveAddress and FDTTag from an XmlParameters object and stores them under the
 * same variable names. Both directions rely on GetVariableMapping to turn the two map ids into
 * those names.
 */
using System;
using System.Xml;
using ZenbeFen.Communication;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Tracer;

namespace ZenbeFen.Communication.Hart
{
	/// <summary>
	/// The HART bus information.
	/// </summary>
	public class CWHartBusInformation : BaseBusInformation
	{
		private const string _cstrElementSlaveAddress = "SlaveAddress";
		private const string _cstrAttributeSlaveAddress = "slaveAddress";

		private const string _cstrMapBusAddressId = "BusAddressId";
		public const string _cstrBusAddressVariableName = "__DDC__BUS_ADDRESS";

		private const string _cstrMapTagId = "TagId";
		public const string _cstrTagVariableName = "__DDC__TAG";

		private const string _cstrParametersXMLElementDTMDevice = "DtmDevice";
		private const string _cstrParametersXMLAttributeDTMDevice = "tag";


		public CWHartBusInformation()
		{}


		//
		// Public methods
		//
		public override void AddProtocolNamespaces(XmlElement xmlFDTRootElement)
		{}

		public override void AddBusInformationToParameters( ref XmlDocument xmlParameters,
															XmlNode xmlBusInformationNode,
															CWTracer	tracer,
															string		strSchemaPath,
															string		strDataPath)
		{
			XmlParameters	xmlDriverParameters	= new XmlParameters(	xmlParameters.InnerXml, 
																		tracer, 
																		strSchemaPath, 
																		strDataPath);
			// Adding BA
			string	strBusAddress			= xmlDriverParameters.GetParameter(GetVariableMapping(_cstrMapBusAddressId));
			// Reset first, so a missing parameter (null) leaves 0 rather than the value from an
			// earlier call.
			BusAddress						= 0;
			if ( strBusAddress != null)
			{
				try
				{
					BusAddress	= Convert.ToInt32(strBusAddress);
				}
				catch
				{
					// Convert.ToInt32 throws on text such as "abc" or "99999999999"; any such
					// failure becomes 0, so the SlaveAddress element is still written.
					BusAddress	= 0;
				}
			}
			// The element is created by xmlParameters, so xmlBusInformationNode must belong to
			// that same document, or AppendChild throws.
			XmlElement	SlaveAddressElement		= xmlParameters.CreateElement(_cstrElementSlaveAddress);
			SlaveAddressElement.SetAttribute(_cstrAttributeSlaveAddress, BusAddress.ToString());
			xmlBusInformationNode.AppendChild(SlaveAddressElement);

			// Adding TAG
			string	strTagName				= xmlDriverParameters.GetParameter(GetVariableMapping(_cstrMapTagId));
			// Only the first DtmDevice element receives the tag; with none present the tag is
			// dropped without notice.
			XmlNodeList	DeviceElemList		= xmlParameters.GetElementsByTagName(_cstrParametersXMLElementDTMDevice);
			if ( (DeviceElemList != null) && (DeviceElemList.Count > 0))
			{
				XmlElement	DeviceElement	= (XmlElement)DeviceElemList[0];
				if ( DeviceElement != null)
				{
					// Set device tagname
					DeviceElement.SetAttribute(_cstrParametersXMLAttributeDTMDevice, 
												"x-schema:FDTDataTypesSchema.xml", 
												strTagName);
				}
			}
		}

		/// <summary>
		/// Unlike the parsing in AddBusInformationToParameters, nothing here catches a failed
		/// conversion, so it reaches the caller.
		/// </summary>
		public override void RetrieveBusInformationFromParameters(XmlParameters xmlParameters)
		{
			// Retrieve Bus information
			BusAddress						= Convert.ToInt32(xmlParameters.SlaveAddress);
			// Put Bus information in the parameters
			xmlParameters.SetParameter(GetVariableMapping(_cstrMapBusAddressId), BusAddress.ToString());
			xmlParameters.SetParameter(GetVariableMapping(_cstrMapTagId), xmlParameters.FDTTag);
		}

        /// <summary>
        /// Unknown ids fall through the switch and return null; for example "TagId" maps to
        /// "__DDC__TAG".
        /// </summary>
        public override string GetVariableMapping(string strProtocolAttribute)
        {
            string strVariable = null;
            switch (strProtocolAttribute) {
                case _cstrMapBusAddressId:
                    strVariable = _cstrBusAddressVariableName;
                    break;
                case _cstrMapTagId:
                    strVariable = _cstrTagVariableName;
                    break;
            }
            return strVariable;
        }
	}
}
