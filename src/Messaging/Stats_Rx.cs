namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// The receive counters of a session or a flow (<see cref="IStatsAccessible.GetRxStats"/>).
    /// The native side fills an array of counters indexed by these values, in this order:
    /// 0 TotalDataBytes, 1 TotalDataMsgs, 2 DirectBytes, 3 DirectMsgs, 4 PersistentBytes,
    /// 5 PersistentMsgs, 6 NonPersistentBytes, 7 NonPersistentMsgs, 8 RepliesReceived,
    /// 9 RedeliveredMsgs, 10 DuplicateMsgs, 11 DiscardedMsgs, 12 AcknowledgedMsgs.
    /// The member count is the array length (a flow's array is sized from it); members are only
    /// ever added at the end.
    /// </summary>
    public enum Stats_Rx
    {
        /// <summary>Payload bytes of all messages received.</summary>
        TotalDataBytes = 0,
        /// <summary>All messages received.</summary>
        TotalDataMsgs = 1,
        DirectBytes = 2,
        DirectMsgs = 3,
        PersistentBytes = 4,
        PersistentMsgs = 5,
        NonPersistentBytes = 6,
        NonPersistentMsgs = 7,
        /// <summary>Replies that completed a request of this session.</summary>
        RepliesReceived = 8,
        /// <summary>Guaranteed messages delivered again, marked redelivered.</summary>
        RedeliveredMsgs = 9,
        /// <summary>Guaranteed messages received again after they were delivered, and dropped.</summary>
        DuplicateMsgs = 10,
        /// <summary>Messages dropped on receipt without being delivered to the application.</summary>
        DiscardedMsgs = 11,
        /// <summary>Guaranteed messages the application acknowledged.</summary>
        AcknowledgedMsgs = 12
    }
}
