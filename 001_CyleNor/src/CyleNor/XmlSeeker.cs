using System;
using System.Xml;
using CWBaseDefinitions;

namespace CyleNor
{
	/// <summary>
	/// Parses an FDT XML string once and evaluates XPath on it with the FDT prefixes: "x" for the
	/// root's default namespace and every prefix the root declares (fdt, func, appId, ...).
	/// </summary>
	public class XmlSeeker
	{
		#region private data

		private XmlDocument _XmlDocument;
		private XmlNamespaceManager _NsManager;

		#endregion

		/// <summary>
		/// Malformed XML throws an XmlException.
		/// </summary>
		public XmlSeeker(string strXml)
		{
			_XmlDocument = new XmlDocument();
			_XmlDocument.LoadXml(strXml);
			_NsManager = new XmlNamespaceManager(_XmlDocument.NameTable);
			BaseFunctions.InitializeXMLNSManager(ref _NsManager, _XmlDocument.DocumentElement);
		}

		#region Methods

		/// <summary>
		/// The first node matching the XPath, or null.
		/// </summary>
		public XmlNode SelectSingleNode(string strXPath)
		{
			return _XmlDocument.SelectSingleNode(strXPath, _NsManager);
		}

		/// <summary>
		/// All nodes matching the XPath.
		/// </summary>
		public XmlNodeList SelectNodes(string strXPath)
		{
			return _XmlDocument.SelectNodes(strXPath, _NsManager);
		}

		#endregion
	}
}
