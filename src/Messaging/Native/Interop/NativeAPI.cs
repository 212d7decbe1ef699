/*
 * Declares the native library's entry points for flows, sessions, transacted sessions, contexts
 * and logging, messages and their tracing fields, structured data containers, and cache sessions.
 * Each native object crosses as an opaque IntPtr handle. Creation calls write the new handle
 * through an out parameter, and destroy calls take the caller's handle variable by ref. Most calls
 * report through a ReturnCode, while a few hand back a raw Int32, bool, pointer or enum. Text,
 * byte buffers and property lists travel as pointers to native memory that the caller prepares and
 * keeps valid while the call runs. Delegates passed here become native function pointers, which
 * stay usable only while the delegate object is reachable.
 */
using System;
using System.Runtime.InteropServices;
using BrireRen.Talvovio.Messaging;

namespace BrireRen.Talvovio.Messaging.Native.Interop
{
    /// <summary>
    /// P/Invoke declarations of the native library. Every member is called from MAdapter only, with
    /// the C calling convention and the member's own name as entry point. Parameters follow the
    /// MAdapter call sites; the C prototypes and the contract of each function are in
    /// stubs/talvovio/talvovio.h. Enums cross as int32 with the numbers of their C# declaration.
    /// bool parameters and results are marshalled as 4-byte ints (UnmanagedType.Bool, the default,
    /// written out). Property lists (props) are NULL-terminated arrays of UTF-8 name/value string
    /// pointers, see CustomMarshaller.DoMarshal.
    /// </summary>
    internal static class NativeAPI
    {
        /// <summary>
        /// The runtime loads this library on the first call to any member below and tries platform
        /// variations of the name, such as adding .so, .dylib or .dll. A missing library surfaces
        /// as DllNotFoundException at that first call. A missing export surfaces as
        /// EntryPointNotFoundException on the first call of that member only.
        /// </summary>
        private const string LIBRARY = "libtalvovio";

        // Flow

        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FlowCreate")]
        internal static extern ReturnCode FlowCreate(
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] props,
            IntPtr opaqueSession,
            out IntPtr opaqueFlow,
            ref Flow_CreateFuncInfoV2 funcInfo,
            UInt32 funcInfoSize);

        /// <summary>
        /// The flow handle is passed by value, so this call cannot change the caller's variable.
        /// The ReturnCode is the only result.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FlowStart")]
        internal static extern ReturnCode FlowStart(IntPtr opaqueFlow);

        /// <summary>
        /// Same shape as FlowStart: the handle goes by value and only a ReturnCode comes back.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FlowStop")]
        internal static extern ReturnCode FlowStop(IntPtr opaqueFlow);

        /// <summary>
        /// The handle goes by ref, so the native side receives the address of the caller's variable
        /// and can write into it. Callers should read that variable after the call rather than keep
        /// an earlier copy. A FlowTopicDispatchDestroyCallback registered for the flow is called
        /// once during destruction, after the flow's last dispatch callback.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FlowDestroy")]
        internal static extern ReturnCode FlowDestroy(ref IntPtr opaqueFlow);

        /// <summary>
        /// msgId is an unsigned 64-bit value, the same width that MessageGetADMessageId writes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FlowSendAck")]
        internal static extern ReturnCode FlowSendAck(IntPtr opaqueFlow, UInt64 msgId);

        /// <summary>
        /// Like FlowSendAck, with an added MessageOutcome. Reordering or renumbering MessageOutcome
        /// members changes the number the native side receives.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FlowSettleMsg")]
        internal static extern ReturnCode FlowSettleMsg(IntPtr opaqueFlow, UInt64 msgId, MessageOutcome outcome);

        /// <summary>
        /// stats is marked [In, Out], so values the native side writes come back into the managed
        /// array. statsCount tells the native side how many UInt64 slots it may fill, so it must
        /// not exceed stats.Length.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FlowGetRxStats")]
        internal static extern ReturnCode FlowGetRxStats(IntPtr opaqueFlow, [In, Out] UInt64[] stats, UInt32 statsCount);

        /// <summary>
        /// opaqueMsg receives a handle through out. The timeout is a signed Int32 in milliseconds,
        /// unlike the UInt32 timeout of SessionSendRequest, so a negative value reaches the native
        /// side unchanged.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FlowReceiveMsg")]
        internal static extern ReturnCode FlowReceiveMsg(IntPtr opaqueFlow, out IntPtr opaqueMsg, Int32 timeoutInMsecs);

        /// <summary>
        /// Only the flow handle crosses; no counter array is passed in either direction.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FlowClearStats")]
        internal static extern ReturnCode FlowClearStats(IntPtr opaqueFlow);

        /// <summary>
        /// propertyName points at the name in native memory. buffer and bufferSize describe
        /// caller-owned native memory that receives the value, so bufferSize must not be larger
        /// than the block allocated at buffer.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FlowGetProperty")]
        internal static extern ReturnCode FlowGetProperty(IntPtr opaqueFlow, IntPtr propertyName, IntPtr buffer, UInt32 bufferSize);

        /// <summary>
        /// funcInfo is passed by ref, so the native side reads the caller's struct through a
        /// pointer during the call. Any delegate the struct refers to becomes a native function
        /// pointer that is valid only while that delegate stays reachable. correlationTag is a
        /// pointer-sized value passed through as it stands.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FlowTopicSubscribeWithDispatch")]
        internal static extern ReturnCode FlowTopicSubscribeWithDispatch(
            IntPtr opaqueFlow,
            UInt32 flags,
            IntPtr topicSubscription,
            ref Flow_rxMsgDispatchFuncInfo funcInfo,
            IntPtr correlationTag);

        /// <summary>
        /// Mirrors the subscribe declaration parameter for parameter: the same UInt32 flags, topic
        /// pointer, Flow_rxMsgDispatchFuncInfo and correlation tag.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FlowTopicUnsubscribeWithDispatch")]
        internal static extern ReturnCode FlowTopicUnsubscribeWithDispatch(
            IntPtr opaqueFlow,
            UInt32 flags,
            IntPtr topicSubscription,
            ref Flow_rxMsgDispatchFuncInfo funcInfo,
            IntPtr correlationTag);

        /// <summary>
        /// The delegate becomes a function pointer during this call. The native side calls it only
        /// when the flow is destroyed, after the last dispatch callback. The delegate object must
        /// therefore stay reachable until then, or that late call would land on a reclaimed thunk.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FlowRegisterForTopicDispatchDestroy")]
        internal static extern ReturnCode FlowRegisterForTopicDispatchDestroy(IntPtr opaqueFlow, FlowTopicDispatchDestroyCallback callback);

        // Session

        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionCreate")]
        internal static extern ReturnCode SessionCreate(
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] props,
            IntPtr opaqueContext,
            out IntPtr opaqueSession,
            ref Session_CreateFuncInfoV2 funcInfo,
            UInt32 funcInfoSize,
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] chainCertificateBuffers,
            [MarshalAs(UnmanagedType.LPArray)] UInt32[] chainCertificateBufferSizes,
            UInt32 chainCertificateCount,
            Int32 pkeyType,
            IntPtr pkeyBuffer,
            UInt32 pkeyLength,
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] trustRootBuffers,
            [MarshalAs(UnmanagedType.LPArray)] UInt32[] trustRootBufferSizes,
            UInt32 trustRootCount);

        /// <summary>
        /// Takes the handle by ref, like FlowDestroy. A registered
        /// SessionTopicDispatchDestroyCallback is called once during this destruction, after the
        /// session's last dispatch callback.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionDestroy")]
        internal static extern ReturnCode SessionDestroy(ref IntPtr opaqueSession);

        /// <summary>
        /// Only the handle crosses. The session's settings therefore come from the props given to
        /// SessionCreate or ModifyProperties, not from this call.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionConnect")]
        internal static extern ReturnCode SessionConnect(IntPtr opaqueSession);

        /// <summary>
        /// The handle goes by value, so the caller's variable is unchanged by the disconnect.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionDisconnect")]
        internal static extern ReturnCode SessionDisconnect(IntPtr opaqueSession);

        /// <summary>
        /// topic points at text in native memory. The outcome is reported through the ReturnCode
        /// only, with no buffer for detail text.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionValidateTopic")]
        internal static extern ReturnCode SessionValidateTopic(IntPtr opaqueSession, IntPtr topic);

        /// <summary>
        /// Same buffer contract as FlowGetProperty, applied to a session handle.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionGetProperty")]
        internal static extern ReturnCode SessionGetProperty(IntPtr opaqueSession, IntPtr propertyName, IntPtr buffer, UInt32 bufferSize);

        /// <summary>
        /// props is the kind of list CustomMarshaller.DoMarshal builds. The strings it points at
        /// must stay allocated until this call returns. For a null properties object, DoMarshal
        /// yields an empty list holding just the terminator.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ModifyProperties")]
        internal static extern ReturnCode ModifyProperties(IntPtr opaqueSession, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] props);

        /// <summary>
        /// flags is a plain UInt32 bit value with no managed enum on this declaration.
        /// correlationTag is a pointer-sized value passed through as it stands.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ModifyClientInfo")]
        internal static extern ReturnCode ModifyClientInfo(
            IntPtr opaqueSession,
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] props,
            UInt32 flags,
            IntPtr correlationTag);

        /// <summary>
        /// Session counterpart of FlowTopicSubscribeWithDispatch, taking a
        /// Session_rxMsgDispatchFuncInfo by ref. The same delegate lifetime rule applies to
        /// anything the struct refers to.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionTopicSubscribeWithDispatch")]
        internal static extern ReturnCode SessionTopicSubscribeWithDispatch(
            IntPtr opaqueSession,
            UInt32 flags,
            IntPtr topicSubscription,
            ref Session_rxMsgDispatchFuncInfo funcInfo,
            IntPtr correlationTag);

        /// <summary>
        /// Mirrors SessionTopicSubscribeWithDispatch parameter for parameter.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionTopicUnsubscribeWithDispatch")]
        internal static extern ReturnCode SessionTopicUnsubscribeWithDispatch(
            IntPtr opaqueSession,
            UInt32 flags,
            IntPtr topicSubscription,
            ref Session_rxMsgDispatchFuncInfo funcInfo,
            IntPtr correlationTag);

        /// <summary>
        /// The delegate must stay reachable until the session is destroyed, because the native side
        /// calls it then, after the last dispatch callback.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionRegisterForTopicDispatchDestroy")]
        internal static extern ReturnCode SessionRegisterForTopicDispatchDestroy(IntPtr opaqueSession, SessionTopicDispatchDestroyCallback callback);

        /// <summary>
        /// The endpoint property list comes before the session handle.
        /// SessionTopicUnsubscribeFromEndpoint, SessionProvision and SessionDeprovision share this
        /// order.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionTopicSubscribeToEndpoint")]
        internal static extern ReturnCode SessionTopicSubscribeToEndpoint(
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] endpointProps,
            IntPtr opaqueSession,
            UInt32 flags,
            IntPtr topicSubscription,
            IntPtr correlationTag);

        /// <summary>
        /// Takes its own endpointProps argument, so the caller must supply an endpoint list again
        /// for the unsubscribe.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionTopicUnsubscribeFromEndpoint")]
        internal static extern ReturnCode SessionTopicUnsubscribeFromEndpoint(
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] endpointProps,
            IntPtr opaqueSession,
            UInt32 flags,
            IntPtr topicSubscription,
            IntPtr correlationTag);

        /// <summary>
        /// The message handle is passed by value, so the caller's handle variable is unchanged by
        /// the send.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionSendV2")]
        internal static extern ReturnCode SessionSendV2(IntPtr opaqueSession, IntPtr opaqueMsg);

        /// <summary>
        /// opaqueMsgs goes as a pointer to the first element of the array, pinned for the call.
        /// count says how many entries the native side reads, so it must not exceed
        /// opaqueMsgs.Length. messagesSent is passed by ref: the caller initialises it and the
        /// native side can write back through it.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionSendV2Multiple")]
        internal static extern ReturnCode SessionSendV2Multiple(
            IntPtr opaqueSession,
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] opaqueMsgs,
            UInt32 count,
            ref UInt32 messagesSent);

        /// <summary>
        /// opaqueReplyMsg receives a native message handle through out. timeoutInMsecs is unsigned,
        /// so it cannot carry a negative value as FlowReceiveMsg's timeout can.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionSendRequest")]
        internal static extern ReturnCode SessionSendRequest(
            IntPtr opaqueSession,
            IntPtr opaqueMsg,
            out IntPtr opaqueReplyMsg,
            UInt32 timeoutInMsecs);

        /// <summary>
        /// Both handles go by value: the request message being answered and the reply message to
        /// send.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionSendReply")]
        internal static extern ReturnCode SessionSendReply(IntPtr opaqueSession, IntPtr opaqueRequestMsg, IntPtr opaqueReplyMsg);

        /// <summary>
        /// xpe points at the expression text. namespaces is a pointer array passed as its first
        /// element. isFilter is a raw 32-bit int rather than a marshalled bool, so the caller picks
        /// the integer value itself.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "XmlSubscribe")]
        internal static extern ReturnCode XmlSubscribe(
            IntPtr opaqueSession,
            IntPtr xpe,
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] namespaces,
            Int32 isFilter,
            UInt32 consumerId);

        /// <summary>
        /// Same parameters as XmlSubscribe. The entry point spells the name with a capital S, and
        /// it must match the native export exactly.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "XmlUnSubscribe")]
        internal static extern ReturnCode XmlUnSubscribe(
            IntPtr opaqueSession,
            IntPtr xpe,
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] namespaces,
            Int32 isFilter,
            UInt32 consumerId);

        /// <summary>
        /// Plain subscription: a session handle and a topic pointer, with no flags, dispatch info
        /// or correlation tag.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TopicSubscribe")]
        internal static extern ReturnCode TopicSubscribe(IntPtr opaqueSession, IntPtr topicSubscription);

        /// <summary>
        /// flags here is Int32, while the dispatch and endpoint subscribe calls take UInt32. A flag
        /// value with the top bit set is therefore negative on this path but keeps its bit pattern.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TopicSubscribeExt")]
        internal static extern ReturnCode TopicSubscribeExt(IntPtr opaqueSession, Int32 flags, IntPtr topicSubscription);

        /// <summary>
        /// Counterpart of TopicSubscribe with the same two arguments.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TopicUnSubscribe")]
        internal static extern ReturnCode TopicUnSubscribe(IntPtr opaqueSession, IntPtr topicSubscription);

        /// <summary>
        /// Counterpart of TopicSubscribeExt, again with Int32 flags.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TopicUnSubscribeExt")]
        internal static extern ReturnCode TopicUnSubscribeExt(IntPtr opaqueSession, Int32 flags, IntPtr topicSubscription);

        /// <summary>
        /// Only the session handle crosses; the outcome comes back in the ReturnCode.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionStartADPublishing")]
        internal static extern ReturnCode SessionStartADPublishing(IntPtr opaqueSession);

        /// <summary>
        /// The array length and statsCount come from CustomMarshaller.RX_STATS_NUM, one slot per
        /// Stats_Rx member. With 30 members, for example, the array has 30 slots, and a member's
        /// counter sits at the index equal to its numeric value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionGetRxStats")]
        internal static extern ReturnCode SessionGetRxStats(IntPtr opaqueSession, [In, Out] UInt64[] stats, UInt32 statsCount);

        /// <summary>
        /// As SessionGetRxStats, sized by CustomMarshaller.TX_STATS_NUM and indexed by Stats_Tx
        /// values.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionGetTxStats")]
        internal static extern ReturnCode SessionGetTxStats(IntPtr opaqueSession, [In, Out] UInt64[] stats, UInt32 statsCount);

        /// <summary>
        /// Only the session handle crosses; no counters are passed either way.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionClearStats")]
        internal static extern ReturnCode SessionClearStats(IntPtr opaqueSession);

        /// <summary>
        /// correlationTag is a UInt32 value here, not the pointer-sized IntPtr the other
        /// subscription calls take. teName points at native text.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionDTEUnsubscribe")]
        internal static extern ReturnCode SessionDTEUnsubscribe(IntPtr opaqueSession, IntPtr teName, UInt32 correlationTag);

        /// <summary>
        /// The answer comes back directly as a bool marshalled from a 4-byte int. This signature
        /// gives no separate status code, so a failing call cannot be told apart from a false
        /// answer.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionIsCapable")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SessionIsCapable(IntPtr opaqueSession, IntPtr capabilityName);

        /// <summary>
        /// field is written in place through ref. fieldSize is the struct's byte size, as
        /// Marshal.SizeOf reports it through CustomMarshaller.SizeOf.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionGetCapability")]
        internal static extern ReturnCode SessionGetCapability(
            IntPtr opaqueSession,
            IntPtr capabilityName,
            ref SDTField_Struct field,
            UInt32 fieldSize);

        /// <summary>
        /// The generated name goes into buffer, which must have at least bufferSize bytes of
        /// caller-owned native memory.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionCreateTemporaryQueueName")]
        internal static extern ReturnCode SessionCreateTemporaryQueueName(IntPtr opaqueSession, IntPtr buffer, UInt32 bufferSize);

        /// <summary>
        /// Same buffer contract as SessionCreateTemporaryQueueName.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionCreateTemporaryTopicName")]
        internal static extern ReturnCode SessionCreateTemporaryTopicName(IntPtr opaqueSession, IntPtr buffer, UInt32 bufferSize);

        /// <summary>
        /// queueNetworkName must address at least queueNetworkNameSize bytes of native memory.
        /// correlationTag is passed through as a pointer-sized value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionProvision")]
        internal static extern ReturnCode SessionProvision(
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] endpointProps,
            IntPtr opaqueSession,
            UInt32 flags,
            IntPtr correlationTag,
            IntPtr queueNetworkName,
            UInt32 queueNetworkNameSize);

        /// <summary>
        /// Same leading arguments as SessionProvision, without the name buffer.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionDeprovision")]
        internal static extern ReturnCode SessionDeprovision(
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] endpointProps,
            IntPtr opaqueSession,
            UInt32 flags,
            IntPtr correlationTag);

        /// <summary>
        /// props is the transacted session's own list. The new handle comes back through out, and
        /// rfu is an IntPtr passed as it stands.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SessionCreateTransactedSession")]
        internal static extern ReturnCode SessionCreateTransactedSession(
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] props,
            IntPtr opaqueSession,
            out IntPtr opaqueTransactedSession,
            IntPtr rfu);

        /// <summary>
        /// durable is marshalled as a 4-byte int. The session handle comes third, after the two
        /// name pointers. The result text goes into buffer, limited to bufferSize bytes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "CreateQueueNetworkName")]
        internal static extern ReturnCode CreateQueueNetworkName(
            IntPtr name,
            IntPtr virtualRouterName,
            IntPtr opaqueSession,
            [MarshalAs(UnmanagedType.Bool)] bool durable,
            IntPtr buffer,
            UInt32 bufferSize);

        // Transacted session

        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TransactedSessionDestroy")]
        internal static extern ReturnCode TransactedSessionDestroy(ref IntPtr opaqueTransactedSession);

        /// <summary>
        /// Both handles go by value. The message handle is the same kind that SessionSendV2 takes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TransactedSessionSend")]
        internal static extern ReturnCode TransactedSessionSend(IntPtr opaqueTransactedSession, IntPtr opaqueMsg);

        /// <summary>
        /// Only the transacted session handle crosses; the outcome is reported through the
        /// ReturnCode.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TransactedSessionCommit")]
        internal static extern ReturnCode TransactedSessionCommit(IntPtr opaqueTransactedSession);

        /// <summary>
        /// Same shape as TransactedSessionCommit.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TransactedSessionRollback")]
        internal static extern ReturnCode TransactedSessionRollback(IntPtr opaqueTransactedSession);

        /// <summary>
        /// Same parameter shape as FlowCreate, with the transacted session handle in place of the
        /// session handle. funcInfoSize must be the byte size of the Flow_CreateFuncInfoV2 passed
        /// by ref.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TransactedSessionCreateFlow")]
        internal static extern ReturnCode TransactedSessionCreateFlow(
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] props,
            IntPtr opaqueTransactedSession,
            out IntPtr opaqueFlow,
            ref Flow_CreateFuncInfoV2 funcInfo,
            UInt32 funcInfoSize);

        /// <summary>
        /// The name is written into buffer, which must have room for bufferSize bytes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "TransactedSessionGetSessionName")]
        internal static extern ReturnCode TransactedSessionGetSessionName(IntPtr opaqueTransactedSession, IntPtr buffer, UInt32 bufferSize);

        // Context, library, log, errors, version, statistics

        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ContextCreate")]
        internal static extern ReturnCode ContextCreate(
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] props,
            out IntPtr opaqueContext,
            ref ContextCreateFuncInfo funcInfo,
            UInt32 funcInfoSize);

        /// <summary>
        /// Takes the context handle by ref, so the native side can write into the caller's
        /// variable.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ContextDestroy")]
        internal static extern ReturnCode ContextDestroy(ref IntPtr opaqueContext);

        /// <summary>
        /// callback becomes a native function pointer. For a timer that fires after this call
        /// returns, the delegate must stay reachable until the timer fires or is stopped. timerId
        /// is by ref, so the id comes back in the caller's variable for ContextStopTimer. user is
        /// an opaque pointer-sized value, the same type as Context_Timer_Callback's user parameter.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ContextStartTimer")]
        internal static extern ReturnCode ContextStartTimer(
            IntPtr opaqueContext,
            TimerMode timerMode,
            UInt32 durationInMsecs,
            Context_Timer_Callback callback,
            IntPtr user,
            ref UInt32 timerId);

        /// <summary>
        /// timerId is the value ContextStartTimer wrote back. It is passed by ref, so the native
        /// side can update the caller's variable.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ContextStopTimer")]
        internal static extern ReturnCode ContextStopTimer(IntPtr opaqueContext, ref UInt32 timerId);

        /// <summary>
        /// initialLogLevel is a SolLogLevel number. props is a pointer array like the other
        /// property lists.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ClientInitialize")]
        internal static extern ReturnCode ClientInitialize(SolLogLevel initialLogLevel, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] props);

        /// <summary>
        /// Takes no arguments; only the ReturnCode comes back.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ClientCleanup")]
        internal static extern ReturnCode ClientCleanup();

        /// <summary>
        /// LogCallbackHandler receives LogCallbackInfo by ref, meaning a pointer into native memory
        /// during the callback. The delegate passed here can be called long after this returns, so
        /// it must stay reachable for that whole time.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LogSetCallback")]
        internal static extern ReturnCode LogSetCallback(LogCallbackHandler callback, IntPtr user);

        /// <summary>
        /// Both arguments are enums that cross as their numbers. A renumbered SDKLogCategory or
        /// SolLogLevel would select a different native category or level.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "LogSetFilterLevel")]
        internal static extern ReturnCode LogSetFilterLevel(SDKLogCategory category, SolLogLevel level);

        /// <summary>
        /// Returns a raw pointer, not a ReturnCode. The marshaller frees nothing here, so the
        /// caller reads the pointed-at data itself with Marshal methods.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetLastError")]
        internal static extern IntPtr GetLastError();

        /// <summary>
        /// Returns nothing, so success or failure of the reset cannot be observed from this call.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "ResetLastError")]
        internal static extern void ResetLastError();

        /// <summary>
        /// versionInfo is by ref, so the native side writes a pointer into the caller's variable.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetVersion")]
        internal static extern ReturnCode GetVersion(ref IntPtr versionInfo);

        /// <summary>
        /// versionInfo is passed by value, a pointer to data the caller prepared in native memory.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetVersion")]
        internal static extern ReturnCode SetVersion(IntPtr versionInfo);

        /// <summary>
        /// The value is written through ref into a UInt64. statistic and index are plain integers
        /// with no managed enum on this declaration.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetMessgeLevelStat")]
        internal static extern ReturnCode GetMessgeLevelStat(Int32 statistic, UInt32 index, ref UInt64 value);

        // Message

        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageAlloc")]
        internal static extern ReturnCode MessageAlloc(out IntPtr opaqueMsg);

        /// <summary>
        /// Takes the message handle by ref, so the native side can write into the caller's
        /// variable. Callers should read that variable afterwards rather than keep an earlier copy.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageFree")]
        internal static extern ReturnCode MessageFree(ref IntPtr opaqueMsg);

        /// <summary>
        /// The handle goes by value, so the caller keeps the same handle after the reset.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageReset")]
        internal static extern ReturnCode MessageReset(IntPtr opaqueMsg);

        /// <summary>
        /// The dump text is written into buffer, limited to bufferSize bytes. With
        /// DynamicUnmanagedBuffer.INSTANCE, the handle and size come from GetUnmanagedHandle and
        /// GetUnmanagedBufferSize, read under its lock. GrowIt frees the old block and keeps no
        /// content, so after growing, both must be read again and the dump repeated.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageDump")]
        internal static extern ReturnCode MessageDump(IntPtr opaqueMsg, IntPtr buffer, UInt32 bufferSize);

        /// <summary>
        /// Same buffer contract as MessageDump, plus a UInt32 mode passed through as it stands.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageDumpExt")]
        internal static extern ReturnCode MessageDumpExt(IntPtr opaqueMsg, IntPtr buffer, UInt32 bufferSize, UInt32 mode);

        /// <summary>
        /// The id is written through ref into a UInt64, the width FlowSendAck and FlowSettleMsg
        /// take.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetADMessageId")]
        internal static extern ReturnCode MessageGetADMessageId(IntPtr opaqueMsg, ref UInt64 adMessageId);

        /// <summary>
        /// Only a pointer crosses in data, plus its byte count in length. The bytes must be copied
        /// out, for example with Marshal.Copy, before the memory they sit in can go away.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetBinaryAttachmentPtr")]
        internal static extern ReturnCode MessageGetBinaryAttachmentPtr(IntPtr opaqueMsg, out IntPtr data, ref UInt32 length);

        /// <summary>
        /// data must address at least length bytes of native memory.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetBinaryAttachment")]
        internal static extern ReturnCode MessageSetBinaryAttachment(IntPtr opaqueMsg, IntPtr data, UInt32 length);

        /// <summary>
        /// Pointer and length come back as in MessageGetBinaryAttachmentPtr.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetCorrelationTagPtr")]
        internal static extern ReturnCode MessageGetCorrelationTagPtr(IntPtr opaqueMsg, out IntPtr data, ref UInt32 length);

        /// <summary>
        /// data must address at least length bytes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetCorrelationTag")]
        internal static extern ReturnCode MessageSetCorrelationTag(IntPtr opaqueMsg, IntPtr data, UInt32 length);

        /// <summary>
        /// Pointer and length come back as in MessageGetBinaryAttachmentPtr.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetUserDataPtr")]
        internal static extern ReturnCode MessageGetUserDataPtr(IntPtr opaqueMsg, out IntPtr data, ref UInt32 length);

        /// <summary>
        /// data must address at least length bytes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetUserData")]
        internal static extern ReturnCode MessageSetUserData(IntPtr opaqueMsg, IntPtr data, UInt32 length);

        /// <summary>
        /// Pointer and length come back as in MessageGetBinaryAttachmentPtr.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetXmlPtr")]
        internal static extern ReturnCode MessageGetXmlPtr(IntPtr opaqueMsg, out IntPtr data, ref UInt32 length);

        /// <summary>
        /// data must address at least length bytes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetXml")]
        internal static extern ReturnCode MessageSetXml(IntPtr opaqueMsg, IntPtr data, UInt32 length);

        /// <summary>
        /// Pointer and length come back as in MessageGetBinaryAttachmentPtr.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetConsumerIdPtr")]
        internal static extern ReturnCode MessageGetConsumerIdPtr(IntPtr opaqueMsg, out IntPtr data, ref UInt32 length);

        /// <summary>
        /// Reads one id by index into a UInt32 through ref. The number of entries comes from
        /// MessageGetConsumerIdCount.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetConsumerIAtIndex")]
        internal static extern ReturnCode MessageGetConsumerIAtIndex(IntPtr opaqueMsg, UInt32 index, ref UInt32 consumerId);

        /// <summary>
        /// count is written through ref; it bounds the indexes passed to
        /// MessageGetConsumerIAtIndex.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetConsumerIdCount")]
        internal static extern ReturnCode MessageGetConsumerIdCount(IntPtr opaqueMsg, ref UInt32 count);

        /// <summary>
        /// The mode comes back as a raw UInt32 rather than an enum, so the caller maps the number
        /// itself.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetDeliveryMode")]
        internal static extern ReturnCode MessageGetDeliveryMode(IntPtr opaqueMsg, ref UInt32 deliveryMode);

        /// <summary>
        /// Takes the mode as the same raw UInt32 that MessageGetDeliveryMode returns.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetDeliveryMode")]
        internal static extern ReturnCode MessageSetDeliveryMode(IntPtr opaqueMsg, UInt32 deliveryMode);

        /// <summary>
        /// destination is filled in place through ref. destinationSize must be the struct's
        /// marshalled byte size.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetDestination")]
        internal static extern ReturnCode MessageGetDestination(IntPtr opaqueMsg, ref DestinationStruct destination, UInt32 destinationSize);

        /// <summary>
        /// Same struct and size contract as MessageGetDestination.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetDestination")]
        internal static extern ReturnCode MessageSetDestination(IntPtr opaqueMsg, ref DestinationStruct destination, UInt32 destinationSize);

        /// <summary>
        /// Same struct and size contract as MessageGetDestination.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetReplyToDestination")]
        internal static extern ReturnCode MessageGetReplyToDestination(IntPtr opaqueMsg, ref DestinationStruct destination, UInt32 destinationSize);

        /// <summary>
        /// Same struct and size contract as MessageGetDestination.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetReplyToDestination")]
        internal static extern ReturnCode MessageSetReplyToDestination(IntPtr opaqueMsg, ref DestinationStruct destination, UInt32 destinationSize);

        /// <summary>
        /// Only the message handle crosses.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageDeleteReplyToDestination")]
        internal static extern ReturnCode MessageDeleteReplyToDestination(IntPtr opaqueMsg);

        /// <summary>
        /// Takes the session handle as well as the message. suffix points at native text.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetReplyToSuffix")]
        internal static extern ReturnCode MessageSetReplyToSuffix(IntPtr opaqueMsg, IntPtr opaqueSession, IntPtr suffix);

        /// <summary>
        /// suffix is by ref, so the native side writes a pointer into the caller's variable.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetDestinationTopicSuffix")]
        internal static extern ReturnCode MessageGetDestinationTopicSuffix(IntPtr opaqueMsg, IntPtr opaqueSession, ref IntPtr suffix);

        /// <summary>
        /// Returns a bool marshalled from a 4-byte int, with no separate ReturnCode.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageIsDiscardIndication")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool MessageIsDiscardIndication(IntPtr opaqueMsg);

        /// <summary>
        /// Same bool return as MessageIsDiscardIndication.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageIsRedelivered")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool MessageIsRedelivered(IntPtr opaqueMsg);

        /// <summary>
        /// The class comes back as a raw UInt32 through ref.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetClassOfService")]
        internal static extern ReturnCode MessageGetClassOfService(IntPtr opaqueMsg, ref UInt32 cos);

        /// <summary>
        /// Takes the same raw UInt32 that MessageGetClassOfService writes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetClassOfService")]
        internal static extern ReturnCode MessageSetClassOfService(IntPtr opaqueMsg, UInt32 cos);

        /// <summary>
        /// value is by ref, so a pointer to the text is written into the caller's variable. Only
        /// the pointer crosses, not a managed string.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetApplicationMessageId")]
        internal static extern ReturnCode MessageGetApplicationMessageId(IntPtr opaqueMsg, ref IntPtr value);

        /// <summary>
        /// value points at text in native memory, with no length argument.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetApplicationMessageId")]
        internal static extern ReturnCode MessageSetApplicationMessageId(IntPtr opaqueMsg, IntPtr value);

        /// <summary>
        /// Only the message handle crosses.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageDeleteApplicationMessageId")]
        internal static extern ReturnCode MessageDeleteApplicationMessageId(IntPtr opaqueMsg);

        /// <summary>
        /// Pointer written back by ref, as for the application message id.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetApplicationMessageType")]
        internal static extern ReturnCode MessageGetApplicationMessageType(IntPtr opaqueMsg, ref IntPtr value);

        /// <summary>
        /// Text pointer with no length.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetApplicationMessageType")]
        internal static extern ReturnCode MessageSetApplicationMessageType(IntPtr opaqueMsg, IntPtr value);

        /// <summary>
        /// Only the message handle crosses.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageDeleteApplicationMessageType")]
        internal static extern ReturnCode MessageDeleteApplicationMessageType(IntPtr opaqueMsg);

        /// <summary>
        /// Pointer written back by ref, as for the application message id.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetCorrelationId")]
        internal static extern ReturnCode MessageGetCorrelationId(IntPtr opaqueMsg, ref IntPtr value);

        /// <summary>
        /// Text pointer with no length.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetCorrelationId")]
        internal static extern ReturnCode MessageSetCorrelationId(IntPtr opaqueMsg, IntPtr value);

        /// <summary>
        /// Only the message handle crosses.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageDeleteCorrelationId")]
        internal static extern ReturnCode MessageDeleteCorrelationId(IntPtr opaqueMsg);

        /// <summary>
        /// Pointer written back by ref, as for the application message id.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetSenderId")]
        internal static extern ReturnCode MessageGetSenderId(IntPtr opaqueMsg, ref IntPtr value);

        /// <summary>
        /// Text pointer with no length.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetSenderId")]
        internal static extern ReturnCode MessageSetSenderId(IntPtr opaqueMsg, IntPtr value);

        /// <summary>
        /// Only the message handle crosses.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageDeleteSenderId")]
        internal static extern ReturnCode MessageDeleteSenderId(IntPtr opaqueMsg);

        /// <summary>
        /// Pointer written back by ref, as for the application message id.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetHttpContentType")]
        internal static extern ReturnCode MessageGetHttpContentType(IntPtr opaqueMsg, ref IntPtr value);

        /// <summary>
        /// Text pointer with no length.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetHttpContentType")]
        internal static extern ReturnCode MessageSetHttpContentType(IntPtr opaqueMsg, IntPtr value);

        /// <summary>
        /// Only the message handle crosses.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageDeleteHttpContentType")]
        internal static extern ReturnCode MessageDeleteHttpContentType(IntPtr opaqueMsg);

        /// <summary>
        /// Pointer written back by ref, as for the application message id.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetHttpContentEncoding")]
        internal static extern ReturnCode MessageGetHttpContentEncoding(IntPtr opaqueMsg, ref IntPtr value);

        /// <summary>
        /// Text pointer with no length.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetHttpContentEncoding")]
        internal static extern ReturnCode MessageSetHttpContentEncoding(IntPtr opaqueMsg, IntPtr value);

        /// <summary>
        /// Only the message handle crosses.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageDeleteHttpContentEncoding")]
        internal static extern ReturnCode MessageDeleteHttpContentEncoding(IntPtr opaqueMsg);

        /// <summary>
        /// The id is read as a signed Int64, while SolcacheSendCacheRequest takes it as UInt64. The
        /// bit patterns match for ids up to Int64.MaxValue.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetCacheRequestId")]
        internal static extern ReturnCode MessageGetCacheRequestId(IntPtr opaqueMsg, ref Int64 cacheRequestId);

        /// <summary>
        /// Returns the enum directly, with no ReturnCode.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetCacheMsgStatus")]
        internal static extern MessageCacheStatus MessageGetCacheMsgStatus(IntPtr opaqueMsg);

        /// <summary>
        /// Returns a raw Int32 rather than a marshalled bool, so the caller does the comparison
        /// itself.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageIsReply")]
        internal static extern Int32 MessageIsReply(IntPtr opaqueMsg);

        /// <summary>
        /// isReply is marshalled as a 4-byte int.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetAsReplyMsg")]
        internal static extern ReturnCode MessageSetAsReplyMsg(IntPtr opaqueMsg, [MarshalAs(UnmanagedType.Bool)] bool isReply);

        /// <summary>
        /// The number is written through ref into a UInt64.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetSequenceNumber")]
        internal static extern ReturnCode MessageGetSequenceNumber(IntPtr opaqueMsg, ref UInt64 sequenceNumber);

        /// <summary>
        /// Takes the same UInt64 width that MessageGetSequenceNumber writes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetSequenceNumber")]
        internal static extern ReturnCode MessageSetSequenceNumber(IntPtr opaqueMsg, UInt64 sequenceNumber);

        /// <summary>
        /// Only the message handle crosses.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageDeleteSequenceNumber")]
        internal static extern ReturnCode MessageDeleteSequenceNumber(IntPtr opaqueMsg);

        /// <summary>
        /// Written through ref into a UInt64. There is no matching setter among these declarations.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetTopicSequenceNumber")]
        internal static extern ReturnCode MessageGetTopicSequenceNumber(IntPtr opaqueMsg, ref UInt64 topicSequenceNumber);

        /// <summary>
        /// The timestamp is written through ref as a signed Int64.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetTxTimestamp")]
        internal static extern ReturnCode MessageGetTxTimestamp(IntPtr opaqueMsg, ref Int64 timestamp);

        /// <summary>
        /// Takes the same Int64 width as the timestamp getters.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetSenderTimestamp")]
        internal static extern ReturnCode MessageSetSenderTimestamp(IntPtr opaqueMsg, Int64 timestamp);

        /// <summary>
        /// Only the message handle crosses.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageDeleteSenderTimestamp")]
        internal static extern ReturnCode MessageDeleteSenderTimestamp(IntPtr opaqueMsg);

        /// <summary>
        /// The timestamp is written through ref as a signed Int64.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetRxTimestamp")]
        internal static extern ReturnCode MessageGetRxTimestamp(IntPtr opaqueMsg, ref Int64 timestamp);

        /// <summary>
        /// The flag crosses as a single byte, not the 4-byte int used for marshalled bool
        /// parameters.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetDeliverToOne")]
        internal static extern ReturnCode MessageSetDeliverToOne(IntPtr opaqueMsg, byte deliverToOne);

        /// <summary>
        /// Returns a raw Int32, so the caller compares it itself.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageIsDeliverToOne")]
        internal static extern Int32 MessageIsDeliverToOne(IntPtr opaqueMsg);

        /// <summary>
        /// The count is written through ref as a signed Int32.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetDeliveryCount")]
        internal static extern ReturnCode MessageGetDeliveryCount(IntPtr opaqueMsg, ref Int32 deliveryCount);

        /// <summary>
        /// Written through ref as a signed Int32.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetPriority")]
        internal static extern ReturnCode MessageGetPriority(IntPtr opaqueMsg, ref Int32 priority);

        /// <summary>
        /// Takes the same Int32 width that MessageGetPriority writes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetPriority")]
        internal static extern ReturnCode MessageSetPriority(IntPtr opaqueMsg, Int32 priority);

        /// <summary>
        /// Written through ref as a signed Int64.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetTimeToLive")]
        internal static extern ReturnCode MessageGetTimeToLive(IntPtr opaqueMsg, ref Int64 timeToLive);

        /// <summary>
        /// Takes the same Int64 width that MessageGetTimeToLive writes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetTimeToLive")]
        internal static extern ReturnCode MessageSetTimeToLive(IntPtr opaqueMsg, Int64 timeToLive);

        /// <summary>
        /// Written through ref as a signed Int64.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetExpiration")]
        internal static extern ReturnCode MessageGetExpiration(IntPtr opaqueMsg, ref Int64 expiration);

        /// <summary>
        /// Takes the same Int64 width that MessageGetExpiration writes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetExpiration")]
        internal static extern ReturnCode MessageSetExpiration(IntPtr opaqueMsg, Int64 expiration);

        /// <summary>
        /// Returns a raw Int32 rather than a bool.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageIsDMQEligible")]
        internal static extern Int32 MessageIsDMQEligible(IntPtr opaqueMsg);

        /// <summary>
        /// dmqEligible is marshalled as a 4-byte int.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetDMQEligible")]
        internal static extern ReturnCode MessageSetDMQEligible(IntPtr opaqueMsg, [MarshalAs(UnmanagedType.Bool)] bool dmqEligible);

        /// <summary>
        /// Returns a raw Int32 rather than a bool.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageIsElidingEligible")]
        internal static extern Int32 MessageIsElidingEligible(IntPtr opaqueMsg);

        /// <summary>
        /// elidingEligible is marshalled as a 4-byte int.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetElidingEligible")]
        internal static extern ReturnCode MessageSetElidingEligible(IntPtr opaqueMsg, [MarshalAs(UnmanagedType.Bool)] bool elidingEligible);

        /// <summary>
        /// Returns a raw Int32 rather than a bool.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetIsAckImmediately")]
        internal static extern Int32 MessageGetIsAckImmediately(IntPtr opaqueMsg);

        /// <summary>
        /// ackImmediately is marshalled as a 4-byte int.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetAckImmediately")]
        internal static extern ReturnCode MessageSetAckImmediately(IntPtr opaqueMsg, [MarshalAs(UnmanagedType.Bool)] bool ackImmediately);

        /// <summary>
        /// rmid is filled in place through ref. rmidSize must be the struct's marshalled byte size.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetReplicationGroupMessageId")]
        internal static extern ReturnCode MessageGetReplicationGroupMessageId(
            IntPtr opaqueMsg,
            ref ReplicationGroupMessageId_Struct rmid,
            UInt32 rmidSize);

        /// <summary>
        /// Takes the struct by ref but with no size argument, unlike the other id calls.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "RMIDIsValid")]
        internal static extern ReturnCode RMIDIsValid(ref ReplicationGroupMessageId_Struct rmid);

        /// <summary>
        /// rmid and rmidSize follow MessageGetReplicationGroupMessageId. The text goes into buffer,
        /// limited to bufferSize bytes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "RMIDToString")]
        internal static extern ReturnCode RMIDToString(ref ReplicationGroupMessageId_Struct rmid, UInt32 rmidSize, IntPtr buffer, UInt32 bufferSize);

        /// <summary>
        /// rmidString points at native text. The parsed id is written into rmid through ref.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "RMIDFromString")]
        internal static extern ReturnCode RMIDFromString(ref ReplicationGroupMessageId_Struct rmid, UInt32 rmidSize, IntPtr rmidString);

        /// <summary>
        /// The comparison result is written into compare through ref, separate from the ReturnCode.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "RMIDCompare")]
        internal static extern ReturnCode RMIDCompare(
            ref ReplicationGroupMessageId_Struct rmid,
            ref ReplicationGroupMessageId_Struct otherRmid,
            ref Int32 compare);

        // Message tracing

        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageTracingGetTraceId")]
        internal static extern ReturnCode MessageTracingGetTraceId(
            IntPtr opaqueMsg,
            talvoVio_msg_tracing_context_type contextType,
            IntPtr buffer,
            UInt32 bufferSize);

        /// <summary>
        /// traceId must address at least length bytes. contextType crosses as its enum number.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageTracingSetTraceId")]
        internal static extern ReturnCode MessageTracingSetTraceId(
            IntPtr opaqueMsg,
            talvoVio_msg_tracing_context_type contextType,
            IntPtr traceId,
            UInt32 length);

        /// <summary>
        /// Same buffer contract as MessageTracingGetTraceId.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageTracingGetSpanId")]
        internal static extern ReturnCode MessageTracingGetSpanId(
            IntPtr opaqueMsg,
            talvoVio_msg_tracing_context_type contextType,
            IntPtr buffer,
            UInt32 bufferSize);

        /// <summary>
        /// spanId must address at least length bytes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageTracingSetSpanId")]
        internal static extern ReturnCode MessageTracingSetSpanId(
            IntPtr opaqueMsg,
            talvoVio_msg_tracing_context_type contextType,
            IntPtr spanId,
            UInt32 length);

        /// <summary>
        /// sampled is a single byte written through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageTracingIsSampled")]
        internal static extern ReturnCode MessageTracingIsSampled(IntPtr opaqueMsg, talvoVio_msg_tracing_context_type contextType, out byte sampled);

        /// <summary>
        /// sampled crosses as a single byte.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageTracingSetSampled")]
        internal static extern ReturnCode MessageTracingSetSampled(IntPtr opaqueMsg, talvoVio_msg_tracing_context_type contextType, byte sampled);

        /// <summary>
        /// Both the pointer and its UInt64 length come back through out. The length is 64 bits
        /// wide, unlike the UInt32 lengths of the message field calls.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageTracingGetTraceState")]
        internal static extern ReturnCode MessageTracingGetTraceState(
            IntPtr opaqueMsg,
            talvoVio_msg_tracing_context_type contextType,
            out IntPtr traceState,
            out UInt64 traceStateLength);

        /// <summary>
        /// traceState must address at least traceStateLength bytes. The length is UInt64, matching
        /// the getter.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageTracingSetTraceStatePtr")]
        internal static extern ReturnCode MessageTracingSetTraceStatePtr(
            IntPtr opaqueMsg,
            talvoVio_msg_tracing_context_type contextType,
            IntPtr traceState,
            UInt64 traceStateLength);

        /// <summary>
        /// baggage is by ref and baggageLength by out; both are written by the native side.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageTracingGetBaggage")]
        internal static extern ReturnCode MessageTracingGetBaggage(IntPtr opaqueMsg, ref IntPtr baggage, out UInt64 baggageLength);

        /// <summary>
        /// Takes only a pointer, with no length argument, unlike MessageTracingSetTraceStatePtr.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageTracingSetBaggage")]
        internal static extern ReturnCode MessageTracingSetBaggage(IntPtr opaqueMsg, IntPtr baggage);

        /// <summary>
        /// Only the message handle crosses.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageTracingDeleteBaggage")]
        internal static extern ReturnCode MessageTracingDeleteBaggage(IntPtr opaqueMsg);

        // Structured data: message level

        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetUserPropertyMap")]
        internal static extern ReturnCode MessageGetUserPropertyMap(IntPtr opaqueMsg, ref IntPtr opaqueMap);

        /// <summary>
        /// opaqueMap is by ref, so the native side writes the new map handle into the caller's
        /// variable. expectedSize is a UInt32 hint passed as it stands.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageCreateUserPropertyMap")]
        internal static extern ReturnCode MessageCreateUserPropertyMap(IntPtr opaqueMsg, ref IntPtr opaqueMap, UInt32 expectedSize);

        /// <summary>
        /// Both handles go by value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetUserPropertyMap")]
        internal static extern ReturnCode MessageSetUserPropertyMap(IntPtr opaqueMsg, IntPtr opaqueMap);

        /// <summary>
        /// field is filled in place. fieldSize must be the SDTField_Struct marshalled size.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetBinaryAttachmentField")]
        internal static extern ReturnCode MessageGetBinaryAttachmentField(IntPtr opaqueMsg, ref SDTField_Struct field, UInt32 fieldSize);

        /// <summary>
        /// text is by ref, so a pointer is written into the caller's variable.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageGetBinaryAttachmentString")]
        internal static extern ReturnCode MessageGetBinaryAttachmentString(IntPtr opaqueMsg, ref IntPtr text);

        /// <summary>
        /// text points at native text, with no length argument.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "MessageSetBinaryAttachmentString")]
        internal static extern ReturnCode MessageSetBinaryAttachmentString(IntPtr opaqueMsg, IntPtr text);

        /// <summary>
        /// The new map handle comes back through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTCreateBinaryAttachmentMapInMessage")]
        internal static extern ReturnCode SDTCreateBinaryAttachmentMapInMessage(IntPtr opaqueMsg, out IntPtr opaqueMap, UInt32 expectedSize);

        /// <summary>
        /// The new stream handle comes back through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTCreateBinaryAttachmentStreamInMessage")]
        internal static extern ReturnCode SDTCreateBinaryAttachmentStreamInMessage(IntPtr opaqueMsg, out IntPtr opaqueStream, UInt32 expectedSize);

        /// <summary>
        /// Both handles go by value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTSetBinaryAttachmentContainer")]
        internal static extern ReturnCode SDTSetBinaryAttachmentContainer(IntPtr opaqueMsg, IntPtr opaqueContainer);

        // Structured data: containers

        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTCreateMap")]
        internal static extern ReturnCode SDTCreateMap(out IntPtr opaqueMap, IntPtr buffer, UInt32 bufferSize);

        /// <summary>
        /// Same shape as SDTCreateMap. buffer must address at least bufferSize bytes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTCreateStream")]
        internal static extern ReturnCode SDTCreateStream(out IntPtr opaqueStream, IntPtr buffer, UInt32 bufferSize);

        /// <summary>
        /// The sub-map handle comes back through out. name points at native text.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTOpenSubMap")]
        internal static extern ReturnCode SDTOpenSubMap(IntPtr opaqueContainer, out IntPtr opaqueSubMap, IntPtr name);

        /// <summary>
        /// The sub-stream handle comes back through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTOpenSubStream")]
        internal static extern ReturnCode SDTOpenSubStream(IntPtr opaqueContainer, out IntPtr opaqueSubStream, IntPtr name);

        /// <summary>
        /// Same shape as SDTOpenSubMap.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetSubMap")]
        internal static extern ReturnCode SDTGetSubMap(IntPtr opaqueContainer, out IntPtr opaqueSubMap, IntPtr name);

        /// <summary>
        /// Same shape as SDTOpenSubStream.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetSubStream")]
        internal static extern ReturnCode SDTGetSubStream(IntPtr opaqueContainer, out IntPtr opaqueSubStream, IntPtr name);

        /// <summary>
        /// Takes the container handle by ref, so the native side can write into the caller's
        /// variable.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTCloseContainer")]
        internal static extern ReturnCode SDTCloseContainer(ref IntPtr opaqueContainer);

        /// <summary>
        /// The handle goes by value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTRewindContainer")]
        internal static extern ReturnCode SDTRewindContainer(IntPtr opaqueContainer);

        /// <summary>
        /// Returns a raw Int32 rather than a bool or ReturnCode.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTContainerHasNext")]
        internal static extern Int32 SDTContainerHasNext(IntPtr opaqueContainer);

        /// <summary>
        /// field is filled in place. The field's name pointer is written into the caller's variable
        /// through ref.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetNextField")]
        internal static extern ReturnCode SDTGetNextField(IntPtr opaqueContainer, ref SDTField_Struct field, UInt32 fieldSize, ref IntPtr name);

        /// <summary>
        /// name is an input pointer here, unlike SDTGetNextField.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetFieldByName")]
        internal static extern ReturnCode SDTGetFieldByName(IntPtr opaqueContainer, ref SDTField_Struct field, UInt32 fieldSize, IntPtr name);

        /// <summary>
        /// name points at native text.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTDeleteField")]
        internal static extern ReturnCode SDTDeleteField(IntPtr opaqueContainer, IntPtr name);

        /// <summary>
        /// The value is a single byte written through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetBoolean")]
        internal static extern ReturnCode SDTGetBoolean(IntPtr opaqueContainer, out byte value, IntPtr name);

        /// <summary>
        /// Single unsigned byte through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetUint8")]
        internal static extern ReturnCode SDTGetUint8(IntPtr opaqueContainer, out byte value, IntPtr name);

        /// <summary>
        /// Single signed byte through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetInt8")]
        internal static extern ReturnCode SDTGetInt8(IntPtr opaqueContainer, out sbyte value, IntPtr name);

        /// <summary>
        /// Unsigned 16-bit value through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetUint16")]
        internal static extern ReturnCode SDTGetUint16(IntPtr opaqueContainer, out UInt16 value, IntPtr name);

        /// <summary>
        /// Signed 16-bit value through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetInt16")]
        internal static extern ReturnCode SDTGetInt16(IntPtr opaqueContainer, out Int16 value, IntPtr name);

        /// <summary>
        /// Unsigned 32-bit value through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetUint32")]
        internal static extern ReturnCode SDTGetUint32(IntPtr opaqueContainer, out UInt32 value, IntPtr name);

        /// <summary>
        /// Signed 32-bit value through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetInt32")]
        internal static extern ReturnCode SDTGetInt32(IntPtr opaqueContainer, out Int32 value, IntPtr name);

        /// <summary>
        /// Unsigned 64-bit value through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetUint64")]
        internal static extern ReturnCode SDTGetUint64(IntPtr opaqueContainer, out UInt64 value, IntPtr name);

        /// <summary>
        /// Signed 64-bit value through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetInt64")]
        internal static extern ReturnCode SDTGetInt64(IntPtr opaqueContainer, out Int64 value, IntPtr name);

        /// <summary>
        /// The character comes back as a 32-bit int through out, not as a C# char.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetIntWChar")]
        internal static extern ReturnCode SDTGetIntWChar(IntPtr opaqueContainer, out Int32 value, IntPtr name);

        /// <summary>
        /// Single-precision value through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetFloat")]
        internal static extern ReturnCode SDTGetFloat(IntPtr opaqueContainer, out float value, IntPtr name);

        /// <summary>
        /// Double-precision value through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetDouble")]
        internal static extern ReturnCode SDTGetDouble(IntPtr opaqueContainer, out double value, IntPtr name);

        /// <summary>
        /// Only a pointer to the text comes back through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetStringPtr")]
        internal static extern ReturnCode SDTGetStringPtr(IntPtr opaqueContainer, out IntPtr value, IntPtr name);

        /// <summary>
        /// Pointer and length both come back through out.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetByteArrayPtr")]
        internal static extern ReturnCode SDTGetByteArrayPtr(IntPtr opaqueContainer, out IntPtr value, out UInt32 length, IntPtr name);

        /// <summary>
        /// Same shape as SDTGetByteArrayPtr.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetSmfPtr")]
        internal static extern ReturnCode SDTGetSmfPtr(IntPtr opaqueContainer, out IntPtr value, out UInt32 length, IntPtr name);

        /// <summary>
        /// destination is filled in place. destinationSize must be the DestinationStruct marshalled
        /// size.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetDestination")]
        internal static extern ReturnCode SDTGetDestination(
            IntPtr opaqueContainer,
            ref DestinationStruct destination,
            UInt32 destinationSize,
            IntPtr name);

        /// <summary>
        /// No value crosses; the ReturnCode carries the result.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTGetNull")]
        internal static extern ReturnCode SDTGetNull(IntPtr opaqueContainer, IntPtr name);

        /// <summary>
        /// The boolean crosses as a single byte.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddBoolean")]
        internal static extern ReturnCode SDTAddBoolean(IntPtr opaqueContainer, byte value, IntPtr name);

        /// <summary>
        /// Unsigned byte value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddUint8")]
        internal static extern ReturnCode SDTAddUint8(IntPtr opaqueContainer, byte value, IntPtr name);

        /// <summary>
        /// Signed byte value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddInt8")]
        internal static extern ReturnCode SDTAddInt8(IntPtr opaqueContainer, sbyte value, IntPtr name);

        /// <summary>
        /// Unsigned 16-bit value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddUint16")]
        internal static extern ReturnCode SDTAddUint16(IntPtr opaqueContainer, UInt16 value, IntPtr name);

        /// <summary>
        /// Signed 16-bit value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddInt16")]
        internal static extern ReturnCode SDTAddInt16(IntPtr opaqueContainer, Int16 value, IntPtr name);

        /// <summary>
        /// Unsigned 32-bit value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddUint32")]
        internal static extern ReturnCode SDTAddUint32(IntPtr opaqueContainer, UInt32 value, IntPtr name);

        /// <summary>
        /// Signed 32-bit value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddInt32")]
        internal static extern ReturnCode SDTAddInt32(IntPtr opaqueContainer, Int32 value, IntPtr name);

        /// <summary>
        /// Unsigned 64-bit value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddUint64")]
        internal static extern ReturnCode SDTAddUint64(IntPtr opaqueContainer, UInt64 value, IntPtr name);

        /// <summary>
        /// Signed 64-bit value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddInt64")]
        internal static extern ReturnCode SDTAddInt64(IntPtr opaqueContainer, Int64 value, IntPtr name);

        /// <summary>
        /// The character goes as a 32-bit int, matching SDTGetIntWChar.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddWChar")]
        internal static extern ReturnCode SDTAddWChar(IntPtr opaqueContainer, Int32 value, IntPtr name);

        /// <summary>
        /// Single-precision value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddFloat")]
        internal static extern ReturnCode SDTAddFloat(IntPtr opaqueContainer, float value, IntPtr name);

        /// <summary>
        /// Double-precision value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddDouble")]
        internal static extern ReturnCode SDTAddDouble(IntPtr opaqueContainer, double value, IntPtr name);

        /// <summary>
        /// value points at native text, with no length argument.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddString")]
        internal static extern ReturnCode SDTAddString(IntPtr opaqueContainer, IntPtr value, IntPtr name);

        /// <summary>
        /// value must address at least length bytes.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddByteArray")]
        internal static extern ReturnCode SDTAddByteArray(IntPtr opaqueContainer, IntPtr value, UInt32 length, IntPtr name);

        /// <summary>
        /// Same pointer and length contract as SDTAddByteArray.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddSmfMessage")]
        internal static extern ReturnCode SDTAddSmfMessage(IntPtr opaqueContainer, IntPtr value, UInt32 length, IntPtr name);

        /// <summary>
        /// Same pointer and length contract as SDTAddByteArray.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddUnknownField")]
        internal static extern ReturnCode SDTAddUnknownField(IntPtr opaqueContainer, IntPtr value, UInt32 length, IntPtr name);

        /// <summary>
        /// Same struct and size contract as SDTGetDestination.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddDestination")]
        internal static extern ReturnCode SDTAddDestination(
            IntPtr opaqueContainer,
            ref DestinationStruct destination,
            UInt32 destinationSize,
            IntPtr name);

        /// <summary>
        /// Only the container and the name cross.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddNull")]
        internal static extern ReturnCode SDTAddNull(IntPtr opaqueContainer, IntPtr name);

        /// <summary>
        /// Both container handles go by value.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDTAddContainer")]
        internal static extern ReturnCode SDTAddContainer(IntPtr opaqueContainer, IntPtr opaqueSubContainer, IntPtr name);

        // Cache

        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SolcacheCreateSession")]
        internal static extern ReturnCode SolcacheCreateSession(
            [MarshalAs(UnmanagedType.LPArray)] IntPtr[] props,
            IntPtr opaqueSession,
            out IntPtr opaqueCacheSession);

        /// <summary>
        /// Takes the cache session handle by ref, like the other destroy calls.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SolcacheDestroySession")]
        internal static extern ReturnCode SolcacheDestroySession(ref IntPtr opaqueCacheSession);

        /// <summary>
        /// The callback's eventInfo is valid only during each call;
        /// CustomMarshaller.getCacheRequestEvent copies it into event args. That copy casts the
        /// UInt64 request id to long. The delegate must stay reachable until the request's last
        /// event. flags and flags2 are raw UInt32 values.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SolcacheSendCacheRequest")]
        internal static extern ReturnCode SolcacheSendCacheRequest(
            IntPtr opaqueCacheSession,
            IntPtr topic,
            UInt64 cacheRequestId,
            SolCacheEventCallbackFunc callback,
            IntPtr user,
            UInt32 flags,
            UInt32 flags2);

        /// <summary>
        /// As SolcacheSendCacheRequest, plus a signed Int64 start and end sequence number.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SolcacheSendCacheRequestSequence")]
        internal static extern ReturnCode SolcacheSendCacheRequestSequence(
            IntPtr opaqueCacheSession,
            IntPtr topic,
            UInt64 cacheRequestId,
            SolCacheEventCallbackFunc callback,
            IntPtr user,
            UInt32 flags,
            UInt32 flags2,
            Int64 startSequenceNumber,
            Int64 endSequenceNumber);

        /// <summary>
        /// Only the cache session handle crosses.
        /// </summary>
        [DllImport(LIBRARY, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SolcacheCancelCacheRequests")]
        internal static extern ReturnCode SolcacheCancelCacheRequests(IntPtr opaqueCacheSession);
    }
}
