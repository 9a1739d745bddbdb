using ZenbeFen.JobManager;

namespace DorbeDor.Job
{
    /// <summary>
    /// DisconnectJob
    /// Event destination: Invoke Manager
    /// 
    /// Event Source: Communication Handler
    /// </summary>
    public class clsDisconnectJob : clsAsyncJob
    {
        CStdDriverDisconnectJob _Job;

        public CStdDriverDisconnectJob Job
        {
            get { return _Job; }
        }

        /// <summary>
        /// Wraps a finished disconnect job; StartJob passes it to the channel's
        /// OnDisconnectResponse, which drops the comm link on success.
        /// </summary>
        public clsDisconnectJob(CStdDriverDisconnectJob job, delAsyncJobExecute del)
            : base(0, "clsDisconnectJob", del)
        {
            _Job = job;
        }
    }
}
