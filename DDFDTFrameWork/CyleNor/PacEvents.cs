/*
 * Relays notifications from this DTM to the frame application's IDtmEvents port, which is found by
 * casting the container and may be absent. Some events are sent at once inside try/catch and
 * report delivery as a bool. Others (parameter changed, upload or download finished, invoked
 * function finished, prepared to release communication) are queued on the module's JobManager and
 * sent later by ExecuteCall, which each job reaches through _JobExecuter. The invokeIds of active
 * uploads and downloads are kept in _UpDownloads under lock(this). Release must be the last call,
 * because the other methods use _DTMModule without a null check.
 */
using System;
using System.Collections;
using System.Threading; //To provide Monitor

using ZenbeFen.Tracer;
using ZenbeFen.JobManager;
using ZenbeFen.JobManager.FDTJob;
using ZenbeFen.BaseDefinitions;
using Jigfdt.Fdt100;

namespace CyleNor
{
	public class PacEvents
	{
		/// <summary>
		/// Kept apart from _DtmEvents because ExecuteCall unlocks the dataset through the container
		/// even when the events port is missing.
		/// </summary>
		private IFdtContainer _FdtContainer = null;
		/// <summary>
		/// Null when the container does not implement IDtmEvents; the direct senders then skip the
		/// call and return false.
		/// </summary>
		private IDtmEvents _DtmEvents = null;
		private CWBaseDTM _DTMModule = null;

		/// <summary>
		/// Last online state sent to the frame; it starts false, so a first
		/// OnOnlineStateChanged(false) is suppressed as a repeat.
		/// </summary>
		private bool _LastOnlineState = false;

		/// <summary>
		/// InvokeIds of uploads and downloads that have started but not yet finished or been
		/// cancelled. Both kinds share this list, and every access takes lock(this).
		/// </summary>
		private ArrayList _UpDownloads = null;

		/// <summary>
		/// Handed to each queued job so that the job manager calls back into ExecuteCall when it
		/// runs the job.
		/// </summary>
		private delAsyncJobExecute _JobExecuter = null;

		//--------------------------------------------------
		internal PacEvents(CWBaseDTM DTMModule, IFdtContainer pContainer)
		{
			_FdtContainer = pContainer;		
			// Query to the port of interest. It need not be there
			// and may return null   <go release the object>    
			_DtmEvents = pContainer as IDtmEvents;

			_DTMModule = DTMModule;

			_UpDownloads = new ArrayList();

			_JobExecuter = new delAsyncJobExecute(this.ExecuteCall);
		}

		internal void Release()
		{
			_FdtContainer = null;
			_DtmEvents = null;
			_DTMModule = null;

			_UpDownloads.Clear();
			_UpDownloads = null;

			_JobExecuter = null;
		}

		//--------------------------------------------------
		internal bool OnApplicationClosed(string invokeId)
		{
			// Synchronous. Returns true only if the port exists and the call did not throw.
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			if (_DtmEvents != null)
			{
				if (_DTMModule.Tracer.IsEnabled)
					_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
						"Sending OnApplicationClosed [InvokeId:" + invokeId + "]");

				try
				{
					_DtmEvents.OnApplicationClosed(invokeId);
					bRet = true;
				}
				catch(Exception e)
				{
					_DTMModule.Tracer.Exception(TRACE_MODULE.TRACE_MODULE_DTM_1, e);		
				}
			}
			_DTMModule.Tracer.TraceOut();

			return bRet;
		}

		//--------------------------------------------------
		internal bool OnFunctionChanged()
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			if (_DtmEvents != null)
			{
				if (_DTMModule.Tracer.IsEnabled)
					_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
						"Sending OnFunctionChanged");

				try
				{
					// SystemTag identifies this DTM instance to the frame; the other per-DTM
					// events pass it too.
					_DtmEvents.OnFunctionChanged(_DTMModule.SystemTag);
					bRet = true;
				}
				catch(Exception e)
				{
					_DTMModule.Tracer.Exception(TRACE_MODULE.TRACE_MODULE_DTM_1, e);		
				}
			}
			_DTMModule.Tracer.TraceOut();

			return bRet;
		}

		//--------------------------------------------------
		internal bool OnParameterChanged(string strParameter)
		{
			// Defaults to no unlock attempt after the notification.
			return this.OnParameterChanged(strParameter, false);
		}

		//--------------------------------------------------
		internal bool OnParameterChanged(string strParameter, bool bTryUnlock)
		{
			// Unlike the direct senders, this queues even when _DtmEvents is null, and ExecuteCall
			// checks the port later. True therefore means only that the job was queued.
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			if (_DTMModule.Tracer.IsEnabled)
				_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
					"Sending OnParameterChanged [Parameter:" + strParameter + "]");

			try
			{
				_DTMModule.JobManager.QueueJob(new clsFDTJobOnParameterChanged(_JobExecuter, strParameter, bTryUnlock));
				bRet = true;
			}
			catch(Exception e)
			{
				_DTMModule.Tracer.Exception(TRACE_MODULE.TRACE_MODULE_DTM_1, e);		
			}
			_DTMModule.Tracer.TraceOut();
			return bRet;
		}

		//--------------------------------------------------
		internal void OnDownloadStarted(string invokeId)
		{
			// A duplicate id is logged and not added twice, so a single cancel or finish removes
			// it.
			lock(this)
			{
				if (!_UpDownloads.Contains(invokeId))
					_UpDownloads.Add(invokeId);
				else
					_DTMModule.Tracer.Error(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
								"OnDownloadStarted called with existing invokeId: " + invokeId);
			}
		}

		//--------------------------------------------------
		internal void OnDownloadCancelled(string invokeId)
		{
			// Removing an id that was never registered only logs an error.
			lock (this)
			{
				if (_UpDownloads.Contains(invokeId))
					_UpDownloads.Remove(invokeId);
				else
					_DTMModule.Tracer.Error(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
						"OnDownloadCancelled called with not existing invokeId: " + invokeId);
			}
		}

		//--------------------------------------------------
		internal bool IsUpDownloadActive()
		{
			bool bRes;
			lock(this)
			{
				// True while at least one upload or download id is registered.
				bRes = !(_UpDownloads.Count == 0);
			}

			return bRes;
		}

		//--------------------------------------------------
		public bool OnDownloadFinished(string invokeId, bool bSuccess)
		{
			// Always returns true. The invokeId is checked only when the job runs, and an
			// exception from QueueJob is not caught here.
			_DTMModule.Tracer.TraceIn();

			_DTMModule.JobManager.QueueJob(new clsFDTJobOnDownloadFinished(_JobExecuter, invokeId, bSuccess));

			_DTMModule.Tracer.TraceOut();
			return true;
		}

		//--------------------------------------------------
		public bool OnInvokedFunctionFinished(string invokeId, bool bSuccessful)
		{
			_DTMModule.Tracer.TraceIn();

			_DTMModule.JobManager.QueueJob(new clsFDTJobOnInvokedFunctionFinished(_JobExecuter, invokeId, bSuccessful));

			_DTMModule.Tracer.TraceOut();
			return true;
		}

		//--------------------------------------------------
		internal void OnUploadStarted(string invokeId)
		{
			lock(this)
			{
				if (!_UpDownloads.Contains(invokeId))
					_UpDownloads.Add(invokeId);
				else
					_DTMModule.Tracer.Error(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
						"OnUploadStarted called with existing invokeId: " + invokeId);
			}
		}

		//--------------------------------------------------
		internal void OnUploadCancelled(string invokeId)
		{
			lock(this)
			{
				if (_UpDownloads.Contains(invokeId))
					_UpDownloads.Remove(invokeId);
				else
					_DTMModule.Tracer.Error(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
						"OnUploadCancelled called with not existing invokeId: " + invokeId);
			}
		}

		//--------------------------------------------------
		public bool OnUploadFinished(string invokeId, bool bSuccess)
		{
			_DTMModule.Tracer.TraceIn();
			
			_DTMModule.JobManager.QueueJob(new clsFDTJobOnUploadFinished(_JobExecuter, invokeId, bSuccess));
			
			_DTMModule.Tracer.TraceOut();
			return true;
		}

		//--------------------------------------------------
		internal bool OnOnlineStateChanged(bool bChange)
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			FDT_STATE eCurrentState = _DTMModule.CurrentState;
			
			// Only these six states forward the event. In any other state the method returns false
			// and leaves _LastOnlineState unchanged.
			if (eCurrentState == FDT_STATE.FDT_STATE_APPLICATION_ACTIVE ||
				eCurrentState == FDT_STATE.FDT_STATE_ONLINE ||
				eCurrentState == FDT_STATE.FDT_STATE_ONLINE_PROCESS ||
				eCurrentState == FDT_STATE.FDT_STATE_INVOKED_FUNCTION ||
				eCurrentState == FDT_STATE.FDT_STATE_INVOKED_FUNCTION_RELEASED ||
				eCurrentState == FDT_STATE.FDT_STATE_UPLOAD)
			{
				if (_DtmEvents != null)
				{
					// Suppresses repeats: with calls true, true, false, the second call sends
					// nothing and returns false, while the third is sent.
					if (_LastOnlineState != bChange)
					{
						// Stored before the call, so a call that throws still counts as sent and
						// the same value is not retried.
						_LastOnlineState = bChange;

						if (_DTMModule.Tracer.IsEnabled)
							_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
								"Sending OnOnlineState(" + bChange.ToString() + ")");

						try
						{
							_DtmEvents.OnOnlineStateChanged(_DTMModule.SystemTag, bChange);
							bRet = true;
						}
						catch(Exception e)
						{
							_DTMModule.Tracer.Exception(TRACE_MODULE.TRACE_MODULE_DTM_1, e);		
						}
					}
				else
				{
					if (_DTMModule.Tracer.IsEnabled)
						_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
							"Prevented to send OnOnlineState(" + bChange.ToString() + ") twice");

				   }
				}
			}
			
			_DTMModule.Tracer.TraceOut();
			return bRet;
		}

		//--------------------------------------------------
		internal bool OnPreparedToRelease()
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			try
			{
				// Only these three states notify; any other state returns false.
				switch (_DTMModule.CurrentState)
				{
					case FDT_STATE.FDT_STATE_INITIALIZED:
					case FDT_STATE.FDT_STATE_APPLICATION_ACTIVE:
					case FDT_STATE.FDT_STATE_INITIALIZED_PROCESSING:
						if (_DtmEvents != null)
						{
							if (_DTMModule.Tracer.IsEnabled)
								_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1, "Sending OnPreparedToRelease");

							try
							{
								_DtmEvents.OnPreparedToRelease(_DTMModule.SystemTag);
								bRet = true;
							}
							catch(Exception e)
							{
								_DTMModule.Tracer.Exception(TRACE_MODULE.TRACE_MODULE_DTM_1, e);		
							}
						}	
						break;
				}
			}
			catch(Exception e)
			{
				// The outer catch also covers reading CurrentState.
				if (_DTMModule != null)
					_DTMModule.Tracer.Exception(TRACE_MODULE.TRACE_MODULE_DTM_1, e);
			}
			
			_DTMModule.Tracer.TraceOut();
			return bRet;
		}

		//--------------------------------------------------
		internal void OnPreparedToReleaseCommunication()
		{
			_DTMModule.Tracer.TraceIn();
			
			FDT_STATE eCurrentState = _DTMModule.CurrentState;

			// Sent only while online. The job checks the state again, because it may have changed
			// before the job runs.
			if (eCurrentState == FDT_STATE.FDT_STATE_ONLINE && _DtmEvents != null)
			{
				if (_DTMModule.Tracer.IsEnabled)
					_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
						"Sending OnPreparedToReleaseCommunication");

				_DTMModule.JobManager.QueueJob(new clsFDTJobOnPreparedToReleaseCommunication(_JobExecuter));
			}
			
			_DTMModule.Tracer.TraceOut();
		}

		//--------------------------------------------------
		internal virtual void OnScanResponse(string strActiveScan, string strDocument)
		{
			// No result is returned; exceptions from the frame are only traced.
			_DTMModule.Tracer.TraceIn();

			if(_DtmEvents!= null) 
			{
				if (_DTMModule.Tracer.IsEnabled)
					_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
						"Sending OnScanResponse [Scan:" + strActiveScan + "] [Document:" + strDocument + "]");

				try
				{
					_DtmEvents.OnScanResponse(strActiveScan, strDocument);
				}
				catch(Exception e)
				{
					_DTMModule.Tracer.Exception(TRACE_MODULE.TRACE_MODULE_DTM_1, e);		
				}
			}
			
			_DTMModule.Tracer.TraceOut();
		}

		//--------------------------------------------------
		public bool OnErrorMessage(string strMessage)
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			if (_DtmEvents != null)
			{
				if (_DTMModule.Tracer.IsEnabled)
					_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
						"Sending OnErrorMessage [ErrorMessage:" + strMessage + "]");

				try
				{
					_DtmEvents.OnErrorMessage(_DTMModule.SystemTag, strMessage);
					bRet = true;
				}
				catch(Exception e)
				{
					_DTMModule.Tracer.Exception(TRACE_MODULE.TRACE_MODULE_DTM_1, e);		
				}
			}

			_DTMModule.Tracer.TraceOut();
			return bRet;
		}

		//--------------------------------------------------
		public bool OnProgress(string strLabel, short iPercent, bool bShow)
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			// Values outside 0..100, such as -1 or 101, return false without sending.
			if(iPercent >= 0 && iPercent <= 100)
			{
				if (_DtmEvents != null)
				{
					if (_DTMModule.Tracer.IsEnabled)
						_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
							"Sending OnProgress [Label:" + strLabel + "] [Percentage:" + iPercent.ToString() + "] [Show:" + bShow.ToString() + "]");

					try
					{
						_DtmEvents.OnProgress(_DTMModule.SystemTag, strLabel, iPercent, bShow);
						bRet = true;
					}
					catch(Exception e)
					{
						_DTMModule.Tracer.Exception(TRACE_MODULE.TRACE_MODULE_DTM_1, e);		
					}
				}
			}

			_DTMModule.Tracer.TraceOut();			
			return bRet;
		}

		//--------------------------------------------------
		public bool OnPrint(int iFunctionId)
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			if (_DtmEvents != null)
			{
				if (_DTMModule.Tracer.IsEnabled)
					_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
						"Sending OnPrint [Functionid:" + iFunctionId + "]");

				try
				{
					String strFDTFunctionCall = "";

					// Wraps the id in an FDTFunctionCall document; iFunctionId 5 gives
					// func:functionId="5".
					strFDTFunctionCall += @"<?xml version=""1.0""?><FDT "
						+ "xmlns=\"x-schema:DTMFunctionCallSchema.xml\" "
						+ "xmlns:func=\"x-schema:DTMFunctionsSchema.xml\" "
						+ "xmlns:appId=\"x-schema:FDTApplicationIdSchema.xml\" ><FDTFunctionCall func:functionId=\"" + iFunctionId.ToString() + "\"></FDTFunctionCall></FDT>";
	
					_DtmEvents.OnPrint(_DTMModule.SystemTag, strFDTFunctionCall);
					bRet = true;
				}
				catch(Exception e)
				{
					_DTMModule.Tracer.Exception(TRACE_MODULE.TRACE_MODULE_DTM_1, e);		
				}
			}

			_DTMModule.Tracer.TraceOut();
			return bRet;
		}

		/// <summary>
		/// Internal implementation of the asynchronous execution queue.
		/// </summary>
		private bool ExecuteCall(clsAsyncJob Job, bool bSynchronous)
		{
			// Dispatches on the job's concrete type and returns whether it counts as executed. The
			// finished and parameter-changed branches report true whatever the delivery outcome.
			// Only the prepared-to-release-communication branch depends on success, and an unknown
			// job type returns false.
			bool bExecuted = false;

			if (Job is clsFDTJobOnInvokedFunctionFinished)
			{
				clsFDTJobOnInvokedFunctionFinished clsConcreteJob = Job as clsFDTJobOnInvokedFunctionFinished;
		
				if(_DtmEvents!= null) 
				{
					if (_DTMModule.Tracer.IsEnabled)
						_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
							"Sending OnInvokedFunctionFinished [InvokeId:" + clsConcreteJob.InvokeId + "] [Result:" + clsConcreteJob.Result.ToString() + "]");
					
					try
					{
						_DtmEvents.OnInvokedFunctionFinished(clsConcreteJob.InvokeId, clsConcreteJob.Result);
						bExecuted = true;
					}
					catch(Exception e)
					{
						_DTMModule.Tracer.Exception(TRACE_MODULE.TRACE_MODULE_DTM_1, e);		
					}
				}

				// Returns true even when the port is null or the call threw.
				return true;
			}
			else if (Job is clsFDTJobOnUploadFinished)
			{
				clsFDTJobOnUploadFinished clsConcreteJob = Job as clsFDTJobOnUploadFinished;

				if(_DtmEvents != null)
				{
					bool bKnown;
					// The lock is held only for the lookup, so the call to the frame runs without
					// holding it.
					lock(this) { bKnown = _UpDownloads.Contains(clsConcreteJob.InvokeId); }
					if (bKnown)
					{
						if (_DTMModule.Tracer.IsEnabled)
							_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
								"Sending OnUploadFinished [InvokeId:" + clsConcreteJob.InvokeId + "] [Result:" + clsConcreteJob.Result.ToString() + "]");

						try
						{
							// A successful upload marks the dataset active before the frame is
							// notified.
							if (clsConcreteJob.Result)
								_DTMModule.Parameter.SetDataSetState = DATASET_STATE.DATASET_STATE_ACTIVE;

							_DtmEvents.OnUploadFinished(clsConcreteJob.InvokeId, clsConcreteJob.Result);
							// The id is removed only after the notification succeeds. If it
							// throws, the id stays registered and IsUpDownloadActive keeps
							// returning true.
							lock(this) { _UpDownloads.Remove(clsConcreteJob.InvokeId); }
							// The dataset is unlocked after the id has been removed.
							_DTMModule.UnlockDataset();
						}
						catch(Exception e)
						{
							_DTMModule.Tracer.Exception(TRACE_MODULE.TRACE_MODULE_DTM_1, e);		
						}
					}
					else
					{
						// For an unknown id the frame is not notified and the dataset is not
						// unlocked.
						_DTMModule.Tracer.Error(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
							"OnUploadFinished called for invalid invokeId [InvokeId:" + clsConcreteJob.InvokeId + "]");
					}
				}

				bExecuted = true;
			}
			else if (Job is clsFDTJobOnDownloadFinished)
			{
				clsFDTJobOnDownloadFinished clsConcreteJob = Job as clsFDTJobOnDownloadFinished;

				if(_DtmEvents != null)
				{
					bool bKnown;
					lock(this) { bKnown = _UpDownloads.Contains(clsConcreteJob.InvokeId); }
					if (bKnown)
					{
						if (_DTMModule.Tracer.IsEnabled)
							_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
								"Sending OnDownloadFinished [InvokeId:" + clsConcreteJob.InvokeId + "] [Result:" + clsConcreteJob.Result.ToString() + "]");
						try
						{
							// Same sequence as the upload branch: mark active on success, notify,
							// remove the id, unlock.
							if (clsConcreteJob.Result)
								_DTMModule.Parameter.SetDataSetState = DATASET_STATE.DATASET_STATE_ACTIVE;

							_DtmEvents.OnDownloadFinished(clsConcreteJob.InvokeId, clsConcreteJob.Result);
							lock(this) { _UpDownloads.Remove(clsConcreteJob.InvokeId); }
							_DTMModule.UnlockDataset();
						}catch(Exception e)
						{
							_DTMModule.Tracer.Exception(TRACE_MODULE.TRACE_MODULE_DTM_1, e);		
						}
					}
					else
					{
						_DTMModule.Tracer.Error(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
							"OnDownloadFinished called for invalid invokeId [InvokeId:" + clsConcreteJob.InvokeId + "]");
					}
				}

				bExecuted = true;
			}
			else if(Job is clsFDTJobOnParameterChanged)
			{
				clsFDTJobOnParameterChanged clsConcreteJob = Job as clsFDTJobOnParameterChanged;
				// Notifies only while the module holds no dataset lock. There is no try/catch
				// here, so an exception from the frame propagates to the job manager.
				if(_DtmEvents != null && !_DTMModule.HasDatasetLock)
				{
					_DtmEvents.OnParameterChanged(_DTMModule.SystemTag, clsConcreteJob.Parameters);
				}

				// Unlocks through the container directly, and only when no dataset lock is held.
				if (clsConcreteJob.TryUnlock && !_DTMModule.HasDatasetLock)
				{
					//try to unlock rather then using unlockdataset methode
					if (this._FdtContainer.UnlockDataSet(_DTMModule.SystemTag))
					{
						if (_DTMModule.Tracer.IsEnabled)
							_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
								"Unlocking DataSet");
					}
					else
					{
						if (_DTMModule.Tracer.IsEnabled)
							_DTMModule.Tracer.Trace(TRACE_MODULE.TRACE_MODULE_DTM_1, TRACE_LEVEL.TRACE_LEVEL_1,
								"Unlocking DataSet FAILED");

						// OnErrorMessage checks the port again and traces its own exceptions.
						if (_DtmEvents != null)
							this.OnErrorMessage("ERROR! Cannot unlock database!");
					}
				}

				if (_DTMModule.ReleaseCalled)
				{
					// A pending release is continued only after the parameter change has been
					// handled, by queuing a prepare-to-release job on the module's own executer.
					_DTMModule.JobManager.QueueJob(new clsFDTJobPrepareToRelease(_DTMModule.FdtJobExecuter));
				}
				bExecuted = true;
			}
			else if(Job is clsFDTJobOnPreparedToReleaseCommunication)
			{
				// bExecuted stays false when the state has left online or the call throws.
				if (_DTMModule.CurrentState == FDT_STATE.FDT_STATE_ONLINE)
				{
					try
					{
						_DtmEvents.OnPreparedToReleaseCommunication(_DTMModule.SystemTag);
						bExecuted = true;
					}
					catch(Exception e)
					{
						_DTMModule.Tracer.Exception(TRACE_MODULE.TRACE_MODULE_DTM_1, e);		
					}
				}
			}
			return bExecuted;
		}
		
	}
}
