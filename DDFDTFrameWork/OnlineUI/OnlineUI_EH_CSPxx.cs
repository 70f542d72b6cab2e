namespace OnlineUI
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using SDKTYPELIBLib;

	/// <summary>
	/// Summary description for LocalDefinitions.
	/// </summary>
	public class LocalDefinitions
	{
		// unique guid and prog id used for ole registration ( publicly visible)
		public const string _cstrOnlineUIGuid	 = "CDDA7964-FF46-4BEB-BD17-1FE28E87F74D";
		/// <summary>
		/// The GUID and ProgId form the COM registration identity of the control. Changing either
		/// breaks registrations and references already made.
		/// </summary>
		public const string _cstrOnlineUIProgId  = "CSPxx.OnlineUI";
		
	}
	
	/// <summary>
	/// Summary description for OnlineUI.
	/// </summary>
	[Guid(LocalDefinitions._cstrOnlineUIGuid)]
	[ProgId(LocalDefinitions._cstrOnlineUIProgId)]
	[ComVisible(true)]
	public class OnlineUI : System.Windows.Forms.UserControl, ISDKModule, ISDKObserverCallback
	{
		#region II_URI_GUI support

		// strings to recognize the init string keys
		const string _cstrUriGuiparam = "URIGUIparameter";
		/// <summary>
		/// Keys are upper-cased both when parsed and when looked up, so their case in the init
		/// string does not matter.
		/// </summary>
		const string _cstrUriGuiconst = "URIGUIconst";

		// strings to specify the default uri for browser
		const string _cstrUriGuiStartInitial = "";

		// used for parsing the init string
		Hashtable _htInitStringItems = null;
		/// <summary>
		/// The init string is parsed once, on the first GetInitParameter call. After that, changes
		/// to _strInitString have no effect.
		/// </summary>
		bool _bInitStringParsed = false;

		// parameter to be viewed with the browser
		string _strUriGuiParameterId = "var_online_gui_uri";
		/// <summary>
		/// Starts empty, so a first Navigate("") does nothing, while Navigate(null) loads
		/// about:blank.
		/// </summary>
		string _strUriGuiStart = _cstrUriGuiStartInitial;

		// init string from project
		string _strInitString = _cstrUriGuiparam + "=";

		#endregion

		#region II_URI_GUI text members

		SDKTYPELIBLib.ISDKObserver _AttrObsValueUri = null;
		/// <summary>
		/// Zero means the observer is not attached.
		/// </summary>
		int _iObsAttachId = 0;
		#endregion
		#region members
		//SDK::Begin SL~Employees~Members
		private AxSHDocVw.AxWebBrowser axWebBrowser;

		//SDK::End SL~Employees~Members
		
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion
		public OnlineUI()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			
			//SDK::Begin FD~Employees~CustomConstructor

			// setup your local variables here
			//SDK::End FD~Employees~CustomConstructor
		}

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			//SDK::Begin FD~Employees~Dispose
			if ( disposing ) 
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			//SDK::End FD~Employees~Dispose

			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OnlineUI));
			this.axWebBrowser = new AxSHDocVw.AxWebBrowser();
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowser)).BeginInit();
			this.SuspendLayout();
			// 
			// axWebBrowser
			// 
			this.axWebBrowser.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.axWebBrowser.Enabled = true;
			this.axWebBrowser.Location = new System.Drawing.Point(8, 8);
			this.axWebBrowser.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWebBrowser.OcxState")));
			this.axWebBrowser.Size = new System.Drawing.Size(384, 384);
			this.axWebBrowser.TabIndex = 0;
			// 
			// OnlineUI
			// 
			this.Controls.Add(this.axWebBrowser);
			this.Name = "OnlineUI";
			this.Size = new System.Drawing.Size(400, 400);
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowser)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Public interface
		//SDK::Begin SL~Employees~CustomPublicInterface
		
		//SDK::End SL~Employees~CustomPublicInterface
		#endregion

		#region ISDKObserverCallback Members
		public void OnConnectionStatusChange(string BusID, SDKTYPELIBLib.enumSDKConnectionState iStatus)
		{
			//SDK::Begin SL~Employees~OnConnectionStatusChange
			
			//SDK::End SL~Employees~OnConnectionStatusChange
		}
		#endregion

		#region ISDKModule Members
		public void UnlockGUI()
		{
			//SDK::Begin SL~Employees~UnlockGUI
			//SDK::End SL~Employees~UnlockGUI
		}

		/// <summary>
		/// Always refuses, so the host never destroys this module through this query.
		/// </summary>
		public SDKTYPELIBLib.enumSDKQueryDisconnectResult QueryDestroyModule(string moduleID)
		{
			//SDK::Begin SL~Employees~QueryDestroyModule
			//SDK::End SL~Employees~QueryDestroyModule
			
			//SDK::Begin UD~Employees~QueryDestroyModule
			return enumSDKQueryDisconnectResult.SDK_CANNOT_DISCONNECT;
			//SDK::End UD~Employees~QueryDestroyModule
		}

		public void Disconnect()
		{
			//SDK::Begin SL~Employees~Disconnect
			if (_AttrObsValueUri != null) 
			{
				_AttrObsValueUri.Disable(_iObsAttachId);
				_AttrObsValueUri.Detach(0);
				// Cleared so that a second Disconnect does nothing.
				_AttrObsValueUri = null;
			}
			//SDK::End SL~Employees~Disconnect
			
			//SDK::Begin UD~Employees~Disconnect
			//SDK::End UD~Employees~Disconnect
		}

		public void SetPersistentData(object varData)
		{
			//SDK::Begin SL~Employees~SetPersistentData
			//SDK::End SL~Employees~SetPersistentData
			
			//SDK::Begin UD~Employees~SetPersistentData
			//SDK::End UD~Employees~SetPersistentData
		}

		public SDKTYPELIBLib.enumSDKQueryDisconnectResult QueryDisconnect()
		{
			//SDK::Begin SL~Employees~QueryDisconnect
			//SDK::End SL~Employees~QueryDisconnect
			
			//SDK::Begin UD~Employees~QueryDisconnect
			return enumSDKQueryDisconnectResult.SDK_OK_TO_DISCONNECT;
			//SDK::End UD~Employees~QueryDisconnect
		}

		public bool OnIdle(int lCount)
		{
			return false;
		}

		public bool OnPrint(ref object PrintData, int lType)
		{
			return false;
		}

		public object GetModuleKey()
		{
			//SDK::Begin SL~Employees~GetModuleKey
			/* return type can only be changed in the package file. */
			return null;
			//SDK::End SL~Employees~GetModuleKey
		}

		public void Initialize(string moduleID, int lFunctionId, string bstrInitialization, SDKTYPELIBLib.ISDKManager pSDKManager)
		{
			//SDK::Begin UD~Employees~Initialize
			_strInitString = bstrInitialization;

			// get uri for first navigation
			string sUri = GetInitParameter(_cstrUriGuiconst);
			// A fixed URI takes precedence. No observer is attached and no online connection is
			// requested, so Update is never called.
			if (sUri != null && sUri != string.Empty)
			{
				Navigate(sUri);
				return;
			}

			// get parameter to view uri
			sUri = GetInitParameter(_cstrUriGuiparam);
			if (sUri != null && sUri != string.Empty)
			{
				_strUriGuiParameterId = sUri;
			}

			// get ObjectID for II_URI_GUI parameter
			ISDKDDObjectID objIIUrigui = pSDKManager.GetObjectID(enumSDKAccessType.SDK_ACCESS_VALUE, _strUriGuiParameterId);
			if (objIIUrigui != null)
			{
				// get ObjectObserver for II_URI_GUI parameter
				ISDKObjectObserver objObsIIUrigui = pSDKManager.GetObjectObserver(objIIUrigui);
				if (objObsIIUrigui != null)
				{
					// get AttributeObserver for II_URI_GUI parameter
					_AttrObsValueUri = objObsIIUrigui.GetStdAttributeObserver(enumSDKStdAttributeObserver.SDK_DATA_VALUE);
					if (_AttrObsValueUri != null)
					{
						// attach observer
						_iObsAttachId = _AttrObsValueUri.Attach( 0, this );			
						// An attach id of 0 counts as failure.
						if (_iObsAttachId != 0)
						{
							// activate observer
							_AttrObsValueUri.Enable(_iObsAttachId);

							// Connect the variable to get an Update() immediately.
							((ISDKOnlineRequest)pSDKManager).RequestOnlineConnection(moduleID, true, null);
							
							// operater interface is sucessfully initialized
							return;
						}
						else
						{
							// Dropped so that Disconnect will not disable an observer that was
							// never attached.
							_AttrObsValueUri = null;
						}
					}
				}
			}
 	
			//SDK::End UD~Employees~Initialize
		}

		public object GetPersistentData()
		{
			//SDK::Begin UD~Employees~GetPersistentData
			return null;
			//SDK::End UD~Employees~GetPersistentData
		}

		public void OnLanguageIDChange(string bstrNewLanguageID)
		{
			//SDK::Begin SL~Employees~OnLanguageIDChange
			//SDK::End SL~Employees~OnLanguageIDChange
		}

		public bool OnFdtPrint(ref string xmlDocument)
		{
			return false;
		}

		public void LockGUI()
		{
			//SDK::Begin SL~Employees~LockGUI
			//SDK::End SL~Employees~LockGUI
		}

		#endregion
		#region Custom part
		#region parse init string

		public string GetInitParameter(string strParameter)
		{
			string strReturnValue = null;

			if (!_bInitStringParsed)
			{
				ParseInitString (_strInitString, out _htInitStringItems);
				_bInitStringParsed = true;
			}

			// parameters stored uppercase
			strParameter = strParameter.ToUpper();
			// A missing key yields null. An empty value yields "", which callers treat like
			// missing.
			if (_htInitStringItems.Contains(strParameter) == true)
			{
				strReturnValue = (string) _htInitStringItems[strParameter];
			}

			return strReturnValue;
		}

		public void ParseInitString(string strParse, out Hashtable htInitStringItems)
		{
			ArrayList arItems = null;
			// A null list means keys are not collected.
			ParseInitString(strParse, out htInitStringItems, ref arItems);
		}

		/// <summary>
		/// Parses pairs separated by '|', with "||" standing for a literal '|' inside a value. For
		/// example, "a=x||y|b=2" gives A:"x|y" and B:"2". A later duplicate key overwrites the
		/// earlier value.
		/// </summary>
		public void ParseInitString(string strParse, out Hashtable htInitStringItems, ref ArrayList arItems)
		{
			// convert init string into hashtable with key=parameter, value=value e.g. LCD=yes, LCDSIZE, 
			// instead of "var_online_gui_uri=http://127.0.0.1/seite1.asp|var_online_gui_uri=http://127.0.0.1/seite2.asp"
			// hashtable with parameter:value
			// var_online_gui_uri:http://127.0.0.1/seite1.asp, 
			// var_online_gui_uri:http://127.0.0.1/seite2.asp
			//
			htInitStringItems = null;
			htInitStringItems = new Hashtable ();

			do
			{
				
				// find '='
				int iId = strParse.IndexOf('=');	
				// A segment with no '=', or with '=' first, ends parsing, and the rest is
				// discarded.
				if (iId > 0)
				{
					// copy left value
					string strKey = strParse.Substring(0, iId);
					
					string strValue;
					bool bFound2 = false;
					
					int iId2;	
					int iLastId2 = iId;
					do
					{

						// try to find '|' 
						iId2 = strParse.IndexOf('|', iLastId2);	

						// check next char after '|'
						if ((strParse.Length >= iId2 + 2) && (strParse[iId2+1] == '|'))
						{
							// remove second '|' and continue
							strParse = strParse.Remove (iId2 + 1, 1);	
							// The search resumes after the kept '|', so a "||||" run becomes "||"
							// in the value.
							iLastId2 = iId2 + 1;
						}
						else 
						{
							bFound2 = true;
						}
					} while (bFound2 == false);

					// With no further '|', the whole remainder is the last value.
					if (iId2 > 0)
					{
						// extract till '|'
						strValue = strParse.Substring(iId+1, (iId2-iId-1));

						// prepare parsing next param
						strParse = strParse.Substring(iId2+1);
					}
					else
					{
						// last pair nothing behind '|'
						strValue = strParse.Substring(iId+1);

						// stop parsing
						strParse = string.Empty;
					}

					// upper key
					strKey = strKey.ToUpper();

					// add to list
					htInitStringItems[strKey] = strValue;

					// return parameter list to caller
					if (arItems != null)
					{
						// Keys are listed in order, including duplicates that the table collapses.
						arItems.Add(strKey);
					}
				}
				else
				{
					// stop parsing without '='
					strParse = string.Empty;
				}
			}
			while (strParse.Length > 0);
		}

		#endregion
		
		#region ISDKObserverCallback Members

		public void Update(int hObserver, object varNewValue)
		{
			string sUri = null;

			// A null value leads to about:blank through Navigate.
			if (varNewValue != null)
			{
				sUri = varNewValue.ToString();
			}

			// get the new value
			Navigate(sUri);
		}

		#endregion


		private void Navigate(string sUri)
		{
			// The browser reloads only when the URI actually changes, so repeated updates with the
			// same value are ignored.
			if (sUri != _strUriGuiStart)
			{
				_strUriGuiStart = sUri;

				// A null or empty URI shows a blank page instead of leaving the previous one.
				if (_strUriGuiStart != null && _strUriGuiStart != string.Empty)
				{
					// adjust browser
					axWebBrowser.Navigate (_strUriGuiStart);
				}
				else
				{
					// adjust browser
					axWebBrowser.Navigate("about:blank");
				}
			}
		}
		#endregion
	}
	
}
