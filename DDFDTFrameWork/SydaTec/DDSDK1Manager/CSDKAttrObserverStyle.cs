/*
 * Forwards the text of a string-id attribute to the observer. On the initial update and on each
 * later update, a value that is an IAttrValueStringId is read with GetValue and passed to Update;
 * the initial call also passes the module data. Values of any other type produce no update.
 */
using System;

using SDKTYPELIBLib;
using Types;

namespace SydaTec.DDSDK1Manager
{
    public class CSDKAttrObserverStyle : SDKAttrObserver
    {
        public CSDKAttrObserverStyle()
        {

        }

        protected override void OnInitialUpdate(SDKAttrObserver.ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            if (newValue is IAttrValueStringId)
            {
                Object result = CalculateUpdate((IAttrValueStringId)newValue);
                Update(ModuleData, result);
            }
        }

        public override void OnUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            if (newValue is IAttrValueStringId)
            {
                Object result = CalculateUpdate((IAttrValueStringId)newValue);
                Update(result);
            }
        }

        /// <summary>
        /// Both update paths share this one conversion, which returns the string as Object.
        /// </summary>
        private Object CalculateUpdate(IAttrValueStringId idString) 
        {
            return idString.GetValue();
        }
    }
}
