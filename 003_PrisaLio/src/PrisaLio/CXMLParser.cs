/*
 * Answers lookups against an XML string of per-language combobox definitions held in XMLConfig,
 * which must be set before any query. Each public method builds an XPath expression from a
 * language id, or from the LANG marked DEFAULT='1', and a parameter name. It hands that expression
 * to a private helper that parses the whole string afresh and runs the query, so no parsed
 * document is kept between calls. Public methods catch every exception, log it through CWLog, and
 * fall back to false, an empty label, a null item array or a null language id.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.XPath;

namespace PrisaLio
{
	/// <summary>
	/// Hidden from COM, so COM clients cannot create or see this class.
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class CXMLParser
	{
		#region private members
		//store the xml string
		private string m_strXMLConfig = null;
		#endregion

		#region public methods
		public CXMLParser()
		{
		}

		//set or get xml-formatted string
		public string XMLConfig
		{
			get{ return m_strXMLConfig; }
			set{ m_strXMLConfig = value; }
		}

		//check if language id is defined in xml string
		public bool IsLanguageDefined(string strLanguageId,
			string strParamName)	
		{
			bool bDefined = false;

			try
			{

				string strPathExpression
					= string.Format("//LANGUAGES//LANG[@ID='{0}']", 
					strLanguageId);

				// True when at least one LANG element anywhere under LANGUAGES has the given ID.
				bDefined
					= (null != GetNodeByPathExpression(strPathExpression));
			}
			catch(Exception ex)
			{
				CWGenericSDKModule.CWLog.Log(string.Format("exception: {0}", ex.ToString()));
			}

			return bDefined;
		}

		//retrieve items by language id 
		public void GetItemsByLanguage(string strLanguageId, string strParamName, ref ComboItem[] arComboItems)
		{	
			try
			{
				string strPathExpression
					= string.Format("//LANGUAGES//LANG[@ID='{0}']//ID[@NAME='{1}']//ENUM",
					strLanguageId, strParamName);

				SelectComboItemArray(strPathExpression, ref arComboItems);
			}
			catch(Exception ex)
			{
				CWGenericSDKModule.CWLog.Log(string.Format("exception: {0}", ex.ToString()));
				// A null array, rather than an empty one, signals failure, for example a VALUE
				// attribute that is not an integer.
				arComboItems = null;
			}
		}
		
		//retrieve combobox label by language id	 
		public void GetComboboxLabel(string strLanguageId, string strParamName, out string label)
		{
			label = string.Empty;
	
			try
			{
				string strPathExpression
					= string.Format("//LANGUAGES//LANG[@ID='{0}']//ID[@NAME='{1}']//LABEL",
					strLanguageId, strParamName);
				
				// Binds to the private overload taking a path expression, which leaves the label
				// empty when nothing matches.
				GetComboboxLabel(strPathExpression, out label);
			}
			catch(Exception ex)
			{
				CWGenericSDKModule.CWLog.Log(string.Format("exception: {0}", ex.ToString()));
			}
		}

		//retrieve combobox label by default language
		public void GetComboboxLabelByDefaultLanguage(string strParamName, out string label)
		{
			label = string.Empty;
			
			try
			{
				string strPathExpression
					= string.Format("//LANGUAGES//LANG[@DEFAULT='1']//ID[@NAME='{0}']//LABEL",
					strParamName);

				GetComboboxLabel(strPathExpression, out label);
			}
			catch(Exception ex)
			{
				CWGenericSDKModule.CWLog.Log(string.Format("exception: {0}", ex.ToString()));
			}
		}

		//retrieve items by default language
		public void GetItemsByDefaultLanguage(string strParamName, ref ComboItem[] arComboItems)
		{	
			try
			{
				string strPathExpression = string.Format("//LANGUAGES//LANG[@DEFAULT='1']//ID[@NAME='{0}']//ENUM",
					strParamName);

				SelectComboItemArray(strPathExpression, ref arComboItems);
			}
			catch(Exception ex)
			{
				CWGenericSDKModule.CWLog.Log(string.Format("exception: {0}", ex.ToString()));
				arComboItems = null;
			}
		}

		//get default language id
		public string GetDefaultLanguage()
		{
			string strLanguageId = null;

			try
			{
				string strPathExpression = "//LANGUAGES//LANG[@DEFAULT='1']/@ID";

				XmlNode nodeLanguageId = GetNodeByPathExpression(strPathExpression);
			
				if(null != nodeLanguageId)
				{
					// The InnerText of an attribute node is its value, so <LANG ID="EN"
					// DEFAULT="1"> gives "EN"; with several defaults the first in document order
					// wins.
					strLanguageId = (string)nodeLanguageId.InnerText;
				}
			}
			catch(Exception ex)
			{
				CWGenericSDKModule.CWLog.Log(string.Format("exception: {0}", ex.ToString()));
			}

			return strLanguageId;
		}
		#endregion

		#region private methods
		//get node by path expression
		private XmlNode GetNodeByPathExpression(string strPathExpression)
		{
			XmlNode node = null;

			// Load the xml document from the xml string
			XmlTextReader xmlRead = new XmlTextReader(m_strXMLConfig,
				XmlNodeType.Element,null);

			// The string is read as a fragment in element context, and the null resolver keeps
			// external references such as a DTD from being fetched.
			xmlRead.WhitespaceHandling = WhitespaceHandling.Significant;
			xmlRead.XmlResolver = null;
			
			XmlDocument document = new XmlDocument();
			document.PreserveWhitespace = true;
			document.Load(xmlRead);

			XPathNavigator nav = document.CreateNavigator();

			// Returns the first match in document order, or null when none matches.
			node = document.SelectSingleNode(strPathExpression, null);

			return node;
		}

		//select combo item array from nodes
		private void SelectComboItemArray(string strPathExpression, ref ComboItem[] arComboItems)
		{		
			ArrayList arList = new ArrayList();

			// Load the xml document from the xml string
			XmlTextReader xmlRead = new XmlTextReader(m_strXMLConfig,
				XmlNodeType.Element,null);
			xmlRead.WhitespaceHandling = WhitespaceHandling.Significant;
			xmlRead.XmlResolver = null;

			XmlDocument document = new XmlDocument();
			document.PreserveWhitespace = true;
			document.Load(xmlRead);

			XPathNavigator nav = document.CreateNavigator();

			XmlNodeList nodeList = document.SelectNodes(strPathExpression,
				null);
		
			if(nodeList != null)
			{
				// Loop through and output items into ArrayList
				int nIndex = 0;
				foreach(XmlNode node in nodeList)
				{
					if(null != node)
					{
						string strItemLabel = (string)node.InnerText;
						
						XmlAttribute attrItemValue = 
							(XmlAttribute)node.Attributes.GetNamedItem("VALUE");
						
						// The VALUE attribute wins; otherwise the value is the item's position
						// among the matched nodes. For ENUMs Low with VALUE="5" followed by High
						// with no VALUE, the items are (Low, 5) and (High, 1). A non-integer VALUE
						// throws FormatException to the caller.
						int nItemValue = (attrItemValue != null 
							? Convert.ToInt32(attrItemValue.Value)
							: nIndex);
						
						arList.Add(new ComboItem(strItemLabel, 
							nItemValue));
						nIndex++;
					}
				}
			}

			// With no matches the result is an empty array, not null.
			arComboItems = new ComboItem[arList.Count];
	
			arList.CopyTo(arComboItems);
		}

		//get combobox label
		private void GetComboboxLabel(string strPathExpression, out string label)
		{
			label = string.Empty;
			
			// Load the xml document from the xml string
			XmlTextReader xmlRead = new XmlTextReader(m_strXMLConfig, 
				XmlNodeType.Element,null);
			xmlRead.WhitespaceHandling = WhitespaceHandling.Significant;
			xmlRead.XmlResolver = null;

			XmlDocument document = new XmlDocument();
			document.PreserveWhitespace = true;
			document.Load(xmlRead);
	
			XmlNode node = document.SelectSingleNode(strPathExpression);

			if(null != node)
			{
				// InnerText joins all text beneath the LABEL, including text in descendant
				// elements.
				label = node.InnerText;
			}
		}
		#endregion
	}
}
