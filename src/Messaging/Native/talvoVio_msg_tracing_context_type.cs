namespace BrireRen.Talvovio.Messaging.Native
{
    /// <summary>
    /// Which of a message's two trace contexts a tracing call reads or writes.
    /// </summary>
    internal enum talvoVio_msg_tracing_context_type
    {
        TRANSPORT_CONTEXT = 0,
        CREATION_CONTEXT = 1,
        /// <summary>
        /// The context an outgoing message carries on the wire, which is the transport context.
        /// </summary>
        TALVOVIO_MSG_TRACING_CONTEXT_OUTGOING = TRANSPORT_CONTEXT
    }
}
