/*
 * Resolves display text for GUI elements of a device DTM. Labels asked for under the "__LICENSE"
 * scope come from the fixed strings below. Every other label, description, menu listing or enum
 * text is looked up through the device driver: the object name gives a TLO id, the object's kind
 * picks an attribute id, and that attribute is read online with TriggerObserve. The device driver
 * is the only shared state. It has to be assigned through DeviceDriver before driver lookups can
 * succeed, and Release clears it again, after which those lookups return null or an empty menu
 * array.
 */
using System;
using CyleNor;
using Types;
using DeviceDriverAccess;
using ZenbeFen.BaseDefinitions;

namespace DDFDTFrameWork
{
	/// <summary>
	/// </summary>
	public class CHostResource: ICompResource
	{
		// strScope for global valued objects
		internal const string _cstrGlobal = "GLOBAL";

		// object valued labels referenced in GUI elements. 
		// they are mapped to labels resource-strings for i18n/l10n neutrality
		internal const string _cstrLabelFunctionOnline = "LabelFunctionOnline";
		internal const string _cstrLabelFunctionObserve = "LabelFunctionObserve";
		internal const string _cstrLabelFunctionDiagnosis = "LabelFunctionDiagnosis";
        internal const string _cstrLabelFunctionStatus = "LabelFunctionStatus";
		internal const string _cstrLabelFunctionAboutDefault = "LabelFunctionAboutDefault";
		internal const string _cstrLabelFunctionAboutHelp = "LabelFunctionAboutHelp";
		internal const string _cstrLabelFunctionPrintOfflineParam = "LabelFunctionPrintOfflineParam";
		internal const string _cstrLabelFunctionPrintOnlineParam = "LabelFunctionPrintOnlineParam";
		internal const string _cstrLabelProgressBarPrintMessage = "LabelProgressBarPrintMessage";
		/// <summary>
		/// These keys are also case labels in the "__LICENSE" branch of GetResourceLabel, each
		/// paired with the matching message below, so changing one value changes both what the GUI
		/// references and what it resolves to.
		/// </summary>
		internal const string _cstrLabelNotLicensedInstantiation = "LabelNotLicensedInstantiation";
		internal const string _cstrLabelNotLicensedOnlineOperation = "LabelNotLicensedOnlineOperation";
		internal const string _cstrLabelNotLicensedSaveOperation = "LabelNotLicensedSaveOperation";
		internal const string _cstrLabelNotLicensedPrintOperation = "LabelNotLicensedPrintOperation";
		internal const string _cstrLabelNotLicensedModule = "LabelNotLicensedModule";

		// weak references for not i18n conform needed labels used by DDFDT core
		private const string _cstrLicenseStatusDefault = "DTM not qualified for this environment";
		private const string _cstrLicenseStatusTest = "Test DTM";
		private const string _cstrLicenseStatusOnline = "Online License";

		// word wise mapped (to DTM culture) messages used wherever messages can be 
		// activated that should be licence protected
		internal const string _cstrNotLicensedInstantiation = "Instantiation failed: No valid license.";
		internal const string _cstrNotLicensedOnlineOperation = "Online operation is not licensed";
		internal const string _cstrNotLicensedSaveOperation = "Save operation is not licensed";
		internal const string _cstrNotLicensedPrintOperation = "Print operation is not licensed";
		internal const string _cstrNotLicensedModule = "Starting this module is not licensed";


		#region IResource Members

		/// <summary>
		/// Null until the DeviceDriver property is set. Each driver-based method checks it first
		/// and returns its empty result (null, or an empty menu array) when it is missing.
		/// </summary>
		private IDeviceDriver _DeviceDriver;
		/// <summary>
		/// Property to access the device driver
		/// </summary>
		public IDeviceDriver DeviceDriver {get { return _DeviceDriver; } set { _DeviceDriver = value; } }

		/// <summary>
		/// Leaves the driver unset. Until DeviceDriver is assigned, only the fixed "__LICENSE"
		/// labels and GetRootMenus return anything.
		/// </summary>
		public CHostResource()
		{
		}

		/// <summary>
		/// Release the instance.
		/// </summary>
		public void Release()
		{
			// release the device driver instance
			_DeviceDriver = null;
		}
			
		/// <summary>
		/// Return the resource label to a strScope / strObjectName pair
		/// </summary> 
		public string GetResourceLabel(string strScope, string strObjectName)
		{
            // Stays null unless a branch finds text. Callers get null for an unknown license key,
            // a missing driver, an unknown name, an object kind without a label, or a value that
            // is not a single value.
            string strRetValue = null;
            short shTLOId;
            int iAttrId;
            IAttributeValueBase AttrValue ;
            IAttrValueSingleValueBase AttrValueStr;
			tAttributeFlags AttrFlags;
			tParamFlags ParamFlags;

			// Only "__LICENSE" is answered from constants. Every other scope, _cstrGlobal
			// included, falls to the default branch, which ignores the scope and looks up
			// strObjectName alone.
			switch(strScope)
			{
				//---------------------------------------------------------------
				case "__LICENSE":
				{
                    switch (strObjectName)
                    {
						// String switch cases match exactly and are case-sensitive, so a key
						// differing only in case gives null.
						case "__ONLINE_LICENSE_STATUS_LABEL":
                        {
							strRetValue = _cstrLicenseStatusOnline;
                            break;
						}
						case "__TEST_LICENSE_STATUS_LABEL":
                        {
							strRetValue = _cstrLicenseStatusTest;
                            break;
						}
						case "__DEFAULT_LICENSE_STATUS_LABEL":
                        {
							strRetValue = _cstrLicenseStatusDefault;
                            break;
						}
						case _cstrLabelNotLicensedInstantiation:
                        {
							strRetValue = _cstrNotLicensedInstantiation;
                            break;
						}
						case _cstrLabelNotLicensedOnlineOperation:
                        {
							strRetValue = _cstrNotLicensedOnlineOperation;
                            break;
						}
						case _cstrLabelNotLicensedSaveOperation:
                        {
							strRetValue = _cstrNotLicensedSaveOperation;
                            break;
						}
						case _cstrLabelNotLicensedPrintOperation:
                        {
							strRetValue = _cstrNotLicensedPrintOperation;
                            break;
						}
						case _cstrLabelNotLicensedModule:
                        {
							strRetValue = _cstrNotLicensedModule;
                            break;
						}
					} // switch
					break;
				} // case
				//---------------------------------------------------------------
				default:
				{
					// Without a driver the default branch returns null rather than throwing.
					if (_DeviceDriver != null)
					{
						// Get Id for strObjectName
						shTLOId = _DeviceDriver.GetTLOId(strObjectName);
						// A TLO id of 0 means the driver does not know the name, so the lookup
						// stops with null.
						if (shTLOId != 0)
						{
							// Get Attribute Id for strObjectName
							iAttrId = 0;

							// Each kind has its own label attribute. Any kind other than variable,
							// menu or method leaves iAttrId at 0 and the result null.
							switch (_DeviceDriver.GetTLOKind(shTLOId))
							{
								case eTLOKind.TLO_VAR:
									iAttrId = _DeviceDriver.GetTLOAttributeId(shTLOId, (short)eAttrIDOSP.VAR_LABEL);
									break;
								
								case eTLOKind.TLO_MENU:
									iAttrId = _DeviceDriver.GetTLOAttributeId(shTLOId, (short)eAttrIDOSP.MENU_LABEL);
									break;

								case eTLOKind.TLO_METH:
									iAttrId = _DeviceDriver.GetTLOAttributeId(shTLOId, (short)eAttrIDOSP.METH_LABEL);
									break;
							}

							// A zero attribute id means the object has no label attribute.
							// Otherwise the label is read from the online set, and the returned
							// attribute and parameter flags are not used.
							if (iAttrId != 0)
							{
								// Read variant value
								AttrValue = _DeviceDriver.TriggerObserve(iAttrId, eOnOfflineIdx.ONLINE, out AttrFlags, out ParamFlags);
								if (AttrValue != null)
								{
									// Only single-value attributes yield text. Any other value
									// type leaves the result null.
									if (AttrValue is IAttrValueSingleValueBase)
									{
										AttrValueStr = (IAttrValueSingleValueBase) AttrValue;

										// Read string value of variable
										strRetValue = AttrValueStr.GetValueString();
									} // if
								} // if
							} // if
						} // if
					} // if
					break;
				}	// default
			} // switch

			return (strRetValue);
		}

        /// <summary>
        /// Return the enum items of a resource variable
        /// </summary>
		public int[] GetEnumItems(string strObjectName)
        {
            // Always null, whatever name is passed, so callers must cope with no enum items.
            return null;
        }

        /// <summary>
        /// Return the visible menu elements <Name, Kind, Name> of a resource menu
        /// </summary>
		public string[,] GetMenuElements(string strModule, string strMenuName)
        {
            string[,] strRetValue = null;

            // The result starts as an empty 0 by 3 array, so every failed lookup returns an empty
            // array rather than null.
            strRetValue = new string[0, 3];

            if (_DeviceDriver != null)
            {
                // Get Id for strObjectName
                short shTLOId = _DeviceDriver.GetTLOId(strMenuName);
                if (shTLOId != 0)
                {
                    // Check if Menu
                    if (_DeviceDriver.GetTLOKind(shTLOId) == eTLOKind.TLO_MENU)
                    {
                        // Get Attribute Id for MENU_ITEMS
                        int iAttrId = _DeviceDriver.GetTLOAttributeId(shTLOId, (short)eAttrIDOSP.MENU_ITEMS);
                        // A menu without a MENU_ITEMS attribute yields the empty array.
                        if (iAttrId != 0)
                        {
                            // Read variant value
							tAttributeFlags AttrFlags;
							tParamFlags ParamFlags;
							IAttributeValueBase AttrValue = _DeviceDriver.TriggerObserve(iAttrId, eOnOfflineIdx.ONLINE, out AttrFlags, out ParamFlags);
							if (AttrValue != null)
							{
								// This is a direct cast with no type check, so a value that is not
								// a menu-item list makes it throw InvalidCastException.
								IAttrValueMenuItems MenuItems = (IAttrValueMenuItems)AttrValue;
                                if ((MenuItems != null) && (MenuItems.GetItemCount() > 0))
                                {
                                    // Get number of visible menu elements
                                    ushort shVisibleMenuItems = 0;
                                    // The first pass only counts visible items so the result array
                                    // can be sized exactly. An item counts when its DisplayAlways
                                    // flag bit is set and its kind is variable, menu or method.
                                    for (ushort shItem = 0; shItem < MenuItems.GetItemCount(); shItem++)
                                    {
                                        tListItemFlags MenuItemFlags = MenuItems.GetItem_Flags(shItem, _DeviceDriver, eOnOfflineIdx.ONLINE);
                                        eTLOKind MenuItemAttrKind = MenuItems.GetItemAttribute_Kind(shItem);

                                        // A bit test on the flag word. For example, a flag word
                                        // with DisplayAlways and other bits set still passes,
                                        // while one without that bit is skipped however the others
                                        // are set.
                                        if ((((int)MenuItemFlags) & ((int)tListItemFlags.DisplayAlways)) > 0)
                                            if ((MenuItemAttrKind == eTLOKind.TLO_VAR) || (MenuItemAttrKind == eTLOKind.TLO_MENU) || (MenuItemAttrKind == eTLOKind.TLO_METH))
                                                shVisibleMenuItems++;
                                    }

                                    // Init strings
                                    strRetValue = new string[shVisibleMenuItems, 3];

                                    // The counter is reused as the write row for the second pass.
                                    if (shVisibleMenuItems > 0)
                                    {
                                        // Copy to string array
                                        shVisibleMenuItems = 0;
                                        // The second pass applies the same filter as the first:
                                        // the invalid-kind check plus the three-kind switch stand
                                        // for the kind test. That keeps the rows written in line
                                        // with the counted size.
                                        for (ushort shItem = 0; shItem < MenuItems.GetItemCount(); shItem++)
                                        {
                                            eTLOKind MenuItemAttrKind = MenuItems.GetItemAttribute_Kind(shItem);
                                            if (MenuItemAttrKind != eTLOKind.TLO_INVALID)
                                            {

                                                tListItemFlags MenuItemFlags = MenuItems.GetItem_Flags(shItem, _DeviceDriver, eOnOfflineIdx.ONLINE);
                                                if ((((int)MenuItemFlags) & ((int)tListItemFlags.DisplayAlways)) > 0)
                                                {
                                                    switch (MenuItemAttrKind)
                                                    {
                                                        // Each row is {name, kind tag, name}, with the
                                                        // attribute name in both columns 0 and 2. For
                                                        // example, a visible variable item named Foo becomes
                                                        // {Foo, "VAR", Foo}.
                                                        case eTLOKind.TLO_VAR:
                                                            strRetValue[shVisibleMenuItems, 0] = MenuItems.GetItemAttribute_Name(shItem);
                                                            strRetValue[shVisibleMenuItems, 1] = "VAR";
                                                            strRetValue[shVisibleMenuItems, 2] = MenuItems.GetItemAttribute_Name(shItem);
                                                            shVisibleMenuItems++;
                                                            break;

                                                        case eTLOKind.TLO_MENU:
                                                            strRetValue[shVisibleMenuItems, 0] = MenuItems.GetItemAttribute_Name(shItem);
                                                            strRetValue[shVisibleMenuItems, 1] = "MENU";
                                                            strRetValue[shVisibleMenuItems, 2] = MenuItems.GetItemAttribute_Name(shItem);
                                                            shVisibleMenuItems++;
                                                            break;

                                                        // Methods are tagged "MET", not "METH", so consumers
                                                        // must compare against this exact tag.
                                                        case eTLOKind.TLO_METH:
                                                            strRetValue[shVisibleMenuItems, 0] = MenuItems.GetItemAttribute_Name(shItem);
                                                            strRetValue[shVisibleMenuItems, 1] = "MET";
                                                            strRetValue[shVisibleMenuItems, 2] = MenuItems.GetItemAttribute_Name(shItem);
                                                            shVisibleMenuItems++;
                                                            break;
                                                    } // switch
                                                } // if
                                            } // if
                                        } // for
                                    } // if
                                } // if
                            } // if
                        } // if
                    } // if
                } // if
            } // if

            return (strRetValue);
        }

        /// <summary>
        /// Return the resource description to a strScope / strObjectName pair
        /// </summary> 
		public string GetResourceDescription(string strScope, string strObjectName)
		{
			string	strRetValue = null;

			// Follows the same id, kind, attribute and online-read chain as GetResourceLabel, but
			// reads the help attributes and ignores strScope entirely.
			if (_DeviceDriver != null)
			{
				// Get Id for strObjectName
				short shTLOId = _DeviceDriver.GetTLOId(strObjectName);
				if (shTLOId != 0)
				{
					// Get Attribute Id for strObjectName
					int iAttrId = 0;

					switch (_DeviceDriver.GetTLOKind(shTLOId))
					{
						case eTLOKind.TLO_VAR:
							iAttrId = _DeviceDriver.GetTLOAttributeId(shTLOId, (short)eAttrIDOSP.VAR_HELP);
							break;
						
						case eTLOKind.TLO_MENU:
							iAttrId = _DeviceDriver.GetTLOAttributeId(shTLOId, (short)eAttrIDOSP.MENU_HELP);
							break;

						case eTLOKind.TLO_METH:
							iAttrId = _DeviceDriver.GetTLOAttributeId(shTLOId, (short)eAttrIDOSP.METH_HELP);
							break;
					}

					if (iAttrId != 0)
					{
						// Read variant value
						tAttributeFlags AttrFlags;
						tParamFlags ParamFlags;
						IAttributeValueBase AttrValue = _DeviceDriver.TriggerObserve(iAttrId, eOnOfflineIdx.ONLINE, out AttrFlags, out ParamFlags);
						if (AttrValue != null)
						{
							// Unlike labels, help text is only accepted from IParamValueString
							// values. Any other value type returns null.
							if (AttrValue is IParamValueString)
							{
								IParamValueString AttrValueStr = (IParamValueString) AttrValue;

								// Read string value of variable
								strRetValue = AttrValueStr.GetValueString();
							} // if
						} // if
					} // if
				} // if
			} // if

			return (strRetValue);
		}

        /// <summary>
        /// Makes no driver lookup: it wraps the given name in a one-element array, so a null input
        /// comes back as {null}.
        /// </summary>
        public string[] GetRootMenus(string strRootMenu)
        {
            string[] rootMenuItems = new string[1];
            rootMenuItems[0] = strRootMenu;

            return rootMenuItems;
        }

        /// <summary>
        /// Return the resource enumstring to a strScope / strObjectName pair
        /// </summary> 
        public string GetResourceEnumItem(string strScope, string strObjectName, uint iIndex)
        {
            string strRetValue = null;

            if (_DeviceDriver != null)
            {
                // Get Id for strObjectName
                short shTLOId = _DeviceDriver.GetTLOId(strObjectName);
                if (shTLOId != 0)
                {
                    // Get Attribute Id for strObjectName
                    int iAttrId = 0;

					// Only variables carry an enum attribute. Menus, methods and other kinds
					// return null.
					switch (_DeviceDriver.GetTLOKind(shTLOId))
					{
						case eTLOKind.TLO_VAR:
							iAttrId = _DeviceDriver.GetTLOAttributeId(shTLOId, (short)eAttrIDOSP.VAR_ENUM);
							break;
					}

                    if (iAttrId != 0)
                    {
                        // Read variant value
						tAttributeFlags AttrFlags;
						tParamFlags ParamFlags;
						IAttributeValueBase AttrValue = _DeviceDriver.TriggerObserve(iAttrId, eOnOfflineIdx.ONLINE, out AttrFlags, out ParamFlags);
						if (AttrValue != null)
						{
							if (AttrValue is IAttrValueEnumList)
							{
								IAttrValueEnumList AttrValueEnums = (IAttrValueEnumList) AttrValue;

								// A linear search for the first enum item whose numeric value
								// equals iIndex. The label of that item is itself an attribute id
								// and is observed a second time to get the text. For example, with
								// item values {0, 1, 2} and iIndex 1, the second item's label
								// attribute is read.
								for (ushort shItem = 0; shItem < AttrValueEnums.GetItemCount(); shItem++)
								{
									if (AttrValueEnums.GetItem_Value(shItem) == iIndex)
									{
										IAttributeValueBase AttrValueStrId = _DeviceDriver.TriggerObserve(
											AttrValueEnums.GetItem_Label(shItem), eOnOfflineIdx.ONLINE, out AttrFlags, out ParamFlags);
										// If the label cannot be read, the search stops and null
										// is returned.
										if (AttrValueStrId == null)
											break;
										if (AttrValueStrId is IAttrValueStringId)
										{
											IAttrValueStringId AttrValueStr = (IAttrValueStringId) AttrValueStrId;
											strRetValue = AttrValueStr.GetValue();
										}
										// Only the first matching item is used. Later items with
										// the same value are never examined, even when the first
										// one's label is not a string id.
										break;
									}
								}
							}
						}
					}
				}
			}
			return (strRetValue);
		}

		#endregion
	}
}
