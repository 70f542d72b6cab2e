using System;
using Types;
using DeviceDriverAccess;
using SDKTypeLibGuid;
using SDKTYPELIBLib;
using SydaTec.DDSDK1;

namespace SydaTec.DDSDK1Manager 
{
	/// <summary>
	/// Observer class for label attribute of current value
	/// cast to String. No modifications are made.
	/// </summary>
    [GuidAttr("C60BB490-A1A3-44a6-A778-8BD73D3F3E16")]
	public class CSDKAttrObserverLabel : SDKAttrObserver
	{
		public CSDKAttrObserverLabel()
		{
		}
		
		/// <summary>
		/// Method for handling the first time access to the attribute. In this
		/// case the attribute's update event will not be called, until the end
		/// of this event execution.
		/// </summary>
		protected override void OnInitialUpdate(ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
		{
			// Anything other than a string-id value, null included, is skipped and no update is
			// sent.
			if (newValue is Types.IAttrValueStringId)
			{
				object oUpdateValue = CalculateUpdate((Types.IAttrValueStringId)newValue);
				// Module data is supplied here only; change events call Update with the value
				// alone.
				Update(ModuleData, oUpdateValue);
			}
		}
		
		/// <summary>
		/// Event function, which is called, whenever the value of the observed attribute is changing.
		/// </summary>
		public override void OnUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
		{
			// Same filter as on first access: other types and null are ignored.
			if (newValue is Types.IAttrValueStringId)
			{
				object oUpdateValue = CalculateUpdate((Types.IAttrValueStringId)newValue);
				Update(oUpdateValue);
			}
		}

		/// <summary>
		/// Returns the string value of the attribute.
		/// </summary>
		private object CalculateUpdate(Types.IAttrValueStringId idString)
		{
			// No change is made to the value.
			return idString.GetValue();
		}
	}
}
