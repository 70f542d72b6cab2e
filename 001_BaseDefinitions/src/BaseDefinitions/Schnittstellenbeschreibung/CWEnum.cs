using ZenbeFen.Tracer;

namespace ZenbeFen.BaseDefinitions
{
    public enum APPLIDS
    {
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
        REQUIRED = 0,
        SUPPORTED = 1,
        BOTH = 2
    }

    public enum COMMUNICATION_ERROR
    {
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
        ONLINE = 0,
        OFFLINE = 1
    }

    public enum DATASET_STATE
    {
        DEFAULT = 0,
        VALID_MODIFIED = 1,
        INVALID_MODIFIED = 2,
        ALL_DATA_LOADED = 3
    }

    public enum DATATYPES
    {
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
        READONLY = 1,
        WRITEONLY = 2,
        READWRITE = 3
    }

    public enum DTM_TYPE
    {
        DEVICE_DTM = 0,
        GATEWAY_DTM = 1,
        COMMUNICATION_DTM = 2
    }

    public enum EXPORT
    {
        EXPLICIT = 0,
        IMPLICIT = 1,
        NOTHING = 2,
        ALL = 3
    }

    public enum FDT_STATE
    {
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
        ONLINE_VALIDATING = 12
    }
}
