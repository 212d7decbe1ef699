using System.Diagnostics.CodeAnalysis;

namespace BrireRen.Talvovio.Messaging.Impl
{
  /// <summary>
  /// Base of the queue types; its subclasses fix Durable and Temporary.
  /// </summary>
  [ExcludeFromCodeCoverage]
  internal class QueueImpl : AbstractDestination, IQueue
  {
    private readonly bool m_durable;

    public QueueImpl(string name, bool allocate, bool durable, bool temporary)
        : base(name, allocate, temporary)
    {
      m_durable = durable;
    }

    public bool Durable
    {
      get { return m_durable; }
    }
  }
}
