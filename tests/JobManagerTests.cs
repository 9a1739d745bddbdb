/*
 * Checks the job manager's scheduling with jobs whose executors only record their name or signal
 * an event. In the first test a gate job blocks the worker so that the other jobs can be queued
 * before any of them runs; releasing the gate then shows the order in which the queue hands them
 * out. The second test queues a throwing job ahead of one that records the thread it runs on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;
using ZenbeFen.JobManager;

public class JobManagerTests
{
	/// <summary>
	/// The executor appends its name under a lock on the list, because jobs run on the worker
	/// thread while the test reads the list. It always reports success.
	/// </summary>
	private static delAsyncJobExecute Record(List<string> Order, string strName)
	{
		return delegate(clsAsyncJob Job, bool bSynchronous) { lock (Order) { Order.Add(strName); } return true; };
	}

	[Fact]
	public void JobsRunByPriorityInQueueOrderAndAJobAddedAsFirstRunsFirst()
	{
		clsJobManager JobManager = new clsJobManager(false, -1, GetType(), "Test");
		List<string> Order = new List<string>();
		ManualResetEvent Running = new ManualResetEvent(false);
		ManualResetEvent Release = new ManualResetEvent(false);
		ManualResetEvent Done = new ManualResetEvent(false);

		// The first job holds the worker until all others are waiting.
		Assert.True(JobManager.QueueJob(new clsAsyncJob(0, "Gate", delegate(clsAsyncJob Job, bool bSynchronous) { Running.Set(); Release.WaitOne(); return true; })));
		Assert.True(Running.WaitOne(5000));

		// Done has very low priority, so it runs last; once it signals, every recorded job has
		// run.
		JobManager.QueueJob(new clsAsyncJob(clsAsyncJob.enumPriority.veryLow, 0, "Done", delegate(clsAsyncJob Job, bool bSynchronous) { Done.Set(); return true; }));
		// A gets no explicit priority. It ends up between D (high) and B (normal), and ahead of B,
		// which was queued after it.
		JobManager.QueueJob(new clsAsyncJob(0, "A", Record(Order, "A")));
		JobManager.QueueJob(new clsAsyncJob(clsAsyncJob.enumPriority.low, 0, "C", Record(Order, "C")));
		JobManager.QueueJob(new clsAsyncJob(clsAsyncJob.enumPriority.normal, 0, "B", Record(Order, "B")));
		JobManager.QueueJob(new clsAsyncJob(clsAsyncJob.enumPriority.high, 0, "D", Record(Order, "D")));

		// As CStdDriverComm.AddJobAsFirst: very high while it is queued, high afterwards.
		clsAsyncJob First = new clsAsyncJob(0, "First", Record(Order, "First"));
		// First is queued at very high and lowered to high right after. The expected order shows
		// it still runs before D, which was already queued at high.
		First.ChangePriority(clsAsyncJob.enumPriority.veryHigh);
		JobManager.QueueJob(First);
		First.ChangePriority(clsAsyncJob.enumPriority.high);

		Release.Set();
		Assert.True(Done.WaitOne(5000));
		// Done records nothing and the gate is not recorded, so five names remain.
		Assert.Equal(new[] { "First", "D", "A", "B", "C" }, Order.ToArray());
	}

	[Fact]
	public void JobsRunOnABackgroundWorkerThatOutlivesAThrowingExecutor()
	{
		clsJobManager JobManager = new clsJobManager(false, -1, GetType(), "Test");
		ManualResetEvent Done = new ManualResetEvent(false);
		Thread Worker = null;

		// The throwing job runs first; the next job completing proves the worker carried on after
		// the exception.
		JobManager.QueueJob(new clsAsyncJob(0, "Throws", delegate(clsAsyncJob Job, bool bSynchronous) { throw new InvalidOperationException(); }));
		// Worker is written before Done is set, so the test reads it only after the wait has
		// succeeded.
		JobManager.QueueJob(new clsAsyncJob(0, "Next", delegate(clsAsyncJob Job, bool bSynchronous) { Worker = Thread.CurrentThread; Done.Set(); return true; }));

		Assert.True(Done.WaitOne(5000));
		Assert.NotSame(Thread.CurrentThread, Worker);
		// A background thread does not keep the process alive when it exits.
		Assert.True(Worker.IsBackground);
	}
}
