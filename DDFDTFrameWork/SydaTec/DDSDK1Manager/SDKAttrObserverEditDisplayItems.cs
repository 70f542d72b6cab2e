/*
 * Builds one table from two reference lists: the observed attribute's value, which holds the
 * editable items, and a display-items list that this observer starts observing itself. Every
 * callback only queues a job on the module's job manager, and ExecuteCall does the work. The flag
 * `_bObserverEnabled`, which only the enable and disable jobs set, decides whether update jobs
 * recompute anything. An update job that runs while the flag is false is dropped and never
 * replayed. Disabling also stops the display-items observation, so the next update starts it
 * again.
 */
using System;
using Types;
using DeviceDriverAccess;
using SDKTypeLibGuid;
using SDKTYPELIBLib;
using SydaTec.DDSDK1;
using ZenbeFen.JobManager;

namespace SydaTec.DDSDK1Manager
{
	/// <summary>
	/// Observation class for a editable/display item list
	/// </summary>
	[GuidAttr("0EC66BA0-036A-4e86-9271-57B0E4625EA9")]
	public class CSDKAttrObserverEditDisplayItems : SDKAttrObserver
	{
		/// <summary>
		/// One delegate is reused for every queued job, so all job kinds end up in ExecuteCall.
		/// </summary>
		ZenbeFen.JobManager.delAsyncJobExecute _JobExecuter;
		bool _bObserverEnabled = false;
		/// <summary>
		/// Zero means the display-items attribute is not being observed. PrepareDisplayItems and
		/// the disable job both rely on this value.
		/// </summary>
		int _iAttrIdDisplayItems = 0;
		/// <summary>
		/// The editable list is replaced by update jobs and the display list by single-update jobs.
		/// CalculateUpdate returns null until both have been set.
		/// </summary>
		IAttrValueReferenceList _EditableItems = null;
		IAttrValueReferenceList _DisplayItems = null;

		public CSDKAttrObserverEditDisplayItems()
		{
			_JobExecuter = new delAsyncJobExecute(this.ExecuteCall);
		}
		
		/// <summary>
		/// Method for handling the first time access to the attribute.
		/// </summary>
		protected override void OnInitialUpdate(ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
		{
			((ZenbeFen.JobManager.clsInvokeManager)base.DTMModule.JobManager).QueueJob(new SDKJobObserverCalculateUpdate(ModuleData, newValue, 0, "ObserverCalculateUpdate", _JobExecuter));
		}
		/// <summary>
		/// Event function, which is called, whenever the value of the observed attribute is changing.
		///</summary>
		///<param name="byFlags">Attribute's status flags. E.g. list update or reload list.</param>
		///<param name="enFlags">Parameter status flags. E.g. enumeration update.</param>
		///<param name="iAttributeId">Attribute's Id. This information can be used for setting or
		///				changing parameters.</param>
		public override void OnUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
		{
			((ZenbeFen.JobManager.clsInvokeManager)DTMModule.JobManager).QueueJob(new SDKJobObserverCalculateUpdate(null, newValue, 0, "ObserverCalculateUpdate", this._JobExecuter));
		}

		protected override void OnEnabling()
		{
			((ZenbeFen.JobManager.clsInvokeManager)DTMModule.JobManager).QueueJob(new CSDKJobOnEnableCommonAttribute(true, 0, "OnEnableCommonAttribute", this._JobExecuter));	
		}

		protected override void OnDisabling()
		{
			((ZenbeFen.JobManager.clsInvokeManager)DTMModule.JobManager).QueueJob(new CSDKJobOnEnableCommonAttribute(false, 0, "OnEnableCommonAttribute", this._JobExecuter));	
		}

		/// <summary>
		/// Callback passed to StartObserve for the display-items attribute. It must be the same
		/// method that StopObserve later receives.
		/// </summary>
		public void OnDisplayItemUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
		{
			((ZenbeFen.JobManager.clsInvokeManager)DTMModule.JobManager).QueueJob(new SDKJobObserverCalculateSingleUpdate(newValue, byFlags, iAttributeId,0, "ObserverCalculateSingleUpdate", this._JobExecuter));

		}

		private void PrepareDisplayItems()
		{
			// Starts observing only once per enabled period. The disable job resets the id to zero
			// so observation restarts after re-enabling.
			if (_iAttrIdDisplayItems == 0)
			{
				_iAttrIdDisplayItems = DDCDeviceDriver.GetTLOAttributeId(ObjectObserver.TLOId, (short)eTLOTags.eTLOTag_DisplayItems);
				tAttributeFlags byFlags;
				tParamFlags enFlags;
				// The online or offline index follows the access type: INIT reads online and any
				// other type reads offline. The same rule is used for StopObserve.
				_DisplayItems = (IAttrValueReferenceList)DDCDeviceDriver.StartObserve(_iAttrIdDisplayItems, (AccessType == enumSDKAccessType.SDK_ACCESS_INIT) ? eOnOfflineIdx.eOnline : eOnOfflineIdx.eOffline, new tObserverCallBack(this.OnDisplayItemUpdate), out byFlags, out enFlags);
			}
		}

		/// <summary>
		/// Computation of the combined data of editable and display item list.
		/// </summary>
		/// <returns>The calculation in a 3xn - array</returns>
		private object CalculateUpdate()
		{
			int max = 0;
			object[,] ret = null;
			// If either list is missing, the method returns null and the callers skip publishing.
			if ((_EditableItems != null) && (_DisplayItems != null))
			{
				// First pass counts the active items in both lists to size the array. The second
				// pass fills it in the same order.
				int c = _EditableItems.GetItemCount();
				for (ushort index = 0; index < c; index++)
				{
					enumSDKAccessType ast = AccessType;
					eOnOfflineIdx bOnline = (ast == enumSDKAccessType.SDK_ACCESS_INIT) ? eOnOfflineIdx.eOnline : eOnOfflineIdx.eOffline;
					tListItemFlags flags =  _EditableItems.GetItem_Flags(index, DDCDeviceDriver, bOnline);
		 
					if ((flags & tListItemFlags.eListFlagActive) > 0)
					{
						max++;
					}
				}

				c = _DisplayItems.GetItemCount();
				for (ushort iDisp = 0; iDisp < c; iDisp++)
				{
					enumSDKAccessType ast = AccessType;
					eOnOfflineIdx bOnline = (ast == enumSDKAccessType.SDK_ACCESS_INIT) ? eOnOfflineIdx.eOnline : eOnOfflineIdx.eOffline;
					tListItemFlags flags =  _DisplayItems.GetItem_Flags(iDisp, DDCDeviceDriver, bOnline);
		 
					if ((flags & tListItemFlags.eListFlagActive) > 0)
					{
						max++;
					}
				}

				// Example: 3 editable items with 2 active and 2 display items with 1 active give a
				// 3×3 array. Rows 0 and 1 are editable entries and row 2 is a display entry.
				ret = new object[max, 3];
				// The counter is reused as the next row to write.
				max = 0;

				c = _EditableItems.GetItemCount();
				for (ushort index = 0; index < c; index++)
				{
					enumSDKAccessType ast = AccessType;
					eOnOfflineIdx bOnline = (ast == enumSDKAccessType.SDK_ACCESS_INIT) ? eOnOfflineIdx.eOnline : eOnOfflineIdx.eOffline;
					tListItemFlags flags =  _EditableItems.GetItem_Flags(index, DDCDeviceDriver, bOnline);
		 
					if ((flags & tListItemFlags.eListFlagActive) > 0)
					{
						string attributeName = _EditableItems.GetItemAttribute_Name(index);
						// Each row holds the name in column 0, the kind from GetItemKind in column
						// 1, and the display type as an int in column 2.
						ret[max,0] = attributeName;
						ret[max,1] = GetItemKind(_EditableItems.GetItemAttribute_Kind(index));
						ret[max,2] = (int)DisplayType.eEditable;
						max++;
					}
				}

				c = _DisplayItems.GetItemCount();
				for (ushort iDisp = 0; iDisp < c; iDisp++)
				{
					enumSDKAccessType ast = AccessType;
					eOnOfflineIdx bOnline = (ast == enumSDKAccessType.SDK_ACCESS_INIT) ? eOnOfflineIdx.eOnline : eOnOfflineIdx.eOffline;
					tListItemFlags flags =  _DisplayItems.GetItem_Flags(iDisp, DDCDeviceDriver, bOnline);
		 
					if ((flags & tListItemFlags.eListFlagActive) > 0)
					{
						string attributeName = _DisplayItems.GetItemAttribute_Name(iDisp);
						ret[max,0] = attributeName;
						ret[max,1] = GetItemKind(_DisplayItems.GetItemAttribute_Kind(iDisp));
						ret[max,2] = (int)DisplayType.eDisplay;
						max++;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Execute method for the writing asynchronous jobs.
		/// </summary>
		/// <param name="Job">Job information</param>
		/// <param name="bSynchronous">Called synchronous/asychronous.</param>
		/// <returns>False if called synchronous.</returns>
		private bool ExecuteCall(ZenbeFen.JobManager.clsAsyncJob Job, bool bSynchronous)
		{
			bool bRet = false;
			if (Job is SDKJobObserverCalculateUpdate)
			{
                if (_bObserverEnabled)
				{
					SDKJobObserverCalculateUpdate item = Job as SDKJobObserverCalculateUpdate;
					if (item.UpdateValue is IAttrValueReferenceList)
					{
						_EditableItems = (IAttrValueReferenceList)item.UpdateValue;

						// Display items are prepared after the editable list is stored, so both
						// lists can be present when CalculateUpdate runs.
						PrepareDisplayItems();

						object oUpdateValue = CalculateUpdate();
						if (oUpdateValue != null)
						{
							// An initial-update job carries the module data and is published with
							// it. An ordinary update job carries null and is published without it.
							if (item.Module!= null)
							{
								Update(item.Module, oUpdateValue);
							}
							else
							{
								Update(oUpdateValue);
							}
						}
					}
				}
				bRet = true;
			}
			else if (Job is SDKJobObserverCalculateSingleUpdate)
			{
				if (_bObserverEnabled)
				{
					SDKJobObserverCalculateSingleUpdate item = Job as SDKJobObserverCalculateSingleUpdate;
					if (item.UpdateValue is IAttrValueReferenceList)
					{
						// A display-list change reuses the last editable list and is always
						// published without module data.
						_DisplayItems = (IAttrValueReferenceList)item.UpdateValue;

						object oUpdateValue = CalculateUpdate();
						if (oUpdateValue != null)
						{
							Update(oUpdateValue);
						}
					}
				}
				bRet = true;
			}
			else if (Job is CSDKJobOnEnableCommonAttribute)
			{
				CSDKJobOnEnableCommonAttribute targetJob = Job as CSDKJobOnEnableCommonAttribute;

				if (targetJob.RequestToEnableObserver)
				{
					_bObserverEnabled = true;
					// The flag is set before the base enabling so that update jobs processed
					// afterward are no longer discarded.
					base.OnEnabling();
				}
				else
				{
					_bObserverEnabled = false;
					// Stops the display-items observation with the same callback and on/offline
					// index used to start it.
					if (_iAttrIdDisplayItems != 0)
					{
						DDCDeviceDriver.StopObserve(_iAttrIdDisplayItems, (AccessType == enumSDKAccessType.SDK_ACCESS_INIT) ? eOnOfflineIdx.eOnline : eOnOfflineIdx.eOffline, new tObserverCallBack(this.OnDisplayItemUpdate));
						_iAttrIdDisplayItems = 0;
					}
					base.OnDisabling();
				}
				bRet = true;
			}
			// True for the three job kinds handled here and false for any other job.
			return bRet;
		}
    }
}
