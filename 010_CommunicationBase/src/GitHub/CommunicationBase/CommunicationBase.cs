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
        max = DoneSynchronous,
    };

    public enum TransactionRequestErrorCode
    {
        CommunicationPossible = 0,
        CommunicationNotPossible = 1,
        ShuttingDown = 2,
    }


}
