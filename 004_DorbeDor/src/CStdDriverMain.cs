/*
 * Provides the base pieces of a standard communication driver: a main class that reacts to dialog
 * closing by checking whether the connection is still needed, two job types (scan and
 * transaction), an XML converter, and the interfaces these share. When the ActiveX layer reports a
 * closed dialog, CheckOnlineCondition queues a check job at the front of the comm module's queue,
 * and PerformCheckOnlineCondition makes the actual decision and may ask the comm module to
 * disconnect. Both job classes keep an enumJobState, plus a sub-state, a protocol generator, a
 * protocol filter and response bytes. Writing JobState calls every registered
 * DelegateJobStatusChanged listener. The abstract XML converter turns the base converter's untyped
 * calls into typed calls on abstract builders that subclasses implement. OnConfigured must run
 * before dialog events arrive, and ReleaseComponents removes the handler it registered.
 */
using System;
using Jigfdt.Fdt100;
using CyleNor;
using ZenbeFen.JobManager;

namespace DorbeDor
{
    #region Public Classes

    #region CStdDriverMain Class

    /// <summary>
    /// Base class for the driver's main DTM object; subclasses configure it and inherit the
    /// automatic connect and disconnect handling tied to ActiveX dialog events.
    /// </summary>
    public abstract class CStdDriverMain : CWCommDTM
    {
        #region Private Variables

        /// <summary>
        /// Starts true, so closing a dialog triggers an online-condition check unless a subclass
        /// turns this off through AutoConnectDisconnect.
        /// </summary>
        private Boolean m_bAutoConnectDisconnect = true;

        #endregion Private Variables

        #region Public Methods

        public CStdDriverMain()
            : base()
        {
        }

        /// <summary>
        /// This method is called after the DTM has been configured from the daughter class
        /// </summary>
        protected override void OnConfigured()
        {
            // Registers the handler before base configuration runs; ReleaseComponents removes the
            // same method, so the two calls must stay paired.
            ActiveX.AddDelegate(OnActiveXChanged);
            base.OnConfigured();
        }

        protected override Boolean ReleaseComponents()
        {
            ActiveX.RemoveDelegate(OnActiveXChanged);
            return base.ReleaseComponents();
        }

        /// <summary>
        /// Only a closing dialog (bOpened false) matters, and the function id, instance id and
        /// instance count are ignored; for example (false, 3, "x", 0) starts a check, while any
        /// call with bOpened true does nothing.
        /// </summary>
        private void OnActiveXChanged(Boolean bOpened, Int32 functionId, String instanceId, Int32 nInstances)
        {
            if (bOpened == false)
                CheckOnlineCondition();
        }

        /// <summary>
        /// When a subclass sets this to false, CheckOnlineCondition returns without queuing
        /// anything.
        /// </summary>
        protected Boolean AutoConnectDisconnect
        {
            get { return m_bAutoConnectDisconnect; }
            set { m_bAutoConnectDisconnect = value; }
        }

        /// <summary>
        /// Does not evaluate the condition itself. It casts CommModule to CStdDriverComm and queues
        /// a check job ahead of other jobs, passing that module's StartJob to the job. If
        /// CommModule is not a CStdDriverComm, the cast throws InvalidCastException. If CommModule
        /// is null, the call on it throws NullReferenceException.
        /// </summary>
        public void CheckOnlineCondition()
        {
            if (m_bAutoConnectDisconnect == true)
            {
                // Sometimes the FDT communication interface isn't released very quickly
                // so we introduce a job that wait a period of time to re-evaluate the online condition
                ((CStdDriverComm)CommModule).AddJobAsFirst(new Job.clsCheckOnlineConditionJob(((CStdDriverComm)CommModule).StartJob));
            }
        }

        /// <summary>
        /// Decides whether the connection is still needed. The condition counts as met while the
        /// online dialog is open, or while at least one channel has a comm link and is not
        /// scanning. If it is not met, a disconnect is requested.
        /// </summary>
        internal void PerformCheckOnlineCondition()
        {
            // True here means the online dialog is closed; the channel loop below may still
            // overturn this.
            Boolean bOnlineConditionNotMet = !(ActiveX.IsOnlineDialogOpened);

            if (bOnlineConditionNotMet)
            {
                // Check field channels independently
                foreach (CWChannel channel in this.ChannelCollection)
                {
                    // A null entry, a channel with no comm links, or a scanning channel does not
                    // keep the connection. For example, if channel A has 2 links and is scanning
                    // and channel B has 1 link and is not scanning, B makes the condition met and
                    // the loop stops.
                    if ((channel != null) && channel.NumCommLinks() > 0 && channel.IsScanning() == false)
                    {
                        bOnlineConditionNotMet = false;
                        break;
                    }
                }
            }


            // Reached with true only when the dialog is closed and no channel qualified in the
            // loop.
            if (bOnlineConditionNotMet)
            {
                // comm module could have changed to null during CURRENTSTATE -> this can happen when user clicks directly Offline button
                if (CommModule != null)
                {
                    // Important REMARK: This is a generic solution and doesn't cover any special side-effects in the driver.
                    // Make sure that no protocol related later invokeId calls will occur 
                    // because these would cause to fail when the channel / own connection have already been released.
                    // Also make sure that when the last channel of two simultaneous comm dtm instances is closed on the master (subordinate = disconnect)
                    // the other channel of the second opened master isn't closed.

                    // Disconnect from the driver object
                    CommModule.DisconnectRequest();
                }
            }
            else if (CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE && CommModule != null)
            {
                CommModule.DisconnectRequest();
            }
        }
        #endregion Public Methods


    }

    #endregion CStdDriverMain Class

    #region CStdDriverScanJob Class

    /// <summary>
    /// Job describing a scan on one channel; it carries the invoke id, the protocol helpers and the
    /// response. The base constructor receives the invoke id as its second argument and null for
    /// the other two.
    /// </summary>
    public class CStdDriverScanJob : CyleNor.BaseConnectInfo, DorbeDor.ICommonJob
    {
        #region Private Variables
        /// <summary>
        /// Starts Idle; only the JobState setter changes it, and that setter also notifies
        /// listeners.
        /// </summary>
        private enumJobState m_enJobState = enumJobState.Idle;
        
        /// <summary>
        /// Sub-steps of a job's work. This class only stores the value and reads nothing from it.
        /// </summary>
        public enum enumJobSubState
        {
            Initialize,
            Sending,
            Receiving,
            Retry,
            Finished
        }
        private enumJobSubState m_enJobSubState = enumJobSubState.Initialize;

        private IProtocolGenerator m_ProtocolGenerator = null;
        private IProtocolFilter m_ProtocolFilter = null;

        /// <summary>
        /// Raw response bytes; ResponseData below holds an object form of the response. Both are
        /// only stored and returned here.
        /// </summary>
        private byte[] m_DataResponse = null;
        private Int32 m_iErrorCode;

        private CyleNor.CWChannel m_Channel = null;

        private String m_InvokeId = "";

        private DelegateJobStatusChanged m_JobStatusInformation = null;

        private object m_responseData = null;
        

        #endregion Private Variables

        #region Public Methods

        public CStdDriverScanJob(CyleNor.CWChannel Channel, String strInvokeId)
            : base(null, strInvokeId, null)
        {
           m_Channel = Channel;
           m_InvokeId = strInvokeId;
        }


        /// <summary>
        /// Only drops the status listeners. Unlike the transaction job, it does not release the
        /// protocol generator or filter.
        /// </summary>
        public void ReleaseComponents()
        {
            m_JobStatusInformation = null;
        }
        #endregion Public Methods

        #region public Properties

        public enumJobSubState JobSubState
        {
            get { return m_enJobSubState; }
            set { m_enJobSubState = value; }
        }
        public IProtocolGenerator ProtocolGenerator
        {
            get { return m_ProtocolGenerator; }
            set { m_ProtocolGenerator = value; }
        }
        public IProtocolFilter ProtocolFilter
        {
            get { return m_ProtocolFilter; }
            set { m_ProtocolFilter = value; }
        }
        public byte[] DataResponse
        {
            get { return m_DataResponse; }
            set { m_DataResponse = value; }
        }
        public object ResponseData
        {
            get { return m_responseData; }
            set { m_responseData = value; }
        }

        #endregion public Properties

        #region ICommonJob Implemntation

        /// <summary>
        /// True in Running whatever the sub-state, unlike the transaction job, which also checks
        /// the sub-state.
        /// </summary>
        public Boolean IsRunning()
        {
            return (m_enJobState == enumJobState.Running);
        }
        /// <summary>
        /// Only the two finished states count, so an aborted job is neither finished nor failed
        /// here.
        /// </summary>
        public Boolean IsFinished()
        {
            return (m_enJobState == enumJobState.FinishedError) || (m_enJobState == enumJobState.FinishedSuccess);
        }
        public Boolean IsFinishedSuccesfully()
        {
            return (m_enJobState == enumJobState.FinishedSuccess);
        }
        public Boolean Failed()
        {
            return (m_enJobState == enumJobState.FinishedError);
        }
        /// <summary>
        /// Covers both abort states, whichever side ended the job.
        /// </summary>
        public Boolean Aborted()
        {
            return (m_enJobState == enumJobState.AbortByCallee) || (m_enJobState == enumJobState.AbortByCaller);
        }

        /// <summary>
        /// The setter notifies listeners on every write, even when the value does not change.
        /// Setting Running twice calls each listener twice, each time with this job as the
        /// argument.
        /// </summary>
        public enumJobState JobState
        {
            get { return m_enJobState; }
            set
            {
                m_enJobState = value;
                if (m_JobStatusInformation != null)
                {
                    m_JobStatusInformation(this);
                }
            }
        }
        public Int32 ErrorCode
        {
            get { return m_iErrorCode; }
            set { m_iErrorCode = value; }
        }
        /// <summary>
        /// Reads OriginInvokeId from the base class, not the m_InvokeId field.
        /// </summary>
        public String ID
        {
            get { return OriginInvokeId; }
        }
        public CyleNor.CWChannel Channel
        {
            get { return m_Channel; }
        }
        /// <summary>
        /// Multicast delegate: adding the same handler twice makes it run twice, and each removal
        /// takes off one occurrence.
        /// </summary>
        public void AddJobStatusChangeDelegate(DelegateJobStatusChanged StatusChanged)
        {
            m_JobStatusInformation += StatusChanged;
        }
        public void RemoveJobStatusChangeDelegate(DelegateJobStatusChanged StatusChanged)
        {
            m_JobStatusInformation -= StatusChanged;
        }
        #endregion ICommonJob Implementation

    }

    #endregion CStdDriverScanJob Class

    #region CStdDriverTransactionJob Class

    /// <summary>
    /// Job for one request and response exchange on a channel. The request bytes are fixed at
    /// construction, and the response is filled in later through DataResponse.
    /// </summary>
    public class CStdDriverTransactionJob : CyleNor.BaseTransactionInfo, DorbeDor.ICommonJob
    {
        #region Private Variables

        private enumJobState m_enJobState = enumJobState.Idle;
        
        public enum enumJobSubState
        {
            Initialize,
            Sending,
            Receiving,
            Retry,
            Finished
        }

        private enumJobSubState m_enJobSubState = enumJobSubState.Initialize;

        private IProtocolGenerator m_ProtocolGenerator = null;
        private IProtocolFilter m_ProtocolFilter = null;
 
        private byte[] m_DataRequest;
        private byte[] m_DataResponse = null;
        
        private Int32 m_iErrorCode;

        private DelegateJobStatusChanged m_JobStatusInformation = null;
        #endregion Private Variables

        #region Public Methods

        /// <summary>
        /// CommRef is copied from the context only when a context is given. Otherwise the base
        /// default stays, and ConvertTransactionRequest substitutes the comm module's reference
        /// when CommRef is "".
        /// </summary>
        public CStdDriverTransactionJob(CyleNor.CWChannel Channel, byte[] abyData, CyleNor.BaseContextInfo ContextInfo)
        {
          
            m_DataRequest = abyData;
            m_DataResponse = null;
            m_JobStatusInformation = null;

            this.Channel = Channel;
            this.ContextInfo = ContextInfo;
            
            if (ContextInfo != null)
                this.CommRef = ContextInfo.CommRef;
        }

        /// <summary>
        /// The null checks make a second call harmless: the generator and filter are released once,
        /// then cleared, and the listeners are dropped.
        /// </summary>
        public void ReleaseComponents()
        {
            if (m_ProtocolGenerator != null)
            {
                m_ProtocolGenerator.ReleaseComponents();
                m_ProtocolGenerator = null;
            }
            if (m_ProtocolFilter != null)
            {
                m_ProtocolFilter.ReleaseComponents();
                m_ProtocolFilter = null;
            }

            m_JobStatusInformation = null;
        }

        #endregion Public Methods

        #region public Properties

        public enumJobSubState JobSubState
        {
            get { return m_enJobSubState; }
            set { m_enJobSubState = value; }
        }
        public IProtocolGenerator ProtocolGenerator
        {
            get { return m_ProtocolGenerator; }
            set { m_ProtocolGenerator = value; }
        }
        public IProtocolFilter ProtocolFilter
        {
            get { return m_ProtocolFilter; }
            set { m_ProtocolFilter = value; }
        }
        public byte[] DataRequest
        {
            get { return m_DataRequest; }
        }
        public byte[] DataResponse
        {
            get { return m_DataResponse; }
            set { m_DataResponse = value; }
        }
        #endregion public Properties

        #region ICommonJob Implemntation

        public Boolean IsRunning()
        {
            // Requires the Running state and an active sub-state. Running with sub-state
            // Initialize or Finished gives false; Running with Retry gives true.
            return (m_enJobState == enumJobState.Running) && ((m_enJobSubState == enumJobSubState.Sending) || (m_enJobSubState == enumJobSubState.Receiving) || (m_enJobSubState == enumJobSubState.Retry));
        }
        public Boolean IsFinished()
        {
            return (m_enJobState == enumJobState.FinishedError) || (m_enJobState == enumJobState.FinishedSuccess);
        }
        public Boolean IsFinishedSuccesfully()
        {
            return (m_enJobState == enumJobState.FinishedSuccess);
        }
        public Boolean Failed()
        {
            return (m_enJobState == enumJobState.FinishedError);
        }
        public Boolean Aborted()
        {
            return (m_enJobState == enumJobState.AbortByCallee) || (m_enJobState == enumJobState.AbortByCaller);
        }

        public enumJobState JobState
        {
            get { return m_enJobState; }
            set
            {
                m_enJobState = value;
                if (m_JobStatusInformation != null)
                {
                    m_JobStatusInformation(this);
                }       
            } 
        }
        public Int32 ErrorCode
        {
            get { return m_iErrorCode; }
            set { m_iErrorCode = value; }
        }
        public String ID
        {
            get { return InvokeID; }
        }
        public void AddJobStatusChangeDelegate(DelegateJobStatusChanged StatusChanged)
        {
            m_JobStatusInformation += StatusChanged;
        }
        public void RemoveJobStatusChangeDelegate(DelegateJobStatusChanged StatusChanged)
        {
            m_JobStatusInformation -= StatusChanged;
        }
        /// <summary>
        /// Explicit interface member that exposes the Channel property inherited from
        /// BaseTransactionInfo through ICommonJob.
        /// </summary>
        CyleNor.CWChannel ICommonJob.Channel
        {
            get { return base.Channel; }
        }
        #endregion
    }

    #endregion CStdDriverTransactionJob Class

    #region CStdDriverXMLConverter Class

    /// <summary>
    /// Bridges the base converter's untyped calls to typed abstract builders that a concrete driver
    /// implements for its protocol's XML.
    /// </summary>
    public abstract class CStdDriverXMLConverter : CWBaseXMLConverter
    {
        #region Abstract Methods

        public abstract CStdDriverConnectJob BuildJobFromXMLConnectRequest(Jigfdt.Fdt100.IFdtCommunicationEvents callback, CyleNor.CWChannel Channel, String strInvokeId, String strProtocolId, String strXMLConnectRequest);
        public abstract String BuildXMLConnectResponseFromJob(Boolean bResult, CStdDriverConnectJob Job);
        public abstract CStdDriverDisconnectJob BuildJobFromXMLDisconnectRequest(Jigfdt.Fdt100.IFdtCommunicationEvents callback, CyleNor.CWChannel Channel, String strInvokeId, String strXMLDisconnectRequest); 
        public abstract String BuildXMLDisconnectResponseFromJob(Boolean bResult, CStdDriverDisconnectJob Job);
        public abstract String BuildXMLTransactionRequestFromJob(String strCommRef, CStdDriverTransactionJob Job);
        public abstract String BuildXMLTransactionResponseFromJob(String strCommRef, CStdDriverTransactionJob Job);
        public abstract CStdDriverTransactionJob BuildJobFromXMLTransactionRequest(CWChannel Channel, String strInvokeId, String strXMLTransactionRequest);
        public abstract String BuildXMLScanResponseFromJob(CStdDriverScanJob Job);

        #endregion

        #region Public Methods

        public CStdDriverXMLConverter() : base()
        {
        }

        /// <summary>
        /// Returns an empty string; this converter does not build a connect request itself.
        /// </summary>
        public override String ConnectRequest()
        {
            return "";
        }

        public override String DisconnectRequest()
        {
            return "";
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Converts the connect job into its XML connect response.
        /// </summary>
        /// <param name="bResult"></param>
        /// <param name="TInfo"></param>
        /// <returns></returns>
        public override String ConvertConnectResponse(Boolean bResult, CyleNor.BaseConnectInfo TInfo)
        {
            String strXMLConnectResponse = "";

            // The cast throws InvalidCastException for any other BaseConnectInfo type; a null
            // TInfo passes the cast and the method returns "".
            CStdDriverConnectJob Job = (CStdDriverConnectJob)TInfo;
            if (Job != null)
            {
                strXMLConnectResponse = BuildXMLConnectResponseFromJob(bResult, Job);
            }
            return strXMLConnectResponse;
        }

        /// <summary>
        /// Converts the disconnect job into its XML disconnect response.
        /// </summary>
        /// <param name="bResult"></param>
        /// <param name="TInfo"></param>
        /// <returns></returns>
        public override String ConvertDisconnectResponse(Boolean bResult, CyleNor.BaseConnectInfo TInfo)
        {
            String strXMLDisconnectResponse = "";

            // Same pattern as the connect case: a null TInfo yields "", and a wrong type throws
            // InvalidCastException.
            CStdDriverDisconnectJob Job = (CStdDriverDisconnectJob)TInfo;
            if (Job != null)
            {
                strXMLDisconnectResponse = BuildXMLDisconnectResponseFromJob(bResult, Job);
            }
            return strXMLDisconnectResponse;
        }

        public override Boolean ConvertTransactionRequest(BaseTransactionInfo TInfo)
        {
            CStdDriverTransactionJob Job = (CStdDriverTransactionJob)TInfo;
            // Builds the XML only while no request frame exists yet, so a frame set earlier is
            // kept. The method returns true in every case.
            if (Job != null && Job.FieldbusFrameRequest.Length == 0)
            {
                String strCommRef = "";
                // Example: if Job.CommRef is "" and the module reference is "R1", the request is
                // built with "R1"; if Job.CommRef is "R2", "R2" is used.
                if (Job.CommRef == "")
                    strCommRef = CommModule.CommunicationReference;
                else
                    strCommRef = Job.CommRef;

                Job.FieldbusFrameRequest = BuildXMLTransactionRequestFromJob(strCommRef, Job);
            }
            return true;
        }

        /// <summary>
        /// Parses an incoming XML transaction request into a new job through the subclass builder.
        /// </summary>
        public override BaseTransactionInfo ConvertTransactionRequest(CWChannel Channel, String strInvokeId, String strXMLTransactionRequest)
        {
            return BuildJobFromXMLTransactionRequest(Channel, strInvokeId, strXMLTransactionRequest);
        }

        public override Boolean ConvertTransactionResponse(BaseTransactionInfo TInfo)
        {
            CStdDriverTransactionJob Job = (CStdDriverTransactionJob)TInfo;
            // Builds the response only while the response frame is empty, using the comm reference
            // from the job's context; the method returns true.
            if (Job != null && Job.FieldbusFrameResponse.Length == 0)
            {
                Job.FieldbusFrameResponse = BuildXMLTransactionResponseFromJob(Job.ContextInfo.CommRef, Job);
            }
            return true;
        }

        #endregion Protected Methods
    }

    #endregion CStdDriverXMLConverter Class

    #endregion Public Classes

    #region Public Interfaces

    #region IProtocolGenerator Interface

    /// <summary>
    /// Builds outgoing frames for a job. The stream is passed by ref so an implementation can
    /// replace the array, not only fill it.
    /// </summary>
    public interface IProtocolGenerator
    {
        void ReleaseComponents();

        Int32 BuildSendFrame(ICommonJob Job, ref byte[] abyStream);
    }

    #endregion IProtocolGenerator Interface

    #region IProtocolFilter Interface

    public delegate void FilterEvent();

    /// <summary>
    /// Parses incoming bytes for a job. It is fed through HandleReceivedData, reports the outcome
    /// through FinishedSuccessfully, Failed, ArrayData and ErrorCode, and raises OnFrameCompleted
    /// or OnFrameError. ResetStateMachine is there to start parsing over.
    /// </summary>
    public interface IProtocolFilter
    {
 
        void ReleaseComponents();

        void ResetStateMachine();

        void HandleReceivedData(byte[] abyStream);

        Boolean FinishedSuccessfully();

        Boolean Failed();

        byte[] ArrayData
        {
            get;
        }

        Int32 ErrorCode
        {
            get;
        }

        event FilterEvent OnFrameCompleted;

        event FilterEvent OnFrameError;
    }

    #endregion IProtocolFilter Interface

    #region IController Interface

    /// <summary>
    /// Starts, cancels and aborts jobs; the three calls each return a Boolean.
    /// </summary>
    public interface IController
    {
        void ReleaseComponents();

        Boolean StartJob(ICommonJob Job);

        Boolean CancelJob(ICommonJob Job);

        Boolean OnAbort();
    }

    public delegate void OnAbortDelegate();

    #endregion IController Interface

    /// <summary>
    /// Idle is the initial state of both job classes. FinishedError and FinishedSuccess count as
    /// finished, and AbortByCallee and AbortByCaller count as aborted.
    /// </summary>
    public enum enumJobState
    {
        Idle,
        Running,
        FinishedError,
        FinishedSuccess,
        AbortByCallee,
        AbortByCaller
    }

    #region ICommonJob Interface

    /// <summary>
    /// Receives the job whose JobState was just written.
    /// </summary>
    public delegate void DelegateJobStatusChanged(ICommonJob Job);

    /// <summary>
    /// Common contract for scan and transaction jobs, so that controllers and listeners can handle
    /// either type the same way.
    /// </summary>
    public interface ICommonJob
    {
        Boolean IsRunning();
        Boolean IsFinished();
        Boolean IsFinishedSuccesfully();
        Boolean Failed();
        Boolean Aborted();

        void ReleaseComponents();

        String ID { get; }
        enumJobState JobState { get; set; }
        Int32 ErrorCode { get; set; }
        CyleNor.CWChannel Channel { get; }
        void AddJobStatusChangeDelegate(DelegateJobStatusChanged StatusChanged);
        void RemoveJobStatusChangeDelegate(DelegateJobStatusChanged StatusChanged);
    }

    #endregion ICommonJob Interface

    #endregion Public Interfaces
}
