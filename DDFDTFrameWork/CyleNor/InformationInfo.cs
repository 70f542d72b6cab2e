using System;
using System.Xml;
using System.Collections;
using ZenbeFen.BaseDefinitions;

namespace CyleNor
{
	/// <summary>
	/// Wrapper class to define the information referring a standard DTM.
	/// </summary>
	public class InformationInfo
	{
		/// <summary>
		/// Internal constructor to create an information object for a standard DTM. (delivered in DTM Generic Base)
		/// </summary>
		internal InformationInfo(bool schemapathlistsupported)
		{
			_schemaPathListSupported = schemapathlistsupported;
			// The list exists even when schema paths are unsupported, so AddSchemaPath still
			// works. The paths are then just not written.
			_schemaPathList = new ArrayList();
		}

		/// <summary>
		/// Initialize the class instance
		/// </summary>
		/// <param name="name">
		///     Provides the name of the DTM
		/// </param>
		/// <param name="vendor">
		///     Provides the name of the manufacturer or service provider
		/// </param>
		/// <param name="access">
		///     Defines the access for the configuration data of a device
		/// </param>
		/// <param name="version">
		///     "Status version" of the DTM. This string may contain information about device types contained and compatibility.
		/// </param>
		/// <param name="date">
		///     Date of the status version of the DTM.
		/// </param>
		public void Initialize(string name, string vendor,
				ZenbeFen.BaseDefinitions.DTMACCESS access, string version, DateTime date)
		{
			// Initialize succeeds only once; a second call throws and leaves the earlier values in
			// place.
			if (! _isInitialized)
			{
				// The FDT version written is fixed at major 1, minor 2.
				_fdtMajorVersion = "1";
				_fdtMinorVersion = "2";
				_dtmName = name;
				_dtmVendor = vendor;
				_access = access;
				_version = version;
				_date = date;
				// Device types added before Initialize are discarded here, because the list set by
				// the field initializer is replaced.
				_deviceTypes = new ArrayList();
				_isInitialized = true;
			}
			else
			{
				throw new Exception("Information object is already initialized");
			}
		}

		/// <summary>
		/// Adds information of a device type to the DTM information
		/// The collection formerly added device types will be cleared by call of Initialize
		/// </summary>
		/// <param name="DevInfo">
		///     Reference to the device information object defining a device type
		/// </param>
        public void AddDeviceType(DeviceTypeInfo DevInfo)
		{
			_deviceTypes.Add(DevInfo);
		}

		/// <summary>
		/// adds a new schema path to the schema path list of the DTM information.
		/// If empty path specified and the busCategory exists it is removed from the list.
		/// If busCategory already exists and path is not empty it is not added to the list.
		/// </summary>
		/// <param name="protocolid">
		///     protocol id corresponding to the schema path
		/// </param>
		/// <param name="path">
		///     directory which contains the used protocol schemas
		/// </param>
		public bool AddSchemaPath(string protocolid, string path)
		{
			bool result = false;
			// This lock serializes changes with the read in GetInformationInfo.
			lock(_schemaPathList.SyncRoot)
			{
				// if path empty, busCategory should be removed
				if (path == "")
				{
					foreach (SchemaPath schemaPath in _schemaPathList)
					{
						if (schemaPath.ProtocolId == protocolid)
						{
							// Breaking right after Remove is required, because continuing to
							// enumerate an ArrayList after it has been modified throws.
							_schemaPathList.Remove(schemaPath);
							result = true;
							break;
						}
					}
				}
				else
				{
					// True means the path was added. An existing entry for the same protocol id is
					// kept, not replaced, and the call returns false.
					result = true;
					foreach (SchemaPath schemaPath in _schemaPathList)
					{
						if (schemaPath.ProtocolId == protocolid)
						{
							result = false;
							break;
						}
					}
					if (result)
					{
						_schemaPathList.Add(new SchemaPath(protocolid, path));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Method to get information of the DTM information.
		/// </summary>
		/// <returns>
		///     Information node of the DTM information (xml text)
		/// </returns>
		public string GetInformationInfo()
		{
			string strData = "";

			// date formatting
			string strDate = _date.ToString("yyyy-MM-dd");

			{
				// root node action
				System.Xml.XmlElement root;
				System.Xml.XmlDeclaration xmldecl = null;
				System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();

				xmldecl= xmldoc.CreateXmlDeclaration("1.0",null, null);
				xmldoc.AppendChild(xmldecl);

				root = xmldoc.CreateElement("FDT");
				root.SetAttribute("xmlns",             "x-schema:DTMInformationSchema.xml");
				root.SetAttribute("xmlns:fdt",         "x-schema:FDTDataTypesSchema.xml");
				root.SetAttribute("xmlns:fdtappid", "x-schema:FDTApplicationIdSchema.xml");
				XmlElement list;
				XmlElement dInfo;
				dInfo = (XmlElement)xmldoc.AppendChild(root);

                XmlElement dtmInfo = xmldoc.CreateElement("DtmInfo");
				list = (XmlElement)dInfo.AppendChild(dtmInfo);

                XmlElement fdtVer = xmldoc.CreateElement("FDTVersion");
				fdtVer.SetAttribute("major", _fdtMajorVersion);
				fdtVer.SetAttribute("minor", _fdtMinorVersion);
				list.AppendChild(fdtVer);

                XmlElement vInfo = xmldoc.CreateElement("fdt", "VersionInformation", "x-schema:FDTDataTypesSchema.xml");
				vInfo.SetAttribute("name",        _dtmName);
				vInfo.SetAttribute("vendor",      _dtmVendor);
				vInfo.SetAttribute("version",     _version);
				vInfo.SetAttribute("date",        strDate);
				// READWRITE sets both flags to 1, READ or WRITE sets only its own flag, and any
				// other value sets both to 0.
				if ((_access == DTMACCESS.DTMACCESS_READ) || (_access == DTMACCESS.DTMACCESS_READWRITE))
				{
					vInfo.SetAttribute("readAccess",  "1");
				}
				else
				{
					vInfo.SetAttribute("readAccess",  "0");
				}
				if ((_access == DTMACCESS.DTMACCESS_WRITE) || (_access == DTMACCESS.DTMACCESS_READWRITE))
				{
					vInfo.SetAttribute("writeAccess", "1");
				}
				else
				{
					vInfo.SetAttribute("writeAccess", "0");
				}
				list.AppendChild(vInfo);
				if(_schemaPathListSupported)
				{
					XmlElement schemaPathListNode = null;
					XmlElement schemaPath = null;
					lock(_schemaPathList.SyncRoot)
					{
						schemaPath = null;
						// The DtmSchemaPaths element is omitted entirely when no paths are
						// registered.
						if (_schemaPathList.Count > 0)
						{
							schemaPathListNode = xmldoc.CreateElement("DtmSchemaPaths");
							list.AppendChild(schemaPathListNode);
							for (int i = 0; i < _schemaPathList.Count; i++)
							{
								SchemaPath protocolPath = _schemaPathList[i] as SchemaPath;
								schemaPath = xmldoc.CreateElement("DtmSchemaPath");
								// These attributes are placed in the FDT data types namespace,
								// unlike the plain FDTVersion attributes.
								schemaPath.SetAttribute("busCategory", "x-schema:FDTDataTypesSchema.xml", protocolPath.ProtocolId);
								schemaPath.SetAttribute("path", "x-schema:FDTDataTypesSchema.xml", protocolPath.Path);
								schemaPathListNode.AppendChild(schemaPath);
							}
						}
					}
				}

				XmlElement dTypes = xmldoc.CreateElement("DtmDeviceTypes");
				list = (XmlElement)list.AppendChild(dTypes);

				foreach (DeviceTypeInfo DevInfo in _deviceTypes)
				{
					DevInfo.GetDeviceTypeInfo(xmldoc, dTypes);
				}
				// InnerXml includes the XML declaration, which has no encoding or standalone
				// attribute because both were passed as null.
				strData = xmldoc.InnerXml;
			}
			return strData;
		}

		internal bool IsInitialized
		{
			get
			{
				return _isInitialized;
			}
		}
		private string _fdtMajorVersion;
		private string _fdtMinorVersion;
		private string _dtmName;
		private string _dtmVendor;
		private ZenbeFen.BaseDefinitions.DTMACCESS _access;
		private string _version;
		private System.DateTime _date;
		private ArrayList _deviceTypes = new ArrayList();
		private ArrayList _schemaPathList = null;
		private bool _schemaPathListSupported = false;
		private bool _isInitialized = false;
	}
}
