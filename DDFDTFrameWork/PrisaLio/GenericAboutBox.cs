using System;
using System.Reflection;
using System.Windows.Forms;
using SDKTYPELIBLib;

namespace PrisaLio
{
	/// <summary>
	/// About box of a DTM, hosted as an SDK module: shows the name and version of the DTM assembly the derived box
	/// lives in, and the meta texts the derived box gives.
	/// </summary>
	public class GenericAboutBox : UserControl, ISDKModule
	{
		private Label _lblText;

		/// <summary>
		/// Constructor
		/// </summary>
		public GenericAboutBox()
		{
			Assembly asm = GetType().Assembly;
			AssemblyProductAttribute product = Attribute.GetCustomAttribute(asm, typeof(AssemblyProductAttribute)) as AssemblyProductAttribute;
			AssemblyCopyrightAttribute copyright = Attribute.GetCustomAttribute(asm, typeof(AssemblyCopyrightAttribute)) as AssemblyCopyrightAttribute;
			string strText = (product != null ? product.Product : asm.GetName().Name) + Environment.NewLine
				+ "Version " + asm.GetName().Version.ToString(4) + Environment.NewLine;
			if (copyright != null)
				strText += copyright.Copyright + Environment.NewLine;
			string strMeta1, strMeta2, strMeta3;
			// Virtual call from the base constructor: an override runs before the derived
			// constructor body, so it must not use fields set there.
			if (GetMetaInfo(out strMeta1, out strMeta2, out strMeta3))
			{
				foreach (string strMeta in new string[] { strMeta1, strMeta2, strMeta3 })
				{
					// Null or empty texts are skipped; the first text shown is set off from the
					// version block by a blank line.
					if (strMeta != null && strMeta.Length > 0)
						strText += Environment.NewLine + strMeta;
				}
			}
			_lblText = new Label();
			_lblText.Dock = DockStyle.Fill;
			_lblText.Text = strText;
			Controls.Add(_lblText);
			Size = new System.Drawing.Size(320, 160);
		}

		/// <summary>
		/// The text shown below name and version (up to three lines); false if there is none.
		/// </summary>
		protected virtual bool GetMetaInfo(out string strMeta1, out string strMeta2, out string strMeta3)
		{
			strMeta1 = strMeta2 = strMeta3 = null;
			return false;
		}

		#region ISDKModule Members
		/// <summary>
		/// The about box takes no part in the SDK protocol: all calls are no-ops and it never
		/// blocks a disconnect or destroy.
		/// </summary>
		public void Initialize(string moduleID, int lFunctionId, string bstrInitialization, ISDKManager pSDKManager) { }
		public void OnConnectionStatusChange(string BusID, enumSDKConnectionState iStatus) { }
		public void OnLanguageIDChange(string bstrLanguageID) { }
		public enumSDKQueryDisconnectResult QueryDestroyModule(string moduleID) { return enumSDKQueryDisconnectResult.SDK_OK_TO_DISCONNECT; }
		public enumSDKQueryDisconnectResult QueryDisconnect() { return enumSDKQueryDisconnectResult.SDK_OK_TO_DISCONNECT; }
		public void Disconnect() { }
		public object GetPersistentData() { return null; }
		public void SetPersistentData(object varData) { }
		public void LockGUI() { }
		public void UnlockGUI() { }
		public bool OnIdle(int lCount) { return false; }
		public bool OnPrint(ref object PrintData, int lType) { return false; }
		public bool OnFdtPrint(ref string xmlDocument) { return false; }
		public object GetModuleKey() { return null; }
		#endregion
	}
}
