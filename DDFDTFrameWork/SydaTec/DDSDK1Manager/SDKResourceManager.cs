using System;
using System.Xml;
using System.Xml.Schema;
using System.Collections;
using ZenbeFen.BaseDefinitions;

namespace SydaTec.DDSDK1Manager
{
	/// <summary>
	/// Zusammenfassung für SDKResourceManager.
	/// </summary>
	public class SDKResourceManager : CyleNor.BaseComponent, CyleNor.IPacResource, CyleNor.ICompResource 
	{
		public const string ClassId = "8374C25A-89C8-494d-8597-532F34DB0DB4";
		XmlDocument _Dianav = null;
		XmlNamespaceManager _NameSpaceMgrDianav;
		XmlDocument _DianavLoc = null;
		XmlNamespaceManager _NameSpaceMgrDianavLoc;

		public SDKResourceManager( string strDataPath )
		{
			_strDataPath = strDataPath;
		}
		private Hashtable _DefaultEnumItemList = null;
		
		private void dynActivateDianav()
		{
			// A failed load leaves the flag false, so every later call reads and validates the
			// files again.
			if( !_bDianavActivated )
			{
				// try to load XML file & schema
				if (BaseFunctions.ReadAndValidateXML( System.IO.Path.Combine( _strDataPath, "Dianav.xml" ), System.IO.Path.Combine( _strDataPath, "Dianav_schema.xsd" ), ref _Dianav, this.Tracer ))
				{
					_NameSpaceMgrDianav = new XmlNamespaceManager(_Dianav.NameTable);
					this.InitializeXMLNSManager (ref _NameSpaceMgrDianav, _Dianav.DocumentElement);
					_bDianavActivated = true;

					// This must run after the namespace manager is set up, because its XPath uses
					// the "dn" prefix.
					InitializeDefaultEnumItemList( out _DefaultEnumItemList );
				}
			}
		}

		private void dynActivateDianavLoc()
		{
			if( !_bDianavLocActivated )
			{
				if (BaseFunctions.ReadAndValidateXML( System.IO.Path.Combine( _strDataPath, "Dianavloc.xml" ), System.IO.Path.Combine( _strDataPath, "Dianavloc_schema.xsd" ), ref _DianavLoc, this.Tracer ))
				{
					_NameSpaceMgrDianavLoc = new XmlNamespaceManager(_DianavLoc.NameTable);
					this.InitializeXMLNSManager(ref _NameSpaceMgrDianavLoc, _DianavLoc.DocumentElement );
					_bDianavLocActivated = true;
					CreateHashtable( _DianavLoc );
				}
			}
		}
		/// <summary>
		/// This maps each DD_ENUM variable's VAR_ID to its ENUM_ITEM VALUEs in document order.
		/// Variables without items are left out.
		/// </summary>
		private void InitializeDefaultEnumItemList( out Hashtable htEnumItemList )
		{
			htEnumItemList = new Hashtable();

			// iterate through "//dn:DIANAV/VARIABLES/VAR_DEC"
			string strXPathSelect = @"//dn:DIANAV/VARIABLES/VAR_DEC";
			string	strVariableName;
			Int32[]	iEnumItems;

			XmlNodeList varObjects = _Dianav.SelectNodes( strXPathSelect, _NameSpaceMgrDianav );

			if (varObjects != null)
			{
				foreach (XmlNode xmlNode in varObjects)
				{
					if (xmlNode.NodeType == XmlNodeType.Element)
					{
						XmlElement varElem = (XmlElement)xmlNode;

						// select only "DD_ENUM"
						XmlNodeList objDataType = varElem.GetElementsByTagName("DATATYPE");
						// This needs exactly one DATATYPE element whose text is at least eight
						// characters long and starts with "DD_ENUM".
						if ((objDataType.Count == 1) && (objDataType.Item(0).InnerText.Length >= 8) && objDataType.Item(0).InnerText.Substring(0, 7) == "DD_ENUM")
						{
							// fetch all "ENUM_ITEMs" of variable
							XmlNodeList objEnumItems = varElem.GetElementsByTagName("ENUM_ITEM");
							if (objEnumItems.Count > 0)
							{
								strVariableName = varElem.GetAttribute("VAR_ID");
								iEnumItems = new Int32[objEnumItems.Count];
								int i = 0;
								foreach (XmlElement objEnumItem in objEnumItems)
								{
									// A VALUE that is not an Int32 throws out of the activation.
									// So does a second VAR_DEC with the same VAR_ID at the Add
									// below.
									iEnumItems[i++] = System.Convert.ToInt32(objEnumItem.GetAttribute("VALUE"));

								}
								htEnumItemList.Add( strVariableName, iEnumItems );
							}
						}
					}
				}
			}
		}


		internal void SetLanguage( string strNewLang )
		{
			// If Dianavloc.xml is not loaded yet, the rebuild fails inside AddHashtableItems'
			// catch and leaves empty tables. The stored language is applied when the file is
			// loaded later.
			_CurrentLanguage = strNewLang;
			// rebuild all labels
			CreateHashtable( _DianavLoc );
		}

		public Int32[] GetEnumItems( string strObject )
		{
			// load main config
			dynActivateDianav();

			Int32[] iResult = null;

			// The result is null when Dianav.xml is not loaded or the variable has no enum items.
			if( _DefaultEnumItemList != null && _DefaultEnumItemList.Contains( strObject ) )
			{
				iResult = (Int32[])_DefaultEnumItemList[ strObject ];
			}

			return iResult;
		}

		private Hashtable _Labels = null;
		private Hashtable _Tooltips = null;
		private Hashtable _EnumItems = null;
		private Hashtable _EnumItemList = null;

		private string _CurrentLanguage = "en";
		private bool _bDianavActivated = false;
		private bool _bDianavLocActivated = false;
		private string _strDataPath;

		private void CreateHashtable( XmlDocument doc )
		{
			// remove all entries
			_Labels  = new Hashtable();
			_Tooltips  = new Hashtable();
			_EnumItems  = new Hashtable();
			_EnumItemList = new Hashtable();

			// add entries for current language to HashTable
			AddHashtableItems( _CurrentLanguage );
			// The "en" pass adds only names still missing, because every Add is guarded by
			// Contains. The current language always wins, and "en" only fills gaps, even per field
			// (label from one language, tooltip from the other).
			if( _CurrentLanguage != "en" )
			{
				// add missing entries for language "en" (if any) to HashTable
				AddHashtableItems( "en" );
			}
		}

		private void AddHashtableItems( string strLanguage )
		{
			string	strIdName;
			string	strInnerText;
			string	strDescription;
			Hashtable	hashtableEnumItems;

			// Only the GLOBAL scope is cached, so cached labels, tooltips and enum texts ignore
			// the scope callers pass.
			string strXPathSelect = "//dn:DIANAVLOC/LANG[@ID=\"" + strLanguage + "\"]/SCOPE[@ID=\"GLOBAL\"]/ID";

			// Any failure, such as a missing NAME attribute, a non-numeric enum ID or a repeated
			// enum ID within one ID, stops this language silently. The tables stay partly filled.
			try
			{
				XmlNodeList objIDList = _DianavLoc.SelectNodes( strXPathSelect, _NameSpaceMgrDianavLoc );
				foreach (XmlElement objID in objIDList )
				{
					strIdName = objID.Attributes.GetNamedItem("NAME").InnerText;

					// if not in HashTable: add label
					if (!_Labels.Contains(strIdName))
					{
						XmlNodeList objLabel = objID.GetElementsByTagName("LABEL");
						if (objLabel.Count > 0)
						{
							strInnerText = objLabel.Item(0).InnerText;
							_Labels.Add(strIdName, strInnerText);
						}
					}

					// if not in HashTable: add tooltip
					if (!_Tooltips.Contains(strIdName))
					{
						XmlNodeList objTooltip = objID.GetElementsByTagName("TOOLTIP");
						if (objTooltip.Count > 0)
						{
							strDescription = objTooltip.Item(0).InnerText;
							_Tooltips.Add(strIdName, strDescription);
						}
					}

					//if not in HashTable: add enums
					if (!_EnumItems.Contains(strIdName))
					{
						hashtableEnumItems = null;
						XmlNodeList						objEnum = objID.GetElementsByTagName("ENUM");
						if (objEnum.Count > 0)
						{
							hashtableEnumItems = new Hashtable();
							string	strEnumText;
							UInt64	uEnumID;
							string	strEnumItems = "";

							foreach (XmlElement objEnumItem in objEnum )
							{
								uEnumID = System.Convert.ToUInt64(objEnumItem.GetAttribute("ID"));
								if (objEnumItem.FirstChild != null)
								{
									// Only the first child node's value is taken. Text after a
									// nested element is not included.
									strEnumText = objEnumItem.FirstChild.Value;
								}
								else
								{
									strEnumText = "";
								}
								hashtableEnumItems.Add(uEnumID, strEnumText);
								AddEnumEntryToString( ref strEnumItems, uEnumID.ToString(), strEnumText );
							}
							_EnumItems.Add(strIdName, hashtableEnumItems);
							_EnumItemList.Add(strIdName, strEnumItems);
						}
					}
				}

			}
			catch (Exception)
			{
			}
		}

		private void AddEnumEntryToString( ref string strEnumItems, string strKey, string strValue )
		{
			if( strEnumItems.Length > 0 )
				strEnumItems = strEnumItems + "|";
			int iSearchStart = 0;
			int iLoc;
			// A literal '|' in the text is doubled so it cannot be read as the entry separator.
			// Example: entries 1 "On" and 2 "A|B" give "1=On|2=A||B". Advancing by two skips both
			// pipes so the inserted one is not found again.
			while( (iLoc=strValue.IndexOf( '|', iSearchStart )) >= 0 )
			{
				strValue = strValue.Insert( iLoc, "|" );
				iSearchStart = iLoc+2;
			}
			strEnumItems = strEnumItems + strKey + "=" + strValue;
		}

		/// <summary>
		/// Initialization of the namespace manager. The method checks, if the document that owns this node has defined
		/// a default namespace. If so, the default namespaceuri is assigned the default alias, which is a string constant 
		/// "x" here. Otherwise an selectNodes (xpath select) do not work.
		/// </summary>
		/// <param name="nsMgr">The namespace manager</param>
		/// <param name="node">The node that owns the document</param>
		/// <param name="DefaultAlias">The alias used for the default namespace: "x" if empty</param>
		/// <returns></returns>
		static public bool InitializeXMLNSManager(ref XmlNamespaceManager nsMgr, XmlNode node, string DefaultAlias)
		{
			bool bDefaultNSDefined = false;
			if (DefaultAlias == "")
				DefaultAlias = "x";
			// iterate through all nodes to find namespaces
			foreach (XmlAttribute attr in node.Attributes)
			{
				if (attr.Prefix == "xmlns")
					nsMgr.AddNamespace(attr.LocalName, attr.Value);
				else if (attr.LocalName == "xmlns")
				{
					bDefaultNSDefined = true;
					nsMgr.AddNamespace(DefaultAlias, attr.Value);
				}
			}
			// Without a declared default namespace, the alias is still bound, so queries using it
			// stay valid.
			if (!bDefaultNSDefined)
				nsMgr.AddNamespace(DefaultAlias, "http://www.zenbefen.biz/2003/dianavloc");
			return true;
		}
		/// <summary>
		/// Initialization function with predefined default alias
		/// </summary>
		/// <param name="nsMgr">The namespace manager</param>
		/// <param name="node">The node that owns the document</param>
		/// <returns></returns>
		public bool InitializeXMLNSManager(ref XmlNamespaceManager nsMgr, XmlNode node)
		{
			return SDKResourceManager.InitializeXMLNSManager(ref nsMgr, node, "x");
		}


		#region IPacResource Members

		/// <summary>Usable when the structure (Dianav.xml) or the label file (Dianavloc.xml) could be loaded.</summary>
		public bool IsUsable
		{
			get
			{
				dynActivateDianav();
				dynActivateDianavLoc();
				// This triggers both loads. One loaded file is enough.
				return _bDianavActivated || _bDianavLocActivated;
			}
		}

		/// <summary>The manager is a resource itself, not a container for another one.</summary>
		public bool SetResourceManager( CyleNor.ICompResource pCompResource )
		{
			// False tells the caller this manager takes no nested resource.
			return false;
		}

		#endregion

		#region ICompResource Members

		/// <summary>
		/// <list type="bullet">
		/// <item>		
		/// <term>IN:</term>
		/// <description><para>The (optional) scope of the object</para>
		/// <para>The Name of the Object</para></description>
		/// </item>
		/// <item>		
		/// <term>OUT:</term>
		/// <description>The Label</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="strScope">The scope of the object</param>
		/// <param name="strObjectName">The name of the object</param>
		/// <returns>The label of the object</returns>
		public string GetResourceLabel(string strScope, string strObjectName)
		{			
			string strResult = "";
			dynActivateDianavLoc();
			// A cached label is returned for any scope. The XPath fallback runs only for names
			// missing from the GLOBAL cache.
			if( _Labels != null && _Labels.Contains( strObjectName ) )
			{
				strResult = (string)_Labels[ strObjectName ];
			}
			else if( _bDianavLocActivated )
			{
				if( strScope == "" )
					strScope = "GLOBAL";
				// first try to find a description in current language for given scope
				string	strXPath = "//dn:DIANAVLOC/LANG[@ID=\"" + _CurrentLanguage + "\"]/SCOPE[@ID=\"" + strScope + "\"]/ID[@NAME=\"" + strObjectName + "\"]/LABEL";
				XmlNode xmlNodeTranslation = _DianavLoc.SelectSingleNode( strXPath, _NameSpaceMgrDianavLoc );
				if (xmlNodeTranslation == null && strScope != "GLOBAL")
				{ // if not found: try to find an entry for "GLOBAL" scope in "en"
					strXPath = "//dn:DIANAVLOC/LANG[@ID=\"en\"]/SCOPE[@ID=\"GLOBAL\"]/ID[@NAME=\"" + strObjectName + "\"]/LABEL";
					xmlNodeTranslation = _DianavLoc.SelectSingleNode( strXPath, _NameSpaceMgrDianavLoc );
				}
				if (xmlNodeTranslation == null)
				{ // if not found: try to find an entry in given scope in "en"
					strXPath = "//dn:DIANAVLOC/LANG[@ID=\"en\"]/SCOPE[@ID=\"" + strScope + "\"]/ID[@NAME=\"" + strObjectName + "\"]/LABEL";
					xmlNodeTranslation = _DianavLoc.SelectSingleNode( strXPath, _NameSpaceMgrDianavLoc );
				}
				if (xmlNodeTranslation == null && strScope != "GLOBAL")
				{ // if not found: try to find an entry for "GLOBAL" scope in "en"
					strXPath = "//dn:DIANAVLOC/LANG[@ID=\"en\"]/SCOPE[@ID=\"GLOBAL\"]/ID[@NAME=\"" + strObjectName + "\"]/LABEL";
					xmlNodeTranslation = _DianavLoc.SelectSingleNode( strXPath, _NameSpaceMgrDianavLoc );
				}
			
				if (xmlNodeTranslation != null)
				{
					// InnerXml keeps markup inside LABEL, unlike the cached entries, which hold
					// InnerText.
					strResult = xmlNodeTranslation.InnerXml;
				}
			}
			// The result is an empty string when nothing is found or the file is not loaded.
			return strResult;
		}

		/// <summary>
		/// <list type="bullet">
		/// <item>		
		/// <term>IN:</term>
		/// <description><para>The scope (module) of the menu</para>
		/// <para>The Name of the Menu</para></description>
		/// </item>
		/// <item>		
		/// <term>OUT:</term>
		/// <description>The elements of the menu</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="strScope">The scope (module) of the menu</param>
		/// <param name="strMenuName">The name of the menu</param>
		/// <returns>per element: reference, kind ("VAR", "MET" or "MENU") and label reference</returns>
		public string[,] GetMenuElements( string strScope, string strMenuName )
		{
			string strXPath = @"//dn:DIANAV/MODULES/MODULE_DEC[@MOD_ID=""" + strScope + @"""]/NAVIGATION_AREA/MENU_DEC[@MENU_ID=""" + strMenuName + @"""]/*";
			string[,]	strReturn = null;
			dynActivateDianav();

			// select the one node at xpath
			XmlNodeList xmlNodeArray = null;
			if( _bDianavActivated )
				xmlNodeArray = _Dianav.SelectNodes( strXPath, _NameSpaceMgrDianav );

			if(xmlNodeArray!=null)
			{
				int		iArrayIndex;
				// There is one row per child element of the menu. Rows for unknown element names
				// stay null, but the index still advances, so the row count always equals the
				// child count.
				strReturn = new string[xmlNodeArray.Count, 3];
				iArrayIndex = 0;

				foreach (XmlElement xmlNodeItemSearched in xmlNodeArray)
				{
					switch (xmlNodeItemSearched.LocalName)
					{
						case "VARIABLE_NAV":
							strReturn[iArrayIndex, 0] = xmlNodeItemSearched.GetAttribute("VAR_REF");
							strReturn[iArrayIndex, 1] = "VAR";
							// Only variable entries carry a label reference in column 2.
							strReturn[iArrayIndex, 2] = xmlNodeItemSearched.GetAttribute("LABEL_REF");
							break;
						case "METHOD_NAV":
							strReturn[iArrayIndex, 0] = xmlNodeItemSearched.GetAttribute("MET_REF");
							strReturn[iArrayIndex, 1] = "MET";
							// Menus don't contain a scope element. But Klasses may contain a Scope element. This would
							// restrict the view of a method to the client, which contained this method. Therefore
							// the scope has to be given directly with the button. This means the scope can't be filled here
							// because of errors which would be generated from it. So it is give an emptystring by default
							strReturn[iArrayIndex, 2] = string.Empty;							
							break;
						case "MENU":
							strReturn[iArrayIndex, 0] = xmlNodeItemSearched.GetAttribute("MENU_REF");
							strReturn[iArrayIndex, 1] = "MENU";
							// Menus don't contain a scope element. But Klasses may contain a Scope element. This would
							// restrict the view of a method to the client, which contained this method. Therefore
							// the scope has to be given directly with the button. This means the scope can't be filled here
							// because of errors which would be generated from it. So it is give an emptystring by default
							strReturn[iArrayIndex, 2] = string.Empty;
							break;
					}
					iArrayIndex++;
				}
			}
			// This returns null when Dianav.xml is not loaded and an empty array when the menu is
			// not found.
			return strReturn;
		}

		/// <summary>
		/// <list type="bullet">
		/// <item>		
		/// <term>IN:</term>
		/// <description><para>The (optional) scope of the object</para>
		/// <para>The Name of the Object</para></description>
		/// </item>
		/// <item>		
		/// <term>OUT:</term>
		/// <description>The ToolTip</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="strScope">The scope of the object</param>
		/// <param name="strObjectName">The name of the object</param>
		/// <returns>The tooltip of the object</returns>
		public string GetResourceDescription(string strScope, string strObjectName)
		{			
			string strResult = "";
			dynActivateDianavLoc();
			// Tooltips come only from the GLOBAL-scope cache. The scope argument is not used.
			if( _Tooltips != null && _Tooltips.Contains( strObjectName ) )
			{
				strResult = (string)_Tooltips[ strObjectName ];
			}
			return strResult;
		}

		/// <summary>
		/// <list type="bullet">
		/// <item>		
		/// <term>IN:</term>
		/// <description>the optional scope, which will always be set to a unique value</description>
		/// </item>
		/// <item>		
		/// <term>OUT:</term>
		/// <description>The List of elements which are displayed in the root menu</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <returns>a list of root menu items</returns>
		public string[] GetRootMenus( string strScope )
		{
			// The absolute path requires DIANAV to be the document element, unlike the "//"
			// queries elsewhere.
			string strXPath = @"/dn:DIANAV/MODULES/MODULE_DEC[@MOD_ID=""" + strScope + @"""]/NAVIGATION_AREA/MENU";
			string[]	strReturn = null;
			dynActivateDianav();

			// select the one node at xpath
			XmlNodeList xmlNodeArray = null;
			if( _bDianavActivated )
				xmlNodeArray = _Dianav.SelectNodes( strXPath, _NameSpaceMgrDianav );

			if(xmlNodeArray!=null)
			{
				int		iArrayIndex;
				strReturn = new string[xmlNodeArray.Count];
				iArrayIndex = 0;

				foreach (XmlElement xmlNodeItemSearched in xmlNodeArray)
				{
					strReturn[iArrayIndex] = xmlNodeItemSearched.GetAttribute("MENU_REF");
					iArrayIndex++;
				}
			}
			return strReturn;
		}


		/// <summary>
		/// <param name="strScope">
		/// Scope of the Object which has an Enum Range
		/// </param>
		/// <param name="strObjectName">
		/// Name of the Object
		/// </param>
		/// <param name="uiIndex">
		/// The uiIndex of the Enum Item
		/// </param>
		/// <returns>
		/// The Text of the Enum Item
		/// </returns>
		public string GetResourceEnumItem(string strScope, string strObjectName, uint uiIndex)
		{
			string	strResult = null;
			// Hashtable keys are compared as boxed values, and a boxed uint never equals a boxed
			// ulong of the same number. The index must become UInt64 to match the keys stored in
			// AddHashtableItems.
			UInt64	uEnumID = System.Convert.ToUInt64( uiIndex );
			dynActivateDianavLoc();
			if( _EnumItems != null && _EnumItems.Contains( strObjectName ) )
			{
				Hashtable	hashEnumValues = (Hashtable)_EnumItems[ strObjectName ];
				if( hashEnumValues.Contains( uEnumID ) )
				{
					strResult = (string)hashEnumValues[ uEnumID ];
				}
			}
			// This returns null, not an empty string, when the object or index is unknown.
			return strResult;
		}

		#endregion
	}
}
