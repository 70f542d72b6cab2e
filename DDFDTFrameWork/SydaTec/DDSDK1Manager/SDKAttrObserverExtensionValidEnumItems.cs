using System;
using Types;
using DeviceDriverAccess;
using SDKTypeLibGuid;
using SDKTYPELIBLib;
using SydaTec.DDSDK1;

namespace SydaTec.DDSDK1Manager 
{
	/// <summary>
	/// Observer class for the items of an enumeration. Provides a list
	/// of strings, which is composed of all valid (active) items in the
	/// form "value:label".
	/// </summary>
	[GuidAttr("0B63D6F9-3DDB-468a-BC83-AB0DB5FB564F")]
	public class SDKAttrObserverExtValidEnumItems : SDKAttrObserver
	{
		public SDKAttrObserverExtValidEnumItems()
		{
		}

		/// <summary>
		/// Method for handling the first time access to the attribute.
		/// </summary>
		protected override void OnInitialUpdate(ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
		{
			if (newValue is Types.IAttrValueEnumList)
			{
				object oUpdateValue = CalculateUpdate((Types.IAttrValueEnumList)newValue);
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
			if (newValue is Types.IAttrValueEnumList)
			{
				object oUpdateValue = CalculateUpdate((Types.IAttrValueEnumList)newValue);
				Update(oUpdateValue);
			}
		}
		
		/// <summary>
		/// Computation of the list of valid enumeration item strings.
		/// </summary>
		/// <param name="enumList">The enumeration list value of the attribute</param>
		/// <returns>Array of "value:label" strings</returns>
		private object CalculateUpdate(IAttrValueEnumList enumList)
		{
			// Two passes: the first counts active items to size the array, the second fills it.
			// Example: values 1, 2, 3 with only 2 inactive give two strings, "1:" and "3:" each
			// followed by its label.
			int cnt = enumList.GetItemCount();
			int max = 0;
			for (ushort index = 0; index < cnt; index++)
			{
				enumSDKAccessType ast = AccessType;
				eOnOfflineIdx bOnline = (ast == enumSDKAccessType.SDK_ACCESS_INIT) ? eOnOfflineIdx.eOnline : eOnOfflineIdx.eOffline;

				tListItemFlags flags = enumList.GetItem_Flags(index, DDCDeviceDriver, bOnline);
				if ((flags & tListItemFlags.eListFlagActive) > 0)
				{
					max++;
				}
			}
			
			string[] retVal = new string[max];
			
			// Reused as the next free slot while filling.
			max = 0;
			for (ushort index = 0; index < cnt; index++)
			{
				enumSDKAccessType ast = AccessType;
				eOnOfflineIdx bOnline = (ast == enumSDKAccessType.SDK_ACCESS_INIT) ? eOnOfflineIdx.eOnline : eOnOfflineIdx.eOffline;
				tListItemFlags flags = enumList.GetItem_Flags(index, DDCDeviceDriver, bOnline);

				if ((flags & tListItemFlags.eListFlagActive) > 0)
				{
					ulong enumValue = enumList.GetItem_Value(index);
					int strLabelId = enumList.GetItem_Label(index);

					IAttrValueStringId strObserved = null;
					// Label read by id, online for init access and offline otherwise.
					strObserved = (IAttrValueStringId)DDCDeviceDriver.TriggerObserve(strLabelId, AccessType == enumSDKAccessType.SDK_ACCESS_INIT ? eOnOfflineIdx.eOnline : eOnOfflineIdx.eOffline, out tAttributeFlags byFlags, out tParamFlags enFlags);

					// A null label still yields an entry, such as "5:" for value 5.
					retVal[max] = enumValue.ToString() + ":" + ((strObserved != null) ? strObserved.GetValue() : string.Empty);
					max++;
				}
			}
			return retVal;
		}
	}
}
