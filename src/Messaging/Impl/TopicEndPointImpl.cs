using System.Diagnostics.CodeAnalysis;

namespace BrireRen.Talvovio.Messaging.Impl
{
  /// <summary>
  /// Base of the topic endpoint types; its subclasses fix Durable.
  /// </summary>
  [ExcludeFromCodeCoverage]
  internal class TopicEndPointImpl : AbstractEntity, ITopicEndpoint
  {
    private readonly bool m_durable;

    public TopicEndPointImpl(string name, bool allocate, bool durable)
        : base(name, allocate)
    {
      m_durable = durable;
    }

    public bool Durable
    {
      get { return m_durable; }
    }
  }
}
