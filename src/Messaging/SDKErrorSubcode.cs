/*
 * Numeric subcodes that give detail about a failure, carried for example by
 * CacheRequestEventArgs.SubCode beside a ReturnCode. Every member has an explicit value, so
 * reordering lines changes no number. Several obsolete aliases share a value with their
 * replacement, and Enum.ToString on such a value may return either name, so compare values rather
 * than names.
 */
using System;

namespace BrireRen.Talvovio.Messaging
{
    public enum SDKErrorSubcode
    {
        /// <summary>
        /// Ok is 0, and every other member is positive.
        /// </summary>
        Ok = 0,
        ParamOutOfRange = 1,
        ParamNullReference = 2,
        ParamConflict = 3,
        InsufficientSpace = 4,
        OutOfResources = 5,
        InternalError = 6,
        OutOfMemory = 7,
        ProtocolError = 8,
        FactoryInitNotCalled = 9,
        Timeout = 10,
        KeepAliveFailure =11,
        SessionNotEstablished = 12,
        OperatingSystemError =13,
        CommunicationError = 14,
        UserDataTooLarge = 15,
        TopicTooLarge = 16,
        InvalidTopicSyntax = 17,
        XmlParseError = 18,
        LoginFailure = 19,
        InvalidVirtualAddress = 20,
        ClientDeleteInProgress = 21,
        TooManyClients = 22,
        SubscriptionAlreadyPresent = 23,
        SubscriptionNotFound = 24,
        SubscriptionInvalid = 25,
        SubscriptionOther = 26,
        ControlOther = 27,
        DataOther = 28,
        /// <summary>
        /// Unlike the paired aliases, LogFileError keeps its own value, 29, while
        /// OperatingSystemError is 13, so moving to the replacement changes the number compared.
        /// </summary>
        [Obsolete("OperatingSystemError replaces it", false)]
        LogFileError = 29,
        MessageTooLarge = 30,
        SubscriptionTooMany = 31,
        InvalidSessionOperation = 32,
        TopicMissing = 33,
        AssuredMessagingNotEstablished = 34,
        /// <summary>
        /// Shares 34 with AssuredMessagingNotEstablished, so a switch cannot hold both as case
        /// labels.
        /// </summary>
        [Obsolete("AssuredMessagingNotEstablished replaces it", false)]
        AssuredMessagingToEstablished = 34,
        AssuredMessagingStateError = 35,
        QueueNameTopicConflict = 36,
        QueueNameTooLarge = 37,
        QueueNameInvalidMode = 38,
        MaxTotalMessageSizeExceeded = 39,
        DataBlockAlreadyExists = 40,
        NoStructuredDataInContainer = 41,
        StructuredDataContainerBusy = 42,
        InvalidStructuredDataConversion = 43,
        AttemptToModifySessionPropertyWhenNotIdle = 44,
        /// <summary>
        /// Members 45 to 50 name message VPN, client name and client username conditions.
        /// </summary>
        MessageVPNNotAllowed = 45,
        ClientNameInvalid = 46,
        MessageVPNUnavailable = 47,
        ClientUserNameIsShutdown = 48,
        DynamicClientsNotAllowed = 49,
        ClientNameAlreadyInUse = 50,
        /// <summary>
        /// Members named Cache occupy 51 to 57, and CacheRequestCancelled comes later, at 107.
        /// </summary>
        CacheNoData = 51,
        CacheSuspectData = 52,
        CacheErrorResponse = 53,
        CacheInvalidSession = 54,
        CacheOperationRequestTimeout = 55,
        CacheLiveDataFulfill = 56,
        CacheRequestAlreadyInProgress = 57,
        MissingReplyTo = 58,
        /// <summary>
        /// Members 59 to 74 name queues, topic endpoints, ACL denials and spool quota.
        /// </summary>
        CannotBindToQueue = 59,
        InvalidTopicNameForTE = 60,
        /// <summary>
        /// These DTE-named aliases share 60, 62 and 64 with the TE-named members just above each of
        /// them.
        /// </summary>
        [Obsolete("InvalidTopicNameForTE replaces it", false)]
        InvalidTopicNameForDTE = 60,
        UnknownQueueName = 61,
        UnknownTEName = 62,
        [Obsolete("UnknownTEName replaces it", false)]
        UnknownDTEName = 62,
        MaxClientsForQueueReached = 63,
        MaxClientsForTEReached = 64,
        [Obsolete("MaxClientsForTEReached replaces it", false)]
        MaxClientsForDTEReached = 64,
        UnexpectedUnbind = 65,
        QueueNotFound = 66,
        ClientACLDenied = 67,
        SubscriptionACLDenied = 68,
        PublishACLDenied = 69,
        DTOInvalid = 70,
        SpoolOverQuota = 71,
        QueueShutdown = 72,
        TEShutdown = 73,
        NoMoreNonDurableQueueOrTE =74,
        EndpointAlreadyExists = 75,
        PermissionNotAllowed = 76,
        InvalidSelector = 77,
        MaxMsgUsageExceeded = 78,
        EndpointPropertyMismatch = 79,
        SubscriptionManagerDenied = 80,
        UnknownClientName = 81,
        QuotaOutOfRange = 82,
        SubscriptionAttributesConflict = 83,
        /// <summary>
        /// No member has the value 84.
        /// </summary>
        NoLocalNotSupported = 85,
        UnsubscribeNotAllowed = 86,
        CannotBlockInContext = 87,
        ActiveFlowIndicationUnsupported = 88,
        UnresolvedHost = 89,
        /// <summary>
        /// The values 90 to 92 are skipped.
        /// </summary>
        InvalidFlowOperation =93,
        UnknownFlowName =94,
        ReplicationIsStandby =95,
        LowPriorityMsgCongestion =96,
        /// <summary>
        /// SSLLibraryNotLoaded and LibraryNotLoaded are both 97.
        /// </summary>
        [Obsolete("Replaced by SDKErrorSubcode.LibraryNotLoaded")]
        SSLLibraryNotLoaded =97,
        LibraryNotLoaded = 97,
        /// <summary>
        /// By their names, members 98 to 106 cover truststores, certificates, and certificate-based
        /// or basic authentication.
        /// </summary>
        FailedLoadingTruststore =98,
        UntrustedCertificate =99,
        UntrustedCommonName =100,
        CertificateDateInvalid =101,
        FailedLoadingCertificateAndKey =102,
        BasicAuthenticationIsShutdown =103,
        ClientCertificateAuthenticationIsShutdown =104,
        UntrustedClientCertificate =105,
        ClientCertificateDateInvalid=106,
        CacheRequestCancelled =107,
        DeliveryModeUnsupported=108,
        PublisherNotCreated=109,
        FlowUnbound=110,
        /// <summary>
        /// Members 111 to 127 mostly name transacted sessions, transactions, publishers and
        /// commits.
        /// </summary>
        InvalidTransactedSessionID=111,
        InvalidTransactionID=112,
        MaxTransactedSessionsExceeded=113,
        TransactedSessionNameInUse=114,
        ServiceUnavailable=115,
        NoTransactionStarted=116,
        PublisherNotEstablished=117,
		MessagePublishFailure=118,
		TransactionFailure=119,
        MessageConsumeFailure=120,
        EndpointModified=121,
        InvalidConnectionOwner=122,
        KerberosAuthenticationIsShutdown=123,
        CommitRollbackAlreadyInProgress=124,
        UnbindResponseLost=125,
        MaxTransactionsExceeded=126,
        CommitStatusUnknown=127,

        /// <summary>
        /// Proxy authentication codes take 128 and 129, and subscription or selector matching codes
        /// take 130 to 132.
        /// </summary>
        ProxyAuthRequred=128,
        ProxyAuthFailure=129,
        NoSubscriptionMatch = 130,
        SubscriptionMatchError = 131,
        SelectorMatchError = 132,

        /// <summary>
        /// Replay-named members run from 133 to 149, plus ReplayStartMessageUnavailable at 156 and
        /// ReplayAnonymousNotSupported at 158.
        /// </summary>
        ReplayNotSupported = 133,
        ReplayDisabled = 134,
        ClientInitiatedReplayNonExclusiveNotAllowed = 135,
        ClientInitiatedReplayInactiveFlowNotAllowed = 136,
        ClientInitiatedReplayBrowserFlowNotAllowed = 137,
        ReplayTemporaryNotSupported = 138,
        UnknownStartLocation = 139,
        ReplayMessageUnavailable = 140,
        ReplayStarted = 141,
        ReplayCancelled = 142,
        ReplayStartTimeNotAvailable = 143,
        ReplayMessageRejected = 144,
        ReplayLogModified = 145,
        MismatchedEndpointErrorId = 146,
        OutOfReplayResources = 147,
        TopicOrSelectorModifiedOnDurableTopicEndpoint = 148,
        ReplayFailed = 149,
        CompressedSslNotSupported = 150,
        /// <summary>
        /// Shared subscription codes take 151 to 153.
        /// </summary>
        SharedSubscriptionsNotSupported = 151,
        SharedSubscriptionsNotAllowed = 152,
        SharedSubscriptionsEndpointNotAllowed = 153,
        ObjectDestroyed = 154,
        DeliveryCountNotSupported = 155,
        ReplayStartMessageUnavailable = 156,
        MessageIdNotComparable = 157,
        ReplayAnonymousNotSupported = 158,
        /// <summary>
        /// Partitioned-queue codes take 159 and 160.
        /// </summary>
        BrowserNotSupportedOnPartitionedQueue = 159,
        SelectorsNotSupportedOnPartitionedQueue = 160,
        SyncReplicationIneligible = 161,
        EndpointShutdown = 162,
        AdAppAckFaildNotSupported = 163,
        /// <summary>
        /// The highest value is 164; a new member needs an unused value, because the compiler
        /// accepts duplicate enum values without complaint.
        /// </summary>
        InvalidQueueOrTEDurability = 164
    }
}
