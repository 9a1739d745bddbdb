/*
 * Connects a DTM to its parent communication layer and runs transaction blocks over that link
 * while tracking the DTM's online state. TransactionRequest files each block by invoke id and
 * queues it by priority. TriggerNextJob then runs PerformNextJob, through the Asynchronizer or
 * inline, which sends one transaction of the running block per pass and records it as pending.
 * OnTransactionResponse counts the block down and triggers the next pass, while connect and
 * disconnect responses are queued to the job manager and handled later. The pending table's
 * SyncRoot guards the shared block state, and ClearAllJobs fails everything outstanding when the
 * link ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jigfdt.Fdt100;
using ZenbeFen.JobManager.FDTJob;

namespace CyleNor
{
	public abstract partial class CWBaseCommFDTCommEvents : CWBaseComm, IFdtCommunicationEvents, ITransactionCallback
	{
		#region Fields
		#region Private Fields

        /// <summary>
        /// Parent communication interface that every connect, disconnect and transaction request in
        /// this class is sent through; it stays null from the constructor until SetCommunication
        /// supplies it, so no request may be made before then.
        /// </summary>
        private IFdtCommunication _FdtCommunication;

        /// <summary>
        /// Transactions already sent to the parent and awaiting a response, keyed by lower-cased
        /// invoke id so OnTransactionResponse finds them whatever case the parent echoes back. Its
        /// SyncRoot is also the lock that guards the block table, the priority queues,
        /// _CurrentTransactionBlock and each block's pending and finished counters.
        /// </summary>
        private Hashtable _PendingTransactions;

		/// <summary>
		/// Accepted blocks that have not been cancelled or cleared, keyed by the block's own invoke
		/// id as given (not lower-cased); the cancel calls look blocks up here.
		/// </summary>
		private Hashtable _htWaitingTransactionBlocks;
		/// <summary>
		/// One FIFO of block invoke ids per priority, indexed by the integer value of
		/// TRANSACTION_PRIORITY; TransactionRequest enqueues only the id, while the table above
		/// holds the block itself.
		/// </summary>
		private Queue[] _queueWaitingTransactionBlocks;
		/// <summary>
		/// Per-priority limits, each starting at 3 and replaceable through SetPriorityQueueLimit.
		/// </summary>
		private uint[] _PriorityQueueLimit;
		/// <summary>
		/// Per-priority counters, each starting at 0, kept alongside the limits above.
		/// </summary>
		private uint[] _PriorityCounter;
        /// <summary>
        /// Block whose transactions PerformNextJob is dispatching; null when none is chosen. A
        /// validation block, or an upload or download block built after validation, is placed here
        /// directly without passing through the priority queues.
        /// </summary>
        private TransactionBlock _CurrentTransactionBlock;

        /// <summary>
        /// Connect requests sent to the parent and awaiting their response, keyed by lower-cased
        /// invoke id; holds both the library's own connects (no channel) and channel connects.
        /// </summary>
        private Hashtable _PendingConnectRequests;
        /// <summary>
        /// Disconnect requests made for a channel, keyed by lower-cased invoke id. The library's
        /// own disconnect from DisconnectRequest(string) is never added, so its response is handled
        /// on the not-found path of PerformOnDisconnectResponse.
        /// </summary>
        private Hashtable _PendingDisconnectRequests;

        /// <summary>
        /// Chosen once in the constructor: true runs PerformNextJob through the Asynchronizer,
        /// false runs it inline on the calling thread.
        /// </summary>
        private bool _bAsyncMode = true;
        /// <summary>
        /// Set just before a library connect request goes to the parent and cleared by whichever
        /// side gets there first: PerformOnConnectResponse if the response is handled while the
        /// parent call is still running, or the caller after the call returns. Whoever clears it
        /// sets GOINGONLINE, so a response handled inside the call is not followed by a second
        /// GOINGONLINE that would overwrite the ONLINE state it reached.
        /// </summary>
        private bool _bCheckDirectResponse = false;

        /// <summary>
        /// Serialises DisconnectRequest(string) so two concurrent callers cannot both pass the
        /// ONLINE check and send two disconnects; the second one finds GOINGOFFLINE and returns
        /// false.
        /// </summary>
        private object _DisconnectRequestLock = new object();

		#endregion Private Fields



        // Asynchronus function pointer definition
        private delegate bool DelegatePerformNextJob(int nRecursionLevel);

        /// <summary>
        /// Created only in async mode and disposed in ReleaseComponents; TriggerNextJob uses it to
        /// run PerformNextJob away from the calling thread.
        /// </summary>
        private Asynchronizer _Asynchronizer;

        /// <summary>
        /// PerformNextJob wrapped for the Asynchronizer; null unless async mode is on, and reset to
        /// null on release.
        /// </summary>
        private DelegatePerformNextJob _AsyncPerformNextJob;

        // Asynchronus function definition
        private delegate bool DelegateDisconnectRequest();
        /// <summary>
        /// DisconnectRequest() wrapped so PerformNextJob can start a disconnect through
        /// ThreadUtil.FireAndForget after a validation block fails.
        /// </summary>
        private DelegateDisconnectRequest _AsyncDisconnectRequest;

        /// <summary>
        /// Depth guard for PerformNextJob: raised on entry and lowered on exit, so a call whose
        /// level is below the current depth returns without doing anything.
        /// </summary>
        private int _PerformNextJobRecursionLevel;

        /// <summary>
        /// Handed to every connect or disconnect response job queued on the job manager, so the
        /// manager calls back into ExecuteCall when it runs the job.
        /// </summary>
        private ZenbeFen.JobManager.delAsyncJobExecute _CommJobExecuter;
		#endregion Fields



		#region Constructor
        /// <summary>
        /// Builds empty tables and one empty queue per priority, sets every priority limit to 3,
        /// and creates the async helpers only when bAsyncMode is true. The parent interface is
        /// supplied later through SetCommunication.
        /// </summary>
        public CWBaseCommFDTCommEvents(bool bAsyncMode)
		{
            _FdtCommunication = null;

			_PendingTransactions = new Hashtable();

            _PendingConnectRequests = new Hashtable();
            _PendingDisconnectRequests = new Hashtable();

            _CommJobExecuter = new ZenbeFen.JobManager.delAsyncJobExecute(ExecuteCall);
			
			// All three per-priority arrays are sized by TRANSACTION_PRIORITY.COUNT, so a priority
			// cast to int must be below COUNT to index them.
			_queueWaitingTransactionBlocks = new Queue[(int)CWBaseDefinitions.TRANSACTION_PRIORITY.COUNT];
			_PriorityQueueLimit = new uint[(int)CWBaseDefinitions.TRANSACTION_PRIORITY.COUNT];
			_PriorityCounter = new uint[(int)CWBaseDefinitions.TRANSACTION_PRIORITY.COUNT];

			for(int nIndex = 0; nIndex < (int)CWBaseDefinitions.TRANSACTION_PRIORITY.COUNT; nIndex++)
			{
				_queueWaitingTransactionBlocks[nIndex] = new Queue();
				_PriorityQueueLimit[nIndex] = 3;
				_PriorityCounter[nIndex] = 0;
			}

			_htWaitingTransactionBlocks = new Hashtable();
			_CurrentTransactionBlock = null;

            _bAsyncMode = bAsyncMode;
            if(_bAsyncMode == true)
            {
                _Asynchronizer = new Asynchronizer();
                _AsyncPerformNextJob = new DelegatePerformNextJob(PerformNextJob);
            }

            // Created in both modes, unlike the PerformNextJob delegate, because a failed
            // validation block starts its disconnect through this delegate whichever mode is
            // active.
            _AsyncDisconnectRequest = new DelegateDisconnectRequest(DisconnectRequest);
            _PerformNextJobRecursionLevel = 0;
		}

        #endregion Constructor



        #region Public methods

        #region Internal methods
        /// <summary>
        /// Stores the parent interface; until this runs, the connect, disconnect and send calls in
        /// this class have no target.
        /// </summary>
        internal sealed override void SetCommunication(IFdtCommunication fdtCommunication)
        {
            _FdtCommunication = fdtCommunication;
        }

        /// <summary>
        /// Disposes the Asynchronizer and drops the async delegate after the base release; in sync
        /// mode nothing extra is created, so nothing extra is released.
        /// </summary>
        internal sealed override void ReleaseComponents()
        {
            base.ReleaseComponents();

            if(_Asynchronizer != null)
            {
                _Asynchronizer.Dispose();
                _Asynchronizer = null;
                _AsyncPerformNextJob = null;
            }
        }



        // Call backs from the parent DTM-communcation layer
        public void OnConnectResponse(string invokeId, string response)
        {
            // Called by the parent layer. The response is not handled here but wrapped in a job
            // and queued on the job manager, which later runs it through ExecuteCall and
            // PerformOnConnectResponse.
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.AVERAGED, response);
            }

            // Lower-cased before queuing so the later lookup matches the lower-cased keys stored
            // by the ConnectRequest overloads.
            invokeId = invokeId.ToLower();
                
            ((ZenbeFen.JobManager.clsInvokeManager)DTMModule.JobManager).QueueJob(new ZenbeFen.JobManager.FDTJob.clsFDTJobOnConnectResponse(_CommJobExecuter, invokeId, response));

            Tracer.TraceOut();
        }



        /// <summary>
        /// Same hand-off as OnConnectResponse, except that a null invokeId is let through:
        /// PerformOnDisconnectResponse treats it as a disconnect the library did not register.
        /// </summary>
        public void OnDisconnectResponse(string invokeId, string response)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, response);
            }
            
            if(invokeId != null)
                invokeId = invokeId.ToLower();

            ((ZenbeFen.JobManager.clsInvokeManager)DTMModule.JobManager).QueueJob(new ZenbeFen.JobManager.FDTJob.clsFDTJobOnDisconnectResponse(_CommJobExecuter, invokeId, response));

            Tracer.TraceOut();
        }
        #endregion Internal methods



		#region Virtual methods
        /// <summary>
        /// Matches a parent response to its pending transaction, records and converts the response,
        /// counts the block down, passes the result to the block's callback and then triggers the
        /// next job. An invoke id that is not pending is only traced, but the next job is still
        /// triggered so dispatching does not stall.
        /// </summary>
        public virtual void OnTransactionResponse(string invokeId, string response)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, "TransactionResponse: " + invokeId);
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.AVERAGED, response);
            }

            // Convert to lower case
            invokeId = invokeId.ToLower();

            BaseTransactionInfo TInfo = null;

            // Look-up and removal happen in one locked step, so a second response with the same id
            // finds nothing and goes to the lost branch.
            lock (_PendingTransactions.SyncRoot)
            {
                if (_PendingTransactions.Contains(invokeId) == true)
                {
                    TInfo = (BaseTransactionInfo)_PendingTransactions[invokeId];
                    _PendingTransactions.Remove(invokeId);
                }
            }

            // Check if pending transaction was found
            if (TInfo != null)
            {
                // Do some cleanup on the fieldbus frame response
                TInfo.FieldbusFrameResponse = response;

                // Convert the response in the transaction-info structure
                XMLConverter.ConvertIFdtCommunicationEvent_OnTransactionResponse(TInfo);

                // Mark this transaction as finished, under the lock the job thread counts with
                lock (_PendingTransactions.SyncRoot)
                {
                    // Example: a block of 3 with two transactions already answered has pending 1
                    // and finished 2 before this response; afterwards pending is 0 and finished is
                    // 3, which equals NumberOfTransactions and marks the block FINISHED below.
                    TInfo.TBlock.SetPendingTransactions = TInfo.TBlock.PendingTransactions - 1;
                    TInfo.TBlock.SetFinishedTransactions = TInfo.TBlock.FinishedTransactions + 1;
                }
                /*
                 * Pass back the transaction response to the listener...
                 * This action should be the LAST action concerning this response because the callee could
                 * begin opening a channel or begin a new transactionblock.
                 */
                TInfo.TBlock.Callback.OnTransactionResponse(TInfo);

                // Checked after the callback, so a callback that inspects the block still sees its
                // previous state. Reaching FINISHED here is what lets a WAIT_UNTIL_FINISHED block
                // be retired by PerformNextJob.
                if (TInfo.TBlock.FinishedTransactions == TInfo.TBlock.NumberOfTransactions)
                {
                    TInfo.TBlock.SetCurrentState = CWBaseDefinitions.TBLOCK_STATE.FINISHED;

                    if(Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, "Setting BlockState [Id:"
                            + TInfo.TBlock.InvokeId + "] [NewState:" + TInfo.TBlock.CurrentState + "]");
                    }
                }

                // Trigger a timer event for the next job
                TriggerNextJob();
            }
            else
            {
                if (Tracer.IsEnabled)
                    Tracer.Error(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, "TransactionInfo lost in CWBaseComm");

                // Trigger a timer event for the next job
                TriggerNextJob();
            }

            Tracer.TraceOut();
        }


        /// <summary>
        /// The parent reports the link as gone. The session is torn down only when the DTM is in
        /// one of the connected or connecting states listed; in any other state the call is only
        /// traced as an error. Exceptions are traced and not passed back to the parent.
        /// </summary>
        public void OnAbort(string communicationReference)
        {
            Tracer.TraceIn();
			// Must discard this call if already in state not ONLINE
            try
            {
                if((DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE) 
                    || (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING)
                    || (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.GOINGONLINE)
                    || (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.GOINGOFFLINE)
                    || (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET))
				{
                    if (Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS,
                            "Abort received for CommRef: " + communicationReference);
                    }

                    // The override hook runs first, before any local state is reset; its return
                    // value is not used.
                    HandleIFdtCommunicationEvent_OnAbort(communicationReference);

                    // Stored upload/download requests are reported failed and the state dropped to
                    // COMMUNICATIONSET before ClearAllJobs runs, so the callbacks it invokes
                    // already see the offline state.
                    CancelUpDownload();
                    DTMModule.SetState(CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET);
					DTMModule.Events.OnOnlineStateChanged(false);
                    // An empty reference marks that no connection to the parent exists.
                    SetCommunicationReference = "";

                    // Every sent, running and waiting transaction is failed with ABORT.
                    ClearAllJobs(CWBaseDefinitions.COMMUNICATION_ERROR.ABORT);
				}
                else
				{
                    Tracer.Error(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS,
                        "Got abort in wrong state " + DTMModule.CurrentState);
				}
            }
            catch (Exception ex)
            {
                Tracer.Exception(TRACE_MODULE.FDT, ex);
            }
            Tracer.TraceOut();
        }
        #endregion Virtual methods


        #region Virtual methods to override in device-specific class
        /// <summary>
        /// The override fills TValidation with the transactions to run after connect and returns
        /// false to skip validation, in which case PerformValidation yields no block. TCallback
        /// arrives set to this object and may be replaced to receive the responses elsewhere.
        /// </summary>
        protected abstract bool GetValidationTransactions(ref TransactionQueue TValidation, ref ITransactionCallback TCallback);

        /// <summary>
        /// The override fills TUpload; PerformUpload wraps whatever it leaves, even an empty queue,
        /// in a HIGHEST priority block. TCallback starts as this object.
        /// </summary>
        protected abstract void GetUploadTransactions(ref TransactionQueue TUpload, ref ITransactionCallback TCallback);

        /// <summary>
        /// Counterpart for download, used by PerformDownload in the same way.
        /// </summary>
        protected abstract void GetDownloadTransactions(ref TransactionQueue TDownload, ref ITransactionCallback TCallback);


        /// <summary>
        /// This Method raises the event: OnOnlineStateChanged
        /// In general, the overriden method should check the
        /// result of the communication response, and if true:
        /// 
        /// <code>
        ///  protected virtual bool HandleIFdtCommunicationEvent_OnAbort(string response)
        ///  {
        ///   if(DTMModule != null)
        ///      DTMModule.Events.OnOnlineStateChanged();
        ///      
        ///   return true;
        ///  }
        /// </code>
        /// </summary>
        /// <param name="response">The original response text from the abort event</param>
        protected virtual bool HandleIFdtCommunicationEvent_OnAbort(string response)
        {
            // The base version does nothing, and OnAbort ignores the value returned.
            return true;
        }


        /// <summary>
        /// Function for the DTM to perform actions when the OnConnectResponse event
        /// from the parent DTM Communication layer is called.
        /// 
        /// <para> 
        /// At this point the connect response is parsed and if the connect was successful:
        /// 
        /// (IF VALIDATE AFTER CONNECT: The validate transactions are generated)
        /// The communication object state are changed to GOINGONLINE
        /// -> This will cause tranactions due to user actions to be queued
        /// The IDtmChannel::OpenResponse is called for the VALIDATION channel.
        /// -> The property object is cleared, when this method returnes, and in this process
        /// vital properties, e.g. the DeviceType could be lost!
        /// (IF VALIDATE AFTER CONNECT: The DTM is changed to state ONLINEVALIDATING and the validate block is sent)
        /// or
        /// (IF NOT VALIDATE AFTER CONNECT: The DTM is set to state ONLINE and the DisconnectRequest method is called)
        /// 
        /// Then:
        /// The IDtmComm::OnOnlineStateChanged event is raised to signal that the current session
        /// is online.
        /// </para>
        /// </summary>
        /// <param name="TInfo"> The object containing all relevant information about the connect response</param>
        /// <returns>True if the method executed as expected, otherwise false.</returns>
        protected virtual bool HandleIFdtCommunicationEvent_OnConnectResponse(BaseTransactionInfo TInfo)
        {
            // Returning false from an override makes PerformOnConnectResponse treat a successfully
            // parsed connect as failed: the state goes back to COMMUNICATIONSET and queued jobs
            // fail with NO_CONNECTION.
            return true;
        }

        /// <summary>
        /// Receives the parsed disconnect result. Its return value, not bSuccess, decides in
        /// PerformOnDisconnectResponse whether the DTM goes offline (true) or back to ONLINE
        /// (false).
        /// </summary>
        protected virtual bool HandleIFdtCommunicationEvent_OnDisconnectResponse(bool bSuccess, string response)
        {
            // The base version returns true whatever bSuccess is, so with it every unregistered
            // disconnect response takes the DTM offline.
            return true;
        }


        /// <summary>
        /// Creates a new connect request based.
        /// Uses the pure virtual methods: 
        /// <code>
        /// XMLConverter.ConnectRequest()
        /// XMLConverter.ProtocolId()
        /// </code>
        /// Also important: The fieldbus property must be correctly set in the DTM.
        /// </summary>
        /// <returns>True if the connect request was accepted, otherwise false.</returns>
        public sealed override bool ConnectRequest()
        {
            // The frame comes from the converter; the state checks are made in
            // ConnectRequest(string).
            return ConnectRequest(XMLConverter.ConnectRequest());
        }


        /// <summary>
        /// Creates a new disconnect request based on the parameter.
        /// Uses the main fieldbus-brigde object.
        /// </summary>
        /// <seealso cref=" ConnectRequest()"/>
        /// <returns>True if the disconnect request was accepted, otherwise false.</returns>
        public sealed override bool DisconnectRequest()
        {
			// With PerformTransactionsOnDisconnect set, TriggerNextJob decides. It returns false
			// when its release path already sent the disconnect or when an inline pass sent
			// nothing, and a disconnect is then attempted here. In async mode it returns true
			// unless the release path ran, so no disconnect is sent from here.
			bool bResult = true;
            Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "DisconnectRequest called");

			if(Configuration.PerformTransactionsOnDisconnect == false)
			{
				bResult = DisconnectRequest(XMLConverter.DisconnectRequest());
			}
			else
			{
                if (TriggerNextJob() == false)
				{
                    // If TriggerNextJob already sent the disconnect on its release path, the state
                    // is now GOINGOFFLINE and the call below returns false without sending again.
                    Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "TriggerNext returned false. Disconnecting...");
					// No more jobs to do. Do the scrambling Disconnect...
					bResult = DisconnectRequest(XMLConverter.DisconnectRequest());
				}
				else
				{
                    Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "TriggerNext returned true, Must wait...");
					// No reason to Disconnect... triggernext function will Disconnect when finished with the jobs...
					// Do nothing in this function...
				}
			}

            return bResult;
        }


        /// <summary>
        /// Creates a new disconnect request based on the parameter.
        /// Uses the callback interface param.Callback as destination for the response.
        /// </summary>
        /// <seealso cref=" ConnectRequest(BaseTransactionInfo TInfo)"/>
        /// <param name="TInfo">The disconnect request</param>
        /// <returns>True if the disconnect request was accepted, otherwise false.</returns>
        public sealed override bool DisconnectRequest(BaseTransactionInfo TInfo)
        {
            // Handles only channel disconnects; a TInfo without a channel sends nothing and
            // returns false. The id is registered before the parent call so a response arriving
            // during the call can be routed back to the channel; Hashtable.Add throws if the same
            // id is already registered.
            bool bRetValue = false;

            lock (this)
            {
                if (TInfo.Channel != null)
                {
                    // Add to the list of pending disconnect requests
                    _PendingDisconnectRequests.Add(TInfo.InvokeID.ToLower(), TInfo);

                    try
                    {
                        bRetValue = _FdtCommunication.DisconnectRequest(TInfo.InvokeID.ToLower(), TInfo.FieldbusFrameRequest);
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.FDT, "Exception in DisconnectRequest call to parent DTM", e);
                        bRetValue = false;
                    }
                }
            }
            return bRetValue;
        }
        #endregion Virtual methods to override in device-specific class



		#region Protected methods142
        /// <summary>
        /// Starts the library's own connection, only from COMMUNICATIONSET and only when no
        /// communication release is signalled or under way; otherwise it returns false without
        /// sending. A fresh lower-cased GUID is the invoke id, registered before the parent call so
        /// the queued response can find it.
        /// </summary>
        internal virtual bool ConnectRequest(string FieldbusFrame)
        {
            Tracer.TraceIn();

            bool Result = false;

            if ((DTMModule != null) && 
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET) &&
                (DTMModule.ReleaseCommSignaled == false) &&
                (DTMModule.ReleasingComm == false))
            {
                // Set before the call so that a response handled inside it can tell it arrived
                // before the caller's own state change; see _bCheckDirectResponse.
                _bCheckDirectResponse = true;
                string InvokeId = System.Guid.NewGuid().ToString().ToLower();

                _PendingConnectRequests.Add(InvokeId, new BaseTransactionInfo(InvokeId, FieldbusFrame));

                if (Tracer.IsEnabled == true)
                {
                    Tracer.Trace(TRACE_MODULE.FDT | TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS,
                        "Sending ConnectRequest: " + InvokeId);
                    Tracer.Trace(TRACE_MODULE.FDT | TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.AVERAGED,
                        FieldbusFrame);
                }
                try
                {
                    // DTMModule, not this object, is passed to the parent as the event sink for
                    // this connection.
                    Result = _FdtCommunication.ConnectRequest((IFdtCommunicationEvents)DTMModule,
                        InvokeId, XMLConverter.ProtocolId(), FieldbusFrame);
                }
                catch (Exception e)
                {
                    Tracer.Exception(TRACE_MODULE.FDT, "Exception in ConnectRequest call to parent DTM", e);
                    Result = false;
                }

                if (Result == false)
                {
                    if (Tracer.IsEnabled == true)
                    {
                        Tracer.Trace(TRACE_MODULE.FDT | TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.AVERAGED,
                            "ConnectRequest rejected" + InvokeId);
                    }
                    // A refused connect is forgotten and the state stays COMMUNICATIONSET.
                    _PendingConnectRequests.Remove(InvokeId);
                }
                else
                {
                    // Still set means no response was handled during the call, so the state moves
                    // to GOINGONLINE now. If the response was already handled, the flag is false
                    // and the state it reached is left alone.
                    if (_bCheckDirectResponse)
                    {
                        _bCheckDirectResponse = false;
                        DTMModule.SetState(CWBaseDefinitions.FDT_STATE.GOINGONLINE);
                    }
                }
            }
            Tracer.TraceOut();
            return Result;
        }

        /// <summary>
        /// Two cases. A TInfo with a channel is a channel connect, sent in any DTM state and
        /// without any state change. A TInfo without a channel behaves like ConnectRequest(string),
        /// with the caller's invoke id and frame. With DTMModule null nothing is sent and false is
        /// returned.
        /// </summary>
        public override bool ConnectRequest(BaseTransactionInfo TInfo)
        {
            bool Result = false;

            if (DTMModule != null)
            {
                if ((TInfo.Channel != null) &&
                    (DTMModule.ReleaseCommSignaled == false) &&
                    (DTMModule.ReleasingComm == false))
                {
                    // Keyed lower-cased to match the lookup in PerformOnConnectResponse, which
                    // hands the response to TInfo.Channel.
                    _PendingConnectRequests.Add(TInfo.InvokeID.ToLower(), TInfo);
                    if (Tracer.IsEnabled == true)
                    {
                        Tracer.Trace(TRACE_MODULE.FDT | TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS,
                            "Sending ConnectRequest: " + TInfo.InvokeID.ToLower());
                        Tracer.Trace(TRACE_MODULE.FDT | TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.AVERAGED,
                            TInfo.FieldbusFrameRequest);
                    }
                    try
                    {
                        Result = _FdtCommunication.ConnectRequest((IFdtCommunicationEvents)DTMModule,
                            TInfo.InvokeID.ToLower(), XMLConverter.ProtocolId(), TInfo.FieldbusFrameRequest);
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.FDT, "Exception in ConnectRequest call to parent DTM", e);
                        Result = false;
                    }
                }
                else if ((DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET) &&
                        (DTMModule.ReleaseCommSignaled == false) &&
                        (DTMModule.ReleasingComm == false))
                {
                    _bCheckDirectResponse = true;

                    _PendingConnectRequests.Add(TInfo.InvokeID.ToLower(), TInfo);
                    if (Tracer.IsEnabled == true)
                    {
                        Tracer.Trace(TRACE_MODULE.FDT | TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS,
                            "Sending ConnectRequest: " + TInfo.InvokeID.ToLower());
                        Tracer.Trace(TRACE_MODULE.FDT | TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.AVERAGED,
                            TInfo.FieldbusFrameRequest);
                    }
                    try
                    {
                        Result = _FdtCommunication.ConnectRequest((IFdtCommunicationEvents)DTMModule,
                            TInfo.InvokeID.ToLower(), XMLConverter.ProtocolId(), TInfo.FieldbusFrameRequest);
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.FDT, "Exception in ConnectRequest call to parent DTM", e);
                        Result = false;
                    }

                    if (Result == false)
                    {
                        if (Tracer.IsEnabled == true)
                        {
                            Tracer.Trace(TRACE_MODULE.FDT | TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS,
                                "ConnectRequest rejected" + TInfo.InvokeID.ToLower());
                        }
                        _PendingConnectRequests.Remove(TInfo.InvokeID.ToLower());
                    }
                    else
                    {
                        if (_bCheckDirectResponse)
                        {
                            _bCheckDirectResponse = false;
                            DTMModule.SetState(CWBaseDefinitions.FDT_STATE.GOINGONLINE);
                        }
                    }
                }
            }
            return Result;
        }



        /// <summary>
        /// Ends the library's own connection. Only from ONLINE or ONLINE_VALIDATING does it move to
        /// GOINGOFFLINE and send; in any other state nothing is sent and false is returned. The
        /// invoke id is not registered, so the response is handled as an unregistered disconnect in
        /// PerformOnDisconnectResponse.
        /// </summary>
        internal bool DisconnectRequest(string FieldbusFrame)
        {
            bool ret = false;
            string invokeId;

            lock (_DisconnectRequestLock)
            {
                if ((DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE)
                    || (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING))
                {
                    
                    if ((DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE) 
                        || (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING))
                    {
                        // Set before the parent call so that a response processed while the call
                        // is still running finds GOINGOFFLINE and no error is traced for it.
                        DTMModule.SetState(CWBaseDefinitions.FDT_STATE.GOINGOFFLINE);
                    }

                    invokeId = System.Guid.NewGuid().ToString().ToLower();

                    if (Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.FDT | TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS,
                            "Sending DisconnectRequest: " + invokeId);
                        Tracer.Trace(TRACE_MODULE.FDT | TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.AVERAGED,
                            FieldbusFrame);
                    }
                    try
                    {
                        ret = _FdtCommunication.DisconnectRequest(invokeId, FieldbusFrame);
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.FDT, "Exception in DisconnectRequest call to parent DTM", e);
                        ret = false;
                    }

                    if (ret == false)
                    {
                        if (Tracer.IsEnabled)
                        {
                            Tracer.Trace(TRACE_MODULE.FDT | TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS,
                                "ConnectRequest rejected" + invokeId);
                        }
                        // A refused disconnect returns to ONLINE, also when the DTM had been
                        // ONLINE_VALIDATING; the state is restored only if nothing else changed it
                        // during the call.
                        if (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.GOINGOFFLINE)
                        {
                            DTMModule.SetState(CWBaseDefinitions.FDT_STATE.ONLINE);
                        }
                    }
                }
            }
            return ret;
        }
        #endregion Protected methods



        #region Private methods


        /// <summary>
        /// Creates and returns a default validation transactiionBlock
        /// that contains the required validation transactions.
        /// Transactions are not yet performed.
        /// </summary>
        private TransactionBlock PerformValidation()
        {
            Tracer.TraceIn();

            // The default callback is this object; GetValidationTransactions may swap it.
            ITransactionCallback Callback = this;

            TransactionQueue TQueue = new TransactionQueue();

            TransactionBlock tBlock = null;

			bool bRC = GetValidationTransactions(ref TQueue, ref Callback);

			// False from the override means no block is built; TransactionRequest(null) then
			// returns false and no validation runs.
			if(bRC == true)
			{
                // Validation runs at HIGH priority under a fresh GUID and with an empty progress
                // label.
                tBlock = new TransactionBlock(TQueue, Callback, CWBaseDefinitions.TRANSACTION_TYPE.VALIDATE,
											CWBaseDefinitions.TRANSACTION_PRIORITY.HIGH, CWBaseDefinitions.TBLOCK_ATTRIBUTES.NOTHING, System.Guid.NewGuid().ToString(), "");
			}

            Tracer.TraceOut();
            return tBlock;
        }

        /// <summary>
        /// Handles a download request according to the DTM state. From COMMUNICATIONSET it connects
        /// and keeps the invoke id; from GOINGONLINE or ONLINE_VALIDATING it only keeps the id;
        /// from ONLINE it queues the download block at once. Any other state returns false.
        /// </summary>
        protected override bool HandleIDtmOnlineParameter_DownloadRequest(string invokeId, string parameterPath)
        {
            // Table for calling function based on the current state
            bool retValue = true;

            switch (DTMModule.CurrentState)
            {
                case CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET:
                    {
                        // Stored before connecting. When a successful validation block finishes,
                        // PerformNextJob builds the download block from this id, and
                        // CancelUpDownload reports it failed if the link drops first.
                        this.DownloadRequestInvokeId = invokeId;
                        retValue = ConnectRequest();
                        if (retValue == false)
                        {
                            this.DownloadRequestInvokeId = "";
                            this.DownloadRequestFailed(invokeId, parameterPath);
                            this.DTMModule.Events.OnDownloadFinished(invokeId, false);
                            retValue = true; // This call should not return false, it would cause the DTM-progress panel to hang.
                        }
                        break;
                    }

                // A connect is already in progress, so only the id is kept for PerformNextJob to
                // pick up after validation.
                case CWBaseDefinitions.FDT_STATE.GOINGONLINE:
                case CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING:
                    {
                        DownloadRequestInvokeId = invokeId;
                        break;
                    }

                case CWBaseDefinitions.FDT_STATE.ONLINE:
                    {
                        /*
                         * Create the download TBlock and request it
                         * Automatically performed for a single dtm-operation, note though
                         * that the device must be online and FDT must be in state online.
                         */
                        TransactionRequest(PerformDownload(invokeId));
                        break;
                    }

                default:
                    retValue = false;
                    break;
            }
            return retValue;
        }



        /// <summary>
        /// Creates and returns a default download transactiionBlock
        /// that contains the required download transactions.
        /// Transactions are not yet performed.
        /// </summary>
        /// <seealso cref=" BaseDTMSettings.WriteSettings()"/>
		private TransactionBlock PerformDownload(string invokeId)
		{
            Tracer.TraceIn();

            // Available classes to process transactions...
            ITransactionCallback Callback = this;
            // The callback starts as this object and may be replaced by GetDownloadTransactions
            // before the block is built.
            TransactionQueue TQueue = new TransactionQueue();

            GetDownloadTransactions(ref TQueue, ref Callback);

			// HIGHEST priority and the request's own invoke id, so progress and OnDownloadFinished
			// carry the id the caller gave; the label is what the progress display shows.
			TransactionBlock tBlock 
				= new TransactionBlock(TQueue, Callback, CWBaseDefinitions.TRANSACTION_TYPE.DOWNLOAD, 
										CWBaseDefinitions.TRANSACTION_PRIORITY.HIGHEST, CWBaseDefinitions.TBLOCK_ATTRIBUTES.NOTHING, invokeId, "Download");
            Tracer.TraceOut();

			return tBlock;
		}



		/// <summary>
		/// Mirrors the download handler: connect and keep the id from COMMUNICATIONSET, keep only
		/// the id while connecting or validating, queue the upload block when ONLINE, and return
		/// false from any other state. A failed connect is reported through UploadRequestFailed and
		/// OnUploadFinished and still returns true.
		/// </summary>
		protected override bool HandleIDtmOnlineParameter_UploadRequest(string invokeId, string parameterPath)
		{
			// Table for calling function based on the current state
			bool retValue = true;
			switch (DTMModule.CurrentState)
			{
				case CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET:
                    {
                        this.UploadRequestInvokeId = invokeId;
                        retValue = ConnectRequest();
                        if (retValue == false)
                        {
                            this.UploadRequestInvokeId = "";
                            this.UploadRequestFailed(invokeId, parameterPath);
                            DTMModule.Events.OnUploadFinished(invokeId, false);
                            retValue = true; // This call should not return false, it would cause the DTM-progress panel to hang.
                        }
                        break;
                    }

				case CWBaseDefinitions.FDT_STATE.GOINGONLINE:
				case CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING:
					{
                        // Will start the upload after the connect response is received...
                        this.UploadRequestInvokeId = invokeId;

						break;
					}

				case CWBaseDefinitions.FDT_STATE.ONLINE:
				{
					/*
					 * Create the upload TBlock and request it
					 * Automatically performed in a single dtm-operation.
					 */
					TransactionRequest(PerformUpload(invokeId)); 

					break;
				}

				default:
					retValue = false;
					break;
			}
			return retValue;
		}



		
		/// <summary>
		/// Creates and returns a default upload transactiionBlock
		/// that contains the required upload transactions.
		/// Transactions are not yet performed.
		/// </summary>
		/// <seealso cref=" BaseDTMSettings.ReadSettings()"/>
		private TransactionBlock PerformUpload(string invokeId)
		{
            Tracer.TraceIn();
			// Available classes to process transactions...
			ITransactionCallback Callback = this;
			TransactionQueue TQueue = new TransactionQueue();

			GetUploadTransactions(ref TQueue, ref Callback);				

			// Built the same way as the download block but typed UPLOAD with its own label.
			TransactionBlock tBlock 
				= new TransactionBlock(TQueue, Callback, 
						CWBaseDefinitions.TRANSACTION_TYPE.UPLOAD, CWBaseDefinitions.TRANSACTION_PRIORITY.HIGHEST, CWBaseDefinitions.TBLOCK_ATTRIBUTES.NOTHING, invokeId, "Upload");

            Tracer.TraceOut();
			return tBlock;
		}


        /// <summary>
        /// Cancels by invoke id, checking the running block first and the waiting table second; at
        /// most one of them is cancelled. Returns true when a block was found.
        /// </summary>
        protected override bool HandleIDtmOnlineParameter_CancelAction(string invokeId)
		{
            bool retValue = false;

            Tracer.TraceIn();
            lock (this._PendingTransactions.SyncRoot)
			{
                // For the running block the queue is emptied so no further transaction is sent,
                // while transactions already pending still get their responses; BlockResult FALSE
                // makes PerformNextJob report an upload or download as failed when it retires the
                // block.
                if ((_CurrentTransactionBlock != null) &&
                    (_CurrentTransactionBlock.InvokeId == invokeId))
				{
                    _CurrentTransactionBlock.BlockResult = BLOCK_RESULT.FALSE;
                    _CurrentTransactionBlock.SetCurrentState = CWBaseDefinitions.TBLOCK_STATE.CANCELLED;
                    _CurrentTransactionBlock.Transactions.Clear();
                    retValue = true;
				}
                else if (this._htWaitingTransactionBlocks.Contains(invokeId))
				{
                    // A waiting block is marked and dropped from the table; its transactions are
                    // left in its own queue.
                    TransactionBlock tBlock = (TransactionBlock) this._htWaitingTransactionBlocks[invokeId];
                    tBlock.BlockResult = BLOCK_RESULT.FALSE;
                    tBlock.SetCurrentState = CWBaseDefinitions.TBLOCK_STATE.CANCELLED;
                    this._htWaitingTransactionBlocks.Remove(invokeId);
                    retValue = true;
				}
			}
            if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.DTM1, TRACE_LEVEL.ALWAYS,
                    "HandleIDtmOnlineParameter_CancelAction return: " + retValue.ToString());
            }
            Tracer.TraceOut();
			return retValue;
		}


		#endregion Private methods



		#region Public Methods
		/// <summary>
		/// These four overloads wrap a single transaction in a one-item queue with a fresh GUID as
		/// block id and STANDARD type; they differ only in callback (this object by default) and
		/// priority (NORMAL by default).
		/// </summary>
		public override bool TransactionRequest(BaseTransactionInfo TransInfo)
		{
            return (this.TransactionRequest(new TransactionQueue(TransInfo), (ITransactionCallback) this,
									CWBaseDefinitions.TRANSACTION_PRIORITY.NORMAL,
									CWBaseDefinitions.TRANSACTION_TYPE.STANDARD, System.Guid.NewGuid().ToString(), null));
		}



        public override bool TransactionRequest(BaseTransactionInfo TransInfo, ITransactionCallback pCallback)
		{
			return (this.TransactionRequest(new TransactionQueue(TransInfo), pCallback, 
				                            CWBaseDefinitions.TRANSACTION_PRIORITY.NORMAL, CWBaseDefinitions.TRANSACTION_TYPE.STANDARD, 
											System.Guid.NewGuid().ToString(), null));
		}



        public override bool TransactionRequest(BaseTransactionInfo TransInfo, ITransactionCallback pCallback, 
																		CWBaseDefinitions.TRANSACTION_PRIORITY nPriority)
		{
			return (this.TransactionRequest(new TransactionQueue(TransInfo), pCallback, 
				                            nPriority, CWBaseDefinitions.TRANSACTION_TYPE.STANDARD,
                                            System.Guid.NewGuid().ToString(), null));
		}



		public override bool TransactionRequest(BaseTransactionInfo TInfo, CWBaseDefinitions.TRANSACTION_PRIORITY nPriority)
		{
			return (this.TransactionRequest(new TransactionQueue(TInfo), (ITransactionCallback) this,
				nPriority, CWBaseDefinitions.TRANSACTION_TYPE.STANDARD, System.Guid.NewGuid().ToString(), null));
		}


		/// <summary>
		/// Sends a whole queue of transactions at NORMAL priority with this object as callback,
		/// under the caller's id and label.
		/// </summary>
		public override bool TransactionRequest(TransactionQueue TInfos, CWBaseDefinitions.TRANSACTION_TYPE type, string invokeId,
											string strProgressLabel)
		{
			return (this.TransactionRequest(TInfos, (ITransactionCallback) this,
					CWBaseDefinitions.TRANSACTION_PRIORITY.NORMAL, type, invokeId, strProgressLabel));
		}


        /// <summary>
        /// Every overload ends here; the block is built with attribute NOTHING and passed to
        /// TransactionRequest(TransactionBlock).
        /// </summary>
        public override bool TransactionRequest(TransactionQueue TInfos, ITransactionCallback pCallback,
            CWBaseDefinitions.TRANSACTION_PRIORITY nPriority, CWBaseDefinitions.TRANSACTION_TYPE type, string invokeId, string strProgressLabel)
        {
            return (this.TransactionRequest(new TransactionBlock(TInfos, pCallback, type, nPriority, CWBaseDefinitions.TBLOCK_ATTRIBUTES.NOTHING,
                                                        invokeId, strProgressLabel)));
        }


		/// <summary>
		/// This method adds a new transactionblock to the queue of tranactionblocks waiting to be transmitted.
		/// If the FDT state is set to ONLINE or ONLINEVALIDATION then the performnextjob method is called
		/// to begin performing the transactionblocks in the queue.
		/// If the FDT state is set to COMMUNICATIONSET then a connect request is automatically issued
		/// (via. a call to ConnectRequest), and the GoingOnline state is set.
		/// </summary>
		/// <param name="TBlock">The transactionblock to be added to the queue</param>
		/// <returns>true if the transactionblock was accepted</returns>
		public override bool TransactionRequest(TransactionBlock TBlock)
		{
            // A null block, or a DTM state that TransactionRequestAllowed rejects, returns false
            // at once without triggering any job.
            bool retValue = ((TBlock != null) && TransactionRequestAllowed());

            if (retValue == true)
            {
                // Check if we are in state Online or Connecting
                lock (this._PendingTransactions.SyncRoot)
                {

                    // Add transaction to list of pending transaction
                    if (Tracer.IsEnabled)
                        Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS, "Adding new TBlock [Id:" + TBlock.InvokeId + "]");

                    // Hashtable.Add throws on a duplicate key, so each block needs an invoke id
                    // that is not already waiting; the GUID-based overloads provide one.
                    this._htWaitingTransactionBlocks.Add(TBlock.InvokeId, TBlock);

                    // A block with no transactions is FINISHED from the start; PerformNextJob then
                    // retires it on first sight and fires its finished event with its current
                    // BlockResult.
                    if (TBlock.Transactions.Count > 0)
                    {
                        TBlock.SetCurrentState = CWBaseDefinitions.TBLOCK_STATE.WAITING;
                    }
                    else
                    {
                        TBlock.SetCurrentState = CWBaseDefinitions.TBLOCK_STATE.FINISHED;
                    }
                    if (Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS, "Setting BlockState [Id:"
                            + TBlock.InvokeId + "] [NewState:" + TBlock.CurrentState + "]");
                    }

                    // Adding while COMMUNICATIONSET starts the library connect; the block stays
                    // queued and runs once PerformOnConnectResponse reaches ONLINE or
                    // ONLINE_VALIDATING and triggers the next job.
                    if (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET)
                    {
                        // Connect, new communication reference must be connected to parent DTM
                        retValue = ConnectRequest();
                    }

                    if (retValue == true)
                    {
                        // Special case for validation blocks
                        if ((DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING)
                            && (TBlock.Type == CWBaseDefinitions.TRANSACTION_TYPE.VALIDATE))
                        {
                            // During validation the validation block skips the priority queues and
                            // becomes the running block at once, so ordinary blocks queued
                            // meanwhile wait behind it.
                            _CurrentTransactionBlock = TBlock;
                        }
                        else
                        {
                            // Only the id goes into the queue for the block's priority; the block
                            // itself stays in the table.
                            _queueWaitingTransactionBlocks[(int)TBlock.Priority].Enqueue(TBlock.InvokeId);
                        }
                    }
                    else
                    {
                        // A refused connect drops the block again and the caller gets false.
                        _htWaitingTransactionBlocks.Remove(TBlock.InvokeId);
                    }
                }
                // Triggered even when the connect was refused, so the release-disconnect check and
                // the dispatcher still get a turn.
                TriggerNextJob();
            }
            return retValue;
		}


		/// <summary>
		/// Unlike the cancel-action handler, both the waiting table and the running block are
		/// checked, so the same id can be cancelled in both places. The running block is not marked
		/// CANCELLED here; only its queue is emptied and its result set to FALSE.
		/// </summary>
		public override bool TransactionBlockCancel(string invokeId)
		{
			bool retValue = false;

			lock (this._PendingTransactions.SyncRoot)
			{
				if (this._htWaitingTransactionBlocks.Contains(invokeId))
				{
					TransactionBlock tBlock = (TransactionBlock) this._htWaitingTransactionBlocks[invokeId];
					tBlock.SetCurrentState = CWBaseDefinitions.TBLOCK_STATE.CANCELLED;

					if(Tracer.IsEnabled)
					{
                        Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, "Setting BlockState [Id:"
							+ tBlock.InvokeId + "] [NewState:" + tBlock.CurrentState + "]");
					}

					this._htWaitingTransactionBlocks.Remove(invokeId);

					retValue = true;
				}

				if ((this._CurrentTransactionBlock != null) && (this._CurrentTransactionBlock.InvokeId == invokeId))
				{
                    this._CurrentTransactionBlock.BlockResult = BLOCK_RESULT.FALSE;
					this._CurrentTransactionBlock.Transactions.Clear();

					retValue = true;
				}
			}

			return retValue;
		}

        /// <summary>
        /// Replaces the limits in priority order: the first value goes to index 0, the next to
        /// index 1 and so on. Values beyond COUNT are ignored and limits not given keep their
        /// value; passing only 5, for example, sets index 0 to 5 and leaves the rest at 3.
        /// </summary>
        public void SetPriorityQueueLimit(params uint[] iPriorityQueueMaximum)
		{
			int index = 0;
			foreach(uint i in iPriorityQueueMaximum)
			{
				if(index < (int)CWBaseDefinitions.TRANSACTION_PRIORITY.COUNT)
				{
					_PriorityQueueLimit[index] = i;
					index++;
				}
			}
		}

        /// <summary>
        /// Starts one dispatching pass and reports whether work may still be running. When a
        /// release is signalled and no block waits and no transaction is pending, it sends the
        /// library disconnect instead and returns false. In async mode it returns true as soon as
        /// the pass is scheduled; inline it returns PerformNextJob's result, true only when a
        /// transaction was sent.
        /// </summary>
        private bool TriggerNextJob()
        {
            bool bRetValue = false;

            Tracer.TraceIn();

            if ((DTMModule.ReleaseCommSignaled == true) && (_htWaitingTransactionBlocks.Count == 0) && (_PendingTransactions.Count == 0))
            {
                DisconnectRequest(XMLConverter.DisconnectRequest());
            }
            else if (_bAsyncMode == true)
            {
                // PerformNextJob receives level 0, the same entry level as an inline call.
                object[] prms = new object[1];
                prms[0] = 0;
                _Asynchronizer.BeginInvoke(_AsyncPerformNextJob, prms);
                bRetValue = true;
            }
            else
            {
                bRetValue = PerformNextJob(0);
            }
            Tracer.TraceOut();

            return bRetValue;
        }

        /// <summary>
        /// Accepts new transactions while connected, validating or connecting. From
        /// COMMUNICATIONSET it accepts only when DirectConnect is off and no release is under way,
        /// because accepting there makes TransactionRequest open the connection. A signalled
        /// release or a null DTMModule refuses.
        /// </summary>
        private bool TransactionRequestAllowed()
        {
            bool bRetValue = false;

            if ((DTMModule != null) &&
                (DTMModule.ReleaseCommSignaled == false) &&
                ((DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.GOINGONLINE) ||
                ((this.Configuration.DirectConnect == false) &&
                 (DTMModule.ReleasingComm == false) &&
                 (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET))))
            {
                bRetValue = true;
            }
            return bRetValue;
        }

		/// <summary>
		/// With room under MaxPendingJobs and the DTM ONLINE or ONLINE_VALIDATING, it picks or
		/// keeps the running block, then either sends that block's next transaction or, when the
		/// block's queue is empty and it may be retired, fires the block's completion events and
		/// recurses to start the next block. Returns true only when a transaction was handed to the
		/// parent successfully. All of it runs under lock(this), so one thread dispatches at a
		/// time.
		/// </summary>
		private bool PerformNextJob(int nLevel)
		{
            Tracer.TraceIn();

            if (Tracer.IsEnabled == true)
                Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS, "Entering PerformNextJob [Level:" + nLevel + "]");

            bool bRetValue = false;

			bool bFull = true;
			bool bOptimizingNeeded = false;
            bool bRevalidateForDownload = false;

            BaseTransactionInfo TInfo = null;

            lock (this)
            {
                // Example: the depth starts at 0; an entry with level 0 raises it to 1, and its
                // own recursive call with level 1 passes because 1 <= 1 and raises it to 2. A
                // callback that triggers an inline PerformNextJob(0) on the same thread during the
                // pass sees 1 > 0 and returns false at once, leaving the outer pass to continue.
                if (this._PerformNextJobRecursionLevel <= nLevel)
                {
                    this._PerformNextJobRecursionLevel++;

                    object syncRoot = null;
                    lock (syncRoot = this._PendingTransactions.SyncRoot)
                    {
                        // Example: with MaxPendingJobs 4 and four transactions awaiting responses,
                        // the pass sends nothing; the next OnTransactionResponse removes one entry
                        // and triggers another pass.
                        bFull = (this._PendingTransactions.Count >= Configuration.MaxPendingJobs);
                    }

                    // Allowing to send more jobs?
                    if (bFull == false)
                    {
                        // New transactions found?
                        TInfo = null;

                        // Searching for a transaction in states Online or Validation
                        if ((DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE)
                            || (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING))
                        {
                            lock (syncRoot = this._PendingTransactions.SyncRoot)
                            {
                                if (this._CurrentTransactionBlock == null)
                                {
                                    if (Tracer.IsEnabled == true)
                                        Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS, "CurrentBlock is NULL -> Searching for new TBlock");

                                    // The running block is replaced only after it has been set to
                                    // null; RUNNING is set only when a new block is found.
                                    this._CurrentTransactionBlock = GetNextTransactionBlock(0);

                                    if (this._CurrentTransactionBlock != null)
                                    {
                                        if (Tracer.IsEnabled == true)
                                            Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS, "Found new TBlock [Id:" 
                                                + this._CurrentTransactionBlock.InvokeId + "]");

                                        this._CurrentTransactionBlock.SetCurrentState = CWBaseDefinitions.TBLOCK_STATE.RUNNING;

                                        if (Tracer.IsEnabled)
                                        {
                                            Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS, "Setting BlockState [Id:"
                                                + this._CurrentTransactionBlock.InvokeId + "] [NewState:"
                                                + this._CurrentTransactionBlock.CurrentState + "]");
                                        }
                                    }
                                }
                                if (this._CurrentTransactionBlock != null)
                                {
                                    if (this._CurrentTransactionBlock.Transactions.Count > 0)
                                    {
                                        if (Tracer.IsEnabled == true)
                                        {
                                            Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS,
                                                "JobQueue of TBlock is NOT empty [BlockId:"
                                                + this._CurrentTransactionBlock.InvokeId + "]");

                                            Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS,
                                                "Dequeuing next job [BlockId:"
                                                + this._CurrentTransactionBlock.InvokeId + "]");
                                        }

                                        // One transaction per pass; the next one goes out on the
                                        // following trigger, usually the response to this one.
                                        TInfo = (BaseTransactionInfo)this._CurrentTransactionBlock.Transactions.Dequeue();

                                        if (this._CurrentTransactionBlock.ShowProgress)
                                        {
											// Percent done counts dequeued transactions. Example:
											// a block of 4 with 3 left after this dequeue gives (4
											// - 3) * 100 / 4 = 25.
											DTMModule.Events.OnProgress(this._CurrentTransactionBlock.ProgressLabel,(short) ((this._CurrentTransactionBlock.NumberOfTransactions - this._CurrentTransactionBlock.Transactions.Count) * 100 / this._CurrentTransactionBlock.NumberOfTransactions), true);
                                        }

                                        bRetValue = (TInfo != null);
                                    }					// Is there special "WAIT_UNTIL_FINISHED" attributes for the current block? Then ignore this rule for finishing blocks.
                                    else if ((_CurrentTransactionBlock.Attributes != CWBaseDefinitions.TBLOCK_ATTRIBUTES.WAIT_UNTIL_FINISHED) || (this._CurrentTransactionBlock.CurrentState == CWBaseDefinitions.TBLOCK_STATE.FINISHED))
                                    {
                                        // Queue empty and the block may be retired. A block
                                        // without WAIT_UNTIL_FINISHED retires as soon as its last
                                        // transaction is sent, even with responses still
                                        // outstanding, while a WAIT_UNTIL_FINISHED block waits
                                        // until OnTransactionResponse has marked it FINISHED.
                                        if (Tracer.IsEnabled == true)
                                        {
                                            Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS,
                                                "JobQueue of TBlock is empty [BlockId:"
                                                + this._CurrentTransactionBlock.InvokeId + "]"
                                                + " [Type:" + _CurrentTransactionBlock.Type.ToString() + "]");
                                        }
                                        // Finished with the blockstate
                                        this._CurrentTransactionBlock.SetCurrentState = CWBaseDefinitions.TBLOCK_STATE.ZOMBIE;

                                        if (Tracer.IsEnabled)
                                        {
                                            Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS, "Setting BlockState [Id:"
                                                + this._CurrentTransactionBlock.InvokeId + "] [NewState:"
                                                + this._CurrentTransactionBlock.CurrentState + "]");
                                        }

                                        if (this._CurrentTransactionBlock.ShowProgress)
                                        {
											DTMModule.Events.OnProgress(this._CurrentTransactionBlock.ProgressLabel, 100, false);
                                        }

                                        // Completion events by block type. Download and upload
                                        // report BlockResult TRUE as success and FALSE as failure,
                                        // then clear the running block; any other result fires no
                                        // event but still clears it.
                                        switch (this._CurrentTransactionBlock.Type)
                                        {
                                            case CWBaseDefinitions.TRANSACTION_TYPE.DOWNLOAD:
                                                {
                                                    switch (_CurrentTransactionBlock.BlockResult)
                                                    {
                                                        case BLOCK_RESULT.TRUE:
                                                            {
                                                                // The event handler must clear the _Device and create a new one.
                                                                DTMModule.Events.OnDownloadFinished(this._CurrentTransactionBlock.InvokeId, true);
                                                                break;
                                                            }
                                                        case BLOCK_RESULT.FALSE:
                                                            {
                                                                DownloadRequestFailed(_CurrentTransactionBlock.InvokeId, "FDT");
                                                                DTMModule.Events.OnDownloadFinished(this._CurrentTransactionBlock.InvokeId, false);
                                                                break;
                                                            }
                                                    }
                                                    _CurrentTransactionBlock = null;
                                                    break;
                                                }

                                            case CWBaseDefinitions.TRANSACTION_TYPE.UPLOAD:
                                                {
                                                    switch (_CurrentTransactionBlock.BlockResult)
                                                    {
                                                        case BLOCK_RESULT.TRUE:
                                                            {
                                                                // The event handler must clear the _Device and create a new one.
                                                                DTMModule.Events.OnUploadFinished(this._CurrentTransactionBlock.InvokeId, true);
                                                                break;
                                                            }
                                                        case BLOCK_RESULT.FALSE:
                                                            {
                                                                UploadRequestFailed(_CurrentTransactionBlock.InvokeId, "FDT");
                                                                DTMModule.Events.OnUploadFinished(this._CurrentTransactionBlock.InvokeId, false);
                                                                break;
                                                            }
                                                    }
                                                    _CurrentTransactionBlock = null;
                                                    break;
                                                }

                                            // Handle the validation block option after connect
                                            case CWBaseDefinitions.TRANSACTION_TYPE.VALIDATE:
                                                {
                                                    // Successful validation: the DTM becomes ONLINE
                                                    // after the SyncRoot lock is left. A stored upload
                                                    // request is served first, and only when none exists
                                                    // is a stored download served; the new block becomes
                                                    // the running block directly, without the priority
                                                    // queues.
                                                    if (_CurrentTransactionBlock.BlockResult == BLOCK_RESULT.TRUE)
                                                    {
                                                        // Setting the state Online raises the OnOnlineStateChanged event...
                                                        bRevalidateForDownload = true;

                                                        // First look for upload request
                                                        if (UploadRequestInvokeId != "")
                                                        {
                                                            if (Tracer.IsEnabled == true)
                                                            {
                                                                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS,
                                                                    "Upload Requested, this._CurrentTransactionBlock [ID=" 
                                                                    + UploadRequestInvokeId + "]");
                                                            }
                                                            this._CurrentTransactionBlock = PerformUpload(UploadRequestInvokeId);
                                                            // Cleared so the same request is not served twice
                                                            // and CancelUpDownload no longer reports it.
                                                            UploadRequestInvokeId = "";
                                                        }
                                                            // Now look for download request
                                                        else if (DownloadRequestInvokeId != "")
                                                        {
                                                            if (Tracer.IsEnabled == true)
                                                            {
                                                                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS,
                                                                    "Download Requested, this._CurrentTransactionBlock. [ID="
                                                                    + DownloadRequestInvokeId + "]");
                                                            }
                                                            this._CurrentTransactionBlock = PerformDownload(DownloadRequestInvokeId);
                                                            DownloadRequestInvokeId = "";
                                                        }
                                                        else
                                                        {
                                                            this._CurrentTransactionBlock = null;
                                                        }
                                                    }
                                                    else if ((int)_CurrentTransactionBlock.BlockResult == 0)
                                                    {
                                                        // Validation result with numeric value 0: the
                                                        // running block is dropped, at most one stored
                                                        // request (upload first) is reported failed, and the
                                                        // disconnect is handed to ThreadUtil.FireAndForget
                                                        // instead of being called here inside the locks.
                                                        this._CurrentTransactionBlock = null;

                                                        // First look for upload request
                                                        if (UploadRequestInvokeId != "")
                                                        {
                                                            UploadRequestFailed(UploadRequestInvokeId, "FDT");
                                                            DTMModule.Events.OnUploadFinished(UploadRequestInvokeId, false);
                                                            UploadRequestInvokeId = "";
                                                        }
                                                            // Now look for download request
                                                        else if (DownloadRequestInvokeId != "")
                                                        {
                                                            DownloadRequestFailed(DownloadRequestInvokeId, "FDT");
                                                            DTMModule.Events.OnDownloadFinished(DownloadRequestInvokeId, false);
                                                            DownloadRequestInvokeId = "";
                                                        }

                                                        ThreadUtil.FireAndForget(_AsyncDisconnectRequest, null);
                                                    }
                                                    break;
                                                }

                                            // Any other block type, such as STANDARD, only clears
                                            // the running block.
                                            default:
                                                {
                                                    this._CurrentTransactionBlock = null;
                                                    break;
                                                }
                                        }
                                        // Set so that the pass recurses once below and starts the
                                        // next block without waiting for another trigger.
                                        bOptimizingNeeded = true;
                                    }
                                    // Is there special "WAIT_UNTIL_FINISHED" attributes for the current block
                                    else if (this._CurrentTransactionBlock.CurrentState == CWBaseDefinitions.TBLOCK_STATE.ZOMBIE)
                                    {
                                        // A retired block is still in place, so there is nothing
                                        // to send in this pass.
                                        if (Tracer.IsEnabled == true)
                                        {
                                            Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS,
                                                "No new Job: CurrentBlock is ZombieBlock [BlockId:"
                                                + this._CurrentTransactionBlock.InvokeId + "]");
                                        }
                                    }
                                    else
                                    {
                                        // WAIT_UNTIL_FINISHED block with responses outstanding:
                                        // the next block is held back until the last response
                                        // marks it FINISHED and triggers another pass.
                                        if (Tracer.IsEnabled == true)
                                        {
                                            Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS,
                                                "No new Job: JobQueue of TBlock is empty " + "but unfinished [BlockId:"
                                                + this._CurrentTransactionBlock.InvokeId + "]");
                                        }
                                    }
                                }
                            }
                            if (bRevalidateForDownload)
                            {
                                // Applied after the SyncRoot lock is released, while lock(this) is
                                // still held.
                                DTMModule.SetState(CWBaseDefinitions.FDT_STATE.ONLINE);
                            }
                            if (bOptimizingNeeded)
                            {
                                // Level + 1 passes the depth guard, so the next block's first
                                // transaction can be dispatched within this same call.
                                bOptimizingNeeded = PerformNextJob(nLevel + 1);
                            }
                        }
                        else
                        {
                            if (Tracer.IsEnabled == true)
                            {
                                Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS,
                                    "No new Job: Not in state Online or OnlineValidating");
                            }
                        }

                        // Send a pending transaction if any...
                        if (bRetValue == true)
                        {
                            // Add transaction to list of pending transaction
                            lock (syncRoot = this._PendingTransactions.SyncRoot)
                            {
                                DTMModule.ActiveX.TriggerCommunicationIcon();
                                // Registered before the parent call, so a response arriving while
                                // TransactionRequest is still running finds its entry.
                                // Hashtable.Add throws if this invoke id is already pending.
                                this._PendingTransactions.Add(TInfo.InvokeID.ToLower(), TInfo);

                                // The pending count rises here and falls in OnTransactionResponse
                                // or in the rejection branch below.
                                TInfo.TBlock.SetPendingTransactions = TInfo.TBlock.PendingTransactions + 1;

                                // The request frame is built under the lock; the parent call below
                                // is made outside it, so responses handled on other threads are
                                // not held up meanwhile.
                                XMLConverter.ConvertTransactionRequest(TInfo);
                            }

                            if (Tracer.IsEnabled == true)
                            {
                                Tracer.Trace(TRACE_MODULE.FDT | TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS,
                                    "Sending TransactionRequest: " + TInfo.InvokeID.ToLower());
                                Tracer.Trace(TRACE_MODULE.FDT | TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.AVERAGED,
                                    TInfo.FieldbusFrameRequest);
                            }
                            bool Result = false;
                            try
                            {
                                Result = _FdtCommunication.TransactionRequest(TInfo.InvokeID.ToLower(), TInfo.FieldbusFrameRequest);
                            }
                            catch (Exception e)
                            {
                                Tracer.Exception(TRACE_MODULE.FDT, "Exception in TransactionRequest call to parent DTM", e);
                                Result = false;
                            }

                            // If the messages failed -> return error reponse and continue
                            // with more jobs
                            if (Result == false)
                            {
                                // A rejected send is completed locally as if answered with
                                // NO_CONNECTION, the running block's result becomes FALSE, and the
                                // pass recurses to try the next transaction.
                                if (Tracer.IsEnabled == true)
                                {
                                    Tracer.Trace(TRACE_MODULE.FDT | TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS,
                                        "Transaction request rejected " + TInfo.InvokeID.ToLower());
                                }
                                lock (syncRoot = this._PendingTransactions.SyncRoot)
                                {
                                    // Example: the only transaction of a one-item block is
                                    // refused; pending goes from 1 to 0 and finished from 0 to 1,
                                    // equal to NumberOfTransactions, so the block is marked
                                    // FINISHED below.
                                    TInfo.TBlock.SetPendingTransactions = TInfo.TBlock.PendingTransactions - 1;
                                    TInfo.TBlock.SetFinishedTransactions = TInfo.TBlock.FinishedTransactions + 1;

                                    this._CurrentTransactionBlock.BlockResult = BLOCK_RESULT.FALSE;

                                    TInfo.CommError = CWBaseDefinitions.COMMUNICATION_ERROR.NO_CONNECTION;

                                    // Unlike in OnTransactionResponse, the callback runs while the
                                    // SyncRoot lock is held.
                                    TInfo.TBlock.Callback.OnTransactionResponse(TInfo);

                                    if (TInfo.TBlock.FinishedTransactions == TInfo.TBlock.NumberOfTransactions)
                                    {
                                        TInfo.TBlock.SetCurrentState = CWBaseDefinitions.TBLOCK_STATE.FINISHED;

                                        if (Tracer.IsEnabled)
                                        {
                                            Tracer.Trace(TRACE_MODULE.FDT | TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, "Setting BlockState [Id:"
                                                + TInfo.TBlock.InvokeId + "] [NewState:" + TInfo.TBlock.CurrentState + "]");
                                        }
                                    }
                                    this._PendingTransactions.Remove(TInfo.InvokeID.ToLower());
                                }
                                // This pass reports that nothing was sent, whatever the recursive
                                // attempt achieves.
                                bRetValue = false;
                                PerformNextJob(nLevel + 1);
                            }
                        }
                    }
                    else
                    {
                        if (Tracer.IsEnabled == true)
                            Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS, "No new Job: Max pending jobs reached");
                    }

                    Tracer.TraceOut();
                    // Pairs with the increment on entry; the depth-limit branch below never raised
                    // the counter.
                    this._PerformNextJobRecursionLevel--;
                }
                else
                {
                    if (Tracer.IsEnabled == true)
                        Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS, "No new Job: Max recursion depth");
                }
            }

            return bRetValue;
		}

        /// <summary>
        /// Sends a disconnect for TInfoNew only while the DTM is GOINGOFFLINE; a refusal or
        /// exception is only traced, and the method returns true whatever the outcome.
        /// </summary>
        private bool PerformDisconnect(BaseTransactionInfo TInfoNew)
        {
            Tracer.TraceIn();
            if (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.GOINGOFFLINE)
            {
                bool retValue = false;
                try
                {
                    retValue = _FdtCommunication.DisconnectRequest(TInfoNew.InvokeID.ToLower(),
                        TInfoNew.FieldbusFrameRequest);
                }
                catch (Exception e)
                {
                    Tracer.Exception(TRACE_MODULE.FDT, "Exception in DisconnectRequest call to parent DTM", e);
                    retValue = false;
                }
            }
            Tracer.TraceOut();

            return true;
        }



        /// <summary>
        /// Fails all outstanding work with commError in three passes: transactions already sent,
        /// the running block's unsent transactions, and each waiting block's unsent ones. Each
        /// failed TInfo gets a converted failure response and goes to its block's callback, else to
        /// this object when it has no channel, else to its channel; an exception from one listener
        /// is traced and the rest still run. Everything happens under the SyncRoot lock.
        /// </summary>
        private void ClearAllJobs(CWBaseDefinitions.COMMUNICATION_ERROR commError)
        {
            Tracer.TraceIn();

            // Clear requests send to the fieldbus
            lock (_PendingTransactions.SyncRoot)
            {
                // Clear the list of pending transactions, it will be cleared by the
                // abort event from the FDT comm layer...

                foreach (System.Collections.DictionaryEntry TDictEntry in _PendingTransactions)
                {
                    // Pass over transaction-failed responses to the listeners
                    BaseTransactionInfo TInfo = (BaseTransactionInfo)TDictEntry.Value;

                    // Convert the response in the transaction-info structure
                    XMLConverter.ConvertFailedTransactionResponse(TInfo, commError);

                    TInfo.CommError = commError;
                    try
                    {
                        if (TInfo.TBlock.Callback != null)
                        {
                            TInfo.TBlock.Callback.OnTransactionResponse(TInfo);
                        }
                        else if (TInfo.Channel == null)
                        {
                            this.OnTransactionResponse(TInfo);
                        }
                        else
                        {
                            TInfo.Channel.OnTransactionResponse(TInfo);
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.GENERICBASE, "Exception while calling callback for transaction in ClearAllJobs", e);
                    }
                }
                // Pending entries are removed after the loop, so responses that still arrive for
                // them go to the lost branch of OnTransactionResponse.
                _PendingTransactions.Clear();

                // Clear the queues of blocks
                // First the current, then we dont have to search the queues of blocks
                if (_CurrentTransactionBlock != null)
                {
                    while (_CurrentTransactionBlock.Transactions.Count > 0)
                    {
                        BaseTransactionInfo TInfo = (BaseTransactionInfo)_CurrentTransactionBlock.Transactions.Dequeue();

                        // Convert the response in the transaction-info structure
                        XMLConverter.ConvertFailedTransactionResponse(TInfo, commError);

                        TInfo.CommError = commError;
                        try
                        {
                            if (_CurrentTransactionBlock.Callback != null)
                            {
                                _CurrentTransactionBlock.Callback.OnTransactionResponse(TInfo);
                            }
                            else if (TInfo.Channel == null)
                            {
                                this.OnTransactionResponse(TInfo);
                            }
                            else
                            {
                                TInfo.Channel.OnTransactionResponse(TInfo);
                            }
                        }
                        catch (Exception e)
                        {
                            Tracer.Exception(TRACE_MODULE.GENERICBASE, "Exception while calling callback for transaction in ClearAllJobs", e);
                        }
                    }
                    _CurrentTransactionBlock.Transactions.Clear();
                    // Result FALSE and the finished events below tell listeners the running block
                    // did not complete; a block already CANCELLED gets no finished event.
                    _CurrentTransactionBlock.BlockResult = BLOCK_RESULT.FALSE;

                    // Sort of Issue events to signal that the block have finished...
                    if (_CurrentTransactionBlock.CurrentState != CWBaseDefinitions.TBLOCK_STATE.CANCELLED)
                    {
                        switch (_CurrentTransactionBlock.Type)
                        {
                            case CWBaseDefinitions.TRANSACTION_TYPE.DOWNLOAD:
                                {
                                    DTMModule.Events.OnDownloadFinished(_CurrentTransactionBlock.InvokeId, false);
                                    break;
                                }

                            case CWBaseDefinitions.TRANSACTION_TYPE.UPLOAD:
                                {
                                    DTMModule.Events.OnUploadFinished(_CurrentTransactionBlock.InvokeId, false);
                                    break;
                                }
                        }
                    }
                    // Closes any progress display the block had opened.
                    if (_CurrentTransactionBlock.ShowProgress)
                    {
						DTMModule.Events.OnProgress("", 100, false);
                    }

                    // ABORTED is set only on the running block; waiting blocks keep their state
                    // and are dropped from the table.
                    _CurrentTransactionBlock.SetCurrentState = CWBaseDefinitions.TBLOCK_STATE.ABORTED;
                    if (Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.JOB, TRACE_LEVEL.ALWAYS, "Setting BlockState [Id:"
                            + _CurrentTransactionBlock.InvokeId + "] [NewState:"
                            + _CurrentTransactionBlock.CurrentState + "]");
                    }
                    _CurrentTransactionBlock = null;
                }
                // The id queues are emptied here, before the waiting blocks they referred to are
                // failed and removed below.
                for (int i = 0; i < (int)CWBaseDefinitions.TRANSACTION_PRIORITY.COUNT; i++)
                {
                    _queueWaitingTransactionBlocks[i].Clear();
                }

                // Clear the hashtable of transactionblocks
                foreach (System.Collections.DictionaryEntry TDictEntry in this._htWaitingTransactionBlocks)
                {
                    
                    // Pass over transaction-failed responses to the listeners
						TransactionBlock tBlock = (TransactionBlock)TDictEntry.Value;
		
						// Each waiting block is drained transaction by transaction so every caller
						// gets its failure response.
						while (tBlock.Transactions.Count > 0)
						{
							BaseTransactionInfo TInfo = (BaseTransactionInfo)tBlock.Transactions.Dequeue();

							// Convert the response in the transaction-info structure
							XMLConverter.ConvertFailedTransactionResponse(TInfo, commError);

							TInfo.CommError = commError;
							try
							{
                                if (tBlock.Callback != null)
                                {
                                    tBlock.Callback.OnTransactionResponse(TInfo);
                                }
                                else if (TInfo.Channel == null)
								{
                                    this.OnTransactionResponse(TInfo);
								}
								else
								{
									TInfo.Channel.OnTransactionResponse(TInfo);
								}
							}
							catch (Exception e)
							{
								Tracer.Exception(TRACE_MODULE.GENERICBASE, "Exception while calling callback for transaction in ClearAllJobs", e);
							}
						}
						// Sort of Issue events to signal that the block have finished...
						if(tBlock.CurrentState != CWBaseDefinitions.TBLOCK_STATE.CANCELLED)
						{
							switch (tBlock.Type)
							{
								case CWBaseDefinitions.TRANSACTION_TYPE.DOWNLOAD:
									{
										DTMModule.Events.OnDownloadFinished(tBlock.InvokeId, false);
										break;
									}

								case CWBaseDefinitions.TRANSACTION_TYPE.UPLOAD:
									{
										DTMModule.Events.OnUploadFinished(tBlock.InvokeId, false);
										break;
									}
							}
						}
						if (tBlock.ShowProgress)
						{
							DTMModule.Events.OnProgress("", 100, false);
						}
                }
                // The table is emptied last, so blocks requested afterwards start from an empty
                // table.
                this._htWaitingTransactionBlocks.Clear();
                #endregion
            }
            Tracer.TraceOut();
        }

        /// <summary>
        /// Reports at most one stored request as failed, the upload first; a stored download is
        /// reported only when no upload was stored. The reported id is cleared so it is reported
        /// once.
        /// </summary>
        private void CancelUpDownload()
        {
            if (UploadRequestInvokeId != "")
            {
                DTMModule.Events.OnUploadFinished(UploadRequestInvokeId, false);
                UploadRequestInvokeId = "";
            }
            else if (DownloadRequestInvokeId != "")
            {
                DTMModule.Events.OnDownloadFinished(DownloadRequestInvokeId, false);
                DownloadRequestInvokeId = "";
            }
        }

        #region ITransactionCallback Members
        /// <summary>
        /// Default block callback: blocks created with this object as callback, and channel-less
        /// transactions failed without a callback, deliver their responses here, where they are
        /// dropped unless a subclass overrides it.
        /// </summary>
        public virtual void OnTransactionResponse(BaseTransactionInfo TInfo)
		{
		}

		/// <summary>
		/// Empty default for block state notices.
		/// </summary>
		public virtual void OnTransactionBlockStateChange(TransactionBlock TBlock, CWBaseDefinitions.TBLOCK_STATE blockState)
		{
		}
		#endregion

		#endregion Public Methods

        #region Job execution handling
        /// <summary>
        /// Job-manager entry point for queued responses: connect and disconnect jobs go to their
        /// handlers, any other job type is ignored, and true is returned in every case.
        /// </summary>
        private bool ExecuteCall(ZenbeFen.JobManager.clsAsyncJob Job, bool bSynchronous)
        {
            if (Job is ZenbeFen.JobManager.FDTJob.clsFDTJobOnConnectResponse)
            {
                ZenbeFen.JobManager.FDTJob.clsFDTJobOnConnectResponse OnConnectResponse = Job as ZenbeFen.JobManager.FDTJob.clsFDTJobOnConnectResponse;
                PerformOnConnectResponse(OnConnectResponse.InvokeId, OnConnectResponse.Response);
            }
            else if (Job is clsFDTJobOnDisconnectResponse)
            {
                clsFDTJobOnDisconnectResponse OnDisconnectResponse = Job as clsFDTJobOnDisconnectResponse;
                PerformOnDisconnectResponse(OnDisconnectResponse.InvokeId, OnDisconnectResponse.Response);
            }
            return true;
        }

        /// <summary>
        /// Handles a queued connect response; an unknown invoke id is ignored. A channel connect is
        /// handed to its channel. For the library's own connect, the response is parsed into a
        /// communication reference and passed to the override hook; success takes the DTM online,
        /// failure returns it to COMMUNICATIONSET and fails every queued job. Exceptions are
        /// traced, not rethrown.
        /// </summary>
        private void PerformOnConnectResponse(string invokeId, string response)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.AVERAGED, response);
            }

            bool bConnectResult = false;

            invokeId = invokeId.ToLower();

            try
            {
                // Searching invokeID in list of connect requests
                if (this._PendingConnectRequests.Contains(invokeId))
                {
                    // Extract the transaction-info from the pending buffer
                    BaseTransactionInfo TInfoNew = (BaseTransactionInfo) this._PendingConnectRequests[invokeId];
                    this._PendingConnectRequests.Remove(invokeId);

                    // Do some cleanup on the fieldbus frame response
                    TInfoNew.FieldbusFrameResponse = response;

                    // Is the connect request from the library itself
                    if (TInfoNew.Channel == null)
                    {
                        // A set flag means this response is handled while ConnectRequest is still
                        // inside the parent call; GOINGONLINE is set here and the flag cleared so
                        // the caller does not set it again afterwards.
                        if(_bCheckDirectResponse)
                        {
                            DTMModule.SetState(CWBaseDefinitions.FDT_STATE.GOINGONLINE);
                            _bCheckDirectResponse = false;
                        }
                        // A response arriving in any other state is traced as an error but still
                        // processed.
                        if(this.DTMModule.CurrentState != CWBaseDefinitions.FDT_STATE.GOINGONLINE)
                        {
                            if (Tracer.IsEnabled == true)
                                Tracer.Error(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Got connect response in state " + DTMModule.CurrentState);
                        }

                        string comm = "";
                        // comm receives the communication reference parsed from the response.
                        bConnectResult = XMLConverter.ConvertIFdtCommunicationEvent_OnConnectResponse(response, ref comm);

                        // Short-circuit: the hook runs only when parsing succeeded.
                        bConnectResult = bConnectResult && HandleIFdtCommunicationEvent_OnConnectResponse(TInfoNew);
                        
                        // Do not accept the connect... if not context check with DTMModule is correct
                        if (bConnectResult == true)
                        {
                            SetCommunicationReference = comm;

                            // Set the environment state...
                            // 1. In case of OnlineValidation put in state online..
                            // 2. In case of !OnlineValidation check for release and do automatically a disconnect...
                            if (DTMModule.Configuration.OnlineValidationState == true)
                            {
                                // With online validation on, validation runs first unless a
                                // release is already signalled, in which case the new connection
                                // is closed again straight away.
                                DTMModule.SetState(CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING);
                                if (DTMModule.ReleaseCommSignaled == false)
                                {
                                    this.TransactionRequest(PerformValidation());
                                }
                                else
                                {
                                    this.DisconnectRequest();
                                }
                            }
                            else
                            {
                                // Without validation the DTM goes straight to ONLINE; a signalled
                                // release still closes the connection at once.
                                DTMModule.SetState(CWBaseDefinitions.FDT_STATE.ONLINE);
                                if (DTMModule.ReleaseCommSignaled == true)
                                {
                                    this.DisconnectRequest();
                                }
                            }

                            // Starts any blocks that were queued while connecting.
                            this.TriggerNextJob();
                        }
                        else
                        {
                            // Failed connect: blocks accepted during GOINGONLINE cannot run, so
                            // they are failed with NO_CONNECTION after any stored upload or
                            // download request is reported.
                            DTMModule.SetState(CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET);

                            // Must cancel any upload / Download currently pending.
                            CancelUpDownload();

                            // Might have to disconnect after this connection...
                            if (DTMModule.ReleaseCommSignaled == true)
                            {
                                // No connection was made, so a signalled release can proceed at
                                // once.
                                DTMModule.OnPreparedToReleaseCommunication();
                            }

                            ClearAllJobs(CWBaseDefinitions.COMMUNICATION_ERROR.NO_CONNECTION);
                        }
                    }
                    else
                    {
                        TInfoNew.Channel.OnConnectResponse(TInfoNew);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.FDT, e);
            }
            Tracer.TraceOut();
        }

        /// <summary>
        /// Handles a queued disconnect response. A registered id is a channel disconnect and goes
        /// to its channel. A null or unregistered id, which includes the library's own disconnect,
        /// is parsed and passed to the override hook: true takes the DTM offline, fails all
        /// outstanding jobs and continues any signalled release; false returns it to ONLINE.
        /// </summary>
        private void PerformOnDisconnectResponse(string invokeId, string response)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, response);
            }

            bool bResult = false;
            if (invokeId != null)
                invokeId = invokeId.ToLower();

            try
            {
                // Searching invokeID in list of disconnect requests
                BaseTransactionInfo TInfoNew = null;
                if (invokeId != null && this._PendingDisconnectRequests.Contains(invokeId))
                {
                    // Extract the transaction-info from the pending buffer !
                    TInfoNew = (BaseTransactionInfo) this._PendingDisconnectRequests[invokeId];
                    this._PendingDisconnectRequests.Remove(invokeId);

                    // Do some cleanup on the fieldbus frame response
                    TInfoNew.FieldbusFrameResponse = response;
                }
                if (TInfoNew == null)
                {
                    // This is an unexpected disconnect from a parent DTM
                    try
                    {
                        // The library's own disconnect sets GOINGOFFLINE before sending, so any
                        // other state means the parent ended the link unasked; this is traced and
                        // then handled the same way.
                        if (DTMModule.CurrentState != CWBaseDefinitions.FDT_STATE.GOINGOFFLINE)
                        {
                            if (Tracer.IsEnabled == true)
                                Tracer.Error(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Got connect response in state " + DTMModule.CurrentState);
                        }
                        bool bDisConnectResult = XMLConverter.ConvertIFdtCommunicationEvent_OnDisconnectResponse(response);
                        bResult = HandleIFdtCommunicationEvent_OnDisconnectResponse(bDisConnectResult, response);

                        if (bResult)
                        {
                            CancelUpDownload();

                            // Clear communication even though there might be some left... if so the communication is most likely gone.
                            // Some transactions might be waiting for execution, eg. Device.Read, messages to read transactions should
                            // therefore be passed back to the caller...
                            ClearAllJobs(CWBaseDefinitions.COMMUNICATION_ERROR.NO_CONNECTION);

                            SetCommunicationReference = "";
                            // ClearAllJobs has already run by now, so its callbacks saw the old
                            // state and communication reference.
                            DTMModule.SetState(CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET);

                            // Must disconnect after this disconnect...
                            if (DTMModule.ReleaseCommSignaled == true)
                            {
                                DTMModule.OnPreparedToReleaseCommunication();
                            }
                        }
                        else
                        {
                            // The hook refused the disconnect, so the session is treated as still
                            // ONLINE.
                            DTMModule.SetState(CWBaseDefinitions.FDT_STATE.ONLINE);
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.FDT, e);
                    }
                }
                else
                {
                    if (TInfoNew.Channel != null)
                    {
                        TInfoNew.Channel.OnDisconnectResponse(TInfoNew);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.FDT, e);
            }
            Tracer.TraceOut();
        }

        #endregion
    }
}
