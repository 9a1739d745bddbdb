/*
 * Defines two asynchronous jobs that carry a live list string to the job manager's delegate. The
 * new-list job is queued at high priority and the update job at normal priority; otherwise the two
 * are alike.
 */
namespace ZenbeFen.SDKLiveListModule
{
    using System.Runtime.InteropServices;
    using ZenbeFen.LiveList;
    using System.Xml.Serialization;

    [ComVisible(false)]
    internal class clsNewLiveListJob : ZenbeFen.JobManager.clsAsyncJob
    {
        #region Private data
        private string _sLiveList;
        #endregion

        #region Constructor
        /// <summary>
        /// The string is kept as given and not parsed here; the delegate reads it through LiveList.
        /// </summary>
        internal clsNewLiveListJob(string liveList, ZenbeFen.JobManager.delAsyncJobExecute del) : base(ZenbeFen.JobManager.clsAsyncJob.enumPriority.high, 0, "NewLiveListJob", del)
        {
            _sLiveList = liveList;
        }
        #endregion

        #region Properties
        internal string LiveList
        {
            get
            {
                return _sLiveList;
            }
        }
        #endregion
    }

    [ComVisible(false)]
    internal class clsUpdateLiveListJob : ZenbeFen.JobManager.clsAsyncJob
    {
        #region Private data
        private string _sLiveList;
        #endregion

        #region Constructor
        /// <summary>
        /// Differs from clsNewLiveListJob only in priority and job name.
        /// </summary>
        internal clsUpdateLiveListJob(string liveList, ZenbeFen.JobManager.delAsyncJobExecute del) : 
            base(ZenbeFen.JobManager.clsAsyncJob.enumPriority.normal, 0,
            "UpdateLiveListJob", del)
        {
            _sLiveList = liveList;
        }
        #endregion

        #region Properties
        internal string LiveList
        {
            get
            {
                return _sLiveList;
            }
        }
        #endregion
    }
}
