using System;
using System.Collections;
using System.Threading;

namespace CyleNor
{
	/// <summary>
	/// Runs delegates on a private background thread, one after the other in the order they were
	/// handed in.
	/// </summary>
	public class Asynchronizer : IDisposable
	{
		#region WorkItem
		/// <summary>
		/// One queued call and its completion.
		/// </summary>
		private class WorkItem : IAsyncResult
		{
			private Delegate _Method;
			private object[] _Args;
			private bool _bCompleted = false;
			private ManualResetEvent _evtCompleted = null;

			public WorkItem(Delegate method, object[] args)
			{
				_Method = method;
				_Args = args;
			}

			public void Execute()
			{
				try
				{
					_Method.DynamicInvoke(_Args);
				}
				catch (Exception)
				{
					// The caller never ends the call, so a failure ends only this item and the
					// worker goes on with the next one.
				}
				lock (this)
				{
					_bCompleted = true;
					if (_evtCompleted != null)
					{
						_evtCompleted.Set();
					}
				}
			}

			public bool IsCompleted
			{
				get { lock (this) { return _bCompleted; } }
			}

			public WaitHandle AsyncWaitHandle
			{
				get
				{
					lock (this)
					{
						if (_evtCompleted == null)
						{
							_evtCompleted = new ManualResetEvent(_bCompleted);
						}
						return _evtCompleted;
					}
				}
			}

			public object AsyncState
			{
				get { return null; }
			}

			public bool CompletedSynchronously
			{
				get { return false; }
			}
		}
		#endregion WorkItem

		#region Fields
		private Queue _queueWorkItems;
		private bool _bStop;
		#endregion Fields

		#region Constructor
		public Asynchronizer()
		{
			_queueWorkItems = new Queue();
			_bStop = false;

			Thread workerThread = new Thread(new ThreadStart(Run));
			workerThread.IsBackground = true;
			workerThread.Name = "Asynchronizer";
			workerThread.Start();
		}
		#endregion Constructor

		#region Public methods
		/// <summary>
		/// Queues method(args) for the worker and returns at once.
		/// </summary>
		public IAsyncResult BeginInvoke(Delegate method, object[] args)
		{
			WorkItem item = new WorkItem(method, args);
			lock (_queueWorkItems)
			{
				_queueWorkItems.Enqueue(item);
				Monitor.Pulse(_queueWorkItems);
			}
			return item;
		}

		/// <summary>
		/// Stops the worker; calls still queued are dropped.
		/// </summary>
		public void Dispose()
		{
			lock (_queueWorkItems)
			{
				_bStop = true;
				_queueWorkItems.Clear();
				Monitor.Pulse(_queueWorkItems);
			}
		}
		#endregion Public methods

		#region Private methods
		private void Run()
		{
			while (true)
			{
				WorkItem item;
				lock (_queueWorkItems)
				{
					while ((_bStop == false) && (_queueWorkItems.Count == 0))
					{
						Monitor.Wait(_queueWorkItems);
					}
					if (_bStop == true)
					{
						return;
					}
					item = (WorkItem)_queueWorkItems.Dequeue();
				}
				item.Execute();
			}
		}
		#endregion Private methods
	}
}
