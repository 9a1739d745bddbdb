using System;
using Jigfdt.Fdt100;
using System.Windows.Forms;

namespace CyleNor
{
	/// <summary>
	/// Base of class for communication.
	/// 
	/// Derived classes are to be accessed from CWCommunication.
	/// </summary>
	public abstract class CWBaseComm
	{
		/// <summary>
		/// These three references are null until InitializeComponents runs, and they become null
		/// again after ReleaseComponents. Members that dereference DTMModule need a call in
		/// between.
		/// </summary>
		private CWBaseDTM _DTMModule;
		private CWBaseBusinessObject _BOModule;
		private CWTracer _Tracer;
		private string _strFdtCommunicationReference;

		// the invokeId of the latest downloadFDT or downloadFDS request from FDT_Control_FDT Test
		private string _strDownloadRequestInvokeId = "";
		// the invokeId of the latest uploadFDT or uploadFDS request from FDT_Control_FDT Test
		private string _strUploadRequestInvokeId = "";
		// bus address
		private object _BusAddress = 0;

		/// <summary>
		/// The configuration is created once in the constructor and has no setter, so callers
		/// always share this one instance.
		/// </summary>
		private CommConfiguration _Configuration;
		/// <summary>
		/// This stays false until an internal caller sets it. This class never resets it.
		/// </summary>
		private bool _TriedConnect = false;

		/// <summary>
		/// This field is assigned only through SetXMLConverter, which handles releasing and
		/// initializing the converter.
		/// </summary>
		private CWBaseXMLConverter _XMLConverter = null;

		/// <summary>
		/// Constructor for base of class for communication.
		/// </summary>
		public CWBaseComm()
		{
			// initialize instance fields
			_strFdtCommunicationReference = "";
			// The communication reference starts as an empty string rather than null, so readers
			// of CommunicationReference never get null until SetCommunicationReference is given a
			// null value.
			_Configuration = new CommConfiguration();
		}

		// called from setCommunication of CWCommunication
		internal void InitializeComponents(CWBaseDTM DtmStateMachine,
				CWBaseBusinessObject DtmBusinessObject, CWTracer Tracer)
		{
			_DTMModule = DtmStateMachine;
			_BOModule = DtmBusinessObject;
			_Tracer = Tracer;

			// A failing subclass hook must not stop the component wiring. The exception is only
			// traced, and the three references above stay assigned.
			try
			{
				// This runs after the DTM, business object and tracer are assigned, so overrides
				// of OnInitialized can use those properties.
				OnInitialized();
			}
			catch (Exception e)
			{
				// The tracer parameter is used here. It is the same instance just stored in
				// _Tracer.
				Tracer.Exception(TRACE_MODULE.GENERICBASE, e);
			}
		}

		// called from Instance of CWCommunication
		internal virtual void ReleaseComponents()
		{
			// Any exception from OnRelease is traced and swallowed, so the references below are
			// always cleared even if the subclass cleanup fails.
			try
			{
				OnRelease();
			}
			catch (Exception e)
			{
				// The Tracer property still returns the tracer here, because it is only set to
				// null after this catch block.
				Tracer.Exception(TRACE_MODULE.GENERICBASE, e);
			}

			_DTMModule = null;
			_BOModule = null;
			_Tracer = null;
			// Going through the setter releases the current converter before dropping it. Because
			// the value is null, no new converter is initialized.
			SetXMLConverter = null;
		}

		/// <summary>
		/// Set the FDT communication interface used by the protocol.
		/// </summary>
		/// <param name="fdtCommunication">The communication interface of the channel.</param>
		internal abstract void SetCommunication(IFdtCommunication fdtCommunication);

		/// <summary>
		/// Called when TransactionResponse is recieved. The Protocol needs to inform the
		/// successful of a Connect/Transact/Disconnect, so the Instance uses this message
		/// to manually control each communication event.
		/// 
		/// The response when connect request finishes
		/// </summary>
		public abstract bool ConnectRequest();

		/// <summary>
		/// The response when connect request finishes
		/// </summary>
		public abstract bool ConnectRequest(BaseTransactionInfo TInfo);

		/// <summary>
		/// The response when disconnect request finishes
		/// </summary>
		public abstract bool DisconnectRequest();

		/// <summary>
		/// The response when disconnect request finishes
		/// </summary>
		public abstract bool DisconnectRequest(BaseTransactionInfo TInfo);

		/// <summary>
		/// Switch Single channel communication.
		/// </summary>
		/// <returns>True if the request has been received successfully.</returns>
		public abstract bool TransactionRequest(BaseTransactionInfo TInfo);

		/// <summary>
		/// Switch Single channel communication.
		/// </summary>
		/// <returns>True if the request has been received successfully.</returns>
		public abstract bool TransactionRequest(BaseTransactionInfo TInfo,
				CWBaseDefinitions.TRANSACTION_PRIORITY priority);

		/// <summary>
		/// Switch Single channel communication.
		/// </summary>
		/// <returns>True if the request has been received successfully.</returns>
		public abstract bool TransactionRequest(BaseTransactionInfo TInfo,
				ITransactionCallback TCallback);

		/// <summary>
		/// Switch Single channel communication.
		/// </summary>
		/// <returns>True if the request has been received successfully.</returns>
		public abstract bool TransactionRequest(BaseTransactionInfo TInfo,
				ITransactionCallback TCallback,
				CWBaseDefinitions.TRANSACTION_PRIORITY priority);

		/// <summary>
		/// Switch single channel communication.
		/// </summary>
		public abstract bool TransactionRequest(TransactionQueue TInfos,
				CWBaseDefinitions.TRANSACTION_TYPE type, string invokeId,
				string strProgressBar);

		/// <summary>
		/// Switch single channel communication.
		/// </summary>
		public abstract bool TransactionRequest(TransactionQueue TInfos,
				ITransactionCallback TCallback,
				CWBaseDefinitions.TRANSACTION_PRIORITY priority,
				CWBaseDefinitions.TRANSACTION_TYPE type, string invokeId,
				string strProgressBar);

		/// <summary>
		/// Switch Single channel communication.
		/// </summary>
		/// <returns>True if the request has been received successfully.</returns>
		public abstract bool TransactionRequest(TransactionBlock TBlock);

		/// <summary>
		/// Switch Single channel communication.
		/// </summary>
		/// <returns>True if the request has been received successfully.</returns>
		public abstract bool TransactionBlockCancel(string invokeId);

		/// <summary>
		/// Get a reference to the DTM state machine.
		/// </summary>
		public CWBaseDTM DTMModule
		{
			get
			{
				return _DTMModule;
			}
		}

		/// <summary>
		/// Get a reference to the DTM business object.
		/// </summary>
		public CWBaseBusinessObject BOModule
		{
			get
			{
				return _BOModule;
			}
		}

		/// <summary>
		/// Get the DTM tracer.
		/// </summary>
		public CWTracer Tracer
		{
			get
			{
				return _Tracer;
			}
		}

		/// <summary>
		/// Get the XML Converter for the Instance.
		/// </summary>
		public CWBaseXMLConverter XMLConverter
		{
			get
			{
				return _XMLConverter;
			}
		}

		/// <summary>
		/// Set the XML Converter for the Instance.
		/// Internal as the Instance controls setting the Converter.
		/// </summary>
		protected CWBaseXMLConverter SetXMLConverter
		{
			set
			{
				if (_XMLConverter != null)
				{
					// The previous converter is released before the replacement is stored.
					// Assigning the same instance again releases it and then initializes it again.
					_XMLConverter.ReleaseComponents();
				}

				_XMLConverter = value;
				if (_XMLConverter != null)
				{
					// The converter is bound to this comm object as its owner. The second argument
					// is always null from this class.
					_XMLConverter.InitializeComponents(this, null);
				}
			}
		}

		/// <summary>
		/// The Bus channel/connection that the State Machine is using.
		/// </summary>
		public string CommunicationReference
		{
			get
			{
				return _strFdtCommunicationReference;
			}
		}

		/// <summary>
		/// The Bus channel/connection that the State Machine is using.
		/// internal as only the State Machine should change this value.
		/// </summary>
		internal string SetCommunicationReference
		{
			set
			{
				_strFdtCommunicationReference = value;
			}
		}

		/// <summary>
		/// The invokeId of the latest downloadFDT or downloadFDS request from FDT_Control_FDT Test
		/// internal as only the State Machine should change this value.
		/// </summary>
		internal string DownloadRequestInvokeId
		{
			get
			{
				return _strDownloadRequestInvokeId;
			}
			set
			{
				_strDownloadRequestInvokeId = value;
			}
		}

		/// <summary>
		/// The invokeId of the latest uploadFDT or uploadFDS request from FDT_Control_FDT Test
		/// </summary>
		internal string UploadRequestInvokeId
		{
			get
			{
				return _strUploadRequestInvokeId;
			}
			set
			{
				_strUploadRequestInvokeId = value;
			}
		}

		/// <summary>
		/// Generic container to store the bus address the device is on.
		/// Needs to be defined/decoded in the protocol specific to the bus,
		/// ie. integer address for Profibus.
		/// </summary>
		public object BusAddress
		{
			get
			{
				return _BusAddress;
			}
			set
			{
				// The value is not validated here. Its type and range are whatever the
				// bus-specific subclass stores and decodes.
				_BusAddress = value;
			}
		}

		/// <summary>
		/// Helper function base around DTMCommunictionInformation.
		/// </summary>
		public string SystemTag
		{
			get
			{
				// This throws a NullReferenceException if it is read before InitializeComponents
				// or after ReleaseComponents, because DTMModule is null then.
				return DTMModule.SystemTag;
			}
		}

		/// <summary>
		/// Force Connect in instance if not connected.
		/// </summary>
		internal bool TriedConnect
		{
			get
			{
				return _TriedConnect;
			}
			set
			{
				_TriedConnect = value;
			}
		}

		/// <summary>
		/// Get the comm instance configuration.
		/// </summary>
		public CommConfiguration Configuration
		{
			get
			{
				return _Configuration;
			}
		}

		/// <summary>
		/// Called when the object has been initialized with all
		/// components of the framework.
		/// </summary>
		protected virtual void OnInitialized()
		{
		}

		/// <summary>
		/// Called when all components are released.
		/// The object is being destroyed.
		/// </summary>
		protected virtual void OnRelease()
		{
		}

		/// <summary>
		/// Callback called when the HOST starts an upload
		/// </summary>
		internal bool UploadRequest(String invokeId, String parameterPath)
		{
			// Each internal entry point forwards directly to its protected virtual handler, so
			// subclasses customise behaviour only through those handlers.
			return HandleIDtmOnlineParameter_UploadRequest(invokeId, parameterPath);
		}

		/// <summary>
		/// Callback called when the HOST has failed to perfrom an upload
		/// </summary>
		internal void UploadRequestFailed(String invokeId, String parameterPath)
		{
			HandleIDtmOnlineParameter_UploadRequestFailed(invokeId, parameterPath);
		}
		/// <summary>
		/// Callback called when the HOST starts a download
		/// </summary>
		internal bool DownloadRequest(String invokeId, String parameterPath)
		{
			return HandleIDtmOnlineParameter_DownloadRequest(invokeId, parameterPath);
		}
		/// <summary>
		/// Callback for Failed download
		/// </summary>
		internal void DownloadRequestFailed(String invokeId, String parameterPath)
		{
			HandleIDtmOnlineParameter_DownloadRequestFailed(invokeId, parameterPath);
		}

		/// <summary>
		/// Callbackt for cancel
		/// </summary>
		internal bool CancelAction(String invokeId)
		{
			return HandleIDtmOnlineParameter_CancelAction(invokeId);
		}

		/// <summary>
		/// Callback for Upload
		/// </summary>
		protected virtual bool HandleIDtmOnlineParameter_UploadRequest(String invokeId, String parameterPath)
		{
			// By default uploads are refused. A subclass must override this to accept an upload
			// request.
			return false;
		}
		/// <summary>
		/// Callback for Download
		/// </summary>
		protected virtual bool HandleIDtmOnlineParameter_DownloadRequest(String invokeId, String parameterPath)
		{
			// By default downloads are refused in the same way as uploads.
			return false;
		}
		/// <summary>
		/// Callback for failed upload
		/// </summary>
		protected virtual void HandleIDtmOnlineParameter_UploadRequestFailed(String invokeId, String parameterPath)
		{
			// This default reports the failure through the DTM events, so it needs DTMModule to be
			// set.
			DTMModule.Events.OnErrorMessage("START UPLOAD FAILED");
		}
		/// <summary>
		/// Callback for failed download
		/// </summary>
		protected virtual void HandleIDtmOnlineParameter_DownloadRequestFailed(String invokeId, String parameterPath)
		{
			// This default reports the failure the same way as the upload failure handler.
			DTMModule.Events.OnErrorMessage("START DOWNDLOAD FAILED");
		}
		/// <summary>
		/// Callback for cancel
		/// </summary>
		protected virtual bool HandleIDtmOnlineParameter_CancelAction(String invokeId)
		{
			// By default cancel requests are not honoured. The invoke id is passed through so that
			// a subclass can match it against the stored upload or download id.
			return false;
		}
	}
}
