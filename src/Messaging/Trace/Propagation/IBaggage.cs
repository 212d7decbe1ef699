namespace BrireRen.Talvovio.Messaging.Trace.Propagation
{
    /// <summary>
    /// The baggage (W3C baggage header text) carried by a message.
    /// </summary>
    public interface IBaggage
    {
        string Baggage { get; set; }
    }
}
