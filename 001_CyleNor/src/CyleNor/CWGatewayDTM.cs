using System;
using Jigfdt.Fdt100;
using ZenbeFen.JobManager;

namespace CyleNor
{
	/// <summary>
	/// Summary description for CWGatewayDTM.
	/// </summary>
	public abstract class CWGatewayDTM : CWCommDTM, IFdtCommunicationEvents, IDtmOnlineParameter
	{
		public CWGatewayDTM() : base()
		{
		}

		#region Base Implementation of IDtmOnlineParameter

		/// <summary>
        /// see base class <see cref="CWBaseDTM" />
		/// </summary>        
        protected override bool HandleIDtm_SetCommunication(IFdtCommunication communication)
        {
            bool bResult = false;

            // A null communication is refused and leaves the stored communication unchanged.
            if (communication != null)
            {
                base.FdtCommunication = communication;
                bResult = true;
            }

            return bResult;
        }
		#endregion

		#region Base Implementation of IFdtCommunicationEvents

		/// <summary>
        /// see base class <see cref="CWBaseCommFDTCommEvents" />
		/// </summary>
		/// <param name="invokeId"></param>
		/// <param name="response"></param>
		public void OnConnectResponse(string invokeId, string response)
		{
			((CWBaseCommFDTCommEvents)CommModule).OnConnectResponse ( invokeId, response );
		}

		/// <summary>
        /// see base class <see cref="CWBaseCommFDTCommEvents" />
		/// </summary>
		/// <param name="invokeId"></param>
		/// <param name="response"></param>
		public void OnTransactionResponse(string invokeId, string response)
		{
			((CWBaseCommFDTCommEvents)CommModule).OnTransactionResponse ( invokeId, response );
		}

		/// <summary>
        /// see base class <see cref="CWBaseCommFDTCommEvents" />
		/// </summary>
		/// <param name="invokeId"></param>
		/// <param name="response"></param>
		public void OnDisconnectResponse(string invokeId, string response)
		{
			((CWBaseCommFDTCommEvents)CommModule).OnDisconnectResponse ( invokeId, response );
		}

		/// <summary>
        /// see base class <see cref="CWBaseCommFDTCommEvents" />
		/// </summary>
		/// <param name="communicationReference"></param>
		public void OnAbort(string communicationReference)
		{
			((CWBaseCommFDTCommEvents)CommModule).OnAbort ( communicationReference );
		}
		#endregion

		#region Base Implementation of IDtmOnlineParameter

		/// <summary>
        /// see base class <see cref="CWBaseDTM" />
		/// </summary>        
		public bool UploadRequest(string invokeId, string parameterPath)
		{
			Tracer.TraceIn();
			
			bool bRes = false ;
			bool bLocked = false ;

			try
			{
				// Only these four states allow a transfer; every other state goes through
				// UploadRequestFailed.
				if(CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE 
					|| CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING
					|| CurrentState == CWBaseDefinitions.FDT_STATE.GOINGONLINE
					|| CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET)
				{
					// A successful upload request leaves the dataset locked after return; a
					// refused one raises upload-cancelled and unlocks at once.
					if(LockDataset())
					{
						bLocked = true;
                        Events.OnUploadStarted(invokeId);
						bRes = CommModule.UploadRequest( invokeId, parameterPath ) ;
						if(bRes == false)
						{
                            Events.OnUploadCancelled(invokeId);
							UnlockDataset();
						}
						
					}
					else
					{
						CommModule.UploadRequestFailed( invokeId, parameterPath ) ;
					}
				}
				else
				{
					CommModule.UploadRequestFailed( invokeId, parameterPath ) ;
				}
			}
			catch(Exception e)
			{
				Tracer.Exception(TRACE_MODULE.FDT, e);
				// A request that throws after the lock is finished like a refused one.
				if(bLocked)
				{
					Events.OnUploadCancelled(invokeId);
					UnlockDataset();
				}
			}

			Tracer.TraceOut();
			return bRes;
		}

		/// <summary>
        /// see base class <see cref="CWBaseDTM" />
		/// </summary>
		/// <param name="invokeId"></param>
		/// <param name="parameterPath"></param>
		/// <returns></returns>
		public bool DownloadRequest(string invokeId, string parameterPath)
		{
			Tracer.TraceIn();
			
			bool bRes = false ;
			bool bLocked = false ;

			try
			{
				if(CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE 
					|| CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING
					|| CurrentState == CWBaseDefinitions.FDT_STATE.GOINGONLINE
					|| CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET)
				{
					// The lock is kept after a successful download request and dropped, with
					// download-cancelled, only when the request is refused or throws.
					if(LockDataset())
					{
						bLocked = true;
                        Events.OnDownloadStarted(invokeId);
						bRes = CommModule.DownloadRequest( invokeId, parameterPath ) ;
						if(bRes == false)
						{
							Events.OnDownloadCancelled(invokeId);
							UnlockDataset();
						}
						
					}
					else
					{
						CommModule.DownloadRequestFailed( invokeId, parameterPath ) ;
					}
				}
				else
				{
					CommModule.DownloadRequestFailed( invokeId, parameterPath ) ;
				}
			}
			catch(Exception e)
			{
				Tracer.Exception(TRACE_MODULE.FDT, e);
				// A request that throws after the lock is finished like a refused one.
				if(bLocked)
				{
					Events.OnDownloadCancelled(invokeId);
					UnlockDataset();
				}
			}

			Tracer.TraceOut();
			return bRes;
		}

		/// <summary>
        /// see base class <see cref="CWBaseDTM" />
		/// </summary>
		/// <param name="invokeId"></param>
		/// <returns></returns>
		public bool CancelAction(string invokeId)
		{
			Tracer.TraceIn();
			
			bool bRes = false ;

			try
			{
				// Outside the four allowed states cancel is skipped and false is returned.
				if(CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE 
					|| CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING
					|| CurrentState == CWBaseDefinitions.FDT_STATE.GOINGONLINE
					|| CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET)
				{
					bRes = CommModule.CancelAction(invokeId);
				}
			}
			catch(Exception e)
			{
				Tracer.Exception(TRACE_MODULE.FDT, e);
			}

			Tracer.TraceOut();

			return bRes;
		}
		#endregion

	}
}
