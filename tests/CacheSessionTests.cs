/*
 * Each test gets a fresh instance, since xUnit constructs the class once per test, and so fresh
 * sessions and topics under a new base. A publisher session sends direct messages, and a cache
 * session is created on the subscriber session. Every cached message, live message, completion
 * event and context-thread return code comes back through the subscriber's handlers into m_got.
 * Next, NextMessage and NextEvent then take from m_got in order, so each test asserts the exact
 * sequence in which those items appeared.
 */
using System;
using System.Collections.Concurrent;
using BrireRen.Talvovio.Messaging;
using BrireRen.Talvovio.Messaging.Cache;
using Xunit;

namespace BrireRen.Talvovio.Tests
{
    /// <summary>
    /// Cache sessions: the router keeps the recent direct messages of each topic and answers cache
    /// requests from them. Each test uses topics of its own. What the subscriber receives (messages,
    /// cache events, return codes of calls made on the context thread) goes into one queue, in order;
    /// a message with the text "go" runs m_onGo on the context thread instead.
    /// </summary>
    public class CacheSessionTests : RouterTest
    {
        /// <summary>
        /// m_pub only sends and never subscribes. m_sub owns the cache sessions, so cached and live
        /// messages for a request both arrive through m_sub's single message handler.
        /// </summary>
        private readonly ISession m_pub, m_sub;
        /// <summary>
        /// Holds three kinds of item: IMessage, CacheRequestEventArgs and ReturnCode. The typed
        /// helpers assert which kind comes next.
        /// </summary>
        private readonly BlockingCollection<object> m_got = new BlockingCollection<object>();
        /// <summary>
        /// Assigned by the tests that publish "go", before they publish it, so the handler finds it
        /// set.
        /// </summary>
        private Action m_onGo;

        public CacheSessionTests() : base("c")
        {
            // Both handlers are empty because nothing the publisher might receive is examined.
            m_pub = ConnectedSession((s, e) => { }, (s, e) => { });
            m_sub = ConnectedSession((s, e) =>
            {
                if (Text(e.Message) == "go")
                    m_onGo();
                else
                    m_got.Add(e.Message);
            }, (s, e) => { });
            // Only the "go" topic is subscribed here. A test topic reaches m_sub only through a
            // cache request, so messages published before the request arrive solely as cached
            // messages.
            m_sub.Subscribe(Topic("go"), true);
        }

        /// <summary>
        /// maxMessages becomes the per-topic cache depth. With 2 and three published messages a
        /// request returns the last two. In the range test, 0 still yields both messages requested.
        /// </summary>
        private ICacheSession Cache(int maxMessages)
        {
            CacheSessionProperties props = new CacheSessionProperties();
            props.CacheName = "cache";
            props.MaxMessagesPerTopic = maxMessages;
            return m_sub.CreateCacheSession(props);
        }

        /// <summary>
        /// Each text goes out as its own direct message, and its return code is asserted at once,
        /// so a failed send stops the test at that text.
        /// </summary>
        private void Publish(string topic, params string[] texts)
        {
            foreach (string text in texts)
            {
                Assert.Equal(ReturnCode.TALVOVIO_OK, m_pub.Send(TextMessage(Topic(topic), text)));
            }
        }

        private object Next()
        {
            return Next(m_got);
        }

        /// <summary>
        /// Text, cache status and request id are compared as one tuple so a mismatch reports all
        /// three. Live messages carry request id -1. The returned topic sequence number lets
        /// callers check the router's count; for example, the third message published on a topic is
        /// 3.
        /// </summary>
        private long? NextMessage(string text, MessageCacheStatus status, long requestId)
        {
            IMessage msg = Assert.IsAssignableFrom<IMessage>(Next());
            Assert.Equal((text, status, requestId), (Text(msg), msg.CacheStatus, msg.CacheRequestId));
            return msg.TopicSequenceNumber;
        }

        /// <summary>
        /// Only completion notices are expected. The tuple check also pins the return code and
        /// subcode the request ended with.
        /// </summary>
        private void NextEvent(ReturnCode rc, SDKErrorSubcode subCode, long requestId)
        {
            CacheRequestEventArgs e = Assert.IsType<CacheRequestEventArgs>(Next());
            Assert.Equal((rc, subCode, requestId, CacheRequestEvent.RequestCompletedNotice), (e.ReturnCode, e.SubCode, e.RequestId, e.RequestEvent));
        }

        [Fact]
        public void ABlockingRequestDeliversTheMostRecentCachedMessagesBeforeReturningAndSubscribes()
        {
            Publish("a", "1", "2", "3");
            ICacheSession cache = Cache(2);

            // The blocking call returns OK. Count is read right after it, so both cached messages
            // were already delivered when it returned.
            Assert.Equal(ReturnCode.TALVOVIO_OK, cache.SendCacheRequest(7, Topic("a"), true, CacheLiveDataAction.FlowThru));
            Assert.Equal(2, m_got.Count);
            // Of "1", "2" and "3", a depth of 2 keeps "2" and "3", with sequence numbers 2 and 3.
            Assert.Equal(2, NextMessage("2", MessageCacheStatus.Cached, 7));
            Assert.Equal(3, NextMessage("3", MessageCacheStatus.Cached, 7));
            // "4" arrives as Live with id -1 because the request also subscribed m_sub to the
            // topic.
            Publish("a", "4");
            Assert.Equal(4, NextMessage("4", MessageCacheStatus.Live, -1));
        }

        [Fact]
        public void AnAsynchronousRequestForASequenceRangeDeliversItsMessagesThenOneEvent()
        {
            Publish("b", "1", "2", "3", "4");
            ICacheSession cache = Cache(0);

            // The asynchronous form returns IN_PROGRESS. The range bounds 2 and 3 select two of
            // the four messages, and the completion event follows them.
            Assert.Equal(ReturnCode.TALVOVIO_IN_PROGRESS,
                cache.SendCacheRequest(8, Topic("b"), false, CacheLiveDataAction.Queue, (s, e) => m_got.Add(e), 2, 3));
            NextMessage("2", MessageCacheStatus.Cached, 8);
            NextMessage("3", MessageCacheStatus.Cached, 8);
            NextEvent(ReturnCode.TALVOVIO_OK, SDKErrorSubcode.Ok, 8);
            // "5" is published before "end" on the "go" topic. Since the next item is "end", "5"
            // was never delivered to the subscriber.
            Publish("b", "5");
            Publish("go", "end");
            Assert.Equal("end", Text((IMessage)Next()));
        }

        [Fact]
        public void ABlockingRequestOnTheContextThreadReturnsAtOnceAndDeliversRightAfter()
        {
            Publish("c", "1");
            ICacheSession cache = Cache(1);
            // The blocking request is made inside the message handler, so it runs on the context
            // thread. Its return code is queued before any cached message.
            m_onGo = () => m_got.Add(cache.SendCacheRequest(5, Topic("c"), true, CacheLiveDataAction.FlowThru));

            Publish("go", "go");
            // OK comes first, and the cached "1" only after the handler returns.
            Assert.Equal(ReturnCode.TALVOVIO_OK, Next());
            NextMessage("1", MessageCacheStatus.Cached, 5);
        }

        [Fact]
        public void ARequestForATopicWithNothingCachedIsIncompleteWithNoData()
        {
            ICacheSession cache = Cache(1);

            // Nothing was published on this topic, so the blocking request is incomplete. The
            // reason is read from the last-error info.
            Assert.Equal(ReturnCode.TALVOVIO_INCOMPLETE, cache.SendCacheRequest(1, Topic("none"), true, CacheLiveDataAction.FlowThru));
            Assert.Equal(SDKErrorSubcode.CacheNoData, ContextFactory.Instance.GetLastSDKErrorInfo().SubCode);
            // The same request with an event handler returns IN_PROGRESS. It reports the same
            // outcome as an event instead.
            Assert.Equal(ReturnCode.TALVOVIO_IN_PROGRESS,
                cache.SendCacheRequest(2, Topic("none"), true, CacheLiveDataAction.FlowThru, (s, e) => m_got.Add(e)));
            NextEvent(ReturnCode.TALVOVIO_INCOMPLETE, SDKErrorSubcode.CacheNoData, 2);
        }

        [Fact]
        public void ACancelledRequestEndsIncompleteWithoutItsCachedMessages()
        {
            Publish("d", "1");
            ICacheSession cache = Cache(1);
            m_onGo = () =>
            {
                // With an event handler on the context thread the request returns IN_PROGRESS.
                // Cancelling right after, still inside the handler, returns OK.
                m_got.Add(cache.SendCacheRequest(3, Topic("d"), true, CacheLiveDataAction.FlowThru, (s, e) => m_got.Add(e)));
                m_got.Add(cache.CancelCacheRequests());
            };

            Publish("go", "go");
            Assert.Equal(ReturnCode.TALVOVIO_IN_PROGRESS, Next());
            Assert.Equal(ReturnCode.TALVOVIO_OK, Next());
            // The cancelled request ends INCOMPLETE, and the cached "1" never arrives. The next
            // message is the live "2", which shows the subscription stayed in place.
            NextEvent(ReturnCode.TALVOVIO_INCOMPLETE, SDKErrorSubcode.CacheRequestCancelled, 3);
            Publish("d", "2");
            NextMessage("2", MessageCacheStatus.Live, -1);
        }

        [Fact]
        public void ALiveMessageFulfilsAPendingRequestInsteadOfItsCachedMessages()
        {
            Publish("f", "1");
            ICacheSession cache = Cache(1);
            m_onGo = () =>
            {
                // With Fulfill, the live "2" published right after the request completes it.
                cache.SendCacheRequest(4, Topic("f"), true, CacheLiveDataAction.Fulfill, (s, e) => m_got.Add(e));
                Publish("f", "2");
            };

            Publish("go", "go");
            // The event is OK with subcode CacheLiveDataFulfill. Only the live "2" follows; the
            // cached "1" is not delivered.
            NextEvent(ReturnCode.TALVOVIO_OK, SDKErrorSubcode.CacheLiveDataFulfill, 4);
            NextMessage("2", MessageCacheStatus.Live, -1);
        }
    }
}
