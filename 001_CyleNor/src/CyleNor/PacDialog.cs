using System;
using System.Xml;
using CWBaseDefinitions;
using Jigfdt.Fdt100;

namespace CyleNor
{
	/// <summary>
	/// User dialogs of the DTM, shown by the frame. The DTM never opens a box of its own.
	/// </summary>
	public class PacDialog
	{
		#region private data

		// Names written to and read from the frame, indexed by the enum values.
		private static readonly string[] _astrTypes = { "UNKNOWN", "EXCLAMATION", "INFORMATION", "QUESTION", "STOP" };
		private static readonly string[] _astrButtonGroups = { "UNKNOWN", "ABORT_RETRY_IGNORE", "OK", "OK_CANCEL", "RETRY_CANCEL", "YES_NO", "YES_NO_CANCEL" };
		private static readonly string[] _astrButtons = { "NONE", "ABORT", "RETRY", "IGNORE", "OK", "CANCEL", "YES", "NO" };

		private IFdtDialog _FdtDialog;
		private CWBaseDTM _DTMModule;

		#endregion

		/// <summary>
		/// If the container does not implement IFdtDialog, every message box returns its default
		/// button.
		/// </summary>
		internal PacDialog(CWBaseDTM DTMModule, IFdtContainer pContainer)
		{
			if (pContainer is IFdtDialog)
			{
				_FdtDialog = (IFdtDialog)pContainer;
			}
			_DTMModule = DTMModule;
		}

		internal void Release()
		{
			_FdtDialog = null;
			_DTMModule = null;
		}

		/// <summary>
		/// Shows a message box through the frame's IFdtDialog.UserDialog and returns the button
		/// chosen. The DTM sends
		/// <code>&lt;FDT&gt;&lt;UserDialog type="QUESTION" buttonGroup="YES_NO" defaultButton="YES"&gt;escaped text&lt;/UserDialog&gt;&lt;/FDT&gt;</code>
		/// (the enum member names; a value outside the base members is written as its number) and
		/// reads the answer <code>&lt;FDT&gt;&lt;UserDialogResponse button="NO"/&gt;&lt;/FDT&gt;</code>.
		/// Without IFdtDialog, on a failed call or an answer without a known button, the default
		/// button is returned.
		/// </summary>
		public MSGBOXBTN FdtMessageBox(string strText, MSGBOXTYPE type, MSGBOXBTNGROUP buttonGroup, MSGBOXBTN defaultButton)
		{
			MSGBOXBTN button = defaultButton;

			if (null != _FdtDialog)
			{
				string strRequest = "<?xml version=\"1.0\"?><FDT><UserDialog" + 
					" type=\"" + GetName(_astrTypes, (int)type) + "\"" + 
					" buttonGroup=\"" + GetName(_astrButtonGroups, (int)buttonGroup) + "\"" + 
					" defaultButton=\"" + GetName(_astrButtons, (int)defaultButton) + "\">" + 
					BaseFunctions.XmlEscapeString(strText) + "</UserDialog></FDT>";
				try
				{
					string strResponse = _FdtDialog.UserDialog(Guid.NewGuid().ToString(), strRequest);
					XmlSeeker xmlSeeker = new XmlSeeker(strResponse);
					XmlNode node = xmlSeeker.SelectSingleNode("/x:FDT/x:UserDialogResponse/@button");
					if (null != node)
					{
						int iButton = Array.IndexOf(_astrButtons, node.Value);
						if (iButton >= 0)
						{
							button = (MSGBOXBTN)iButton;
						}
					}
				}
				catch (Exception e)
				{
					_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);
				}
			}
			return button;
		}

		#region private helpers

		private static string GetName(string[] astrNames, int iValue)
		{
			return (iValue >= 0 && iValue < astrNames.Length) ? astrNames[iValue] : iValue.ToString();
		}

		#endregion
	}
}
