using ZenbeFen.Tracer;

namespace ZenbeFen.BaseDefinitions
{
  /// <summary>
  /// Zusammenfassung für CWAsyncStatus.
  /// </summary>
  public class CWAsyncStatus : ICWAsyncStatus
  {
    public CWAsyncStatus()
    {
    }

    private object _objResult;
    /// <summary>
    /// Liefert das vom Backgroundsthread berechnete Ergebnis.
    /// </summary>
    public virtual object Result
    {
      get
      {
        return _objResult;
      }
      set
      {
        _objResult = value;
      }
    }

    private CWSTATUS _enStatus;

    /// <summary>
    /// Liefert den aktuellen Status des Backgroundthread.
    /// </summary>
    public virtual CWSTATUS Status
    {
      get
      {
        return _enStatus;
      }
      set
      {
        _enStatus = value;
      }
    }
    private string _strErrorInformation;
    /// <summary>
    /// Liefert die Fehlerinformation im Backgroundthread,
    /// falls der Status auf Error steht.
    /// </summary>
    public string ErrorInformation
    {
      get
      {
        return _strErrorInformation;
      }
      set
      {
        _strErrorInformation = value;
      }
    }
  }
}
