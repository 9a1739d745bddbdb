using System;
using Jigfdt.Fdt100;
using ZenbeFen.JobManager;

namespace CyleNor
{
	/// <summary>
	/// Summary description for CWDeviceDTM.
	/// </summary>
	public abstract class CWDeviceDTM : CWBaseDTM, IFdtCommunicationEvents, IDtmOnlineParameter
	{
		public CWDeviceDTM() : base()
		{
		}

		#region Base Implementation of IDtmOnlineParameter
		/// <summary>
        /// see base class <see cref="CWBaseDTM" />
		/// </summary>    
        protected override bool HandleIDtm_SetCommunication(IFdtCommunication communication)
        {
            bool bResult = false;

            // A null communication is rejected and the stored communication stays as it was, so
            // detaching is reported as failure.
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
				// Upload, download and cancel share this list of four connection states; any other
				// state, including offline, fails the request.
				if(CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE 
					|| CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING
					|| CurrentState == CWBaseDefinitions.FDT_STATE.GOINGONLINE
					|| CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET)
				{
					// The dataset is locked before the upload starts; it is released here only
					// when the request fails, otherwise the lock stays held after this method
					// returns.
					if(LockDataset())
					{
						bLocked = true;
                        // Upload-started is raised before the request is sent, so a refused
                        // request is always followed by upload-cancelled on the same invokeId.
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
						// A dataset that cannot be locked is reported through the same failure
						// path as a wrong connection state, and the method returns false.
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
				// Exceptions are traced and swallowed, so the caller sees false; a request that
				// throws after the lock is finished like a refused one.
				Tracer.Exception(TRACE_MODULE.FDT, e);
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
					// As with upload, a successful request keeps the dataset locked after this
					// method returns; only a refused or throwing request unlocks it.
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
				// Cancel takes no dataset lock and reports nothing on a wrong state; it simply
				// returns false.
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
