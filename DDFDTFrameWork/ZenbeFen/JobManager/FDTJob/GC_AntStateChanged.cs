/*
 * Wraps an FDT state transition in an asynchronous job: the constructor stores the old and new
 * state, which are read-only afterwards, and gives the base job type id 0, a fixed description and
 * the executor delegate.
 */
using ZenbeFen.BaseDefinitions;

namespace ZenbeFen.JobManager.FDTJob
{
   /// <summary> Job that reports a change of the FDT state.
   /// </summary>
   public class GCStateChange : clsAsyncJob
   {
      private FDT_STATE _enOldFdtState;
      public FDT_STATE OldFdtState
      {
         get
         {
            return _enOldFdtState;
         }
      }
      
      private FDT_STATE _enNewFdtState;
      public FDT_STATE NewFdtState
      {
         get
         {
            return _enNewFdtState;
         }
      }

      /// <summary>
      /// Both states are set only here, so each job instance carries exactly one transition.
      /// </summary>
      public GCStateChange(FDT_STATE oldState, FDT_STATE newState, delAsyncJobExecute delExecutor) : 
         base(0, "PacActiveX-StateChange", delExecutor)
      {
         _enOldFdtState = oldState;
         _enNewFdtState = newState;
      }
   }
}
