namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    /// What a session or flow can subscribe to: an <see cref="ITopic"/> or an <see cref="IXpe"/>.
    /// </summary>
    public interface ISubscription
    {
    }
}
