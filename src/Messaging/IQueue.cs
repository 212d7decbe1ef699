namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// A queue: an endpoint that flows bind to and browsers browse, and a destination that
    /// messages are sent to.
    /// </summary>
    public interface IQueue : IEndpoint, IDestination
    {
        /// <summary>
        /// The queue name. Declared here because IEndpoint and IDestination both have a Name, which
        /// would otherwise be ambiguous on an IQueue.
        /// </summary>
        new string Name { get; }
    }
}
