using ZenbeFen.JobManager;

namespace DorbeDor.Job
{
    /// <summary>
    /// TransactionJob
    /// Event destination: Invoke Manager
    /// 
    /// Event Source: Communication Handler
    /// </summary>
    public class clsTransactionJob : clsAsyncJob
    {
        CStdDriverTransactionJob _Job;

        public CStdDriverTransactionJob Job
        {
            get { return _Job; }
        }

        /// <summary>
        /// Built by the channel's OnTransactionResponse; StartJob converts the wrapped job to XML
        /// and sends it to the connect callback.
        /// </summary>
        public clsTransactionJob(CStdDriverTransactionJob job, delAsyncJobExecute del)
            : base(0, "clsTransactionJob", del)
        {
            _Job = job;
        }
    }
}
