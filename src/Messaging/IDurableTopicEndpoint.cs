namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// The type the obsolete IContextFactory.CreateDurableTopicEndpoint returns; the library's
    /// topic endpoints all implement it.
    /// </summary>
    public interface IDurableTopicEndpoint : ITopicEndpoint
    {
    }
}
