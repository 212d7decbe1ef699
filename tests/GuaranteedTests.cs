/*
 * Each test uses one connected session without a message handler; its session events feed
 * m_events. Bind creates a flow wrapped in a Consumer, whose handlers add into the Consumer's
 * collections. Take and the Await helpers read those collections in order, each read failing after
 * five seconds. The Await helpers skip items of other kinds until the kind asked for arrives.
 */
using System;
using System.Collections.Concurrent;
using BrireRen.Talvovio.Messaging;
using Xunit;

namespace BrireRen.Talvovio.Tests
{
    /// <summary>
    /// Guaranteed messaging on the in-process router: endpoints, guaranteed publish, flows with
    /// their acknowledgements and settlement, exclusive access, temporary endpoints, endpoint
    /// subscriptions, browsing and replay. The router is process-wide, so every test names its
    /// endpoints and topics after a base of its own. A message that must not arrive is followed by
    /// one that must: an endpoint delivers in order.
    /// </summary>
    public class GuaranteedTests : RouterTest
    {
        private readonly ISession m_session;
        /// <summary>
        /// Every session event of m_session lands here, in order. Await skips unrelated ones such
        /// as ProvisionOk while looking for Acknowledgement.
        /// </summary>
        private readonly BlockingCollection<SessionEventArgs> m_events = new BlockingCollection<SessionEventArgs>();

        public GuaranteedTests() : base("g")
        {
            // No message handler is given: messages are read through flows, browsers or ReceiveMsg
            // instead.
            m_session = ConnectedSession(null, (s, e) => m_events.Add(e));
        }

        /// <summary>A flow with what its handlers received.</summary>
        private sealed class Consumer
        {
            /// <summary>
            /// Assigned after construction, because the flow's handlers capture the Consumer that
            /// must already exist.
            /// </summary>
            internal IFlow Flow;
            internal readonly BlockingCollection<IMessage> Received = new BlockingCollection<IMessage>();
            internal readonly BlockingCollection<FlowEventArgs> Events = new BlockingCollection<FlowEventArgs>();

            /// <summary>
            /// Returns the message so the caller can ack or settle it, or read its ids.
            /// </summary>
            internal IMessage Take(string expected)
            {
                IMessage msg = Next(Received);
                Assert.Equal(expected, Text(msg));
                return msg;
            }

            internal FlowEventArgs Await(FlowEvent kind)
            {
                return Next(Events, e => e.Event == kind);
            }
        }

        private SessionEventArgs Await(SessionEvent kind)
        {
            return Next(m_events, e => e.Event == kind);
        }

        /// <summary>
        /// With default flow properties a failed bind throws from CreateFlow. The missing-endpoint
        /// test relies on this.
        /// </summary>
        private Consumer Bind(IEndpoint endpoint, FlowProperties props = null, ISubscription subscription = null, ISession session = null)
        {
            Consumer c = new Consumer();
            c.Flow = (session ?? m_session).CreateFlow(props ?? new FlowProperties(), endpoint, subscription,
                (s, e) => c.Received.Add(e.Message), (s, e) => c.Events.Add(e));
            return c;
        }

        /// <summary>
        /// The more callback adjusts the same properties object after AckMode is set.
        /// </summary>
        private static FlowProperties ClientAck(Action<FlowProperties> more = null)
        {
            FlowProperties props = new FlowProperties();
            props.AckMode = MessageAckMode.ClientAck;
            more?.Invoke(props);
            return props;
        }

        /// <summary>
        /// The message is disposed once Send returns. A rejection of a message that was accepted
        /// for sending arrives later as a session event carrying correlationKey.
        /// </summary>
        private void Send(IDestination destination, string text, object correlationKey = null,
                          MessageDeliveryMode mode = MessageDeliveryMode.Persistent)
        {
            using (IMessage msg = Message(destination, text, mode))
            {
                msg.CorrelationKey = correlationKey;
                Assert.Equal(ReturnCode.TALVOVIO_OK, m_session.Send(msg));
            }
        }

        [Fact]
        public void AProvisionedQueueIsBoundToAndDeprovisionUnbindsItsFlows()
        {
            IQueue queue = Queue("q");
            // With WaitForConfirm, Provision returns OK and still raises ProvisionOk with the key
            // "p".
            Assert.Equal(ReturnCode.TALVOVIO_OK, m_session.Provision(queue, new EndpointProperties(), ProvisionFlag.WaitForConfirm, "p"));
            Assert.Equal("p", Await(SessionEvent.ProvisionOk).CorrelationKey);

            // the fully qualified name of a queue names the same queue
            Consumer c = Bind(ContextFactory.Instance.CreateQueue(queue.Name, m_session.Properties.VirtualRouterName), ClientAck());
            c.Await(FlowEvent.UpNotice);
            Assert.Equal(MessageAckMode.ClientAck, c.Flow.Properties.AckMode);

            // Deprovision with no flags returns IN_PROGRESS. Removing the queue then takes the
            // bound flow down with DownError.
            Assert.Equal(ReturnCode.TALVOVIO_IN_PROGRESS, m_session.Deprovision(queue, 0, "d"));
            Assert.Equal("d", Await(SessionEvent.ProvisionOk).CorrelationKey);
            c.Await(FlowEvent.DownError);
        }

        [Fact]
        public void ProvisioningAnExistingQueueFailsUnlessToldToIgnoreIt()
        {
            IQueue queue = Provisioned(m_session, "q");

            // A second provision of the same queue throws EndpointAlreadyExists. The Ignore flag
            // turns it into OK.
            Assert.Equal(SDKErrorSubcode.EndpointAlreadyExists,
                Fails(() => m_session.Provision(queue, new EndpointProperties(), ProvisionFlag.WaitForConfirm, null)));
            Assert.Equal(ReturnCode.TALVOVIO_OK, m_session.Provision(queue, new EndpointProperties(),
                ProvisionFlag.WaitForConfirm | ProvisionFlag.IgnoreErrorIfEndpointAlreadyExists, null));
            // Without WaitForConfirm the same refusal comes as a ProvisionError event, keyed by
            // "again".
            Assert.Equal(ReturnCode.TALVOVIO_IN_PROGRESS, m_session.Provision(queue, new EndpointProperties(), 0, "again"));
            SessionEventArgs e = Await(SessionEvent.ProvisionError);
            Assert.Equal("again", e.CorrelationKey);
            Assert.Contains("already exists", e.Info);
        }

        [Fact]
        public void GuaranteedMessagesAreAcknowledgedOrRejectedWithTheirCorrelationKey()
        {
            IQueue queue = Provisioned(m_session, "q");

            Send(queue, "persistent", "k1");
            Assert.Equal("k1", Await(SessionEvent.Acknowledgement).CorrelationKey);
            // A non-persistent message to a topic nobody subscribed is still acknowledged.
            Send(Topic("nobody"), "non-persistent", "k2", MessageDeliveryMode.NonPersistent);
            Assert.Equal("k2", Await(SessionEvent.Acknowledgement).CorrelationKey);
            // A send to a queue that was never provisioned returns OK. The router rejects it
            // afterwards, which shows up as RejectedMessageError.
            Send(Queue("missing"), "lost", "k3");
            Assert.Equal("k3", Await(SessionEvent.RejectedMessageError).CorrelationKey);
            // Only the two acknowledged sends count: "k1" and "k2" make 2.
            Assert.Equal(2, m_session.GetTxStats()[Stats_Tx.GuaranteedMsgsAcked]);
        }

        [Fact]
        public void ClientAckRemovesAMessageAndWhatWasNotAckedComesBackRedelivered()
        {
            IQueue queue = Provisioned(m_session, "q");
            Send(queue, "one");
            Send(queue, "two");
            Consumer c = Bind(queue, ClientAck());
            IMessage one = c.Take("one");
            IMessage two = c.Take("two");
            Assert.False(two.Redelivered);
            Assert.Equal(1, two.DeliveryCount);
            Assert.NotNull(two.ReplicationGroupMessageId);
            // Only "one" is acked. Disposing the flow leaves "two" unacknowledged on the queue.
            c.Flow.Ack(one.ADMessageId);
            c.Flow.Dispose();

            // without a message handler the flow is read with ReceiveMsg
            IFlow pull = m_session.CreateFlow(ClientAck(), queue, null, null, null);
            // The redelivered "two" keeps its ADMessageId and replication group id, and its
            // delivery count becomes 2.
            IMessage again = pull.ReceiveMsg(5000);
            Assert.Equal("two", Text(again));
            Assert.True(again.Redelivered);
            Assert.Equal(2, again.DeliveryCount);
            Assert.Equal(two.ADMessageId, again.ADMessageId);
            Assert.Equal(0, two.ReplicationGroupMessageId.Compare(again.ReplicationGroupMessageId));
            // Nothing else is waiting, because "one" was removed by its ack.
            Assert.Null(pull.ReceiveMsg(100));
            Assert.Equal(1, pull.GetRxStats()[Stats_Rx.RedeliveredMsgs]);
            again.Reset();
            // After Reset, reading DeliveryCount throws DeliveryCountNotSupported. The discard
            // makes the property read usable as an Action.
            Assert.Equal(SDKErrorSubcode.DeliveryCountNotSupported, Fails(() => _ = again.DeliveryCount));
        }

        [Fact]
        public void SettledAsFailedAMessageComesBackAndSettledAsRejectedItGoes()
        {
            IQueue queue = Provisioned(m_session, "q");
            // The two Required flags enable the Failed and Rejected outcomes for Settle on this
            // flow.
            Consumer c = Bind(queue, ClientAck(p => { p.RequiredOutcomeFailed = true; p.RequiredOutcomeRejected = true; }));
            Send(queue, "a");

            // Failed returns "a" to the queue, and it comes back with delivery count 2.
            c.Flow.Settle(c.Take("a").ADMessageId, MessageOutcome.Failed);
            IMessage again = c.Take("a");
            Assert.Equal(2, again.DeliveryCount);
            // Rejected removes "a": the next message taken is "b", not "a" again.
            c.Flow.Settle(again.ADMessageId, MessageOutcome.Rejected);
            Send(queue, "b");
            c.Flow.Settle(c.Take("b").ADMessageId, MessageOutcome.Accepted);
            // Only the settle with Accepted counts as an acknowledged message, giving 1.
            Assert.Equal(1, c.Flow.GetRxStats()[Stats_Rx.AcknowledgedMsgs]);
        }

        [Fact]
        public void ASettleOutcomeTheFlowDidNotEnableFails()
        {
            IQueue queue = Provisioned(m_session, "q");
            Consumer c = Bind(queue, ClientAck());
            Send(queue, "a");
            long id = c.Take("a").ADMessageId;

            // Without the Required flags, Failed and Rejected both throw InvalidFlowOperation.
            Assert.Equal(SDKErrorSubcode.InvalidFlowOperation, Fails(() => c.Flow.Settle(id, MessageOutcome.Failed)));
            Assert.Equal(SDKErrorSubcode.InvalidFlowOperation, Fails(() => c.Flow.Settle(id, MessageOutcome.Rejected)));
        }

        [Fact]
        public void AFlowOnAMissingEndpointOrWithASelectorDoesNotBind()
        {
            IQueue missing = Queue("missing");
            Assert.Equal(SDKErrorSubcode.UnknownQueueName, Fails(() => Bind(missing)));

            FlowProperties props = new FlowProperties();
            props.BindBlocking = false;
            // With BindBlocking off, the same failure arrives as a BindFailedError flow event
            // instead of an exception.
            Bind(missing, props).Await(FlowEvent.BindFailedError);

            props = new FlowProperties();
            props.Selector = "color = 'red'";
            // On a provisioned queue this selector is refused at bind with InvalidSelector.
            Assert.Equal(SDKErrorSubcode.InvalidSelector, Fails(() => Bind(Provisioned(m_session, "q"), props)));
        }

        [Fact]
        public void ATopicEndpointSpoolsTheMessagesOfItsTopicAndGoesWithItsUnsubscribe()
        {
            ITopicEndpoint te = ContextFactory.Instance.CreateDurableTopicEndpointEx(m_base + "/te");
            Assert.Equal(ReturnCode.TALVOVIO_OK, m_session.Provision(te, new EndpointProperties(), ProvisionFlag.WaitForConfirm, null));
            // The wildcard "prices/>" matches "prices/gold" and "prices/oil" but not "news". Only
            // the two matching messages are taken, in send order.
            Consumer c = Bind(te, null, Topic("prices/>"));

            Send(Topic("prices/gold"), "gold");
            Send(Topic("news"), "news");
            Send(Topic("prices/oil"), "oil");
            c.Take("gold");
            c.Take("oil");
            c.Flow.Dispose();

            // Unsubscribing the topic endpoint returns IN_PROGRESS and confirms with
            // TEUnsubscribeOk.
            Assert.Equal(ReturnCode.TALVOVIO_IN_PROGRESS, m_session.Unsubscribe(te, "u"));
            Assert.Equal("u", Await(SessionEvent.TEUnsubscribeOk).CorrelationKey);
            // The endpoint no longer exists: binding to it again throws UnknownTEName.
            Assert.Equal(SDKErrorSubcode.UnknownTEName, Fails(() => Bind(te, null, Topic("prices/>"))));
        }

        [Fact]
        public void AnExclusiveQueueHasOneActiveFlowAndTheNextTakesOver()
        {
            EndpointProperties exclusive = new EndpointProperties();
            exclusive.AccessType = EndpointProperties.EndpointAccessType.Exclusive;
            IQueue queue = Provisioned(m_session, "q", exclusive);
            FlowProperties props = new FlowProperties();
            // ActiveFlowInd makes each flow receive FlowActive or FlowInactive events.
            props.ActiveFlowInd = true;
            Consumer first = Bind(queue, props), second = Bind(queue, props);
            // The first bound flow is the active one; the second waits inactive.
            first.Await(FlowEvent.FlowActive);
            second.Await(FlowEvent.FlowInactive);

            Send(queue, "1");
            first.Take("1");
            first.Flow.Dispose();
            // Disposing the active flow promotes the second, which then receives "2".
            second.Await(FlowEvent.FlowActive);
            Assert.True(second.Flow.Properties.ActiveFlowInd);
            Send(queue, "2");
            second.Take("2");
        }

        [Fact]
        public void TemporaryEndpointsComeWithTheirFlowAndGoWithTheirSession()
        {
            // The temporary endpoints are created by a second session, while m_session publishes
            // to them.
            ISession owner = ConnectedSession(null, null);
            IQueue queue = owner.CreateTemporaryQueue();
            Consumer c = Bind(queue, null, null, owner);
            Send(queue, "q");
            // The received message's destination carries the temporary queue's name.
            Assert.Equal(queue.Name, c.Take("q").Destination.Name);

            ITopicEndpoint te = owner.CreateNonDurableTopicEndpoint();
            // A non-durable topic endpoint spools the topic its flow subscribes to.
            Consumer t = Bind(te, null, Topic("t"), owner);
            Send(Topic("t"), "t");
            t.Take("t");
            owner.Disconnect();
            // Disconnecting the owner takes its flows down with ParentSessionDown.
            c.Await(FlowEvent.ParentSessionDown);
            Send(queue, "gone", "k");
            // The temporary queue went with its session, so a send to it is rejected with key "k".
            Assert.Equal("k", Await(SessionEvent.RejectedMessageError).CorrelationKey);
        }

        [Fact]
        public void TopicsSubscribedToAQueueAreSpooledOnIt()
        {
            IQueue queue = Provisioned(m_session, "q");
            Consumer c = Bind(queue);

            // A queue subscription with WaitForConfirm returns OK and also raises SubscriptionOk.
            Assert.Equal(ReturnCode.TALVOVIO_OK, m_session.Subscribe(queue, Topic("orders/>"), SubscribeFlag.WaitForConfirm, "s"));
            Assert.Equal("s", Await(SessionEvent.SubscriptionOk).CorrelationKey);
            Send(Topic("orders/1"), "order");
            c.Take("order");

            m_session.Unsubscribe(queue, Topic("orders/>"), SubscribeFlag.WaitForConfirm, null);
            Send(Topic("orders/2"), "unseen");
            Send(queue, "direct");
            // "unseen" was sent before "direct" after the unsubscribe, so taking "direct" first
            // proves it was not spooled.
            c.Take("direct");
            // With no flags, the subscription of another queue returns IN_PROGRESS and confirms by
            // event.
            Assert.Equal(ReturnCode.TALVOVIO_IN_PROGRESS, m_session.Subscribe(Provisioned(m_session, "other"), Topic("orders/>"), 0, "t"));
            Assert.Equal("t", Await(SessionEvent.SubscriptionOk).CorrelationKey);
        }

        [Fact]
        public void ASubscriberEndpointFlowHandsTopicsOfItsDispatchTargetsToThem()
        {
            Consumer c = Bind(ContextFactory.Instance.CreateSubscriberEndpoint(m_session), null, Topic("feed/>"));
            BlockingCollection<IMessage> special = new BlockingCollection<IMessage>();
            // The dispatch target sends "special/>" messages to its own handler instead of the
            // flow's.
            IDispatchTarget target = c.Flow.CreateDispatchTarget(Topic("special/>"), (s, e) => special.Add(e.Message));
            // Subscribing the target adds its topic to the flow.
            c.Flow.Subscribe(target, SubscribeFlag.WaitForConfirm, null);

            Send(Topic("special/x"), "special");
            Send(Topic("feed/x"), "feed");
            // "special" is sent first, yet the flow's first message is "feed". The dispatch
            // target's handler got "special".
            c.Take("feed");
            Assert.Equal("special", Text(Next(special)));
        }

        [Fact]
        public void ABrowserShowsTheMessagesOfAQueueAndRemovesOnlyWhatItIsTold()
        {
            IQueue queue = Provisioned(m_session, "q");
            Send(queue, "1");
            Send(queue, "2");
            Send(queue, "3");

            using (IBrowser browser = m_session.CreateBrowser(queue, new BrowserProperties()))
            {
                // The three browse calls are GetNext with no timeout, GetNext with a timeout, and
                // GetNextNoWait. With three messages sent, HasMore is false after the third, and
                // GetNextNoWait then returns null.
                Assert.Equal("1", Text(browser.GetNext()));
                IMessage two = browser.GetNext(5000);
                Assert.Equal("2", Text(two));
                Assert.Equal("3", Text(browser.GetNext(5000)));
                Assert.False(browser.HasMore());
                Assert.Null(browser.GetNextNoWait());
                // Remove deletes only the browsed "2". Browsing itself takes nothing off the
                // queue.
                browser.Remove(two);

                m_session.Disconnect();
                // While the session is down, the browser's calls throw SessionNotEstablished. The
                // session is reconnected before the browser is disposed.
                Assert.Equal(SDKErrorSubcode.SessionNotEstablished, Fails(() => browser.GetNext(5000)));
                Assert.Equal(SDKErrorSubcode.SessionNotEstablished, Fails(() => browser.Remove(two)));
                m_session.Connect();
            }
            Consumer c = Bind(queue);
            c.Take("1");
            // A flow bound afterwards receives "1" and "3", left in place by the browser.
            c.Take("3");
        }

        [Fact]
        public void AFlowReplaysTheSpooledMessagesFromTheBeginningOrAfterAnRmid()
        {
            IQueue queue = Provisioned(m_session, "q");
            Consumer c = Bind(queue);
            Send(queue, "r1");
            Send(queue, "r2");
            Send(queue, "r3");
            // The replication group id of "r1" is kept as a string and used later as the replay
            // start.
            string first = c.Take("r1").ReplicationGroupMessageId.ToString();
            c.Take("r2");
            c.Take("r3");
            c.Flow.Dispose();

            FlowProperties props = new FlowProperties();
            // Replay from the beginning delivers all three spooled messages again to a new flow.
            props.ReplayStartLocationEx = ReplayStartLocation.Beginning;
            c = Bind(queue, props);
            c.Take("r1");
            c.Take("r2");
            c.Take("r3");
            c.Flow.Dispose();

            // The string is parsed back into an id. Replay then starts after "r1", so the first
            // message is "r2".
            props.ReplayStartLocationEx = (IReplayStartLocation)ContextFactory.Instance.CreateReplicationGroupMessageId(first);
            c = Bind(queue, props);
            c.Take("r2");
            c.Take("r3");
        }
    }
}
