/*
 * Wraps a license provider from the interop layer for one DTM module. The constructor creates the
 * provider, points it at a named license server and subscribes to its server-lost and
 * state-changed events, which are forwarded to the owning CWBaseDTM. Callers then attach a client,
 * query license features, allowed operations, module licenses and license entries, and finally
 * detach and dispose. Every query goes through the same guard: with no provider it returns a fixed
 * default, and provider exceptions go to the DTM tracer instead of being thrown. Attach failures
 * are turned into readable text and raised through the DTM's error event.
 */
using System;

namespace CyleNor
{
    public class CLicense2 : ILicense
    {
        #region Constants
        /// <summary>
        /// Base text of the attach failure message; the constants after it are the per-code texts
        /// chosen in GetMessageByErrorCode.
        /// </summary>
        private const string _cstrErrorAttachingFailed = @"Attaching to the License Server failed";
        private const string _cstrErrorUnknownError = @"Unknown error";
        private const string _cstrErrorCannotStartServer = @"The License Server could not be started";
        private const string _cstrErrorCannotSendDataToServer = @"The data could not be sent to the License Server";
        private const string _cstrErrorWrongDataReceived = @"Invalid data are received from the License Server";
        private const string _cstrErrorAttachNotAccepted = @"The License Server doesn't accept the attach request";
        private const string _cstrErrorDetachNotAccepted = @"The License Server doesn't accept the detach request";
        private const string _cstrErrorLastErrorNotAvailable = @"Last error is not available";
        private const string _cstrErrorOperationStatusNotAvailable = @"The License Server cannot provide operation status information";
        private const string _cstrErrorUnknownLicensingState = @"The License Server provides no information about licensing state";
        private const string _cstrErrorClientWasNotAttached = @"The License Client was not attached";
        private const string _cstrErrorLicenseEntryNotAvailable = @"The License Server doesn't return a valid license entry value";
        private const string _cstrErrorModuleStatusNotAvailable = @"The module licensing status is not available";
        #endregion
        #region Attributes

        /// <summary>
        /// Null when construction failed or after Release; every public member checks it before
        /// calling into the provider.
        /// </summary>
        private LicenseProviderInterop.LicenseProvider _LicenseProvider;
        /// <summary>
        /// Kept so that Release can unsubscribe the same delegate instances the constructor
        /// subscribed.
        /// </summary>
        private LicenseProviderInterop.LicenseProvider.delOnLicenseServerLost _delLicenseServerLost;
        private LicenseProviderInterop.LicenseProvider.delOnLicenseStateChanged _delLicenseStateChanged;
        /// <summary>
        /// Set only by a successful AttachClient and cleared by DetachClient and by Dispose; while
        /// set, repeated attaches return true without calling the provider.
        /// </summary>
        private bool _bIsAttached = false;
        /// <summary>
        /// Owning DTM: used for tracing, for the error event and as target of both forwarded
        /// provider events, and its runtime type decides the DTM type in the short AttachClient
        /// overload.
        /// </summary>
        private CyleNor.CWBaseDTM _BaseDTM = null;
        private bool _bExecutedDispose = false;         //< To ignore executing "Dispose()" twice
        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Creates the license provider and registers for its events.
        /// </summary>
        /// <param name="strLicenseServerName">Name of the license server to access.</param>
        public CLicense2(CWBaseDTM BaseDTM, string strLicenseServerName)
        {

            _BaseDTM = BaseDTM;

            // initialize class members
            _bIsAttached = false;

            _delLicenseServerLost = new LicenseProviderInterop.LicenseProvider.delOnLicenseServerLost(OnLicenseServerLost);
            _delLicenseStateChanged = new LicenseProviderInterop.LicenseProvider.delOnLicenseStateChanged(OnLicenseStateChanged);


            try
            {
                // If any step in this block throws, the catch drops the provider, so every later
                // query returns its no-provider default and AttachClient fails with only the base
                // message.
                _LicenseProvider = new LicenseProviderInterop.LicenseProvider();
                _LicenseProvider.OnLicenseServerLostEvent += _delLicenseServerLost;
                _LicenseProvider.OnLicenseStateChangedEvent += _delLicenseStateChanged;
                _LicenseProvider.LicenseServerName = strLicenseServerName;

            }

            catch (Exception Exc)
            {
                if (_BaseDTM != null && _BaseDTM.Tracer != null)
                    _BaseDTM.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.CWDTM_LICENSE, Exc);

                _LicenseProvider = null;
            }
        }

        /// <summary>
        /// Finalizer path: Release(false) only clears the provider reference, without unsubscribing
        /// or disposing it.
        /// </summary>
        ~CLicense2()
        {
            Release(false);
        }

        /// <summary>
        /// Used by Dispose and Destructor
        /// </summary>
        /// <param name="bCalledFromDispose"></param>
        /// <returns></returns>
        private bool Release(bool bCalledFromDispose)
        {
            bool bReturnValue = false;
            try
            {
                // With no provider there is nothing to release and the call still counts as
                // success.
                if (_LicenseProvider != null)
                {
                    // Only the Dispose path unsubscribes, resets the attach flag and disposes the
                    // provider; from the finalizer just the reference is cleared.
                    if (bCalledFromDispose)
                    {
                        // detach all event handlers
                        _LicenseProvider.OnLicenseServerLostEvent -= _delLicenseServerLost;
                        _LicenseProvider.OnLicenseStateChangedEvent -= _delLicenseStateChanged;

                        _bIsAttached = false;
                        // The attach flag is reset before Dispose, so the wrapper no longer
                        // reports an attached client once the provider is gone.
                        _LicenseProvider.Dispose();
                    }

                    _LicenseProvider = null;
                }
                bReturnValue = true;
            }
            catch
            {
                // Any exception becomes false, which Dispose uses to decide whether to suppress
                // finalization.
                bReturnValue = false;
            }

            return bReturnValue;
        }
        public void Dispose()
        {
            // Only the first call of Dispose() releases the License Provider; further calls are ignored.
            if (!_bExecutedDispose)
            {
                // Set before Release runs, so a second Dispose is ignored even when the first
                // Release failed; in that case SuppressFinalize is skipped and the finalizer calls
                // Release(false) later.
                _bExecutedDispose = true;
                if (Release(true))
                    GC.SuppressFinalize(this);
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Registers the calling process as a client with the passed client name at the license server.
        /// The DTM type is determined from the type of the DTM module.
        /// </summary>
        /// <param name="strClientName">Client name as registered in the license server configuration</param>
        /// <returns></returns>
        public bool AttachClient(string strClientName, string strDeviceDescription, string strProductKey, string strDTMVersion)
        {
            // Stays FDT_ENUM_INVALIDTYPE when the DTM matches none of the checks below, and is
            // then passed on as such.
            LicenseProviderInterop.enumDTMType enDTMType = LicenseProviderInterop.enumDTMType.FDT_ENUM_INVALIDTYPE;

            // Automatic DTM type determination
            if ((_BaseDTM is CWDeviceDTM) || (_BaseDTM is CWDeviceDTMWithoutOnlineDataDTM))
            {
                enDTMType = LicenseProviderInterop.enumDTMType.FDT_ENUM_DEVICE;
            }
            // The checks are not exclusive: each later match overwrites an earlier one, so if
            // several apply, the communication check wins.
            if ((_BaseDTM is CWGatewayDTM) || (_BaseDTM is CWGatewayWithoutOnlineDataDTM))
            {
                enDTMType = LicenseProviderInterop.enumDTMType.FDT_ENUM_GATEWAY;
            }
            if (_BaseDTM is CWCommDTM)
            {
                enDTMType = LicenseProviderInterop.enumDTMType.FDT_ENUM_COMMUNICATION;
            }

            return AttachClient(strClientName, enDTMType, strDeviceDescription, strProductKey, strDTMVersion);
        }

        public bool AttachClient(string strClientName, LicenseProviderInterop.enumDTMType enDTMType,
            string strDeviceDescription, string strProductKey, string strDTMVersion)
        {
            bool bRet = false;
            LicenseProviderInterop.enumErrorCode enProviderErrorCode = LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_NOERROR;
            LicenseProviderInterop.enumErrorCode enServerErrorCode = LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_NOERROR;

            // Already attached: returns true without contacting the provider, so the passed
            // arguments are ignored.
            if (_bIsAttached)
            {
                // we accept more than one initialization and simply return true
                bRet = true;
            }
            else if (_LicenseProvider != null)
            {
                try
                {
                    // An exception leaves bRet false, so it is handled below like a refused
                    // attach.
                    bRet = _LicenseProvider.AttachClient(strClientName,
                        enDTMType, strDeviceDescription, strProductKey, strDTMVersion);
                }
                catch (Exception Exc)
                {
                    if (_BaseDTM != null && _BaseDTM.Tracer != null)
                        _BaseDTM.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.CWDTM_LICENSE, Exc);
                }

                if (bRet == false)
                {
                    // Reads both error codes only after a failure; when the provider is null they
                    // stay FDTLP_ENUM_NOERROR.
                    _LicenseProvider.GetLastError(out enProviderErrorCode, out enServerErrorCode);
                }
            }

            // Example: a refused attach with provider code NOERROR and server code
            // ATTACHNOTACCEPTED produces "Attaching to the License Server failed", a blank line,
            // then the attach-not-accepted text.
            if (bRet == true)
                _bIsAttached = true;
            else
                ShowErrorMessage(_cstrErrorAttachingFailed, enProviderErrorCode, enServerErrorCode);

            return bRet;
        }

        public void DetachClient()
        {
            // Does nothing unless a previous AttachClient succeeded and the provider still exists.
            if (_bIsAttached == false)
                return;
            if (_LicenseProvider == null)
                return;

            try
            {
                _LicenseProvider.DetachClient();
                // Cleared only after the provider call returns; if it throws, the client stays
                // marked attached and a later call tries again.
                _bIsAttached = false;
            }
            catch (Exception Exc)
            {
                if (_BaseDTM != null && _BaseDTM.Tracer != null)
                    _BaseDTM.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.CWDTM_LICENSE, Exc);
            }
        }

        /// <summary>
        /// Returns the value of a key field in the license.
        /// </summary>
        /// <param name="strFieldName">the field name of the field which data is to return</param>
        /// <param name="strFieldValue">the data of <c>strFieldName</c></param>
        /// <returns></returns>
        public bool GetLicenseEntry(string strFieldName, out string strFieldValue)
        {
            bool bRet = false;
            // Assigned first so the out value is an empty string whenever there is no provider.
            strFieldValue = "";

            if (_LicenseProvider != null)
            {
                try
                {
                    bRet = _LicenseProvider.GetLicenseEntry(strFieldName, out strFieldValue);
                }
                catch (Exception Exc)
                {
                    if (_BaseDTM != null && _BaseDTM.Tracer != null)
                        _BaseDTM.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.CWDTM_LICENSE, Exc);
                }
            }

            return bRet;
        }
        #endregion

        #region License-Info

        /// <summary>
        /// Returns true, if the license server registered our client to be valid concerning the license and it's versions.
        /// </summary>
        public bool IsLicensed
        {
            get
            {
                bool bRet = false;

                if (_LicenseProvider != null)
                {
                    try
                    {
                        // No provider or an exception gives false, so an unreachable provider
                        // reads as unlicensed.
                        bRet = _LicenseProvider.IsLicensed;
                    }
                    catch (Exception Exc)
                    {
                        bRet = false;
                        if (_BaseDTM != null && _BaseDTM.Tracer != null)
                            _BaseDTM.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.CWDTM_LICENSE, Exc);
                    }
                }

                return bRet;
            }
        }

        /// <summary>
        /// Returns true if the license is a test license
        /// </summary>
        public bool TestLicense
        {
            get
            {
                bool bRet = false;

                if (_LicenseProvider != null)
                {
                    try
                    {
                        // Tests the test-license bit of the feature flags; like IsLicensed it
                        // defaults to false.
                        bRet = ((_LicenseProvider.LicenseFeatures & LicenseProviderInterop.enumLicenseFeatures.FDTLP_ENUM_TESTLICENSE) != 0);
                    }
                    catch (Exception Exc)
                    {
                        bRet = false;
                        if (_BaseDTM != null && _BaseDTM.Tracer != null)
                            _BaseDTM.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.CWDTM_LICENSE, Exc);
                    }
                }

                return bRet;
            }
        }

        /// <summary>
        /// Returns true if the license is a default license
        /// </summary>
        public bool DefaultLicense
        {
            get
            {
                // Unlike IsLicensed, this property and the online and demo properties return true
                // when there is no provider, but false when the provider throws.
                bool bRet = true;

                if (_LicenseProvider != null)
                {
                    try
                    {
                        // Tests only the standard-license bit; other feature bits set at the same
                        // time don't affect the result.
                        bRet = ((_LicenseProvider.LicenseFeatures & LicenseProviderInterop.enumLicenseFeatures.FDTLP_ENUM_STANDARDLICENSE) != 0);
                    }
                    catch (Exception Exc)
                    {
                        bRet = false;
                        if (_BaseDTM != null && _BaseDTM.Tracer != null)
                            _BaseDTM.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.CWDTM_LICENSE, Exc);
                    }
                }

                return bRet;
            }
        }

        /// <summary>
        /// Returns true if the license is an online license
        /// </summary>
        public bool OnlineLicense
        {
            get
            {
                bool bRet = true;

                if (_LicenseProvider != null)
                {
                    try
                    {
                        bRet = ((_LicenseProvider.LicenseFeatures & LicenseProviderInterop.enumLicenseFeatures.FDTLP_ENUM_ONLINELICENSE) != 0);
                    }
                    catch (Exception Exc)
                    {
                        bRet = false;
                        if (_BaseDTM != null && _BaseDTM.Tracer != null)
                            _BaseDTM.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.CWDTM_LICENSE, Exc);
                    }
                }

                return bRet;
            }
        }
        /// <summary>
        /// Returns true if the license is a demo license
        /// </summary>
        public bool DemoLicense
        {
            get
            {
                bool bRet = true;

                if (_LicenseProvider != null)
                {
                    try
                    {
                        bRet = ((_LicenseProvider.LicenseFeatures & LicenseProviderInterop.enumLicenseFeatures.FDTLP_ENUM_DEMOLICENSE) != 0);
                    }
                    catch (Exception Exc)
                    {
                        bRet = false;
                        if (_BaseDTM != null && _BaseDTM.Tracer != null)
                            _BaseDTM.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.CWDTM_LICENSE, Exc);
                    }
                }

                return bRet;
            }
        }

        /// <summary>
        /// SaveAllowed, PrintAllowed and OnlineAllowed each ask IsOperationLicensed about one
        /// operation, so all three are false without a provider.
        /// </summary>
        public bool SaveAllowed
        {
            get
            {
                return IsOperationLicensed(LicenseProviderInterop.enumOperations.FDTLP_ENUM_SAVE);
            }
        }

        public bool PrintAllowed
        {
            get
            {
                return IsOperationLicensed(LicenseProviderInterop.enumOperations.FDTLP_ENUM_PRINT);
            }
        }

        public bool OnlineAllowed
        {
            get
            {
                return IsOperationLicensed(LicenseProviderInterop.enumOperations.FDTLP_ENUM_ONLINE);
            }
        }

        public bool IsModuleLicensed(string strModuleProgId, string strModuleVersion)
        {
            // Asks about all module operations at once via FDT_ENUM_ALLMODULEOPERATION.
            return IsModuleLicensed(LicenseProviderInterop.enumModuleOperations.FDT_ENUM_ALLMODULEOPERATION, strModuleProgId, strModuleVersion);
        }

        public bool IsModuleLicensed(LicenseProviderInterop.enumModuleOperations enModuleOperation,
            string strModuleProgId, string strModuleVersion)
        {
            bool bRet = false;

            if (_LicenseProvider != null)
            {
                try
                {
                    // False when there is no provider or the provider throws.
                    bRet = _LicenseProvider.IsModuleLicensed(enModuleOperation, strModuleProgId, strModuleVersion);
                }
                catch (Exception Exc)
                {
                    if (_BaseDTM != null && _BaseDTM.Tracer != null)
                        _BaseDTM.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.CWDTM_LICENSE, Exc);
                }
            }

            return bRet;
        }

        /// <summary>
        /// Returns a string that contains the specified error message according to the errorcode <c> enErrorCode</c>
        /// </summary>
        /// <param name="enErrorCode">Error code of License Provider where the message shall be retrieved for.</param>
        /// <returns>Message representation to the specified License Provider ErrorCode.</returns>
        public virtual string GetMessageByErrorCode(LicenseProviderInterop.enumErrorCode enErrorCode)
        {
            // Codes without a case, including FDTLP_ENUM_NOERROR, return an empty string; the
            // method is virtual, so a derived class can supply other texts.
            string strReturn = "";

            switch (enErrorCode)
            {
                case LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_UNKNOWNERROR:
                    strReturn += _cstrErrorUnknownError;
                    break;
                case LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_CANNOTSTARTSERVER:
                    strReturn += _cstrErrorCannotStartServer;
                    break;
                case LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_CANNOTSENDDATATOSERVER:
                    strReturn += _cstrErrorCannotSendDataToServer;
                    break;
                case LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_WRONGDATARECEIVEDFROMSERVER:
                    strReturn += _cstrErrorWrongDataReceived;
                    break;
                case LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_ATTACHNOTACCEPTED:
                    strReturn += _cstrErrorAttachNotAccepted;
                    break;
                case LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_LASTERRORNOTAVAILABLE:
                    strReturn += _cstrErrorLastErrorNotAvailable;
                    break;
                case LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_DETACHNOTACCEPTED:
                    strReturn += _cstrErrorDetachNotAccepted;
                    break;
                case LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_OPERATIONSTATUSNOTAVAILABLE:
                    strReturn += _cstrErrorOperationStatusNotAvailable;
                    break;
                case LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_UNKNOWNLICENSINGSTATE:
                    strReturn += _cstrErrorUnknownLicensingState;
                    break;
                case LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_CLIENTWASNOTATTACHED:
                    strReturn += _cstrErrorClientWasNotAttached;
                    break;
                case LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_LICENSEENTRYNOTAVAILABLE:
                    strReturn += _cstrErrorLicenseEntryNotAvailable;
                    break;
                case LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_MODULESTATUSNOTAVAILABLE:
                    strReturn += _cstrErrorModuleStatusNotAvailable;
                    break;
            }

            return strReturn;
        }
        #endregion
        #region Event responders (private)
        /// <summary>
        /// Both responders run when the provider raises its event and pass it on unchanged to the
        /// owning DTM.
        /// </summary>
        private void OnLicenseServerLost()
        {
            _BaseDTM.Handle_OnLicenseServerLost();
        }

        private void OnLicenseStateChanged(bool bOldState, bool bNewState)
        {
            _BaseDTM.Handle_OnLicenseStateChanged(bOldState, bNewState);
        }
        #endregion
        #region Misc private methods

        private void ShowErrorMessage(string strErrorMsg, LicenseProviderInterop.enumErrorCode enProviderErrorCode,
            LicenseProviderInterop.enumErrorCode enServerErrorCode)
        {
            string strTotalMsg = strErrorMsg;

            // Only one detail line is added: the provider code takes precedence, and the server
            // code is used only when the provider reported no error.
            if (enProviderErrorCode != LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_NOERROR)
            {
                strTotalMsg += "\n\n";

                strTotalMsg += GetMessageByErrorCode(enProviderErrorCode);
            }
            else if (enServerErrorCode != LicenseProviderInterop.enumErrorCode.FDTLP_ENUM_NOERROR)
            {
                strTotalMsg += "\n\n";

                strTotalMsg += GetMessageByErrorCode(enServerErrorCode);

            }

            ShowErrorMessage(strTotalMsg);

        }

        private void ShowErrorMessage(string strErrorMsg)
        {
            // All error text leaves this class through the DTM's OnErrorMessage event.
            _BaseDTM.Events.OnErrorMessage(strErrorMsg);
        }

        /// <summary>
        /// Returns true if a given activity is licensed
        /// </summary>
        /// <param name="enOperation">one of enum "enumOperations"</param>
        /// <returns>true if the concerned activity is licensed</returns>	
        private bool IsOperationLicensed(LicenseProviderInterop.enumOperations enOperation)
        {
            bool bRet = false;

            if (_LicenseProvider != null)
            {
                try
                {
                    // Any exception is traced and reported as not licensed.
                    bRet = _LicenseProvider.IsOperationLicensed(enOperation);
                }
                catch (Exception Exc)
                {
                    if (_BaseDTM != null && _BaseDTM.Tracer != null)
                        _BaseDTM.Tracer.Exception(ZenbeFen.Tracer.TRACE_MODULE.CWDTM_LICENSE, Exc);
                }
            }
            return bRet;

        }
        #endregion
    }
}
