using System.ComponentModel;
using System.Reflection;

namespace DeviceDriver
{
	/// <summary>
	/// Helpers for the TLO enumeration.
	/// </summary>
	internal static class CConsts
	{
		/// <summary>
		/// TLO name of an enumTLO member: its [Description] if it has one, else the member name;
		/// each index is appended as ".index" (as in "__DDC_ADDONS.0.__DDC__HOSTLOCALE").
		/// </summary>
		internal static string GetEnumDescription(enumTLO e, params int[] index)
		{
			string sName = e.ToString();
			// An undefined enum value formats as a number. GetField then returns null, and that
			// number is kept as the name.
			FieldInfo fi = typeof(enumTLO).GetField(sName);
			if (fi != null)
			{
				DescriptionAttribute[] attrs = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
				if (attrs.Length > 0)
					sName = attrs[0].Description;
			}
			if (index != null)
				foreach (int i in index)
					sName += "." + i;
			return sName;
		}
	}
}
