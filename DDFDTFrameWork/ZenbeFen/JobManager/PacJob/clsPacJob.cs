using System;

namespace ZenbeFen.JobManager.PacJob
{
   /// <summary> Job for the OnPrepareToRelease request of the PAC container.
   /// </summary>
   internal class clsPacJobOnPrepareToRelease : clsAsyncJob
   {
      /// <summary> Job description.
      /// </summary>
      private const string _cstrJobDesc = "PacJobOnPrepareToRelease";
      /// <summary>
      /// Set only by the constructor; no other member writes it.
      /// </summary>
      private string _strInvokeId;
      
      internal string InvokeId
      {
         get
         {
            return _strInvokeId;
         }
      }

      /// <summary>
      /// Job type 0 with a fixed description. Inside the constructor the parameter InvokeId hides
      /// the property, so the argument itself is what gets stored.
      /// </summary>
      internal clsPacJobOnPrepareToRelease(string InvokeId, delAsyncJobExecute delExecutor) : 
         base(0, _cstrJobDesc, delExecutor)
      {
         _strInvokeId = InvokeId;
      }
   }


   /// <summary> Job for unlocking the dataset of the PAC container.
   /// </summary>
   public class PacJobUnlockDataset : clsAsyncJob
   {
      private static readonly String _JobName = "PacJobUnlockDataset";

      /// <summary>
      /// Carries no data, so everything the unlock needs has to come from the executor delegate.
      /// </summary>
      public PacJobUnlockDataset(delAsyncJobExecute delExecutor)
         : base(0, _JobName, delExecutor)
      {
      }
   }
}
