/*
 * Status and request-result codes for communication transactions, where several names share each
 * numeric value so callers can use whichever naming fits.
 */
namespace ZenbeFen.Communication
{
    public enum enumStatus
    {
        min = -1,

        Error = -1,
        Initialized = 0,
        Queued = 1,
        Running = 2,
        Suspended = 3,
        BreakByCaller = 4,
        Canceled = 5,
        Done = 6,
        DoneSynchronous = 7,
        /// <summary>
        /// With min equal to Error (-1), min and max span every status value, -1 through 7.
        /// </summary>
        max = DoneSynchronous,

        // names of the transaction manager, its FDT part and the SDK (same states)
        TSTATE_IN_QUEUE = Queued, TSTATE_DISPATCHED = Running, TSTATE_FINISHED = Done, TSTATE_FAILED = Error,
        /// <summary>
        /// Shared values make ToString ambiguous: 2 may print as Running, PENDING or IN_PROCESS.
        /// </summary>
        PENDING = Running, ERROR = Error, SUCCEEDED = Done, RESENDING = Suspended,
        STARTING = Queued, IN_PROCESS = Running, TERMINATED = Done, DONE = DoneSynchronous, FAILED = Error,
        CANCELING = BreakByCaller, CANCELED = Canceled,
    };

    public enum TransactionRequestErrorCode
    {
        CommunicationPossible = 0,
        CommunicationNotPossible = 1,
        ShuttingDown = 2,

        /// <summary>
        /// These aliases reuse the values 0 to 2, so ShuttingDown equals COMMUNICATION_INVALID.
        /// </summary>
        SUCCESS = CommunicationPossible,
        INCORRECT_STATE = CommunicationNotPossible,
        COMMUNICATION_INVALID = ShuttingDown,
    }


}
