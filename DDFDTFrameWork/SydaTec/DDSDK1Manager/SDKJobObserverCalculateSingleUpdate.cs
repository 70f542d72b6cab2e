/*
 * Asynchronous job carrying one update for a single attribute: the value, its
 * Types.tAttributeFlags and the attribute id, all fixed at construction and read-only afterwards.
 */
namespace SydaTec.DDSDK1Manager
{
  using System;
  using ZenbeFen.JobManager;

	/// <summary>
	/// Summary description for SDKJobObserverCalculateSingleUpdate.
	/// </summary>
	public class SDKJobObserverCalculateSingleUpdate : clsAsyncJob
	{
    /// <summary>
    /// Held as object with no conversion; the executor decides how to interpret it.
    /// </summary>
    private object _objUpdateValue;
    private Types.tAttributeFlags _byFlags;
    private int _iAttributeId;

    public object UpdateValue
    {
      get { return _objUpdateValue; }
    }
    
    public Types.tAttributeFlags Flags
    {
       get {return _byFlags;}
    }
    public int  AttributeId
    {
    	get {return _iAttributeId;}
    }

		/// <summary>
		/// Value comes first, then flags, then attribute id, before the usual clsAsyncJob
		/// arguments.
		/// </summary>
		public SDKJobObserverCalculateSingleUpdate(object objUpdateValue, Types.tAttributeFlags flags, int iAttributeId, int newJobTypeID, string newJobTypeDescription, delAsyncJobExecute Executor): base(newJobTypeID, newJobTypeDescription, Executor)
		{
      _objUpdateValue = objUpdateValue;
      _byFlags        = flags;
      _iAttributeId    = iAttributeId;
		}
	}
}
