/*
 * Keeps the minimum and maximum values of every valid range item of a range attribute and
 * publishes them as one flat array [min0, max0, min1, max1, ...]. Each incoming event (initial
 * update, update, a change of one min or max attribute, enabling and disabling) is only queued as
 * a job on the module's job manager and then handled in ExecuteCall. As a result, _Ranges,
 * _ObserveAttributes and _bObserverEnabled are changed only on that path. A full update rebuilds
 * the list of min/max attribute ids and re-registers OnRangeAttributeUpdate on them when the list
 * changed. A later change of one of those attributes patches its slot and republishes. Update jobs
 * handled while disabled are dropped.
 */
using System;
using Types;
using ZenbeFen.JobManager;
using SDKTYPELIBLib;
using DeviceDriverAccess;

namespace SydaTec.DDSDK1Manager
{
    public class SDKAttrObserverRanges : SDKAttrObserver
    {
        /// <summary>
        /// This is the delegate to ExecuteCall that every queued job carries as its executer; one
        /// instance is created in the constructor and reused.
        /// </summary>
        private delAsyncJobExecute _JobRangeExecuter;

        /// <summary>
        /// Holds the min/max values in the same order as _ObserveAttributes, slot for slot. It
        /// holds two null slots when the first full update finds no valid range item.
        /// </summary>
        private Object[] _Ranges = null;
        /// <summary>
        /// Holds the observed min and max attribute ids in pairs. It is null before the first full
        /// update and again after disabling.
        /// </summary>
        private int[] _ObserveAttributes = null;

        /// <summary>
        /// Only the enable/disable job sets or clears this flag; update and single-update jobs do
        /// nothing while it is false.
        /// </summary>
        private bool _bObserverEnabled = false;

        public SDKAttrObserverRanges()
        {
            _JobRangeExecuter = new delAsyncJobExecute(ExecuteCall);
        }

        /// <summary>
        /// The module data travels inside the job so that ExecuteCall can address this initial
        /// result to that module.
        /// </summary>
        protected override void OnInitialUpdate(ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            ((clsInvokeManager)DTMModule.JobManager).QueueJob(new SDKJobObserverCalculateUpdate(ModuleData, newValue, 0, "ObserverCalculateUpdate", _JobRangeExecuter));
        }

        /// <summary>
        /// A null module marks the job as a plain update, which ExecuteCall publishes without
        /// module data.
        /// </summary>
        public override void OnUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            ((clsInvokeManager)DTMModule.JobManager).QueueJob(new SDKJobObserverCalculateUpdate(null, newValue, 0, "ObserverCalculateUpdate", _JobRangeExecuter));
        }

        /// <summary>
        /// This is the callback registered on each min and max attribute. It only queues a job
        /// carrying the changed attribute id and its flags.
        /// </summary>
        private void OnRangeAttributeUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx byOnline)
        {
            ((clsInvokeManager)DTMModule.JobManager).QueueJob(new SDKJobObserverCalculateSingleUpdate(newValue, byFlags, iAttributeId, 0, "ObserverCalculateSingleUpdate", _JobRangeExecuter));
        }

        /// <summary>
        /// Enabling is deferred as well: the flag and base.OnEnabling are set inside ExecuteCall.
        /// </summary>
        protected override void OnEnabling()
        {
            ((clsInvokeManager)DTMModule.JobManager).QueueJob(new CSDKJobOnEnableCommonAttribute(true, 0, "OnEnableCommonAttribute", _JobRangeExecuter));
        }

        /// <summary>
        /// The disabling job clears the flag and stops observing every min and max id before it
        /// calls base.OnDisabling.
        /// </summary>
        protected override void OnDisabling()
        {
            ((clsInvokeManager)DTMModule.JobManager).QueueJob(new CSDKJobOnEnableCommonAttribute(false, 0, "OnEnableCommonAttribute", _JobRangeExecuter));
        }

        /// <summary>
        /// Returns true only when _Ranges may be published. It counts the valid range items, builds
        /// their min/max id pairs and, when those ids differ from the observed ones, swaps the
        /// registrations and reads fresh values. When the ids are unchanged, it returns true if at
        /// least one item is valid and leaves _Ranges as earlier updates left it. A value that is
        /// not an IAttrValueRange returns false.
        /// </summary>
        private bool calculateUpdateValue(IAttributeValueBase newValue)
        {
            IAttrValueRange pcAttributeRange = newValue as IAttrValueRange;
            tAttributeFlags attrFlags = 0;
            bool bAttributesValid = false;

            if (pcAttributeRange != null)
            {
                //Get all valid range attribute Ids 
                ushort itemCount = pcAttributeRange.GetItemCount();
                ushort i = 0;
                ushort usnValidItems = 0;
                for (i = 0; i < itemCount; i++)
                {
                    // Here the online or offline index is chosen by testing for plant access:
                    // plant reads offline and any other access reads online.
                    if ((pcAttributeRange.GetItem_Flags(i, DDCDeviceDriver, AccessType == enumSDKAccessType.enumSDKAccessTypePlant ? eOnOfflineIdx.IDX_OFFLINE : eOnOfflineIdx.IDX_ONLINE) & tListItemFlags.LIF_Valid) > 0)
                    {
                        usnValidItems++;
                    }
                }

                // Two ids are stored per valid item: the even slot holds the minimum id and the
                // odd slot the maximum id. For example, 2 valid items give [min0, max0, min1,
                // max1], and no valid item gives length 0.
                int[] valideIDs = new int[usnValidItems * 2];
                if (usnValidItems > 0)
                {
                    // The count is reset and reused as the write index for the pairs; after this
                    // loop it equals the valid count again, which the registration below relies
                    // on.
                    usnValidItems = 0;
                    bAttributesValid = true;
                    //Build new array
                    for (i = 0; i < itemCount; i++)
                    {
                        if ((pcAttributeRange.GetItem_Flags(i, DDCDeviceDriver, AccessType == enumSDKAccessType.enumSDKAccessTypePlant ? eOnOfflineIdx.IDX_OFFLINE : eOnOfflineIdx.IDX_ONLINE) & tListItemFlags.LIF_Valid) > 0)
                        {
                            valideIDs[usnValidItems * 2] = pcAttributeRange.GetMinimumAttributeId(i);
                            valideIDs[usnValidItems * 2 + 1] = pcAttributeRange.GetMaximumAttributeId(i);
                            usnValidItems++;
                        }
                    }
                }

                // Registrations change only when the id list changes, so repeated updates with the
                // same ranges neither stop nor restart observation.
                if (areArraysDifferent(_ObserveAttributes, valideIDs))
                {
                    //Deregister old ones
                    if (_ObserveAttributes != null)
                    {
                        foreach (int iAttributeId in _ObserveAttributes)
                        {
                            DDCDeviceDriver.StopObserve(iAttributeId, AccessType == enumSDKAccessType.enumSDKAccessTypePlant ? eOnOfflineIdx.IDX_OFFLINE : eOnOfflineIdx.IDX_ONLINE, OnRangeAttributeUpdate);
                        }
                        _ObserveAttributes = null;
                    }
                    _ObserveAttributes = valideIDs;
                    
                    //Resgister new ones
                    if (usnValidItems > 0)
                    {
                        // One slot per id means an attribute's position in _ObserveAttributes is
                        // also its index in _Ranges, which calculateSingleUpdateValue relies on.
                        _Ranges = new Object[usnValidItems * 2];
                        for (i = 0; i < usnValidItems; i++)
                        {
                            // StartObserve registers the callback and returns the current value. A
                            // null result or a VAR_NotImplemented flag makes the whole update
                            // invalid. Once that happens, the remaining ids are still registered
                            // but their values are not stored.
                            IAttrValueSingleValueBase attrValueMin = DDCDeviceDriver.StartObserve(_ObserveAttributes[i * 2], AccessType == enumSDKAccessType.enumSDKAccessTypePlant ? eOnOfflineIdx.IDX_OFFLINE : eOnOfflineIdx.IDX_ONLINE, OnRangeAttributeUpdate, out attrFlags, out tParamFlags arrayAttributeFlagsMin) as IAttrValueSingleValueBase;

                            if (attrValueMin != null)
                            {
                                bAttributesValid &= ((attrFlags & tAttributeFlags.VAR_NotImplemented) == 0);
                                if (bAttributesValid)
                                {
                                    _Ranges[i * 2] = attrValueMin.GetValueAnyType();
                                }
                            }
                            else
                            {
                                bAttributesValid = false;
                            }

                            IAttrValueSingleValueBase attrValueMax = DDCDeviceDriver.StartObserve(_ObserveAttributes[i * 2 + 1], AccessType == enumSDKAccessType.enumSDKAccessTypePlant ? eOnOfflineIdx.IDX_OFFLINE : eOnOfflineIdx.IDX_ONLINE, OnRangeAttributeUpdate, out attrFlags, out tParamFlags arrayAttributeFlagsMax) as IAttrValueSingleValueBase;
                            if (attrValueMax != null)
                            {
                                bAttributesValid &= ((attrFlags & tAttributeFlags.VAR_NotImplemented) == 0);
                                if (bAttributesValid)
                                {
                                    _Ranges[i * 2 + 1] = attrValueMax.GetValueAnyType();
                                }
                            }
                            else
                            {
                                bAttributesValid = false;
                            }
                        }
                    }
                    else
                    {
                        // With no valid item nothing is observed, and a pair of null values is
                        // reported as valid.
                        _Ranges = new Object[2];
                        bAttributesValid = true;
                    }
                }
            }

            return bAttributesValid;
        }

        /// <summary>
        /// Returns false only when both arrays are null, or when both have the same length and
        /// equal elements in order. A null array compared with an empty one counts as different.
        /// </summary>
        private bool areArraysDifferent(int[] array1, int[] array2)
        {
            bool bReturn = true;
            if (array1 == null && array2 == null)
            {
                bReturn = false;
            }
            else if(array1 != null && array2 != null && array1.GetLength(0) == array2.GetLength(0))
            {
                int iLength = array1.GetLength(0);
                bReturn = false;
                for(int i = 0; i < iLength; i++)
                {
                    if (array1[i] != array2[i])
                    {
                        bReturn = true;
                        break;
                    }
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Handles a change of one observed min or max attribute. It writes the value into the
        /// first slot whose id matches, then publishes the whole array unless the attribute is
        /// flagged VAR_NotImplemented. If no slot matches, the unchanged array is still published.
        /// A value that is not a single value is ignored.
        /// </summary>
        private void calculateSingleUpdateValue(IAttributeValueBase newValue, tAttributeFlags byFlags, int iAttributeId)
        {
            IAttrValueSingleValueBase value = newValue as IAttrValueSingleValueBase;
            if (value != null)
            {
                int pos = 0;
                foreach (int attrId in _ObserveAttributes)
                {
                    if (attrId == iAttributeId)
                    {
                        _Ranges[pos] = value.GetValueAnyType();
                        break;
                    }
                    pos++;
                }

                if ((byFlags & tAttributeFlags.VAR_NotImplemented) == 0)
                {
                    Update(_Ranges);
                }
            }
        }

        /// <summary>
        /// Dispatches queued jobs by their type. It returns true for the three job types handled
        /// here and false for any other.
        /// </summary>
        private bool ExecuteCall(clsAsyncJob Job, bool bSynchronous)
        {
            bool bReturn = false;

            // ObserverUpdate
            if (Job is SDKJobObserverCalculateUpdate)
            {
                if (_bObserverEnabled == true)
                {
                    SDKJobObserverCalculateUpdate myJob = Job as SDKJobObserverCalculateUpdate;
                    if (calculateUpdateValue(myJob.UpdateValue as IAttributeValueBase))
                    {
                        // Module is set only on jobs queued by OnInitialUpdate.
                        if (myJob.Module != null)
                        {
                            Update(myJob.Module, _Ranges); //notify observer
                        }
                        else
                        {
                            Update(_Ranges); //notify observer
                        }
                    }
                }
                bReturn = true;
            }

            // ObserverSingleUpdate
            else if (Job is SDKJobObserverCalculateSingleUpdate)
            {
                if (_bObserverEnabled == true)
                {
                    SDKJobObserverCalculateSingleUpdate myJob = Job as SDKJobObserverCalculateSingleUpdate;
                    calculateSingleUpdateValue(myJob.UpdateValue as IAttributeValueBase, myJob.Flags, myJob.AttributeId);
                }
                bReturn = true;
            }

            else if (Job is CSDKJobOnEnableCommonAttribute)
            {
                CSDKJobOnEnableCommonAttribute myJob = Job as CSDKJobOnEnableCommonAttribute;
                if (myJob.RequestToEnableObserver == true)
                {
                    _bObserverEnabled = true;
                    base.OnEnabling();
                }
                else
                {
                    _bObserverEnabled = false;
                    // Clearing the id list means the next full update after re-enabling registers
                    // again, because null differs from any id array.
                    if (_ObserveAttributes != null)
                    {
                        foreach (int iAttributeId in _ObserveAttributes)
                        {
                            DDCDeviceDriver.StopObserve(iAttributeId, AccessType == enumSDKAccessType.enumSDKAccessTypePlant ? eOnOfflineIdx.IDX_OFFLINE : eOnOfflineIdx.IDX_ONLINE, OnRangeAttributeUpdate);
                        }
                        _ObserveAttributes = null;
                    }
                    base.OnDisabling();
                }
                bReturn = true;
            }

            return bReturn;
        }

    }
}
