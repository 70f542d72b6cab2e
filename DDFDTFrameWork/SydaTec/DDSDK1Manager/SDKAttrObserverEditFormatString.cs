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
	/// Observer class for format string edit attribute of current value
	/// cast to String. No modifications are made.
	/// </summary>
	[GuidAttr("0FCF85A8-0A7E-4165-9CBC-855AC7DE39A8")]
	public class CSDKAttrObserverEditFormatString : SDKAttrObserver
	{
		public CSDKAttrObserverEditFormatString()
		{
		}
		
		/// <summary>
		/// Method for handling the first time access to the attribute. In this
		/// case the attribute's update event will not be called, until the end
		/// of this event execution.
		/// </summary>
		protected override void OnInitialUpdate(ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
		{
			// Values of any other type are ignored and no update is sent.
			if (newValue is IAttrValueStringId)
			{
				// Computed and applied directly in the event, unlike the observers that queue
				// jobs.
				object oUpdateValue = CalculateUpdate((IAttrValueStringId)newValue);
				Update(ModuleData, oUpdateValue);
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
			// The value is passed on unchanged, with no formatting.
			return idString.GetValue();
		}
	}
}
