/*
 * Keeps a tree of DTM functions and function groups and renders it as the FDT function-list XML
 * for the frame application. The root group is built from the DTM module, reads its current state
 * to set a communication flag, and subscribes to communication-state changes. Groups made with
 * CreateFunctionGroup share the same module and are serialized after the parent's own entries.
 * GetFunctionInfo walks entries first, then subgroups, passing down the root's current flag.
 * Release must be called before the root is dropped so the delegate subscription is removed.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using CWBaseDefinitions;


namespace CWBaseDefinitions
{
	/// <summary>
	/// Class describing functions and their status
	/// </summary>
	public class FunctionInfo
	{
		/// <summary>
		/// Class describing a function entry in the function list
		/// </summary>
		public class FunctionEntry
		{
			/// <summary>
			/// Selects between StandardFunction and Function element names and between the standard
			/// and user attribute names in GetFunctionEntryFragment.
			/// </summary>
			private bool _bStandardFunction;
			/// <summary>
			/// For standard entries this holds the application-id element from
			/// GetApplicationElement, not readable text. For user entries it holds the default
			/// label. An empty value suppresses the entry's XML entirely.
			/// </summary>
			private string _strLabel;
			private string _strFdtName;
			private string _strHelp;
			private int _functionId;
			private STATUS _iStatus;
			private FEATURE _iFeature;
			private string _strProgID;
			private string _strInitString;
            private DATASET _dataset;
			private string _strGuiProgId = "";

			/// <summary>
			/// Property to read whether this function is a standard function
			/// </summary>
			public bool IsStandardFunction 
			{
				get { return _bStandardFunction; }
			}

			/// <summary>
			/// Property to read the function id of this function
			/// </summary>
			public int FunctionId 
			{
				get { return _functionId; }
			}

			/// <summary>
			/// Property to read the status of this function
			/// </summary>
			public STATUS Status 
			{
				get { return _iStatus; }
			}

			/// <summary>
			/// Property to read the feature of this function
			/// </summary>
			public FEATURE Feature
			{
				get { return _iFeature; }
			}

			/// <summary>
			/// Property to read the prog id of this function
			/// </summary>
			public string ProgID
			{
				get { return _strProgID; }
			}

			/// <summary>
			/// Property to read the init string of this function
			/// </summary>
			public string InitString
			{
				get { return _strInitString; }
			}

			/// <summary>
			/// Property to read the dataset of this function
			/// </summary>
			public DATASET DataSet
			{
				get { return _dataset; }
			}

			/// <summary>
			/// Property to read the gui prog id of this function
			/// </summary>
			public string GuiProgId
			{
				get { return _strGuiProgId; }
			}

			/// <summary>
			/// Internal, so entries come only from the Add methods of FunctionInfo. All values are
			/// stored exactly as passed.
			/// </summary>
			internal FunctionEntry(bool bStandardFunction, string label, string fdtName, string help, int functionId, STATUS iStatus, FEATURE iFeature, string strProgId, string strInitString, DATASET dataset, string strGuiProgId)
			{
				_bStandardFunction = bStandardFunction;
				_strLabel = label;
				_strFdtName = fdtName;
				_strHelp = help;
				_functionId = functionId;
				_iStatus = iStatus;
				_iFeature = iFeature;
				_strProgID = strProgId;
				_strInitString = strInitString;
                _dataset = dataset;
				_strGuiProgId = strGuiProgId;
			}
			
			/// <summary>
			/// Builds one XML element for this entry. bHasCommmunication decides whether
			/// ENABLED_ONLINE or ENABLED_OFFLINE counts as enabled, both for the printable flag and
			/// for the Status child.
			/// </summary>
			internal string GetFunctionEntryFragment(CyleNor.CWBaseDTM DTMModule, bool bHasCommmunication)
				
			{
				string xml = "";

				// Empty label yields an empty fragment. This covers separators from AddSeparator
				// and standard functions whose APPLIDS value GetApplicationElement does not map.
				if(_strLabel != "")
				{
					if(_bStandardFunction)
						xml = "<StandardFunction ";
					else
					{
						string strResourceLabel;

						xml = "<Function ";

						strResourceLabel = null;
						// A resource label looked up under "DTMFunctions" by function id overrides
						// the stored default label. The default is used when resources are
						// unusable or the lookup returns null or an empty string.
						if(DTMModule.Resource.IsUsable)
							strResourceLabel = DTMModule.Resource.GetResourceLabel("DTMFunctions", _functionId.ToString());

						if(strResourceLabel != null && strResourceLabel.Length > 0)
							xml += "label=\"" + BaseFunctions.XmlEscapeString(strResourceLabel) + "\" ";
						else
							xml += "label=\"" + BaseFunctions.XmlEscapeString(_strLabel) + "\" ";
					}

					xml += "fdt:name=\"" + BaseFunctions.XmlEscapeString(_strFdtName) + "\" ";
					xml += "help=\"" + BaseFunctions.XmlEscapeString(_strHelp) + "\" ";
					xml += "functionId=\"" + _functionId + "\" ";

					// Standard functions always get the printable and resizable attributes. User
					// functions get them, plus hasGUI, only when at least one feature flag is set.
					if(_iFeature != FEATURE.NOTHING || _bStandardFunction)
					{
						if(!_bStandardFunction)
						{
							if((_iFeature & FEATURE.HASGUI) > 0)
								xml += "hasGUI=\"1\" ";
							else
								xml += "hasGUI=\"0\" ";
						}



						//take care that printable function is implemented
						if ((_iFeature & FEATURE.PRINTABLE) > 0) 
						{
							// Printable is reported as 1 only if the function is also enabled in
							// the current mode. For example, status ENABLED_OFFLINE with
							// communication present gives printable="0" even when PRINTABLE is
							// set.
							if ((((_iStatus & STATUS.ENABLED_OFFLINE) > 0 && !bHasCommmunication) || 
							     ((_iStatus & STATUS.ENABLED_ONLINE) > 0 && bHasCommmunication)))
							{
								if (_bStandardFunction)
									xml += "printableStandardFunction=\"1\" ";
								else
									xml += "printable=\"1\" ";
							}
							else
							{
								if (_bStandardFunction)
									xml += "printableStandardFunction=\"0\" ";
								else
									xml += "printable=\"0\" ";
							}
						}
						else
						{
							if(_bStandardFunction)
								xml += "printableStandardFunction=\"0\" ";
							else
								xml += "printable=\"0\" ";
						}

						//set resizable function
						if ((_iFeature & FEATURE.NOT_RESIZABLE) > 0)
						{
							if (_bStandardFunction)
								xml += "resizableStandardFunction=\"0\" ";
							else
								xml += "resizable=\"0\" ";
						} 
						else
						{
							if (_bStandardFunction)
								xml += "resizableStandardFunction=\"1\" ";
							else
								xml += "resizable=\"1\" ";
						}
					}
					
					xml += ">";

					// The Status child reflects the communication mode passed in, not a stored
					// one.
					xml += GetStatusElement(_iStatus, bHasCommmunication);

					// For standard functions the stored label is the appId:ApplicationId element,
					// so it is emitted as a child after Status.
					if(_bStandardFunction)
						xml += _strLabel;

					if(_bStandardFunction)
						xml += "</StandardFunction>";
					else
						xml += "</Function>";
				}

				return xml;
			}

		}

		/// <summary>
		/// Cleared by Release. Fragment generation dereferences it for entries with a label, so a
		/// released object must not render XML again.
		/// </summary>
		private CyleNor.CWBaseDTM _DTMModule;
		private ArrayList _ArrayFunctions;	//list of FunctionEntry objects
		private ArrayList _ArraySubFunctions;	//list of FunctionInfo subgroup objects
		private string _strLabel;
		private string _strHelp;
		private string _strFdtName;
		/// <summary>
		/// Used only by standard subgroups to emit their application-id element. It stays UNDEFINED
		/// for the root and for user groups.
		/// </summary>
		private APPLIDS _ApplId;
		private STATUS _enStatus;
		/// <summary>
		/// True for the root and for application-id groups, which may hold standard functions.
		/// False for user-labelled groups.
		/// </summary>
		private bool _bStandardFunction;
		/// <summary>
		/// Only the root subscribes to the communication delegate and may create application-id
		/// subgroups.
		/// </summary>
		private bool _bIsRoot;
		/// <summary>
		/// In the root this follows OnCommunicationStateChange. In subgroups it is a copy taken at
		/// creation.
		/// </summary>
		private bool _bHasCommunication;

		/// <summary>
		/// Root constructor. It starts as a standard group so AddStandardFunction is accepted at
		/// the top level.
		/// </summary>
		internal FunctionInfo(CyleNor.CWBaseDTM DTMModule)
			//	constructor
		{
			_DTMModule = DTMModule;
			_bStandardFunction = true;
			_ArrayFunctions = new ArrayList();
			_ArraySubFunctions = new ArrayList();
			_strLabel = "";
			_ApplId = APPLIDS.UNDEFINED;
			_strHelp = "";
			_strFdtName = "";
			_enStatus = STATUS.NOTHING;
			_bIsRoot = true;
			//check communication value at this time
			if (DTMModule.CurrentState == FDT_STATE.COMMUNICATIONSET || 
				DTMModule.CurrentState == FDT_STATE.GOINGONLINE || 
				DTMModule.CurrentState == FDT_STATE.ONLINE_VALIDATING ||
				DTMModule.CurrentState == FDT_STATE.ONLINE ||
				DTMModule.CurrentState == FDT_STATE.GOINGOFFLINE) 
			{
				// Any of these five states counts as having communication. Every other state
				// starts the root in offline mode until the delegate reports a change.
				_bHasCommunication = true;
			} 
			else 
			{
				_bHasCommunication = false;
			}

			//register to the delegate, which is needed 
			//to update the gui, when the communication state is changing
			_DTMModule.Delegates.DelegateCommunicationStateChanged += new CyleNor.DelegateCommunicationStateChanged(OnCommunicationStateChange);


		}

		/// <summary>
		/// Standard subgroup keyed by application id. It has no label and does not subscribe to
		/// state changes.
		/// </summary>
		protected FunctionInfo(CyleNor.CWBaseDTM DTMModule, APPLIDS applId, string strHelp, string strFdtName, STATUS enStatus, bool bHasCommunication)
			//constructor used for sub groups
		{
			_DTMModule = DTMModule;
			_bStandardFunction = true;
			_ArrayFunctions = new ArrayList();
			_ArraySubFunctions = new ArrayList();
			_strLabel = "";
			_ApplId = applId;
			_strHelp = strHelp;
			_strFdtName = strFdtName;
			_enStatus = enStatus;
			_bIsRoot = false;
			_bHasCommunication = bHasCommunication;
		}

		/// <summary>
		/// User subgroup with a free label. It does not accept standard functions.
		/// </summary>
		protected FunctionInfo(CyleNor.CWBaseDTM DTMModule, string strDefaultLabel, string strHelp, string strFdtName, STATUS enStatus, bool bHasCommunication)
			//constructor used for sub groups
		{
			_DTMModule = DTMModule;
			_bStandardFunction = false;
			_ArrayFunctions = new ArrayList();
			_ArraySubFunctions = new ArrayList();
			_strLabel = strDefaultLabel;
			_ApplId = APPLIDS.UNDEFINED;
			_strHelp = strHelp;
			_strFdtName = strFdtName;
			_enStatus = enStatus;
			_bIsRoot = false;
			_bHasCommunication = bHasCommunication;
		}

		/// <summary>
		/// Recurses into subgroups first, then detaches the delegate only at the root, since only
		/// the root attached it.
		/// </summary>
		internal void Release()
			//	destructor, but don't use the destructor cause it will not be called!
		{
			//unreg from callback
			foreach(FunctionInfo o in _ArraySubFunctions)
			{
				o.Release();
			}

			if(_bIsRoot)
			{
				// Unsubscribing with a new delegate instance works because delegates compare equal
				// by target and method.
				_DTMModule.Delegates.DelegateCommunicationStateChanged -= new CyleNor.DelegateCommunicationStateChanged(OnCommunicationStateChange);
			}

			_DTMModule = null;
		}

		/// <summary>
		/// Returns null when called on a non-root group or when construction throws. The new group
		/// inherits the current communication flag.
		/// </summary>
		public FunctionInfo CreateFunctionGroup(APPLIDS applId, string strHelp, string strFdtName, STATUS enStatus)
		{
			FunctionInfo o = null;
			try
			{
				//only root group could have subgroups and only with standard applids
				if(_bIsRoot)
				{
					o = new FunctionInfo(_DTMModule, applId, strHelp, strFdtName, enStatus, _bHasCommunication);
					_ArraySubFunctions.Add(o);
				}
			}
			catch
			{
				o = null;
			}

			return o;
		}

		/// <summary>
		/// Unlike the application-id overload, this one works at any level, so user groups can be
		/// nested.
		/// </summary>
		public FunctionInfo CreateFunctionGroup(string strDefaultLabel, string strHelp, string strFdtName, STATUS enStatus)
		{
			FunctionInfo o = null;
			try
			{
				o = new FunctionInfo(_DTMModule, strDefaultLabel, strHelp, strFdtName, enStatus, _bHasCommunication);
                _ArraySubFunctions.Add(o);
			}
			catch
			{
				o = null;
			}

			return o;
		}

		/// <summary>
		/// Convenience overload that gives the function a GUI and makes it printable, with no GUI
		/// prog id.
		/// </summary>
		public bool AddStandardFunction(APPLIDS applId, string strFdtName, string strHelp, int iFunctionId, 
										STATUS enStatus, string strInnerProgId, string strInitString,
                                        DATASET enDataset)
		{
			return AddStandardFunction(applId, strFdtName, strHelp, iFunctionId, enStatus, 
										FEATURE.HASGUI | FEATURE.PRINTABLE, strInnerProgId, strInitString, enDataset, "");
		}

		public bool AddStandardFunction(APPLIDS applId, string strFdtName, string strHelp, int iFunctionId, 
										STATUS enStatus, FEATURE enFeature, string strInnerProgId, string strInitString,
                                        DATASET enDataset)
		{
			return AddStandardFunction(applId, strFdtName, strHelp, iFunctionId, enStatus, 
										enFeature, strInnerProgId, strInitString, enDataset, "");
		}

		public bool AddStandardFunction(APPLIDS applId, string strFdtName, string strHelp, int iFunctionId, 
										STATUS enStatus, FEATURE enFeature, string strInnerProgId, string strInitString,
                                        DATASET enDataset, string strGuiProgId)
		{
			bool bRetVal = false;

			// Rejected in user groups and when the id already exists in this group or any group
			// below it. GetFunctionEntry only searches downward, so ids in sibling or parent
			// groups are not checked.
			if (_bStandardFunction && GetFunctionEntry(iFunctionId) == null)
			{
				// The label slot receives the application-id XML, which is why an unmapped APPLIDS
				// value later renders nothing.
				FunctionEntry o = new FunctionEntry(true, GetApplicationElement(applId), 
                    strFdtName, strHelp, iFunctionId, enStatus, enFeature, strInnerProgId, strInitString, enDataset, strGuiProgId);
				
				_ArrayFunctions.Add(o);
               
				bRetVal = true;
			}
            

			return bRetVal;
		}

		public bool AddUserFunction(string strDefaultLabel, string strFdtName, string strHelp, int iFunctionId, 
									STATUS enStatus, FEATURE enFeature, string strInnerProgId, string strInitString,
                                    DATASET enDataset)
		{
			return AddUserFunction(strDefaultLabel, strFdtName, strHelp, iFunctionId, enStatus, enFeature, 
									strInnerProgId, strInitString, enDataset, "");
		}

		public bool AddUserFunction(string strDefaultLabel, string strFdtName, string strHelp, int iFunctionId, 
									STATUS enStatus, FEATURE enFeature, string strInnerProgId, string strInitString,
                                    DATASET enDataset, string strGuiProgId)
		{
			bool bRetVal = false;

			// Accepted in any group, including standard ones. Only id uniqueness within this
			// subtree is checked.
			if (GetFunctionEntry(iFunctionId) == null)
			{
				FunctionEntry o = new FunctionEntry(false, strDefaultLabel, strFdtName, strHelp, iFunctionId, 
                    enStatus, enFeature, strInnerProgId, strInitString, enDataset, strGuiProgId);

				_ArrayFunctions.Add(o);
				bRetVal = true;
			}

			return bRetVal;
		}

		public bool AddSeparator()
		{
			// Separators use id -1 and an empty label, so they produce no XML in
			// GetFunctionEntryFragment. No duplicate check applies, so any number can be added.
			_ArrayFunctions.Add(new FunctionEntry(false, "", "", "", -1, STATUS.SEPARATOR, FEATURE.NOTHING, "", "", DATASET.OFFLINE, ""));
          
			return true;
		}
        
		public void ClearAll()
		{
			_ArrayFunctions.Clear();
			_ArraySubFunctions.Clear();
		}

		/// <summary>
		/// Depth-first search: this group's entries first, then each subgroup in insertion order.
		/// The first match wins, and the result is null when nothing matches.
		/// </summary>
		public FunctionEntry GetFunctionEntry(int FunctionId)
		{
			FunctionEntry function = null;

			//search in this group first
			foreach(FunctionEntry o in _ArrayFunctions)
			{
				if (o.FunctionId == FunctionId)
				{
					function = o;
					break;
				}
			}

			//if not successful search in the subgroups
			if (function == null)
			{
				foreach(FunctionInfo o in _ArraySubFunctions)
				{
					function = o.GetFunctionEntry(FunctionId);
					if(function != null)
						break;
				}
			}

			return function;
		}

		/// <summary>
		/// Update the gui on a communication state change
		/// </summary>
		/// <param name="bHasCommunication">is TRUE communication to the device its done otherwise FALSE</param>
		internal void OnCommunicationStateChange(bool bHasCommunication)
		{
			// The stored flag is read by later IsFunctionAvailable and GetFunctionInfo calls. The
			// event prompts the application to fetch the function list again.
			_bHasCommunication = bHasCommunication;
        
			//and forward to the application
            _DTMModule.Events.OnFunctionChanged();
		}

		/// <summary>
		/// Method to test a functional availability
		/// </summary>
		/// <param name="iFunctionId">functional id to test</param>
		/// <param name="bAsGUIFunction">TRUE if the function should implemented as GUI Function</param>
		/// <param name="guiprogid">ProgID of the GUI Implementation</param>
		/// <returns>TRUE if the function is available otherwise FALSE</returns>
		internal bool IsFunctionAvailable(int iFunctionId, bool bAsGUIFunction, out string guiprogid)
		{
			// Reports whether a function id may be invoked in the requested form and mode,
			// returning its GUI prog id when it may.
			bool bAvailable = false;
			FunctionEntry o = GetFunctionEntry(iFunctionId);

			guiprogid = "";
			if(o != null)
			{
				// User functions must have HASGUI matching the requested form. Standard functions
				// qualify only when requested as GUI functions.
				if((!o.IsStandardFunction && ((o.Feature & FEATURE.HASGUI) != 0) == bAsGUIFunction)
						||
					(o.IsStandardFunction && bAsGUIFunction))
				{
					// HIDDEN makes the function available whatever the communication mode.
					if(((o.Status & STATUS.ENABLED_ONLINE) > 0 &&  _bHasCommunication
							||
						(o.Status & STATUS.ENABLED_OFFLINE) > 0 && !_bHasCommunication)
						||
					   ((o.Status & STATUS.HIDDEN) > 0))
					{
						// Example: status ENABLED_ONLINE while offline is rejected unless HIDDEN
						// is also set. When rejected, guiprogid stays empty.
						guiprogid = o.GuiProgId;
						bAvailable = true;
					}
				}
			}
			return bAvailable;
		}

		internal string GetFunctionInfo()
			//produce the xml to be sent to the FrameApplication
		{
			string xml;

			// With no entries and no subgroups, a self-closing empty Functions element is returned
			// instead.
			if(_ArrayFunctions.Count > 0 || _ArraySubFunctions.Count > 0)
			{
				xml = "<?xml version=\"1.0\"?>";
				xml += "<FDT xmlns=\"x-schema:DTMFunctionsSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\" ";
				xml += "xmlns:appId=\"x-schema:FDTApplicationIdSchema.xml\">";
				xml += "<Functions label=\"Functions\" fdt:name=\"\" help=\"\">";

				foreach(FunctionEntry o in _ArrayFunctions)
				{
					// The root's current flag is passed down, so all levels render with the same
					// communication mode.
					xml += o.GetFunctionEntryFragment(_DTMModule, _bHasCommunication);
				}

				foreach(FunctionInfo o in _ArraySubFunctions)
				{
					xml += o.GetFunctionInfoFragment(_bHasCommunication);
				}

				xml += "</Functions>";
				xml += "</FDT>";
			}
			else
			{
				xml =	@"<?xml version=""1.0"" ?>" +
					@"<FDT xmlns=""x-schema:DTMFunctionsSchema.xml"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"" xmlns:appId=""x-schema:FDTApplicationIdSchema.xml"" >" +
						"\t\t<Functions label=\"Functions\" fdt:name=\"\" help=\"\"/>" +
						@"</FDT>";
			}



			return xml;
		}

		/// <summary>
		/// Renders a subgroup. User groups become a labelled Functions element. Standard groups
		/// become StandardFunctions with their application id and group status, followed by nested
		/// entries and groups.
		/// </summary>
		internal string GetFunctionInfoFragment(bool bHasCommmunication)
		{
			string xml;

			if(!_bStandardFunction)
				xml = "<Functions label=\"" + BaseFunctions.XmlEscapeString(_strLabel) + "\" fdt:name=\"" + BaseFunctions.XmlEscapeString(_strFdtName) + "\" help=\"" + BaseFunctions.XmlEscapeString(_strHelp) + "\">";
			else
			{
				xml = "<StandardFunctions fdt:name=\"" + BaseFunctions.XmlEscapeString(_strFdtName) + "\" help=\"" + BaseFunctions.XmlEscapeString(_strHelp) + "\">";
				xml += GetApplicationElement(_ApplId);
				xml += GetStatusElement(_enStatus, bHasCommmunication);
			}

			foreach(FunctionEntry o in _ArrayFunctions)
			{
				xml += o.GetFunctionEntryFragment(_DTMModule, bHasCommmunication);
			}

			foreach(FunctionInfo o in _ArraySubFunctions)
			{
				xml += o.GetFunctionInfoFragment(bHasCommmunication);
			}

			if(!_bStandardFunction)
				xml += "</Functions>";
			else
				xml += "</StandardFunctions>";

			return xml;
		}






		/// <summary>
		/// Maps an APPLIDS value to a self-closing appId:ApplicationId element. For example,
		/// ADJUSTSETVALUE gives applicationId="fdtAdjustSetValue". Any unlisted value, such as
		/// UNDEFINED, yields an empty string.
		/// </summary>
		private string GetApplicationElement(APPLIDS applId)
		{
			string xml;

			xml = "<appId:ApplicationId applicationId=\"";

			switch(applId)
			{
				case APPLIDS.ADJUSTSETVALUE:
					xml += "fdtAdjustSetValue";
					break;
				case APPLIDS.ASSETMANAGEMENT:
					xml += "fdtAssetManagement";
					break;
				case APPLIDS.CONFIGURATION:
					xml += "fdtConfiguration";
					break;
				case APPLIDS.DIAGNOSIS:
					xml += "fdtDiagnosis";
					break;
				case APPLIDS.FORCE:
					xml += "fdtForce";
					break;
				case APPLIDS.OBSERVE:
					xml += "fdtObserve";
					break;
				case APPLIDS.OFFLINECOMPARE:
					xml += "fdtOfflineCompare";
					break;
				case APPLIDS.OFFLINEPARAMETERIZE:
					xml += "fdtOfflineParameterize";
					break;
				case APPLIDS.ONLINECOMPARE:
					xml += "fdtOnlineCompare";
					break;
				case APPLIDS.ONLINEPARAMETERIZE:
					xml += "fdtOnlineParameterize";
					break;				
				default:
					xml = "";
					break;
			}
			
			// The closing quote and tag are appended only when a mapping matched, so the empty
			// result stays empty.
			if(xml != "")
			{
				xml += "\"/>";
			}

			return xml;
		}


		/// <summary>
		/// Builds the Status element from the flag bits. For example, CHECKED|ENABLED_ONLINE with
		/// bShowOnlineFunctions false gives checked="1" enabled="0" toggle="0" hidden="0"
		/// separator="0".
		/// </summary>
		private static string GetStatusElement(STATUS iStatus, bool bShowOnlineFunctions)
		{
			string xml;

			xml = "<Status ";

			if((iStatus & STATUS.CHECKED) > 0)
				xml += "checked=\"1\" ";
			else
				xml += "checked=\"0\" ";

			if(((iStatus & STATUS.ENABLED_ONLINE) > 0 && bShowOnlineFunctions)
					||
				((iStatus & STATUS.ENABLED_OFFLINE) > 0 && !bShowOnlineFunctions))
			{
				xml += "enabled=\"1\" ";
			}
			else
				xml += "enabled=\"0\" ";

			// toggle is written as 0 whatever the status bits are.
			xml += "toggle=\"0\" ";
			
			if((iStatus & STATUS.HIDDEN) > 0)
				xml += "hidden=\"1\" ";
			else
				xml += "hidden=\"0\" ";
			
			if((iStatus & STATUS.SEPARATOR) > 0)
				xml += "separator=\"1\" ";
			else
				xml += "separator=\"0\" ";


			xml += "/>";

			return xml;
		}
	}
}
