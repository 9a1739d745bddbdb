using System;
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using CWBaseDefinitions;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Reflection;
using System.Diagnostics;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Configuration;
using System.Configuration.Install;
using System.Xml.Serialization.Advanced;

using Jigfdt.Fdt100;

using DorbeDor;
using CyleNor;
using XPCustomSDK1Manager;



namespace MineLinDTM
{
    /// <summary>
    /// DriverMain Object - 
    /// </summary>
    [ComVisible(true)]
    [ProgId("CWFDTCOMM.FFCOMMDTM")]
    [Guid("117E47E5-931F-45dc-8B35-34A7E25BA2C1")]
    public class CFFDriverMain : CStdDriverMain
    {
        #region constants


        public const string _cstrNameComm = "FF CommDTM (FDT1.2)";

        /// <summary>
        /// ClsID of the class
        /// </summary>
        public const string _cstrClassId = "117E47E5-931F-45dc-8B35-34A7E25BA2C1"; 
 
        /// <summary>
        /// IID of the IdtmSchnittstelle
        /// </summary>
        public const string _cstrInterfaceId = "87FFEEF9-2FF5-4dec-AF2F-89449979F6CE"; 

        /// <summary>
        /// IID of the events IdtmEvents
        /// </summary>
        public const string _cstrEventsId = "3E4AA6FA-CB40-4e1e-B923-7D78B3BBFAF9";

        /// <summary>
        /// Label of standard function 'Log'
        /// </summary>
        public const string _cstrLabelFunctionLog = "FunctionLog"; 
       
        /// <summary>
        /// resource id for resource manager
        /// format: applid_lcid where applid = dtmname and lcid = dll language
        /// </summary>
        public const string _cstrResourcesId = "MineLinDTM.Resources.labels_"; 
       
        /// <summary>
        /// default language id
        /// </summary>
        public const string _cstrDefaultLanguageId = "en"; 
 
        /// <summary>
        /// Function id for standard function 'Log'
        /// </summary>
        private const int _ciStandardFunctionIdLog = 32; 

        private const string _cstrLogFileName = "MineLinDTM";

        /// <summary>
        /// This bus category GUID is used for the channel, the parameters and the device type
        /// information.
        /// </summary>
        internal const string _cstrBusCategorySupported = "036D1691-387B-11D4-86E1-00E0987270B9";
        internal const string _cstrProtocolName = "FF-H1";

        internal const string _cstrCommDTMCopyright = "© 2010 ZenbeFen GmbH";

        internal const string _cstrDDCBusCategoryVariable = "__DDC__BUSCATEGORY";

        internal const string _cstrXPathDtmVariable = "//x:FDT/x:DtmDevice/x:ExportedVariables/fdt:DtmVariables/fdt:DtmVariables/fdt:DtmVariable";

        internal const string _cstrXPathEnumeratorEntry = "//fdt:DtmVariable/fdt:Value/fdt:Variant/fdt:EnumeratorVariable/fdt:EnumeratorEntries/fdt:EnumeratorEntry";

        internal const string _cstrXPathVariableEnumeratorEntry = "//fdt:DtmVariable/fdt:Value/fdt:Variant/fdt:EnumeratorVariable/fdt:Variable/fdt:EnumeratorEntry";

        internal const string _cstrChannelName = "FFH1";
        internal const string _cstrLicenceDevelopeKey = "ZENBEFEN";
        internal const string _cstrLicenceDeviceGroup = "10";
        internal const string _cstrPipeSeperator = "|";
 
        private const string _strDianavLocScope = "CODE_RESOURCE";
        private const string _strLabelInterfaceError = "InterfaceError";
        #endregion

        #region static members 
       
        /// <summary>
        /// Function id for standard function 'Configuration'
        /// </summary>
        private const int _ciStandardFunctionIdConfiguration = 31;
        

		/// <summary>
		/// These ids must match the cases in HandleIDtm_InvokeFunctionRequest and
		/// HandleIDtmDocumentation_GetDocumentation.
		/// </summary>
		private const int _ciUserFunctionIdHelp     = 35;
		private const int _ciUserFunctionIdAbout    = 36;
        private const int _ciUserFunctionIdVersion  = 37;
        private const int _ciUserFunctionIdSetAddress = 32;
        private const int _ciUserFunctionIdLiveList = 38;

        /// <summary>
        /// Registry key that holds all relevant protocol parameters
        /// </summary>
        private const string _cstrRegistryFDTKey = "SOFTWARE\\ZENBEFEN\\FFFDT";

        /// <summary>
        /// Registry sub key of _cstrRegistryFDTKey for FF protocol parameters
        /// </summary>
        private const string _cstrRegistryProtocolSubKey = "Protocol";

        /// <summary>
        /// Registry sub key of _cstrRegistryFDTKey for FF help file
        /// </summary>
        private const string _cstrRegistryHelpSubKey = "Help";

        /// <summary>
        /// Response timeout key name
        /// </summary>
        private const string _cstrRegistryResponseTimeoutName = "ResponseTimeout";

        /// <summary>
        /// Response timeout value [ms]
        /// </summary>
        private const int _ciRegistryResponseTimeoutValue = 5100;

        /// <summary>
        /// Next byte timeout key name
        /// </summary>
        private const string _cstrRegistryNextByteTimeoutName = "NextByteTimeout";

        /// <summary>
        /// Next byte timeout value [ms]
        /// </summary>
        private const int _ciRegistryNextByteTimeoutValue = 400;

        /// <summary>
        /// english help file key name
        /// </summary>
        private const string _cstrRegistryEnglishHelpFileValue = "/MineLinDTM/en.pdf";

        /// <summary>
        /// germany help file key name
        /// </summary>
        private const string _cstrRegistryGermanHelpFileValue = "/MineLinDTM/de.pdf";

        /// <summary>
        /// france help file key name
        /// </summary>
        private const string _cstrRegistryFrenchHelpFileValue = "/MineLinDTM/fr.chm";

        /// <summary>
        /// italy help file key name
        /// </summary>
        private const string _cstrRegistryItalianHelpFileValue = "/MineLinDTM/it.chm";

        /// <summary>
        /// Date of DTM
        /// </summary>
        private static readonly DateTime _sdtDTMDate = new DateTime(2011, 4, 29,9,51,0);

        #endregion
    

        /// <summary>
        /// SDK1 component name for module that writes a label.
        /// </summary>
        private const string _cstrSDKLabelModule = "LabelModule";
        public const string _cstrProgId = "MineLin.LabelModule";
        private const string _cstrDTMGuiProgId = "FFGUI.EHGenericDtmGui";
        private const string _cstrLiveListGuiProgId = "MineLinDTM.LiveList";
        private const string _cstrConfigurationModule   = "modEHStandardmodule_Parameter";
        private const string _cstrAboutModule           = "modEHStandardmodule_About";
       
        public string _strAssemblyPath;
        /// <summary>
        /// There are two licence objects so that the main licence can stay attached while the
        /// basic-upgrade licence is detached after probing.
        /// </summary>
        private License _uLicenseManager;
        private License _uLicenseManagerBasic;
        #region private members

        // User and standard Function definitions

		/// <summary>
        /// User function label for Help function
        /// </summary>
        private string _cstrUserFunctionHelp
        {
            get 
            {
                return fromResource(_cstrRegistryHelpSubKey);
            }
        }

        /// <summary>
        /// User function label for About function
        /// </summary>
        private string _cstrUserFunctionAbout
        {
            get
            {
                return fromResource("About");
            }
        }

        /// <summary>
        /// User function label for Address function
        /// </summary>
        private string _cstrUserFunctionSetAddress
        {
            get
            {
                return fromResource("SetDDTMAddress_Menu");
            }
        }

        /// <summary>
        /// Unlike the other user function labels, this one is a fixed literal and is not looked up
        /// in the resources.
        /// </summary>
        private string _cstrUserFunctionLiveList = "DynamicLivelist(TM)";
        #endregion

        #region private members
		/// <summary>
		/// Help files.
		/// </summary>
		private string _strHelpfileEnglish;
		private string _strHelpfileGerman;
		private string _strHelpfileFrench;
		private string _strHelpfileItalian;


        /// <summary>
        /// Reference to the communication module.
        /// </summary>
        private CFFDriverComm _Comm;

        /// <summary>
        /// Reference to the BO module.
        /// </summary>
        private CFFDriverBO _BO;

        /// <summary>
        /// Reference to resource instance.
        /// </summary>
        private System.Resources.ResourceManager _uResources;
        /// <summary>
        /// A DTM starts as basic and is upgraded only when CheckLicense finds the second licence.
        /// </summary>
        private bool _bIsBasicDTM = true;

        #endregion

        #region constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public CFFDriverMain() 
        {
            try 
            {
                // CFFDriverMain must not have a backreference handed over to its modules. The initialize
                // methods should be used instead.
                _BO = new CFFDriverBO();
                // The modules get no reference to this object; InitializeComponents links them
                // afterwards.
                _Comm = new CFFDriverComm();

                //
                //  Attention! Do not forget to set up the correct resource id.
                //
                _uResources = new System.Resources.ResourceManager(_cstrResourcesId + _cstrDefaultLanguageId.ToString() ,
                    System.Reflection.Assembly.GetExecutingAssembly());

                // A failed initialization is only reported; construction carries on and still
                // registers the SDK manager.
                if (!InitializeComponents(_Comm, _BO))
                {
                    Events.OnErrorMessage("Environment could not be initialized!");
                }


                //Register sdk1 component for writing a label.
                Components.AddComponent("SDKManager", new XPCustomManager());
                // The label module is started only if the registered component provides
                // ICompModuleProvider; otherwise it is silently skipped.
                IComponent component = Components.GetComponent("SDKManager");
                if (component is ICompModuleProvider)
                {
                    ICompModuleProvider compModule = (ICompModuleProvider)component;
                    compModule.StartModule(_cstrSDKLabelModule, _cstrProgId, "", 0);
                }

                // The lowered assembly location is cut at the last backslash, e.g.
                // "c:\dtm\ffcommdtm.dll" gives "c:\dtm". With no backslash, or one only at index
                // 0, the full path is kept.
                _strAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location.ToLower();
                int i = _strAssemblyPath.LastIndexOf('\\');
                if (i > 0)
                {
                    _strAssemblyPath = _strAssemblyPath.Substring(0, i);
                }
                _strHelpfileEnglish = _cstrRegistryEnglishHelpFileValue;
                _strHelpfileGerman = _cstrRegistryGermanHelpFileValue;
                _strHelpfileFrench = _cstrRegistryFrenchHelpFileValue;
                _strHelpfileItalian = _cstrRegistryItalianHelpFileValue;

                _uLicenseManager = new License();
                _uLicenseManagerBasic = new License();
                // Configuration is exported in serialized form, and the base class does not
                // connect or disconnect on its own.
                Configuration.ExportMode = EXPORT.ALL;
                AutoConnectDisconnect = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Release environment.
        /// </summary>
        /// <returns>Ok or not</returns>
        protected override bool ReleaseComponents()
        {
            bool bRet = base.ReleaseComponents(); 
            return bRet;
        }
        #endregion

        #region helper functions

        internal System.Resources.ResourceManager Resources
        {
            get
            {
                return _uResources;
            }
        }


        /// <summary>
        /// Returns translations provided by resource manager.
        /// </summary>
        internal string fromResource(string txt)
        {
            // Labels are looked up in the CODE_RESOURCE scope through Resource, not through
            // _uResources.
            return Resource.GetResourceLabel(_strDianavLocScope, txt);
        }


        #endregion

        /// <summary>
        /// Register the assembly on the local machine. To work with an FDT frame application, the assembly has to be 
        /// registered as a COM dll. 
        /// PLEASE NOTE: You need administrator rights to run this function.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterClass(string strKey)
        {
            // The same class id is used for registration and unregistration, and it must match the
            // Guid attribute on the class.
            CFFDriverMain.RegisterAll(strKey, CFFDriverMain._cstrClassId);

        }

        /// <summary>
        /// Unregister the assembly from the local machine.
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterClass(string strKey)
        {
            CFFDriverMain.UnregisterAll(strKey, CFFDriverMain._cstrClassId);
        }


        #region mapping layer for CyleNor

        protected override bool InitializeChannels(string strDeviceName)
        {
            //
            // here used for bus system selection
            //
            string[] busCategory = new string[] { _cstrBusCategorySupported};
            // This is the only channel. OnConfigured looks it up by the same _cstrChannelName, so
            // both must stay in step or the cast there yields null.
            AddChannel(new CFFDriverChannel(_cstrChannelName, this, _Comm, _BO, busCategory));

            return true;
        }

        protected override bool CalculateFunctions(ref CWBaseDefinitions.FunctionInfo uFuncInfo)
        {
            // The UI culture is switched to the host language first, so the labels fetched through
            // fromResource come out translated. An unknown LanguageId makes the CultureInfo
            // constructor throw.
            CultureInfo ci = new CultureInfo(LanguageId, false);
            Thread.CurrentThread.CurrentUICulture = ci;

            uFuncInfo.AddStandardFunction(APPLIDS.CONFIGURATION, "", "", _ciStandardFunctionIdConfiguration,
                STATUS.ENABLED, _cstrDTMGuiProgId, "", DATASET.OFFLINE);



            // The flag is read at the time the functions are calculated. A basic DTM offers the
            // live list offline only; an upgraded one offers it online.
            if (_bIsBasicDTM)
            {
                uFuncInfo.AddUserFunction(_cstrUserFunctionLiveList, "", "", _ciUserFunctionIdLiveList, STATUS.ENABLED_OFFLINE, FEATURE.HASGUI, _cstrLiveListGuiProgId, "", DATASET.OFFLINE);
            }
            else
            {
                uFuncInfo.AddUserFunction(_cstrUserFunctionLiveList, "", "", _ciUserFunctionIdLiveList, STATUS.ENABLED_ONLINE, FEATURE.HASGUI, _cstrLiveListGuiProgId, "", DATASET.OFFLINE);
            }


            // About is an advanced feature, while Set Address and the live list are basic.
            uFuncInfo.AddUserFunction(_cstrUserFunctionAbout, "", "", _ciUserFunctionIdAbout,
        STATUS.ENABLED, FEATURE.HASGUI | FEATURE.PRINTABLE, _cstrDTMGuiProgId, "", DATASET.OFFLINE);

			uFuncInfo.AddUserFunction(_cstrUserFunctionSetAddress, "", "", _ciUserFunctionIdSetAddress,
		                       STATUS.ENABLED, FEATURE.HASGUI, _cstrDTMGuiProgId, "", DATASET.OFFLINE);
            return true;
        }


        protected override bool CalculateParameters(ref CyleNor.ParameterInfo uParamInfo)
        {


            // Parameters report DtmDeviceName, while the information below reports the fixed
            // _cstrNameComm.
            uParamInfo.Initialize(DtmDeviceName, "ZenbeFen GmbH", DTMACCESS.READWRITE, AssemblyVersion.ToString(4), _sdtDTMDate);

            uParamInfo.AddLanguage(LANGUAGE_ID.GERMAN_GER);
            uParamInfo.AddLanguage(LANGUAGE_ID.ENGLISH_US);

            // all busses
            uParamInfo.AddBusCategory(_cstrBusCategorySupported, _cstrProtocolName, COMMTYPE.SUPPORTED);

            return true;
        }


        protected override void HandleIDtmInformation_GetInformation(ref CyleNor.InformationInfo DtmInfo)
        {
            DtmInfo.Initialize(_cstrNameComm, "ZenbeFen GmbH", DTMACCESS.READWRITE,
                AssemblyVersion.ToString(4), _sdtDTMDate);

            // The device type repeats the languages and bus category given in CalculateParameters;
            // both places must be changed together.
            CWBaseDefinitions.DeviceTypeInfo myDev = new CWBaseDefinitions.DeviceTypeInfo(_cstrNameComm, "ZenbeFen GmbH", "", "", "", DTMACCESS.READWRITE,
            AssemblyVersion.ToString(4), _sdtDTMDate);

            myDev.AddLanguage(LANGUAGE_ID.GERMAN_GER);
            myDev.AddLanguage(LANGUAGE_ID.ENGLISH_US);

            myDev.AddBusCategory(_cstrBusCategorySupported, _cstrProtocolName, COMMTYPE.SUPPORTED);

            DtmInfo.AddDeviceType(myDev);
        }


        protected override bool HandleIDtm_SetCommunication(IFdtCommunication communication)
        {
            bool ret = false;
            // This returns true only when the NI interface is initialized and the host passes
            // null. A non-null communication object always gives false. An uninitialized interface
            // shows the error box and also gives false.
            if ((BOModule as CFFDriverBO).IsNIInterfaceInitialized == true)
            {
                if (communication == null)
                {
                    ret = true;
                }
            }
            else
            {
                Dialog.FdtMessageBox(Resource.GetResourceLabel(_strDianavLocScope, _strLabelInterfaceError), MSGBOXTYPE.INFORMATION, MSGBOXBTNGROUP.OK, MSGBOXBTN.OK);
            }
            return ret;
        }

        /// <summary>
        /// Interface method that is called by DTM channel
        /// </summary>
        /// <returns>True if all went well; otherwise false</returns>
        protected override bool HandleIDtmParameter_SetParameters(string strParameterPath, string strFdtXmlDocument)
        {
            string oldTag = Parameter.Tag;
            bool fReturn = base.HandleIDtmParameter_SetParameters(strParameterPath, strFdtXmlDocument);
            // Parameter.Tag is captured before the base call because the base may overwrite it. BO
            // object 2 of the project dataset is written only when the tag actually changed, so an
            // unchanged document leaves that object alone.
            if (Parameter.Tag != oldTag)
            {
                BOModule.GetObject(DATASET.OFFLINE, 2).Value = Parameter.Tag;
            }
            return fReturn;
        }

        /// <summary>
        /// Interface method that is called by DTM channel
        /// </summary>
        /// <returns>True if getting parameters were successful; otherwise false</returns>
        protected override bool HandleIDtmParameter_GetParameters(string strParameterPath, ref string strParameters)
        {
            // This is the opposite direction. When parameters are read, BO object 2 is the source
            // and overwrites Parameter.Tag before the parameter XML is built, so the host sees the
            // value held in the BO.
            Parameter.Tag = (string)BOModule.GetObject(DATASET.OFFLINE, 2).Value;
            strParameters = Parameter.GetParameterInfo();
            return true;
        }

        /// <summary>
        /// Interface method for invoking any user function. The standard functions are invoked by fdt main and not
        /// by the invoking the function request of dtm.
        /// </summary>
        /// <param name="strInvokeId">Calling parameter InvokeID</param>
        /// <param name="lFunctionId">Calling paramter function id</param>
        /// <param name="strFunctionCall">Calling parameter FunctionCall</param>
        /// <returns>the result of the call; </returns>
        protected override bool HandleIDtm_InvokeFunctionRequest(string strInvokeId, long lFunctionId, string strFunctionCall)
        {
            // check function id
            bool bInvokeResult = false;
            switch (lFunctionId)
            {
				case _ciUserFunctionIdHelp:
					// Help file names are appended straight to the folder. A value such as
					// "/MineLinDTM/en.pdf" gives "c:\dtm/MineLinDTM/en.pdf".
					string file = _strAssemblyPath;
					
					switch ((LANGUAGE_ID) LanguageId) {
						case LANGUAGE_ID.ENGLISH_US:
							file = file + _strHelpfileEnglish;
							break;
						case LANGUAGE_ID.GERMAN_GER:
							file = file + _strHelpfileGerman;
							break;
						case LANGUAGE_ID.FRENCH_FR:
							file = file + _strHelpfileFrench;
							break;
						case LANGUAGE_ID.ITALIEN_IT:
							file = file + _strHelpfileItalian;
							break;
						// Any language without its own file falls back to the English help file.
						default :
							file = file + _strHelpfileEnglish;
							break;
					}

					// The file is opened with its associated program. An exception from
					// Process.Start is not caught here.
					Process.Start(file);
					bInvokeResult = true;
					break;
            }

            // Completion is always signalled with true, also for ids not handled above, where the
            // method itself returns false.
            Events.OnInvokedFunctionFinished(strInvokeId, true);
            return bInvokeResult;
        }

        /// <summary>
        /// This method returns documentation for standard functions of the DTM. 
        /// The documents are stored in the doc project and need to be referenced in this project.
        /// </summary>
        /// <returns>Documentation of a specific method as an XML string with respect to the FDT schema.</returns>
        protected override bool HandleIDtmDocumentation_GetDocumentation(string strXMLFDTFunctionCall, int functionId, ref string strXMLFDTDocumentation)
        {
            bool bResult = false;
            string str = "";
            // Documentation exists only for Configuration and About. Every other id returns false
            // and leaves strXMLFDTDocumentation unchanged.
            switch (functionId)
            {
                case _ciStandardFunctionIdConfiguration:
                    str = _cstrConfigurationModule;
                    bResult = true;
                    break;
                case _ciUserFunctionIdAbout:
                    str = _cstrAboutModule;
                    bResult = true;
                    break;

            }
            if (bResult)
            { 
                strXMLFDTDocumentation = CreateDocumentation(_cstrNameComm, str , DATASET.OFFLINE);
            }
            return bResult;
        }

        /// <summary>
        /// Get a reference  
        /// </summary>
        /// <param name="DtmDeviceName">Dtm device name</param>
        /// <returns></returns>
        protected override bool CheckLicense(string DtmDeviceName)
        {
            // With the constants shown, the client key is built as "ZENBEFEN|10".
            string DevelopperMachine = _cstrLicenceDevelopeKey + _cstrPipeSeperator + _cstrLicenceDeviceGroup;
            bool bRet = false;
            // The main licence stays attached after this call and is released only in
            // UncheckLicense. Its result alone decides the return value.
            if (_uLicenseManager.AttachClient(DevelopperMachine, @"Devices=1&", _cstrNameComm) == CyleNor.License.enumLicenseStatus.ID_LIC_VALID)
            {
                bRet = true;
            }

            // The second licence is only probed and then detached straight away. Its one effect is
            // clearing _bIsBasicDTM. Nothing shown sets the flag back to true.
            if (_uLicenseManagerBasic.AttachClient(DevelopperMachine, @"Modules=2&", _cstrNameComm) == CyleNor.License.enumLicenseStatus.ID_LIC_VALID)
            {
                _bIsBasicDTM = false;
            }
            _uLicenseManagerBasic.DetachClient();

            return bRet;
        }

        protected override void UncheckLicense()
        {
            _uLicenseManager.DetachClient();
        }


        protected override void OnConfigured()
        {
            (Channel(_cstrChannelName) as CFFDriverChannel).OnConfigured();
        }

        protected override bool HandleIFdtEvents_OnChildParameterChanged(string systemTag)
        {
            bool ret=base.HandleIFdtEvents_OnChildParameterChanged(systemTag);
            // The result becomes true whenever the BO is a CFFDriverBO, whatever the base
            // returned. The device combobox is refreshed only while the address function is open.
            if (BOModule is CFFDriverBO)
            {
                if ((BOModule as CFFDriverBO).IsAddressFunctionOpen)
                {
                    (BOModule as CFFDriverBO).SetDeviceCombobox(false);
                }
                ret = true;
            }
            return ret;
        }



        #endregion
    }
}
