using CWBaseDefinitions;

namespace CyleNor
{
	/// <summary>
	/// An ordered batch of transactions with one callback, scheduled as a unit by the
	/// communication layer. Its state changes are reported to the callback.
	/// </summary>
	public class TransactionBlock
	{
		#region Fields
		private TransactionQueue _Transactions;
		private ITransactionCallback _Callback;
		private TRANSACTION_TYPE _Type;
		private TRANSACTION_PRIORITY _Priority;
		private TBLOCK_ATTRIBUTES _Attributes;
		private string _strInvokeId;
		private string _strProgressLabel;
		private TBLOCK_STATE _CurrentState = TBLOCK_STATE.NONE;
		private BLOCK_RESULT _BlockResult = BLOCK_RESULT.TRUE;
		private int _nNumberOfTransactions;
		private int _nPendingTransactions = 0;
		private int _nFinishedTransactions = 0;
		#endregion Fields

		#region Constructor
		/// <summary>
		/// Every queued transaction is bound to this block. The number of transactions is fixed
		/// here; it is the base of the progress.
		/// </summary>
		public TransactionBlock(TransactionQueue TQueue, ITransactionCallback TCallback, TRANSACTION_TYPE type,
			TRANSACTION_PRIORITY priority, TBLOCK_ATTRIBUTES attributes, string invokeId, string strProgressLabel)
		{
			_Transactions = TQueue;
			_Callback = TCallback;
			_Type = type;
			_Priority = priority;
			_Attributes = attributes;
			_strInvokeId = invokeId;
			_strProgressLabel = strProgressLabel;

			foreach (BaseTransactionInfo TInfo in _Transactions)
			{
				TInfo.TBlock = this;
			}
			_nNumberOfTransactions = _Transactions.Count;
		}
		#endregion Constructor

		#region Properties
		public string InvokeId
		{
			get { return _strInvokeId; }
		}

		/// <summary>
		/// The transactions not yet sent.
		/// </summary>
		public TransactionQueue Transactions
		{
			get { return _Transactions; }
		}

		public ITransactionCallback Callback
		{
			get { return _Callback; }
		}

		public TRANSACTION_TYPE Type
		{
			get { return _Type; }
		}

		public TRANSACTION_PRIORITY Priority
		{
			get { return _Priority; }
		}

		public TBLOCK_ATTRIBUTES Attributes
		{
			get { return _Attributes; }
		}

		public TBLOCK_STATE CurrentState
		{
			get { return _CurrentState; }
		}

		/// <summary>
		/// Sets the state and reports it to the callback.
		/// </summary>
		public TBLOCK_STATE SetCurrentState
		{
			set
			{
				_CurrentState = value;
				if (_Callback != null)
				{
					_Callback.OnTransactionBlockStateChange(this, value);
				}
			}
		}

		/// <summary>
		/// TRUE until a failure or a cancel sets it to FALSE.
		/// </summary>
		public BLOCK_RESULT BlockResult
		{
			get { return _BlockResult; }
			set { _BlockResult = value; }
		}

		/// <summary>
		/// Progress is shown only for blocks with a label.
		/// </summary>
		public bool ShowProgress
		{
			get { return !string.IsNullOrEmpty(_strProgressLabel); }
		}

		public string ProgressLabel
		{
			get { return _strProgressLabel; }
		}

		/// <summary>
		/// The number of transactions the block was built with.
		/// </summary>
		public int NumberOfTransactions
		{
			get { return _nNumberOfTransactions; }
		}

		/// <summary>
		/// Transactions sent and not yet answered.
		/// </summary>
		public int PendingTransactions
		{
			get { return _nPendingTransactions; }
		}

		public int SetPendingTransactions
		{
			set { _nPendingTransactions = value; }
		}

		public int FinishedTransactions
		{
			get { return _nFinishedTransactions; }
		}

		public int SetFinishedTransactions
		{
			set { _nFinishedTransactions = value; }
		}
		#endregion Properties
	}
}
