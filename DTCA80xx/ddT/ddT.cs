// Namespaces of the generated device description that DataBase.cs and UpDownload.cs name. This driver's
// description is hand-written (enumTLO, dataset.cs, Label.cs); only the attribute types below are used.
namespace ddT
{
	public static class Types
	{
		/// <summary>Attribute slots: eMenu the label slot every TLO has, eValue the value slot of a variable.</summary>
		public enum eAttributeType : short
		{
			eMenu = 0,
			eValue = 7
		}
	}
}

namespace ddV
{
	internal static class CNamespace { }
}

namespace DeviceDriver.ComLib
{
	internal static class CNamespace { }
}
