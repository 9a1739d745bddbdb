/*
 * Bridges FDT communication requests to the driver's job machinery. The channel's XML converter
 * turns connect, disconnect and transaction requests into jobs that are queued on CStdDriverComm,
 * and abort requests are queued ahead of other jobs. Results come back through StartJob in
 * CStdDriverComm, which calls OnConnectResponse, OnDisconnectResponse,
 * Handle_OnTransactionResponse or AbortHelper, and these answer the caller's callback. Open links
 * are kept by CommRef, and the link helpers lock the channel object. When a change leaves no link
 * open, a one-shot five-second timer asks the main DTM object to check the online condition, and a
 * new connect request cancels it.
 */
using System;
using System.Threading;
using System.Timers;
using ZenbeFen.JobManager;
using Jigfdt.Fdt100;
using CyleNor;
using DorbeDor.Job;
using DorbeDor;


namespace DorbeDor
{
    public abstract class CStdDriverChannel : CWChannel
    {
        /// <summary>
        /// This is the delay in milliseconds between the last link closing and the online-condition
        /// check.
        /// </summary>
        private const double c_dblDisconnectIntervalStart = 5000;  //  ms
        private System.Timers.Timer _timerDisconnectDelay = null;

        public CStdDriverChannel (string strChannelName, CWBaseDTM uDTMModule,
                                  CWBaseComm uCommunicationModule,
                                  CWBaseBusinessObject uBOModule,
                                  string[] astrSupportedProtocols)
            : base(strChannelName, uDTMModule, uCommunicationModule, uBOModule, false, astrSupportedProtocols)
        {
            _timerDisconnectDelay = new System.Timers.Timer(c_dblDisconnectIntervalStart);

            _timerDisconnectDelay.Enabled = false;
            // The timer is created disabled and non-repeating, so each Start gives a single
            // Elapsed 5000 ms later.
            _timerDisconnectDelay.AutoReset = false;

            _timerDisconnectDelay.Elapsed += new System.Timers.ElapsedEventHandler(_timerDisconnectDelay_Elapsed);
        }

        protected override bool HandleIFdtCommunication_ConnectRequest(IFdtCommunicationEvents callback, string strInvokeId, string strProtocolId, string strXMLConnectRequest)
        {
            bool bRet = false;
            // Stopping the idle timer here keeps the online-condition check from firing while this
            // connection is being set up.
            _timerDisconnectDelay.Stop();

            CStdDriverXMLConverter XMLConverter = (CStdDriverXMLConverter)this.XMLConverter;
            if (XMLConverter != null)
            {
                CStdDriverConnectJob Job = XMLConverter.BuildJobFromXMLConnectRequest(callback, this, strInvokeId, strProtocolId, strXMLConnectRequest);
                if (Job != null)
                {
                    // The connect job goes to the comm module's private ICommonJob queue, where
                    // the worker thread hands it to ManageJob.
                    bRet = ((CStdDriverComm)CommModule).AddJob(Job);
                }
            }

            // If no job could be built or queued, the timer stopped above is re-armed when no link
            // is open.
            if (!bRet)
            {
                CheckToStartDisconnectTimer();
            }

            return bRet;
        }

        protected override bool HandleIFdtCommunication_DisconnectRequest(string strInvokeId, string strXMLDisconnectRequest)
        {
            bool bRet = false;
            // The CommRef in the disconnect XML selects the stored connect job. With no matching
            // link, nothing is queued and false is returned.
            string strCommRef = this.XMLConverter.GetCommRefInDisconnect(strXMLDisconnectRequest);
            BaseConnectInfo ConnectInfo = GetConnectRequest(strCommRef);
            if (ConnectInfo != null)
            {
                CStdDriverXMLConverter XMLConverter = (CStdDriverXMLConverter)this.XMLConverter;
                if (XMLConverter != null)
                {
                    // The disconnect job reuses the callback of the connection it closes, so its
                    // response reaches the same caller.
                    CStdDriverDisconnectJob DisconnectJob = XMLConverter.BuildJobFromXMLDisconnectRequest(ConnectInfo.Callback, this, strInvokeId, strXMLDisconnectRequest);
                    if (DisconnectJob != null)
                    {
                        // OnDisconnectResponse uses this CommRef to remove the link once the job
                        // finishes successfully.
                        DisconnectJob.CommRef = strCommRef;
                        bRet = ((CStdDriverComm)CommModule).AddJob(DisconnectJob);
                    }
                }
            }
            return bRet;
        }


        /// <summary>
        /// Gets called form the comm module.
        /// </summary>
        public bool OnConnectResponse(CStdDriverConnectJob ConnectJob)
        {
            bool bRet = false;
            if (ConnectJob != null)
            {
                // Only FinishedSuccess counts as connected. Any other state, including an abort
                // state, is reported to the caller as a failed connect.
                bRet = (ConnectJob.JobState == enumJobState.FinishedSuccess);

                if (bRet)
                {
                    // The connect job itself is stored as the link's info, and GetConnectRequest
                    // later casts it back.
                    AddConnectRequest(ConnectJob.CommRef, ConnectJob);
                }
                else
                {
                    // The idle timer stopped by the request starts again when no links remain.
                    CheckToStartDisconnectTimer();
                }

                // The caller is told the result in either case. An exception from its callback is
                // traced and does not reach the comm module.
                try
                {
                    ConnectJob.Callback.OnConnectResponse(ConnectJob.ID,
                                                          XMLConverter.ConvertConnectResponse(bRet, ConnectJob));
                }
                catch (Exception ex)
                {
                    if (Tracer != null)
                    {
                        Tracer.Exception(TRACE_MODULE.COMMUNICATION, "exception:", ex);
                    }
                }
            }
            return bRet;
        }

        /// <summary>
        /// Gets called form the comm module.
        /// </summary>
        public bool OnDisconnectResponse(CStdDriverDisconnectJob DisconnectJob)
        {
            bool bRet = false;
            if (DisconnectJob != null)
            {
                bRet = (DisconnectJob.JobState == enumJobState.FinishedSuccess);

                // A successful disconnect removes the link, which may arm the idle timer; a failed
                // one leaves the link registered.
                if (bRet)
                {
                    RemoveConnectRequest(DisconnectJob.CommRef);
                }

                try
                {
                    DisconnectJob.Callback.OnDisconnectResponse(DisconnectJob.ID,
                                                                XMLConverter.ConvertDisconnectResponse(bRet, DisconnectJob));
                }
                catch (Exception ex)
                {
                    if (Tracer != null)
                    {
                        Tracer.Exception(TRACE_MODULE.COMMUNICATION, "exception:", ex);
                    }
                }

            }
            return bRet;
        }

        /// <summary>
        /// Records on the comm module the CommRef of the link that just connected, or an empty
        /// string on failure, before the base handling runs.
        /// </summary>
        protected override bool Handle_OnConnectResponse(bool bResult, BaseConnectInfo CInfo)
        {
            ((CStdDriverComm)CommModule).CurrentCommRef = bResult ? CInfo.CommRef : "";
            return base.Handle_OnConnectResponse(bResult, CInfo);
        }

        public override void OnTransactionResponse(BaseTransactionInfo TBaseInfo)
        {
            // The transaction result is not answered on this thread. It is wrapped in a
            // clsTransactionJob whose delegate is StartJob, which later calls
            // Handle_OnTransactionResponse.
            clsTransactionJob Job = new clsTransactionJob((CStdDriverTransactionJob)TBaseInfo,
                                                          new delAsyncJobExecute(((CStdDriverComm)CommModule).StartJob));
            ((CStdDriverComm)CommModule).AddJob(Job);
        }

        internal void Handle_OnTransactionResponse(BaseTransactionInfo TBaseInfo)
        {
            CStdDriverTransactionJob TransactionJob = (CStdDriverTransactionJob)TBaseInfo;
            if (TransactionJob != null)
            {
                CStdDriverXMLConverter XMLConverter = (CStdDriverXMLConverter)this.XMLConverter;
                if (XMLConverter != null)
                {
                    // The response XML is built from the job's CommRef, while the callback below
                    // is found through ContextInfo.CommRef.
                    string strResponse = XMLConverter.BuildXMLTransactionResponseFromJob(TransactionJob.CommRef, TransactionJob);

                    // Callback failures are traced, and a missing link means no response is sent
                    // at all.
                    try
                    {
                        IFdtCommunicationEvents EventsInterface = GetConnectRequestCallback(TransactionJob.ContextInfo.CommRef);
                        if (EventsInterface != null)
                        {
                            // The response is keyed to the invoke id of the originating
                            // transaction request.
                            EventsInterface.OnTransactionResponse(TransactionJob.ContextInfo.OriginInvokeId, strResponse);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Tracer != null)
                        {
                            Tracer.Exception(TRACE_MODULE.COMMUNICATION, "exception:", ex);
                        }
                    }
                }
            }
        }

        public virtual void OnScanResponse(CStdDriverScanJob ScanJob)
        {
            if (ScanJob != null)
            {
                CStdDriverXMLConverter XMLConverter = (CStdDriverXMLConverter)this.XMLConverter;
                if (XMLConverter != null)
                {
                    // The scan job is converted to XML and passed to the string overload of
                    // OnScanResponse.
                    OnScanResponse(XMLConverter.BuildXMLScanResponseFromJob(ScanJob));
                }
            }
        }

        protected override bool HandleIFdtCommunication_TransactionRequest(string strInvokeId, string strXMLTransactionRequest)
        {
            bool bRet = false;

            CStdDriverXMLConverter XMLConverter = (CStdDriverXMLConverter)this.XMLConverter;
            if (XMLConverter != null)
            {
                string strCommRef = XMLConverter.GetCommRefInTransaction(strXMLTransactionRequest);
                // A transaction is accepted only for a CommRef that has a registered link
                // callback. For an unknown or closed link, false is returned and no job is built.
                if (GetConnectRequestCallback(strCommRef) != null)
                {
                    CStdDriverTransactionJob TransactionJob = XMLConverter.BuildJobFromXMLTransactionRequest(this, strInvokeId, strXMLTransactionRequest);
                    if (TransactionJob != null)
                    {
                        bRet = ((CStdDriverComm)CommModule).AddJob(TransactionJob);
                    }
                }
            }
            return bRet;
        }

        public void AbortAllConnections()
        {
            AbortAllCommLinks();
        }

        /// <summary>
        /// The abort is queued with AddJobAsFirst, so it runs at very high priority; the cleanup
        /// itself happens in AbortHelper when StartJob runs the job.
        /// </summary>
        protected override void HandleIFdtCommunication_Abort(string fieldbusFrame)
        {
            //DTMのコントロールオブジェクト側へのAbort要求は、ドライバー内部にある全ての通信をクリーンアップしないといけない
            ((CStdDriverComm)CommModule).AddJobAsFirst(new clsAbortJob(this, fieldbusFrame,
                                                                          new delAsyncJobExecute(((CStdDriverComm)CommModule).StartJob)));
        }

        /// <summary>
        /// Runs on the job manager through clsAbortJob, after the other work queued before it.
        /// </summary>
        protected internal virtual void AbortHelper(string strFieldbusFrame)
        {
            base.HandleIFdtCommunication_Abort(strFieldbusFrame);
            
            // Check if you need to start the disconnect timer...
            CheckToStartDisconnectTimer();      
        }

        private void CheckToStartDisconnectTimer()
        {
            if (this.NumCommLinks() == 0)
                _timerDisconnectDelay.Start();
        }

        private void _timerDisconnectDelay_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The Elapsed handler runs on a thread-pool thread. If the DTM module is not a
            // CStdDriverMain, nothing happens.
            CStdDriverMain MainDtmObj = DTMModule as CStdDriverMain;
            if (MainDtmObj != null)
                MainDtmObj.CheckOnlineCondition();   
        }

        protected void AddConnectRequest(string strCommRef, CStdDriverConnectJob ConnectJob)
        {
            // Link changes and lookups all lock on the channel object, so calls from different
            // threads do not interleave.
            lock (this)
            {
                AddCommLink(strCommRef, ConnectJob);
            }
        }

        protected void RemoveConnectRequest(string strCommRef)
        {
            lock (this)
            {
                RemoveCommLink(strCommRef);
            }
            // The timer check runs after the lock is released, and removing the last link arms the
            // five-second online check.
            CheckToStartDisconnectTimer();
        }

        protected CStdDriverConnectJob GetConnectRequest(string strCommRef)
        {
            CStdDriverConnectJob ConnectJob = null;
            lock (this)
            {
                // The stored info is cast back to CStdDriverConnectJob, the type AddConnectRequest
                // stores. An unknown CommRef yields null.
                ConnectJob = (GetCommInfo(strCommRef) != null ? (CStdDriverConnectJob)GetCommInfo(strCommRef)
                                                              : null);
            }
            return ConnectJob;
        }

        protected IFdtCommunicationEvents GetConnectRequestCallback(string strCommRef)
        {
            IFdtCommunicationEvents ConnectCallback = null;
            lock (this)
            {
                ConnectCallback = GetCommCallback(strCommRef);
            }
            return ConnectCallback;
        }
    }
}
