using System;
using BrireRen.Talvovio.Messaging.Native;

namespace BrireRen.Talvovio.Messaging.Trace.Propagation
{
    /// <summary>
    /// Extensions to <see cref="IMessage"/>
    /// </summary>
    /// <remarks>
    /// Because .NET does not have a central 'IMessage' class (unlike Java), these methods
    /// cannot be implemented as intended via extending an existing class.
    /// </remarks>
    public static class MessageTracingExtensions
    {
        /// <summary>
        /// Get the <see cref="ITraceContext"/> obtained from the transport, derived from the incoming
        /// message or null if there was no incoming trace context
        /// </summary>
        /// <param name="message">the message</param>
        /// <returns>the transport trace context, otherwise null</returns>
        public static ITraceContext GetTransportContext(IMessage message)
        {
            // Only a null message throws here. Any other message that is not a BasicMessageImpl
            // passes this check, and the as-cast below then makes the call return null rather than
            // throw.
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            return (message as BasicMessageImpl)?.GetTransportContext();
        }

        /// <summary>
        /// Get the <see cref="ITraceContext"/> obtained from the message creator. 
        /// </summary>
        /// <param name="message">the message</param>
        /// <returns>the creator's trace context, otherwise null</returns>
        public static ITraceContext GetCreationContext(IMessage message)
        {
            // Same rule as GetTransportContext: null throws, and a message of another type returns
            // null.
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            return (message as BasicMessageImpl)?.GetCreationContext();
        }

        /// <summary>
        /// Retrieve the baggage that is carried by the message 
        /// </summary>
        /// <param name="message">the message</param>
        /// <returns><see cref="IBaggage"/> containing baggage key-values pairs from the message, otherwise null</returns>
        public static IBaggage GetBaggage(IMessage message)
        {
            // The null check and the type check are merged here, so a null message and a non-null
            // message of any other type both throw ArgumentNullException. Unlike the two getters
            // above, this never returns null for a foreign message type.
            BasicMessageImpl msgExt = (message as BasicMessageImpl) ?? throw new ArgumentNullException("message is null");
            return msgExt.GetBaggage();
        }

        /// <summary>
        /// Get a <see cref="ITraceContextSetter"/> that may be used to set custom trace bearers on the message.
        /// Used to inject trace and baggage for another API to extract from the message, for
        /// example:
        /// <pre>
        /// {@code
        /// publisher.publishAwait(
        ///        message, MessageOperationScope.PUBLISH,
        ///        MessageTracingExtensions.getContextSetter(message));
        /// }
        /// </pre>
        /// would pass additional context setting capability to the publisher outbound pipeline
        /// such that it can extract the required context information for injection into the message
        /// on publish.
        ///
        /// </summary>
        /// <param name="message">the message</param>
        /// <returns>a trace context setter for use in generic setter operations</returns>
        public static ITraceContextSetter GetContextSetter(IMessage message)
        {
            // Same merged check as GetBaggage: a message that is not a BasicMessageImpl throws
            // instead of returning null.
            BasicMessageImpl msgExt = (message as BasicMessageImpl) ?? throw new ArgumentNullException("message is null");
            return msgExt.GetContextSetter();
        }
    };
}
