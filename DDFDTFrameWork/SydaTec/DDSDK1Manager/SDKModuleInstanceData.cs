namespace SydaTec.DDSDK1Manager
{
	using ZenbeFen.JobManager;

	/// <summary>
	/// This object is used to store the information of the instantiated modules.
	/// </summary>
	public class SDKModuleInstanceData
	{

		/// <summary>
		/// Holds the invoke id of the module instance.
		/// </summary>
		private string _strInvokeId; 

		/// <summary>
		/// Holds the "InstanceModuleId" for this instance.
		/// </summary>
		private string _strInstanceModuleId; 

		/// <summary>
		/// Holds the SDK module instance.
		/// </summary>
		private SDKTYPELIBLib.ISDKModule _SDKModule; 

		/// <summary>
		/// Holds the SDK module data.
		/// </summary>
		private SDKModuleData _SDKModuleData; 

		/// <summary>
		/// The connection status which was last propagated to the module instance.
		/// 
		/// Default-Value: enumSDKConnectionState_Connected
		/// </summary>
		private SDKTYPELIBLib.enumSDKConnectionState _enLastPropagatedState = SDKTYPELIBLib.enumSDKConnectionState.enumSDKConnectionState_Connected;

		/// <summary>
		/// The bus ID of the last propagated connection status. 
		/// 
		/// Default value: null
		/// </summary>
		private string _strLastPropagatedBusId = null;

		/// <summary>
		/// Holds whether the SDKModule is initialized.
		/// </summary>
		private bool _bIsInitialized = false;

		/// <summary>
		/// Holds whether the module has requested an online connection.
		/// </summary>
		private bool _bRequestsOnlineConnection = false;

		/// <summary>
		/// Holds whether the GUI is locked by this module instance.
		/// </summary>
		private bool _bIsLocked = false;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="strInstanceModuleId">The instance id of the module.</param>
		/// <param name="invokeId">The invoke id of the module instance.</param>
		/// <param name="pSDKModule">The SDK module instance.</param>
		/// <param name="pModuleData">Holds the SDK module data.</param>
		public SDKModuleInstanceData(string strInstanceModuleId, string invokeId, SDKTYPELIBLib.ISDKModule pSDKModule, SDKModuleData pModuleData)
		{
      // Arguments are stored without checks. LockGUI, UnlockGUI and UpdateConnectionStatus call
      // the module directly, so it must not be null.
      _strInstanceModuleId = strInstanceModuleId;
			_strInvokeId   = invokeId;
			_SDKModule     = pSDKModule;
			_SDKModuleData = pModuleData;
		}

		/// <summary>
		/// This method is called to propagate connection status changes
		/// to the module instance. 
		/// </summary>
		/// <param name="strBusID">End-point bus ID. </param>
		/// <param name="newState">Connection status.</param>
		public void UpdateConnectionStatus(string strBusID, SDKTYPELIBLib.enumSDKConnectionState newState)
		{
			bool bPropagateMessage = false;

			// A null bus id always propagates, because the recorded id then stays null and the
			// first test passes again on every call.
			if (_strLastPropagatedBusId == null ||   
          strBusID != _strLastPropagatedBusId)
			{
        // A new connection has been built: propagate even if the last recorded state is "connected".
        bPropagateMessage = true;
      }
      else if (newState != _enLastPropagatedState)
      {
        // On the same bus only three changes are passed on: any move away from Uninitialized,
        // Connected to Uninitialized, and Disconnected to Connected. Every other change, such as
        // Connected to Disconnected, is dropped and leaves the recorded state as it was. For
        // example, on one bus the sequence Connected, Disconnected, Connected sends only the
        // first, because the dropped Disconnected never moves the baseline and the last Connected
        // equals it.
        if ( _enLastPropagatedState == SDKTYPELIBLib.enumSDKConnectionState.enumSDKConnectionState_Uninitialized ||

             (_enLastPropagatedState == SDKTYPELIBLib.enumSDKConnectionState.enumSDKConnectionState_Connected && 
             newState                == SDKTYPELIBLib.enumSDKConnectionState.enumSDKConnectionState_Uninitialized) ||

             (_enLastPropagatedState == SDKTYPELIBLib.enumSDKConnectionState.enumSDKConnectionState_Disconnected && 
             newState                == SDKTYPELIBLib.enumSDKConnectionState.enumSDKConnectionState_Connected)
           )
        {
	        bPropagateMessage = true;
        }
      }

			if (bPropagateMessage)
			{
        // The bus and state are recorded before the module is called. If OnConnectionStatusChange
        // throws, the new values are already stored, so repeating the same call is treated as no
        // change and is not sent again.
        _strLastPropagatedBusId = strBusID; 
        _enLastPropagatedState  = newState;

        _SDKModule.OnConnectionStatusChange(strBusID, newState);
			}
			
		}

		/// <summary>
		/// Property: Holds id of the module instance.
		/// </summary>
		public string InvokeId	
		{
			get { return _strInvokeId; }
		}

		/// <summary>
		/// Property: Holds id of the instanciated module. 
		/// </summary>
		public string InstanceModuleId
		{
			get { return _strInstanceModuleId; }
		}

		/// <summary>
		/// Property: Holds the module instance. 
		/// </summary>
		public SDKTYPELIBLib.ISDKModule Module
		{
			get { return _SDKModule; }
		}

		/// <summary>
		/// Property: Holds the modules SDK data.
		/// </summary>
		public SDKModuleData ModuleData
		{
			get { return _SDKModuleData; }
		}

		/// <summary>
		/// Property: Holds whether the module instance is initialized.
		/// </summary>
		internal bool IsInitialized
		{
			get { return _bIsInitialized; }
      set { _bIsInitialized = value; }
		}

		/// <summary>
		/// Property: Holds/Sets whether the module instance has requested an online connection.
		/// </summary>
		public bool RequestsOnlineConnection
		{
			get { return _bRequestsOnlineConnection; }
			set { _bRequestsOnlineConnection = value; }
		}


		/// <summary>
		/// Property: Holds/Sets whether the module instance has the control lock on the GUI.
		/// </summary>
		internal bool IsLocked
		{
			get { return _bIsLocked; }
      // Setting this directly changes only the flag and does not call the module, so a later
      // LockGUI or UnlockGUI may skip the module call.
      set { _bIsLocked = value; }
		}



    /// <summary>
    /// This method is called to lock the GUI for the specific module.
    /// </summary>
    internal void LockGUI()
    {
      // The flag guard means repeated calls reach the module only once. The flag is set before the
      // call, so if the module throws, the instance still counts as locked.
      if (!_bIsLocked)
      {
        _bIsLocked = true;
        _SDKModule.LockGUI();
      }
    }

    /// <summary>
    /// This method is called to unlock the GUI for the specific module.
    /// </summary>
    internal void UnlockGUI()
    {
      // This mirrors LockGUI: the module is called only on a real change. The flag is cleared
      // first, so if the module throws, the instance counts as unlocked.
      if (_bIsLocked)
      {
        _bIsLocked = false;
        _SDKModule.UnlockGUI();
      }
    }

	

	}
	
}
