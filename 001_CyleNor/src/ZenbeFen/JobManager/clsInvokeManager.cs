using System;
using System.Collections;
using System.Threading;

namespace ZenbeFen.JobManager
{
	/// <summary>
	/// Job queue with its own worker thread. Jobs run one at a time, by priority and in queue order
	/// within a priority, so callers never execute them on their own thread.
	/// </summary>
	public class clsInvokeManager
	{
		#region Private data
		private bool _bSynchronous;
		private int _iMaxQueuedJobs;
		private int _iQueuedJobs = 0;
		private string _strName;
		private Queue[] _aJobQueues;		// one FIFO queue per priority, highest first
		private object _Lock = new object();
		private Thread _WorkerThread = null;
		#endregion

		#region Constructor
		/// <summary>
		/// Creates the manager; the worker thread starts with the first queued job.
		/// </summary>
		/// <param name="bSynchronous">True runs each job at once on the queuing thread</param>
		/// <param name="iMaxQueuedJobs">Most jobs waiting at a time; -1 for no limit</param>
		/// <param name="strName">Name of the worker thread</param>
		protected clsInvokeManager(bool bSynchronous, int iMaxQueuedJobs, string strName)
		{
			_bSynchronous = bSynchronous;
			_iMaxQueuedJobs = iMaxQueuedJobs;
			_strName = strName;
			_aJobQueues = new Queue[Enum.GetValues(typeof(clsAsyncJob.enumPriority)).Length];
			for (int i = 0; i < _aJobQueues.Length; i++)
			{
				_aJobQueues[i] = new Queue();
			}
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Queues a job behind the waiting jobs of its current priority.
		/// </summary>
		/// <returns>True if the job was accepted, false if the queue is full</returns>
		public bool QueueJob(clsAsyncJob Job)
		{
			if (_bSynchronous)
			{
				Job.Execute(true);
				return true;
			}

			lock (_Lock)
			{
				if (_iMaxQueuedJobs >= 0 && _iQueuedJobs >= _iMaxQueuedJobs)
				{
					return false;
				}

				Job.ChangeStatus(clsAsyncJob.enumStatus.queued);
				_aJobQueues[(int)Job.Priority].Enqueue(Job);
				_iQueuedJobs++;

				// Background thread: the manager is never stopped, so it must not keep the process alive.
				if (_WorkerThread == null)
				{
					_WorkerThread = new Thread(new ThreadStart(WorkerThreadBody));
					_WorkerThread.Name = _strName;
					_WorkerThread.IsBackground = true;
					_WorkerThread.Start();
				}
				Monitor.Pulse(_Lock);
			}
			return true;
		}
		#endregion

		#region Worker thread
		/// <summary>
		/// Takes the first job of the highest priority and runs it, waiting while the queue is empty.
		/// </summary>
		private void WorkerThreadBody()
		{
			while (true)
			{
				clsAsyncJob Job = null;
				lock (_Lock)
				{
					while (_iQueuedJobs == 0)
					{
						Monitor.Wait(_Lock);
					}
					foreach (Queue JobQueue in _aJobQueues)
					{
						if (JobQueue.Count > 0)
						{
							Job = (clsAsyncJob)JobQueue.Dequeue();
							break;
						}
					}
					_iQueuedJobs--;
				}
				Job.Execute(false);
			}
		}
		#endregion
	}
}
