using System;
using System.Globalization;
using System.Xml;
using ZenbeFen.Tracer;

namespace ZenbeFen.BaseDefinitions
{
	/// <summary>
	/// A DTM parameter document (FDT/DtmDevice): device tag, bus information (SlaveAddress) and the exported
	/// variables (fdt:DtmVariable name=… / fdt:Value / fdt:Variant dataType=… / fdt:StringData|NumberData).
	/// </summary>
	public class XmlParameters : XmlSeeker
	{
		/// <summary>
		/// Namespace URI of the FDT data types. New fdt: elements and the fdt:tag attribute are
		/// created in it, so the fdt: queries of this class find them again.
		/// </summary>
		private const string _cstrFdtNs = "x-schema:FDTDataTypesSchema.xml";

		public XmlParameters(string xmlDocument, CWTracer Tracer, string strSchemaPath, string strDataPath)
			: base(xmlDocument, false, Tracer, strSchemaPath, strDataPath)
		{
		}

		/// <summary>
		/// The class is the XmlDocument itself, so edits made through this property change this
		/// document.
		/// </summary>
		public XmlDocument XmlDocument { get { return this; } }

		/// <summary>All exported variables (fdt:DtmVariable elements).</summary>
		public XmlNodeList ExportedVariables { get { return SelectNodes("//fdt:DtmVariable"); } }

		/// <summary>The tag of the device (DtmDevice/@fdt:tag).</summary>
		public string FDTTag
		{
			// local-name() matches DtmDevice under any prefix or namespace, but the tag attribute
			// must be in the fdt namespace. The result is null when there is no device or no tag.
			get { return Attribute("//*[local-name()='DtmDevice']/@fdt:tag"); }
			set
			{
				// Without a DtmDevice element the setter does nothing; no element is created.
				XmlElement device = SelectSingleNode("//*[local-name()='DtmDevice']") as XmlElement;
				if (device != null)
					device.SetAttribute("tag", _cstrFdtNs, value);
			}
		}

		/// <summary>The bus address (BusInformation/SlaveAddress/@slaveAddress).</summary>
		public string SlaveAddress
		{
			// Null when there is no SlaveAddress element or it has no slaveAddress attribute.
			get { return Attribute("//*[local-name()='SlaveAddress']/@slaveAddress"); }
			set
			{
				XmlElement address = SelectSingleNode("//*[local-name()='SlaveAddress']") as XmlElement;
				// Written without a namespace, to match the unprefixed @slaveAddress the getter
				// reads.
				if (address != null)
					address.SetAttribute("slaveAddress", value);
			}
		}

		/// <summary>The device type's version information, as written by the DTM's ParameterInfo.</summary>
		public ParameterDeviceType DeviceType { get { return new ParameterDeviceType(Attribute("//fdt:VersionInformation/@name")); } }

		/// <summary>The value of an exported variable as text, or null if the document does not hold it.</summary>
		public string GetParameter(string strVariable)
		{
			// The data element sits three levels below the variable:
			// DtmVariable/Value/Variant/StringData or NumberData.
			XmlElement data = DataElement(strVariable);
			if (data == null)
				return null;
			// An element with "string" is read from it; any other is read from "number". An
			// element with neither gives "", not null.
			return data.HasAttribute("string") ? data.GetAttribute("string") : data.GetAttribute("number");
		}

		/// <summary>The value of an exported variable typed by its fdt:Variant/@dataType, or null.</summary>
		public object GetParameterValue(string strVariable)
		{
			string strValue = GetParameter(strVariable);
			if (strValue == null)
				return null;
			// DataElement is found again here and is non-null, since GetParameter returned a
			// value. Its parent is the fdt:Variant that carries dataType.
			XmlElement variant = (XmlElement)DataElement(strVariable).ParentNode;
			switch (variant.GetAttribute("dataType"))
			{
				// Invariant culture makes "1.5" parse the same under every system locale. Text out
				// of range or not a number throws; for example, "300" as a byte raises
				// OverflowException.
				case "byte": return Convert.ToByte(strValue, CultureInfo.InvariantCulture);
				case "int": return Convert.ToInt32(strValue, CultureInfo.InvariantCulture);
				case "unsigned": return Convert.ToUInt32(strValue, CultureInfo.InvariantCulture);
				case "float": return Convert.ToSingle(strValue, CultureInfo.InvariantCulture);
				case "double": return Convert.ToDouble(strValue, CultureInfo.InvariantCulture);
				// Every other type, including the "ascii" that SetParameter writes, is returned as
				// the text.
				default: return strValue;
			}
		}

		/// <summary>Sets the value of an exported variable; a variable the document lacks is added as text.</summary>
		public void SetParameter(string strVariable, string strValue)
		{
			XmlElement data = DataElement(strVariable);
			if (data != null)
			{
				// An existing value keeps its kind. The variant's dataType is not changed, so it
				// must still fit the new text.
				data.SetAttribute(data.HasAttribute("string") ? "string" : "number", strValue);
				return;
			}
			XmlNode variables = SelectSingleNode("//fdt:DtmVariables");
			if (variables == null)
			{
				// The container goes under DtmDevice, or under the root when there is none. With
				// no root (the document failed to load), nothing is written.
				XmlNode parent = SelectSingleNode("//*[local-name()='DtmDevice']") ?? DocumentElement;
				if (parent == null)
					return;
				XmlElement exported = CreateElement("ExportedVariables");
				variables = CreateElement("fdt", "DtmVariables", _cstrFdtNs);
				exported.AppendChild(variables);
				parent.AppendChild(exported);
			}
			XmlElement variable = CreateElement("fdt", "DtmVariable", _cstrFdtNs);
			variable.SetAttribute("name", strVariable);
			XmlElement value = CreateElement("fdt", "Value", _cstrFdtNs);
			XmlElement variant = CreateElement("fdt", "Variant", _cstrFdtNs);
			variant.SetAttribute("dataType", "ascii");
			XmlElement stringData = CreateElement("fdt", "StringData", _cstrFdtNs);
			stringData.SetAttribute("string", strValue);
			variant.AppendChild(stringData);
			value.AppendChild(variant);
			variable.AppendChild(value);
			variables.AppendChild(variable);
		}

		private XmlElement DataElement(string strVariable)
		{
			// Takes the first variable whose name matches exactly, case-sensitive; later
			// duplicates are never reached. Null when none matches or the variable has no element
			// three levels down.
			foreach (XmlElement variable in ExportedVariables)
			{
				if (variable.GetAttribute("name") == strVariable)
					return variable.SelectSingleNode("*/*/*") as XmlElement;
			}
			return null;
		}

		private string Attribute(string xpath)
		{
			// Value of the first matching node only; null when nothing matches.
			XmlNode node = SelectSingleNode(xpath);
			return node == null ? null : node.Value;
		}

		/// <summary>Device type part of a parameter document.</summary>
		public class ParameterDeviceType
		{
			private readonly ParameterVersionInformation _VersionInformation;
			/// <summary>
			/// Holds only the version name, which is null when the document has no
			/// fdt:VersionInformation.
			/// </summary>
			internal ParameterDeviceType(string strName) { _VersionInformation = new ParameterVersionInformation(strName); }
			public ParameterVersionInformation VersionInformation { get { return _VersionInformation; } }
		}

		/// <summary>Version information of a device type.</summary>
		public class ParameterVersionInformation
		{
			private readonly string _strName;
			internal ParameterVersionInformation(string strName) { _strName = strName; }
			public string Name { get { return _strName; } }
		}
	}
}
