using System;
using System.Collections;
using Jigfdt.Fdt100;
using ZenbeFen.JobManager;
using ZenbeFen.JobManager.FDTJob;

namespace CyleNor
{
	/// <summary>
	/// class PacEvents. Sends events of the DTM to the FDT server.
	/// </summary>
	public class PacEvents
	{
		/// <summary>
		/// event interface, reference to the fdt window
		/// </summary>
		private IDtmEvents _DtmEvents;

		/// <summary>
		/// reference to CWBaseDTM
		/// </summary>
		private CWBaseDTM _DTMModule;
		
		/// <summary>
		/// stores updownload ids
		/// </summary>
		private ArrayList _UpDownloads;

		/// <summary>
		/// executer for queued FDT Jobs
		/// </summary>
		private delAsyncJobExecute _JobExecuter;

		/// <summary>
		/// Saves the last sent OnlineState value, prevents double sending false
		/// </summary>
		private bool _LastOnlineState = false;

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="DTMModule">domain controller</param>
		/// <param name="pContainer">container of the fdt window</param>
		internal PacEvents(CWBaseDTM DTMModule, IFdtContainer pContainer)
		{
			// The container must implement IDtmEvents; a container that does not will throw an
			// invalid cast here, so the constructor fails instead of leaving a null event
			// interface.
			_DtmEvents = (IDtmEvents)pContainer;
			_DTMModule = DTMModule;

			// create helper objects
			_UpDownloads = new ArrayList();
			// Queued FDT jobs such as progress and release-communication are handed back to
			// ExecuteCall through this delegate, so the invoke manager sends them on its own
			// thread.
			_JobExecuter = new delAsyncJobExecute(ExecuteCall);
		}

		/// <summary>
		/// frees any reference
		/// </summary>
		internal void Release()
		{
			// After release every sender sees a null event interface and returns false, but most
			// of them still trace through the module reference, so calls after Release are not
			// expected.
			_DtmEvents = null;
			_DTMModule = null;
			_UpDownloads.Clear();
			_UpDownloads = null;
			_JobExecuter = null;
		}

		/// <summary>
		/// This method sends OnApplicationClosed event to the fdt window.
		/// Called by the pac domain.
		/// </summary>
		/// <param name="invokeId">ScanID for application to close</param>
		/// <returns>true if event was sent, false if not</returns>
		internal bool OnApplicationClosed(string invokeId) 
		{
			_DTMModule.Tracer.TraceIn();
			
			bool bRet = false;
			if(null != _DtmEvents)
			{
				if (_DTMModule.Tracer.IsEnabled)
				{
					_DTMModule.Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Sending OnApplicationClosed [InvokeId:" + invokeId + "]");
				}
				try
				{
					_DtmEvents.OnApplicationClosed(invokeId);
					bRet = true;
				}
				catch (Exception e){_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);}
			}
			_DTMModule.Tracer.TraceOut();
			return (bRet);
		}

		/// <summary>
		/// This method sends OnFunctionChanged event to the fdt window.
		/// </summary>
		/// <returns>true if event was sent, false if not</returns>
		internal bool OnFunctionChanged()
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			if(null != _DtmEvents)
			{
				if (_DTMModule.Tracer.IsEnabled)
				{
					_DTMModule.Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Sending OnFunctionChanged");
				}
				try
				{
					_DtmEvents.OnFunctionChanged(_DTMModule.SystemTag);
					bRet = true;
				}
				catch (Exception e){_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);}
			}
			_DTMModule.Tracer.TraceOut();
			return(bRet);
		}

		/// <summary>
		/// This method sends OnParameterChanged event to the fdt window.
		/// </summary>
		/// <param name="strParameter">ModuleParameter that was changed</param>
		/// <returns>true if event was sent, false if not</returns>
		internal bool OnParameterChanged(string strParameter) 
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			if(null != _DtmEvents)
			{
				if (_DTMModule.Tracer.IsEnabled)
				{
					_DTMModule.Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Sending OnParameterChanged [Parameter:" + strParameter + "]");
				}
				try
				{
					_DtmEvents.OnParameterChanged(_DTMModule.SystemTag, strParameter);
					bRet = true;
				}
				catch (Exception e){_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);}
			}
			_DTMModule.Tracer.TraceOut();
			return (bRet);
		}

		/// <summary>
		/// This method sets the state of the specified download ID to started
		/// </summary>
		/// <param name="invokeId">invokeID for download</param>
		internal void OnDownloadStarted(string invokeId)
		{
			lock(this)
			{
				if(!_UpDownloads.Contains(invokeId))
				{
					_UpDownloads.Add(invokeId);
				} else
				{
					_DTMModule.Tracer.Error(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "OnDownloadStarted called with existing invokeId: " + invokeId);
				}
			}
		}

		/// <summary>
		/// This method sets the state of the specified download ID to cancelled
		/// </summary>
		/// <param name="invokeId">invokeID for download</param>
		internal void OnDownloadCancelled(string invokeId)
		{
			lock(this)
			{
				if(_UpDownloads.Contains(invokeId))
				{
					_UpDownloads.Remove(invokeId);
				} else
				{
					_DTMModule.Tracer.Error(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "OnDownloadCancelled called with not existing invokeId: " + invokeId);
				}
			}
		}

		/// <summary>
		/// This method sends OnDownloadFinished event to the fdt window.
		/// </summary>
		/// <param name="invokeId">ID of the download that finished</param>
		/// <param name="bSuccess">true if the invoke was successful, false if not</param>
		/// <returns>true if event was sent, false if not</returns>
		public bool OnDownloadFinished(string invokeId, bool bSuccess)
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			if(null != _DtmEvents)
			{
				// The lock makes the check of the id and the queuing of the finish event atomic
				// against the started, cancelled and async finish handlers, which all lock the
				// same object.
				lock(this)
				{
					// Only ids registered by OnDownloadStarted are finished; an unknown or already
					// finished id is logged and the method returns false without sending anything.
					if(_UpDownloads.Contains(invokeId))
					{
						if (_DTMModule.Tracer.IsEnabled)
						{
							_DTMModule.Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Sending OnDownloadFinished [InvokeId:" + invokeId + "] [Result:" + bSuccess.ToString() + "]");
						}
						try
						{
							// send event
							// Asnyc call is used to prevent deadlocks with fdt window
							AsyncUpDownloadFinished a = new AsyncUpDownloadFinished(SendDownloadFinished);
							// The event is sent on another thread so the host can call back into
							// the driver while handling it; the id stays in the list until
							// SendDownloadFinished removes it, so a second finish for the same id
							// can still pass the check before that.
							ThreadUtil.FireAndForget(a, new object[]{invokeId, bSuccess});

							// set dataset status to all data loaded
							if (bSuccess)
								_DTMModule.Parameter.SetDataSetState = CWBaseDefinitions.DATASET_STATE.ALL_DATA_LOADED;
							// True means the event was queued, not that the host received it.
							bRet = true;
						}
						catch (Exception e){_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);}
					}
					else
					{
						_DTMModule.Tracer.Error(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "OnDownloadFinished called for invalid invokeId [InvokeId:" + invokeId + "]");
					}
				}
			}
			_DTMModule.Tracer.TraceOut();
			return (bRet);
		}

		/// <summary>
		/// This method sends OnInvokedFunctinoFinished event to the fdt window.
		/// </summary>
		/// <param name="invokeId">ID of the scan that finished</param>
		/// <param name="bSuccessful">true if the scan was successful, false if not</param>
		/// <returns>true if event was sent, false if not</returns>
		public bool OnInvokedFunctionFinished(string invokeId, bool bSuccessful)
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			if(null != _DtmEvents)
			{
				if (_DTMModule.Tracer.IsEnabled)
				{
					_DTMModule.Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Sending OnInvokedFunctionFinished [InvokeId:" + invokeId + "] [Result:" + bSuccessful.ToString() + "]");
				}
				try
				{
					_DtmEvents.OnInvokedFunctionFinished(invokeId, bSuccessful);
					bRet = true;
				}
				catch (Exception e){_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);}
			}
			_DTMModule.Tracer.TraceOut();
			return (bRet);
		}

		/// <summary>
		/// This method sets the state of the specified upload ID to started
		/// </summary>
		/// <param name="invokeId">invokeID for upload</param>
		internal void OnUploadStarted(string invokeId)
		{
			lock(this)
			{
				if(!_UpDownloads.Contains(invokeId))
				{
					_UpDownloads.Add(invokeId);
				} else
				{
					_DTMModule.Tracer.Error(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "OnUploadStarted called with existing invokeId: " + invokeId);
				}
			}
		}

		/// <summary>
		/// This method sets the state of the specified upload ID to cancelled
		/// </summary>
		/// <param name="invokeId">invokeID for upload</param>
		internal void OnUploadCancelled(string invokeId)
		{
			lock(this)
			{
				if(_UpDownloads.Contains(invokeId))
				{
					_UpDownloads.Remove(invokeId);
				} else
				{
					_DTMModule.Tracer.Error(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "OnUploadCancelled called with not existing invokeId: " + invokeId);
				}
			}
		}

		/// <summary>
		/// This method sends OnUploadFinished event to the fdt window.
		/// </summary>
		/// <param name="invokeId">ID of the upload that finished</param>
		/// <param name="bSuccess">true if the invoke was successful, false if not</param>
		/// <returns>true if event was sent, false if not</returns>
		public bool OnUploadFinished(string invokeId, bool bSuccess)
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			if(null != _DtmEvents)
			{
				// The lock guards the id list the same way as in OnDownloadFinished, and the same
				// async send and unlock order applies to uploads.
				lock(this)
				{
					if(_UpDownloads.Contains(invokeId))
					{
						if (_DTMModule.Tracer.IsEnabled)
						{
							_DTMModule.Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Sending OnUploadFinished [InvokeId:" + invokeId + "] [Result:" + bSuccess.ToString() + "]");
						}
						try
						{
							// send event
							// Asnyc call is used to prevent deadlocks with fdt window
							AsyncUpDownloadFinished a = new AsyncUpDownloadFinished(SendUploadFinished);
							// The host is notified on another thread; the id is only removed and
							// the dataset only unlocked once SendUploadFinished runs.
							ThreadUtil.FireAndForget(a, new object[]{invokeId, bSuccess});

							// set dataset status to all data loaded
							if (bSuccess)
								_DTMModule.Parameter.SetDataSetState = CWBaseDefinitions.DATASET_STATE.ALL_DATA_LOADED;
							bRet = true;
						}
						catch (Exception e){_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);}
					}
					else
					{
						_DTMModule.Tracer.Error(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "OnUploadFinished called for invalid invokeId [InvokeId:" + invokeId + "]");
					}
				}
			}
			_DTMModule.Tracer.TraceOut();
			return (bRet);
		}

		/// <summary>
		/// This method sends OnOnlineStateChanged event to the fdt window.
		/// The state is only sent if the DTM is configured at least.
		/// </summary>
		/// <param name="bChange">true: DTM is online, false: DTM is Offline</param>
		/// <returns>true if event was sent, false if not</returns>
		internal bool OnOnlineStateChanged(bool bChange) 
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			// Online state changes are reported only once the driver is at least configured; in
			// any earlier state the call returns false and the remembered state is not touched.
			CWBaseDefinitions.FDT_STATE state = _DTMModule.CurrentState;
			if(state == CWBaseDefinitions.FDT_STATE.CONFIGURED ||
				state == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET ||
				state == CWBaseDefinitions.FDT_STATE.GOINGOFFLINE ||
				state == CWBaseDefinitions.FDT_STATE.GOINGONLINE ||
				state == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING || 
				state == CWBaseDefinitions.FDT_STATE.ONLINE)
			{
				if(null != _DtmEvents)
				{
					// A value equal to the last one sent is dropped, and the remembered value
					// starts as false, so the first offline report is never sent.
					if (_LastOnlineState != bChange)
					{
						// The value is stored before sending, so if the host call throws, the same
						// value will not be retried.
						_LastOnlineState = bChange;
						if (_DTMModule.Tracer.IsEnabled)
						{
							_DTMModule.Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Sending OnOnlineState(" + bChange.ToString() + ")");
						}
						try
						{
							_DtmEvents.OnOnlineStateChanged(_DTMModule.SystemTag, bChange);
							bRet = true;
						}
						catch (Exception e){_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);}
					}
					else
					{
						if (_DTMModule.Tracer.IsEnabled)
						{
							_DTMModule.Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Prevented to send OnOnlineState(" + bChange.ToString() + ") twice");
						}
					}
				}
			}

			_DTMModule.Tracer.TraceOut();
			return (bRet);
		}


		/// <summary>
		/// This method sends OnPreparedToReleaseapplication event to the fdt window.
		/// </summary>
		/// <returns>true if event was sent, false if not</returns>
		internal bool OnPreparedToRelease()
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;

			try
			{
				//Ask state
				CWBaseDefinitions.FDT_STATE state = _DTMModule.CurrentState;

				// The release notice is sent only in these states; in any other state the method
				// returns false without sending it.
				if (state == CWBaseDefinitions.FDT_STATE.NEWENABLED ||
					state == CWBaseDefinitions.FDT_STATE.CONFIGURED ||
					state == CWBaseDefinitions.FDT_STATE.DESTROYED 
					)
				{
					if (null != _DtmEvents)
					{
						if (_DTMModule.Tracer.IsEnabled)
						{
							_DTMModule.Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Sending OnPreparedToRelease");
						}
						try
						{
							_DtmEvents.OnPreparedToRelease(_DTMModule.SystemTag);
							bRet = true;
						}
						catch (Exception e){_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);}
					}
				}
			}
			catch(Exception Ex)
			{
				// The outer handler also catches a failure reading the state; TraceOut below still
				// uses the module reference, so a null module will throw there.
				if (_DTMModule != null)
				{
					_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, Ex);
				}
			}

			_DTMModule.Tracer.TraceOut();
			return bRet;
		}


		/// <summary>
		/// This method sends OnPreparedToReleaseCommunication event to the fdt window.
		/// The event is queued and sent by the invoke manager.
		/// </summary>
		/// <returns>true if event was sent, false if not</returns>
		internal bool OnPreparedToReleaseCommunication()
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			CWBaseDefinitions.FDT_STATE state = _DTMModule.CurrentState;
			// The state is checked now and again when the queued job runs, because it may change
			// before the invoke manager gets to it.
			if(state == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET)
			{
				if(null != _DtmEvents)
				{
					if (_DTMModule.Tracer.IsEnabled)
					{
						_DTMModule.Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Sending OnPreparedToReleaseCommunication");
					}
					try
					{
						// Create event job
						clsInvokeManager invoker = (clsInvokeManager)_DTMModule.JobManager;
						clsFDTJobOnPreparedToReleaseCommunication e = new clsFDTJobOnPreparedToReleaseCommunication(_JobExecuter);

						// queue event
						invoker.QueueJob(e);
						
						bRet = true;
					}
					catch(Exception e){_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);}
				}
			}
	
			_DTMModule.Tracer.TraceOut();
			return bRet;
		}


		/// <summary>
		/// This method sends OnScanResponse event to the fdt window.
		/// </summary>
		/// <param name="strActiveScan">active scan</param>
		/// <param name="strDocument">document of the scan</param>
		internal virtual void OnScanResponse(string strActiveScan, string strDocument)
		{
			_DTMModule.Tracer.TraceIn();

			if (_DtmEvents != null)
			{
				if (_DTMModule.Tracer.IsEnabled)
				{
					_DTMModule.Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Sending OnScanResponse [Scan:" + strActiveScan + "] [Document:" + strDocument + "]" );
				}
				try
				{
					_DtmEvents.OnScanResponse(strActiveScan, strDocument);
				}
				catch (Exception e){_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);}
			}

			_DTMModule.Tracer.TraceOut();
		}

		/// <summary>
		/// This method sends error messages to the fdt window.
		/// </summary>
		/// <param name="strMessage">error string that will be sent to the fdt application</param>
		/// <returns>true if event was sent, false if not</returns>
		public bool OnErrorMessage(string strMessage)
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			if(null != _DtmEvents)
			{
				if (_DTMModule.Tracer.IsEnabled)
				{
					_DTMModule.Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Sending OnErrorMessage [ErrorMessage:" + strMessage + "]");
				}
				try
				{
					_DtmEvents.OnErrorMessage(_DTMModule.SystemTag, strMessage);
					bRet = true;
				}
				catch (Exception e){_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);}
			}
			_DTMModule.Tracer.TraceOut();
			return (bRet);
		}

		/// <summary>
		/// This method sends OnProgress event to the fdt window.
		/// </summary>
		/// <param name="strLabel">Label of progress bar</param>
		/// <param name="iPercent">precentage completed</param>
		/// <param name="bShow">true if the progress label should be displayed, else false</param>
		/// <returns>true if event was sent, false if not</returns>
		public bool OnProgress(string strLabel,	short iPercent, bool bShow)
		{
			_DTMModule.Tracer.TraceIn();

			bool bRet = false;
			// Values outside 0 to 100 are dropped silently and return false; for example 101 is
			// never queued.
			if(iPercent >= 0 && iPercent <= 100)
			{
				if(null != _DtmEvents)
				{
					if (_DTMModule.Tracer.IsEnabled)
					{
						_DTMModule.Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Sending OnProgress [Label:" + strLabel + "] [Percentage:" + iPercent.ToString() + "] [Show:" + bShow.ToString() + "]");
					}
					try
					{
						// Create event job
						clsInvokeManager invoker = (clsInvokeManager)_DTMModule.JobManager;
						clsFDTJobOnProgress e = new clsFDTJobOnProgress(_JobExecuter, strLabel, iPercent, bShow);

						// queue event
						invoker.QueueJob(e);

						bRet = true;
					}
					catch (Exception e){_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);}
				}
			}
			_DTMModule.Tracer.TraceOut();
			return (bRet);
		}

		/// <summary>
		/// Sends the event to release the dataset and to enable parameter access
		/// </summary>
		/// <param name="strInvokeId"></param>
		/// <param name="bSuccess"></param>
		private void SendUploadFinished(string strInvokeId, bool bSuccess)
		{
			// This runs on the worker thread; the lock makes sending, removing the id and
			// unlocking the dataset one step against the other handlers. A host that throws is
			// traced, and the id is still removed and the dataset still unlocked.
			lock(this)
			{
				// Release may have cleared the references before this thread ran; then there is
				// nothing left to send or unlock.
				if(_DTMModule == null)
				{
					return;
				}
				try
				{
					// send event
					_DtmEvents.OnUploadFinished(strInvokeId, bSuccess);
				}
				catch (Exception e){_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);}
			
				// remove download id from supported downloads
				_UpDownloads.Remove(strInvokeId);

				// unlock dtm for editing (locked by domain)
				_DTMModule.UnlockDataset();
			}
		}

		/// <summary>
		/// Sends the event to release the dataset and to enable parameter access
		/// </summary>
		/// <param name="strInvokeId"></param>
		/// <param name="bSuccess"></param>
		private void SendDownloadFinished(string strInvokeId, bool bSuccess)
		{
			// Same sequence as for uploads: notify the host first, then forget the id, then unlock
			// the dataset.
			lock(this)
			{
				// Release may have cleared the references before this thread ran; then there is
				// nothing left to send or unlock.
				if(_DTMModule == null)
				{
					return;
				}
				try
				{
					// send event
					_DtmEvents.OnDownloadFinished(strInvokeId, bSuccess);
				}
				catch (Exception e){_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);}
				// remove download id from supported downloads
				_UpDownloads.Remove(strInvokeId);

				// unlock dtm for editing (locked by domain)
				_DTMModule.UnlockDataset();
			}
		}

		/// <summary>
		/// Executes the single call. Is called by the invoke manager.
		/// </summary>
		/// <param name="Job">Job to execute</param>
		/// <param name="bSynchronous">if set to <c>true</c> the job is executed synchronously, else false.</param>
		/// <returns>true if successful, false if not or interface not connected</returns>
		private bool ExecuteCall(clsAsyncJob Job, bool bSynchronous)
		{
			bool bRet = false;
			// Only the two job types this class queues are handled; any other job returns false.
			if(Job is clsFDTJobOnPreparedToReleaseCommunication)
			{
				// The state is checked again because it may have left COMMUNICATIONSET, or Release
				// may have run, while the job was queued; in that case nothing is sent and false is
				// returned.
				if(null != _DtmEvents && _DTMModule != null && _DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET)
				{
					try
					{
						_DtmEvents.OnPreparedToReleaseCommunication(_DTMModule.SystemTag);
						bRet = true;
					}
					catch (Exception e){_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);}
				}
			}
			else if (Job is clsFDTJobOnProgress)
			{
				clsFDTJobOnProgress ev = (clsFDTJobOnProgress)Job;
				// The interfaces are checked here because Release may have run between queuing and
				// execution; host exceptions are not caught in this branch.
				if(null != _DtmEvents && _DTMModule != null)
				{
					_DtmEvents.OnProgress(_DTMModule.SystemTag, ev.Label, ev.Percent, ev.Show);
					bRet = true;
				}
			}
			return bRet;
		}

		/// <summary>
		/// delegate for OnUploadFinished [async mode]
		/// </summary>
		public delegate void AsyncUpDownloadFinished(string invokeId, bool bSuccess);
	}
}
