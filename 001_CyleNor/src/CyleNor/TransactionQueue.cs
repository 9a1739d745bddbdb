using System.Collections;

namespace CyleNor
{
	/// <summary>
	/// A FIFO of BaseTransactionInfo.
	/// </summary>
	public class TransactionQueue : Queue
	{
		#region Constructor
		public TransactionQueue()
		{
		}

		/// <summary>
		/// A queue holding a single transaction.
		/// </summary>
		public TransactionQueue(BaseTransactionInfo TInfo)
		{
			Enqueue(TInfo);
		}
		#endregion Constructor
	}
}
