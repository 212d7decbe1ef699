using System;
using System.Runtime.InteropServices;
using BrireRen.Talvovio.Messaging;
using BrireRen.Talvovio.Messaging.Cache;
using BrireRen.Talvovio.Messaging.SDT;

namespace BrireRen.Talvovio.Messaging.Native.Interop
{
    // Every struct here has a C twin of the same layout in stubs/talvovio/talvovio.h. Enums cross
    // as int32 with the numbers of their C# declaration; a C# bool crosses as a 4-byte int.

    /// <summary>
    /// Value returned by a message receive callback. TAKE_MSG means the managed side keeps the
    /// message and frees it itself; OK means the native side frees it after the callback.
    /// </summary>
    internal enum RxMsgCallbackReturnCode
    {
        TALVOVIO_CALLBACK_OK = 0,
        TALVOVIO_CALLBACK_TAKE_MSG = 1
    }

    /// <summary>
    /// Kind of a destination carried in a DestinationStruct. NullDestination marks "no destination".
    /// </summary>
    internal enum DestType
    {
        NullDestination = -1,
        Topic = 0,
        Queue = 1,
        TopicTemp = 2,
        QueueTemp = 3
    }

    /// <summary>
    /// Log category of a native log line. All is only a filter target; Application marks lines
    /// that go to the application logger, every other category goes to the SDK logger.
    /// </summary>
    internal enum SDKLogCategory
    {
        All = 0,
        Sdk = 1,
        Application = 2
    }

    /// <summary>
    /// A destination as the native side sees it: its kind and its NUL-terminated UTF-8 name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DestinationStruct
    {
        public DestType destType;
        public IntPtr dest;
    }

    /// <summary>
    /// One structured-data field: its type and a value union. Scalars sit in the union; strings,
    /// byte arrays, SMF messages and unknown fields are a pointer plus length; nested containers
    /// are a container handle in ptr; a destination is a DestinationStruct.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct SDTField_Struct
    {
        [FieldOffset(0)] public SDTFieldType type;
        [FieldOffset(4)] public UInt32 length;
        [FieldOffset(8)] public byte boolean;
        [FieldOffset(8)] public byte uint8;
        [FieldOffset(8)] public sbyte int8;
        [FieldOffset(8)] public UInt16 uint16;
        [FieldOffset(8)] public Int16 int16;
        [FieldOffset(8)] public UInt32 uint32;
        [FieldOffset(8)] public Int32 int32;
        [FieldOffset(8)] public UInt64 uint64;
        [FieldOffset(8)] public Int64 int64;
        [FieldOffset(8)] public Int32 wchar;
        [FieldOffset(8)] public float float32;
        [FieldOffset(8)] public double float64;
        [FieldOffset(8)] public IntPtr ptr;
        [FieldOffset(8)] public DestinationStruct dest;
    }

    /// <summary>
    /// Opaque 16-byte replication group message id. Serializable because it is a field of the
    /// serializable ReplicationGroupMessageIdImpl.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    internal struct ReplicationGroupMessageId_Struct
    {
        public UInt64 suid;
        public UInt64 messageId;
    }

    /// <summary>
    /// The calling thread's last error, read with Marshal.PtrToStructure from the pointer that
    /// GetLastError returns.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SDKErrorInfoStruct
    {
        public SDKErrorSubcode SubCode;
        public Int32 ResponseCode;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string ErrorStr;
    }

    /// <summary>
    /// Native version record: three NUL-terminated strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct VersionInfoStruct
    {
        public IntPtr version;
        public IntPtr dateTime;
        public IntPtr variant;
    }

    /// <summary>
    /// One native log line, passed by reference to the log callback and valid during it only.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LogCallbackInfo
    {
        public IntPtr message;
        public SolLogLevel level;
        public SDKLogCategory category;
    }

    /// <summary>
    /// Outcome of one cache request, handed to the cache event callback as a pointer that is valid
    /// during the callback only.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct CacheEventCallbackInfo
    {
        public CacheRequestEvent cacheEvent;
        public IntPtr topic;
        public ReturnCode rc;
        public SDKErrorSubcode subCode;
        public UInt64 cacheRequestId;
    }

    /// <summary>
    /// File descriptor registration hooks of a context. The managed side sets both to null, so the
    /// context runs its own thread.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Context_RegFdInfo
    {
        public Context_RegFdFunc RegFdFunc;
        public Context_UnregFdFunc UnregFdFunc;
        public IntPtr user_p;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct ContextCreateFuncInfo
    {
        public Context_RegFdInfo RegFdInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct Session_EventCallbackInfo
    {
        public SessionEvent SessionEvent;
        public int ResponseCode;
        public IntPtr Info;
        public IntPtr Correlation;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct Flow_EventCallbackInfo
    {
        public FlowEvent FlowEvent;
        public int ResponseCode;
        public IntPtr Info;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct Session_CreateFuncInfoV2
    {
        public SessionRxMsgCallback rxMsgCallback;
        public IntPtr rxMsgUser;
        public SessionEventCallback eventCallback;
        public IntPtr eventUser;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct Flow_CreateFuncInfoV2
    {
        public FlowRxMsgCallback rxMsgCallback;
        public IntPtr rxMsgUser;
        public FlowEventCallback eventCallback;
        public IntPtr eventUser;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct Session_rxMsgDispatchFuncInfo
    {
        public UInt32 dispatchType;
        public SessionRxMsgCallback callBack;
        public IntPtr user_p;
        public IntPtr rfu_p;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct Flow_rxMsgDispatchFuncInfo
    {
        public UInt32 dispatchType;
        public FlowRxMsgCallback callBack;
        public IntPtr user_p;
        public IntPtr rfu_p;
    }

    /// <summary>
    /// TLS material for SessionCreate. It is never marshalled as a whole: MAdapter.MSessionCreate
    /// passes each field as its own argument. Buffers hold DER bytes in unmanaged memory owned by
    /// the caller for the duration of the call.
    /// </summary>
    internal struct MarshalledSecureSessionTLSInfo
    {
        public IntPtr[] ChainCertificateBuffers;
        public UInt32[] ChainCertificateBufferSizes;
        public Int32 PKeyType;
        public IntPtr PKeyBuffer;
        public UInt32 PKeyLength;
        public IntPtr[] TrustRootBuffers;
        public UInt32[] TrustedRootBufferSizes;
        public UInt32 TrustedRootBufferCount;
    }
}
