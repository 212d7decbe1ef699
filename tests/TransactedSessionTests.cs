/*
 * Tests transacted sessions on the in-process router. Each test starts with a connected session,
 * provisioned "in" and "out" queues, a plain flow watching "out", and one transacted session.
 * ReceiveAndSend brings the transaction to a shared starting point: one message received from "in"
 * and one sent to "out" that is not yet visible. The tests then finish that transaction by commit,
 * rollback, dispose or a lost connection. ReceiveMsg(0) on the plain flow serves as an immediate
 * check that "out" is empty.
 */
using System;
using BrireRen.Talvovio.Messaging;
using Xunit;

namespace BrireRen.Talvovio.Tests
{
    /// <summary>
    /// Transacted sessions on the in-process router: what a transaction sends is published by its
    /// commit only, what its flows receive is consumed by the commit or given back by a rollback.
    /// The flows here have no message handler: the router hands messages to such a flow within the
    /// call that spools or releases them, so ReceiveMsg(0) tells at once whether one is there.
    /// </summary>
    public class TransactedSessionTests : RouterTest
    {
        private readonly ISession m_session;
        private readonly IQueue m_in, m_out;
        private readonly IFlow m_outFlow;
        private readonly ITransactedSession m_tx;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets fresh queues and a fresh
        /// transaction.
        /// </summary>
        public TransactedSessionTests() : base("t")
        {
            m_session = ConnectedSession(null, null);
            m_in = Provisioned(m_session, "in");
            m_out = Provisioned(m_session, "out");
            // A non-transacted observer of "out": it sees a transactional send only after that
            // transaction commits.
            m_outFlow = m_session.CreateFlow(new FlowProperties(), m_out, null, null, null);
            m_tx = m_session.CreateTransactedSession(new TransactedSessionProperties());
        }

        /// <summary>Sends "in" to the in queue outside the transaction, receives it in the
        /// transaction and sends "out" to the out queue in it.</summary>
        private IFlow ReceiveAndSend()
        {
            using (IMessage msg = Message(m_in, "in"))
            {
                Assert.Equal(ReturnCode.TALVOVIO_OK, m_session.Send(msg));
            }
            // The flow belongs to the transacted session, so what it receives is consumed only
            // when the transaction commits.
            IFlow flow = m_tx.CreateFlow(new FlowProperties(), m_in, null, null, null);
            Assert.Equal("in", Text(flow.ReceiveMsg(5000)));
            using (IMessage msg = Message(m_out, "out"))
            {
                Assert.Equal(ReturnCode.TALVOVIO_OK, m_tx.Send(msg));
            }
            // The transactional send is not yet published before commit.
            Assert.Null(m_outFlow.ReceiveMsg(0));
            return flow;
        }

        [Fact]
        public void CommitPublishesWhatWasSentAndConsumesWhatWasReceived()
        {
            IFlow flow = ReceiveAndSend();

            Assert.Equal(ReturnCode.TALVOVIO_OK, m_tx.Commit());
            Assert.Equal("out", Text(m_outFlow.ReceiveMsg(5000)));
            flow.Dispose();
            // After the commit and the disposal of the transacted flow, a fresh plain flow on "in"
            // finds nothing, so the message was consumed.
            Assert.Null(m_session.CreateFlow(new FlowProperties(), m_in, null, null, null).ReceiveMsg(0));
        }

        [Fact]
        public void RollbackDropsWhatWasSentAndRedeliversWhatWasReceived()
        {
            IFlow flow = ReceiveAndSend();

            Assert.Equal(ReturnCode.TALVOVIO_OK, m_tx.Rollback());
            // Rollback hands the received message back to the same flow, marked Redelivered.
            IMessage again = flow.ReceiveMsg(5000);
            Assert.Equal("in", Text(again));
            Assert.True(again.Redelivered);
            // This commit consumes the redelivered message. The send made before the rollback was
            // dropped, so "out" stays empty.
            Assert.Equal(ReturnCode.TALVOVIO_OK, m_tx.Commit());
            Assert.Null(m_outFlow.ReceiveMsg(0));
        }

        [Fact]
        public void DisposeRollsBackAndADisposedTransactedSessionCannotCommit()
        {
            ReceiveAndSend();
            // Each transacted session created on the same session gets its own name.
            Assert.NotEqual(m_tx.SessionName, m_session.CreateTransactedSession(new TransactedSessionProperties()).SessionName);

            m_tx.Dispose();
            Assert.Throws<ObjectDisposedException>(() => m_tx.Commit());
            Assert.Throws<ObjectDisposedException>(() => m_tx.Rollback());
            // Dispose rolled the transaction back, so "in" is redelivered to a new plain flow and
            // nothing reached "out".
            Assert.True(m_session.CreateFlow(new FlowProperties(), m_in, null, null, null).ReceiveMsg(5000).Redelivered);
            Assert.Null(m_outFlow.ReceiveMsg(0));
        }

        [Fact]
        public void CommitPublishesNothingWhenOneQueueIsMissing()
        {
            using (IMessage msg = Message(m_out, "out"))
            {
                m_tx.Send(msg);
            }
            using (IMessage msg = Message(Queue("missing"), "lost"))
            {
                m_tx.Send(msg);
            }

            // The commit fails as a whole with ROLLBACK and UnknownQueueName, and the valid
            // message to "out" is not published either.
            OperationErrorException e = Assert.Throws<OperationErrorException>(() => m_tx.Commit());
            Assert.Equal(ReturnCode.TALVOVIO_ROLLBACK, e.ReturnCode);
            Assert.Equal(SDKErrorSubcode.UnknownQueueName, e.ErrorInfo.SubCode);
            Assert.Null(m_outFlow.ReceiveMsg(0));
        }

        [Fact]
        public void SendRefusesDirectMessagesAndASessionWithoutPublisher()
        {
            TransactedSessionProperties props = new TransactedSessionProperties();
            // Without a publisher, Send fails with PublisherNotCreated. Separately, a Direct-mode
            // message is refused with DeliveryModeUnsupported.
            props.HasPublisher = false;
            ITransactedSession receiver = m_session.CreateTransactedSession(props);
            using (IMessage direct = Message(m_out, "direct", MessageDeliveryMode.Direct), msg = Message(m_out, "out"))
            {
                Assert.Equal(SDKErrorSubcode.DeliveryModeUnsupported, Fails(() => m_tx.Send(direct)));
                Assert.Equal(SDKErrorSubcode.PublisherNotCreated, Fails(() => receiver.Send(msg)));
            }
        }

        [Fact]
        public void ALostSessionRollsTheOpenTransactionBack()
        {
            using (IMessage msg = Message(m_out, "out"))
            {
                m_tx.Send(msg);
            }

            // Reconnecting rolls back the open transaction. The first Commit reports ROLLBACK, the
            // next one succeeds with nothing to publish, and "out" stays empty.
            m_session.Disconnect();
            m_session.Connect();
            Assert.Equal(ReturnCode.TALVOVIO_ROLLBACK, Assert.Throws<OperationErrorException>(() => m_tx.Commit()).ReturnCode);
            Assert.Equal(ReturnCode.TALVOVIO_OK, m_tx.Commit());
            Assert.Null(m_session.CreateFlow(new FlowProperties(), m_out, null, null, null).ReceiveMsg(0));
        }
    }
}
