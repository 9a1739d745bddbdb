/*
 * Runs a gateway DTM whose channel relays a child's Modbus request to a parent, with and without
 * online data, and checks that a failing upload or download gives the data set back. The child
 * connects through the channel, gets its own reference and sends a request naming it. The channel
 * parses the request and hands it to the gateway's comm module, which sends it to the parent under
 * G1. The answer returns through OnTransactionResponse to the child's callback under the child's
 * own invoke id.
 */
using System.Collections.Generic;
using System.IO;
using CWBaseDefinitions;
using CyleNor;
using Frame;
using Jigfdt.Fdt100;
using Xunit;

internal class ExampleGatewayComm : CWBaseGatewayComm
{
	/// <summary>
	/// Upload and download both hand back this queue, and setting it to null makes building the
	/// block throw.
	/// </summary>
	internal TransactionQueue Transactions = new TransactionQueue();

	public ExampleGatewayComm() : base(true)
	{
		Configuration.DirectConnect = false;
		SetXMLConverter = new CWMODBUSXMLConverter();
	}

	/// <summary>
	/// Validation supplies no transactions and reports success.
	/// </summary>
	protected override bool GetValidationTransactions(ref TransactionQueue TValidation, ref ITransactionCallback TCallback) { return true; }
	protected override void GetUploadTransactions(ref TransactionQueue TUpload, ref ITransactionCallback TCallback) { TUpload = Transactions; }
	protected override void GetDownloadTransactions(ref TransactionQueue TDownload, ref ITransactionCallback TCallback) { TDownload = Transactions; }
}

/// <summary>The Modbus channel of a gateway: a child's request goes on through the gateway's comm module.</summary>
internal class ExampleGatewayChannel : CWChannel
{
	public ExampleGatewayChannel(CWBaseDTM dtm, CWBaseComm comm)
		: base("MB", dtm, comm, null, false, "700EDD89-FA39-4417-8EAD-EF92B28CE192")
	{
		SetXMLConverter = new CWMODBUSXMLConverter();
	}

	protected override bool HandleIFdtCommunication_TransactionRequest(string invokeId, string fieldbusFrame)
	{
		// The converter gives null for a frame it cannot parse, and then the request is refused.
		BaseTransactionInfo TInfo = XMLConverter.ConvertTransactionRequest(this, invokeId, fieldbusFrame);
		return (TInfo != null) && CommModule.TransactionRequest(TInfo, this);
	}

	public override void OnTransactionResponse(BaseTransactionInfo TInfo)
	{
		// The answer goes to the callback registered for the child's reference, with the child's
		// own invoke id.
		GetCommCallback(TInfo.ContextInfo.CommRef).OnTransactionResponse(TInfo.ContextInfo.OriginInvokeId, TInfo.FieldbusFrameResponse);
	}
}

internal class ExampleGateway : CWGatewayDTM
{
	public ExampleGateway(CWBaseComm comm)
	{
		InitializeComponents(comm, new ExampleBusinessObject());
		AddChannel(new ExampleGatewayChannel(this, comm));
	}

	protected override void HandleIDtmInformation_GetInformation(ref InformationInfo DtmInfo) { }
	protected override bool CalculateParameters(ref CyleNor.ParameterInfo ParameterInfo) { return true; }
}

internal class ExampleGatewayWithoutOnlineData : CWGatewayWithoutOnlineDataDTM
{
	public ExampleGatewayWithoutOnlineData(CWBaseComm comm)
	{
		InitializeComponents(comm, null);
		AddChannel(new ExampleGatewayChannel(this, comm));
	}

	protected override void HandleIDtmInformation_GetInformation(ref InformationInfo DtmInfo) { }
	protected override bool CalculateParameters(ref CyleNor.ParameterInfo ParameterInfo) { return true; }
}

/// <summary>A child DTM's side of its connection through the gateway's channel.</summary>
internal class ChildEvents : IFdtCommunicationEvents
{
	private readonly Dictionary<string, string> _Responses = new Dictionary<string, string>();

	internal string Response(string invokeId)
	{
		string response = null;
		// The lock is needed because answers are stored from the comm side while the test thread
		// reads; WaitFor polls until the invoke id is present.
		LibraryDtmTests.WaitFor(() => { lock (_Responses) return _Responses.TryGetValue(invokeId, out response); });
		return response;
	}

	public void OnConnectResponse(string invokeId, string response) { lock (_Responses) _Responses[invokeId] = response; }
	/// <summary>
	/// Transaction answers share the connect store, keyed by invoke id.
	/// </summary>
	public void OnTransactionResponse(string invokeId, string response) { OnConnectResponse(invokeId, response); }
	public void OnDisconnectResponse(string invokeId, string response) { }
	public void OnAbort(string communicationReference) { }
}

public class GatewayDtmTests
{
	static ParentCommunication Parent()
	{
		ParentCommunication parent = new ParentCommunication();
		parent.ConnectResponse = ConverterTests.Modbus + "<ConnectResponse communicationReference=\"G1\"/></FDT>";
		// The parent answers each request with a read-holding-register response carrying bytes 0,
		// 1, 0, 2 under G1.
		parent.Answer = frame => new CWMODBUSXMLConverter().BuildModBusTransactionFrame(MODBUS_COMMAND.READ_HOLDING_REGISTER,
			false, 5, 100, 2, new byte[] { 0, 1, 0, 2 }, 0, 0, "G1");
		return parent;
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AChildsRequestIsRelayedThroughTheGatewaysChannel(bool bOnlineData)
	{
		ExampleGatewayComm comm = new ExampleGatewayComm();
		// The same relay runs on both gateway bases; the one without online data is given no BO.
		CWBaseDTM gateway = bOnlineData ? (CWBaseDTM)new ExampleGateway(comm) : new ExampleGatewayWithoutOnlineData(comm);
		ParentCommunication parent = Parent();
		LibraryDtmTests.Started(gateway, new FrameContainer(new StringWriter(), ""));
		Assert.True(gateway.SetCommunication(parent));

		// The child connects through the channel; the gateway goes online for it.
		IFdtCommunication channel = (IFdtCommunication)((IDtmChannel)gateway).GetChannels().Item("MB");
		ChildEvents child = new ChildEvents();
		Assert.True(channel.ConnectRequest(child, "c1", "700EDD89-FA39-4417-8EAD-EF92B28CE192", ""));
		XmlSeeker connected = new XmlSeeker(child.Response("c1"));
		string strChildRef = connected.SelectSingleNode("//x:FDT/x:ConnectResponse/@communicationReference").Value;
		// The child's reference is not the gateway's own G1 toward the parent.
		Assert.NotEqual("G1", strChildRef);
		Assert.Equal(FDT_STATE.ONLINE, gateway.CurrentState);

		Assert.True(channel.TransactionRequest("t1", ConverterTests.Modbus + "<ReadHoldingRegisterRequest communicationReference=\""
			+ strChildRef + "\" modbusAddress=\"5\" modbusRegisterStart=\"100\" modbusRegisterQuantity=\"2\"/></FDT>"));
		// The parent's four bytes reach the child as hex 00010002.
		Assert.Contains("<fdt:CommunicationData byteArray=\"00010002\"/>", child.Response("t1"));
		// The request went on to the parent under the gateway's own connection.
		Assert.True(parent.Sent("<ReadHoldingRegisterRequest communicationReference=\"G1\" modbusAddress=\"5\" "
			+ "modbusRegisterStart=\"100\" modbusRegisterQuantity=\"2\">"));
	}

	[Fact]
	public void AnUploadOrDownloadWhoseCommModuleThrowsGivesTheDatasetBack()
	{
		ExampleGatewayComm comm = new ExampleGatewayComm();
		ExampleGateway gateway = LibraryDtmTests.Started(new ExampleGateway(comm), new FrameContainer(new StringWriter(), ""));
		Assert.True(gateway.SetCommunication(Parent()));
		Assert.True(gateway.UploadRequest("up", ""));
		// The lock is released once the upload completes, so the test waits for it.
		LibraryDtmTests.WaitFor(() => !gateway.HasDatasetLock);
		Assert.Equal(FDT_STATE.ONLINE, gateway.CurrentState);

		// A comm module without a transaction queue throws while it builds the block.
		comm.Transactions = null;
		Assert.False(gateway.UploadRequest("up2", ""));
		Assert.False(gateway.DownloadRequest("down", ""));
		// After both failed requests the data set lock is not left held.
		Assert.False(gateway.HasDatasetLock);
	}
}
