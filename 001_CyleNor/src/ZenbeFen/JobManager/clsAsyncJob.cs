using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ZenbeFen.JobManager
{
	/// <summary>
	/// Executor of a queued job, called by the job manager.
	/// </summary>
	/// <param name="Job">The job to execute</param>
	/// <param name="bSynchronous">True if the job runs on the caller's thread, false on the job manager's thread</param>
	/// <returns>True if the job succeeded</returns>
	public delegate bool delAsyncJobExecute(clsAsyncJob Job, bool bSynchronous);

	/// <summary>
	/// A unit of work for the job manager: a type id, a description for traces, a priority, a status
	/// and the executor that does the work.
	/// </summary>
	public class clsAsyncJob
	{
		#region Enums
		/// <summary>
		/// Priority of a job, highest first. The priority a job has when it is queued decides its place.
		/// </summary>
		public enum enumPriority
		{
			veryHigh,
			high,
			normal,
			low,
			veryLow
		}

		/// <summary>
		/// Life of a job, from its creation to its end.
		/// </summary>
		public enum enumStatus
		{
			created,
			queued,
			running,
			finishedSucceeded,
			finishedFailed
		}
		#endregion

		#region Private data
		private int _iJobTypeID;
		private string _strJobTypeDescription;
		private enumPriority _ePriority;
		private enumStatus _eStatus = enumStatus.created;
		private delAsyncJobExecute _delExecutor;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a job of normal priority.
		/// </summary>
		public clsAsyncJob(int iJobTypeID, string strJobTypeDescription, delAsyncJobExecute delExecutor)
			: this(enumPriority.normal, iJobTypeID, strJobTypeDescription, delExecutor)
		{
		}

		/// <summary>
		/// Creates a job of the given priority.
		/// </summary>
		public clsAsyncJob(enumPriority ePriority, int iJobTypeID, string strJobTypeDescription, delAsyncJobExecute delExecutor)
		{
			_ePriority = ePriority;
			_iJobTypeID = iJobTypeID;
			_strJobTypeDescription = strJobTypeDescription;
			_delExecutor = delExecutor;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Current priority; the job manager reads it when the job is queued.
		/// </summary>
		internal enumPriority Priority
		{
			get { return _ePriority; }
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Sets the priority. A job already waiting keeps its place in the queue.
		/// </summary>
		public void ChangePriority(enumPriority ePriority)
		{
			_ePriority = ePriority;
		}

		/// <summary>
		/// Sets the status; reaching a finished status writes the "job finished" debug trace.
		/// </summary>
		public void ChangeStatus(enumStatus eStatus)
		{
			if (_eStatus != eStatus)
			{
				_eStatus = eStatus;
				if (eStatus == enumStatus.finishedSucceeded || eStatus == enumStatus.finishedFailed)
				{
					Debug.WriteLine("Job finished: " + _iJobTypeID + " " + _strJobTypeDescription + " " + eStatus + GetAdditionalFinishedDebugTrace());
				}
			}
		}
		#endregion

		#region Protected and internal methods
		/// <summary>
		/// Text appended to the "job finished" debug trace.
		/// </summary>
		protected virtual string GetAdditionalFinishedDebugTrace()
		{
			return string.Empty;
		}

		/// <summary>
		/// Runs the executor, on the thread of the control it belongs to if it belongs to one; its result
		/// sets the finished status. An exception of the executor is traced and counts as failure.
		/// </summary>
		internal void Execute(bool bSynchronous)
		{
			bool bResult = false;
			ChangeStatus(enumStatus.running);
			try
			{
				Control owner = _delExecutor.Target as Control;
				bResult = (owner != null && owner.InvokeRequired) ? (bool)owner.Invoke(_delExecutor, this, bSynchronous) : _delExecutor(this, bSynchronous);
			}
			catch (Exception ex)
			{
				Debug.WriteLine("Job " + _strJobTypeDescription + " failed: " + ex);
			}
			ChangeStatus(bResult ? enumStatus.finishedSucceeded : enumStatus.finishedFailed);
		}
		#endregion
	}
}
