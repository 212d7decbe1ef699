/*
 * Disposable message carrying payload sections, routing, timing and correlation fields, user
 * properties and text dumps. Members with only a getter, such as ADMessageId, Redelivered and
 * DeliveryCount, cannot be set through this interface.
 */
using System;
using System.Collections.Generic;
using BrireRen.Talvovio.Messaging;
using BrireRen.Talvovio.Messaging.SDT;

namespace BrireRen.Talvovio.Messaging
{
    public interface IMessage : IDisposable
    {
        byte[] BinaryAttachment { get; set; }
        byte[] UserData { get; set; }
        byte[] XmlContent { get; set; }
        IDestination Destination { get; set; }
        MessageDeliveryMode DeliveryMode { get; set; }
        /// <summary>
        /// Marked obsolete with the error flag set to false, so any use compiles with a warning.
        /// </summary>
        [Obsolete("Replaced by Shared Subscriptions", false)]
        bool DeliverToOne { get; set; }
        UserCos UserCos { get; set; }

        bool DiscardIndication { get; }
        bool Redelivered { get; }
        IList<long> ConsumerIdList { get; }

        long ADMessageId { get; }

        object CorrelationKey { get; set; }
        string CorrelationId { get; set; }
        string HttpContentType { get; set; }
        string HttpContentEncoding { get; set; }
        /// <summary>
        /// Both timestamps are long values, and only SenderTimestamp can be assigned here.
        /// </summary>
        long ReceiverTimestamp { get; }
        long SenderTimestamp { get; set; }
        IDestination ReplyTo { get; set; }
        /// <summary>
        /// Both suffix methods need an ISession argument alongside the message.
        /// </summary>
        string GetDestinationTopicSuffix(ISession session);
        void SetReplyToSuffix(ISession session, string replyToSuffix);

        string SenderId { get; set; }
        /// <summary>
        /// Nullable, so a message can carry no sequence number at all; TopicSequenceNumber is
        /// nullable too, but has only a getter.
        /// </summary>
        long? SequenceNumber { get; set; }
        long? TopicSequenceNumber { get; }
        string ApplicationMessageId { get; set; }
        string ApplicationMessageType { get; set; }
        long CacheRequestId { get; }
        MessageCacheStatus CacheStatus { get; }
        /// <summary>
        /// This flag has no setter; SetAsReplyMessage is this interface's only way to mark a
        /// message as a reply.
        /// </summary>
        bool IsReplyMessage { get; }
        void SetAsReplyMessage();
        IMapContainer UserPropertyMap { get; set; }
        IMapContainer CreateUserPropertyMap();
        long Expiration { get; set; }
        long TimeToLive { get; set; }
        bool DMQEligible { get; set; }
        bool AckImmediately { get; set; }
        bool ElidingEligible { get; set; }
        /// <summary>
        /// Nullable, so an unset priority is distinct from priority 0.
        /// </summary>
        int? Priority { get; set; }
        int DeliveryCount { get; }
        IReplicationGroupMessageId ReplicationGroupMessageId { get; }
        void Reset();
        string Dump();
        string Dump(MessageDump dumpMode);

        /// <summary>
        /// These sbyte[] variants mirror the byte[] properties and carry CLSCompliant(false)
        /// because sbyte is not a CLS-compliant type.
        /// </summary>
        [CLSCompliant(false)]
        sbyte[] GetBinaryAttachment();
        [CLSCompliant(false)]
        void SetBinaryAttachment(sbyte[] binaryAttachment);
        [CLSCompliant(false)]
        sbyte[] GetXmlContent();
        [CLSCompliant(false)]
        void SetXmlContent(sbyte[] xmlContent);
        [CLSCompliant(false)]
        sbyte[] GetUserData();
        [CLSCompliant(false)]
        void SetUserData(sbyte[] userData);
    }
}
