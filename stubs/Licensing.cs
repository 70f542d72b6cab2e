// Stand-ins for the licence server interop (CWLicenseServerWrapperLib, the COM wrapper of the maker's
// licence server, and LicenseProviderInterop, its licence-provider client). No licence server can be
// had here, so both always refuse: no client is attached, no action, operation or module is licensed.
namespace CWLicenseServerWrapperLib
{
    public interface clsWrapper
    {
        string Version { get; }
        bool AttachClient(ref int clientId, ref string deviceDescription, ref object typeInformationMask, ref object warningMessage, ref object warning);
        bool AttachClientExt(ref object fdtContainer, ref int clientId, ref string deviceDescription, ref object typeInformationMask, ref object warningMessage, ref object warning);
        void DetachClient();
        bool IsActionAllowed(ref string mask, ref string function);
    }

    public class clsWrapperClass : clsWrapper
    {
        public string Version { get { return "stand-in"; } }
        public bool AttachClient(ref int clientId, ref string deviceDescription, ref object typeInformationMask, ref object warningMessage, ref object warning) { return false; }
        public bool AttachClientExt(ref object fdtContainer, ref int clientId, ref string deviceDescription, ref object typeInformationMask, ref object warningMessage, ref object warning) { return false; }
        public void DetachClient() { }
        public bool IsActionAllowed(ref string mask, ref string function) { return false; }
    }
}

namespace LicenseProviderInterop
{
    public enum enumDTMType { FDT_ENUM_INVALIDTYPE, FDT_ENUM_DEVICE, FDT_ENUM_GATEWAY, FDT_ENUM_COMMUNICATION }

    public enum enumErrorCode
    {
        FDTLP_ENUM_NOERROR, FDTLP_ENUM_UNKNOWNERROR, FDTLP_ENUM_CANNOTSTARTSERVER, FDTLP_ENUM_CANNOTSENDDATATOSERVER,
        FDTLP_ENUM_WRONGDATARECEIVEDFROMSERVER, FDTLP_ENUM_ATTACHNOTACCEPTED, FDTLP_ENUM_LASTERRORNOTAVAILABLE,
        FDTLP_ENUM_DETACHNOTACCEPTED, FDTLP_ENUM_OPERATIONSTATUSNOTAVAILABLE, FDTLP_ENUM_UNKNOWNLICENSINGSTATE,
        FDTLP_ENUM_CLIENTWASNOTATTACHED, FDTLP_ENUM_LICENSEENTRYNOTAVAILABLE, FDTLP_ENUM_MODULESTATUSNOTAVAILABLE
    }

    [System.Flags]
    public enum enumLicenseFeatures
    {
        FDTLP_ENUM_TESTLICENSE = 1, FDTLP_ENUM_STANDARDLICENSE = 2, FDTLP_ENUM_ONLINELICENSE = 4, FDTLP_ENUM_DEMOLICENSE = 8
    }

    public enum enumOperations { FDTLP_ENUM_SAVE, FDTLP_ENUM_PRINT, FDTLP_ENUM_ONLINE }

    public enum enumModuleOperations { FDT_ENUM_ALLMODULEOPERATION }

    public class LicenseProvider : System.IDisposable
    {
        public delegate void delOnLicenseServerLost();
        public delegate void delOnLicenseStateChanged(bool oldState, bool newState);

        public event delOnLicenseServerLost OnLicenseServerLostEvent;
        public event delOnLicenseStateChanged OnLicenseStateChangedEvent;

        private enumErrorCode _LastError = enumErrorCode.FDTLP_ENUM_LASTERRORNOTAVAILABLE;

        public string LicenseServerName { set { } }

        public bool AttachClient(string clientName, enumDTMType dtmType, string deviceDescription, string productKey, string dtmVersion)
        {
            _LastError = enumErrorCode.FDTLP_ENUM_ATTACHNOTACCEPTED;
            return false;
        }

        public void GetLastError(out enumErrorCode providerError, out enumErrorCode serverError)
        {
            providerError = _LastError;
            serverError = enumErrorCode.FDTLP_ENUM_CANNOTSTARTSERVER;
        }

        public void DetachClient() { _LastError = enumErrorCode.FDTLP_ENUM_CLIENTWASNOTATTACHED; }

        public bool GetLicenseEntry(string fieldName, out string fieldValue)
        {
            fieldValue = null;
            return false;
        }

        public bool IsLicensed { get { return false; } }

        public enumLicenseFeatures LicenseFeatures { get { return 0; } }

        public bool IsModuleLicensed(enumModuleOperations operation, string moduleProgId, string moduleVersion) { return false; }

        public bool IsOperationLicensed(enumOperations operation) { return false; }

        public void Dispose()
        {
            OnLicenseServerLostEvent = null;
            OnLicenseStateChangedEvent = null;
        }
    }
}
