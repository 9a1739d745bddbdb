// Stand-in for the FDT frame application: the container a frame hands to a DTM in Environment.
// It prints what the DTM tells the frame and answers as a frame with one project would.
using System;
using System.Collections;
using System.IO;
using System.Security;
using System.Xml;
using Jigfdt.COMInterop;
using Jigfdt.Fdt100;

namespace Frame
{
	public class FrameContainer : IFdtContainer, IDtmEvents, IDtmScanEvents, IFdtTopology, IFdtActiveX, IFdtDialog, UCOMIPropertyBag
	{
		private TextWriter _Out;
		private string _strSchemaPath;
		private Hashtable _Children = new Hashtable();		// system tag -> child DTM
		private byte[] _PersistentData;

		public FrameContainer(TextWriter Out, string strSchemaPath)
		{
			_Out = Out;
			_strSchemaPath = strSchemaPath;
		}

		/// <summary>The DTM's persistent data, as it saved it into the frame's property bag.</summary>
		public byte[] PersistentData
		{
			get { return _PersistentData; }
			set { _PersistentData = value; }
		}

		/// <summary>Adds a child DTM to the frame's project, below the DTM's channel.</summary>
		public void AddChild(string strSystemTag, IDtm Child)
		{
			_Children[strSystemTag] = Child;
		}

		private void Print(string strWhat, params object[] args)
		{
			lock (_Out)
			{
				_Out.WriteLine(strWhat + ": " + string.Join(" | ", Array.ConvertAll(args, Convert.ToString)));
			}
		}

		#region IFdtContainer
		public string GetXmlSchemaPath() { return _strSchemaPath; }
		public bool LockDataSet(string systemTag) { return true; }
		public bool UnlockDataSet(string systemTag) { return true; }
		public bool SaveRequest(string systemTag) { Print("SaveRequest", systemTag); return true; }
		#endregion

		#region IDtmEvents, IDtmScanEvents
		public void OnApplicationClosed(string invokeId) { Print("OnApplicationClosed", invokeId); }
		public void OnFunctionChanged(string systemTag) { Print("OnFunctionChanged", systemTag); }
		public void OnParameterChanged(string systemTag, string parameter) { Print("OnParameterChanged", systemTag); }
		public void OnInvokedFunctionFinished(string invokeId, bool success) { Print("OnInvokedFunctionFinished", invokeId, success); }
		public void OnOnlineStateChanged(string systemTag, bool onlineState) { Print("OnOnlineStateChanged", systemTag, onlineState); }
		public void OnPreparedToRelease(string systemTag) { Print("OnPreparedToRelease", systemTag); }
		public void OnScanResponse(string invokeId, string response) { Print("OnScanResponse", invokeId, response); }
		public void OnErrorMessage(string systemTag, string errorMessage) { Print("OnErrorMessage", systemTag, errorMessage); }
		public void OnUploadFinished(string invokeId, bool success) { Print("OnUploadFinished", invokeId, success); }
		public void OnDownloadFinished(string invokeId, bool success) { Print("OnDownloadFinished", invokeId, success); }
		public void OnPreparedToReleaseCommunication(string systemTag) { Print("OnPreparedToReleaseCommunication", systemTag); }
		public void OnProgress(string systemTag, string title, short percent, bool show) { Print("OnProgress", title, percent); }
		#endregion

		#region IFdtTopology
		public string CreateChild(string deviceType, string channelPath) { return null; }

		public bool DeleteChild(string systemTag, string channelPath)
		{
			Print("DeleteChild", systemTag);
			_Children.Remove(systemTag);
			return true;
		}

		public bool MoveChild(string systemTag, string channelPath) { return false; }
		public string GetParentNodes(string systemTag) { return null; }

		/// <summary>The system tags of the children in the project, as a DtmChildList document.</summary>
		public string GetChildNodes(string systemTag, string channelPath)
		{
			string strXml = "<FDT xmlns=\"x-schema:DTMChildListSchema.xml\"><DtmChildList><DtmSystemTagList>";
			foreach (string strTag in _Children.Keys)
			{
				strXml += "<DtmSystemTag systemTag=\"" + SecurityElement.Escape(strTag) + "\"/>";
			}
			return strXml + "</DtmSystemTagList></DtmChildList></FDT>";
		}

		public IDtm GetDtmForSystemTag(string systemTag) { return (IDtm)_Children[systemTag]; }
		public bool ReleaseDtmForSystemTag(string systemTag) { return _Children.Contains(systemTag); }
		public string GetDtmInfoList() { return null; }
		#endregion

		#region IFdtActiveX
		public bool OpenActiveXControlRequest(string systemTag, string functionCall) { Print("OpenActiveXControlRequest", functionCall); return false; }
		public bool CloseActiveXControlRequest(string invokeId) { Print("CloseActiveXControlRequest", invokeId); return true; }
		#endregion

		#region IFdtDialog
		/// <summary>
		/// Prints the message of the user dialog and answers with its default button, as a user
		/// who confirms it would.
		/// </summary>
		public string UserDialog(string invokeId, string userDialog)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(userDialog);
			XmlElement dialog = (XmlElement)doc.GetElementsByTagName("UserDialog")[0];
			Print("UserDialog", dialog.GetAttribute("type"), dialog.InnerText);
			return "<FDT><UserDialogResponse button=\"" + dialog.GetAttribute("defaultButton") + "\"/></FDT>";
		}
		#endregion

		#region UCOMIPropertyBag
		public void Read(string pszPropName, out object pVar, UCOMIErrorLog pErrorLog) { pVar = _PersistentData; }
		public void Write(string pszPropName, ref object pVar) { _PersistentData = (byte[])pVar; }
		#endregion
	}
}
