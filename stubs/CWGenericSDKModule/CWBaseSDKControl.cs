// Stand-in for the maker's GUI SDK module base (CWGenericSDKModule.CWBaseSDKControl): the user control
// an SDK manager connects to a DTM. Connect hands it the SDK manager, the writer of menu walks, the
// labels, the function it is opened for, its init string ("Name:value" pairs separated by ';') and the
// language, and calls OnInitialized; Disconnect calls OnRelease and releases the components the module
// added (its observers); ChangeLanguage calls OnLangIDChange on the module's thread.
using System;
using System.Collections;
using System.Windows.Forms;
using SDKTYPELIBLib;

namespace CWGenericSDKModule
{
	public abstract class CWBaseSDKControl : UserControl, IXPComponentManager
	{
		/// <summary>
		/// The FDT user levels as the DTM's user level variable holds them.
		/// </summary>
		public enum enUserLevel
		{
			enUserLevelOperator = 1
		}

		private ISDKManager _SDKManager;
		private ISDKProcessing _SDKProcessing;
		private ISDKLabelModule _SDKLabelModule;
		private int _iFunctionId;
		private string _strInitString = "";
		private string _strLanguageId = "";
		private Hashtable _Components = new Hashtable();

		/// <summary>
		/// The flag the modules pass is not used here.
		/// </summary>
		protected CWBaseSDKControl(bool bFlag)
		{
		}

		#region SDK

		protected ISDKManager SDKManager
		{
			get { return _SDKManager; }
		}

		protected ISDKProcessing SDKProcessing
		{
			get { return _SDKProcessing; }
		}

		protected ISDKLabelModule SDKLabelModule
		{
			get { return _SDKLabelModule; }
		}

		protected IXPComponentManager ComponentManager
		{
			get { return this; }
		}

		protected int FunctionId
		{
			get { return _iFunctionId; }
		}

		protected string InitString
		{
			get { return _strInitString; }
		}

		/// <summary>
		/// The two-letter language of the frame, e.g. "en".
		/// </summary>
		protected string CurrentLanguageID
		{
			get { return _strLanguageId; }
		}

		/// <summary>
		/// The value of the init parameter of the name; null when the init string has none.
		/// </summary>
		protected string GetInitParameter(string strName)
		{
			foreach (string strParameter in _strInitString.Split(';'))
			{
				int i = strParameter.IndexOf(':');
				if (i > 0 && strParameter.Substring(0, i).Trim() == strName)
				{
					return strParameter.Substring(i + 1).Trim();
				}
			}
			return null;
		}

		#endregion

		#region Connection

		public void Connect(ISDKManager Manager, ISDKProcessing Processing, ISDKLabelModule LabelModule, int iFunctionId,
			string strInitString, string strLanguageId)
		{
			_SDKManager = Manager;
			_SDKProcessing = Processing;
			_SDKLabelModule = LabelModule;
			_iFunctionId = iFunctionId;
			_strInitString = strInitString;
			_strLanguageId = strLanguageId;
			OnInitialized();
		}

		public void Disconnect()
		{
			OnRelease();
			foreach (IXPComponent component in _Components.Values)
			{
				component.Release();
			}
			_Components.Clear();
		}

		public void ChangeLanguage(string strLanguageId)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<string>(ChangeLanguage), strLanguageId);
				return;
			}
			_strLanguageId = strLanguageId;
			OnLangIDChange(strLanguageId);
		}

		protected virtual void OnInitialized()
		{
		}

		protected virtual void OnRelease()
		{
		}

		protected virtual void OnLangIDChange(string strNewLangId)
		{
		}

		/// <summary>
		/// Keeps the component under its name and initializes it with the module's SDK.
		/// </summary>
		void IXPComponentManager.AddComponent(string strName, IXPComponent Component)
		{
			_Components[strName] = Component;
			Component.Initialize(this, _SDKManager, _SDKLabelModule, _strLanguageId);
		}

		#endregion
	}
}
