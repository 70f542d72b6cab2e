using System;
using System.Collections;
using System.Xml;
using CyleNor;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication;

/// <summary>
/// The DTM's parameter document (DTMParameterSchema: FDT/DtmDevice with tag, device type, bus information and the
/// variables the business object exports), its storage and data set state. In the global namespace: a namespaced one
/// would be hidden by, or clash with, System.Reflection.ParameterInfo in the files that use both.
/// </summary>
public class ParameterInfo
{
	private const string _cstrNsParameter = "x-schema:DTMParameterSchema.xml";
	private const string _cstrNsFdt = "x-schema:FDTDataTypesSchema.xml";

	private readonly CWBaseDTM _DTMModule;
	/// <summary>
	/// Default device type so that GetParameterInfo can build a document before Initialize has been
	/// called.
	/// </summary>
	private DeviceTypeInfo _DeviceType = new DeviceTypeInfo("", "", "", "", "", DTMACCESS.READWRITE, "", DateTime.MinValue);
	private readonly ArrayList _Languages = new ArrayList();
	private BaseBusInformation _BusInformation;
	private string _strVendor = "";
	private string _strVersion = "";
	private DateTime _Date;
	private string _strTag = "";
	/// <summary>
	/// A new instance counts as saved and unchanged until one of the setters or
	/// SetTransientValidModified says otherwise.
	/// </summary>
	private STORAGE_STATE _StorageState = STORAGE_STATE.SAVED;
	private DATASET_STATE _DataSetState = DATASET_STATE.NORMAL;

	public ParameterInfo(CWBaseDTM DTMModule)
	{
		_DTMModule = DTMModule;
	}

	public void Initialize(string name, string vendor, DTMACCESS access, string version, DateTime date)
	{
		// Replaces the whole device type, so languages and bus categories added before this call
		// are no longer in the document.
		_DeviceType = new DeviceTypeInfo(name, vendor, "", "", "", access, version, date);
		_strVendor = vendor;
		_strVersion = version;
		_Date = date;
	}

	public string Vendor { get { return _strVendor; } }
	public string Version { get { return _strVersion; } }
	public DateTime Date { get { return _Date; } }
	/// <summary>The free text of the DTM's device type.</summary>
	public string Description { get { return _DTMModule.ThisDeviceType == null ? "" : _DTMModule.ThisDeviceType.Information; } }
	public string Tag { get { return _strTag; } set { _strTag = value; } }

	public STORAGE_STATE StorageState { get { return _StorageState; } }
	public STORAGE_STATE SetStorageState { set { _StorageState = value; } }
	public DATASET_STATE DataSetState { get { return _DataSetState; } }
	public DATASET_STATE SetDataSetState { set { _DataSetState = value; } }

	/// <summary>Imported data: valid, modified and not yet saved.</summary>
	public void SetTransientValidModified()
	{
		_DataSetState = DATASET_STATE.VALIDATED;
		_StorageState = STORAGE_STATE.DOWNLOAD;
	}

	public void AddLanguage(LANGUAGE_ID languageId)
	{
		// Stored as int, not as the enum, because IsSuppLanguage looks up an int and
		// ArrayList.Contains compares with Equals, which never matches a boxed enum against a
		// boxed int.
		if (!_Languages.Contains((int)languageId))
			_Languages.Add((int)languageId);
		// Passed on each call, even when the language is already in the local list.
		_DeviceType.AddLanguage(languageId);
	}

	public bool IsSuppLanguage(int languageId)
	{
		return _Languages.Contains(languageId);
	}

	public void AddBusCategory(string protocolId, string name, COMMTYPE commType)
	{
		_DeviceType.AddBusCategory(protocolId, name, commType);
	}

	public BaseBusInformation BusInformation { set { _BusInformation = value; } }

	/// <summary>Takes tag and bus information from a parameter document; the bus information puts them into its variables.</summary>
	public void SetParameterInfo(XmlParameters xmlParameters)
	{
		if (xmlParameters == null)
			return;
		string strTag = xmlParameters.FDTTag;
		// A missing tag keeps the current one; an empty tag replaces it.
		if (strTag != null)
			_strTag = strTag;
		if (_BusInformation != null)
			_BusInformation.RetrieveBusInformationFromParameters(xmlParameters);
	}

	/// <summary>The parameter document: tag, device type (languages, bus categories), exported variables, bus information.</summary>
	public string GetParameterInfo()
	{
		XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement("FDT", _cstrNsParameter);
		// Declares the fdt prefix on the root so that attributes in the FDT data type namespace,
		// like the tag below, can use it.
		root.SetAttribute("xmlns:fdt", _cstrNsFdt);
		doc.AppendChild(root);
		if (_BusInformation != null)
			_BusInformation.AddProtocolNamespaces(root);
		XmlElement device = doc.CreateElement("DtmDevice", _cstrNsParameter);
		device.SetAttribute("tag", _cstrNsFdt, _strTag);
		root.AppendChild(device);
		// Children of DtmDevice appear in the order they are added here: device type, exported
		// variables, then BusInformation.
		_DeviceType.GetDeviceTypeInfo(doc, device);
		if (_DTMModule.BOModule != null)
			_DTMModule.BOModule.ExportVariables(doc, device, _DTMModule.Configuration.ExportMode);
		// BusInformation is always written, and stays empty when no bus information is set.
		XmlElement busInformation = doc.CreateElement("BusInformation", _cstrNsParameter);
		device.AppendChild(busInformation);
		if (_BusInformation != null)
			_BusInformation.AddBusInformationToParameters(ref doc, busInformation, _DTMModule.Tracer, _DTMModule.XMLSchemaPath, _DTMModule.DtmDataPath);
		return doc.OuterXml;
	}
}
