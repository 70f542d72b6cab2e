using System;
using System.Collections;
using System.Threading;

namespace ZenbeFen.JobManager
{
	/// <summary>Executes a job; <paramref name="bSynchronous"/> is true when it runs inline on the job thread.</summary>
	public delegate bool delAsyncJobExecute(clsAsyncJob Job, bool bSynchronous);

	public enum enumPriority { Normal, Last }

	/// <summary>Job status. A job that reports Activated from its executor completes only when it reports Completed.</summary>
	public enum enumStatus { Created, Queued, Running, Activated, Completed }

	/// <summary>A job for the job manager's worker thread.</summary>
	public class clsAsyncJob
	{
		private readonly int _iJobTypeID;
		private readonly string _strJobTypeDescription;
		private readonly delAsyncJobExecute _Executor;
		private readonly enumPriority _ePriority;
		private readonly bool _bFlag;
		private enumStatus _eStatus = enumStatus.Created;
		/// <summary>
		/// Set once on Completed and never reset, so waiting on a job that already completed
		/// returns at once.
		/// </summary>
		private readonly ManualResetEvent _Completed = new ManualResetEvent(false);

		public clsAsyncJob(int iJobTypeID, string strJobTypeDescription, delAsyncJobExecute delExecutor)
			: this(enumPriority.Normal, iJobTypeID, strJobTypeDescription, delExecutor) { }

		/// <summary>The flag's meaning is not visible in the callers; it is kept.</summary>
		public clsAsyncJob(int iJobTypeID, string strJobTypeDescription, delAsyncJobExecute delExecutor, bool bFlag)
			: this(enumPriority.Normal, iJobTypeID, strJobTypeDescription, delExecutor)
		{
			_bFlag = bFlag;
		}

		public clsAsyncJob(enumPriority ePriority, int iJobTypeID, string strJobTypeDescription, delAsyncJobExecute delExecutor)
		{
			_ePriority = ePriority;
			_iJobTypeID = iJobTypeID;
			_strJobTypeDescription = strJobTypeDescription;
			_Executor = delExecutor;
		}

		public int JobTypeID { get { return _iJobTypeID; } }
		public string JobTypeDescription { get { return _strJobTypeDescription; } }
		public enumPriority Priority { get { return _ePriority; } }
		public enumStatus Status { get { return _eStatus; } }

		public void ChangeStatus(enumStatus eStatus)
		{
			_eStatus = eStatus;
			if (eStatus == enumStatus.Completed)
				_Completed.Set();
		}

		protected virtual string GetAdditionalFinishedDebugTrace()
		{
			return "";
		}

		/// <summary>Runs the executor; an exception counts as failure. Completes the job unless the executor activated it.</summary>
		internal bool Execute(bool bSynchronous, bool[] result)
		{
			bool bResult = false;
			ChangeStatus(enumStatus.Running);
			try
			{
				// A null executor counts as failure, and the job still reaches the completion step
				// below.
				bResult = _Executor != null && _Executor(this, bSynchronous);
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLine("Job " + _strJobTypeDescription + " failed: " + e);
			}
			// The result is written before Completed signals the event, so a waiting RunJob reads
			// the final value.
			if (result != null)
				result[0] = bResult;
			// An executor that set Activated leaves the job open, and a RunJob caller keeps
			// waiting until ChangeStatus(Completed) is called.
			if (_eStatus != enumStatus.Activated)
				ChangeStatus(enumStatus.Completed);
			return bResult;
		}

		internal void WaitForCompletion()
		{
			_Completed.WaitOne();
		}
	}

	/// <summary>Runs queued jobs one at a time, first in, first out, on one background thread.</summary>
	public class clsInvokeManager
	{
		public enum enumSyncWaitMethod { WAITANDSTAYALIVE, DoWaitForJobExecution }

		private readonly Queue _Jobs = new Queue();
		private readonly Thread _Worker;

		public clsInvokeManager(string strName)
		{
			// Background thread, because the loop never ends and must not keep the process alive.
			_Worker = new Thread(Work);
			_Worker.IsBackground = true;
			_Worker.Name = "JobManager " + strName;
			_Worker.Start();
		}

		public bool QueueJob(clsAsyncJob job)
		{
			job.ChangeStatus(enumStatus.Queued);
			lock (_Jobs)
			{
				// The null result slot marks a queued job whose result no one waits for; Execute
				// then writes nothing back.
				_Jobs.Enqueue(new object[] { job, null });
				Monitor.Pulse(_Jobs);
			}
			return true;
		}

		/// <summary>
		/// Runs a job and waits until it has completed. On the job thread itself (a job running a job) the executor runs inline.
		/// Returns the executor's result.
		/// </summary>
		public bool RunJob(clsAsyncJob job, enumSyncWaitMethod eWaitMethod)
		{
			// On the worker thread the job runs inline, because queuing and waiting here would
			// deadlock: only this thread dequeues.
			if (Thread.CurrentThread == _Worker)
				return job.Execute(true, null);
			bool[] result = new bool[1];
			job.ChangeStatus(enumStatus.Queued);
			lock (_Jobs)
			{
				_Jobs.Enqueue(new object[] { job, result });
				Monitor.Pulse(_Jobs);
			}
			job.WaitForCompletion();
			return result[0];
		}

		private void Work()
		{
			while (true)
			{
				object[] entry;
				lock (_Jobs)
				{
					// The count is checked again after every wake-up before dequeuing.
					while (_Jobs.Count == 0)
						Monitor.Wait(_Jobs);
					// The job runs after the lock is released, so other threads can queue jobs
					// while it executes.
					entry = (object[])_Jobs.Dequeue();
				}
				((clsAsyncJob)entry[0]).Execute(false, (bool[])entry[1]);
			}
		}
	}

	/// <summary>The DTM's job manager. The meaning of the first two arguments is not visible in the callers; they are kept.</summary>
	public class clsJobManager : clsInvokeManager
	{
		private readonly bool _bFlag;
		private readonly int _iValue;
		private readonly Type _OwnerType;

		public clsJobManager(bool bFlag, int iValue, Type ownerType, string strName)
			: base(strName)
		{
			_bFlag = bFlag;
			_iValue = iValue;
			_OwnerType = ownerType;
		}
	}
}

namespace ZenbeFen.JobManager.DTMJob
{
}
