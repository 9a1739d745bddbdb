/*
 * Unlock-dataset job with type ID 0 and a fixed description; its work runs in the given delegate.
 */
namespace ZenbeFen.JobManager.PacJob
{
    public class PacJobUnlockDataset : clsAsyncJob
    {
        static readonly string _JobName = "PacJobUnlockDataset";

        public PacJobUnlockDataset(delAsyncJobExecute delExecutor) : base(0, _JobName, delExecutor)
		{}
    }
}
