using System.Diagnostics.CodeAnalysis;
using System.Text;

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

    /// <summary>
    /// The name as UTF-8 bytes, all of which are the destination.
    /// </summary>
    internal override byte[] GetTrmTopicRepresentation()
    {
      m_trmTopicBytes = Encoding.UTF8.GetBytes(Name);
      m_trmDestOffset = 0;
      m_trmDestLength = m_trmTopicBytes.Length;
      return m_trmTopicBytes;
    }
  }
}
