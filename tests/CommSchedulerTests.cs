using System.Collections.Generic;
using System.Reflection;
using CWBaseDefinitions;
using CyleNor;
using Xunit;

/// <summary>
/// The block scheduler of the comm layer, through a device DTM and its comm module joined as a
/// library caller joins them. Blocks are queued through the public TransactionRequest while the
/// DTM is GOINGONLINE (they wait there as they do during a connect); the private scheduler is
/// then asked for the next block as PerformNextJob asks it. A dropped connection fails the blocks
/// still waiting.
/// </summary>
public class CommSchedulerTests
{
	private readonly ExampleDeviceComm _Comm = new ExampleDeviceComm(false, new CWHARTXMLConverter());
	private readonly ExampleDeviceDtm _Dtm;

	public CommSchedulerTests()
	{
		_Dtm = new ExampleDeviceDtm(_Comm);
		SetState(FDT_STATE.GOINGONLINE);
	}

	private void SetState(FDT_STATE state)
	{
		typeof(CWBaseDTM).GetMethod("SetState", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(_Dtm, new object[] { state });
	}

	private void QueueBlock(string strId, TRANSACTION_PRIORITY priority)
	{
		Assert.True(_Comm.TransactionRequest(new TransactionQueue(new BaseTransactionInfo()), _Comm,
			priority, TRANSACTION_TYPE.STANDARD, strId, null));
	}

	private List<string> ServeAll()
	{
		MethodInfo next = typeof(CWBaseCommFDTCommEvents).GetMethod("GetNextTransactionBlock",
			BindingFlags.NonPublic | BindingFlags.Instance);
		List<string> served = new List<string>();
		TransactionBlock tBlock;
		while ((tBlock = (TransactionBlock)next.Invoke(_Comm, new object[] { 0 })) != null)
		{
			served.Add(tBlock.InvokeId);
		}
		return served;
	}

	[Fact]
	public void HigherPrioritiesGoFirstButLowerOnesGetTheirTurn()
	{
		for (int i = 1; i <= 5; i++)
		{
			QueueBlock("H" + i, TRANSACTION_PRIORITY.HIGHEST);
		}
		QueueBlock("N1", TRANSACTION_PRIORITY.NORMAL);
		QueueBlock("L1", TRANSACTION_PRIORITY.LOWEST);

		// The default limit lets a priority serve 3 blocks in a row before a lower one has a turn.
		Assert.Equal(new[] { "H1", "H2", "H3", "N1", "H4", "H5", "L1" }, ServeAll());
	}

	[Fact]
	public void CancelledBlocksAreSkipped()
	{
		QueueBlock("A", TRANSACTION_PRIORITY.NORMAL);
		QueueBlock("B", TRANSACTION_PRIORITY.NORMAL);
		QueueBlock("C", TRANSACTION_PRIORITY.LOW);

		// The id of a cancelled block stays in its priority queue.
		Assert.True(_Comm.TransactionBlockCancel("A"));

		Assert.Equal(new[] { "B", "C" }, ServeAll());
	}

	[Fact]
	public void AnUnexpectedDisconnectWithoutInvokeIdFailsTheWaitingBlocks()
	{
		QueueBlock("A", TRANSACTION_PRIORITY.NORMAL);
		SetState(FDT_STATE.ONLINE);

		// The parent drops the connection on its own and reports it with no invoke id.
		_Comm.OnDisconnectResponse(null, "<FDT/>");
		LibraryDtmTests.WaitFor(() => _Dtm.CurrentState == FDT_STATE.COMMUNICATIONSET);
		Assert.Equal(COMMUNICATION_ERROR.NO_CONNECTION, Assert.Single(_Comm.Answered).CommError);
		Assert.Empty(ServeAll());
	}
}
