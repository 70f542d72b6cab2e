/*
 * Keeps named components in a hashtable, hands each one the DTM, communication and business-object
 * modules set by InitializeComponent, and routes the GUI connector callbacks for hosted ActiveX
 * controls to those components. OnInit reads the function id from the FDT call XML. It looks in
 * the DTM function table first and then at each ICompModuleProvider component, and records an
 * InvocationInfo under the invoke id when the function is handled. GetInnerControlGUID then stores
 * the ProgID on that record, and OnInnerControlCreated binds the provider that accepts the control
 * and starts its module. OnPrepareToRelease queues a job whose callback, ExecuteCall, closes the
 * module, drops the record and reports the stop. InitializeComponent must run before AddComponent,
 * and Release clears the shared state only when every component agrees to release.
 */
using System;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Tracer;
using ZenbeFen.JobManager;
using ZenbeFen.JobManager.PacJob;
using ZenbeFen.JobManager.FDTJob;

namespace CyleNor
{
	/// <summary>  This class is a container for all component in the GenericBase module.
	/// A component must only implement the simple IComponent interface and will be managed
	/// then by the ComponentManager.
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class ComponentManager : IComponentManager, CWBASEINTERFACESLib.ICWGUIConnector, CWBASEINTERFACESLib.ICWGUIConnector2
	{
		/// <summary>
		/// The three modules are stored by InitializeComponent and passed on to every component in
		/// AddComponent; all three are set to null after a complete Release.
		/// </summary>
		private CWBaseDTM _DTMModule;
		private CWBaseComm _CommModule;
		private CWBaseBusinessObject _BOModule;
		/// <summary>
		/// Maps a logical component name to its IComponent. Names are unique, because Hashtable.Add
		/// throws on a duplicate key.
		/// </summary>
		private System.Collections.Hashtable _Components;
		/// <summary>
		/// Maps an invoke id to its InvocationInfo. An entry lives from a handled OnInit until
		/// ExecuteCall processes the prepare-to-release job for that id.
		/// </summary>
		private System.Collections.Hashtable _Invocations;

		public ComponentManager()
		{
			_Components = new System.Collections.Hashtable();
			_Invocations = new System.Collections.Hashtable();
		}

		/// <summary>
		/// Must be called before AddComponent, which dereferences _DTMModule to get the tracer and
		/// the resource module.
		/// </summary>
		internal void InitializeComponent(CWBaseDTM DTMModule, CWBaseComm CommModule, CWBaseBusinessObject BOModule)
		{
			_DTMModule = DTMModule;
			_CommModule = CommModule;
			_BOModule = BOModule;
		}

		/// <summary> Release all or as less as possible of its internal states.
		/// If this function returns TRUE, the DD's DLL is ready to be unloaded from memory.
		/// </summary>
		internal bool Release()
		{
			bool retVal = true;
			// Enumerates a clone because components are removed from _Components inside the loop;
			// removing entries from the table being enumerated would make the enumerator throw.
			System.Collections.Hashtable ht_clone = _Components.Clone() as System.Collections.Hashtable;

			foreach(System.Collections.DictionaryEntry entry in ht_clone)
			{
				IComponent pComp = (IComponent)entry.Value;
				// A component that refuses to release stays in the table, so a later Release call
				// asks it again while the released ones are already gone.
				if (pComp.ReleaseComponent())
				{
					_Components.Remove(entry.Key);
				} else {
					retVal = false;
				}
			}
			// The tables and module references are dropped only when all components released.
			// After that, any method that touches _Components or _DTMModule fails with a null
			// reference.
			if (retVal)
			{
				_Invocations.Clear();
				_Invocations = null;
				_Components.Clear();
				_Components = null;
				_DTMModule = null;
				_CommModule = null;
				_BOModule = null;
			}
			return retVal;
		}
		
		/// <summary> Adds a component into the container and initializes it.
		/// </summary> 
		/// <param name="strComponentName">a logical name to the component</param>
		/// <param name="pComponent">pointer to the component</param>
		public void AddComponent(string strComponentName, IComponent pComponent)
		{
			// The component is added before it is initialized, so a duplicate name throws here and
			// the component is never initialized.
			_Components.Add(strComponentName, pComponent);
			pComponent.InitializeComponent(_DTMModule, _CommModule, _BOModule, _DTMModule.Tracer);
			// A component that also implements ICompResource is passed to the DTM resource module
			// through SetResourceManager.
			if (pComponent is ICompResource)
			{
				_DTMModule.Resource.SetResourceManager(pComponent as ICompResource);
			}
		}
		
		/// <summary>Removes a component from the container. The function releases the component.</summary>
		public void RemoveComponent(string strComponentName)
		{
			// Unknown names are ignored. The result of ReleaseComponent is not checked, so the
			// component is removed even when it refuses to release.
			if (_Components.Contains(strComponentName))
			{
				((IComponent)_Components[strComponentName]).ReleaseComponent();
				_Components.Remove(strComponentName);
			}
		}

		/// <summary>Gets a component from the container.</summary>
		public IComponent GetComponent(string strComponentName)
		{
			// Returns null for an unknown name instead of throwing.
			IComponent pComp = null;
			if (_Components.Contains(strComponentName))
			{
				pComp = (IComponent)_Components[strComponentName];
			}			
			return pComp;
		}

		/// <summary>
		/// First callback of the hosting sequence. It returns true only when the DTM function table
		/// or some module provider handles the function id, and only then is the invocation
		/// recorded for the later callbacks.
		/// </summary>
		public bool OnInit(string invokeId, string functionCall)
		{
            bool bHandled = false;
			try
			{
				int iFunctionId = GetFunctionId(functionCall);

                // Tell ActiveX hosting class that a specific ActiveX has been started!
				_DTMModule.ActiveX.ActiveXStarted(invokeId, iFunctionId);

				ICompModuleProvider pModule = null;
                // at first search provided functions of HSLs
                FunctionInfo.FunctionEntry fEntry = _DTMModule.Functions.GetFunctionEntry(iFunctionId);
                // An entry in the function table takes precedence, and the providers are searched
                // only when there is none. In that case the record is created without a provider.
                if (fEntry != null)
                {
                    // found one
                    bHandled = true;
                }
                else
                {
                    // nothing found --> search in modules
                    foreach(System.Collections.DictionaryEntry entry in _Components)
                    {
                        if (entry.Value is ICompModuleProvider)  // support GUI ?
                        {
                            pModule = (ICompModuleProvider)entry.Value;
                            if (pModule.IsHandlingFunction(iFunctionId))
                            {
                                // found one
                                bHandled = true;
                                break;
                            }
                        }
                    }
                }
                if (bHandled)
                {
				    // The record starts with an empty ProgID and no provider; GetInnerControlGUID
				    // and OnInnerControlCreated fill these in. A repeated invokeId makes Add
				    // throw, and the catch turns that into false.
				    _Invocations.Add(invokeId, new InvocationInfo(iFunctionId, invokeId, "", null));
                }
			}
			catch(Exception exc)
			{
				// Any exception, including a malformed call XML or a non-numeric function id,
				// makes OnInit return false.
				_DTMModule.Tracer.Exception((int)TRACE_MODULE.TRACE_ACTIVEX_HOSTING, exc);
				bHandled = false;
			}
			_DTMModule.Tracer.Trace((int)TRACE_MODULE.TRACE_ACTIVEX_HOSTING, (int)TRACE_LEVEL.TRACE_LEVEL_API, "Init returns " + bHandled.ToString());
			return bHandled;
		}

		/// <summary>
		/// Unlike OnInit, the providers are searched even when the function table has an entry, so
		/// the inner ProgID of a provider that handles the function overrides the ProgID from the
		/// table.
		/// </summary>
		public string GetInnerControlGUID(string invokeId, string functionCall)
		{
			string strProgId = null;
			try 
			{
				int iFunctionId = GetFunctionId(functionCall);

                FunctionInfo.FunctionEntry fEntry;
                ICompModuleProvider pModule = null;

                // at first search GUID of provided functions of HSLs
                if ((fEntry = _DTMModule.Functions.GetFunctionEntry(iFunctionId)) != null)
                {
                    strProgId = fEntry.ProgID;
                }
                // at now search in modules for the ProgId
                foreach(System.Collections.DictionaryEntry entry in _Components)
                {
                    if (entry.Value is ICompModuleProvider)  // support GUI ?
                    {
                        pModule = (ICompModuleProvider)entry.Value;
                        if (pModule.IsHandlingFunction(iFunctionId))
                        {
                            strProgId = pModule.GetInnerProgID(iFunctionId);
                            break;
                        }
                    }
                }
                // The ProgID is stored only when OnInit recorded this invocation; otherwise it is
                // only returned.
                if (_Invocations.Contains(invokeId))
                {
                    ((InvocationInfo)_Invocations[invokeId]).ProgId = strProgId;
                }
			}
			catch(Exception exc)
			{
				_DTMModule.Tracer.Exception((int)TRACE_MODULE.TRACE_ACTIVEX_HOSTING, exc);
				// Any exception makes the method return null.
				strProgId = null;
			}
			_DTMModule.Tracer.Trace((int)TRACE_MODULE.TRACE_ACTIVEX_HOSTING, (int)TRACE_LEVEL.TRACE_LEVEL_API, "GetInnerControlGuid returns " + strProgId);
			return strProgId;
		}

		/// <summary>
		/// The provider is chosen by the created control object, not by the function id. The first
		/// provider whose IsHandlingControl accepts the control is used, and it is started only
		/// when OnInit registered the invokeId. Storing the provider on the record lets ExecuteCall
		/// close the same module later.
		/// </summary>
		public void OnInnerControlCreated(string invokeId, object ctlInner)
		{
			try
			{
                ICompModuleProvider pProvider = null;
                foreach(System.Collections.DictionaryEntry entry in _Components)
                {
                    if (entry.Value is ICompModuleProvider)  // support GUI ?
                    {
                        pProvider = (ICompModuleProvider)entry.Value;
                        if (pProvider.IsHandlingControl(ctlInner))
                        {
                            if (_Invocations.Contains(invokeId))
                            {
                                InvocationInfo pInfo = (InvocationInfo)_Invocations[invokeId];
                                pInfo.ModuleProvider = pProvider;
                                pProvider.StartActiveXModule(pInfo.ProgId, pInfo.Functionid, pInfo.InvokeId, ctlInner);
                            }
                            break;
                        }
                    }
                }
			}
			catch(Exception exc)
			{
				_DTMModule.Tracer.Exception((int)TRACE_MODULE.TRACE_ACTIVEX_HOSTING, exc);
			}
		}
		
		/// <summary>
		/// The release work is deferred to the job manager, and the method reports true at once;
		/// ExecuteCall does the actual work when the job runs.
		/// </summary>
		public bool OnPrepareToRelease(string invokeId)
		{
			bool retVal = true;
            ((clsInvokeManager)_DTMModule.JobManager).QueueJob(new clsPacJobOnPrepareToRelease(invokeId, new delAsyncJobExecute(ExecuteCall)));
			
			return retVal;
		}
		
		/// <summary>
		/// The container error is only traced; it does not change any invocation state.
		/// </summary>
		public void OnError(string invokeId, string Message)
		{
			// notify for sure the error from the ActiveX.
			_DTMModule.Tracer.Error((int)TRACE_MODULE.TRACE_ACTIVEX_HOSTING, (int)TRACE_LEVEL.TRACE_LEVEL_API,"GUIContainer sends: " + Message);
		}

		public void SetGuiInformer(string invokeId, CWBASEINTERFACESLib.ICWGUIInformer pInformer)
		{
			// The informer is forwarded under its invoke id to the ActiveX host.
			_DTMModule.ActiveX.SetGUIContainer(invokeId, pInformer);
		}

        /// <summary>
        /// Each module provider adds its own functions to the same FunctionInfo, in hashtable
        /// enumeration order.
        /// </summary>
        internal void GetFunctions(ref FunctionInfo FuncInfo)
        {
            ICompModuleProvider pModule = null;
            foreach(System.Collections.DictionaryEntry entry in _Components)
            {
                if (entry.Value is ICompModuleProvider)  // support GUI ?
                {
                    pModule = (ICompModuleProvider)entry.Value;
                    pModule.GetFunctions(ref FuncInfo);
                }
            }
        }

        /// <summary>
        /// Only the first provider that claims the function is asked. If it returns a null ProgID,
        /// the search stops with false and strProgId is left null, without trying other providers.
        /// </summary>
        internal bool GetGUIContainerProgId(int iFunctionId, ref string strProgId)
        {
            bool bFound = false;
            ICompModuleProvider pModule = null;
            foreach(System.Collections.DictionaryEntry entry in _Components)
            {
                if (entry.Value is ICompModuleProvider)  // GUI ?
                {
                    pModule = (ICompModuleProvider)entry.Value;
                    // first try to identify, then provide the ProgId
                    if (pModule.IsHandlingFunction(iFunctionId))
                    {
                        strProgId = pModule.GetOuterProgID(iFunctionId);
                        if (strProgId == null)
                        {
                            break;
                        }
                        bFound = true;
                        break;
                    }
                }
            }
            return bFound;
        }

        /// <summary>
        /// Same search as GetGUIContainerProgId: if the first provider that claims the function
        /// returns a null GUID, the search stops with false.
        /// </summary>
        internal bool GetGUIContainerGuid(int iFunctionId, ref string strGuid)
        {
            bool bFound = false;
            ICompModuleProvider pModule = null;
            foreach(System.Collections.DictionaryEntry entry in _Components)
            {
                if (entry.Value is ICompModuleProvider)  // GUI ?
                {
                    pModule = (ICompModuleProvider)entry.Value;
                    // first try to identify, then provide the Guid
                    if (pModule.IsHandlingFunction(iFunctionId))
                    {
                        strGuid = pModule.GetOuterGuid(iFunctionId);
                        if (strGuid == null)
                        {
                            break;
                        }
                        bFound = true;
                        break;
                    }
                }
            }
            return bFound;
        }

        /// <summary>
        /// Each persistent component's bytes are written under the key strPrefix plus the component
        /// name. LoadPersistentData reads the same keys and parses them with
        /// ConvertStringToByteArray.
        /// </summary>
        internal void SavePersistentData(string strPrefix, System.Resources.ResXResourceWriter resWriter)
        {
            ICompPersistency pPersistent = null;
            foreach(System.Collections.DictionaryEntry entry in _Components)
            {
                if (entry.Value is ICompPersistency)
                {
                    pPersistent = (ICompPersistency)entry.Value;
                    byte[] data = pPersistent.GetPersistentData();
                    resWriter.AddResource(strPrefix + (string)entry.Key, BaseFunctions.ConvertByteArrayToString(data));
                }
            }
        }

        internal void LoadPersistentData(string strPrefix, System.Collections.Hashtable dataDict)
        {
            ICompPersistency pPersistent = null;
            object data;
            string strData;
            byte[] byteData;
            foreach(System.Collections.DictionaryEntry entry in _Components)
            {
                if (entry.Value is ICompPersistency)
                {
                    // Components that have no stored entry are not called and keep their current
                    // data.
                    data = _DTMModule.GetEntry(dataDict, strPrefix + (string)entry.Key, null);
                    if (data != null)
                    {
                        pPersistent = (ICompPersistency)entry.Value;
                        // The stored entry is cast to string; a value of any other type throws
                        // InvalidCastException.
                        strData = (string)data;
                        byteData = ConvertStringToByteArray(strData);
                        pPersistent.SetPersistentData(byteData);
                    }
                }
            }
        }

        /// <summary>
        /// Parses two hexadecimal digits per byte: "0AFF" has length 4, which gives 2 bytes, 0x0A
        /// and 0xFF. A null string or an odd length returns null, and an empty string gives an
        /// empty array. A non-hex character makes Convert.ToByte throw.
        /// </summary>
        public byte[] ConvertStringToByteArray(string str)
        {
            byte[] byteArray = null;
            int nCharCount = 0;
            if (str != null)
            {
                nCharCount = str.Length;
                if (nCharCount >= 0 && nCharCount%2 == 0)
                {
                    nCharCount /= 2;
                    byteArray = new byte[nCharCount];
                    for (int i = 0; i < nCharCount; i++)
                    {
                        byteArray[i] = Convert.ToByte(str.Substring(i*2, 2), 16);
                    }
                }
            }
            return byteArray;
        }

        /// <summary>
        /// Returns -1 when the call XML has no functionId attribute. A non-numeric attribute makes
        /// Convert.ToInt32 throw, which the callers catch.
        /// </summary>
        private int GetFunctionId(string strFunctionCall)
        {
            int iFunctionId = -1;
            // access the xmlSource of functionCall, e. g. via the class infrastructure...
            XmlSeeker FdtCall = new XmlSeeker(strFunctionCall);
            System.Xml.XmlNode pFdtNode = FdtCall.SelectSingleNode("//x:FDT//x:FDTFunctionCall/@func:functionId");
            if (pFdtNode != null)
            {
                iFunctionId = Convert.ToInt32(pFdtNode.InnerText);
            }
            return iFunctionId;
        }

		/// <summary>
		/// Callback of the job queued by OnPrepareToRelease. Jobs of any other type are left alone
		/// and return false.
		/// </summary>
		private bool ExecuteCall(clsAsyncJob Job, bool bSynchronous)
		{
			bool retVal = false;
			if (Job is clsPacJobOnPrepareToRelease)
			{
				string invokeId = ((clsPacJobOnPrepareToRelease)Job).InvokeId;
                if (_Invocations.Contains(invokeId))
                {
                    ICompModuleProvider pModule = null;
                    InvocationInfo pInfo = (InvocationInfo)_Invocations[invokeId];
                    pModule = pInfo.ModuleProvider;
                    // The provider is null when OnInnerControlCreated never matched a control, or
                    // when the function table handled the call; then only the record is removed.
                    if (pModule != null)
                    {
                        pModule.CloseActiveXModule(pInfo.Functionid, pInfo.InvokeId);
                    }
			        _Invocations.Remove(invokeId);
                }


                // Tell ActiveX hosting class that a specific ActiveX has been stopped!
				_DTMModule.ActiveX.ActiveXStopped(invokeId);

				// Sending PacEvent OnApplicationClosed to FDT
				_DTMModule.Events.OnApplicationClosed(invokeId);

				// When a release of the DTM was already requested and this was the last open
				// control, a DTM-level prepare-to-release job is queued. The DTM release therefore
				// waits until all hosted controls are closed.
				if (_DTMModule.ReleaseCalled && _DTMModule.ActiveX.NumberOfOpenControls() == 0)
				{
					((clsInvokeManager)_DTMModule.JobManager).QueueJob(new clsFDTJobPrepareToRelease(_DTMModule.FdtJobExecuter));
				}
				retVal = true;
			}
			return retVal;
		}

        /// <summary>
        /// Record for one hosted invocation. The function id and invoke id are fixed at creation,
        /// while the ProgId and ModuleProvider are filled in later by the hosting callbacks.
        /// </summary>
        internal class InvocationInfo
        {
            private int _iFunctionId;
            private string _strInvokeId;
            private string _strProgId;
            private ICompModuleProvider _pModuleProvider;

            public int Functionid
            {
                get {return _iFunctionId;}
            }
            
            public string InvokeId
            {
                get {return _strInvokeId;}
            }
            
            public string ProgId
            {
                get {return _strProgId;}
                set {_strProgId = value;}
            }

            public ICompModuleProvider ModuleProvider
            {
                get {return _pModuleProvider;}
                set {_pModuleProvider = value;}
            }

            public InvocationInfo(int iFunctionId, string strInvokeId, string strProgId, ICompModuleProvider pModuleProvider)
            {
                _iFunctionId = iFunctionId;
                _strInvokeId = strInvokeId;
                _strProgId = strProgId;
                _pModuleProvider = pModuleProvider;
            }
        }
    }
}
