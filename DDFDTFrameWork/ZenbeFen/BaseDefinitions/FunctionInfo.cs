using System;
using System.Collections;
using ZenbeFen.BaseDefinitions;
using CyleNor;
using System.IO;

namespace ZenbeFen.BaseDefinitions
{
	/// <summary>
	/// Wrapper class to define the function information for a standard DTM.
	/// </summary>
	public class FunctionInfo
	{
		/// <summary>
		/// Internal constructor to create an information object for a standard DTM. (delivered in DTM Generic Base)
		/// </summary>
		internal FunctionInfo(CWBaseDTM DTMModule)
		{
			// The root group is also a standard group, so standard functions can be added to it
			// directly.
			_DTMModule = DTMModule;
			_bStandardFunction = true;
			_ArrayFunctions = new ArrayList();
			_ArraySubFunctions = new ArrayList();
			_strLabel = "";
			_ApplId = APPLIDS.APPLID_UNDEFINED;
			_strHelp = "";
			_strFdtName = "";
			_enStatus = 0;
			_bIsRoot = true;

			// This is only the initial connection flag; after construction only
			// OnCommunicationStateChange changes it.
			if(
				(DTMModule.CurrentState == FDT_STATE.FDTDTM_OPENCONNECTION) ||
				(DTMModule.CurrentState == FDT_STATE.FDTDTM_OPERATION) ||
				(DTMModule.CurrentState == FDT_STATE.FDTDTM_OPERATION_WAIT) ||
				(DTMModule.CurrentState == FDT_STATE.FDTDTM_OPERATION_RETRY) ||
				(DTMModule.CurrentState == FDT_STATE.FDTDTM_CLOSECONNECTION)
			)
			{
				_bHasCommunication = true;
			}
			else
			{
				_bHasCommunication = false;
			}

			// Only the root subscribes, and Release must run to remove these handlers. Subgroups
			// keep the connection flag they were created with.
			_DTMModule.Delegates.DelegateCommunicationStateChanged += new DelegateCommunicationStateChanged(OnCommunicationStateChange);
			_DTMModule.Delegates.DelegateLanguageChanged += new DelegateLanguageChanged(OnLanguageIdChange);
		}

		/// <summary>
		/// Protected constructor to create an information object for a standard DTM. (internal use only)
		/// </summary>
		protected FunctionInfo(
			CWBaseDTM DTMModule, APPLIDS applId,
			String strHelp, String strFdtName, STATUS enStatus,
			bool bHasCommunication)
		{
			// Standard-function group: it emits a StandardFunctions element carrying its
			// application id and status, and it accepts AddStandardFunction.
			_DTMModule = DTMModule;
			_bStandardFunction = true;
			_ArrayFunctions = new ArrayList();
			_ArraySubFunctions = new ArrayList();
			_strLabel = "";
			_ApplId = applId;
			_strHelp = strHelp;
			_strFdtName = strFdtName;
			_enStatus = enStatus;
			_bIsRoot = false;
			_bHasCommunication = bHasCommunication;
		}

		/// <summary>
		/// Protected constructor to create an information object for a standard DTM. (internal use only)
		/// </summary>
		protected FunctionInfo(
			CWBaseDTM DTMModule, String strDefaultLabel,
			String strHelp, String strFdtName, STATUS enStatus,
			bool bHasCommunication)
		{
			// User group: _bStandardFunction is false, so AddStandardFunction refuses every entry
			// here. It emits a Functions element with its label.
			_DTMModule = DTMModule;
			_bStandardFunction = false;
			_ArrayFunctions = new ArrayList();
			_ArraySubFunctions = new ArrayList();
			_strLabel = strDefaultLabel;
			_ApplId = APPLIDS.APPLID_UNDEFINED;
			_strHelp = strHelp;
			_strFdtName = strFdtName;
			_enStatus = enStatus;
			_bIsRoot = false;
			_bHasCommunication = bHasCommunication;
		}


		internal void Release()
		{
			// Subgroups are released first. They never subscribed, so only the root detaches
			// handlers.
			foreach(FunctionInfo info in _ArraySubFunctions)
			{
				info.Release();
			}
			if(_bIsRoot)
			{
				// A new delegate instance still removes the earlier subscription, because
				// delegates compare equal by target and method.
				_DTMModule.Delegates.DelegateCommunicationStateChanged -= new DelegateCommunicationStateChanged(OnCommunicationStateChange);
				_DTMModule.Delegates.DelegateLanguageChanged -= new DelegateLanguageChanged(OnLanguageIdChange);
			}
			// Handlers are detached above, so no event reaches this object after the module
			// reference is dropped.
			_DTMModule = null;
		}

		/// <summary>
		/// Create a function group to build up a hierarchical function information structure.
		/// </summary>
		/// <param name="applId">
		///		ID of the Function's application
		/// </param>
		/// <param name="strHelp">
		///		Provides help information about the function/function group
		/// </param>
		/// <param name="strFdtName">
		///		Defines a name for the function for standard functions not defined in the FDT specification. (Base name & version). 
		///		This field shall be left blank for standard functions defined in the FDT specification. (see FDT specification)
		/// </param>
		/// <param name="enStatus">
		///		Defines the status of the function
		/// </param>
		/// <returns>
		///		Function information object or null (the function failed)
		/// </returns>
		public FunctionInfo CreateFunctionGroup(
			APPLIDS	applId,
			String	strHelp,
			String	strFdtName,
			STATUS	enStatus)
		{
			FunctionInfo CreatedFunctionInfo = null;

			try
			{
				// Only the root may hold standard-function groups. On any other node this returns
				// null and adds nothing.
				if(_bIsRoot)
				{
					CreatedFunctionInfo = new FunctionInfo(_DTMModule,
							applId, strHelp, strFdtName, enStatus, _bHasCommunication);
					_ArraySubFunctions.Add(CreatedFunctionInfo);
				}
			}
			catch
			{
				// Any failure is reported as null, never as an exception.
				CreatedFunctionInfo = null;
			}

			return CreatedFunctionInfo;
		}

		/// <summary>
		/// Create a function group to build up a hierarchical function information structure.
		/// </summary>
		/// <param name="strDefaultLabel">
		///		Includes a default label for the function/function group. If there is no matching labellist entry for this label via <see cref="CWBaseDTM.Resource"/>.AddLabel, this string will be used as label instead.
		/// </param>
		/// <param name="strHelp">
		///		Provides help information about the function/function group
		/// </param>
		/// <param name="strFdtName">
		///		Defines a name for the function for standard functions not defined in the FDT specification. (Base name & version). 
		///		This field shall be left blank for standard functions defined in the FDT specification. (see FDT specification)
		/// </param>
		/// <param name="enStatus">
		///		Defines the status of the function
		/// </param>
		/// <returns>
		///		Function information object or null (the function failed)
		/// </returns>
		public FunctionInfo CreateFunctionGroup(
			String	strDefaultLabel,
			String	strHelp,
			String	strFdtName,
			STATUS	enStatus)
		{
			FunctionInfo CreatedFunctionInfo = null;

			try
			{
				// User groups can be created under any node, including other user groups.
				CreatedFunctionInfo = new FunctionInfo(_DTMModule,
					strDefaultLabel, strHelp, strFdtName, enStatus, _bHasCommunication);
				_ArraySubFunctions.Add(CreatedFunctionInfo);
			}
			catch
			{
				CreatedFunctionInfo = null;
			}

			return CreatedFunctionInfo;
		}

		/// <summary>
		/// Adds a standard function (delivered in DTM Generic Base) to the function group.
		/// </summary>
		/// <param name="applId">
		///		ID of the Function's application
		/// </param>
		/// <param name="strFdtName">
		///		Defines a name for the function for standard functions not defined in the FDT specification. (Base name & version). 
		///		This field shall be left blank for standard functions defined in the FDT specification. (see FDT specification)
		/// </param>
		/// <param name="strHelp">
		///		Provides help information about the function
		/// </param>
		/// <param name="iFunctionId">
		///		Button-ID of the function (FDT specification or defined by the manufacturer using the range beginning from FunctionBaseNumber)
		/// </param>
		/// <param name="enStatus">
		///		Defines the status of the function
		/// </param>
		/// <param name="strInnerProgId">
		///		Progid of the DTM object (Inner DTM or class in DTM application).
		///		Hint: Use DTMGenericGUI library to accomplish this
		/// </param>
		/// <param name="strInitString">
		///		Initialization string for start of the inner DTM object.
		///		Hint: Use DTMGenericGUI library to accomplish this
		/// </param>
		/// <param name="enDataset">
		///		Defines the functions's dataset
		/// </param>
		/// <returns></returns>
		public Boolean AddStandardFunction(
			APPLIDS applId,
			String strFdtName,
			String strHelp,
			Int32 iFunctionId,
			STATUS	enStatus,
			String strInnerProgId,
			String strInitString,
			DATASET enDataset)
		{
			// The features default to a GUI function printable online, with no icon.
			return AddStandardFunction(
				applId,
				strFdtName,
				strHelp,
				iFunctionId,
				enStatus,
				FEATURE.FEATURE_HASGUI | FEATURE.FEATURE_PRINTABLE_ONLINE,
				strInnerProgId,
				strInitString,
				enDataset,
				null);
		}

		/// <summary>
		/// Adds a standard function (delivered in DTM Generic Base) to the function group.
		/// </summary>
		/// <param name="applId">
		///		ID of the Function's application
		/// </param>
		/// <param name="strFdtName">
		///		Defines a name for the function for standard functions not defined in the FDT specification. (Base name & version). 
		///		This field shall be left blank for standard functions defined in the FDT specification. (see FDT specification)
		/// </param>
		/// <param name="strHelp">
		///		Provides help information about the function
		/// </param>
		/// <param name="iFunctionId">
		///		Button-ID of the function (FDT specification or defined by the manufacturer using the range beginning from FunctionBaseNumber)
		/// </param>
		/// <param name="enStatus">
		///		Defines the status of the function
		/// </param>
		/// <param name="enFeature">
		///		Defines function's interface and functionalities (printable, resizable, has GUI, needs License, ...)
		/// </param>
		/// <param name="strInnerProgId">
		///		Progid of the DTM object (Inner DTM or class in DTM application).
		///		Hint: Use DTMGenericGUI library to accomplish this
		/// </param>
		/// <param name="strInitString">
		///		Initialization string for start of the inner DTM object.
		///		Hint: Use DTMGenericGUI library to accomplish this
		/// </param>
		/// <param name="enDataset">
		///		Defines the functions's dataset
		/// </param>
		/// <returns></returns>
		public Boolean AddStandardFunction(
			APPLIDS applId, 
			String  strFdtName, 
			String  strHelp,
			Int32 iFunctionId,
			STATUS	enStatus,
			FEATURE	enFeature,
			String  strInnerProgId,
			String  strInitString,
			DATASET enDataset)
		{
			return AddStandardFunction(applId, strFdtName, strHelp,
				iFunctionId, enStatus, enFeature, strInnerProgId, 
				strInitString,enDataset, null);
		}

		/// <summary>
		/// Adds a standard function (delivered in DTM Generic Base) to the function group.
		/// </summary>
		/// <param name="applId">
		///		ID of the Function's application
		/// </param>
		/// <param name="strFdtName">
		///		Defines a name for the function for standard functions not defined in the FDT specification. (Base name & version). 
		///		This field shall be left blank for standard functions defined in the FDT specification. (see FDT specification)
		/// </param>
		/// <param name="strHelp">
		///		Provides help information about the function
		/// </param>
		/// <param name="iFunctionId">
		///		Button-ID of the function (FDT specification or defined by the manufacturer using the range beginning from FunctionBaseNumber)
		/// </param>
		/// <param name="enStatus">
		///		Defines the status of the function
		/// </param>
		/// <param name="enFeature">
		///		Defines function's interface and functionalities (printable, resizable, has GUI, needs License, ...)
		/// </param>
		/// <param name="strInnerProgId">
		///		Progid of the DTM object (Inner DTM or class in DTM application).
		///		Hint: Use DTMGenericGUI library to accomplish this
		/// </param>
		/// <param name="strInitString">
		///		Initialization string for start of the inner DTM object.
		///		Hint: Use DTMGenericGUI library to accomplish this
		/// </param>
		/// <param name="enDataset">
		///		Defines the functions's dataset
		/// </param>
		/// <param name="strIconPath">
		/// 	Path to icon file
		/// </param>
		/// <returns></returns>

		public Boolean AddStandardFunction(
			APPLIDS applId, 
			String  strFdtName, 
			String  strHelp,
			Int32 iFunctionId,
			STATUS	enStatus,
			FEATURE	enFeature,
			String  strInnerProgId,
			String  strInitString,
			DATASET enDataset,
			String  strIconPath)
		{
			Boolean _addFunction = false;
			// The entry is refused on user groups. It is also refused when the id already exists
			// in this group or below it; ids in parent or sibling groups are not checked.
			if (_bStandardFunction && (GetFunctionEntry(iFunctionId) == null))
			{
				// The stored label is the appId XML element, not display text. For an application
				// id the switch does not know, it is "", and an entry with an empty label produces
				// no output.
				_ArrayFunctions.Add(new FunctionEntry(true,
					GetApplicationElement(applId),
					strFdtName, strHelp, iFunctionId,
					enStatus, enFeature, strInnerProgId, strInitString,
					enDataset, strIconPath));
				_addFunction = true;
			}
			return _addFunction;
		}

		/// <summary>
		/// Adds a user-defined function (or a reference function for a DD-based DTM) to the function group.
		/// In contrast to the FDT standard functions, no POP is called for these functions (but OnFunctionCall).
		/// </summary>
		/// <param name="strDefaultLabel">
		///		Includes a default label for the function/function group. If there is no matching labellist entry for this label via <see cref="CWBaseDTM.Resource"/>.AddLabel, this string will be used as label instead.
		/// </param>
		/// <param name="strFdtName">
		///		Defines a name for the user-defined function/referenced function
		/// </param>
		/// <param name="strHelp">
		///		Provides help information about the function
		/// </param>
		/// <param name="iFunctionId">
		///		Button-ID of the function (FDT specification or defined by the manufacturer using the range beginning from FunctionBaseNumber)
		/// </param>
		/// <param name="enStatus">
		///		Defines the status of the function
		/// </param>
		/// <param name="enFeature">
		///		Defines function's interface and functionalities (printable, resizable, has GUI, needs License, ...)
		/// </param>
		/// <param name="strInnerProgId">
		///		Progid of the DTM object (Inner DTM or class in DTM application) or program or web page (depends: OnFunctionCall)
		/// </param>
		/// <param name="strInitString">
		///		Initialization string for start of the inner DTM object/program/web page (depends: OnFunctionCall)
		/// </param>
		/// <param name="enDataset">
		///		Defines the functions's dataset
		/// </param>
		/// <returns></returns>
        public Boolean AddUserFunction(
			String	strDefaultLabel, 
			String	strFdtName,
			String  strHelp,
			Int32 iFunctionId,
			STATUS	enStatus,
			FEATURE	enFeature,
			String  strInnerProgId,
			String  strInitString,
			DATASET enDataset)
		{
			return AddUserFunction(strDefaultLabel, strFdtName, 
				strHelp, iFunctionId, enStatus, enFeature,
				strInnerProgId, strInitString, enDataset, null);
		}

		/// <summary>
		/// Adds a user-defined function (or a reference function for a DD-based DTM) to the function group.
		/// In contrast to the FDT standard functions, no POP is called for these functions (but OnFunctionCall).
		/// </summary>
		/// <param name="strDefaultLabel">
		///		Includes a default label for the function/function group. If there is no matching labellist entry for this label via <see cref="CWBaseDTM.Resource"/>.AddLabel, this string will be used as label instead.
		/// </param>
		/// <param name="strFdtName">
		///		Defines a name for the user-defined function/referenced function
		/// </param>
		/// <param name="strHelp">
		///		Provides help information about the function
		/// </param>
		/// <param name="iFunctionId">
		///		Button-ID of the function (FDT specification or defined by the manufacturer using the range beginning from FunctionBaseNumber)
		/// </param>
		/// <param name="enStatus">
		///		Defines the status of the function
		/// </param>
		/// <param name="enFeature">
		///		Defines function's interface and functionalities (printable, resizable, has GUI, needs License, ...)
		/// </param>
		/// <param name="strInnerProgId">
		///		Progid of the DTM object (Inner DTM or class in DTM application) or program or web page (depends: OnFunctionCall)
		/// </param>
		/// <param name="strInitString">
		///		Initialization string for start of the inner DTM object/program/web page (depends: OnFunctionCall)
		/// </param>
		/// <param name="enDataset">
		///		Defines the functions's dataset
		/// </param>
		/// <param name="strIconPath">
		/// 	Path to icon file
		/// </param>
		/// <returns></returns>
		public Boolean AddUserFunction(
			String	strDefaultLabel, 
			String	strFdtName,
			String  strHelp,
			Int32 iFunctionId,
			STATUS	enStatus,
			FEATURE	enFeature,
			String  strInnerProgId,
			String  strInitString,
			DATASET enDataset,
			String  strIconPath)
		{
			Boolean _addFunction = false;
			// This is the same duplicate check as for standard functions, but it is allowed on any
			// group.
			if (GetFunctionEntry(iFunctionId) == null)
			{
				FunctionEntry		newEntry;
				// The license is checked only for GUI functions, and only when the module has a
				// License object.
				if ((enFeature & FEATURE.FEATURE_HASGUI) > 0)
				{
					if (_DTMModule.License != null)
					{
						if (_DTMModule.License.IsModuleLicensed(strInnerProgId, "") == false)
						{
							// not licensed
							enFeature &= FEATURE.FEATURE_PRINTABLE_ONLINE;

							// The mask above keeps at most the online-printable bit. An unlicensed
							// entry therefore loses its GUI and every other feature, and it is
							// marked unlicensed.
							newEntry = new FunctionEntry(false, strDefaultLabel,
								strFdtName, strHelp, iFunctionId, enStatus, enFeature,
								strInnerProgId, strInitString, enDataset, strIconPath);

							newEntry.IsLicensed = false;
							_ArrayFunctions.Add(newEntry);
						}
						else
						{
							newEntry = new FunctionEntry(false, strDefaultLabel,
								strFdtName, strHelp, iFunctionId, enStatus, enFeature,
								strInnerProgId, strInitString, enDataset, strIconPath);
							_ArrayFunctions.Add(newEntry);
						}
					}
					else
					{
						newEntry = new FunctionEntry(false, strDefaultLabel,
							strFdtName, strHelp, iFunctionId, enStatus, enFeature,
							strInnerProgId, strInitString, enDataset, strIconPath);
						_ArrayFunctions.Add(newEntry);
					}
				}
				else
				{
					newEntry = new FunctionEntry(false, strDefaultLabel,
						strFdtName, strHelp, iFunctionId, enStatus, enFeature,
						strInnerProgId, strInitString, enDataset, strIconPath);
					_ArrayFunctions.Add(newEntry);
				}
				_addFunction = true;
			}
			return _addFunction;
		}

		/// <summary>
		/// Adds a separator to the interface (to seperate function groups)
		/// </summary>
		/// <returns></returns>
		public Boolean AddSeparator()
		{
			// Separators share function id -1. Once one exists in a group, GetFunctionEntry(-1)
			// finds it, and a function with id -1 is refused there.
			_ArrayFunctions.Add(new FunctionEntry(false, "", "", "",
						-1, ZenbeFen.BaseDefinitions.STATUS.STATUS_SEPARATOR,
						0, "", "", ZenbeFen.BaseDefinitions.DATASET.DATASET_DTM, null));
			return true;
		}

		/// <summary>
		/// Clears all formerly added functions / function groups.
		/// </summary>
		public void ClearAll()
		{
			_ArrayFunctions.Clear();
			_ArraySubFunctions.Clear();
		}

		/// <summary>
		/// Helper method to get the function info by the button-id (FunctionId).
		/// </summary>
		/// <param name="FunctionId">
		///		Button-ID of the function (FDT specification or defined by the manufacturer using the range beginning from FunctionBaseNumber)
		/// </param>
		/// <returns></returns>
		public FunctionEntry GetFunctionEntry(int FunctionId)
		{
			
			FunctionEntry resultfunctionEntry = null;
			// The search is depth-first: this group's own entries come before its subgroups, and
			// the first match wins. The result is null when the id is absent from the whole
			// subtree.
			foreach(FunctionEntry functionEntry in _ArrayFunctions)
			{
				if(functionEntry.FunctionId == FunctionId)
				{
					resultfunctionEntry = functionEntry;
					break;
				}
			}

			if(resultfunctionEntry == null)
			{
				foreach(FunctionInfo functionInfo in _ArraySubFunctions)
				{
					resultfunctionEntry = functionInfo.GetFunctionEntry(FunctionId);
					if(resultfunctionEntry != null)
					{
						break;
					}
				}
			}

			return resultfunctionEntry;
		}

		internal void OnCommunicationStateChange(bool bHasCommunication)
		{
			// Only the root receives this event, so the flag stored in subgroups keeps its value
			// from creation.
			_bHasCommunication = bHasCommunication;
			_DTMModule.Events.OnFunctionChanged();
		}

		internal void OnLanguageIdChange(int idNewLanguage)
		{
			// Entries keep the language as a string id, which they match against the tokens of
			// their label.
			string strLangId = _DTMModule.GetLangStringFromLangId(idNewLanguage);

			foreach(FunctionEntry entry in _ArrayFunctions)
			{
				entry.OnLanguageIdChange(strLangId);
			}

			// Entries of direct subgroups are updated here too. A single change notification
			// follows all updates.
			foreach(FunctionInfo info in _ArraySubFunctions)
			{
				foreach(FunctionEntry subEntry in info._ArrayFunctions)
				{
					subEntry.OnLanguageIdChange(strLangId);
				}
			}

			_DTMModule.Events.OnFunctionChanged();
		}

		internal bool IsFunctionAvailable(int iFunctionId, bool bAsGUIFunction)
		{
			bool bAvailable = false;
			FunctionEntry entry = GetFunctionEntry(iFunctionId);

			if(entry != null)
			{
				bool bHasGUI = (entry.Feature & FEATURE.FEATURE_HASGUI) != 0;

				// Standard functions count only when asked for as GUI functions. A user function
				// counts when its HASGUI bit matches the request.
				if((!entry.IsStandardFunction && bHasGUI == bAsGUIFunction) ||
					(entry.IsStandardFunction && bAsGUIFunction))
				{
					// A hidden status makes the function available regardless of the connection.
					// Otherwise the enabled bit for the current connection state must be set.
					if(((entry.Status & STATUS.STATUS_ENABLED_ONLINE) > 0 && _bHasCommunication) ||
						((entry.Status & STATUS.STATUS_ENABLED_OFFLINE) > 0 && !_bHasCommunication) ||
						((entry.Status & STATUS.STATUS_HIDDEN) > 0))
					{
						bAvailable = true;
					}
				}
			}

			return bAvailable;
		}

		/// <summary>
		/// Provides information about the defined DTM functions (xml)
		/// </summary>
		/// <returns>Xml text defining the &lt;Functions&gt; element in the DTM information</returns>
		internal String GetFunctionInfo()
		{
			string strResult;

			// The root writes its subgroups before its own entries, whereas fragments write their
			// entries first.
			if((_ArrayFunctions.Count > 0) || (_ArraySubFunctions.Count > 0))
			{
				strResult = "<?xml version=\"1.0\"?>";
				strResult += "<FDT xmlns=\"x-schema:DTMFunctionsSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\" ";
				strResult += "xmlns:appId=\"x-schema:FDTApplicationIdSchema.xml\">";
				strResult += "<Functions label=\"Functions\" fdt:name=\"\" help=\"\">";

				foreach(FunctionInfo info in _ArraySubFunctions)
				{
					// The root's current connection flag is passed down, because subgroups hold
					// only the value from their creation.
					strResult += info.GetFunctionInfoFragment(_bHasCommunication);
				}

				foreach(FunctionEntry entry in _ArrayFunctions)
				{
					strResult += entry.GetFunctionEntryFragment(_DTMModule, _bHasCommunication);
				}

				strResult += "</Functions>";
				strResult += "</FDT>";
			}
			else
			{
				// With nothing registered, a self-closing Functions element is returned, never an
				// empty string.
				strResult = "<?xml version=\"1.0\"?>" +
					"<FDT " +
					"xmlns=\"x-schema:DTMFunctionsSchema.xml\" " +
					"xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\" " +
					"xmlns:appId=\"x-schema:FDTApplicationIdSchema.xml\" " +
					">" +
					"\t\t<Functions label=\"Functions\" fdt:name=\"\" help=\"\"/>" +
					"</FDT>";
			}
			return strResult;
		}

		internal String GetFunctionInfoFragment(bool bHasCommmunication)
		{
			string strResult;

			if (! _bStandardFunction)
			{
				// Label, name and help are inserted without escaping, so they must not contain
				// quotes, < or &.
				strResult = "<Functions label=\"" + _strLabel + "\" " +
					"fdt:name=\"" + _strFdtName + "\" " +
					"help=\"" + _strHelp + "\">";
			}
			else
			{
				strResult = "<StandardFunctions fdt:name=\"" + _strFdtName + "\" " +
					"help=\"" + _strHelp + "\">";
				// An unknown application id adds nothing here.
				strResult += GetApplicationElement(_ApplId);
				strResult += GetStatusElement(_enStatus, bHasCommmunication);
			}

			foreach(FunctionEntry entry in _ArrayFunctions)
			{
				strResult += entry.GetFunctionEntryFragment(_DTMModule, bHasCommmunication);
			}

			foreach(FunctionInfo info in _ArraySubFunctions)
			{
				strResult += info.GetFunctionInfoFragment(bHasCommmunication);
			}

			if (! _bStandardFunction)
			{
				strResult += "</Functions>";
			}
			else
			{
				strResult += "</StandardFunctions>";
			}
			return strResult;
		}

		private String GetApplicationElement(APPLIDS applId)
		{
			string strXmlData = "<appId:ApplicationId applicationId=\"";
			switch(applId)
			{
				case APPLIDS.APPLID_ADJUST_SET_VALUE:
					strXmlData += "fdtAdjustSetValue";
					break;
				case APPLIDS.APPLID_AUDIT_TRAIL:
					strXmlData += "fdtAuditTrail";
					break;
				case APPLIDS.APPLID_CONFIGURATION:
					strXmlData += "fdtConfiguration";
					break;
				case APPLIDS.APPLID_DIAGNOSE:
					strXmlData += "fdtDiagnosis";
					break;
				case APPLIDS.APPLID_FORCE:
					strXmlData += "fdtForce";
					break;
				case APPLIDS.APPLID_OBSERVE:
					strXmlData += "fdtObserve";
					break;
				case APPLIDS.APPLID_OFFLINE_COMPARE:
					strXmlData += "fdtOfflineCompare";
					break;
				case APPLIDS.APPLID_OFFLINE_PARAMETR:
					strXmlData += "fdtOfflineParameterize";
					break;
				case APPLIDS.APPLID_ONLINE_COMPARE:
					strXmlData += "fdtOnlineCompare";
					break;
				case APPLIDS.APPLID_ONLINE_PARAMETR:
					strXmlData += "fdtOnlineParameterize";
					break;
				default:
					strXmlData = "";
					break;
			}
			// An unknown id leaves an empty string, so no half-written element gets closed.
			if(strXmlData != "")
			{
				strXmlData += "\"/>";
			}
			return strXmlData;
		}

		private static string GetStatusElement(STATUS iStatus, bool bShowOnlineFunctions)
		{
			string strXmlData = "<Status ";
			if((iStatus & STATUS.STATUS_CHECKED) > 0)
			{
				strXmlData += "checked=\"1\" ";
			}
			else
			{
				strXmlData += "checked=\"0\" ";
			}
			// The enabled attribute reflects only the bit for the current connection state. For
			// example, STATUS_ENABLED_OFFLINE alone gives enabled="0" while communication is up.
			if(((iStatus & STATUS.STATUS_ENABLED_ONLINE) > 0 && bShowOnlineFunctions == true) ||
				((iStatus & STATUS.STATUS_ENABLED_OFFLINE) > 0 && bShowOnlineFunctions == false))
			{
				strXmlData += "enabled=\"1\" ";
			}
			else
			{
				strXmlData += "enabled=\"0\" ";
			}
			strXmlData += "toggle=\"0\" ";
			if((iStatus & STATUS.STATUS_HIDDEN) > 0)
			{
				strXmlData += "hidden=\"1\" ";
			}
			else
			{
				strXmlData += "hidden=\"0\" ";
			}
			if((iStatus & STATUS.STATUS_SEPARATOR) > 0)
			{
				strXmlData += "separator=\"1\" ";
			}
			else
			{
				strXmlData += "separator=\"0\" ";
			}
			strXmlData += "/>";
			return strXmlData;
		}

		private CWBaseDTM		_DTMModule;
		private ArrayList		_ArrayFunctions;
		private ArrayList		_ArraySubFunctions;
		private String			_strLabel;
		private String			_strHelp;
		private String			_strFdtName;
		private APPLIDS			_ApplId;
		private STATUS			_enStatus;
		private bool			_bStandardFunction;
		private bool			_bIsRoot;
		private bool			_bHasCommunication;

		public class FunctionEntry
		{
			private const String _strdefaultLangID = "en";
			/// <summary>
			/// The language starts as "en" until the first language change arrives.
			/// </summary>
			private String _strLangID = _strdefaultLangID;

			public bool			IsStandardFunction { get { return _bStandardFunction; } }
			private bool		_bStandardFunction;
			private String      _strLabel;
			public String       FdtName { get { return _strFdtName; } }
			private String      _strFdtName;
			private String		_strHelp;
			public Int32      FunctionId { get { return _functionId; } }
			private Int32		_functionId;

			public STATUS		Status { get { return _iStatus; } }
			private STATUS		_iStatus;
			public FEATURE      Feature { get { return _iFeature; } }
			private FEATURE     _iFeature;
			public String		ProgID { get { return _strProgID; } }
			private String		_strProgID;
			public String		InitString { get { return _strInitString; } }
			private String		_strInitString;
			internal bool		IsLicensed { get { return _bIsLicensed; } set { _bIsLicensed = value; } }
			private bool		_bIsLicensed;
			public DATASET		DataSet { get { return _dataset; } }
			private DATASET		_dataset;
			public String		IconPath { get { return _strIconPath; } }
			private String      _strIconPath;


			internal FunctionEntry(bool bStandardFunction,
				String label, String fdtName, 
				String help, int functionId,
				STATUS iStatus, FEATURE iFeature, 
				String strProgId, String strInitString, DATASET dataset,
				String strIconPath)
			{
				_bStandardFunction = bStandardFunction;
				_strLabel = label;
				_strFdtName = fdtName;
				_strHelp = help;
				_functionId = functionId;
				_iStatus = iStatus;
				_iFeature = iFeature;
				_strProgID = strProgId;
				_strInitString = strInitString;
				_dataset = dataset;
				// New entries count as licensed; only AddUserFunction clears this flag.
				_bIsLicensed = true;
				_strIconPath = strIconPath;
              
			}
			internal String GetFunctionEntryFragment(CWBaseDTM DTMModule, bool bHasCommmunication)
			{
				String strResult = "";

				//create entries only for existing labels
				if (_strLabel != "")
				{
					if (_bStandardFunction)
					{
						//standard functions: always written in english
						strResult = "<StandardFunction ";
					}
					else
					{
						//user defined functions: use stored translation of
						//labels if available
						strResult = "<Function ";
						
						String strLabel = null;
						Boolean ResourcesAreUsable = DTMModule.Resource.IsUsable;

						if ((strLabel != null) && (strLabel.Length > 0))
						{
							strResult += "label=\"" + strLabel + "\" ";
							//write specific translation here
						}
						else
						{
							Boolean	bFound = false;
							Boolean bLangID = false;
							Boolean bdefaultLangID = false;
							String  deflang = String.Empty;
							
							//find translation in labellist										
							if(_strLabel != null)
							{
								// The label is read as a '|' list in which a language id is
								// followed by its text. For example, "de|Wert|en|Value" gives
								// "Wert" for "de" and "Value" for "fr". A label containing neither
								// the current id nor "en" is written unchanged.
								string[] substrings = _strLabel.Split('|');
								foreach(String s in substrings)
								{
									if (bLangID)
									{
										strResult += "label=\"" + s + "\" ";
										bFound = true;
										break;
									}
									else if (bdefaultLangID)
									{
										deflang = s;
										bdefaultLangID = false;
									}

									if (s.Equals(_strLangID))
										bLangID = true;
									else if (s.Equals(_strdefaultLangID))
										bdefaultLangID = true;
								}
						}

							if (!bFound)
							{
								//layout: "label=..., "
								strResult += "label=\"" + (deflang == String.Empty ? _strLabel : deflang) + "\" ";
							}
						}
					}
					//apply common attributes
					strResult += "fdt:name=\"" + _strFdtName + "\" ";
					strResult += "help=\"" + _strHelp + "\" ";
					strResult += "functionId=\"" + _functionId + "\" ";
					// User functions with FEATURE_NONE get no hasGUI, printable or resizable
					// attributes. Standard functions always get the printable and resizable
					// attributes, but never hasGUI.
					if((_iFeature != FEATURE.FEATURE_NONE) || _bStandardFunction)
					{
						if (! _bStandardFunction)
						{
							if ((_iFeature & FEATURE.FEATURE_HASGUI) > 0)
							{
								strResult += "hasGUI=\"1\" ";
							}
							else
							{
								strResult += "hasGUI=\"0\" ";
							}
						}

						// The online-printable bit takes precedence: printable then follows the
						// enabled state for the current connection, even if an offline or user bit
						// is also set.
						if ((_iFeature & FEATURE.FEATURE_PRINTABLE_ONLINE) > 0)
						{
							if(((_iStatus & STATUS.STATUS_ENABLED_ONLINE) > 0 && bHasCommmunication == true) ||
								((_iStatus & STATUS.STATUS_ENABLED_OFFLINE) > 0 && bHasCommmunication == false))
							{
								if (_bStandardFunction)
								{
									strResult += "printableStandardFunction=\"1\" ";
								}
								else
								{
									strResult += "printable=\"1\" ";
								}
							}
							else
							{
								if (_bStandardFunction)
								{
									strResult += "printableStandardFunction=\"0\" ";
								}
								else
								{
									strResult += "printable=\"0\" ";
								}
							}
						}
						else if (((_iFeature & FEATURE.FEATURE_PRINTABLE_OFFLINE) > 0) ||
							((_iFeature & FEATURE.FEATURE_PRINTABLE_USER) > 0))
						{
							if (_bStandardFunction)
							{
								strResult += "printableStandardFunction=\"1\" ";
							}
							else
							{
								strResult += "printable=\"1\" ";
							}
						}
						else
						{
							if (_bStandardFunction)
							{
								strResult += "printableStandardFunction=\"0\" ";
							}
							else
							{
								strResult += "printable=\"0\" ";
							}
						}
						if ((_iFeature & FEATURE.FEATURE_RESIZABLE) > 0)
						{
							if (_bStandardFunction)
							{
								strResult += "resizableStandardFunction=\"0\" ";
							}
							else
							{
								strResult += "resizable=\"0\" ";
							}
						}
						else
						{
							if (_bStandardFunction)
							{
								strResult += "resizableStandardFunction=\"1\" ";
							}
							else
							{
								strResult += "resizable=\"1\" ";
							}
						}
					}
					strResult += ">";

					// The icon is written only if the file exists when the XML is built, so the
					// same entry can produce different output.
					if ( _strIconPath != null )
					{
						if ( File.Exists(_strIconPath) )
							strResult += "<Icon path=\"" + _strIconPath + "\"/>";
					}

					// Status follows the opening tag and the icon. For standard functions, the
					// appId element held in the label comes after it, before the closing tag.
					strResult += GetStatusElement(_iStatus, bHasCommmunication);

					//put label between start and end of function node,
					//if function is a standard function
					if (_bStandardFunction)
						strResult += _strLabel;

					//close the function node
					if (_bStandardFunction)
						strResult += "</StandardFunction>";
					else
						strResult += "</Function>";
				}

				return strResult;
			}

			internal void OnLanguageIdChange(String langid)
			{
				_strLangID = langid;
			}
		}
	}

}
