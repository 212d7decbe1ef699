using System;
using System.Collections.Concurrent;
using System.Text;
using BrireRen.Talvovio.Messaging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrireRen.Talvovio.Tests
{
    /// <summary>
    /// Base of the tests that reach the native library: the API is initialised around each test,
    /// as an application does it.
    /// </summary>
    public abstract class ApiTest : IDisposable
    {
        protected ApiTest()
        {
            ContextFactory.Instance.Init(new ContextFactoryProperties());
        }

        public virtual void Dispose()
        {
            ContextFactory.Instance.Cleanup();
        }

        /// <summary>The subcode of the OperationErrorException that call must throw.</summary>
        protected static SDKErrorSubcode Fails(Action call)
        {
            return Assert.Throws<OperationErrorException>(call).ErrorInfo.SubCode;
        }
    }

    /// <summary>
    /// Base of the tests on the in-process router: a context of the test's own, and names under a
    /// base of the test's own (prefix and a GUID), since the router is process-wide. Helpers for
    /// sessions, text messages and what handlers put into a BlockingCollection.
    /// </summary>
    public abstract class RouterTest : ApiTest
    {
        protected readonly IContext m_context;
        protected readonly string m_base;

        protected RouterTest(string prefix)
        {
            m_base = prefix + Guid.NewGuid().ToString("N");
            m_context = ContextFactory.Instance.CreateContext(new ContextProperties(), null);
        }

        public override void Dispose()
        {
            m_context.Dispose();
            base.Dispose();
        }

        /// <summary>A session of context (m_context when null) with default properties, connected.</summary>
        protected ISession ConnectedSession(EventHandler<MessageEventArgs> onMessage, EventHandler<SessionEventArgs> onEvent,
                                            IContext context = null)
        {
            ISession session = (context ?? m_context).CreateSession(new SessionProperties(), onMessage, onEvent);
            session.Connect();
            return session;
        }

        protected ITopic Topic(string name)
        {
            return ContextFactory.Instance.CreateTopic(m_base + "/" + name);
        }

        protected IQueue Queue(string name)
        {
            return ContextFactory.Instance.CreateQueue(m_base + "/" + name);
        }

        /// <summary>The queue of name, provisioned by session with props (default properties when null).</summary>
        protected IQueue Provisioned(ISession session, string name, EndpointProperties props = null)
        {
            IQueue queue = Queue(name);
            Assert.Equal(ReturnCode.TALVOVIO_OK, session.Provision(queue, props ?? new EndpointProperties(), ProvisionFlag.WaitForConfirm, null));
            return queue;
        }

        /// <summary>A message to destination with text as its binary attachment.</summary>
        protected static IMessage TextMessage(IDestination destination, string text)
        {
            IMessage msg = ContextFactory.Instance.CreateMessage();
            msg.Destination = destination;
            msg.BinaryAttachment = Encoding.UTF8.GetBytes(text);
            return msg;
        }

        /// <summary>A TextMessage with the given delivery mode (persistent by default).</summary>
        protected static IMessage Message(IDestination destination, string text, MessageDeliveryMode mode = MessageDeliveryMode.Persistent)
        {
            IMessage msg = TextMessage(destination, text);
            msg.DeliveryMode = mode;
            return msg;
        }

        protected static string Text(IMessage msg)
        {
            return msg == null ? null : Encoding.UTF8.GetString(msg.BinaryAttachment);
        }

        /// <summary>The next item, which must come within five seconds.</summary>
        protected static T Next<T>(BlockingCollection<T> items)
        {
            T item;
            Assert.True(items.TryTake(out item, 5000));
            return item;
        }

        /// <summary>The next wanted item (the ones before it are dropped), each within five seconds.</summary>
        protected static T Next<T>(BlockingCollection<T> items, Func<T, bool> wanted)
        {
            T item;
            do
            {
                item = Next(items);
            } while (!wanted(item));
            return item;
        }
    }
}
