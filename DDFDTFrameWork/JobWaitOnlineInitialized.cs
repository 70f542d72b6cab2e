/*
 * An async job, queued at last priority, that completes once the DTM leaves any non-dead state
 * change behind it and, if that state is configured, once the comm module reports online
 * initialization finished. ExecuteStep subscribes to state changes and marks the job activated.
 * The first non-dead state unsubscribes and either completes the job or waits on the comm module's
 * initialization event, whose handler unhooks itself and completes. The comm module must be a
 * DDFDTFrameWorkComm, because both handlers cast it.
 */
using System;
using CyleNor;
using ZenbeFen.JobManager;
using ZenbeFen.BaseDefinitions;

namespace DDFDTFrameWork
{
    /// <summary>
    /// Job that completes once the DTM has finished its online initialization.
    /// </summary>
    public class JobWaitOnlineInitialized : clsAsyncJob
    {
        private CWBaseDTM _DTMModule; internal CWBaseDTM DTMModule { get { return _DTMModule; } }

        internal JobWaitOnlineInitialized(delAsyncJobExecute delExecutor, CWBaseDTM DTMModule) :
            base(enumPriority.Last, Convert.ToInt16(100), DDFDTFrameWorkMain.enumJob.JobWaitOnlineInitialized.ToString(), delExecutor)
        {
            _DTMModule = DTMModule;
        }

        private void OnStateChange(FDT_STATE oldState, FDT_STATE newState)
        {
            // Changes into the dead state are ignored, and the job keeps listening for the next
            // change.
            if (newState != FDT_STATE.eDEAD)
            {
                DTMModule.Delegates.DelegateStateChanged -= new DelegateStateChanged(OnStateChange);

                if (newState == FDT_STATE.eConfigured)
                {
                    // Checking the finished flag before subscribing covers an initialization that
                    // already ended, since that event would not fire again.
                    if (((DDFDTFrameWorkComm)(DTMModule.CommModule)).IsOnlineInitializationFinished)
                        this.ChangeStatus(enumStatus.Completed);
                    else
                        ((DDFDTFrameWorkComm)(DTMModule.CommModule)).OnOnlineInitializationFinished += new DDFDTFrameWorkComm.delOnOnlineInitializationFinished(OnOnlineInitializationFinished);
                }
                else
                    this.ChangeStatus(enumStatus.Completed);
            }
        }

        void OnOnlineInitializationFinished()
        {
            ((DDFDTFrameWorkComm)(DTMModule.CommModule)).OnOnlineInitializationFinished -= new DDFDTFrameWorkComm.delOnOnlineInitializationFinished(OnOnlineInitializationFinished);
            this.ChangeStatus(enumStatus.Completed);
        }

        internal void ExecuteStep()
        {
            DTMModule.Delegates.DelegateStateChanged += new DelegateStateChanged(OnStateChange);
            this.ChangeStatus(enumStatus.Activated);
        }
    }
}
