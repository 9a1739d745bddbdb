/*
 * Builds a HART device DTM from the library's base classes: a comm module whose upload and
 * download queues the tests fill, a business object with no variables, and a DTM that ties the two
 * together. ParentCommunication answers connect and data-exchange requests with prepared HART
 * frames, and can hold answers so that a cancel or abort arrives in the middle of an upload. Each
 * test starts a DTM as a frame does, hands it the communication, requests an upload or download,
 * and waits for the finished notice that the frame container prints. ThrowingFrame checks that
 * exceptions from the frame's notices and close requests do not block later work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CWBaseDefinitions;
using CyleNor;
using Frame;
using Jigfdt.COMInterop;
using Jigfdt.Fdt100;
using Xunit;

/// <summary>The comm module of a device DTM as a library caller writes one; it connects on demand.</summary>
internal class ExampleDeviceComm : CWBaseDeviceComm
{
	/// <summary>
	/// The tests enqueue transactions here before a request; the base class takes them through
	/// GetUploadTransactions and GetDownloadTransactions.
	/// </summary>
	internal TransactionQueue Upload = new TransactionQueue();
	internal TransactionQueue Download = new TransactionQueue();
	/// <summary>
	/// Holds every response the base class reports, in arrival order. It is locked because
	/// responses come in on other threads than the test's.
	/// </summary>
	internal readonly List<BaseTransactionInfo> Answered = new List<BaseTransactionInfo>();

	public ExampleDeviceComm(bool bAsyncMode, CWBaseXMLConverter converter) : base(bAsyncMode)
	{
		// With DirectConnect off, the module does not connect up front; the upload test sees the
		// ConnectRequest only once an upload is requested.
		Configuration.DirectConnect = false;
		SetXMLConverter = converter;
	}

	/// <summary>
	/// Supplies no validation transactions: the ref queue is left as given and true is returned.
	/// </summary>
	protected override bool GetValidationTransactions(ref TransactionQueue TValidation, ref ITransactionCallback TCallback) { return true; }
	/// <summary>
	/// Hands over the field's queue itself, so what a test has enqueued is what runs.
	/// </summary>
	protected override void GetUploadTransactions(ref TransactionQueue TUpload, ref ITransactionCallback TCallback) { TUpload = Upload; }
	protected override void GetDownloadTransactions(ref TransactionQueue TDownload, ref ITransactionCallback TCallback) { TDownload = Download; }

	public override void OnTransactionResponse(BaseTransactionInfo TInfo)
	{
		lock (Answered) Answered.Add(TInfo);
	}
}

/// <summary>The business object of a library DTM that keeps no variables of its own.</summary>
internal class ExampleBusinessObject : CWCustomBusinessObject { }

internal class ExampleDeviceDtm : CWDeviceDTM
{
	public ExampleDeviceDtm(CWBaseComm comm)
	{
		// InitializeComponents wires the given comm module and a new business object into the DTM
		// base.
		InitializeComponents(comm, new ExampleBusinessObject());
	}

	/// <summary>
	/// Adds nothing to the information the base reports, and parameter calculation always succeeds.
	/// </summary>
	protected override void HandleIDtmInformation_GetInformation(ref InformationInfo DtmInfo) { }
	protected override bool CalculateParameters(ref CyleNor.ParameterInfo ParameterInfo) { return true; }
}

/// <summary>
/// The parent's communication, as the frame hands it in SetCommunication: it answers each request by
/// calling back the IFdtCommunicationEvents given in ConnectRequest, at once or, while Hold is set,
/// when AnswerHeld is called.
/// </summary>
internal class ParentCommunication : IFdtCommunication
{
	/// <summary>
	/// Records every frame received, connects and transactions alike. It is locked because requests
	/// arrive from the DTM's threads while the test reads them through Sent.
	/// </summary>
	internal readonly List<string> Requests = new List<string>();
	internal string ConnectResponse;
	/// <summary>
	/// Builds the response frame for a transaction from its request frame.
	/// </summary>
	internal Func<string, string> Answer;
	internal bool Hold;
	/// <summary>
	/// Holds each held transaction as invoke id and frame, in arrival order.
	/// </summary>
	private readonly Queue<string[]> _Held = new Queue<string[]>();
	private IFdtCommunicationEvents _Events;

	public bool ConnectRequest(IFdtCommunicationEvents callBack, string invokeId, string protocolId, string fieldbusFrame)
	{
		// Remembers the callback for later transaction and disconnect answers, so ConnectRequest
		// must come before either.
		_Events = callBack;
		lock (Requests) Requests.Add(fieldbusFrame);
		// The connect is answered at once inside the call, whatever Hold is set to.
		callBack.OnConnectResponse(invokeId, ConnectResponse);
		return true;
	}

	public bool TransactionRequest(string invokeId, string fieldbusFrame)
	{
		lock (Requests)
		{
			Requests.Add(fieldbusFrame);
			// While Hold is set, the request is recorded and queued, but it stays unanswered until
			// AnswerHeld is called.
			if (Hold)
			{
				_Held.Enqueue(new[] { invokeId, fieldbusFrame });
				return true;
			}
		}
		// Answers outside the lock, synchronously on the caller's thread.
		_Events.OnTransactionResponse(invokeId, Answer(fieldbusFrame));
		return true;
	}

	internal void AnswerHeld()
	{
		string[] held;
		// Takes the oldest held request; Queue.Dequeue throws an InvalidOperationException when
		// none is held.
		lock (Requests) held = _Held.Dequeue();
		_Events.OnTransactionResponse(held[0], Answer(held[1]));
	}

	/// <summary>
	/// Returns true when any recorded frame contains the text, e.g. an opening element name.
	/// </summary>
	internal bool Sent(string strPart)
	{
		lock (Requests) return Requests.Exists(r => r.Contains(strPart));
	}

	public bool DisconnectRequest(string invokeId, string fieldbusFrame)
	{
		// Every disconnect is answered at once with an empty FDT document.
		_Events.OnDisconnectResponse(invokeId, "<FDT/>");
		return true;
	}

	public void Abort(string communicationReference) { }
	public string GetSupportedProtocols() { return ""; }
	public bool SequenceBegin(string fieldbusFrame) { return true; }
	public bool SequenceStart(string fieldbusFrame) { return true; }
	public bool SequenceEnd(string fieldbusFrame) { return true; }
}

/// <summary>A frame whose calls for the finished notices and for closing a window throw, as a failed COM call does.</summary>
internal class ThrowingFrame : FrameContainer, IDtmEvents, IFdtActiveX
{
	/// <summary>
	/// Counts close requests that reached this frame. It is raised with Interlocked before each
	/// throw, so a failing call is still counted and reads from the test see every increment.
	/// </summary>
	internal int Closes;

	public ThrowingFrame(TextWriter Out) : base(Out, "") { }

	/// <summary>
	/// Listing IDtmEvents and IFdtActiveX again makes this class re-implement them, so calls
	/// through those interfaces reach these throwing members.
	/// </summary>
	void IDtmEvents.OnUploadFinished(string invokeId, bool success) { throw new InvalidOperationException(); }
	void IDtmEvents.OnDownloadFinished(string invokeId, bool success) { throw new InvalidOperationException(); }

	bool IFdtActiveX.CloseActiveXControlRequest(string invokeId)
	{
		Interlocked.Increment(ref Closes);
		throw new InvalidOperationException();
	}
}

/// <summary>A HART device DTM on the library's device base, its uploads and downloads answering the frame.</summary>
public class LibraryDtmTests
{
	/// <summary>
	/// The frame output that WaitForFrame searches; each test gets a fresh one.
	/// </summary>
	readonly StringWriter _Output = new StringWriter();
	readonly ParentCommunication _Parent = new ParentCommunication();
	readonly ExampleDeviceComm _Comm = new ExampleDeviceComm(true, new CWHARTXMLConverter());
	readonly ExampleDeviceDtm _Dtm;

	public LibraryDtmTests()
	{
		// The parent's connect answer carries communication reference C1, the reference that
		// OnAbort is later called with.
		_Parent.ConnectResponse = CWHARTXMLConverter.BuildHARTConnectResponseFrame("", null, null, "C1", null, "0");
		// Every transaction gets the same answer: data FE1A2B and device status 64. The upload
		// test finds these as the bytes 0xFE, 0x1A, 0x2B and status 64.
		_Parent.Answer = frame => CWHARTXMLConverter.BuildHARTDataExchangeResponseFrame("0", "C1", "FE1A2B", "64", "0");
		_Dtm = Started(new ExampleDeviceDtm(_Comm), new FrameContainer(_Output, ""));
	}

	/// <summary>A library DTM as the frame starts it, put into the state Config leaves by the test's own call.</summary>
	internal static T Started<T>(T dtm, FrameContainer container) where T : CWBaseDTM
	{
		((UCOMIPersistStreamInit)dtm).InitNew();
		// Environment gives the system tag and the container that receives the DTM's notices;
		// InitNew then names the device type.
		Assert.True(dtm.Environment("DEV_1", container));
		Assert.True(dtm.InitNew("<FDT xmlns=\"x-schema:DTMInitSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">"
			+ "<fdt:DtmDeviceType><fdt:VersionInformation name=\"Example\"/></fdt:DtmDeviceType></FDT>"));
		Assert.True(dtm.SetState(FDT_STATE.CONFIGURED));
		return dtm;
	}

	internal static void WaitFor(Func<bool> condition)
	{
		// Spins for up to 5 s; the assert fails if the condition is still false.
		Assert.True(SpinWait.SpinUntil(condition, 5000));
	}

	void WaitForFrame(string strText)
	{
		// The output is read under a lock on the writer.
		WaitFor(() => { lock (_Output) return _Output.ToString().Contains(strText); });
	}

	void Request(TransactionQueue queue, params string[] ids)
	{
		foreach (string id in ids)
		{
			// Only the invoke id varies; it comes back as InvokeID on the answered transaction.
			queue.Enqueue(new HARTTransactionInfo(null, id, "", 0));
		}
	}

	void UploadHeld()
	{
		// The connect still goes through at once, but the data exchanges are held.
		Assert.True(_Dtm.SetCommunication(_Parent));
		_Parent.Hold = true;
		Request(_Comm.Upload, "u1", "u2");
		Assert.True(_Dtm.UploadRequest("up", ""));
		// Returns once the first data exchange is out and waiting for its answer.
		WaitFor(() => _Parent.Sent("<DataExchangeRequest"));
	}

	[Fact]
	public void UploadConnectsAndDownloadRunsOnlineBothAnsweringTheFrame()
	{
		// Without a communication the request is refused.
		Assert.False(_Dtm.UploadRequest("up", ""));

		Assert.True(_Dtm.SetCommunication(_Parent));
		Request(_Comm.Upload, "u1", "u2");
		// Two transactions are queued; the upload connects and then sends both.
		Assert.True(_Dtm.UploadRequest("up", ""));
		WaitForFrame("OnUploadFinished: up | True");
		// The on-demand connect leaves the DTM online after the upload.
		Assert.Equal(FDT_STATE.ONLINE, _Dtm.CurrentState);
		// The connect request carries an empty tag and short address 0.
		Assert.True(_Parent.Sent("<ConnectRequest fdt:tag=\"\"><ShortAddress shortAddress=\"0\"/>"));
		Assert.True(_Parent.Sent("<DataExchangeRequest commandNumber=\"0\" communicationReference=\"C1\">"));
		// Index 1 is u2, the second response recorded.
		HARTTransactionInfo answered = (HARTTransactionInfo)_Comm.Answered[1];
		Assert.Equal("u2", answered.InvokeID);
		Assert.Equal(new byte[] { 0xFE, 0x1A, 0x2B }, answered.DataResponse);
		Assert.Equal(64, answered.DeviceStatus);

		Request(_Comm.Download, "d1");
		Assert.True(_Dtm.DownloadRequest("down", ""));
		WaitForFrame("OnDownloadFinished: down | True");
		// Counts two upload answers plus one download answer.
		Assert.Equal(3, _Comm.Answered.Count);
	}

	[Fact]
	public void AnUploadCancelledInProgressFinishesAsFailed()
	{
		UploadHeld();
		// Cancelling is accepted while u1 is still unanswered.
		Assert.True(_Dtm.CancelAction("up"));
		// The transaction already sent still answers; the rest of the block is dropped.
		_Parent.AnswerHeld();
		WaitForFrame("OnUploadFinished: up | False");
		// Assert.Single fails if u2 was answered as well.
		Assert.Equal("u1", Assert.Single(_Comm.Answered).InvokeID);
		// Cancelling ends the upload without giving up the connection.
		Assert.Equal(FDT_STATE.ONLINE, _Dtm.CurrentState);
	}

	[Fact]
	public void AnAbortFailsTheUploadsTransactionsWithTheProtocolsCommunicationError()
	{
		UploadHeld();
		// C1 is the communication reference of the parent connect.
		_Dtm.OnAbort("C1");
		WaitForFrame("OnUploadFinished: up | False");
		// The abort drops the connection, so the DTM falls back to COMMUNICATIONSET rather than
		// ONLINE.
		Assert.Equal(FDT_STATE.COMMUNICATIONSET, _Dtm.CurrentState);
		// Both u1 and u2 come back, in that order, each failed with the abort.
		Assert.Equal(new[] { "u1", "u2" }, _Comm.Answered.ConvertAll(t => t.InvokeID));
		foreach (BaseTransactionInfo failed in _Comm.Answered)
		{
			Assert.Equal(COMMUNICATION_ERROR.ABORT, failed.CommError);
			Assert.Contains(ConverterTests.Hart + "<fdt:CommunicationError communicationError=\"abort\"", failed.FieldbusFrameResponse);
		}
	}

	[Fact]
	public void AFrameThatThrowsOnTheFinishedNoticeStillGetsTheDatasetBack()
	{
		// A second DTM whose frame throws on both finished notices; its comm module has no
		// transactions queued.
		ExampleDeviceDtm dtm = Started(new ExampleDeviceDtm(new ExampleDeviceComm(true, new CWHARTXMLConverter())), new ThrowingFrame(_Output));
		Assert.True(dtm.SetCommunication(_Parent));
		Assert.True(dtm.UploadRequest("up", ""));
		// The dataset lock is released even though the notice threw, which lets the download
		// start.
		WaitFor(() => !dtm.HasDatasetLock);
		Assert.True(dtm.DownloadRequest("down", ""));
		WaitFor(() => !dtm.HasDatasetLock);
	}

	[Fact]
	public void AFrameThatThrowsOnACloseRequestStillGetsTheNextOne()
	{
		ThrowingFrame frame = new ThrowingFrame(_Output);
		ExampleDeviceDtm dtm = Started(new ExampleDeviceDtm(new ExampleDeviceComm(true, new CWHARTXMLConverter())), frame);
		// Both requests are accepted even though the frame's close call throws. Closes reaching 2
		// shows that the second request still got through.
		Assert.True(dtm.ActiveX.CloseActiveXRequest("w1"));
		Assert.True(dtm.ActiveX.CloseActiveXRequest("w2"));
		WaitFor(() => frame.Closes == 2);
	}
}
