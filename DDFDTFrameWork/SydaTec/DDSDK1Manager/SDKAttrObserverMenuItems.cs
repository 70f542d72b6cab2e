using System;
using Types;
using DeviceDriverAccess;
using SDKTypeLibGuid;
using SDKTYPELIBLib;
using SydaTec.DDSDK1;

namespace SydaTec.DDSDK1Manager
{
	/// <summary>
	/// Observer class for the items of a menu.
	/// </summary>
	[GuidAttr("7C862C42-7C62-4D60-BE95-A52495E4F8C5")]
	public class SDKAttrObserverMenuItemsExt : SDKAttrObserver
	{
		public SDKAttrObserverMenuItemsExt()
		{
		}
		
		/// <summary>
		/// Method for handling the first time access to the attribute. In this
		/// case the attribute's update event will not be called, until the end
		/// of this event execution.
		/// </summary>
		protected override void OnInitialUpdate(ModuleInfoType ModuleData, IAttributeValueBase newValue, tAttributeFlags byFlags, tParamFlags enFlags, int iAttributeId, eOnOfflineIdx bOnline)
		{
			if (newValue is IAttrValueMenuItems)
			{
				object oUpdateValue = GetUpdateValue((IAttrValueMenuItems)newValue);
				if(oUpdateValue != null)
				{
					Update(ModuleData, oUpdateValue);
				}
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
			if (newValue is IAttrValueMenuItems)
			{
				object oUpdateValue = GetUpdateValue((IAttrValueMenuItems)newValue);
				if(oUpdateValue != null)
				{
					Update(oUpdateValue);
				}
			}
		}

		// Two-dimensional array with name, access and item kind of each active item.
		private object GetUpdateValue(IAttrValueMenuItems pMenuItems)
		{
			//for devices with vars which does not exist on labview (e.g. mccs) pMenuItems can be NULL
			System.Array pValues = null;
			if ((pMenuItems!=null) && (pMenuItems.GetItemCount() > 0))
			{
				ushort nDepVarCnt = 0;
				ushort i;
				// The first pass only counts rows so the array can be sized exactly. The second
				// pass must apply the same filter (active and not a menu), or SetValue runs past
				// the last row.
				for (i = 0; i < pMenuItems.GetItemCount(); ++i)
				{
					enumSDKAccessType ast;
					ast = this.AccessType;
					eOnOfflineIdx bOnline;
					// Item flags are read for the online index when the access type is
					// SDK_ACCESS_INIT, and for the offline index otherwise.
					bOnline = ( (ast == enumSDKAccessType.SDK_ACCESS_INIT) ? eOnOfflineIdx.eOnline :  eOnOfflineIdx.eOffline);
					tListItemFlags flags;
					flags = pMenuItems.GetItem_Flags(i, this.DDCDeviceDriver, bOnline);
		 
					if ((((int)flags & (int)tListItemFlags.eListFlagActive) > 0) && (pMenuItems.GetItemAttribute_Kind(i) != eTLOKind.eTLOKindMenu))
					{
						++nDepVarCnt;
					}
				}
			
				// Layout is rows × 3: column 0 holds the name, column 1 the access bits, column 2
				// the item kind.
				pValues = System.Array.CreateInstance(typeof(object), nDepVarCnt, 3);
			
				if (nDepVarCnt > 0)
				{
					nDepVarCnt = 0;
					for (i = 0; i < pMenuItems.GetItemCount(); ++i)
					{
						eTLOKind kind;
						kind = pMenuItems.GetItemAttribute_Kind(i);
						if (kind != eTLOKind.eTLOKindMenu)
						{
							enumSDKAccessType ast;
							ast =  this.AccessType;
							eOnOfflineIdx bOnline;
							bOnline = ( (ast == enumSDKAccessType.SDK_ACCESS_INIT) ? eOnOfflineIdx.eOnline :  eOnOfflineIdx.eOffline);
							tListItemFlags flags;
							flags = pMenuItems.GetItem_Flags(i, this.DDCDeviceDriver, bOnline);
							if (((int)flags & (int)tListItemFlags.eListFlagActive) > 0)
							{
								pValues.SetValue(pMenuItems.GetItemAttribute_Name(i), (int)nDepVarCnt, (int)0);
								eMenuItemQualifier qualifier;
								qualifier = pMenuItems.GetItemAttribute_Qualifier(i);
								short access = (short)0;
								// The access bits add up. For example, expert plus invalid gives 1
								// + 4 = 5.
								if ((qualifier & eMenuItemQualifier.eQualExpert) > 0)
								{
									access += 1;//ACC_EXPERT;
								}
								if ((qualifier & eMenuItemQualifier.eQualService) > 0)
								{
									access += 2;//ACC_SERVICE;
								}
								if ((qualifier & eMenuItemQualifier.eQualInvalid) > 0)
								{
									access += 4;//ACC_INVALID;
								}
								pValues.SetValue(access, (int)nDepVarCnt, (int)1);
								
								short itemKind = GetItemKind(kind);
								pValues.SetValue(itemKind, (int)nDepVarCnt, (int)2);

								// The row index advances only for rows actually written, so the
								// rows stay contiguous.
								++nDepVarCnt;
							}
						}
					}
				}
			}
			
			return pValues;
		}
	}
}
