using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using ZenbeFen.BaseDefinitions;

namespace CyleNor
{
    #region Events delegates, Event Handler Classes and Interfaces
    /// <summary>
    /// Each of these change notifications carries only the new value, not the previous one.
    /// </summary>
    public delegate void LanguageChanged(int Changed);
    public delegate void UnitChanged(string Changed);
    public delegate void StatusChanged(OBJECT_STATUS Changed);
    public delegate void ValueChanged(object Changed);
    public delegate void RangeChanged(object[] Changed);
    public delegate void ValidEnumsChanged(int[] Changed);
    public delegate void AvailableChanged(bool Changed);
    public delegate void EditDisplayItemsChanged(int[] Changed);
    public delegate void WriteAsOneItemsChanged(int[] Changed);
    public delegate void ValidityChanged(bool Changed);
    public delegate void HandlingChanged(HANDLING Changed);
    public delegate void IconChanged(int Changed);
    public delegate void ObjectChanged(CWGenericDataType Changed);
    public delegate void DelegateActiveXChange(bool bOpened, int functionId, string instanceId, int nInstances);
    public delegate void DelegateOnlineStateChanged(bool bIsOnline);
    public delegate void DelegateLanguageChanged(int iLanguageId);
    /// <summary>
    /// A bool-returning delegate with several subscribers yields only the last subscriber's result
    /// when invoked.
    /// </summary>
    public delegate bool DelegateTransactionRequest(string invokeId, string fieldbusFrame);
    public delegate bool DelegateAsyncConnectRequest(string invokeId, string fieldbusFrame);
    public delegate bool DelegateDisconnectRequest(string invokeId, string fieldbusFrame);
    public delegate void AsyncVoid();
    public delegate bool AsyncBool();
    /// <summary>
    /// Carries both the previous and the new state, so receivers need not track the old state
    /// themselves.
    /// </summary>
    public delegate void DelegateStateChanged(FDT_STATE oldState, FDT_STATE newState);
    public delegate void DelegateCommunicationStateChanged(bool bHasCommunication);


    #endregion

    #region Enumerations

    /// <summary>
    /// The values are set explicitly, so reordering the members does not change their numbers.
    /// </summary>
    public enum KIND : int
    {
        LOCAL = 0,
        DYNAMIC = 1,
        STATIC = 2,
    }

    #endregion

    #region Interfaces

    /// <summary>
    /// Interface representing binary data access manager within the technology specific device driver, which has to handle incoming binary data within a gateway/field device DTM.
    /// </summary>
    [ComVisible(false)]
    public interface ICWBinaryDataAccessMgr
	{
		/// <summary>
		/// Method used to return a byte array representing the binary data identified by the binary data object delivered as parameter
		/// </summary>
		/// <param name="pDataObject">Reference to an object, which is derived from class "CWBinaryObject"; identifies the data to be read</param>
		/// <returns>A byte array filled with the data identified by the passed binary data object's address</returns>
		byte[] ReadBinaryData(ICWBinaryObject pDataObject);
		
		/// <summary>
		/// Method used to write binary data identified by the passed binary data object with delivered byte array data
		/// </summary>
		/// <param name="pDataObject">Reference to an object, which is derived from class "CWBinaryObject"; identifies the data to be written</param>
		/// <param name="ByteArray">Byte array holding the data which shall be written into the object's internal (cache) value</param>
		void WriteBinaryData(ICWBinaryObject pDataObject, byte[] ByteArray);
		
		/// <summary>
		/// Method used to write binary data identified by the passed binary data object with delivered byte array data
		/// </summary>
		/// <param name="pDataObject">Reference to an object, which is derived from class "CWBinaryObject"; identifies the data to be written</param>
		/// <param name="ByteArray">Byte array holding the data which shall be written into the object's internal (cache) value</param>
		/// <param name="bSetAvailable">Flag, which marks the identified data as "Available"; is indicating, that these data are known now within the DD's cache.</param>
		void WriteBinaryData(ICWBinaryObject pDataObject, byte[] ByteArray, bool bSetAvailable);

		/// <summary>
		/// Property stating if binary related numeric data shall be interpreted as LittleEndian or BigEndian
		/// </summary>
        bool IsLittleEndian { get; set; }

    }

    /// <summary>
	/// Interface representing binary data object within the technology specific device driver, which has to handle incoming binary data within a gateway/field device DTM.
	/// The interface is the one to be used as data type within the <c>CWGenericBusinessObjectCollection</c> class or derived classes.
	/// </summary>
    [ComVisible(false)]
    public interface ICWBinaryObject
	{
		/// <summary>
		/// Method used to write binary data identified by the passed binary data object with delivered byte array data
		/// </summary>
		/// <param name="ByteArray">Byte array holding the data which shall be written into the object's internal (cache) value</param>
		void WriteBinaryData(byte[] ByteArray);
		
		/// <summary>
		/// Method used to write binary data identified by the passed binary data object with delivered byte array data
		/// </summary>
		/// <param name="ByteArray">Byte array holding the data which shall be written into the object's internal (cache) value</param>
		/// <param name="bSetAvailable">Flag, which marks the identified data as "Available"; is indicating, that these data are known now within the DD's cache.</param>
		void WriteBinaryData(byte[] ByteArray, bool bSetAvailable);
		
		/// <summary>
		/// Method used to return a byte array representing the binary data represented by this binary data object
		/// </summary>
		/// <returns>A byte array filled with the data represented by this binary data object</returns>
		byte[] ReadBinaryData();
		
		/// <summary>
		/// Property stating, that the returned array of the <c>ReadBinaryData</c> method shall be handled as numeric data
		/// </summary>
        bool IsNumeric { get; }
	}

    /// <summary>
    /// Interface provides methods for getting available functions and reacting if a function shall be executed resp. a communication channel shall be switched online.
    /// This interface is implemented by a module provider, which handles at least 
    /// the type IFunctionHandler.
    /// </summary>
    public interface ICompModuleProvider
    {
        /// <summary>Returns the list of available functions. <see cref="GetFunctions"/>. </summary>
        /// <param name="FuncInfo">The list of available functions.</param>
        /// <see cref="FunctionInfo" />
        void GetFunctions(ref FunctionInfo FuncInfo);

		/// <summary>	
		/// This method is called from the core in order to execute a handled function. 
		/// <see cref="StartModule"> StartModule</see> 
		/// </summary>
		/// <param name="strModuleName">Module name used for interaction with the user. 
		/// <para>Will for example be used as modal and free dialog caption.</para></param>
		/// <param name="strModuleProgID">Programmatic identifier of module using for creation</param>
        /// <param name="strInitString">Instance data used to restore state of module to the same 
        /// state last time the module was active.</param>
        /// <param name="lFlags">Can contain special requests for module startup</param>
        /// <param name="pAsyncStatus">containing asynchronous state of the core.</param>
        /// <see cref="ICWAsyncStatus" />
        /// <see cref="FunctionInfo"/>
        void StartModule(string strModuleName, string strModuleProgID,
            string strInitString, long lFlags, ICWAsyncStatus pAsyncStatus);

        /// <summary> 
        /// This method returns true if the given function is managed by the handler
        /// </summary>
        /// <param name="functionId">id of function to test</param>
        /// <returns>true when function is handled by this module.</returns>
        bool IsHandlingFunction(int functionId);

        /// <summary>Returns the ProgID of the outer ActiveX control or "" if this function doesn't return an ActiveX control</summary>
        /// <param name="functionId">Function Identifier</param>
        string GetOuterProgID(int functionId);

        /// <summary>Returns the GUID of the outer ActiveX control or "" if this function doesn't return an ActiveX control</summary>
        /// <param name="functionId">Function Identifier</param>
        string GetOuterGuid(int functionId);

        /// <summary>Returns the ProgID of the inner ActiveX control or "" if this function doesn't return an ActiveX control</summary>
        /// <param name="functionId">Function Identifier</param>
        string GetInnerProgID(int functionId);
        
        /// <summary>
        /// Returns true, if the passed control is shown within a handled function
        /// </summary>
        /// <param name="ctrlInner">Reference to the inner Control to test</param>
        /// <returns>flag, which states whether or not the passed UIControl is handled by this handler class instance</returns>
        bool IsHandlingControl(object ctrlInner);
        
        /// <summary>
        /// Starts the ActiveX module for the given function
        /// </summary>
        /// <returns>Flag, which States whether or not the ActiveX control has been opened, i.e. if this and possibly other instances of this ActiveX control are currently existent.</returns>
        bool StartActiveXModule(string strModuleProgId, int functionId, string invokeId, object ctrlInner);
        
        /// <summary>
        /// Releases the instance of the ActiveX module
        /// </summary>
        /// <param name="functionId">id of function to test</param>
        /// <param name="strInvokeId">Instance specific token specified in call of Open method</param>
        /// <returns>true when function is handled by this module.</returns>
        bool CloseActiveXModule(int functionId, string strInvokeId);
    }

    /// <summary>
	/// Interface which provides the methods for getting persistency data from this functionhandler-component and for releasing it.
	/// </summary>
    [ComVisible(false)]
    public interface ICompPersistency
	{
		/// <summary>
		/// Returns persistency data
		/// </summary>
		/// <returns>Persistency of this component</returns>
		byte[] GetPersistentData();
		
		/// <summary>
		/// Sets persistency data and creates the internal structures
		/// </summary>
		/// <param name="baData">Persistency</param>
		void SetPersistentData(byte[] baData);
	}

    /// <summary>
	/// Interface which provides the methods used for getting additional information of the DTM implementation.
	/// </summary>
    [ComVisible(false)]
    public interface ICompResource
	{
		/// <summary>
		/// Returns an object's label by passing its scope and name
		/// </summary>
		/// <param name="strScope">Memory where the object resides</param>
		/// <param name="strObjectName">Name of queried object</param>
		/// <returns>Label of queried object</returns>
		string GetResourceLabel(string strScope, string strObjectName);

		/// <summary>
		/// Returns an object's description by passing its scope and name
		/// </summary>
		/// <param name="strScope">Memory where the object resides</param>
		/// <param name="strObjectName">Name of queried object</param>
		/// <returns>Description of queried object</returns>
		string GetResourceDescription(string strScope, string strObjectName);

		/// <summary>
		/// Returns an object's enumeration item by passing its scope, name and index
		/// </summary>
		/// <param name="strScope">Memory where the object resides</param>
		/// <param name="strObjectName">Name of queried object</param>
		/// <param name="iIndex">Enumeration identifier</param>
		/// <returns>Label of enumeration with identifier "iIndex"</returns>
		string GetResourceEnumItem(string strScope, string strObjectName, uint iIndex);

		/// <summary>
		/// Returns a list of available menus
		/// </summary>
		/// <param name="strScope">Memory of queried menus</param>
		/// <returns>A list of available menus</returns>
		string[] GetRootMenus(string strScope);

		/// <summary> 
        /// Returns a twodimensional list of a menu's sub elements
        /// </summary>
        string[,] GetMenuElements(string strScope, string strMenuName);

        /// <summary>
        /// Returns an enumeration's list of enumeration identifiers
        /// </summary>
        /// <param name="strObjectName">Name of enumeration</param>
        /// <returns>List of enumeration identifiers</returns>
        int[] GetEnumItems(string strObjectName);
	}

    /// <summary>
    /// Interface that provides the methods used to initialize and release the component.
    /// </summary>
    [ComVisible(false)]
    public interface IComponent
    {
        /// <summary>
        /// Initializes the component.
        /// </summary>
        void InitializeComponent(CWBaseDTM DTMModule, CWBaseComm CommModule, CWBaseBusinessObject BOModule, ZenbeFen.Tracer.CWTracer Tracer);

        /// <summary>
        /// Releases the component.
        /// </summary>
        bool ReleaseComponent();
    }

    /// <summary>
    /// Interface that is the base of managers that are used by the device driver services implementation. This Interface
    /// provides the methods used to add, remove and get components.
    /// </summary>
    [ComVisible(false)]
    public interface IComponentManager
    {
        /// <summary>
        /// Adds a new component to the component manager.
        /// </summary>
        /// <param name="strComponentName">Name of the component.</param>
        /// <param name="pComponent">The component that should be added.</param>
        void AddComponent(string strComponentName, IComponent pComponent);

        /// <summary>
        /// Removes a component from the component manager.
        /// </summary>
        /// <param name="strComponentName">The component that should be removed.</param>
        void RemoveComponent(string strComponentName);


        /// <summary>
        /// Return the component specified by <c>strComponentName</c>.
        /// </summary>
        /// <param name="strComponentName">Name of the requested component.</param>
        /// <returns>the requested component</returns>
        IComponent GetComponent(string strComponentName);
    }

    /// <summary>
    /// Interface for license management
    /// </summary>
    public interface ILicense
    {
        /// <summary>
        /// CLicense2 returns false here when its provider is missing or throws.
        /// </summary>
        bool IsLicensed { get; } // true, when license is valid, false when license is not valid for any reason
        /// <summary>
        /// In CLicense2 each of these kinds is one flag of the provider's LicenseFeatures, tested
        /// separately.
        /// </summary>
        bool TestLicense { get; } // true, when the license is a test license
        bool DefaultLicense { get; } // true, when the license is a default license
        bool OnlineLicense { get; } // true, when license is an online license
        bool DemoLicense { get; } // true, when license is a demo license
        /// <summary>
        /// CLicense2 answers these three by asking the provider per operation, and returns false
        /// without a provider.
        /// </summary>
        bool SaveAllowed { get; } // true, when save function is allowed
        bool PrintAllowed { get; } // true, when print function is allowed
        bool OnlineAllowed { get; } // true, when online function is allowed
        /// <summary>
        /// CLicense2 implements this overload by passing FDT_ENUM_ALLMODULEOPERATION to the
        /// three-argument one.
        /// </summary>
        bool IsModuleLicensed(string strModuleProgId, string strModuleVersion);
          // true, when all operations of certified module are allowed
        bool IsModuleLicensed(LicenseProviderInterop.enumModuleOperations enModuleOperation, string strModuleProgId, string strModuleVersion); 
          // true, when a specific operation of certified module is allowed
    }

    /// <summary>
    /// Interface to BrowseModule callback connection.
    /// </summary>
    [ComVisible(false)]
    public interface IBrowseModuleEvents
    {
        void BeginBrowsing();

        void EndBrowsing();

        void FoundRootMenus(string[] strRootMenus);

        void EnterMenu(string strMenuId, string strMenuName, int iLevel);

        void ExitMenu(string strMenuId, string strMenuName, int iLevel);

        void FoundVariable(string strVarId, string strVarLabel, string strVarDescription, string strValue, string strUnit);

        void FoundMethod(string strMethodId, string strMethodLabel, string strMethodDescription);
    }


    #endregion
}
