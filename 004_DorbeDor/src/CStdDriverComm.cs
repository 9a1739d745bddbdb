/*
 * Runs the driver's jobs along two paths. ICommonJob requests go into a private list that one
 * worker thread serves: it removes the front job and hands it to the derived class's ManageJob.
 * Unless concurrent handling is enabled, the worker then waits until the job's status listener
 * reports a finished state. clsAsyncJob wrappers are queued on the DTM's job manager and come back
 * through StartJob, which dispatches on their type to the channel's response handlers or to the
 * online-condition check. The worker starts with the first queued job and is woken by an event
 * after that; OnRelease sets both events and ends it. AddLog stamps messages and writes them to
 * the business object's communication-log variable.
 */
using System;
using System.Collections;                       // .NET Collection namespace
using System.Threading;
using CWBaseDefinitions;
using ZenbeFen.JobManager;
using CyleNor;
using DorbeDor.Job;


namespace DorbeDor
{
    /// <summary>
    /// Summary description for Comm.
    /// </summary>
    public abstract class CStdDriverComm : CWBaseCommunicationComm
    {
        //Log種別
        public enum enumLogMessageType { Info, Warning, Error, Comment, Status }
        //ログメッセージの接頭語
        public const char _cchLogMessageTypeInfo = '+';
        public const char _cchLogMessageTypeWarning = '?';
        public const char _cchLogMessageTypeError = '!';
        public const char _cchLogMessageTypeComment = '#';
        public const char _cchLogMessageTypeStatus = '*';
        private const string _cstrJobThreadName = "JobManagingThread";
        private const string _cstrTimeSeparator = ":";

        /// <summary>
        /// Holds pending ICommonJob objects in run order, with index 0 next. Every access goes
        /// through its SyncRoot lock.
        /// </summary>
        private System.Collections.ArrayList _JobQueue = null;
        /// <summary>
        /// Holds the CommRef of the last successful connect, as set by the channel, or an empty
        /// string after a failed one.
        /// </summary>
        private string _strCurrentCommRef = "";
        private Thread _JobManagingThread = null;
        /// <summary>
        /// Wakes the idle worker when a job is added to an empty queue, or on every add in
        /// concurrent mode.
        /// </summary>
        private AutoResetEvent _EventData = null;
        /// <summary>
        /// OnJobStatusChange sets this when a job reaches a finished state, and the worker waits on
        /// it between jobs in serial mode.
        /// </summary>
        private AutoResetEvent _EventFinish = null;
        /// <summary>
        /// The worker checks this flag at the end of each loop pass and leaves once it is true.
        /// </summary>
        private bool _bRequestToFinishThread = false;
        /// <summary>
        /// It is false by default, so jobs run one at a time. Derived classes change it through
        /// SetConcurrentJobHandling.
        /// </summary>
        private bool _bConcurrentJobHandling = false;

        public CStdDriverComm()
            : base(false)
        {//ナビ通信を利用すればtrueでよい
            SetXMLConverter = new CWHARTXMLConverter();

            _JobQueue = new System.Collections.ArrayList();

            // The thread is created here, but OnNewJob starts it only when the first job is added.
            _JobManagingThread = new Thread(JobManagingThreadBody);
            _JobManagingThread.Name = _cstrJobThreadName;

            _EventData = new AutoResetEvent(false);
            _EventFinish = new AutoResetEvent(false);
        }


        public string CurrentCommRef
        {
            get { return _strCurrentCommRef; }
            set { _strCurrentCommRef = value; }
        }


        /// <summary>
        /// Release the comm object. To be overridden in derivations.
        /// </summary>
        protected override void OnRelease()
        {
            // The flag is set before both events. The worker then wakes whether it waits for data
            // or for a finished job, and it sees the flag at the loop end.
            _bRequestToFinishThread = true;
            _EventData.Set();
            _EventFinish.Set();

            if (_JobManagingThread != null)
            {
                // The worker gets a second to leave; only one still alive after that is aborted.
                if (_JobManagingThread.IsAlive && !_JobManagingThread.Join(1000))
                {
                    try
                    {
                        // The exception the abort raises is traced and not rethrown.
                        _JobManagingThread.Abort();
                    }
                    catch (Exception ex)
                    {
                        if (Tracer != null)
                            Tracer.Exception(TRACE_MODULE.COMMUNICATION, "Exception:", ex);
                    }
                }
                _JobManagingThread = null;
            }

            // The events and the queue are released only after the worker has ended or been
            // aborted, because the worker waits on these events.
            if (_EventData != null)
            {
                _EventData.Close();
                _EventData = null;
            }

            if (_EventFinish != null)
            {
                _EventFinish.Close();
                _EventFinish = null;
            }

            if (_JobQueue != null)
            {
                _JobQueue.Clear();
                _JobQueue = null;
            }
            base.OnRelease();
        }


        // This performs small jobs that can be done directly without materializing in separate comm jobs.
        public bool StartJob(clsAsyncJob job, bool state)
        {
            bool bRet = false;
            // Each wrapper type is dispatched to its handler and then marked finishedSucceeded,
            // whatever the handler did. A job of any other type gets no status change, yet true is
            // still returned.
            if (job is clsConnectJob)
            {
                clsConnectJob connJob = (clsConnectJob)job;
                // Connect and disconnect responses are skipped when the wrapped job has no
                // channel, but the wrapper is still marked successful.
                if (connJob.Job.Channel != null)
                {
                    ((CStdDriverChannel)connJob.Job.Channel).OnConnectResponse(connJob.Job);
                }
                job.ChangeStatus(clsAsyncJob.enumStatus.finishedSucceeded);
            }
            else if (job is clsTransactionJob)
            {
                clsTransactionJob TransacJob = (clsTransactionJob)job;
                ((CStdDriverChannel)TransacJob.Job.Channel).Handle_OnTransactionResponse(TransacJob.Job);
                job.ChangeStatus(clsAsyncJob.enumStatus.finishedSucceeded);
            }
            else if (job is clsDisconnectJob)
            {
                clsDisconnectJob disconnJob = (clsDisconnectJob)job;
                if (disconnJob.Job.Channel != null)
                {
                    ((CStdDriverChannel)disconnJob.Job.Channel).OnDisconnectResponse(disconnJob.Job);
                }
                job.ChangeStatus(clsAsyncJob.enumStatus.finishedSucceeded);
            }
            else if (job is clsAbortJob)
            {
                clsAbortJob abortJob = (clsAbortJob)job;

                ((CStdDriverChannel)abortJob.Channel).AbortHelper(abortJob.FieldbusFrame);

                job.ChangeStatus(clsAsyncJob.enumStatus.finishedSucceeded);
            }
            else if (job is clsCheckOnlineConditionJob)
            { // Check the connection status of driver and close driver if necessary
                (DTMModule as CStdDriverMain).PerformCheckOnlineCondition();
                job.ChangeStatus(clsAsyncJob.enumStatus.finishedSucceeded);
            }
            bRet = true;
            return bRet;
        }

        public bool AddJob(clsAsyncJob job)
        {
            return AddJob(job, false);
        }


        public bool AddJobAsFirst(clsAsyncJob job)
        {
            return AddJob(job, true);
        }


        private bool AddJob(clsAsyncJob job, bool bAsFirst)
        {
            bool bRet = false;

            // A first-place job is queued at veryHigh priority and is left at high once QueueJob
            // returns.
            if (bAsFirst)
                job.ChangePriority(clsAsyncJob.enumPriority.veryHigh);

            // Wrapper jobs bypass the private queue and go to the DTM's job manager, which runs
            // them through the delegate given at construction.
            bRet = ((clsInvokeManager)DTMModule.JobManager).QueueJob(job);

            if (bAsFirst)
                job.ChangePriority(clsAsyncJob.enumPriority.high);

            return bRet;
        }


        //デフォルト..ジョブは最後に追加
        public bool AddJob(ICommonJob Job)
        {
            return AddJob(Job, false);
        }

        //最初のジョブとして追加
        public bool AddJobAsFirst(ICommonJob Job)
        {
            return AddJob(Job, true);
        }

        //リクエストキューにジョブを追加
        public bool AddJob(ICommonJob Job, bool bAsFirst)
        {
            if (Tracer != null)
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.FREQUENTLY, "+AddJob");

            bool bRet = true;
            // A null job is ignored and true is returned. Each call adds another OnJobStatusChange
            // listener, so a job added twice reports each status change twice.
            if (Job != null)
            {
                if (Tracer != null)
                    Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.FREQUENTLY,
                        String.Format(" AddJob: JobId={0}, JobType={1}", Job.ID, Job.GetType().ToString()));
                //ジョブの状態変化時ハンドラをセット
                Job.AddJobStatusChangeDelegate(new DelegateJobStatusChanged(OnJobStatusChange));

                //ジョブ追加
                bool bIsQueueEmpty = EnqueueJob(Job, bAsFirst);

                //ジョブキューが0ならスレッドを確実にスタートさせる
                //ジョブキューが0でないが、現在のジョブ以外に並列処理可能であったらスレッドを動かす
                if (bIsQueueEmpty || _bConcurrentJobHandling)
                {
                    // In serial mode a non-empty queue needs no wake-up, and the result stays
                    // true. For example, while the worker runs job A with job B still queued,
                    // adding C only appends it; the worker reaches B and then C through its own
                    // peeks.
                    bRet = OnNewJob();
                }
            }

            if (Tracer != null)
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.FREQUENTLY,
                    String.Format("-AddJob: return={0}", bRet));

            return bRet;
        }


        //新しいジョブが追加されたら呼ばれる
        private bool OnNewJob()
        {
            bool bRet = false;
            if (Tracer != null)
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.FREQUENTLY, "+OnNewJob");

            //スレッドが立ちあがっていなかったらスレッドを起動
            //立ち上がっていたら新しいデータが来たよ、とイベントを投げる
            if (_JobManagingThread.ThreadState == ThreadState.Unstarted)
            {
                try
                {
                    // If Start throws, the exception is traced and false is returned.
                    _JobManagingThread.Start();
                    if (Tracer != null)
                        Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.FREQUENTLY, "Thread started");
                    bRet = true;
                }
                catch (Exception ex)
                {
                    if (Tracer != null)
                        Tracer.Exception(TRACE_MODULE.COMMUNICATION, "exception:", ex);
                }
            }
            else
            {
                if (Tracer != null)
                    Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.FREQUENTLY, " OnNewJob: Event will be set");
                // An event set while the worker is busy stays signaled. At worst the worker later
                // wakes once, finds no job and waits again.
                _EventData.Set();
                bRet = true;
            }

            if (Tracer != null)
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.FREQUENTLY,
                    String.Format("-OnNewJob: return={0}", bRet));
            return bRet;
        }


        public virtual void AbortTransactionJob(CStdDriverChannel Channel)
        {
            FDTStateChangeRequest(CWBaseDefinitions.FDT_STATE.GOINGOFFLINE);
            FDTStateChangeRequest(CWBaseDefinitions.FDT_STATE.ONLINE);
            
            if (Channel != null)
            {
                Channel.AbortAllCommLinks();
            }
        }

        /// <summary>
        /// Derived drivers implement this to run one job. In serial mode the job must eventually
        /// reach a finished state, or the worker waits on _EventFinish indefinitely.
        /// </summary>
        public abstract void ManageJob(ICommonJob Job);

        //Thread
        public void JobManagingThreadBody()
        {
            do
            {
                // The job is peeked and then removed by reference. A job that AddJobAsFirst
                // inserts at the front in the meantime is therefore not removed in its place.
                ICommonJob Job = PeekJob();
                if (Job != null)
                {
                    DequeueJob(Job);
                    ManageJob(Job);
                    
                    // IPC Channelの時は、常にジョブを直列実行する。つまり、Job実行結果が帰ってくるまで、次のJobを処理しない
                    if (!_bConcurrentJobHandling)
                    {
                        // If the job already finished inside ManageJob, WaitOne returns at once,
                        // because an AutoResetEvent stays signaled until one wait consumes it.
                        _EventFinish.WaitOne();                //ジョブが完了したら実行
                    }
                }
                else
                {
                    if (Tracer != null)
                        Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.FREQUENTLY, "JobManagingThreadBody: waiting for signal");
                    //新しいジョブが入ったら実行
                    _EventData.WaitOne();              //データのシグナルを待つ
                    if (Tracer != null)
                        Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.FREQUENTLY, "JobManagingThreadBody: waked up");
                }
            } while (!_bRequestToFinishThread);
        }

        //ジョブの状態をチェックする。ジョブが終了状態であったらジョブマネージャスレッドに復帰させる。
        public virtual void OnJobStatusChange(ICommonJob Job)
        {
            if (Tracer != null)
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.FREQUENTLY,
                    String.Format("+OnJobStatusChange: JobId={0}, jobState={1}",
                        Job != null ? Job.ID : "null", Job != null ? Job.JobState.ToString() : "null"));

            // Only FinishedSuccess and FinishedError count. A change to Running or to an abort
            // state does not release the worker.
            if (Job != null && Job.IsFinished())
            {
                if (Tracer != null)
                    Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.FREQUENTLY, " OnJobStatusChange: Event will be set");
                _EventFinish.Set();          //ジョブ完了の通知を立てる
            }

            if (Tracer != null)
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.FREQUENTLY, "-OnJobStatusChange");
        }

        /// <summary>
        /// ジョブの実行順序を制御する
        /// </summary>
        /// <param name="bConcurrent">ジョブの並列処理が可能ならtrue。直列処理ならfalse。</param>
        protected void SetConcurrentJobHandling(bool bConcurrent)
        {
             _bConcurrentJobHandling = bConcurrent;           
        }

        private bool EnqueueJob(ICommonJob Job, bool bAsFirst)
        {
            bool bQueueWasEmpty = false;

            lock (_JobQueue.SyncRoot)
            {
                // Emptiness is measured before inserting, so AddJob knows whether the worker might
                // be waiting for data.
                bQueueWasEmpty = (_JobQueue.Count == 0);
                if (bAsFirst)
                {
                    _JobQueue.Insert(0, Job);
                }
                else
                {
                    _JobQueue.Add(Job);
                }
            }
            return bQueueWasEmpty;
        }

        private ICommonJob PeekJob()
        {
            ICommonJob Job = null;
            lock (_JobQueue.SyncRoot)
            {
                if (_JobQueue.Count > 0)
                {
                    Job = (ICommonJob)_JobQueue[0];
                }
            }
            return Job;
        }

        private bool DequeueJob(ICommonJob Job)
        {
            bool bQueueIsEmpty = false;

            if (Job != null)
            {
                lock (_JobQueue.SyncRoot)
                {
                    _JobQueue.Remove(Job);
                    bQueueIsEmpty = (_JobQueue.Count == 0);
                }
            }
            return bQueueIsEmpty;
        }

        //ログの書き込み
        public void AddLog(string strMsg, enumLogMessageType enType)
        {
            string strCurrentTime = GetCurrentTime();

            // An entry is made of the type's prefix character, the timestamp, a colon and the
            // message. A Comment replaces the timestamp with the same number of spaces, so its
            // text lines up with timed entries. An unlisted type leaves the message unchanged.
            switch (enType)
            {
                case enumLogMessageType.Info:
                    strMsg = _cchLogMessageTypeInfo + strCurrentTime + _cstrTimeSeparator + strMsg;
                    break;

                case enumLogMessageType.Warning:
                    strMsg = _cchLogMessageTypeWarning + strCurrentTime + _cstrTimeSeparator + strMsg;
                    break;

                case enumLogMessageType.Error:
                    strMsg = _cchLogMessageTypeError + strCurrentTime + _cstrTimeSeparator + strMsg;
                    break;

                case enumLogMessageType.Comment:
                    strMsg = _cchLogMessageTypeComment + new string(' ', strCurrentTime.Length) + _cstrTimeSeparator + strMsg;
                    break;

                case enumLogMessageType.Status:
                    strMsg = _cchLogMessageTypeStatus + strCurrentTime + _cstrTimeSeparator + strMsg;
                    break;
            }

            // Without a DTM module or a business object, the formatted message is dropped.
            if (base.DTMModule != null && base.DTMModule.BOModule != null )
            {
                // The id is looked up on each call by the name that CStdDriverBO registers for its
                // log variable.
                int iVarId = DTMModule.BOModule.GetIdByName(DATASET.OFFLINE, CStdDriverBO._cstrVarCommunicationLog);

                DTMModule.BOModule.WriteValue(DATASET.OFFLINE, iVarId, strMsg);
            }
        }

        private string GetCurrentTime()
        {
            DateTime nowTime = System.DateTime.Now;
            // The date part uses the current culture's short date pattern, so the timestamp's
            // length varies by culture; the time part ends in milliseconds.
            return nowTime.ToString("d") + " " + nowTime.ToString("HH:mm:ss:fff");
        }
    }
}
