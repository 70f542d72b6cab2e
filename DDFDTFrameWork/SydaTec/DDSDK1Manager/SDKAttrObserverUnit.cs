/*
 * Publishes an attribute's unit text, on the initial update with the module data and on each later
 * update. The text comes from GetValue for a string-id value or from GetValueString for a
 * parameter string, and the string-id test runs first. A value of any other type still sends an
 * update, with an empty string.
 */
using System;

using SDKTYPELIBLib;
using Types;

namespace SydaTec.DDSDK1Manager
{
    public class SDKAttrObserverUnit : SDKAttrObserver
    {
        public SDKAttrObserverUnit()
        {
        }

        protected override void OnInitialUpdate(SDKAttrObserver.ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            String unit = "";
            if (newValue is IAttrValueStringId)
            {
                IAttrValueStringId idString = (IAttrValueStringId)newValue;
                unit = idString.GetValue();
            }
            else if (newValue is IParamValueString)
            {
                IParamValueString stringValue = (IParamValueString)newValue;
                unit = stringValue.GetValueString();
            }
            Update(ModuleData, unit);
        }

        /// <summary>
        /// Uses the same conversion as OnInitialUpdate; only the Update overload without module
        /// data differs.
        /// </summary>
        public override void OnUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            String unit = "";
            if (newValue is IAttrValueStringId)
            {
                IAttrValueStringId idString = (IAttrValueStringId)newValue;
                unit = idString.GetValue();
            }
            else if (newValue is IParamValueString)
            {
                IParamValueString stringValue = (IParamValueString)newValue;
                unit = stringValue.GetValueString();
            } 
            Update(unit);
        }
    }
}
