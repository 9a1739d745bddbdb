using System;
using System.Threading;

namespace CyleNor
{
	/// <summary>
	/// Runs a delegate on a thread-pool thread without waiting for it.
	/// </summary>
	public static class ThreadUtil
	{
		/// <summary>
		/// Calls d with args on the thread pool. args may be null for a parameterless delegate.
		/// </summary>
		public static void FireAndForget(Delegate d, params object[] args)
		{
			ThreadPool.QueueUserWorkItem(delegate(object state)
			{
				try
				{
					d.DynamicInvoke(args);
				}
				catch (Exception)
				{
					// Nobody waits for the call, so a failure ends only this call.
				}
			});
		}
	}
}
