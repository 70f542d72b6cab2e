/*
 * Publishes an attribute's current value, using the string form where the type has one. It
 * publishes only when CalculateUpdate accepts the flags: any online update passes, while an
 * offline update passes only when it is edited, or modified but not local. A TimeSpan result is
 * turned into text before Update. Only the initial path catches exceptions from this step and
 * traces them; the later path lets them propagate to its caller.
 */
using System;
using Types;
using SDKTYPELIBLib;
using ZenbeFen.Tracer;

namespace SydaTec.DDSDK1Manager
{
    public class SDKAttrObserverValidValue : SDKAttrObserver
    {


        public SDKAttrObserverValidValue()
        {

        }

        protected override void OnInitialUpdate(SDKAttrObserver.ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx byOnline)
        {
            if (CalculateUpdate(enFlags, byOnline))
            {
                Object objValue = GetUpdateValue(newValue);
                try
                {
                    // TimeSpan.ToString gives the constant format, for example 01:30:00 for ninety
                    // minutes.
                    if (objValue != null && objValue is TimeSpan)
                        objValue = ((TimeSpan)objValue).ToString();

                    Update(ModuleData, objValue);
                }
                catch (Exception e)
                {
                    Tracer.Exception(TRACE_MODULE.DTM, e);
                }

            }
        }

        public override void OnUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx byOnline)
        {
            if (CalculateUpdate(enFlags, byOnline))
            {
                Object objValue = GetUpdateValue(newValue);
                if (objValue != null && objValue is TimeSpan)
                    objValue = ((TimeSpan)objValue).ToString();

                Update(objValue);
            }
        }

        /// <summary>
        /// The tests run in order, so a value that is both a parameter string and a single value
        /// gets its string form; GetValueAnyType is only the fallback. An unknown type returns
        /// null, and that null is still passed to Update.
        /// </summary>
        private Object GetUpdateValue(IAttributeValueBase newValue)
        {
            if (newValue is IParamValueString)
            {
                IParamValueString stringValue = (IParamValueString)newValue;
                String strValue = stringValue.GetValueString();
                return strValue;
            }
            else if (newValue is IParamValueStringOctet || newValue is IParamValueStringBit)
            {
                // Octet and bit strings are read through the single-value interface's
                // GetValueString.
                IAttrValueSingleValueBase pcValueChoice = newValue as IAttrValueSingleValueBase;
                return pcValueChoice.GetValueString();
            }
            else if (newValue is IParamValueDateTime)
            {
                IParamValueDateTime pcValueDateTime = (IParamValueDateTime)newValue;
                return pcValueDateTime.GetValueString();
            }
            else if (newValue is IParamValueTime)
            {
                IParamValueTime pcValueTime = (IParamValueTime)newValue;
                return pcValueTime.GetValueString();
            }
            else if (newValue is IParamValueTimeValue)
            {
                IParamValueTimeValue pcValueTimeValue = (IParamValueTimeValue)newValue;
                return pcValueTimeValue.GetValueString();
            }

            else if (newValue is IAttrValueSingleValueBase)
            {
                IAttrValueSingleValueBase any = (IAttrValueSingleValueBase)newValue;
                return any.GetValueAnyType();
            }

            return null;
        }


        /// <summary>
        /// Decides from the online index and the flags whether the value is published. For example,
        /// offline MODIFIED without LOCAL passes, while MODIFIED with LOCAL is rejected unless
        /// EDITED is also set.
        /// </summary>
        private bool CalculateUpdate(tParamFlags enFlags, eOnOfflineIdx bOnline)
        {
            bool bUpdate = false;

            if (bOnline != eOnOfflineIdx.IDX_OFFLINE)
            {
                bUpdate = true;
            }
            else
            {
                // && binds tighter than ||, so this reads as EDITED, or MODIFIED and not LOCAL.
                if ((enFlags & tParamFlags.FLAGS_EDITED) != 0 ||
                    (enFlags & tParamFlags.FLAGS_MODIFIED) != 0 && (enFlags & tParamFlags.FLAGS_LOCAL) == 0)
                {
                    bUpdate = true;
                }
            }

            return bUpdate;
        }
    }
}
