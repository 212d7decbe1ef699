namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// A topic endpoint: an endpoint that keeps the guaranteed messages published to the topic a
    /// flow binds it with.
    /// </summary>
    public interface ITopicEndpoint : IEndpoint
    {
    }
}
