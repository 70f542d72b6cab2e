using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DeviceDriver
{
	/// <summary>
	/// The DD data set saved with the DTM: a version and the offline value of each persistent variable.
	/// Enumerable by pattern only: an IEnumerable would be written by XmlSerializer as a bare list without Version.
	/// </summary>
	public class DeviceTypePersistency
	{
		/// <summary>
		/// Compared with _ciPersistentDataVersion when loading.
		/// </summary>
		[XmlAttribute]
		public int Version;

		/// <summary>
		/// Each entry is a repeated Parameter element directly under the root, without a wrapper
		/// element.
		/// </summary>
		[XmlElement("Parameter")]
		public List<Parameter> Parameters = new List<Parameter>();

		public void Add(Parameter p)
		{
			Parameters.Add(p);
		}

		public IEnumerator GetEnumerator()
		{
			return Parameters.GetEnumerator();
		}
	}

	/// <summary>
	/// One variable: TLO name, value as hex string of its HART bytes, and whether it is still to be written to the device.
	/// </summary>
	public class Parameter
	{
		[XmlAttribute]
		public string Name;

		[XmlAttribute]
		public string Value;

		/// <summary>
		/// Read back by SetPersistentData to set the edit flag.
		/// </summary>
		[XmlAttribute]
		public bool ToBeWritten;
	}

	public class DeviceTypePersistencyXmlSerializer : XmlSerializer
	{
		public DeviceTypePersistencyXmlSerializer() : base(typeof(DeviceTypePersistency))
		{
		}
	}
}
