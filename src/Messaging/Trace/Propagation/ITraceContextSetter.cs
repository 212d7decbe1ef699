namespace BrireRen.Talvovio.Messaging.Trace.Propagation
{
    /// <summary>
    /// Writes the trace context fields of a message.
    /// </summary>
    public interface ITraceContextSetter
    {
        byte[] TraceId { set; }

        byte[] SpanId { set; }

        bool Sampled { set; }

        string TraceState { set; }
    }
}
