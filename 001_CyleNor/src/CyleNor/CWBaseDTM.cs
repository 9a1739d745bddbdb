using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Resources;
using System.Threading;
using System.Runtime.InteropServices;

using ZenbeFen.JobManager;
using ZenbeFen.JobManager.FDTJob;

using Microsoft.Win32;

using CWBaseDefinitions;

using Jigfdt.Fdt100;
using Jigfdt.COMInterop;

namespace CyleNor
{
	/// <summary>
	/// CWBaseDTM is the standard base class for FDT DTM development. Its functionality can be extended 
	/// by attaching components to the subpackages. New functionality can be added by inheriting from this class 
	/// and overriding the virtual methods.
	/// To implement your own DTM you have to inherit from CWBaseDTM and override the abstract methods.
	/// </summary>
	public abstract class CWBaseDTM : IDtm, IDtmParameter, IDtmInformation, IDtmActiveXInformation, IDtmDocumentation, IFdtEvents, 
		CWBASEINTERFACESLib.ICWGUIConnProvider, UCOMIPersistStreamInit, UCOMIPersistPropertyBag, UCOMIPersist, IDtmChannel {

		#region private data

		/// <summary>
		/// Every key the base class writes starts with this prefix, and LoadPersistentData reads
		/// the same names. Changing it makes stored data of existing instances unreadable.
		/// </summary>
		internal const string CINTERNALPERSISTPREFIX = "_DTM_";

		private string                       _FrameInfo	= "";
		private bool                         _Environment2Called = false;
		private string						 _SystemGuiLabel = "";

		// Data members
		private FDT_STATE                    _CurrentState;
		private IFdtContainer                _FDTContainer;
		private CWBaseComm                   _CommModule;		// Communication module; this holds all the communication information which may be for example an IP address and the Network Address string, which
		// represents the modules address in the host system address space
		private CWBaseBusinessObject         _BOModule;
		private ComponentManager             _PacComponents;	// Activates and deactivates a set of components that represent a functional entity
		private CWTracer                     _Tracer;			// Tracing information
		private DTMConfiguration             _Configuration;	// Configuration parameters which allow changing the behaviour of the FDT Base class, like temp path
		private InformationInfo              _DtmInformation;	// Management class for Enviromnet parameters
		private ParameterInfo                _Parameter;		// Management class for the DeviceParameter
		private FunctionInfo                 _FunctionInfo;	// Management class for the Functions of the DTM
		private string                       _DtmDataPath;		// Temporary path where stuff for each instance of the DTM is stored
		private UserInfo                     _UserInfo;			// Stores userrelevant informations
		private string                       _SystemTag;		// SystemTag string used for frames
		private string						 _DeviceName;		// Readable name of the device
		private string                       _AssemblyName;		// Assemblyname without the trailing extension(".dll" or ".exe")
		private System.Version	             _AssemblyVersion;	// Assemblyversion
		private string                       _SchemaPath;		// Path where schemas are located; set by FDT frame application
		private string						 _OperationState;	// Holds the operation state of the DTM
		private string						 _DeviceType;		// Holds the type of the DTM
		private bool						 _PrivateDialogEnabled; // Is the private dialog enabled

		private IFdtCommunication            _FdtCommunication;	// Reference to frames communication module

		private int			                 _LanguageId;		// LanguageId
		
		private bool                         _bReleaseCommSignaled;
		private bool						 _bReleasingComm;


		private bool						_bReleaseCalled;	// was PrepareToRelease already called

		private byte[]						_PersistBuffer;

		private object						_SyncPersistency;	// Locking object for persistency
		private object						_SyncLocking;		// Locking object for locking 

		private bool						_bPersistRead;		// did we already read from disc

		private ILicense					_uLicense;			// License of the DTM
		private CLicenseStatus				_LicenseStatus;		// License status shown by the frame

		private clsJobManager				_JobManager;		// JobManager for asynchronous calls
		private delAsyncJobExecute			_FdtJobExecuter;	// Callback delegate for the JobManager
		private Timer						_OnProgressTimer;	// Timer for OnProgress events

		private CWChannelCollection			_ChannelCollection;	// Collection of channels

		/// <summary>
		/// Counts locks other parties announced through OnLockDataSet and OnUnlockDataSet. It has
		/// no floor, so an unlock without a lock drives it below zero.
		/// </summary>
		private int							_iIsDatasetLocked = 0;	// Dataset locked by others
		/// <summary>
		/// Set while the last own lock is held back for a pending save. Whichever of Save or the
		/// SaveRequest follow-up sees it first clears it and releases the held count.
		/// </summary>
		private bool						_bIsSaveRequestSend = false;
		/// <summary>
		/// Nesting depth of own locks. The frame's lock is taken at 0 to 1 and given back at 1 to
		/// 0.
		/// </summary>
		private int							_iHasDatasetLock = 0;	// Own dataset lock counter

		private PacTopology					_PacTopology = null;
		private PacEvents					_PacEvents = null;
		private PacScanEvents				_PacScanEvents = null;
		private PacDelegates				_PacDelegates = null;
		private PacDialog					_PacDialog = null;
		private PacActiveX					_PacActiveX = null;
		private PacResource					_PacResource = null;

		#endregion

		#region Properties

		/// <summary>
		/// Stores the SystemGuiLabel (supplied by the frame application)
		/// </summary>
		public string SystemGuiLabel
		{
			get { return _SystemGuiLabel; }
		}
		/// <summary>
		/// Stores the FrameInfo string (supplied in Environment2)
		/// </summary>
		public string FrameInfo
		{
			get { return _FrameInfo; }
		}
		/// <summary>
		/// Returns the actual DTM state
		/// </summary>
		public FDT_STATE CurrentState
		{
			get { return _CurrentState; }
		}
		internal IFdtContainer FdtContainer
		{
			get { return _FDTContainer; }
		}
		/// <summary>
		/// The communication module - reference only 
		/// </summary>
		public CWBaseComm CommModule
		{
			get { return _CommModule; }
		}
		/// <summary>
		/// The business object module - reference only
		/// </summary>
		public CWBaseBusinessObject BOModule
		{
			get { return _BOModule; }
		}
		/// <summary>
		/// The tracer module
		/// </summary>
		public CWTracer Tracer
		{
			get { return _Tracer; }
		}
		/// <summary>
		/// The DTM's configuration
		/// </summary>
		public DTMConfiguration Configuration
		{
			get { return _Configuration; }
		}
		/// <summary>
		/// Information of the DTM
		/// </summary>
		public InformationInfo DtmInformation
		{
			get { return _DtmInformation; }
		}
		/// <summary>
		/// Device parameters of the DTM
		/// </summary>
		public ParameterInfo Parameter
		{
			get { return _Parameter; }
		}
		/// <summary>
		/// Functions
		/// </summary>
		public FunctionInfo Functions
		{
			get
			{
				// Built on first use. ReleaseComponents and RecalculateFunctions null it so it is
				// rebuilt.
				if (null == _FunctionInfo)
				{
					_FunctionInfo = new FunctionInfo(this);
					CalculateFunctions(ref _FunctionInfo);
				}
				return _FunctionInfo;
			}
		}
		/// <summary>
		/// DTM data path
		/// </summary>
		public string DtmDataPath
		{
			get { return _DtmDataPath; }
		}
		internal string SetDtmDataPath
		{
			set { _DtmDataPath = value; }
		}
		/// <summary>
		/// User information of the DTM
		/// </summary>
		public UserInfo UserInfo
		{
			get { return _UserInfo; }
		}
		/// <summary>
		/// System tag of the DTM
		/// </summary>
		public string SystemTag
		{
			get { return _SystemTag; }
		}
		/// <summary>
		/// DTM's device name
		/// </summary>
		public string DtmDeviceName
		{
			get { return _DeviceName; }
		}
		internal string SetDtmDeviceName
		{
			set { _DeviceName = value; }
		}
		/// <summary>
		/// DTM assemble's name
		/// </summary>
		public string AssemblyName
		{
			get { return _AssemblyName; }
		}
		/// <summary>
		/// DTMs assembly version
		/// </summary>
		public Version AssemblyVersion
		{
			get { return _AssemblyVersion; }
		}
		/// <summary>
		/// Path assemple's to Xml schema files
		/// </summary>
		public string XMLSchemaPath
		{
			get { return _SchemaPath; }
		}
		/// <summary>
		/// Returns true, if private dialog was enabled
		/// </summary>
		public bool IsPrivateDialogEnabled
		{
			get { return _PrivateDialogEnabled; }
		}
		/// <summary>
		/// used to deliver IFdtCommunication from Frame to DTM
		/// </summary>
		internal IFdtCommunication FdtCommunication 
		{ 
			get 
			{
				return _FdtCommunication;
			}
			set
			{
				_FdtCommunication = value;
			}
		}
		/// <summary>
		/// Currently selected language Id.
		/// </summary>
		public int LanguageId
		{
			get { return _LanguageId; }
		}
		internal bool ReleaseCommSignaled
		{
			get { return _bReleaseCommSignaled; }
			set { _bReleaseCommSignaled = value;}
		}
		internal bool ReleasingComm
		{
			get { return _bReleasingComm; }
		}
		/// <summary>
		/// License of the DTM
		/// </summary>
		public ILicense License
		{
			get { return _uLicense; }
			set { _uLicense = value; }
		}
		/// <summary>
		/// License status of the DTM
		/// </summary>
		public CLicenseStatus LicenseStatus
		{
			get { return _LicenseStatus; }
			set { _LicenseStatus = value; }
		}
		/// <summary>
		/// JobManager for asynchronous calls
		/// </summary>
		public clsJobManager JobManager
		{
			get { return _JobManager; }
		}
		internal delAsyncJobExecute FdtJobExecuter
		{
			get { return _FdtJobExecuter; }
		}
		internal Timer OnProgressTimer
		{
			get { return _OnProgressTimer; }
		}
		public bool IsDatasetLocked
		{
			get
			{
				bool retVal;

				Monitor.Enter(_SyncLocking);
				try
				{
					retVal = _iIsDatasetLocked > 0;
				}
				finally
				{
					Monitor.Exit(_SyncLocking);
				}
				return retVal;
			}
		}
		public bool HasDatasetLock
		{
			get
			{
				bool retVal;

				Monitor.Enter(_SyncLocking);
				try
				{
					retVal = _iHasDatasetLock > 0;
				}
				finally
				{
					Monitor.Exit(_SyncLocking);
				}
				return retVal;
			}
		}
		#endregion

		#region Abstract

		/// <summary>
		/// Handles the assignment of the frame's communication module
		/// </summary>
		/// <param name="communication">Reference to communication module</param>
		/// <returns>True on success</returns>
		protected abstract bool HandleIDtm_SetCommunication(IFdtCommunication communication);

		/// <summary>
		/// Fills the information of the DTM
		/// </summary>
		/// <param name="DtmInfo">Information to fill</param>
		protected abstract void HandleIDtmInformation_GetInformation(ref InformationInfo DtmInfo);

		/// <summary>
		/// Calculates the parameters of the DTM
		/// </summary>
		/// <param name="ParameterInfo">Parameters to calculate</param>
		/// <returns>True on success</returns>
		protected abstract bool CalculateParameters(ref ParameterInfo ParameterInfo);

		#endregion
				
		#region Constructor	

		/// <summary>
		/// Default Constructor
		/// </summary>
		public CWBaseDTM()
		{
			_AssemblyName		= string.Empty;
			_DtmDataPath		= string.Empty;
			_AssemblyVersion	= null;

			_CurrentState		= FDT_STATE.NOTLOADED;
			_FDTContainer		= null;
			_CommModule			= null;
			_BOModule			= null;
			_DtmInformation		= null;
			_Parameter			= null;
			_FunctionInfo		= null;
			_UserInfo			= null;
			_SystemTag			= string.Empty;
			_DeviceName			= string.Empty;
			_SchemaPath			= string.Empty;
			_OperationState		= string.Empty;
			_DeviceType			= string.Empty;
			_PrivateDialogEnabled = false;

			_FdtCommunication	= null;		// Reference to communication module

			_bReleaseCommSignaled = false;
			_bReleasingComm = false;

			_bReleaseCalled = false;

			_PersistBuffer	= null;

			_SyncPersistency	= new object();
			_SyncLocking		= new object();

			_bPersistRead		= false;

			_uLicense = null;
			_LicenseStatus = null;

			// Retrieve assembly's info
			System.Reflection.Assembly assembly = GetType().Assembly;

			if (assembly != null)
			{
				// Name
				// DTM Name from namespace
				_AssemblyName = assembly.FullName.Substring(0,assembly.FullName.IndexOf(','));

				// DataPath
				_DtmDataPath = assembly.Location.Substring(0,assembly.Location.LastIndexOf('.'));

				// Version
				System.Reflection.AssemblyName asmName = assembly.GetName();
				if (asmName != null)
				{
					_AssemblyVersion = asmName.Version;
				}
			}

			// Starts as 1033, which GetLangStringFromLangId maps to "en", until SetLanguage
			// accepts another id.
			_LanguageId		= 1033; 
  			
			// The tracer must exist before SetState and before any package is used, since both
			// trace.
			_Tracer = new CWTracer();
			_Tracer.InitializeComponents(this);
			
			SetState(FDT_STATE.NOTLOADED);

			// Create a new DTMConfiguration
			_Configuration = new DTMConfiguration();

			// Jobmanager fuer asynchrone Kommunikation erstellen
			_JobManager		= new clsJobManager(false , -1 ,GetType() , AssemblyName);

			// Callback delegate for the JobManager
			_FdtJobExecuter = new delAsyncJobExecute(ExecuteCall);

			// Create collection of channels
			_ChannelCollection = new CWChannelCollection(this);

			// Create timer for OnProgress events

			ArrayList objState = new ArrayList(3);
			// Order and boxed types must match the casts in StartOnProgress: string, short, bool.
			// The (short) cast matters, since unboxing a boxed int as short throws
			// InvalidCastException.
			objState.Add("Waiting for releasing");
			objState.Add((short) 10);
			objState.Add(false);

			// Created dormant, with infinite due time and period.
			// HandleIDtm_PrepareToReleaseCommunication arms it.
			_OnProgressTimer = new Timer(new TimerCallback(this.StartOnProgress), objState, Timeout.Infinite, Timeout.Infinite);
		}

		#endregion

		#region Public Helpers

		/// <summary>
		/// Check a given status, if its identical to the current state of the DTM
		/// </summary>
		/// <param name="fdtStates">Status</param>
		/// <returns>True if given status is identical to state of the current DTM</returns>
		internal bool CheckState( params FDT_STATE[] fdtStates) 
		{ 
			bool bResult = false;

			// Takes the lock on this instance. SetState does not take it, so the check may run
			// beside a change.
			lock (this) 
			{
				foreach (FDT_STATE fdtState in fdtStates)
				{
					if (fdtState == _CurrentState)
					{
						bResult = true;
						break;
					}
				}
			}
			return bResult; 
		}
		
		/// <summary>
		/// Set the state of the DTM
		/// </summary>
		/// <param name="newState">New DTM state</param>
		/// <returns>Always true</returns>
		internal bool SetState(FDT_STATE newState)
		{ 
			// Tracer is checked for null because the constructor calls SetState right after
			// creating the tracer. Other callers rely on it being set.
			if (null != Tracer && Tracer.IsEnabled)
			{
				Tracer.TraceIn();
				Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "State change: " 
					+ _CurrentState.ToString() + "->" + newState.ToString());
			}

			FDT_STATE oldState = _CurrentState;

			// The new state is stored before any side effect. Handlers and delegates called below
			// already see it through CurrentState.
			_CurrentState = newState;

			// OnStateChange is raised for every change, including the constructor's NOTLOADED.
			// That creates the Delegates package early.
			Delegates.OnStateChange(oldState, newState);

			try
			{
				// Reaching CONFIGURED clears the connect attempt. OnConfigured only runs when
				// leaving RUNNING, which happens after Config, not when communication is released.
				if (FDT_STATE.CONFIGURED == newState)
				{
					CommModule.TriedConnect = false;
					if (FDT_STATE.RUNNING == oldState)
					{
						OnConfigured();
					}
				}
				else if (FDT_STATE.GOINGONLINE == newState)
				{
					CommModule.TriedConnect = true;
				}
				else if ((FDT_STATE.GOINGOFFLINE == oldState) && (FDT_STATE.COMMUNICATIONSET == newState))
				{
					// The disconnect started for a release has finished. A pending
					// PrepareToReleaseCommunication is completed now, after offline is reported
					// and channels are told.
					Events.OnOnlineStateChanged(false);
					if (true == DTMHasChannels())
					{
						foreach(CWChannel channel in ChannelCollection)
						{
							channel.ConnectionResult(false);
						}
					}
					if (true == ReleaseCommSignaled)
					{
						OnPreparedToReleaseCommunication();
					}
				}
				else if ((FDT_STATE.GOINGONLINE == oldState) && (FDT_STATE.ONLINE_VALIDATING == newState))
				{
					Events.OnOnlineStateChanged(true);
					// A release came in while connecting. The connection is taken down again as
					// soon as it is established.
					if (true == ReleaseCommSignaled)
					{
						// disconnect
						CommModule.DisconnectRequest();
					}
				}
				else if ((FDT_STATE.ONLINE_VALIDATING == oldState) && (FDT_STATE.ONLINE == newState))
				{
					// Channels learn of the connection only after validation ends, not when
					// ONLINE_VALIDATING starts.
					if (true == DTMHasChannels())
					{
						foreach(CWChannel channel in ChannelCollection)
						{
							channel.ConnectionResult(true);
						}
					}
					if (true == ReleaseCommSignaled)
					{
						// disconnect
						CommModule.DisconnectRequest();
					}
				}
				else if ((FDT_STATE.ONLINE_VALIDATING == oldState) && (FDT_STATE.GOINGOFFLINE == newState) || 
					(FDT_STATE.ONLINE_VALIDATING == oldState) && (FDT_STATE.COMMUNICATIONSET == newState) || 
					(FDT_STATE.GOINGOFFLINE == oldState) && (FDT_STATE.COMMUNICATIONSET == newState)) 
				{
					Events.OnOnlineStateChanged(false);

					if (true == DTMHasChannels())
					{
						foreach(CWChannel channel in ChannelCollection)
						{
							channel.ConnectionResult(false);
						}
					}
				}
				else if (FDT_STATE.ONLINE == oldState && FDT_STATE.COMMUNICATIONSET == newState)
					{
					// A drop straight from ONLINE to COMMUNICATIONSET skips GOINGOFFLINE. Channel
					// comm links are aborted instead of getting a connection result.
					if (true == DTMHasChannels())
					{
						foreach(CWBaseChannel Channel in ChannelCollection)
						{
							if(Channel is CWChannel)
							{
								((CWChannel)Channel).AbortAllCommLinks();
							}
						}
					}
					}
				else if ((FDT_STATE.GOINGONLINE == oldState) && (FDT_STATE.ONLINE == newState))
				{
					Events.OnOnlineStateChanged(true);

					if (true == DTMHasChannels())
					{
						foreach(CWChannel channel in ChannelCollection)
						{
							channel.ConnectionResult(true);
						}
					}
					if (true == ReleaseCommSignaled)
					{
						// disconnect
						CommModule.DisconnectRequest();
					}
				}
				else if ((FDT_STATE.GOINGOFFLINE == oldState) && (FDT_STATE.ONLINE == newState))
				{
					// A failed disconnect returns to ONLINE. Only a trace is written, and the
					// release flag stays set.
					if (null != Tracer && Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.FDT,TRACE_LEVEL.ALWAYS, "Disconnect failed. Returning to Online state");
					}
					// Disconnecting failed => Returning to Online state
				}
				
				else if ((FDT_STATE.GOINGONLINE == oldState) && (FDT_STATE.COMMUNICATIONSET == newState))
				{
					// A failed connect attempt tells channels the connection did not come up.
					// Offline is not reported.
					if (true == DTMHasChannels())
					{
						foreach(CWChannel channel in ChannelCollection)
						{
							channel.ConnectionResult(false);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions from the side effects are only traced. The state change itself stays
				// in place, and SetState always returns true.
				Tracer.Exception(TRACE_MODULE.GENERICBASE, "Exception within handling of StateChange", ex);
			}
			if (null != Tracer && Tracer.IsEnabled)
			{
				Tracer.TraceOut();
			}
			return true; 
		}

		#endregion

		#region Protected Helpers

		/// <summary>
		/// Initialzes the components of the DTM
		/// </summary>
		/// <param name="CommModule">Initialized communication module</param>
		/// <param name="BOModule">Initialized business object module</param>
		/// <returns>True, if given communication module was initialized. Otherwise false.</returns>
		protected virtual bool InitializeComponents( CWBaseComm CommModule, CWBaseBusinessObject BOModule )
		{ 			
			Tracer.TraceIn();
			bool bResult = false;
			// Only the first call with a communication module takes effect; the business object is
			// optional. The license status object is created even when nothing was initialized.
			if (_CommModule == null && _BOModule == null && null != CommModule)
			{
				// Save components
				_CommModule		= CommModule;
				
				// Initialize components
				_CommModule.InitializeComponents(this, BOModule, _Tracer);
			
				bResult = true;
				if(null != BOModule)
				{
					_BOModule			= BOModule;
					_BOModule.InitializeComponents(this, CommModule, _Tracer);
				}
			}
			
			_LicenseStatus = new CLicenseStatus(this);
			Tracer.TraceOut();
			return bResult; 
		}
		
		/// <summary>
		/// Handles the FDT_STATE.CONFIGURED state. This method is called, when client switched to this state.
		/// </summary>
		protected virtual void OnConfigured()
		{
		}

		/// <summary>
		/// Releases all the components of this instance
		/// </summary>
		/// <returns>Always true</returns>
		protected virtual bool ReleaseComponents()
		{ 
			// Packages and modules are released and nulled. The lazy package getters would create
			// fresh ones if touched after this. The tracer is released but kept, since tracing
			// still runs after this call.
			Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "*** Releasing components ... ***");
	
			if(null != _LicenseStatus)
			{
				_LicenseStatus.Dispose();
				_LicenseStatus = null;
			}

			if(null != _PacComponents)
			{
				_PacComponents.Release();
				_PacComponents = null;
			}

			if (null != _FunctionInfo)
			{
				_FunctionInfo.Release();
				_FunctionInfo = null;
			}
			
			if (null != _Parameter)
			{
				_Parameter = null;
			}
			
			if (null != _CommModule)
			{
				// Release Comm
				_CommModule.ReleaseComponents();
				_CommModule = null;
			}
			
			if(null != _BOModule)
			{
				_BOModule.ReleaseComponents();
				_BOModule = null;
			}

			_FDTContainer = null;
			
			if ( _PacTopology != null)
			{
				_PacTopology.Release();
				_PacTopology = null;
			}
			if ( _PacEvents != null)
			{
				_PacEvents.Release();
				_PacEvents = null;
			}
			if ( _PacScanEvents != null)
			{
				_PacScanEvents.Release();
				_PacScanEvents = null;
			}
			if ( _PacDelegates != null)
			{
				_PacDelegates.Release();
				_PacDelegates = null;
			}
			if ( _PacDialog != null)
			{
				_PacDialog.Release();
				_PacDialog = null;
			}
			if ( _PacActiveX != null)
			{
				_PacActiveX.Release();
				_PacActiveX = null;
			}
			if ( _PacResource != null)
			{
				_PacResource.Release();
				_PacResource = null;
			}
			
			if (_Tracer != null)
			{
				_Tracer.ReleaseComponents();
			}

			// Release channel collection
			if (null != _ChannelCollection)
			{
				_ChannelCollection.Dispose();
				_ChannelCollection = null;
			}
			// Triggers the GC synchronously if configured
			if (_Configuration.TriggerGCOnShutDown == true)
			{
				System.GC.Collect(3);
			}
			// Configuration goes last because the GC check above still reads it.
			_Configuration = null;
			return true; 
		}

		#region Registrierung

		private static void CreateFDTKey(RegistryKey mainKey, string strSubKey, string strValue)
		{
			// CreateSubKey's result is discarded and the key is reopened writable.
			mainKey.CreateSubKey(strSubKey);
			RegistryKey categoryKey = mainKey.OpenSubKey(strSubKey,true);

			// The same text goes to the default value and the "409" value.
			categoryKey.SetValue("", strValue);
			categoryKey.SetValue("409", strValue);
			categoryKey.Close();
		}

		/// <summary>
		/// Registers stuff to the registry.
		/// </summary>
		/// <param name="key">?</param>
		/// <param name="ClassId"></param>
		protected static void RegisterAll(string key, string ClassId) 
		{
			// The class must already be registered: OpenSubKey returns null for a missing key, and
			// the next call then throws.
			RegistryKey clsIDkey = Registry.ClassesRoot.OpenSubKey("CLSID\\{" +
				ClassId + "}\\Implemented Categories", true);
			// Only the first category, labelled "FDT DTM" below, is linked to this class. The
			// others are only described.
			clsIDkey.CreateSubKey("{036D1490-387B-11D4-86E1-00E0987270B9}");
			clsIDkey.Close();

			RegistryKey componentCategoriesKey = Registry.ClassesRoot.OpenSubKey("Component Categories", true);
			CreateFDTKey(componentCategoriesKey,"{036D1490-387B-11D4-86E1-00E0987270B9}", "FDT DTM");
			CreateFDTKey(componentCategoriesKey,"{036D1493-387B-11D4-86E1-00E0987270B9}", "FDT DTM Channel");
			CreateFDTKey(componentCategoriesKey,"{036D1494-387B-11D4-86E1-00E0987270B9}", "FDT DTM Communication");
			CreateFDTKey(componentCategoriesKey,"{036D1491-387B-11D4-86E1-00E0987270B9}", "FDT DTM Device");
			CreateFDTKey(componentCategoriesKey,"{036D1496-387B-11D4-86E1-00E0987270B9}", "FDT DTM Included Presentation");
			CreateFDTKey(componentCategoriesKey,"{036D1492-387B-11D4-86E1-00E0987270B9}", "FDT DTM Module");
			CreateFDTKey(componentCategoriesKey,"{036D1495-387B-11D4-86E1-00E0987270B9}", "FDT DTM Presentation ActiveXControl");
			CreateFDTKey(componentCategoriesKey,"{036D1498-387B-11D4-86E1-00E0987270B9}", "FDT FIELDBUS Hart");
			CreateFDTKey(componentCategoriesKey,"{036D1497-387B-11D4-86E1-00E0987270B9}", "FDT FIELDBUS Profibus DPV0");
			CreateFDTKey(componentCategoriesKey,"{036D1499-387B-11D4-86E1-00E0987270B9}", "FDT FIELDBUS Profibus DPV1");
			
		} // RegisterAll

		/// <summary>
		/// Releases registry stuff.
		/// </summary>
		/// <param name="key">?</param>
		/// <param name="ClassId"></param>
		protected static void UnregisterAll(string key, string ClassId) 
		{
			RegistryKey clsIDkey = Registry.ClassesRoot.OpenSubKey("CLSID\\{" +
				ClassId + "}\\Implemented Categories", true);
			// Removes only the link from the class. The shared category descriptions stay in
			// place.
			clsIDkey.DeleteSubKey("{036D1490-387B-11D4-86E1-00E0987270B9}");
			clsIDkey.Close();
		
		} // UnregisterAll

		#endregion

		#endregion

		#region Locking
		/// <summary>
		/// Takes an own lock on the dataset. Refused while another party holds it, that is while
		/// the OnLockDataSet count is above zero. Only the first own lock asks the frame; nested
		/// calls only raise the count. Every true result must be matched by one UnlockDataset.
		/// </summary>
		internal bool LockDataset()
		{
			bool bResult = false;

			Tracer.TraceIn();

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Lock: " + _iHasDatasetLock.ToString());
			}
			
			Monitor.Enter(_SyncLocking);
			try
			{
				// Monitor is re-entrant. IsDatasetLocked and HasDatasetLock take _SyncLocking
				// again on the same thread without blocking.
				if (false == IsDatasetLocked)
				{
					if (false == HasDatasetLock)
					{
						if (true == FdtContainer.LockDataSet(SystemTag))
						{
							if (Tracer.IsEnabled)
							{
								Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Locking DataSet");
							}
							_iHasDatasetLock ++;
							bResult = true;
						}
						else
						{
							if (Tracer.IsEnabled)
							{
								Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Locking of DataSet FAILED");
							}
							// When the frame refuses, the business object gets the same
							// LockDataset call it gets when the frame reports another party's
							// lock.
							BOModule.LockDataset();
							bResult = false;
						}
					}
					else
					{
						_iHasDatasetLock ++;
						bResult = true;
					}
				}
			}
			finally
			{
				Monitor.Exit(_SyncLocking);
			}

			Tracer.TraceOut();

			return bResult;
		}
		/// <summary>
		/// Counterpart of LockDataset. An own lock is only released down to zero; nested holders
		/// just lower the count. When the last holder leaves while the data are still transient,
		/// the count is held at one and a SaveRequest goes to the frame. The frame's Save, or the
		/// code after the request, gives up that last count. Returns true for every own lock, even
		/// when the save or the frame unlock comes after.
		/// </summary>
		internal bool UnlockDataset()
		{
			Tracer.TraceIn();
			bool bResult = false;
			bool bSend = false;

			Monitor.Enter(_SyncLocking);
			try
			{
				if (false == IsDatasetLocked)
				{
					if (true == HasDatasetLock)
					{
						bResult = true;
						// Checks whether this is the last own holder. With a count of 2 it just
						// drops to 1; with a count of 1 the frame lock itself would go.
						if ((_iHasDatasetLock - 1) == 0)
						{
							// Transient data would be lost if the frame lock were dropped now. The
							// count stays at one and _bIsSaveRequestSend marks that it waits for a
							// save.
							if (STORAGE_STATE.TRANSIENT == Parameter.StorageState)
							{
								if (Tracer.IsEnabled)
								{
									Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "Sending SaveRequest");
								}
								bSend = true;
								_bIsSaveRequestSend = true;
							}
							else
							{
								// Persistent data need no save, so the count reaches zero and the
								// frame lock goes at once.
								_iHasDatasetLock --;
								if (true == FdtContainer.UnlockDataSet(SystemTag))
								{
									if (Tracer.IsEnabled)
									{
										Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Unlocking DataSet");
									}
								}
								else
								{
									if (Tracer.IsEnabled)
									{
										Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Unlocking DataSet FAILED");
									}
									Events.OnErrorMessage("ERROR! Cannot unlock database!");
									bResult = false;
								}
							}
						}
						else
						{
							_iHasDatasetLock --;
						}
					}
					else
					{
						Tracer.Error(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "UnlockCounter is wrong");
					}
				}
			}
			finally
			{
				Monitor.Exit(_SyncLocking);
			}
				
			// The SaveRequest goes out after _SyncLocking is left. A Save on another thread can
			// then take the lock and release the held count.
			if (true == bSend)
			{
				if (true == _FDTContainer.SaveRequest(SystemTag))
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "SaveRequest send");
					}
					
					Events.OnParameterChanged(Parameter.GetParameterInfo());
					
					Monitor.Enter(_SyncLocking);
					try
					{
						// Save and both SaveRequest outcomes share one rule: only the path that
						// still finds _bIsSaveRequestSend set clears it and drops the held count.
						// That makes exactly one of them release it. If the frame saved during the
						// request, nothing is left to do here.
						if (true == HasDatasetLock && true == _bIsSaveRequestSend)
						{
							_bIsSaveRequestSend = false;
							_iHasDatasetLock --;
							if ((_iHasDatasetLock) == 0)
							{
								if (true == FdtContainer.UnlockDataSet(SystemTag))
								{
									if (Tracer.IsEnabled)
									{
										Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Unlocking DataSet");
									}
								}
								else
								{
									if (Tracer.IsEnabled)
									{
										Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Unlocking DataSet FAILED");
									}
									Events.OnErrorMessage("ERROR! Cannot unlock database!");
								}
							}
						}
					}
					finally
					{
						Monitor.Exit(_SyncLocking);
					}
				}
				else
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "SaveRequest failed");
					}

					// No save follows: the lock kept for it is released here
					Monitor.Enter(_SyncLocking);
					try
					{
						if (true == HasDatasetLock && true == _bIsSaveRequestSend)
						{
							_bIsSaveRequestSend = false;
							// The pre-decrement runs first, so the frame unlock is only tried when
							// the count reaches zero.
							if ((--_iHasDatasetLock) == 0 && false == FdtContainer.UnlockDataSet(SystemTag))
							{
								Events.OnErrorMessage("ERROR! Cannot unlock database!");
							}
						}
					}
					finally
					{
						Monitor.Exit(_SyncLocking);
					}
				}
			}
			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, 
					"Unlock: " + _iHasDatasetLock.ToString());
			}
			Tracer.TraceOut();

			return bResult;
		}

		#endregion

		#region Packages

		#region Topology

		/// <summary>
		/// Topology package
		/// </summary>
		public PacTopology Topology
		{
			get
			{
				if (null == _PacTopology)
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "Starting Package <Topology>");
					}
					_PacTopology = new PacTopology( this, _FDTContainer);
				}
				return _PacTopology;
			}
		}
		#endregion
		#region Events

		/// <summary>
		/// Events package
		/// </summary>
		public PacEvents Events
		{
			get
			{
				if (null == _PacEvents)
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "Starting Package <Events>");
					}
					_PacEvents = new PacEvents( this, _FDTContainer);
				}
				return _PacEvents;
			}
		}
		#endregion
		#region ScanEvents

		/// <summary>
		/// ScanEvents package
		/// </summary>
		public PacScanEvents ScanEvents
		{
			get
			{
				if (null == _PacScanEvents)
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "Starting Package <ScanEvents>");
					}
					_PacScanEvents = new PacScanEvents(_FDTContainer);
				}
				return _PacScanEvents;	
			}
		}
		#endregion
		#region Delegates
		/// <summary>
		/// Delegates package
		/// </summary>
		public PacDelegates Delegates
		{
			get
			{
				if (null == _PacDelegates)
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "Starting Package <Delegates>");
					}
					_PacDelegates = new PacDelegates(this);
				}
				return _PacDelegates;
			}
		}
		#endregion
		#region Dialog

		/// <summary>
		/// Dialog package
		/// </summary>
		public PacDialog Dialog
		{
			get
			{
				if (null == _PacDialog)
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "Starting Package <Dialog>");
					}
					_PacDialog = new PacDialog(this, _FDTContainer);
				}
				return _PacDialog;
			}
		}
		#endregion
		#region ActiveX

		/// <summary>
		/// ActiveX package
		/// </summary>
		public PacActiveX ActiveX
		{
			get
			{
				if (null == _PacActiveX)
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "Starting Package <ActiveX>");
					}
					_PacActiveX = new PacActiveX(this, _FDTContainer);
				}
				return _PacActiveX;
			}
		}
		#endregion
		#region Resource

		/// <summary>
		/// Resource package
		/// </summary>
		public PacResource Resource
		{
			get
			{
				if (null == _PacResource)
				{
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "Starting Package <Resource>");
					}
					_PacResource = new PacResource(this);
				}
				return _PacResource;
			}
		}
		#endregion
		#region Components

		/// <summary>
		/// Components package
		/// </summary>
		public ComponentManager Components
		{
			get
			{
				if (null == _PacComponents)
				{
					_PacComponents = new ComponentManager();
					// Built from the modules present at first use. Touching Components before
					// InitializeComponents binds it to null modules.
					_PacComponents.InitializeComponent(this, _CommModule, _BOModule);
				}
				return _PacComponents;
			}
		}

		#endregion

		#endregion

		#region Virtual

		#region voids
		/// <summary>
		/// Handles the assignment to a FDT frame GUI connection manager
		/// </summary>
		protected virtual CWBASEINTERFACESLib.ICWGUIConnector HandlerICWGuiConnector_GetGuiConnector()
		{
			return Components;
		}

		/// <summary>
		/// Checks if the current license settings permits the current device to run
		/// This method should be overridden by any device that needs to check for licenses
		/// </summary>
		/// <param name="DtmDeviceName">The device which needs to be checked for a license</param>
		/// <returns></returns>
		protected virtual bool CheckLicense(string DtmDeviceName)
		{
			return true;
		}

        /// <summary>
        /// Unchecks the license given to a device
        /// This method should be overridden by any device that needs a license to run
        /// </summary>
        protected virtual void UncheckLicense()
		{
		}

		/// <summary>
		/// called whenever an operation is not license
		/// </summary>
		/// <param name="licenseOperation">operation not permitted by license</param>
		protected virtual void OperationNotLicensed(LICENSE_OPERATION licenseOperation)
		{
			switch (licenseOperation)
			{
				case LICENSE_OPERATION.INSTANTIATION:
                    Events.OnErrorMessage("You don't have a valid license for instantiation of " + DtmDeviceName);
					break;
				case LICENSE_OPERATION.PRINT:
                    Events.OnErrorMessage("You don't have a valid license for printing in " + DtmDeviceName);
					break;
				case LICENSE_OPERATION.SAVE:
                    Events.OnErrorMessage("You don't have a valid license for saving data of " + DtmDeviceName);
					break;
				case LICENSE_OPERATION.ONLINE:
                    Events.OnErrorMessage("You don't have a valid license for for going online with " + DtmDeviceName);
					break;
			}
		}

		/// <summary>
		/// Called whenever a activity is unsuccessfull becauwe no license server is avay
		/// </summary>
		public virtual void Handle_OnLicenseServerLost()
		{
		}

		/// <summary>
		/// Called whenever a license state changed. Note: this method is called inside the lic-thread!
		/// </summary>
		/// <param name="bNewState"></param>
		public virtual void Handle_OnLicenseStateChanged(bool bOldState, bool bNewState)
		{
		}

		/// <summary>
		/// Method to get the type of license.
		/// In this method the type to license device is determined 
		/// and updated on the GUI.
		/// </summary>
		/// <returns></returns>
		public virtual enumLicenseStatus GetLicenseStatus()
		{
			
			// Hidden when there is no license object or no flag of interest is set; a demo flag
			// alone stays Hidden.
			enumLicenseStatus retVal=enumLicenseStatus.Hidden;
			if(null != _uLicense)
			{
				// All clauses reduce to DefaultLicense alone, so Default wins over Test, and Test
				// over Online.
				if((_uLicense.DefaultLicense && _uLicense.OnlineLicense) || 
					(_uLicense.DefaultLicense && _uLicense.OnlineLicense && _uLicense.DemoLicense) ||
					(_uLicense.DefaultLicense && _uLicense.TestLicense) ||
					(_uLicense.DefaultLicense && _uLicense.TestLicense && _uLicense.DemoLicense) ||
					(_uLicense.DefaultLicense))
				{
					retVal = enumLicenseStatus.DefaultLicense;
				}
				else if(_uLicense.TestLicense || (_uLicense.TestLicense && _uLicense.DemoLicense))
				{
					retVal = enumLicenseStatus.TestLicense;
				}
				else if(_uLicense.OnlineLicense || (_uLicense.OnlineLicense && _uLicense.DemoLicense))
				{
					retVal = enumLicenseStatus.OnlineLicense;
				}
			}
			return retVal;
		}

		/// <summary>
		/// This method configures the status bar of the frame application.
		/// Depending on the type of license
		/// </summary>
		public virtual void ConfigureLicenseStatus()
		{
			// Does nothing before InitializeComponents has created the license status.
			if(null != _LicenseStatus)
			{
				enumLicenseStatus LicenseStatus = GetLicenseStatus();
				switch(LicenseStatus)
				{
					case enumLicenseStatus.Hidden:
						_LicenseStatus.ShowStatus = false;
						_LicenseStatus.Text = String.Empty;
						break;

					case enumLicenseStatus.OnlineLicense:
						_LicenseStatus.ShowStatus = true;
						_LicenseStatus.Text = Resource.GetResourceLabel("__LICENSE" , "__ONLINE_LICENSE_STATUS_LABEL" );
						break;

					case enumLicenseStatus.TestLicense:
						_LicenseStatus.ShowStatus = true;
						_LicenseStatus.Text = Resource.GetResourceLabel("__LICENSE" , "__TEST_LICENSE_STATUS_LABEL" );
						break;

					case enumLicenseStatus.DefaultLicense:
						_LicenseStatus.ShowStatus = true;
						_LicenseStatus.Text = Resource.GetResourceLabel("__LICENSE" , "__DEFAULT_LICENSE_STATUS_LABEL" );
						break;
				}
			}
		}
		/// <summary>
		/// Parses the FDTUserInformation document into UserInfo. The first exception ends parsing,
		/// and every field not yet read keeps its default. UserInfo is still built and passed on.
		/// </summary>
		protected virtual bool HandleIDtm_Config(string userInfo)
		{
			bool bResult = false;

			if (Tracer.IsEnabled)
			{
				Tracer.TraceIn();
				Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.AVERAGED, userInfo);
			}

			// get information out of xml string and store it in userInfo structure
			string userName				= "";
			// Observer is the fallback for a missing or unknown userLevel. Observers cannot write
			// parameters.
			USERLEVEL lUserLevel		= USERLEVEL.USER_LEVEL_OBSERVER;
			string loginLocation		= "";
			DateTime loginTime  = new DateTime (2000,1,1,0,0,0);
			string projectName			= "";
			bool administrator			= false;
			bool oemService				= false;
			
			try
			{
				XmlSeeker xmlSeeker = new XmlSeeker(userInfo);			
				string userLevel;
				XmlNode node = xmlSeeker.SelectSingleNode("//x:FDT/x:FDTUserInformation/@userLevel");
				if (null != node)
				{
					userLevel = node.Value;
					// Compared in upper case, so "Operator" and "OPERATOR" both match. An unknown
					// level leaves Observer in place.
					switch (userLevel.ToUpper()) 
					{
						case "OBSERVER" : 
							lUserLevel = USERLEVEL.USER_LEVEL_OBSERVER;
							break;
						case "OPERATOR" :
							lUserLevel = USERLEVEL.USER_LEVEL_OPERATOR;
							break;
						case "MAINTENANCE" :
						case "MAINTENENCE" :
							lUserLevel = USERLEVEL.USER_LEVEL_MAINTENENCE;
							break;
						case "PLANNINGENGINEER" :
							lUserLevel = USERLEVEL.USER_LEVEL_PLANNING_ENGINEER;
							break;
					}
					node = xmlSeeker.SelectSingleNode("//x:FDT/x:FDTUserInformation/@administrator");
					if (null != node)
					{
						// Only the value 1 sets the flag. A non-numeric value such as "true"
						// throws and leaves the remaining fields at their defaults. Both flags are
						// only read when userLevel is present.
						if(1 == Convert.ToUInt32(node.Value))
						{
							administrator = true;
						}
					}
					node = xmlSeeker.SelectSingleNode("//x:FDT/x:FDTUserInformation/@oemService");
					if (null != node)
					{
						if(1 == Convert.ToUInt32(node.Value))
						{
							oemService = true;
						}
					}
				}
				else
				{
					Tracer.Error(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS,
						"IDtm_Config UserLevel information not found! -> Setting UserLevel to Observer");
					lUserLevel = USERLEVEL.USER_LEVEL_OBSERVER;
				}

				node = xmlSeeker.SelectSingleNode("//x:FDT/x:FDTUserInformation/@userName");
				if (null != node)
				{
					userName= node.Value;
				}
				else
				{
					Tracer.Error(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS,
						"IDtm_Config UserName information not found!");

				}
				node = xmlSeeker.SelectSingleNode("//x:FDT/x:FDTUserInformation/@loginLocation");
				if (null != node)
				{
					loginLocation= node.Value;
				}

				node = xmlSeeker.SelectSingleNode("//x:FDT/x:FDTUserInformation/@loginTime");
				if (null != node)
				{
					// Fixed offsets of "yyyy-MM-ddTHH:mm:ss": year 0–3, month 5–6, day 8–9, hour
					// 11–12, minute 14–15, second 17–18. A shorter string throws, so loginTime
					// keeps 2000-01-01 and projectName is not read.
					string loginTimeString= node.Value;
					loginTime = new DateTime(Convert.ToInt32(loginTimeString.Substring(0, 4)),Convert.ToInt32(loginTimeString.Substring(5, 2)),Convert.ToInt32(loginTimeString.Substring(8, 2)),
						Convert.ToInt32(loginTimeString.Substring(11, 2)),Convert.ToInt32(loginTimeString.Substring(14, 2)),Convert.ToInt32(loginTimeString.Substring(17, 2)));
				}
				
				node = xmlSeeker.SelectSingleNode("//x:FDT/x:FDTUserInformation/@projectName");
				if (null != node)
				{
					projectName= node.Value;
				}
			
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}

			// Tracing
			if (Tracer.IsEnabled && Tracer.CheckTraceLevel(TRACE_MODULE.GENERICBASE,TRACE_LEVEL.AVERAGED))
			{
				Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.AVERAGED,"Setting UserInfo: ");
				Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.AVERAGED,"[Name:" + userName + "]");
				Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.AVERAGED,"[Login Location:" + loginLocation + "]");
				Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.AVERAGED,"[LoginTime:" + loginTime.ToString() + "]");
				Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.AVERAGED,"[ProjectName:" + projectName + "] ");
				Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.AVERAGED, "[Administrator:" + administrator + "] ");
				Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.AVERAGED, "[OEMService:" + oemService + "] ");
			}
			
			// Store information
			_UserInfo = new UserInfo(userName, lUserLevel, loginLocation, loginTime, projectName, administrator, oemService);

			// Pass UserLevel to business object, so it can doublecheck all writings
			BOModule.SetUserLevel(lUserLevel);

			// The result is only the license check. User data is stored and passed to the business
			// object even when it fails.
			if (!(bResult = CheckLicense(_DeviceName)))
			{
				OperationNotLicensed(LICENSE_OPERATION.INSTANTIATION);
			}

			Tracer.TraceOut();

			return bResult;
		}

		/// <summary>
		/// Succeeds only with a non-empty system tag and a container. The tag and container are
		/// stored even when it fails.
		/// </summary>
		protected bool HandleIDtm_Environment(string systemTag, IFdtContainer container)
		{
			Tracer.TraceIn();

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.AVERAGED, systemTag);
			}

			bool bResult = false;
		
			// Store user information
			_SystemTag = systemTag;
			_FDTContainer = container;

			// Get Schema path
			if (null != _FDTContainer)
			{
				_SchemaPath = _FDTContainer.GetXmlSchemaPath();
			}

			// Check stuff given by container
			bResult = ("" != _SystemTag && null != _FDTContainer);
			
			Tracer.TraceOut();

			return bResult;
		}

		/// <summary>
		/// Handles the visual environment provided by the client
		/// </summary>
		/// <param name="systemTag">SystemTag string used for framing (XML Fragment)</param>
		/// <param name="container">Container object used for framing</param>
		/// <param name="frameinfo">sate of the container</param>
		protected virtual void HandleIDtm2_Environment2(string systemTag, IFdtContainer container, string frameinfo)
		{
		}
		/// <summary>
		/// Handles the SystemGuiLabel
		/// </summary>
		/// <param name="systemGuiLabel">SystemGuiLabel string - supplied by the frame application</param>
		/// <returns>Representing the success of the operation</returns>
		protected virtual bool HandleIDtm2_SetSystemGuiLabel(string systemGuiLabel)
		{
			return true;
		}
		/// <summary>
		/// Handles the retrieval of functions
		/// </summary>
		/// <param name="operationState">Current operation state of the DTM</param>
		/// <param name="FktInfo">Specification of available functions</param>
		/// <returns>Always true</returns>
		protected virtual bool HandleIDtm_GetFunctions(string operationState, ref string FktInfo)
		{
			Tracer.TraceIn();
			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.AVERAGED, "OperationState: " + operationState);
			}
			_OperationState = operationState;

			FktInfo = Functions.GetFunctionInfo();
			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.AVERAGED, FktInfo);
			}
			Tracer.TraceOut();
			return true;
		}
		/// <summary>
		/// Handles the initialization of a new DTM
		/// </summary>
		/// <param name="deviceType">Packend XML representation of the device type</param>
		/// <returns>True if DTM was initialized successfully</returns>
		protected virtual bool HandleIDtm_InitNew(string deviceType)
		{
			Tracer.TraceIn();
			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.AVERAGED, deviceType);
			}

			// Store DeviceType
			bool bResult = false;
			_DeviceType = deviceType;

			// Retrieve device name
			XmlSeeker xmlSeeker = new XmlSeeker(deviceType);
			// The device name comes from the VersionInformation name in the device type document.
			// Without it the result is false, and channels are still initialized with an empty
			// name.
			XmlNode node = xmlSeeker.SelectSingleNode("//x:FDT/fdt:DtmDeviceType/fdt:VersionInformation/@name");
			if (null != node)
			{
				_DeviceName = node.Value;
				bResult = true;
			}
			
			// Pass device name - at first initialize the channels from storage, than create the new one
			try
			{
				// Both the name and channel setup must succeed for true.
				bResult &= InitializeChannels(_DeviceName);
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.GENERICBASE, "Exception within handling of InitNew", ex);
				bResult = false;
			}

			Tracer.TraceOut();
			return bResult; 
		}
		/// <summary>
		/// Not yet supported
		/// </summary>
		/// <param name="invokeId">invokeId</param>
		/// <param name="functionId">genericy functionId of the dtm</param>
		/// <param name="functionCall">FdtXmlFunctionCall</param>
		/// <returns>False - not yet supported</returns>
		protected virtual bool HandleIDtm_InvokeFunctionRequest(string invokeId, long functionId, string functionCall)
		{
			if (Tracer.IsEnabled)
			{
				Tracer.TraceIn();
				Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.AVERAGED, 
					"InvokeId:" + invokeId + 
					"   FunctionId:" + functionId.ToString() +	
					"   FunctionCall:" + functionCall);				
				Tracer.Error(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS,
					"IDtm_InvokeFunctionRequest not yet supported! " +
					"You have to override HandleIDtm_InvokeFunctionRequest to handle non-GUI functions!");
			}
			// Always false unless a derived class handles the call.
			bool bResult = false;

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.AVERAGED,
					"HandleIDtm_InvokeFunctionRequest returns " + bResult.ToString());
			}
			Tracer.TraceOut();

			return bResult;
		}
		/// <summary>
		/// Handles the request to prepare the DTM for deletion
		/// </summary>
		/// <returns>Always true</returns>
		protected virtual bool HandleIDtm_PrepareToDelete()
		{
			Tracer.TraceIn();
			bool bResult = true;

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.AVERAGED,
					"HandleIDtm_PrepareToDelete returns " + bResult.ToString());
			}
			Tracer.TraceOut();
			return bResult;
		}
		/// <summary>
		/// Handles the request to prepare the DTM for release
		/// </summary>
		/// <returns>Always true</returns>
		protected virtual bool HandleIDtm_PrepareToRelease()
		{
			Tracer.TraceIn();
			bool bResult = true;

			try
			{
				// If no ActiveX controls are open, the release can be signaled directly
				if (false == ActiveX.CloseAllActiveXControls())
				{
					// CloseAllActiveXControls returning false means no control is open, so the
					// release is signalled now. When it returns true, OnPreparedToRelease is not
					// called here.
					OnPreparedToRelease();
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}

			// The license is given back even when closing controls threw.
			UncheckLicense();

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.AVERAGED,
					"HandleIDtm_PrepareToRelease returns " + bResult.ToString());
			}
			Tracer.TraceOut();
			return bResult;
		}
		/// <summary>
		/// Handles the request to prepare the release of the communication
		/// </summary>
		/// <returns>Always true</returns>
		protected virtual bool HandleIDtm_PrepareToReleaseCommunication()
		{
			// The progress timer first fires after 2.5 s and then every 2.5 s until
			// OnPreparedToReleaseCommunication stops it.
			Tracer.TraceIn();

			// Start OnProgress events
			_OnProgressTimer.Change(2500, 2500);
			bool bResult = true;

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.AVERAGED,
					"HandleIDtm_PrepareToReleaseCommunication returns " + bResult.ToString());
			}
			Tracer.TraceOut();
			return bResult;
		}
		/// <summary>
		/// Handles the enabling of the private dialog
		/// </summary>
		/// <param name="enabled">true: private dialog is open</param>
		/// <returns>Always true</returns>
		protected virtual bool HandleIDtm_PrivateDialogEnabled(bool enabled)
		{
			Tracer.TraceIn();
			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.AVERAGED, "PrivateDialogEnabled is " + enabled.ToString());
			}
			_PrivateDialogEnabled = enabled;
			Tracer.TraceOut();
			return true;
		}
		/// <summary>
		/// Handles the release of the communication
		/// </summary>
		/// <returns>Always true</returns>
		protected virtual bool HandleIDtm_ReleaseCommunication()
		{
			bool bResult = true;
			Tracer.TraceIn();

			_FdtCommunication = null;

			if (Tracer.IsEnabled)
			{
				Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.AVERAGED,
					"HandleIDtm_ReleaseCommunication returns " + bResult.ToString());
			}
			Tracer.TraceOut();
			return bResult;
		}
		/// <summary>
		/// Handles the retrieval of the DTM's parameter data
		/// </summary>
		/// <param name="parameterPath">SYSTAGPATH of the DTM instanced</param>
		/// <param name="Parameters">The actual parameters</param>
		/// <returns>True on success</returns>
		protected virtual bool HandleIDtmParameter_GetParameters(string parameterPath, 
			ref string Parameters)
		{
			Tracer.TraceIn();
			Tracer.TraceOut();	
			return false;
		}
		/// <summary>
		/// Handles setting of DTM parameter data
		/// </summary>
		/// <param name="parameterPath">SYSTAGPATH of the DTM instance</param>
		/// <param name="FdtXmlDocument">Parameter data to set</param>
		/// <returns>True on success</returns>
		protected virtual bool HandleIDtmParameter_SetParameters(string parameterPath, 
			string FdtXmlDocument)
		{
			bool bResult = false;
			Tracer.TraceIn();

			// Observers never write parameters. For them the result stays false.
			if (UserInfo.UserLevel != USERLEVEL.USER_LEVEL_OBSERVER)
			{

				XmlSeeker xmlSeeker = new XmlSeeker(FdtXmlDocument);
				XmlNode node = xmlSeeker.SelectSingleNode("//x:FDT/x:DtmDevice/@fdt:tag");
				if (null != node)
				{
					if (null != Parameter)
					{
						// A changed tag marks the data transient and modified, so the next unlock
						// sends a SaveRequest.
						if (Parameter.Tag != node.InnerText)
						{
							if (Tracer.IsEnabled)
							{
								Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, 
									"TAG changed old: " + Parameter.Tag + " new: " + node.InnerText);
							}
							Parameter.SetTransientValidModified();
						}
						Parameter.Tag = node.InnerText;
					}
					// Variables are imported only when the document carries a tag. Without one the
					// result is false.
					bResult = BOModule.ImportVariables(xmlSeeker, Configuration.ExportMode);
				}
			}
			else
			{

				if (Tracer.IsEnabled)
				{
					Tracer.Error(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, 
						"SetParameters: Cannot write parameters if Userlevel is Observer");
				}
			}

			Tracer.TraceOut();

			return bResult;
		}
		/// <summary>
		/// Handles the retrieval of device information
		/// </summary>
		/// <param name="request">The actual request</param>
		/// <param name="protocolId">The protocol associated</param>
		/// <returns>Repsonse</returns>
		protected virtual string HandleIDtmInformation2_GetDeviceIdentificationInformation(string request, string protocolId)
		{
			return "";
		}
		/// <summary>
		/// Handles the ActiveX GUID retrieval 
		/// </summary>
		/// <param name="functionCall">The given FdtFunctionCall document</param>
		/// <param name="iFunctionId">Mapped id of the functions call</param>
		/// <param name="Guid">Guid of the ActiveX</param>
		/// <returns>True, if Guid was retrieved successfully</returns>
		protected virtual bool HandleIDtmActiveXInformation_GetActiveXGuid(string functionCall, int iFunctionId, 
			ref string Guid)
		{
			Tracer.TraceIn();

			bool bResult = false;
			string strActiveXProgId = "";

			if (Functions.IsFunctionAvailable(iFunctionId, true, out strActiveXProgId))
			{
				// An empty ProgId means the function has no own control. The GUI container is
				// used, first from the components, then from the configuration.
				if ("" == strActiveXProgId)
				{
					bResult = Components.GetGUIContainerGuid(iFunctionId, ref Guid);	

					if (false == bResult)
					{
						// The configured container GUID is the fallback. Its size is written under
						// HKCU, keyed by the container ProgId, only when it differs from the
						// built-in GUID.
						Guid = Configuration.ContainerGuid;
						if("DCC7F374-2488-4936-898F-515F7077C09F" != Guid)
						{
							RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("Software\\ZenbeFen\\GuiContainer\\" + Configuration.ContainerProgId);
							
							registryKey.SetValue("Width", Configuration.ContainerWidth);
							registryKey.SetValue("Height", Configuration.ContainerHeight);
							registryKey.Close();
						}
						bResult = true;
					}
				}
				else
				{
					// create guid from progid
					Type type = Type.GetTypeFromProgID(strActiveXProgId, false);
					if (null != type)
					{
						// A ProgId not registered on this machine gives no type, and the result
						// stays false.
						Guid = type.GUID.ToString();
						bResult = true;
					}
				}
			}	
			
			Tracer.TraceOut();

			return bResult;
		}

		/// <summary>
		/// Handles the ActiveX ProgId retrieval 
		/// </summary>
		/// <param name="functionCall">The given FdtFunctionCall document</param>
		/// <param name="iFunctionId">Mapped id of the functions call</param>
		/// <param name="ProgId">ProgId of the ActiveX</param>
		/// <returns>True, if ProgId was retrieved successfully</returns>
		protected virtual bool HandleIDtmActiveXInformation_GetActiveXProgId(string functionCall, int iFunctionId, 
			ref string ProgId)
		{
			Tracer.TraceIn();

			bool bResult = false;

			if (Functions.IsFunctionAvailable(iFunctionId, true, out ProgId))
			{
				if ("" == ProgId)
				{
					bResult = Components.GetGUIContainerProgId(iFunctionId, ref ProgId);	

					if (false == bResult)
					{
						ProgId = Configuration.ContainerProgId;
						// Same fallback and size entry as the GUID lookup, keyed by the configured
						// container ProgId.
						if("CWGUICONTAINER.GUIContainer7" != ProgId)
						{
							RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("Software\\ZenbeFen\\GuiContainer\\" + Configuration.ContainerProgId);

							registryKey.SetValue("Width", Configuration.ContainerWidth);
							registryKey.SetValue("Height", Configuration.ContainerHeight);
							registryKey.Close();
						}

						bResult = true;
					}
				}
				else
				{
					bResult = true;
				}
			}	
			
			Tracer.TraceOut();

			return bResult;
		}

		/// <summary>
		/// Handles the IFdtEvents.OnChildParameterChanged event
		/// </summary>
		/// <param name="systemTag">The device (and its subsequents) which needs updating its parameter</param>
		/// <returns>True</returns>
		protected virtual bool HandleIFdtEvents_OnChildParameterChanged(string systemTag)
		{
			Tracer.TraceIn();
			Tracer.TraceOut();
			return true;
		}
		/// <summary>
		/// Handles the IFdtEvents.OnLockDataset event
		/// </summary>
		/// <param name="systemTag">The device (and its subsquents) which have been locked</param>
		/// <param name="userName">The user which locked the dataset</param>
		/// <returns></returns>
		protected virtual bool HandleIFdtEvents_OnLockDataSet(string systemTag, string userName)
		{
			Tracer.TraceIn();
			Monitor.Enter(_SyncLocking);
			try
			{
				// Another party's lock. While this is above zero, LockDataset refuses and
				// UnlockDataset changes nothing.
				_iIsDatasetLocked ++;
				BOModule.LockDataset();

			}
			finally
			{
				Monitor.Exit(_SyncLocking);
			}
			Tracer.TraceOut();
			return true;
		}

		/// <summary>
		/// Retrieve the desired parameter.
		/// </summary>
		/// <param name="systemTag">SubTree, identified by systemTag, holds new parameters</param>
		/// <param name="parameter">Parameters of subtree</param>
		protected virtual void HandleIFdtEvents_OnParameterChanged(string systemTag, string parameter)
		{
			Tracer.TraceIn();

			// Same rules as SetParameters, except the tag is taken without marking the data
			// modified.
			if (UserInfo.UserLevel != USERLEVEL.USER_LEVEL_OBSERVER)
			{
				// Save the parameter
				XmlSeeker xmlSeeker = new XmlSeeker(parameter);
				XmlNode node = xmlSeeker.SelectSingleNode("//x:FDT/x:DtmDevice/@fdt:tag");
				if (null != node)
				{
					if (null != Parameter)
						Parameter.Tag = node.InnerText;
				}

				// Trigger BOModule to retrieve variables
				BOModule.ImportVariables(xmlSeeker, Configuration.ExportMode);
			}
			else
			{
				if (Tracer.IsEnabled)
				{
					Tracer.Error(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, 
						"SetParameters: Cannot write parameters if Userlevel is Observer");
				}
			}

			Tracer.TraceOut();
		}

		/// <summary>
		/// Handles the IFdtEvents.OnUnlockDataset event
		/// </summary>
		/// <param name="systemTag">The device (and its subsquents) which hat been unlocked</param>
		/// <param name="userName">The user which unlocked the dataset</param>
		/// <returns></returns>
		protected virtual bool HandleIFdtEvents_OnUnlockDataSet(string systemTag, string userName)
		{
			Tracer.TraceIn();
			Monitor.Enter(_SyncLocking);
			try
			{
				_iIsDatasetLocked --;
				BOModule.UnlockDataset();
			}
			finally
			{
				Monitor.Exit(_SyncLocking);
			}
			Tracer.TraceOut();
			return true;
		}

		/// <summary>
		/// Handles the IFdtDocumentation.GetDocumentation request
		/// </summary>
		/// <param name="strXMLFDTFunctionCall">FDT Function Call</param>
		/// <param name="functionId">The mapped id of the function to call</param>
		/// <param name="strXMLFDTDocumentation">The documentation requested</param>
		/// <returns>True, if operation was successfull</returns>
		protected virtual bool HandleIDtmDocumentation_GetDocumentation(string strXMLFDTFunctionCall, 
			int functionId, ref string strXMLFDTDocumentation)
		{
			return false;
		}

		/// <summary>
		/// Handles the IFdtChannel.GetChannels request
		/// </summary>
		/// <param name="ChannelCollection">Contains the channels</param>
		/// <returns>True, if operation was successfull</returns>
		protected virtual bool HandleIDtmChannel_GetChannels(ref IFdtChannelCollection ChannelCollection)
		{
			return false;
		}

		/// <summary>
		/// Calculate available functions, depending of the current user level, FDT_STATE and DTM specifics
		/// </summary>
		/// <param name="FuncInfo">FunctionInfo</param>
		/// <returns>Always true</returns>
		protected virtual bool CalculateFunctions(ref FunctionInfo FuncInfo)
		{
			// Add components
			Components.GetFunctions(ref FuncInfo);

			return true; 
		}

		#endregion

		#endregion
		#region EventTrigger

		/// <summary>
		/// Forces recalculation of functions, and throws the FunctionChange event (only if FDT_STATE == RUNNING,
		/// CONFIGURED, or ONLINE)
		/// </summary>
		/// <param name="bTriggerFrame">false: call only FunctionChanged, but don't trigger a frame function refresh</param>
		/// <returns>false if retrieving underlying ProcessInformation fails</returns>
		public bool RecalculateFunctions(bool bTriggerFrame)
		{
			Tracer.TraceIn();
			bool bResult = false;

			// Delete current function info
			if (null != _FunctionInfo)
			{
				_FunctionInfo.Release();
				_FunctionInfo = null;
			}
			
			// Create new functions
			_FunctionInfo = new FunctionInfo(this);
			CalculateFunctions(ref _FunctionInfo);

			// Pass changed event only, if wanted, because dialog controls are not able to set the dataset state and throw function change event.
			if (true == bTriggerFrame)
			{
				// The frame is told only when asked; otherwise the result is true.
				bResult = Events.OnFunctionChanged();
			}
			else
			{
				bResult = true;
			}

			Tracer.TraceOut();

			return bResult;
		}

		/// <summary>
		/// Triggers Delegates for PrepareToRelease
		/// </summary>
		public void OnPreparedToRelease()
		{
			Tracer.TraceIn();

			// Runs on another thread so the frame's call returns before the release event is
			// raised.
			ThreadUtil.FireAndForget(new AsyncVoid(this.AsyncOnPreparedToRelease), null);

			Tracer.TraceOut();
		}
		private void AsyncOnPreparedToRelease()
		{
			Tracer.TraceIn();
			// Just to release thread and come back to Dialog call ...
			Thread.Sleep(0);

			try
			{
				// Acts only in a state from which a release was accepted. In any other state,
				// calling it does nothing.
				if (FDT_STATE.DESTROYED == CurrentState || FDT_STATE.CONFIGURED == CurrentState || FDT_STATE.NEWENABLED == CurrentState)
				{
					Events.OnPreparedToRelease();
					// ZOMBIE is set before components are released. The event goes out first
					// because it still needs the container.
					SetState(FDT_STATE.ZOMBIE);
					ReleaseComponents();
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.GENERICBASE, ex);
			}
		}

		/// <summary>
		/// Triggers Delegates for PrepareToReleaseCommunication
		/// </summary>
		internal bool OnPreparedToReleaseCommunication()
		{
			Tracer.TraceIn();
			bool bResult = false;

			// Runs only once per signal. The flag is cleared and _bReleasingComm stays set until
			// ReleaseCommunication.
			if (true == _bReleaseCommSignaled)
			{
                // Unsignal
                _bReleasingComm = true;
                _bReleaseCommSignaled = false;

				// Stops the progress events started by HandleIDtm_PrepareToReleaseCommunication
				// before the frame is told.
				OnProgressTimer.Change(Timeout.Infinite, Timeout.Infinite);
				Events.OnPreparedToReleaseCommunication();
			}

			Tracer.TraceOut();
				return bResult;
			}
			/// <summary>
			/// Triggers Delegates for ParameterChange
			/// </summary>
		public bool OnParameterChanged(bool bTriggerFrame)
			{
			Tracer.TraceIn();

			bool bResult = false;
			string strDtmParameter = "";
			
			// Same fallback as GetParameters, always with parameter path "FDT".
			if (false == HandleIDtmParameter_GetParameters("FDT", ref strDtmParameter ))
			{
				if (null != _Parameter)
				{
					strDtmParameter = _Parameter.GetParameterInfo();
				}
				else
				{
					strDtmParameter = "<?xml version=\"1.0\" ?><FDT></FDT>";
				}
			}
			
			if (true == bTriggerFrame)
				{
				bResult = Events.OnParameterChanged(strDtmParameter);
				}
				else
				{
				bResult = true;
			}
			Tracer.TraceOut();
			return bResult;
		}

		#endregion

		#region Interface Implementation

		#region IDtm
		/// <summary>
		/// Get the FDT functions specification as XML text
		/// </summary>
		/// <param name="operationState">Identifies the operation state of the DTM</param>
		/// <returns> XML text containing specification of functions</returns>
		public string GetFunctions(string operationState)
		{
			Tracer.TraceIn();
			string result="";
			try
			{
				if ((CurrentState == FDT_STATE.RUNNING || CurrentState == FDT_STATE.CONFIGURED ||
					CurrentState == FDT_STATE.GOINGOFFLINE || CurrentState == FDT_STATE.ONLINE ||
					CurrentState == FDT_STATE.ONLINE_VALIDATING ||
					CurrentState == FDT_STATE.GOINGONLINE || CurrentState == FDT_STATE.COMMUNICATIONSET))
				{
					// A failed or empty result is replaced by a minimal document with an empty
					// Functions list, so the frame always gets valid XML in these states.
					if (false == HandleIDtm_GetFunctions(operationState, ref result) || "" == result)
					{
						result = "<?xml version=\"1.0\" ?>" +
							"<FDT " +
							"xmlns=\"x-schema:DTMFunctionsSchema.xml\" " +
							"xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\" " +
							"xmlns:appId=\"x-schema:FDTApplicationIdSchema.xml\" >" +
							"\t\t<Functions label=\"Functions\" fdt:name=\"\" help=\"\"/>" +
							"</FDT>";
					}
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.FREQUENTLY, "GetFunctions: " + result);
					}

				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();

			return result;
		}

		/// <summary>
		/// Set the used language
		/// </summary>
		/// <param name="languageId">locald ID (LCID) </param>
		/// <returns>True, if the language is supported</returns>
		public bool SetLanguage(int languageId)
		{
			Tracer.TraceIn();
			bool bResult = false;
			
			try
			{
				if(CurrentState == FDT_STATE.RUNNING || CurrentState == FDT_STATE.CONFIGURED ||
					CurrentState == FDT_STATE.COMMUNICATIONSET || CurrentState == FDT_STATE.GOINGOFFLINE ||
					CurrentState == FDT_STATE.GOINGONLINE || 
					CurrentState == FDT_STATE.ONLINE_VALIDATING || CurrentState == FDT_STATE.ONLINE
					|| (CurrentState == FDT_STATE.NEWENABLED)
					)
				{
					// An unsupported id changes nothing and returns false. An unchanged id returns
					// true without events.
					if(Parameter.IsSuppLanguage(languageId))
					{
						bResult = true;
						if (_LanguageId != languageId)
						{
							if (Tracer.IsEnabled)
							{
								Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.AVERAGED, "SetLanguage to " + languageId.ToString());
							}
							_LanguageId = languageId;
					
							Delegates.OnLanguageIdChange(languageId);

							Events.OnFunctionChanged();
						}
						else
						{
							if (Tracer.IsEnabled)
							{
								Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.AVERAGED, "Language is already set to " + languageId.ToString() + " -> no action");
							}
						}
					}
					else
					{
						if (Tracer.IsEnabled)
						{
							Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.AVERAGED, "Language is already set to " + languageId.ToString() + " -> no action");
						}
					}
			
					
					// The license status is refreshed on every accepted call, so its label follows
					// the current language.
					ConfigureLicenseStatus();

					if(null != LicenseStatus)
					{
						LicenseStatus.SetLicenseStatus();
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
			return bResult;
		}

		/// <summary>
		/// Pass user informations to the DTM
		/// </summary>
		/// <param name="userInfo">UserInfo document</param>
		/// <returns>True, if the operation succeeded. Otherwise false.</returns>
		public bool Config(string userInfo)
		{
			Tracer.TraceIn();
			bool bResult = false;

			try
			{
				// Config is accepted only in RUNNING. The license is checked before the user
				// document is parsed, and CONFIGURED follows only when both succeed.
				if (CurrentState == FDT_STATE.RUNNING)
				{
					if (!(bResult = CheckLicense(_DeviceName)))
					{
						OperationNotLicensed(LICENSE_OPERATION.INSTANTIATION);
					}
					else
					{
						ConfigureLicenseStatus();

						bResult = HandleIDtm_Config(userInfo);
						if (bResult)
						{
							SetState(FDT_STATE.CONFIGURED);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
			return bResult;
		}

		/// <summary>
		/// Release the device's communication reference
		/// </summary>
		/// <returns>True on success</returns>
		public bool ReleaseCommunication()
		{
			Tracer.TraceIn();
			bool bResult = false;

			try 
			{
				if (CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					// A release still pending is dropped, so no later state change completes it
					// again.
					_bReleaseCommSignaled = false;
					if (null != _CommModule)
					{
						_CommModule.SetCommunication(null);
					}
					bResult = HandleIDtm_ReleaseCommunication();
					if (bResult)
					{
						SetState(FDT_STATE.CONFIGURED);
					}

					// Cleared even when the handler fails; the DTM then stays in COMMUNICATIONSET.
					_bReleasingComm = false;
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();

			return bResult;
		}

		/// <summary>
		/// Request to prepare the module for deletion
		/// </summary>
		/// <returns>False if the module cannot be deleted</returns>
		public bool PrepareToDelete()
		{ 
			Tracer.TraceIn();
			bool bResult = false;

			try 
			{
				if (CurrentState == FDT_STATE.CONFIGURED)
				{
					bResult = HandleIDtm_PrepareToDelete();
					if (bResult)
					{
						SetState(FDT_STATE.DESTROYED);
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
			return bResult; 
		}
		
		/// <summary>
		/// Handles initialization of the device type
		/// </summary>
		/// <param name="deviceType">Packend XML representation of the device type</param>
		/// <returns>True on success</returns>
		public bool InitNew(string deviceType)
		{
			Tracer.TraceIn();
			bool bResult = false;

			try
			{
				if (CurrentState == FDT_STATE.NEWENABLED)
				{
					bResult = HandleIDtm_InitNew(deviceType);
					if (bResult)
					{
						// Try-Catch Block added, so that an exception with wrong
						// database stops loading and DTM is able to stay GREY
						if (null != BOModule)
						{
							try
							{
								// A dataset error is reported to the frame but not returned. The
								// DTM still goes to RUNNING, with whatever parameters were built
								// before the failure.
								_Parameter = new ParameterInfo(this);
								Parameter.SetStorageState = STORAGE_STATE.TRANSIENT;
								Parameter.SetDataSetState = DATASET_STATE.DEFAULT;
								BOModule.InitializeDataSet(_DeviceName);
								CalculateParameters(ref _Parameter);
							}
							catch (Exception ex)
							{
								Tracer.Exception(TRACE_MODULE.FDT, ex);
								Events.OnErrorMessage("Error while initializing dataset: \n" + ex.Message);
							}
						}

                        // RUNNING is set even when the dataset setup above failed.
                        SetState(FDT_STATE.RUNNING);
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
			return bResult; 
		}
		
		/// <summary>
		/// Request to prepare the module for release
		/// </summary>
		/// <returns>False if the module cannot be released</returns>
		public bool PrepareToRelease()
		{ 
			Tracer.TraceIn();
			bool bResult = false;

			try 
			{
				if (CurrentState == FDT_STATE.NEWENABLED || 
					CurrentState == FDT_STATE.CONFIGURED || 
					CurrentState == FDT_STATE.DESTROYED)
				{
					// Only the first call acts. Repeated calls return false.
					if (false == _bReleaseCalled)
					{
						_bReleaseCalled = true;

						// If ReleaseComponents via event directly, data will be lost.
						// SOLUTION: Use SaveRequest asynchonously, so that frame may possibly not forbid
						// releasing. If DTM NOT sends "Environment" (for locking and saving), writing data will
						// fail, because database pointer is destroyed. However, DTM and BO will be subscribers to 
						// the SaveRequest - anyway. So a saving will hereby occur.
						if (null != FdtContainer)
						{
							try
							{
								if (null != _Parameter)
								{
									if (Parameter.StorageState == STORAGE_STATE.TRANSIENT)
									{
										if (Tracer.IsEnabled)
										{
											Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS,
												"Sending SaveRequest");
										}
										// Transient data are offered for saving before release, so
										// the frame can still call Save while the container and
										// business object exist.
										FdtContainer.SaveRequest(SystemTag);
									}
								}
							}
							catch (Exception ex)
							{
								Tracer.Exception(TRACE_MODULE.GENERICBASE, "SaveRequest failed", ex);
							}
						}
						// The release is signalled through the handler. It runs whether or not the
						// SaveRequest succeeded.
						bResult = HandleIDtm_PrepareToRelease();
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}

			Tracer.TraceOut();
			return bResult;
		}

		/// <summary>
		/// Passes the environment of the module
		/// </summary>
		/// <param name="systemTag">XML fragment which identifies the module</param>
		/// <param name="container">interface reference for embedding stuff</param>
		/// <returns>True if supported</returns>
		public bool Environment(string systemTag, IFdtContainer container)
		{ 
			Tracer.TraceIn();
			bool bResult = false;

			try 
			{
				// Accepted once, right after InitNew() or Load.
				if (CurrentState == FDT_STATE.NEWCREATED || CurrentState == FDT_STATE.EXISTINGCREATED )
				{
					bResult = HandleIDtm_Environment(systemTag, container);
					if (bResult)
					{
						// A loaded instance computes parameters and goes to RUNNING. A new one
						// goes to NEWENABLED and waits for InitNew(deviceType).
						if (CurrentState == FDT_STATE.EXISTINGCREATED)
						{
							CalculateParameters(ref _Parameter);
							SetState(FDT_STATE.RUNNING);
						}
						else
						{
							SetState( FDT_STATE.NEWENABLED);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();

			return bResult; 
		}
		
		/// <summary>
		/// Request to prepare the module for preparing the release of communication
		/// </summary>
		/// <returns>True if supported</returns>
		public bool PrepareToReleaseCommunication()
		{
			Tracer.TraceIn();
			bool bResult = false;

			try 
			{
				// Accepted only while communication is set or the DTM is connecting or connected.
				if (CurrentState == FDT_STATE.GOINGOFFLINE  ||
					CurrentState == FDT_STATE.ONLINE ||
					CurrentState == FDT_STATE.ONLINE_VALIDATING ||
					CurrentState == FDT_STATE.GOINGONLINE || CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					// Starts the progress timer before the job is queued, so the frame sees
					// progress during an asynchronous disconnect.
					bResult = HandleIDtm_PrepareToReleaseCommunication();

					if (bResult)
					{
						// The actual release runs on the job manager thread through ExecuteCall,
						// so this call returns first.
						bResult = JobManager.QueueJob(new clsFDTJobPrepareToReleaseCommunication(FdtJobExecuter));
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}

			Tracer.TraceOut();
			return bResult;
		}

		/// <summary>
		/// Marks the release as pending. ONLINE and ONLINE_VALIDATING disconnect now. GOINGONLINE
		/// and GOINGOFFLINE only keep the flag, and SetState finishes the release when the
		/// transition ends. COMMUNICATIONSET completes at once.
		/// </summary>
		private bool PerformPrepareToReleaseCommunication()
		{
			bool bResult = false;

			// just signalize that PrepareToReleaseCommunication was called (GoingOffline/Online = asynchronous)
			if (CurrentState == FDT_STATE.GOINGOFFLINE  ||
				CurrentState == FDT_STATE.ONLINE ||
				CurrentState == FDT_STATE.ONLINE_VALIDATING ||
				CurrentState == FDT_STATE.GOINGONLINE || CurrentState == FDT_STATE.COMMUNICATIONSET)
			{
				_bReleaseCommSignaled = true;
				
				if (CurrentState == FDT_STATE.ONLINE || CurrentState == FDT_STATE.ONLINE_VALIDATING)
				{
					bResult = _CommModule.DisconnectRequest();
				}
				else if (CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					OnPreparedToReleaseCommunication();
				}
			}
			return bResult;

		}

		/// <summary>
		/// Indicates whether a private dialog window controlled by the DTM (even though it is not visible to the user) is open or not.
		/// </summary>
		/// <param name="enabled">true: private dialog won't be closed by frame; false: the opposite.</param>
		/// <returns>True on success</returns>
		public bool PrivateDialogEnabled(bool enabled)
		{ 
			Tracer.TraceIn();
			bool bResult = false;

			try 
			{
				if (CurrentState == FDT_STATE.CONFIGURED ||
					CurrentState == FDT_STATE.GOINGOFFLINE  ||
					CurrentState == FDT_STATE.ONLINE ||
					CurrentState == FDT_STATE.ONLINE_VALIDATING ||
					CurrentState == FDT_STATE.GOINGONLINE || CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					bResult = HandleIDtm_PrivateDialogEnabled(enabled);
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
			return bResult; 
		}

		/// <summary>
		/// Request from client to override the defined behaviour for this DTM
		/// </summary>
		/// <param name="communication">Reference to communication module</param>
		/// <returns>True, if properties could be changed. Otherwise false (see also SetBehavior())</returns>
		/// <example> Example for overriding this method:
		/// 
		/// protected override bool HandleIDtm_SetCommunication( IFdtCommunication communication )
		/// {
		///     Tracer.TraceIn();
		///     bool bResult = false;
		///     bResult = base.HandleIDtm_SetCommunication(communication);
		///     if (true == bResult)
		///     {
		///         // Disable delete-button for FDT Frame
		///         SetBehavior(DTMBehavior.CanDelete, false);
		///         
		///         // Disable preferences-menu entry for FDT frame
		///         SetBehavior(DTMBehavior.CanChildPreferences, false);
		///     }
		///     Tracer.TraceOut();
		///     return bResult;
		/// }
		/// </example>
		public bool SetCommunication( IFdtCommunication communication )
		{
			Tracer.TraceIn();
			bool bResult = false;

			try
			{
				if (CurrentState == FDT_STATE.CONFIGURED)
				{
					// With no license object, online is allowed.
					if (null == _uLicense || true == _uLicense.OnlineAllowed)
					{
						bResult = HandleIDtm_SetCommunication(communication);
						if (true == bResult)
						{
							if (null != CommModule)
							{
								CommModule.SetCommunication(communication);

								// The state changes before the optional connect, so ConnectRequest
								// starts from COMMUNICATIONSET.
								SetState(FDT_STATE.COMMUNICATIONSET);

								// Connects at once when configured for direct connect or when an
								// online dialog is already open. Otherwise it waits for a later
								// request.
								if (true == CommModule.Configuration.DirectConnect 
									|| true == ActiveX.IsOnlineDialogOpened)
								{
									_CommModule.ConnectRequest();
								}
							}
							else
							{
							bResult = false;
							}
						}
					}
					else
					{
						Tracer.Error(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, 
							"Online operation is not licensed");
						OperationNotLicensed(LICENSE_OPERATION.ONLINE);
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}

			Tracer.TraceOut();
			return bResult; 
		}
		
		/// <summary>
		/// Invokes a requested method
		/// </summary>
		/// <param name="invokeId">InvokeId for mapping and asynchronous call handling in the FDT frame application</param>
		/// <param name="functionCall">FdtXmlDocument representing the functions</param>
		/// <returns>True, if requested method could be invoked. Otherwise false.</returns>
		public bool InvokeFunctionRequest(string invokeId, string functionCall)
		{
			Tracer.TraceIn();
			bool bResult = false;
			try 
			{
				if(CurrentState == FDT_STATE.CONFIGURED || CurrentState == FDT_STATE.GOINGOFFLINE ||
					CurrentState == FDT_STATE.ONLINE || CurrentState == FDT_STATE.ONLINE_VALIDATING || CurrentState == FDT_STATE.GOINGONLINE
						|| CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					// With no functionId attribute, -1 goes to the handler. A non-numeric value
					// throws and gives false.
					int functionId = -1;

					// Retrieve function id
					XmlSeeker xmlSeeker = new XmlSeeker(functionCall);
					XmlNode node = xmlSeeker.SelectSingleNode("//x:FDT/x:FDTFunctionCall/@func:functionId");
					if (null != node)
					{
						functionId = Convert.ToInt32(node.Value);
					}
					bResult = HandleIDtm_InvokeFunctionRequest(invokeId, functionId, functionCall);
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();

			return bResult;
		}
		
		#endregion
		#region IDtmParameter
		/// <summary>
		/// Set device parameters.
		/// </summary>
		/// <param name="parameterPath"></param>
		/// <param name="FdtXmlDocument"></param>
		/// <returns>True if parameters changed, otherwise false.</returns>
		public bool SetParameters(string parameterPath, string FdtXmlDocument)
		{ 
			Tracer.TraceIn();
			bool bResult = false;

			try
			{
				if (CurrentState == FDT_STATE.CONFIGURED || 
					CurrentState == FDT_STATE.GOINGOFFLINE  ||
					CurrentState == FDT_STATE.ONLINE ||
					CurrentState == FDT_STATE.ONLINE_VALIDATING ||
					CurrentState == FDT_STATE.GOINGONLINE || CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					// Validation is skipped when no converter or validator exists or incoming
					// validation is off. Otherwise the document must pass it.
					if (null == _CommModule.XMLConverter || null == _CommModule.XMLConverter.XmlValidater ||
						!_CommModule.XMLConverter.XmlValidater.ValidateIncoming() ||
						_CommModule.XMLConverter.XmlValidater.Validate(FdtXmlDocument))
					{
						if ( LockDataset() == true )
						{
							try
							{
								bResult = HandleIDtmParameter_SetParameters(parameterPath, FdtXmlDocument);
							}
							catch(Exception ex)
							{
								Tracer.Exception(TRACE_MODULE.FDT, ex);
							}
						}
						// UnlockDataset runs whether or not the lock was taken. Without an own
						// lock it changes no count.
						UnlockDataset();
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
			return bResult; 
		}
		
		/// <summary>
		/// Get device parameters.
		/// </summary>
		/// <param name="parameterPath"></param>
		/// <returns>Empty string, but no error, if there are no parameters in this DTM</returns>
		public string GetParameters(string parameterPath)
		{ 
			Tracer.TraceIn();
			string result="";
			try
			{
				if (CurrentState == FDT_STATE.CONFIGURED || 
					CurrentState == FDT_STATE.GOINGOFFLINE || 
					CurrentState == FDT_STATE.ONLINE ||
					CurrentState == FDT_STATE.ONLINE_VALIDATING ||
					CurrentState == FDT_STATE.GOINGONLINE || 
					CurrentState == FDT_STATE.COMMUNICATIONSET) 
				{
					// An empty handler result counts as failure. The stored parameters are used
					// instead, or an empty FDT document when there are none.
					if (HandleIDtmParameter_GetParameters(parameterPath, ref result) == false || result == "")
					{
						if (null != _Parameter)
						{
							result = _Parameter.GetParameterInfo();
						}
						else
						{
							result = "<?xml version=\"1.0\" ?><FDT></FDT>";
						}
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
			return result; 
		}
		#endregion
		#region IInformation

		/// <summary>
		/// Get DTM specific informations.
		/// </summary>
		/// <returns>Complete information string according to FDT spec.</returns>
		public string GetInformation()
		{
			Tracer.TraceIn();
			string result="";
			
			try
			{
				if (CurrentState == FDT_STATE.NEWENABLED || CurrentState == FDT_STATE.RUNNING || 
					CurrentState == FDT_STATE.CONFIGURED || CurrentState == FDT_STATE.GOINGOFFLINE || 
					CurrentState == FDT_STATE.ONLINE || CurrentState == FDT_STATE.ONLINE_VALIDATING ||
					CurrentState == FDT_STATE.GOINGONLINE || CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					// Create a new Information document
					if (null == _DtmInformation)
					{
						// _Environment2Called is read only here, once. Environment2 must come
						// before the first GetInformation for the flag to count.
						_DtmInformation = new InformationInfo(_Environment2Called);
					}

					// Retsieve information
					try
					{
						HandleIDtmInformation_GetInformation(ref _DtmInformation);
					}
					catch (Exception innerException )
					{
						Tracer.Exception(TRACE_MODULE.GENERICBASE, "Call to HandleIDtmInformation_GetInformation threw exception", innerException);
					}

					// Get information as xml document
					try
					{
						if (_DtmInformation.IsInitialized == true)
						{
							result = _DtmInformation.GetInformationInfo();
						}
						else
						{
							result = "<?xml version=\"1.0\" ?><FDT></FDT>";
						}
					}
					catch( Exception innerException )
					{
						Tracer.Exception(TRACE_MODULE.GENERICBASE, "Creating Information document failed", innerException );
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
			return result; 
		}
	
		#endregion
		#region IDtmActiveXInformation
		/// <summary>
		/// Get ActiveX progID
		/// </summary>
		/// <param name="functionCall">string according to FDT spec</param>
		/// <returns>FDT ActiveX ProgId</returns>
		public string GetActiveXProgId(string functionCall)
		{ 
			Tracer.TraceIn();
			string result="";
			try
			{
				if (CurrentState == FDT_STATE.RUNNING || CurrentState == FDT_STATE.CONFIGURED ||
					CurrentState == FDT_STATE.GOINGOFFLINE  || CurrentState == FDT_STATE.ONLINE ||
					CurrentState == FDT_STATE.ONLINE_VALIDATING || CurrentState == FDT_STATE.GOINGONLINE || 
					CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					int functionId = -1;
					
					// Retrieve function id
					XmlSeeker xmlSeeker = new XmlSeeker(functionCall);
					XmlNode node = xmlSeeker.SelectSingleNode("//x:FDT/x:FDTFunctionCall/@func:functionId");
					if (null != node)
					{
						functionId = Convert.ToInt32(node.Value);
					}

					if (false == HandleIDtmActiveXInformation_GetActiveXProgId(functionCall, functionId, ref result))
					{
						result = "";
					}
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "GetActiveXProgId for FunctionId " + 
							functionId.ToString() + ": " + result);
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
			return result;
		}
		
		/// <summary>
		/// Get ActiveX GUID
		/// </summary>
		/// <param name="functionCall">string according to FDT spec</param>
		/// <returns>FDT ActiveX GUID</returns>
		public string GetActiveXGuid(string functionCall)
		{
			Tracer.TraceIn();
			string result="";
			try
			{
				if (CurrentState == FDT_STATE.RUNNING || CurrentState == FDT_STATE.CONFIGURED ||
					CurrentState == FDT_STATE.GOINGOFFLINE  || CurrentState == FDT_STATE.ONLINE ||
					CurrentState == FDT_STATE.ONLINE_VALIDATING || CurrentState == FDT_STATE.GOINGONLINE || 
					CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					int functionId = -1;

					// Retrieve function id
					XmlSeeker xmlSeeker = new XmlSeeker(functionCall);
					XmlNode node = xmlSeeker.SelectSingleNode("//x:FDT/x:FDTFunctionCall/@func:functionId");
					if (null != node)
					{
						functionId = Convert.ToInt32(node.Value);
					}

					if (false == HandleIDtmActiveXInformation_GetActiveXGuid(functionCall, functionId, ref result))
					{
						result = "";
					}
					if (Tracer.IsEnabled)
					{
						Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "GetActiveXGuid: " + result);
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
			return result; // FDT ActiveX GUID
		}
		#endregion
		#region IFdtEvents
		/// <summary>
		/// Dataset, identified by systemtag, has been locked
		/// </summary>
		/// <param name="systemTag"></param>
		/// <param name="userName"></param>
		public void OnLockDataSet(string systemTag, string userName)
		{
			Tracer.TraceIn();

			try
			{
				if (CurrentState == FDT_STATE.RUNNING || CurrentState == FDT_STATE.CONFIGURED ||
					CurrentState == FDT_STATE.GOINGOFFLINE || CurrentState == FDT_STATE.ONLINE ||
					CurrentState == FDT_STATE.ONLINE_VALIDATING || CurrentState == FDT_STATE.GOINGONLINE ||
					CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					HandleIFdtEvents_OnLockDataSet(systemTag, userName);
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
		}

		/// <summary>
		/// Parameters of a DTM have changed
		/// </summary>
		/// <param name="parameter"></param>
		/// <param name="systemTag">DTM identified by systemtag, has changed its parameters</param>
		public void OnParameterChanged(string systemTag, string parameter)
		{
			Tracer.TraceIn();
			try
			{
				if (CurrentState == FDT_STATE.RUNNING || CurrentState == FDT_STATE.CONFIGURED ||
					CurrentState == FDT_STATE.GOINGOFFLINE || CurrentState == FDT_STATE.ONLINE ||
					CurrentState == FDT_STATE.ONLINE_VALIDATING || CurrentState == FDT_STATE.GOINGONLINE ||
					CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					HandleIFdtEvents_OnParameterChanged(systemTag, parameter);
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
		}

		/// <summary>
		/// Dataset, identified by systemtag, has been unlocked
		/// </summary>
		/// <param name="systemTag"></param>
		/// <param name="userName"></param>
		/// <returns> False if the DTM requests not to unlock the database</returns>
		public bool OnUnlockDataSet(string systemTag, string userName)
		{
			Tracer.TraceIn();
			bool bResult = false;

			try
			{
				if (CurrentState == FDT_STATE.RUNNING || CurrentState == FDT_STATE.CONFIGURED ||
					CurrentState == FDT_STATE.GOINGOFFLINE || CurrentState == FDT_STATE.ONLINE ||
					CurrentState == FDT_STATE.ONLINE_VALIDATING || CurrentState == FDT_STATE.GOINGONLINE ||
					CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					bResult = HandleIFdtEvents_OnUnlockDataSet(systemTag, userName);
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
			// With ExportMode NOTHING a successful handling is turned into false. Per this
			// method's contract, that asks the frame not to unlock the database.
			if (true == bResult)
			{
				if (Configuration.ExportMode == EXPORT.NOTHING)
				{
					bResult = !bResult;
				}
			}
			return bResult;
		}
		
		/// <summary>
		/// Parameters of a child DTM have changed
		/// </summary>
		/// <param name="systemTag"></param>
		public void OnChildParameterChanged(string systemTag)
		{
			Tracer.TraceIn();
			try
			{
				if (CurrentState == FDT_STATE.RUNNING || CurrentState == FDT_STATE.CONFIGURED ||
					CurrentState == FDT_STATE.GOINGOFFLINE || CurrentState == FDT_STATE.ONLINE ||
					CurrentState == FDT_STATE.ONLINE_VALIDATING || CurrentState == FDT_STATE.GOINGONLINE ||
					CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					HandleIFdtEvents_OnChildParameterChanged(systemTag);
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
		}
		#endregion
		#region IDtmDocumentation
		/// <summary>
		/// Get the documentation of the DTM
		/// </summary>
		/// <param name="strXMLFDTFunctionCall"></param>
		/// <returns></returns>
		public string GetDocumentation(string strXMLFDTFunctionCall)
		{ 
			Tracer.TraceIn();
			string result="";
			try
			{
				// With no license object, documentation is allowed. Without print rights the
				// caller gets a document carrying the message instead.
				if (null == _uLicense || true == _uLicense.PrintAllowed)
				{
					int functionId = -1;
				
					// Retrieve function id
					XmlSeeker xmlSeeker = new XmlSeeker(strXMLFDTFunctionCall);
					XmlNode node = xmlSeeker.SelectSingleNode("//x:FDT/x:FDTFunctionCall/@func:functionId");
					if (null != node)
					{
						functionId = Convert.ToInt32(node.Value);
					}

					if (false == HandleIDtmDocumentation_GetDocumentation(strXMLFDTFunctionCall,
						functionId, ref result))
					{
						result = "";
					}
				}
				else
				{
					Tracer.Error(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS,
						"Print operation is not licensed");
					OperationNotLicensed(LICENSE_OPERATION.PRINT);
					// Unlicensed printing still returns a document, built from the offline
					// dataset.
					result = CreateDocumentation("You don't have a valid license for printing", 
						"", DATASET.OFFLINE);
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
				result = "";
			}
			Tracer.TraceOut();
			return result; 
		}
		#endregion
		#region IDtmChannel

		/// <summary>
		/// Get the channels of the DTM
		/// </summary>
		/// <returns></returns>
		public IFdtChannelCollection GetChannels()
		{ 
			IFdtChannelCollection ChannelCollection = null;
			try
			{
				if (CurrentState == FDT_STATE.RUNNING || CurrentState == FDT_STATE.CONFIGURED ||
					CurrentState == FDT_STATE.GOINGOFFLINE || CurrentState == FDT_STATE.ONLINE ||
					CurrentState == FDT_STATE.ONLINE_VALIDATING || CurrentState == FDT_STATE.GOINGONLINE ||
					CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					// The handler may supply its own collection. Otherwise the internal one is
					// returned, even when empty.
					if (false == HandleIDtmChannel_GetChannels(ref ChannelCollection))
					{
						ChannelCollection = _ChannelCollection;
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			return ChannelCollection; 
		}
		#endregion
		#region ICWGUIConnProvider
		/// <summary>
		/// Get the GUI connector
		/// </summary>
		/// <returns></returns>
		public CWBASEINTERFACESLib.ICWGUIConnector GetGuiConnector()
		{
			return HandlerICWGuiConnector_GetGuiConnector();
		}
		#endregion

		#region additional Methods mainly used for 
		#region Documentation
		/// <summary>
		/// Creates a documentation document
		/// </summary>
		/// <param name="strTitle"></param>
		/// <param name="strModule"></param>
		/// <param name="dataSet"></param>
		/// <returns></returns>
		protected virtual string CreateDocumentation(string strTitle, string strModule, DATASET dataSet)
		{
			// Every value is XML-escaped before it goes into an attribute. The date is written as
			// yyyy-MM-dd.
			string strDocument="<?xml version=\"1.0\"?><FDT " +
				"xmlns=\"x-schema:DTMDocumentationSchema.xml\" " +
				"xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\" " +
				"xmlns:dtmi=\"x-schema:DTMInformationSchema.xml\" title=\"" + BaseFunctions.XmlEscapeString(strTitle) + "\">";
			strDocument +=  "<fdt:VersionInformation name=\"" + BaseFunctions.XmlEscapeString(DtmDeviceName) + "\" ";
			if (null != Parameter)
			{
				strDocument += "vendor=\"" + BaseFunctions.XmlEscapeString(Parameter.Vendor) + "\" ";
				strDocument += "version=\"" + BaseFunctions.XmlEscapeString(Parameter.Version) + "\" ";
				strDocument += "date=\"" + BaseFunctions.XmlEscapeString(Parameter.Date.ToString("yyyy-MM-dd")) + "\" ";
				strDocument += "descriptor=\"" + BaseFunctions.XmlEscapeString(Parameter.Description) + "\" ";
			}
			strDocument += "/>";
			
			strDocument += "<DocumentVariables fdt:name=\"" + BaseFunctions.XmlEscapeString(strTitle) + "\">";
			strDocument += BOModule.CreateDocumentation(strModule, dataSet);
			strDocument += "</DocumentVariables>";
			strDocument += "</FDT>";

			return strDocument;
		}
		#endregion

		#region persistence

		internal void ReadResources(ResXResourceReader resxml, ref Hashtable dict)
		{
			// Hashtable.Add throws on a duplicate key. A resource stream with the same name twice
			// fails the whole load.
			foreach (DictionaryEntry entry in resxml)
				dict.Add(entry.Key, entry.Value);
		}

		#region Implementation of IPersistStreamInit

		/// <summary>
		/// persisting data since last save
		/// </summary>
		/// <returns></returns>
		public int IsDirty()
		{ 
			Tracer.TraceIn();
			// In IPersistStreamInit, IsDirty returning S_OK (0) means "changed". The frame
			// therefore always treats the DTM as dirty, which matches Save repacking data on every
			// call.
			int nResult = 0;
			Tracer.TraceOut();
			return nResult;
		}

		/// <summary>
		/// Loads data from storage object
		/// </summary>
		/// <param name="pstm">Storage object</param>
		public void Load([In] UCOMIStream pstm)
		{
			Tracer.TraceIn();

			int iLength;
			byte[] baBuffer;
			IntPtr uITmp;

			Monitor.Enter(_SyncPersistency);
			try
			{
				uITmp = new IntPtr(0);
				STATSTG uv;
				// Flag 1 (STATFLAG_NONAME) asks Stat not to allocate the stream name.
				pstm.Stat(out uv, 1);
				// The stream size is narrowed to int, so the whole stream must fit in one byte
				// array. It is read in a single call, and the number of bytes read is not asked
				// for.
				iLength = (int)uv.cbSize;
				if (Tracer.IsEnabled)
				{
					Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "Persistent data length: " + iLength);
				}

				baBuffer = new byte[iLength];
				pstm.Read(baBuffer, iLength, uITmp);

				try
				{
					LoadPersistentData(baBuffer);
					// Only a successful load reaches EXISTINGCREATED. After a failure the state
					// stays put, and Environment, which needs NEWCREATED or EXISTINGCREATED, does
					// nothing.
					SetState(FDT_STATE.EXISTINGCREATED);
				}
				catch (Exception ex)
				{
					Tracer.Exception(TRACE_MODULE.GENERICBASE, ex);
				}
			}
			finally
			{
				Monitor.Exit(_SyncPersistency);
			}
			Tracer.TraceOut();
		}

		/// <summary>
		/// Save data to storage object
		/// </summary>
		/// <param name="pstm">Storage object</param>
		/// <param name="fClearDirty"> Not used. See Remarks</param>
		/// <remarks> Due to many calls of save, the fClearDirty aspect configured
		/// in DTM is not handled. Every time the DTM signals a storage, new data is packed up and
		/// handed back.</remarks>
		public virtual void Save([In] UCOMIStream pstm, [In, MarshalAs(UnmanagedType.Bool)] bool fClearDirty)
		{
			Tracer.TraceIn();

			IntPtr uITmp;

			Monitor.Enter(_SyncPersistency);
			try
			{
				uITmp = new IntPtr(0);

				// If the getmax-size method has no persistent buffer stored, the save stuff 
				// for PersistentData must be executed
				if (false == _bPersistRead)
				{
					try
					{
						SavePersistentData(out _PersistBuffer);
					}
					catch (Exception ex)
					{
						// Nothing is written and the data stay transient: the save fails
						Tracer.Exception(TRACE_MODULE.GENERICBASE, ex);
						throw;
					}
				}

				// When GetSizeMax already packed the data, that buffer is reused instead of
				// serializing a second time. The flag is cleared so the next Save without
				// GetSizeMax packs fresh data.
				_bPersistRead = false;

				// Storage state and the dataset changed flag are reset before the buffer reaches
				// the stream. If Write throws, they already say "saved".
				Parameter.SetStorageState = STORAGE_STATE.PERSISTENT;
				BOModule.DatasetChanged = false;
				
				if (Tracer.IsEnabled)
				{
					Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, 
						"[IPersistStream::Save] LENGTH: " + _PersistBuffer.GetLength(0).ToString());
				}

				pstm.Write(_PersistBuffer, _PersistBuffer.GetLength(0), uITmp);

				_PersistBuffer = null;

				Events.OnParameterChanged(Parameter.GetParameterInfo());

				Monitor.Enter(_SyncLocking);
				try
				{
					// A save completes a SaveRequest sent by UnlockDataset. The frame lock held
					// back for it is released here, once.
					if (true == HasDatasetLock && true == _bIsSaveRequestSend)
					{
						_bIsSaveRequestSend = false;
						if ((--_iHasDatasetLock) == 0)
						{
							if (true == FdtContainer.UnlockDataSet(SystemTag))
							{
								if (Tracer.IsEnabled)
								{
									Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Unlocking DataSet");
								}
							}
							else
							{
								if (Tracer.IsEnabled)
								{
									Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Unlocking DataSet FAILED");
								}
								
								Events.OnErrorMessage("ERROR! Cannot unlock database!");
							}
						}
					}
				}
				finally
				{
					Monitor.Exit(_SyncLocking);
				}
			}
			finally
			{
				Monitor.Exit(_SyncPersistency);
			}
			
			Tracer.TraceOut();
		}

		/// <summary>
		/// Save size of persisted data (maximum size)
		/// </summary>
		/// <param name="pcbSize">Size of data</param>
		public void GetSizeMax(out long pcbSize)
		{
			Tracer.TraceIn();
			Monitor.Enter(_SyncPersistency);
			try
			{
				// One time storage stuff for PersistentData
				try
				{
					// GetSizeMax serializes once and keeps the buffer, so the Save that follows
					// writes exactly the size reported here. pcbSize is the real length, not an
					// upper bound.
					_bPersistRead = SavePersistentData(out _PersistBuffer);
				}
				catch (Exception ex)
				{
					Tracer.Exception(TRACE_MODULE.GENERICBASE, ex);
				}
	
				pcbSize = _PersistBuffer.Length;
			}
			finally
			{
				Monitor.Exit(_SyncPersistency);
			}

			Tracer.TraceOut();
		}

		/// <summary>
		/// Initializes persisted data (here room for initializing DTM's members)
		/// </summary>
		public void InitNew()
		{
			Tracer.TraceIn();
			SetState(FDT_STATE.NEWCREATED);
			Tracer.TraceOut();
		}

		/// <summary>
		/// DTM's persisted data representing the DTM's configuration
		/// </summary>
		/// <param name="ByteArray">Actual configuration</param>
		internal void LoadPersistentData(byte[] ByteArray)
		{ 
			Tracer.TraceIn();

			ResXResourceReader reader;
			MemoryStream ms = new MemoryStream(ByteArray, false);
			reader = new ResXResourceReader(ms); 

			// collect DTM parameters
			Hashtable htResources = new Hashtable();
			ReadResources(reader, ref htResources);

			// The device name must be set before ParameterInfo is built and before
			// Handle_LoadPersistentData initializes the dataset with it.
			_DeviceName = (string) GetEntry(htResources, CINTERNALPERSISTPREFIX + "DtmDeviceName", "");
			// Make new DeviceName usable ...
			_Parameter = new ParameterInfo(this);
			
			// Restore base channel class
			Handle_LoadPersistentData(htResources);

			// BusAddress is restored after the business object and channels have loaded. It is
			// read from the Hashtable, so it does not depend on the reader still being open.
			CommModule.BusAddress = GetEntry(htResources, CINTERNALPERSISTPREFIX + "BusAddress", "");

			reader.Close();
			ms.Close();

			// Restore the tag
			Parameter.Tag = Convert.ToString(GetEntry(htResources, CINTERNALPERSISTPREFIX + "Tag", ""));

			// Restore DataSetState
			switch (Convert.ToByte(GetEntry(htResources, CINTERNALPERSISTPREFIX + "DataSetState", (byte) 2)))
			{
				// Read-back values are the byte casts of DATASET_STATE written in
				// SavePersistentData. If the enum's numbers change, this mapping must follow. A
				// missing entry defaults to 2, giving INVALID_MODIFIED. An unknown number gives
				// VALID_MODIFIED.
				case 0:
					Parameter.SetDataSetState = DATASET_STATE.DEFAULT;
					break;
				case 2:
					Parameter.SetDataSetState = DATASET_STATE.INVALID_MODIFIED;
					break;
				case 1:
					Parameter.SetDataSetState = DATASET_STATE.VALID_MODIFIED;
					break;
				case 3:
					Parameter.SetDataSetState = DATASET_STATE.ALL_DATA_LOADED;
					break;
				default:
					Parameter.SetDataSetState = DATASET_STATE.VALID_MODIFIED;
					break;
			}

			// Keep persistent storage state
			Parameter.SetStorageState = STORAGE_STATE.PERSISTENT;
			Tracer.TraceOut();
		}

		/// <summary>
		/// DTM's persisted data representing the DTM's configuration
		/// </summary>
		/// <param name="baBuffer">Actual configuration</param>
		private bool SavePersistentData(out byte[] baBuffer)
		{
			Tracer.TraceIn();

			bool bResult = false;

			Monitor.Enter(_SyncPersistency);
			try
			{
				if (Tracer.IsEnabled)
				{
					Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, "Collecting persistent data...");
				}

				MemoryStream ms = new System.IO.MemoryStream();
				ResXResourceWriter resXMLWriter = new ResXResourceWriter(ms);
				// The key names here must match the GetEntry names in LoadPersistentData. Tag and
				// DataSetState are only written when parameters exist; reading then falls back to
				// the defaults.
				resXMLWriter.AddResource(CINTERNALPERSISTPREFIX + "DtmDeviceName", _DeviceName);
				resXMLWriter.AddResource(CINTERNALPERSISTPREFIX + "BusAddress", CommModule.BusAddress);

				if (null != _Parameter)
				{
					resXMLWriter.AddResource(CINTERNALPERSISTPREFIX + "Tag", Parameter.Tag);
					resXMLWriter.AddResource(CINTERNALPERSISTPREFIX + "DataSetState", (byte) Parameter.DataSetState);
				}

				// When saving is not licensed, only the base entries are packed. Business object
				// and channel data are left out of the stored data.
				if (null == _uLicense || true == _uLicense.SaveAllowed)
				{
					BOModule.SavePersistentData(resXMLWriter);			
					Handle_SavePersistentData(resXMLWriter);
				}
				else
				{
					Tracer.Error(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS,
						"Save operation not licensed");
					OperationNotLicensed(LICENSE_OPERATION.SAVE);
				}

				// The writer must be closed before ToArray, or the resx content is not flushed.
				// MemoryStream.ToArray still works on a closed stream.
				resXMLWriter.Close();
				ms.Close();

				baBuffer = ms.ToArray();
				bResult = true;
			}

			finally
			{
				Monitor.Exit(_SyncPersistency);
			}

			if(null != Tracer)
			{
				Tracer.TraceOut();
			}
			return bResult;
		}

		/// <summary>
		/// Checks, if a resource was stored. If not, return a default value for reading
		/// </summary>
		/// <param name="dict">Hashtable holding resources</param>
		/// <param name="key">Resource's key to be looked for</param>
		/// <param name="defval">Default value that should be returned</param>
		/// <returns></returns>
		internal object GetEntry(Hashtable dict, string key, object defval) 
		{ 
			// A stored null is returned as null, not as the default.
			if (dict.Contains(key)) 
				return dict[key]; 
			else 
				return defval; 
		} 
		#endregion

		/// <summary>
		///  Restores serialized objects from storage stream
		/// </summary>
		/// <param name="dict">Storage stream (IStream) implementing interface</param>
		protected internal virtual void Handle_LoadPersistentData(Hashtable dict)
		{
			if (BOModule != null)
			{
				// Try-Catch Block added, so that an exception with wrong
				// database stops loading and DTM is able to stay GREY
				try
				{
					// The dataset is only initialized on a first load, before any state change. A
					// failure is reported to the frame, and loading goes on so the DTM can still
					// come up.
					if (CurrentState == FDT_STATE.NOTLOADED)
					{
						BOModule.InitializeDataSet(_DeviceName);
					}
				}
				catch (Exception ex)
				{
					Events.OnErrorMessage("Error while initializing dataset: \n" + ex.Message);
				}
			}

			BOModule.LoadPersistentData(dict);
			
			// Load subnodes
			InitializeChannels(_DeviceName);
			
			// Pass content to channels
			if (null != ChannelCollection)
			{
				// Channels are created first through InitializeChannels, so the collection has
				// members to hand the stored entries to.
				ChannelCollection.Load(dict);
			}
		}

		/// <summary>
		/// Serializes the DTM configuration.
		/// </summary>
		/// <param name="xmlres">XMLResource holding the serialized version</param>
		protected internal virtual void Handle_SavePersistentData(ResXResourceWriter xmlres)
		{
			// Pass Messages to channel
			if (null != ChannelCollection)
			{
				ChannelCollection.Save(xmlres);
			}
		}

		#endregion

		#region Implementation of IPersistPropertyBag

		/// <summary>
		/// GENERIC persistence interface for Visual Basic DTMs
		/// </summary>
		/// <param name="pPropBag">Stream to serialize the object onto</param>
		/// <param name="pErrorLog">Error log interface</param>
		void UCOMIPersistPropertyBag.Load(UCOMIPropertyBag pPropBag, UCOMIErrorLog pErrorLog)
		{ 
			if (null != Tracer)
				Tracer.TraceIn();


			object v;

			Monitor.Enter(_SyncPersistency);
			try
			{
				// Persistent storage from VB
				pPropBag.Read("PersistentData", out v, null);
				LoadPersistentData((byte[]) v);
				SetState(FDT_STATE.EXISTINGCREATED);
			}
			finally
			{
				Monitor.Exit(_SyncPersistency);
			}
			
			if (null != Tracer)
				Tracer.TraceOut();
		}

		/// <summary>
		/// GENERIC persistence interface for Visual Basic DTMs
		/// </summary>
		/// <param name="pPropBag">Stream to to serialize the object onto</param>
		/// <param name="fClearDirty">Reset dirty flag</param>
		/// <param name="fSaveAllProperties">should be true</param>
		void UCOMIPersistPropertyBag.Save(UCOMIPropertyBag pPropBag, bool fClearDirty, bool fSaveAllProperties)
		{
			if (null != Tracer)
				Tracer.TraceIn();

			Object v;

			Monitor.Enter(_SyncPersistency);
			try
			{
				// Save persisting variables
				try
				{
					SavePersistentData(out _PersistBuffer);

					Parameter.SetStorageState = STORAGE_STATE.PERSISTENT;
					BOModule.DatasetChanged = false;
		
				}
				catch (Exception ex)
				{
					// Nothing is written over the frame's data: the save fails
					Tracer.Exception(TRACE_MODULE.GENERICBASE, ex);
					throw;
				}


				v = _PersistBuffer;
		
				// The property name must match the one Load reads.
				pPropBag.Write("PersistentData", ref v);
				_PersistBuffer = null;
			}
			finally
			{
				Monitor.Exit(_SyncPersistency);
			}

			if (null != Tracer)
				Tracer.TraceOut();

			// Inform Parameter Changed
			Events.OnParameterChanged(Parameter.GetParameterInfo());
			
			Monitor.Enter(_SyncLocking);
			try
			{
				// Same single release of the held frame lock as in IPersistStream.Save. It runs
				// after the persistency lock is left.
				if (true == HasDatasetLock && true == _bIsSaveRequestSend)
				{
					_bIsSaveRequestSend = false;
					if ((--_iHasDatasetLock) == 0)
					{
						if (true == FdtContainer.UnlockDataSet(SystemTag))
						{
							if (Tracer.IsEnabled)
							{
								Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Unlocking DataSet");
							}
						}
						else
						{
							if (Tracer.IsEnabled)
							{
								Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Unlocking DataSet FAILED");
							}
							
							Events.OnErrorMessage("ERROR! Cannot unlock database!");
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(_SyncLocking);
			}
		}

		#endregion
		#endregion

		#region Jobmanager
		/// <summary>
		/// JobManager's execution call. Used for async calls
		/// </summary>
		/// <param name="Job"></param>
		/// <param name="bSynchronous">True, if asynchronous execution is possible</param>
		/// <returns></returns>
		private bool ExecuteCall (clsAsyncJob Job ,  bool bSynchronous)
		{

			bool bResult = false;

			// Only the release-communication job is handled. Any other job returns false.
			if ((Job is clsFDTJobPrepareToReleaseCommunication))
			{
				bResult = PerformPrepareToReleaseCommunication();
			}
			
			return bResult;
		}
		#endregion
		/// <summary>
		/// Runs on a timer thread, not the frame's call thread. It raises OnProgress with the fixed
		/// text and percentage set up in the constructor.
		/// </summary>
		private void StartOnProgress(object state)
		{
			// state is set to text, short and bool, set packet accordingly

			if (state is ArrayList)
			{
				string text = (string) ((ArrayList) state)[0];
				short percentage = (short) ((ArrayList) state)[1];
				bool indetermined = (bool) ((ArrayList) state)[2];

				Events.OnProgress(text, percentage, indetermined);
			}
		}

		#region ChannelCollection

		/// <summary>
		/// Check, if DTM has a channel collection
		/// </summary>
		/// <returns>True, if DTM has a channel collection</returns>
		protected internal bool DTMHasChannels()
		{
			return (null != _ChannelCollection && _ChannelCollection.Count > 0);
		}

		/// <summary>
		/// Initialize the channel collection; may be overridden, if needed.
		/// </summary>
		/// <returns>True, if channel(s) initialized successfully</returns>
		protected virtual bool InitializeChannels( string deviceName )
		{
			return true;
		}
		/// <summary>
		/// Add a channel to the ChannelCollection
		/// </summary>
		/// <param name="Channel">New channel</param>
		/// <returns>Always true</returns>
		public bool AddChannel(CWBaseChannel Channel)
		{
			return ChannelCollection.AddChannel(Channel);
		}
		/// <summary>
		/// Get a channel by its name
		/// </summary>
		/// <param name="strChannelName">Name of Channel</param>
		/// <returns>Desired channel</returns>
		public CWBaseChannel Channel(string strChannelName)
		{
			return ChannelCollection.Channel(strChannelName);
		}
		/// <summary>
		/// Get the ChannelCollection
		/// </summary>
		public CWChannelCollection ChannelCollection
		{
			get
			{
				return _ChannelCollection;
			}
		}

		#endregion

		#region Language
		/// <summary>
		/// Get the language abbreviation of a language id
		/// </summary>
		/// <param name="langId">Language id (LCID)</param>
		/// <returns>Two letter language abbreviation; "en" if unknown</returns>
		public virtual string GetLangStringFromLangId(int langId)
		{
			string strLang = "";

			// Unknown ids fall back to "en", just like 1033.
			switch (langId)
			{
				case 1031:
					strLang = "de";
					break;
				case 1033:
					strLang = "en";
					break;
				case 1034:
					strLang = "es";
					break;
				case 1036:
					strLang = "fr";
					break;
				case 1040:
					strLang = "it";
					break;
				default:
					strLang = "en";
					break;
			}
			return strLang;
		}
		#endregion

		#region GetDeviceIdentificationInfo
		/// <summary>
		/// Get the device identification information
		/// </summary>
		/// <returns></returns>
		public string GetDeviceIdentificationInformation(string request, string protocolId)
		{
			Tracer.TraceIn();
			// Outside the listed states, or when the handler throws, this empty FDT document is
			// returned.
			string strResult="<?xml version=\"1.0\" ?><FDT></FDT>";
			
			try
			{
				if (CurrentState == FDT_STATE.NEWENABLED || CurrentState == FDT_STATE.RUNNING || 
					CurrentState == FDT_STATE.CONFIGURED || CurrentState == FDT_STATE.GOINGOFFLINE || 
					CurrentState == FDT_STATE.ONLINE || CurrentState == FDT_STATE.ONLINE_VALIDATING ||
					CurrentState == FDT_STATE.GOINGONLINE || CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					// Retsieve information
					try
					{
						strResult = HandleIDtmInformation2_GetDeviceIdentificationInformation(request, protocolId);
					}
					catch (Exception innerException )
					{
						Tracer.Exception(TRACE_MODULE.GENERICBASE, "Call to HandleIDtmInformation2_GetDeviceIdentificationInformation threw exception", innerException);
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
			return strResult; 
		}
		#endregion
		#region Obsolete
		/// <summary>
		/// Passes the environment of the module including the frame info
		/// </summary>
		/// <param name="systemTag"></param>
		/// <param name="container"></param>
		/// <param name="frameInfo"></param>
		public bool Environment2( string systemTag, IFdtContainer container, string frameInfo)
		{ 
			Tracer.TraceIn();
			bool bResult = Environment(systemTag, container);

			if (bResult)
			{
				// FrameInfo is stored only when Environment succeeded.
				_FrameInfo = frameInfo;
				_Environment2Called = true;
				try
				{
					HandleIDtm2_Environment2(systemTag, container, frameInfo);
				}
				catch (Exception ex)
				{
					Tracer.Exception(TRACE_MODULE.FDT, ex);
				}
			}
			Tracer.TraceOut();
			return bResult; 
		}
		/// <summary>
		/// Sets the SystemGuiLabel
		/// </summary>
		/// <param name="systemGuiLabel"></param>
		/// <returns></returns>
		public bool SetSystemGuiLabel(string systemGuiLabel)
		{
			Tracer.TraceIn();
			bool bResult = false;

			try
			{
				if (CurrentState == FDT_STATE.NEWENABLED || CurrentState == FDT_STATE.RUNNING || 
					CurrentState == FDT_STATE.CONFIGURED || CurrentState == FDT_STATE.GOINGOFFLINE || 
					CurrentState == FDT_STATE.ONLINE || CurrentState == FDT_STATE.ONLINE_VALIDATING ||
					CurrentState == FDT_STATE.GOINGONLINE || CurrentState == FDT_STATE.COMMUNICATIONSET)
				{
					try
					{
						bResult = HandleIDtm2_SetSystemGuiLabel(systemGuiLabel);
					}
					catch (Exception innerException)
					{
						Tracer.Exception(TRACE_MODULE.GENERICBASE, "Call to HandleIDtm2_SetSystemGuiLabel threw exception", innerException);
					}
					if (true == bResult)
					{
						// The label is kept only when the handler accepts it.
						_SystemGuiLabel = systemGuiLabel;
					}
				}
			}
			catch (Exception ex)
			{
				Tracer.Exception(TRACE_MODULE.FDT, ex);
			}
			Tracer.TraceOut();
			return bResult; 
		}
		#endregion
		#endregion
	}
}
