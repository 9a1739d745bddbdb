/*
 * Keeps the parameter XML of a child DTM as a parsed document so its FDT tag, PD tag, node id and
 * slave address can be read and rewritten in place. The constructor only stores the text, tracer
 * and paths. Validate parses the text, builds the namespace manager and checks the document
 * against the parameter schema. Every property goes through GetValue and SetValue, which use the
 * document and manager that Validate creates, so Validate must run first. The edited document is
 * then reached through the XmlDocument property.
 */
namespace MineLinDTM
{
    #region using statements

    using System;
    using System.Xml;

    using CWBaseDefinitions;
    using CyleNor;

    #endregion

    /// <summary>
    /// The FDT parameter document of a child DTM (its GetParameters answer), read and changed in
    /// place: FDT tag, PD tag and bus address (FF node id, or the slave address).
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    internal class XmlFFParameters
    {
        /// <summary>
        /// Attribute path of the FDT tag. Validate also refuses a document that lacks it.
        /// </summary>
        private const string _cstrDtmDeviceTag = "x:FDT/x:DtmDevice/@fdt:tag";

        private const string _cstrSlaveAddress            = "x:FDT/x:DtmDevice/x:BusInformation/x:SlaveAddress";
        private const string _cstrSlaveAddressAttr        = "x:FDT/x:DtmDevice/x:BusInformation/x:SlaveAddress/@slaveAddress";
        
        private const string _cstrUserDefinedBus          = "x:FDT/x:DtmDevice/x:BusInformation/x:UserDefinedBus";
        private const string _cstrAddressAssigPath        = "x:FDT/x:DtmDevice/x:BusInformation/x:UserDefinedBus/ffmanage:ListOfH1NmaVfds/ffmanage:H1NmaVfd/ffmanage:SMIB/ffmanage:AddressAssignment";
        private const string _cstrFFTypesPDTag            = "x:FDT/x:DtmDevice/x:BusInformation/x:UserDefinedBus/ffmanage:ListOfH1NmaVfds/ffmanage:H1NmaVfd/ffmanage:SMIB/ffmanage:AddressAssignment/fftypes:PdTag";
        /// <summary>
        /// The PD tag and the node id sit under the SMIB and NMIB of whichever H1NmaVfd comes first
        /// in document order, since SelectSingleNode returns only the first match.
        /// </summary>
        private const string _cstrFFTypesPDTagAttr        = "x:FDT/x:DtmDevice/x:BusInformation/x:UserDefinedBus/ffmanage:ListOfH1NmaVfds/ffmanage:H1NmaVfd/ffmanage:SMIB/ffmanage:AddressAssignment/fftypes:PdTag/@fdt:tag";
        private const string _cstrThisNode                = "x:FDT/x:DtmDevice/x:BusInformation/x:UserDefinedBus/ffmanage:ListOfH1NmaVfds/ffmanage:H1NmaVfd/ffmanage:NMIB/ffmanage:DlmeBasic/ffmanage:DlmeBasicInfo/ffmanage:ThisNode";
        private const string _cstrThisNodeAttr            = "x:FDT/x:DtmDevice/x:BusInformation/x:UserDefinedBus/ffmanage:ListOfH1NmaVfds/ffmanage:H1NmaVfd/ffmanage:NMIB/ffmanage:DlmeBasic/ffmanage:DlmeBasicInfo/ffmanage:ThisNode/@thisNode";
        private const string _cstrDTMParameterSchema = "DTMParameterSchema.xml";

        private string _strXml;
        private CWTracer _Tracer;
        private string _strSchemaPath;
        private string _strDataPath;
        private XmlDocument _XmlDocument;
        private XmlNamespaceManager _NsManager;

        /// <summary>
        /// Nothing is parsed here, so a malformed string only shows up when Validate runs.
        /// </summary>
        public XmlFFParameters(string strXml, CWTracer Tracer, string strSchemaPath, string strDataPath)
        {
            _strXml = strXml;
            _Tracer = Tracer;
            _strSchemaPath = strSchemaPath;
            _strDataPath = strDataPath;
        }

        /// <summary>
        /// Loads the document and validates it against the FDT parameter schema of the schema or
        /// data path. A valid document must name the device's FDT tag.
        /// </summary>
        public bool Validate()
        {
            try
            {
                _XmlDocument = new XmlDocument();
                _XmlDocument.LoadXml(_strXml);
                // All path constants use the x, fdt, ffmanage and fftypes prefixes, which resolve
                // only through this manager. Every query therefore depends on what it is filled
                // with from the root element.
                _NsManager = new XmlNamespaceManager(_XmlDocument.NameTable);
                BaseFunctions.InitializeXMLNSManager(ref _NsManager, _XmlDocument.DocumentElement);

                XmlValidater validater = new XmlValidater();
                validater.Initialize(_strSchemaPath, _strDataPath);
                validater.AddSchema("x-schema:" + _cstrDTMParameterSchema, _cstrDTMParameterSchema);
                // The && short-circuits, so the tag attribute is only looked up once the schema
                // check passes. A document that passes the schema but lacks the tag is still
                // refused.
                return validater.Validate(_XmlDocument.DocumentElement.OuterXml)
                    && _XmlDocument.SelectSingleNode(_cstrDtmDeviceTag, _NsManager) != null;
            }
            catch (Exception ex)
            {
                _Tracer.Exception(TRACE_MODULE.SDK, ex);
                return false;
            }
        }

        public XmlDocument XmlDocument
        { get { return _XmlDocument; } }

        public string FDTTag
        { get { return GetValue(_cstrDtmDeviceTag); } set { SetValue(_cstrDtmDeviceTag, value); } }

        /// <summary>
        /// Write-only. The attribute must already exist, as for every setter here.
        /// </summary>
        public string PDTag
        { set { SetValue(_cstrFFTypesPDTagAttr, value); } }

        /// <summary>The FF node address, null when the document has none.</summary>
        public string NodeID
        { get { return GetValue(_cstrThisNodeAttr); } set { SetValue(_cstrThisNodeAttr, value); } }

        /// <summary>The slave address, null when the document has none.</summary>
        public string SlaveAddress
        { get { return GetValue(_cstrSlaveAddressAttr); } set { SetValue(_cstrSlaveAddressAttr, value); } }

        private string GetValue(string strXPath)
        {
            XmlNode node = _XmlDocument.SelectSingleNode(strXPath, _NsManager);
            // Every path used yields an attribute, so the result is its text. Null means the
            // attribute is missing, not empty.
            return (node != null) ? node.Value : null;
        }

        /// <summary>
        /// Throws when the document has no such attribute.
        /// </summary>
        private void SetValue(string strXPath, string strValue)
        {
            // Only the loaded document changes. The string kept in _strXml stays as it was.
            _XmlDocument.SelectSingleNode(strXPath, _NsManager).Value = strValue;
        }
    }
}
