/*
 * Supplies an attribute label that is read through an SDK label module, not from the attribute
 * value. The first initial update publishes a placeholder and requests the module asynchronously.
 * The nested status object then calls StartJob4LabelModule when the request is ready, has failed,
 * or reports -1. When a module is returned, a queued job attaches to it and starts label
 * observation. The module then calls Update(handle, label), which caches the label and publishes
 * it. Later initial updates publish the cached label directly.
 */
using System;
using Types;
using DeviceDriverAccess;
using ZenbeFen.JobManager;
using SDKTypeLibGuid;
using SDKTYPELIBLib;
using SydaTec.DDSDK1;

namespace SydaTec.DDSDK1Manager 
{
	/// <summary>
	/// Observer class for label attribute.
	/// Read out via SDK - LabelModule performed.
	/// </summary>
	[GuidAttr("1421A67C-0942-47b5-8009-AD2260F5F23E")]
	public class CSDKAttrObserverLabelOverLabelModule : SDKAttrObserver, ISDKLabelModuleCB
	{
		protected override void OnInitialUpdate(ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
		{
			// The lock covers the cached label and flag, which the label module callback also
			// writes.
			lock (this)
			{
				// Until a label has arrived, publishes a placeholder and requests the module. Each
				// initial update before the first label makes a new request.
				if (!_bUpdated)
				{
					Update(ModuleData, "Dummy Label");
					((ISDKManager)ObjectObserver.ObserverManager.SDKManager).RequestModule("LabelModule", new LabelModuleAsyncStatus(this));
				}
				else
				{
					// Once a label is cached, it is published both with the module data and
					// without it.
					Update(ModuleData, _strUpdateString);
					Update(_strUpdateString);
				}
			}
		}
		
		/// <summary>
		/// Changes to the attribute value are ignored; the label comes only from the label module.
		/// </summary>
		public override void OnUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
		{
		}

		#region LabelModule Implementation

		/// <summary>
		/// Releases the observation
		/// </summary>
		public void ReleaseLabelModule()
		{
			ReleaseComponents();
		}

		/// <summary>
		/// Update callback for the LabelModule.
		/// </summary>
		/// <param name="iHandle">Attribute identification</param>
		/// <param name="strCurrentLabel">Labe l read from deivce</param>
		public void Update( Int32 iHandle, string strCurrentLabel )
		{
			lock (this)
			{
				// Only callbacks whose handle matches this observer's TLO id are accepted.
				if (ObjectObserver.TLOId == iHandle)
				{
					_bUpdated = true;
					_strUpdateString = strCurrentLabel;
					Update( strCurrentLabel );
				}
			}
		}

		/// <summary>
		/// Relases the COM-Object, stops observation.
		/// </summary>
		private void ReleaseComponents()
		{
			// Observation is stopped before detaching. A value of -1 marks a handle as not held,
			// so repeated calls do nothing.
			if (_LabelModuleObserverHandle != -1)
			{
				_LabelModule.StopObservation( _LabelModuleObserverHandle );
				_LabelModuleObserverHandle = -1;
			}
			if (_LabelModuleHandle != -1)
			{
				_LabelModule.Detach( _LabelModuleHandle );
				_LabelModuleHandle = -1;
			}
		}

		/// <summary>
		/// Triggered by LabelModule controler. This method will start the observation.
		/// </summary>
		/// <param name="asyncStat"></param>
		private void StartJob4LabelModule( LabelModuleAsyncStatus asyncStat )
		{
			// A ready or failed status that comes without a module result does nothing, so the
			// placeholder label stays in place.
			if (asyncStat.Status == enumSDKAsyncStatus.SDK_ASYNC_READY ||
				asyncStat.Status == enumSDKAsyncStatus.SDK_ASYNC_FAILED)
			{
				if (asyncStat.LabelModule!=null)
				{
					_LabelModule = asyncStat.LabelModule;
					((ZenbeFen.JobManager.clsInvokeManager)DTMModule.JobManager).QueueJob( new clsAsyncJob(0,"StartLabelObserver",new delAsyncJobExecute(HandleJob), false) );
				}
			}
			else if ((int)(asyncStat.Status)==-1)
			{
				// A status of -1 publishes an error text in place of the label.
				Update( "Label for Attribute " + ObjectObserver.TLOId+ " not found!");
			}
		}

		/// <summary>
		/// Called by JobManager
		/// </summary>
		/// <param name="job"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		private bool HandleJob( clsAsyncJob job, bool state)
		{
			bool bRet=false;
			// Attaches this object as the callback receiver, then starts observation for this
			// attribute's name and TLO id. The observer handle is written through the out
			// parameter.
			_LabelModuleHandle = _LabelModule.Attach( this, "ObserverLabelOverLabelModule" );
			int iRet = _LabelModule.StartLabelObservation( _LabelModuleHandle, AccessType, ObjectObserver.VarName, "", "", ObjectObserver.TLOId, out _LabelModuleObserverHandle );
			// A non-zero return publishes the not-found text, and the job returns false.
			if (iRet == 0)
			{
				bRet=true;
			}
			else
			{
				Update( "Label for Attribute " + ObjectObserver.TLOId+ " not found!");
			}
			return bRet;
		}

		#endregion

		/// <summary>
		/// Both handles are -1 while they are not held. ReleaseComponents checks them separately.
		/// </summary>
		private SDKTYPELIBLib.ISDKLabelModule _LabelModule = null;
		private int _LabelModuleObserverHandle = -1;
		private int _LabelModuleHandle = -1;
		private bool _bUpdated = false;
		private string _strUpdateString = string.Empty;


		// ***********************************************************************
		//	Implement SDKAsycStatus cb.
		// ***********************************************************************
		private class LabelModuleAsyncStatus : ISDKAsyncStatus
		{
			private object _Result;
			private string _ErrorInformation;
			private enumSDKAsyncStatus _Status = new enumSDKAsyncStatus();
			private CSDKAttrObserverLabelOverLabelModule _Parent;
			public SDKTYPELIBLib.ISDKLabelModule LabelModule
			{
				get
				{
					ISDKLabelModule ret =null;
					// Returns null when the result is not a label module.
					if (_Result is ISDKLabelModule)
					{
						ret = (ISDKLabelModule)_Result;
					}
					return ret;
				}
			}

			#region ISDKAsyncStatus Members

			/// <summary>
			/// Worker and owner data are neither stored nor returned.
			/// </summary>
			public object WorkerData
			{
				get	{return null;}
				set	{}
			}

			public object Result
			{
				get	{return _Result;}
				set	{_Result = value;}
			}

			public object OwnerData
			{
				get	{return null;}
				set	{}
			}

			public string ErrorInformation
			{
				get	{return _ErrorInformation;}
				set	{_ErrorInformation = value;}
			}

			public SDKTYPELIBLib.enumSDKAsyncStatus Status
			{
				get	{return _Status;}
				set
				{
					// Assigning the status is what notifies the parent observer: ready, failed and
					// -1 forward to StartJob4LabelModule, and any other value is only stored.
					_Status = value;
					switch (_Status)
					{
						case enumSDKAsyncStatus.SDK_ASYNC_READY:
						case enumSDKAsyncStatus.SDK_ASYNC_FAILED:
							_Parent.StartJob4LabelModule(this);
							break;
						default:
							if ((int)_Status == -1)
							{
								_Parent.StartJob4LabelModule(this);
							}
							break;
					}
				}
			}
			#endregion

			public LabelModuleAsyncStatus(CSDKAttrObserverLabelOverLabelModule Parent)
			{
				_Parent = Parent;
			}
		}

	}
}
