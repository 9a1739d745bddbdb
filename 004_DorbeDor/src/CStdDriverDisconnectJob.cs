/*
 * Carries one disconnect request through the comm module's job queue. The base class holds the
 * callback and invoke id of the request, and this class adds the channel, an error code and a job
 * state. Setting JobState calls each registered listener at once on the setting thread, and this
 * is how CStdDriverComm learns that the job finished. The channel sets CommRef before queueing and
 * removes that link when the final state is FinishedSuccess.
 */
using CyleNor;
using Jigfdt.Fdt100;


namespace DorbeDor
{
    public class CStdDriverDisconnectJob : BaseConnectInfo, ICommonJob
    {
        private int _iErrorCode = 0;
        private enumJobState _enJobState = enumJobState.Idle;
        private CWChannel _Channel = null;

        private DelegateJobStatusChanged _JobStatusInformation = null;

        public CStdDriverDisconnectJob(CWChannel Channel, IFdtCommunicationEvents callBack,
            string strInvokeId,
            string strDisconnectRequestDoc)
            : base(callBack, strInvokeId, strDisconnectRequestDoc)
        {
            _Channel = Channel;
        }

        public void ReleaseComponents()
        {
            // Drops every status listener; the job keeps its state and channel.
            _JobStatusInformation = null;
        }

        /// <summary>
        /// ジョブが実行中...(IAsyncResultの動作で、この方法)
        /// </summary>
        /// <returns>実行中ならtrue</returns>
        public bool IsRunning()
        {
            return _enJobState == enumJobState.Running;
        }

        /// <summary>
        /// ジョブが正常終了・・・以上の終了状態である
        /// </summary>
        /// <returns>終端状態ならtrue</returns>
        public bool IsFinished()
        {
            return _enJobState == enumJobState.FinishedError || _enJobState == enumJobState.FinishedSuccess;
        }

        public bool IsFinishedSuccesfully()
        {
            return _enJobState == enumJobState.FinishedSuccess;
        }

        //ジョブが失敗終了
        public bool Failed()
        {
            return _enJobState == enumJobState.FinishedError;
        }

        public bool Aborted()
        {
            // Aborted is separate from IsFinished, and neither abort state counts as finished.
            return (_enJobState == enumJobState.AbortByCallee) || (_enJobState == enumJobState.AbortByCaller);
        }

        public enumJobState JobState
        {
            get { return _enJobState; }
            set 
            { 
                _enJobState = value;
                if (_JobStatusInformation != null)
                {
                    _JobStatusInformation((ICommonJob)this);
                }
            }
        }

        public int ErrorCode
        {
            get { return _iErrorCode; }
            set { _iErrorCode = value; }
        }

        public string ID
        {
            get { return OriginInvokeId; }
        }

        public CWChannel Channel
        {
            get { return _Channel; }
        }

        public void AddJobStatusChangeDelegate(DelegateJobStatusChanged StatusChanged)
        {
            _JobStatusInformation += StatusChanged;
        }

        public void RemoveJobStatusChangeDelegate(DelegateJobStatusChanged StatusChanged)
        {
            _JobStatusInformation -= StatusChanged;
        }
    }
}
