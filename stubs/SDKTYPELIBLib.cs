// Stand-in for the DD-SDK COM type library (SDKTYPELIBLib) and its GUID attribute (SDKTypeLibGuid):
// plain managed declarations of the interfaces and enums that the SDK manager, the device
// driver and the online GUI (OnlineUI) implement or call. Names that the code spells in several
// ways are aliases of one value.
namespace SDKTYPELIBLib
{
    public enum enumSDKAccessType
    {
        enSDKDDObjectAccessFunctional = 0,
        SDKAT_VALUE = 0, SDK_ACCESS_VALUE = 0, enumSDKAccessTypePlant = 0, perspConfig = 0, enumSDKATReadOffline = 0,
        enSDKDDObjectAccessNonFunctional = 1,
        SDKAT_DD_VALUE = 1, SDK_ACCESS_ONLINE = 1, SDK_ACCESS_INIT = 1, enumSDKAccessTypeHost = 1, perspOnline = 1, enumSDKATRead = 1
    }

    public enum enumSDKAsyncStatus
    {
        SDK_ASYNC_ERROR = -1, enumSDKASError = -1, SDK_ASYNC_STATUS_ERROR = -1, enumSDKRequestError = -1,
        ASYNCSTATUS_PENDING = 0, enumSDKRequestPending = 0,
        SDK_ASYNC_STATUS_RUNNING = 1, ASYNCSTATUS_INPROGRESS = 1,
        SDK_ASYNC_OK = 2, enumSDKASOk = 2, SDK_ASYNC_READY = 2, SDK_ASYNC_STATUS_FINISHED = 2, ASYNCSTATUS_COMPLETED = 2, enumSDKRequestCompleted = 2,
        SDK_ASYNC_SEMI_OK = 3, enumSDKASCompletedWithErrors = 3, SDK_ASYNC_FAILED = 3,
        SDK_ASYNC_CANCELED = 4, ASYNCSTATUS_ABORTED = 4, enumSDKRequestMethodAborted = 4,
        enumSDKDevicebusy = 5,
        enumSDKRequestCommunicationError = 6
    }

    public enum enumSDKConnectionState
    {
        enumSDKConnectionState_Uninitialized = 0, EnumSDKConnectionPending = 0, SDK_CS_DISCONNECTING = 0,
        enumSDKConnectionState_Connected = 1, EnumSDKOnline = 1, SDK_CS_CONNECTED = 1, ONLINE = 1, sdkstOnLine = 1,
        enumSDKConnectionState_Disconnected = 2, EnumSDKOffline = 2, SDK_CS_DISCONNECTED = 2, OFFLINE = 2, sdkstOffLine = 2
    }

    public enum enumSDKQueryDisconnectResult
    {
        EnumSDKDisconnectOK = 0, enumSDKQDROkToDisconnect = 0, IsOkToDisconnect = 0, IsOkToDisconnectNoSave = 0,
        SDK_OK_TO_DISCONNECT = 0, sdkqdrCanClose = 0, sdkqdrDoDisconnect = 0,
        EnumSDKDisconnectRefused = 1, SDK_CANNOT_DISCONNECT = 1, SDK_REALEASE_NOT_POSSIBLE = 1,
        SDK_REALEASE_DELAYED = 2
    }

    public enum enumSDKStdAttributeObserver
    {
        enSDKAttrObsrvValue, enSDKAttrObsrvValidValue, enSDKAttrObsrvMenuItemsExt, enSDKAttrObsrvValidity,
        enSDKAttrObsrvHandlingInfo, enSDKAttrObsrvUnitUI, enSDKAttrObsrvUnitUIConstDesc, enSDKAttrObsrvStatus,
        enSDKAttrObsrvRanges, enSDKAttrObsrvQualityLabelRefStr, enSDKAttrObsrvLabel, enSDKAttrObsrvHelp,
        enSDKAttrObsrvValueFormat, enSDKAttrObsrvEditFormatString, enSDKAttrObsrvValidEnumItems,
        enSDKAttrObsrvExtValidEnumItems, enSDKAttrObsrvCurrentEnumItemLabel, enSDKAttrObsrvEnumLabelList,
        enSDKAttrObsrvValidEnumLabelList, enSDKAttrObsrvOutputTypeLabel, enSDKAttrObsrvOutputActiveLabel,
        enSDKAttrObsrvInTransMsgActiveLabel, enSDKAttrObsrvInTransStateActiveLabel, enSDKAttrObsrvInputActiveLabel,
        enSDKAttrObsrvEditDisplayItems, enSDKAttrObsrvWriteAsOneItems, enSDKAttrObsrvDescription,
        SDK_DATA_VALUE = enSDKAttrObsrvValue,
        ATO_CURRENT_LANGUAGE_DATA = enSDKAttrObsrvLabel,
        ATO_MAX_VALUE = enSDKAttrObsrvOutputTypeLabel
    }

    public enum enumSDKVariableType
    {
        enumSDKVariableTypeNoValue,
        enumSDKVariableTypeIntegerUnsigned1Attribute, enumSDKVariableTypeIntegerUnsigned2Attribute,
        enumSDKVariableTypeIntegerUnsigned3Attribute, enumSDKVariableTypeIntegerUnsigned4Attribute,
        enumSDKVariableTypeIntegerSingedAttribute1, enumSDKVariableTypeIntegerSingedAttribute2,
        enumSDKVariableTypeIntegerSingedAttribute3, enumSDKVariableTypeIntegerSingedAttribute4,
        enumSDKVariableTypeSinglePrecisionFloatAttribute, enumSDKVariableTypeDoublePrecisionFloatAttribute,
        enumSDKVariableTypeEnum1ByteAttribute, enumSDKVariableTypeEnum2ByteAttribute,
        enumSDKVariableTypeEnum3ByteAttribute, enumSDKVariableTypeEnum4ByteAttribute,
        enumSDKVariableTypeAttributeEnumerationBitArray1, enumSDKVariableTypeAttributeEnumerationBitArray2,
        enumSDKVariableTypeAttributeEnumerationBitArray3, enumSDKVariableTypeAttributeEnumerationBitArray4,
        enumSDKVariableTypeIndexAttribute, enumSDKVariableTypeParameterDateAttribute,
        enumSDKVariableTypeParameterDateTimeAttribute, enumSDKVariableTypeParameterTimeAttribute,
        enumSDKVariableTypeParameterTimeValueAttribute, enumSDKVariableTypeParameterPasswordAttribute,
        enumSDKVariableTypeStringVisibleAttribute,
        SDK_T_ENUM_8 = enumSDKVariableTypeAttributeEnumerationBitArray1,
        SDK_T_ENUM_16 = enumSDKVariableTypeAttributeEnumerationBitArray2,
        SDK_T_ENUM_32 = enumSDKVariableTypeAttributeEnumerationBitArray3,
        SDK_T_ENUM_64 = enumSDKVariableTypeAttributeEnumerationBitArray4,
        SDK_T_OCTET_ENUM_8 = enumSDKVariableTypeEnum1ByteAttribute,
        SDK_T_OCTET_ENUM_16 = enumSDKVariableTypeEnum2ByteAttribute,
        SDK_T_OCTET_ENUM_32 = enumSDKVariableTypeEnum3ByteAttribute,
        SDK_T_OCTET_ENUM_64 = enumSDKVariableTypeEnum4ByteAttribute
    }

    public enum enumSDKObserverStatusType
    {
        enumSDKObserverStatusTypeNone, enumSDKObserverStatusTypeBad, enumSDKObserverStatusTypeSimulated,
        enumSDKObserverStatusTypeWarning, enumSDKObserverStatusTypeIntentional,
        enumSDKObserverStatusTypeIntentionalOff, enumSDKObserverStatusTypeMulitUse
    }

    public enum enumSDKMessageBoxTypes
    {
        SDK_MBT_NONE = 0,
        SDK_MBT_ERROR = 1,
        SDK_MBT_QUESTION = 2, QUESTION = 2,
        SDK_MBT_WARNING = 3, EXCLAMATION = 3,
        SDK_MBT_INFORMATION = 4, INFORMATION = 4, enSMBTInfo = 4
    }

    public enum enumSDKMessageBoxButtonGroup
    {
        SDK_MBG_OK = 0, OK = 0, enSMBBGOKOnly = 0,
        SDK_MBG_OKCANCEL = 1, OKCANCEL = 1,
        SDK_MBG_ABORTRETRYIGNORE = 2,
        SDK_MBG_YESNOCANCEL = 3,
        SDK_MBG_YESNO = 4, YESNO = 4,
        SDK_MBG_RETRYCANCEL = 5,
        SDK_MBG_CANCELTRYCONTINUE = 6
    }

    public enum enumSDKMessageBoxButton
    {
        SDK_MBB_NONE = 0, enumSDKMBBUnknown = 0, enSMBBNone = 0,
        SDK_MBB_OK = 1, OK = 1,
        SDK_MBB_CANCEL = 2, CANCEL = 2,
        SDK_MBB_ABORT = 3, ABORT = 3,
        SDK_MBB_RETRY = 4,
        SDK_MBB_IGNORE = 5,
        SDK_MBB_YES = 6, YES = 6,
        SDK_MBB_NO = 7
    }

    public interface ISDKAsyncStatus
    {
        object WorkerData { get; set; }
        object Result { get; set; }
        object OwnerData { get; set; }
        string ErrorInformation { get; set; }
        enumSDKAsyncStatus Status { get; set; }
    }

    public interface ISDKDDObjectID
    {
        enumSDKAccessType AccessMode { get; }
        int ID { get; }
    }

    public interface ISDKObserverCallback { void Update(int hObserver, object varNewValue); }

    public interface ISDKObserver
    {
        int Attach(int hObserver, ISDKObserverCallback callback);
        void Enable(int hObserver);
        void Disable(int hObserver);
        void Detach(int hObserver);
    }

    public interface ISDKObjectObserver
    {
        ISDKObserver GetAttributeObserver(string strProgID);
        ISDKObserver GetStdAttributeObserver(enumSDKStdAttributeObserver id);
    }

    public interface ISDKDDInformation { }

    public interface ISDKCommServer { void AsynchronousTransaction(ISDKAsyncStatus pAsyncStatus, object protocolData); }

    public interface ISDKHProtocol
    {
        int Command { get; set; }
        object RequestData { get; set; }
        object ErrorCode { get; set; }
        object ReplyData { get; set; }
        int DeviceStatus { get; set; }
        int Status { get; set; }
    }

    public interface ISDKDDProcessing
    {
        void StartMenu(ISDKDDObjectID menu, ISDKAsyncStatus pAsyncStatus);
        void EnterMenuObject(ISDKDDObjectID menu, ISDKDDObjectID element, ISDKAsyncStatus pAsyncStatus);
        void ExecuteMenuObject(ISDKDDObjectID menu, ISDKDDObjectID element, object NewValue, ISDKAsyncStatus pAsyncStatus);
        void ExitMenuObject(ISDKDDObjectID menu, ISDKDDObjectID element, ISDKAsyncStatus pAsyncStatus);
        void ExitMenu(ISDKDDObjectID menu, ISDKAsyncStatus pAsyncStatus);
        void StartWriteAsOne(ISDKDDObjectID wao, ISDKAsyncStatus pAsyncStatus);
        void EnterWriteAsOneObject(ISDKDDObjectID wao, ISDKDDObjectID element, ISDKAsyncStatus pAsyncStatus);
        void ExecuteWriteAsOneObject(ISDKDDObjectID wao, ISDKDDObjectID element, object NewValue, ISDKAsyncStatus pAsyncStatus);
        void ExitWriteAsOneObject(ISDKDDObjectID wao, ISDKDDObjectID element, ISDKAsyncStatus pAsyncStatus);
        void ExitWriteAsOne(ISDKDDObjectID wao, ISDKAsyncStatus pAsyncStatus);
        void StartEditDisplay(ISDKDDObjectID display, ISDKAsyncStatus pAsyncStatus);
        void EnterEditDisplayObject(ISDKDDObjectID display, ISDKDDObjectID element, ISDKAsyncStatus pAsyncStatus);
        void ExecuteEditDisplayObject(ISDKDDObjectID display, ISDKDDObjectID element, object NewValue, ISDKAsyncStatus pAsyncStatus);
        void ExitEditDisplayObject(ISDKDDObjectID display, ISDKDDObjectID element, ISDKAsyncStatus pAsyncStatus);
        void ExitEditDisplay(ISDKDDObjectID display, ISDKAsyncStatus pAsyncStatus);
        void StartRecord(ISDKDDObjectID record, ISDKAsyncStatus pAsyncStatus);
        void EnterRecordObject(ISDKDDObjectID record, ISDKDDObjectID element, ISDKAsyncStatus pAsyncStatus);
        void ExecuteRecordObject(ISDKDDObjectID record, ISDKDDObjectID element, object NewValue, ISDKAsyncStatus pAsyncStatus);
        void ExitRecordObject(ISDKDDObjectID record, ISDKDDObjectID element, ISDKAsyncStatus pAsyncStatus);
        void ExitRecord(ISDKDDObjectID record, ISDKAsyncStatus pAsyncStatus);
        ISDKDDObjectID GetDDObjectIDFromID(enumSDKAccessType AccessMode, int ID);
        ISDKDDObjectID GetDDObjectIDFromName(enumSDKAccessType AccessMode, string ObjectName);
    }

    public interface ISDKManager
    {
        ISDKDDInformation DDInformation { get; }
        ISDKDDProcessing DDProcessing { get; }
        void FdtPrint(string xmlDocument, ISDKAsyncStatus pAsyncStatus);
        ISDKCommServer CreateCommunicationObject();
        void LockGUI();
        void UnlockGUI();
        ISDKDDObjectID GetObjectID(enumSDKAccessType enAccessType, string bstrVarName);
        void RequestModule(string moduleID, ISDKAsyncStatus pAsyncStatus);
        void Print(object PrintData, int lType, ISDKAsyncStatus pAsyncStatus);
        string GetInstanceRelatedPath();
        string GetProjectRelatedPath();
        ISDKObjectObserver GetObjectObserver(ISDKDDObjectID pDDObject);
        enumSDKQueryDisconnectResult DestroyModule(string moduleID);
    }

    public interface ISDKModule
    {
        void Initialize(string moduleID, int lFunctionId, string bstrInitialization, ISDKManager pSDKManager);
        void OnConnectionStatusChange(string BusID, enumSDKConnectionState iStatus);
        void OnLanguageIDChange(string bstrLanguageID);
        enumSDKQueryDisconnectResult QueryDestroyModule(string moduleID);
        enumSDKQueryDisconnectResult QueryDisconnect();
        void Disconnect();
        object GetPersistentData();
        void SetPersistentData(object varData);
        void LockGUI();
        void UnlockGUI();
        bool OnIdle(int lCount);
        bool OnPrint(ref object PrintData, int lType);
        bool OnFdtPrint(ref string xmlDocument);
        object GetModuleKey();
    }

    public interface ISDKUserInteraction
    {
        enumSDKMessageBoxButton MessageBox(string moduleID, string text, enumSDKMessageBoxTypes type, enumSDKMessageBoxButtonGroup group, enumSDKMessageBoxButton defaultButton);
        void ProgressBar(string moduleID, string title, short sValue, bool bShow);
        void ErrorMessage(string moduleID, string text);
        bool PrivateDialogEnabled();
        enumSDKMessageBoxButton InputBox(string moduleID, string text, enumSDKMessageBoxTypes type, enumSDKMessageBoxButtonGroup group, enumSDKMessageBoxButton defaultButton, object varDefault, out object varResult);
    }

    public interface ISDKOnlineRequest { void RequestOnlineConnection(string bstrModuleId, bool bRequests, ISDKAsyncStatus pAsyncStatus); }

    public interface ISDKAuditTrail
    {
        void AuditTrailVariableEvent(ISDKModule module, string varKey, string menuKey, string display, string fromValue, string toValue);
        void AuditTrailFunctionEvent(ISDKModule module, string funcKey, string menuKey, string display);
    }

    public interface ISDKLabelModuleCB { void Update(int hHandle, string bstrCurrentLabel); }

    public interface ISDKLabelModule
    {
        int Attach(ISDKLabelModuleCB callback, string clientName);
        void Detach(int hHandle);
        int StartLabelObservation(int hHandle, enumSDKAccessType access, string varName, string scope1, string scope2, int tloId, out int hObservation);
        int StartEnumListObservation(int hHandle, enumSDKAccessType access, string varName, string scope1, string scope2, int tloId, out int hObservation);
        void StopObservation(int hObservation);
    }

    public interface ISDKResource
    {
        string GetLabelResource(int languageId, string scope, string name);
        string GetTooltipResource(int languageId, string scope, string name);
        string GetEnumItemResource(int languageId, string scope, string name, int index);
    }
}

namespace SDKTypeLibGuid
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class GuidAttrAttribute : System.Attribute
    {
        public GuidAttrAttribute(string guid) { Guid = guid; }
        public string Guid { get; }
    }
}
