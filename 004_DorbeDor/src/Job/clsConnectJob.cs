using ZenbeFen.JobManager;

namespace DorbeDor.Job
{
    /// <summary>
    /// ConnectJob
    /// Event destination: Invoke Manager
    /// 
    /// Event Source: Communication Handler
    /// </summary>
    public class clsConnectJob : clsAsyncJob
    {
        CStdDriverConnectJob _Job;

        public CStdDriverConnectJob Job
        {
            get { return _Job; }
        }

        /// <summary>
        /// Wraps a finished connect job so its response is delivered from the job manager rather
        /// than from the comm worker thread.
        /// </summary>
        public clsConnectJob(CStdDriverConnectJob job, delAsyncJobExecute del)
            : base(0, "clsConnectJob", del)
        {
            _Job = job;
        }
    }
}
