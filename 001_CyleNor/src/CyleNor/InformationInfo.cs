using System;
using System.Collections;
using System.Xml;
using CWBaseDefinitions;

namespace CyleNor
{
	/// <summary>
	/// Holds the DTM information and produces its XML description.
	/// </summary>
	public class InformationInfo
	{
		private string FdtMajorVersion;

		private string FdtMinorVersion;

		private string DtmName;

		private string DtmVendor;

		private DTMACCESS Access;

		private string Version;

		private DateTime Date;

		ArrayList DeviceTypes = new ArrayList();

		private bool _bIsInitialized = false;
		internal bool IsInitialized
		{
			get { return _bIsInitialized; }
		}

		/// <summary>
		/// The list is locked on its SyncRoot both when it is changed and when the XML is built.
		/// </summary>
		private ArrayList _SchemaPathList = null;
		private bool _SchemaPathListSupported = false;

		/// <summary>
		/// The flag decides whether schema paths are written by GetInformationInfo; AddSchemaPath
		/// works regardless.
		/// </summary>
		internal InformationInfo(bool schemapathlistsupported)
		{
			_SchemaPathListSupported = schemapathlistsupported;
			_SchemaPathList = new ArrayList();
		}

		/// <summary>
		/// initialize the information object
		/// </summary>
		/// <param name="name">Name property</param>
		/// <param name="vendor">Vendor property</param>
		/// <param name="access">Access property</param>
		/// <param name="version">Version property</param>
		/// <param name="date">Date property</param>
		public void Initialize(	string name, 
			string vendor, 
			DTMACCESS access, 
			string version, 
			DateTime date)
		{
			// Can only be called once; a second call throws. The FDT version is fixed at 1.2.
			if (!_bIsInitialized)
			{
				FdtMajorVersion = "1";		//FDT major version supported by this information
				FdtMinorVersion = "2";		// minor version
				DtmName = name;				//DTM name
				DtmVendor = vendor;			//DTM vendor
				Access = access;			//access rights
				Version = version;			//version of this DTM
				Date = date;				//date of this version
				// This replaces the list, so device types added before Initialize are lost.
				DeviceTypes = new ArrayList();		//ArrayList of supported device types

				_bIsInitialized = true;
			}
			else
				throw new Exception("Information object is already initialized");
		}

		//Methods

		/// <summary>
		/// To add device types to the information objects array list
		/// </summary>
		/// <param name="DevInfo"></param>
		public void AddDeviceType(DeviceTypeInfo DevInfo)
		{
			DeviceTypes.Add(DevInfo); 
		}

		/// <summary>
		/// To add a schema path to the DTM information object.
		/// </summary>
		/// <param name="protocolid">Class name of the protocol.</param>
		/// <param name="path">Schema path of the protocol.</param>
		/// <returns>Returns true, if the path was accepted.</returns>
		public bool AddSchemaPath(string protocolid, string path)
		{
			// An empty path removes the entry for that protocol and returns true only if one
			// existed. A non-empty path is added only if the protocol is not listed yet, so an
			// existing path cannot be overwritten in one call.
			bool accepted = false;

			lock (_SchemaPathList.SyncRoot)
			{
				if (path == "")
				{
					//Remove path, if path is empty.

					foreach (SchemaPath schemapath in _SchemaPathList)
						if (schemapath.ProtocolId == protocolid)
						{
							// Removing inside the foreach is followed straight away by break, so
							// the enumerator is not advanced after the change.
							_SchemaPathList.Remove(schemapath);

							accepted = true;
							break;
						}
				}
				else
				{
					//Add path, if protocol is not already contained in list.

					accepted = true;

					foreach (SchemaPath schemapath in _SchemaPathList)
						if (schemapath.ProtocolId == protocolid)
						{
							//We do not accept to add a protocol twice.

							accepted = false;
							break;
						}

					if (accepted)
					{
						SchemaPath schemapath = new SchemaPath(protocolid, path);
						_SchemaPathList.Add(schemapath);
					}
				}
			}

			return accepted;
		}

		public string GetInformationInfo()
			//produce the xml to be sent to the FrameApplication
		{
            DateTime dtDate = Date;
            // The date is written as yyyy-MM-dd; a date of 5 March 2012 gives "2012-03-05".
            string datestring = dtDate.ToString("yyyy-MM-dd");
            XmlDeclaration xmldeclar;
            XmlElement xmlelem;
            XmlElement xmlroot;
            string xml = "";

            // create new XML document
            XmlDocument doc = new XmlDocument();

            // XML declaration
            xmldeclar = doc.CreateXmlDeclaration("1.0", "", "");
            doc.AppendChild(xmldeclar);

            // XML root
            xmlelem = doc.CreateElement("FDT");
            xmlelem.SetAttribute("xmlns", "x-schema:DTMInformationSchema.xml");
            xmlelem.SetAttribute("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
            xmlelem.SetAttribute("xmlns:fdtappid", "x-schema:FDTApplicationIdSchema.xml");
            xmlroot = (XmlElement)doc.AppendChild(xmlelem);

            // Dtm-Information
            xmlelem = doc.CreateElement("DtmInfo");
            // From here xmlroot points to DtmInfo, so the version, schema path and device type
            // elements are all nested under it.
            xmlroot = (XmlElement)xmlroot.AppendChild(xmlelem);

            // FDT-Version
            xmlelem = doc.CreateElement("FDTVersion");
            xmlelem.SetAttribute("major", FdtMajorVersion);
            xmlelem.SetAttribute("minor", FdtMinorVersion);
            xmlroot.AppendChild(xmlelem);

            // version information
            xmlelem = doc.CreateElement("fdt", "VersionInformation", "x-schema:FDTDataTypesSchema.xml");
            xmlelem.SetAttribute("name", DtmName);
            xmlelem.SetAttribute("vendor", DtmVendor);
            xmlelem.SetAttribute("version", Version);
            xmlelem.SetAttribute("date", datestring);

            // readAccess is "1" for READONLY and READWRITE.
            if (Access == DTMACCESS.READONLY || Access == DTMACCESS.READWRITE)
                xmlelem.SetAttribute("readAccess", "1");
            else
                xmlelem.SetAttribute("readAccess", "0");

            // writeAccess is "1" for WRITEONLY and READWRITE.
            if (Access == DTMACCESS.WRITEONLY || Access == DTMACCESS.READWRITE)
                xmlelem.SetAttribute("writeAccess", "1");
            else
                xmlelem.SetAttribute("writeAccess", "0");

            xmlroot.AppendChild(xmlelem);

            // schema paths
            if (_SchemaPathListSupported)
            {
                XmlElement xmlschemapath = null;
                int index;
                SchemaPath schemapath;

                lock (_SchemaPathList.SyncRoot)
                {
                    xmlschemapath = null;

                    if (_SchemaPathList.Count > 0)
                    {
                        xmlelem = doc.CreateElement("DtmSchemaPaths");
                        xmlroot.AppendChild(xmlelem);

                        for (index = 0; index < _SchemaPathList.Count; index++)
                        {
                            schemapath = _SchemaPathList[index] as SchemaPath;

                            xmlschemapath = doc.CreateElement("DtmSchemaPath");
                            // Both attributes are set in the FDTDataTypesSchema namespace, so they
                            // are written with the fdt prefix declared on the root.
                            xmlschemapath.SetAttribute("busCategory", "x-schema:FDTDataTypesSchema.xml", schemapath.ProtocolId);
                            xmlschemapath.SetAttribute("path", "x-schema:FDTDataTypesSchema.xml", schemapath.Path);
                            xmlelem.AppendChild(xmlschemapath);
                        }
                    }
                }
            }

            // Device-Type-Information
            xmlelem = doc.CreateElement("DtmDeviceTypes");
            // Each DeviceTypeInfo appends its own content under DtmDeviceTypes.
            xmlroot = (XmlElement)xmlroot.AppendChild(xmlelem);

            foreach (DeviceTypeInfo DevInfo in DeviceTypes)
            {
                DevInfo.GetDeviceTypeInfo(doc, xmlelem);
            }

            // build xml string
            xml = doc.InnerXml;

            return xml;
		}
	}
}
