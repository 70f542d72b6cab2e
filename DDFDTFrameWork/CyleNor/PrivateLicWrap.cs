/*
 * Wraps a license-server wrapper object to track whether this client holds a valid license and to
 * ask which actions are allowed. AttachClient or AttachClientExt registers the client with the
 * server and caches the outcome in _enLicState, which IsLicensed reads back, while DetachClient
 * undoes the registration. The permission properties query the server on each read through
 * GetClass, which creates the server object lazily on its first call only. Dispose and the
 * finalizer both go through Release, which resets the cached state and drops the server reference,
 * and an interlocked flag makes Dispose act once.
 */
using System;

namespace CyleNor
{
    public class License : ILicense
    {

        /// <summary>
        /// Cached license outcome: NOTSET until an attach completes and again after a detach or
        /// release, VALID after a successful attach, INVALID after a failed one.
        /// </summary>
        public enum enumLicenseStatus
        {
            ID_LIC_NOTSET  = 0, // init value
            ID_LIC_INVALID = -1,
            ID_LIC_VALID   = 1
        }

        /// <summary>
        /// Function names handed to IsActionAllowed by the permission properties below; Save,
        /// Print, TestDTM and ENVIRONMENT are the ones queried.
        /// </summary>
        private const string _cstrDefaultFunction = "Default";
        private const string _cstrEnvironmentFunction = "ENVIRONMENT";
        private const string _cstrTestDTMFunction = "TestDTM";
        private const string _cstrOnlineFunction = "Online";
        private const string _cstrSaveFunction = "Save";
        private const string _cstrPrintFunction = "Print";


        private string m_Name;
        enumLicenseStatus _enLicState;

        /// <summary>
        /// Set by the first GetClass call; from then on GetClass never creates a new server object,
        /// so once the reference is lost it stays null.
        /// </summary>
        private bool m_SecondCall = false;

        private CWLicenseServerWrapperLib.clsWrapper _AktLicServer = null;

        /// <summary>
        /// Dispose guard: 0 until Dispose first runs, then 1, swapped atomically so repeated or
        /// concurrent calls release only once.
        /// </summary>
        private int _iExecutedDispose = 0;

        public License()
        {
            _enLicState = enumLicenseStatus.ID_LIC_NOTSET;
        }

        ~License()
        {
            Release(false);
        }

        /// <summary>
        /// Resets the cached state to NOTSET and drops the server reference; returns true unless an
        /// exception is thrown, in which case Dispose leaves the finalizer registered.
        /// </summary>
        private bool Release(bool bCalledFromDispose)
        {
            bool bRes = false;

            try
            {
                _enLicState = enumLicenseStatus.ID_LIC_NOTSET;
                _AktLicServer = null;
                bRes = true;
            }
            catch
            {
                bRes = false;
            }

            return bRes;
        }

        public void Dispose()
        {
            // Only the caller that moves the flag from 0 to 1 proceeds, and finalization is
            // suppressed only when Release reports success.
            if (System.Threading.Interlocked.CompareExchange(ref _iExecutedDispose, 1, 0) == 0)
            {
                if (Release(true))
                {
                    System.GC.SuppressFinalize(this);
                }
            }
        }

        public void DetachClient()
        {
            // Nothing was attached, so there is nothing to detach on the server.
            if (_enLicState == enumLicenseStatus.ID_LIC_NOTSET)
            {
                return;
            }

            // The state is cleared before the wrapper lookup, so it ends up NOTSET even when no
            // server object is available.
            _enLicState = enumLicenseStatus.ID_LIC_NOTSET;

            CWLicenseServerWrapperLib.clsWrapper aWrapper = GetClass(false);

            if (aWrapper == null)
            {
                return;
            }
            
            aWrapper.DetachClient();
        }

        public enumLicenseStatus AttachClient(string devdesc, string counterstr, string name)
        {
            // An already valid license is returned as is, without contacting the server again.
            enumLicenseStatus bRet = _enLicState;

            if (bRet != enumLicenseStatus.ID_LIC_VALID)
            {
                bRet = enumLicenseStatus.ID_LIC_INVALID;
                // With no server object the call returns INVALID but leaves _enLicState unchanged.
                CWLicenseServerWrapperLib.clsWrapper aWrapper = GetClass(false);
                if (aWrapper != null)
                {
                    // The current thread id serves as the client id; the warning text starts as
                    // counterstr and bWarning as true, all passed by reference as the wrapper call
                    // requires.
                    int iClientDTMId = System.AppDomain.GetCurrentThreadId();
                    object strTypeInformationMask = "";
                    object bWarning = true;
                    object strWarningMessage = counterstr;
                    if (aWrapper.AttachClient(ref iClientDTMId,
                                              ref devdesc,
                                              ref strTypeInformationMask,
                                              ref strWarningMessage,
                                              ref bWarning) == true)
                    {
                        bRet = enumLicenseStatus.ID_LIC_VALID;
                    }
                    
                    // A rejected attach is undone at once, so the server keeps no registration for
                    // this client.
                    if (bRet == enumLicenseStatus.ID_LIC_INVALID)
                    {
                        aWrapper.DetachClient();
                    }
                    m_Name = name;
                    _enLicState = bRet;
                }
            }
            
            return bRet;
        }

        public enumLicenseStatus AttachClientExt(CWBaseDTM BaseDTM, string devdesc, string counterstr, string name)
        {
            enumLicenseStatus bRet = _enLicState;

            if (bRet != enumLicenseStatus.ID_LIC_VALID)
            {
                bRet = enumLicenseStatus.ID_LIC_INVALID;

                CWLicenseServerWrapperLib.clsWrapper aWrapper = GetClass(false);
                    
                // Besides a server object, this variant needs a base DTM with a container, which
                // is passed to the server as an object reference.
                if (aWrapper != null && BaseDTM != null && BaseDTM.FdtContainer != null)
                {
                    int iClientDTMId = System.AppDomain.GetCurrentThreadId();
                    object strTypeInformationMask = string.Empty;
                    object bWarning = true;

                    object strWarningMessage = counterstr;
                    object pFdtContainer = BaseDTM.FdtContainer;

                    // If the server call throws, bRet is still INVALID, so the state stored after
                    // the catch is INVALID.
                    try
                    {
                        if (aWrapper.AttachClientExt(ref pFdtContainer,
                                                     ref iClientDTMId,
                                                     ref devdesc,
                                                     ref strTypeInformationMask,
                                                     ref strWarningMessage,
                                                     ref bWarning) == true)
                        {
                            bRet = enumLicenseStatus.ID_LIC_VALID;
                        }

                        if (bRet == enumLicenseStatus.ID_LIC_INVALID)
                        {
                            aWrapper.DetachClient();
                        }
                    }
                    catch
                    {
                        _enLicState = enumLicenseStatus.ID_LIC_INVALID;
                    }
                    
                    m_Name = name;
                    _enLicState = bRet;
                }
            }

            return bRet;
        }

        public bool SaveAllowed
        {
            get
            {
                bool bRet = false;

                // Returns false when no server object is available; otherwise the server decides,
                // given an empty mask and the Save function name.
                CWLicenseServerWrapperLib.clsWrapper aWrapper = GetClass(false);

                if (aWrapper != null)
                {
                    string strMask = "";
                    string strFunction = _cstrSaveFunction;
                    bRet = aWrapper.IsActionAllowed(ref strMask, ref strFunction);
                }

                return bRet;
            }
        }

        public bool PrintAllowed
        {
            get
            {
                bool bRet = false;

                // Same pattern as SaveAllowed, with the Print function name.
                CWLicenseServerWrapperLib.clsWrapper aWrapper = GetClass(false);

                if (aWrapper != null)
                {
                    string strMask = "";
                    string strFunction = _cstrPrintFunction;
                    bRet = aWrapper.IsActionAllowed(ref strMask, ref strFunction);
                }

                return bRet;
            }
        }

        public bool OnlineAllowed
        {
            get
            {
                // Always true; the server is not consulted.
                bool bRet = true;

                return bRet;
            }
        }


        public bool IsLicensed
        {
            get
            {
                // Reflects only the state cached by the last attach, detach or release, not a
                // fresh server query.
                return (_enLicState == enumLicenseStatus.ID_LIC_VALID);
            }
        }

        public bool DefaultLicense
        {
            get
            {
                bool bRet = false;

                CWLicenseServerWrapperLib.clsWrapper aWrapper = GetClass(false);

                if (aWrapper != null)
                {
                    string strExecutableName = GetExecutableName();
                    string strMask = "";
                    string strFunction = _cstrEnvironmentFunction;
                    bRet = aWrapper.IsActionAllowed(ref strMask, ref strFunction);
                }

                // Inverted result: true when the server denies the ENVIRONMENT function, and also
                // true when no server object exists, since bRet then stays false.
                return ! bRet;
            }
        }

        public bool TestLicense
        {
            get
            {
                bool bRet = false;

                CWLicenseServerWrapperLib.clsWrapper aWrapper = GetClass(false);

                if (aWrapper != null)
                {
                    string strMask = "";
                    // Same pattern as SaveAllowed, with the TestDTM function name.
                    string strFunction = _cstrTestDTMFunction;
                    bRet = aWrapper.IsActionAllowed(ref strMask, ref strFunction);
                }

                return bRet;
            }
        }

        public bool DemoLicense
        {
            get
            {
                // Always false; the server is not consulted.
                bool bRet = false;

                return bRet;
            }
        }

        public bool OnlineLicense
        {
            get
            {
                // Always false; the server is not consulted.
                bool bRet = false;

                return bRet;
            }
        }
        public bool IsModuleLicensed(string strModuleProgId, string strModuleVersion)
        {
            bool bIsLicensed = false;

            // Every module is reported licensed, whatever id or version is given.
            bIsLicensed = true;
            return bIsLicensed;
        }

        /// <summary>
        /// Returns whether a module may be used.
        /// </summary>
        /// <param name="enModuleOperation">Operation that requires module</param>
        /// <param name="strModuleProgId">The ProgId of the module</param>
        /// <param name="strModuleVersion">The version of the module that we're looking for.</param>
        /// <returns>A boolean indicating whether the module is allowed to be used or not.</returns>
        public bool IsModuleLicensed(LicenseProviderInterop.enumModuleOperations enModuleOperation, string strModuleProgId, string strModuleVersion)
        {
            // The operation argument is not used; the answer comes from the two-argument overload,
            // so it is always true.
            bool bIsLicensed = IsModuleLicensed(strModuleProgId, strModuleVersion);
            return bIsLicensed;
        }

        /// <summary>
        /// Returns the cached server object after checking it by reading its Version; if that read
        /// throws, the reference is dropped and null is returned. A new server object is created
        /// only when none exists and this is the first call.
        /// </summary>
        private CWLicenseServerWrapperLib.clsWrapper GetClass(bool verbose )
        {
            if(_AktLicServer != null)
            {
                try
                {
                    string strVersion = _AktLicServer.Version;
                }
                catch
                {
                    _AktLicServer = null;
                }
            }
            else
            {
                if( m_SecondCall == false )
                {
                    _AktLicServer = new CWLicenseServerWrapperLib.clsWrapperClass();
                }
            }

            m_SecondCall = true;

            return _AktLicServer;
        }


        private string GetExecutableName()
        {
            // Full path of the running executable as reported by Windows Forms.
            string strPath = System.Windows.Forms.Application.ExecutablePath;

           return strPath;
        }

    }
}
