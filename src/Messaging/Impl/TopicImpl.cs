/*
 * Passes name, allocation and temporary settings to its base and adds a receive-all-deliver-to-one
 * setting. That setting is fixed at construction and reported unchanged by
 * IsReceiveAllDeliverToOne.
 */
using System.Diagnostics.CodeAnalysis;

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
  }
}
