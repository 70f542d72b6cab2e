using ZenbeFen.BaseDefinitions;

using ZenbeFen.Communication;

namespace CyleNor
{
	public abstract partial class CWTransactionManagerBase
	{
		/// <summary>
		/// Takes the next waiting block, highest priority first (called under the lock of the pending transactions).
		/// Cancelled blocks are dropped; while an exclusive access is held, blocks of other owners are suspended.
		/// A priority that had its limit of blocks in a row gives one turn to the lower priorities that wait.
		/// </summary>
		/// <param name="startPriority">The highest priority to look at.</param>
		/// <returns>The block, removed from the waiting blocks, or null.</returns>
		private TransactionBlock GetNextTransactionBlock(int startPriority)
		{
			// Set when a priority gave up its turn; the search is then repeated once from
			// startPriority.
			bool bSkipped = false;
			for (int nPrio = startPriority; nPrio < (int)TRANSACTION_PRIORITY.TPRIO_UNDEFINED; nPrio++)
			{
				System.Collections.Queue queue = _queueWaitingTransactionBlocks[nPrio];
				if (queue.Count == 0)
					continue;
				// A limit of 0 never skips. With the default limit of 3, the fourth block of a
				// priority gives up its turn when any lower queue holds an id.
				if (_PriorityQueueLimit[nPrio] != 0 && _PriorityCounter[nPrio] >= _PriorityQueueLimit[nPrio] && LowerPriorityWaiting(nPrio))
				{
					// Reset to 0 so the repeated search serves this priority, even if the lower
					// queues held only ids of cancelled blocks.
					_PriorityCounter[nPrio] = 0;
					bSkipped = true;
					continue;
				}
				while (queue.Count > 0)
				{
					// The id is dequeued before the checks, so the ids of cancelled blocks leave
					// the queue here.
					string strInvokeId = (string)queue.Dequeue();
					TransactionBlock TBlock = (TransactionBlock)_htWaitingTransactionBlocks[strInvokeId];
					if (TBlock == null || TBlock.CurrentState == TBLOCK_STATE.TBLOCK_INVALID)
						continue;
					if (_strExclusiveKey != null && TBlock.ExclusiveKey != _strExclusiveKey)
					{
						// The block stays in the waiting table, so a cancel still finds it while
						// it is suspended.
						_queueSuspendedTransactionBlocks[nPrio].Enqueue(strInvokeId);
						continue;
					}
					_htWaitingTransactionBlocks.Remove(strInvokeId);
					_PriorityCounter[nPrio]++;
					return TBlock;
				}
			}
			// the lower priorities had only cancelled blocks: the skipped one goes on
			return bSkipped ? GetNextTransactionBlock(startPriority) : null;
		}

		/// <summary>
		/// Puts the blocks suspended while an exclusive access was held back in line, ahead of the blocks that came meanwhile
		/// (called under the lock of the pending transactions once the access is released).
		/// </summary>
		private void ResumeSuspendedTransactionBlocks()
		{
			for (int i = 0; i < (int)TRANSACTION_PRIORITY.TPRIO_UNDEFINED; i++)
			{
				// Suspended ids go first and the newer ids follow, so each group keeps its order.
				// The queues are swapped rather than copied back.
				while (_queueWaitingTransactionBlocks[i].Count > 0)
					_queueSuspendedTransactionBlocks[i].Enqueue(_queueWaitingTransactionBlocks[i].Dequeue());
				_queueWaitingTransactionBlocks[i] = _queueSuspendedTransactionBlocks[i];
				_queueSuspendedTransactionBlocks[i] = new System.Collections.Queue();
			}
		}

		private bool LowerPriorityWaiting(int nPrio)
		{
			for (int i = nPrio + 1; i < (int)TRANSACTION_PRIORITY.TPRIO_UNDEFINED; i++)
			{
				// Counts any id, including those of cancelled blocks.
				if (_queueWaitingTransactionBlocks[i].Count > 0)
					return true;
			}
			return false;
		}
	}
}
