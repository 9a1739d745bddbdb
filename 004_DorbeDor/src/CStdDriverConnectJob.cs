/*
 * Holds one connect request as both link info and a queued job. The base class keeps the caller's
 * callback, invoke id and request document, and this class adds the channel, the protocol id, an
 * optional protocol generator, an error code and a job state. Setting JobState calls every
 * registered listener synchronously on the setting thread. CStdDriverComm.AddJob registers
 * OnJobStatusChange this way, so a finished state releases the serial worker. After a successful
 * connect, the channel stores this object as the link's info under its CommRef.
 */
using CyleNor;
using Jigfdt.Fdt100;


namespace DorbeDor
{
    public class CStdDriverConnectJob : BaseConnectInfo, ICommonJob
    {
        private int _iErrorCode = 0;
        private enumJobState _enJobState = enumJobState.Idle;
        private IProtocolGenerator _ProtocolGenerator = null;
        private CWChannel _Channel = null;
        private string _strProtocolId = null;

        private DelegateJobStatusChanged _JobStatusInformation = null;

        public CStdDriverConnectJob(CWChannel Channel, IFdtCommunicationEvents callBack,
            string strInvokeId,
            string strProtocolId,
            string strConnectRequestDoc)
            : base(callBack, strInvokeId, strConnectRequestDoc)
        {
            _Channel = Channel;
            _strProtocolId = strProtocolId;
        }

        /// <summary>
        /// Releases the protocol generator and drops every state listener, so later state changes
        /// notify no one.
        /// </summary>
        public void ReleaseComponents()
        {
            if (_ProtocolGenerator != null)
            {
                _ProtocolGenerator.ReleaseComponents();
                _ProtocolGenerator = null;
            }
            _JobStatusInformation = null;
        }

        public IProtocolGenerator ProtocolGenerator
        {
            get { return _ProtocolGenerator; }
            set { _ProtocolGenerator = value; }
        }

        public string ProtocolId
        {
            get { return _strProtocolId; }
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
            // The two abort states do not count as finished here; Aborted reports them instead.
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
            return (_enJobState == enumJobState.AbortByCallee) || (_enJobState == enumJobState.AbortByCaller);
        }

        public enumJobState JobState
        {
            get { return _enJobState; }
            set 
            { 
                _enJobState = value;
                // Listeners are called on every set, even when the value is unchanged.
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
            // The job id is the invoke id of the originating connect request, and the response
            // callback uses it.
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
