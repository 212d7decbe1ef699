/*
 * Exercises a single message with no session involved. Fields set through the setters are read
 * back, shown by the dump and cleared by Reset, and the factory's allocation count shows that
 * disposing the message releases it. Trace contexts and baggage are written through the tracing
 * extension accessors and read back for each context. A nested serializer turns int arrays into
 * comma text plus headers, and the test checks what the message hands back to it on deserialize.
 * Replication group message ids are parsed from text and checked for equality, hashing and
 * ordering, and malformed text is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrireRen.Serdes;
using BrireRen.Talvovio.Messaging;
using BrireRen.Talvovio.Messaging.SDT;
using BrireRen.Talvovio.Messaging.Serialization;
using BrireRen.Talvovio.Messaging.Trace.Propagation;
using Xunit;

namespace BrireRen.Talvovio.Tests
{
    /// <summary>
    /// Messages on their own: header fields and payloads, dumps, reset, tracing, serialization and
    /// replication group message ids.
    /// </summary>
    public class MessageTests : ApiTest
    {
        /// <summary>
        /// Returns the factory's current count of allocated messages. The allocation test reads it
        /// before and after, so creating one message shows as the baseline plus one and disposing
        /// it returns to the baseline.
        /// </summary>
        private static long MessagesAllocated()
        {
            return ContextFactory.Instance.GetMessageLevelStat(MessageLevelStatistic.CurrentNumOfMessagesAllocated);
        }

        [Fact]
        public void HeaderFieldsAndPayloadsReadBackDumpAndReset()
        {
            // Running a collection and waiting for pending finalizers before the baseline is read
            // keeps those finalizers from changing the count between the two reads.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            long allocated = MessagesAllocated();
            using (IMessage msg = ContextFactory.Instance.CreateMessage())
            {
                Assert.Equal(allocated + 1, MessagesAllocated());
                msg.Destination = ContextFactory.Instance.CreateTopic("orders/eu");
                msg.ReplyTo = ContextFactory.Instance.CreateQueue("replies");
                msg.DeliveryMode = MessageDeliveryMode.Persistent;
                msg.UserCos = UserCos.Cos3;
                msg.CorrelationId = "corr-1";
                msg.ApplicationMessageId = "app-1";
                msg.ApplicationMessageType = "order";
                msg.SenderId = "sender-1";
                msg.SenderTimestamp = 1700000000000;
                msg.SequenceNumber = 42;
                msg.TimeToLive = 5000;
                msg.Expiration = 1700000005000;
                msg.Priority = 7;
                msg.DMQEligible = true;
                msg.ElidingEligible = true;
                msg.AckImmediately = true;
                msg.DeliverToOne = true;
                msg.SetAsReplyMessage();
                msg.HttpContentType = "text/plain";
                msg.HttpContentEncoding = "gzip";
                msg.UserData = new byte[] { 1, 2, 3 };
                msg.XmlContent = Encoding.UTF8.GetBytes("<a/>");
                msg.BinaryAttachment = Encoding.UTF8.GetBytes("payload");

                // These getters read the native message (the others answer from their C# cache).
                Assert.Equal(5000, msg.TimeToLive);
                Assert.Equal(1700000005000, msg.Expiration);
                Assert.True(msg.DMQEligible && msg.ElidingEligible && msg.AckImmediately && msg.IsReplyMessage);
                Assert.Equal(new byte[] { 1, 2, 3 }, msg.UserData);
                Assert.Equal("<a/>", Encoding.UTF8.GetString(msg.XmlContent));
                Assert.Equal("payload", Encoding.UTF8.GetString(msg.BinaryAttachment));
                // Fields only a router sets are absent on a message made here.
                Assert.False(msg.Redelivered || msg.DiscardIndication);
                Assert.Equal(MessageCacheStatus.Live, msg.CacheStatus);
                Assert.Null(msg.TopicSequenceNumber);
                Assert.Null(msg.ConsumerIdList);
                Assert.Null(msg.ReplicationGroupMessageId);
                Assert.Equal(-1, msg.ReceiverTimestamp);

                // The dump shows what the native message holds; only the full dump has payload bytes.
                string brief = msg.Dump(MessageDump.Brief);
                // Each string must appear somewhere in the brief dump. Sequence number and
                // priority are checked as label and value separately, so the spacing between label
                // and value does not matter.
                foreach (string expected in new[] { "Topic 'orders/eu'", "Queue 'replies'", "PERSISTENT", "COS3",
                    "'corr-1'", "'app-1'", "'order'", "'sender-1'", "1700000000000 ms", "Sequence Number:", "42",
                    "Priority:", "DMQ Eligible", "Deliver To One", "Reply Message", "'text/plain'", "'gzip'" })
                {
                    Assert.Contains(expected, brief);
                }
                // The same hex string must be missing from the brief dump and present in the full
                // dump produced by the parameterless Dump.
                Assert.DoesNotContain("70 61 79 6c 6f 61 64", brief);
                Assert.Contains("70 61 79 6c 6f 61 64", msg.Dump());

                // Reset clears the message in place. The same handle must then report the
                // defaults: Direct delivery, Cos1, no destination or text fields, zero
                // time-to-live and no payloads.
                msg.Reset();
                Assert.Null(msg.Destination);
                Assert.Null(msg.ReplyTo);
                Assert.Equal(MessageDeliveryMode.Direct, msg.DeliveryMode);
                Assert.Equal(UserCos.Cos1, msg.UserCos);
                Assert.Null(msg.CorrelationId ?? msg.ApplicationMessageId ?? msg.SenderId ?? msg.HttpContentType);
                Assert.Null(msg.SequenceNumber);
                Assert.Null(msg.Priority);
                Assert.Equal(0, msg.TimeToLive);
                Assert.False(msg.DMQEligible || msg.IsReplyMessage || msg.DeliverToOne);
                Assert.Null(msg.UserData ?? msg.XmlContent ?? msg.BinaryAttachment);
                // The dump shows the native message, so the old correlation id missing from it
                // shows that the native side was cleared too, not only the cached getters.
                Assert.DoesNotContain("corr-1", msg.Dump());
            }
            // Leaving the using block disposes the message, which must bring the allocation count
            // back to the baseline.
            Assert.Equal(allocated, MessagesAllocated());
        }

        [Fact]
        public void TraceContextsAndBaggageTravelInTheMessage()
        {
            // The two trace ids hold the bytes 1 to 16 and 101 to 116, so creation and transport
            // values cannot be mistaken for each other.
            byte[] creationTrace = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            byte[] transportTrace = Enumerable.Range(101, 16).Select(i => (byte)i).ToArray();
            using (IMessage msg = ContextFactory.Instance.CreateMessage())
            {
                // The first trace id opens the creation context, the second the transport context.
                ITraceContextSetter setter = MessageTracingExtensions.GetContextSetter(msg);
                setter.TraceId = creationTrace;
                setter.SpanId = new byte[] { 1, 1, 1, 1, 1, 1, 1, 1 };
                // Sampled and TraceState are set only while the creation context is open. The
                // transport context must therefore read back as not sampled and with no trace
                // state.
                setter.Sampled = true;
                // The non-ASCII character checks that the trace state round-trips text beyond
                // ASCII.
                setter.TraceState = "vendor=état";
                setter.TraceId = transportTrace;
                setter.SpanId = new byte[] { 2, 2, 2, 2, 2, 2, 2, 2 };

                ITraceContext creation = MessageTracingExtensions.GetCreationContext(msg);
                Assert.Equal(creationTrace, creation.TraceId);
                Assert.Equal(new byte[] { 1, 1, 1, 1, 1, 1, 1, 1 }, creation.SpanId);
                Assert.True(creation.Sampled);
                Assert.Equal("vendor=état", creation.TraceState);
                ITraceContext transport = MessageTracingExtensions.GetTransportContext(msg);
                Assert.Equal(transportTrace, transport.TraceId);
                Assert.Equal(new byte[] { 2, 2, 2, 2, 2, 2, 2, 2 }, transport.SpanId);
                Assert.False(transport.Sampled);
                Assert.Null(transport.TraceState);

                // Baggage starts unset, takes a value, and is cleared again by assigning null.
                IBaggage baggage = MessageTracingExtensions.GetBaggage(msg);
                Assert.Null(baggage.Baggage);
                baggage.Baggage = "user=alice";
                Assert.Equal("user=alice", baggage.Baggage);
                baggage.Baggage = null;
                Assert.Null(baggage.Baggage);
            }
        }

        /// <summary>
        /// Writes int arrays as comma-separated text, with a header of each supported kind, and
        /// remembers what it was given back.
        /// </summary>
        private sealed class CsvSerde : ISerializer<int[]>, IDeserializer<int[]>
        {
            /// <summary>
            /// Deserialize fills these two fields so the test can inspect what the message passed
            /// back to it.
            /// </summary>
            public IDictionary<string, object> Headers;
            public string DestinationName;

            public byte[] Serialize(string destinationName, int[] data, IDictionary<string, object> headers)
            {
                // The four headers are a long, a string, a bool and a double. The count is cast to
                // long so that it compares equal to 2L after the round trip.
                headers["count"] = (long)data.Length;
                headers["unit"] = "cm";
                headers["exact"] = true;
                headers["scale"] = 0.5;
                return Encoding.UTF8.GetBytes(string.Join(",", data));
            }

            public int[] Deserialize(string destinationName, ReadOnlySpan<byte> data, IDictionary<string, object> headers)
            {
                Headers = headers;
                DestinationName = destinationName;
                // An empty payload splits into one empty string, which int.Parse rejects with a
                // FormatException.
                return Encoding.UTF8.GetString(data).Split(',').Select(int.Parse).ToArray();
            }
        }

        [Fact]
        public void SerializedPayloadAndHeadersDeserialize()
        {
            var serde = new CsvSerde();
            using (IMessage msg = ContextFactory.Instance.CreateMessage())
            {
                msg.Destination = ContextFactory.Instance.CreateTopic("sizes");
                // The test expects Deserialize to hand the serializer the destination name and the
                // headers that Serialize wrote, along with the payload bytes.
                msg.Serialize(serde, new[] { 3, 4 });
                Assert.Equal(new[] { 3, 4 }, msg.Deserialize(serde));
                Assert.Equal("sizes", serde.DestinationName);
                Assert.Equal(new Dictionary<string, object> { { "count", 2L }, { "unit", "cm" }, { "exact", true }, { "scale", 0.5 } },
                             serde.Headers);

                // Serializing again replaces the headers; a text payload is read as its UTF-8 bytes.
                msg.Serialize(serde, new[] { 5 });
                Assert.Equal(new[] { 5 }, msg.Deserialize(serde));
                // A count of 1 for the one-element array shows that the headers of the first call,
                // with a count of 2, are gone.
                Assert.Equal(1L, serde.Headers["count"]);
                SDTUtils.SetText(msg, "7,8");
                Assert.Equal(new[] { 7, 8 }, msg.Deserialize(serde));
            }
        }

        [Fact]
        public void ReplicationGroupMessageIdsRoundTripAndCompare()
        {
            const string text = "rmid1:0d77c-b0b2e66aece-00000000-00000005";
            IReplicationGroupMessageId id = ContextFactory.Instance.CreateReplicationGroupMessageId(text);
            // ToString must return the exact text the id was parsed from.
            Assert.Equal(text, id.ToString());
            // Only the hex groups end up upper case, because the prefix is restored to lower case.
            // The parsed id must still equal the original, so hex digits are read without regard
            // to case.
            Assert.Equal(id, ContextFactory.Instance.CreateReplicationGroupMessageId(text.ToUpperInvariant().Replace("RMID1", "rmid1")));
            // A freshly parsed, equal id must be found in the HashSet, which requires GetHashCode
            // to agree with Equals.
            Assert.Contains(ContextFactory.Instance.CreateReplicationGroupMessageId(text), new HashSet<IReplicationGroupMessageId> { id });
            // Compare is negative against an id that differs only in its last two groups, where
            // the other id's third group is larger.
            Assert.True(id.Compare(ContextFactory.Instance.CreateReplicationGroupMessageId("rmid1:0d77c-b0b2e66aece-00000001-00000000")) < 0);

            // When the first two groups differ, the ids cannot be ordered, and Compare fails with
            // MessageIdNotComparable instead of returning a value.
            Assert.Equal(SDKErrorSubcode.MessageIdNotComparable,
                Fails(() => id.Compare(ContextFactory.Instance.CreateReplicationGroupMessageId("rmid1:00001-00000000000-00000000-00000005"))));
        }

        [Fact]
        public void MalformedReplicationGroupMessageIdIsRefused()
        {
            // The refused texts are: one with only three groups after the prefix, one with a
            // different prefix, one with a non-hex digit, and one of all zeros.
            foreach (string bad in new[] { "rmid1:0d77c-b0b2e66aece-00000000", "rmid2:0d77c-b0b2e66aece-00000000-00000005",
                                           "rmid1:0d77c-b0b2e66aece-00000000-0000000g", "rmid1:00000-00000000000-00000000-00000000" })
            {
                var e = Assert.Throws<OperationErrorException>(() => ContextFactory.Instance.CreateReplicationGroupMessageId(bad));
                Assert.Equal(SDKErrorSubcode.ParamOutOfRange, e.ErrorInfo.SubCode);
                // The exception message must quote the text that was refused.
                Assert.Contains(bad, e.Message);
            }
        }
    }
}
