using System;
using System.Collections;
using System.Xml;

namespace CWBaseDefinitions
{
	/// <summary>
	/// Describes one device type a DTM supports and writes it as the fdt:DtmDeviceType element of
	/// the DTM information (InformationInfo) and of the CreateChild document (PacTopology).
	/// </summary>
	public class DeviceTypeInfo
	{
		#region private data

		private const string _cstrFdtNamespace = "x-schema:FDTDataTypesSchema.xml";

		private string _strName;
		private string _strVendor;
		private string _strDescriptor;
		private string _strDeviceTypeInformation;
		private string _strDeviceTypeInformationPath;
		private DTMACCESS _Access;
		private string _strVersion;
		private DateTime _Date;
		private ArrayList _SuppLanguages = new ArrayList();
		private ArrayList _BusCategories = new ArrayList();	// string[3]: guid, name, communication type

		#endregion

		/// <summary>
		/// Name, vendor, version and date go to fdt:VersionInformation, as does the descriptor when
		/// it is not empty. deviceTypeInformation (e.g. the text of a GSD) and
		/// deviceTypeInformationPath (its file) go to fdt:DtmDeviceType.
		/// </summary>
		public DeviceTypeInfo(string strName, string strVendor, string strDescriptor, 
			string strDeviceTypeInformation, string strDeviceTypeInformationPath, 
			DTMACCESS access, string strVersion, DateTime date)
		{
			_strName = strName;
			_strVendor = strVendor;
			_strDescriptor = strDescriptor;
			_strDeviceTypeInformation = strDeviceTypeInformation;
			_strDeviceTypeInformationPath = strDeviceTypeInformationPath;
			_Access = access;
			_strVersion = strVersion;
			_Date = date;
		}

		#region Methods

		/// <summary>
		/// Returns false when the language is already listed.
		/// </summary>
		public bool AddLanguage(LANGUAGE_ID eLangId)
		{
			bool bReturn = false;
			if (!_SuppLanguages.Contains(eLangId))
			{
				_SuppLanguages.Add(eLangId);
				bReturn = true;
			}
			return bReturn;
		}

		/// <summary>
		/// As ParameterInfo.AddBusCategory: BOTH writes a required and a supported entry.
		/// </summary>
		public void AddBusCategory(string strGuid, string strName, COMMTYPE CommType)
		{
			string[] arrStr = new string[3];
			arrStr[0] = strGuid;
			arrStr[1] = strName;
			switch (CommType)
			{
				case COMMTYPE.REQUIRED:
					arrStr[2] = "required";
					break;
				case COMMTYPE.SUPPORTED:
					arrStr[2] = "supported";
					break;
				default:
					arrStr[2] = "";
					break;
			}
			_BusCategories.Add(arrStr);
		}

		/// <summary>
		/// Appends fdt:DtmDeviceType (readAccess, writeAccess, deviceTypeInformation) with
		/// fdt:VersionInformation, fdt:SupportedLanguages/fdt:LanguageId and
		/// fdt:BusCategories/fdt:BusCategory/fdt:CommunicationTypeEntry to Parent.
		/// </summary>
		public void GetDeviceTypeInfo(XmlDocument Doc, XmlElement Parent)
		{
			XmlElement DeviceType = Doc.CreateElement("fdt", "DtmDeviceType", _cstrFdtNamespace);
			bool bRead = (_Access == DTMACCESS.READONLY || _Access == DTMACCESS.READWRITE);
			bool bWrite = (_Access == DTMACCESS.WRITEONLY || _Access == DTMACCESS.READWRITE);
			DeviceType.SetAttribute("readAccess", bRead ? "1" : "0");
			DeviceType.SetAttribute("writeAccess", bWrite ? "1" : "0");
			DeviceType.SetAttribute("deviceTypeInformation", _strDeviceTypeInformation);
			if (!string.IsNullOrEmpty(_strDeviceTypeInformationPath))
			{
				DeviceType.SetAttribute("deviceTypeInformationPath", _strDeviceTypeInformationPath);
			}
			Parent.AppendChild(DeviceType);

			// VersionInformation
			XmlElement Node = Doc.CreateElement("fdt", "VersionInformation", _cstrFdtNamespace);
			Node.SetAttribute("name", _strName);
			Node.SetAttribute("vendor", _strVendor);
			Node.SetAttribute("version", _strVersion);
			Node.SetAttribute("date", _Date.ToString("yyyy-MM-dd"));
			if (!string.IsNullOrEmpty(_strDescriptor))
			{
				Node.SetAttribute("descriptor", _strDescriptor);
			}
			DeviceType.AppendChild(Node);

			// SupportedLanguages
			XmlElement Languages = Doc.CreateElement("fdt", "SupportedLanguages", _cstrFdtNamespace);
			foreach (LANGUAGE_ID eLangId in _SuppLanguages)
			{
				Node = Doc.CreateElement("fdt", "LanguageId", _cstrFdtNamespace);
				Node.SetAttribute("languageId", Convert.ToString((int)eLangId));
				Languages.AppendChild(Node);
			}
			DeviceType.AppendChild(Languages);

			// BusCategories
			XmlElement Categories = Doc.CreateElement("fdt", "BusCategories", _cstrFdtNamespace);
			foreach (string[] strBuscat in _BusCategories)
			{
				Node = Doc.CreateElement("fdt", "BusCategory", _cstrFdtNamespace);
				Node.SetAttribute("busCategory", strBuscat[0]);
				Node.SetAttribute("busCategoryName", strBuscat[1]);
				if (strBuscat[2] != "")
				{
					Node.AppendChild(CreateCommunicationTypeEntry(Doc, strBuscat[2]));
				}
				else
				{
					Node.AppendChild(CreateCommunicationTypeEntry(Doc, "required"));
					Node.AppendChild(CreateCommunicationTypeEntry(Doc, "supported"));
				}
				Categories.AppendChild(Node);
			}
			DeviceType.AppendChild(Categories);
		}

		#endregion

		#region private helpers

		private static XmlElement CreateCommunicationTypeEntry(XmlDocument Doc, string strCommType)
		{
			XmlElement Entry = Doc.CreateElement("fdt", "CommunicationTypeEntry", _cstrFdtNamespace);
			Entry.SetAttribute("communicationType", strCommType);
			return Entry;
		}

		#endregion
	}
}
