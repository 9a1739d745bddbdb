// Stand-in for the maker's generic DTM GUI (FFGUI.EHGenericDtmGui), the user interface a DTM names for
// the functions it describes by data: an SDK module that lays out, one under the other, the rows of the
// screen description of the function it is opened for, Screen<function id>.xml in the DTM's data folder:
// <Module ProgId Assembly Init/> an SDK module created by its ProgId from its assembly and connected
// with its init string; <Edit Label Menu Variable/> a text field showing a variable of the DTM's
// business object, written through the menu when the user presses Enter.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using CWGenericSDKModule;
using SDKTYPELIBLib;

namespace FFGUI
{
	[Guid("F51C45A8-10F3-4134-97A3-98DFDD4D944A")]
	[ProgId("FFGUI.EHGenericDtmGui")]
	public class EHGenericDtmGui : CWBaseSDKControl
	{
		private ArrayList _Modules = new ArrayList();

		public EHGenericDtmGui() : base(false)
		{
			AutoSize = true;
		}

		protected override void OnInitialized()
		{
			XmlDocument screen = new XmlDocument();
			screen.Load(Path.Combine(SDKManager.DDInformation.DataPath, "Screen" + FunctionId + ".xml"));
			int y = 0;
			foreach (XmlElement row in screen.DocumentElement.SelectNodes("*"))
			{
				Control control = row.Name == "Module" ? CreateModule(row) : new EHEditModule(row.GetAttribute("Label"));
				control.Top = y;
				Controls.Add(control);
				if (control is CWBaseSDKControl)
				{
					_Modules.Add(control);
					((CWBaseSDKControl)control).Connect(SDKManager, SDKProcessing, SDKLabelModule, FunctionId, row.GetAttribute("Init"), CurrentLanguageID);
				}
				else
				{
					((EHEditModule)control).Connect(SDKManager, SDKProcessing, row.GetAttribute("Menu"), row.GetAttribute("Variable"));
					ComponentManager.AddComponent(row.GetAttribute("Variable"), new CWSingleObserver(enumSDKAccessType.SDKAccessOffline,
						row.GetAttribute("Variable"), (EHEditModule)control, 0, new enumSDKStdAttributeObserver[] {
						enumSDKStdAttributeObserver.SDKStdAttributeObserverValue, enumSDKStdAttributeObserver.SDKStdAttributeObserverHandling }));
				}
				y = control.Bottom + 4;
			}
		}

		protected override void OnRelease()
		{
			foreach (CWBaseSDKControl module in _Modules)
			{
				module.Disconnect();
			}
			_Modules.Clear();
		}

		protected override void OnLangIDChange(string strNewLangId)
		{
			foreach (CWBaseSDKControl module in _Modules)
			{
				module.ChangeLanguage(strNewLangId);
			}
		}

		private static Control CreateModule(XmlElement module)
		{
			foreach (Type type in Assembly.Load(module.GetAttribute("Assembly")).GetTypes())
			{
				foreach (ProgIdAttribute progId in type.GetCustomAttributes(typeof(ProgIdAttribute), false))
				{
					if (progId.Value == module.GetAttribute("ProgId"))
					{
						return (Control)Activator.CreateInstance(type);
					}
				}
			}
			throw new TypeLoadException("No module has the ProgId " + module.GetAttribute("ProgId"));
		}
	}

	/// <summary>
	/// A row of a label and a text field bound to a variable: it shows the variable's value, is read-only
	/// while the variable may not be written, and writes its text on Enter; a refused write shows the
	/// variable's value again.
	/// </summary>
	internal class EHEditModule : UserControl, IXPObserverCallback
	{
		private TextBox _TextBox = new TextBox();
		private ISDKProcessing _Processing;
		private ISDKDDObjectID _Menu;
		private ISDKDDObjectID _Variable;
		private string _strValue = "";

		internal EHEditModule(string strLabel)
		{
			Label label = new Label();
			label.Text = strLabel;
			label.SetBounds(0, 4, 170, 17);
			_TextBox.SetBounds(170, 2, 182, 21);
			_TextBox.KeyDown += new KeyEventHandler(OnTextKeyDown);
			Controls.Add(label);
			Controls.Add(_TextBox);
			Size = new Size(384, 26);
		}

		internal void Connect(ISDKManager Manager, ISDKProcessing Processing, string strMenu, string strVariable)
		{
			_Processing = Processing;
			_Menu = Manager.GetObjectID(enumSDKAccessType.SDKAccessOffline, strMenu);
			_Variable = Manager.GetObjectID(enumSDKAccessType.SDKAccessOffline, strVariable);
		}

		public void OnUpdate(int iVariable, enumSDKStdAttributeObserver enObserver, object varNewValue)
		{
			if (enObserver == enumSDKStdAttributeObserver.SDKStdAttributeObserverValue)
			{
				_TextBox.Text = _strValue = Convert.ToString(varNewValue);
			}
			else
			{
				_TextBox.ReadOnly = (Convert.ToInt32(varNewValue) & 0x02) == 0;
			}
		}

		private void OnTextKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				try
				{
					_Processing.StartMenu(_Menu, null);
					_Processing.EnterMenuObject(_Menu, _Variable, null);
					_Processing.ExecuteMenuObject(_Menu, _Variable, _TextBox.Text, null);
					_Processing.ExitMenuObject(_Menu, _Variable, null);
					_Processing.ExitMenu(_Menu, null);
				}
				catch (Exception ex)
				{
					CWLog.Log(ex.Message);
					_TextBox.Text = _strValue;
				}
			}
		}
	}
}
