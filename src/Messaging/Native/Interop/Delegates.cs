using System;
using System.Runtime.InteropServices;

namespace BrireRen.Talvovio.Messaging.Native.Interop
{
    // Callbacks the native side calls. The managed side keeps every delegate it hands over alive
    // for as long as the native side may call it.

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate RxMsgCallbackReturnCode SessionRxMsgCallback(IntPtr opaqueSession, IntPtr opaqueMsg, IntPtr user);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate RxMsgCallbackReturnCode FlowRxMsgCallback(IntPtr opaqueFlow, IntPtr opaqueMsg, IntPtr user);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void SessionEventCallback(IntPtr opaqueSession, ref Session_EventCallbackInfo eventInfo, IntPtr user);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void FlowEventCallback(IntPtr opaqueFlow, ref Flow_EventCallbackInfo eventInfo, IntPtr user);

    /// <summary>
    /// Called once, when the session is destroyed, after its last dispatch callback.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void SessionTopicDispatchDestroyCallback(IntPtr opaqueSession);

    /// <summary>
    /// Called once, when the flow is destroyed, after its last dispatch callback.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void FlowTopicDispatchDestroyCallback(IntPtr opaqueFlow);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void Context_Timer_Callback(IntPtr opaqueContext, IntPtr user);

    /// <summary>
    /// eventInfo points at a CacheEventCallbackInfo that is valid during the call only.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void SolCacheEventCallbackFunc(IntPtr opaqueSession, IntPtr eventInfo, IntPtr user);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LogCallbackHandler(ref LogCallbackInfo logInfo, IntPtr user);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ReturnCode Context_RegFdFunc(IntPtr user_p, Int32 fd, UInt32 events, IntPtr callback_p, IntPtr callbackUser_p);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ReturnCode Context_UnregFdFunc(IntPtr user_p, Int32 fd, UInt32 events);
}
