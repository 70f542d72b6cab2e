using System;
using Types;
using DeviceDriverAccess;
using SDKTypeLibGuid;
using SDKTYPELIBLib;
using SydaTec.DDSDK1;

namespace SydaTec.DDSDK1Manager 
{
	/// <summary>
	/// Observer class for reference string attribute of current value
	/// cast to String. No modifications are made.
	/// </summary>
	[GuidAttr("45C81C0E-154B-4a0d-8B7F-3DA73D995270")]
	public class CSDKAttrObserverLabelRefString : SDKAttrObserver
	{
		public CSDKAttrObserverLabelRefString()
		{
		}
		
		/// <summary>
		/// Method for handling the first time access to the attribute. In this
		/// case the attribute's update event will not be called, until the end
		/// of this event execution.
		/// </summary>
		protected override void OnInitialUpdate(ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
		{
			// The update is sent only for string-id values; null and other types leave it unsent.
			if (newValue is IAttrValueStringId)
			{
				object oUpdateValue = CalculateUpdate((IAttrValueStringId)newValue);
				// This is the only path that passes the module data to Update.
				Update(ModuleData, oUpdateValue);
			}
		}
		
		/// <summary>
		/// Event function, which is called, whenever the value of the observed attribute is changing.
		/// </summary>
		public override void OnUpdate(IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
		{
			// Null and non-string-id values are ignored here too.
			if (newValue is IAttrValueStringId)
			{
				object oUpdateValue = CalculateUpdate((IAttrValueStringId)newValue);
				Update(oUpdateValue);
			}
		}

		/// <summary>
		/// Returns the string value of the attribute.
		/// </summary>
		private object CalculateUpdate(IAttrValueStringId idString)
		{
			// The value goes to Update unchanged.
			return idString.GetValue();
		}
	}
}
