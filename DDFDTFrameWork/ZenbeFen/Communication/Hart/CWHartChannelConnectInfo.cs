/*
 * Parses a HART ConnectRequest document into a channel connection description. The constructor
 * sets defaults and generates a fresh CommRef GUID. It then reads the tag, preamble count,
 * primary-master and long-frame flags, short address and, when a LongAddress element exists, its
 * five address bytes. The getters expose these values, and LongAddress assembles the five bytes
 * into an array only when that element was seen. Protected setters let derived types fill in the
 * long-address parts.
 */
using System;
using System.Xml;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication;
using ZenbeFen.Tracer;
using Jigfdt.Fdt100;

namespace ZenbeFen.Communication.Hart
{
    /// <summary>
    /// The channel connect information.
    /// </summary>
	public class CWHartChannelConnectInfo : BaseChannelConnectInfo
	{
		//
		// Private variables
		//
		private byte					_byShortAddress;
		/// <summary>
		/// Gates LongAddress: while false, the getter returns null and the other long-address bytes
		/// are ignored.
		/// </summary>
		private bool					_bLongAddressUsed;
		private byte					_byManufacturerId;
		private byte					_byDeviceTypeId;
		private byte					_byLongAddress1;
		private byte					_byLongAddress2;
		private byte					_byLongAddress3;
		private byte					_byPreambleCount;
		private bool					_bPrimaryMaster;
		private bool					_bLongFrameRequired;
		private string					_strTag;


		//
		// Public properties
		//
		public byte			ShortAddress		{ get { return _byShortAddress; } }
		/// <summary>
		/// Setting this alone does not fill the address bytes; any part not set through its own
		/// setter stays 0.
		/// </summary>
		protected bool		LongAddressUsedSet	{ set { _bLongAddressUsed	= value; } }

		public byte			ManufacturerId		{ get { return _byManufacturerId; } }
		protected byte		ManufacturerIdSet	{ set { _byManufacturerId	= value; } }
		public byte			DeviceTypeId		{ get { return _byDeviceTypeId; } }
		protected byte		DeviceTypeIdSet		{ set { _byDeviceTypeId		= value; } }
		public byte			LongAddress1		{ get { return _byLongAddress1; } }
		protected byte		LongAddress1Set		{ set { _byLongAddress1		= value; } }
		public byte			LongAddress2		{ get { return _byLongAddress2; } }
		protected byte		LongAddress2Set		{ set { _byLongAddress2		= value; } }
		public byte			LongAddress3		{ get { return _byLongAddress3; } }
		protected byte		LongAddress3Set		{ set { _byLongAddress3		= value; } }
		public byte[] LongAddress
		{
			get
			{
			byte[]	byLongAddress;
				byLongAddress				= null;
				if ( _bLongAddressUsed)
				{
					// Byte order is manufacturerId, deviceTypeId, address1, address2, address3,
					// e.g. 38,6,1,2,3 gives {38,6,1,2,3}. A new array is built on every read, so
					// changing it does not alter the fields.
					byLongAddress				= new byte[5];
					byLongAddress[0]			= _byManufacturerId;
					byLongAddress[1]			= _byDeviceTypeId;
					byLongAddress[2]			= _byLongAddress1;
					byLongAddress[3]			= _byLongAddress2;
					byLongAddress[4]			= _byLongAddress3;
				}
				return byLongAddress;
			}
		}

		public byte			PreambleCount		{ get { return _byPreambleCount; } }
		public bool			PrimaryMaster		{ get { return _bPrimaryMaster; } }
		public bool			LongFrameRequired	{ get { return _bLongFrameRequired; } }
		public string		Tag					{ get { return _strTag; } }


		public CWHartChannelConnectInfo(IFdtCommunicationEvents callBack, string invokeId, string strConnectRequestDoc) : base(callBack, invokeId, strConnectRequestDoc)
		{
		XmlNode	xmlElement;
			// Set default values
			_bLongAddressUsed				= false;
			_strTag							= "";

			// Each instance gets its own GUID; the channel converter echoes it as
			// communicationReference in the ConnectResponse.
			CommRef							= Guid.NewGuid().ToString();

			// Get data in the connect request document
		XmlSeeker	xmlSeeker				= new XmlSeeker(strConnectRequestDoc);
			// Every attribute is optional; a missing one keeps its default: "" for the tag, 0 for
			// the bytes, false for the flags.
			if ( (xmlElement = xmlSeeker.SelectSingleNode("//x:FDT/x:ConnectRequest/@fdt:tag")) != null) _strTag					 	= xmlElement.InnerText;
			// Convert.ToByte throws on text such as "256" or "x"; nothing catches it, so
			// construction fails.
			if ( (xmlElement = xmlSeeker.SelectSingleNode("//x:FDT/x:ConnectRequest/@preambleCount")) != null) _byPreambleCount		= Convert.ToByte(xmlElement.InnerText);
			if ( (xmlElement = xmlSeeker.SelectSingleNode("//x:FDT/x:ConnectRequest/@primaryMaster")) != null) _bPrimaryMaster			= BaseCommXMLConverter.GetBoolean(xmlElement.InnerText);
			if ( (xmlElement = xmlSeeker.SelectSingleNode("//x:FDT/x:ConnectRequest/@longFrameRequired")) != null) _bLongFrameRequired	= BaseCommXMLConverter.GetBoolean(xmlElement.InnerText);
			if ( (xmlElement = xmlSeeker.SelectSingleNode("//x:FDT/x:ConnectRequest/x:ShortAddress/@shortAddress")) != null) _byShortAddress = Convert.ToByte(xmlElement.InnerText);
			// The element's presence alone sets the flag. Missing attributes inside it leave their
			// bytes 0, e.g. only manufacturerId="38" gives {38,0,0,0,0}.
			if ( (xmlElement = xmlSeeker.SelectSingleNode("//x:FDT/x:ConnectRequest/x:LongAddress")) != null)
			{
				_bLongAddressUsed						= true;
				if ( (xmlElement = xmlSeeker.SelectSingleNode("//x:FDT/x:ConnectRequest/x:LongAddress/@manufacturerId")) != null) _byManufacturerId = Convert.ToByte(xmlElement.InnerText);
				if ( (xmlElement = xmlSeeker.SelectSingleNode("//x:FDT/x:ConnectRequest/x:LongAddress/@deviceTypeId")) != null) _byDeviceTypeId = Convert.ToByte(xmlElement.InnerText);
				if ( (xmlElement = xmlSeeker.SelectSingleNode("//x:FDT/x:ConnectRequest/x:LongAddress/@address1")) != null) _byLongAddress1 = Convert.ToByte(xmlElement.InnerText);
				if ( (xmlElement = xmlSeeker.SelectSingleNode("//x:FDT/x:ConnectRequest/x:LongAddress/@address2")) != null) _byLongAddress2 = Convert.ToByte(xmlElement.InnerText);
				if ( (xmlElement = xmlSeeker.SelectSingleNode("//x:FDT/x:ConnectRequest/x:LongAddress/@address3")) != null) _byLongAddress3 = Convert.ToByte(xmlElement.InnerText);
			}
		}
	}
}
