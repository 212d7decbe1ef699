using System.Diagnostics.CodeAnalysis;

namespace BrireRen.Talvovio.Messaging.Impl
{
  /// <summary>
  /// The endpoint of a session's client, named by the session's user name. It accumulates no
  /// messages, so it is not durable.
  /// </summary>
  [ExcludeFromCodeCoverage]
  internal sealed class SubscriberEndpointImpl : AbstractEntity, ISubscriberEndpoint
  {
    public SubscriberEndpointImpl(string name, bool allocate)
        : base(name, allocate)
    {
    }

    public bool Durable
    {
      get { return false; }
    }
  }
}
