using Jigfdt.Fdt100;

using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication;

namespace CyleNor
{
	/// <summary>
	/// Summary description for CWBaseCommunicationComm.
	/// </summary>
	public abstract class CWBaseCommunicationComm : CWBaseComm
	{
		/// <summary>
		/// Constructor with Async Mode flag,
		/// default value in here ensures that the synch mode is used
		/// </summary>
        /// <param name="bAsyncMode">async flag, not used anymore</param>
		public CWBaseCommunicationComm(bool bAsyncMode)
		{
			// empty
		}

        #region Initialization
        /// <summary>
        /// For this type of comm interface, we don't save the FDT interface,
        /// but we use it to directly perform communication.
        /// </summary>
        /// <param name="fdtCommunication">FDT interface</param>
        internal override sealed void SetCommunication(IFdtCommunication fdtCommunication)
        {
            // empty
        }
        #endregion

        #region Change state of the device on FDT 
        /// <summary>
        /// Allows only the listed transitions from DTMModule.CurrentState and calls SetState only
        /// for those. Any other pair, including an unlisted current state, returns false without
        /// touching the state.
        /// </summary>
        protected bool FDTStateChangeRequest(FDT_STATE eNewRequestedState)
        {
            bool retVal = false;

            // Valid state-transitions when DTM was responsible for new communication-reference established
            switch (DTMModule.CurrentState)	
            {
                case FDT_STATE.FDT_STATE_Connected:			
                    retVal = (eNewRequestedState == FDT_STATE.FDT_STATE_OnlineConnecting);
                    break;
                case FDT_STATE.FDT_STATE_OnlineConnecting:	
                    // With online validation configured, connecting must pass through OnlineValid
                    // before Online. Either way it may fall back to Connected.
                    if (this.DTMModule.Configuration.OnlineValidationState)
                    {
                        retVal = (eNewRequestedState == FDT_STATE.FDT_STATE_OnlineValid) ||
                            (eNewRequestedState == FDT_STATE.FDT_STATE_Connected);
                    }
                    else
                    {
                        retVal = (eNewRequestedState == FDT_STATE.FDT_STATE_Online) ||
                            (eNewRequestedState == FDT_STATE.FDT_STATE_Connected);
                    }
                    break;
                case FDT_STATE.FDT_STATE_OnlineValid:		
                    retVal = (eNewRequestedState == FDT_STATE.FDT_STATE_Online) ||
                        (eNewRequestedState == FDT_STATE.FDT_STATE_OnlineDisconnecting);
                    break;
                case FDT_STATE.FDT_STATE_Online:	
                    retVal = (eNewRequestedState == FDT_STATE.FDT_STATE_OnlineDisconnecting);
                    break;
                // Disconnecting may still return to Online as well as finish at Connected.
                case FDT_STATE.FDT_STATE_OnlineDisconnecting:
                    retVal = (eNewRequestedState == FDT_STATE.FDT_STATE_Connected)||
                        (eNewRequestedState == FDT_STATE.FDT_STATE_Online);
                    break;
            }
            // The result of SetState is passed on, so a permitted transition can still yield
            // false.
            if (retVal)
            {
                retVal = DTMModule.SetState(eNewRequestedState);
            }
            return retVal;
        }

        #endregion

        #region Transaction
        /// <summary>
        /// The receive functions are not used anymore
        /// </summary>
        /// <param name="TransInfo"></param>
        /// <returns></returns>
        public sealed override bool ConnectRequest(BaseCommConnectInfo TransInfo)
        {
            return false;   //Not used anymore
        }

        public sealed override bool DisconnectRequest(BaseDisconnectInfo TransInfo)
        {
            return false;   //Not used anymore
        }

        public override ITransactionManager TransactionManager
        {
            get
            {
                // Always null here, so callers must cope with no transaction manager.
                return null;
            }
        }
        #endregion 
	}
}
