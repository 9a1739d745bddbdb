using System.Collections;

namespace CyleNor
{
	public abstract partial class CWBaseCommFDTCommEvents
	{
		#region Scheduler
		/// <summary>
		/// Takes the next waiting block, searching from nStartPriority down to the lowest
		/// priority, and removes it from the waiting table. Each priority serves at most its
		/// queue limit of blocks in a row; then one block of a lower priority that has work goes
		/// first, so lower priorities do not starve. Ids of cancelled or removed blocks are
		/// skipped. While the DTM is ONLINE_VALIDATING no block is taken, the validation block
		/// runs on its own. Returns null when nothing can be served. Called under the lock of
		/// the pending transactions.
		/// </summary>
		private TransactionBlock GetNextTransactionBlock(int nStartPriority)
		{
			// The validation block is entered in the table but run directly, so it is dropped
			// from the table once it is done.
			ArrayList alDoneIds = new ArrayList();
			foreach (DictionaryEntry entry in _htWaitingTransactionBlocks)
			{
				if (((TransactionBlock)entry.Value).CurrentState == CWBaseDefinitions.TBLOCK_STATE.ZOMBIE)
				{
					alDoneIds.Add(entry.Key);
				}
			}
			foreach (object id in alDoneIds)
			{
				_htWaitingTransactionBlocks.Remove(id);
			}

			if (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING)
			{
				return null;
			}

			for (int nPriority = nStartPriority; nPriority < (int)CWBaseDefinitions.TRANSACTION_PRIORITY.COUNT; nPriority++)
			{
				Queue queueIds = _queueWaitingTransactionBlocks[nPriority];

				// Drop the ids of blocks that were cancelled or removed meanwhile.
				while (queueIds.Count > 0)
				{
					TransactionBlock tBlock = (TransactionBlock)_htWaitingTransactionBlocks[queueIds.Peek()];
					if ((tBlock != null) && (tBlock.CurrentState != CWBaseDefinitions.TBLOCK_STATE.CANCELLED))
					{
						break;
					}
					queueIds.Dequeue();
				}

				if (queueIds.Count == 0)
				{
					// The row of this priority ends with its queue.
					_PriorityCounter[nPriority] = 0;
					continue;
				}

				if (_PriorityCounter[nPriority] >= _PriorityQueueLimit[nPriority])
				{
					_PriorityCounter[nPriority] = 0;
					TransactionBlock tLowerBlock = GetNextTransactionBlock(nPriority + 1);
					if (tLowerBlock != null)
					{
						return tLowerBlock;
					}
				}

				_PriorityCounter[nPriority]++;
				object nextId = queueIds.Dequeue();
				TransactionBlock tNextBlock = (TransactionBlock)_htWaitingTransactionBlocks[nextId];
				_htWaitingTransactionBlocks.Remove(nextId);
				return tNextBlock;
			}
			return null;
		}
		#endregion Scheduler
	}
}
