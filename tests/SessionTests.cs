/*
 * Drives sessions against the in-process router, mostly on the fixture's context m_context. Each
 * Peer collects what its message and event handlers receive in blocking collections, and the test
 * thread takes from them. Tests connect sessions and send text messages. They then assert on what
 * arrives, which events fire with which correlation keys, and which error subcode a failing call
 * reports. Calls made with flags of zero and a correlation key return IN_PROGRESS and are
 * confirmed later by an event carrying that key. Calls that wait for confirmation return OK.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrireRen.Talvovio.Messaging;
using Xunit;

namespace BrireRen.Talvovio.Tests
{
    /// <summary>
    /// Sessions on the in-process router: life cycle, properties, capabilities, statistics, direct
    /// messaging, dispatch targets, request/reply, temporary topics, XML subscriptions and the
    /// subscription manager. The router is process-wide, so every test uses topics of its own.
    /// A message that must not arrive is followed by one that must: delivery keeps the order.
    /// </summary>
    public class SessionTests : RouterTest
    {
        public SessionTests() : base("t")
        {
        }

        /// <summary>A session with what its handlers received.</summary>
        private sealed class Peer
        {
            internal ISession Session;
            /// <summary>
            /// BlockingCollection lets the handlers add items while the test thread waits to take
            /// them.
            /// </summary>
            internal readonly BlockingCollection<IMessage> Received = new BlockingCollection<IMessage>();
            internal readonly BlockingCollection<SessionEventArgs> Events = new BlockingCollection<SessionEventArgs>();

            internal string Take()
            {
                return Text(Next(Received));
            }

            /// <summary>
            /// Waits for the next event of the given kind, so an earlier event of another kind does
            /// not satisfy it.
            /// </summary>
            internal SessionEventArgs Await(SessionEvent kind)
            {
                return Next(Events, e => e.Event == kind);
            }
        }

        private Peer Open(SessionProperties props = null)
        {
            Peer peer = new Peer();
            // The handlers touch only the peer's collections, which exist before CreateSession
            // returns. They therefore do not depend on Session having been assigned yet.
            peer.Session = m_context.CreateSession(props ?? new SessionProperties(),
                (s, e) => peer.Received.Add(e.Message), (s, e) => peer.Events.Add(e));
            return peer;
        }

        /// <summary>
        /// Uses a blocking connect, which must return OK rather than IN_PROGRESS.
        /// </summary>
        private Peer Connected(SessionProperties props = null)
        {
            Peer peer = Open(props);
            Assert.Equal(ReturnCode.TALVOVIO_OK, peer.Session.Connect());
            return peer;
        }

        private IMessage Msg(string topic, string text)
        {
            return TextMessage(Topic(topic), text);
        }

        [Fact]
        public void ConnectRaisesUpNoticeAndLearnsTheReadOnlyPropertiesDisconnectRaisesNoEvent()
        {
            SessionProperties props = new SessionProperties();
            props.ConnectBlocking = false;
            Peer peer = Open(props);

            // With ConnectBlocking false, Connect returns IN_PROGRESS at once, and success arrives
            // later as an UpNotice event.
            Assert.Equal(ReturnCode.TALVOVIO_IN_PROGRESS, peer.Session.Connect());
            peer.Await(SessionEvent.UpNotice);
            // Client name, VPN name in use and user identification are available once the session
            // is up.
            string client = peer.Session.Properties.ClientName;
            Assert.False(string.IsNullOrEmpty(client));
            Assert.Equal(client, peer.Session.GetProperty(SessionProperties.PROPERTY.ClientName));
            Assert.Equal("default", peer.Session.GetProperty(SessionProperties.PROPERTY.VPNNameInUse));
            Assert.Equal("default", peer.Session.Properties.UserIdentification);
            string router = peer.Session.Properties.VirtualRouterName;
            // The P2P inbox is built from the router and client names. For example, router r and
            // client c give #P2P/v:r/c/#.
            Assert.Equal("#P2P/v:" + router + "/" + client + "/#", peer.Session.GetProperty(SessionProperties.PROPERTY.P2PInboxInUse));

            Assert.Equal(ReturnCode.TALVOVIO_OK, peer.Session.Disconnect());
            // The property can be changed while the session is disconnected, and the now-blocking
            // Connect returns OK.
            peer.Session.ModifyProperty(SessionProperties.PROPERTY.ConnectBlocking, true);
            Assert.Equal(ReturnCode.TALVOVIO_OK, peer.Session.Connect());
            // Next takes the very next event. Seeing UpNotice here shows that the disconnect added
            // no event in between.
            Assert.Equal(SessionEvent.UpNotice, Next(peer.Events).Event);
        }

        [Fact]
        public void PropertiesReadBackAndAreModifiedClientInfoWithItsEvent()
        {
            SessionProperties props = new SessionProperties();
            props.ClientDescription = "first";
            props.GenerateSendTimestamps = true;
            Peer peer = Connected(props);

            Assert.Equal("first", peer.Session.GetProperty(SessionProperties.PROPERTY.ClientDescription));
            Assert.Equal(true, peer.Session.GetProperty(SessionProperties.PROPERTY.GenerateSendTimestamps));
            Assert.Equal(ReturnCode.TALVOVIO_OK, peer.Session.ModifyProperty(SessionProperties.PROPERTY.ClientDescription, "second"));
            Assert.Equal("second", peer.Session.GetProperty(SessionProperties.PROPERTY.ClientDescription));

            string name = "client-" + m_base;
            // ModifyClientInfo with flags 0 returns IN_PROGRESS. The new name reads back only
            // after the ModifyPropertyOk event carrying the key. Building the name from m_base
            // keeps it distinct from other tests' clients.
            Assert.Equal(ReturnCode.TALVOVIO_IN_PROGRESS, peer.Session.ModifyClientInfo(SessionProperties.PROPERTY.ClientName, name, 0, "key"));
            Assert.Equal("key", peer.Await(SessionEvent.ModifyPropertyOk).CorrelationKey);
            Assert.Equal(name, peer.Session.GetProperty(SessionProperties.PROPERTY.ClientName));
        }

        [Fact]
        public void CapabilitiesSayWhatTheRouterDoes()
        {
            Peer peer = Connected();

            // The in-process router reports no selector support but does support XPE
            // subscriptions.
            Assert.False(peer.Session.IsCapable(CapabilityType.SELECTOR));
            Assert.True(peer.Session.IsCapable(CapabilityType.SUPPORTS_XPE_SUBSCRIPTIONS));
            Assert.Equal(peer.Session.Properties.VirtualRouterName, peer.Session.GetCapability(CapabilityType.PEER_ROUTER_NAME).Value.Value);
            Assert.Equal(ContextFactory.Instance.GetVersion().NatvieTalvoVioVersion,
                peer.Session.GetCapability(CapabilityType.PEER_SOFTWARE_VERSION).Value.Value);
        }

        [Fact]
        public void StatisticsCountSentAndReceivedMessagesUntilCleared()
        {
            Peer pub = Connected(), sub = Connected();
            sub.Session.Subscribe(Topic("stats"), true);

            pub.Session.Send(Msg("stats", "12345"));
            pub.Session.Send(Msg("stats", "6789"));
            // Both messages are taken before the stats are read, so the receiver's counters
            // already include them.
            sub.Take();
            sub.Take();

            IDictionary<Stats_Tx, long> tx = pub.Session.GetTxStats();
            IDictionary<Stats_Rx, long> rx = sub.Session.GetRxStats();
            // Payloads of 5 and 4 bytes give 2 messages and 9 bytes on both sides, matching the
            // text bytes that were sent.
            Assert.Equal(new long[] { 2, 9, 2, 9 }, new[] { tx[Stats_Tx.DirectMsgs], tx[Stats_Tx.DirectBytes], rx[Stats_Rx.DirectMsgs], rx[Stats_Rx.DirectBytes] });
            Assert.Equal(ReturnCode.TALVOVIO_OK, pub.Session.ClearStats());
            // After ClearStats, every transmit counter reads zero.
            Assert.All(pub.Session.GetTxStats().Values, v => Assert.Equal(0, v));
        }

        [Fact]
        public void WildcardSubscriptionsReceiveWhatMatchesAcrossSessions()
        {
            Peer pub = Connected(), sub = Connected();
            Assert.Equal(ReturnCode.TALVOVIO_OK, sub.Session.Subscribe(Topic("orders/*/eu"), true));
            sub.Session.Subscribe(Topic("stock/ab*"), false);
            sub.Session.Subscribe(Topic("news/>"), true);

            IMessage[] batch = { Msg("orders/1/eu", "no"), Msg("orders/42/eu", "1"), Msg("orders/42/us", "no"), Msg("stock/abc", "2"),
                                 Msg("stock/xab", "no"), Msg("news", "no"), Msg("news/a/b", "3") };
            int sent;
            Assert.Equal(ReturnCode.TALVOVIO_OK, pub.Session.Send(batch, 1, 6, out sent));
            Assert.Equal(6, sent);
            // orders/42/eu, stock/abc and news/a/b match. orders/42/us and stock/xab do not, and
            // news alone does not match news/>, which needs at least one more level.
            Assert.Equal(new[] { "1", "2", "3" }, new[] { sub.Take(), sub.Take(), sub.Take() });

            sub.Session.Unsubscribe(Topic("news/>"), true);
            // news/c must be dropped after the unsubscribe, so the next message taken is the one
            // from orders/7/eu.
            pub.Session.Send(Msg("news/c", "no"));
            pub.Session.Send(Msg("orders/7/eu", "4"));
            Assert.Equal("4", sub.Take());
        }

        [Fact]
        public void ADeliverToOneMessageReachesOneSubscriberAndEveryReceiveAllSubscriber()
        {
            Peer pub = Connected(), first = Connected(), second = Connected(), all = Connected();
            first.Session.Subscribe(Topic("dto"), true);
            second.Session.Subscribe(Topic("dto"), true);
            // The topic created with true as its second argument is the receive-all subscription
            // and is expected to get all four messages.
            all.Session.Subscribe(ContextFactory.Instance.CreateTopic(m_base + "/dto", true), true);

            for (int i = 0; i < 4; i++)
            {
                IMessage msg = Msg("dto", "one");
                msg.DeliverToOne = true;
                pub.Session.Send(msg);
            }
            pub.Session.Send(Msg("dto", "end"));

            // untilEnd counts messages taken before end, which every subscriber gets because it is
            // not deliver-to-one. The expected counts split the four messages evenly between first
            // and second.
            Func<Peer, int> untilEnd = p => { int n = 0; while (p.Take() != "end") { n++; } return n; };
            Assert.Equal(new[] { 2, 2, 4 }, new[] { untilEnd(first), untilEnd(second), untilEnd(all) });
        }

        [Fact]
        public void DispatchTargetsTakeTheirTopicsFromTheSessionHandler()
        {
            Peer pub = Connected(), sub = Connected();
            BlockingCollection<IMessage> dispatched = new BlockingCollection<IMessage>();
            // The target handles messages matching d/special/>, while the session's d/>
            // subscription sends the other d topics to the session handler.
            IDispatchTarget target = sub.Session.CreateDispatchTarget(Topic("d/special/>"), (s, e) => dispatched.Add(e.Message));
            sub.Session.Subscribe(Topic("d/>"), true);
            Assert.Equal(ReturnCode.TALVOVIO_IN_PROGRESS, sub.Session.Subscribe(target, 0, "key"));
            Assert.Equal("key", sub.Await(SessionEvent.SubscriptionOk).CorrelationKey);

            pub.Session.Send(Msg("d/special/1", "target"));
            pub.Session.Send(Msg("d/plain", "session"));
            // d/special/1 matches both subscriptions, yet the session handler's next message is
            // session, so only the target received it.
            Assert.Equal("target", Text(Next(dispatched)));
            Assert.Equal("session", sub.Take());

            // Once the target is removed, d/special/2 falls back to the session handler and
            // nothing more reaches dispatched.
            Assert.Equal(ReturnCode.TALVOVIO_OK, sub.Session.Unsubscribe(target, SubscribeFlag.WaitForConfirm, null));
            pub.Session.Send(Msg("d/special/2", "session again"));
            Assert.Equal("session again", sub.Take());
            Assert.Empty(dispatched);
        }

        /// <summary>A session of context that answers every request with "re:" and its text.</summary>
        private ISession Responder(IContext context, string topic)
        {
            // Assigning null first lets the lambda capture responder, which it uses to send
            // replies.
            ISession responder = null;
            responder = ConnectedSession((s, e) =>
            {
                IMessage reply = ContextFactory.Instance.CreateMessage();
                reply.BinaryAttachment = Encoding.UTF8.GetBytes("re:" + Text(e.Message));
                responder.SendReply(e.Message, reply);
            }, null, context);
            responder.Subscribe(Topic(topic), true);
            return responder;
        }

        [Fact]
        public void SendRequestReturnsTheReplyToItsReplyToSuffixOrTimesOut()
        {
            Peer requester = Connected();
            Responder(m_context, "service");

            IMessage request = Msg("service", "ping"), reply;
            // The suffix set on the request must come back as the reply's destination topic suffix
            // for the same session.
            request.SetReplyToSuffix(requester.Session, "/orders");
            // SendRequest blocks for up to 5000 ms and returns the reply through the out
            // parameter.
            Assert.Equal(ReturnCode.TALVOVIO_OK, requester.Session.SendRequest(request, out reply, 5000));
            Assert.Equal("re:ping", Text(reply));
            Assert.True(reply.IsReplyMessage);
            Assert.Equal("/orders", reply.GetDestinationTopicSuffix(requester.Session));

            // With no subscriber on nobody, the call waits 100 ms and returns INCOMPLETE with a
            // null reply. It records the Timeout subcode and counts one timed-out request.
            Assert.Equal(ReturnCode.TALVOVIO_INCOMPLETE, requester.Session.SendRequest(Msg("nobody", "ping"), out reply, 100));
            Assert.Null(reply);
            Assert.Equal(SDKErrorSubcode.Timeout, ContextFactory.Instance.GetLastSDKErrorInfo().SubCode);
            Assert.Equal(1, requester.Session.GetTxStats()[Stats_Tx.RequestsTimedOut]);
            // Replies come back through SendRequest's out parameter, so the message handler
            // received nothing.
            Assert.Empty(requester.Received);
        }

        [Fact]
        public void ARequestSentFromAMessageCallbackGetsItsReply()
        {
            // The responder runs on a separate context that is disposed when the using block ends.
            using (IContext other = ContextFactory.Instance.CreateContext(new ContextProperties(), null))
            {
                Responder(other, "callback-service");
                BlockingCollection<string> replies = new BlockingCollection<string>();
                ISession session = null;
                // Assigning null first lets the callback capture session, which it uses to send
                // the request.
                session = ConnectedSession((s, e) =>
                {
                    IMessage reply;
                    // SendRequest blocks inside the message callback for up to 5000 ms, and the
                    // reply is expected to arrive anyway.
                    session.SendRequest(Msg("callback-service", Text(e.Message)), out reply, 5000);
                    replies.Add(reply == null ? "timeout" : Text(reply));
                }, null);
                session.Subscribe(Topic("trigger"), true);

                session.Send(Msg("trigger", "hello"));
                string text;
                // Waits up to 10 seconds for the callback to record its outcome; a timed-out
                // request shows up as the text timeout.
                Assert.True(replies.TryTake(out text, 10000));
                Assert.Equal("re:hello", text);
            }
        }

        [Fact]
        public void TemporaryTopicsAreUniqueAndCarryMessages()
        {
            Peer pub = Connected(), sub = Connected();
            ITopic temp = sub.Session.CreateTemporaryTopic();
            // Two calls on the same session must give different topic names.
            Assert.NotEqual(temp.Name, sub.Session.CreateTemporaryTopic().Name);
            sub.Session.Subscribe(temp, true);

            IMessage msg = Msg("unused", "temp");
            // The temporary topic replaces the placeholder destination before the message is sent.
            msg.Destination = temp;
            pub.Session.Send(msg);
            Assert.Equal("temp", sub.Take());
        }

        [Fact]
        public void XpeSubscriptionsMatchTheXmlContentThroughTheirFiltersWithConsumerIds()
        {
            Peer pub = Connected(), sub = Connected();
            IDictionary<string, string> ns = new Dictionary<string, string> { { "o", "urn:" + m_base } };
            // The prefix o maps to a URN built from m_base, so XML sent by other tests cannot
            // match.
            IXpe eu = ContextFactory.Instance.CreateXpe(new XpeProperties { Expression = "/o:order[@region='eu']", ConsumerId = 7, Namespaces = ns });
            IXpe big = ContextFactory.Instance.CreateXpe(new XpeProperties { Expression = "/o:order[@amount > 100]", IsFilter = true, Namespaces = ns });
            sub.Session.Subscribe(eu, true);
            sub.Session.Subscribe(big, true);
            sub.Session.Subscribe(Topic("xml/end"), true);
            Func<string, string, IMessage> order = (attributes, text) =>
            {
                IMessage msg = Msg("xml", text);
                msg.XmlContent = Encoding.UTF8.GetBytes("<order xmlns='urn:" + m_base + "' " + attributes + "/>");
                return msg;
            };

            // us/500 fails the eu expression, and eu/50 fails the amount filter. Only eu/500,
            // which passes both, is delivered.
            pub.Session.Send(order("region='us' amount='500'", "no"));
            pub.Session.Send(order("region='eu' amount='50'", "no"));
            pub.Session.Send(order("region='eu' amount='500'", "yes"));
            IMessage received = Next(sub.Received);
            Assert.Equal("yes", Text(received));
            // The consumer id list holds the 7 given to the eu subscription.
            Assert.Equal(new long[] { 7 }, received.ConsumerIdList.ToArray());

            sub.Session.Unsubscribe(eu, true);
            // After the eu subscription is removed, the filter alone delivers nothing, so end is
            // the next message taken.
            pub.Session.Send(order("region='eu' amount='500'", "no"));
            pub.Session.Send(Msg("xml/end", "end"));
            Assert.Equal("end", sub.Take());
            Assert.Equal(SDKErrorSubcode.XmlParseError, Fails(() =>
                sub.Session.Subscribe(ContextFactory.Instance.CreateXpe(new XpeProperties { Expression = "/order[" }), true)));
        }

        [Fact]
        public void TheSubscriptionManagerSubscribesAnotherClientByName()
        {
            Peer manager = Connected(), client = Connected();
            IClientName name = ContextFactory.Instance.CreateClientName(client.Session.Properties.ClientName);

            // The manager subscribes the client, identified by its name, and WaitForConfirm makes
            // the call return OK. The client then receives the message without subscribing itself.
            Assert.Equal(ReturnCode.TALVOVIO_OK, manager.Session.Subscribe(name, Topic("managed"), SubscribeFlag.WaitForConfirm, null));
            manager.Session.Send(Msg("managed", "1"));
            Assert.Equal("1", client.Take());

            // With flags 0, the unsubscribe returns IN_PROGRESS and is confirmed by a
            // SubscriptionOk event carrying the key.
            Assert.Equal(ReturnCode.TALVOVIO_IN_PROGRESS, manager.Session.Unsubscribe(name, Topic("managed"), 0, "key"));
            Assert.Equal("key", manager.Await(SessionEvent.SubscriptionOk).CorrelationKey);
            client.Session.Subscribe(Topic("end"), true);
            manager.Session.Send(Msg("managed", "no"));
            manager.Session.Send(Msg("end", "end"));
            Assert.Equal("end", client.Take());

            Assert.Equal(SDKErrorSubcode.UnknownClientName, Fails(() =>
                manager.Session.Subscribe(ContextFactory.Instance.CreateClientName("nobody-" + m_base), Topic("managed"), 0, null)));
        }

        [Fact]
        public void SendingBeforeConnectFails()
        {
            Peer peer = Open();

            // The session was opened but never connected, so Send fails with
            // SessionNotEstablished.
            Assert.Equal(SDKErrorSubcode.SessionNotEstablished, Fails(() => peer.Session.Send(Msg("early", "x"))));
        }

        [Fact]
        public void AnInvalidTopicIsRefused()
        {
            Peer peer = Connected();

            // a//b has an empty level and is refused.
            Assert.Equal(SDKErrorSubcode.InvalidTopicSyntax, Fails(() => peer.Session.Subscribe(Topic("a//b"), true)));
            Assert.Equal(ReturnCode.TALVOVIO_FAIL, peer.Session.ValidateTopic("a/*b"));
            Assert.Equal(ReturnCode.TALVOVIO_OK, peer.Session.ValidateTopic("a/b*/>"));
        }

        [Fact]
        public void AnUnknownPropertyIsNotFound()
        {
            Peer peer = Open();

            // Casting 999 produces a value that names no property, and GetProperty throws with the
            // NOT_FOUND return code.
            OperationErrorException e = Assert.Throws<OperationErrorException>(() => peer.Session.GetProperty((SessionProperties.PROPERTY)999));
            Assert.Equal(ReturnCode.TALVOVIO_NOT_FOUND, e.ReturnCode);
        }
    }
}
