using System;

namespace ZenbeFen.JobManager
{
	/// <summary>
	/// The job manager of a DTM or module: an invoke manager whose worker thread is named after its owner.
	/// </summary>
	public class clsJobManager : clsInvokeManager
	{
		#region Constructor
		/// <summary>
		/// Creates the job manager.
		/// </summary>
		/// <param name="bSynchronous">True runs each job at once on the queuing thread</param>
		/// <param name="iMaxQueuedJobs">Most jobs waiting at a time; -1 for no limit</param>
		/// <param name="OwnerType">Type of the owner</param>
		/// <param name="strName">Name of the owner, e.g. its assembly</param>
		public clsJobManager(bool bSynchronous, int iMaxQueuedJobs, Type OwnerType, string strName)
			: base(bSynchronous, iMaxQueuedJobs, OwnerType.Name + "." + strName)
		{
		}
		#endregion
	}
}
