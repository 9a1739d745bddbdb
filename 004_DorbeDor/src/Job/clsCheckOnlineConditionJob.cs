using ZenbeFen.JobManager;



namespace DorbeDor.Job
{
    /// <summary>
    /// 処理：ドライバー切断の確認ジョブ
    /// <para>Event destination: Invoke Manager</para>
    /// <para>Event Source: Communication Handler</para>
    /// </summary>
    public class clsCheckOnlineConditionJob : clsAsyncJob
    {
        // ドライバー切断の確認 / Check Online Condition
        public clsCheckOnlineConditionJob(delAsyncJobExecute del)
            : base(0, "clsCheckOnlineConditionJob", del)
        {
        }
    }
}
