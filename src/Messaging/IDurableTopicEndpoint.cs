namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// The type the obsolete IContextFactory.CreateDurableTopicEndpoint returns; the library's
    /// durable topic endpoints implement it.
    /// </summary>
    public interface IDurableTopicEndpoint : ITopicEndpoint
    {
    }
}
