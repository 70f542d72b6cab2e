using System.Collections;
using ZenbeFen.BaseDefinitions;

namespace ZenbeFen.Communication
{
    /// <summary>
    /// TransactionTypeValidation equals TT_EXCLUSIVE.
    /// </summary>
    public enum TRANSACTION_TYPE { TT_NORMAL, TT_UPLOAD, TT_DOWNLOAD, TT_EXCLUSIVE, TransactionTypeValidation = TT_EXCLUSIVE }

    /// <summary>Priorities of transaction blocks, TPRIO_HIGHEST first; TPRIO_UNDEFINED is the number of priorities.</summary>
    public enum TRANSACTION_PRIORITY { TPRIO_HIGHEST = 0, TPRIO_HIGH, TPRIO_NORMAL, TPRIO_LOW, TPRIO_LOWEST, TPRIO_UNDEFINED, TransactionPriorityLow = TPRIO_LOW }

    public enum TBLOCK_ATTRIBUTES { TATT_NORMAL, TATT_FULL, TBLOCK_ATTRIBUTE_None = TATT_NORMAL }

    /// <summary>
    /// FAIL equals BR_FAILED.
    /// </summary>
    public enum BLOCK_RESULT { BR_SUCCEEDED, BR_FAILED, FAIL = BR_FAILED }

    /// <summary>Receives the responses of the transactions of a block and the state changes of the block.</summary>
    public interface ITransactionCallback
    {
        void OnTransactionResponse(BaseTransactionInfo TInfo);
        void OnTransactionBlockStateChange(TransactionBlock TBlock, TBLOCK_STATE blockState);
    }

    /// <summary>Provides the transactions of an upload or download of the device data set.</summary>
    public interface ITMUpDownload
    {
        /// <summary>
        /// The implementation fills both the queue and the callback through ref.
        /// </summary>
        void GetUploadTransactions(string strInvokeId, ref TransactionQueue TUpload, ref ITransactionCallback TCallback);
        void GetDownloadTransactions(string strInvokeId, ref TransactionQueue TDownload, ref ITransactionCallback TCallback);
    }

    /// <summary>Queues transactions with the device (implemented by the transaction manager of the DTM).</summary>
    public interface ITransactionManager
    {
        bool TransactionRequest(BaseTransactionInfo TransInfo);
        bool TransactionRequest(BaseTransactionInfo TransInfo, ITransactionCallback pCallback);
        bool TransactionRequest(BaseTransactionInfo TransInfo, ITransactionCallback pCallback, TRANSACTION_PRIORITY nPriority);
        bool TransactionRequest(BaseTransactionInfo TInfo, TRANSACTION_PRIORITY nPriority);
        bool TransactionRequest(TransactionQueue TInfos, TRANSACTION_TYPE type, string invokeId, string strProgressLabel);
        bool TransactionRequest(TransactionQueue TInfos, ITransactionCallback pCallback, TRANSACTION_PRIORITY nPriority, TRANSACTION_TYPE type, string invokeId, string strProgressLabel);
        bool TransactionRequest(TransactionBlock TBlock);
        bool TransactionBlockCancel(string invokeId);
        bool TriggerNextJob();
        void ClearAllJobs(COMMUNICATION_ERROR commError);
        void ClearInvokeId(COMMUNICATION_ERROR commError, string invokeId);
        void SetPriorityQueueLimit(params uint[] iPriorityQueueMaximum);
        BaseCommXMLConverter XMLConverter { get; }
    }

    /// <summary>Context the caller attaches to a transaction.</summary>
    public class BaseContextInfo
    {
        public BaseContextInfo()
        {
        }
    }

    /// <summary>Context that follows the state of its transaction and allows a number of retries.</summary>
    public class BaseStatusContextInfo : BaseContextInfo
    {
        private enumStatus _Status = enumStatus.Initialized;
        /// <summary>
        /// Retries left; the count stops at zero and never wraps.
        /// </summary>
        private uint _nRetries;

        public BaseStatusContextInfo(string strName, string strDescription, uint nRetries)
        {
            _nRetries = nRetries;
        }

        public void ChangeStatus(enumStatus newStatus)
        {
            // The state is stored before OnStatusChange runs, so an override already sees it
            // through GetCurrentState. The hook runs even when the state is unchanged.
            _Status = newStatus;
            OnStatusChange(newStatus);
        }

        protected virtual void OnStatusChange(enumStatus newStatus)
        {
        }

        public virtual enumStatus GetCurrentState()
        {
            return _Status;
        }

        /// <summary>Uses up one retry; false when none is left.</summary>
        public bool StartRetry()
        {
            // Example: with 2 retries, calls return true, true, then false for good.
            if (_nRetries == 0)
                return false;
            _nRetries--;
            return true;
        }
    }

    /// <summary>One transaction with the device: request and response frame, result.</summary>
    public class BaseTransactionInfo
    {
        public BaseTransactionInfo()
        {
            // Every transaction starts with NONE, so it counts as successful until an error is
            // set.
            CommError = COMMUNICATION_ERROR.NONE;
        }

        public string InvokeID { get; set; }
        public BaseContextInfo ContextInfo { get; set; }
        public string CommRef { get; set; }
        public string FieldbusFrameRequest { get; set; }
        public string FieldbusFrameResponse { get; set; }
        public COMMUNICATION_ERROR CommError { get; set; }
        /// <summary>The block the transaction belongs to.</summary>
        public TransactionBlock TBlock { get; set; }
        /// <summary>
        /// Depends on CommError alone, so a transaction with no response yet counts as successful.
        /// </summary>
        public bool TransactionSuccessful { get { return CommError == COMMUNICATION_ERROR.NONE; } }
    }

    /// <summary>Asks the transaction manager for exclusive access; answered with the key.</summary>
    public class RequestExclusiveTransaction : BaseTransactionInfo
    {
        public string ExclusiveKey { get; set; }
        public bool AccessGained { get; set; }
    }

    /// <summary>Gives the exclusive access of the block's ExclusiveKey back.</summary>
    public class ReleaseExclusiveTransaction : BaseTransactionInfo
    {
        public bool ReleaseAccepted { get; set; }
    }

    public class TransactionQueue : Queue
    {
        public TransactionQueue()
        {
        }

        /// <summary>
        /// A one-transaction queue for the request overloads that take a queue.
        /// </summary>
        public TransactionQueue(BaseTransactionInfo TInfo)
        {
            Enqueue(TInfo);
        }
    }

    /// <summary>Transactions sent one after the other, with one callback, type, priority and invoke id.</summary>
    public class TransactionBlock
    {
        private TBLOCK_STATE _CurrentState = TBLOCK_STATE.TBLOCK_READY;

        public TransactionBlock(TransactionQueue TInfos, ITransactionCallback pCallback, TRANSACTION_TYPE type, TRANSACTION_PRIORITY nPriority,
            TBLOCK_ATTRIBUTES attributes, string invokeId, string strProgressLabel)
        {
            // The block keeps the caller's queue object itself; AddTransaction enqueues into it.
            Transactions = TInfos;
            Callback = pCallback;
            Type = type;
            Priority = nPriority;
            Attributes = attributes;
            InvokeId = invokeId;
            ProgressLabel = strProgressLabel;
            BlockResult = BLOCK_RESULT.BR_SUCCEEDED;
            // Each transaction points back to this block; AddTransaction uses that link to tell a
            // repeat from a new one.
            foreach (BaseTransactionInfo TInfo in TInfos)
                TInfo.TBlock = this;
            // The count is taken here. Later, only transactions new to the block raise it, and
            // dequeuing never lowers it.
            NumberOfTransactions = TInfos.Count;
        }

        public string InvokeId { get; private set; }
        public TransactionQueue Transactions { get; private set; }
        public ITransactionCallback Callback { get; private set; }
        public TRANSACTION_TYPE Type { get; private set; }
        public TRANSACTION_PRIORITY Priority { get; private set; }
        public TBLOCK_ATTRIBUTES Attributes { get; private set; }
        /// <summary>Succeeded until a transaction or the block fails.</summary>
        public BLOCK_RESULT BlockResult { get; set; }
        public string ProgressLabel { get; private set; }
        public bool ShowProgress { get { return !string.IsNullOrEmpty(ProgressLabel); } }
        /// <summary>Key of the exclusive access the block runs under, if any.</summary>
        public string ExclusiveKey { get; set; }
        public int NumberOfTransactions { get; private set; }
        /// <summary>
        /// A read-only view of the counter that the manager sets.
        /// </summary>
        public int FinishedTransactions { get { return SetFinishedTransactions; } }
        public int SetFinishedTransactions { get; set; }
        public int SetPendingTransactions { get; set; }

        public TBLOCK_STATE CurrentState { get { return _CurrentState; } }

        /// <summary>Sets the state and tells the callback; a cancelled (invalid) block stays invalid.</summary>
        public TBLOCK_STATE SetCurrentState
        {
            set
            {
                // Setting the current state again does not call the callback.
                if (_CurrentState == value || _CurrentState == TBLOCK_STATE.TBLOCK_INVALID)
                    return;
                _CurrentState = value;
                // The callback may be null; the state is set regardless.
                if (Callback != null)
                    Callback.OnTransactionBlockStateChange(this, value);
            }
        }

        /// <summary>Queues a transaction (again): a repeated one counts as unfinished and goes back in the queue state.</summary>
        public void AddTransaction(BaseTransactionInfo TInfo)
        {
            // A transaction already in this block is a retry: it leaves the finished count and the
            // total stays the same. For example, a block of 3 with 2 finished becomes 3 with 1
            // finished.
            if (TInfo.TBlock == this)
                SetFinishedTransactions--;
            else
                NumberOfTransactions++;
            TInfo.TBlock = this;
            BaseStatusContextInfo SCI = TInfo.ContextInfo as BaseStatusContextInfo;
            // Only status contexts track the queue state; other contexts are left alone.
            if (SCI != null)
                SCI.ChangeStatus(enumStatus.TSTATE_IN_QUEUE);
            Transactions.Enqueue(TInfo);
        }
    }
}
