using System;
using System.Windows.Forms;
using CWLicenseServer;
using LicenseProviderInterop;


namespace CyleNor
{
	/// <summary>
	/// license class: object for encapsulation of the licensing functionalities
	/// </summary>
	public class License : ILicense
	{
		#region "Licensing Constants"
		private const string _cstrDefaultFunction		= "Default";
		private const string _cstrEnvironmentFunction	= "ENVIRONMENT";	
		private const string _cstrTestDTMFunction		= "TestDTM";
		private const string _cstrOnlineFunction		= "Online";	//wird nicht verwendet
		private const string _cstrSaveFunction			= "Save";
		private const string _cstrPrintFunction			= "Print";
		#endregion

		#region "Member variablen"
		private string m_Name;
		private enumLicenseStatus _enLicState;
		private clsServer _AktLicServer;	
		private int _iExecutedDispose = 0;
		private bool m_SecondCall = false;
		#endregion

		#region "Konstruktoren & Destruktoren"
		/// <summary>
		/// constructor of licence class: 
		/// </summary>
		public License() 
		{
			//Default initialisation of license object (with no active license) 
			_enLicState = enumLicenseStatus.ID_LIC_NOTSET;
		}

		/// <summary>
		/// destructor of license class
		/// </summary>
		~License() 
		{ 
			// Called from the finalizer with false; Release only drops references here, so it is
			// harmless on the finalizer thread.
			Release(false);
		}

		public void Dispose() 
		{
			// is Dispose method called more than one time ?
			if (System.Threading.Interlocked.CompareExchange(ref _iExecutedDispose, 1, 0) == 0)
			{
				if (Release(true))
				{
					System.GC.SuppressFinalize(this);
				}
			}
		}

		// release of the object itself
		protected virtual bool Release(bool bCalledFromDisposing) 
		{
			bool bRet;

			try
			{
				_enLicState = enumLicenseStatus.ID_LIC_NOTSET;
				_AktLicServer = null;
				bRet = true;
			}
			catch {bRet = false;}

			return(bRet);
		}
		#endregion

		#region "Member - Functions"
		/// <summary>
		/// deactivate the object: the object is set back to the default state of: "without license"
		/// </summary>
		public void DetachClient() 
		{
			// Detaching only happens after an attach; the state is reset before the server is
			// reached, so a missing server still leaves the object detached.
			if (_enLicState==enumLicenseStatus.ID_LIC_NOTSET)
			{
				// object is in off state: do nothing
				return;
			}

			_enLicState = enumLicenseStatus.ID_LIC_NOTSET;
			clsServer LicServer = GetClass(false);
			if (LicServer==null)
			{
				// problem with creating the license class: no license will be available.
				return;
			}

			LicServer.DetachClient();
		}


		/// <summary>
		/// register object to license server
		/// </summary>
		/// <param name="devdesc"> name of the component</param>
		/// <param name="counterstr">string for sending status informations to the license server</param>
		/// <returns></returns>
		public enumLicenseStatus AttachClient(String devdesc, String counterstr, string name)
		{
			// When already valid, the server is not contacted again and the stored name is kept.
			enumLicenseStatus status = _enLicState;
			if (status != enumLicenseStatus.ID_LIC_VALID)
			{	
				status = enumLicenseStatus.ID_LIC_INVALID;

				// get the access to the license server
				clsServer LicServer = GetClass(false);
				if (LicServer != null)
				{
					int tid = System.AppDomain.GetCurrentThreadId();
					object exedir = "";
					object counter = counterstr;
					object lookmain = true;
					if (LicServer.AttachClient(ref tid, ref devdesc, ref exedir, ref counter, ref lookmain))
					{	//license file was successfully verified
						status = enumLicenseStatus.ID_LIC_VALID;
					}

					// A client that failed verification is detached at once, so no failed attach
					// stays registered.
					if (status == enumLicenseStatus.ID_LIC_INVALID)
					{	//license file was not successfully verified
						LicServer.DetachClient();
					}

					// The state and name are only updated when a server was reached; otherwise
					// INVALID is returned and the stored state stays unchanged.
					m_Name = name;
					_enLicState = status;
				}
			}
			return(status);
		}
		#endregion

		#region "Eigenschaften"
		/// <summary>
		/// checken ob die entsprechende Funktion im Lizenz-File freigeschaltet ist
		/// </summary>
		public bool SaveAllowed
		{
			get
			{
				bool bFuncAllowed = false;
				clsServer LicServer = GetClass(false);
				if (LicServer != null)
				{
					string ModuleId = "";
					string FunctionName = _cstrSaveFunction;
					bFuncAllowed = LicServer.IsActionAllowed(ref ModuleId, ref FunctionName);
				}
				return(bFuncAllowed);
			}
		}

		public bool PrintAllowed
		{
			get
			{
				bool bFuncAllowed = false;
				clsServer LicServer = GetClass(false);
				if (LicServer != null)
				{
					string ModuleId = "";
					string FunctionName = _cstrPrintFunction;
					bFuncAllowed = LicServer.IsActionAllowed(ref ModuleId, ref FunctionName);
				}
				return(bFuncAllowed);
			}
		}

		public bool OnlineAllowed
		{
			get
			{
				if(m_Name == "CW-Data")
				{
					return(true);
				}
				else
				{
					return(true);
				}
			}
		}

		public bool IsLicensed
		{
			get
			{
				return(_enLicState == enumLicenseStatus.ID_LIC_VALID);
			}
		}
  
		public bool DefaultLicense
		{
			get
			{
				bool bFuncAllowed = false;
               
				clsServer LicServer = GetClass(false);
				if (LicServer != null)
				{
					GetExecutableName();
					string ModuleId = "";
					string FunctionName = _cstrEnvironmentFunction;
					bFuncAllowed = LicServer.IsActionAllowed(ref ModuleId, ref FunctionName);
				}
				// Inverted: this is a default license exactly when the environment function is not
				// enabled, and also when no server can be reached.
				return(!bFuncAllowed);
			}
		}

		public bool TestLicense
		{
			get
			{
				bool bFuncAllowed = false;
				clsServer LicServer = GetClass(false);
				if (LicServer!=null)
				{
					string ModuleId = "";
					string FunctionName = _cstrTestDTMFunction;
					bFuncAllowed = LicServer.IsActionAllowed(ref ModuleId, ref FunctionName);
				}
				return(bFuncAllowed);
			}
		}

		public bool DemoLicense
		{
			get
			{
				return(false);
			}
		}

		public bool OnlineLicense
		{
			get
			{
				return(false);
			}
		}
		#endregion

		#region ILicense Members

		public bool	IsModuleLicensed(string strModuleProgId, string strModuleVersion)
		{
			return(true);
		}

		public bool	IsModuleLicensed(enumModuleOperations enModuleOperation, string strModuleProgId, string strModuleVersion)
		{
			return(true);
		}

		#endregion

		#region "access to class CLicServer"
		/// <summary>
		/// function for getting the reference to the object encapsulating the access to Licenseserver. 
		/// if the object was allready created its reference is returned otherwise a object will be created on the first call.
		/// </summary>
		private clsServer GetClass(bool verbose)
		{
			// An existing server object is probed through its Version property; if that throws, it
			// is dropped and null is returned.
			if (_AktLicServer!=null)
			{
				// object was allready created
				try
				{
					string strVers = _AktLicServer.Version;	
				}
				catch 
				{
					_AktLicServer = null;
				}
			}
			else
			{
				// object not created next object in qeue
				if (!m_SecondCall)
				{
					// ActiveX control isn't already created -> create control for accessing the license database
					_AktLicServer = new clsServerClass();
				}
			}

			m_SecondCall = true;

			return(_AktLicServer);
		}	 
		#endregion

		#region Helper Function
		/// <summary>
		/// get the name of the executable file
		/// </summary>
		/// <returns></returns>
		private string GetExecutableName()
		{
			string ExecutableFileName = Application.ExecutablePath;
			return(ExecutableFileName);
		}
		#endregion

		#region "Konstanten Deklarationen"
		public enum enumLicenseStatus 
		{
			ID_LIC_NOTSET	= 0,
			ID_LIC_INVALID	= -1,	
			ID_LIC_VALID	= 1,	
		}
		#endregion
	}
}
