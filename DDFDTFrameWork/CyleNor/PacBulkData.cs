/*
 * Asks the container for instance-related and project-related storage paths, passing this DTM's
 * system tag. Both getters return null if the container lacks the bulk-data interface or after
 * Release has run.
 */
namespace CyleNor
{
  using ZenbeFen.Base;
  using ZenbeFen.Tracer;
  using Jigfdt.Fdt100;
  

  public class PacBulkData
  {
    private IFdtBulkData _FdtBulkData;

    private CWBaseDTM _DTMModule;

    

    internal PacBulkData(CWBaseDTM DTMModule, IFdtContainer pContainer)
    {
      // A container without the bulk-data interface leaves this field null, so both getters skip
      // the call.
      if (pContainer is IFdtBulkData)
      {
        this._FdtBulkData = (IFdtBulkData)pContainer;
      }

      this._DTMModule = DTMModule;
    }

    /// <summary>
    /// Clears both references; any later path request then returns null.
    /// </summary>
    internal void Release()
    {
      this._FdtBulkData = null;
      this._DTMModule = null;
    }

    public string GetInstanceRelatedPath()
    {
      string sRet = null;

      if (this._FdtBulkData != null)
      {
        sRet = _FdtBulkData.GetInstanceRelatedPath(this._DTMModule.SystemTag);
      }

      return sRet;
    }

    public string GetProjectRelatedPath()
    {
      string sRet = null;

      if (this._FdtBulkData != null)
      {
        sRet = _FdtBulkData.GetProjectRelatedPath(this._DTMModule.SystemTag);
      }

      return sRet;
    }
  }
}
