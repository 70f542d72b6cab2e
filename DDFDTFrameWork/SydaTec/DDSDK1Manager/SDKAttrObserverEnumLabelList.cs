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
	/// of value/label pairs for all items.
	/// </summary>
	[GuidAttr("A45BC8A6-7D63-47bb-B2D2-3CD3A46AF07F")]
	public class CSDKAttrObserverEnumLabelList : SDKAttrObserver
	{
		public CSDKAttrObserverEnumLabelList()
		{
		}

		/// <summary>
		/// Method for handling the first time access to the attribute.
		/// </summary>
		protected override void OnInitialUpdate(ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
		{
			if (newValue is IAttrValueEnumList)
			{
				object oUpdateValue = CalculateUpdate((IAttrValueEnumList)newValue);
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
			if (newValue is IAttrValueEnumList)
			{
				object oUpdateValue = CalculateUpdate((IAttrValueEnumList)newValue);
				Update(oUpdateValue);
			}
		}

		/// <summary>
		/// Computation of the list of enumeration values and their labels.
		/// </summary>
		/// <param name="enumList">The enumeration list value of the attribute</param>
		/// <returns>The value/label pairs in a 2xn - array</returns>
		private object CalculateUpdate(IAttrValueEnumList enumList)
		{
			int count = enumList.GetItemCount();
			// One row per item, active or not. Column 0 holds the ulong value and column 1 the
			// label. An empty list gives a 0x2 array.
			object[,] retVal = new object[count, 2];
			for (ushort index = 0; index < count; index++)
			{
				ulong enumValue = enumList.GetItem_Value(index);
				int strLabelId = enumList.GetItem_Label(index);

				IAttrValueStringId strObserved = null;
				// Each label is a separate attribute read by id, online for init access and
				// offline otherwise.
				strObserved = (IAttrValueStringId)DDCDeviceDriver.TriggerObserve(strLabelId, AccessType == enumSDKAccessType.SDK_ACCESS_INIT ? eOnOfflineIdx.eOnline : eOnOfflineIdx.eOffline, out tAttributeFlags byFlags, out tParamFlags enFlags);

				retVal[index,0] = enumValue;
				// A missing label yields an empty string instead of failing the whole list.
				retVal[index,1] = (strObserved!=null) ? strObserved.GetValue() : string.Empty;
			}
			return retVal;
		}
	}
}
