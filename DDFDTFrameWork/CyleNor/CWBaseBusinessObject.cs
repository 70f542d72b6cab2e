/*
 * Defines the abstract base for business objects that a DTM framework drives. Derived classes
 * implement the abstract contract: browsing, documentation, export and import, persistence,
 * dataset locking, per-object value access and menu navigation, keyed by a DATASET and an integer
 * object id. The framework calls InitializeComponents, then ComponentsConfigured, then
 * ReleaseComponents. These hand in the DTM state machine, communication object and tracer, and
 * later clear them. Each call runs one virtual hook and traces any exception from it instead of
 * passing it on. The protected ExportAdd helpers build FDT-schema XML, wrapping each typed Variant
 * in a Value element inside a named DtmVariable appended to the caller's list node.
 */
using System;
using System.Xml;
using System.Collections;
using System.Resources;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Tracer;

namespace CyleNor
{
  /// <summary>
  /// Base class of Business Objects.
  ///
  /// Use it to create derived class of IDevice device (for DTM);
  /// How to create e.g. a Main-DTM: e.g.
  /// 
  /// public class clMainDtmBo : CWBaseBusinessObject
  /// { ...
  /// }
  /// 
  /// </summary>
  public abstract class CWBaseBusinessObject
  {
    /// <summary>
    /// This public variable holds the variable classification code for the device varaiable in
    /// the
    /// </summary>
    public const string _cstrDianavVAR = "VAR";
    /// <summary>
    /// MENU and MET are classification codes kept alongside the VAR code above.
    /// </summary>
    public const string _cstrDianavMENU = "MENU";
    public const string _cstrDianavMETHOD = "MET";
    public const string _cstrFDTUserLevel = "__DDC__FDTUserLevel";
    public const string _cstrDataSetLockState = "__DDC__DATASETLOCKSTATE";

    /// <summary>
    /// Integer values for the locked (1) and unlocked (0) dataset states.
    /// </summary>
    public const int _ciDataSetLock = 1;
    public const int _ciDataSetUnlock = 0;

    #region CW_PRIVATE_DATA

    // variables for comminication/state-machine object for PLUGIN object
    private CWBaseComm   m_CommModule;
    /// <summary>
    /// Set by InitializeComponents and reset to null by ReleaseComponents, so it is null outside
    /// that window; DtmDataPath checks for this.
    /// </summary>
    private CWBaseDTM   m_DTMModule;
    /// <summary>
    /// Shares the lifecycle of the module references: null before InitializeComponents and after
    /// ReleaseComponents.
    /// </summary>
    private CWTracer    _Tracer;
    /// <summary>
    /// Only the internal DatasetChanged property reads or writes this flag here; nothing in this
    /// class sets it on its own.
    /// </summary>
    private bool        _bDatasetChanged;

    #endregion

    /// <summary>
    /// The abstract members below are the contract every concrete business object must supply; this
    /// class calls none of them itself.
    /// </summary>
    public abstract void BrowseModule  (string strModule, DATASET dataSet, IBrowseModuleEvents pEvents);
    public abstract void BrowseModuleMenu (string strModule, string strMenuId, DATASET dataSet, IBrowseModuleEvents pEvents, int iLevel);
    public abstract bool ExportVariables(XmlDocument xmlDocument, XmlNode rootNode, EXPORT exportMode);
    public abstract bool ImportVariables (XmlParameters xmlParameters, EXPORT exportMode);

    public abstract string CreateDocumentation(string strModule, DATASET dataSet);

    public abstract void LoadPersistentData(Hashtable dict);
    public abstract void SavePersistentData(ResXResourceWriter resWriter);

    public abstract void LockDataset();
    public abstract void UnlockDataset();

    /// <summary>
    /// Because this is internal abstract, only types in the same assembly can override it, so a
    /// derived class outside the assembly cannot be concrete.
    /// </summary>
    internal abstract void SetUserLevel(USERLEVEL enLevel);

    /// <summary>
    /// Value access is addressed by dataset plus integer object id; SetValue and WriteValue report
    /// success as a bool.
    /// </summary>
    public abstract object GetValue(DATASET enDataSet, int ObjectId);
    public abstract bool SetValue(DATASET enDataSet, int ObjectId, object Value);
    public abstract bool WriteValue(DATASET enDataSet, int ObjectId, object Value);

    public abstract void StartObserveValue(DATASET enDataSet, int ObjectId);
    public abstract void StopObserveValue(DATASET enDataSet, int ObjectId);

    /// <summary>
    /// The value is passed by ref, so an override can replace the value the caller continues with.
    /// </summary>
    public abstract bool PreValidateGUIValue(DATASET enDataSet, int ObjectId, ref object Value);
    public abstract bool ValidateGUIValue(DATASET enDataSet, int ObjectId, object Value);
    public abstract bool WriteGUIValue(DATASET enDataSet, int ObjectId, object Value);

    public abstract bool StartMenu(DATASET enDataSet, int ObjectId);
    public abstract bool ExitMenu(DATASET enDataSet, int ObjectId);
    public abstract bool EnterMenuObject(DATASET enDataSet, int MenuId, int ValueId);
    public abstract bool ExitMenuObject(DATASET enDataSet, int MenuId, int ValueId);
    public abstract CWGenericDataType GetObject(DATASET enDataSet, int ValueId);
    public abstract bool ShowObject(DATASET enDataSet, int ValueId);


    /// <summary>
    /// Maps a variable name to the integer id that the value and menu members take.
    /// </summary>
    public abstract int GetIdByName(DATASET dataset, string VariableName);
    /// <summary>
    /// Registers an object under a caller-chosen id together with a change callback.
    /// </summary>
    public abstract bool AddObject(int NewId, CWGenericDataType data, ObjectChanged ChangeCallBack); 

    #region CW_PROTECTED
    /// <summary>
    /// Read by IsLockedByMethod only while holding _SyncObject; derived code that writes it should
    /// take the same lock so both sides agree.
    /// </summary>
    protected    bool _bIsLockedByMethod = false;
    /// <summary>
    /// Shared monitor object for the lock flag; protected so derived classes can lock on the same
    /// instance.
    /// </summary>
    protected object _SyncObject = new object();
    /// <summary>
    /// Standard constructor for Business Objects
    /// </summary>
    public CWBaseBusinessObject()
    {
    }
    /// <summary>
    /// Get module pointer to communication object.
    /// Only available after module initialization
    /// Allows access for derived class.
    /// </summary>
    protected CWBaseComm CommModule
    {
      // Returns null before InitializeComponents and after ReleaseComponents.
      get {return m_CommModule; }
    }
    /// <summary>
    /// Get module pointer to DTM object.
    /// Only available after module initialization
    /// Allows access for derived class.
    /// </summary>
    protected CWBaseDTM DTMModule
    {
      // Returns null before InitializeComponents and after ReleaseComponents.
      get {return m_DTMModule; }
    }
	
    public CWTracer Tracer
    {
      // Becomes null after ReleaseComponents.
      get { return _Tracer;}
    }

    internal bool DatasetChanged
    {
      // Plain internal flag with no side effects on get or set.
      get {return _bDatasetChanged;}
      set {_bDatasetChanged = value;}
    }

    public string DtmDataPath
    {
      get
      {
        // Falls back to an empty string when no DTM module is attached, i.e. before initialization
        // or after release, instead of throwing.
        return m_DTMModule != null ? m_DTMModule.DtmDataPath : "";
      }
    }

    internal bool IsLockedByMethod
    {
      get
      {
        // The read is done under the same lock that guards writes made by derived classes.
        lock (_SyncObject)
        {
          return _bIsLockedByMethod;
        }
      }
    }

    /// <summary>
    /// this method will be called after componment are initialized and available
    /// for derived classes.
    /// This can be used for example to implement regular browse-methods, verify-methods
    /// as regular background tasks
    /// Within released object modules will be also normaly handled (e.g. queues wil be cleared)
    /// </summary>
    internal void InitializeComponents(CWBaseDTM DtmStateMachine, CWBaseComm DtmCommunicationObject, CWTracer Tracer)
    {
      // All three references are stored before OnInitialized runs, so the override can already use
      // Tracer, DTMModule and CommModule.
      _Tracer = Tracer;

      // save references
      m_DTMModule = DtmStateMachine;
      m_CommModule = DtmCommunicationObject;  // major communication object

      // An exception from the override is traced and swallowed, so initialization still completes
      // and the references stay set even if the hook failed.
      try
      {
        // inform derived class
        OnInitialized();
      }
      catch (Exception e)
      {
        // Tracer here is the method parameter, which shadows the property; it holds the same value
        // as the newly assigned field.
        Tracer.Exception(TRACE_MODULE.CLASS, e);
      }
    }

    /// <summary>
    /// Called by base class during components configuration.
    /// </summary>
    internal void ComponentsConfigured()
    {
      // Same guard as in InitializeComponents: a failing OnConfigured is traced, not passed on to
      // the framework.
      try
      {
        // inform derived class
        OnConfigured();
      }
      catch (Exception e)
      {
        // This overload adds a fixed message so configuration failures can be told apart in the
        // trace from init and release failures.
        Tracer.Exception(TRACE_MODULE.CLASS, "Exception during BOModule->OnConfigured call", e);
      }
    }

    /// <summary>
    /// this method is called by componnent arround to invalidate derived class access
    /// </summary>
    internal void ReleaseComponents()
    {
      // OnRelease runs first, while the references are still valid, so the derived class can use
      // them to clean up.
      try
      {
        // call derived object class to release objects
        OnRelease();
      }
      catch (Exception e)
      {
        // The exception is traced with the tracer that is about to be cleared; the references are
        // cleared whether or not the hook threw.
        Tracer.Exception(TRACE_MODULE.CLASS, e);
      }
      // now invalidate references
 	  m_DTMModule = null;
      // After this, CommModule, DTMModule and Tracer return null and DtmDataPath returns an empty
      // string.
      m_CommModule = null;
      _Tracer      = null;
    }
	
	
    /// <summary>
    /// this method will be called after componment are initialized and available
    /// for derived classes.
    /// </summary>
    protected virtual void OnInitialized()
    {
      // default implementation does nothing
    }

    /// <summary>
    /// this method will be called after all communicaiton componneents are
    /// configured and device is ready to run a
    /// </summary>
    protected virtual void OnConfigured()
    {
      // default implementation does nothing
    }

    /// <summary>
    /// this method is called by clWrappDtmBO to invalidate derived class access
    /// </summary>
    protected virtual void OnRelease()
    {
    }
    #endregion

    /// <summary>
    /// This method is used for compatibiliy to the former Business Object Base-Class
    /// It is called after Business object is instantiated. It has too be implemented within the
    /// Derived Business Object to initialize data set and bind variables as needed

    /// </summary>
    public virtual void InitializeDataSet(string DtmDeviceName)
    {
    }

    /// <summary>
    ///  Create the DTM variable nodes as child of VariableList-node
    /// </summary>
    /// <param name="varValueNode"></param>
    private void CreateDtmVariableNode(XmlDocument xmlDoc, XmlNode xmlVarListElement, XmlElement xmlVarDataElement, string strVarName)
    {
      //Create child node
      XmlElement dtmVarNode = xmlDoc.CreateElement("fdt", "DtmVariable", "x-schema:FDTDataTypesSchema.xml");

      // Add name Attribute
      dtmVarNode.SetAttribute("name", strVarName);

      // Produces DtmVariable(name) / Value / the typed Variant, then appends it as the last child
      // of the list node.
      XmlElement dtmValueElement = xmlDoc.CreateElement("fdt", "Value", "x-schema:FDTDataTypesSchema.xml");
      dtmValueElement.AppendChild(xmlVarDataElement);
      dtmVarNode.AppendChild(dtmValueElement);
      // Insert the child into the device hierarchie
      xmlVarListElement.AppendChild(dtmVarNode);
    }

    /// <summary>
    /// Example: ("Tag", "abc") appends DtmVariable name="Tag" holding Variant dataType="ascii" with
    /// StringData string="abc". The value is written as given, with no check or conversion.
    /// </summary>
    protected void ExportAddString(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName, string strVarValue)
    {
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "ascii");
      XmlElement stringData = xmlDoc.CreateElement("fdt", "StringData", "x-schema:FDTDataTypesSchema.xml");
      stringData.SetAttribute("string", strVarValue);
      varDataElement.AppendChild(stringData);
      CreateDtmVariableNode(xmlDoc, xmlVarListElement, varDataElement, strVarName);
    }

    /// <summary>
    /// Same structure as ExportAddString; only the dataType attribute differs (packedAscii), and
    /// the string is stored unchanged.
    /// </summary>
    protected void ExportAddPackedAscii(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName, string strVarValue)
    {
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "packedAscii");
      XmlElement stringData = xmlDoc.CreateElement("fdt", "StringData", "x-schema:FDTDataTypesSchema.xml");
      stringData.SetAttribute("string", strVarValue);
      varDataElement.AppendChild(stringData);
      CreateDtmVariableNode(xmlDoc, xmlVarListElement, varDataElement, strVarName);
    }

    /// <summary>
    /// Same structure as ExportAddString with dataType bitString; the caller supplies the
    /// already-formatted text.
    /// </summary>
    protected void ExportAddBitString(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName, string strVarValue)
    {
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "bitString");
      XmlElement stringData = xmlDoc.CreateElement("fdt", "StringData", "x-schema:FDTDataTypesSchema.xml");
      stringData.SetAttribute("string", strVarValue);
      varDataElement.AppendChild(stringData);
      CreateDtmVariableNode(xmlDoc, xmlVarListElement, varDataElement, strVarName);
    }

    /// <summary>
    /// Same structure as ExportAddString with dataType hexString; the text is not checked for hex
    /// digits.
    /// </summary>
    protected void ExportAddHexString(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName, string strVarValue)
    {
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "hexString");
      XmlElement stringData = xmlDoc.CreateElement("fdt", "StringData", "x-schema:FDTDataTypesSchema.xml");
      stringData.SetAttribute("string", strVarValue);
      varDataElement.AppendChild(stringData);
      CreateDtmVariableNode(xmlDoc, xmlVarListElement, varDataElement, strVarName);
    }

    /// <summary>
    /// Numeric types use a NumberData element with a number attribute instead of StringData; the
    /// value string is copied as given, without parsing or range checks.
    /// </summary>
    protected void ExportAddByte(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName, string strVarValue)
    {
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "byte");
      XmlElement numberData = xmlDoc.CreateElement("fdt", "NumberData", "x-schema:FDTDataTypesSchema.xml");
      numberData.SetAttribute("number", strVarValue);
      varDataElement.AppendChild(numberData);
      CreateDtmVariableNode(xmlDoc, xmlVarListElement, varDataElement, strVarName);
    }

    /// <summary>
    /// The caller passes the float already formatted as text; this method only decides which child
    /// element to use.
    /// </summary>
    protected void ExportAddFloat(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName, string strVarValue)
    {
      //Create child node
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "float");
      // XmlConvert renders the special values as "INF", "-INF" and "NaN", and these go into
      // StringData, while ordinary numbers such as "1.5" go into NumberData. The comparison is
      // exact and case-sensitive, so "Infinity" or "nan" would land in NumberData.
      if (strVarValue == XmlConvert.ToString(float.PositiveInfinity) 
      ||  strVarValue == XmlConvert.ToString(float.NegativeInfinity) 
      ||  strVarValue == XmlConvert.ToString(float.NaN))
      {
        XmlElement stringData = xmlDoc.CreateElement("fdt", "StringData", "x-schema:FDTDataTypesSchema.xml");
        stringData.SetAttribute("string", strVarValue);
        varDataElement.AppendChild(stringData);
      } 
      else
      {
        XmlElement numberData = xmlDoc.CreateElement( "fdt", "NumberData", "x-schema:FDTDataTypesSchema.xml" );
        numberData.SetAttribute( "number", strVarValue );
    
        varDataElement.AppendChild(numberData);
      }

      CreateDtmVariableNode( xmlDoc, xmlVarListElement, varDataElement, strVarName );
    }

    /// <summary>
    /// Identical to ExportAddFloat except that the dataType is double and the special values are
    /// compared against their double forms, which XmlConvert renders with the same text.
    /// </summary>
    protected void ExportAddDouble(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName, string strVarValue)
    {
      //Create child node
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "double");
      if (strVarValue == XmlConvert.ToString(double.PositiveInfinity) 
        ||  strVarValue == XmlConvert.ToString(double.NegativeInfinity) 
        ||  strVarValue == XmlConvert.ToString(double.NaN))
      {
        XmlElement stringData = xmlDoc.CreateElement("fdt", "StringData", "x-schema:FDTDataTypesSchema.xml");
        stringData.SetAttribute("string", strVarValue);
        varDataElement.AppendChild(stringData);
      } 
      else
      {
        XmlElement numberData = xmlDoc.CreateElement( "fdt", "NumberData", "x-schema:FDTDataTypesSchema.xml" );
        numberData.SetAttribute( "number", strVarValue );
        varDataElement.AppendChild(numberData);
      }

      CreateDtmVariableNode( xmlDoc, xmlVarListElement, varDataElement, strVarName );
    }

    /// <summary>
    /// Signed integer export with NumberData; the value string is not parsed.
    /// </summary>
    protected void ExportAddInt(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName, string strVarValue)
    {
      //Create child node
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "int");
      XmlElement numberData = xmlDoc.CreateElement( "fdt", "NumberData", "x-schema:FDTDataTypesSchema.xml" );
      numberData.SetAttribute( "number", strVarValue );
      varDataElement.AppendChild(numberData);

      CreateDtmVariableNode( xmlDoc, xmlVarListElement, varDataElement, strVarName );
    }

    /// <summary>
    /// Unsigned integer export; it has the same shape as ExportAddInt and only dataType differs.
    /// </summary>
    protected void ExportAddUnsigned(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName, string strVarValue)
    {
      //Create child node
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "unsigned");
      XmlElement numberData = xmlDoc.CreateElement( "fdt", "NumberData", "x-schema:FDTDataTypesSchema.xml" );
      numberData.SetAttribute( "number", strVarValue );
      varDataElement.AppendChild(numberData);

      CreateDtmVariableNode( xmlDoc, xmlVarListElement, varDataElement, strVarName );
    }

    /// <summary>
    /// Date values are kept as StringData; the format is whatever the caller passes.
    /// </summary>
    protected void ExportAddDate(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName, string strVarValue)
    {
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "date");
      XmlElement stringData = xmlDoc.CreateElement("fdt", "StringData", "x-schema:FDTDataTypesSchema.xml");
      stringData.SetAttribute("string", strVarValue);
      varDataElement.AppendChild(stringData);
      CreateDtmVariableNode(xmlDoc, xmlVarListElement, varDataElement, strVarName);
    }

    /// <summary>
    /// Time export in the StringData form, as for dates.
    /// </summary>
    protected void ExportAddTime(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName, string strVarValue)
    {
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "time");
      XmlElement stringData = xmlDoc.CreateElement("fdt", "StringData", "x-schema:FDTDataTypesSchema.xml");
      stringData.SetAttribute("string", strVarValue);
      varDataElement.AppendChild(stringData);
      CreateDtmVariableNode(xmlDoc, xmlVarListElement, varDataElement, strVarName);
    }

    /// <summary>
    /// Combined date and time export, stored as StringData text.
    /// </summary>
    protected void ExportAddDateAndTime(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName, string strVarValue)
    {
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "dateAndTime");
      XmlElement stringData = xmlDoc.CreateElement("fdt", "StringData", "x-schema:FDTDataTypesSchema.xml");
      stringData.SetAttribute("string", strVarValue);
      varDataElement.AppendChild(stringData);
      CreateDtmVariableNode(xmlDoc, xmlVarListElement, varDataElement, strVarName);
    }

    /// <summary>
    /// Duration export, stored as StringData text.
    /// </summary>
    protected void ExportAddDuration(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName, string strVarValue)
    {
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "duration");
      XmlElement stringData = xmlDoc.CreateElement("fdt", "StringData", "x-schema:FDTDataTypesSchema.xml");
      stringData.SetAttribute("string", strVarValue);
      varDataElement.AppendChild(stringData);
      CreateDtmVariableNode(xmlDoc, xmlVarListElement, varDataElement, strVarName);
    }

    /// <summary>
    /// Exports a DTM-specific value as opaque StringData text with dataType dtmSpecific.
    /// </summary>
    protected void ExportAddDTMSpecific(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName, string strVarValue)
    {
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "dtmSpecific");
      XmlElement stringData = xmlDoc.CreateElement("fdt", "StringData", "x-schema:FDTDataTypesSchema.xml");
      stringData.SetAttribute("string", strVarValue);
      varDataElement.AppendChild(stringData);
      CreateDtmVariableNode(xmlDoc, xmlVarListElement, varDataElement, strVarName);
    }

    /// <summary>
    /// Returns the empty BitVariable so the caller can fill it afterwards, for example with
    /// ExportAddEnumEntries. The node is already attached to the list, so children added later show
    /// up in the document.
    /// </summary>
    protected XmlElement ExportAddBitEnum(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName)
    {
      //Create child node
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "bitEnumerator");

      // add BitEnumeratorVariable node
      XmlElement varBitEnumElement = xmlDoc.CreateElement("fdt", "BitEnumeratorVariable", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.AppendChild(varBitEnumElement);

      XmlElement bitVariable = xmlDoc.CreateElement("fdt", "BitVariable", "x-schema:FDTDataTypesSchema.xml");
      varBitEnumElement.AppendChild(bitVariable);

      CreateDtmVariableNode(xmlDoc, xmlVarListElement, varDataElement, strVarName);
      return bitVariable;
    }

    /// <summary>
    /// Writes an enumerator holding exactly one entry, the given index and name, under Variant /
    /// EnumeratorVariable / Variable.
    /// </summary>
    protected void ExportAddEnum(XmlDocument xmlDoc, XmlNode xmlVarListElement, string strVarName, string strIndex, string strEnum)
    {
      //Create child node
      XmlElement varDataElement = xmlDoc.CreateElement("fdt", "Variant", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.SetAttribute("dataType", "enumerator");

      // add EnumeratorVariable node
      XmlElement varEnumeratorElement = xmlDoc.CreateElement("fdt", "EnumeratorVariable", "x-schema:FDTDataTypesSchema.xml");
      varDataElement.AppendChild(varEnumeratorElement);

      XmlElement variable = xmlDoc.CreateElement("fdt", "Variable", "x-schema:FDTDataTypesSchema.xml");
      varEnumeratorElement.AppendChild(variable);

      ExportAddEnumEntries(xmlDoc, variable, strIndex, strEnum);

      CreateDtmVariableNode(xmlDoc, xmlVarListElement, varDataElement, strVarName);
    }

    /// <summary>
    /// Appends one EnumeratorEntry per call; call it repeatedly on the same element to list several
    /// entries in call order.
    /// </summary>
    protected void ExportAddEnumEntries(XmlDocument xmlDoc, XmlElement xmlElement, string strIndex, string strEnum)
    {
      XmlElement enumElement = xmlDoc.CreateElement("fdt", "EnumeratorEntry", "x-schema:FDTDataTypesSchema.xml");
      enumElement.SetAttribute("index", strIndex);
      enumElement.SetAttribute("name", strEnum);
      xmlElement.AppendChild(enumElement);
    }
  }
}
