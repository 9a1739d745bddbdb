/*
 * Drives the driver's single FF controller. It routes connect, disconnect, scan and FF transaction
 * jobs from channels to the controller, then turns finished jobs into channel responses, error
 * boxes and FDT state changes. ConnectRequest steps the state through GOINGONLINE,
 * ONLINE_VALIDATING and ONLINE, and falls back to COMMUNICATIONSET if the interface does not
 * connect. OnStateChange reacts to those states by reinitializing the XML validator and switching
 * offline object handling. _enCommState records a running FF transaction, so a failed one can
 * abort the controller. Disconnect responses and device aborts are queued on the job manager and
 * handled later in Execute.
 */
using System.Configuration;
using System.Collections;
using System.Runtime.InteropServices;
using CWBaseDefinitions;
using CyleNor;
using DorbeDor;
using DorbeDor.Job;
using ZenbeFen.JobManager;

namespace MineLinDTM
{
	[ComVisible(false)]
	public class CFFDriverComm : CStdDriverComm  
	{

		#region const
		/// <summary>
		/// Resource keys looked up through Resources.GetString for the error message boxes shown in
		/// OnJobStatusChange.
		/// </summary>
		public const string _cstrErrorCommTimeout = "ErrorCommTimeout"; 
		public const string _cstrCOMPortOpeningFailed = "COMPortOpeningFailed";
		public const string _cstrCOMPortClosingFailed = "COMPortClosingFailed";
		public const string _cstrCommunicationFailed = "CommunicationFailed";
		#endregion

		#region attributs
		/// <summary>
		/// One slot, holding the CFFController created in the constructor; OnRelease sets the array
		/// to null, so FFController and the helpers that use it must not run after release.
		/// </summary>
		private IController[] _aControllers = null;


		/// <summary>
		/// Set to FF when an FF transaction job is dispatched, and set back to Idle by the
		/// completion paths in OnJobStatusChange.
		/// </summary>
		private enumCommState _enCommState = enumCommState.Idle;

		#endregion   

		#region properties
		internal CFFController FFController
		{
			get
			{
				return (CFFController)_aControllers[0];
 
			}
		}

		#endregion

		#region constructor
		public CFFDriverComm() 
		{
			_aControllers    = new IController[1];
			_aControllers[0] = new CFFController(this);
			Configuration.PerformTransactionsOnDisconnect = false;

			SetXMLConverter= new CFFDriverXMLConverter(this);

		}

		#endregion

		#region protected
		protected override void OnInitialized()
		{
			// The state handler is subscribed before base initialization runs, so it sees the
			// state changes that follow.
			DTMModule.Delegates.DelegateStateChanged += new DelegateStateChanged(OnStateChange);
			base.OnInitialized ();
		}

		protected override void OnRelease()
		{
			if (_aControllers != null)
			{
				foreach(IController controller in _aControllers)
				{
					if(controller != null)
					{
						// Each controller releases its components before the array is dropped;
						// base release runs last.
						controller.ReleaseComponents();
					}
					
				}
				_aControllers = null;
			}
			base.OnRelease();
		}

		public override bool ConnectRequest()
		{
			bool bRes = false;
			// If ConnectInterface succeeds but ONLINE_VALIDATING is refused, the method returns
			// false without the COMMUNICATIONSET fallback; that fallback runs only when the
			// interface fails or no controller exists.
			FDTStateChangeRequest(FDT_STATE.GOINGONLINE);

			if(_aControllers != null && _aControllers[0] != null)
			{
				bRes = FFController.ConnectInterface();
			}

			if(bRes)
			{
				// The assignment inside the condition keeps the result of the validating step when
				// ONLINE is never requested.
				if(bRes = FDTStateChangeRequest(FDT_STATE.ONLINE_VALIDATING))
				{
					bRes = FDTStateChangeRequest(FDT_STATE.ONLINE);
				}
			}
			else
			{
				FDTStateChangeRequest(FDT_STATE.COMMUNICATIONSET);
			}

			return bRes;
		}

		public override bool DisconnectRequest()
		{
			FDTStateChangeRequest(FDT_STATE.GOINGOFFLINE);
			// Returns true whatever the controller does; only the preparation step runs here.
			if(_aControllers != null && _aControllers[0] != null)
			{
				FFController.PrepareToDisconnectInterface();
			}
			return true;
		}


		private bool HandleNewJob(ICommonJob Job)
		{
			bool blnReply = false;

			// Job types are matched exactly, so a subclass of these job classes matches no branch
			// and gets false.
			if(Job.GetType() == typeof(CStdDriverConnectJob) || Job.GetType() == typeof(CStdDriverDisconnectJob))
			{
				CFFController uController = FFController;
				if(uController == null)
				{
					Job.ErrorCode = CWBaseDefinitions.BASE_DATA_ERROR_CODES.COMM_INTERFACE_DOES_NOT_EXIST;
				}
				else
				{
					blnReply = uController.StartJob(Job);
				}
			}
			else if( Job.GetType() == typeof(CStdDriverTransactionJob))
			{
				CStdDriverTransactionJob TransactionJob = (CStdDriverTransactionJob)Job;
				if (TransactionJob.ProtocolGenerator == null)
				{
					Job.ErrorCode = BASE_DATA_ERROR_CODES.PROTOCOL_GENERATOR_NOT_FOUND;
				}
				else if (TransactionJob.ProtocolFilter == null)
				{
					Job.ErrorCode = BASE_DATA_ERROR_CODES.PROTOCOL_FILTER_NOT_FOUND;
				}
				else if (TransactionJob.ProtocolGenerator.GetType() == typeof(CFFProtocolGenerator))
				{
					// The FF mark is set before the controller check, so a failed transaction
					// later knows to call the controller's OnAbort.
					_enCommState = enumCommState.FF;
					CFFController uController = FFController;
					if(uController == null)
					{
						Job.ErrorCode = BASE_DATA_ERROR_CODES.COMM_INTERFACE_DOES_NOT_EXIST;
					}
					else
					{
						blnReply = uController.StartJob(TransactionJob);
					}

                }
                else
                {
                    // Any protocol generator other than exactly CFFProtocolGenerator is rejected
                    // with this error code.
                    Job.ErrorCode = BASE_DATA_ERROR_CODES.UNKNOWN_COMMUNICATION_PROTOCOL;
                }
			}
			else if (Job.GetType() == typeof(CStdDriverScanJob))
			{
				CFFController uController = FFController;
				if(uController == null)
				{
					Job.ErrorCode = BASE_DATA_ERROR_CODES.COMM_INTERFACE_DOES_NOT_EXIST;
				}
				else
				{
					blnReply = uController.StartJob(Job);
				}
			}
			return blnReply;
		}

        public override void ManageJob(ICommonJob Job)
        {
            if (Job != null)
            {
                if (!HandleNewJob(Job))
                {
                    // A rejected job is only logged here; no response is sent to the channel from
                    // this path.
                    LogFailedJob(Job, "ManageJob");
                }
            }
        }

		private void OnStateChange(CWBaseDefinitions.FDT_STATE oldState, CWBaseDefinitions.FDT_STATE newState)
		{
			switch(newState)
			{
				case CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING	:
					((CFFDriverXMLConverter)XMLConverter).InitializeXmlValidater(DTMModule.XMLSchemaPath, DTMModule.DtmDataPath);
					break;

				case CWBaseDefinitions.FDT_STATE.CONFIGURED:

					// Only the COMMUNICATIONSET to CONFIGURED transition makes offline object 13
					// writable and writes 1 to item 3; reaching ONLINE reverses both (read-only,
					// 0).
					if(oldState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET)
					{
						BOModule.GetObject(CWBaseDefinitions.DATASET.OFFLINE,13).Handling = HANDLING.READWRITE;
						BOModule.WriteValue(CWBaseDefinitions.DATASET.OFFLINE,3,1);
					}
					break;

				case CWBaseDefinitions.FDT_STATE.ONLINE:

					BOModule.GetObject(CWBaseDefinitions.DATASET.OFFLINE,13).Handling = HANDLING.READONLY;
					BOModule.WriteValue(CWBaseDefinitions.DATASET.OFFLINE,3,0);
					break;

				case CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET:
					//Must reinit the communication port.
					Configuration.DirectConnect = true;
					break;
				default:
					break;

			}
		}


		/// <summary>
		/// A finished connect, disconnect or transaction is answered to the child through the job
		/// manager, a finished scan to the frame here. A Failed or Aborted connect, disconnect or scan
		/// is answered here, a Failed job also shows an error box, and each path resets the state to
		/// Idle.
		/// </summary>
		public override void OnJobStatusChange(ICommonJob Job)
		{
			if( Job != null)
			{
				//If Failed, Log
				if(Job.JobState == enumJobState.FinishedError)
				{
					LogFailedJob(Job, "OnJobStatusChange");
				}

				if( Job.GetType() == typeof(CStdDriverConnectJob))
				{
					if(Job.JobState == enumJobState.FinishedSuccess)
					{
						// The successful job is wrapped with StartJob as its executor and queued,
						// so the channel response is delivered later by the job manager.
						AddJob(new clsConnectJob((CStdDriverConnectJob)Job, new delAsyncJobExecute(StartJob)));
					}
					else if(Job.JobState == enumJobState.FinishedError || Job.JobState == enumJobState.AbortByCallee)
					{
						//If Failed callback Connectresponse
						if(Job.Channel != null)
						{
							((CStdDriverChannel)Job.Channel).OnConnectResponse((CStdDriverConnectJob) Job);
						}

						if(Job.JobState == enumJobState.FinishedError)
						{
							DTMModule.Dialog.FdtMessageBox(((CFFDriverMain)DTMModule).Resources.GetString(_cstrCOMPortOpeningFailed), MSGBOXTYPE.STOP, MSGBOXBTNGROUP.OK, MSGBOXBTN.OK);
						}
						_enCommState = enumCommState.Idle;
					}
				}
				else if( Job.GetType() == typeof(CStdDriverDisconnectJob))
				{
					if(Job.JobState == enumJobState.FinishedSuccess)
					{
						AddJob(new clsDisconnectJob((CStdDriverDisconnectJob)Job, new delAsyncJobExecute(StartJob)));
					}
					else if(Job.JobState == enumJobState.FinishedError || Job.JobState == enumJobState.AbortByCallee)
					{
						//If Failed callback DisconnectResponse
						if(Job.Channel != null)
						{
							((CStdDriverChannel)Job.Channel).OnDisconnectResponse((CStdDriverDisconnectJob) Job);
						}

						if(Job.JobState == enumJobState.FinishedError)
						{
							DTMModule.Dialog.FdtMessageBox(((CFFDriverMain)DTMModule).Resources.GetString(_cstrCOMPortClosingFailed), MSGBOXTYPE.STOP, MSGBOXBTNGROUP.OK, MSGBOXBTN.OK);
						}
						_enCommState = enumCommState.Idle;
					}
				}
				else if( Job.GetType() == typeof(CStdDriverTransactionJob))
				{
					if(Job.JobState == enumJobState.FinishedError)
					{
						DTMModule.Dialog.FdtMessageBox(((CFFDriverMain)DTMModule).Resources.GetString(_cstrCommunicationFailed), MSGBOXTYPE.STOP, MSGBOXBTNGROUP.OK, MSGBOXBTN.OK);
						// After the error box, the channel's transaction is aborted, then the
						// controller is aborted only if an FF transaction was marked.
						AbortTransactionJob((CStdDriverChannel)Job.Channel);
						switch(_enCommState)
						{
							case enumCommState.FF:
								CFFController uController = FFController;
								if(uController != null)
								{
									uController.OnAbort();
								}
								break;

							default:
								break;
						}
						_enCommState = enumCommState.Idle;
					}

					// AbortByCallee is treated like success here: the channel still receives a
					// transaction response.
					if(Job.JobState == enumJobState.FinishedSuccess || Job.JobState == enumJobState.AbortByCallee)
					{
						if(Job.Channel != null)
						{
							Job.Channel.OnTransactionResponse((CStdDriverTransactionJob) Job);
						}
						_enCommState = enumCommState.Idle;
					}
				} 
				else if( Job.GetType() == typeof(CStdDriverScanJob))
				{
					// All three final states produce a scan response; an error also shows the
					// port-opening message.
					if(Job.JobState == enumJobState.FinishedSuccess || Job.JobState == enumJobState.FinishedError || Job.JobState == enumJobState.AbortByCallee)
					{
						//If Failed callback Connectresponse
						if(Job.Channel != null)
						{
							((CStdDriverChannel)Job.Channel).OnScanResponse((CStdDriverScanJob) Job);
						}
						
						if(Job.JobState == enumJobState.FinishedError)
						{
							DTMModule.Dialog.FdtMessageBox(((CFFDriverMain)DTMModule).Resources.GetString(_cstrCOMPortOpeningFailed), MSGBOXTYPE.STOP, MSGBOXBTNGROUP.OK, MSGBOXBTN.OK);
						}
						_enCommState = enumCommState.Idle;
					}
				}
			}

			// The base handler runs for every call, including a null job.
			base.OnJobStatusChange (Job);
		}
		#endregion

		#region Internal

		internal bool SetFDTState(FDT_STATE enFDTState)
		{
			return FDTStateChangeRequest(enFDTState);
		}
		internal enum enumCommState
		{
			Idle,
			FF
		}
		internal bool RemoveFFInititateCommRef(string strFFInitiateCommRef)
		{
			CFFController ffController = FFController;
		    // Passes the controller's result through, which CFFDriverChannel.AbortHelper uses to
		    // decide on full abort handling.
		    return ffController.RemoveFFInitiateCommRef(strFFInitiateCommRef);
        }
	
		#region Enums
		internal enum enumProtocolType
		{
			Undefined	= -1,
			FF = 0,
			HighLimit   = 1,
		}
		#endregion
		internal void RemoveAllFFInitiateCommRef(string strConnectRef)
		{
			CFFController ffController = FFController;
			ffController.RemoveAllFFinitiateCommRef(strConnectRef);
		}
		#endregion
	
		#region private
		private void LogFailedJob(ICommonJob Job, string strFunctionName)
		{
			if(Job != null)
			{
				// Writes an error log entry with the job ID and error code, tagged by the caller
				// name ("ManageJob" or "OnJobStatusChange").
				AddLog(  string.Format("Job failed, JobID={0}, ErrorCode={1}",((Job != null) ? Job.ID : "null"),((Job != null) ? Job.ErrorCode.ToString() : "null")), enumLogMessageType.Error);
			}
		}

		#endregion

		#region Jobs
		internal void EnqueueDisconnectResponse()
		{
			((ZenbeFen.JobManager.clsInvokeManager)DTMModule.JobManager).QueueJob(new MineLinDTM.clsJob.clsJobDisconnectResponse(new ZenbeFen.JobManager.delAsyncJobExecute(this.Execute)));
		}

        internal void EnqueueOnAbort(string DeviceTag)
        {
            ((ZenbeFen.JobManager.clsInvokeManager)DTMModule.JobManager).QueueJob(new MineLinDTM.clsJob.CJobOnAbortFF(DeviceTag, new ZenbeFen.JobManager.delAsyncJobExecute(this.Execute)));
        }

        private bool Execute(ZenbeFen.JobManager.clsAsyncJob Job, bool state)
        {
            bool bRes = false;

            if (Job is MineLinDTM.clsJob.clsJobDisconnectResponse)
			{
				bRes = FDTStateChangeRequest(FDT_STATE.COMMUNICATIONSET);
			}
            else if (Job is MineLinDTM.clsJob.CJobOnAbortFF)
            {
                // Each connect reference found for the device tag is aborted through the channel
                // named "FFH1"; with none found, the result is false.
                ArrayList aConnectRef = FFController.GetConnectCommRefForTag(((MineLinDTM.clsJob.CJobOnAbortFF)Job).GetDeviceTag());
                if(aConnectRef.Count > 0)
                {
                    IEnumerator enu = aConnectRef.GetEnumerator();
                    while (enu.MoveNext())
                    {
                        ((CFFDriverChannel)DTMModule.Channel("FFH1")).OnAbort(enu.Current.ToString());
                    }
                    bRes = true;
                }
            }
            return bRes;
        }
        #endregion
    }
}
