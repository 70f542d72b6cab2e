/*
 * Connects the device driver of the owning DTM module to XML export and import of variables, to
 * printable documentation and to menu browsing. OnConfigured fetches the driver and starts two
 * internal observers: one on a dataset-modified attribute and one on a method-status enum.
 * OnRelease stops both. Export walks either all variable TLOs or the rows of a fixed export menu.
 * It keeps visible variables and writes one typed XML node for each. Import writes values back one
 * at a time and blocks on an AutoResetEvent until SetValueCallback reports the result flags.
 * Documentation and browsing both recurse through resource menus and format values the same way.
 * The method-status observer keeps a nesting counter and the inherited lock flag under
 * _SyncObject.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Resources;
using System.Xml;
using System.Threading;

using ZenbeFen.Tracer;
using SDKTYPELIBLib;
using ZenbeFen.BaseDefinitions;
using CWBaseDefinitions;
using DeviceDriverAccess;
using CyleNor;
using BaseDefinitions = ZenbeFen.BaseDefinitions;

namespace CyleNor
{
	/// <summary>
	/// Implements the 'normal' logic (e.g. for reusing code just put the specific part into
	/// the generic library.
	/// </summary>
	[ComVisible(false)]
	public class CWDDBusinessObject : CWBaseBusinessObject
	{
 		//----------------------------------------------------------------
		// Private constants
		//----------------------------------------------------------------
        private const uint    c_uiOne = 1;
		/// <summary>
		/// ExportVariables and ImportVariables both pass this module and menu to GetMenuElements in
		/// ImportExportDialogData mode, so this one menu decides which variables are exported and
		/// which are read back.
		/// </summary>
		private	const string _cstrExportModule		   = "CommunicationMenu";
		private	const string _cstrExportMenu		      = "__DDC_ADDONS.0.DDC_MENU_TOP";
		/// <summary>
		/// OnConfigured starts observing this variable's value attribute. When the value becomes
		/// "1", OnDeviceDriverUpdate marks the module parameters as modified.
		/// </summary>
		private	const string _cstrDataSetStateVariable = "__DDC_ADDONS.0.__DDC__DATASETMODIFIED";
		/// <summary>
		/// Every OnProgress call made while the documentation string is built shows this text, from
		/// the first 0 to the final 100.
		/// </summary>
		private	const string _cstrPrintUserMessage	   = "Generating print document ...";
		/// <summary>
		/// The value attribute of this enum variable feeds OnMethodStatusUpdate, which casts the
		/// raw enum value to MethodStatus.
		/// </summary>
		private	const string _cstrMethodGUIMethodStatusVariable = "__DDC_ADDONS.0.__DDC__METHODGUI_METHODSTATUS_ENUM";

 		//----------------------------------------------------------------
		// Private types
		//----------------------------------------------------------------
		private enum MethodStatus
		{
         /// <summary>
         /// The numbers matter because OnMethodStatusUpdate casts the device value straight to this
         /// type: 0 is inActive, 1 begin_method_sequence, and so on up to 8 finished. Reordering or
         /// inserting members changes how device values are read. Any value without a name falls to
         /// the default branch there, which locks.
         /// </summary>
         inActive = 0,
			begin_method_sequence,
			end_method_sequence,
			running,
			waiting_UserInput,
			waiting_IO,
			waiting_Time,
			aborting,
			finished
		}

		// Set data set modified attribute address (is equal for all slots)
		private int _iDataSetStateDDAttribute;
		// Method status attribute address (is equal for all slots)
		private int _iMethodStatusDDAttribute;
		// Thread signal object for synchronous access
		private AutoResetEvent _SetSignal = null;
		// DD access object for DD attribute access
		private IDeviceDriver _DeviceDriver = null;
		// Flags returned when the internal observers are started
		private Types.tAttributeFlags _byAttrFlags = 0;
		/// <summary>
		/// Both StartObserve calls in OnConfigured write their output flags into this field and
		/// into _byAttrFlags. After configuring, both fields hold the flags of the last
		/// registration that ran, which is the method status one when both succeed.
		/// </summary>
		private Types.tParamFlags _enParamFlags = 0;
		// Counter of nested method sequences
		private int _iCounter4MethodSequence = 0;



      //----------------------------------------------------------------
      // constructor
      //----------------------------------------------------------------
		public CWDDBusinessObject()
		{
		}



		//----------------------------------------------------------------
		// Configuring
		//----------------------------------------------------------------
		protected override void OnConfigured()
		{
			// Get DD, create observers
			_DeviceDriver = GetDeviceDriver();
			// GetDeviceDriver returns null for module types it does not know. No observer is
			// registered in that case, both attribute ids stay 0, and OnRelease skips StopObserve
			// for them.
			if (_DeviceDriver != null)
			{
				short   iTLOId;

				// Register datamodified state observer for internal purpose
				iTLOId = _DeviceDriver.GetTLOId(_cstrDataSetStateVariable);
				// A TLO id of 0 means the name was not resolved. This observer is then skipped
				// without any trace or error.
				if (iTLOId != 0)
				{
					// Read DD address of dataset modified state attribute (Value)
					// Set some initial value and start observing
					_iDataSetStateDDAttribute = _DeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etValue);
					// An attribute id of 0 is handled the same way: the field stays 0, which
					// OnRelease takes to mean "never observed".
					if (_iDataSetStateDDAttribute != 0)
					{
                  Types.eOnOfflineIdx eOnline = Types.eOnOfflineIdx.eOffline;

						// Just set a dummy value.
                  _DeviceDriver.ValueMenuItemSetValue(_iDataSetStateDDAttribute, eOnline, 0, null);
						// The 0 is written before StartObserve. OnDeviceDriverUpdate reacts only
						// to "1", so a 0 reported when observing starts does not mark the
						// parameters as modified. The write passes no callback and is not waited
						// for.
						_DeviceDriver.StartObserve(_iDataSetStateDDAttribute, eOnline, new Types.tObserverCallBack(this.OnDeviceDriverUpdate), out _byAttrFlags, out _enParamFlags);
					}
				}

				// Register Method status enum observer for internal purpose
				iTLOId = _DeviceDriver.GetTLOId(_cstrMethodGUIMethodStatusVariable);
				if (iTLOId != 0)
				{
					// Read DD address of method status attribute (Value)
					// and start observing
					_iMethodStatusDDAttribute = _DeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etValue);
					if (_iMethodStatusDDAttribute != 0)
					{
                  Types.eOnOfflineIdx eOnline = Types.eOnOfflineIdx.eOffline;

						// No start value is written for the method status, unlike the dataset
						// attribute. The first notification the driver delivers decides whether
						// the inherited lock flag gets set.
						_DeviceDriver.StartObserve(_iMethodStatusDDAttribute, eOnline, new Types.tObserverCallBack(this.OnMethodStatusUpdate), out _byAttrFlags, out _enParamFlags);
					}
				}
			}
			// The base class is configured only after both observers are in place.
			base.OnConfigured();
		}

		/// <summary>
		/// Undoes OnConfigured. For each attribute id that is non-zero, StopObserve gets the same
		/// offline index and a delegate bound to the same handler used at registration.
		/// _DeviceDriver is cleared afterwards. The export, import and browse methods do not depend
		/// on this, because they call GetDeviceDriver again each time.
		/// </summary>
		protected override void OnRelease()
		{
			if (_DeviceDriver != null)
			{
				if (_iDataSetStateDDAttribute != 0)
				{
					_DeviceDriver.StopObserve(_iDataSetStateDDAttribute, Types.eOnOfflineIdx.eOffline, new Types.tObserverCallBack(this.OnDeviceDriverUpdate));
				}
				if (_iMethodStatusDDAttribute != 0)
				{
					_DeviceDriver.StopObserve(_iMethodStatusDDAttribute, Types.eOnOfflineIdx.eOffline, new Types.tObserverCallBack(this.OnMethodStatusUpdate));
				}
				_DeviceDriver = null;
			}
			base.OnRelease();
		}


		//----------------------------------------------------------------
		// Get device driver from DTMModule
		//----------------------------------------------------------------
		private IDeviceDriver GetDeviceDriver()
		{
			// Only five module types are checked. For each, the module is cast and its
			// DeviceDriver property is returned. Any other module type leaves oDD null.
			IDeviceDriver oDD = null;

			if (DTMModule is DDDeviceDTM)
			{
				oDD = ((DDDeviceDTM)DTMModule).DeviceDriver;
			}
			else if (DTMModule is DDDeviceDTMWithoutOnlineDataDTM)
			{
				oDD = ((DDDeviceDTMWithoutOnlineDataDTM)DTMModule).DeviceDriver;
			}
			else if (DTMModule is DDGatewayDTM)
			{
				oDD = ((DDGatewayDTM)DTMModule).DeviceDriver;
			}
			else if (DTMModule is DDGatewayDTMWithoutOnlineDataDTM)
			{
				oDD = ((DDGatewayDTMWithoutOnlineDataDTM)DTMModule).DeviceDriver;
			}
			else if (DTMModule is DDCommDTM)
			{
				oDD = ((DDCommDTM)DTMModule).DeviceDriver;
			}

			return oDD;
		}


		#region Variable Export / Import
		//----------------------------------------------------------------
		// Export variables to xml document
		//----------------------------------------------------------------
		public override bool ExportVariables(XmlDocument xmlDocument, XmlNode rootNode, EXPORT exportMode)
		{
			// create initial nodes and identifiers
			XmlElement oParentElement = xmlDocument.CreateElement("ExportedVariables");
			// The output shape is an ExportedVariables element appended to rootNode. It holds one
			// fdt:DtmVariables element whose name is OfflineParameter, and every exported variable
			// node goes under that inner element.
			XmlElement oElement = xmlDocument.CreateElement("fdt", "DtmVariables", "x-schema:FDTDataTypesSchema.xml");
			oElement.SetAttribute("name", "OfflineParameter");
			oParentElement.AppendChild(oElement);
			rootNode.AppendChild(oParentElement);

			// Any mode not named here behaves like AllPersistentVariables.
			switch (exportMode)
			{
				case EXPORT.AllPersistentVariables:
				{
					AddAllPersistentVariables(xmlDocument, oElement);
					break;
				}
				case EXPORT.ImportExportDialogData:
				{
					string [,]  menuElements;
					int i;

					// Export all variables of the export menu
					menuElements = DTMModule.Resource.GetMenuElements(_cstrExportModule, _cstrExportMenu);
					// Length on a two-dimensional array counts all cells, so it is 0 only when
					// there are no rows. Rows are walked with GetLength(0). Column 0 holds the
					// element name and column 1 its kind, and only variable rows are exported;
					// menu and method rows are skipped.
					if (menuElements.Length > 0)
					{
						for (i = 0; i < menuElements.GetLength(0); i++)
						{
							if (menuElements[i, 1] == _cstrDianavVAR)
							{
								AddDDVariable(xmlDocument, oElement, menuElements[i, 0]);
							}
						}
					}
					break;
				}

				case EXPORT.AllVariables:
				{
					AddAllVariables(xmlDocument, oElement);
					break;
				}
				default:
				{
					AddAllPersistentVariables(xmlDocument, oElement);
					break;
				}
			}
			// Returns true whatever was written, including the case where no variable passed the
			// filters.
			return true;
		}

      //--------------------------------------------------------------
		// Add all variables of the device to the XMLDocument.
		//--------------------------------------------------------------
		private void AddAllVariables(XmlDocument xmlDocument, XmlNode rootNode)
		{
			// Goes through every TLO the driver lists, converting each enumerator value to a short
			// id, and exports only those whose kind is variable. Visibility and per-type
			// formatting are left to AddDDVariable.
			IDeviceDriver aDeviceDriver = GetDeviceDriver();

			// add all variables
			IEnumerator oTLOEnumerator = aDeviceDriver.GetTLOEnumerator();
			while (oTLOEnumerator.MoveNext())
			{
				short shTLOID = Convert.ToInt16(oTLOEnumerator.Current);
				Types.eTLOKind          enKind = aDeviceDriver.GetTLOKind(shTLOID);
				if (enKind == Types.eTLOKind.tlkVariable)
				{
					AddDDVariable(xmlDocument, rootNode, aDeviceDriver.GetTLOName(shTLOID));
				}
			}
		}


		//----------------------------------------------------------
		// Add all persistant variables
		//----------------------------------------------------------
		private void AddAllPersistentVariables(XmlDocument xmlDocument, XmlNode rootNode)
		{
			// Same walk as AddAllVariables, with one more filter. TriggerObserve on the value
			// attribute is called only to get its parameter flags; the returned value is
			// discarded.
			IDeviceDriver aDeviceDriver = GetDeviceDriver();

			// add all persistent variables
			IEnumerator oTLOEnumerator = aDeviceDriver.GetTLOEnumerator();
			while (oTLOEnumerator.MoveNext())
			{
				int iAttrId = 0;
				Types.tParamFlags paramFlags = 0;
				short shTLOID = Convert.ToInt16(oTLOEnumerator.Current);
				Types.eTLOKind          enKind = aDeviceDriver.GetTLOKind(shTLOID);
				if (enKind == Types.eTLOKind.tlkVariable)
				{
					iAttrId = aDeviceDriver.GetTLOAttributeId(shTLOID, (short)Types.eElementType.etValue);
					if (iAttrId != 0)
					{
						Types.tAttributeFlags byAttrType = 0;

						aDeviceDriver.TriggerObserve(iAttrId, Types.eOnOfflineIdx.eOffline, out byAttrType, out paramFlags);
						// Any variable whose flags contain pfTransferToSensor is left out. For
						// example, flags holding only that bit skip the variable, while flags of 0
						// keep it.
						if (!((paramFlags & Types.tParamFlags.pfTransferToSensor) > 0))
						{
							AddDDVariable(xmlDocument, rootNode, aDeviceDriver.GetTLOName(shTLOID));
						}
					}
				}
			}
		}


		//----------------------------------------------------------
		// Add variable with defined name
		//----------------------------------------------------------
		private void AddDDVariable(XmlDocument xmlDocument, XmlNode rootNode, string strVarName)
		{
			IDeviceDriver aDeviceDriver = GetDeviceDriver();
			// Two gates apply. The visibility attribute must exist and read true offline, and the
			// value attribute must exist and be a single-value type; otherwise nothing is added.
			// Only offline data are read. The runtime type of the value then selects exactly one
			// ExportAdd helper, and a type that matches no branch adds no node.
			short   iTLOId = aDeviceDriver.GetTLOId(strVarName);
			int    iAttrId = 0;
			Types.IAttrValueBoolean visibility = null;
        Types.IAttrValueSingleValueBase myValue = null;

			iAttrId = aDeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etVisibility);
			if (iAttrId != 0)
			{
				Types.tAttributeFlags byAttrType = 0;
				Types.tParamFlags paramFlags = 0;

            visibility = aDeviceDriver.TriggerObserve(iAttrId, Types.eOnOfflineIdx.eOffline, out byAttrType, out paramFlags) as Types.IAttrValueBoolean;
            if ((visibility != null) && (visibility.GetValue() == true))
            {
					iAttrId = aDeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etValue);
					if (iAttrId != 0)
					{
						myValue = aDeviceDriver.TriggerObserve(iAttrId, Types.eOnOfflineIdx.eOffline, out byAttrType, out paramFlags) as Types.IAttrValueSingleValueBase;
						if (myValue != null)
						{
							// depending on the attribute type call the appropriate add method
							if ((myValue is Types.IAttrValueBitEnum1) ||
								 (myValue is Types.IAttrValueBitEnum2) ||
								 (myValue is Types.IAttrValueBitEnum3) ||
								 (myValue is Types.IAttrValueBitEnum4))
							{
								XmlElement    bitEnumVariable;
								Types.IAttrValueEnumList myItemList = null;
								uint          uiMaskBit;

								// Add bit enum attribute
								bitEnumVariable = ExportAddBitEnum(xmlDocument, rootNode, strVarName);
								iAttrId = aDeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etValueList);
								if (iAttrId != 0)
								{
									myItemList = aDeviceDriver.TriggerObserve(iAttrId, Types.eOnOfflineIdx.eOffline, out byAttrType, out paramFlags) as Types.IAttrValueEnumList;

									// now add all masks
									for (uiMaskBit = c_uiOne; uiMaskBit <= Convert.ToUInt32(myValue.GetValueString()); uiMaskBit<<=1)
									{
										if (uiMaskBit != 0)
										{
											if ((uiMaskBit & Convert.ToUInt32(myValue.GetValueString())) != 0)
											{
												bool bLabelFound = false;
												// The label comes from the first list item whose
												// flags equal exactly Flag_Constant and whose value
												// equals the mask. The label id is read through
												// TriggerObserve as a string id and escaped. If no
												// item matches, the entry is added with an empty
												// label.
												for (ushort i = 0; i < myItemList.GetItemCount(); i++)
												{
													if ((myItemList.GetItem_Flags(i, aDeviceDriver, Types.eOnOfflineIdx.eOffline) == Types.tListItemFlags.Flag_Constant) &&
														(myItemList.GetItem_Value(i)==uiMaskBit))
													{
														int iLabelId;
														Types.IAttrValueStringId oResource;
														
														iLabelId = myItemList.GetItem_Label(i);
														oResource = null;
														oResource = (Types.IAttrValueStringId)aDeviceDriver.TriggerObserve(iLabelId, Types.eOnOfflineIdx.eOffline, out byAttrType, out paramFlags);

														ExportAddEnumEntries(xmlDocument, bitEnumVariable,
															uiMaskBit.ToString(),
															BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(oResource.GetValue()));

														bLabelFound = true;
														break;
													}
												}
												if (!bLabelFound)
													ExportAddEnumEntries(xmlDocument, bitEnumVariable, uiMaskBit.ToString(), string.Empty);
											}
										}
										else
										{
											break;
										}
									}
								}
							}
							// Add enum attribute
							else if ((myValue is Types.IAttrValueEnum1) ||
                               (myValue is Types.IAttrValueEnum2) ||
                               (myValue is Types.IAttrValueEnum3) ||
                               (myValue is Types.IAttrValueEnum4))
							{
								iAttrId = aDeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etValueList);
								if (iAttrId != 0)
								{
									uint uiBitMask;
									Types.IAttrValueEnumList myItemList = null;
									bool            bFound;

									// Get bit mask
									uiBitMask = Convert.ToUInt32(myValue.GetValueString());
									bFound = false;

									// Find enum entry in list
									myItemList = aDeviceDriver.TriggerObserve(iAttrId, Types.eOnOfflineIdx.eOffline, out byAttrType, out paramFlags) as Types.IAttrValueEnumList;
									for (ushort i = 0; i < myItemList.GetItemCount(); i++)
									{
										if ((myItemList.GetItem_Flags(i, aDeviceDriver, Types.eOnOfflineIdx.eOffline) == Types.tListItemFlags.Flag_Constant) &&
											 (myItemList.GetItem_Value(i)==uiBitMask))
										{
											int iLabelId;
											Types.IAttrValueStringId oResource = null;

											iLabelId = myItemList.GetItem_Label(i);
											oResource = (Types.IAttrValueStringId)aDeviceDriver.TriggerObserve(iLabelId, Types.eOnOfflineIdx.eOffline, out byAttrType, out paramFlags);

											// Add the found enumeration value
											ExportAddEnum(xmlDocument, rootNode, strVarName,
												uiBitMask.ToString(),
												BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(oResource.GetValue()));

											bFound = true;
											break;
										}
									}
									if (!bFound)
									{
										ExportAddEnum(xmlDocument, rootNode, strVarName, uiBitMask.ToString(), string.Empty);
									}
								}
							}
							// Add signed integer attribute
							else if ((myValue is Types.IAttrValueSignedInteger1) ||
									   (myValue is Types.IAttrValueSignedInteger2) ||
									   (myValue is Types.IAttrValueSignedInteger3) ||
                              (myValue is Types.IAttrValueSignedInteger4))
							{
								// Signed integers, and the index types further down, both go
								// through ExportAddInt with the driver's value string unchanged.
								ExportAddInt(xmlDocument, rootNode, strVarName, myValue.GetValueString());
							}
							// Add unsigned integer attribute
							else if ((myValue is Types.IAttrValueUnsignedInteger1) ||
										(myValue is Types.IAttrValueUnsignedInteger2) ||
										(myValue is Types.IAttrValueUnsignedInteger3) ||
                              (myValue is Types.IAttrValueUnsignedInteger4))
							{
								ExportAddUnsigned(xmlDocument, rootNode, strVarName, myValue.GetValueString());
							}
							// Add packed ascii string attribute
							else if (myValue is Types.IParamValueStringPackedAscii)
							{
								// Text values are escaped for use in an XML attribute. The
								// numeric, date and time strings in the other branches are passed
								// on without escaping.
								ExportAddPackedAscii(xmlDocument, rootNode, strVarName, BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(myValue.GetValueString()));
							}
							// Add hex byte string attribute
							else if (myValue is Types.IParamValueStringOctet)
							{
								Types.IParamValueStringOctet myPVSOValue;
								string hexString;

								myPVSOValue = (Types.IParamValueStringOctet)myValue;
								hexString = "";
								// Each byte becomes two uppercase hex digits with no separator, so
								// bytes 0x0A, 0xFF give "0AFF". An empty octet string gives an
								// empty hexString.
								foreach (byte element in myPVSOValue.GetValue())
								{
									hexString = hexString + element.ToString("X02");
								}
								ExportAddHexString(xmlDocument, rootNode, strVarName, hexString);
							}
							// Add index attribute
							else if ((myValue is Types.IAttrValueIndex1) ||
                              (myValue is Types.IAttrValueIndex2) ||
                              (myValue is Types.IAttrValueIndex3) ||
                              (myValue is Types.IAttrValueIndex4))
							{
								ExportAddInt(xmlDocument, rootNode, strVarName, myValue.GetValueString());
							}
							// Add String attribute
							else if ((myValue is Types.IParamValueString) ||
                              (myValue is Types.IParamValueStringAscii) ||
                              (myValue is Types.IParamValueStringPassword) ||
                              (myValue is Types.IParamValueStringEUC))
							{
								ExportAddString(xmlDocument, rootNode, strVarName, BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(myValue.GetValueString()));
							}
							// Add Float attribute
							else if (myValue is Types.IAttrValueReal4)
							{
                        Types.IAttrValueReal4 myAttrValue;
								string floatValue;

								myAttrValue = (Types.IAttrValueReal4)myValue;
								// XmlConvert formats without regard to culture, so 1.5 is written
								// as "1.5" even where the local decimal separator is a comma. The
								// double branch below works the same way.
								floatValue = XmlConvert.ToString(myAttrValue.GetValue());
								ExportAddFloat(xmlDocument, rootNode, strVarName, floatValue);
							}
							// Add Double attribute
							else if (myValue is Types.IAttrValueReal8)
							{
                        Types.IAttrValueReal8 myAttrValue;
								string doubleValue;

								myAttrValue = (Types.IAttrValueReal8)myValue;
								doubleValue = XmlConvert.ToString(myAttrValue.GetValue());
								ExportAddDouble(xmlDocument, rootNode, strVarName, doubleValue);
							}
							// Add Date attribute
							else if (myValue is Types.IParamValueDate)
							{
								// Date, date-time, duration, time and time-value branches all pass
								// the driver's value string through unchanged; only the helper
								// that receives it differs.
								ExportAddDate(xmlDocument, rootNode, strVarName, myValue.GetValueString());
							}
							// Add DateTime attribute
							else if (myValue is Types.IParamValueDateTime)
							{
								ExportAddDateAndTime(xmlDocument, rootNode, strVarName, myValue.GetValueString());
							}
							// Add Time duration attribute
							else if (myValue is Types.IParamValueDuration)
							{
								ExportAddDuration(xmlDocument, rootNode, strVarName, myValue.GetValueString());
							}
							// Add Time Value attribute
							else if (myValue is Types.IParamValueTime)
							{
								ExportAddTime(xmlDocument, rootNode, strVarName, myValue.GetValueString());
							}
							else if (myValue is Types.IParamValueTimeValue)
							{
								// The time-value type is exported through the DTM-specific helper,
								// not a time helper.
								ExportAddDTMSpecific(xmlDocument, rootNode, strVarName, myValue.GetValueString());
							}
						}
					}
				}
			}
		}
		#endregion
		#region Variable import
		//----------------------------------------------------------------
		// Import variables from xml document
		//----------------------------------------------------------------
		public override bool ImportVariables(XmlParameters xmlParameters, EXPORT exportMode)
		{
			// The result starts false and each write's result is ORed into it. True therefore
			// means at least one variable was written successfully, not all of them. A run where
			// nothing is written returns false.
			bool returnValue = false;

			switch (exportMode)
			{
				case EXPORT.AllPersistentVariables:
				{
					returnValue = WriteAllPersistentVariables(xmlParameters);
					break;
				}
				case EXPORT.ImportExportDialogData:
				{
					string [,]  menuElements;
					int i;

					// Import all variables of the export menu
					menuElements = DTMModule.Resource.GetMenuElements(_cstrExportModule, _cstrExportMenu);
					if (menuElements.Length > 0)
					{
						for (i = 0; i < menuElements.GetLength(0); i++)
						{
							if (menuElements[i, 1] == _cstrDianavVAR)
							{
								string varName;
								object value;

								varName = menuElements[i, 0];
								// In dialog mode only variables that the document actually holds
								// are written. The other modes pass a null value on to
								// WriteDDVariable, which then returns false without writing.
								value = xmlParameters.GetParameterValue(varName);
								if (value != null)
								{
									returnValue = returnValue | WriteDDVariable(xmlParameters, varName, value);
								}
							}
						}
					}
					break;
				}
				case EXPORT.AllVariables:
				{
					returnValue = WriteAllVariables(xmlParameters);
					break;
				}
				default:
				{
					returnValue = WriteAllPersistentVariables(xmlParameters);
					break;
				}
			}
			return returnValue;
		}


		//----------------------------------------------------------
		// Write all variables
		//----------------------------------------------------------
		private bool WriteAllVariables(XmlParameters xmlParameters)
		{
			bool returnValue = false;
			IDeviceDriver aDeviceDriver = GetDeviceDriver();

			// Tries every variable TLO the driver lists. A name the document lacks yields null and
			// counts as a failed write.
			IEnumerator oTLOEnumerator = aDeviceDriver.GetTLOEnumerator();
			while (oTLOEnumerator.MoveNext())
			{
				short m_shTLOID = Convert.ToInt16(oTLOEnumerator.Current);
				object objVarValue;
				Types.eTLOKind          enKind = aDeviceDriver.GetTLOKind(m_shTLOID);

				if (enKind == Types.eTLOKind.tlkVariable)
				{
					objVarValue = xmlParameters.GetParameterValue(aDeviceDriver.GetTLOName(m_shTLOID));
					returnValue = returnValue | WriteDDVariable(xmlParameters, aDeviceDriver.GetTLOName(m_shTLOID), objVarValue);
				}
			}
			return returnValue;
		}


		//----------------------------------------------------------
		// Write all persistent variables
		//----------------------------------------------------------
		private bool WriteAllPersistentVariables(XmlParameters xmlParameters)
		{
			bool returnValue = false;
			IDeviceDriver aDeviceDriver = GetDeviceDriver();

			// Uses the same pfTransferToSensor filter as AddAllPersistentVariables, so in this
			// mode import looks at the same set of variables that export wrote.
			IEnumerator oTLOEnumerator = aDeviceDriver.GetTLOEnumerator();
			while (oTLOEnumerator.MoveNext())
			{
				int iAttrId = 0;
				Types.tParamFlags paramFlags = 0;
				short shTLOID = Convert.ToInt16(oTLOEnumerator.Current);
				object objVarValue;
				Types.eTLOKind enKind = aDeviceDriver.GetTLOKind(shTLOID);

				if (enKind == Types.eTLOKind.tlkVariable)
				{
					iAttrId = aDeviceDriver.GetTLOAttributeId(shTLOID, (short)Types.eElementType.etValue);
					if (iAttrId != 0)
					{
						Types.tAttributeFlags byAttrType = 0;
						aDeviceDriver.TriggerObserve(iAttrId, Types.eOnOfflineIdx.eOffline, out byAttrType, out paramFlags);
						if (!((paramFlags & Types.tParamFlags.pfTransferToSensor) > 0))
						{
							objVarValue = xmlParameters.GetParameterValue(aDeviceDriver.GetTLOName(shTLOID));
							returnValue = returnValue | WriteDDVariable(xmlParameters, aDeviceDriver.GetTLOName(shTLOID), objVarValue);
						}
					}
				}
			}
			return returnValue;
		}


		//----------------------------------------------------------
		// Write Variable
		//----------------------------------------------------------
		private bool WriteDDVariable(XmlParameters xmlParameters, string strVarName, object objVarValue)
		{
			bool returnValue = false;
			IDeviceDriver aDeviceDriver = GetDeviceDriver();

			// The TLO must resolve and the value must be non-null. The variable must also be
			// visible in the offline data; a hidden variable is not written and returns false.
			short     iTLOId = aDeviceDriver.GetTLOId(strVarName);
			if (iTLOId != 0 && objVarValue != null) // a variable the document does not hold is not written
			{
				int    iAttrId = 0;
				Types.IAttrValueBoolean visibility = null;

				// Check if variable is visible, which is required for writing value
				iAttrId = aDeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etVisibility);
				if (iAttrId != 0)
				{
					Types.tAttributeFlags byAttrType = 0;
					Types.tParamFlags paramFlags = 0;

					visibility = aDeviceDriver.TriggerObserve(iAttrId, Types.eOnOfflineIdx.eOffline, out byAttrType, out paramFlags) as Types.IAttrValueBoolean;
					if ((visibility != null) && (visibility.GetValue() == true))
					{
						// Write value
						iAttrId = aDeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etValue);
						if (iAttrId != 0)
						{
							// A new event is created for every write and kept in the field that
							// SetValueCallback checks. The callback signals only while the field
							// is non-null. WaitOne has no timeout, so this method returns only
							// after an offline callback has set the event.
							_SetSignal = new AutoResetEvent(false);

							// (thread blocking) value write call
							aDeviceDriver.ValueMenuItemSetValue(iAttrId, Types.eOnOfflineIdx.eOffline, objVarValue, new Types.tSetValueCallBack(SetValueCallback));

							// wait for the write result
							_SetSignal.WaitOne();
							// Clearing the field makes any later callback skip the Set call and
							// leave _SetParameterFlags alone.
							_SetSignal = null;

							// Evaluate writing result
							returnValue = (_SetParameterFlags & Types.tParamFlags.pfValueMask) == (Types.tParamFlags)0;
						}
					}
				}
			}
			return returnValue;
		}
		#endregion
		#region Documentation & Print
		//----------------------------------------------------------------
		// Create a documentation string for XP Dynamics Builder
		//----------------------------------------------------------------
		public override string CreateDocumentation(string strModule, DATASET dataSet)
		{
			string strDocument = "";

			// Get device driver object
			IDeviceDriver aDeviceDriver = GetDeviceDriver();

			// Progress starts at 0 and is reported as 100 after the try block even when an
			// exception occurred. The exception is traced at fatal level and swallowed, and
			// whatever string had been built by then is returned.
			DTMModule.Events.OnProgress(_cstrPrintUserMessage, 0, true);
			try
			{
				int iCounter = 0;
				short shProgress = 0;

				// Start browsing all root nodes
				string[] strRootMenus = DTMModule.Resource.GetRootMenus(strModule);
				foreach (string strRoot in strRootMenus)
				{
					// Update browsing progress
					iCounter++;
					// Progress for each root is computed before that root is processed, using
					// integer division. With 4 roots it reports 25, 50, 75, 100; with 3 roots it
					// reports 33, 66, 100.
					shProgress = Convert.ToInt16((iCounter * 100) / strRootMenus.Length);
					DTMModule.Events.OnProgress(_cstrPrintUserMessage, shProgress, true);

					// A root menu whose name does not resolve to a TLO adds nothing to the
					// document but still counts toward progress.
					short iTLOId = aDeviceDriver.GetTLOId(strRoot);
					int i = 0;
					if (iTLOId != 0)
					{
						// Now get members of the root menu
						i = aDeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etMenuItems);
						Types.tAttributeFlags byAttrType = 0;
						Types.tParamFlags paramFlags = 0;
						Types.IAttrValueMenuItems oDirmOMenuList = aDeviceDriver.TriggerObserve(i, Types.eOnOfflineIdx.eOffline,
							out byAttrType, out paramFlags) as Types.IAttrValueMenuItems;
						if (oDirmOMenuList != null)
						{
							for (ushort j = 0; j < oDirmOMenuList.GetItemCount(); j++)
							{
								Types.tListItemFlags byItemFlags = oDirmOMenuList.GetItem_Flags(j, aDeviceDriver, Types.eOnOfflineIdx.eOffline);
								string strTypeName = oDirmOMenuList.GetItemAttribute_Type(j).ToString();
							}
						}
						// Create menu shapshot
						CreateXPMenuDocumentation(strModule, strRoot, dataSet,
							ref strDocument, ref shProgress);
					}
				}
		   }
		   catch (System.Exception e)
		   {
				Tracer.Exception(Tracer.TRACE_LEVEL_FATAL, e);
		   }
			DTMModule.Events.OnProgress(_cstrPrintUserMessage, 100, false);

			return strDocument;
		}


		//----------------------------------------------------------------
		// Create menu documentation string for XP Dynamics Builder
		//----------------------------------------------------------------
		private void CreateXPMenuDocumentation(string strModule, string strMenu, DATASET dataSet,
																ref string strDocument, ref short shProgress)
		{
			// Recursive: each submenu calls back into this method with the same document and
			// progress references. shProgress is only re-reported here, never changed, so nested
			// menus show the progress of their root.
			DTMModule.Events.OnProgress(_cstrPrintUserMessage, shProgress, true);

			// Get device driver object
			IDeviceDriver aDeviceDriver = GetDeviceDriver();

			// Get all elements of the menu to browse
			string [,] strElements = DTMModule.Resource.GetMenuElements(strModule, strMenu);

			// EnterMenu
			strDocument +=
				"<DocumentVariables fdt:name=\"" +
				BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(DTMModule.Resource.GetResourceLabel(strMenu)) +
				"\">";

			// Each menu becomes a DocumentVariables element named by its escaped resource label,
			// closed after its elements. Submenus nest inside through recursion, visible variables
			// add DocumentVariable elements, and method rows add nothing.
			for (int i = 0; i < strElements.GetLength(0); i++)
			{
				short iTLOId;

				switch (strElements[i, 1])
				{
					case _cstrDianavMENU:
						CreateXPMenuDocumentation(strModule, strElements[i, 0], dataSet,
							ref strDocument, ref shProgress);
						break;
					case _cstrDianavVAR:
						iTLOId = aDeviceDriver.GetTLOId(strElements[i, 0]);
						int iAttrId = 0;
						Types.tAttributeFlags byAttrType = 0;
						Types.tParamFlags paramFlags = 0;
						Types.IAttrValueBoolean oDirmOBoolean = null;
						Types.IAttrValueSingleValueBase oDirmOAny = null;
						Types.IAttrValueEnumList oDirmOEnumList = null;
						Types.eOnOfflineIdx onofflineIdx = Types.eOnOfflineIdx.eOffline;

						// Should we read online values?
						if (dataSet == BaseDefinitions.DATASET.CURRENT)
						{
							// For CURRENT, every attribute of this variable (visibility, value,
							// value list, unit) is read from the online data; every other dataset
							// reads offline.
							onofflineIdx = Types.eOnOfflineIdx.eOnline;
						}

						iAttrId = aDeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etVisibility);
						if (iAttrId != 0)
						{
							oDirmOBoolean = aDeviceDriver.TriggerObserve(iAttrId, onofflineIdx,
								out byAttrType, out paramFlags) as Types.IAttrValueBoolean;
							// A hidden variable, or one without a visibility attribute, is left
							// out of the document completely.
							if ((oDirmOBoolean != null) && oDirmOBoolean.GetValue())
							{
								iAttrId = aDeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etValue);
								if (iAttrId != 0)
								{
									oDirmOAny = aDeviceDriver.TriggerObserve(iAttrId, onofflineIdx,
										out byAttrType, out paramFlags) as Types.IAttrValueSingleValueBase;
									if (oDirmOAny != null)
									{
										string strValue = "";
										if ((oDirmOAny is Types.IAttrValueBitEnum1) ||
											 (oDirmOAny is Types.IAttrValueBitEnum2) ||
											 (oDirmOAny is Types.IAttrValueBitEnum3) ||
											 (oDirmOAny is Types.IAttrValueBitEnum4))
										{
											uint lPowerOfTwo;
											// Each set bit is shown as its resource enum label,
											// with labels joined by " | ". Example: value 6 has
											// bits 1 and 2 set, giving the labels for 2 and 4 as
											// "A | B". A bit whose label is empty is dropped along
											// with its separator, because first tracks whether
											// anything has been written yet. A value of 0 shows
											// "-/-". The 32-step cap stops after bit 31.
											lPowerOfTwo = Convert.ToUInt32(oDirmOAny.GetValueAnyType());
											bool first = false;
											if (lPowerOfTwo > 0)
											{
												for (byte i1BitPosition = 0; i1BitPosition < 32 && lPowerOfTwo > 0; lPowerOfTwo >>= 1, ++i1BitPosition)
												{
													if ((lPowerOfTwo & 1) > 0)
													{
														string comma;
														comma = BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(DTMModule.Resource.GetResourceEnumItem(strElements[i, 0], Convert.ToUInt32(1u << i1BitPosition)));
														if ( comma != null && comma.Length > 0)
														{
															if (first)
																strValue += " | ";
															else
																first = true;
															strValue += comma;
														}
													}
												}
											}
											else
											{
												strValue = "-/-";
											}
										}
										else if ((oDirmOAny is Types.IAttrValueEnum1) ||
													(oDirmOAny is Types.IAttrValueEnum2) ||
													(oDirmOAny is Types.IAttrValueEnum3) ||
                                       (oDirmOAny is Types.IAttrValueEnum4))
										{
											iAttrId = aDeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etValueList);
											if (iAttrId != 0)
											{
												oDirmOEnumList = aDeviceDriver.TriggerObserve(iAttrId, onofflineIdx,
													out byAttrType, out paramFlags) as Types.IAttrValueEnumList;
												// An enum value is shown only when IsEnumItemPresent
												// finds it in the list with the constant flag;
												// otherwise the display stays empty. A missing
												// value-list attribute also leaves it empty.
												if (IsEnumItemPresent(oDirmOEnumList, Convert.ToUInt32(oDirmOAny.GetValueAnyType()), onofflineIdx))
												{
													  strValue = BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(DTMModule.Resource.GetResourceEnumItem(strElements[i, 0], Convert.ToUInt32(oDirmOAny.GetValueAnyType())));
												}
											}
										}
										else if (oDirmOAny is Types.IParamValueDate)
										{
											Types.IParamValueDate myDate = (Types.IParamValueDate)oDirmOAny;
											DateTime myDateTime = myDate.GetDateValue();
											// ToShortDateString follows the current culture, so
											// the same date prints differently on machines with
											// different regional settings.
											strValue = myDateTime.ToShortDateString();
										}
										else if (oDirmOAny is Types.IParamValueTimeValue)
										{
											Types.IParamValueTimeValue myVal = (Types.IParamValueTimeValue)oDirmOAny;
											Int64 myValueParts = 0;
											myVal.GetValueParts(out myValueParts);

											// The code treats 32000 units as one second and splits
											// the remainder into seconds, minutes, hours and days.
											// Example: 32000 × 3661 + 16000 gives a fraction of
											// 16000, 1 second, 1 minute, 1 hour and 0 days, so the
											// result is "01:01:01" plus the fraction appended
											// below.
											Int64 myContaTime = myValueParts % 32000;
											myValueParts = myValueParts / 32000;
											Int64 mySeconds = myValueParts % 60;
											myValueParts = myValueParts / 60;
											Int64 myMinutes = myValueParts % 60;
											myValueParts = myValueParts / 60;
											Int64 myHours = myValueParts % 24;
											myValueParts = myValueParts / 24;
											Int64 myDays = myValueParts;

											if (myDays > 0)
												strValue = myDays.ToString() + ".";
											else
												strValue = string.Empty;
											strValue += string.Format("{0:00}:{1:00}:{2:00}", myHours, myMinutes, mySeconds);
											if (myContaTime != 0)
											{
												// Scales the leftover units to five digits: 16000 ×
												// 100 / 32 = 50000, appended as ".50000". A full
												// second would be 100000, so the digits are
												// hundred-thousandths of a second. With no leftover
												// units, nothing is appended.
												myContaTime = myContaTime * 100;
												myContaTime = myContaTime / 32;
												strValue += string.Format( CultureInfo.CurrentCulture, ".{0:00000}", myContaTime);
											}
										}
										else if (oDirmOAny is Types.IParamValueStringOctet)
										{
											Types.IParamValueStringOctet myOctetString = (Types.IParamValueStringOctet)oDirmOAny;
											// Octet strings use their own value string here, not
											// the hex formatting used in export.
											strValue = myOctetString.GetValueString();
										}
										else
										{
											strValue = BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(oDirmOAny.GetValueString());
										}
										// When the menu row has a non-empty third column, that
										// alias picks the label resource. The description is still
										// looked up under the real name in column 0.
										string strVariableAlias = ((strElements.GetLength(1) > 2) && (!strElements[i, 2].Equals(string.Empty))) ?
											strElements[i, 2] : strElements[i, 0];

										strDocument +=
											"<DocumentVariable fdt:name=\"" +
											BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(DTMModule.Resource.GetResourceLabel(strVariableAlias)) +
											"\"  fdt:display=\"" +
											strValue +
											"\"  fdt:descriptor=\"" +
											BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(DTMModule.Resource.GetResourceDescription(strElements[i, 0])) +
											"\" >";

										// A unit is emitted only when the unit attribute reads as
										// a string id or a string value and is not empty. Any
										// other attribute type, or an empty string, leaves out the
										// fdt:Unit element.
										iAttrId = aDeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etUnit);
										if (iAttrId != 0)
										{
											Types.IAttributeValueBase value = aDeviceDriver.TriggerObserve(iAttrId, onofflineIdx,
												out byAttrType, out paramFlags);
											if (value != null)
											{
												string strUnit = "";
												if (value is Types.IAttrValueStringId)
												{
													Types.IAttrValueStringId strRes = (Types.IAttrValueStringId)value;
													if ((strRes != null) && (strRes.GetValue() != ""))
														strUnit = BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(strRes.GetValue());
												}
												else if (value is Types.IParamValueString)
												{
													Types.IParamValueString strRes = (Types.IParamValueString)value;
													if ((strRes != null) && (strRes.GetValueString() != ""))
														strUnit = BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(strRes.GetValueString());
												}
												if (strUnit != "")
													strDocument +=
														"<fdt:Unit> <fdt:EnumeratorVariable> <fdt:Variable> <fdt:EnumeratorEntry index=\"1\" name=\"" +
														strUnit +
														"\"/></fdt:Variable> </fdt:EnumeratorVariable> </fdt:Unit>";
											}
										}
										// Each DocumentVariable element is closed right after its
										// optional unit, so it never holds anything else.
										strDocument += "</DocumentVariable>";
									}
								}
							}
						}
						break;
					// Method rows are skipped in the documentation, while BrowseModuleMenu reports
					// them.
					case _cstrDianavMETHOD:
						break;
				}
			}
			// ExitMenu
			strDocument += "</DocumentVariables>";
		}

		//----------------------------------------------------------------
		// Helper function to determine whether the current
		// enumeration value is in the list of viable enums and is not
		// hidden.
		// PARAMETERS :
		//		Types.IAttrValueEnumList enumList
		//			The viable enum list to evaluate.
		//		Uint value
		//			The enum value to check for.
		//		Types.eOnOfflineIdx onofflineIdx
		//			The ISORUN flag indicating the online or
		//			offline dataset.
		// RETURNS :
		//		Bool stating whether the enum is viable or not.
		//----------------------------------------------------------------
		bool IsEnumItemPresent (Types.IAttrValueEnumList enumList, uint value, Types.eOnOfflineIdx onofflineIdx )
		{
			// Returns true for the first item whose value matches and whose flags include the
			// Flag_Constant bit. Other flag bits may be set as well, which is looser than the
			// exact-equality test in AddDDVariable. A null list gives false. The flags are read
			// through the _DeviceDriver field, not through GetDeviceDriver.
			bool returnValue = false;

			if (enumList != null)
			{
				for (ushort i = 0; i < enumList.GetItemCount(); i++)
				{
					if ((enumList.GetItem_Value(i) == value) && ((enumList.GetItem_Flags(i, _DeviceDriver, onofflineIdx) & Types.tListItemFlags.Flag_Constant) != 0))
					{
						returnValue = true;
						break;
					}
				}
			}
			return returnValue;
		}
		#endregion
		#region Dataset handling
		//----------------------------------------------------------------
		// Load dictionary with persistent data.
		//----------------------------------------------------------------
		public override void LoadPersistentData(Hashtable dict)
		{
		}


		//----------------------------------------------------------------
		// Save dictionary with persistent data.
		//----------------------------------------------------------------
		public override void SavePersistentData(ResXResourceWriter resWriter)
		{
		}


		//----------------------------------------------------------------
		// Write 1 to lock dataset
		//----------------------------------------------------------------
		public override void LockDataset()
		{
			// Writes 1 to the lock-state variable through SetDataSetValue.
			SetDataSetValue(1);
		}


		//----------------------------------------------------------------
		// Write 0 to unlock dataset
		//----------------------------------------------------------------
		public override void UnlockDataset()
		{
			// Writes 0 to the same variable that LockDataset sets to 1.
			SetDataSetValue(0);
		}


		//----------------------------------------------------------------
		// Writes the given value to the dataset lock state variable
		//----------------------------------------------------------------
		private void SetDataSetValue(int i)
		{
			// Resolves the variable named by the inherited lock-state constant and writes the
			// offline value with no callback. The write is neither waited for nor checked, unlike
			// WriteDDVariable.
			IDeviceDriver oDD = GetDeviceDriver();
			short    iId = oDD.GetTLOId(_cstrDataSetLockState);
			int     iAttr = oDD.GetTLOAttributeId(iId, (short)Types.eElementType.etValue);

			oDD.ValueMenuItemSetValue(iAttr, Types.eOnOfflineIdx.eOffline, i, null);
		}


		/// <summary>
		/// The user level is ignored, so no access rule depends on it in this class.
		/// </summary>
		internal override void SetUserLevel(USERLEVEL enLevel)
		{
		}
		#endregion Dataset handling
		#region Internal attribute observers
		//----------------------------------------------------------------
		// One of the BusinessObjects internal observed attributes was changed.
		//----------------------------------------------------------------
		private void OnDeviceDriverUpdate(Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags,
													 Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx byOnline)
		{
			try
			{
				Types.IAttrValueSingleValueBase myValue = newValue as Types.IAttrValueSingleValueBase;
				// Only the value string "1" has an effect. "0" and any other value are ignored, so
				// a modified mark is never cleared here. Exceptions are traced and not passed back
				// to the driver.
				if ((myValue != null) && (myValue.GetValueString() == "1"))
				{
					// trigger an update in the DTM View.
					this.DTMModule.Parameter.SetTransientValidModified();
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(Tracer.TRACE_CATEGORY_GENERIC_CODE, "Exception in internal attribute observer update call", ex);
			}
		}


		//----------------------------------------------------------------
		// An observed method status enum was changed, evaluate the method status
		//----------------------------------------------------------------
		private void OnMethodStatusUpdate(Types.IAttributeValueBase newValue, Types.tAttributeFlags byFlags,
													 Types.tParamFlags enFlags, int iAttributeId, Types.eOnOfflineIdx byOnline)
		{
			try
			{
				// Matching datatype
				if (newValue is Types.IAttrValueEnum1)
				{
					// Notifications are acted on only when the flags include afFlag_Value; other
					// attribute updates leave the counter and the lock untouched.
					if ((byFlags & Types.tAttributeFlags.afFlag_Value) > 0)
					{
                  Types.IAttrValueEnum1 methodStatus = newValue as Types.IAttrValueEnum1;
                  // Cast without a range check: a device value with no named member goes to the
                  // default branch and locks the dataset.
                  MethodStatus iDDValue = (MethodStatus)methodStatus.GetValue();
						switch (iDDValue)
						{
                     // no method active
							case MethodStatus.inActive:
								// no actions, method locking is released when finished
								break;

							// increment system method action counter, to support nested actions.
							case MethodStatus.begin_method_sequence:
							{
								// Increments under _SyncObject, the same lock the finished branch
								// takes before reading the counter, so nested sequences are
								// counted consistently.
								lock(_SyncObject)
								{
									_iCounter4MethodSequence++;
								}
								break;
							}

							// decrement system method action counter, to support nested actions
							case MethodStatus.end_method_sequence:
							{
                     lock(_SyncObject)
                     {
   									_iCounter4MethodSequence--;
									   // The assertion flags an end without a matching begin, but
									   // the counter is still decremented and can go below 0.
									   Tracer.Assert(_iCounter4MethodSequence >= 0, "A method sequence is ended, but no method sequence is started!");
               	   }
								break;
							}

							// something new: we unlock the dataset when there is no active
							// method sequence counter, because only this state can occur when
							// a method is finished. We assume that a command must send all interactions
							// to this attribute, and finish when it is fully completed.
							case MethodStatus.finished:
							{
								lock(_SyncObject)
								{
									// Unlock happens only when no sequence is open. Example:
									// begin, running (locks), end, finished releases the lock;
									// with begin, begin, end, finished the counter is 1 and the
									// lock stays until a later end and finished.
									if (_iCounter4MethodSequence == 0)
									{
										_bIsLockedByMethod = false;
									}
								}
								break;
							}
							// something new: no-default action, we lock the dataset. There are a lot
							// of intermediate events during a method execution
							default:
							{
								lock(_SyncObject)
								{
									// running, the three waiting states, aborting and any unnamed
									// value all set the lock. inActive leaves the flag unchanged.
									_bIsLockedByMethod = true;
								}
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(Tracer.TRACE_CATEGORY_GENERIC_CODE, "Exception in internal attribute observer update call", ex);
			}
		}


		//----------------------------------------------------------------
		// Set value callback for synchronous access
		//----------------------------------------------------------------
		private Types.tParamFlags  _SetParameterFlags = 0;

		/// <summary>
		/// Stores the flags in _SetParameterFlags and wakes WriteDDVariable, but only for offline
		/// callbacks that arrive while a write is waiting. An online callback, or one arriving
		/// after _SetSignal has been cleared, changes nothing.
		/// </summary>
		private void SetValueCallback(Types.IAttributeValueBase value, Types.tParamFlags flags, int Attr, Types.eOnOfflineIdx Status)
		{
			// Check for set action & errors: the driver calls back once per set, its flags tell the errors
			if (Status == Types.eOnOfflineIdx.eOffline &&  _SetSignal != null)
			{
					_SetParameterFlags = flags;
					_SetSignal.Set();
			}
		}
		#endregion
		#region ImportExport support
		//----------------------------------------------------------------
		//! Method for enumerating the dataset or DTM information (callback sequence).
		//----------------------------------------------------------------
		public override void BrowseModule(string strModule, DATASET dataSet, IBrowseModuleEvents pEvents)
		{
			// Get device driver object
			IDeviceDriver aDeviceDriver = GetDeviceDriver();

			// CURRENT browses the online data, and any other dataset browses offline;
			// BrowseModuleMenu repeats this choice for its own reads.
			Types.eOnOfflineIdx onofflineIdx = Types.eOnOfflineIdx.eOffline;

			// Should we read online values?
			if (dataSet == BaseDefinitions.DATASET.CURRENT)
			{
				onofflineIdx = Types.eOnOfflineIdx.eOnline;
			}

			// A null event sink makes the whole call do nothing, without even resolving the root
			// menus.
			if (pEvents != null)
			{
				try
				{
					// Begin browsing
					pEvents.BeginBrowsing();

					// Start browsing all root nodes
					string[] strRootMenus = DTMModule.Resource.GetRootMenus(strModule);
					// Event order is BeginBrowsing, FoundRootMenus with all root names, one
					// BrowseModuleMenu tree per resolvable root at level 0, then EndBrowsing.
					pEvents.FoundRootMenus(strRootMenus);
					foreach (string strRoot in strRootMenus)
					{
						short iTLOId = aDeviceDriver.GetTLOId(strRoot);
						int i = 0;
						if (iTLOId != 0)
						{
							// Now get members of the root menu
							i = aDeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etMenuItems);
							Types.tAttributeFlags byAttrType = 0;
							Types.tParamFlags paramFlags = 0;
							Types.IAttrValueMenuItems myMenuItemList = aDeviceDriver.TriggerObserve(i, onofflineIdx,
								out byAttrType, out paramFlags) as Types.IAttrValueMenuItems;
							if (myMenuItemList != null)
							{
								for (ushort j = 0; j < myMenuItemList.GetItemCount(); j++)
								{
									Types.tListItemFlags byItemFlags = myMenuItemList.GetItem_Flags(j, aDeviceDriver, onofflineIdx);
									string strTypeName = myMenuItemList.GetItemAttribute_Type(j).ToString();
								}
							}
							// Create menu shapshot
							BrowseModuleMenu(strModule, strRoot, dataSet,
								pEvents, 0);
						}
					}
					// End browsing
					pEvents.EndBrowsing();
			   }
			   catch (System.Exception e)
			   {
					// An exception is traced at fatal level and swallowed, so EndBrowsing is never
					// sent for that browse.
					Tracer.Exception(Tracer.TRACE_LEVEL_FATAL, e);
			   }
			}
		}


		//----------------------------------------------------------------
		//! Method for enumerating the dataset or DTM information for one menu.
		//----------------------------------------------------------------
		public override void BrowseModuleMenu(string strModule, string strMenuId,
															DATASET dataSet, IBrowseModuleEvents pEvents, int iLevel)
		{
			// Get device driver object
			IDeviceDriver aDeviceDriver = GetDeviceDriver();

			// Sends EnterMenu, then one event per element in resource order, recursing into
			// submenus, then ExitMenu with the same id, label and level. This gives the sink a
			// properly nested sequence.
			Types.eOnOfflineIdx onofflineIdx = Types.eOnOfflineIdx.eOffline;

			// Should we read online values?
			if (dataSet == BaseDefinitions.DATASET.CURRENT)
			{
				onofflineIdx = Types.eOnOfflineIdx.eOnline;
			}
			string strMenuLabel = DTMModule.Resource.GetResourceLabel(strMenuId);
			string strLabel = "", strDescription = "";

			// EnterMenu
			pEvents.EnterMenu(strMenuId, strMenuLabel, iLevel);

			// Get all elements of the menu
			string [,] strElements = DTMModule.Resource.GetMenuElements(strModule, strMenuId);
			// Column 0 is the element name, column 1 its kind, and an optional column 2 an alias
			// used for the label.
			for (int i = 0; i < strElements.GetLength(0); i++)
			{
				short iTLOId;

				switch (strElements[i, 1])
				{
					case _cstrDianavMENU:
						// The nesting level grows by one for each submenu, so root menus are 0,
						// their submenus 1, and so on.
						BrowseModuleMenu(strModule, strElements[i, 0], dataSet, pEvents, iLevel + 1);
						break;
					case _cstrDianavVAR:
						iTLOId = aDeviceDriver.GetTLOId(strElements[i, 0]);
						int iAttrId = 0;
						Types.tAttributeFlags attrFlags = 0;
						Types.tParamFlags paramFlags = 0;
						Types.IAttrValueBoolean visibility = null;
						Types.IAttrValueSingleValueBase myValue = null;
						Types.IAttrValueStringId myString = null;

						iAttrId = aDeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etVisibility);
						// break here leaves the switch, not the loop. The variable is skipped
						// without a FoundVariable event and browsing continues with the next
						// element.
						if (iAttrId == 0)
							break;

						visibility = aDeviceDriver.TriggerObserve(iAttrId, onofflineIdx,
							out attrFlags, out paramFlags) as Types.IAttrValueBoolean;
						if ((visibility == null) || !visibility.GetValue())
							break;

						iAttrId = aDeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etValue);
						if (iAttrId == 0)
							break;

						myValue = aDeviceDriver.TriggerObserve(iAttrId, onofflineIdx,
							out attrFlags, out paramFlags) as Types.IAttrValueSingleValueBase;
						if (myValue == null)
							break;

						string strValue = "";

						// Evaluate enum attribute
						if ((myValue is Types.IAttrValueBitEnum1) ||
							 (myValue is Types.IAttrValueBitEnum2) ||
							 (myValue is Types.IAttrValueBitEnum3) ||
							 (myValue is Types.IAttrValueBitEnum4))
						{
							uint lPowerOfTwo;
							// Same bit-enum formatting as the documentation: labels of the set
							// bits joined by " | ", empty labels dropped, "-/-" for 0.
							lPowerOfTwo = Convert.ToUInt32(myValue.GetValueAnyType());
							bool first = false;
							if (lPowerOfTwo > 0)
							{
								for (byte i1BitPosition = 0; i1BitPosition < 32 && lPowerOfTwo > 0; lPowerOfTwo >>= 1, ++i1BitPosition)
								{
									if ((lPowerOfTwo & 1) > 0)
									{
										string comma;
										comma = BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(DTMModule.Resource.GetResourceEnumItem(strElements[i, 0], Convert.ToUInt32(1u << i1BitPosition)));
										if ( comma != null && comma.Length > 0)
										{
											if (first)
												strValue += " | ";
											else
												first = true;
											strValue += comma;
										}
									}
								}
							}
							else	// No bit set.
							{
								strValue = "-/-";
							}
						}
						else if ((myValue is Types.IAttrValueEnum1) ||
									(myValue is Types.IAttrValueEnum2) ||
									(myValue is Types.IAttrValueEnum3) ||
                           (myValue is Types.IAttrValueEnum4))
						{
							// Unlike the documentation, the enum label is looked up for any value,
							// without checking the value list.
							strValue = BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(DTMModule.Resource.GetResourceEnumItem(strElements[i, 0], Convert.ToUInt32(myValue.GetValueAnyType())));
						}
						else
						{
							strValue = BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(myValue.GetValueString());
						}
						string strVariableAlias = ((strElements.GetLength(1) > 2) && (!strElements[i, 2].Equals(string.Empty))) ?
							strElements[i, 2] : strElements[i, 0];
						strLabel = BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(DTMModule.Resource.GetResourceLabel(strVariableAlias));
						strDescription = BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(DTMModule.Resource.GetResourceDescription(strElements[i, 0]));
						string strUnit = "";

						// Only a string-id unit is accepted here. A unit stored as a plain string
						// value, which the documentation would show, gives an empty strUnit.
						iAttrId = aDeviceDriver.GetTLOAttributeId(iTLOId, (short)Types.eElementType.etUnit);
						if (iAttrId != 0)
						{
							myString = aDeviceDriver.TriggerObserve(iAttrId, onofflineIdx,
								out attrFlags, out paramFlags) as Types.IAttrValueStringId;
							if ((myString != null) && (myString.GetValue() != ""))
								strUnit = BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(myString.GetValue());
						}
						// Reports the real name, the escaped label from the alias or name, the
						// description, the formatted value and the unit (empty when none).
						pEvents.FoundVariable(strElements[i, 0], strLabel, strDescription, strValue, strUnit);
				   break;
					case _cstrDianavMETHOD:
						strLabel = BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(DTMModule.Resource.GetResourceLabel(strElements[i, 0]));
						strDescription = BaseDefinitions.BaseFunctions.EscapeForXMLAttributeValue(DTMModule.Resource.GetResourceDescription(strElements[i, 0]));
						// Methods report only name, label and description, with no visibility
						// check.
						pEvents.FoundMethod(strElements[i, 0], strLabel, strDescription);
				   break;
				}
			}
			// ExitMenu
			pEvents.ExitMenu(strMenuId, strMenuLabel, iLevel);
		}
		#endregion ImportExport support


		#region Methods to be called by the project
		// All methods can be reduced if the user is implementing the business
		// object dirctly from the IDTMBusinessObject interface.

		//----------------------------------------------------------------
		// Get the value of a dynamic variable
		//----------------------------------------------------------------
		public override object GetValue(BaseDefinitions.DATASET enDataSet, int ObjectId)
		{
			// Returns null for every dataset and id; this class keeps no dynamic object cache.
			return null;
		}

		//----------------------------------------------------------------
		// Set the value of a dynamic variable
		//----------------------------------------------------------------
		public override bool SetValue(BaseDefinitions.DATASET enDataSet, int ObjectId, object Value)
		{
			// Returns false for every call, without storing the value.
			return false;
		}

		//----------------------------------------------------------------
		// Write the value of a dynamic variable
		//----------------------------------------------------------------
		public override bool WriteValue(BaseDefinitions.DATASET enDataSet, int ObjectId, object Value)
		{
			// Returns false for every call; values reach the device only through ImportVariables.
			return false;
		}

		//----------------------------------------------------------------
		// Start object observer
		//----------------------------------------------------------------
		public override void StartObserveValue(BaseDefinitions.DATASET enDataSet, int ObjectId)
		{
		}

		//----------------------------------------------------------------
		// Stop object observer
		//----------------------------------------------------------------
		public override void StopObserveValue(BaseDefinitions.DATASET enDataSet, int ObjectId)
		{
		}

		//----------------------------------------------------------------
		// Evaluate pre validation of the value of a dynamic variable
		//----------------------------------------------------------------
		public override bool PreValidateGUIValue(BaseDefinitions.DATASET enDataSet, int ObjectId, ref object Value)
		{
			// Accepts every value and leaves the referenced Value unchanged.
			return true;
		}

		//----------------------------------------------------------------
		// Validate the value of a dynamic variable
		//----------------------------------------------------------------
		public override bool ValidateGUIValue(BaseDefinitions.DATASET enDataSet, int ObjectId, Object Value)
		{
			// Accepts every value without checking it.
			return true;
		}

		//----------------------------------------------------------------
		// Write the value of a dynamic variable
		//----------------------------------------------------------------
		public override bool WriteGUIValue(BaseDefinitions.DATASET enDataSet, int ObjectId, Object Value)
		{
			// Reports success without writing anything.
			return true;
		}

		//--------------------------------------------------------------
		// Enter menu
		//--------------------------------------------------------------
		public override bool StartMenu(BaseDefinitions.DATASET enDataSet, int ObjectId)
		{
			// Always returns true, whatever the dataset or id.
			return true;
		}


		//--------------------------------------------------------------
		// Exit menu
		//--------------------------------------------------------------
		public override bool ExitMenu(BaseDefinitions.DATASET enDataSet, int ObjectId)
		{
			// Always returns true, whatever the dataset or id.
			return true;
		}

		//----------------------------------------------------------------
		// Enter menu item
		//----------------------------------------------------------------
		public override bool EnterMenuObject(BaseDefinitions.DATASET enDataSet, int MenuId, int ValueId)
		{
			// Always returns true, whatever the menu and value ids.
			return true;
		}

		//----------------------------------------------------------------
		// Exit menu
		//----------------------------------------------------------------
		public override bool ExitMenuObject(BaseDefinitions.DATASET enDataSet, int MenuId, int ValueId)
		{
			// Always returns true, whatever the menu and value ids.
			return true;
		}


		public override CWGenericDataType GetObject(BaseDefinitions.DATASET enDataSet, int ValueId)
		{
			// Returns null for every id, since no generic data objects are held.
			return null;
		}

		public override bool ShowObject(BaseDefinitions.DATASET enDataSet, int ValueId)
		{
			// Always returns true, whatever the dataset or id.
			return true;
		}

		public override Int32 GetIdByName(BaseDefinitions.DATASET dataset, string VariableName)
		{
			// Returns 0 for every name, whether or not the name exists in the driver.
			return 0;
		}

		public override bool AddObject(Int32 NewId,
												 CWGenericDataType data,
												 ObjectChanged ChangeCallBack)
		{
			// Reports success without storing the object or its change callback.
			return true;
		}
      #endregion Methods to be called by the project

      #region Methods to be called by the project
		//----------------------------------------------------------------
		// Initializes the DataSet
		//----------------------------------------------------------------
		public override void InitializeDataSet(string DtmDeviceName)
		{
			// Just a dummy call for compatibility, but in this case,
			// the implementation is not required (no object cache)
		}
		#endregion Methods to be called by the project
	}
}
