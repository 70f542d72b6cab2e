/*
 * Holds the fixed description of one SDK module: GUI flag, function id, name, label, how the
 * module is located, init string, icon path, and flags for direct start, printing, import/export,
 * online state and audit trail. Each constructor fills every field once. After that, only the
 * internal PersistentData byte array can change, and nothing in this class ever sets IsStarted to
 * true.
 */
namespace SydaTec.DDSDK1Manager
{
	public class SDKModuleData
	{
		protected bool _bIsGUIModule;
		private string _strNameModule;
		/// <summary>
		/// Set only by the ProgID constructor; it is null when the module is described by an
		/// assembly path and class name.
		/// </summary>
		private string _strProgID;
		/// <summary>
		/// Set only by the assembly constructor, together with _strAssemblyClassName; both are null
		/// for a ProgID module.
		/// </summary>
		private string _strAssemblyRelPath;
		private string _strAssemblyClassName;
	
		private string _strInitString;
		private string _strIconPath;
		private bool _bIsStarted;
		private bool _bIsSDKPrintable;
		private bool _bIsInvolvedInImportExport;
		private bool _bIsPrintable;
		private int _iFunctionId;
		private bool _bIsOnline;
		private bool _bIsRequiringOnline;
	
		private string _strLabel;
		/// <summary>
		/// Starts out null because neither constructor sets it; it is the only field with a setter.
		/// </summary>
		private byte[] _baPersistentData;
		private bool _bIsStartedDirectly;
		private bool _bIsAuditTrailActive;

		/// <summary>
		/// Describes a module located by ProgID; the assembly path and class name stay null, and
		/// the module starts as not started.
		/// </summary>
		public SDKModuleData(bool bIsGUIModule, int iFunctionId,
			string strModuleName, string strLabel, string strProgId, string strInitString, string strIconPath,
			bool bStartedDirectly, bool bPrinting, bool bImportExport, bool bIsOnline, bool bRequiresOnline,
			bool bIsAuditTrailActive)
		{
			_bIsGUIModule = bIsGUIModule;
			_iFunctionId = iFunctionId;
			_strNameModule = strModuleName;
			_strLabel = strLabel;
			_strProgID = strProgId;
			_strAssemblyRelPath = null;
			_strAssemblyClassName = null;
			_strInitString = strInitString;
			_bIsStarted = false;
		
			_bIsStartedDirectly = bStartedDirectly;
			// One argument feeds both IsPrintable and IsSDKPrintable, and neither has a setter, so
			// the two are always equal in this class.
			_bIsPrintable = bPrinting;
			_bIsSDKPrintable = bPrinting;
			_bIsInvolvedInImportExport = bImportExport;

			_bIsOnline = bIsOnline;
			_bIsRequiringOnline = bRequiresOnline;

			_strIconPath = strIconPath;

			_bIsAuditTrailActive = bIsAuditTrailActive;
		}

		/// <summary>
		/// Describes a module located by an assembly relative path and class name, with ProgID left
		/// null, so callers tell the two kinds apart by which of these is non-null.
		/// </summary>
		public SDKModuleData(bool bIsGUIModule, int iFunctionId,
			string strModuleName, string strLabel, string strAssemblyRelPath, string strAssemblyClassName, string strInitString, string strIconPath,
			bool bStartedDirectly, bool bPrinting, bool bImportExport, bool bIsOnline, bool bRequiresOnline, bool bIsAuditTrailActive)
		{
			_bIsGUIModule = bIsGUIModule;
			_iFunctionId = iFunctionId;
			_strNameModule = strModuleName;
			_strLabel = strLabel;
			_strProgID = null;
			_strAssemblyRelPath = strAssemblyRelPath;
			_strAssemblyClassName = strAssemblyClassName;
			_strInitString = strInitString;
			_bIsStarted = false;
		
			_bIsStartedDirectly = bStartedDirectly;
			_bIsPrintable = bPrinting;
			_bIsSDKPrintable = bPrinting;
			_bIsInvolvedInImportExport = bImportExport;

			_bIsOnline = bIsOnline;
			_bIsRequiringOnline = bRequiresOnline;
			
			_strIconPath = strIconPath;

			_bIsAuditTrailActive = bIsAuditTrailActive;
		}

		public bool IsGUIModule
		{
			get
			{
				return (_bIsGUIModule);
			}
		}

		public string ModuleName
		{
			get
			{
				return (_strNameModule);
			}
		}

		public string ProgID
		{
			get
			{
				return (_strProgID);
			}
		}

		public string AssemblyRelPath
		{
			get
			{
				return (_strAssemblyRelPath);
			}
		}

		public string AssemblyClassName
		{
			get
			{
				return (_strAssemblyClassName);
			}
		}

		public string InitString
		{
			get
			{
				return (_strInitString);
			}
		}

		public bool IsStarted
		{
			get
			{
				return (_bIsStarted);
			}
		}

		public bool IsSDKPrintable
		{
			get
			{
				return (_bIsSDKPrintable);
			}
		}

		public bool IsInvolvedInImportExport
		{
			get
			{
				return (_bIsInvolvedInImportExport);
			}
		}

		public bool IsPrintable
		{
			get
			{
				return (_bIsPrintable);
			}
		}

		public int FunctionId
		{
			get
			{
				return (_iFunctionId);
			}
		}

		public bool IsOnline
		{
			get
			{
				return (_bIsOnline);
			}
		}

		public bool IsRequiringOnline
		{
			get
			{
				return (_bIsRequiringOnline);
			}
		}

		public string Label
		{
			get
			{
				return (_strLabel);
			}
		}

		public bool IsStartedDirectly
		{
			get
			{
				return (_bIsStartedDirectly);
			}
		}

		public string IconPath
		{
			get
			{
				return (_strIconPath);
			}
		}

		public bool IsAuditTrailActive
		{
			get
			{
				return (_bIsAuditTrailActive);
			}
		}

		/// <summary>
		/// The array reference is stored and returned as is, with no copy, so later changes to the
		/// caller's array are visible here.
		/// </summary>
		internal byte[] PersistentData
		{
			get
			{
				return (_baPersistentData);
			}
			set
			{
				_baPersistentData = value;
			}
		}
	}//public class SDKModuleData
}//namespace SydaTec.DDSDK1Manager
