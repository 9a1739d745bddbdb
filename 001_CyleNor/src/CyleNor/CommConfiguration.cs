namespace CyleNor
{
	/// <summary>
	/// Behaviour switches of one communication module.
	/// </summary>
	public class CommConfiguration
	{
		#region Fields
		private bool _bDirectConnect = true;
		private int _nMaxPendingJobs = 1;
		private bool _bPerformTransactionsOnDisconnect = false;
		#endregion Fields

		#region Properties
		/// <summary>
		/// True: SetCommunication connects at once, and no automatic connect is made for a
		/// transaction request in COMMUNICATIONSET.
		/// </summary>
		public bool DirectConnect
		{
			get { return _bDirectConnect; }
			set { _bDirectConnect = value; }
		}

		/// <summary>
		/// The number of transactions sent and not yet answered at which no further one is sent.
		/// </summary>
		public int MaxPendingJobs
		{
			get { return _nMaxPendingJobs; }
			set { _nMaxPendingJobs = value; }
		}

		/// <summary>
		/// True: a disconnect waits until the queued transaction blocks are done.
		/// </summary>
		public bool PerformTransactionsOnDisconnect
		{
			get { return _bPerformTransactionsOnDisconnect; }
			set { _bPerformTransactionsOnDisconnect = value; }
		}
		#endregion Properties
	}
}
