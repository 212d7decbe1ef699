using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace BrireRen.Talvovio.Messaging.Impl
{
  /// <summary>
  /// An XML subscription. It keeps a copy of the properties it was created from and holds no
  /// native resources.
  /// </summary>
  [ExcludeFromCodeCoverage]
  internal sealed class XpeImpl : IXpe
  {
    private readonly XpeProperties m_properties;

    public XpeImpl(XpeProperties xpeProperties)
    {
      // Copied, so later changes to the caller's properties do not change this subscription.
      m_properties = (XpeProperties)xpeProperties.Clone();
    }

    public bool Filter
    {
      get { return m_properties.IsFilter; }
    }

    public long ConsumerId
    {
      get { return m_properties.ConsumerId; }
    }

    public string Expression
    {
      get { return m_properties.Expression; }
    }

    public IDictionary<string, string> Namespaces
    {
      get { return m_properties.Namespaces; }
    }

    public void Dispose()
    {
    }
  }
}
