/*
 * Adapts HART channel handling to a gateway. CWHartGWChannelConnectInfo lets a caller set a packed
 * device type and a numeric device ID, and splits them into the manufacturer, device type and
 * long-address bytes the base connect info holds. CWHartGWChannelXmlConverter turns a
 * DataExchangeRequest document into a HARTTransactionInfo holding the communication reference,
 * request bytes and command number. It also turns a finished transaction back into a
 * DataExchangeResponse or CommunicationError document under the HART communication schema.
 */
namespace DDFDTFrameWork
{
    using ZenbeFen.BaseDefinitions;
    using ZenbeFen.Communication;
    using ZenbeFen.Communication.Hart;
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Xml;

    /// <summary>CWHartGWChannelConnectInfo handles the parameters required for the connect request</summary>
    [ComVisible(false)]
    internal class CWHartGWChannelConnectInfo : CWHartChannelConnectInfo
    {
        #region constructors

        /// <summary>CWHartGWChannelConnectInfo is the constructor of the HARTGWConnectInfo object</summary>
        public CWHartGWChannelConnectInfo(Jigfdt.Fdt100.IFdtCommunicationEvents callBack, string invokeId,
            string strConnectRequestDoc)
            : base(callBack, invokeId, strConnectRequestDoc)
        {
        }

        #endregion constructors

        #region public and internal variables

        /// <summary>ExtendedDeviceTypeSet for Hart GW ExtendeDeviceType = ManufacturerId * 256 + DeviceTypeId</summary>
        public int ExtendedDeviceTypeSet
        {
            set
            {
                // For example, 0x1234 gives DeviceTypeId 0x34 and ManufacturerId 0x12, and bits
                // above the low 16 are dropped.
                DeviceTypeIdSet = (byte)(value & 0xff);
                ManufacturerIdSet = (byte)((value >> 8) & 0xff);
            }
        }

        /// <summary>DeviceIdSet for Hart GW</summary>
        public int DeviceIdSet
        {
            set
            {
                // The low three bytes go from LongAddress3 (lowest) to LongAddress1 (highest), so
                // 0x0A0B0C gives 0x0C, 0x0B and 0x0A. The top byte is ignored, and the long
                // address is marked as in use.
                this.LongAddress3Set = (byte)(value & 0xff);
                this.LongAddress2Set = (byte)((value >> 8) & 0xff);
                this.LongAddress1Set = (byte)((value >> 16) & 0xff);
                this.LongAddressUsedSet = true;
            }
        }

        #endregion public and internal variables
    }

    /// <summary>CWHartGWChannelXmlConverter</summary>
    [ComVisible(false)]
    internal class CWHartGWChannelXmlConverter : CWHartChannelXmlConverter
    {
        #region base xml converter functions

        /// <summary>ConvertHARTTransactionRequest converts from XML to HARTTransactionInfo</summary>
        public override BaseTransactionInfo ConvertTransactionRequest(string strTransactionRequest)
        {
            // Any exception while parsing, such as malformed XML or a non-numeric command, makes
            // the method return null instead of a partly filled object.
            HARTTransactionInfo ti = new HARTTransactionInfo();
            try
            {
                string sDataRequest = string.Empty;
                // The raw request XML is kept on the transaction before any parsing.
                ti.FieldbusFrameRequest = strTransactionRequest;
                XmlSeeker xml = new XmlSeeker(strTransactionRequest);
                XmlNode node = xml.SelectSingleNode("//x:FDT/x:DataExchangeRequest/@communicationReference");
                if (node != null)
                {
                    ti.CommRef = node.Value;
                }
                node = xml.SelectSingleNode("//x:FDT/x:DataExchangeRequest/fdt:CommunicationData/@byteArray");
                if (node != null)
                {
                    sDataRequest = node.Value;
                }
                // When the byteArray attribute is missing, the conversion still runs with an empty
                // string as input.
                ti.DataRequest = BaseFunctions.ConvertStringToByteArray(sDataRequest);
                node = xml.SelectSingleNode("//x:FDT/x:DataExchangeRequest/@commandNumber");
                if (node != null)
                {
                    // Non-numeric text makes Convert.ToInt32 throw, which leads to the catch and a
                    // null result. A missing attribute leaves Command as the constructor set it.
                    ti.Command = Convert.ToInt32(node.Value);
                }
            }
            catch (Exception)
            {
                ti = null;
            }
            return ti;
        }

        /// <summary>ConvertTransactionResponse creates the transaction response in xml format for Hart</summary>
        public override string ConvertTransactionResponse(BaseTransactionInfo transactionInfo)
        {
            StringBuilder strOut = new StringBuilder();
            strOut.Append("<?xml version=\"1.0\"?>");
            strOut.Append("<FDT xmlns=\"x-schema:FDTHARTCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">");
            // A data response is only produced when there is no communication error and the object
            // is a HARTTransactionInfo. An error-free object of another type is reported as
            // noConnection.
            if (transactionInfo.CommError == COMMUNICATION_ERROR.COMMUNICATION_ERROR_NONE)
            {
                HARTTransactionInfo ti = (transactionInfo as HARTTransactionInfo);
                if (ti != null)
                {
                    strOut.Append("<DataExchangeResponse ");
                    strOut.Append(CWHartCommXmlConverter.BuildHARTCommandNumberAttributeFrame(ti.Command.ToString()));
                    strOut.Append(CWHartCommXmlConverter.BuildHARTCommunicationReferenceAttributeFrame(ti.CommRef));
                    // The CommunicationData element is always written, with an empty byteArray
                    // when there is no response data.
                    strOut.Append(">\r\n<fdt:CommunicationData byteArray=\"");
                    if (ti.DataResponse != null)
                    {
                        strOut.Append(BaseFunctions.ConvertByteArrayToString(ti.DataResponse));
                    }
                    strOut.Append("\"/>\r\n");
                    // Device status and command response are passed as their ToString text to the
                    // status element built by the HART helper.
                    strOut.Append(CWHartCommXmlConverter.BuildStatusElementFrame(ti.DeviceStatus.ToString(),
                        ti.CommandResponse.ToString()));
                    strOut.Append("</DataExchangeResponse>");
                }
                else
                {
                    strOut.Append(
                        "<fdt:CommunicationError communicationError=\"noConnection\" tag=\"\" />");
                }
            }
            else
            {
                strOut.Append("<fdt:CommunicationError communicationError=\"");
                // Each listed error maps to its schema name, and both the protocol-specific error
                // and any unlisted value become dtmSpecific.
                switch (transactionInfo.CommError)
                {
                    case COMMUNICATION_ERROR.COMMUNICATION_ERROR_ABORT:
                        strOut.Append("abort");
                        break;
                    case COMMUNICATION_ERROR.COMMUNICATION_ERROR_BUSY:
                        strOut.Append("busy");
                        break;
                    case COMMUNICATION_ERROR.COMMUNICATION_ERROR_INVALID_COMMUNICATION_REFERENCE:
                        strOut.Append("invalidCommunicationReference");
                        break;
                    case COMMUNICATION_ERROR.COMMUNICATION_ERROR_NO_CONNECTION:
                        strOut.Append("noConnection");
                        break;
                    case COMMUNICATION_ERROR.COMMUNICATION_ERROR_NO_PARALLEL_SERVICES:
                        strOut.Append("noParallelServices");
                        break;
                    case COMMUNICATION_ERROR.COMMUNICATION_ERROR_NO_PENDING_REQUEST:
                        strOut.Append("noPendingRequest");
                        break;
                    case COMMUNICATION_ERROR.COMMUNICATION_ERROR_TIMEOUT:
                        strOut.Append("timeout");
                        break;
                    case COMMUNICATION_ERROR.COMMUNICATION_ERROR_PROTOCOL_SPECIFIC:
                        strOut.Append("dtmSpecific");
                        break;
                    default:
                        strOut.Append("dtmSpecific");
                        break;
                }
                // Every error element is written with an empty tag attribute.
                strOut.Append("\" tag=\"\" />");
            }
            strOut.Append("</FDT>");
            return strOut.ToString();
        }
        #endregion base xml converter functions
    }
}
