using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Threading;
using Jigfdt.Fdt100;
using ZenbeFen.JobManager;
using ZenbeFen.JobManager.PacJob;
using CWBASEINTERFACESLib;


namespace CyleNor
{

	/// <summary>
	/// Summary description for PacActiveX.
	/// </summary>
    public class PacActiveX
        {
            /// <summary>
            /// Bookkeeping for one open or requested window; OnlineStatus and DataSet are fixed at
            /// construction from the function entry.
            /// </summary>
            public class ActiveXData
            {
                #region members

                private string _strInvokeId;
                private int _iFunctionId;
                private string _strInstanceId;
                private CWBaseDefinitions.STATUS _OnlineStatus;
                private CWBaseDefinitions.DATASET _DataSet;
                private ICWGUIInformer _GUIContainer;
                #endregion

                #region properties

                /// <summary>
                /// property to access the invokeId of the current ActiveX control
                /// </summary>
                public string InvokeId { get { return _strInvokeId; } set { _strInvokeId = value; } }

                /// <summary>
                /// Property to access the function id of the current ActiveX control
                /// </summary>
                public int FunctionId { get { return _iFunctionId; } set { _iFunctionId = value; } }

                /// <summary>
                /// Property to access the instance id of the current ActiveX control
                /// </summary>
                public string InstanceId { get { return _strInstanceId; } set { _strInstanceId = value; } }

                /// <summary>
                /// Property to access the 'onlineStatus' of the current ActiveX control
                /// </summary>
                public CWBaseDefinitions.STATUS OnlineStatus { get { return _OnlineStatus; } }

                /// <summary>
                /// Property to access the 'dataset' of the current ActiveX control
                /// </summary>
                public CWBaseDefinitions.DATASET DataSet { get { return _DataSet; } }

                /// <summary>
                /// Property to get or set the reference to the GUIContainer if the current ActiveX control are using the GUIContainer
                /// </summary>
                public ICWGUIInformer GUIContainer { get { return _GUIContainer; } set { _GUIContainer = value; } }
                #endregion

                /// <summary>
                /// constructor of the data class
                /// </summary>
                /// <param name="strInvokeId">empty string if none assigned</param>
                /// <param name="strInstanceId">empty string if none assigned</param>
                /// <param name="iFunctionId">FunctionId of the activeX control</param>
                /// <param name="enOnlineStatus">onlineStaus from function entry</param>
                /// <param name="enDataSet">dataset from function entry</param>
                public ActiveXData(string strInvokeId, string strInstanceId, int iFunctionId, 
                    CWBaseDefinitions.STATUS enOnlineStatus, CWBaseDefinitions.DATASET enDataSet)
                {
                    _strInvokeId = strInvokeId;
                    _strInstanceId = strInstanceId;
                    _iFunctionId = iFunctionId;
                    _OnlineStatus = enOnlineStatus;
                    _DataSet = enDataSet;
                }
            }

		private CWBaseDTM							_DTMModule;
		/// <summary>
		/// Keyed by instance id; holds open requests this plug-in issued for itself until the
		/// container reports the matching start.
		/// </summary>
		private Hashtable							_WaitingRequests;
        /// <summary>
        /// Keyed by the container's invokeId; guarded by lock(this).
        /// </summary>
        private Hashtable m_OpenActiveXControls;
		/// <summary>
		/// Per-functionId count of currently open windows, passed to the ActiveX information
		/// delegate.
		/// </summary>
		private Hashtable							_FunctionCounter;
		private	byte								_colLockBgRed			= 0;
		private	byte								_colLockBgGreen			= 0;
		private	byte								_colLockBgBlue			= 0;
		private	DelegateActiveXChange				_ActiveXInformation;
        private IFdtActiveX                         _FdtActiveX             = null;
        private bool                                _bStateChangeInitialized = false;
		private int									_iCommunicationTurn		= 0;
		private string								_strLockImagePath		= "";
		private bool								_bLockImageTransparent	= false;
        private int									_iOpenOnlineDialogs		= 0;
        /// <summary>
        /// Non-empty while a close thread is running; a further close request is queued again
        /// rather than started.
        /// </summary>
        private string								_strId					= string.Empty;
        private bool                                _CallOnPreparedToRelease = false;
        internal PacActiveX(CWBaseDTM DTMModule, IFdtContainer pContainer)
		{
            if (pContainer is IFdtActiveX)
                _FdtActiveX = (IFdtActiveX)pContainer;

			_DTMModule					= DTMModule;
			_WaitingRequests			= new Hashtable();
            m_OpenActiveXControls		= new Hashtable();
			_FunctionCounter	= new Hashtable();
			_ActiveXInformation = null;
			System.Drawing.Color col	= System.Drawing.SystemColors.AppWorkspace;
			_colLockBgRed				= col.R;
			_colLockBgGreen				= col.G;
			_colLockBgBlue				= col.B;

			// An OnlineDialog.bmp in the data folder becomes the default lock image; without it
			// the path stays empty.
			if(System.IO.File.Exists(DTMModule.DtmDataPath + "\\OnlineDialog.bmp"))
			{
				_strLockImagePath = DTMModule.DtmDataPath + "\\OnlineDialog.bmp";
			}
		}

		internal void Release()
		{
			// Unsubscribes from state changes before _DTMModule is cleared, since unsubscribing
			// needs it.
			TurnOffStateChange();

            _FdtActiveX = null;
            _DTMModule = null;

			_WaitingRequests.Clear();
			_WaitingRequests = null;

            m_OpenActiveXControls.Clear();
            m_OpenActiveXControls = null;

			_FunctionCounter.Clear();
			_FunctionCounter = null;

			_ActiveXInformation = null;
		}

		#region manage ActiveX
		/// <summary>
		/// This method is used to request the FDT container to open an ActiveX. One instance of an ActiveX 
        /// (subUI) represents a DTM function.
		/// </summary>
		/// <param name="functionId">Identification of the DTM function</param>
		/// <param name="strInstanceId">A GUID</param>
		/// <returns>Returns true is the request is successfully issued</returns>
		public bool OpenActiveXRequest(int functionId, ref string strInstanceId)
		{
			return OpenActiveXRequest(_DTMModule.SystemTag, functionId, ref strInstanceId);
		}

		/// <summary>
        /// This method is used to request the FDT container to open an ActiveX. One instance of an ActiveX 
        /// (subUI) represents a DTM function.
		/// </summary>
		/// <param name="systemtag">systemTag of the sending DTM</param>
		/// <param name="functionId">Identification of the DTM function that has to be run</param>
		/// <param name="strInstanceId">A GUID</param>
		/// <returns>Returns true is the request is successfully issued</returns>
		public bool OpenActiveXRequest(string systemtag, int functionId, ref string strInstanceId)
		{
			bool bRetVal = false;
			
			if(_FdtActiveX != null)
			{
				try
				{
					string argsValue = "<?xml version=\"1.0\"?><FDT xmlns=\"x-schema:DTMFunctionCallSchema.xml\" xmlns:func=\"x-schema:DTMFunctionsSchema.xml\" xmlns:appId=\"x-schema:FDTApplicationIdSchema.xml\" ><FDTFunctionCall func:functionId=\"" + functionId.ToString() + "\"></FDTFunctionCall></FDT>";

					strInstanceId = System.Guid.NewGuid().ToString();

					// Only requests for this plug-in's own system tag are recorded, compared
					// case-insensitively; requests for other tags are passed through without
					// bookkeeping.
					if(systemtag.ToUpper() == _DTMModule.SystemTag.ToUpper())
					{
						CWBaseDefinitions.FunctionInfo.FunctionEntry entry = null;
						CWBaseDefinitions.STATUS onlineStatus = CWBaseDefinitions.STATUS.ENABLED;
						CWBaseDefinitions.DATASET dataset = CWBaseDefinitions.DATASET.OFFLINE;
				
						// A function with no entry falls back to ENABLED and the offline dataset.
						if((entry = _DTMModule.Functions.GetFunctionEntry(functionId)) != null)
						{
							onlineStatus = entry.Status;
							dataset = entry.DataSet;
						}

						_WaitingRequests.Add(strInstanceId, new PacActiveX.ActiveXData("", strInstanceId, functionId, onlineStatus, dataset));
					}

					bRetVal = _FdtActiveX.OpenActiveXControlRequest(systemtag, argsValue);

					// The recorded request is dropped if the container refuses it, so no stale
					// entry waits for a start that will not come.
					if(bRetVal == false && systemtag.ToUpper() == _DTMModule.SystemTag.ToUpper())
					{
						_WaitingRequests.Remove(strInstanceId);
					}
				}
				catch ( System.Exception e)
				{
					_DTMModule.Tracer.Exception(TRACE_MODULE.GENERICBASE, e);
				}
			}

			return bRetVal;
		}
        /// <summary>
        /// This method is used to request the FDT container to close an ActiveX. One instance of an ActiveX  
        /// (subUI) represents a DTM function.
        /// To close the ActiveX successfully the FDT container needs specific information. These information are 
        /// getting using the FDT events onActiveXStarted and onActiveXStopped. 
        /// onActiveXStarted provides the InvokeId that is always generated by the FDT container, the onActiveXStopped 
        /// provides the InvokeId and the InstanceId that has to be assigned to the CloseActiveXControlRequest. 
        /// </summary>
        /// <param name="strInstanceOrInvokeId">Either the InvokeId or the InstanceId</param>
        /// <returns>Returns true is the request is successfully issued, otherwise false</returns>
		public bool CloseActiveXRequest(string strInstanceOrInvokeId)
		{
			return _DTMModule.JobManager.QueueJob(new ZenbeFen.JobManager.PacJob.clsPacJobCloseActiveXControlRequest(strInstanceOrInvokeId, new delAsyncJobExecute(ExecuteCall)));
		}

		private bool ExecuteCall(clsAsyncJob Job, bool bSynchronous)
		{
			bool bRetVal = false;
			
			if(Job is clsPacJobCloseActiveXControlRequest)
			{
				string strInvokeId = ((clsPacJobCloseActiveXControlRequest)Job).InvokeId;
				
				// Only one close runs at a time; while _strId is set the job is requeued.
				if(_FdtActiveX != null && _strId == string.Empty)
				{
					try
					{
						lock(this)
						{
							// The argument may be an instance id; it is translated to the matching
							// invokeId. If neither matches, it is passed on unchanged.
							if(m_OpenActiveXControls.Contains(strInvokeId) == false)
							{
								foreach(DictionaryEntry de in m_OpenActiveXControls)
								{
									PacActiveX.ActiveXData axData = ((PacActiveX.ActiveXData)de.Value);

									if(axData.InstanceId == strInvokeId)
									{
										strInvokeId = axData.InvokeId;
										break;
									}
								}				
							}
						}

						_strId = strInvokeId;
						
						// The close call runs on its own thread so the job handler returns before
						// the container processes the close.
						Thread t = new Thread(new ThreadStart(ThreadCloseActiveXControl));
						t.Start();
						bRetVal = true;
					}
					catch(Exception e)
					{
						_DTMModule.Tracer.Exception(TRACE_MODULE.GENERICBASE, e);
					}
				}
				else if(_strId != string.Empty)
				{
					bRetVal = _DTMModule.JobManager.QueueJob(new ZenbeFen.JobManager.PacJob.clsPacJobCloseActiveXControlRequest(strInvokeId, new delAsyncJobExecute(ExecuteCall)));
				}
			}
			else if(Job is PacJobUnlockDataset)
			{
				if(_DTMModule != null)
				{
					_DTMModule.UnlockDataset();
				}

				bRetVal = true;
			}

			return bRetVal;
		}

		private void ThreadCloseActiveXControl()
		{
			try
			{
				_FdtActiveX.CloseActiveXControlRequest(_strId);
			}
			catch(Exception e)
			{
				// Release may have cleared the references before this thread ran.
				if(_DTMModule != null)
				{
					_DTMModule.Tracer.Exception(TRACE_MODULE.GENERICBASE, e);
				}
			}
			// Clearing the id releases the single close slot for the next queued request.
			_strId = string.Empty;
		}

		/// <summary>
        /// <para>
		/// Called by an IFdtContainer after calling successful FdtActiveX::OpenActiveXControlRequest. 
        /// </para>
        /// <para>
		/// Communicates to the DTM that a DTM subUI has been requested and that the instantiated subUI receives a 
		/// unique invokeId that has to be used by the subUI while calling IDtmActiveX::SetGUIContainer.
        /// </para>
		/// </summary>
		/// <param name="invokeId">A GUID that the DTM use to reference an UI subUI after being created.</param>
		/// <param name="functionId">Identification of the DTM function id that has to be executed.</param>
		public void ActiveXStarted(string invokeId, int functionId)
		{
			ActiveXData axData = null;

			if(_WaitingRequests.Count > 0)
			{
				// Matches on functionId only; with several waiting requests for the same function
				// the last one enumerated wins.
				foreach(DictionaryEntry de in _WaitingRequests)
				{
					PacActiveX.ActiveXData data = ((PacActiveX.ActiveXData)de.Value);

					if(data.FunctionId == functionId)
					{
						axData = data;
						axData.InvokeId = invokeId;
					}
				}
			}
			
			CWBaseDefinitions.FunctionInfo.FunctionEntry entry = null;
			CWBaseDefinitions.STATUS onlineStatus = CWBaseDefinitions.STATUS.ENABLED;
			CWBaseDefinitions.DATASET dataset = CWBaseDefinitions.DATASET.OFFLINE;
			
			// A start with no waiting request (opened by the container itself) still gets tracked,
			// with settings taken from the function entry.
			if(axData == null)
			{
				if((entry = _DTMModule.Functions.GetFunctionEntry(functionId)) != null)
				{
					onlineStatus = entry.Status;
					dataset = entry.DataSet;
				}

				axData = new PacActiveX.ActiveXData(invokeId, "", functionId, onlineStatus, dataset);
			}
			else
			{
				_WaitingRequests.Remove(axData.InstanceId);
			}

			// DataSet value 0 counts as an online dialog for IsOnlineDialogOpened; the same test
			// in ActiveXStopped keeps the count balanced.
			if(axData != null && axData.DataSet == 0)
			{
				_iOpenOnlineDialogs ++;
			}

			lock(this)
			{
				// Adding an invokeId that is already present throws, since Hashtable.Add rejects
				// duplicate keys.
				m_OpenActiveXControls.Add(axData.InvokeId, axData);
			}
			
			// The dataset is locked once when the first window opens and unlocked when the last
			// one closes.
			if(m_OpenActiveXControls.Count == 1)
			{
				_DTMModule.LockDataset();
			}

			if(_FunctionCounter.Contains(functionId) == true)
			{
				_FunctionCounter[functionId] = (int)_FunctionCounter[functionId]+1;
			}
			else
			{
				_FunctionCounter.Add(functionId, 1);
			}

			if(_ActiveXInformation != null)
			{
				_ActiveXInformation((bool)true, functionId, invokeId, (int)_FunctionCounter[functionId]);
			}
		}
		
		/// <summary>
        /// Communicate to the DTM that a DTM subUI has been closed and also that the InvokeId is not longer valid.
		/// </summary>
		/// <param name="invokeId">A GUID that the DTM use to reference the finished UI subUI.</param>
		public  void ActiveXStopped(string invokeId)
		{
			int	functionId			= 0;
			bool bCom = false;
            bool bCallOnPreparedToRelease = false;
			
			lock(this)
			{
				// An unknown invokeId only raises an error message; counters and lock state stay
				// unchanged.
				if(m_OpenActiveXControls.Contains(invokeId) == true)
				{
					ActiveXData axData	= (ActiveXData)m_OpenActiveXControls[invokeId];
					m_OpenActiveXControls.Remove(invokeId);
                    if (axData != null && axData.DataSet == 0)
                    {
                        _iOpenOnlineDialogs--;
                    }
					functionId = axData.FunctionId;
					
					if(m_OpenActiveXControls.Count == 0)
					{
                        // The unlock is queued as a job instead of called directly, so it runs
                        // outside this lock.
                        _DTMModule.JobManager.QueueJob(new PacJobUnlockDataset(new delAsyncJobExecute(ExecuteCall)));

                        TurnOffStateChange();

                        // A pending release request is consumed only once the last window has
                        // closed, and OnPreparedToRelease is called after the lock is left.
                        if(this._CallOnPreparedToRelease == true)
                        {
                            this._CallOnPreparedToRelease = false;
                            bCallOnPreparedToRelease = true;
                        }
					}
					if(_FunctionCounter.Contains(functionId))
					{
						_FunctionCounter[functionId] = (int)_FunctionCounter[functionId] -1;
					}
					else
					{
						_DTMModule.Events.OnErrorMessage("FunctionId missed");
					}
					bCom = true;
				}
				else
				{
					_DTMModule.Events.OnErrorMessage("InvokeId missed");
				}
			}
			// The delegate runs outside the lock, and its exceptions are traced so that the
			// release step below still runs.
			if(bCom == true && _ActiveXInformation != null)
			{
				try
				{
					_ActiveXInformation((bool)false, functionId, invokeId, (int)_FunctionCounter[functionId]);
				}
				catch(Exception e)
				{
					_DTMModule.Tracer.Exception(TRACE_MODULE.GENERICBASE, e);
				}
			}
            
            if (bCallOnPreparedToRelease == true)
            {
                _DTMModule.OnPreparedToRelease();
            }
		}

		internal void SetGUIContainer(string invokeId, ICWGUIInformer pGUIContainer)
        {
            // Subscribes to state changes on the first GUI container; TurnOffStateChange undoes
            // this when the last window closes.
            this.TurnOnStateChange();

			ActiveXData axData		= null;

			lock(this)
			{
				axData = (ActiveXData)m_OpenActiveXControls[invokeId];
				// A container for an invokeId that is not open is ignored.
				if(axData != null)
				{
					axData.GUIContainer = pGUIContainer;

					ICWGUILicense oGUILicense = pGUIContainer as ICWGUILicense;
					if (oGUILicense != null && this._DTMModule.LicenseStatus != null)
					{
						this._DTMModule.LicenseStatus.GUILicense = oGUILicense;
						this._DTMModule.LicenseStatus.SetLicenseStatus();
					}

					InformGUIContainerAboutDTMState(pGUIContainer, this._DTMModule.CurrentState);

					pGUIContainer.SetCustomLock(this._colLockBgRed,
												this._colLockBgGreen,
												this._colLockBgBlue,
												this._strLockImagePath,
												this._bLockImageTransparent);

					CWBaseDefinitions.FunctionInfo.FunctionEntry entry = _DTMModule.Functions.GetFunctionEntry(axData.FunctionId);
					if(entry != null)
					{
						if(entry.DataSet == CWBaseDefinitions.DATASET.OFFLINE)
						{
							pGUIContainer.SetStatusPart(2, 1033, "Database");
						}
						else
						{
							pGUIContainer.SetStatusPart(2, 1035, "Device");
						}
					}
					else
					{
						pGUIContainer.SetStatusPart(2, 1035, "Device");
					}

					pGUIContainer.SetStatusPart(5, 1008, "|Direct mode");

					// An online-only function opened while not online, or an offline-only one opened
					// while online, starts out locked.
					if((this._DTMModule.CurrentState != CWBaseDefinitions.FDT_STATE.ONLINE && axData.OnlineStatus == CWBaseDefinitions.STATUS.ENABLED_ONLINE)
						|| (this._DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE && axData.OnlineStatus == CWBaseDefinitions.STATUS.ENABLED_OFFLINE))
					{
						axData.GUIContainer.SetLock(true);
					}
				}
			}
		}
        
        #region delegation of the ActiveX information

        /// <summary>
        /// Adds a delegate for receiving information over the ActiveX container. This method can be 
		/// used by the application to get passive information while the ActiveX is running. The 
		/// application can add or remove subscriptions for each function by using the AddDelegate, or 
		/// RemoveDelegate methods for each functionId.
        /// </summary>
		/// <param name="newCallback"></param>
		public void AddDelegate(DelegateActiveXChange newCallback)
		{
			_ActiveXInformation += newCallback;
		}
        /// <summary>
        /// Cancels a delegate for receiving information over the ActiveX container. This method can be 
		/// used by the application to no longer receive passive information while the ActiveX is running. The 
		/// application can add or remove subscriptions for each function by using the AddDelegate, or 
		/// RemoveDelegate methods for each functionId.
        /// </summary>
        /// <param name="newCallback"></param>
		public void RemoveDelegate(DelegateActiveXChange newCallback)
		{
			_ActiveXInformation -= newCallback;
		}
		#endregion

		internal void TriggerCommunicationIcon()
		{
			// ICommLayer starts a transaction
			int iGUIContianerResId = 0;
			// Cycles through resources 1012, 1013, 1014, then 1011 and back to the start, one step
			// per transaction, animating the icon.
			switch(++_iCommunicationTurn)
			{
				case 1 : iGUIContianerResId = 1012; break;
				case 2 : iGUIContianerResId = 1013; break;
				case 3 : iGUIContianerResId = 1014; break;
				default: iGUIContianerResId = 1011; _iCommunicationTurn = 0; break;
			}

			lock(this)
			{
				foreach(DictionaryEntry de in m_OpenActiveXControls)
				{
					PacActiveX.ActiveXData axData = ((PacActiveX.ActiveXData)de.Value);
					if(axData.GUIContainer != null)
					{
						axData.GUIContainer.SetStatusPart(1, iGUIContianerResId, "|Transaction traffic");
					}
				}
			}
		}
		
		#region SetCustom CurserUI and BG

		/// <summary>
        /// Sets the background color for the locked container.
        /// </summary>
		/// <param name="colRed"></param>
		/// <param name="colGreen"></param>
		/// <param name="colBlue"></param>
		public void SetLockBGColor(byte colRed, byte colGreen, byte colBlue)
		{
			_colLockBgRed = colRed;
			_colLockBgGreen = colGreen;
			_colLockBgBlue = colBlue;
		}

		/// <summary>
        /// Defines the background picture of the container when locked.
        /// </summary>
		/// <param name="strFilePath">Path to the bmp image.</param>
		/// <param name="bTransparent">Make bitmap transparent</param>
		public void SetLockBitmap(string strFilePath, bool bTransparent)
		{
			_strLockImagePath		= strFilePath;
			_bLockImageTransparent	= bTransparent;
		}
		#endregion

		#region properties

		/// <summary>
		/// Returns true if at least one online dialog is open. Otherwise false.
		/// </summary>
		public bool IsOnlineDialogOpened
		{
			get
			{
				return _iOpenOnlineDialogs > 0;
			}
		}

		#endregion

		internal bool CloseAllActiveXControls()
		{
            bool bRes = false ;

			if(m_OpenActiveXControls != null && m_OpenActiveXControls.Count > 0)
			{
				bRes = true;

				// Release is requested even when no window is open; in that case nothing here
				// calls OnPreparedToRelease.
				this._CallOnPreparedToRelease = true;
			
				lock(this)
				{
					foreach(DictionaryEntry de in m_OpenActiveXControls)
					{
						ActiveXData axData = ((ActiveXData)de.Value);

						// Closes are only queued here, so ActiveXStopped, which removes entries,
						// does not run during this enumeration.
						CloseActiveXRequest(axData.InvokeId);
					}
				}
			}
            else
            {
                this._CallOnPreparedToRelease = true;
            }
			return bRes ;
		}

		#region InformGUIContainerAboutDTMState

		/// <summary>
		/// Sets the DTM status in the GUIContainer windows status bar.
		/// </summary>
		/// <param name="GUIContainer">Reference to the GUIContainer object</param>
		/// <param name="enFDTState">Status that will set in the GUIContainer</param>
		private void InformGUIContainerAboutDTMState(ICWGUIInformer	GUIContainer,
			CWBaseDefinitions.FDT_STATE enFDTState)
		{
			switch(enFDTState)
			{
				case CWBaseDefinitions.FDT_STATE.GOINGONLINE:
					GUIContainer.SetStatusPart(0, 1005, "Connecting...");
					break;
				case CWBaseDefinitions.FDT_STATE.ONLINE:
					GUIContainer.SetStatusPart(0, 1006, "Connected");
					break;
				case CWBaseDefinitions.FDT_STATE.GOINGOFFLINE:
					GUIContainer.SetStatusPart(0, 1015, "Disconnecting...");
					break;
				case CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING:
					GUIContainer.SetStatusPart(0, 1005, "Checking device...");
					break;
				default:
					GUIContainer.SetStatusPart(0, 1025, "No connection");
					break;
			}

			// Notify GUIControl about the new state
			GUIContainer.OnStateChanged((int)enFDTState);
		}
		#endregion

		internal int NumberOfOpenControls()
		{
			int iCount = 0;
			
			if(m_OpenActiveXControls != null)
			{
				iCount= m_OpenActiveXControls.Count;
			}

			return iCount;
		}

		private void OnStateChange(CWBaseDefinitions.FDT_STATE oldState, CWBaseDefinitions.FDT_STATE newState)
		{
			lock(this)
			{
				foreach(DictionaryEntry de in m_OpenActiveXControls)
				{
					PacActiveX.ActiveXData axData = ((PacActiveX.ActiveXData)de.Value);
					if(axData.GUIContainer != null)
					{
						InformGUIContainerAboutDTMState(axData.GUIContainer, newState);

						// Going online unlocks windows that allow online use; leaving online
						// unlocks those that allow offline use. Other transitions leave the lock
						// state unchanged.
						if(newState == CWBaseDefinitions.FDT_STATE.ONLINE)
						{
							if(axData.OnlineStatus == CWBaseDefinitions.STATUS.ENABLED_ONLINE || axData.OnlineStatus == CWBaseDefinitions.STATUS.ENABLED)
							{
								axData.GUIContainer.SetLock(false);
							}
							else
							{
								axData.GUIContainer.SetLock(true);
							}
						}
						else
						{
							if(oldState == CWBaseDefinitions.FDT_STATE.ONLINE)
							{
								if(axData.OnlineStatus == CWBaseDefinitions.STATUS.ENABLED_OFFLINE || axData.OnlineStatus == CWBaseDefinitions.STATUS.ENABLED)
								{
									axData.GUIContainer.SetLock(false);
								}
								else
								{
									axData.GUIContainer.SetLock(true);
								}
							}
						}
					}
				}
			}
		}

        private void TurnOnStateChange()
        {
            if (this._bStateChangeInitialized == false)
            {
                this._DTMModule.Delegates.DelegateStateChanged +=new DelegateStateChanged(OnStateChange);
                this._bStateChangeInitialized = true;
            }
        }

        private void TurnOffStateChange()
        {
            if (this._bStateChangeInitialized == true)
            {
                // Removing a new delegate instance works because delegate equality compares target
                // and method.
                this._DTMModule.Delegates.DelegateStateChanged -=new DelegateStateChanged(OnStateChange);
                this._bStateChangeInitialized = false;
            }
        }
        #endregion
	}
}
