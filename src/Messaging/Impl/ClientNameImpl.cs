using System.Diagnostics.CodeAnalysis;

namespace BrireRen.Talvovio.Messaging.Impl
{
  /// <summary>
  /// A client name; as an endpoint it keeps no messages, so it is not durable.
  /// </summary>
  [ExcludeFromCodeCoverage]
  internal sealed class ClientNameImpl : AbstractEntity, IClientName
  {
    public ClientNameImpl(string name, bool allocate)
        : base(name, allocate)
    {
    }

    public bool Durable
    {
      get { return false; }
    }
  }
}
