// Stand-in for the maker's GUI SDK manager (XPCustomSDK1Manager): the DTM component that starts the SDK
// modules a DTM names by ProgId (here the label module, which hands the DTM its labels), hands the frame
// the user interface of each function whose entry names one (the control itself, there is no GUI
// container around it), and is the SDK manager of the controls it starts: they reach the DTM's
// business-object variables by name, write them through menu walks, and learn the DTM's data folder,
// version and language.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using CWBaseDefinitions;
using CWGenericSDKModule;
using CyleNor;
using SDKTYPELIBLib;

namespace XPCustomSDK1Manager
{
	public class XPCustomManager : BaseComponent, ICompModuleProvider, ISDKManager, ISDKProcessing, ISDKDDInformation
	{
		private ISDKLabelModule _LabelModule;
		private Hashtable _Controls = new Hashtable();		// invoke id -> started control

		/// <summary>
		/// Creates the module class of the loaded assemblies whose ProgId is given. A module that
		/// provides labels becomes the resource manager of the DTM.
		/// </summary>
		public bool StartModule(string strModuleName, string strModuleProgID, string strInitString, long lFlags)
		{
			Type type = GetTypeFromProgID(strModuleProgID);
			if (type == null)
			{
				return false;
			}
			object module = Activator.CreateInstance(type, new object[] { DTMModule });
			_LabelModule = module as ISDKLabelModule;
			return !(module is IPacResource) || DTMModule.Resource.SetResourceManager((IPacResource)module);
		}

		protected override void OnInitialized()
		{
			DTMModule.Delegates.DelegateLanguageChanged += new DelegateLanguageChanged(OnLanguageChanged);
		}

		protected override void OnRelease()
		{
			DTMModule.Delegates.DelegateLanguageChanged -= new DelegateLanguageChanged(OnLanguageChanged);
		}

		#region ICompModuleProvider

		public void GetFunctions(ref FunctionInfo FuncInfo)
		{
		}

		public bool IsHandlingFunction(int functionId)
		{
			FunctionInfo.FunctionEntry entry = DTMModule.Functions.GetFunctionEntry(functionId);
			return entry != null && entry.ProgID != "";
		}

		public string GetOuterProgID(int functionId)
		{
			return GetInnerProgID(functionId);
		}

		public string GetOuterGuid(int functionId)
		{
			Type type = GetTypeFromProgID(GetOuterProgID(functionId));
			return type != null ? type.GUID.ToString().ToUpper() : "";
		}

		public string GetInnerProgID(int functionId)
		{
			return DTMModule.Functions.GetFunctionEntry(functionId).ProgID;
		}

		public bool IsHandlingControl(object ctrlInner)
		{
			return _Controls.ContainsValue(ctrlInner);
		}

		/// <summary>
		/// Tells the DTM that the user interface of the function started and connects the control to the
		/// DTM with the init string of the function.
		/// </summary>
		public bool StartActiveXModule(string strModuleProgId, int functionId, string invokeId, object ctrlInner)
		{
			CWBaseSDKControl control = ctrlInner as CWBaseSDKControl;
			if (control == null || _Controls.Contains(invokeId))
			{
				return false;
			}
			_Controls[invokeId] = control;
			DTMModule.ActiveX.ActiveXStarted(invokeId, functionId);
			control.Connect(this, this, _LabelModule, functionId, DTMModule.Functions.GetFunctionEntry(functionId).InitString, Language);
			return true;
		}

		public bool CloseActiveXModule(int functionId, string strInvokeId)
		{
			CWBaseSDKControl control = (CWBaseSDKControl)_Controls[strInvokeId];
			if (control == null)
			{
				return false;
			}
			_Controls.Remove(strInvokeId);
			control.Disconnect();
			DTMModule.ActiveX.ActiveXStopped(strInvokeId);
			return true;
		}

		#endregion

		#region ISDKManager, ISDKDDInformation

		public ISDKDDObjectID GetObjectID(enumSDKAccessType access, string name)
		{
			DATASET dataSet = access == enumSDKAccessType.SDKAccessOnline ? DATASET.ONLINE : DATASET.OFFLINE;
			int iId = BOModule.GetIdByName(dataSet, name);
			return BOModule.GetObject(dataSet, iId) != null ? new CWSDKObjectID((CWCustomBusinessObject)BOModule, dataSet, iId) : null;
		}

		public ISDKDDInformation DDInformation
		{
			get { return this; }
		}

		public string DataPath
		{
			get { return DTMModule.DtmDataPath; }
		}

		public string Version
		{
			get { return DTMModule.AssemblyVersion.ToString(); }
		}

		#endregion

		#region ISDKProcessing

		public void StartMenu(ISDKDDObjectID menu, object reserved)
		{
			CWSDKObjectID id = (CWSDKObjectID)menu;
			Succeeded(id.BO.StartMenu(id.DataSet, id.Id));
		}

		public void EnterMenuObject(ISDKDDObjectID menu, ISDKDDObjectID param, object reserved)
		{
			CWSDKObjectID id = (CWSDKObjectID)menu;
			Succeeded(id.BO.EnterMenuObject(id.DataSet, id.Id, ((CWSDKObjectID)param).Id));
		}

		/// <summary>
		/// Writes the value as a user's entry: the business object checks and converts it.
		/// </summary>
		public void ExecuteMenuObject(ISDKDDObjectID menu, ISDKDDObjectID param, object value, object reserved)
		{
			CWSDKObjectID id = (CWSDKObjectID)param;
			Succeeded(id.BO.WriteGUIValue(id.DataSet, id.Id, value));
		}

		public void ExitMenuObject(ISDKDDObjectID menu, ISDKDDObjectID param, object reserved)
		{
			CWSDKObjectID id = (CWSDKObjectID)menu;
			Succeeded(id.BO.ExitMenuObject(id.DataSet, id.Id, ((CWSDKObjectID)param).Id));
		}

		public void ExitMenu(ISDKDDObjectID menu, object reserved)
		{
			CWSDKObjectID id = (CWSDKObjectID)menu;
			Succeeded(id.BO.ExitMenu(id.DataSet, id.Id));
		}

		/// <summary>
		/// A call the business object refuses fails as a refused COM call does.
		/// </summary>
		private static void Succeeded(bool bResult)
		{
			if (!bResult)
			{
				throw new COMException("Refused by the DTM");
			}
		}

		#endregion

		private string Language
		{
			get { return new CultureInfo(DTMModule.LanguageId).TwoLetterISOLanguageName; }
		}

		private void OnLanguageChanged(int iLanguageId)
		{
			foreach (CWBaseSDKControl control in _Controls.Values)
			{
				control.ChangeLanguage(Language);
			}
		}

		/// <summary>
		/// The class of the loaded assemblies whose ProgId attribute names the ProgId; null when none.
		/// </summary>
		private static Type GetTypeFromProgID(string strProgId)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach (Type type in assembly.GetTypes())
				{
					foreach (ProgIdAttribute progId in type.GetCustomAttributes(typeof(ProgIdAttribute), false))
					{
						if (progId.Value == strProgId)
						{
							return type;
						}
					}
				}
			}
			return null;
		}
	}
}
