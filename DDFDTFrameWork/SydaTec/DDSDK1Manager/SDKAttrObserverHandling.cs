using System;
using Types;
using DeviceDriverAccess;
using SDKTypeLibGuid;
using SDKTYPELIBLib;
using SydaTec.DDSDK1;

namespace SydaTec.DDSDK1Manager 
{
	/// <summary>
	/// Observer class for handling attribute of current value.
	/// </summary>
	[GuidAttr("9654BFB5-8032-453a-9874-9C09BBFF3B8B")]
	public class SDKAttrObserverHandling : SDKAttrObserver
	{
		public SDKAttrObserverHandling()
		{
		}
		
		/// <summary>
		/// Method for handling the first time access to the attribute.
		/// </summary>
		protected override void OnInitialUpdate(ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
		{
			if (newValue is IAttrValueHandling)
			{
				// Only the user and service bits are carried over, and all other eHandling flags
				// are dropped. Both set give eUserHandelingEnabled | eServiceHandelingEnabled, and
				// neither gives 0.
				int handling = 0;
				IAttrValueHandling a = (IAttrValueHandling)newValue;
				eHandling hand = a.GetValue();
				if ( (hand & eHandling.eUserHandling) > 0)
				{
					handling |= (int)handlingAttributes.eUserHandelingEnabled;
				}
				if ( (hand & eHandling.eServiceHandling) > 0)
				{
					handling |= (int)handlingAttributes.eServiceHandelingEnabled;
				}

				Update(ModuleData, handling);
			}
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
			if (newValue is IAttrValueHandling)
			{
				// Same mapping as OnInitialUpdate. Keep the two in step.
				int handling = 0;
				IAttrValueHandling a = (IAttrValueHandling)newValue;
				eHandling hand = a.GetValue();
				if ( (hand & eHandling.eUserHandling) > 0)
				{
					handling |= (int)handlingAttributes.eUserHandelingEnabled;
				}
				if ( (hand & eHandling.eServiceHandling) > 0)
				{
					handling |= (int)handlingAttributes.eServiceHandelingEnabled;
				}

				Update(handling);
			}
		}
	}

}
