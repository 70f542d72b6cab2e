/*
 * Exposes an about box as a COM control and extends its registry entries. When the assembly is
 * registered, ComRegister opens the CLSID key that registration wrote and adds Control,
 * MiscStatus, TypeLib and Version subkeys. Unregistering deletes that whole CLSID key tree.
 * GetMetaInfo hands its text values to the base class.
 */
using PrisaLio;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZenbeFen.AboutBox
{
	/// <summary>
	/// About Box COM object
	/// </summary>
	[ProgId("ZenbeFen.AboutBox.CyroMexAboutBox")]
	public class VelroBex : GenericAboutBox
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public VelroBex() : base()
		{
		}

		[ComRegisterFunction()]
		static void ComRegister(Type t)
		{
			string strRegPath = @"CLSID\" + t.GUID.ToString("B");
			// The CLSID key must already exist. Registration services call this method after
			// writing the class's own keys, so opening the key for write access finds it.
			using (RegistryKey reg = Registry.ClassesRoot.OpenSubKey(strRegPath, true))
			{
				using (reg.CreateSubKey("Control"))
				{ }

				using (RegistryKey key = reg.CreateSubKey("MiscStatus"))
				{
					key.SetValue("", "131457");
				}
				using (RegistryKey key = reg.CreateSubKey("TypeLib"))
				{
					Guid gTypeLib = System.Runtime.InteropServices.Marshal.GetTypeLibGuidForAssembly(t.Assembly);
					key.SetValue("", gTypeLib.ToString("B"));
				}
				using (RegistryKey key = reg.CreateSubKey("Version"))
				{
					Version ver = t.Assembly.GetName().Version;
					string strVersion = string.Format("{0}.{1}", ver.Major, ver.Minor);
					if (strVersion == "0.0")
						strVersion = "1.0"; // 0.0 is invalid in OLE. So change to 1.0

					key.SetValue("", strVersion);
				}
			}
		}

		protected override bool GetMetaInfo(out string strMeta1, out string strMeta2, out string strMeta3)
		{
			strMeta1 = "This DTM was developed by ZenbeFen (c) 2017";
			strMeta2 = null;
			strMeta3 = null;
			return true;
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "VelroBex";
		}
		#endregion

		[ComUnregisterFunction()]
		static void ComUnregister(Type t)
		{
			string strRegPath = @"CLSID\" + t.GUID.ToString("B");
			// One call removes the CLSID key together with every subkey that ComRegister added.
			Registry.ClassesRoot.DeleteSubKeyTree(strRegPath);
		}
	}
}
