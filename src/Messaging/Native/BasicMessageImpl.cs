/*
 * Wraps one native message handle and exposes its header fields, payloads and tracing contexts,
 * sending every read and write through MAdapter calls on that handle. Many fields are cached after
 * the first successful native read. Setters update a cache only after the native write returns
 * TALVOVIO_OK, so a cached value always matches what the native message accepted. Reset clears the
 * native message and then calls Init to drop every cached value. Once the handle is freed it reads
 * as zero, and the disposed-state guard at the top of most members rejects further use.
 */
using System;

using Logger = BrireRen.Talvovio.Utils.Logger;
using Types = BrireRen.Talvovio.Utils.Types;
using SDT = BrireRen.Talvovio.Messaging.SDT;
using DynBuf = BrireRen.Talvovio.Messaging.Native.Interop.DynamicUnmanagedBuffer;
using Collections = System.Collections.Generic;
using BrireRen.Talvovio.Utils.Logger;
using BrireRen.Talvovio.Utils.Types;
using BrireRen.Talvovio.Messaging.Trace.Propagation;

namespace BrireRen.Talvovio.Messaging.Native
{
  /// <summary>
  /// Apart from the two Dump methods, no member takes a lock, so the cached fields are read and
  /// written without any synchronization between threads.
  /// </summary>
  internal sealed class BasicMessageImpl : IMessage, IDisposable, IUnmanagedResource
  {
    /*
     * Cached fields
     */

    private IDestination m_destination;
    /// <summary>
    /// Reference caches use null and nullable value caches use HasValue to mean "not yet read from
    /// the native message". A cached value is returned without another native call until Init
    /// clears it.
    /// </summary>
    private IDestination m_replyTo;
    private MessageCacheStatus? m_cacheStatus;
    private MessageDeliveryMode? m_deliveryMode;
    private UserCos? m_userCos;
    private String m_senderId;
    private String m_correlationId;
    private String m_httpContentType;
    private String m_httpContentEncoding;
    /// <summary>
    /// The correlation key lives only in this object. No member passes it to the native message, so
    /// it never travels with the message.
    /// </summary>
    [NonSerialized]
    private object m_correlationKey;
    [NonSerialized]
    private Int64? m_adMessageId;
    private Int64? m_sequenceNumber;
    private Int64? m_receiveTimeStamp;
    private Int64? m_sendTimeStamp;
    private Int64? m_cacheRequestId;
    private Int64? m_topicSequenceNumber;
    private Int32? m_priority;
    private Int32? m_deliveryCount;
    [NonSerialized]
    private bool? m_redelivered;
    private bool? m_discardIndication;
    private bool? m_deliverToOne;
    private String m_applicationMessageId;
    private String m_applicationMessageType;
    [NonSerialized]
    private IntPtr m_opaqueMessagePtr = IntPtr.Zero;
    /// <summary>
    /// Holds INTERNAL_MSGID_NOT_SET (-1) until the InternalMessageId setter succeeds. The getter
    /// returns this field and never asks the native side.
    /// </summary>
    private Int64 m_internalMessageId = INTERNAL_MSGID_NOT_SET;

    /*
     * Constructors
     */

    internal BasicMessageImpl()
    {
      // Every cached field but the delivery mode starts unset, so each other getter's first read
      // comes from the new native message.
      var rc = MAdapter.MMessageAllocate(out m_opaqueMessagePtr);
      Types.Utilities.GuardAgainstNotOk(rc, "Unable to create a new message");
      // Going through the property writes Direct to the native message and caches it, so the first
      // DeliveryMode read needs no native call.
      DeliveryMode = MessageDeliveryMode.Direct;
    }

    /// <summary>
    /// Wraps an existing native handle and rejects a zero one. Nothing is written to the native
    /// message, and every cache starts unset, delivery mode included, so each first read comes from
    /// the handle. Dispose and the finalizer free whatever handle this object holds.
    /// </summary>
    internal BasicMessageImpl(IntPtr opaqueMsgPtr)
    {
      if (opaqueMsgPtr == IntPtr.Zero)
        throw new ArgumentNullException("opaqueMsgPtr");
      m_opaqueMessagePtr = opaqueMsgPtr;
    }

    /*
     * Resource Management.
     * 
     */

    internal IntPtr GetUnmanagedHandle()
    {
      return m_opaqueMessagePtr;
    }

    #region IUnmanagedResource Members

    /// <summary>
    /// The explicit interface member forwards to the internal method, so both routes return the
    /// same handle.
    /// </summary>
    IntPtr IUnmanagedResource.GetUnmanagedHandle()
    {
      return GetUnmanagedHandle();
    }
    #endregion

    /// <summary>
    /// Disposed state is derived purely from the handle, with no separate flag, so anything that
    /// zeroes the handle also makes every guarded member throw.
    /// </summary>
    internal bool _IsDisposed()
    {
      return m_opaqueMessagePtr == IntPtr.Zero;
    }


    #region IDisposable Members

    /// <summary>
    /// Suppressing finalization after the explicit dispose keeps the finalizer from running the
    /// native free path a second time.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void FreeAggregates()
    {
      /* Currentln no recursion implemented */
    }

    /// <summary>
    /// When the handle is already zero, no native call is made and TALVOVIO_OK is returned. The
    /// handle is passed by ref, so the adapter can change the field itself.
    /// </summary>
    private ReturnCode FreeUnmanaged()
    {
      return m_opaqueMessagePtr != IntPtr.Zero ? MAdapter.MMessageFree(ref m_opaqueMessagePtr) : ReturnCode.TALVOVIO_OK;
    }

    /// <summary>
    /// Returns at once when the handle is zero, so repeated calls do nothing. FreeAggregates runs
    /// only on the explicit Dispose path, never from the finalizer.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (_IsDisposed())
        return;

      if (disposing)
        FreeAggregates();

      try
      {
        var rc = FreeUnmanaged();
        // The consistency check receives the handle as it stands after the free call, together
        // with the free call's return code.
        Utilities.GuardAgainstInconsistentState(logger, m_opaqueMessagePtr, rc, "message");
      }
      catch (Exception ex)
      {
        // Any exception from freeing or from the consistency check is logged at critical level,
        // when that level is enabled, and is not rethrown. Neither Dispose nor the finalizer
        // passes it on.
        if (logger.IsCriticalEnabled)
          logger.CriticalException("Failed to free message", ex);
      }
    }

    ~BasicMessageImpl()
    {
      // The finalizer path frees the native handle but skips FreeAggregates.
      Dispose(false);
    }

    #endregion IDisposable Members

    /****************************** Non-persitent  field for client usage ***********************************/
    public object CorrelationKey
    {
      get
      {
        // Only the disposed check touches the native side here. The key itself is a plain managed
        // reference kept until Init clears it.
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        return m_correlationKey;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        m_correlationKey = value;
      }
    }

    /// <summary>
    ///  
    /// This should be internal but just to be sure. 
    /// Get function will return -1 if the id is not set.
    /// </summary>
    internal Int64 InternalMessageId
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        return m_internalMessageId;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // Actually set the correlation tag (adapter handles serialization internally, so we just need the array)...
        // This tag will be sent with message, so as reply message is received it will have
        // the same tag. We can then properly match asynchornous reply messages.   
        var rc = MAdapter.MMessageSetCorrelationTag(m_opaqueMessagePtr, BitConverter.GetBytes(value));
        // BitConverter.GetBytes yields the 8 bytes of the Int64 in machine byte order; for
        // example, 1 on a little-endian machine becomes 01 00 00 00 00 00 00 00. The cached id
        // changes only after the native tag has been stored.
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          m_internalMessageId = value;
        }
        else
        {
          // On failure, the code is checked first as a general failure and then as
          // field-not-found. If neither guard throws, the cached id keeps its old value.
          Utilities.GuardAgainstFail(rc, "Error setting CorrelationTag");
          Utilities.GuardAgainstFieldNotFound(rc, "InternalMessageId", "InternalMessageId not found");
        }
      }
    }

    /****************************** Methods for persitent field (that is transferedd over the wire) ************************/
    /****************************** Begin public API methods for persitent field ************************ */

    /// <summary>
    /// Set the user property map SDT field in the message
    /// </summary>
    public SDT.IMapContainer UserPropertyMap
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        SDT.IMapContainer mc = null;

        var rc = MAdapter.MMessageGetUserPropertyMap(m_opaqueMessagePtr, out mc);
        // OK returns the adapter's map, and NOT_FOUND gives null. Other codes go to
        // GuardAgainstFail, and null is returned if that call does not throw.
        if (rc == ReturnCode.TALVOVIO_OK)
          return mc;
        if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
          // this is not an error. 
          return null;

        Utilities.GuardAgainstFail(rc, "Failed to get UserPropertyMap");
        return null;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        // The value must be a ContainerBase, because its native handle is what gets attached. Any
        // other IMapContainer implementation fails the cast with InvalidCastException.
        var rc = MAdapter.MMessageSetUserPropertyMap(m_opaqueMessagePtr, ((ContainerBase)value).GetUnmanagedHandle());
        if (rc == ReturnCode.TALVOVIO_OK)
          return;

        // Note: when user removes all fields from the map, we get NOT_FOUND. 
        Utilities.GuardAgainstFail(rc, "Error setting User Property Map");
      }
    }

    /// <summary>
    /// Asks the adapter to create a map inside the native message and returns it. Unlike the
    /// getter, NOT_FOUND gets no special case and goes to GuardAgainstFail.
    /// </summary>
    public SDT.IMapContainer CreateUserPropertyMap()
    {
      Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
      SDT.IMapContainer mc = null;

      var rc = MAdapter.MMessageCreateUserPropertyMap(m_opaqueMessagePtr, out mc);
      if (rc == ReturnCode.TALVOVIO_OK)
        return mc;

      Utilities.GuardAgainstFail(rc, "Failed to CreateUserPropertyMap");
      return null;
    }

    /// <summary>
    /// The payload properties are not cached. Every read and write goes straight to the native
    /// message, so two reads each make their own adapter call.
    /// </summary>
    public byte[] BinaryAttachment
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        byte[] payload = null;
        var rc = MAdapter.MMessageGetBinaryPayload(m_opaqueMessagePtr, out payload);
        if (rc == ReturnCode.TALVOVIO_OK)
          return payload;
        if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
          return null;

        Utilities.GuardAgainstFail(rc, "Failed to get BinaryAttachment");
        return null;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        var rc = MAdapter.MMessageSetBinaryPayload(m_opaqueMessagePtr, value);
        if (rc == ReturnCode.TALVOVIO_OK)
          return;

        Utilities.GuardAgainstFail(rc, "Failed to set BinaryAttachment");
      }
    }

    /// <summary>
    /// The sbyte methods convert to or from byte arrays and then go through the byte[] properties,
    /// so they share those properties' null and failure handling.
    /// </summary>
    public void SetBinaryAttachment(sbyte[] binaryAttachment)
    {
      Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
      BinaryAttachment = Types.Utilities.ToBytes(binaryAttachment);
    }

    public sbyte[] GetBinaryAttachment()
    {
      Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
      return Utilities.ToSbytes(BinaryAttachment);
    }

    public void SetXmlContent(sbyte[] xmlContent)
    {
      Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
      XmlContent = Types.Utilities.ToBytes(xmlContent);
    }

    public sbyte[] GetXmlContent()
    {
      Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
      return Utilities.ToSbytes(XmlContent);
    }

    public void SetUserData(sbyte[] userData)
    {
      Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
      UserData = Types.Utilities.ToBytes(userData);
    }

    public sbyte[] GetUserData()
    {
      Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
      return Utilities.ToSbytes(UserData);
    }

    public byte[] UserData
    {
      // Same shape as BinaryAttachment: NOT_FOUND reads as null, and other non-OK codes go to
      // GuardAgainstFail.
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        byte[] payload = null;
        var rc = MAdapter.MMessageGetUserData(m_opaqueMessagePtr, out payload);
        if (rc == ReturnCode.TALVOVIO_OK)
          return payload;
        if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
          return null;

        Utilities.GuardAgainstFail(rc, "Failed to get UserData");
        return null;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        var rc = MAdapter.MMessageSetUserData(m_opaqueMessagePtr, value);
        if (rc == ReturnCode.TALVOVIO_OK)
          return;

        Utilities.GuardAgainstFail(rc, "Failed to set UserData");
      }
    }

    /// <summary>
    /// XmlContent follows the same uncached pattern: each access is one adapter call on the handle.
    /// </summary>
    public byte[] XmlContent
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        byte[] payload = null;
        var rc = MAdapter.MMessageGetXmlContent(m_opaqueMessagePtr, out payload);
        if (rc == ReturnCode.TALVOVIO_OK)
          return payload;
        if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
          return null;

        Utilities.GuardAgainstFail(rc, "Failed to get XmlContent");
        return null;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        var rc = MAdapter.MMessageSetXmlContent(m_opaqueMessagePtr, value);
        if (rc == ReturnCode.TALVOVIO_OK)
          return;

        Utilities.GuardAgainstFail(rc, "Failed to set XmlContent");
      }
    }

    public IDestination Destination
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // A cached destination is returned without a native call. NOT_FOUND returns null without
        // caching, so a later read asks the native message again.
        if (m_destination == null)
        {
          IDestination dest = null;
          var rc = MAdapter.MMessageGetDestination(m_opaqueMessagePtr, out dest);
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            m_destination = dest;
            return m_destination;
          }
          else if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
          {
            return null;
          }
          else
          {
            Utilities.GuardAgainstFail(rc, "Failed to get Destination");
          }
        }
        return m_destination;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        // In this case passing a NULL will clear the destination on the underlying message
        // This allows us to properly implement "Reset" of a message without
        // releasing the underlying handle.

        var rc = MAdapter.MMessageSetDestination(m_opaqueMessagePtr, value);
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          // The cache takes the new value, null included, only after the native write succeeds. A
          // cleared destination therefore makes the next read go native.
          m_destination = value;
        }
        else
        {
          Utilities.GuardAgainstFail(rc, "Failed to set Destination to " + value);
        }
      }
    }

    public IDestination ReplyTo
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // Same lookup as Destination: cache first, then one native read whose result is cached
        // only on OK.
        if (m_replyTo == null)
        {
          IDestination dest = null;
          var rc = MAdapter.MMessageGetReplyTo(m_opaqueMessagePtr, out dest);
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            m_replyTo = dest;
            return m_replyTo;
          }
          else if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
          {
            return null;
          }
          else
          {
            Utilities.GuardAgainstFail(rc, "Failed to get ReplyTo");
          }
        }
        return m_replyTo;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        // In this case passing a NULL will clear the destination on the underlying message
        // This allows us to properly implement "Reset" of a message without
        // releasing the underlying handle.

        var rc = MAdapter.MMessageSetReplyTo(m_opaqueMessagePtr, value);
        // NOT_FOUND while setting a non-null reply-to throws OperationErrorException directly.
        // NOT_FOUND while clearing with null, and every other non-OK code, go to GuardAgainstFail
        // instead.
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          m_replyTo = value;
        }
        else if (rc == ReturnCode.TALVOVIO_NOT_FOUND && value != null)
        {
          throw new OperationErrorException(rc, "Not found, failed to set ReplyTo to " + value);
        }
        else
        {
          Utilities.GuardAgainstFail(rc, "Failed to set ReplyTo to " + value);
        }
      }
    }

    public MessageDeliveryMode DeliveryMode
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // Read once from the native message and cached. Init clears this cache without restoring
        // Direct, so after Reset the next read goes native again.
        if (!m_deliveryMode.HasValue)
        {
          MessageDeliveryMode temp;
          var rc = MAdapter.MMessageGetDeliveryMode(m_opaqueMessagePtr, out temp);
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            m_deliveryMode = temp;
            return m_deliveryMode.Value;
          }

          Utilities.GuardAgainstFail(rc, "Error getting DeliveryMode ");
        }
        // Reached when the native read failed and GuardAgainstFail returned. With nothing cached,
        // the result falls back to Direct.
        return m_deliveryMode.HasValue ? m_deliveryMode.Value : MessageDeliveryMode.Direct;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        var rc = MAdapter.MMessageSetDeliveryMode(m_opaqueMessagePtr, value);
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          m_deliveryMode = value;
        }
        else
        {
          Utilities.GuardAgainstFail(rc, "Error setting DeliveryMode to " + value);
        }
      }
    }

    public UserCos UserCos
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // Same pattern as DeliveryMode; when nothing is cached after a failed read, the fallback
        // is Cos1.
        if (!m_userCos.HasValue)
        {
          UserCos temp;
          var rc = MAdapter.MMessageGetUserCos(m_opaqueMessagePtr, out temp);
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            m_userCos = temp;
            return m_userCos.Value;
          }

          Utilities.GuardAgainstFail(rc, "Error getting UserCos ");
        }
        return m_userCos.HasValue ? m_userCos.Value : BrireRen.Talvovio.Messaging.UserCos.Cos1;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        var rc = MAdapter.MMessageSetUserCos(m_opaqueMessagePtr, value);
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          m_userCos = value;
        }
        else
        {
          Utilities.GuardAgainstFail(rc, "Error setting UserCos to " + value);
        }
      }
    }

    public bool DiscardIndication
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        if (!m_discardIndication.HasValue)
        {
          m_discardIndication = MAdapter.MMessageGetDiscardIndication(m_opaqueMessagePtr);
        }
        // The adapter's answer is cached as returned, and a cache that still has no value reads as
        // false.
        return m_discardIndication.HasValue && m_discardIndication.Value;
      }
    }

    public bool Redelivered
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        if (!m_redelivered.HasValue)
        {
          m_redelivered = MAdapter.MMessageGetRedelivered(m_opaqueMessagePtr);
        }
        // Redelivered uses the same read-once rule, and an unset cache also reads as false.
        return m_redelivered.HasValue && m_redelivered.Value;
      }
    }

    public Collections.IList<Int64> ConsumerIdList
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        Int64 count = 0;
        var rc = MAdapter.MMessageGetConsumerIdCount(m_opaqueMessagePtr, out count);
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          // A count of zero yields null rather than an empty list. Otherwise the list is given the
          // raw handle and the count narrowed to int.
          return (count != 0) ? new ConsumerIdList(m_opaqueMessagePtr, (int)count) : null;
        }

        if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
        {
          return null;
        }
        Utilities.GuardAgainstFail(rc, "Error getting ConsumerIdList");
        return null;
      }
    }

    public bool DeliverToOne
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        if (!m_deliverToOne.HasValue)
        {
          m_deliverToOne = MAdapter.MMessageGetDeliverToOne(m_opaqueMessagePtr);
        }
        return m_deliverToOne.HasValue && m_deliverToOne.Value;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        var rc = MAdapter.MMessageSetDeliverToOne(m_opaqueMessagePtr, value);
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          m_deliverToOne = value;
          return;
        }

        // Unlike most setters here, DeliverToOne has no NOT_FOUND special case; any non-OK code
        // goes to GuardAgainstFail.
        Utilities.GuardAgainstFail(rc, "Failed to set DeliverToOne");
      }
    }

    public Int64 ADMessageId
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // The native id is read into an unsigned variable and cached only on OK.
        if (!m_adMessageId.HasValue)
        {
          UInt64 temp = 0;
          var rc = MAdapter.MMessageGetADMessageId(m_opaqueMessagePtr, ref temp);
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            // The unsigned id is cast to Int64. In an unchecked context, values above
            // Int64.MaxValue come out negative.
            m_adMessageId = (Int64)temp;
            return m_adMessageId.Value;
          }
          // A missing id reads as 0 and is not cached, so the next read tries the native message
          // again.
          if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
            return 0;

          Utilities.GuardAgainstFail(rc, "Failed to get ADMessageId");
        }
        return m_adMessageId.HasValue ? m_adMessageId.Value : 0;
      }
    }

    public String GetDestinationTopicSuffix(ISession session)
    {
      Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

      if (session == null)
        throw new ArgumentNullException("session");

      String ret = null;
      // The suffix is computed against the session's native handle, so session must be a
      // SessionImpl; any other ISession fails the cast.
      var rc = MAdapter.MMessageGetDestinationTopicSuffix(m_opaqueMessagePtr, ((SessionImpl)session).GetUnmanagedHandle(), out ret);

      if (rc == ReturnCode.TALVOVIO_OK)
        return ret;
      if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
        return null;

      Utilities.GuardAgainstFail(rc, "Failed to get DestinationTopicSuffix");
      return null;
    }

    public void SetReplyToSuffix(ISession session, String value)
    {
      Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

      if (session == null)
        throw new ArgumentNullException("session");
      // No cache is kept for the suffix, and m_replyTo is not touched by this call.
      var rc = MAdapter.MMessageSetReplyToSuffix(m_opaqueMessagePtr, ((SessionImpl)session).GetUnmanagedHandle(), value);
      if (rc == ReturnCode.TALVOVIO_OK)
        return;

      Utilities.GuardAgainstFail(rc, "Failed to set ReplyToSuffix to " + value);
      return;
    }

    public String CorrelationId
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // Cache first. On OK the id is cached and returned, and NOT_FOUND returns null without
        // caching.
        if (m_correlationId == null)
        {
          String temp;
          var rc = MAdapter.MMessageGetCorrelationId(m_opaqueMessagePtr, out temp);
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            m_correlationId = temp;
            return m_correlationId;
          }
          else if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
          {
            return null;
          }

          Utilities.GuardAgainstFail(rc, "Failed to get CorrelationId");
        }

        return m_correlationId;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        // Passing a NULL will clear the field on the underlying message
        // This allows us to properly implement "Reset" of a message without
        // releasing the underlying handle

        var rc = MAdapter.MMessageSetCorrelationId(m_opaqueMessagePtr, value);
        // Same outcomes as ReplyTo: OK updates the cache, NOT_FOUND with a non-null value throws
        // directly, and anything else goes to GuardAgainstFail.
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          m_correlationId = value;
        }
        else if (rc == ReturnCode.TALVOVIO_NOT_FOUND && value != null)
        {
          throw new OperationErrorException(rc, "Not found, failed to set CorrelationId to " + value);
        }
        else
        {
          Utilities.GuardAgainstFail(rc, "Failed to set CorrelationId to " + value);
        }
      }
    }

    public String SenderId
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        if (m_senderId == null)
        {
          String temp;
          var rc = MAdapter.MMessageGetSenderId(m_opaqueMessagePtr, out temp);
          // A successful read is cached and returned at the end, while NOT_FOUND returns null and
          // leaves the cache empty.
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            m_senderId = temp;
          }
          else if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
          {
            return null;
          }
          else
            Utilities.GuardAgainstFail(rc, "Failed to get SenderId");
        }

        return m_senderId;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        var rc = MAdapter.MMessageSetSenderId(m_opaqueMessagePtr, value);
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          m_senderId = value;
        }
        else if (rc == ReturnCode.TALVOVIO_NOT_FOUND && value != null)
        {
          throw new OperationErrorException(rc, "Not found, failed to set SenderId to " + value);
        }
        else
        {
          Utilities.GuardAgainstFail(rc, "Failed to set SenderId to " + value);
        }
      }
    }

    public Int64 ReceiverTimestamp
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // A missing receive timestamp is reported as -1 and is not cached.
        if (!m_receiveTimeStamp.HasValue)
        {
          Int64 temp = 0;
          var rc = MAdapter.MMessageGetReceiverTimestamp(m_opaqueMessagePtr, ref temp);
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            m_receiveTimeStamp = temp;
          }
          else if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
            return -1;
          else
            Utilities.GuardAgainstFail(rc, "Failed to get ReceiverTimestamp");
        }
        return m_receiveTimeStamp.HasValue ? m_receiveTimeStamp.Value : -1;
      }
    }

    public Int64 SenderTimestamp
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // Same sentinel as ReceiverTimestamp: -1 when the field is absent or when a failed read
        // left nothing cached.
        if (!m_sendTimeStamp.HasValue)
        {
          Int64 temp = 0;
          var rc = MAdapter.MMessageGetSenderTimestamp(m_opaqueMessagePtr, ref temp);
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            m_sendTimeStamp = temp;
          }
          else if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
            return -1;
          else
            Utilities.GuardAgainstFail(rc, "Failed to get SenderTimestamp");
        }
        return m_sendTimeStamp.HasValue ? m_sendTimeStamp.Value : -1;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // -1 asks to delete the timestamp, and any value from 0 up sets it. For example, -5 throws
        // ArgumentOutOfRangeException before the native call, -1 clears, and 0 is stored.
        if (value < -1)
          throw new ArgumentOutOfRangeException("SenderTimestamp",
            " use -1 to delete SenderTimestamp, or any positive or zero value to set it");

        var rc = MAdapter.MMessageSetSenderTimestamp(m_opaqueMessagePtr, value);
        // On OK the cache stores the value as given, so after clearing it holds -1, and the getter
        // then returns -1 without a native call.
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          m_sendTimeStamp = value;
        }
        else if (rc == ReturnCode.TALVOVIO_NOT_FOUND && value != -1)
        {
          throw new OperationErrorException(rc, "Not found, failed to set SenderTimestamp to " + value);
        }
        else
        {
          Utilities.GuardAgainstFail(rc, "Failed to set SenderTimestamp to " + value);
        }
      }
    }

    public Int64? SequenceNumber
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // Returns null, not a sentinel, when the field is absent, and leaves the cache unset so
        // the next read asks again.
        if (!m_sequenceNumber.HasValue)
        {
          Int64 temp = 0;
          var rc = MAdapter.MMessageGetSequenceNumber(m_opaqueMessagePtr, ref temp);
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            m_sequenceNumber = temp;
          }
          else if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
            return null;
          else
            Utilities.GuardAgainstFail(rc, "Failed to get SequenceNumber");
        }

        return m_sequenceNumber;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // Null clears the sequence number. Zero and above are accepted, and a negative value
        // throws before the native call.
        if (value != null)
          if (value < 0)
            throw new ArgumentOutOfRangeException("SequenceNumber", "Must be a positive integer");

        var rc = MAdapter.MMessageSetSequenceNumber(m_opaqueMessagePtr, value);
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          // A null value is cached as "no value", so the next read queries the native message.
          m_sequenceNumber = value;
        }
        else if (rc == ReturnCode.TALVOVIO_NOT_FOUND && value != null)
        {
          throw new OperationErrorException(rc, "Not found, failed to set SequenceNumber to " + value);
        }
        else
        {
          Utilities.GuardAgainstNotOk(rc, "Failed to set SequenceNumber to " + value);
        }
      }
    }

    /// <summary>
    /// Read-only. NOT_FOUND gives null, which also leaves the cache unset.
    /// </summary>
    public Int64? TopicSequenceNumber
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        if (!m_topicSequenceNumber.HasValue)
        {
          Int64 temp = 0;
          var rc = MAdapter.MMessageGetTopicSequenceNumber(m_opaqueMessagePtr, ref temp);
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            m_topicSequenceNumber = temp;
          }
          else if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
            return null;
          else
            Utilities.GuardAgainstFail(rc, "Failed to get TopicSequenceNumber");
        }

        return m_topicSequenceNumber;
      }
    }

    public String ApplicationMessageId
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // Same read-once rule as SenderId.
        if (m_applicationMessageId == null)
        {
          String temp;
          var rc = MAdapter.MMessageGetApplicationMessageId(m_opaqueMessagePtr, out temp);
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            m_applicationMessageId = temp;
          }
          else if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
          {
            return null;
          }
          else
            Utilities.GuardAgainstFail(rc, "Failed to get ApplicationMessageId");
        }

        return m_applicationMessageId;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        var rc = MAdapter.MMessageSetApplicationMessageId(m_opaqueMessagePtr, value);
        // The setter mirrors CorrelationId: the cache is updated only on OK, and NOT_FOUND throws
        // only when a non-null id was being set.
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          m_applicationMessageId = value;
        }
        else if (rc == ReturnCode.TALVOVIO_NOT_FOUND && value != null)
        {
          throw new OperationErrorException(rc, "Not found, failed to set ApplicationMessageId to " + value);
        }
        else
        {
          Utilities.GuardAgainstFail(rc, "Failed to set ApplicationMessageId to " + value);
        }
      }
    }

    public String ApplicationMessageType
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // The application message type is cached on first successful read, and NOT_FOUND returns
        // null uncached.
        if (m_applicationMessageType == null)
        {
          String temp;
          var rc = MAdapter.MMessageGetApplicationMessageType(m_opaqueMessagePtr, out temp);
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            m_applicationMessageType = temp;
          }
          else if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
            return null;
          else
            Utilities.GuardAgainstFail(rc, "Failed to get ApplicationMessageType");
        }

        return m_applicationMessageType;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        var rc = MAdapter.MMessageSetApplicationMessageType(m_opaqueMessagePtr, value);
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          m_applicationMessageType = value;
        }

        else if (rc == ReturnCode.TALVOVIO_NOT_FOUND && value != null)
        {
          throw new OperationErrorException(rc, "Not found, failed to set ApplicationMessageType to " + value);
        }

        else
        {
          Utilities.GuardAgainstFail(rc, "Failed to set ApplicationMessageType to " + value);
        }
      }
    }

    public Int64 CacheRequestId
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        if (!m_cacheRequestId.HasValue)
        {
          Int64 temp = 0;
          var rc = MAdapter.MMessageGetCacheRequestId(m_opaqueMessagePtr, ref temp);
          if (rc == ReturnCode.TALVOVIO_OK)
            m_cacheRequestId = temp;
          else if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
            return -1;
          else
            Utilities.GuardAgainstFail(rc, "Failed to get CacheRequestId");
        }

        // -1 means no cache request id, both when the field is missing and when a failed read left
        // nothing cached.
        return m_cacheRequestId.HasValue ? m_cacheRequestId.Value : -1;
      }
    }

    public MessageCacheStatus CacheStatus
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        if (!m_cacheStatus.HasValue)
        {
          // The adapter's cache status is stored as returned, and Invalid is the fallback when the
          // cache still has no value.
          m_cacheStatus = MAdapter.MMessageGetCacheStatus(m_opaqueMessagePtr);
        }
        return m_cacheStatus.HasValue ? m_cacheStatus.Value : MessageCacheStatus.Invalid;
      }
    }

    public void SetAsReplyMessage()
    {
      Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
      // Always passes true, so this call only marks the message as a reply.
      var rc = MAdapter.MMessageSetAsReplyMessage(m_opaqueMessagePtr, true);
      if (rc == ReturnCode.TALVOVIO_OK)
        return;
      Utilities.GuardAgainstFail(rc, "Failed to invoke SetAsReplyMessage()");
    }

    public bool IsReplyMessage
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // Not cached, so every read is a native call. The same holds for Expiration, TimeToLive,
        // DMQEligible, ElidingEligible and AckImmediately.
        return MAdapter.MMessageGetIsReplyMsg(m_opaqueMessagePtr);
      }
    }

    public Int64 Expiration
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        Int64 temp = 0;
        var rc = MAdapter.MMessageGetExpiration(m_opaqueMessagePtr, out temp);
        if (rc == ReturnCode.TALVOVIO_OK)
          return temp;
        // Any non-OK code goes to GuardAgainstFail, and 0 is returned if that call does not throw.
        Utilities.GuardAgainstFail(rc, "Failed to get Expiration");
        return 0;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        var rc = MAdapter.MMessageSetExpiration(m_opaqueMessagePtr, value);
        // The return code, OK included, is handed to GuardAgainstFail without a prior check, and
        // nothing is cached.
        Utilities.GuardAgainstFail(rc, "Failed to set Expiration to " + value);
      }
    }

    public Int64 TimeToLive
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        Int64 temp = 0;
        var rc = MAdapter.MMessageGetTimeToLive(m_opaqueMessagePtr, out temp);
        if (rc == ReturnCode.TALVOVIO_OK)
          return temp;
        Utilities.GuardAgainstFail(rc, "Failed to get TimeToLive");
        return 0;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        var rc = MAdapter.MMessageSetTimeToLive(m_opaqueMessagePtr, value);
        Utilities.GuardAgainstFail(rc, "Failed to set TimeToLive to " + value);
      }
    }

    public bool DMQEligible
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        return MAdapter.MMessageGetIsDMQEligible(m_opaqueMessagePtr);
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        var rc = MAdapter.MMessageSetDMQEligible(m_opaqueMessagePtr, value);
        Utilities.GuardAgainstFail(rc, "Failed to set DMQEligible to " + value);
      }
    }

    public bool ElidingEligible
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        return MAdapter.MMessageGetIsElidingEligible(m_opaqueMessagePtr);
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        var rc = MAdapter.MMessageSetElidingEligible(m_opaqueMessagePtr, value);
        Utilities.GuardAgainstFail(rc, "Failed to set ElidingEligible to " + value);
      }
    }

    public bool AckImmediately
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        return MAdapter.MMessageGetIsAckImmediately(m_opaqueMessagePtr);
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        var rc = MAdapter.MMessageSetAckImmediately(m_opaqueMessagePtr, value);
        Utilities.GuardAgainstFail(rc, "Failed to set AckImmediately to " + value);
      }
    }

    public Int32? Priority
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // The default of -1 matches the native "no priority" value used below.
        if (!m_priority.HasValue)
        {
          Int32 temp = -1;
          var rc = MAdapter.MMessageGetPriority(m_opaqueMessagePtr, ref temp);
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            // The native side uses -1 for no priority, so the getter maps -1 to null and leaves
            // the cache unset. For example, a native value of 4 is cached as 4, while -1 comes
            // back as null and is asked for again next time.
            m_priority = temp == -1 ? (Int32?)null : temp;
          }
          else if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
          {
            return null;
          }
          else
          {
            Utilities.GuardAgainstFail(rc, "Failed to get Priority");
          }
        }
        return m_priority;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // This reverses the getter's mapping: null is sent as -1 to clear the priority, and a
        // value such as 7 is sent as 7.
        Int32 temp = !value.HasValue ? -1 : value.Value;

        var rc = MAdapter.MMessageSetPriority(m_opaqueMessagePtr, temp);
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          m_priority = value;
          return;
        }

        // NOT_FOUND while setting a value throws OperationErrorException. NOT_FOUND while
        // clearing, and any other non-OK code, go to GuardAgainstNotOk.
        if (rc == ReturnCode.TALVOVIO_NOT_FOUND && value.HasValue)
        {
          throw new OperationErrorException(rc, "Not found, failed to set Priority to " + value);
        }

        Utilities.GuardAgainstNotOk(rc, "Failed to set Priority to " + value);
        return;
      }
    }

    /// <summary>
    /// Method to get the delivery count in the message if available.
    /// This count is maintained by the router and presented to the consumer.
    /// </summary>
    public Int32 DeliveryCount
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        if (!m_deliveryCount.HasValue)
        {
          Int32 temp = 0;
          var rc = MAdapter.MMessageGetDeliveryCount(m_opaqueMessagePtr, ref temp);
          // Any non-OK code goes to GuardAgainstNotOk before caching. If that call returns,
          // whatever is in temp, which starts at 0, is cached.
          Utilities.GuardAgainstNotOk(rc, "Failed to get Delivery Count");
          m_deliveryCount = temp;
        }

        return m_deliveryCount.GetValueOrDefault();
      }
    }

    public IReplicationGroupMessageId ReplicationGroupMessageId
    {
      get
      {
        // Builds the id from the raw handle on every read, and nothing is cached.
        return ReplicationGroupMessageIdImpl.GetFromMessage(m_opaqueMessagePtr);
      }
    }

    /// <summary>
    /// Initialize the m_ fields to their default state.
    /// </summary>
    private void Init()
    {
      // Init leaves the native message alone. Reset calls it only after MMessageReset succeeds, so
      // the caches are cleared to match the reset message. Delivery mode is cleared rather than
      // set back to Direct.
      m_destination = null;
      m_replyTo = null;

      m_cacheStatus = null;
      m_deliveryMode = null;
      m_userCos = null;
      m_senderId = null;
      m_correlationId = null;
      m_correlationKey = null;
      m_adMessageId = null;
      m_sequenceNumber = null;
      m_receiveTimeStamp = null;
      m_sendTimeStamp = null;
      m_cacheRequestId = null;
      m_internalMessageId = INTERNAL_MSGID_NOT_SET;
      m_redelivered = null;
      m_discardIndication = null;
      m_deliverToOne = null;
      m_applicationMessageId = null;
      m_applicationMessageType = null;
      m_httpContentType = null;
      m_httpContentEncoding = null;
      m_priority = null;
      m_deliveryCount = null;
      m_topicSequenceNumber = null;
      // Both trace contexts and the baggage are dropped and rebuilt on next use, but
      // _contextSetter is not cleared and survives a reset.
      _creationContext = null;
      _transportContext = null;
      _baggage = null;
    }

    /// <summary>
    /// Reset the message for reuse.
    /// </summary>
    public void Reset()
    {
      Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), "Cannot operate on a disposed message");
      var rc = MAdapter.MMessageReset(m_opaqueMessagePtr);
      // If the native reset fails, Init is skipped and the cached values stay as they were.
      if (rc != ReturnCode.TALVOVIO_OK)
      {
        Utilities.GuardAgainstFail(rc, "Failed to Reset Message");
        return;
      }

      Init();
    }

    /// <summary>
    /// Passed to GrowIt each time a dump did not fit the shared buffer.
    /// </summary>
    private static Int32 TEN_MBs = 10000000;
    /// <summary>
    /// The value the internal message id holds until it is set, and again after Reset.
    /// </summary>
    public static Int32 INTERNAL_MSGID_NOT_SET = -1; // default assigned to internalmsgID

    static readonly string MESSAGE_TOO_BIG_TO_DUMP = "Message is too big to dump its content";
    static readonly string MESSAGE_DISPOSED_ERRMSG = "Cannot access a disposed message";

    /// <summary>
    /// One logger shared by all instances, used by Dispose and findContext.
    /// </summary>
    private static ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(BasicMessageImpl));

    /// <summary>
    /// Same lock and retry loop as Dump(), but passes mode through to MMessageDumpExt.
    /// </summary>
    public string Dump(MessageDump mode)
    {
      Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), "Cannot operate on a disposed message");

      // The dump buffer is a single shared instance, so the whole fill, check and grow cycle runs
      // under its lock. Without the lock, two dumps could write into the same buffer at once.
      lock (DynBuf.INSTANCE)
      {
        var rc = ReturnCode.TALVOVIO_OK;

        // At most 8 attempts. Each dumps into the buffer at its current size, returns the text if
        // DidItFit reports success, and otherwise calls GrowIt. GrowIt returning false, or running
        // out of attempts, yields the too-big text instead of an exception.
        for (var attempt = 0; (rc == ReturnCode.TALVOVIO_OK) && (attempt < 8); attempt++)
        {
          rc = MAdapter.MMessageDumpExt(m_opaqueMessagePtr, DynBuf.INSTANCE.GetUnmanagedHandle(),
                                          (UInt32)DynBuf.INSTANCE.GetUnmanagedBufferSize(), mode);
          Utilities.GuardAgainstNotOk(rc, "Failed to get message dump ");

          var bufsize = 0;
          if (DynBuf.INSTANCE.DidItFit(ref bufsize))
          {
            return DynBuf.INSTANCE.GetAsString();
          }

          if (!DynBuf.INSTANCE.GrowIt(TEN_MBs))
          {
            // No exception; let's just return a string that
            // tells the caller that the message is too big to dump
            return MESSAGE_TOO_BIG_TO_DUMP;
          }
        }
        return MESSAGE_TOO_BIG_TO_DUMP;  // if we end up here it's too big
      } // lock(DynBuf.INSTANCE)
    }

    /// <summary>
    /// Parameterless form with the identical lock and loop, calling MMessageDump without a mode.
    /// </summary>
    public string Dump()
    {
      Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), "Cannot operate on a disposed message");

      lock (DynBuf.INSTANCE)
      {
        var rc = ReturnCode.TALVOVIO_OK;
        for (var attempt = 0; (rc == ReturnCode.TALVOVIO_OK) && (attempt < 8); attempt++)
        {
          rc = MAdapter.MMessageDump(m_opaqueMessagePtr, DynBuf.INSTANCE.GetUnmanagedHandle(),
                                       (UInt32)DynBuf.INSTANCE.GetUnmanagedBufferSize());

          Utilities.GuardAgainstNotOk(rc, "Failed to get message dump ");

          var bufsize = 0;
          if (DynBuf.INSTANCE.DidItFit(ref bufsize))
          {
            return DynBuf.INSTANCE.GetAsString();
          }

          if (!DynBuf.INSTANCE.GrowIt(TEN_MBs))
          {
            // No exception; let's just return a string that
            // tells the caller that the message is too big to dump
            return MESSAGE_TOO_BIG_TO_DUMP;
          }
        }
        return MESSAGE_TOO_BIG_TO_DUMP; // if we end up here it's too big
      } // lock(DynBuf.INSTANCE)
    }

    public string HttpContentType
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // Same cache-on-first-read pattern as the other string fields; NOT_FOUND returns null
        // uncached.
        if (m_httpContentType == null)
        {
          String str;
          var rc = MAdapter.MMessageGetHttpContentType(m_opaqueMessagePtr, out str);
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            m_httpContentType = str;
            return m_httpContentType;
          }

          if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
            return null;

          Utilities.GuardAgainstFail(rc, "Failed to get HTTP Content Type");
        }
        return m_httpContentType;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        // No NOT_FOUND special case here: every non-OK code, whether setting or clearing, goes to
        // GuardAgainstFail.
        var rc = MAdapter.MMessageSetHttpContentType(m_opaqueMessagePtr, value);
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          m_httpContentType = value;
        }
        else
        {
          Utilities.GuardAgainstFail(rc, "Failed to set HTTP Content Type to " + value);
        }
      }
    }

    public string HttpContentEncoding
    {
      get
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
        // Content encoding follows the same cache and NOT_FOUND handling as HttpContentType.
        if (m_httpContentEncoding == null)
        {
          String str;
          var rc = MAdapter.MMessageGetHttpContentEncoding(m_opaqueMessagePtr, out str);
          if (rc == ReturnCode.TALVOVIO_OK)
          {
            m_httpContentEncoding = str;
            return m_httpContentEncoding;
          }

          if (rc == ReturnCode.TALVOVIO_NOT_FOUND)
            return null;

          Utilities.GuardAgainstFail(rc, "Failed to get HTTP Content Encoding");
        }
        return m_httpContentEncoding;
      }

      set
      {
        Utilities.GuardAgainstAlreadyDisposed(_IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

        var rc = MAdapter.MMessageSetHttpContentEncoding(m_opaqueMessagePtr, value);
        if (rc == ReturnCode.TALVOVIO_OK)
        {
          m_httpContentEncoding = value;
        }
        else
        {
          Utilities.GuardAgainstFail(rc, "Failed to setHTTP Content Encoding to " + value);
        }
      }
    }

    // Below we describe the methods used for distributed tracing.
    private const string FieldTraceId = "traceId";
    /// <summary>
    /// These are the field names findContext compares against. string.Equals uses ordinal,
    /// case-sensitive comparison, so "TraceId" would not match.
    /// </summary>
    private const string FieldSpanId = "spanId";
    private const string FieldSampled = "sampled";
    private const string FieldTraceState = "traceState";

    /// <summary>
    /// The transport and creation contexts are both cleared by Init, so they are rebuilt after
    /// Reset.
    /// </summary>
    private TraceContextImpl _transportContext;
    private TraceContextImpl _creationContext;
    /// <summary>
    /// Created once per object and never cleared by Init.
    /// </summary>
    private TraceContextSetterImpl _contextSetter;
    private BaggageImpl _baggage;

    internal ITraceContext GetTransportContext()
    {
      /* _transportContext is null the first time GetTransportContext is called. This is a lazy way of constucting the object. */

      if (_transportContext == null)
      {
        // A context missing either its trace id or its span id is discarded and null is returned.
        // Each later call then builds and checks a new context until both are present.
        var ctx = new TraceContextImpl(this, talvoVio_msg_tracing_context_type.TRANSPORT_CONTEXT);
        /* Keep the context only if both trace id and span id are present */
        if (((ctx != null) && (ctx.TraceId != null)) && (ctx.SpanId != null))
          _transportContext = ctx;        
      }

      return _transportContext;
    }

    internal ITraceContext GetCreationContext()
    {
      if (_creationContext == null)
      {
        // The creation context follows the same keep-only-if-complete rule as the transport
        // context.
        var ctx = new TraceContextImpl(this, talvoVio_msg_tracing_context_type.CREATION_CONTEXT);
        /* Keep the context only if both trace id and span id are present */
        if (((ctx != null) && (ctx.TraceId != null)) && (ctx.SpanId != null))
          _creationContext = ctx;
      }

      return _creationContext;
    }

    internal ITraceContextSetter GetContextSetter()
    {
      if (_contextSetter == null)
      {
        // Built on first use, after which every caller shares the same setter for this message.
        _contextSetter = new TraceContextSetterImpl(this);
      }

      return _contextSetter;
    }

    internal IBaggage GetBaggage()
    {
      if (_baggage == null)
      {
        // Built on first use, and Init drops it, so a reset message gets a new BaggageImpl.
        _baggage = new BaggageImpl(this);
      }
      return _baggage;
    }

    /// <summary>
    /// Chooses the context an injected field should be written into. Once a transport context
    /// exists, every field resolves to it regardless of name. Contexts created here skip the trace
    /// id and span id check used by GetTransportContext and GetCreationContext.
    /// </summary>
    internal TraceContextImpl findContext(string field)
    {
      if (_transportContext != null) /* Check if we got a transport context value already */
      {
        return _transportContext;
      }
      else
      {
        // A first traceId creates and returns the creation context. A second traceId, with the
        // creation context already present, creates the transport context, and from then on every
        // field resolves to that transport context.
        if (field.Equals(FieldTraceId))
        {
          if (_creationContext == null)
          {
            /* Create a new context if it's not already created */
            _creationContext = new TraceContextImpl(this, talvoVio_msg_tracing_context_type.CREATION_CONTEXT);
            return _creationContext;
          }
          else if (_transportContext == null)
          {
            _transportContext = new TraceContextImpl(this, talvoVio_msg_tracing_context_type.TRANSPORT_CONTEXT);
            return _transportContext;
          }
        }

        if (field.Equals(FieldSpanId))
        {
          // A span id is accepted only after a trace id is on the creation context and before it
          // has a span id, so traceId must be injected first. Otherwise an error is logged, and
          // the method goes on to the final error and null.
          if ((_creationContext != null) && (_creationContext.TraceId != null) &&
            (_creationContext.SpanId == null))
          {
            return _creationContext;
          }
          else
          {
            logger.Error("Invalid call to set spanId");
          }
        }

        // sampled and traceState need only an existing creation context. That comes from an
        // earlier traceId injection or from a GetCreationContext call that kept one.
        if (field.Equals(FieldSampled))
        {
          if ((_creationContext != null))
          {
            return _creationContext;
          }
        }

        if (field.Equals(FieldTraceState))
        {
          if ((_creationContext != null))
          {
            return _creationContext;
          }
        }
      }
      // Reached for an unknown field name or when the required context does not exist yet, so the
      // caller gets null.
      logger.Error(string.Format("{0} injection failed, trace context not set", field));
      return null;
    }
  }
}
