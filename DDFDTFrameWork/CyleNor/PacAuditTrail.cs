namespace CyleNor
{
  using System;
  using ZenbeFen.Base;
  using ZenbeFen.BaseDefinitions;
  using ZenbeFen.Tracer;
  using Jigfdt.Fdt100;

  /// <summary>
  /// Container to store the changes to be audit trailed.
  /// </summary>
  /// <remarks>
  /// Example of an audit trail entry:
  /// 04.12.2007 14:27:12  Admin  CW pA   - DEVICE TAG : TT2606 
  /// - CHANGED FROM:  M  -  TO:  G 
  /// Above example would relate to this call:
  /// PacAuditTrailData data = new PacAuditTrailData("Description", "M", "G");
  /// </remarks>
  public class PacAuditTrailData
  {
    /// <summary>
    /// This is the leading string in an audit trail entry.
    /// </summary>
    protected string _strDisplay;

    /// <summary>
    /// Value before the operation.
    /// </summary>
    protected string _strFromValue;

    /// <summary>
    /// Value after the operation.
    /// </summary>
    protected string _strToValue;

    /// <summary>
    /// Set from the constructor.
    /// </summary>
    private bool _bIsFunctionEvent;

    private bool _bIsComplete;


    public string Display
    {
      get
      {
        return this._strDisplay;
      }
    }

    public string FromValue
    {
      get
      {
        return this._strFromValue;
      }
    }

    public string ToValue
    {
      get
      {
        return this._strToValue;
      }
    }

    public bool IsFunctionEvent
    {
      get
      {
        return this._bIsFunctionEvent;
      }
    }

    public bool IsVariableEvent
    {
      get
      {
        return !this._bIsFunctionEvent;
      }
    }

    public bool IsComplete
    {
      get
      {
        return this._bIsComplete;
      }
    }

    /// <summary>
    /// This flag only ever turns on. Both constructors start it false.
    /// </summary>
    public void SetComplete()
    {
      this._bIsComplete = true;
    }


    /// <summary>
    /// Constructor for audit thrail function events.
    /// </summary>
    /// <param name="strDisplay">String to be displayed in PAC's Audit trail.</param>
    public PacAuditTrailData(string strDisplay)
    {
      this._strDisplay = strDisplay;
      this._strFromValue = "";
      this._strToValue = "";
      this._bIsFunctionEvent = true;
      this._bIsComplete = false;
    }

    /// <summary>
    /// Constructor for audit thrail variable events.
    /// </summary>
    /// <param name="strDisplay">String to be displayed in PAC's Audit trail before "CHANGED FROM".</param>
    /// <param name="strFromValue">String to be displayed in PAC's Audit trail after "CHANGED FROM".</param>
    /// <param name="strToValue">String to be displayed in PAC's Audit trail after "CHANGED TO".</param>
    public PacAuditTrailData(string strDisplay, string strFromValue, string strToValue)
    {
      this._strDisplay = strDisplay;
      this._strFromValue = strFromValue;
      this._strToValue = strToValue;
      this._bIsFunctionEvent = false;
      this._bIsComplete = false;
    }
  }

  public class PacAuditTrail
  {
    /// <summary>
    /// Each message is a complete XML document holding exactly one event, so this prefix and
    /// _cstrAuditTrailEnd must stay paired.
    /// </summary>
    private const string _cstrAuditTrailStart =
      "<?xml version=\"1.0\"?>" +
      "<FDT xmlns=\"x-schema:DTMAuditTrailSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">" +
      "<AuditTrailEvent>";

    private const string _cstrAuditTrailEnd = "</AuditTrailEvent></FDT>";

    /// <summary>
    /// Container for FDT1.2.1
    /// </summary>
    private IDtmAuditTrailEvents _FdtAuditTrail = null;

    private CWBaseDTM _DTMModule;

    /// <summary>
    /// True while a transaction is open. It stays true if ending the transaction fails, so the next
    /// event reuses it instead of starting another.
    /// </summary>
    private bool _bIsAuditTrailStarted = false;



    /// <summary>
    /// If the container does not implement IDtmAuditTrailEvents, the reference stays null and every
    /// event is dropped without error.
    /// </summary>
    internal PacAuditTrail(CWBaseDTM DTMModule, IFdtContainer pContainer)
    {
      if (pContainer is IDtmAuditTrailEvents)
      {
        this._FdtAuditTrail = (IDtmAuditTrailEvents)pContainer;
      }

      this._DTMModule = DTMModule;
    }

    /// <summary>
    /// Any open transaction is ended before the references are cleared, because ending it needs
    /// both _FdtAuditTrail and the module's SystemTag. After Release, events are ignored.
    /// </summary>
    internal void Release()
    {
      lock (this)
      {
        if (this._bIsAuditTrailStarted)
        {
          this._bIsAuditTrailStarted = !this.OnEndTransaction();
        }
      }

      this._FdtAuditTrail = null;
      this._DTMModule = null;
    }

    /// <summary>
    /// Send a audit trail message to PAC describing a change of a value.
    /// </summary>
    public void AuditTrailVariableEvent(PacAuditTrailData data)
    {
      // Each call opens and closes its own transaction around a single event.
      if (this._FdtAuditTrail != null)
      {
        bool bTransactionStarted = false;

        lock (this)
        {
          if (!this._bIsAuditTrailStarted)
          {
            this._bIsAuditTrailStarted = this.OnStartTransaction();
          }

          bTransactionStarted = this._bIsAuditTrailStarted;
        }

        // The event is sent only if the transaction started and the data is a variable event.
        // Function-event data still opens and ends a transaction but sends nothing.
        if (bTransactionStarted && data.IsVariableEvent)
        {
          this._FdtAuditTrail.OnAuditTrailEvent(this._DTMModule.SystemTag,
            this.BuildAuditTrailVariableEventXML(data));
        }

        lock (this)
        {
          if (this._bIsAuditTrailStarted)
          {
            // If ending fails, the flag stays true and the next call retries the end.
            this._bIsAuditTrailStarted = !this.OnEndTransaction();
          }
        }
      }
    }

    public void AuditTrailFunctionEvent(PacAuditTrailData data)
    {
      if (this._FdtAuditTrail != null)
      {
        bool bTransactionStarted = false;

        lock (this)
        {
          if (!this._bIsAuditTrailStarted)
          {
            this._bIsAuditTrailStarted = this.OnStartTransaction();
          }

          bTransactionStarted = this._bIsAuditTrailStarted;
        }
        // Variable-event data is not sent here, although the transaction is still opened and
        // ended.
        if (bTransactionStarted && data.IsFunctionEvent)
        {
          this._FdtAuditTrail.OnAuditTrailEvent(this._DTMModule.SystemTag,
            this.BuildAuditTrailFunctionEventXML(data.Display));
        }

        lock (this)
        {
          if (this._bIsAuditTrailStarted)
          {
            this._bIsAuditTrailStarted = !this.OnEndTransaction();
          }
        }
      }
    }

    /// <summary>
    /// Returns false when the container has no audit trail interface.
    /// </summary>
    private bool OnStartTransaction()
    {
      bool bTransStarted = false;

      if (this._FdtAuditTrail != null)
      {
        bTransStarted = this._FdtAuditTrail.OnStartTransaction(this._DTMModule.SystemTag);
      }

      return bTransStarted;
    }

    private bool OnEndTransaction()
    {
      bool bTransEnded = false;

      if (this._FdtAuditTrail != null)
      {
        bTransEnded = this._FdtAuditTrail.OnEndTransaction(this._DTMModule.SystemTag);
      }

      return bTransEnded;
    }

    /// <summary>
    /// Values go into attributes, so they are escaped. For example, ("Description", "M", "G")
    /// yields ChangedFrom with fdt:display="M" and ChangedTo with fdt:display="G".
    /// </summary>
    private string BuildAuditTrailVariableEventXML(PacAuditTrailData data)
    {
      string strReturn = string.Empty;

      strReturn = _cstrAuditTrailStart;
      strReturn += "<AuditTrailVariableEvent fdt:name=\"" +
        BaseFunctions.EscapeForXMLAttributeValue(data.Display) + "\">";

      strReturn += "<ChangedFrom>";
      strReturn += "<AuditTrailVariable fdt:display=\"" +
        BaseFunctions.EscapeForXMLAttributeValue(data.FromValue) + "\"/>";
      strReturn += "</ChangedFrom>";

      strReturn += "<ChangedTo>";
      strReturn += "<AuditTrailVariable fdt:display=\"" +
        BaseFunctions.EscapeForXMLAttributeValue(data.ToValue) + "\"/>";
      strReturn += "</ChangedTo>";

      strReturn += "</AuditTrailVariableEvent>";
      strReturn += _cstrAuditTrailEnd;

      return strReturn;
    }

    private string BuildAuditTrailFunctionEventXML(string strDisplay)
    { 
      string strReturn = string.Empty;
      
      strReturn = _cstrAuditTrailStart;
      strReturn += "<AuditTrailFunctionEvent fdt:display=\"" +
        BaseFunctions.EscapeForXMLAttributeValue(strDisplay) + "\"/>";
      strReturn += _cstrAuditTrailEnd;

      return strReturn;
    }
  }
}
