/*
 * Publishes the boolean value of an attribute, on the initial update together with the module data
 * and on each later update. A value that is not an IAttrValueBoolean makes the as-cast yield null,
 * so no update is sent at all and the observer keeps its previous value.
 */
using Types;
using SDKTYPELIBLib;
namespace SydaTec.DDSDK1Manager
{
    public class SDKAttrObserverValidity : SDKAttrObserver
    {
        public SDKAttrObserverValidity()
        {

        }

        protected override void OnInitialUpdate(SDKAttrObserver.ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            IAttrValueBoolean attrBoolean = newValue as IAttrValueBoolean;
            if (attrBoolean != null)
            {
                Update(ModuleData, attrBoolean.GetValue());
            }
          
        }

        public override void OnUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
        {
            IAttrValueBoolean attrBoolean = newValue as IAttrValueBoolean;
            if (attrBoolean != null)
            {
                Update(attrBoolean.GetValue());
            }
        }
    }
}
