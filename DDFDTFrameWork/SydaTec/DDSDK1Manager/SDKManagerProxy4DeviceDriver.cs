/*
 * Stands in for the SDK's ISDKManager inside a device driver, forwarding calls to a wrapped
 * manager given at construction and cleared by Release. After Release, the ISDKManager members
 * that check for a null manager fall back to defaults or report an error on the caller's async
 * status instead of forwarding. CreateCommunicationObject does not forward: it builds a new
 * SDKCommServer4DeviceDriver from the DTM module, device driver and transaction manager held here.
 * The user-interaction, online-request and audit-trail members forward by casting the wrapped
 * manager to the matching interface.
 */
using ZenbeFen.Communication;

using DeviceDriverAccess;

using CyleNor;
using SDKTYPELIBLib;

namespace SydaTec.DDSDK1Manager
{
    /// <summary>
    /// This is a wrapper class for the ISDKManager of the SDK. 
    /// </summary>
    public class SDKManagerProxy4DeviceDriver : ISDKManager, ISDKUserInteraction, ISDKOnlineRequest, ISDKAuditTrail
    {
        /// <summary>
        /// Wrapped SDK manager; the ISDKManager members test it for null so that a proxy whose
        /// Release has already run degrades instead of forwarding.
        /// </summary>
        private ISDKManager _SDKManager = null;
        /// <summary>
        /// Together with the device driver and transaction manager below, used only to construct
        /// communication objects in CreateCommunicationObject.
        /// </summary>
        private CWBaseDTM _DTMModule = null;
        private IDeviceDriver _DDCDeviceDriver = null;
        private ITransactionManager _TransactionManager = null;


        /// <summary>
        /// Internal, so only code in this assembly can create the proxy; none of the arguments is
        /// checked, so a null manager makes every guarded member take its fallback path from the
        /// start.
        /// </summary>
        internal SDKManagerProxy4DeviceDriver(CWBaseDTM DTMModule, ISDKManager pManager, IDeviceDriver pDeviceDriver, ITransactionManager pTransactionManager)
        {
            _SDKManager = pManager;
            _DTMModule  = DTMModule;
            _DDCDeviceDriver    = pDeviceDriver;

            _TransactionManager = pTransactionManager;
        }

        /// <summary>
        /// Drops all four references; afterwards the guarded members return null, OkToDisconnect,
        /// or an error status, and CreateCommunicationObject builds a server from null references.
        /// </summary>
        internal void Release()
        {
            _SDKManager = null;
            _DTMModule  = null;
            _DDCDeviceDriver = null;

            _TransactionManager = null;
        }


        #region --- ISDKManager Implementation ----

        /// <summary>
        /// Returns null rather than throwing when the wrapped manager has been released.
        /// </summary>
        public ISDKDDProcessing DDProcessing
        {
            get
            {
                ISDKDDProcessing returnObj = null;
                if (_SDKManager != null) returnObj = this._SDKManager.DDProcessing;
                return returnObj;
            }
        }

        public ISDKDDInformation DDInformation
        {
            get 
            {
                ISDKDDInformation returnObj = null;
                if (_SDKManager != null) returnObj = this._SDKManager.DDInformation;
                return returnObj;
            }
        }

        /// <summary>
        /// Forwards without the null check used by its neighbours, so it relies on Release not
        /// having run yet.
        /// </summary>
        public ISDKDDObjectID GetObjectID(enumSDKAccessType enAccessType, string bstrVarName)
        {
            return this._SDKManager.GetObjectID(enAccessType, bstrVarName);
        }

        public ISDKObjectObserver GetObjectObserver(ISDKDDObjectID pDDObject)
        {
            return this._SDKManager.GetObjectObserver(pDDObject);
        }

        public void RequestModule(string moduleID, ISDKAsyncStatus pSDKAsyncObject)
        {
            if (_SDKManager != null)
            {
                this._SDKManager.RequestModule(moduleID, pSDKAsyncObject);
            }
            else
            {
                // With no manager, the failure is reported through the caller's async object, so a
                // caller waiting on that status sees enumSDKASError plus an explanatory text; a
                // null async object leaves the call with no visible effect.
                if (pSDKAsyncObject != null) 
                {
                    pSDKAsyncObject.ErrorInformation = "SDKmanager proxy for DeviceDriver is not correctly initialized";
                    pSDKAsyncObject.Status = enumSDKAsyncStatus.enumSDKASError;
                }
            }
        }

        public enumSDKQueryDisconnectResult DestroyModule(string moduleID)
        {
            // Without a wrapped manager, the proxy reports that disconnecting is fine, because no
            // module request can have reached the SDK through it.
            enumSDKQueryDisconnectResult result = enumSDKQueryDisconnectResult.enumSDKQDROkToDisconnect;
            if (_SDKManager != null)
            {
                result = this._SDKManager.DestroyModule(moduleID);
            }
            return result;
        }

        public ISDKCommServer CreateCommunicationObject()
        {
            // Each call creates a fresh server object; nothing is cached or shared between calls.
            return new SDKCommServer4DeviceDriver(this._DTMModule, _DDCDeviceDriver, _TransactionManager);
        }
        
        /// <summary>
        /// Both path getters return null once released, so callers must tolerate a null path.
        /// </summary>
        public string GetInstanceRelatedPath()
        {
            string path = null;
            if (_SDKManager != null) path = _SDKManager.GetInstanceRelatedPath();
            return path;
        }

        public string GetProjectRelatedPath()
        {
            string path = null;
            if (_SDKManager != null) path = _SDKManager.GetProjectRelatedPath();
            return path;
        }

        public void LockGUI()
        {
            if (_SDKManager != null) _SDKManager.LockGUI();
        }

        public void UnlockGUI()
        {
            if (_SDKManager != null) _SDKManager.UnlockGUI();
        }

        public void FdtPrint(string xmlDocument, ISDKAsyncStatus pAsyncStatus)
        {
            if (_SDKManager != null)
            {
                this._SDKManager.FdtPrint(xmlDocument, pAsyncStatus);
            }
            else
            {
                // Same fallback as RequestModule: the error goes onto the async status rather than
                // being thrown.
                if (pAsyncStatus != null) 
                {
                    pAsyncStatus.ErrorInformation = "SDKmanager proxy for DeviceDriver is not correctly initialized";
                    pAsyncStatus.Status = enumSDKAsyncStatus.enumSDKASError;
                }
            }
        }


        public void Print(object PrintData, int lType, ISDKAsyncStatus pAsyncStatus)
        {
            if (_SDKManager != null)
            {
                this._SDKManager.Print(PrintData, lType, pAsyncStatus);
            }
            else
            {
                if (pAsyncStatus != null) 
                {
                    pAsyncStatus.ErrorInformation = "SDKmanager proxy for DeviceDriver is not correctly initialized";
                    pAsyncStatus.Status = enumSDKAsyncStatus.enumSDKASError;
                }
            }
        }
        #endregion  // --- ISDKManager Implementation ----



        #region --- ISDKUserInteraction Implementation ----
        /// <summary>
        /// User-interaction calls reach the wrapped manager through an 'as' cast and have no null
        /// check, unlike the ISDKManager members above.
        /// </summary>
        public enumSDKMessageBoxButton MessageBox(string moduleID, string bstrText, enumSDKMessageBoxTypes enType, enumSDKMessageBoxButtonGroup enButtons, enumSDKMessageBoxButton enDefault)
        {
            return ((_SDKManager as ISDKUserInteraction).MessageBox(moduleID, bstrText, enType, enButtons, enDefault));
        }

        public void ProgressBar(string moduleID, string bstrTitle, short sValue, bool bShow)
        {
            (_SDKManager as ISDKUserInteraction).ProgressBar(moduleID, bstrTitle, sValue, bShow);
        }

        public void ErrorMessage(string moduleID, string bstrErrorText)
        {
            (_SDKManager as ISDKUserInteraction).ErrorMessage(moduleID, bstrErrorText);
        }

        public bool PrivateDialogEnabled()
        {
            return ((_SDKManager as ISDKUserInteraction).PrivateDialogEnabled());
        }
        
        public enumSDKMessageBoxButton InputBox(string moduleID, string bstrText, enumSDKMessageBoxTypes enType, enumSDKMessageBoxButtonGroup enButtons, enumSDKMessageBoxButton enDefault, object varDefault, out object varResult)
        {
            return ((_SDKManager as ISDKUserInteraction).InputBox(moduleID, bstrText, enType, enButtons, enDefault, varDefault, out varResult));
        }
 
        #endregion  // --- ISDKUserInteraction Implementation ----



        #region --- ISDKOnlineRequest Implementation ----
        
        public void RequestOnlineConnection(string bstrModuleId, bool bRequestsOnlineConnection, ISDKAsyncStatus pAsyncStatus)
        {
            (_SDKManager as ISDKOnlineRequest).RequestOnlineConnection(bstrModuleId, bRequestsOnlineConnection, pAsyncStatus);
        }

        #endregion  // --- ISDKOnlineRequest Implementation ----



        #region --- ISDKAuditTrail Implementation ----
        
        /// <summary>
        /// Explicit implementation, reachable only through an ISDKAuditTrail reference; when the
        /// wrapped manager does not implement the interface, or has been released, the event is
        /// dropped silently.
        /// </summary>
        void ISDKAuditTrail.AuditTrailVariableEvent(ISDKModule pModule, string strVarKey, string strMenuKey, string strDisplay, string strFromValue, string strToValue)
        {
            if (_SDKManager is ISDKAuditTrail)
            {
                ISDKAuditTrail auditTrail = (ISDKAuditTrail)_SDKManager;
                auditTrail.AuditTrailVariableEvent(pModule, strVarKey, strMenuKey, strDisplay, strFromValue, strToValue);
            }
        }

        void ISDKAuditTrail.AuditTrailFunctionEvent(ISDKModule pModule, string strFuncKey, string strMenuKey, string strDisplay)
        {
            if (_SDKManager is ISDKAuditTrail)
            {
                ISDKAuditTrail auditTrail = (ISDKAuditTrail)_SDKManager;
                auditTrail.AuditTrailFunctionEvent(pModule, strFuncKey, strMenuKey, strDisplay);
            }
        }

        #endregion  // --- ISDKAuditTrail Implementation ----
    }
}
