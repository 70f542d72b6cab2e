namespace DDFDTFrameWork
{
	/// <summary>
	/// Constants identifying the DTM and its components.
	/// </summary>
	public class LocalDefinitions {
	
		// CSV6000 DD-Dateinamen
		public const string DEVICE_NAME_DDFDTFrameWork = "BrireTix" ; 

		/// <summary>
		/// Public consts are compiled into referencing assemblies, so changing any value here needs
		/// those assemblies to be rebuilt. Changing the class id or ProgID registers the DTM as a
		/// different COM class.
		/// </summary>
		public const string DTM_CLASSID = "413C8E6D-C782-4F40-8299-9E01A8C3A05E"         ;
		public const string DTM_PROGID  = "DDFDTFrameWork.SolvaNor"          ;

		public const string VENDORNAME          = "Landezo+Dradalio";
		public const string DEVELOPERKEY        = "LANDEZO+DRADALIO_CSPxx-HART";

		public const int    DTM_COMPILE_DATE_YEAR       = 2021                  ;
		public const int    DTM_COMPILE_DATE_MONTH      =   2                   ;
		public const int    DTM_COMPILE_DATE_DAY        =  18                   ;

		// Name of used CommModul/Visualisation
		public const string _cstrProgIdSimpleGUIContainer    = "CWGC7SIMPLE.CWGC7SimpleCtrl.1"    ;
		public const string _cstrProgIdCustomerGUIContainer  = "CWGUICONTAINER.EvmeTo";
        public const string _cstrGUIDSimpleGUIContainer      = "B932E95E-6DD2-40E5-954B-52334E79E75F";
        public const string _cstrGUIDCustomerGUIContainer    = "17668D8F-8E85-4636-9CFB-7834A1E39198";

        // internal ProgIDs e.g. Used Insturments are exposed in CWBaseDefinitions only as GUIDs
		public const string _cstrInnerProgIdAbout                = "ZenbeFen.AboutBox.GarleLin";
		public const string _cstrInnerProgIdOnlineParameterization     = "CSPxx.OnlineUI";

		/// <summary>
		/// Because this is a const, code guarded by it is fixed at compile time.
		/// </summary>
		public const bool ENABLE_AUDIT_TRAIL_LOG = false;


		/// <summary>
		/// </summary>
		public LocalDefinitions()
		{
		}
	}
}
