namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// The transmit counters of a session (<see cref="IStatsAccessible.GetTxStats"/>).
    /// The native side fills an array of counters indexed by these values, in this order:
    /// 0 TotalDataBytes, 1 TotalDataMsgs, 2 DirectBytes, 3 DirectMsgs, 4 PersistentBytes,
    /// 5 PersistentMsgs, 6 NonPersistentBytes, 7 NonPersistentMsgs, 8 RequestsSent,
    /// 9 RequestsTimedOut, 10 GuaranteedMsgsAcked, 11 GuaranteedMsgsRejected.
    /// The member count is the array length; members are only ever added at the end.
    /// </summary>
    public enum Stats_Tx
    {
        /// <summary>Payload bytes of all messages sent.</summary>
        TotalDataBytes = 0,
        /// <summary>All messages sent.</summary>
        TotalDataMsgs = 1,
        DirectBytes = 2,
        DirectMsgs = 3,
        PersistentBytes = 4,
        PersistentMsgs = 5,
        NonPersistentBytes = 6,
        NonPersistentMsgs = 7,
        /// <summary>Requests sent with SendRequest.</summary>
        RequestsSent = 8,
        /// <summary>Requests whose reply did not come within the timeout.</summary>
        RequestsTimedOut = 9,
        /// <summary>Guaranteed messages the router acknowledged.</summary>
        GuaranteedMsgsAcked = 10,
        /// <summary>Guaranteed messages the router rejected.</summary>
        GuaranteedMsgsRejected = 11
    }
}
