using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace BrireRen.Talvovio.Messaging.Impl
{
  /// <summary>
  /// Base of the topic types; its subclasses fix Temporary.
  /// </summary>
  [ExcludeFromCodeCoverage]
  internal class TopicImpl : AbstractDestination, ITopic
  {
    private readonly bool m_receiveAllDeliverToOne;

    public TopicImpl(string name, bool allocate, bool receiveAllDeliverToOne, bool temporary)
        : base(name, allocate, temporary)
    {
      m_receiveAllDeliverToOne = receiveAllDeliverToOne;
    }

    public bool IsReceiveAllDeliverToOne
    {
      get { return m_receiveAllDeliverToOne; }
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
