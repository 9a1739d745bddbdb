/*
 * Builds and maintains the offline dataset for a fieldbus communication DTM. The class registers
 * its variables with the base business object, reads the assembly version and a serial number from
 * the registry, and publishes interface and device choices as two-language XML enumeration
 * definitions. SetInterfaceConfiguration opens a CFFNIFB session, can start the communication
 * manager and poll for it, and then fills NiDefinition and interfaceNames, falling back to one
 * "Offline Interface" entry. Opening the Set Address function resets the device list and queues a
 * job that lists the child DTMs of channel "FFH1". The ActualDTM value is an index into that
 * channel's DTMSystemTags. The selection handler and the tag and address handlers all use that
 * index, which lets edits to DeviceTag and DeviceAddress be written back into the selected child's
 * parameter XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

//Specific Interfaces
using CyleNor;
using ZenbeFen.JobManager;
using Jigfdt.Fdt100;

namespace MineLinDTM
{
    /// <summary>
    /// This class is the implementation of the Business Object. All your DTM business logic should be implemented
    /// in this class or preferable in extended classes in corespondence with FDT documentation.
    /// </summary>
    
    [ComVisible(false)]
    public class CFFDriverBO : DorbeDor.CStdDriverBO
    {
    	#region Variables

        // The enumeration enumVariable defines all abstract variables of the Business Object.
        // This enumeration is used in the Business Object, Channel and Device to identify a variable.

        internal enum enumVariable
        {
            /// <summary>
            /// These values are the integer keys passed to AddObject and GetObject; numbering
            /// starts at 2. InitializeDataSet registers no object for COMPort,
            /// CommunicationRetries, BusAddress, BaudRate or NiInterfaceName.
            /// </summary>
            DeviceName          = 2,
            OnlineStatus        = 3,
            COMPort             = 4,
            CommunicationRetries = 5,
            BusAddress          = 6,
            BaudRate            = 7,
            AboutManufacturer   = 8,
            AboutVersion        = 9,
            AboutInstallationPath = 10,
            AboutCopyright      = 11,
            AboutSerialNumber = 12,
            NiInterface         = 13,
            NiDefinition        = 14,
            NiInterfaceCombo    = 15,
            NiInterfaceName     = 16,
            ActualDTM           = 17,
            DeviceDefinition    = 18,
            DeviceCombo1        = 19,
            DeviceTag           = 20,
            DeviceAddress       = 21,
            LiveList            = 22,
            
        }
        
        /// <summary>
        /// Set by SetInterfaceConfiguration, so it is null until that method has run. Position i
        /// holds the interface whose ENUM VALUE in NiDefinition is i; when no interface list could
        /// be read, it holds the single name "Offline Interface".
        /// </summary>
        internal string[]interfaceNames;

        /// <summary>
        /// True only after CFFNIFB returned an interface list; set back to false when opening the
        /// session or reading the list fails, or when an exception occurs.
        /// </summary>
        internal bool IsNIInterfaceInitialized
        {
            get { return _bIsNIInterfaceInitialized; }
        }

        /// <summary>
        /// Follows the open/closed state of function id 32 as reported to GuiOpenedOrClosed.
        /// </summary>
        internal bool IsAddressFunctionOpen
        {
            get { return _bIsAddressFunctionOpen; }
        }

        /// <summary>
        /// Names under which the variables are registered; note that the DeviceName key is stored
        /// under the name "DeviceType".
        /// </summary>
        private const string _cstrVarDeviceName         = "DeviceType";
        private const string _cstrVarOnlineStatus       = "OnlineStatus";
        private const string _cstrVarAboutManufacturer  = "Manufacturer";
        private const string _cstrVarAboutVersion       = "Version";
        private const string _cstrVarAboutInstallationPath = "InstallationPath";
        private const string _cstrVarAboutCopyright     = "Copyright";
        private const string _cstrVarAboutSerial        = "SerialNumber";
        private const string _cstrVarNiInterface        = "NiInterface";
        private const string _cstrVarNiDefinition       = "NiDefinition";
        private const string _cstrVarNiIfComboBox       = "InterfaceCombo1";
        private const string _cstrVarActualDTM          = "ActualDTM";
        private const string _cstrVarDeviceDefinition   = "DeviceDefinition";
        private const string _cstrVarDeviceCombo1       = "DeviceCombo1";
        private const string _cstrVarDeviceTag          = "DeviceTag";
        private const string _cstrVarDeviceAddress      = "DeviceAddress";
        private const string _cstrLiveList              = "__ddc__livelist";

        /// <summary>
        /// InitializeDataSet looks under this key for the subkey whose PRODUCT value equals
        /// _cstrRegProductName and reads its SERIAL value as the serial number.
        /// </summary>
        private const string _cstrRegLicServerKeyName = @"SOFTWARE\ZenbeFen\LicenseServer"; 
        private const string _cstrRegProcuctKeyName   = "PRODUCT";
        private const string _cstrRegProductName      = "CW FF H1 Comm DTM";
        private const string _cstrRegSerialKeyName    = "SERIAL";
        
        /// <summary>
        /// Compared with the functionId of GUI open/close notifications; opening this function
        /// refreshes the interface list.
        /// </summary>
        private const byte _cbyConfigurationFunctionId = 31;

        private bool _bIsNIInterfaceInitialized = false;

        private bool _bIsAddressFunctionOpen = false;

        /// <summary>
        /// Opening this function rebuilds the device list; opening and closing it both update
        /// _bIsAddressFunctionOpen.
        /// </summary>
        private const byte _cbySetAddressFunctionId = 32;

        /// <summary>
        /// Passed as the first argument of GetParameters and SetParameters on every child DTM.
        /// </summary>
        private const string _cstrXmlCloseFDTElement = "FDT";
        
        //Labels
        private const string _cstrDianavLocScope = "CODE_RESOURCE";
        /// <summary>
        /// Label keys looked up under _cstrDianavLocScope for the message boxes shown by
        /// SetInterfaceConfiguration.
        /// </summary>
        private const string _cstrLabelInterfaceError = "InterfaceError";
        private const string _cstrLabelStartNIQuestion = "StartNIQuestion";
        private const string _cstrLabelNINotInstalled = "NINotInstalled";
        private const string _cstrLabelNIDriverNotStarted = "NIDriverNotStarted";

        //self-declare variables for starting Communication Manager
        private const string _cstrNetApplication = "net";
        private const string _cstrStartArguments = "start nifb";
        private const string _cstrNISystemError = "System error";
        private const string _cstrInvalidService = "The service name is invalid.";

        //registry entry for NICM
        private const string _cstrRegNIKeyName = @"SOFTWARE\National Instruments\NI-FBUS\CurrentVersion";
        /// <summary>
        /// The Path value is joined to _cstrNIApplicationName by plain concatenation, so it only
        /// forms a valid file path when it ends with a separator; for example, a Path of "C:\X\"
        /// gives "C:\X\Binaries\nifb.exe".
        /// </summary>
        private const string _cstrRegNIPathValueName = "Path";
        private const string _cstrNIApplicationName = @"Binaries\nifb.exe";

        //value to run NICM
        private const int _cnWait4CMStartTimeInterval =  5000;
        private const int _cnWait4CMRepeatedTimeInterval = 1000;
        private const int _cnWait4CMRetries = 15;

        /// <summary>
        /// Entry placed in the device list by SetDefaultValue before any child DTM has been listed;
        /// both its INDEX and VALUE are 0.
        /// </summary>
        private const string _cstrDefaultDeviceList = @"<ENUM INDEX=""0"" VALUE=""0"">No Device</ENUM>";

        /// <summary>
        /// The start, middle and end pieces frame one document with an "en" and a "de" language
        /// block; the same ENUM body is inserted once into each block. _cstrEndDeviceList also
        /// closes the interface list built in SetInterfaceConfiguration.
        /// </summary>
        private const string _cstrStartDeviceList =@"<?xml version=""1.0"" encoding=""UTF-8""?><LANGUAGES><LANG ID=""en"" DEFAULT=""1"">" +
            "    <ID NAME=\"ActualDTM\">   <LABEL>Child DTM</LABEL>\n   <CONFIRM_TOOLTIP>Press ENTER to confirm</CONFIRM_TOOLTIP>\n";
        private const string _cstrMiddleDeviceList ="    </ID></LANG><LANG ID=\"de\">" +
            "    <ID NAME=\"ActualDTM\">   <LABEL>Child DTM</LABEL>\n   <CONFIRM_TOOLTIP>Enter drücken um zubestätigen</CONFIRM_TOOLTIP>\n";
        private const string _cstrEndDeviceList ="    </ID></LANG></LANGUAGES>";
         
       
        #endregion Variables


        /// <summary>
        /// Default constructor.
        /// </summary>
		public CFFDriverBO()
			: base()
		{		
		}
		
        /// <summary>
        /// This function initializes a DataSet. Add object and subscribe for Change Events in this method.
        /// </summary>
        public override void InitializeDataSet(string DtmDeviceName)
        {
            // Get the version of the Assembly
            string version = "";
            // GetType returns the runtime type, so the version comes from the assembly of the
            // actual object type.
            Assembly thisExe = base.GetType().Assembly;
            if(thisExe != null)
            {
                AssemblyName thisAssemblhyName = thisExe.GetName();
                if(thisAssemblhyName != null)
                {
                    version = thisAssemblhyName.Version.ToString();
                }
            }
            //Read Registry to get the Serial Number
            string serialNumber = "";
            // OpenSubKey returns null when the key is absent; serialNumber then stays empty and is
            // still published as AboutSerialNumber.
            RegistryKey productKey = Registry.LocalMachine.OpenSubKey(_cstrRegLicServerKeyName);
            if (productKey != null)
            {
                string[] strKeys = productKey.GetSubKeyNames();
                foreach (string str in strKeys)
                {
                    // Subkeys are examined in order. The first one whose PRODUCT value matches
                    // supplies the serial number and ends the search; each opened subkey is closed
                    // on both paths.
                    RegistryKey ThisIOLink = productKey.OpenSubKey(str);
                    if (ThisIOLink != null && (string)ThisIOLink.GetValue(_cstrRegProcuctKeyName) == _cstrRegProductName)
                    {
                        object objValue = ThisIOLink.GetValue(_cstrRegSerialKeyName);
                        if(objValue != null)
                        {
                            serialNumber = (string)objValue;
                        }
                        ThisIOLink.Close();
                        break;
                    }
                    ThisIOLink.Close();
                }
                productKey.Close();
            }

            // The base initialization runs before any object of this class is added.
            base.InitializeDataSet(DtmDeviceName); // Default init

            // Only DeviceName, NiInterface and ActualDTM are created with PERSISTENT.VALUE; all
            // other variables use PERSISTENT.NOTHING.
            AddObject((int)enumVariable.DeviceName, new CWGenericDataType(_cstrVarDeviceName, "FF CommDTM (FDT1.2)", "", CWBaseDefinitions.PERSISTENT.VALUE), null);
            AddObject((int)enumVariable.OnlineStatus, new CWGenericDataType(_cstrVarOnlineStatus, 1,"", CWBaseDefinitions.PERSISTENT.NOTHING), null);
            AddObject((int)enumVariable.NiInterface, new CWGenericDataType(_cstrVarNiInterface, (byte)0, "", CWBaseDefinitions.PERSISTENT.VALUE), null);
            GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.NiInterface).Handling = CWBaseDefinitions.HANDLING.READWRITE;
            AddObject((int)enumVariable.NiDefinition, new CWGenericDataType(_cstrVarNiDefinition, "", "", CWBaseDefinitions.PERSISTENT.NOTHING ), null);
            AddObject((int)enumVariable.NiInterfaceCombo, new CWGenericDataType(_cstrVarNiIfComboBox, "", "", CWBaseDefinitions.PERSISTENT.NOTHING ), null);
            AddObject((int)enumVariable.AboutManufacturer, new CWGenericDataType(_cstrVarAboutManufacturer, "Example Devices GmbH", "", CWBaseDefinitions.PERSISTENT.NOTHING), null);
            AddObject((int)enumVariable.AboutVersion, new CWGenericDataType(_cstrVarAboutVersion, version, "", CWBaseDefinitions.PERSISTENT.NOTHING), null);
            AddObject((int)enumVariable.AboutCopyright, new CWGenericDataType(_cstrVarAboutCopyright, "© 2010 Example Devices GmbH", "", CWBaseDefinitions.PERSISTENT.NOTHING), null);
            AddObject((int)enumVariable.AboutInstallationPath, new CWGenericDataType(_cstrVarAboutInstallationPath, base.GetType().Assembly.Location, "", CWBaseDefinitions.PERSISTENT.NOTHING), null);
            AddObject((int)enumVariable.AboutSerialNumber, new CWGenericDataType(_cstrVarAboutSerial, serialNumber, "", CWBaseDefinitions.PERSISTENT.NOTHING), null);
            AddObject((int)enumVariable.ActualDTM, new CWGenericDataType(_cstrVarActualDTM, (byte)0, "", CWBaseDefinitions.PERSISTENT.VALUE), null);
            AddObject((int)enumVariable.DeviceDefinition, new CWGenericDataType(_cstrVarDeviceDefinition, "", "", CWBaseDefinitions.PERSISTENT.NOTHING ), null);
            AddObject((int)enumVariable.DeviceCombo1, new CWGenericDataType(_cstrVarDeviceCombo1, "","", CWBaseDefinitions.PERSISTENT.NOTHING), null);
            AddObject((int)enumVariable.LiveList, new CWGenericDataType(_cstrLiveList, "", "", CWBaseDefinitions.PERSISTENT.NOTHING), null);
            AddObject((int)enumVariable.DeviceTag, new CWGenericDataType(_cstrVarDeviceTag, "", "", CWBaseDefinitions.PERSISTENT.NOTHING), null);
            // DeviceTag and DeviceAddress get their change handlers here, so user edits are
            // written through to the selected child DTM. ActualDTM receives its handler only in
            // SetDefaultValue.
            GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceTag).AddValueDelegate(new ValueChanged(this.OnDeviceTagChanged));
            GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceTag).Handling = CWBaseDefinitions.HANDLING.READWRITE;
            AddObject((int)enumVariable.DeviceAddress, new CWGenericDataType(_cstrVarDeviceAddress, (byte)0, "", CWBaseDefinitions.PERSISTENT.NOTHING), null);
            GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceAddress).AddValueDelegate(new ValueChanged(this.OnAddressChanged));
            GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceAddress).Handling = CWBaseDefinitions.HANDLING.READWRITE;

            // Runs at initialization as well, so creating the dataset can show message boxes and
            // can block during the manager start-up wait.
            SetInterfaceConfiguration();

            // These menu objects are added without an enumVariable key.
            AddObject(new CWGenericDataType("Menu1", "Interface", "", CWBaseDefinitions.PERSISTENT.NOTHING), null);
            AddObject(new CWGenericDataType("SetDDTMAddress_Menu", "SetAddress", "", CWBaseDefinitions.PERSISTENT.NOTHING), null);
            AddObject(new CWGenericDataType("AboutMenu", "Interface", "", CWBaseDefinitions.PERSISTENT.NOTHING), null);
        }

        protected override void OnInitialized()
        {
            // The ActiveX open/close delegate is registered only once the state changes to
            // RUNNING, in OnStateChange.
            DTMModule.Delegates.DelegateStateChanged += new DelegateStateChanged(OnStateChange);
            base.OnInitialized();
        }

        void OnStateChange(CWBaseDefinitions.FDT_STATE oldState, CWBaseDefinitions.FDT_STATE newState)
        {
            if (newState == CWBaseDefinitions.FDT_STATE.RUNNING)
            {
                DTMModule.ActiveX.AddDelegate(new DelegateActiveXChange(this.GuiOpenedOrClosed));
            }
        }

        private void GuiOpenedOrClosed(bool bOpened, int functionId, string instanceId, int nInstances)
        {
            // While the state is COMMUNICATIONSET, opening the configuration function does not
            // refresh the interface list.
            if (DTMModule.CurrentState != CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET)
            {
                if (bOpened == true && functionId == _cbyConfigurationFunctionId)
                {
                    SetInterfaceConfiguration();
                }
            }

            // If Set Address function is opened or closed
            if (functionId == _cbySetAddressFunctionId)
            {
                // The device list is reset on the calling thread. The slower enumeration of child
                // DTMs is queued as a job on the CFFDriverComm module, which calls
                // HandleSetCombobox. Closing the function skips both steps and only updates the
                // flag.
                if (bOpened == true && CommModule is CFFDriverComm)
                {
                    // Clear device list first
                    this.SetDefaultValue();
                    ((CFFDriverComm)CommModule).AddJob(new clsAsyncJob(0,
                                                                     "SetDeviceCombobox", new delAsyncJobExecute(this.HandleSetCombobox)));
                }
                _bIsAddressFunctionOpen = bOpened;
            }
        }

        private void SetDefaultValue()
        {
            // The ActualDTM handler is detached while the list and selection are reset to 0, so
            // the reset does not load a child's address and tag; it is attached again at the end.
            this.GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.ActualDTM).RemoveValueDelegate(new ValueChanged(OnActualDTMChanged));
            this.GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceAddress).Handling = CWBaseDefinitions.HANDLING.READWRITE;
            this.GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceTag).Handling = CWBaseDefinitions.HANDLING.READWRITE;

            StringBuilder deviceList = new StringBuilder();
            deviceList.Append(_cstrDefaultDeviceList);
            
            // Publishes the single "No Device" entry and sets ActualDTM to 0.
            AddDeviceList2XML(deviceList,true,0);

            GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.ActualDTM).AddValueDelegate(new ValueChanged(this.OnActualDTMChanged));
        }

        /// <summary>
        /// Wraps the ENUM entries into DeviceDefinition. When bSetInitialValue is true, ActualDTM
        /// is set to byInitialValue. Otherwise the current index is kept and written back to
        /// itself, so the data object receives an assignment without a change of selection.
        /// </summary>
        private void AddDeviceList2XML(StringBuilder deviceList, bool bSetInitialValue, byte byInitialValue )
        {
            StringBuilder buffer = new StringBuilder();
            buffer.Append(_cstrStartDeviceList);
            buffer.Append(deviceList.ToString());
            buffer.Append(_cstrMiddleDeviceList);
            buffer.Append(deviceList.ToString());
            buffer.Append(_cstrEndDeviceList);
            
            this.GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceDefinition).Value = buffer.ToString();
            if (bSetInitialValue)
            {
                this.GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.ActualDTM).Value = byInitialValue;
            }
            else
            {
                this.GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.ActualDTM).Value = this.GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.ActualDTM).Value;
            }
        }

        /// <summary>
        /// Fills the device list with the child DTMs of the channel.
        /// </summary>
        internal void SetDeviceCombobox(bool bSetInitialValue)
        {
            // The channel "FFH1" is cast to CFFDriverChannel; its DTMSystemTags order defines the
            // VALUE of each entry and the index later read back from ActualDTM.
            IEnumerator enumerator = ((CFFDriverChannel)DTMModule.Channel("FFH1")).DTMSystemTags.GetEnumerator();
            StringBuilder deviceList = new StringBuilder();
            int nCountIndex = 0;
            // An entry's value is its child's index in the system tag list, the index the
            // selection handlers read; the first entry is the initial selection.
            int nSystemTagIndex = -1;
            byte byFirstValue = 0;
            while (enumerator.MoveNext())
            {
                // nSystemTagIndex advances for every tag, including tags without a usable child,
                // while nCountIndex counts only listed entries. For example, with tags A (no
                // child), B and C, the entries are INDEX 0 VALUE 1 and INDEX 1 VALUE 2, and
                // byFirstValue is 1.
                nSystemTagIndex++;
                String strSystemTag = enumerator.Current as String;
                //Get Child DTM
                IDtmParameter chilDTM = DTMModule.Topology.GetDtmForSystemTag(strSystemTag) as IDtmParameter;
                if (chilDTM != null)
                {
                    // Every child acquired through GetDtmForSystemTag is released after its
                    // parameters are read, whether or not the document validates.
                    string parameters = chilDTM.GetParameters(_cstrXmlCloseFDTElement);
                    XmlFFParameters parameter = new XmlFFParameters(parameters, this.DTMModule.Tracer, this.DTMModule.XMLSchemaPath, this.DTMModule.DtmDataPath);
                    if (parameter.Validate())
                    {
                        try
                        {
                            // Query the Attributes of the Node
                            string strFDTTag = CWBaseDefinitions.BaseFunctions.XmlEscapeString(parameter.FDTTag);
                            // NodeID is preferred and SlaveAddress is the fallback. If both are
                            // null, PadLeft throws, the catch reports the system tag, and that
                            // child is left out of the list.
                            string strSlaveAddress = parameter.NodeID;
                            if (strSlaveAddress == null)
                                strSlaveAddress = parameter.SlaveAddress;
                            // Add new enumeration item
                            deviceList.Append(@"<ENUM INDEX="""+ nCountIndex +@""" VALUE="""+ nSystemTagIndex +@""">" + strSlaveAddress.PadLeft(3) + " " + strFDTTag + @"</ENUM>");
                            if (nCountIndex == 0)
                                byFirstValue = (byte)nSystemTagIndex;
                            nCountIndex++;
                        }
                        catch
                        {
                            this.DTMModule.Events.OnErrorMessage("Could not access NodeId attribute of the Device with system tag: " + strSystemTag);
                        }
                    }
                    DTMModule.Topology.ReleaseDtmForSystemTag(strSystemTag);
                }
            }
            // When no child could be listed, DeviceDefinition and ActualDTM are left unchanged,
            // for example still holding "No Device" from SetDefaultValue.
            if (nCountIndex > 0)
                AddDeviceList2XML(deviceList, bSetInitialValue, byFirstValue);  
        }

        /// <summary>
        /// Find the NI-FBus Communication Manager path from the registry.
        /// </summary>
        /// <returns>NI-FBus Communication Manager file path</returns>
        private string GetCMPathFromRegistry()
        {
            // Returns an empty string when the key or its Path value is absent; the caller treats
            // empty as "not installed".
            string strFilePath = "";
            RegistryKey niKey = Registry.LocalMachine.OpenSubKey(_cstrRegNIKeyName);
            if (niKey != null)
            {
                Object objValue = niKey.GetValue(_cstrRegNIPathValueName);
                if (objValue != null)
                {
                    strFilePath = (String)objValue;
                }
                niKey.Close();
            }
            return strFilePath;
        }

        private void SetInterfaceConfiguration()
        {
            // iVersion holds the last CFFNIFB return code; zero is treated as success throughout
            // this method.
            int iVersion = 0;
            int iSession = 0;
            CFFNIFB.nifInterfaceInfo_t[] lpInterfaceInfo = null;
            StringBuilder serializedInterface = new StringBuilder();

            try
            {
                // Open NI-FBus session and check if Communication Manager is running
                if ((iVersion = CFFNIFB.nifOpenSession(null, out iSession)) != 0)
                {
                    if (DTMModule.Dialog.FdtMessageBox(DTMModule.Resource.GetResourceLabel(_cstrDianavLocScope, _cstrLabelStartNIQuestion),
                        CWBaseDefinitions.MSGBOXTYPE.QUESTION, CWBaseDefinitions.MSGBOXBTNGROUP.YES_NO, CWBaseDefinitions.MSGBOXBTN.YES) == CWBaseDefinitions.MSGBOXBTN.YES)
                    {
                        string _cstrNIPath = GetCMPathFromRegistry();
                        if (!string.IsNullOrEmpty(_cstrNIPath))
                        {
                            // The executable is started directly, without the shell. Close only
                            // releases this Process object; it does not stop the started program.
                            ProcessStartInfo processInfo = new ProcessStartInfo(_cstrNIPath + _cstrNIApplicationName);
                            processInfo.RedirectStandardError = false;
                            processInfo.UseShellExecute = false;
                            Process CMProcess = new Process();
                            CMProcess.StartInfo = processInfo;
                            CMProcess.Start();
                            CMProcess.Close();
                            System.Threading.Thread.Sleep(_cnWait4CMStartTimeInterval);
                            int nCountStartRetries = 0;
                            // Retry to find Communication Manager after starting
                            while (iVersion != 0 && nCountStartRetries < _cnWait4CMRetries)
                            {
                                nCountStartRetries++;
                                System.Threading.Thread.Sleep(_cnWait4CMRepeatedTimeInterval);
                                iVersion = CFFNIFB.nifOpenSession(null, out iSession);
                            }
                        }
                        else
                        {
                            // No install path was found, so nothing is started, iVersion stays
                            // non-zero and the offline entry is used.
                            DTMModule.Dialog.FdtMessageBox(DTMModule.Resource.GetResourceLabel(_cstrDianavLocScope, _cstrLabelNINotInstalled),
                                CWBaseDefinitions.MSGBOXTYPE.INFORMATION, CWBaseDefinitions.MSGBOXBTNGROUP.OK, CWBaseDefinitions.MSGBOXBTN.NONE);
                        }

                    }
                    else
                    {

                        // The user declined, so iVersion stays non-zero and the offline entry is
                        // used.
                        DTMModule.Dialog.FdtMessageBox(DTMModule.Resource.GetResourceLabel(_cstrDianavLocScope, _cstrLabelNIDriverNotStarted),
                                CWBaseDefinitions.MSGBOXTYPE.INFORMATION, CWBaseDefinitions.MSGBOXBTNGROUP.OK, CWBaseDefinitions.MSGBOXBTN.NONE);
                    }
                }
                // Reached directly when the first open succeeded, or after a successful retry.
                if (iVersion == 0)
                {
                    // Get Interface List
                    if((iVersion = CFFNIFB.nifGetInterfaceList(iSession, out lpInterfaceInfo))==0)
                    {
                        // Each interface's INDEX and VALUE are both its position i, matching
                        // interfaceNames[i].
                        _bIsNIInterfaceInitialized = true;
                        interfaceNames = new string[lpInterfaceInfo.Length];
                        for (int i = 0; i < lpInterfaceInfo.Length; i++)
                        {
                            interfaceNames[i] = lpInterfaceInfo[i].interfaceName;
                            serializedInterface.Append(@"<ENUM INDEX=""" + i + @""" VALUE=""" + i + @""">" + lpInterfaceInfo[i].interfaceName + @"</ENUM>");
                        }
                    }
                }
                // Covers both a failed session open and a failed interface list read. If the list
                // read fails, the flag is never set, and the offline entry is published instead.
                if(iVersion != 0)
                {
                    _bIsNIInterfaceInitialized = false;
                    interfaceNames = new string[1];
                    interfaceNames[0] = "Offline Interface";
                    serializedInterface.Append(@"<ENUM INDEX=""" + 0 + @""" VALUE=""" + 0 + @""">" + interfaceNames[0] + @"</ENUM>");
                }
                    // The same ENUM body goes into both language blocks, and _cstrEndDeviceList
                    // closes the document.
                    StringBuilder strInterfaceList = new StringBuilder();
                    strInterfaceList.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?><LANGUAGES><LANG ID=""en"" DEFAULT=""1"">" +
                "    <ID NAME=\"NiInterface\">   <LABEL>NI Interface</LABEL>\n   <CONFIRM_TOOLTIP>Press ENTER to confirm</CONFIRM_TOOLTIP>\n");
                    strInterfaceList.Append(serializedInterface.ToString());
                    strInterfaceList.Append("    </ID></LANG><LANG ID=\"de\">" +
                        "    <ID NAME=\"NiInterface\">   <LABEL>NI Interface</LABEL>\n   <CONFIRM_TOOLTIP>Press ENTER to confirm</CONFIRM_TOOLTIP>\n");
                    strInterfaceList.Append(serializedInterface.ToString());
                    strInterfaceList.Append(_cstrEndDeviceList);
                    GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.NiDefinition).Value = strInterfaceList.ToString();
                   
                // Close NI session
                if (iSession != 0)
                    CFFNIFB.nifClose(iSession);
                
                
            }
            catch
            {
                // On an exception the session is closed, the user is told, and the same single
                // offline entry is published so the combo box is never left empty.
                if (iSession != 0)
                    CFFNIFB.nifClose(iSession);
                // This publishes the same single-entry offline document as the non-exception path,
                // but the user sees the interface error message first.
                _bIsNIInterfaceInitialized = false;
                DTMModule.Dialog.FdtMessageBox(DTMModule.Resource.GetResourceLabel(_cstrDianavLocScope, _cstrLabelInterfaceError), CWBaseDefinitions.MSGBOXTYPE.INFORMATION, CWBaseDefinitions.MSGBOXBTNGROUP.OK, CWBaseDefinitions.MSGBOXBTN.NONE);
                StringBuilder serializedInterfaceException = new StringBuilder();
                interfaceNames = new string[1];
                interfaceNames[0] = "Offline Interface";
                serializedInterfaceException.Append(@"<ENUM INDEX=""" + 0 + @""" VALUE=""" + 0 + @""">" + interfaceNames[0] + @"</ENUM>");
                StringBuilder strInterfaceList = new StringBuilder();
                strInterfaceList.Append(@"<?xml version=""1.0"" encoding=""UTF-8""?><LANGUAGES><LANG ID=""en"" DEFAULT=""1"">" +
                "    <ID NAME=\"NiInterface\">   <LABEL>NI Interface</LABEL>\n   <CONFIRM_TOOLTIP>Press ENTER to confirm</CONFIRM_TOOLTIP>\n");
                strInterfaceList.Append(serializedInterfaceException.ToString());
                strInterfaceList.Append("    </ID></LANG><LANG ID=\"de\">" +
                    "    <ID NAME=\"NiInterface\">   <LABEL>NI Interface</LABEL>\n   <CONFIRM_TOOLTIP>Press ENTER to confirm</CONFIRM_TOOLTIP>\n");
                strInterfaceList.Append(serializedInterfaceException.ToString());
                strInterfaceList.Append(_cstrEndDeviceList);
                GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.NiDefinition).Value = strInterfaceList.ToString();
            }
        }

        /// <summary>
        /// Event function on change, when a device is selected
        /// </summary>
        /// <param name="oValue">This Object is the selected value</param>
        void OnActualDTMChanged(Object oValue)
        {
            // Nothing happens when the channel has no children. oValue is the selected ENUM VALUE,
            // that is, an index into DTMSystemTags set by SetDeviceCombobox.
            if (((CFFDriverChannel)DTMModule.Channel("FFH1")).DTMSystemTags.Count > 0)
            {
                string strSystemTag = ((CFFDriverChannel)DTMModule.Channel("FFH1")).DTMSystemTags[(byte)oValue] as String;
                //Get Child DTM
                IDtmParameter chilDTM = DTMModule.Topology.GetDtmForSystemTag(strSystemTag) as IDtmParameter;
                if (chilDTM != null)
                {
                    string parameters = chilDTM.GetParameters(_cstrXmlCloseFDTElement);
                    // Here the child is released right after its parameter text is read and before
                    // parsing, while the tag and address handlers release it only at the end.
                    DTMModule.Topology.ReleaseDtmForSystemTag(strSystemTag);
                    XmlFFParameters parameter = new XmlFFParameters(parameters, this.DTMModule.Tracer, this.DTMModule.XMLSchemaPath, this.DTMModule.DtmDataPath);
                    if (parameter.Validate())
                    {
                        string strTag = parameter.FDTTag;
                        // Get FF address and tag and show them in the address window 
                        string strAddress = string.Empty;
                        // Any failure while reading NodeID or SlaveAddress leaves the address
                        // empty, which is then shown as 0.
                        try
                        {
                            strAddress = parameter.NodeID;
                            if (strAddress == null)
                                strAddress = parameter.SlaveAddress;
                        }
                        catch
                        {
                            strAddress = string.Empty;
                        }
                        byte byAddress = 0;
                        if (strAddress != null && strAddress != "")
                        {
                            // byte.Parse accepts only decimal text in the range 0 to 255.
                            byAddress = byte.Parse(strAddress);
                        }
                        //Remove Delegate from address DataCollector
                        this.GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceAddress).RemoveValueDelegate(new ValueChanged(OnAddressChanged));
                        this.GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceAddress).Value = byAddress;
                        GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceAddress).AddValueDelegate(new ValueChanged(this.OnAddressChanged));
                        //Remove Delegate from tag data collector
                        this.GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceTag).RemoveValueDelegate(new ValueChanged(OnDeviceTagChanged));
                        this.GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceTag).Value = strTag;
                        GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceTag).AddValueDelegate(new ValueChanged(this.OnDeviceTagChanged));
                        //Set to Transfer on Change again
                        GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceAddress).Handling = CWBaseDefinitions.HANDLING.READWRITE;
                        GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceTag).Handling = CWBaseDefinitions.HANDLING.READWRITE;

                    }
                    else
                    {
                        DTMModule.Events.OnErrorMessage("SystemTag: " + strSystemTag + " , Message: GetParameter document is not valid");
                        // Even when the child's document does not validate, address and tag remain
                        // editable; their values keep whatever they held before.
                        this.GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceAddress).Handling = CWBaseDefinitions.HANDLING.READWRITE;
                        this.GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.DeviceTag).Handling = CWBaseDefinitions.HANDLING.READWRITE;


                    }
                }
            }
        }

        /// <summary>
        /// Event function on device tag value changed
        /// </summary>
        void OnDeviceTagChanged(Object oValue)
        {
            if (((CFFDriverChannel)DTMModule.Channel("FFH1")).DTMSystemTags.Count > 0)
            {
                // The current ActualDTM value selects the child, so the tag is written to
                // whichever device is selected in the list.
                byte bActualDTM = (byte)this.GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.ActualDTM).Value;
                string strSystemTag = ((CFFDriverChannel)DTMModule.Channel("FFH1")).DTMSystemTags[bActualDTM] as String;
                IDtmParameter chilDTM = DTMModule.Topology.GetDtmForSystemTag(strSystemTag) as IDtmParameter;
                if (chilDTM != null)
                {
                    //Get parameters of the Child DTM
                    string parameters = chilDTM.GetParameters(_cstrXmlCloseFDTElement);
                    XmlFFParameters parameter = new XmlFFParameters(parameters, this.DTMModule.Tracer, this.DTMModule.XMLSchemaPath, this.DTMModule.DtmDataPath);
                    if (parameter.Validate())
                    {
                        // Write the new FDT Tag name to the XML parameter stream
                        parameter.FDTTag = oValue.ToString();
                        bool bWritten = false;
                        try
                        {
                            parameter.PDTag = oValue.ToString();
                            // Any exception from the PDTag assignment or from SetParameters is
                            // swallowed and reported in the same way as a false return.
                            bWritten = chilDTM.SetParameters(_cstrXmlCloseFDTElement, parameter.XmlDocument.InnerXml);
                        }
                        catch
                        {
                        }
                        if (!bWritten)
                        {
                            DTMModule.Events.OnErrorMessage("SystemTag: " + strSystemTag + " , Message: the tag could not be written");
                        }
                    }
                    else
                    {
                        DTMModule.Events.OnErrorMessage("SystemTag: " + strSystemTag + " , Message: GetParameter document is not valid");
                    }
                    // Release the Child DTM from the current function, referenced via system tag.
                    DTMModule.Topology.ReleaseDtmForSystemTag(strSystemTag);
                }


            }
        }

        /// <summary>
        /// Event function on Address changed
        /// </summary>
        void OnAddressChanged(Object oValue)
        {
            if (((CFFDriverChannel)DTMModule.Channel("FFH1")).DTMSystemTags.Count > 0)
            {
                // Uses the same ActualDTM index lookup as OnDeviceTagChanged.
                byte bActualDTM = (byte)this.GetObject(CWBaseDefinitions.DATASET.OFFLINE, (int)enumVariable.ActualDTM).Value;
                string strSystemTag = ((CFFDriverChannel)DTMModule.Channel("FFH1")).DTMSystemTags[bActualDTM] as String;
                IDtmParameter chilDTM = DTMModule.Topology.GetDtmForSystemTag(strSystemTag) as IDtmParameter;
                if (chilDTM != null)
                {
                    //Get parameters of the Child DTM
                    string parameters = chilDTM.GetParameters(_cstrXmlCloseFDTElement);
                    XmlFFParameters parameter = new XmlFFParameters(parameters, this.DTMModule.Tracer, this.DTMModule.XMLSchemaPath, this.DTMModule.DtmDataPath);
                    if (parameter.Validate())
                    {
                        bool bWritten = false;
                        try
                        {
                            // The new address is stored in the same field the list reads, NodeID
                            // first. If both fields are null, the unchanged document is still
                            // passed to SetParameters.
                            if (parameter.NodeID != null)
                                parameter.NodeID = (oValue.ToString());
                            else if (parameter.SlaveAddress != null)
                                parameter.SlaveAddress = (oValue.ToString());
                            bWritten = chilDTM.SetParameters(_cstrXmlCloseFDTElement, parameter.XmlDocument.InnerXml);
                        }
                        catch
                        {
                        }
                        if (!bWritten)
                        {
                            DTMModule.Events.OnErrorMessage("SystemTag: " + strSystemTag + " , Message: the address could not be written");
                        }
                    }
                    else
                    {
                        DTMModule.Events.OnErrorMessage("SystemTag: " + strSystemTag + " , Message: GetParameter document is not valid");
                    }

                    // The child is released on both the valid and the invalid path.
                    DTMModule.Topology.ReleaseDtmForSystemTag(strSystemTag);
                }
            }
        }
        /// <summary>
        /// Calls SetDeviceCombobox as asynchronous job
        /// </summary>
        private bool HandleSetCombobox(clsAsyncJob job, bool state)
        {
            // Passing true makes the first listed child the selection; the job always reports
            // success.
            SetDeviceCombobox(true);
            return true;
        }

    }
}
