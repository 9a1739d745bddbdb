/*
 * Builds HART communication documents as XML text in the FDT HART schema, and reads the fields of
 * such documents back into transaction objects. The request builders use the module's bus address
 * and communication reference from CommModule. Transaction responses are read with XmlSeeker XPath
 * queries. Each builder is a chain of small helpers that return an empty string for a null
 * argument, so passing null drops that attribute or element from the output. The static response
 * and error builders need no instance and can be called without a connected module.
 */
using System;
using System.Xml;
using CWBaseDefinitions;
using System.Xml.XPath;
using System.Windows.Forms;

namespace CyleNor
{
    public class CWHARTXMLConverter : CWBaseXMLConverter
    {
        #region members
        /// <summary>
        /// Opening root element used by the connect-failure and failed-transaction frames. The
        /// other builders repeat the same literal inline, so a namespace change has to be made in
        /// both places.
        /// </summary>
        private const string _strXMLHARTCommunicationSchema =
                    @"<FDT xmlns=""x-schema:FDTHARTCommunicationSchema.xml"" xmlns:fdt=""x-schema:FDTDataTypesSchema.xml"">";

        /// <summary>
        /// The empty default tag still produces fdt:tag="" because the tag helper only checks for
        /// null. The null defaults make their helpers leave preambleCount, primaryMaster and
        /// longFrameRequired out entirely.
        /// </summary>
        private const string _strHARTDefaultTag = "";
        private const string _strHARTDefaultPreambleCount = null;
        private const string _strHARTDefaultPrimaryMaster = null;
        private const string _strHARTDefaultLongFrameRequired = null;
        /// <summary>
        /// Threshold used by BuildStatusElementFrame to split status values. Values 128 to 255
        /// become a CommunicationStatus element and 0 to 127 a CommandResponse element. For
        /// example, "130" gives CommunicationStatus and "5" gives CommandResponse.
        /// </summary>
        private const byte _cbyCommunicationStatusMask = 128;
        #endregion

        /// <summary>
        /// These getters return the same constants ConvertConnectResponse passes on success, so
        /// another frame can use identical defaults.
        /// </summary>
        public static string HartDefaultTag
        {
            get { return _strHARTDefaultTag; }
        }
        public static string HartDefaultPreambleCount
        {
            get { return _strHARTDefaultPreambleCount; }
        }
        public static string HartDefaultPrimaryMaster
        {
            get { return _strHARTDefaultPrimaryMaster; }
        }
        public static string HartDefaultLongFrameRequired
        {
            get { return _strHARTDefaultLongFrameRequired; }
        }

        #region Overrides
        public override string ProtocolId()
        {
            return BaseFunctions.GetCategoryGUID(BUSCATEGORIES.FDT_HART);
        }

        /// <summary>
        /// Sends an empty tag (emitted as fdt:tag=""), no preamble, primary master or long-frame
        /// attributes and no LongAddress element. The ShortAddress element carries the module's bus
        /// address converted to text.
        /// </summary>
        public override string ConnectRequest()
        {
			return BuildHARTConnectRequestFrame("", null, null, null, null, Convert.ToString(CommModule.BusAddress));
        }
        
        /// <summary>
        /// LongAddress must hold at least five bytes because the element builder reads indexes 0 to
        /// 4. Passing null gives the same frame as the parameterless overload.
        /// </summary>
        public string ConnectRequest(byte[] LongAddress)
        {
			return BuildHARTConnectRequestFrame("", null, null, null, LongAddress, Convert.ToString(CommModule.BusAddress));
        }

        /// <summary>
        /// A successful connect gives a ConnectResponse with the default tag and CInfo's
        /// communication reference; a failed one a noConnection communication error with an empty
        /// tag.
        /// </summary>
        public override string ConvertConnectResponse(bool bResult, BaseConnectInfo CInfo)
        {
            // Null is passed for both address arguments, so the success frame has no LongAddress
            // or ShortAddress element.
            if (bResult)
                return BuildHARTConnectResponseFrame(_strHARTDefaultTag, _strHARTDefaultPreambleCount, _strHARTDefaultPrimaryMaster, CInfo.CommRef, null, null);

            // This failure frame separates the declaration and root with CRLF, while the other
            // builders concatenate without line breaks.
            string sResult = "<?xml version=\"1.0\"?>\r\n" + _strXMLHARTCommunicationSchema + "\r\n";
            sResult += @"<fdt:CommunicationError communicationError=""noConnection"" tag=""""/>";
            sResult += @"</FDT>";

            return sResult;
        }

        public override string ConvertDisconnectResponse(bool bResult, BaseConnectInfo CInfo)
        {
            return "";
        }

        /// <summary>
        /// Uses the module's current communication reference. A null reference yields a bare
        /// DisconnectRequest element with no attribute.
        /// </summary>
        public override string DisconnectRequest()
        {
            return BuildHARTDisconnectRequestFrame(CommModule.CommunicationReference);
        }

        /// <summary>
        /// Builds exactly the same frame as the parameterless overload; nothing is read from TInfo.
        /// </summary>
        public virtual string DisconnectRequest(BaseTransactionInfo TInfo)
        {
            return BuildHARTDisconnectRequestFrame(CommModule.CommunicationReference);
        }

        /// <summary>
        /// A frame is built only when FieldbusFrameRequest is empty, so a frame the caller already
        /// set is sent unchanged. FieldbusFrameRequest must not be null, and TInfo must be a
        /// HARTTransactionInfo or the cast throws. An empty CommRef falls back to the module's
        /// reference, otherwise the transaction's own reference is used. The method returns true
        /// whenever it does not throw.
        /// </summary>
        public override bool ConvertTransactionRequest(BaseTransactionInfo TInfo)
        {
            HARTTransactionInfo transactionInfo = (HARTTransactionInfo)TInfo;

            if (transactionInfo.FieldbusFrameRequest.Length == 0)
            {
                if (transactionInfo.CommRef == "")
                {
                    transactionInfo.FieldbusFrameRequest = BuildHARTTransactionFrame(transactionInfo.Command, transactionInfo.DataRequest, CommModule.CommunicationReference);
                }
                else
                {
                    transactionInfo.FieldbusFrameRequest = BuildHARTTransactionFrame(transactionInfo.Command, transactionInfo.DataRequest, transactionInfo.CommRef);
                }
            }

           

            return true;
        }

        public override BaseTransactionInfo ConvertTransactionRequest(CWChannel channel, string invokeId, string strXMLDoc)
        {
            return null;
        }

        public override bool ConvertTransactionResponse(BaseTransactionInfo TInfo)
        {
            return true;
        }

        public virtual bool TransactionRequest(CWChannel Channel, string invokeId, long command, byte[] data)
        {
            bool bRequest = false;

            if (Channel != null )
            {
                this.BuildHARTTransactionFrame(command, data, CommModule.CommunicationReference);
            }

            return bRequest;
        }

        /// <summary>
        /// The error tag is given an empty tag, error code and descriptor. The result replaces any
        /// existing response frame on TInfo.
        /// </summary>
        public override bool ConvertFailedTransactionResponse(BaseTransactionInfo TInfo, COMMUNICATION_ERROR error)
        {
            TInfo.FieldbusFrameResponse = "<?xml version=\"1.0\"?>" + _strXMLHARTCommunicationSchema + GetCommErrorTag(error, "", "", "") + "</FDT>";

            return true;
        }

        /// <summary>
        /// Each field is written only when its node exists, so a missing CommandResponse or
        /// deviceStatus leaves the value from any earlier use in place. Exceptions are traced and
        /// the method returns false, but fields set before the failure keep their new values. For
        /// example, deviceStatus="300" makes Convert.ToByte throw OverflowException after
        /// DataResponse and CommandResponse were set, and before CommError is reset.
        /// </summary>
        public override bool ConvertIFdtCommunicationEvent_OnTransactionResponse(BaseTransactionInfo TBaseInfo)
        {
            HARTTransactionInfo TInfo = (HARTTransactionInfo)TBaseInfo;
            bool bConverted = false;

            try
            {
                string strByteArray = "";                
                XmlSeeker tracker = new XmlSeeker(TInfo.FieldbusFrameResponse);

                XmlNode node = tracker.SelectSingleNode("//x:FDT/x:DataExchangeResponse/fdt:CommunicationData/@byteArray");
                if (node != null)
                {
                    strByteArray = node.Value;
                }
                // With no byteArray attribute this converts an empty string.
                TInfo.DataResponse = BaseFunctions.ConvertStringToByteArray(strByteArray);

                node = tracker.SelectSingleNode("//x:FDT/x:DataExchangeResponse/x:Status/x:CommandResponse/@value");
                if (node != null)
                {
                    TInfo.CommandResponse = Convert.ToInt32(node.Value);
                }

                node = tracker.SelectSingleNode("//x:FDT/x:DataExchangeResponse/x:Status/@deviceStatus");
                if (node != null)
                {
                    TInfo.DeviceStatus = Convert.ToByte(node.Value);
                }

                // CommError is reset before the lookup, so a response without a CommunicationError
                // element counts as no error.
                TInfo.CommError = COMMUNICATION_ERROR.NONE;
                node = tracker.SelectSingleNode("//x:FDT/fdt:CommunicationError/@communicationError");
                if (node != null)
                {
                    // Matching is an exact, case-sensitive comparison. Any other string, including
                    // an empty attribute, maps to UNKNOWN_ERROR.
                    switch (node.InnerText)
                    {
                        case "abort":
                            TInfo.CommError = COMMUNICATION_ERROR.ABORT;
                            break;
                        case "busy":
                            TInfo.CommError = COMMUNICATION_ERROR.BUSY;
                            break;
                        case "invalidCommunicationReference":
                            TInfo.CommError = COMMUNICATION_ERROR.INVALID_COMMREF;
                            break;
                        case "noConnection":
                            TInfo.CommError = COMMUNICATION_ERROR.NO_CONNECTION;
                            break;
                        case "noParallelServices":
                            TInfo.CommError = COMMUNICATION_ERROR.NO_PARALLEL_SERVICE;
                            break;
                        case "noPendingRequest":
                            TInfo.CommError = COMMUNICATION_ERROR.NO_PENDING_REQUEST;
                            break;
                        case "timeout":
                            TInfo.CommError = COMMUNICATION_ERROR.TIMEOUT;
                            break;
                        case "dtmSpecific":
                            TInfo.CommError = COMMUNICATION_ERROR.DTM_SPECIFIC;
                            break;
                        default:
                            TInfo.CommError = COMMUNICATION_ERROR.UNKNOWN_ERROR;
                            break;
                    }
                }

                bConverted = true;
            }
            catch (Exception ex)
            {
                CommModule.Tracer.Exception(TRACE_MODULE.FDT, ex);
            }

            return bConverted;
        }

        /// <summary>
        /// Only a DataExchangeRequest directly under the FDT root is searched, so Connect or
        /// Disconnect documents return an empty string.
        /// </summary>
        public override string GetCommRefInTransaction(string strXMLTransactionDoc)
        {
            string strCommRef = "";

            XmlSeeker tracker = new XmlSeeker(strXMLTransactionDoc);

            XmlNode node = tracker.SelectSingleNode("//x:FDT/x:DataExchangeRequest/@communicationReference");
            if (node != null)
            {
                // InnerXml of an attribute node returns its text with markup escaped, so a
                // reference containing '&' comes back as "&amp;". An absent attribute gives "".
                strCommRef = node.InnerXml;
            }

            return strCommRef;
        }
        #endregion

        /// <summary>
        /// The command is written in decimal, so command 3 with reference "R1" opens with
        /// commandNumber="3" communicationReference="R1". A null reference concatenates as empty
        /// text, giving communicationReference="". The CommunicationData element is emitted whether
        /// or not data is null; only its byteArray value differs.
        /// </summary>
        public string BuildHARTTransactionFrame(long command, byte[] data, string communicationReference)
        {
            string strRequest = "<?xml version=\"1.0\"?>";
            strRequest += _strXMLHARTCommunicationSchema;
            strRequest += "<DataExchangeRequest commandNumber=\"" + Convert.ToString(command) + "\" communicationReference=\"" + communicationReference + "\">";

            if (data != null)
            {
                strRequest += "<fdt:CommunicationData byteArray=\"" + BaseFunctions.ConvertByteArrayToString(data) + "\"/>";
            }
                
            else
            {
                strRequest += "<fdt:CommunicationData byteArray=\"\"/>";
            }
                
            strRequest += "</DataExchangeRequest>";
            strRequest += "</FDT>";

            return strRequest;
        }

        #region Static Methods
        /// <summary>
        /// Null arguments drop their attribute or element. The order is fixed: tag, preambleCount,
        /// primaryMaster and communicationReference attributes, then the LongAddress and
        /// ShortAddress elements. The tag attribute carries the fdt prefix; the others have none.
        /// </summary>
        public static string BuildHARTConnectResponseFrame(string strTag, string strPreambleCount, string strPrimaryMaster, string strCommunicationReference, byte[] byLongAddress, string strShortAddress)
        {
            string strConnectResponseFrame = 
                "<?xml version=\"1.0\"?>"
                + "<FDT xmlns=\"x-schema:FDTHARTCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">" 
                + "<ConnectResponse"
                + BuildHARTTagAttributeFrame(strTag)
                + BuildHARTPreambleCountAttributeFrame(strPreambleCount)
                + BuildHARTPrimaryMasterAttributeFrame(strPrimaryMaster)
                + BuildHARTCommunicationReferenceAttributeFrame(strCommunicationReference)
                + ">"
                + BuildHARTLongAddressElementFrame(byLongAddress)
                + BuildHARTShortAddressElementFrame(strShortAddress)
                + "</ConnectResponse>"
                + "</FDT>";

            return strConnectResponseFrame;
        }

        /// <summary>
        /// A null reference yields a DisconnectResponse element with no attributes.
        /// </summary>
        public static string BuildHARTDisconnectResponseFrame(string strCommunicationReference)
        {
            string strDisconnectResponseFrame =
                "<?xml version=\"1.0\"?>"
                + "<FDT xmlns=\"x-schema:FDTHARTCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">"
                + "<DisconnectResponse"
                + BuildHARTCommunicationReferenceAttributeFrame(strCommunicationReference)
                + ">"
                + "</DisconnectResponse>"
                + "</FDT>";

            return strDisconnectResponseFrame;
        }

        /// <summary>
        /// strValue must be decimal text from 0 to 255 because BuildStatusElementFrame parses it.
        /// Otherwise FormatException or OverflowException propagates from here. A null strValue
        /// parses as 0 but then produces an empty Status element.
        /// </summary>
        public static string BuildHARTDataExchangeResponseFrame(string strCommandNumber, string strCommunicationReference, string strByteArray, string strDeviceStatus, string strValue)
        {
            string strDataExchangeResponseFrame =
                "<?xml version=\"1.0\"?>"
                + "<FDT xmlns=\"x-schema:FDTHARTCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">"
                + "<DataExchangeResponse"
                + BuildHARTCommandNumberAttributeFrame(strCommandNumber)
                + BuildHARTCommunicationReferenceAttributeFrame(strCommunicationReference)
                + ">"
                + CWBaseXMLConverter.BuildCommunicationDataElementFrame(strByteArray)
                + BuildStatusElementFrame(strDeviceStatus, strValue)
                + "</DataExchangeResponse>"
                + "</FDT>";

            return strDataExchangeResponseFrame;
        }

        /// <summary>
        /// Wraps the shared error tag in a complete FDT document with the HART root.
        /// </summary>
        public static string BuildHARTCommunicationErrorElementFrame(COMMUNICATION_ERROR eCommunicationError, string strTag, string strErrorCode, string strDescriptor)
        {
            string strPROFIBUSCommunicationErrorElementFrame =
                "<?xml version=\"1.0\"?>"
                + "<FDT xmlns=\"x-schema:FDTHARTCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">"
                + GetCommErrorTag(eCommunicationError, strTag, strErrorCode, strDescriptor)
                + "</FDT>";

            return strPROFIBUSCommunicationErrorElementFrame;
        }

        /// <summary>
        /// Builds an Abort element whose only content is the optional communicationReference
        /// attribute.
        /// </summary>
        public static string BuildHARTAbortElementFrame(string sCommRef)
        {
            string strPROFIBUSAbortElementFrame =
                "<?xml version=\"1.0\"?>"
                + "<FDT xmlns=\"x-schema:FDTHARTCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">"
                + "<Abort" + BuildHARTCommunicationReferenceAttributeFrame(sCommRef) + ">"
                + "</Abort>"
                + "</FDT>";

            return strPROFIBUSAbortElementFrame;
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Attribute order is tag, preambleCount, primaryMaster, longFrameRequired; the LongAddress
        /// element precedes ShortAddress.
        /// </summary>
        private string BuildHARTConnectRequestFrame(string strTag, string strPreambleCount, string strPrimaryMaster, string strLongFrameRequired, byte[] byLongAddress, string strShortAddress)
        {
            string strConnectRequestFrame =
                "<?xml version=\"1.0\"?>"
                + "<FDT xmlns=\"x-schema:FDTHARTCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">"
                + "<ConnectRequest"
                + BuildHARTTagAttributeFrame(strTag)
                + BuildHARTPreambleCountAttributeFrame(strPreambleCount)
                + BuildHARTPrimaryMasterAttributeFrame(strPrimaryMaster)
                + BuildHARTLongFrameRequiredAttributeFrame(strLongFrameRequired)
                + ">"
                + BuildHARTLongAddressElementFrame(byLongAddress)
                + BuildHARTShortAddressElementFrame(strShortAddress)
                + "</ConnectRequest>"
                + "</FDT>";

            return strConnectRequestFrame;
        }

        private string BuildHARTDisconnectRequestFrame(string strCommunicationReference)
        {
            string strDisconnectRequestFrame =
                "<?xml version=\"1.0\"?>"
                + "<FDT xmlns=\"x-schema:FDTHARTCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">"
                + "<DisconnectRequest"
                + BuildHARTCommunicationReferenceAttributeFrame(strCommunicationReference)
                + ">"
                + "</DisconnectRequest>"
                + "</FDT>";

            return strDisconnectRequestFrame;
        }
        
        /// <summary>
        /// Exactly bytes 0 to 4 are read, and any bytes past index 4 are ignored. Each byte is
        /// appended as decimal text, so {0x26, 0x0A, ...} gives manufacturerId="38"
        /// deviceTypeId="10". An array shorter than five throws IndexOutOfRangeException.
        /// </summary>
        private static string BuildHARTLongAddressElementFrame(byte[] byLongAddress)
        {
            string strLongAddressElementFrame = "";

            if (byLongAddress != null)
            {
                strLongAddressElementFrame =
                    "<LongAddress manufacturerId=\"" + byLongAddress[0]
                    + "\" deviceTypeId=\"" + byLongAddress[1]
                    + "\" address1=\"" + byLongAddress[2]
                    + "\" address2=\"" + byLongAddress[3]
                    + "\" address3=\"" + byLongAddress[4]
                + "\"/>";
            }

            return strLongAddressElementFrame;
        }

        /// <summary>
        /// Only null suppresses the element; an empty string still yields shortAddress="".
        /// </summary>
        private static string BuildHARTShortAddressElementFrame(string strShortAddress)
        {
            string strShortAddressElementFrame = "";

            if (strShortAddress != null)
            {
                strShortAddressElementFrame = "<ShortAddress shortAddress=\"" + strShortAddress + "\"/>";
            }

            return strShortAddressElementFrame;
        }

        /// <summary>
        /// An empty tag is not null, which is how the default tag ends up in the output as
        /// fdt:tag="".
        /// </summary>
        private static string BuildHARTTagAttributeFrame(string strTag)
        {
            string strTagAttribute = "";

            if (strTag != null)
            {
                strTagAttribute = " fdt:tag=\"" + strTag + "\"";
            }

            return strTagAttribute;
        }

        private static string BuildHARTPreambleCountAttributeFrame(string strPreambleCount)
        {
            string strPreambleCountAttribute = "";

            if (strPreambleCount != null)
            {
                strPreambleCountAttribute = " preambleCount=\"" + strPreambleCount + "\"";
            }

            return strPreambleCountAttribute;
        }

        private static string BuildHARTPrimaryMasterAttributeFrame(string strPrimaryMaster)
        {
            string strPrimaryMasterAttribute = "";

            if (strPrimaryMaster != null)
            {
                strPrimaryMasterAttribute = " primaryMaster=\"" + strPrimaryMaster + "\"";
            }

            return strPrimaryMasterAttribute;
        }

        private static string BuildHARTLongFrameRequiredAttributeFrame(string strLongFrameRequired)
        {
            string strLongFrameRequiredAttribute = "";

            if (strLongFrameRequired != null)
            {
                strLongFrameRequiredAttribute = " longFrameRequired=\"" + strLongFrameRequired + "\"";
            }

            return strLongFrameRequiredAttribute;
        }

        /// <summary>
        /// Shared by the connect response, disconnect, data exchange and abort builders. The
        /// reference is inserted exactly as given between quotes.
        /// </summary>
        private static string BuildHARTCommunicationReferenceAttributeFrame(string strCommunicationReference)
        {
            string strCommunicationReferenceAttribute = "";

            if (strCommunicationReference != null)
            {
                strCommunicationReferenceAttribute = " communicationReference=\"" + strCommunicationReference + "\"";
            }

            return strCommunicationReferenceAttribute;
        }

        private static string BuildHARTCommandNumberAttributeFrame(string strCommandNumber)
        {
            string strCommandNumberAttribute = "";

            if (strCommandNumber != null)
            {
                strCommandNumberAttribute = " commandNumber=\"" + strCommandNumber + "\"";
            }

            return strCommandNumberAttribute;
        }

        /// <summary>
        /// The deviceStatus attribute is optional, but strValue is always parsed as base-10 text.
        /// Convert.ToByte returns 0 for null, which selects the CommandResponse branch. That helper
        /// then returns empty for null, leaving &lt;Status&gt;&lt;/Status&gt;.
        /// </summary>
        private static string BuildStatusElementFrame(string strDeviceStatus, string strValue)
        {
            string strStatusElementFrame = "<Status" + BuildDeviceStatusAttributeFrame(strDeviceStatus) + ">";

            if (Convert.ToByte(strValue, 10) >= _cbyCommunicationStatusMask)
            {
                strStatusElementFrame += BuildCommunicationStatusElementFrame(strValue);
            }
            else
            {
                strStatusElementFrame += BuildCommandResponseElementFrame(strValue);
            }
            
            strStatusElementFrame += "</Status>";

            return strStatusElementFrame;
        }

        private static string BuildDeviceStatusAttributeFrame(string strDeviceStatus)
        {
            string strDeviceStatusAttribute = "";

            if (strDeviceStatus != null)
            {
                strDeviceStatusAttribute = " deviceStatus=\"" + strDeviceStatus + "\"";
            }

            return strDeviceStatusAttribute;
        }

        /// <summary>
        /// Within BuildStatusElementFrame a null never reaches this helper, because null parses as
        /// 0 and takes the other branch.
        /// </summary>
        private static string BuildCommunicationStatusElementFrame(string strValue)
        {
            string strCommunicationStatusElementFrame = "";

            if (strValue != null)
            {
                strCommunicationStatusElementFrame = "<CommunicationStatus value=\"" + strValue + "\"/>";
            }

            return strCommunicationStatusElementFrame;
        }

        /// <summary>
        /// Returns an empty string for null, which is the only way BuildStatusElementFrame produces
        /// an empty Status element.
        /// </summary>
        private static string BuildCommandResponseElementFrame(string strValue)
        {
            string strCommandResponseElementFrame = "";

            if (strValue != null)
            {
                strCommandResponseElementFrame = "<CommandResponse value=\"" + strValue + "\"/>";
            }

            return strCommandResponseElementFrame;
        }
        #endregion
    }
}
