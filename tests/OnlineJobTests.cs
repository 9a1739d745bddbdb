/*
 * Takes a configured DTM online against link data in a temporary file that NIFB_DATA points at,
 * then acts as a child DTM on channel FFH1. The child's callback queues each answer as text. The
 * helpers send connect, FMS and SM requests wrapped in one FDT element and take the matching
 * answers in order. Tests rewrite the file while online to make devices join or leave the link,
 * and read the live list from business-object variable 22 or from the frame's printed output.
 * Dispose takes the DTM offline and releases it before deleting the file.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using CWBaseDefinitions;
using CyleNor;
using Frame;
using Jigfdt.Fdt100;
using MineLinDTM;
using Xunit;

/// <summary>A child DTM's callback: records the answers of the channel.</summary>
class FFChildEvents : IFdtCommunicationEvents
{
	/// <summary>
	/// The BlockingCollection lets Next wait for answers that arrive on other threads.
	/// </summary>
	readonly BlockingCollection<string> _Answers = new BlockingCollection<string>();

	/// <summary>
	/// Each answer is stored as kind, invoke id and response text, e.g. "connect c &lt;FDT
	/// ...&gt;", which Connect and Transaction check with StartsWith.
	/// </summary>
	public void OnConnectResponse(string invokeId, string response) { _Answers.Add("connect " + invokeId + " " + response); }
	public void OnDisconnectResponse(string invokeId, string response) { _Answers.Add("disconnect " + invokeId + " " + response); }
	public void OnTransactionResponse(string invokeId, string response) { _Answers.Add("transaction " + invokeId + " " + response); }
	public void OnAbort(string communicationReference) { _Answers.Add("abort " + communicationReference); }

	/// <summary>The next answer, waited for at most ten seconds.</summary>
	public string Next()
	{
		string strAnswer;
		// Waits with a 10000 ms timeout; if nothing arrives, the test fails.
		Assert.True(_Answers.TryTake(out strAnswer, 10000), "no answer");
		return strAnswer;
	}
}

/// <summary>
/// The online jobs of a DTM brought behind the licence check, against the NI-FBUS stand-in with
/// the link of this class's data file; a child DTM connects through channel FFH1.
/// </summary>
[Collection("nifb")]
public class OnlineJobTests : IDisposable
{
	/// <summary>
	/// The protocol id sent with the connect request.
	/// </summary>
	const string ProtocolId = "036D1691-387B-11D4-86E1-00E0987270B9";
	/// <summary>
	/// The opening FDT element, with the namespace prefixes the request builders use; callers close
	/// it with &lt;/FDT&gt;.
	/// </summary>
	const string Fdt = "<FDT xmlns=\"x-schema:FdtFFH1CommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\""
		+ " xmlns:fms=\"x-schema:FdtFFFmsSchema.xml\" xmlns:fftypes=\"x-schema:FdtFFDataTypesSchema.xml\">";
	/// <summary>
	/// Link data: PT-101 is at node 20, with index 1001 reading 0001, sub-index 1 of index 1005
	/// reading 08, and a description for index 1001 holding 03E9.
	/// </summary>
	const string Link = "interface if-test IF-ID\ndevice 16 HOST IF-ID 1\n"
		+ "device 20 PT-101 ID-PT 0\nvfd MIB\nvfd FBAP\nblock RB-PT 4 1000\nparam DEV_TYPE 0101\nparam DEV_REV 01\n"
		+ "param DD_REV 02\nparam MANUFAC_ID 00F00001\nod 1001 0001\nod 1005.1 08\ndesc 1001 03E9\n";
	/// <summary>
	/// A second device, TT-102 at node 21; tests take it off the link by writing Link alone.
	/// </summary>
	const string Second = "device 21 TT-102 ID-TT 0\nvfd FBAP\nblock RB-TT 4 1000\nparam DEV_TYPE 0102\nparam DEV_REV 02\n"
		+ "param DD_REV 01\nparam MANUFAC_ID 00F00001\n";

	/// <summary>
	/// A fresh random file for each test instance, so no data left behind by another test is read.
	/// </summary>
	readonly string _strFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	readonly StringWriter _Output = new StringWriter();
	readonly FFChildEvents _Child = new FFChildEvents();
	CFFDriverMain _Dtm;
	IFdtCommunication _Channel;

	public OnlineJobTests()
	{
		File.WriteAllText(_strFile, Link + Second);
		// NIFB_DATA is set for the whole process. xUnit does not run the classes of collection
		// nifb in parallel, so no other test changes it meanwhile.
		System.Environment.SetEnvironmentVariable("NIFB_DATA", _strFile);
	}

	/// <summary>Takes the DTM offline and releases it, as a frame does before it closes.</summary>
	public void Dispose()
	{
		// A test that failed before creating a DTM only deletes the file.
		if (_Dtm != null)
		{
			// When the call returns true, the state is awaited for up to 5 s before
			// ReleaseCommunication is called.
			if (((IDtm)_Dtm).PrepareToReleaseCommunication())
			{
				Assert.True(SpinWait.SpinUntil(() => _Dtm.CurrentState == FDT_STATE.COMMUNICATIONSET, 5000));
			}
			((IDtm)_Dtm).ReleaseCommunication();
			Assert.True(((IDtm)_Dtm).PrepareToRelease());
		}
		File.Delete(_strFile);
	}

	/// <summary>What the frame printed, once it holds the text.</summary>
	string Output(string strText)
	{
		string strOutput = "";
		// The snapshot is taken under a lock on the writer and returned whole, so callers can
		// search past the wanted text.
		Assert.True(SpinWait.SpinUntil(delegate { lock (_Output) { strOutput = _Output.ToString(); } return strOutput.Contains(strText); }, 10000), strText);
		return strOutput;
	}

	void Online()
	{
		_Dtm = DtmStartTests.Configured(new FrameContainer(_Output, ""));
		// No parent communication is given; whether going online works depends on the link data,
		// as the missing-file case shows.
		Assert.True(((IDtm)_Dtm).SetCommunication(null));
		Assert.Equal(FDT_STATE.ONLINE, _Dtm.CurrentState);
		// The channel is used as an IFdtCommunication, the way a child DTM uses it.
		_Channel = (IFdtCommunication)((IDtmChannel)_Dtm).GetChannels().Item("FFH1");
	}

	static string Attr(string strAnswer, string strAttr)
	{
		// Skips the space, the name, the '=' and the opening quote. For
		// fftypes:communicationReference the value starts 30 + 3 characters after the found index.
		int i = strAnswer.IndexOf(" " + strAttr + "=\"") + strAttr.Length + 3;
		// The value ends at the next double quote.
		return strAnswer.Substring(i, strAnswer.IndexOf('"', i) - i);
	}

	string Connect()
	{
		// The connect request carries no parameters; the reference to use in later requests comes
		// back in the answer.
		Assert.True(_Channel.ConnectRequest(_Child, "c", ProtocolId, Fdt + "<ConnectRequest/></FDT>"));
		string strAnswer = _Child.Next();
		Assert.StartsWith("connect c ", strAnswer);
		return Attr(strAnswer, "fftypes:communicationReference");
	}

	string Transaction(string strRequest)
	{
		// Every transaction uses invoke id t. Since answers are taken in order, one request is
		// sent and answered at a time.
		Assert.True(_Channel.TransactionRequest("t", Fdt + strRequest + "</FDT>"));
		string strAnswer = _Child.Next();
		Assert.StartsWith("transaction t ", strAnswer);
		return strAnswer;
	}

	static string Initiate(string strCommRef, string strPDTag)
	{
		// Starts an FMS session with a device, chosen by PD tag, on VFD FBAP; the answer holds a
		// new communication reference for that session.
		return "<fms:FmsInitiateRequest fftypes:communicationReference=\"" + strCommRef + "\" fdt:tag=\"" + strPDTag
			+ "\"><fftypes:VfdTag vfdTag=\"FBAP\"/></fms:FmsInitiateRequest>";
	}

	static string Read(string strCommRef, string strIndex, string strMore)
	{
		// strMore is inserted after the access specification, e.g. a SubIndex element.
		return "<fms:FmsReadRequest fftypes:communicationReference=\"" + strCommRef + "\"><fms:AccessSpecificationVar><fftypes:Index fdt:index=\""
			+ strIndex + "\"/></fms:AccessSpecificationVar>" + strMore + "</fms:FmsReadRequest>";
	}

	static string GetOd(string strCommRef, string strIndex)
	{
		return "<fms:FmsGetOdRequest fftypes:communicationReference=\"" + strCommRef + "\" allAttributes=\"0\" startFlag=\"0\">"
			+ "<fms:AccessSpecificationOd><fftypes:Index fdt:index=\"" + strIndex + "\"/></fms:AccessSpecificationOd></fms:FmsGetOdRequest>";
	}

	static string SmIdentify(string strCommRef, string strNode)
	{
		// Asks for the device at the given node id.
		return "<SmIdentifyRequest fftypes:communicationReference=\"" + strCommRef + "\"><fftypes:DataLinkAddress linkId=\"0\" nodeId=\""
			+ strNode + "\" selector=\"0\"/></SmIdentifyRequest>";
	}

	/// <summary>The live list of business-object variable 22, once it satisfies the condition.</summary>
	XmlDocument LiveList(string strXPath)
	{
		XmlDocument doc = new XmlDocument();
		// Polls for up to 10 s. An empty value means no list yet, and each poll reloads the
		// document, so the one returned is the one that matched.
		Assert.True(SpinWait.SpinUntil(delegate
		{
			string strList = (string)_Dtm.BOModule.GetObject(DATASET.OFFLINE, 22).Value;
			if (strList == "")
			{
				return false;
			}
			doc.LoadXml(strList);
			return doc.SelectSingleNode(strXPath, LiveListNamespace(doc)) != null;
		}, 10000), strXPath);
		return doc;
	}

	/// <summary>The namespace the live-list control (005) reads.</summary>
	static XmlNamespaceManager LiveListNamespace(XmlDocument doc)
	{
		XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
		// Prefix l is the one that every XPath in these tests uses.
		ns.AddNamespace("l", "http://schemas.example/2007/LiveList");
		return ns;
	}

	[Fact]
	public void InterfaceListNamesTheCardsInterfacesOrAnOfflineInterface()
	{
		_Dtm = DtmStartTests.Configured(new FrameContainer(_Output, ""));
		// Variable 14 holds the interface list built from the link data, with if-test as entry 0.
		Assert.Contains("<ENUM INDEX=\"0\" VALUE=\"0\">if-test</ENUM>", (string)_Dtm.BOModule.GetObject(DATASET.OFFLINE, 14).Value);
		// Released before the second DTM replaces it, because Dispose handles only the last one.
		Assert.True(((IDtm)_Dtm).PrepareToRelease());

		// No card answers: the frame is asked to start the NI manager, and the DTM cannot go online.
		System.Environment.SetEnvironmentVariable("NIFB_DATA", _strFile + ".missing");
		_Dtm = DtmStartTests.Configured(new FrameContainer(_Output, ""));
		string strList = (string)_Dtm.BOModule.GetObject(DATASET.OFFLINE, 14).Value;
		Assert.Contains("<ENUM INDEX=\"0\" VALUE=\"0\">Offline Interface</ENUM>", strList);
		Assert.DoesNotContain("if-test", strList);
		Assert.Contains("UserDialog: QUESTION", _Output.ToString());
		// Going online fails, and the state stays CONFIGURED.
		Assert.False(((IDtm)_Dtm).SetCommunication(null));
		Assert.Equal(FDT_STATE.CONFIGURED, _Dtm.CurrentState);
	}

	[Fact]
	public void GoingOnlineOpensTheLinkAndReleasingItReturnsToConfigured()
	{
		Online();
		Assert.Contains("OnOnlineStateChanged: FFCOMM_1 | True", _Output.ToString());
		// Waits until the live list holds PT-101.
		LiveList("//l:Device[l:Tag='PT-101']");

		Assert.True(((IDtm)_Dtm).PrepareToReleaseCommunication());
		// ReleaseCommunication is called only after the frame was told that the preparation
		// finished.
		Output("OnPreparedToReleaseCommunication: FFCOMM_1");
		Assert.Contains("OnOnlineStateChanged: FFCOMM_1 | False", _Output.ToString());
		Assert.True(((IDtm)_Dtm).ReleaseCommunication());
		Assert.Equal(FDT_STATE.CONFIGURED, _Dtm.CurrentState);

		// The link and the session are opened again.
		Assert.True(((IDtm)_Dtm).SetCommunication(null));
		Assert.Equal(FDT_STATE.ONLINE, _Dtm.CurrentState);
	}

	[Fact]
	public void ChildConnectsAndDisconnectsThroughChannelFFH1()
	{
		Online();
		string strCommRef = Connect();
		// One link per connected child.
		Assert.Equal(1, ((CWChannel)_Channel).NumCommLinks());
		// Node 21 is TT-102 from the second device block.
		Assert.Contains("fdt:tag=\"TT-102\"", Transaction(SmIdentify(strCommRef, "21")));

		Assert.True(_Channel.DisconnectRequest("d", Fdt + "<DisconnectRequest fftypes:communicationReference=\"" + strCommRef + "\"/></FDT>"));
		string strAnswer = _Child.Next();
		Assert.StartsWith("disconnect d ", strAnswer);
		Assert.Contains("<DisconnectResponse fftypes:communicationReference=\"" + strCommRef + "\"", strAnswer);
		Assert.Equal(0, ((CWChannel)_Channel).NumCommLinks());
		// After the disconnect the reference is unknown, so the request is refused outright with
		// false instead of being answered with an error.
		Assert.False(_Channel.TransactionRequest("t", Fdt + SmIdentify(strCommRef, "21") + "</FDT>"));
	}

	[Fact]
	public void FFServicesAreAnsweredToTheChild()
	{
		Online();
		string strCommRef = Connect();
		string strAnswer = Transaction(SmIdentify(strCommRef, "20"));
		// Node 20 answers with PT-101 and its device id ID-PT from the link data.
		Assert.Contains("<SmIdentifyResponseEntry fdt:tag=\"PT-101\" fftypes:devID=\"ID-PT\"/>", strAnswer);

		strAnswer = Transaction(Initiate(strCommRef, "PT-101"));
		Assert.Contains("<fms:FmsInitiateResponse ", strAnswer);
		string strFmsRef = Attr(strAnswer, "fftypes:communicationReference");
		// The session gets its own reference, different from the connection's.
		Assert.NotEqual(strCommRef, strFmsRef);

		// Index 1001 reads 0001 from the link data.
		Assert.Contains("<fdt:CommunicationData byteArray=\"0001\" />", Transaction(Read(strFmsRef, "1001", "")));
		Assert.Contains("responseType=\"FmsWrite\"", Transaction("<fms:FmsWriteRequest fftypes:communicationReference=\"" + strFmsRef
			+ "\"><fms:AccessSpecificationVar><fftypes:Index fdt:index=\"1001\"/></fms:AccessSpecificationVar>"
			+ "<fdt:CommunicationData byteArray=\"1234\"/></fms:FmsWriteRequest>"));
		// The written 1234 is read back in place of 0001.
		Assert.Contains("byteArray=\"1234\"", Transaction(Read(strFmsRef, "1001", "")));
		// Sub-index 1 of index 1005 reads 08.
		Assert.Contains("byteArray=\"08\"", Transaction(Read(strFmsRef, "1005", "<fftypes:SubIndex subIndex=\"1\"/>")));
		strAnswer = Transaction(GetOd(strFmsRef, "1001"));
		Assert.Contains("<fms:FmsGetOdResponse fftypes:communicationReference=\"" + strFmsRef + "\" moreFollows=\"0\" numberOfObjectDescriptions=\"1\"", strAnswer);
		// The object description of index 1001 carries 03E9.
		Assert.Contains("byteArray=\"03E9\"", strAnswer);

		Assert.Contains("responseType=\"FmsAbort\"", Transaction("<fms:FmsAbortRequest fftypes:communicationReference=\"" + strFmsRef + "\"/>"));
		// After the FMS abort, the session's reference is refused.
		Assert.False(_Channel.TransactionRequest("t", Fdt + Read(strFmsRef, "1001", "") + "</FDT>"));
	}

	[Fact]
	public void NIErrorsAndUnknownReferencesAreAnsweredAsErrors()
	{
		Online();
		string strCommRef = Connect();
		string strFmsRef = Attr(Transaction(Initiate(strCommRef, "PT-101")), "fftypes:communicationReference");

		// Unknown index: the NI status, mapped to an FMS error.
		string strAnswer = Transaction(Read(strFmsRef, "9999", ""));
		Assert.Contains("<fms:FmsServiceError fftypes:communicationReference=\"" + strFmsRef + "\">", strAnswer);
		// The expected error fields are computed with CFFErrorCodeMapping for NI status -2 rather
		// than written out.
		CFFErrorCodeMapping.MappedCommDTM mapped = CFFErrorCodeMapping.ToErrorClassAndCode(-2);
		Assert.Contains(string.Format("<fms:ErrorInfo errorClass=\"{0}\" errorCode=\"{1}\" additionalCode=\"{2}\" additionalDescription=\"{3}\">",
			mapped.errorClass, mapped.errorCode, mapped.additionalCode, CFFErrorCodeMapping.nifStatusToString(-2)), strAnswer);

		// An object without a description.
		strAnswer = Transaction(GetOd(strFmsRef, "9999"));
		Assert.Contains("<fms:FmsServiceError fftypes:communicationReference=\"" + strFmsRef + "\">", strAnswer);
		// An error answer has no GetOd response part.
		Assert.DoesNotContain("FmsGetOdResponse", strAnswer);

		// A PD tag that is not on the link, a node address without a device.
		strAnswer = Transaction(Initiate(strCommRef, "XX-999"));
		Assert.Contains("<fms:FmsInitiateError><fms:CommonErrorType><fms:ErrorInfo errorClass=", strAnswer);
		// With no device at node 30, the answer is a communication error instead of an SM answer.
		Assert.Contains("<fdt:CommunicationError communicationError=\"noConnection\"/>", Transaction(SmIdentify(strCommRef, "30")));

		// Unknown communication references are refused by the channel.
		string strUnknown = Guid.NewGuid().ToString();
		Assert.False(_Channel.TransactionRequest("t", Fdt + Read(strUnknown, "1001", "") + "</FDT>"));
		Assert.False(_Channel.TransactionRequest("t", Fdt + SmIdentify(strUnknown, "20") + "</FDT>"));
		Assert.False(_Channel.TransactionRequest("t", Fdt + Initiate(strUnknown, "PT-101") + "</FDT>"));
	}

	[Fact]
	public void AbortDropsTheSessionOrTheWholeConnection()
	{
		Online();
		string strCommRef = Connect();
		string strFmsRef = Attr(Transaction(Initiate(strCommRef, "PT-101")), "fftypes:communicationReference");

		// The session's reference drops the session only (the answer to the identify comes after the abort ran).
		_Channel.Abort(Fdt + "<Abort fftypes:communicationReference=\"" + strFmsRef + "\"/></FDT>");
		Transaction(SmIdentify(strCommRef, "20"));
		Assert.False(_Channel.TransactionRequest("t", Fdt + Read(strFmsRef, "1001", "") + "</FDT>"));

		// Starts a new session on the connection, which is still open.
		strFmsRef = Attr(Transaction(Initiate(strCommRef, "PT-101")), "fftypes:communicationReference");
		_Channel.Abort(Fdt + "<Abort fftypes:communicationReference=\"" + strCommRef + "\"/></FDT>");
		// The whole-connection abort is polled for, up to 5 s, until no link remains.
		Assert.True(SpinWait.SpinUntil(() => ((CWChannel)_Channel).NumCommLinks() == 0, 5000));
		Assert.False(_Channel.TransactionRequest("t", Fdt + Read(strFmsRef, "1001", "") + "</FDT>"));
		Assert.False(_Channel.TransactionRequest("t", Fdt + SmIdentify(strCommRef, "20") + "</FDT>"));
	}

	[Fact]
	public void ADeviceThatLeavesTheLinkAbortsItsChildAndTheLiveList()
	{
		Online();
		string strCommRef = Connect();
		string strFmsRef = Attr(Transaction(Initiate(strCommRef, "TT-102")), "fftypes:communicationReference");
		LiveList("//l:Device[l:Tag='TT-102']");

		// Rewriting the file without the second block takes TT-102 off the link.
		File.WriteAllText(_strFile, Link);
		// The child gets an abort for its connection reference, not for the session's.
		Assert.Equal("abort " + strCommRef, _Child.Next());
		// Matches a list that lacks TT-102 and still has PT-101, so an empty device list does not
		// pass.
		LiveList("/l:LiveList[not(l:DeviceList/l:Device[l:Tag='TT-102'])]/l:DeviceList/l:Device[l:Tag='PT-101']");
		Assert.False(_Channel.TransactionRequest("t", Fdt + Read(strFmsRef, "1001", "") + "</FDT>"));
	}

	[Fact]
	public void ScanAnswersTheFrameWithTheDevicesOnTheLink()
	{
		// A device whose resource block holds no identification objects.
		File.WriteAllText(_strFile, Link + Second + "device 22 LT-103 ID-LT 0\nvfd FBAP\nblock RB-LT 4 1000\n");
		Online();
		Assert.True(((IFdtChannelSubTopology)_Channel).ScanRequest("scan"));
		string strPrefix = "OnScanResponse: scan | ";
		string strOutput = Output(strPrefix);
		// The XML is the rest of the line after the prefix, cut at the next newline.
		strOutput = strOutput.Substring(strOutput.IndexOf(strPrefix) + strPrefix.Length);
		XmlDocument scan = new XmlDocument();
		scan.LoadXml(strOutput.Substring(0, strOutput.IndexOf('\n')).TrimEnd());
		XmlNamespaceManager ns = new XmlNamespaceManager(scan.NameTable);
		ns.AddNamespace("x", "x-schema:DTMTopologyScanSchema.xml");
		ns.AddNamespace("fdt", "x-schema:FDTDataTypesSchema.xml");
		ns.AddNamespace("fftypes", "x-schema:FdtFFDataTypesSchema.xml");
		ns.AddNamespace("ffdevice", "x-schema:DtmFFSchema.xml");

		// The host's own entry is no device of the link; the device without identification has no VFD entry.
		Assert.Equal(3, scan.SelectNodes("/x:TopologyScan/ffdevice:FoundationFieldbusH1Device", ns).Count);
		Assert.Null(scan.SelectSingleNode("//ffdevice:FoundationFieldbusH1Device[@fdt:tag='LT-103']/fftypes:VfdIdentification", ns));
		// A scan with the card data present asks the user no question.
		Assert.DoesNotContain("UserDialog", _Output.ToString());
		XmlElement device = (XmlElement)scan.SelectSingleNode("//ffdevice:FoundationFieldbusH1Device[@fdt:tag='TT-102']", ns);
		Assert.Equal("ID-TT", device.GetAttribute("devID", "x-schema:FdtFFDataTypesSchema.xml"));
		Assert.Equal("21", device.SelectSingleNode("fftypes:DataLinkAddress/@nodeId", ns).Value);
		XmlElement vfd = (XmlElement)device.SelectSingleNode("fftypes:VfdIdentification", ns);
		// Hex values from the link data come back in decimal: DEV_TYPE 0102 is 258, DEV_REV 02 is
		// 2, and MANUFAC_ID 00F00001 is 15728641.
		Assert.Equal(new[] { "FBAP", "258", "2", "15728641" }, new[] { vfd.GetAttribute("vfdTag"), vfd.GetAttribute("devType"),
			vfd.GetAttribute("deviceRevision"), vfd.GetAttribute("manufacturerId", "x-schema:FDTDataTypesSchema.xml") });
	}

	[Fact]
	public void LiveListNamesTheDevicesFromTheCatalogueAndFollowsTheLink()
	{
		Online();
		// Waits until both complete devices, PT-101 and TT-102, are listed; incomplete entries are
		// not counted.
		XmlDocument doc = LiveList("/l:LiveList[count(l:DeviceList/l:Device[l:UnComplete='false']) = 2]");
		XmlNamespaceManager ns = LiveListNamespace(doc);
		XmlNode device = doc.SelectSingleNode("//l:Device[l:Tag='PT-101']", ns);
		// The numbers come from the link data in decimal: DEV_TYPE 0101 is 257, DEV_REV 01 is 1,
		// DD_REV 02 is 2, and MANUFAC_ID 00F00001 is 15728641.
		Assert.Equal(new[] { "20", "ID-PT", "15728641", "257", "1", "2", "Example Devices GmbH", "Pressure transmitter", "pressure" },
			new[] { "NodeAddress", "DeviceID", "ManufacturerID", "DeviceType", "DeviceRevision", "DDRevision", "ManufacturerName", "DeviceName", "DeviceClass" }
			.Select(strName => device.SelectSingleNode("l:" + strName, ns).InnerText).ToArray());
		// Either status is accepted.
		Assert.Contains(doc.SelectSingleNode("//l:StatusInformation/l:Status", ns).InnerText, new[] { "new", "update" });
		// The host is not listed as a device.
		Assert.Null(doc.SelectSingleNode("//l:Device[l:Tag='HOST']", ns));

		// A device that joins the link, of a type the catalogue does not know.
		File.WriteAllText(_strFile, Link + Second + "device 22 LT-103 ID-LT 0\nvfd FBAP\nblock RB-LT 4 1000\nparam DEV_TYPE 0007\n"
			+ "param DEV_REV 01\nparam DD_REV 01\nparam MANUFAC_ID 00F00001\n");
		// The live list follows the rewritten file: LT-103 appears as complete without going
		// offline.
		doc = LiveList("//l:Device[l:Tag='LT-103' and l:UnComplete='false']");
		device = doc.SelectSingleNode("//l:Device[l:Tag='LT-103']", LiveListNamespace(doc));
		Assert.Equal("Example Devices GmbH", device.SelectSingleNode("l:ManufacturerName", LiveListNamespace(doc)).InnerText);
		// DEV_TYPE 0007 has a manufacturer name but no device name.
		Assert.Null(device.SelectSingleNode("l:DeviceName", LiveListNamespace(doc)));
	}
}
