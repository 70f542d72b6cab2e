using CWBASEINTERFACESLib;

namespace ZenbeFen.JobManager.FDTJob
{
   /// <summary> Job that hands the GUI informer to the container.
   /// </summary>
   public class GCSetGUIContainer : clsAsyncJob
   {
      /// <summary>  Holds the invoke identifier of the request.
      /// </summary>
      private string _strInvokeId;
      /// <summary>
      /// Set only by the constructor and never changed afterwards.
      /// </summary>
      public string InvokeId
      {
         get
         {
            return _strInvokeId;
         }
      }

      private ICWGUIInformer _GUIInformer;
      public ICWGUIInformer GUIInformer
      {
         get 
         { 
            return _GUIInformer; 
         }
      }
      
      /// <summary>
      /// Job type 0 with a fixed description. Both arguments are stored as given, null included,
      /// and are only read back through the properties.
      /// </summary>
      public GCSetGUIContainer(string strInvokeId, ICWGUIInformer pGUIInformer, delAsyncJobExecute delExecutor) : 
         base(0, "PacActiveX-SetGUIContainer", delExecutor)
      {
         _strInvokeId   = strInvokeId;
         _GUIInformer   = pGUIInformer;
      }
   }
}
