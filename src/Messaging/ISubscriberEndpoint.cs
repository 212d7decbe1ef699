namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// The endpoint of a session's own client, for untracked messages; see
    /// IContextFactory.CreateSubscriberEndpoint.
    /// </summary>
    public interface ISubscriberEndpoint : IEndpoint
    {
    }
}
