/*
 * Collects the identity and bus details of a DTM and builds an FDT parameter XML document from
 * them. Initialize must run first and takes effect only once. Before it, AddLanguage and
 * AddBusCategory return false and GetParameterInfo returns an empty string. Storage and data-set
 * state are set from inside the assembly and appear as root attributes. GetParameterInfo nests
 * version, language and bus-category data under a DtmDeviceType element. It then builds a
 * DtmDevice element with channel and bus data, and attaches that element only if the DTM's
 * business object reports a successful variable export into it.
 */
using System;
using System.Collections;
using System.Resources;
using CWBaseDefinitions;
using System.Xml; 

namespace CyleNor
{
	public class ParameterInfo
	{
        private string m_FdtMajorVersion;					/* FDT-Major-Version                */
        private string m_FdtMinorVersion;					/* FDT-Minor-Version                */
        private string _DtmName;							/* name of the DTM                  */
        private string _DtmVendor;							/* company name of the vendor of DTM*/
        private string _DtmTag = "";						/* String name identifying the DTM */
        private string m_UserDefinedBus						/* get or sets a user defined bus   */
                       = "";                                 
        private bool m_bUseUserBus							/* get or sets, if a user defined   */ 
                    = false;                                /*  bus shell be used               */
        private DTMACCESS _Access;							/* readAccess and writeAccess       */
        private string _Version;							/* version of the DTM               */
        private string _Description							/* short text describing the DTM    */
                             = "";                                 
        private DateTime _Date;								/* release date of the DTM          */
        private ArrayList _SuppLanguages;					/* object containing all languages  */
        private ArrayList _BusCategories;					/* object containing all categories */
        /// <summary>
        /// Empty means no GSD content; GetParameterInfo then writes an empty deviceTypeInformation
        /// attribute.
        /// </summary>
        private string _strGSDInfo = string.Empty;          /* device type information (GSD)    */
        /// <summary>
        /// A non-null value selects the slave-address form of bus information, which wins over the
        /// PB master data.
        /// </summary>
        private string _Address;							/* only if device is buscompatible  */
        private string _PBAddress;							/* only if device is PB master      */
        private string _PBBusMasterConfPart;				/* only if device is PB master      */
        private bool _IsInitialized						 /* true after Initialize has run    */
                           = false;                                 
        #region Collections and automatisierte Functions
        /// <summary>
        /// Used by GetParameterInfo for channel names, the business object and the export mode, so
        /// it must be set when that method runs.
        /// </summary>
        private CWBaseDTM _DTMModule;
        /// <summary>
        /// Both states keep their enum default until the internal setters or
        /// SetTransientValidModified change them.
        /// </summary>
        private STORAGE_STATE _enStorageState;
        private DATASET_STATE _enDataSetState;
        public string FdtMajorVersion
        {
            get { return m_FdtMajorVersion; }
        }

        public string FdtMinorVersion
        {
            get { return m_FdtMinorVersion; }
        }

        public string UserDefinedBus
        {
            get { return m_UserDefinedBus; }
            set { m_UserDefinedBus = value; }
        }

        public bool UseUserDefinedBus
        {
            get { return m_bUseUserBus; }
            set { m_bUseUserBus = value; }
        }

        public string Vendor
        {
            get { return _DtmVendor; }
        }

        public string Tag
        {
            get { return _DtmTag; }
            set { _DtmTag = value; }
        }

        public string Version
        {
            get { return _Version; }
        }

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        public DateTime Date
        {
            get { return _Date; }
        }

		internal bool IsInitialized
		{
			get{ return _IsInitialized; }
		}
		#endregion

		internal ParameterInfo(CWBaseDTM DTMModule) 
		{
			_DTMModule = DTMModule;
		}

		#region Initialisierungsfunktionen
		/// <summary>
		/// Only the first call stores values and returns true; later calls return false and change
		/// nothing. The FDT version is fixed at 1.2 whatever the arguments. The two lists are
		/// created here, so the add methods and the export depend on this call.
		/// </summary>
		public bool Initialize(
			string		name, 
			String		vendor,
            DTMACCESS access,
			string		version, 
			DateTime	date)
		{
			bool bReturn = false;
			if (!_IsInitialized)
			{
				m_FdtMajorVersion = "1";
                m_FdtMinorVersion = "2";
				_DtmName = name;
				_DtmVendor = vendor;
				_Access = access;
				_Version = version;
				_Date = date;
				_SuppLanguages = new ArrayList();
				_BusCategories = new ArrayList();
				_IsInitialized = true;
				bReturn = true;
			}
			return bReturn;
		}

		/// <summary>
		/// Returns false before Initialize or when the language is already listed, so each id
		/// appears at most once in the export.
		/// </summary>
		public bool AddLanguage(LANGUAGE_ID eLangId)
		{
			bool bReturn = false;
			if (_IsInitialized && !_SuppLanguages.Contains(eLangId))
			{
				_SuppLanguages.Add(eLangId);
				bReturn = true;
			}
			return bReturn;
		}

		/// <summary>
		/// GSD-Datei von einem Dateipfad einlesen
		/// </summary>
        public void AddGSDFile( string strGSDFilePath )
		{
			// Falls eine entsprechende GSD vorliegt, wird ihr Inhalt gelesen.
			if (System.IO.File.Exists(strGSDFilePath))
			{
				// GSD-Datei lesen
				System.IO.StreamReader reader = new System.IO.StreamReader(strGSDFilePath); 
				// The whole file is kept as one string and is later written into a single XML
				// attribute.
				_strGSDInfo = reader.ReadToEnd();
				reader.Close();
				// Returning here skips the reset below. A missing file replaces any text read
				// earlier with an empty string.
				return;
			}
			// Falls die Datei nicht vorhanden ist, wird ein leerer String gesetzt.
			_strGSDInfo = string.Empty;
		}

		/// <summary>
		/// Stores a three-string entry with no duplicate check. BOTH and any other unlisted value
		/// map to an empty third string. GetParameterInfo expands that into two entries, "required"
		/// and "supported".
		/// </summary>
		public bool AddBusCategory(
			String		Guid,
			String		Name,
            COMMTYPE    CommType)
		{                                   // sting[] to save prop.
			bool bReturn = false;           //  0 = GUID
			if (_IsInitialized)             //  1 = NAME
			{                               //  2 = COMMTYPE
				String[] arrStr = new String[3];
				arrStr[0] = Guid;
				arrStr[1] = Name;
				switch(CommType)
				{
                    case COMMTYPE.REQUIRED:
						arrStr[2] = "required";
						break;
                    case COMMTYPE.SUPPORTED:
						arrStr[2] = "supported";
						break;
                    case COMMTYPE.BOTH:
					default:
						arrStr[2] = "";
						break;
				}
				_BusCategories.Add(arrStr);
				bReturn = true;
			}
			return bReturn;
		}

        /// <summary>
        /// Turns the enum into its GUID and description through BaseFunctions, then uses the string
        /// overload, so the same Initialize rule applies.
        /// </summary>
        public bool AddBusCategory(BUSCATEGORIES Category, COMMTYPE CommType)
		{
			return AddBusCategory(
                            BaseFunctions.GetCategoryGUID(Category),
							BaseFunctions.GetCategoryDescription(Category),
							CommType);
		}
		#endregion

        #region Funktionen der Busschnittstelle
		/// <summary>
		/// The address is taken as given. Any non-null value, even an empty string, switches the
		/// export to slave-address bus information.
		/// </summary>
		public void SetAddress(String newAddress)
		{
			_Address = newAddress;
		}
		/// <summary>
		/// Used only when neither a slave address nor a user-defined bus applies.
		/// </summary>
		public void SetPBInfo(String newAddress, String busMasterConfPart)
		{
			_PBAddress = newAddress;
			_PBBusMasterConfPart = busMasterConfPart;
		}
        #endregion

		#region Funktionen zur Bestimmung des Device Status
        public STORAGE_STATE StorageState
		{
			get{ return _enStorageState; }
		}

        /// <summary>
        /// A write-only internal property, so outside code can read the state but not set it.
        /// </summary>
        internal STORAGE_STATE SetStorageState
		{
			set{ _enStorageState = value; }
		}

        public DATASET_STATE DataSetState
		{
			get{ return _enDataSetState; }
		}

        internal DATASET_STATE SetDataSetState
		{
			set{ _enDataSetState = value; }
		}

		/// <summary>
		/// The next GetParameterInfo call reports storageState "transient" and dataSetState
		/// "validModified".
		/// </summary>
		internal void SetTransientValidModified()
		{
			SetStorageState = STORAGE_STATE.TRANSIENT;
			SetDataSetState = DATASET_STATE.VALID_MODIFIED;
		}
		#endregion

        #region Export of the parameters
		public string GetParameterInfo()
		{
			string sReturn = "";
			if (_IsInitialized)
			{
				// The date is written as year-month-day, for example 2 March becomes "…-03-02";
				// the time of day is dropped.
				string szDate = _Date.ToString("yyyy-MM-dd");

				XmlDeclaration xmldecl;
				XmlElement Root;
				XmlElement VersionInfo;
				XmlElement Node;
				XmlDocument xmlDoc = new XmlDocument();
                // The encoding and standalone arguments are empty, so the declaration carries only
                // version="1.0".
                xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "", "");
                xmlDoc.AppendChild(xmldecl);

				Root = xmlDoc.CreateElement("FDT");
				// The default and fdt namespace declarations are added as plain attributes on the
				// root element.
				Root.SetAttribute( "xmlns", "x-schema:DTMParameterSchema.xml" );
                Root.SetAttribute("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
				
				// Every state other than TRANSIENT is written as "persistent".
				if (StorageState == STORAGE_STATE.TRANSIENT)
				{
                    Root.SetAttribute("storageState", "x-schema:FDTDataTypesSchema.xml", "transient");
				}
				else
				{
                    Root.SetAttribute("storageState", "x-schema:FDTDataTypesSchema.xml", "persistent");
				}
				// A state outside these four cases leaves the dataSetState attribute off.
				switch(DataSetState)
				{
                    case DATASET_STATE.DEFAULT:
                        Root.SetAttribute("dataSetState", "x-schema:FDTDataTypesSchema.xml", "default");
						break;
                    case DATASET_STATE.VALID_MODIFIED:
                        Root.SetAttribute("dataSetState", "x-schema:FDTDataTypesSchema.xml", "validModified");
						break;
                    case DATASET_STATE.INVALID_MODIFIED:
                        Root.SetAttribute("dataSetState", "x-schema:FDTDataTypesSchema.xml", "invalidModified");
						break;
                    case DATASET_STATE.ALL_DATA_LOADED:
                        Root.SetAttribute("dataSetState", "x-schema:FDTDataTypesSchema.xml", "allDataLoaded");
						break;
				}
                xmlDoc.AppendChild(Root);

				// DtmDeviceType Tag
                Node = xmlDoc.CreateElement("fdt", "DtmDeviceType", "x-schema:FDTDataTypesSchema.xml");
                // READWRITE gives readAccess 1 and writeAccess 1, READONLY gives 1 and 0, and
                // WRITEONLY gives 0 and 1. Any other value gives 0 and 0.
                if (_Access == DTMACCESS.READONLY || _Access == DTMACCESS.READWRITE)
				{
					Node.SetAttribute("readAccess", "1");
				}
				else
				{
					Node.SetAttribute("readAccess", "0");
				}
				if (_Access == DTMACCESS.WRITEONLY || _Access == DTMACCESS.READWRITE)
				{
					Node.SetAttribute("writeAccess", "1");
				}
				else
				{
					Node.SetAttribute("writeAccess", "0");
				}

                if (_strGSDInfo.Length>0)
                {
                    XmlAttribute attr = xmlDoc.CreateAttribute("deviceTypeInformation");
                    // Prepending puts deviceTypeInformation before the access attributes. The text
                    // is assigned after attaching, and the serializer escapes it as an attribute
                    // value.
                    Node.Attributes.Prepend(attr);
                    attr.InnerText = _strGSDInfo;
                }
                else
                {
                    Node.SetAttribute("deviceTypeInformation", "");
                }
                // Despite its name, VersionInfo holds the DtmDeviceType element; version,
                // languages and bus categories are nested inside it.
                VersionInfo = (XmlElement)Root.AppendChild(Node);

				// VersionInformation Tag
                Node = xmlDoc.CreateElement("fdt", "VersionInformation", "x-schema:FDTDataTypesSchema.xml");
			 	Node.SetAttribute("name", _DtmName);
				Node.SetAttribute("vendor", _DtmVendor);
				Node.SetAttribute("version", _Version);
				Node.SetAttribute("date", szDate);
				VersionInfo.AppendChild(Node);

				// SupportedLanguages Tag
                Node = xmlDoc.CreateElement("fdt", "SupportedLanguages", "x-schema:FDTDataTypesSchema.xml");
				XmlElement elParentLang = (XmlElement)VersionInfo.AppendChild(Node);
				// The stored LANGUAGE_ID values are unboxed to int, so the attribute carries the
				// numeric id rather than the enum name.
				foreach(int iLangId in _SuppLanguages)
				{
                    Node = xmlDoc.CreateElement("fdt", "LanguageId", "x-schema:FDTDataTypesSchema.xml");
					Node.SetAttribute("languageId", Convert.ToString(iLangId));
					elParentLang.AppendChild(Node);
				}

				// BusCategories Tag
                Node = xmlDoc.CreateElement("fdt", "BusCategories", "x-schema:FDTDataTypesSchema.xml");
				XmlElement elParentCat = (XmlElement)VersionInfo.AppendChild(Node);
				foreach(string[] strBuscat in _BusCategories)
				{
                    Node = xmlDoc.CreateElement("fdt", "BusCategory", "x-schema:FDTDataTypesSchema.xml");
					Node.SetAttribute("busCategory", strBuscat[0]);
					Node.SetAttribute("busCategoryName", strBuscat[1]);
                    XmlElement childDEF = xmlDoc.CreateElement("fdt", "CommunicationTypeEntry", "x-schema:FDTDataTypesSchema.xml");
					// An empty communication type writes two CommunicationTypeEntry children: the
					// "required" one is appended here and the "supported" one after the if.
					if (strBuscat[2] != "")
					{
						childDEF.SetAttribute("communicationType", strBuscat[2]);
					}
					else
					{
						childDEF.SetAttribute("communicationType", "required");
						Node.AppendChild(childDEF);
                        childDEF = xmlDoc.CreateElement("fdt", "CommunicationTypeEntry", "x-schema:FDTDataTypesSchema.xml");
						childDEF.SetAttribute("communicationType", "supported");
					}
					Node.AppendChild(childDEF);
					elParentCat.AppendChild(Node);
				}

				// DtmDevice Tag
				Node = xmlDoc.CreateElement("DtmDevice");
				// The DtmDevice element itself has no prefix, but its tag attribute is placed in
				// the FDT data types namespace.
				Node.SetAttribute("tag", "x-schema:FDTDataTypesSchema.xml", _DtmTag);

				#region export channel and bus information
				string[] DummyChannelNames = null;
				// Channel info if necessary
				if (_DTMModule.DTMHasChannels())
				{
					// The channel collection fills the array through the ref argument.
					// ChannelReferences is written only when it returns at least one name.
					_DTMModule.ChannelCollection.GetChannelNames(ref DummyChannelNames);
					if( DummyChannelNames != null && DummyChannelNames.GetLength(0) > 0 )
					{
                        XmlElement elParentChannelReferences = xmlDoc.CreateElement("fdt", "ChannelReferences", "x-schema:FDTDataTypesSchema.xml");
						foreach( string strChannelName in DummyChannelNames )
						{
                            XmlElement elChannel = xmlDoc.CreateElement("fdt", "ChannelReference", "x-schema:FDTDataTypesSchema.xml");
							elChannel.SetAttribute("idref",strChannelName);
							elParentChannelReferences.AppendChild(elChannel);
						}
						Node.AppendChild(elParentChannelReferences);
					}
				}

				// Bus info if necessary
				if (_Address != null || m_bUseUserBus == true)
				{
					if (m_bUseUserBus == false)
					{
						XmlElement elParent = xmlDoc.CreateElement("BusInformation");
						XmlElement elChild = xmlDoc.CreateElement("SlaveAddress");
						elChild.SetAttribute("slaveAddress", _Address);
						elParent.AppendChild(elChild);
						Node.AppendChild(elParent);
					}
					else
					{
						//userdef
						XmlElement elParent = xmlDoc.CreateElement("BusInformation");
						XmlElement elChild = xmlDoc.CreateElement("UserDefinedBus");
						// InnerXml parses the stored string as markup, so UserDefinedBus must hold
						// a well-formed XML fragment.
						elChild.InnerXml = m_UserDefinedBus;
						elParent.AppendChild(elChild);
						Node.AppendChild(elParent);
					}
				}
				else if (_PBAddress != null)
				{
					XmlElement elParent = xmlDoc.CreateElement("BusInformation");
					XmlElement elChild = xmlDoc.CreateElement("MasterSlaveBus");
					elChild.SetAttribute("busAddress", _PBAddress);
					elChild.SetAttribute("busMasterConfigurationPart", _PBBusMasterConfPart);
					elParent.AppendChild(elChild);
					Node.AppendChild(elParent);
				}
				#endregion

				// Call BOModule, to export variables.
				if( _DTMModule.BOModule.ExportVariables(xmlDoc, Node, _DTMModule.Configuration.ExportMode) )
				{
					Root.AppendChild(Node);
				}

				// The returned text includes the XML declaration and is not indented.
				sReturn = xmlDoc.InnerXml;
			}

			return sReturn;
		}
        
		/// <summary>
		/// The int is cast to LANGUAGE_ID because the list holds boxed enum values, and Contains
		/// would not match a boxed int.
		/// </summary>
		public bool IsSuppLanguage(int languageId)
		{
			return _SuppLanguages.Contains((LANGUAGE_ID)languageId);
		} 

        #endregion
	}
}
