namespace BrireRen.Talvovio.Messaging.Trace.Propagation
{
    /// <summary>
    /// A trace context carried by a message (W3C trace context fields). An absent field reads as
    /// null.
    /// </summary>
    public interface ITraceContext
    {
        byte[] TraceId { get; }

        byte[] SpanId { get; }

        bool Sampled { get; }

        string TraceState { get; }
    }
}
