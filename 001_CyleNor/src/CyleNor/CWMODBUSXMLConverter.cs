/*
 * Translates between ModBus transaction objects and FDT XML documents in both directions. Outgoing
 * connect, disconnect, transaction and abort documents are built by string concatenation under one
 * FDT root. Incoming request and response documents are read through XmlSeeker, using paths with
 * the x: and fdt: prefixes. A transaction request document is parsed into a ModBusTransactionInfo,
 * and one of three frame builders, chosen by command type, fills in its frame text. A reply
 * document later has its data and error codes copied back onto the same object. The builders and
 * the response parser take element names from GetCommandTypeFragment, so the names written and
 * read stay in step.
 */
using System;
using System.Xml;


using System.Windows.Forms;

using CWBaseDefinitions;

namespace CyleNor
{
    /// <summary>
    /// Overrides the CWBaseXMLConverter members for the ModBus communication schema and declares no
    /// fields of its own, so its state comes from the base class's CommModule and from the
    /// transaction objects passed in.
    /// </summary>
    public class CWMODBUSXMLConverter : CWBaseXMLConverter  
    {
        public CWMODBUSXMLConverter()
        {
        }



        //////////////////////////////////////////////////////////////
        /// Retrieves the Protocol Id
        public override string ProtocolId()
        {
            // Returns a constant string, so every instance reports the same identifier.
            return ("700EDD89-FA39-4417-8EAD-EF92B28CE192");
        }


        // Functions that Manage Application Requests.
        //////////////////////////////////////////////////////////////
        /// Builds the FDT connect request
        public override string ConnectRequest()
        {
            string xmlRequest = "<?xml version=\"1.0\"?>";
            xmlRequest += "<FDT xmlns=\"x-schema:FDTModBusCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">";
            xmlRequest += "<ConnectRequest fdt:tag=\"        \">";
            // BusAddress is read from CommModule each time this runs and written in decimal by
            // Convert.ToString.
            xmlRequest += "<ModbusAddress modbusAddress=\"" + System.Convert.ToString(CommModule.BusAddress) + "\"/>";
            xmlRequest += "</ConnectRequest>";
            xmlRequest += "</FDT>";
            return xmlRequest;
        }

        //////////////////////////////////////////////////////////////
		/// Builds the FDT disconnect request
        public override string DisconnectRequest()
        {
            string xmlRequest = "<?xml version=\"1.0\"?>";
            xmlRequest += "<FDT xmlns=\"x-schema:FDTModBusCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">";
            // The connection is named by CommModule.CommunicationReference, the same reference
            // that ConvertTransactionRequest puts into built request frames.
            xmlRequest += "<DisconnectRequest communicationReference=\"" + CommModule.CommunicationReference + "\"/>";
            xmlRequest += "</FDT>";
            return xmlRequest;
        }

        //////////////////////////////////////////////////////////////
		/// Converts BaseConnectInfo to FDT_CONNECT_RESPONSE
        public override string ConvertConnectResponse(bool bResult, BaseConnectInfo CInfo)
        {
            string strXMLResponse;

            // On success the reply carries CInfo.CommRef as the communication reference. On
            // failure a noConnection CommunicationError is returned instead and CInfo is not read,
            // so it may be null on that path.
            if (bResult)
            {
                strXMLResponse = "<?xml version=\"1.0\"?>\r\n<FDT xmlns=\"x-schema:FDTModBusCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">\r\n";
                strXMLResponse = strXMLResponse + "<ConnectResponse fdt:tag=\"\" communicationReference=\"" + CInfo.CommRef + "\">";
                strXMLResponse += "</ConnectResponse>";
                strXMLResponse += "</FDT>";
            }
            else
            {
                strXMLResponse = "<?xml version=\"1.0\"?>\r\n<FDT xmlns=\"x-schema:FDTModBusCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">\r\n";
                strXMLResponse += "<fdt:CommunicationError communicationError=\"noConnection\" tag=\"\"/>";
                strXMLResponse += "</FDT>";
            }
            return (strXMLResponse);
        }

        //////////////////////////////////////////////////////////////
		/// Converts BaseConnectInfo to FDT_DISCONNECT_RESPONSE
        public override string ConvertDisconnectResponse(bool bResult, BaseConnectInfo CInfo)
        {
            string strXMLResponse;

            // Neither branch reads CInfo; only bResult decides between an empty DisconnectResponse
            // and a noConnection CommunicationError.
            if (bResult)
            {
                strXMLResponse = "<?xml version=\"1.0\"?>\r\n<FDT xmlns=\"x-schema:FDTModBusCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">\r\n";
                strXMLResponse += "<DisconnectResponse fdt:tag=\"\">";
                strXMLResponse += "</DisconnectResponse>";
                strXMLResponse += "</FDT>";
            }
            else
            {
                strXMLResponse = "<?xml version=\"1.0\"?>\r\n<FDT xmlns=\"x-schema:FDTModBusCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">\r\n";
                strXMLResponse += "<fdt:CommunicationError communicationError=\"noConnection\" tag=\"\"/>";
                strXMLResponse += "</FDT>";
            }
            return (strXMLResponse);
        }

        /// Converts BaseTransactionInfo to FDT_TRANSACTION_INFO
        public override bool ConvertTransactionRequest(BaseTransactionInfo TInfo)
        {
            bool bReturn = false;

            // A frame is built only when FieldbusFrameRequest is empty, so a request that already
            // carries frame text is left untouched. TInfo and its FieldbusFrameRequest must be
            // non-null, and the cast below throws InvalidCastException unless TInfo is a
            // ModBusTransactionInfo.
            if (TInfo.FieldbusFrameRequest.Length == 0)
            {
                ModBusTransactionInfo MInfo = (ModBusTransactionInfo)TInfo;
                // MEI and diagnostic commands have their own builders because they carry a MEI
                // type or sub-function instead of a register start and quantity. Every other
                // command, USER_DEFINED included, uses the register form. The reference comes from
                // CommModule, not from the transaction's ContextInfo.
                switch (MInfo.ModbusCommandType)
                {
                    case MODBUS_COMMAND.ENCAPSULATED_INTERFACE_TRANSPORT:
                        MInfo.FieldbusFrameRequest = BuildModBusTransactionMEIFrame(MInfo.ModbusCommandType, true, MInfo.ModbusAddress, MInfo.MEIType, MInfo.DataRequest, MInfo.ModbusErrorCode, MInfo.ModbusExceptionCode, CommModule.CommunicationReference);
                        break;
                    case MODBUS_COMMAND.DIAGNOSTIC:
                        MInfo.FieldbusFrameRequest = BuildModBusTransactionDiagnosticFrame(MInfo.ModbusCommandType, true, MInfo.ModbusAddress, MInfo.SubFunction, MInfo.DataRequest, MInfo.ModbusErrorCode, MInfo.ModbusExceptionCode, CommModule.CommunicationReference);
                        break;
                    default:
                        MInfo.FieldbusFrameRequest = BuildModBusTransactionFrame(MInfo.ModbusCommandType, true, MInfo.ModbusAddress, MInfo.StartingAddress, MInfo.Quantity, MInfo.DataRequest, MInfo.ModbusErrorCode, MInfo.ModbusExceptionCode, CommModule.CommunicationReference);
                        break;
                }
            }

            // Set unconditionally, so the method returns true whether or not a frame was built.
            bReturn = true;

            return bReturn;
        }


        /// Converts FDT_TRANSACTION_INFO to BaseTransactionInfo
        public override BaseTransactionInfo ConvertTransactionRequest(CWChannel channel, string invokeId, string strXMLDoc)
        {
            // Each field starts at zero, empty or null and keeps that value when its attribute is
            // absent, so a missing attribute gives a zero in the resulting transaction rather than
            // an error.
            ModBusTransactionInfo MInfo = null;
            string strRequestTag = "";
            MODBUS_COMMAND commandType = MODBUS_COMMAND.UNDEFINED;
            System.Byte modusAddress = 0;
            UInt16 startingAddress = 0;
            UInt16 quantity = 0;
            string commRef = "";
            byte[] data = null;
            UInt16 errorCode = 0;
            byte exceptionCode = 0;
            byte meiType = 0;
            UInt16 subFunction = 0;

            // The request kind is the first of the seven element names below that is found under
            // the FDT root, tried in order. Only these seven are recognized; if none matches,
            // commandType stays UNDEFINED and the method returns null.
            XmlSeeker FDTDoc = new XmlSeeker(strXMLDoc);
            System.Xml.XmlNode FDTNode;

            //Detect MODBUS REQUEST Type
            if ((FDTNode = FDTDoc.SelectSingleNode("//x:FDT/x:ReadHoldingRegisterRequest")) != null)
            {
                commandType = MODBUS_COMMAND.READ_HOLDING_REGISTER;
                strRequestTag = "x:ReadHoldingRegisterRequest";
            }
            else if ((FDTNode = FDTDoc.SelectSingleNode("//x:FDT/x:ReadInputRegisterRequest")) != null)
            {
                commandType = MODBUS_COMMAND.READ_INPUT_REGISTER;
                strRequestTag = "x:ReadInputRegisterRequest";
            }
            else if ((FDTNode = FDTDoc.SelectSingleNode("//x:FDT/x:WriteSingleRegisterRequest")) != null)
            {
                commandType = MODBUS_COMMAND.WRITE_SINGLE_REGISTER;
                strRequestTag = "x:WriteSingleRegisterRequest";
            }
            else if ((FDTNode = FDTDoc.SelectSingleNode("//x:FDT/x:WriteMultipleRegisterRequest")) != null)
            {
                commandType = MODBUS_COMMAND.WRITE_MULTIPLE_REGISTER;
                strRequestTag = "x:WriteMultipleRegisterRequest";
            }
            else if ((FDTNode = FDTDoc.SelectSingleNode("//x:FDT/x:EncapsulatedInterfaceTransportRequest")) != null)
            {
                commandType = MODBUS_COMMAND.ENCAPSULATED_INTERFACE_TRANSPORT;
                strRequestTag = "x:EncapsulatedInterfaceTransportRequest";
            }
            else if ((FDTNode = FDTDoc.SelectSingleNode("//x:FDT/x:DiagnosticRequest")) != null)
            {
                commandType = MODBUS_COMMAND.DIAGNOSTIC;
                strRequestTag = "x:DiagnosticRequest";
            }
            else if ((FDTNode = FDTDoc.SelectSingleNode("//x:FDT/x:UserDefinedRequest")) != null)
            {
                commandType = MODBUS_COMMAND.USER_DEFINED;
                strRequestTag = "x:UserDefinedRequest";
            }

            if (commandType != MODBUS_COMMAND.UNDEFINED)
            {
                // The matched element name is reused in every attribute path; for
                // ReadHoldingRegisterRequest the reference is read from
                // //x:FDT/x:ReadHoldingRegisterRequest/@communicationReference.
                FDTNode = FDTDoc.SelectSingleNode("//x:FDT/" + strRequestTag + "/@communicationReference");
                if (FDTNode != null)
                {
                    commRef = FDTNode.InnerXml;
                }

                FDTNode = FDTDoc.SelectSingleNode("//x:FDT/" + strRequestTag + "/@modbusAddress");
                if (FDTNode != null)
                {
                    // Numeric attributes are parsed as base-10 text, matching the decimal output
                    // of the frame builders. A value out of range for the target type, such as
                    // modbusAddress 300 for a byte, makes Convert throw OverflowException, and
                    // nothing in this method catches it.
                    modusAddress = System.Convert.ToByte(FDTNode.InnerXml, 10);
                }

                FDTNode = FDTDoc.SelectSingleNode("//x:FDT/" + strRequestTag + "/@modbusRegisterStart");
                if (FDTNode != null)
                {
                    startingAddress = System.Convert.ToUInt16(FDTNode.InnerXml, 10);
                }

                FDTNode = FDTDoc.SelectSingleNode("//x:FDT/" + strRequestTag + "/@modbusRegisterQuantity");
                if (FDTNode != null)
                {
                    quantity = System.Convert.ToUInt16(FDTNode.InnerXml, 10);
                }
                FDTNode = FDTDoc.SelectSingleNode("//x:FDT/" + strRequestTag + "/@modbusMEIType");
                if (FDTNode != null)
                {
                    meiType = System.Convert.ToByte(FDTNode.InnerXml, 10);
                }
                FDTNode = FDTDoc.SelectSingleNode("//x:FDT/" + strRequestTag + "/@modbusSubFunction");
                if (FDTNode != null)
                {
                    subFunction = System.Convert.ToUInt16(FDTNode.InnerXml, 10);
                }
                FDTNode = FDTDoc.SelectSingleNode("//x:FDT/" + strRequestTag + "/fdt:CommunicationData/@byteArray");
                if (FDTNode != null)
                {
                    // BaseFunctions.ConvertStringToByteArray turns the byteArray text into bytes;
                    // without the element, data stays null.
                    data = BaseFunctions.ConvertStringToByteArray(FDTNode.InnerXml);
                }

                FDTNode = FDTDoc.SelectSingleNode("//x:FDT/" + strRequestTag + "/x:CommunicationError/@errorCode");
                if (FDTNode != null)
                {
                    // Error and exception codes are parsed with XmlConvert rather than Convert.
                    // They are looked up under the x: prefix, while the data element uses fdt:.
                    errorCode = System.Xml.XmlConvert.ToUInt16(FDTNode.InnerXml);
                }

                FDTNode = FDTDoc.SelectSingleNode("//x:FDT/" + strRequestTag + "/x:CommunicationError/@exceptionCode");
                if (FDTNode != null)
                {
                    exceptionCode = System.Xml.XmlConvert.ToByte(FDTNode.InnerXml);
                }

                // The MEI and diagnostic constructors take the same shape and differ only in the
                // third argument's type: meiType is a byte and subFunction a UInt16, so changing
                // either variable's type would select the other constructor. Example:
                // ReadHoldingRegisterRequest with modbusAddress 17, modbusRegisterStart 100 and
                // modbusRegisterQuantity 2 takes the default branch and yields
                // READ_HOLDING_REGISTER, address 17, start 100, quantity 2.
                switch (commandType)
                {
                    case MODBUS_COMMAND.ENCAPSULATED_INTERFACE_TRANSPORT:
                        MInfo = new ModBusTransactionInfo(channel, modusAddress, meiType, data, new BaseContextInfo(invokeId, commRef));
                        break;
                    case MODBUS_COMMAND.DIAGNOSTIC:
                        MInfo = new ModBusTransactionInfo(channel, modusAddress, subFunction, data, new BaseContextInfo(invokeId, commRef));
                        break;
                    default:
                        MInfo = new ModBusTransactionInfo(channel, commandType, modusAddress, startingAddress, quantity, data, new BaseContextInfo(invokeId, commRef));
                        break;
                }
                // The constructors reset both codes to zero, so the parsed values must be applied
                // afterwards.
                MInfo.ModbusErrorCode = errorCode;
                MInfo.ModbusExceptionCode = exceptionCode;

            }

            return MInfo;
        }

        //////////////////////////////////////////////////////////////
		/// Converts BaseTransactionInfo to FDT_TRANSACTION_INFO
        public override bool ConvertTransactionResponse(BaseTransactionInfo TInfo)
        {
            bool bReturn = false;

            // Mirrors the request variant. A response frame is built only when
            // FieldbusFrameResponse is empty, using DataResponse and the reference from the
            // transaction's ContextInfo.CommRef rather than CommModule. The method returns true in
            // every case.
            if (TInfo.FieldbusFrameResponse.Length == 0)
            {
                ModBusTransactionInfo MInfo = (ModBusTransactionInfo)TInfo;
                switch (MInfo.ModbusCommandType)
                {
                    case MODBUS_COMMAND.ENCAPSULATED_INTERFACE_TRANSPORT:
                        MInfo.FieldbusFrameResponse = BuildModBusTransactionMEIFrame(MInfo.ModbusCommandType, false, MInfo.ModbusAddress, MInfo.MEIType, MInfo.DataResponse, MInfo.ModbusErrorCode, MInfo.ModbusExceptionCode, MInfo.ContextInfo.CommRef);
                        break;
                    case MODBUS_COMMAND.DIAGNOSTIC:
                        MInfo.FieldbusFrameResponse = BuildModBusTransactionDiagnosticFrame(MInfo.ModbusCommandType, false, MInfo.ModbusAddress, MInfo.SubFunction, MInfo.DataResponse, MInfo.ModbusErrorCode, MInfo.ModbusExceptionCode, MInfo.ContextInfo.CommRef);
                        break;
                    default:
                        MInfo.FieldbusFrameResponse = BuildModBusTransactionFrame(MInfo.ModbusCommandType, false, MInfo.ModbusAddress, MInfo.StartingAddress, MInfo.Quantity, MInfo.DataResponse, MInfo.ModbusErrorCode, MInfo.ModbusExceptionCode, MInfo.ContextInfo.CommRef);
                        break;
                }
            }

            bReturn = true;

            return bReturn;
        }
        // This function uses the Protocol Abort Codes
        public override bool ConvertFailedTransactionResponse(BaseTransactionInfo TInfo, CWBaseDefinitions.COMMUNICATION_ERROR error)
        {
            // Replaces any existing response frame with an FDT document holding only the tag from
            // the base class's GetCommErrorTag, with empty strings for its other three arguments.
            // Returns true in every case.
            TInfo.FieldbusFrameResponse = "<?xml version=\"1.0\"?><FDT xmlns=\"x-schema:FDTModBusCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">" + CWBaseXMLConverter.GetCommErrorTag(error, "", "", "") + "</FDT>";

            return (true);
        }
        /// Called when CWCCommunicationManager receives a response from the communication module,
        /// so the protocol converter must parse and maintain the transaction information updated
        public override bool ConvertIFdtCommunicationEvent_OnTransactionResponse(BaseTransactionInfo TBaseInfo)
        {
            bool bReturn = false;

            // The cast requires a ModBusTransactionInfo. It sits outside the try block, so a wrong
            // type throws to the caller instead of yielding false.
            ModBusTransactionInfo MInfo = (ModBusTransactionInfo)TBaseInfo;
            // The element looked for depends on the stored command type; WRITE_SINGLE_REGISTER
            // gives x:WriteSingleRegisterResponse, so a reply element with any other name leaves
            // every field unchanged.
            string strTransactionTag = "x:" + GetCommandTypeFragment(MInfo.ModbusCommandType) + "Response";

            try
            {
                // Only fields whose nodes are present are overwritten, so a reply without
                // CommunicationData keeps the previous DataResponse. Any exception while parsing
                // is swallowed and the method returns false.
                XmlSeeker FDTDoc = new XmlSeeker(MInfo.FieldbusFrameResponse);

                System.Xml.XmlNode FDTNode = FDTDoc.SelectSingleNode("//x:FDT/" + strTransactionTag + "/fdt:CommunicationData/@byteArray");
                if (FDTNode != null)
                {
                    MInfo.DataResponse = CWBaseDefinitions.BaseFunctions.ConvertStringToByteArray(FDTNode.InnerText);
                }
                FDTNode = FDTDoc.SelectSingleNode("//x:FDT/" + strTransactionTag + "/x:CommunicationError/@errorCode");
                if (FDTNode != null)
                {
                    MInfo.ModbusErrorCode = System.Xml.XmlConvert.ToUInt16(FDTNode.InnerXml);
                }
                FDTNode = FDTDoc.SelectSingleNode("//x:FDT/" + strTransactionTag + "/x:CommunicationError/@exceptionCode");
                if (FDTNode != null)
                {
                    MInfo.ModbusExceptionCode = System.Xml.XmlConvert.ToByte(FDTNode.InnerXml);
                }

                bReturn = true;
            }
            catch (Exception ex) { ex.ToString(); }

            return (bReturn);
        }

        //////////////////////////////////////////////////////////////
		/// Retrieves the communication reference of a transaction XML
        public override string GetCommRefInTransaction(string strXMLTransactionDoc)
        {
            string commRef = "";

            XmlSeeker FDTDoc = new XmlSeeker(strXMLTransactionDoc);
            System.Xml.XmlNode FDTNode;

            // Only a DataExchangeRequest element is checked; any other document, including the
            // ModBus request kinds parsed above, gives an empty string.
            FDTNode = FDTDoc.SelectSingleNode("//x:FDT/x:DataExchangeRequest/@communicationReference");
            if (FDTNode != null)
            {
                commRef = FDTNode.InnerXml;
            }

            return commRef;
        }





        /// <summary>
        /// Builds the request or response text for register commands; bIsRequestFrame picks the
        /// Request or Response suffix, and both halves write the same attributes. A non-zero
        /// errorCode wins over data and writes a CommunicationError in place of CommunicationData,
        /// and null data gives an empty byteArray. Example: READ_HOLDING_REGISTER as a request with
        /// address 17, start 100, quantity 2, null data, errorCode 0 and reference c1 gives a
        /// ReadHoldingRegisterRequest element with those four attributes and an empty
        /// fdt:CommunicationData byteArray.
        /// </summary>
        public string BuildModBusTransactionFrame(MODBUS_COMMAND modCommandType, Boolean bIsRequestFrame, System.Byte modAddress,
                                                UInt16 modRegister, UInt16 modRegisterQuantity, byte[] data, UInt16 errorCode, UInt32 exceptionCode, string communicationReference)
        {
            string strXMLTransaction = "<?xml version=\"1.0\"?>";
            strXMLTransaction += "<FDT xmlns=\"x-schema:FDTModBusCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">";

            if (bIsRequestFrame)
            {
                strXMLTransaction = strXMLTransaction + "<" + GetCommandTypeFragment(modCommandType) + "Request ";
                strXMLTransaction = strXMLTransaction + "communicationReference=\"" + communicationReference + "\" ";
                strXMLTransaction = strXMLTransaction + "modbusAddress=\"" + System.Convert.ToString(modAddress) + "\" ";
                strXMLTransaction = strXMLTransaction + "modbusRegisterStart=\"" + System.Convert.ToString(modRegister) + "\" ";
                strXMLTransaction = strXMLTransaction + "modbusRegisterQuantity=\"" + System.Convert.ToString(modRegisterQuantity) + "\">";
                // exceptionCode is written only together with a non-zero errorCode; when errorCode
                // is 0, any exception code is dropped.
                if (errorCode != 0)
                {
                    strXMLTransaction = strXMLTransaction + "<CommunicationError errorCode=\"" + System.Xml.XmlConvert.ToString(errorCode) + "\" ";
                    strXMLTransaction = strXMLTransaction + "exceptionCode=\"" + System.Xml.XmlConvert.ToString(exceptionCode) + "\" />";
                }
                else if (data != null)
                {
                    strXMLTransaction = strXMLTransaction + "<fdt:CommunicationData byteArray=\"" + CWBaseDefinitions.BaseFunctions.ConvertByteArrayToString(data) + "\"/>";
                }
                else
                {
                    strXMLTransaction += "<fdt:CommunicationData byteArray=\"\"/>";
                }
                strXMLTransaction = strXMLTransaction + "</" + GetCommandTypeFragment(modCommandType) + "Request>";
            }
            else
            {
                strXMLTransaction = strXMLTransaction + "<" + GetCommandTypeFragment(modCommandType) + "Response ";
                strXMLTransaction = strXMLTransaction + "communicationReference=\"" + communicationReference + "\" ";
                strXMLTransaction = strXMLTransaction + "modbusAddress=\"" + System.Convert.ToString(modAddress) + "\" ";
                strXMLTransaction = strXMLTransaction + "modbusRegisterStart=\"" + System.Convert.ToString(modRegister) + "\" ";
                strXMLTransaction = strXMLTransaction + "modbusRegisterQuantity=\"" + System.Convert.ToString(modRegisterQuantity) + "\">";
                if (errorCode != 0)
                {
                    strXMLTransaction = strXMLTransaction + "<CommunicationError errorCode=\"" + System.Xml.XmlConvert.ToString(errorCode) + "\" ";
                    strXMLTransaction = strXMLTransaction + "exceptionCode=\"" + System.Xml.XmlConvert.ToString(exceptionCode) + "\" />";
                }
                else if (data != null)
                {
                    strXMLTransaction = strXMLTransaction + "<fdt:CommunicationData byteArray=\"" + CWBaseDefinitions.BaseFunctions.ConvertByteArrayToString(data) + "\"/>";
                }
                else
                {
                    strXMLTransaction += "<fdt:CommunicationData byteArray=\"\"/>";
                }
                strXMLTransaction = strXMLTransaction + "</" + GetCommandTypeFragment(modCommandType) + "Response>";
            }
            strXMLTransaction += "</FDT>";

            return (strXMLTransaction);
        }
        /// <summary>
        /// Same layout as BuildModBusTransactionFrame, but the element carries modbusSubFunction in
        /// place of register start and quantity, matching what ConvertTransactionRequest reads for
        /// a DiagnosticRequest.
        /// </summary>
        public string BuildModBusTransactionDiagnosticFrame(MODBUS_COMMAND modCommandType, Boolean bIsRequestFrame, System.Byte modAddress, UInt16 subFunction,
                                                byte[] data, UInt16 errorCode, UInt32 exceptionCode, string communicationReference)
        {
            string strXMLTransaction = "<?xml version=\"1.0\"?>";
            strXMLTransaction += "<FDT xmlns=\"x-schema:FDTModBusCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">";

            if (bIsRequestFrame)
            {
                strXMLTransaction = strXMLTransaction + "<" + GetCommandTypeFragment(modCommandType) + "Request ";
                strXMLTransaction = strXMLTransaction + "communicationReference=\"" + communicationReference + "\" ";
                strXMLTransaction = strXMLTransaction + "modbusAddress=\"" + System.Convert.ToString(modAddress) + "\" ";
                strXMLTransaction = strXMLTransaction + "modbusSubFunction=\"" + System.Convert.ToString(subFunction) + "\" ";
                strXMLTransaction = strXMLTransaction + ">";
                if (errorCode != 0)
                {
                    strXMLTransaction = strXMLTransaction + "<CommunicationError errorCode=\"" + System.Xml.XmlConvert.ToString(errorCode) + "\" ";
                    strXMLTransaction = strXMLTransaction + "exceptionCode=\"" + System.Xml.XmlConvert.ToString(exceptionCode) + "\" />";
                }
                else if (data != null)
                {
                    strXMLTransaction = strXMLTransaction + "<fdt:CommunicationData byteArray=\"" + CWBaseDefinitions.BaseFunctions.ConvertByteArrayToString(data) + "\"/>";
                }
                else
                {
                    strXMLTransaction += "<fdt:CommunicationData byteArray=\"\"/>";
                }
                strXMLTransaction = strXMLTransaction + "</" + GetCommandTypeFragment(modCommandType) + "Request>";
            }
            else
            {
                strXMLTransaction = strXMLTransaction + "<" + GetCommandTypeFragment(modCommandType) + "Response ";
                strXMLTransaction = strXMLTransaction + "communicationReference=\"" + communicationReference + "\" ";
                strXMLTransaction = strXMLTransaction + "modbusAddress=\"" + System.Convert.ToString(modAddress) + "\" ";
                strXMLTransaction = strXMLTransaction + "modbusSubFunction=\"" + System.Convert.ToString(subFunction) + "\" ";
                strXMLTransaction = strXMLTransaction + ">";
                if (errorCode != 0)
                {
                    strXMLTransaction = strXMLTransaction + "<CommunicationError errorCode=\"" + System.Xml.XmlConvert.ToString(errorCode) + "\" ";
                    strXMLTransaction = strXMLTransaction + "exceptionCode=\"" + System.Xml.XmlConvert.ToString(exceptionCode) + "\" />";
                }
                else if (data != null)
                {
                    strXMLTransaction = strXMLTransaction + "<fdt:CommunicationData byteArray=\"" + CWBaseDefinitions.BaseFunctions.ConvertByteArrayToString(data) + "\"/>";
                }
                else
                {
                    strXMLTransaction += "<fdt:CommunicationData byteArray=\"\"/>";
                }
                strXMLTransaction = strXMLTransaction + "</" + GetCommandTypeFragment(modCommandType) + "Response>";
            }
            strXMLTransaction += "</FDT>";

            return (strXMLTransaction);
        }
        /// <summary>
        /// Same layout again, with modbusMEIType instead of register attributes. The element name
        /// still comes from modCommandType, so passing any other command names the element after
        /// that command.
        /// </summary>
        public string BuildModBusTransactionMEIFrame(MODBUS_COMMAND modCommandType, Boolean bIsRequestFrame, System.Byte modAddress, byte modMEIType, byte[] data, UInt16 errorCode, UInt32 exceptionCode, string communicationReference)
        {
            string strXMLTransaction = "<?xml version=\"1.0\"?>";
            strXMLTransaction += "<FDT xmlns=\"x-schema:FDTModBusCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">";

            if (bIsRequestFrame)
            {
                strXMLTransaction = strXMLTransaction + "<" + GetCommandTypeFragment(modCommandType) + "Request ";
                strXMLTransaction = strXMLTransaction + "communicationReference=\"" + communicationReference + "\" ";
                strXMLTransaction = strXMLTransaction + "modbusAddress=\"" + System.Convert.ToString(modAddress) + "\" ";

                strXMLTransaction = strXMLTransaction + "modbusMEIType=\"" + System.Convert.ToString(modMEIType) + "\" ";

                strXMLTransaction = strXMLTransaction + ">";
                if (errorCode != 0)
                {
                    strXMLTransaction = strXMLTransaction + "<CommunicationError errorCode=\"" + System.Xml.XmlConvert.ToString(errorCode) + "\" ";
                    strXMLTransaction = strXMLTransaction + "exceptionCode=\"" + System.Xml.XmlConvert.ToString(exceptionCode) + "\" />";
                }
                else if (data != null)
                {
                    strXMLTransaction = strXMLTransaction + "<fdt:CommunicationData byteArray=\"" + CWBaseDefinitions.BaseFunctions.ConvertByteArrayToString(data) + "\"/>";
                }
                else
                {
                    strXMLTransaction += "<fdt:CommunicationData byteArray=\"\"/>";
                }
                strXMLTransaction = strXMLTransaction + "</" + GetCommandTypeFragment(modCommandType) + "Request>";
            }
            else
            {
                strXMLTransaction = strXMLTransaction + "<" + GetCommandTypeFragment(modCommandType) + "Response ";
                strXMLTransaction = strXMLTransaction + "communicationReference=\"" + communicationReference + "\" ";
                strXMLTransaction = strXMLTransaction + "modbusAddress=\"" + System.Convert.ToString(modAddress) + "\" ";
                strXMLTransaction = strXMLTransaction + "modbusMEIType=\"" + System.Convert.ToString(modMEIType) + "\" ";

                strXMLTransaction = strXMLTransaction + ">";
                if (errorCode != 0)
                {
                    strXMLTransaction = strXMLTransaction + "<CommunicationError errorCode=\"" + System.Xml.XmlConvert.ToString(errorCode) + "\" ";
                    strXMLTransaction = strXMLTransaction + "exceptionCode=\"" + System.Xml.XmlConvert.ToString(exceptionCode) + "\" />";
                }
                else if (data != null)
                {
                    strXMLTransaction = strXMLTransaction + "<fdt:CommunicationData byteArray=\"" + CWBaseDefinitions.BaseFunctions.ConvertByteArrayToString(data) + "\"/>";
                }
                else
                {
                    strXMLTransaction += "<fdt:CommunicationData byteArray=\"\"/>";
                }
                strXMLTransaction = strXMLTransaction + "</" + GetCommandTypeFragment(modCommandType) + "Response>";
            }
            strXMLTransaction += "</FDT>";

            return (strXMLTransaction);
        }

        /// <summary>
        /// Wraps the given reference, inserted as given, in an empty Abort element under the FDT
        /// root.
        /// </summary>
        public string BuildModbusAbortFrame(string sCommRef)
        {
            string sBuffer = "<?xml version=\"1.0\"?><FDT xmlns=\"x-schema:FDTModBusCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">" +
            "<Abort communicationReference=\"" + sCommRef + "\" ></Abort></FDT>";
            return sBuffer;
        }

        /// <summary>
        /// Maps a command to the element-name stem that the builders and the response parser
        /// complete with Request or Response. The variable starts as null, and += on a null string
        /// yields just the appended text. Commands without a case, such as UNDEFINED, return null.
        /// </summary>
        private String GetCommandTypeFragment(MODBUS_COMMAND command)
        {
            String strTransactionTag = null;

            switch (command)
            {
                case MODBUS_COMMAND.READ_HOLDING_REGISTER: strTransactionTag += "ReadHoldingRegister"; break;
                case MODBUS_COMMAND.READ_INPUT_REGISTER: strTransactionTag += "ReadInputRegister"; break;
                case MODBUS_COMMAND.WRITE_SINGLE_REGISTER: strTransactionTag += "WriteSingleRegister"; break;
                case MODBUS_COMMAND.WRITE_MULTIPLE_REGISTER: strTransactionTag += "WriteMultipleRegister"; break;
                case MODBUS_COMMAND.READ_EXCEPTION_STATUS: strTransactionTag += "ReadExceptionStatus"; break;
                case MODBUS_COMMAND.READ_DEVICE_IDENTIFICATION: strTransactionTag += "ReadDeviceIdentification"; break;
                case MODBUS_COMMAND.DIAGNOSTIC: strTransactionTag += "Diagnostic"; break;
                case MODBUS_COMMAND.ENCAPSULATED_INTERFACE_TRANSPORT: strTransactionTag += "EncapsulatedInterfaceTransport"; break;
                case MODBUS_COMMAND.USER_DEFINED: strTransactionTag += "UserDefined"; break;
            }

            return strTransactionTag;
        }
    }
}
