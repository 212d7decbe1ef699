/*
 * Runs a demonstration against the in-process router. It initialises the factory and opens one
 * context with a subscriber session and a publisher session. It then publishes three topic
 * messages, makes one request, and sends a persistent message to a queue that it consumes. The
 * subscriber's handler does two jobs: it replies to any message that carries a reply-to, and it
 * counts every other delivery on a countdown. Init must come first, and Cleanup runs last in a
 * finally, after the context's using block has disposed the context.
 */
using System;
using System.Text;
using System.Threading;
using BrireRen.Talvovio.Messaging;

namespace BrireRen.Talvovio.Examples
{
    /// <summary>
    /// Two sessions on the in-process router: a wildcard subscription receives some of the
    /// messages published, one request gets its reply, and a persistent message sent to a queue
    /// is consumed through a flow and acknowledged.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Builds a message addressed to the given topic, with the text stored as UTF-8 bytes; each
        /// caller disposes the message it gets.
        /// </summary>
        private static IMessage TextMessage(string topic, string text)
        {
            IMessage msg = ContextFactory.Instance.CreateMessage();
            msg.Destination = ContextFactory.Instance.CreateTopic(topic);
            msg.BinaryAttachment = Encoding.UTF8.GetBytes(text);
            return msg;
        }

        private static string Text(IMessage msg)
        {
            return Encoding.UTF8.GetString(msg.BinaryAttachment);
        }

        public static void Main()
        {
            ContextFactory.Instance.Init(new ContextFactoryProperties());
            try
            {
                using (IContext context = ContextFactory.Instance.CreateContext(new ContextProperties(), null))
                {
                    // Counts down the two price messages: of the three topics published below,
                    // only eu/gold and us/oil match example/prices/>.
                    CountdownEvent prices = new CountdownEvent(2);
                    // Declared before the handler so the lambda can refer to the session; it is
                    // assigned before Connect is called.
                    ISession subscriber = null;
                    // Runs on the context's thread: prints prices, answers requests.
                    subscriber = context.CreateSession(new SessionProperties(), (sender, e) =>
                    {
                        using (IMessage msg = e.Message)
                        {
                            // A request carries a reply-to, so it gets a reply and is not counted
                            // toward the price countdown.
                            if (msg.ReplyTo != null)
                            {
                                using (IMessage reply = TextMessage("unused", "pong to " + Text(msg)))
                                {
                                    subscriber.SendReply(msg, reply);
                                }
                                return;
                            }
                            Console.WriteLine("received on {0}: {1}", msg.Destination.Name, Text(msg));
                            prices.Signal();
                        }
                    }, null);
                    ISession publisher = context.CreateSession(new SessionProperties(), null, null);
                    subscriber.Connect();
                    publisher.Connect();

                    subscriber.Subscribe(ContextFactory.Instance.CreateTopic("example/prices/>"), true);
                    subscriber.Subscribe(ContextFactory.Instance.CreateTopic("example/service"), true);
                    foreach (string topic in new[] { "example/prices/eu/gold", "example/news/today", "example/prices/us/oil" })
                    {
                        using (IMessage msg = TextMessage(topic, "hello from " + topic))
                        {
                            publisher.Send(msg);
                        }
                    }
                    // Waits at most 5000 ms for both price messages before moving on to the
                    // request step.
                    prices.Wait(5000);

                    IMessage answer;
                    using (IMessage request = TextMessage("example/service", "ping"))
                    {
                        // Waits up to 5000 ms for a reply. The subscriber's handler answers
                        // because the request goes to example/service, which it subscribed to.
                        // answer may be null, as the next line checks.
                        ReturnCode rc = publisher.SendRequest(request, out answer, 5000);
                        Console.WriteLine("request: {0}, reply: {1}", rc, answer != null ? Text(answer) : "none");
                    }
                    answer?.Dispose();

                    // A queue keeps a persistent message until a consumer of a flow acknowledges it.
                    IQueue queue = ContextFactory.Instance.CreateQueue("example/orders");
                    // The queue is provisioned before the persistent order is sent to it.
                    publisher.Provision(queue, new EndpointProperties(), ProvisionFlag.WaitForConfirm, null);
                    using (IMessage order = TextMessage("unused", "order 1"))
                    {
                        order.Destination = queue;
                        order.DeliveryMode = MessageDeliveryMode.Persistent;
                        publisher.Send(order);
                    }
                    FlowProperties flowProps = new FlowProperties();
                    // With client acknowledgement, the consumed message stays on the queue until
                    // Ack is called with its ADMessageId.
                    flowProps.AckMode = MessageAckMode.ClientAck;
                    using (IFlow flow = subscriber.CreateFlow(flowProps, queue, null, null, null))
                    using (IMessage msg = flow.ReceiveMsg(5000))
                    {
                        Console.WriteLine("consumed from {0}: {1}", queue.Name, Text(msg));
                        flow.Ack(msg.ADMessageId);
                    }
                }
            }
            finally
            {
                // Runs after the using block has disposed the context, and also when anything
                // above throws.
                ContextFactory.Instance.Cleanup();
            }
        }
    }
}
