using ZenbeFen.Tracer;

namespace ZenbeFen.BaseDefinitions
{
    /// <summary>
    /// Each group of names above the base block is a set of aliases sharing one value. A switch can
    /// therefore list only one name per value: naming two aliases of the same value gives a
    /// duplicate case label. C# lets these aliases refer to base names declared below them.
    /// </summary>
    public enum APPLIDS
    {
        // aliases: FunctionInfo (APPLID_*), ChannelFunctionInfo (FDT_ID_*), DDFDTFrameWorkMain (APPLID_fdt*), SDK manager (OP_*)
        APPLID_UNDEFINED = UNDEFINED, FDT_ID_INVALID = UNDEFINED,
        APPLID_ADJUST_SET_VALUE = ADJUSTSETVALUE, FDT_ID_ADJUST_SETVALUE = ADJUSTSETVALUE, APPLID_fdtAdjustSetValue = ADJUSTSETVALUE, OP_SIMULATIONANALOGVALUE = ADJUSTSETVALUE,
        /// <summary>
        /// ASSETMANAGEMENT and MANAGEMENT have no FDT_ID_ alias and no case in
        /// ChannelFunctionInfo.GetApplicationElement, which turns them into an empty string, so
        /// AddStandardFunction rejects them.
        /// </summary>
        APPLID_fdtAssetManagement = ASSETMANAGEMENT,
        APPLID_AUDIT_TRAIL = AUDITTRAIL, FDT_ID_AUDIT_TRAIL = AUDITTRAIL, APPLID_fdtAuditTrail = AUDITTRAIL,
        APPLID_fdtManagement = MANAGEMENT,
        APPLID_CONFIGURATION = CONFIGURATION, FDT_ID_CONFIGURATION = CONFIGURATION, APPLID_fdtConfiguration = CONFIGURATION, OP_DEVICESDAT = CONFIGURATION,
        APPLID_DIAGNOSE = DIAGNOSIS, FDT_ID_DIAGNOSIS = DIAGNOSIS, APPLID_fdtDiagnosis = DIAGNOSIS, OP_DIAGNOSTIC = DIAGNOSIS,
        APPLID_FORCE = FORCE, FDT_ID_FORCE = FORCE, APPLID_fdtForce = FORCE, OP_PARAMETERFORCE = FORCE,
        APPLID_OBSERVE = OBSERVE, FDT_ID_OBSERVE = OBSERVE, APPLID_fdtObserve = OBSERVE, OP_MONITOR = OBSERVE,
        APPLID_OFFLINE_COMPARE = OFFLINECOMPARE, FDT_ID_OFFLINE_COMPARE = OFFLINECOMPARE, APPLID_fdtOfflineCompare = OFFLINECOMPARE,
        APPLID_OFFLINE_PARAMETR = OFFLINEPARAMETERIZE, FDT_ID_OFFLINE_PARAMETERIZE = OFFLINEPARAMETERIZE, APPLID_fdtOfflineParameterize = OFFLINEPARAMETERIZE, OP_OFFPARAMETRIZE = OFFLINEPARAMETERIZE,
        APPLID_ONLINE_COMPARE = ONLINECOMPARE, FDT_ID_ONLINE_COMPARE = ONLINECOMPARE, APPLID_fdtOnlineCompare = ONLINECOMPARE, OP_ONCOMPARISON = ONLINECOMPARE,
        APPLID_ONLINE_PARAMETR = ONLINEPARAMETERIZE, FDT_ID_ONLINE_PARAMETERIZE = ONLINEPARAMETERIZE, APPLID_fdtOnlineParameterize = ONLINEPARAMETERIZE, OP_ONPARAMETRIZE = ONLINEPARAMETERIZE,
        /// <summary>
        /// UNDEFINED is -1, so default(APPLIDS) is 0, which matches no name here.
        /// </summary>
        UNDEFINED = -1,
        ADJUSTSETVALUE = 1,
        ASSETMANAGEMENT = 2,
        AUDITTRAIL = 3,
        MANAGEMENT = 4,
        CONFIGURATION = 5,
        DIAGNOSIS = 6,
        FORCE = 7,
        OBSERVE = 8,
        OFFLINECOMPARE = 9,
        OFFLINEPARAMETERIZE = 10,
        ONLINECOMPARE = 11,
        ONLINEPARAMETERIZE = 12
    }

    public enum BUSCATEGORIES
    {
        /// <summary>
        /// HARTBUS is another name for FDT_HART (8), not a separate category.
        /// </summary>
        HARTBUS = FDT_HART,
        FDT_DTM = 0,
        FDT_DEVICE = 1,
        FDT_MODULE = 2,
        FDT_CHANNEL = 3,
        FDT_COMMUNICATION = 4,
        FDT_PRESENTATIONCONTROL = 5,
        FDT_PRESENTATION = 6,
        FDT_PROFIBUS_DPV0 = 7,
        FDT_HART = 8,
        FDT_PROFIBUS_DPV1 = 9,
        FDT_FF_H1 = 10,
        FDT_FF_HSE = 11,
        FDT_FF_STDBLOCK = 12
    }

    public enum CLASSIFICATION
    {
        // every "not classified" name is UNDEFINED (-1): DDCommDTM tests -1, DeviceTypeInfo omits the attribute for it
        CLASSIFICATION_INVALID = UNDEFINED, CLASSIFICATION_UNDEFINED = UNDEFINED, NonClassified = UNDEFINED, unknown = UNDEFINED,
        /// <summary>
        /// DeviceTypeInfo's classification switches use these two aliases; the base names carry the
        /// same values, 10 and 16.
        /// </summary>
        SPEED_DRIVE = SPEEDDRIVE, ELECTROCHEMICAL_ANALYZER = ELECTROCHEMICAL_ANALYSER,
        UNDEFINED = -1,
        DTM_SPECIFIC = 0,
        FLOW = 1,
        LEVEL = 2,
        PRESSURE = 3,
        TEMPERATURE = 4,
        VALVE = 5,
        POSITIONER = 6,
        ACTUATOR = 7,
        NC_RC = 8,
        ENCODER = 9,
        SPEEDDRIVE = 10,
        HMI = 11,
        ANALOG_INPUT = 12,
        ANALOG_OUTPUT = 13,
        DIGITAL_INPUT = 14,
        DIGITAL_OUTPUT = 15,
        ELECTROCHEMICAL_ANALYSER = 16
    }

    public enum COMMTYPE
    {
        /// <summary>
        /// REQUIRED is 0, so default(COMMTYPE) means "required". DeviceTypeInfo.AddBusCategory maps
        /// only the three base values to strings.
        /// </summary>
        COMMTYPE_NORMAL = REQUIRED,
        REQUIRED = 0,
        SUPPORTED = 1,
        BOTH = 2
    }

    public enum COMMUNICATION_ERROR
    {
        // every "no error" name is NONE: a good HART response sets NOT_INIT, the transaction manager tests != NONE
        NOT_INIT = NONE, COMM_ERROR_None = NONE, COMMUNICATION_ERROR_NONE = NONE, COMM_NO_ERROR = NONE,
        COMMUNICATION_ERROR_ABORT = ABORT, COMMUNICATION_ERROR_BUSY = BUSY, REQUEST_REJECTED = BUSY,
        COMMUNICATION_ERROR_INVALID_COMMUNICATION_REFERENCE = INVALID_COMMREF,
        COMMUNICATION_ERROR_NO_CONNECTION = NO_CONNECTION, NO_CONNETION = NO_CONNECTION, COMM_ERROR_ConnectRequestRefused = NO_CONNECTION,
        COMMUNICATION_ERROR_NO_PARALLEL_SERVICES = NO_PARALLEL_SERVICE, COMMUNICATION_ERROR_NO_PENDING_REQUEST = NO_PENDING_REQUEST,
        UNKNOWN = UNKNOWN_ERROR, COMMUNICATION_ERROR_TIMEOUT = TIMEOUT, COMMUNICATION_ERROR_PROTOCOL_SPECIFIC = DTM_SPECIFIC,
        /// <summary>
        /// NONE is -1, so a field left at default(COMMUNICATION_ERROR) reads as ABORT (0), not as
        /// "no error".
        /// </summary>
        NONE = -1,
        ABORT = 0,
        BUSY = 1,
        INVALID_COMMREF = 2,
        NO_CONNECTION = 3,
        NO_PARALLEL_SERVICE = 4,
        NO_PENDING_REQUEST = 5,
        UNKNOWN_ERROR = 6,
        TIMEOUT = 7,
        DTM_SPECIFIC = 8
    }

    /// <summary>
    /// Enumeration of backing object das das Hintergrund Thread läuft oder nicht.
    /// </summary>
    public enum CWSTATUS
    {
        /// <summary>
        /// CW_S_ASYNC_OK maps to Done (6), not DoneSynchronous (7); CW_E_INVALIDARG is Error (-1).
        /// </summary>
        CW_E_INVALIDARG = Error, CW_S_ASYNC_OK = Done,
        // Backgroundthread has reported error
        min = -1,
        Error = -1,
        // Backgroundthread is not started
        Initialized = 0,
        // Job is in a queue waiting to start.
        Queued = 1,
        // Backgroundthread is going
        Running = 2,
        // Thread ist suspended.
        Suspended = 3,
        // Backgroundthread was aborted.
        BreakByCaller = 4,
        //  operation canceled
        Canceled = 5,
        // Backgroundthread reports sucessfully finish of job
        Done = 6,
        // sync done
        DoneSynchronous = 7,
        max = 7
    }

    public enum DATASET
    {
        // ONLINE/OFFLINE index the business object's two data sets; BOTH/DATASET_DTM only tag functions
        Online = ONLINE, Device = ONLINE, DATASET_ONLINE = ONLINE, CURRENT = ONLINE,
        Offline = OFFLINE, Database = OFFLINE, DATASET_OFFLINE = OFFLINE, NORMAL = OFFLINE,
        BOTH = 2, DATASET_DTM = BOTH,
        ONLINE = 0,
        OFFLINE = 1
    }

    public enum DATASET_STATE
    {
        // persisted as a byte and switched on: NORMAL, MODIFIED, VALIDATED, CONFIRMED stay distinct
        NORMAL = DEFAULT, VALIDATED = VALID_MODIFIED, MODIFIED = INVALID_MODIFIED, CONFIRMED = ALL_DATA_LOADED, DATASET_STATE_ACTIVE = ALL_DATA_LOADED,
        DEFAULT = 0,
        VALID_MODIFIED = 1,
        INVALID_MODIFIED = 2,
        ALL_DATA_LOADED = 3
    }

    public enum DATATYPES
    {
        // CWGenericDataType writes D_*, CWCustomBusinessObject reads the plain names of the same property
        D_BYTE = TYPE_BYTE, BYTE = TYPE_BYTE, D_INT = TYPE_INT, INT32 = TYPE_INT, D_FLOAT = TYPE_FLOAT, FLOAT = TYPE_FLOAT,
        D_STRING = TYPE_STRING, ASCIISTRING = TYPE_STRING, D_WORD = TYPE_USHORT, UINT16 = TYPE_USHORT, D_INT16 = TYPE_SHORT, INT16 = TYPE_SHORT,
        /// <summary>
        /// TYPE_UNDEFINED is -1, so default(DATATYPES) is TYPE_BYTE (0).
        /// </summary>
        TYPE_UNDEFINED = -1,
        TYPE_BYTE = 0,
        TYPE_INT = 1,
        TYPE_FLOAT = 2,
        TYPE_STRING = 3,
        TYPE_USHORT = 4,
        TYPE_SHORT = 5
    }

    public enum DTMACCESS
    {
        /// <summary>
        /// There is no zero member, so default(DTMACCESS) matches no name; DeviceTypeInfo writes it
        /// as readAccess="0" writeAccess="0". READWRITE (3) equals READONLY | WRITEONLY (1 | 2),
        /// and DTMACCESS_ALL, FULL_ACCESS, EXTERNAL and User all carry that value.
        /// </summary>
        DTMACCESS_READ = READONLY, MANUF_READ_ONLY = READONLY, DTMACCESS_WRITE = WRITEONLY, MANUF_WRITE_ONLY = WRITEONLY,
        DTMACCESS_READWRITE = READWRITE, MANUF_READ_WRITE = READWRITE, DTMACCESS_ALL = READWRITE, DTMACCESS_OPSTANDARD = READWRITE,
        FULL_ACCESS = READWRITE, EXTERNAL = READWRITE, User = READWRITE,
        READONLY = 1,
        WRITEONLY = 2,
        READWRITE = 3
    }

    public enum DTM_TYPE
    {
        /// <summary>
        /// COMMUNICATION is the gateway value 1, while COMM is COMMUNICATION_DTM 2; the similar
        /// names do not share a value.
        /// </summary>
        SINGLE_DEVICE = DEVICE_DTM, COMMUNICATION = GATEWAY_DTM, DTM_TYPE_Gateway = GATEWAY_DTM, COMM = COMMUNICATION_DTM,
        DEVICE_DTM = 0,
        GATEWAY_DTM = 1,
        COMMUNICATION_DTM = 2
    }

    public enum EXPORT
    {
        // which variables: EXPLICIT = selected ones, IMPLICIT = persistent ones (also the default ALWAYS), ALL = all
        DTMVARIABLE = EXPLICIT, DTMVariableSelection = EXPLICIT, ImportExportDialogData = EXPLICIT,
        PERSISTENT = IMPLICIT, AllPersistentVariables = IMPLICIT, ALWAYS = IMPLICIT,
        EXPORT_ONLY_OFFLINE = NOTHING,
        ALLVARIABLES = ALL, AllVariables = ALL,
        EXPLICIT = 0,
        IMPLICIT = 1,
        NOTHING = 2,
        ALL = 3
    }

    public enum FDT_STATE
    {
        // One state machine, written by CWBaseDTM (STATE_*), the comm module (FDT_STATE_CamelCase) and the transaction
        // manager (ST_*); the other families only read it. Columns: value | CWBaseDTM | comm module | TM | others.
        //  NOTLOADED        | STATE_CONSTRUCTED     |                             |                      |
        //  NEWCREATED       | STATE_NEW             |                             |                      |
        //  EXISTINGCREATED  | STATE_DATA            |                             |                      |
        //  NEWENABLED       | STATE_ENVIRONMENT     |                             |                      | PacEvents INITIALIZED_PROCESSING
        //  RUNNING          | STATE_SETDTMDEVICE    |                             |                      | SDK STATE_INITIALIZED; CWChannel ERROR
        //  CONFIGURED       | STATE_CONFIGURED      |                             |                      | PacDelegates FDT_ST_OPENED; PacEvents/CWChannel INITIALIZED; Main IDLE, CONNECT
        //  COMMUNICATIONSET | STATE_DISCONNECTED    | FDT_STATE_Connected         | ST_OFFLINE           | PacDelegates FDT_ST_ONLINE; PacEvents ONLINE; CWChannel CHANGED; F_SM_STATE_READY;
        //                   |                       |                             |                      |   FDTDTM_OPERATION_RETRY; SDK STATE_COMMUNICATION_SET, WAITING_FOR_ONLINE; Main CONNECT_WEBSERVER
        //  GOINGONLINE      | STATE_TRYCONNECT      | FDT_STATE_OnlineConnecting  | ST_ONLINE_VALIDATING | PacActiveX Connecting; FDTDTM_OPENCONNECTION; CWChannel OPEN; F_SM_STATE_READ_ONLY; Main ONLINE_WAIT
        //  ONLINE_VALIDATING| STATE_CONNECTING      | FDT_STATE_OnlineValid       | ST_CONNECTING        | PacActiveX CheckingDevice; FDTDTM_OPERATION_WAIT; CWChannel READONLY; PacEvents ONLINE_PROCESS;
        //                   |                       |                             |                      |   F_SM_STATE_DEVICE_SIMULATED; SDK GOING_ONLINE; Main DOWNLOAD, eDEAD
        //  ONLINE           | STATE_CONNECTED       | FDT_STATE_Online            | ST_ONLINE            | PacActiveX Connected; FDT_ST_CONNECTED; FDT_STATE_CONNECTED; CWChannel INTEGRATED; FDTDTM_OPERATION;
        //                   |                       |                             |                      |   F_SM_STATE_DEVICE_CONNECTED; PacEvents APPLICATION_ACTIVE, UPLOAD; SDK STATE_ONLINE, SLAVE_BUS_ACCESS, IDLE;
        //                   |                       |                             |                      |   Main RETRIEVE_WEBSERVER_DATA, ONLINE_READY, eConfigured
        //  GOINGOFFLINE     | STATE_DISCONNECTING   | FDT_STATE_OnlineDisconnecting|                     | PacActiveX Disconnecting; FDTDTM_CLOSECONNECTION; CWChannel READONLYCHANGED;
        //                   |                       |                             |                      |   PacEvents INVOKED_FUNCTION(_RELEASED); SDK STATE_GOING_OFFLINE, IDLE_BUT_NOTIFY_OF_PRIMARY_LINE_ON
        //  DESTROYED        | STATE_PREPARETODELETE |                             |                      | Main FDT_STATE_TERMINATED (the last state CWBaseDTM broadcasts)
        //  ZOMBIE           | STATE_MODULEGONE (not broadcast)                                            |
        STATE_CONSTRUCTED = NOTLOADED, STATE_NEW = NEWCREATED, STATE_DATA = EXISTINGCREATED,
        STATE_ENVIRONMENT = NEWENABLED, FDT_STATE_INITIALIZED_PROCESSING = NEWENABLED,
        STATE_SETDTMDEVICE = RUNNING, STATE_INITIALIZED = RUNNING, FDT_STATE_ERROR = RUNNING,
        STATE_CONFIGURED = CONFIGURED, FDT_ST_OPENED = CONFIGURED, FDT_STATE_INITIALIZED = CONFIGURED,
        FDT_STATE_IDLE = CONFIGURED, FDT_STATE_CONNECT = CONFIGURED,
        STATE_DISCONNECTED = COMMUNICATIONSET, FDT_STATE_Connected = COMMUNICATIONSET, ST_OFFLINE = COMMUNICATIONSET,
        FDT_ST_ONLINE = COMMUNICATIONSET, FDT_STATE_ONLINE = COMMUNICATIONSET, FDT_STATE_CHANGED = COMMUNICATIONSET,
        F_SM_STATE_READY = COMMUNICATIONSET, FDTDTM_OPERATION_RETRY = COMMUNICATIONSET, STATE_COMMUNICATION_SET = COMMUNICATIONSET,
        WAITING_FOR_ONLINE = COMMUNICATIONSET, FDT_STATE_CONNECT_WEBSERVER = COMMUNICATIONSET,
        STATE_TRYCONNECT = GOINGONLINE, FDT_STATE_OnlineConnecting = GOINGONLINE, ST_ONLINE_VALIDATING = GOINGONLINE,
        Connecting = GOINGONLINE, FDTDTM_OPENCONNECTION = GOINGONLINE, FDT_STATE_OPEN = GOINGONLINE,
        F_SM_STATE_READ_ONLY = GOINGONLINE, ONLINE_WAIT = GOINGONLINE,
        STATE_CONNECTING = ONLINE_VALIDATING, FDT_STATE_OnlineValid = ONLINE_VALIDATING, ST_CONNECTING = ONLINE_VALIDATING,
        CheckingDevice = ONLINE_VALIDATING, FDTDTM_OPERATION_WAIT = ONLINE_VALIDATING, FDT_STATE_READONLY = ONLINE_VALIDATING,
        FDT_STATE_ONLINE_PROCESS = ONLINE_VALIDATING, F_SM_STATE_DEVICE_SIMULATED = ONLINE_VALIDATING, GOING_ONLINE = ONLINE_VALIDATING,
        FDT_STATE_DOWNLOAD = ONLINE_VALIDATING, eDEAD = ONLINE_VALIDATING,
        STATE_CONNECTED = ONLINE, FDT_STATE_Online = ONLINE, ST_ONLINE = ONLINE, Connected = ONLINE, FDT_ST_CONNECTED = ONLINE,
        FDT_STATE_CONNECTED = ONLINE, FDT_STATE_INTEGRATED = ONLINE, FDTDTM_OPERATION = ONLINE, F_SM_STATE_DEVICE_CONNECTED = ONLINE,
        FDT_STATE_APPLICATION_ACTIVE = ONLINE, FDT_STATE_UPLOAD = ONLINE, STATE_ONLINE = ONLINE, SLAVE_BUS_ACCESS = ONLINE, IDLE = ONLINE,
        FDT_STATE_RETRIEVE_WEBSERVER_DATA = ONLINE, ONLINE_READY = ONLINE, eConfigured = ONLINE,
        STATE_DISCONNECTING = GOINGOFFLINE, FDT_STATE_OnlineDisconnecting = GOINGOFFLINE, Disconnecting = GOINGOFFLINE,
        FDTDTM_CLOSECONNECTION = GOINGOFFLINE, FDT_STATE_READONLYCHANGED = GOINGOFFLINE, FDT_STATE_INVOKED_FUNCTION = GOINGOFFLINE,
        FDT_STATE_INVOKED_FUNCTION_RELEASED = GOINGOFFLINE, STATE_GOING_OFFLINE = GOINGOFFLINE, IDLE_BUT_NOTIFY_OF_PRIMARY_LINE_ON = GOINGOFFLINE,
        STATE_PREPARETODELETE = DESTROYED, FDT_STATE_TERMINATED = DESTROYED,
        STATE_MODULEGONE = ZOMBIE,
        /// <summary>
        /// NOTLOADED is 0, so default(FDT_STATE) is the STATE_CONSTRUCTED state.
        /// </summary>
        NOTLOADED = 0,
        NEWCREATED = 1,
        EXISTINGCREATED = 2,
        NEWENABLED = 3,
        RUNNING = 4,
        CONFIGURED = 5,
        COMMUNICATIONSET = 6,
        GOINGONLINE = 7,
        ONLINE = 8,
        GOINGOFFLINE = 9,
        DESTROYED = 10,
        ZOMBIE = 11,
        /// <summary>
        /// ONLINE_VALIDATING is 12, numerically after ZOMBIE, although the flow above places it
        /// between GOINGONLINE and ONLINE. Comparing states with &lt; or &gt; therefore does not
        /// follow the lifecycle order.
        /// </summary>
        ONLINE_VALIDATING = 12
    }
}
