/*
 * Tests the HART, DPV1 and Modbus XML converters by round trips on transaction info objects. Each
 * converter writes a request frame into FieldbusFrameRequest and parses FieldbusFrameResponse into
 * typed fields. A communication error becomes a response frame that parses back to that error.
 * Bound attaches a converter to a new comm module whose reference is C1, which is why C1 appears
 * in the HART request, the DPV1 read and the Modbus requests passed on.
 */
using CWBaseDefinitions;
using CyleNor;
using Xunit;

/// <summary>
/// The protocol converters, each bound to a comm module as a DTM binds it: a transaction becomes the
/// protocol's request frame, a response frame fills it, a failed one becomes the protocol's error.
/// </summary>
public class ConverterTests
{
	/// <summary>
	/// The opening FDT element of each protocol's documents, shared with the gateway tests to build
	/// and match frames.
	/// </summary>
	internal const string Hart = "<FDT xmlns=\"x-schema:FDTHARTCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">";
	internal const string Modbus = "<FDT xmlns=\"x-schema:FDTModBusCommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">";

	static T Bound<T>(T converter) where T : CWBaseXMLConverter
	{
		// The comm module is not kept; setting its reference gives the converter the C1 seen in
		// its request frames.
		new ExampleDeviceComm(false, converter).SetCommunicationReference = "C1";
		return converter;
	}

	[Fact]
	public void HartRequestResponseAndFailure()
	{
		CWHARTXMLConverter hart = Bound(new CWHARTXMLConverter());
		// Command 3 with payload bytes 1 and 2, which the frame carries as the hex text 0102.
		HARTTransactionInfo info = new HARTTransactionInfo(null, "h1", "", 3, new byte[] { 1, 2 });
		Assert.True(hart.ConvertTransactionRequest(info));
		Assert.Equal("<?xml version=\"1.0\"?>" + Hart + "<DataExchangeRequest commandNumber=\"3\" communicationReference=\"C1\">"
			+ "<fdt:CommunicationData byteArray=\"0102\"/></DataExchangeRequest></FDT>", info.FieldbusFrameRequest);

		// Data 0A0B, device status 16 and command response 5 parse to bytes {10, 11}, a byte 16
		// and a long 5.
		info.FieldbusFrameResponse = CWHARTXMLConverter.BuildHARTDataExchangeResponseFrame("3", "C1", "0A0B", "16", "5");
		Assert.True(hart.ConvertIFdtCommunicationEvent_OnTransactionResponse(info));
		Assert.Equal(new object[] { new byte[] { 10, 11 }, (byte)16, 5L, COMMUNICATION_ERROR.NONE },
			new object[] { info.DataResponse, info.DeviceStatus, info.CommandResponse, info.CommError });

		// The TIMEOUT written into the response frame parses back as that error with empty
		// response data.
		Assert.True(hart.ConvertFailedTransactionResponse(info, COMMUNICATION_ERROR.TIMEOUT));
		Assert.True(hart.ConvertIFdtCommunicationEvent_OnTransactionResponse(info));
		Assert.Equal(COMMUNICATION_ERROR.TIMEOUT, info.CommError);
		Assert.Empty(info.DataResponse);

		// A child connected through a HART channel reads its reference from the answer.
		BaseConnectInfo connect = new BaseConnectInfo(null, "c1", "");
		string strCommRef = "";
		// A successful connect answer is built and parsed again, and strCommRef gets the reference
		// the connect info holds.
		Assert.True(hart.ConvertIFdtCommunicationEvent_OnConnectResponse(hart.ConvertConnectResponse(true, connect), ref strCommRef));
		Assert.Equal(connect.CommRef, strCommRef);
	}

	[Fact]
	public void Dpv1RequestResponseAndFailure()
	{
		CWDPV1XMLConverter dpv1 = Bound(new CWDPV1XMLConverter());
		// The read names no reference, so its request takes C1, while the write names C2 and keeps
		// it.
		DPV1TransactionInfo read = new DPV1TransactionInfo(3, 47);
		DPV1TransactionInfo write = new DPV1TransactionInfo(null, "w1", "C2", 3, 48, new byte[] { 0xAB });
		Assert.True(dpv1.ConvertTransactionRequest(read));
		Assert.True(dpv1.ConvertTransactionRequest(write));
		Assert.Contains("<ReadRequest slot=\"3\" index=\"47\" communicationReference=\"C1\"></ReadRequest>", read.FieldbusFrameRequest);
		Assert.Contains("<WriteRequest slot=\"3\" index=\"48\" communicationReference=\"C2\"><fdt:CommunicationData byteArray=\"AB\"/>",
			write.FieldbusFrameRequest);

		// Payload CAFE parses to bytes 0xCA and 0xFE, with error code 0.
		read.FieldbusFrameResponse = CWDPV1XMLConverter.BuildDPV1ReadResponseFrame(3, 47, "C1", "0", "CAFE");
		Assert.True(dpv1.ConvertIFdtCommunicationEvent_OnTransactionResponse(read));
		Assert.Equal(new byte[] { 0xCA, 0xFE }, read.DataResponse);
		Assert.Equal("0", read.ErrorCode);

		Assert.True(dpv1.ConvertFailedTransactionResponse(read, COMMUNICATION_ERROR.NO_CONNECTION));
		// The failure frame uses the DPV1 schema, as does a refused connect answer built with null
		// info.
		Assert.Contains("FDTProfibusDPV1CommunicationSchema.xml", read.FieldbusFrameResponse);
		Assert.True(dpv1.ConvertIFdtCommunicationEvent_OnTransactionResponse(read));
		Assert.Equal(COMMUNICATION_ERROR.NO_CONNECTION, read.CommError);
		Assert.Contains("FDTProfibusDPV1CommunicationSchema.xml", dpv1.ConvertConnectResponse(false, null));
	}

	[Fact]
	public void ModbusRequestResponseAndFailure()
	{
		CWMODBUSXMLConverter modbus = Bound(new CWMODBUSXMLConverter());
		// Parsing the child's request fills in the command, address 5, start 100 and quantity 2,
		// plus invoke id m1 and reference K1 in ContextInfo.
		ModBusTransactionInfo info = (ModBusTransactionInfo)modbus.ConvertTransactionRequest(null, "m1", Modbus
			+ "<ReadHoldingRegisterRequest communicationReference=\"K1\" modbusAddress=\"5\" modbusRegisterStart=\"100\" modbusRegisterQuantity=\"2\"/></FDT>");
		Assert.Equal(new object[] { MODBUS_COMMAND.READ_HOLDING_REGISTER, (byte)5, (ushort)100, (ushort)2, "m1", "K1" },
			new object[] { info.ModbusCommandType, info.ModbusAddress, info.StartingAddress, info.Quantity, info.ContextInfo.OriginInvokeId, info.ContextInfo.CommRef });

		// Answered by the DTM itself, the response goes to the requester's connection.
		info.DataResponse = new byte[] { 0, 7 };
		// Answered locally, the bytes 0 and 7 become hex 0007 under K1, with the request's
		// attributes repeated.
		Assert.True(modbus.ConvertTransactionResponse(info));
		Assert.Equal("<?xml version=\"1.0\"?>" + Modbus + "<ReadHoldingRegisterResponse communicationReference=\"K1\" modbusAddress=\"5\" "
			+ "modbusRegisterStart=\"100\" modbusRegisterQuantity=\"2\"><fdt:CommunicationData byteArray=\"0007\"/></ReadHoldingRegisterResponse></FDT>",
			info.FieldbusFrameResponse);

		// Passed on, the request goes out under the comm module's connection.
		Assert.True(modbus.ConvertTransactionRequest(info));
		Assert.Contains("<ReadHoldingRegisterRequest communicationReference=\"C1\" modbusAddress=\"5\"", info.FieldbusFrameRequest);
		// A CommunicationError element parses to error code 131 as a ushort and exception code 2
		// as a uint.
		info.FieldbusFrameResponse = Modbus + "<ReadHoldingRegisterResponse><CommunicationError errorCode=\"131\" exceptionCode=\"2\"/>"
			+ "</ReadHoldingRegisterResponse></FDT>";
		Assert.True(modbus.ConvertIFdtCommunicationEvent_OnTransactionResponse(info));
		Assert.Equal(new object[] { (ushort)131, 2u }, new object[] { info.ModbusErrorCode, info.ModbusExceptionCode });

		// BUSY is written as the lower-case text busy with an empty tag.
		Assert.True(modbus.ConvertFailedTransactionResponse(info, COMMUNICATION_ERROR.BUSY));
		Assert.Equal("<?xml version=\"1.0\"?>" + Modbus + "<fdt:CommunicationError communicationError=\"busy\" tag=\"\"/></FDT>",
			info.FieldbusFrameResponse);
		// Only the start of the disconnect frame is checked: Modbus schema and a DisconnectRequest
		// element.
		Assert.StartsWith("<?xml version=\"1.0\"?>" + Modbus + "<DisconnectRequest ", modbus.DisconnectRequest());

		// A diagnostic request passed on, then answered under the requester's connection.
		ModBusTransactionInfo diag = (ModBusTransactionInfo)modbus.ConvertTransactionRequest(null, "m2", Modbus
			+ "<DiagnosticRequest communicationReference=\"K1\" modbusAddress=\"5\" modbusSubFunction=\"4\"/></FDT>");
		// As with the read, the request goes out under C1 and the answer returns under K1, keeping
		// subfunction 4.
		Assert.True(modbus.ConvertTransactionRequest(diag));
		Assert.Contains("<DiagnosticRequest communicationReference=\"C1\" modbusAddress=\"5\" modbusSubFunction=\"4\" >", diag.FieldbusFrameRequest);
		diag.DataResponse = new byte[] { 0, 4 };
		Assert.True(modbus.ConvertTransactionResponse(diag));
		Assert.Contains("<DiagnosticResponse communicationReference=\"K1\" modbusAddress=\"5\" modbusSubFunction=\"4\" >"
			+ "<fdt:CommunicationData byteArray=\"0004\"/>", diag.FieldbusFrameResponse);
	}
}
