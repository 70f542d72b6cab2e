using System;
using System.Collections;
using System.Xml;

using Jigfdt.Fdt100;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication;
using ZenbeFen.JobManager;
using ZenbeFen.JobManager.FDTJob;
using ZenbeFen.Tracer;



namespace CyleNor
{
	// This is the BASE class, you can inherit from to build your own DTM :)
	/// <summary>
	/// 	Base Class for Device Drivers.
	/// 	This class is the core of Fdt 1.0 BaseDD Library.
	/// 	#Develop Device Drivers as specialization of this class.
	/// 	#Please see the Fdt 1.0 BaseDD Library sample DTM for an example.
	/// 	<seealso cref="Fdt100BaseDD.CWBaseDTM">CWBaseDTM</seealso>
	/// 	<seealso cref="Fdt100BaseDD.CWBaseChannel">CWBaseChannel</seealso>
	/// 	<seealso cref="Fdt100BaseDD.CWBaseComm">CWBaseComm</seealso>
	/// 	<seealso cref="Fdt100BaseDD.CWBaseBO">CWBaseBO</seealso>
	/// </summary>
	public abstract class CWChannel : CWBaseChannel, IFdtChannelSubTopology, IFdtChannelActiveXInformation, IFdtFunctionBlockData, IFdtCommunication, ZenbeFen.Communication.ITransactionCallback
	{		

    /// <summary>
    /// In case the function is called without arguments an exception will be thrown.
    /// </summary>
    /// <exception cref=""></exception>
    [Obsolete ("Constructor without arguments is not allowed.",true)]
    public CWChannel()
    {
      
    }


    #region CustomBO

    CWCustomBusinessObject _CustomBO = null;
    
    /// <summary>
    /// Read Accesor for BusinessObject ad CustomBO Instance.
    /// This property contains the CustomBO Instance provided by the
    /// the BaseDD Library.
    /// If set by the specilized DTM it can be set to NULL.
    /// </summary>
    public CWCustomBusinessObject CustomBO
    {
      // A failed cast is swallowed and null is returned. The cast is retried on every read until
      // it succeeds, after which the instance is cached.
      get
      {
        if (_CustomBO == null)
        {
          try
          {
            _CustomBO = (CWCustomBusinessObject) base.BOModule;
          }
          catch{}
        }
        return (_CustomBO);
      }
    }
    #endregion

    /// <summary>
    /// Opening FDT element only. Callers must append the body and the closing "&lt;/FDT&gt;".
    /// </summary>
    protected const string _strXMLDTMProtocolsSchema = "<FDT xmlns=\"x-schema:DTMProtocolsSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">";

    /// <summary>
    /// Invoke id that lets ScanRequest(string) run while the DTM is only INITIALIZED.
    /// </summary>
    private const string c_HARTScanInvokeId = "C382775E-FA1C-4f40-95B1-980491531FFF";

    private const string _strTag = "TAG";

		#region Constructors

#region CWChannel(ChannelName,DTMModule,CommModule,BOModule)
    /// <summary>
    /// 	Constructor for CWChannel.
    /// </summary>
    /// <param name="ChannelName">Name of the Channel Object of the Device Driver</param>
    /// <param name="DTMModule">Reference to CWBaseDTM object used by the specialized DTM.
    /// In case this paramater is null, an exception will be thrown.</param>
    /// <param name="CommModule">Reference to CWBaseComm object used by the specialized DTM.
    /// In case this paramater is null, an exception will be thrown.</param>
    /// <param name="BOModule">Reference to CWBaseBO object used by the specialized DTM.
    /// In case this paramater is null, an exception will be thrown.</param>
    /// <param name="bAsyncMode">Asynchrone Mode 
    /// <paramref name="true">Asynchrone Support indicated to the host.</paramref> 
    /// <paramref name="false">No Asynchrone Support</paramref></param>
    /// <param name="SupportedProtocols">A list of tags of supported bus protocols (e.g. FF, HART, PROFIBUS)</param>
    /// <exception cref=""></exception>
		public CWChannel (string ChannelName , CWBaseDTM DTMModule , CWBaseComm CommModule , CWBaseBusinessObject BOModule, bool bAsyncMode, params string[] SupportedProtocols ) 
			: base( ChannelName , DTMModule , CommModule , BOModule) 
		{
      // The lock object is created first, because both scan paths lock on it and would throw on
      // null.
      m_IFdtChannelScanInvokeIdLock = new object();
      m_bAsyncMode = bAsyncMode;
			_ChildDTMs = new Hashtable();
			_PendingConnectRequests = new System.Collections.Hashtable();

			// The job delegate exists only in async mode. Every async path hands it to the job
			// manager, so m_bAsyncMode must not change after construction.
			if (m_bAsyncMode)
			{
				_CommJobExecuter = new delAsyncJobExecute(ExecuteCall);
			}

			// With no protocols given, this is an empty array: SupportsProtocol is always false
			// and ValidateAddChild refuses every child.
			_SupportedProtocols = SupportedProtocols;
		}
#endregion


		#endregion

		#region General CWChannel Functions


		protected override void Dispose(bool Disposing)
		{
			// The Disposed guard makes repeated calls harmless. Base cleanup runs last so that
			// this class's fields are released while the base parts still exist.
			if (!Disposed)
			{
				if (Disposing)
				{
					//
					//	Is automatically invoked by the Dispose method
					//

					if (m_bAsyncMode)
					{
						_CommJobExecuter = null;
					}

					// delete list of pending connect requeste
					PendingConnectRequests.Clear();
				}

				//
				//	Is automatically invoked by the Destructor and the Dispose method
				//

				_PendingConnectRequests = null;
				// Setting null skips Initialize, so the converter is dropped without being set up
				// again.
				SetXMLConverter = null;

				base.Dispose (Disposing);
			}
		}

    /// <summary>
    /// [REMOVED UNSUPPORTED FUNCTION]
    /// Use OnDispose instead, see: Dispose(bool)
    /// </summary>
    [Obsolete ("That function is not supported any longer. Override Dispose function instead.",true)]
    protected virtual void OnRelease()
    {
    }


		#endregion		


		#region IFdtChannelSubTopology Functions

    
      #region Properties

        protected string ActiveScan 
        { 
        get
        { 
          return m_strScanActive;
        }
        }                    
      #endregion

      #region local functions to be overriden

		#region HandleIFdtChannelSubTopology_ScanRequest

		/// <summary>
    /// Overrideable function: The framework will call this function
    /// when FDT SubTopology ScanRequest is called.
    /// By derving a call specialized version of CWChannel you can use this function
    /// to call the specialized oerride version.
		/// </summary>
		/// <param name="invokeID">Id of this request, used to relate the response.
    /// If the invokeId is for example HARTScan, use function <code>CWDTMModule.ActiveScan</code> in your scan function.</param>
		/// <returns>True if function is supported for those arguments</returns>
    /// <exception cref=""></exception>

		protected virtual bool HandleIFdtChannelSubTopology_ScanRequest(string invokeId)
		{
			// Returning false makes ScanRequest clear the active scan id and report failure.
			return false;
		}

		#endregion


		#region HandleIFdtChannelSubTopology_OnAddChild

    /// <summary>
    /// Overrideable function: The framework will call this function
    /// when FDT SubTopology OnAddChild is called.
    /// By derving a call specialized version of CWChannel you can use this function
    /// to call the specialized oerride version.
    /// </summary>
    /// <param name="childsystemTag">SystemTag of the child</param>
    /// <returns>true if the call is handled and will be accepted</returns>
    /// <exception cref=""></exception>

		protected virtual bool HandleIFdtChannelSubTopology_OnAddChild(string childsystemTag)
		{
			// The default accepts every child, and OnAddChild ignores the value anyway.
			return true;	//	Return true, if the call is handled and will be accepted
		}

		#endregion
	

		#region HandleIFdtChannelSubTopology_OnRemoveChild

    /// <summary>
    /// Overrideable function: The framework will call this function
    /// when FDT SubTopology OnRemoveChild is called.
    /// By derving a call specialized version of CWChannel you can use this function
    /// to call the specialized oerride version.
    /// </summary>
    /// <param name="childsystemTag">SystemTag of the child</param>
    /// <returns>true if the call is handled and will be accepted</returns>
    /// <exception cref=""></exception>
		protected virtual bool HandleIFdtChannelSubTopology_OnRemoveChild(string childsystemTag)
		{
			return true;	//	Return true, if the call is handled and will be accepted
		}

		#endregion
	

		#region HandleIFdtChannelSubTopology_ValidateAddChild

    /// <summary>
    /// Overrideable function: The framework will call this function
    /// when FDT SubTopology ValidateAddChild is called.
    /// By derving a call specialized version of CWChannel you can use this function
    /// to call the specialized oerride version.
    /// </summary>
    /// <param name="childsystemTag">SystemTag of the child</param>
    /// <returns>true if the call is handled and will be accepted</returns>
    /// <exception cref=""></exception>
		protected virtual bool HandleIFdtChannelSubTopology_ValidateAddChild(string childsystemTag)
		{
			// This runs only after a protocol match. Returning true keeps the match as the result.
			return true;	//	Return true, if the call is handled and will be accepted
		}

		#endregion
	

		#region HandleIFdtChannelSubTopology_ValidateRemoveChild

    /// <summary>
    /// Overrideable function: The framework will call this function
    /// when FDT SubTopology ValidateRemoveChild is called.
    /// By derving a call specialized version of CWChannel you can use this function
    /// to call the specialized oerride version.
    /// </summary>
    /// <param name="childsystemTag">SystemTag of the child</param>
    /// <returns>true if the call is handled and will be accepted</returns>
    /// <exception cref=""></exception>
		protected virtual bool HandleIFdtChannelSubTopology_ValidateRemoveChild(string childsystemTag)
		{
			return true;	//	Return true, if the call is handled and will be accepted
		}

		#endregion

    #endregion local functions to be overriden

		//---------------------FUNCTIONS---------------------

    public bool ScanRequest(string invokeId)
    {
      bool rc = false;

      // INITIALIZED is accepted only for c_HARTScanInvokeId. Every other id needs one of the four
      // listed states.
      if   ((DTMModule.CurrentState == FDT_STATE.FDT_STATE_INTEGRATED) ||
        (DTMModule.CurrentState == FDT_STATE.FDT_STATE_OPEN) ||
        (DTMModule.CurrentState == FDT_STATE.FDT_STATE_READONLY) ||
        (DTMModule.CurrentState == FDT_STATE.FDT_STATE_CHANGED) ||
        ( (DTMModule.CurrentState == FDT_STATE.FDT_STATE_INITIALIZED) &&
        (invokeId == CWChannel.c_HARTScanInvokeId) ) )

      {
        // A topology scan still pending is answered with an empty TopologyScan document first.
        // OnScanResponse clears m_strScanActive, and the next line then stores the new id, so the
        // order of these two steps matters.
        if (m_strScanActive != "")
        {
          if (Tracer.IsEnabled)
          {
            Tracer.Error(TRACE_MODULE.TM_CHANNEL , TRACE_LEVEL.TL_MIN ,
              "ScanRequest by Frame, while old request was not responded!");
            Tracer.Trace(TRACE_MODULE.TM_CHANNEL , TRACE_LEVEL.TL_MIN ,
              "Old ScanRequest discarded!");
          };
          //discard the old scan request
          this.OnScanResponse(("<?xml version=\"1.0\"?>" + "<TopologyScan xmlns=\"x-schema:DTMTopologyScanSchema.xml\""
                  + " xmlns:fdthart=\"x-schema:FDTHARTCommunicationSchema.xml\" "
                  + "xmlns:dtminfo=\"x-schema:DTMInformationSchema.xml\" "
                  + "xmlns:fdthartdevice=\"x-schema:DTMHARTDeviceSchema.xml\" "
                  + "xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\"/>"));
        }
        m_strScanActive = invokeId;//command accepted; store InvokeId;

        try
        {
          rc = HandleIFdtChannelSubTopology_ScanRequest(invokeId);
        }
        catch(Exception e)
        {
          this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
        }

        // This covers both a refusing handler and a throwing one, since rc stays false after an
        // exception. Leaving the id set would make IsScanning report a scan that is not running.
        if (!rc)
          m_strScanActive = "";
      }
      else
      {
        if (Tracer.IsEnabled)
        {
          Tracer.Error(
            TRACE_MODULE.TM_INTERFACE ,
            TRACE_LEVEL.TL_MIN,
            "ScanRequest rejected due to wrong FDT state");
        }

      }

      return(rc);
    }


		public void OnAddChild(string childsystemTag)
		{
			// This accepts more states than ScanRequest, including INITIALIZED, READONLYCHANGED
			// and ERROR. The override's return value is ignored.
			if (	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_INTEGRATED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_INITIALIZED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_OPEN)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_READONLY)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_CHANGED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_READONLYCHANGED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_ERROR)
				)
			{
				try
				{
					HandleIFdtChannelSubTopology_OnAddChild(childsystemTag);
				}
				catch(Exception e)
				{
					this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
				}
			}
			else
			{
				if (Tracer.IsEnabled)
				{
					Tracer.Error(
						TRACE_MODULE.TM_INTERFACE ,
						TRACE_LEVEL.TL_MIN,
						"OnAddChild ignored due to wrong FDT state");
				}

			}
		}

		public void OnRemoveChild(string childsystemTag)
		{
			// Same state set as OnAddChild, and the override's return value is ignored here too.
			if (	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_INTEGRATED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_INITIALIZED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_OPEN)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_READONLY)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_CHANGED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_READONLYCHANGED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_ERROR)
				)
			{
				try
				{
					HandleIFdtChannelSubTopology_OnRemoveChild(childsystemTag);
				}
				catch(Exception e)
				{
					this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
				}
			}
			else
			{
				if (Tracer.IsEnabled)
				{
					Tracer.Error(
						TRACE_MODULE.TM_INTERFACE ,
						TRACE_LEVEL.TL_MIN,
						"OnRemoveChild ignored due to wrong FDT state");
				}

			}
		}

		public bool ValidateAddChild(string childsystemTag)
		{
			bool	bResult;

			bResult = false;

			if (	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_INTEGRATED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_INITIALIZED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_OPEN)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_READONLY)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_CHANGED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_READONLYCHANGED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_ERROR)
				)
			{
                // The DTM is fetched only to check that the system tag is known, and it is
                // released right away to balance the Get. An unknown tag gives false without
                // calling the override.
                IDtm hDTM = DTMModule.Topology.GetDtmForSystemTag(childsystemTag);
                if (hDTM != null)
                {
                    DTMModule.Topology.ReleaseDtmForSystemTag(childsystemTag);
                    //look for matching protocol (DTMSupportsProtocol does pattern match!)
                    foreach (string item in _SupportedProtocols)
                    {
                        if (DTMModule.Topology.DTMSupportsProtocol(childsystemTag, item, false))
                        {
                            bResult = true;
                            break;
                        }
                    }


                    if (bResult)
                    {
                        try
                        {
                            // The override can only narrow the protocol match, because it runs
                            // only after a match, and an exception counts as a refusal.
                            bResult = HandleIFdtChannelSubTopology_ValidateAddChild(childsystemTag);
                        }
                        catch (Exception e)
                        {
                            this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL, e);
                            bResult = false;
                        }
                    }
                }
			}
			else
			{
				if (Tracer.IsEnabled)
				{
					Tracer.Error(
						TRACE_MODULE.TM_INTERFACE ,
						TRACE_LEVEL.TL_MIN,
						"ValidateAddChild rejected due to wrong FDT state");
				}

			}

			return(bResult);
		}

		public bool ValidateRemoveChild(string childsystemTag)
		{
			bool	bResult;

			bResult = false;

			if (	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_INTEGRATED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_INITIALIZED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_OPEN)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_READONLY)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_CHANGED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_READONLYCHANGED)
				||	(DTMModule.CurrentState == FDT_STATE.FDT_STATE_ERROR)
				)
			{
                // Same existence check and release as in ValidateAddChild. No protocol match is
                // required for removal.
                IDtm hDTM = DTMModule.Topology.GetDtmForSystemTag(childsystemTag);
                if (hDTM != null)
                {
                        DTMModule.Topology.ReleaseDtmForSystemTag(childsystemTag);
                    try
                        {
                            bResult = HandleIFdtChannelSubTopology_ValidateRemoveChild(childsystemTag);
                        }
                        catch (Exception e)
                        {
                            this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL, e);
                            bResult = false;
                        }
                    
                }
			}
			else
			{
				if (Tracer.IsEnabled)
				{
					Tracer.Error(
						TRACE_MODULE.TM_INTERFACE ,
						TRACE_LEVEL.TL_MIN,
						"ValidateRemoveChild rejected due to wrong FDT state");
				}

			}
			return(bResult);
		}

		#endregion

		#region IFdtChannelActiveXInformation Functions


      #region local functions to be overriden

    		#region HandleIFdtChannelActiveXInformation_GetChannelFunctions

      /// <summary>
      /// Overrideable function: The framework will call this function
      /// when FDT ActiveX GetChannelFunctions is called.
      /// By derving a call specialized version of CWChannel you can use this function
      /// to call the specialized oerride version.
      /// </summary>
      /// <param name="operationState">Current operation state in which a function call will be executed.</param>
      /// <param name="Functions">Returns the set of references to those functions</param>
      /// <returns>true if the function succeeds for any reason.
      /// Does not indicate that no error happens!</returns>
      /// <exception cref=""></exception>
		protected virtual bool HandleIFdtChannelActiveXInformation_GetChannelFunctions (string operationState, ref string Functions)
		{
			Functions = "<?xml version=\"1.0\"?>"
						 + "<FDT xmlns=\"x-schema:DTMChannelFunctionsSchema.xml\" "
						 +	"xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\" "
						 +	"xmlns:appId=\"x-schema:FDTApplicationIdSchema.xml\" >"
						 + "<Functions "
						 +	"label=\"DefaultChannelFunctions\" "
						 + "fdt:name=\"\" "
						 + "help=\"\"/>"
						 + "</FDT>"
				;

			return true;
		}

		#endregion

    		#region HandleIFdtChannelActiveXInformation_GetChannelActiveXGuid

      /// <summary>
      /// Overrideable function: The framework will call this function
      /// when FDT ActiveX GetChannelActiveXGuid is called.
      /// By derving a call specialized version of CWChannel you can use this function
      /// to call the specialized oerride version.
      /// </summary>
      /// <param name="functionCall">Function call references the function.</param>
      /// <param name="functionId">Function id references the function.
      /// Function call and Function id reference the appropriate Functions#Function xml element.
      /// Can be used as index into array.</param>
      /// <param name="Guid">Returns the globel unique identifier of DTMActiveX Control.</param>
      /// <returns>true if the function succeeds for any reason.
      /// Does not indicate that no error happens!</returns>
      /// <exception cref=""></exception>
		protected virtual bool HandleIFdtChannelActiveXInformation_GetChannelActiveXGuid (string functionCall, int functionId, ref string Guid)
		{
			return false;	//	Return true, if the call is handled and the Guid is returned valid
		}

		#endregion

    		#region HandleIFdtChannelActiveXInformation_GetChannelActiveXProgId

      /// <summary>
      /// Overrideable function: The framework will call this function
      /// when FDT ActiveX HandleIFdtChannelActiveXInformation_GetChannelActiveXProgId is called.
      /// By derving a call specialized version of CWChannel you can use this function
      /// to call the specialized oerride version.
      /// </summary>
      /// <param name="functionCall">Function call references the function.</param>
      /// <param name="functionId">Function id references the function
      /// Function call and Function id reference the appropriate Functions#Function xml element.
      /// Can be used as index into array.</param>
      /// <param name="ProgId">Returns the procid of DTMCustomActiveX Control.</param>
      /// <returns>true if the function succeeds for any reason.
      /// Does not indicate that no error happens!</returns>
      /// <exception cref=""></exception>
		protected virtual bool HandleIFdtChannelActiveXInformation_GetChannelActiveXProgId (string functionCall, int functionId, ref string ProgId)
		{
			return false;	//	Return true, if the call is handled and the Guid is returned valid
		}

		#endregion

    #endregion local functions to be overriden


		//---------------------FUNCTIONS---------------------

		public string GetChannelFunctions(string operationState)
		{
			string	strResult = "";

			try
			{
				// A handler returning false gets the minimal "<FDT></FDT>" document. After an
				// exception the result is whatever the handler had assigned, "" if nothing.
				if (!HandleIFdtChannelActiveXInformation_GetChannelFunctions(operationState, ref strResult))
				{
					strResult = "<?xml version=\"1.0\"?>"
								+ "<FDT></FDT>";
				}
			}
			catch(Exception e)
			{
				this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
			}

			return(strResult);
		}		

		public string GetChannelActiveXGuid (string functionCall)
		{
			string	strResult = "";
			int		functionId;

			// extracting function id
			XmlSeeker	xmlDoc = new XmlSeeker( functionCall );
			// functionCall must carry the functionId attribute as an integer. Parsing happens
			// outside the try, so a missing attribute or a non-numeric value throws to the caller
			// instead of returning "".
			XmlNode		xmlNode = xmlDoc.SelectSingleNode( "//x:FDT/x:FDTFunctionCall/@func:functionId" );
			functionId = System.Convert.ToInt32 (xmlNode.Value);

			try
			{
				HandleIFdtChannelActiveXInformation_GetChannelActiveXGuid (functionCall, functionId, ref strResult);
			}
			catch(Exception e)
			{
				this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
			}

			return(strResult);
		}

		public string GetChannelActiveXProgId (string functionCall)
		{
			string	strResult = "";
			int		functionId;
			XmlSeeker	xmlDoc = new XmlSeeker( functionCall );
			// Same precondition as in GetChannelActiveXGuid: no attribute or no integer means an
			// exception to the caller.
			XmlNode		xmlNode = xmlDoc.SelectSingleNode( "//x:FDT/x:FDTFunctionCall/@func:functionId" );
			functionId = System.Convert.ToInt32 (xmlNode.Value);

			try
			{
				HandleIFdtChannelActiveXInformation_GetChannelActiveXProgId (functionCall, functionId, ref strResult);
			}
			catch(Exception e)
			{
				this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
			}

			return(strResult);
		}


		#endregion

		#region IFdtFunctionBlockData Functions

    #region local functions to be overriden
    /// <summary>
    /// Overrideable function: The framework will call this function
    /// when FDT FunctionBlockData GetFBInstanceData is called.
    /// By derving a call specialized version of CWChannel you can use this function
    /// to call the specialized oerride version.
    /// </summary>
    /// <param name="systemTag">systemTag references FunctionBlockInstance
    /// or TransducerFunctionBlockInstance (Fdt:FunctionBlockList.Children@systemTag)</param>
    /// <param name="InstanceData">Returns the excerpt of the FunctionBlockList
    /// from where the FunctionBlock can be created.</param>
    /// <returns>Returns true if function succeeds.
    /// Does not indicate that no error happens!</returns>
    /// <exception cref=""></exception>

		protected virtual bool HandleIFdtFunctionBlockData_GetFBInstanceData(string systemTag, ref string InstanceData)
		{
			return true;
		}

    		/// <summary>
    /// Overrideable function: The framework will call this function
    /// when FDT FunctionBlockData SelectFBInstance is called.
    /// By derving a call specialized version of CWChannel you can use this function
    /// to call the specialized oerride version.
    /// </summary>
    /// <param name="systemTag">systemTag references FunctionBlockInstance
    /// or TransducerFunctionBlockInstance (Fdt:FunctionBlockList.Children@systemTag)</param>
    /// <returns>true if the function succeeds for any reason.
    /// Does not indicate that no error happens!</returns>
    /// <exception cref=""></exception>
    
    protected virtual bool HandleIFdtFunctionBlockData_SelectFBInstance(string systemTag)
		{
			return true;
		}

    #endregion local functions to be overriden

    //---------------------FUNCTIONS---------------------

    public string GetFBInstanceData (string systemTag)
		{
			string InstanceData = "";

			try
			{
				HandleIFdtFunctionBlockData_GetFBInstanceData(systemTag, ref InstanceData);
			}
			catch(Exception e)
			{
				this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
			}

			return(InstanceData);
		}

		public bool SelectFBInstance (string systemTag)
		{
			bool rc = false;

			try
			{
				rc = HandleIFdtFunctionBlockData_SelectFBInstance(systemTag);
			}
			catch(Exception e)
			{
				this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
			}
			return(rc);
		}

		#endregion



		#region IFdtCommunication Functions

    
      #region local functions to be overriden

		#region HandleIFdtCommunication_SequenceStart

    /// <summary>
    /// Overrideable function: The framework will call this function
    /// when FDT Communication SequenceStart is called.
    /// By deriving a call specialized version of CWChannel you can use this function
    /// to call the specialized oerride version.
    /// </summary>
    /// <param name="fieldbusFrame">XML document that restricts the address
    /// to communicate with.
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetName">CWBaseChannel#TargetName</seealso>
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetAddress">CWBaseChannel#TargetAddress</seealso>
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.UseBroadcast">CWBaseChannel#UseBroadcast</seealso>
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.BroadcastAddress">CWBaseChannel#BroadcastAddress</seealso>
    /// </param>
    /// <returns>Returns the result of the request: True for Request was accepted and can be processed,
    /// handle via OnSequenceStartResponse, AbortEvent.
    /// False Request was denied and will not be processed, no state change expected</returns>
    /// <exception cref=""></exception>
		protected virtual bool HandleIFdtCommunication_SequenceStart(string fieldbusFrame)
		{
			if (Tracer.IsEnabled)
			{
				Tracer.TraceIn();
			}
										
			//	Here you should overwrite the default return value from the BaseDD handling	

			//	Return true, if the call is handled and will be accepted
			//	The asynchronous answer has to be generated in OnSequenceStartResponse function!

			if (Tracer.IsEnabled)
			{
				Tracer.TraceOut();
			}
			// Defaults to refusing. Overrides that return true must later send the asynchronous
			// answer.
			return (false);
		}

				/// <summary>
		/// Overrideable function: The framework will call this function
		/// when FDT Communication SequenceEnd is called.
		/// By derving a call specialized version of CWChannel you can use this function
		/// to call the specialized oerride version.
		/// </summary>
		/// <param name="fieldbusFrame">XML document that restricts the address
		/// to communicate with.
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetName">CWBaseChannel#TargetName</seealso>
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetAddress">CWBaseChannel#TargetAddress</seealso>
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.UseBroadcast">CWBaseChannel#UseBroadcast</seealso>
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.BroadcastAddress">CWBaseChannel#BroadcastAddress</seealso>
    /// </param>
    /// <returns>Returns the result of the request: True for Request was accepted and can be processed,
    /// handle via OnSequenceEndResponse, AbortEvent.
    /// False Request was denied and will not be processed, no state change expected</returns>
    /// <exception cref=""></exception>
		protected virtual bool HandleIFdtCommunication_SequenceEnd(string fieldbusFrame)
		{
			if (Tracer.IsEnabled)
			{
				Tracer.TraceIn();
			}
										
			//	Here you should overwrite the default return value from the BaseDD handling	

			//	Return true, if the call is handled and will be accepted
			//	The asynchronous answer has to be generated in OnSequenceEndResponse function!

			if (Tracer.IsEnabled)
			{
				Tracer.TraceOut();
			}
			return (false);
		}

        		/// <summary>
		/// Overrideable function: The framework will call this function
		/// when FDT Communication ConnectRequest is called.
		/// By derving a call specialized version of CWChannel you can use this function
		/// to call the specialized oerride version.
		/// </summary>
    /// <param name="callback">CWChannel static object that receives
    /// all events from this function and relates them to the intiating Child. ?</param>
		/// <param name="invokeId">An identifier that specifies the execution of the ConnectRequest.</param>
		/// <param name="protocolId">Specifies the protocol within which the communication has to be executed.</param>
		/// <param name="fieldbusFrame">XML document that restricts the address
		/// to communicate with.
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetName">CWBaseChannel#TargetName</seealso>
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetAddress">CWBaseChannel#TargetAddress</seealso>
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.UseBroadcast">CWBaseChannel#UseBroadcast</seealso>
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.BroadcastAddress">CWBaseChannel#BroadcastAddress</seealso>
    /// </param>
    /// <returns>Returns the result of the request: True for Request was accepted and can be processed,
    /// handle via OnConnectResponse, AbortEvent.
    /// False Request was denied and will not be processed, no state change expected</returns>
    /// <exception cref=""></exception>
		protected virtual bool HandleIFdtCommunication_ConnectRequest(IFdtCommunicationEvents callBack , string invokeId , string protocolId , string fieldbusFrame)
		{
			if (Tracer.IsEnabled)
			{
				Tracer.TraceIn();
			}

      bool rc = false;
			
			// Conversion returns null when the request cannot be used, and then rc stays false. In
			// async mode this runs again from ExecuteCall with protocolId null, so converter code
			// reached from here must accept a null protocolId.
			BaseChannelConnectInfo CInfo = XMLConverter.ConvertConnectRequest (callBack, invokeId, protocolId, fieldbusFrame);


			if (CInfo != null)
			{
				// The DTM is online, so the child gets its response and CommLink at once.
				if (DTMModule.CurrentState == FDT_STATE.FDT_STATE_INTEGRATED)
				{
          try
          {
            this.Handle_OnConnectResponse (true, CInfo);
            rc = true;
          }
          catch(Exception e)
          {
            this.Tracer.Exception(TRACE_MODULE.TM_COMM , e);
          }

          if(rc)
          {
              if (Tracer.IsEnabled)
              {
                  Tracer.Trace(TRACE_MODULE.TM_COMM, TRACE_LEVEL.TL_MIN, "HandleIFdtCommunication_ConnectRequest: Handled and Accepted.");
              }
          }
          else
          {
              if (Tracer.IsEnabled)
              {
                  Tracer.Trace(TRACE_MODULE.TM_COMM, TRACE_LEVEL.TL_MIN, "HandleIFdtCommunication_ConnectRequest: Rejecting");
              }
          }
				}
				else if (DTMModule.CurrentState == FDT_STATE.FDT_STATE_CHANGED)
				{
					// The DTM is in CHANGED state. The request is parked under its invokeId before
					// the comm module is asked to connect, and it is removed again if the comm
					// module refuses. The table therefore keeps only requests that
					// ConnectionResult will answer. Hashtable.Add throws on a duplicate invokeId.
					lock (this._PendingConnectRequests.SyncRoot)
					{
						this._PendingConnectRequests.Add (invokeId, CInfo);
					}
					rc = this.CommModule.ConnectRequest();
					if (!rc)
					{
						// remove request
						lock (this._PendingConnectRequests.SyncRoot)
						{
							this._PendingConnectRequests.Remove (invokeId);
						}
						if (Tracer.IsEnabled)
						{
							Tracer.Trace(TRACE_MODULE.TM_COMM, TRACE_LEVEL.TL_MIN, "HandleIFdtCommunication_ConnectRequest: Rejecting (ConnectRequest in CommModule failed)");
						}
					}
					else
					{
						if (Tracer.IsEnabled)
						{
							Tracer.Trace(TRACE_MODULE.TM_COMM, TRACE_LEVEL.TL_MIN, "HandleIFdtCommunication_ConnectRequest: Stored and Accepted. Triggering GoingOnline.");
						}
					}
				}
				else
				{
                    // Any other state: the request is parked and accepted, and its answer is sent
                    // by ConnectionResult once a connection result arrives.
                    if (Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.TM_COMM, TRACE_LEVEL.TL_MIN, "HandleIFdtCommunication_ConnectRequest Stored and Accepted. Waiting for online state.");
                    }
                    lock (this._PendingConnectRequests.SyncRoot)
                    {
                        this._PendingConnectRequests.Add(invokeId, CInfo);
                    }
                    rc = true;
				}
			}

			if (Tracer.IsEnabled)
			{
				Tracer.TraceOut();
			}
			return (rc);
		}

				/// <summary>
		/// Overrideable function: The framework will call this function
		/// when FDT Communication SequenceBegin is called.
		/// By derving a call specialized version of CWChannel you can use this function
		/// to call the specialized oerride version.
		/// </summary>
    /// <param name="fieldbusFrame">XML document that restricts the address
    /// to communicate with.
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetName">CWBaseChannel#TargetName</seealso>
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetAddress">CWBaseChannel#TargetAddress</seealso>
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.UseBroadcast">CWBaseChannel#UseBroadcast</seealso>
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.BroadcastAddress">CWBaseChannel#BroadcastAddress</seealso>
    /// </param>
    /// <returns>Returns the result of the request: True for Request was accepted and can be processed,
    /// handle via OnSequenceBeginResponse, AbortEvent.
    /// False Request was denied and will not be processed, no state change expected</returns>
    /// <exception cref=""></exception>
		protected virtual bool HandleIFdtCommunication_SequenceBegin(string fieldbusFrame)
		{
			if (Tracer.IsEnabled)
			{
				Tracer.TraceIn();
			}
										
			//	Here you should overwrite the default default return value from the BaseDD handling	

			//	Return true, if the call is handled and will be accepted 
			//	The asynchronous answer has to be generated in OnSequenceBeginResponse function!

			if (Tracer.IsEnabled)
			{
				Tracer.TraceOut();
			}
			return (false);
		}

        		/// <summary>
		/// Overrideable function: The framework will call this function
		/// when FDT Communication DisconnectRequest is called.
		/// By derving a call specialized version of CWChannel you can use this function
		/// to call the specialized oerride version.
		/// </summary>
		/// <param name="invokeId">An identifier that specifies the execution of the Disconnect request.</param>
    /// <param name="fieldbusFrame">XML document that restricts the address
    /// to communicate with.
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetName">CWBaseChannel#TargetName</seealso>
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetAddress">CWBaseChannel#TargetAddress</seealso>
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.UseBroadcast">CWBaseChannel#UseBroadcast</seealso>
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.BroadcastAddress">CWBaseChannel#BroadcastAddress</seealso>
    /// </param>
    /// <returns>Returns the result of the request: True for Request was accepted and can be processed,
    /// handle via OnDisconnectResponse, AbortEvent.
    /// False Request was denied and will not be processed, no state change expected</returns>
    /// <exception cref=""></exception>
		protected virtual bool HandleIFdtCommunication_DisconnectRequest(string invokeId, string fieldbusFrame)
		{
			if (Tracer.IsEnabled)
			{
				Tracer.TraceIn();
			}

			bool	bReturn;

			bReturn = false;

			if (DTMModule.CurrentState == FDT_STATE.FDT_STATE_INTEGRATED)
			{
				string				sCommRef;
				BaseChannelConnectInfo		CInfo;

				// Disconnect is only handled when INTEGRATED. The CommRef taken from the frame
				// must name a link added by a successful connect, or false is returned.
				sCommRef = XMLConverter.GetCommRefInDisconnectRequest (fieldbusFrame);

				CInfo = GetCommInfo (sCommRef);

				if (CInfo != null)
				{
					// The stored connect info is reused, so its InvokeId is overwritten to send
					// the response to this disconnect request.
					CInfo.InvokeId = invokeId;
					try
					{
						bReturn = this.Handle_OnDisconnectResponse (true, CInfo);
					}
					catch(Exception e)
					{
						this.Tracer.Exception(TRACE_MODULE.TM_INTERFACE , e);
					}
				}
				else
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Error(TRACE_MODULE.TM_COMM , TRACE_LEVEL.TL_MIN , "HandleIFdtCommunication_DisconnectRequest: CommRef " + sCommRef + " not found");
					}
				}
			}
			else
			{
				if (Tracer.IsEnabled)
				{
					Tracer.Error(TRACE_MODULE.TM_COMM , TRACE_LEVEL.TL_MIN , "HandleIFdtCommunication_DisconnectRequest can't be handled because the DTM is not online");
				}
			}

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.TM_INTERFACE , TRACE_LEVEL.TL_MIN , "HandleIFdtCommunication_DisconnectRequest returns " + bReturn.ToString());
				Tracer.TraceOut();
			}

			return (bReturn);
		}

				/// <summary>
		/// Overrideable function: The framework will call this function
		/// when FDT Communication Abort is called.
		/// By derving a call specialized version of CWChannel you can use this function
		/// to call the specialized oerride version.
		/// </summary>
		/// <param name="fieldbusFrame">XML document that restricts the address
		/// to communicate with.
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetName">CWBaseChannel#TargetName</seealso>
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetAddress">CWBaseChannel#TargetAddress</seealso>
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.UseBroadcast">CWBaseChannel#UseBroadcast</seealso>
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.BroadcastAddress">CWBaseChannel#BroadcastAddress</seealso>
    /// </param>
    /// <exception cref=""></exception>
		protected virtual void HandleIFdtCommunication_Abort(string fieldbusFrame)
		{
			if (Tracer.IsEnabled)
			{
				Tracer.TraceIn();
			}

			if (DTMModule.CurrentState == FDT_STATE.FDT_STATE_INTEGRATED)
			{
				string				sCommRef;
				BaseChannelConnectInfo		CInfo;

				sCommRef = XMLConverter.GetCommRefInAbort (fieldbusFrame);

				CInfo = GetCommInfo (sCommRef);

				if (CInfo != null)
				{
					// The link is dropped without a callback to the child, unlike disconnect and
					// AbortAllCommLinks.
					RemoveCommLink (CInfo.CommRef);
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.TM_COMM , TRACE_LEVEL.TL_MIN , "HandleIFdtCommunication_Abort: CommRef "+ sCommRef + " removed");
					}
				}
				else
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.TM_COMM , TRACE_LEVEL.TL_MIN , "HandleIFdtCommunication_Abort: CommRef " + sCommRef + " not found");
					}
				}
			}
			else
			{
				if (Tracer.IsEnabled)
				{
					Tracer.Trace(TRACE_MODULE.TM_COMM , TRACE_LEVEL.TL_MIN , "HandleIFdtCommunication_Abort can't be handled, because the DTM is not online");
				}
			}

			if (Tracer.IsEnabled)
			{
				Tracer.TraceOut();
			}
		}

		/// <summary>
		/// Overrideable function: The framework will call this function
		/// when FDT Communication GetSupportedProtocols is called.
		/// By derving a call specialized version of CWChannel you can use this function
		/// to call the specialized oerride version.
		/// </summary>
		/// <param name="Protocols">Returns the list of supported protocols.</param>
		/// <returns>true if the function succeeds for any reason.
		/// Does not indicate that no error happens!</returns>
    /// <exception cref=""></exception>
		protected virtual bool HandleIFdtCommunication_GetSupportedProtocols(ref string Protocols)
		{
			string strTag;
			string strSupportedProtocol;

			strSupportedProtocol = "<?xml version=\"1.0\"?>";
			strSupportedProtocol += _strXMLDTMProtocolsSchema;
			strSupportedProtocol += "<fdt:BusCategories>";

			// Each supported protocol gives one BusCategory. For {"HART","PROFIBUS"} that is two
			// entries marked "supported". An empty list gives an empty BusCategories element.
			foreach (string item in _SupportedProtocols)
			{
				strTag = item;
				strSupportedProtocol += ("<fdt:BusCategory busCategory=\"" + strTag + "\">");
				strSupportedProtocol += "<fdt:CommunicationTypeEntry communicationType=\"supported\" />";
				strSupportedProtocol += "</fdt:BusCategory>";
			}

			strSupportedProtocol += "</fdt:BusCategories>";
			strSupportedProtocol += "</FDT>";

			Protocols = strSupportedProtocol;

			return(true);
		}

        		/// <summary>
		/// Overrideable function: The framework will call this function
		/// when FDT Communication TransactionRequest is called.
		/// The TransactionRequest is only allowed after a ConnectRequest
		/// has been sent before and the Channel answered with a ConnectResponse.
		/// By derving a call specialized version of CWChannel you can use this function
		/// to call the specialized oerride version.
		/// </summary>
		/// <param name="invokeId">An identifier that specifies the execution of the transaction.
		/// For example identifier to distinguish contents of OnTransactionResponse callback.</param>
		/// <param name="fieldbusFrame">XML document that restricts the address
		/// to communicate with.
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetName">CWBaseChannel#TargetName</seealso>
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetAddress">CWBaseChannel#TargetAddress</seealso>
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.UseBroadcast">CWBaseChannel#UseBroadcast</seealso>
		/// <seealso cref="Fdt100BaseDD.CWBaseChannel.BroadcastAddress">CWBaseChannel#BroadcastAddress</seealso>
    /// </param>
		/// <returns>Returns the result of the request: True for Request was accepted and can be processed,
		/// handle via OnTransactionResponse, AbortEvent.
		/// False Request was denied and will not be processed, no state change expected</returns>
    /// <exception cref=""></exception>
		protected virtual bool HandleIFdtCommunication_TransactionRequest(string invokeId, string fieldbusFrame)
		{
			// The default accepts without doing anything, so no transaction response is sent
			// unless an override sends one.
			return (true);
		}

		/// <summary>
		/// Overrideable function: The framework will call this function
		/// when FDT Communication TransactionRequest is called.
    /// This functions differs from HandleIFdtCommunication_TransactionRequest,
    /// because the command has to be enqueued as job BEFORE it is added
    /// to the transaction queue of the device!
		/// By derving a call specialized version of CWChannel you can use this function
		/// to call the specialized oerride version.
		/// </summary>
    /// <param name="invokeId">An identifier that specifies the execution of the transaction.
    /// For example identifier to distinguish contents of OnTransactionResponse callback.</param>
    /// <param name="fieldbusFrame">XML document that restricts the address
    /// to communicate with.
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetName">CWBaseChannel#TargetName</seealso>
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.TargetAddress">CWBaseChannel#TargetAddress</seealso>
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.UseBroadcast">CWBaseChannel#UseBroadcast</seealso>
    /// <seealso cref="Fdt100BaseDD.CWBaseChannel.BroadcastAddress">CWBaseChannel#BroadcastAddress</seealso>
    /// </param>
    /// <returns>Returns the result of the request: True for Request was accepted and can be processed,
    /// handle via OnTransactionResponse, AbortEvent.
    /// False Request was denied and will not be processed, no state change expected</returns>
    /// <exception cref=""></exception>
		protected virtual bool HandleNewIFdtCommunication_TransactionRequest(string invokeId, string fieldbusFrame)
		{
			// Called only in async mode. Returning false keeps the job from being queued.
			return (true);
		}

		#endregion

      #endregion local functions to be overriden

		//---------------------FUNCTIONS---------------------

		public bool SequenceBegin(string fieldbusFrame)
		{
			Tracer.TraceIn();

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.TM_INTERFACE , TRACE_LEVEL.TL_MED , "SequnceBegin [XmlDocument:" + fieldbusFrame + "]");
			}

			bool rc = false;

			try
			{
				rc = HandleIFdtCommunication_SequenceBegin(fieldbusFrame);
			}
			catch(Exception e)
			{
				this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
			}

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.TM_INTERFACE , TRACE_LEVEL.TL_MAX , "SequenceBegin [Return: " + rc + "]");
			}

			Tracer.TraceOut();
			return (rc);
		}

		public bool SequenceStart(string fieldbusFrame)
		{
			Tracer.TraceIn();

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.TM_INTERFACE , TRACE_LEVEL.TL_MED , "SequenceStart [XmlDocument:" + fieldbusFrame + "]");
			}

			bool rc = false;

			try
			{
				rc = HandleIFdtCommunication_SequenceStart(fieldbusFrame);
			}
			catch(Exception e)
			{
				this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
			}

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.TM_INTERFACE , TRACE_LEVEL.TL_MAX , "SequenceStart [Return: " + rc + "]");
			}

			Tracer.TraceOut();
			return (rc);
		}

		public bool SequenceEnd(string fieldbusFrame)
		{
			Tracer.TraceIn();

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.TM_INTERFACE , TRACE_LEVEL.TL_MED , "SequenceEnd [XmlDocument:" + fieldbusFrame + "]");
			}

			bool rc = false;

			try
			{
				rc = HandleIFdtCommunication_SequenceEnd(fieldbusFrame);
			}
			catch(Exception e)
			{
				this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
			}

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.TM_INTERFACE , TRACE_LEVEL.TL_MAX , "SequenceEnd [Return: " + rc + "]");
			}

			Tracer.TraceOut();
			return (rc);
		}

		public bool ConnectRequest(IFdtCommunicationEvents callBack , string invokeId , string protocolId , string fieldbusFrame)
		{
			Tracer.TraceIn();

			bool rc = false;

			// A null callback is refused before anything is queued, because every response goes
			// through CInfo.Callback.
			if (callBack != null)
			{
				// The protocol check ignores case, so "hart" matches "HART". A null XMLConverter
				// skips the check completely.
				if (	(XMLConverter == null)
					||	(XMLConverter.ProtocolId.ToUpper() == protocolId.ToUpper())
					||	XMLConverter.SupportsProtocolId(protocolId.ToUpper())
					)
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.TM_INTERFACE , TRACE_LEVEL.TL_MAX ,
							"ConnectRequest [Callback:" + callBack.ToString() + "] [InvokeId: " + invokeId + "][ProtocolId: " + protocolId + "]");
					}

					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.TM_INTERFACE , TRACE_LEVEL.TL_MED , "ConnectRequest [XmlDocument:" + fieldbusFrame + "]");
					}

					try
					{
						// Async mode converts the frame now and queues a job. The handler runs
						// later through ExecuteCall, so rc only tells whether the job was queued,
						// not whether the connect was accepted.
						if (m_bAsyncMode)
						{
							rc = this.DTMModule.JobManager.QueueJob (new clsFDTJobConnectRequest ("Subdevice ConnectRequest", _CommJobExecuter,
								XMLConverter.ConvertConnectRequest (callBack, invokeId, protocolId, fieldbusFrame)));
						}
						else
						{
							rc = HandleIFdtCommunication_ConnectRequest (callBack, invokeId, protocolId, fieldbusFrame);
						}
					}
					catch(Exception e)
					{
						this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
					}
				}
				else
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.TM_INTERFACE , TRACE_LEVEL.TL_MIN ,
							"ConnectRequest: Wrong ProtocolId [Expected:" + XMLConverter.ProtocolId + "  Found:" + protocolId + "]");
					}
				}
			}
			else
			{
				if (Tracer.IsEnabled)
				{
					Tracer.Trace(TRACE_MODULE.TM_INTERFACE , TRACE_LEVEL.TL_MIN , "ConnectRequest: Callback reference is NULL");
				}
			}

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.TM_INTERFACE , TRACE_LEVEL.TL_MAX , "ConnectRequest [Return: " + rc + "]");
			}

			Tracer.TraceOut();
			return (rc);
		}

		public bool DisconnectRequest(string invokeId, string fieldbusFrame)
		{
			Tracer.TraceIn();

			bool rc;
			BaseDisconnectInfo DisInfo;

			if (Tracer.IsEnabled)
			{
				Tracer.Params(TRACE_MODULE.TM_INTERFACE , TRACE_LEVEL.TL_MAX , new object[] { invokeId, fieldbusFrame });
			}

			rc = false;

			try
			{
				if (m_bAsyncMode)
				{
					DisInfo = new BaseDisconnectInfo (fieldbusFrame, invokeId);
					rc = this.DTMModule.JobManager.QueueJob (new clsFDTJobDisconnectRequest ("Subdevice DisconnectRequest", _CommJobExecuter, DisInfo));
				}
				else
				{
					rc = HandleIFdtCommunication_DisconnectRequest (invokeId, fieldbusFrame);
				}
			}
			catch(Exception e)
			{
				this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
			}

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.TM_INTERFACE , TRACE_LEVEL.TL_MAX , "DisconnectRequest [Return: " + rc + "]");
			}

			Tracer.TraceOut();
			return (rc);
		}

		public void Abort(string fieldbusFrame)
		{
			if (Tracer.IsEnabled)
			{
				Tracer.TraceIn();
			}

			try
			{
				HandleIFdtCommunication_Abort(fieldbusFrame);
			}
			catch(Exception e)
			{
				this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
			}

			if (Tracer.IsEnabled)
			{
				Tracer.TraceOut();
			}
		}

		public string GetSupportedProtocols()
		{
			if (Tracer.IsEnabled)
			{
				Tracer.TraceIn();
			}

			string strProtocols = "";

			try
			{
				HandleIFdtCommunication_GetSupportedProtocols(ref strProtocols);
			}
			catch(Exception e)
			{
				this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
			}

			if (Tracer.IsEnabled)
			{
				Tracer.TraceOut();
			}
			return (strProtocols);
		}

		public bool TransactionRequest(string invokeId, string fieldbusFrame)
		{
			if (Tracer.IsEnabled)
			{
				Tracer.TraceIn();
			}

			bool rc = false;

			try
			{
				// In async mode both handlers run for one transaction. HandleNew... decides
				// synchronously whether to accept, and only then is the job queued that calls
				// HandleIFdtCommunication_TransactionRequest later. In sync mode only the latter
				// runs.
				if (m_bAsyncMode)
				{
					rc = HandleNewIFdtCommunication_TransactionRequest(invokeId, fieldbusFrame);
					if (rc)
					{
						rc = this.DTMModule.JobManager.QueueJob (new clsFDTJobTransactionRequest ("Subdevice TransactionRequest", _CommJobExecuter, invokeId, fieldbusFrame));
					}
				}
				else
				{
					rc = HandleIFdtCommunication_TransactionRequest(invokeId, fieldbusFrame);
				}
			}
			catch(Exception e)
			{
				this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
			}

			if (Tracer.IsEnabled)
			{
				Tracer.TraceOut();
			}
			return (rc);
		}

		//---------------------INTERNAL FUNCTIONS---------------------


		internal void ConnectionResult(bool bResult)
		{
			BaseChannelConnectInfo	CInfo;
			object		Item;

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.TM_COMM , TRACE_LEVEL.TL_MIN , "Channel: Got connection result (" + bResult.ToString() + ")");
			}


			// Every pending request gets the same result, and the table is emptied afterwards. The
			// lock is held across the child callbacks, so a ConnectRequest parking a new entry
			// waits until this loop ends. For a true result, each request also gets a CommLink
			// through Handle_OnConnectResponse.
			if (this.PendingConnectRequests != null)
			{
				lock (_PendingConnectRequests.SyncRoot)
				{
					foreach(DictionaryEntry item in this.PendingConnectRequests)
					{
						CInfo = (BaseChannelConnectInfo)item.Value;

						if (Tracer.IsEnabled)
						{
							Tracer.Trace(TRACE_MODULE.TM_COMM , TRACE_LEVEL.TL_MIN , "Channel: Handle " + CInfo.InvokeId);
						}

						Item = this.Handle_OnConnectResponse (bResult, CInfo);
					}

					// delete list of pending connect requeste
					PendingConnectRequests.Clear();

				}
			}
		}

		#endregion


		#region IFdtChannel Functions

		protected override void HandleIFdtChannel_GetChannelParameters(string strParameterPath, string strProtocolId, ref string strParams)
		{
			if (Tracer.IsEnabled)
			{
				Tracer.TraceIn();
			}

			XmlDeclaration	xmlDeclaration = null;
			XmlElement		xmlElement = null;
			XmlElement		xmlChannelType = null;
			XmlElement		xmlRoot = null;
			XmlDocument		xmlDoc = new XmlDocument();

			xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", "", "");
			xmlDoc.AppendChild(xmlDeclaration);

			xmlRoot = xmlDoc.CreateElement("FDT");
			xmlRoot.SetAttribute("xmlns", "x-schema:FDTBasicChannelParameterSchema.xml");
			xmlRoot.SetAttribute("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
			xmlRoot = (XmlElement) xmlDoc.AppendChild(xmlRoot);

			xmlElement = xmlDoc.CreateElement("FDTChannelType");
			xmlChannelType = (XmlElement) xmlRoot.AppendChild(xmlElement);

			xmlElement = xmlDoc.CreateElement("fdt", "VersionInformation", "x-schema:FDTDataTypesSchema.xml");
			xmlElement.SetAttribute("name", ChannelName);
			xmlElement.SetAttribute("vendor", DTMModule.Parameter.Vendor);
			xmlElement.SetAttribute("version", DTMModule.AssemblyVersion.ToString(3));
			xmlElement.SetAttribute("date", DTMModule.Parameter.Date.ToString("yyyy-MM-dd"));
			xmlChannelType.AppendChild(xmlElement);

			xmlElement = xmlDoc.CreateElement("FDTBasicChannel");
			// tag and id are set in the fdt namespace, so they serialize as fdt:tag and fdt:id,
			// which SetChannelParameters reads back as @fdt:tag.
			xmlElement.SetAttribute("tag", "x-schema:FDTDataTypesSchema.xml", ChannelTag);
			xmlElement.SetAttribute("id", "x-schema:FDTDataTypesSchema.xml", ChannelName);
			xmlRoot.AppendChild(xmlElement);

			strParams = xmlDoc.InnerXml;

			if (Tracer.IsEnabled)
			{
				Tracer.TraceOut();
			}
		}

		protected override bool HandleIFdtChannel_SetChannelParameters(string strParameterPath, string strProtocolId, string xmlDocument)
		{
			if (Tracer.IsEnabled)
			{
				Tracer.TraceIn();
			}

			bool bResult = false;

			// Protocols not in the list are refused without parsing the document.
			if (SupportsProtocol(strProtocolId))
			{
				XmlSeeker xmlSeeker = new XmlSeeker(xmlDocument);

				try
				{
					// The result is true whenever FDTBasicChannel exists. The tag is optional, and
					// the parameters are marked modified only when a tag was actually taken over.
					XmlNode xmlNode = xmlSeeker.SelectSingleNode("//x:FDT/x:FDTBasicChannel");
					if (xmlNode != null)
					{
						xmlNode = xmlSeeker.SelectSingleNode("//x:FDT/x:FDTBasicChannel/@fdt:tag");
						if (xmlNode != null)
						{
							ChannelTag = xmlNode.InnerText;
							DTMModule.Parameter.SetTransientValidModified();
						}
						bResult = true;
					}
				}
				catch
				{
					bResult = false;
				}
			}

			if (Tracer.IsEnabled)
			{
				Tracer.TraceOut();
			}
			return (bResult);
		}

		#endregion


		#region Helper Functions

    /// <summary>
    /// Registers the CommLink on success and sends the connect response to the child.
    /// </summary>
    /// <param name="bResult"></param>
    /// <param name="CInfo"></param>
    /// <returns></returns>
		protected virtual bool Handle_OnConnectResponse(bool bResult, BaseChannelConnectInfo CInfo)
		{
      // Only a positive result adds a CommLink. A negative result still sends a response to the
      // child, built by the converter with bResult false.
      if (bResult)
      {
        if (Tracer.IsEnabled)
        {
          Tracer.Trace(TRACE_MODULE.TM_COMM , TRACE_LEVEL.TL_MIN , "Channel: Added CommLink " + CInfo.CommRef);
        }

        // Hashtable.Add throws if the CommRef is already linked, and then no response reaches the
        // child.
        AddCommLink (CInfo.CommRef, CInfo);
      }

			String strXML = XMLConverter.ConvertConnectResponse(CInfo, bResult);

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.TM_COMM , TRACE_LEVEL.TL_MIN , "Channel: OnConnectResponse " + CInfo.InvokeId);
				Tracer.Trace(TRACE_MODULE.TM_COMM , TRACE_LEVEL.TL_MAX , strXML);
			}

			// The child is called last, after the link exists, so a child reacting at once already
			// finds its CommRef registered.
			CInfo.Callback.OnConnectResponse(CInfo.InvokeId , strXML);

			return (true);
    }


	protected virtual bool Handle_OnDisconnectResponse(bool bResult, BaseChannelConnectInfo CInfo)
	{
      if (bResult)
      {
        if (Tracer.IsEnabled)
        {
          Tracer.Trace(TRACE_MODULE.TM_COMM , TRACE_LEVEL.TL_MIN , "Channel: Removed CommLink " + CInfo.CommRef);
        }

        // Hashtable.Remove does nothing for an unknown key, so a negative result or a repeated
        // CommRef does not throw.
        RemoveCommLink (CInfo.CommRef);
      }

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.TM_COMM , TRACE_LEVEL.TL_MIN , "Channel: OnDisconnectResponse " + CInfo.InvokeId);
			}

			CInfo.Callback.OnDisconnectResponse (CInfo.InvokeId , XMLConverter.ConvertDisconnectResponse (CInfo, bResult));

			return (true);
    }

		/// <summary>
		/// Null and "" both mean that no topology scan is active.
		/// </summary>
		public bool IsScanning()
		{
			return (m_strScanActive != null && m_strScanActive != string.Empty);
		}


		#endregion


		#region Async Handling

		/// <summary>
		/// Job dispatcher used by the job manager in async mode. The handlers' return values are
		/// ignored, results reach the child only through callbacks, and the method always returns
		/// true. Job types not listed here are ignored.
		/// </summary>
		private bool ExecuteCall (clsAsyncJob Job, bool bSynchronous)
		{
			if (Job is clsFDTJobTransactionRequest)
			{
        clsFDTJobTransactionRequest		Request;

        Request = (clsFDTJobTransactionRequest) Job;
        
        HandleIFdtCommunication_TransactionRequest (Request.InvokeId, Request.FieldbusFrame);
			}
			else if (Job is clsFDTJobConnectRequest)
			{
        clsFDTJobConnectRequest		ConnectJob;

        ConnectJob = (clsFDTJobConnectRequest) Job;
        BaseChannelConnectInfo CInfo = ConnectJob.ChannelConnectInfo;

				// ProtocolId is passed as null, because the protocol was already checked in
				// ConnectRequest before the job was queued.
				HandleIFdtCommunication_ConnectRequest( CInfo.Callback , CInfo.InvokeId , null , CInfo.FieldbusFrameRequest);
			}
			else if (Job is clsFDTJobDisconnectRequest)
			{
        clsFDTJobDisconnectRequest		DisconnectJob;

        DisconnectJob = (clsFDTJobDisconnectRequest) Job;
        BaseDisconnectInfo DisInfo = DisconnectJob.DisconnectInfo;

				HandleIFdtCommunication_DisconnectRequest( DisInfo.InvokeID , DisInfo.FieldbusFrameRequest);
			}

			return (true);
		}

		#endregion
		//
		// Scan Event Handling
		//
		public virtual void OnScanResponse(string strDocument)
		{
			// The event uses the id that is active at the time of the call and then clears it.
			// Overrides must also clear m_strScanActive, or later requests log a discarded scan
			// and IsScanning stays true.
			DTMModule.Events.OnScanResponse(m_strScanActive,strDocument);
			m_strScanActive="";
		}

		//
		// IFDTChannelScan Event Handling
		//
		public virtual bool IFdtChannelScanOnScanResponse(string strDocument)
		{
			bool bRet = false;
			string invokeId = "";

			// The id is read and cleared in one locked step, so each request gets at most one
			// response. A second call finds "" and returns false without raising an event.
			lock (this.m_IFdtChannelScanInvokeIdLock)
			{
				invokeId = this.m_IFdtChannelScanInvokeId;
				this.m_IFdtChannelScanInvokeId = "";
			}
			
			if (invokeId != "")
			{
				IFdtChannelScanOnScanResponse(invokeId,strDocument);
				bRet = true;
			}

			return bRet;
		}

		private void IFdtChannelScanOnScanResponse(string invokeid, string strDocument)
		{
			DTMModule.ScanEvents.OnScanResponse(invokeid,strDocument);
		}

		//
		// **************** IFdtCommunication ************
		//1.0

		#region child handling

		// hash table of communication of all child DTMs 
		// base communication references subtopology references --> can mix them up

		public Hashtable PendingConnectRequests
		{
			get
			{
				return _PendingConnectRequests;
			}
		}

		// hash table of communication of all child DTMs
		// implementation for 1.0		
		// base communication references subtopology references --> can mix them up

		protected void AddCommLink (string CommRef, BaseChannelConnectInfo CInfo)
		{
			// CommRef is the key and must be unique among the open links.
			_ChildDTMs.Add (CommRef, CInfo); 
		}

		protected void RemoveCommLink (string CommRef)
		{
			// An absent CommRef is ignored.
			_ChildDTMs.Remove (CommRef);
		}

		public int NumCommLinks()
		{
			// _ChildDTMs is null only before construction finishes, and 0 is returned then.
			int	iLinks = 0;

			// Note: ChildDTMs ist created within the constructor. Hence the functions
			// can not be called prior to the channel constructor.

			if (_ChildDTMs != null)
			{
				iLinks = _ChildDTMs.Count;
			}

			return (iLinks);
		}

		protected IFdtCommunicationEvents GetCommCallback (string CommRef)
		{
			if (_ChildDTMs.Contains (CommRef))
			{
				// An unknown CommRef gives null rather than throwing.
				return ((BaseChannelConnectInfo) _ChildDTMs[CommRef]).Callback;
			}
			return (null);
		}

		protected BaseChannelConnectInfo GetCommInfo (string CommRef)
		{
			if (_ChildDTMs.Contains (CommRef))
			{
				return ((BaseChannelConnectInfo) _ChildDTMs[CommRef]);
			}
			return (null);
		}

		public void AbortAllCommLinks()
		{
			Hashtable		ClonedCommLinks;
			BaseChannelConnectInfo					CInfo;

			// The links are iterated over a copy, so Handle_AbortCommLink overrides may change
			// _ChildDTMs, for example through RemoveCommLink, without breaking the enumeration.
			ClonedCommLinks = (Hashtable) _ChildDTMs.Clone();

			foreach (DictionaryEntry de in ClonedCommLinks)
			{
				CInfo = (BaseChannelConnectInfo) de.Value;
				try
				{
					Handle_AbortCommLink ((string) de.Key, CInfo);
				}
				catch(Exception e)
				{
					this.Tracer.Exception(TRACE_MODULE.TM_INTERFACE , e);
				}
				// The child is told about the abort even when the override threw, and this always
				// happens after the override has run.
				CInfo.Callback.OnAbort((string) de.Key);
			}

			ClonedCommLinks.Clear();
			// All links are dropped at the end, whatever the overrides removed or kept.
			_ChildDTMs.Clear();
		}

		#endregion

		/// <summary>
		/// Hook run for each link before the child gets OnAbort. Exceptions from it are logged and
		/// do not stop the loop.
		/// </summary>
		public virtual void Handle_AbortCommLink (string strCommRef, ZenbeFen.Communication.BaseChannelConnectInfo CInfo )
		{
		}

		public ZenbeFen.Communication.BaseChannelXMLConverter XMLConverter
		{
			get
			{
				return _XMLConverter;
			}
		}

		protected ZenbeFen.Communication.BaseChannelXMLConverter SetXMLConverter
		{
			set
			{
				_XMLConverter = value;

				// The converter is initialized with the DTM's schema and data paths every time a
				// non-null value is set, so DTMModule must already be available.
				if (_XMLConverter != null)
				{
            _XMLConverter.Initialize (DTMModule.XMLSchemaPath, DTMModule.DtmDataPath);
				}
			}
		}

		public virtual bool OnConnectResponse(BaseTransactionInfo TInfo)
		{
		  return(false);
		}

		public virtual void OnTransactionResponse(	BaseTransactionInfo TInfo		)
		{
		}

		public virtual void OnTransactionBlockStateChange(ZenbeFen.Communication.TransactionBlock TBlock, TBLOCK_STATE blockState)
		{
		}

		public virtual bool OnDisconnectResponse(BaseTransactionInfo TInfo)
		{
      return(false);
		}

		public virtual bool OnAbort(BaseTransactionInfo TInfo)
		{
      return(false);
		}

		public bool SupportsProtocol(string strProtocolId)
		{
			bool bResult = false;

			// The comparison ignores case on both sides. A null strProtocolId throws
			// NullReferenceException.
			strProtocolId = strProtocolId.ToUpper();

			foreach (string item in _SupportedProtocols)
			{
				if (strProtocolId == item.ToUpper())
				{
					bResult = true;
					break;
				}
			}

			return (bResult);
		}


		#region static string accessor
		public static void BuildDTMSupportedProtocolFrame(string strBusCategory, ref string strSupportedProtocol)
		{
			// For strBusCategory "HART" the result has a single empty BusCategory element with
			// busCategory="HART".
			strSupportedProtocol = "<?xml version=\"1.0\"?>"
        + "<FDT xmlns=\"x-schema:DTMProtocolsSchema.xml\" "
        + "xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">"
        + "<fdt:BusCategories>"
        + "<fdt:BusCategory busCategory=\"" + strBusCategory + "\"/>"
        + "</fdt:BusCategories>"
        + "</FDT>";
		}
		#endregion 

#region Private Helpers

    // an indicator for sync, async function calls
    private bool m_bAsyncMode;
		#endregion

		private string[] _SupportedProtocols;

		private ZenbeFen.JobManager.delAsyncJobExecute _CommJobExecuter = null;
		/// <summary>
		/// Keyed by the child's invokeId. The entries stay until ConnectionResult answers them or
		/// the comm module refuses.
		/// </summary>
		private System.Collections.Hashtable _PendingConnectRequests = null;

		//	For a CommMaster with more than one CommLink this list is needed to
		//	remember the relationsship between CommRef and ChildDTM.
		private Hashtable				_ChildDTMs;
		/// <summary>
		/// "" means no topology scan is pending. This slot is separate from
		/// m_IFdtChannelScanInvokeId.
		/// </summary>
		private string					m_strScanActive = "";
    public string IFdtChannelScanInvokeId
    {
      get {return m_IFdtChannelScanInvokeId;}
    }
    private string m_IFdtChannelScanInvokeId = "";
    private object m_IFdtChannelScanInvokeIdLock = null;

		private ZenbeFen.Communication.BaseChannelXMLConverter _XMLConverter = null;


  /// <summary>
  /// IFdtChannelScan request, kept apart from the topology scan in m_strScanActive. Only one
  /// invokeId is pending at a time. A new request replaces the old one, and the old one is answered
  /// with an empty FDT document so its caller is not left waiting. INITIALIZED is not accepted
  /// here, not even for the HART scan id.
  /// </summary>
  public bool ScanRequest(string invokeId, string request)
  {
    bool rc = false;

    if   ((DTMModule.CurrentState == FDT_STATE.FDT_STATE_INTEGRATED) ||
      (DTMModule.CurrentState == FDT_STATE.FDT_STATE_OPEN) ||
      (DTMModule.CurrentState == FDT_STATE.FDT_STATE_READONLY) ||
      (DTMModule.CurrentState == FDT_STATE.FDT_STATE_CHANGED))
    {
      lock (this.m_IFdtChannelScanInvokeIdLock)
      {
        // The new id is stored before the old one is answered, both inside the lock. An
        // IFdtChannelScanOnScanResponse(string) running at the same moment therefore sees the new
        // id and never sends a second answer for the old one.
        string oldInvokeId = m_IFdtChannelScanInvokeId;
        m_IFdtChannelScanInvokeId = invokeId;
        if (oldInvokeId != "")
        {
          if (Tracer.IsEnabled)
          {
            Tracer.Error(TRACE_MODULE.TM_CHANNEL , TRACE_LEVEL.TL_MIN ,
              "IFdtChannelScan->ScanRequest by Frame, while old request was not responded!");
            Tracer.Trace(TRACE_MODULE.TM_CHANNEL , TRACE_LEVEL.TL_MIN ,
              "Old ScanRequest discarded!");
          };
          //discard the old scan request
          this.IFdtChannelScanOnScanResponse(oldInvokeId,("<?xml version=\"1.0\"?>" + "<FDT></FDT>"));
        }
      }
      // The handler runs outside the lock, so it may itself send the response through
      // IFdtChannelScanOnScanResponse(string), which takes the same lock.
      try
      {
        rc = HandleIFdtChannelScan_ScanRequest(invokeId, request);
      }
      catch(Exception e)
      {
        this.Tracer.Exception(TRACE_MODULE.TM_CHANNEL , e);
      }

      // If the handler refuses or throws, the slot is cleared so that CancelAction and a later
      // response do not match a scan that never started.
      if (!rc)
      {
        lock (this.m_IFdtChannelScanInvokeIdLock)
        {
          m_IFdtChannelScanInvokeId = "";
        }
      }

    }
    else
    {
      if (Tracer.IsEnabled)
      {
        Tracer.Error(
          TRACE_MODULE.TM_INTERFACE ,
          TRACE_LEVEL.TL_MIN,
          "ScanRequest rejected due to wrong FDT state");
      }

    }
    return(rc);
  }

    /// <summary>
    /// Overrideable function: The framework will call this function
    /// when FDT Scan OnScanResponse Event handler is called.
    /// By derving a call specialized version of CWChannel you can use this function
    /// to call the specialized oerride version.
    /// </summary>
    /// <param name="invokeId">Id of this request in order to the response.</param>
    /// <returns>True if function is supported for those arguments</returns>
    /// <exception cref="">Refer to source code</exception>
		protected virtual bool HandleIFdtChannelScan_ScanRequest(string invokeId, string request)
		{
			return false;
		}
      
    /// <summary>
    /// Overrideable function: The framework will call this function
    /// when FDT Scan onCancelAction EventHandler is called.
    /// By derving a call specialized version of CWChannel you can use this function
    /// to call the specialized oerride version.
    /// </summary>
    /// <param name="invokeId">Id of this request in order to the response.</param>
    /// <returns>True if function is supported for those arguments</returns>
    /// <exception cref="">Refer to source code</exception>
		protected virtual bool HandleIFdtChannelScan_CancelAction(string invokeId)
		{
			return false;
		}
    
    public bool CancelAction(string invokeId)
    {
      bool rc = false;

      // Only the currently pending IFdtChannelScan id can be cancelled. "" never matches, even
      // when no scan is pending.
      if (invokeId != "" && invokeId==m_IFdtChannelScanInvokeId)
      {
        rc = HandleIFdtChannelScan_CancelAction(invokeId);
      }
      return(rc);
    }

	}
}
