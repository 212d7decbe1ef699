/*
 * Wraps a destination or endpoint name in an UnManagedString that can also supply a native handle,
 * and defines concrete queue, topic and topic-endpoint variants that differ only in the flags they
 * pass to their base constructors. AbstractEntity owns that string and releases it through the
 * standard dispose pattern. AbstractDestination adds a temporary flag and a UTF-8 encoding of the
 * name, caching its offset and length in fields. The offset and length getters only return what
 * the most recent GetTrmTopicRepresentation call stored, so that method must run first.
 */
using System.Diagnostics.CodeAnalysis;
using System;
using System.Text;
using BrireRen.Talvovio.Utils.Types;
using BrireRen.Talvovio.Messaging;



namespace BrireRen.Talvovio.Messaging.Impl
{
  [ExcludeFromCodeCoverage]
  internal abstract class AbstractEntity : IDisposable
  {
    /// <summary>
    /// The only name wrapper held; UpdateName swaps it and Dispose(bool) releases whichever one is
    /// current.
    /// </summary>
    private BrireRen.Talvovio.Utils.Types.UnManagedString m_physicalName;

    protected AbstractEntity(string name, bool allocateUnmanaged)
    {
      m_physicalName = new BrireRen.Talvovio.Utils.Types.UnManagedString(name, allocateUnmanaged);
    }

    internal IntPtr GetUnmanagedHandle()
    {
        // Always reads the current wrapper, so after UpdateName the handle belongs to the new
        // string.
        return m_physicalName.GetUnmanagedHandle();
    }

    public string Name
    {
      get { return m_physicalName.ToString(); }
    }
      
      /// <summary>
      /// Replaces the name with a newly created name string. Use when a native object
      /// is updated with resetProperties and new values are set.
      /// </summary>
      public void UpdateName(string name, bool allocateUnmanaged)
      {
         // Later reads of Name and GetUnmanagedHandle see this new wrapper.
         m_physicalName = new BrireRen.Talvovio.Utils.Types.UnManagedString(name, allocateUnmanaged);
      }

    public void Dispose()
    {
      Dispose(true);
      // Explicit disposal has already released the name, so the finalizer need not run.
      GC.SuppressFinalize(this);
    }

    ~AbstractEntity()
    {
      Dispose(false);
    }

    protected virtual void Dispose(bool fromDispose)
    {
      // Both the explicit and the finalizer paths release the name; fromDispose is not consulted
      // here.
      if (m_physicalName != null)
      {
        m_physicalName.Dispose();
      }
    }

    public override string ToString()
    {
      return Name;
    }
  }

  [ExcludeFromCodeCoverage]
  internal abstract class AbstractDestination : AbstractEntity, IDestination
  {
    private bool m_isTemporary;
    protected byte[] m_trmTopicBytes;
    protected int m_trmDestOffset;
    protected int m_trmDestLength;

    /// <summary>
    /// The name as UTF-8 bytes, all of which are the destination.
    /// </summary>
    internal byte[] GetTrmTopicRepresentation()
    {
      // Re-encodes the current Name on each call, so a renamed destination is picked up; e.g.
      // "a/b" yields 3 bytes, offset 0, length 3.
      m_trmTopicBytes = Encoding.UTF8.GetBytes(Name);
      m_trmDestOffset = 0;
      m_trmDestLength = m_trmTopicBytes.Length;
      return m_trmTopicBytes;
    }

    /// <summary>
    /// Leaves the temporary flag at its default of false.
    /// </summary>
    protected AbstractDestination(string name, bool allocateUnmanaged)
        : base(name, allocateUnmanaged)
    {
    }

    protected AbstractDestination(string name, bool allocateUnmanaged, bool temporary)
        : base(name, allocateUnmanaged)
    {
      m_isTemporary = temporary;
    }

    public bool Temporary
    {
      get { return m_isTemporary; }
    }

    /// <summary>
    /// Stays 0 until GetTrmTopicRepresentation has run, because the field keeps its int default.
    /// </summary>
    internal int GetTrmDestOffset()
    {
      return m_trmDestOffset;
    }
    internal int GetTrmDestLength()
    {
      return m_trmDestLength;
    }
  }
  [ExcludeFromCodeCoverage]
  internal sealed class NonTemporaryTopicImpl : TopicImpl
  {
      public NonTemporaryTopicImpl(string name, bool allocate, bool receiveAllDeliverToOne)
          : base(name, allocate, receiveAllDeliverToOne, false)
    {

    }
  }

  [ExcludeFromCodeCoverage]
  internal sealed class TemporaryTopicImpl : TopicImpl
  {
      public TemporaryTopicImpl(string name, bool allocate, bool receiveAllDeliverToOne)
          : base(name, allocate, receiveAllDeliverToOne, true)
    {

    }
  }

  [ExcludeFromCodeCoverage]
  internal sealed class TemporaryQueueImpl : QueueImpl
  {
    public TemporaryQueueImpl(string name, bool allocate)
      : base(name, allocate, false, true)
    {

    }
  }

  [ExcludeFromCodeCoverage]
  internal sealed class NonTemporaryQueueImpl : QueueImpl
  {
    public NonTemporaryQueueImpl(string name, bool allocate)
      : base(name, allocate, true, false)
    {

    }
  }

  [ExcludeFromCodeCoverage]
  internal sealed class DurableTopicEndPointImpl : TopicEndPointImpl, IDurableTopicEndpoint
  {
    public DurableTopicEndPointImpl(string name, bool allocate)
        : base(name, allocate, true)
    {

    }
  }

  [ExcludeFromCodeCoverage]
  internal sealed class NonDurableTopicEndPointImpl : TopicEndPointImpl
  {
    public NonDurableTopicEndPointImpl(string name, bool allocate)
        : base(name, allocate, false)
    {

    }
  }
}
