/*
 * Adapts calls from the managed messaging layer to the native library behind NativeAPI, grouped
 * into flow, session, transacted session, context, client, message, structured data (SDT), cache
 * and tracing wrappers. Most wrappers pass opaque IntPtr handles through unchanged and return the
 * native ReturnCode as is. They turn any exception raised along the way into a FatalErrorException
 * through HandleInteropException, so a return code reports a native failure and an exception means
 * the interop call itself broke. Managed strings are copied into UTF-8 unmanaged memory that a
 * finally block frees after the call, byte arrays are pinned or copied for a single call, and a
 * null managed value usually selects the native delete entry point instead of set. Strings of
 * unknown length come back through GetStringPropertyWithRetry, which grows a scratch buffer, and
 * two converters turn native property strings into typed session and flow values.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using BrireRen.Talvovio;
using BrireRen.Talvovio.Messaging.Native.Interop;
using BrireRen.Talvovio.Messaging.SDT;
using BrireRen.Talvovio.Messaging;
using BrireRen.Talvovio.Messaging.Impl;
using BrireRen.Talvovio.Messaging.Cache;
using BrireRen.Talvovio.Messaging.Cache.Impl;
using BrireRen.Talvovio.Utils.Logger;
using BrireRen.Talvovio.Utils.Types;
using System.Diagnostics;

namespace BrireRen.Talvovio.Messaging.Native
{
    /// <summary>
    /// Holds no instance state and every member is static. The only shared fields are the logger, a
    /// cached struct Type and a reusable empty byte array, and no method here writes to any of them
    /// after type initialization.
    /// </summary>
    internal class MAdapter
    {
        /// <summary>
        /// Sequence-number range for a cache request. When an instance reaches
        /// MCacheSessionSendRequest, the sequence variant of the native request is used and both
        /// fields are forwarded; when null is passed, the plain request is sent and no range
        /// applies.
        /// </summary>
        internal class CacheRequestOptions
        {
            /// <summary>
            /// First sequence number of the requested range, forwarded unchanged as an Int64 to the
            /// native sequence request.
            /// </summary>
            public Int64 startSeqNumber;
            /// <summary>
            /// Last sequence number of the range. Nothing in this class relates it to
            /// startSeqNumber, so any rule about their order is left to the native call.
            /// </summary>
            public Int64 endSeqNumber;
        };

        //--------------------------------------------------------------
        // Constants

        // Initial buffer size for string property retrieval
        private const int MIN_STRING_SIZE = 1024;

        // Hard limit for string properties (128KB) to prevent unbounded memory allocation
        // Properties that exceed this limit will cause an exception
        private const int MAX_STRING_SIZE = 131072;

        //--------------------------------------------------------------

        private static System.Exception HandleInteropException(Exception ex)
        {
            // Builds the single exception type the wrappers throw. It captures the current stack,
            // writes the original stack trace to standard error, logs the message with the
            // exception when error logging is on, and returns a FatalErrorException rather than
            // throwing it. Callers therefore write "throw HandleInteropException(ex)", which lets
            // the compiler see that the catch block never falls through.
            StackTrace st = new StackTrace();

            // Frame 0 is this method and frame 1 is the wrapper whose catch block called it, so
            // frame 2 names the code that called the wrapper. For example, an exception inside
            // MFlowStart called from a method Start gives "In method: Start". JIT inlining can
            // shift which method lands in that slot.
            String msg = "Error encountered in interop adapter " + ex.Message + " In method: " + st.GetFrame(2).GetMethod().Name;

            // Written unconditionally, whatever the logger's level, so the failure at the native
            // boundary still appears when logging is not configured.
            Console.Error.WriteLine(ex.StackTrace);

            // Also log the error
            if (logger.IsErrorEnabled)
            {
                logger.ErrorException(msg, ex);
            }

            // The original exception becomes the inner exception, so a caller catching
            // FatalErrorException can still inspect its real type, for example the
            // OperationErrorException thrown when a string property exceeds the buffer cap.
            return new FatalErrorException(msg, ex);
        }

        /// <summary>
        /// Native boolean properties arrive as text, and only this exact value counts as enabled.
        /// </summary>
        private static readonly String SDK_ENABLE_VALUE = "1";
        /// <summary>
        /// Uses ordinal string equality: "1" gives true, and every other string, including "0",
        /// "true" or " 1", gives false. A null value throws NullReferenceException because Equals
        /// is called on it, so callers that might hold null must check first, as
        /// FlowInternalPropertyToObject does.
        /// </summary>
        internal static bool SdkStringToBool(string value)
        {
            if (value.Equals(SDK_ENABLE_VALUE))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// One logger shared by all the static methods. Most log calls below first test the level
        /// flag, so the interpolated message text is built only when that level is enabled.
        /// </summary>
        private static ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(MAdapter));

        /// <summary>
        /// Handed to Marshal.PtrToStructure in MGetLastError to copy the native error record into a
        /// managed struct.
        /// </summary>
        private static Type SDKErrorInfoStructType = typeof(SDKErrorInfoStruct);
        /// <summary>
        /// A shared zero-length array that the payload setters substitute for null. Under the C#
        /// rules, fixed over an empty array yields a zero address, so the native side receives
        /// IntPtr.Zero with length 0. Nothing writes to it, so one instance serves every caller.
        /// </summary>
        private static byte[] EMPTY_BYTE_ARRAY = new byte[] { };
        /// <summary>
        /// Reads a native string whose length is not known in advance. The delegate gets a freshly
        /// allocated buffer and its byte size, and the size doubles from MIN_STRING_SIZE until the
        /// text fits or maxSize is passed. With the defaults the sizes are 1024, 2048, 4096, 8192,
        /// 16384, 32768, 65536 and 131072 bytes, so there are at most eight native calls. A FAIL
        /// code or a full buffer moves on to the next size, any other non-OK code returns at once,
        /// and going past the cap throws. Any side effect of the delegate repeats on each attempt.
        /// </summary>
        private static ReturnCode GetStringPropertyWithRetry(Func<IntPtr, uint, ReturnCode> getNativeProperty, out string propertyValue, int maxSize = MAX_STRING_SIZE)  // 128KB
        {
            // Only MIN_STRING_SIZE times a power of two is ever tried. If a caller passes a
            // maxSize below this starting value, the loop body never runs and the method throws at
            // once with zero retries.
            int bufferSize = MIN_STRING_SIZE;
            // Assigned first so that the out parameter is definitely set on every exit, including
            // the throw at the end.
            propertyValue = null;
            // Counts the passes that moved on to a larger buffer, whether because of FAIL or a
            // full buffer. It feeds only the log messages and the exception text and has no effect
            // on the control flow.
            int retryCount = 0;

            // Try with progressively larger buffers up to 128KB max
            for (; bufferSize <= maxSize; bufferSize *= 2)
            {
                // Reset at the start of each pass so the finally block frees only the memory this
                // pass allocated. If AllocHGlobal itself throws, the pointer stays zero and
                // nothing is freed.
                IntPtr bufferPtr = IntPtr.Zero;
                try
                {
                    // Allocate buffer for this attempt
                    bufferPtr = Marshal.AllocHGlobal(bufferSize);

                    // Call native API
                    ReturnCode rc = getNativeProperty(bufferPtr, (uint)bufferSize);

                    // API returns FAIL for buffer overflow, retry with a larger buffer
                    if (rc == ReturnCode.TALVOVIO_FAIL && bufferSize < maxSize)
                    {
                        retryCount++;
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"Native API returned FAIL for buffer size {bufferSize}, retrying with larger buffer (attempt {retryCount})");
                        }
                        // The continue still runs the finally block, so this pass's buffer is
                        // freed before the next, doubled allocation. FAIL counts as "buffer too
                        // small" only below maxSize. At the cap, the same FAIL falls through to
                        // the non-OK check below and is returned to the caller instead of causing
                        // a throw.
                        continue;
                    }

                    // Non-FAIL non-OK errors: return with null value
                    if (rc != ReturnCode.TALVOVIO_OK)
                    {
                        if (logger.IsDebugEnabled)
                        {
                            logger.Debug($"Native API returned non-retriable error: {rc} for buffer size {bufferSize}");
                        }
                        // Returned without decoding the buffer, so the caller sees the native code
                        // and must check it before relying on propertyValue.
                        return rc;
                    }

                    // Convert to string
                    propertyValue = Utilities.PtrToStringUTF8(bufferPtr);
                    // The length test that follows treats a string of bufferSize - 1 or more
                    // characters as possibly cut off. For a 1024-byte buffer, a 1022-character
                    // result is accepted, while a 1023-character result leads to a second attempt
                    // with 2048 bytes.
                    int actualLength = propertyValue.Length;

                    // Success check: length < bufferSize - 1
                    if (actualLength < bufferSize - 1)
                    {
                        // Logs only when a larger buffer was actually needed, so the usual
                        // first-try success writes nothing.
                        if (logger.IsDebugEnabled && retryCount > 0)
                        {
                            logger.Debug($"Property retrieved successfully with buffer size {bufferSize} after {retryCount} retries");
                        }
                        // propertyValue already holds the decoded string at this point, and the
                        // finally block still frees the buffer after the return.
                        return ReturnCode.TALVOVIO_OK;
                    }

                    // Buffer filled completely, need larger buffer
                    retryCount++;
                    // A full buffer is not an error. Control goes through the finally block and
                    // then to the loop's doubling step, which retries with twice the size or ends
                    // the loop at the cap.
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug($"Buffer size {bufferSize} filled completely (string length: {actualLength}), retrying with larger buffer (attempt {retryCount})");
                    }
                }
                finally
                {
                    // Always free buffer before next iteration or return
                    if (bufferPtr != IntPtr.Zero)
                    {
                        // Runs on every exit from a pass: continue, return, the full-buffer
                        // fall-through, or an exception from the delegate or the UTF-8 decode.
                        Marshal.FreeHGlobal(bufferPtr);
                    }
                }
            }

            // Exceeded maximum buffer size - throw exception
            string exceptionMsg = $"Property value exceeds maximum buffer size of {maxSize} bytes after {retryCount} retries";
            if (logger.IsErrorEnabled)
            {
                logger.Error(exceptionMsg);
            }
            // Reached only when the last size tried still failed below maxSize or came back full.
            // With maxSize 3000 the sizes are 1024 and 2048. A FAIL at 2048 continues because 2048
            // < 3000, the next size of 4096 ends the loop, and this throw follows. The calling
            // wrappers catch it and pass it through HandleInteropException, so their callers see
            // it as the inner exception of a FatalErrorException.
            throw new OperationErrorException(ReturnCode.TALVOVIO_FAIL, exceptionMsg);
        }


        //--------------------------------------------------------------
        // Session Property handling
        //--------------------------------------------------------------
        internal static object SessionPropertyToObject(SessionProperties.PROPERTY property, String value)
        {
            // Turns a native session property string into the managed type callers expect, chosen
            // by property. The result is the string as is, an Int32 from Convert.ToInt32, a bool
            // where only "1" is true, or a nullable enum parsed by CustomMarshaller. Unlisted
            // properties fall out of the switch and return null, and so does a failed enum parse,
            // so a null result alone does not say which happened. Parse exceptions from Convert
            // are not caught here.
            switch (property)
            {
                case (SessionProperties.PROPERTY.UserName):
                case (SessionProperties.PROPERTY.Password):
                case (SessionProperties.PROPERTY.ClientName):
                case (SessionProperties.PROPERTY.Host):
                case (SessionProperties.PROPERTY.ClientDescription):
                case (SessionProperties.PROPERTY.BindIP):
                case (SessionProperties.PROPERTY.VPNName):
                case (SessionProperties.PROPERTY.VPNNameInUse):
                case (SessionProperties.PROPERTY.UserIdentification):
                case (SessionProperties.PROPERTY.P2PInboxInUse):
                case (SessionProperties.PROPERTY.VirtualRouterName):
                case (SessionProperties.PROPERTY.SSLProtocol):
                case (SessionProperties.PROPERTY.SSLExcludedProtocols):
                case (SessionProperties.PROPERTY.SSLCipherSuites):
                case (SessionProperties.PROPERTY.SSLTrustStoreDir):
                case (SessionProperties.PROPERTY.SSLTrustedCommonNameList):
                case (SessionProperties.PROPERTY.SSLClientCertificateFile):
                case (SessionProperties.PROPERTY.SSLClientPrivateKeyFile):
                case (SessionProperties.PROPERTY.SSLClientPrivateKeyFilePassword):
                case (SessionProperties.PROPERTY.KRBServiceName):
                case (SessionProperties.PROPERTY.SSLConnectionDowngradeTo):
                case (SessionProperties.PROPERTY.OAuth2AccessToken):
                case (SessionProperties.PROPERTY.OAuth2IssuerIdentifier):
                case (SessionProperties.PROPERTY.OidcIdToken):
                case (SessionProperties.PROPERTY.MinimumTlsProtocolVersion):
                case (SessionProperties.PROPERTY.MaximumTlsProtocolVersion):
                    {
                        // Returned unchanged, so a null input gives null for these properties.
                        return value; // string
                    }
                case (SessionProperties.PROPERTY.Port):
                case (SessionProperties.PROPERTY.SdkBufferSize):
                case (SessionProperties.PROPERTY.BlockingWriteTimeoutInMsecs):
                case (SessionProperties.PROPERTY.ConnectTimeoutInMsecs):
                case (SessionProperties.PROPERTY.SocketSendBufferSizeInBytes):
                case (SessionProperties.PROPERTY.SocketReceiveBufferSizeInBytes):
                case (SessionProperties.PROPERTY.KeepAliveIntervalInMsecs):
                case (SessionProperties.PROPERTY.KeepAliveIntervalsLimit):
                case (SessionProperties.PROPERTY.MaxFlowsPerSession):
                case (SessionProperties.PROPERTY.ADPublishWindowSize):
                case (SessionProperties.PROPERTY.ADPublishAckTimerInMsecs):
                case (SessionProperties.PROPERTY.SubscribeConfirmTimeoutInMsecs):
                case (SessionProperties.PROPERTY.SubscriberLocalPriority):
                case (SessionProperties.PROPERTY.SubscriberNetworkPriority):
                case (SessionProperties.PROPERTY.CompressionLevel):
                case (SessionProperties.PROPERTY.ConnectRetries):
                case (SessionProperties.PROPERTY.ReconnectRetries):
                case (SessionProperties.PROPERTY.ReconnectRetriesWaitInMsecs):
                case (SessionProperties.PROPERTY.ProvisionTimeoutInMsecs):
                case (SessionProperties.PROPERTY.ConnectRetriesPerHost):
                case (SessionProperties.PROPERTY.ModifyPropertyTimeoutInMsecs):
                case (SessionProperties.PROPERTY.PayloadCompressionLevel):
                    {
                        // Convert.ToInt32 returns 0 for a null string. It throws FormatException
                        // for non-numeric text and OverflowException outside Int32 range: "55555"
                        // gives 55555, but "4294967296" throws.
                        return Convert.ToInt32(value); // Int32
                    }

                case (SessionProperties.PROPERTY.ConnectBlocking):
                case (SessionProperties.PROPERTY.SendBlocking):
                case (SessionProperties.PROPERTY.SubscribeBlocking):
                case (SessionProperties.PROPERTY.IgnoreDuplicateSubscriptionError):
                case (SessionProperties.PROPERTY.TcpNoDelay):
                case (SessionProperties.PROPERTY.ClientMode):
                case (SessionProperties.PROPERTY.BlockWhileConnecting):
                case (SessionProperties.PROPERTY.GenerateReceiveTimestamps):
                case (SessionProperties.PROPERTY.GenerateSendTimestamps):
                case (SessionProperties.PROPERTY.IncludeSenderId):
                case (SessionProperties.PROPERTY.GenerateSequenceNumber):
                case (SessionProperties.PROPERTY.ReapplySubscriptions):
                case (SessionProperties.PROPERTY.TopicDispatch):
                case (SessionProperties.PROPERTY.CalculateMessageExpiration):
                case (SessionProperties.PROPERTY.NoLocal):
                case (SessionProperties.PROPERTY.SSLValidateCertificate):
                case (SessionProperties.PROPERTY.SSLValidateCertificateDate):
                case (SessionProperties.PROPERTY.SSLValidateCertificateHost):
                case (SessionProperties.PROPERTY.GdWithWebTransport):
                    {
                        // No null check comes before this branch, so a null value reaches
                        // SdkStringToBool and throws NullReferenceException there.
                        return MAdapter.SdkStringToBool(value); // bool
                    }
                case (SessionProperties.PROPERTY.AckEventMode):
                    {
                        SessionProperties.AckMode? ackmode;
                        if (!CustomMarshaller.ToCSCSMPEnum(value, out ackmode))
                        {
                            // A failed parse returns a null nullable, which boxes to a plain null
                            // object reference for the caller.
                            return default(SessionProperties.AckMode?);
                        }
                        else
                        {
                            return ackmode;
                        }
                    }
                case (SessionProperties.PROPERTY.AuthenticationScheme):
                    {
                        AuthenticationSchemes? authscheme;
                        if (!CustomMarshaller.ToCSCSMPEnum(value, out authscheme))
                        {
                            return default(AuthenticationSchemes?);
                        }
                        else
                        {
                            return authscheme;
                        }
                    }
                // Parsed in the same way as the two enum cases above. The type of the out variable
                // alone picks which enum the parse targets.
                case (SessionProperties.PROPERTY.GdReconnectFailAction):
                    {
                        SessionProperties.GuaranteedDeliveryReconnectFailAction? gdRcnnFailAction;
                        if (!CustomMarshaller.ToCSCSMPEnum(value, out gdRcnnFailAction))
                        {
                            return default(SessionProperties.GuaranteedDeliveryReconnectFailAction?);
                        }
                        else
                        {
                            return gdRcnnFailAction;
                        }
                    }

            }

            // Reached for every property without a case above. A property added to
            // SessionProperties without a matching case therefore reads back as null.
            return null;
        }

        //--------------------------------------------------------------
        // Flow Property handling
        //--------------------------------------------------------------
        internal static object FlowInternalPropertyToObject(FlowProperties.CSDKPROPERTY property, String value)
        {
            // Counterpart of SessionPropertyToObject for flow and endpoint properties, written as
            // a chain of equality tests in which the first match returns. Integers go through
            // Convert.ToInt32, flags through SdkStringToBool, and names, topics and selectors stay
            // strings. Most enums go through Utilities.ToEnum; the endpoint permission instead is
            // looked up by position in a value table. A null input or an unlisted property gives
            // null.
            if (value == null)
            {
                // Logged at Info without a level check, so every null read writes a line.
                // Returning early also keeps the bool branches from calling Equals on a null
                // string.
                logger.Info($"In FlowInternalPropertyToObject, for property {property} value is null");
                return null;
            }

            if (property == FlowProperties.CSDKPROPERTY.FLOW_ACK_THRESHOLD)
            {
                // FLOW_ACK_THRESHOLD and FLOW_ACK_TIMER_MS both become Int32: "60" gives 60, while
                // non-numeric text throws FormatException to the caller, since nothing here
                // catches it.
                return Convert.ToInt32(value);  // Int32
            }
            if (property == FlowProperties.CSDKPROPERTY.FLOW_ACK_TIMER_MS)
            {
                return Convert.ToInt32(value);  // Int32
            }
            if (property == FlowProperties.CSDKPROPERTY.FLOW_AUTOACK)
            {
                return MAdapter.SdkStringToBool(value); // bool
            }

            if (property == FlowProperties.CSDKPROPERTY.FLOW_ACTIVE_FLOW_IND)
            {
                return MAdapter.SdkStringToBool(value); // bool
            }

            if (property == FlowProperties.CSDKPROPERTY.FLOW_BIND_ENTITY_DURABLE)
            {
                return MAdapter.SdkStringToBool(value); // bool
            }

            if (property == FlowProperties.CSDKPROPERTY.FLOW_BIND_ENTITY_ID)
            {
                // No Enum.IsDefined check follows, unlike the endpoint permission branch below, so
                // the result is whatever Utilities.ToEnum produces for this text.
                return Utilities.ToEnum<FlowProperties.BIND_ENTITY>(value);
            }

            if (property == FlowProperties.CSDKPROPERTY.FLOW_BIND_NAME)
            {
                return value;
            }

            if (property == FlowProperties.CSDKPROPERTY.FLOW_BIND_TIMEOUT_MS)
            {
                return Convert.ToInt32(value);
            }

            if (property == FlowProperties.CSDKPROPERTY.FLOW_MAX_BIND_TRIES)
            {
                return Convert.ToInt32(value);
            }

            if (property == FlowProperties.CSDKPROPERTY.FLOW_TOPIC)
            {
                return value;
            }

            if (property == FlowProperties.CSDKPROPERTY.FLOW_WINDOWSIZE)
            {
                return Convert.ToInt32(value);
            }

            if (property == FlowProperties.CSDKPROPERTY.FLOW_START_STATE)
            {
                return MAdapter.SdkStringToBool(value);
            }

            if (property == FlowProperties.CSDKPROPERTY.FLOW_SELECTOR)
            {
                return value;
            }

            if (property == FlowProperties.CSDKPROPERTY.FLOW_ACKMODE)
            {
                return Utilities.ToEnum<MessageAckMode>(value);
            }

            if (property == FlowProperties.CSDKPROPERTY.ENDPOINT_PERMISSION)
            {
                // The native string is matched by its position in EndpointPermissionToCSDKValues,
                // and that index is handed to Utilities.ToEnum. The table's order must therefore
                // line up with the enum's numeric values: a string at index 2 is converted from
                // the number 2. A string missing from the table gives -1, and the method returns
                // null without logging.
                int index = Array.IndexOf(EndpointProperties.EndpointPermissionToCSDKValues, value);
                if (index != -1)
                {
                    EndpointProperties.EndpointPermission enumValue = Utilities.ToEnum<EndpointProperties.EndpointPermission>(index);
                    // Covers a table entry with no matching enum member: the index is logged and
                    // null is returned, so no out-of-range enum value reaches the caller.
                    if (!Enum.IsDefined(typeof(EndpointProperties.EndpointPermission), enumValue))
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.Error("Failed to convert to EndpointProperties.EndpointPermission " + value);
                        }
                        return null;
                    }

                    return enumValue;
                }
                return null;
            }

            if (property == FlowProperties.CSDKPROPERTY.ENDPOINT_ACCESSTYPE)
            {
                return Utilities.ToEnum<EndpointProperties.EndpointAccessType>(value);
            }

            // Quota and maximum message size share one Int32 conversion. Text outside Int32 range
            // throws OverflowException.
            if (property == FlowProperties.CSDKPROPERTY.ENDPOINT_QUOTA_MB
                || property == FlowProperties.CSDKPROPERTY.ENDPOINT_MAXMSG_SIZE)
            {
                return Convert.ToInt32(value);
            }

            if (property == FlowProperties.CSDKPROPERTY.FLOW_NO_LOCAL)
            {
                return MAdapter.SdkStringToBool(value);
            }
            // An unlisted property gives the same null as a null input.
            return null;
        }

        //---------------------------------------------------------
        // Flow APIs
        //---------------------------------------------------------
        internal static ReturnCode MFlowCreate(IntPtr opaqueSession, IntPtr[] props, out IntPtr opaqueFlow, ref Flow_CreateFuncInfoV2 funcInfo, UInt32 funcInfoSize)
        {
            // The native call takes props first, unlike this wrapper's parameter order. opaqueFlow
            // comes back from the native call, and funcInfo with funcInfoSize describes the
            // callback table passed by reference. This shape (try, forward, catch every exception
            // and rethrow it through HandleInteropException) repeats in most wrappers below.
            try
            {
                return NativeAPI.FlowCreate(props, opaqueSession, out opaqueFlow, ref funcInfo, funcInfoSize);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MFlowStart(IntPtr opaqueFlow)
        {
            try
            {
                // Start and stop only forward the handle. Whether the flow actually changed state
                // is reported through the return code alone.
                return NativeAPI.FlowStart(opaqueFlow);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }
        internal static ReturnCode MFlowStop(IntPtr opaqueFlow)
        {
            try
            {
                return NativeAPI.FlowStop(opaqueFlow);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }
        /// <summary>
        /// The handle is passed by reference, so any value the native destroy writes back into it
        /// reaches the caller's own variable.
        /// </summary>
        internal static ReturnCode MFlowDestroy(ref IntPtr opaqueFlow)
        {
            try
            {
                return NativeAPI.FlowDestroy(ref opaqueFlow);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }
        internal static ReturnCode MFlowSendMessageAck(IntPtr opaqueFlow, Int64 msgId)
        {
            try
            {
                // The Int64 id is reinterpreted as UInt64 for the native signature. Ids that are
                // non-negative as Int64 keep the same number.
                return NativeAPI.FlowSendAck(opaqueFlow, (UInt64)msgId);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        /// <summary>
        /// Call NativeAPI.FlowSettleMsg to Settle a message
        /// </summary>
        /// <param name="opaqueFlow">Pointer to the native flow</param>
        /// <param name="msgId">Id of the message to settle</param>
        /// <param name="outcome">MessageOutcome to Settle the Message to</param>
        /// <returns>returns the return code from the NativeAPI.FlowSettleMsg()</returns>
        internal static ReturnCode MFlowSettleMsg(IntPtr opaqueFlow, Int64 msgId, MessageOutcome outcome)
        {
            try
            {
                // Uses the same id conversion as MFlowSendMessageAck, and the outcome enum is
                // passed through unconverted.
                return NativeAPI.FlowSettleMsg(opaqueFlow, (UInt64)msgId, outcome);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MFlowGetRxStats(IntPtr opaqueFlow, out UInt64[] stats)
        {
            try
            {
                // The array length is the number of Stats_Rx members, and the same length is
                // passed as the capacity, so adding an enum member grows both together. The array
                // goes back to the caller whatever the return code, with zeros in any slot the
                // native call did not fill.
                UInt64[] result = new UInt64[Enum.GetValues(typeof(Stats_Rx)).Length];
                stats = result;
                return NativeAPI.FlowGetRxStats(opaqueFlow, result, (uint)result.Length);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MFlowReceiveMsg(IntPtr opaqueFlow, out IntPtr msg_p, int timeout)
        {
            try
            {
                // The timeout is forwarded as given, and msg_p comes back from the native call.
                // The caller checks the return code before using the message pointer.
                return NativeAPI.FlowReceiveMsg(opaqueFlow, out msg_p, timeout);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MFlowClearStats(IntPtr opaqueFlow)
        {
            try
            {
                return NativeAPI.FlowClearStats(opaqueFlow);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MFlowGetProperty(IntPtr opaqueFlow, string propertyName, out string propertyValue)
        {
            IntPtr propertyNamePtr = IntPtr.Zero;

            try
            {
                int length = 0;
                // The name is converted once and reused by every attempt the retry helper makes.
                // It is freed only in the outer finally, after GetStringPropertyWithRetry has
                // returned or thrown; freeing it sooner would leave later attempts pointing at
                // released memory. length is filled but not read.
                propertyNamePtr = Utilities.StringToHGlobalUTF8(propertyName, out length);

                // The lambda captures opaqueFlow and propertyNamePtr and runs only synchronously
                // inside the helper. An oversize value's OperationErrorException is caught below
                // and rewrapped as FatalErrorException.
                return GetStringPropertyWithRetry(
                    (bufferPtr, bufferSize) => NativeAPI.FlowGetProperty(opaqueFlow, propertyNamePtr, bufferPtr, bufferSize),
                    out propertyValue);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (propertyNamePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(propertyNamePtr);
                }
            }
        }

        /// <summary>
        /// Unlike the wrappers that take managed strings, this one receives the topic and
        /// correlation tag as raw unmanaged pointers, so allocating and freeing them is the
        /// caller's job. Only funcInfo_p is passed by reference.
        /// </summary>
        internal static ReturnCode MFlowTopicUnsubscribeWithDispatch(IntPtr opaqueFlow, UInt32 flags, IntPtr topicSubscriptionStr_p,
            ref Flow_rxMsgDispatchFuncInfo funcInfo_p, IntPtr correlationTag_p)
        {
            try
            {
                return NativeAPI.FlowTopicUnsubscribeWithDispatch(opaqueFlow, flags, topicSubscriptionStr_p, ref funcInfo_p, correlationTag_p);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        /// <summary>
        /// Mirror of the unsubscribe wrapper above, with the same ownership of the pointer
        /// arguments.
        /// </summary>
        internal static ReturnCode MFlowTopicSubscribeWithDispatch(IntPtr opaqueFlow, UInt32 flags, IntPtr topicSubscriptionStr_p,
            ref Flow_rxMsgDispatchFuncInfo funcInfo_p, IntPtr correlationTag_p)
        {
            try
            {
                return NativeAPI.FlowTopicSubscribeWithDispatch(opaqueFlow, flags, topicSubscriptionStr_p, ref funcInfo_p, correlationTag_p);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MFlowRegisterForDispatchTargetDestroy(IntPtr opaqueFlow, ref FlowTopicDispatchDestroyCallback callback_p)
        {
            try
            {
                // callback_p is declared ref, but the native call receives it by value, so nothing
                // the native side does changes the caller's variable. Because the delegate goes to
                // native code, the caller has to keep it referenced while native may invoke it.
                return NativeAPI.FlowRegisterForTopicDispatchDestroy(opaqueFlow, callback_p);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        //---------------------------------------------------------
        // Session APIs
        //---------------------------------------------------------
        internal static ReturnCode MSessionValidateTopic(IntPtr opaqueSession, String topicToValidate)
        {
            IntPtr topicStringPtr = IntPtr.Zero;

            try
            {
                // Here the conversion sits inside the try, so a conversion failure is rewrapped
                // too. The zero check in finally covers a failure that happens before the pointer
                // is assigned.
                topicStringPtr = Utilities.StringToHGlobalUTF8(topicToValidate);
                return NativeAPI.SessionValidateTopic(opaqueSession, topicStringPtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (topicStringPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(topicStringPtr);
                }
            }
        }

        internal static ReturnCode MSessionGetProperty(IntPtr opaqueSession, string propertyName, out string propertyValue)
        {
            IntPtr propertyNamePtr = IntPtr.Zero;

            try
            {
                int length = 0;
                // Same pattern as MFlowGetProperty: one UTF-8 copy of the name is shared by every
                // sized attempt and freed after the helper finishes.
                propertyNamePtr = Utilities.StringToHGlobalUTF8(propertyName, out length);

                return GetStringPropertyWithRetry(
                    (bufferPtr, bufferSize) => NativeAPI.SessionGetProperty(opaqueSession, propertyNamePtr, bufferPtr, bufferSize),
                    out propertyValue);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (propertyNamePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(propertyNamePtr);
                }
            }
        }

        internal static ReturnCode MSessionDestroy(ref IntPtr opaqueSession)
        {
            try
            {
                // By-reference handle, so any value the native destroy writes back lands in the
                // caller's session variable.
                return NativeAPI.SessionDestroy(ref opaqueSession);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionSetClientDescription(IntPtr opaqueSession, IntPtr[] props)
        {
            try
            {
                // Makes the same ModifyProperties call as MSessionModifyProperty. The two wrappers
                // differ only in name, so the contents of props decide which properties change.
                return NativeAPI.ModifyProperties(opaqueSession, props);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionModifyProperty(IntPtr opaqueSession, IntPtr[] props)
        {
            try
            {
                return NativeAPI.ModifyProperties(opaqueSession, props);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionModifyClientInfo(IntPtr opaqueSession, IntPtr[] props, Int32 flags, IntPtr correlationTag_p)
        {
            try
            {
                // flags arrives as Int32 and is cast to UInt32. Under unchecked arithmetic the bit
                // pattern, including the top bit, passes through unchanged.
                return NativeAPI.ModifyClientInfo(opaqueSession, props, (UInt32)flags, correlationTag_p);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionCreate(IntPtr opaqueContext, IntPtr[] props, out IntPtr opaqueSession, ref Session_CreateFuncInfoV2 funcInfo, uint funcInfoSize, ref MarshalledSecureSessionTLSInfo tlsInfo)
        {
            try
            {
                // Flattens the TLS material into separate native arguments. The chain certificate
                // count is the length of ChainCertificateBuffers, or 0 when that array is null, so
                // two chain buffers give 2 and none gives 0. The trusted-root count is
                // TrustedRootBufferCount as stored, and nothing here writes to tlsInfo.
                return NativeAPI.SessionCreate(
                                                    props,
                                                    opaqueContext,
                                                    out opaqueSession,
                                                    ref funcInfo,
                                                    funcInfoSize,
                                                    tlsInfo.ChainCertificateBuffers,
                                                    tlsInfo.ChainCertificateBufferSizes,
                                                    (uint)(tlsInfo.ChainCertificateBuffers?.Length ?? 0),
                                                    tlsInfo.PKeyType,
                                                    tlsInfo.PKeyBuffer,
                                                    tlsInfo.PKeyLength,
                                                    tlsInfo.TrustRootBuffers,
                                                    tlsInfo.TrustedRootBufferSizes,
                                                    tlsInfo.TrustedRootBufferCount);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionTopicSubscribeWithDispatch(IntPtr opaqueSession, UInt32 flags, IntPtr topicSubscriptionStr_p,
            ref Session_rxMsgDispatchFuncInfo funcInfo_p, IntPtr correlationTag_p)
        {
            try
            {
                // Session-level twin of the flow dispatch subscribe. The topic and tag pointers
                // remain owned by the caller.
                return NativeAPI.SessionTopicSubscribeWithDispatch(opaqueSession, flags, topicSubscriptionStr_p, ref funcInfo_p, correlationTag_p);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionTopicUnsubscribeWithDispatch(IntPtr opaqueSession, UInt32 flags, IntPtr topicSubscriptionStr_p,
            ref Session_rxMsgDispatchFuncInfo funcInfo_p, IntPtr correlationTag_p)
        {
            try
            {
                return NativeAPI.SessionTopicUnsubscribeWithDispatch(opaqueSession, flags, topicSubscriptionStr_p, ref funcInfo_p, correlationTag_p);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionRegisterForDispatchTargetDestroy(IntPtr opaqueSession, ref SessionTopicDispatchDestroyCallback callback_p)
        {
            try
            {
                // Same by-value pass of the ref delegate as the flow variant, with the same need
                // to keep the delegate referenced.
                return NativeAPI.SessionRegisterForTopicDispatchDestroy(opaqueSession, callback_p);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionEndpointSubscribe(IntPtr[] props, IntPtr opaqueSession, UInt32 flags, IntPtr topicSubscriptionStr_p, IntPtr correlationTag_p)
        {
            try
            {
                // props is the first native argument here as well, and the topic and correlation
                // pointers belong to the caller.
                return NativeAPI.SessionTopicSubscribeToEndpoint(props, opaqueSession, flags, topicSubscriptionStr_p, correlationTag_p);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionEndpointUnsubscribe(IntPtr[] props, IntPtr opaqueSession, UInt32 flags, IntPtr topicSubscriptionStr_p, IntPtr correlationTag_p)
        {
            try
            {
                return NativeAPI.SessionTopicUnsubscribeFromEndpoint(props, opaqueSession, flags, topicSubscriptionStr_p, correlationTag_p);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionConnect(IntPtr opaqueSession)
        {
            try
            {
                // Connect and disconnect forward only the handle. Their outcome is carried by the
                // return code, not by an exception.
                return NativeAPI.SessionConnect(opaqueSession);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }
        internal static ReturnCode MSessionDisconnect(IntPtr opaqueSession)
        {
            try
            {
                return NativeAPI.SessionDisconnect(opaqueSession);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionSend(IntPtr opaqueSession, IntPtr opaqueMessage)
        {
            try
            {
                // Uses the V2 send entry point with the session and message handles passed
                // unchanged.
                return NativeAPI.SessionSendV2(opaqueSession, opaqueMessage);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionSendMultiple(IntPtr opaqueSession, IntPtr[] msgsOpaqueReferences, Int32 length, ref uint messagesSent)
        {
            try
            {
                // length says how many leading entries of msgsOpaqueReferences to send.
                // messagesSent is ref, so the count native writes back reaches the caller, who can
                // compare it with length to see how many went out.
                return NativeAPI.SessionSendV2Multiple(opaqueSession, msgsOpaqueReferences, (UInt32)length, ref messagesSent);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionSendRequest(IntPtr opaqueSession, IntPtr opaqueMessage, out IntPtr opaqueReplyMessage, UInt32 timeoutInMsecs)
        {
            try
            {
                // opaqueReplyMessage comes back from the native call, and timeoutInMsecs is
                // forwarded as given.
                return NativeAPI.SessionSendRequest(opaqueSession, opaqueMessage, out opaqueReplyMessage, timeoutInMsecs);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionSendReply(IntPtr opaqueSession, IntPtr opaqueMessage, IntPtr opaqueReplyMessage)
        {
            try
            {
                return NativeAPI.SessionSendReply(opaqueSession, opaqueMessage, opaqueReplyMessage);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }


        internal static ReturnCode MSessionXpeSubscribe(IntPtr opaqueSession, IntPtr xmlSubscription, IntPtr[] namespaces, int isFilter, uint consumerId)
        {
            try
            {
                // The XML subscription, namespaces, filter flag and consumer id are all forwarded
                // without conversion; the unsubscribe wrapper below takes the same arguments.
                return NativeAPI.XmlSubscribe(opaqueSession, xmlSubscription, namespaces, isFilter, consumerId);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionXpeUnSubscribe(IntPtr opaqueSession, IntPtr xmlSubscription, IntPtr[] namespaces, int isFilter, uint consumerId)
        {
            try
            {
                return NativeAPI.XmlUnSubscribe(opaqueSession, xmlSubscription, namespaces, isFilter, consumerId);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionTopicSubscribe(IntPtr opaqueSession, IntPtr topic, int flags)
        {
            try
            {
                // A zero flags value selects the plain subscribe entry point and any other value
                // the extended one that takes flags, so the extended call never receives 0 from
                // here.
                if (flags == 0)
                {
                    return NativeAPI.TopicSubscribe(opaqueSession, topic);
                }
                else
                {
                    return NativeAPI.TopicSubscribeExt(opaqueSession, flags, topic);
                }
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionTopicUnSubscribe(IntPtr opaqueSession, IntPtr topic, int flags)
        {
            try
            {
                // Same split as MSessionTopicSubscribe: 0 uses the plain unsubscribe, and any
                // other value uses the flagged variant.
                if (flags == 0)
                {
                    return NativeAPI.TopicUnSubscribe(opaqueSession, topic);
                }
                else
                {
                    return NativeAPI.TopicUnSubscribeExt(opaqueSession, flags, topic);
                }
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionStartAssuredPublishing(IntPtr opaqueSession)
        {
            try
            {
                return NativeAPI.SessionStartADPublishing(opaqueSession);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionGetRxStats(IntPtr opaqueSession, out UInt64[] stats)
        {
            try
            {
                // Sized by CustomMarshaller.RX_STATS_NUM rather than by an enum count as in
                // MFlowGetRxStats. The same length is passed as the capacity, and the array is
                // returned whatever the code.
                UInt64[] result = new UInt64[CustomMarshaller.RX_STATS_NUM];
                stats = result;
                return NativeAPI.SessionGetRxStats(opaqueSession, result, (uint)result.Length);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionGetTxStats(IntPtr opaqueSession, out UInt64[] stats)
        {
            try
            {
                // Transmit counterpart, sized by TX_STATS_NUM, with the same capacity and return
                // rules.
                UInt64[] result = new UInt64[CustomMarshaller.TX_STATS_NUM];
                stats = result;
                return NativeAPI.SessionGetTxStats(opaqueSession, result, (uint)result.Length);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionClearStats(IntPtr opaqueSession)
        {
            try
            {
                return NativeAPI.SessionClearStats(opaqueSession);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        //---------------------------------------------------------
        // DTE APIs
        //---------------------------------------------------------

        internal static ReturnCode MSessionDTEUnsubscribe(IntPtr opaqueSession, IntPtr dteName, uint correlationTag)
        {
            // correlationTag is a plain uint here rather than a pointer as in the subscribe
            // wrappers, and dteName is an unmanaged string owned by the caller.
            try
            {
                return NativeAPI.SessionDTEUnsubscribe(opaqueSession, dteName, correlationTag);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }
        //---------------------------------------------------------
        // Session Capabilities
        //---------------------------------------------------------

        internal static string Helper_GetCapabilityString(CapabilityType capabilityType)
        {
            // Builds the capability name the native lookup uses from the enum member's name. Seven
            // listed members get the prefix "SESSION_" and every other member gets
            // "SESSION_CAPABILITY_". COMPRESSION gives "SESSION_COMPRESSION", while any other
            // member X gives "SESSION_CAPABILITY_X". Renaming an enum member therefore changes the
            // string sent to native.
            switch (capabilityType)
            {
                case (CapabilityType.COMPRESSION):
                case (CapabilityType.PEER_SOFTWARE_VERSION):
                case (CapabilityType.PEER_SOFTWARE_DATE):
                case (CapabilityType.PEER_ROUTER_NAME):
                case (CapabilityType.PEER_PLATFORM):
                case (CapabilityType.PEER_PORT_SPEED):
                case (CapabilityType.PEER_PORT_TYPE):
                    {
                        return "SESSION_" + capabilityType.ToString();
                    }
            }
            return "SESSION_CAPABILITY_" + capabilityType.ToString();
        }

        internal static bool MSessionIsCapable(IntPtr opaqueSession, CapabilityType capabilityType)
        {
            IntPtr capabilityPtr = IntPtr.Zero;

            try
            {
                // The native result is a bool, so this wrapper cannot tell an unrecognized
                // capability name apart from a capability the session lacks.
                capabilityPtr = Utilities.StringToHGlobalUTF8(Helper_GetCapabilityString(capabilityType));
                return NativeAPI.SessionIsCapable(opaqueSession, capabilityPtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (capabilityPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(capabilityPtr);
                }
            }
        }

        internal static ReturnCode MSessionGetCapability(IntPtr opaqueSession, CapabilityType capabilityType, out ICapability capability)
        {
            IntPtr capabilityPtr = IntPtr.Zero;

            SDTField_Struct result = new SDTField_Struct();
            try
            {
                capabilityPtr = Utilities.StringToHGlobalUTF8(Helper_GetCapabilityString(capabilityType));
                // result is filled by reference along with its marshalled size. Only on OK is it
                // wrapped, first in SDTFieldImpl and then in CapabilityImpl; otherwise capability
                // is null and the code is returned.
                ReturnCode rc = NativeAPI.SessionGetCapability(opaqueSession, capabilityPtr, ref result, (UInt32)Marshal.SizeOf(typeof(SDTField_Struct)));
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    ISDTField field = new SDTFieldImpl(result);
                    capability = new CapabilityImpl(capabilityType, field);
                }
                else
                {
                    capability = null;
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (capabilityPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(capabilityPtr);
                }
            }
        }

        internal static ReturnCode MSessionCreateTemporaryQueueName(IntPtr opaqueSession, out string tempQueueName)
        {
            try
            {
                // No input strings are involved, so no cleanup is needed. Each sized attempt calls
                // the native create function again, so a name longer than the first buffer comes
                // from a second native call rather than from rereading the first.
                return GetStringPropertyWithRetry(
                    (bufferPtr, bufferSize) => NativeAPI.SessionCreateTemporaryQueueName(opaqueSession, bufferPtr, bufferSize),
                    out tempQueueName);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionCreateTemporaryQueueName(IntPtr opaqueSession, string name, out string tempQueueName)
        {
            IntPtr namePtr = IntPtr.Zero;

            try
            {
                // A null name skips the allocation, and the finally block's zero check then skips
                // the free as well; native then makes up a unique name.
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // The name == null test runs inside the lambda on every attempt, but name cannot
                // change between attempts, so all attempts take the same branch. With a name, the
                // result comes from CreateQueueNetworkName with no router name and durable set to
                // false.
                return GetStringPropertyWithRetry(
                    (bufferPtr, bufferSize) => (name == null)
                        ? NativeAPI.SessionCreateTemporaryQueueName(opaqueSession, bufferPtr, bufferSize)
                        : NativeAPI.CreateQueueNetworkName(namePtr, IntPtr.Zero, opaqueSession, false, bufferPtr, bufferSize),
                    out tempQueueName);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSessionCreateTemporaryTopicName(IntPtr opaqueSession, out string tempTopicName)
        {
            try
            {
                // Topic counterpart of the parameterless temporary queue name, with the same
                // repeated native call whenever a larger buffer is needed.
                return GetStringPropertyWithRetry(
                    (bufferPtr, bufferSize) => NativeAPI.SessionCreateTemporaryTopicName(opaqueSession, bufferPtr, bufferSize),
                    out tempTopicName);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionProvisionEndpoint(IntPtr opaqueSession, IntPtr[] props, Int32 flags, IntPtr correlationPtr)
        {
            try
            {
                // Int32 flags are cast to UInt32. The two trailing native arguments are always
                // IntPtr.Zero and 0 from this wrapper.
                return NativeAPI.SessionProvision(props, opaqueSession, (UInt32)flags, correlationPtr, IntPtr.Zero, 0);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionDeprovisionEndpoint(IntPtr opaqueSession, IntPtr[] props, Int32 flags, IntPtr correlationPtr)
        {
            try
            {
                // Same flag cast as provisioning, but the deprovision call has no trailing
                // arguments.
                return NativeAPI.SessionDeprovision(props, opaqueSession, (UInt32)flags, correlationPtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSessionCreateTransactedSession(IntPtr opaqueSession, IntPtr[] props, out IntPtr opaqueTransactedSession)
        {
            try
            {
                // props goes first, and the final native argument is always IntPtr.Zero from here.
                return NativeAPI.SessionCreateTransactedSession(props, opaqueSession, out opaqueTransactedSession, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }


        //---------------------------------------------------------
        // Transacted Session Internal APIs
        //---------------------------------------------------------

        internal static ReturnCode MTransactedSessionDestroy(ref IntPtr opaqueTransactedSession)
        {
            // Does not throw any exceptions. Returns code set in the session
            return NativeAPI.TransactedSessionDestroy(ref opaqueTransactedSession);
        }

        internal static ReturnCode MTransactedSessionSend(IntPtr opaqueTransactedSession, IntPtr opaqueMsg)
        {
            try
            {
                // Send, commit and rollback on a transacted session forward only handles. Their
                // results come back as return codes.
                return NativeAPI.TransactedSessionSend(opaqueTransactedSession, opaqueMsg);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MTransactedSessionCommit(IntPtr opaqueTransactedSession)
        {
            try
            {
                return NativeAPI.TransactedSessionCommit(opaqueTransactedSession);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MTransactedSessionRollback(IntPtr opaqueTransactedSession)
        {
            try
            {
                return NativeAPI.TransactedSessionRollback(opaqueTransactedSession);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MTransactedSessionCreateFlow(IntPtr opaqueSession, IntPtr[] props,
                                                                out IntPtr opaqueFlow, ref Flow_CreateFuncInfoV2 funcInfo, uint funcInfoSize)
        {
            try
            {
                // Flow creation within a transacted session, with the same argument order and
                // by-reference callback table as MFlowCreate.
                return NativeAPI.TransactedSessionCreateFlow(props, opaqueSession, out opaqueFlow, ref funcInfo, funcInfoSize);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MTransactedSessionGetSessionName(IntPtr opaqueTransactedSession, out string name)
        {
            try
            {
                // Reads the transacted session's name through the growing-buffer helper. It takes
                // no input strings, so there is no finally block.
                return GetStringPropertyWithRetry(
                    (bufferPtr, bufferSize) => NativeAPI.TransactedSessionGetSessionName(opaqueTransactedSession, bufferPtr, bufferSize),
                    out name);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        //---------------------------------------------------------
        // Context APIs
        //---------------------------------------------------------

        internal static ReturnCode MContextStartTimer(IContext context, TimerMode timerMode, Int64 durationInMsecs, Context_Timer_Callback sdkTimerCallback, IntPtr userP, ref uint timerId)
        {
            // Accepts only the concrete ContextImpl, because the native call needs its unmanaged
            // handle. The "as" cast gives null both for a null context and for any other IContext
            // implementation, and both cases throw ArgumentOutOfRangeException. That throw sits
            // before the try, so it reaches the caller directly rather than as a
            // FatalErrorException.
            ContextImpl contextImpl = context as ContextImpl;
            if (contextImpl == null)
            {
                throw new ArgumentOutOfRangeException("Expecting a non-null IContext");
            }

            try
            {
                // durationInMsecs is narrowed to UInt32, so callers must keep it within 0 to
                // 4294967295 for native to receive the same number; 5000 passes as 5000. timerId
                // is ref, so the id native writes back reaches the caller.
                return NativeAPI.ContextStartTimer(contextImpl.GetUnmanagedHandle(), timerMode, (UInt32)durationInMsecs, sdkTimerCallback, userP, ref timerId);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MContextStopTimer(IContext context, ref uint timerId)
        {
            ContextImpl contextImpl = context as ContextImpl;
            // Same ContextImpl check as starting a timer. timerId is ref, so the caller's stored
            // id is the one that gets stopped.
            if (contextImpl == null)
            {
                throw new ArgumentOutOfRangeException("Expecting a non-null IContext");
            }

            try
            {
                return NativeAPI.ContextStopTimer(contextImpl.GetUnmanagedHandle(), ref timerId);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MContextCreate(IntPtr[] props, out IntPtr opaqueContext,
                                                  ref ContextCreateFuncInfo funcInfo, uint funcInfoSize)
        {
            try
            {
                // opaqueContext comes back from the native call, while funcInfo and its size
                // describe the callbacks passed by reference.
                return NativeAPI.ContextCreate(props, out opaqueContext, ref funcInfo, funcInfoSize);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MContextDestroy(ref IntPtr opaqueContext)
        {
            try
            {
                // By-reference handle, like the other destroy wrappers.
                return NativeAPI.ContextDestroy(ref opaqueContext);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        //---------------------------------------------------------
        // Client APIs
        //---------------------------------------------------------

        internal static ReturnCode MTalvoVioInit(SolLogLevel initialSDKLogLevel, IntPtr[] properties)
        {
            try
            {
                // Initializes the native library with a starting log level and property list.
                // Because it is wrapped like the other calls, a native library that cannot be
                // loaded surfaces as a FatalErrorException.
                return NativeAPI.ClientInitialize(initialSDKLogLevel, properties);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MTalvoVioCleanup()
        {
            try
            {
                return NativeAPI.ClientCleanup();
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MTalvoVioSetLogCallback(LogCallbackHandler callback, IntPtr user)
        {
            try
            {
                // The delegate goes to native code and is held nowhere else in this class, so the
                // caller must keep it referenced for as long as native may call it.
                return NativeAPI.LogSetCallback(callback, user);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MTalvoVioSetLogLevel(SolLogLevel sdkLogLevel)
        {
            try
            {
                // Applies the level to all log categories at once; this wrapper offers no
                // per-category filtering.
                return NativeAPI.LogSetFilterLevel(SDKLogCategory.All, sdkLogLevel);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static SDKErrorInfo MGetLastError()
        {
            // Unlike the other wrappers, this one never throws. A failure while reading the native
            // error record is logged and null is returned, so callers building error reports must
            // handle a null SDKErrorInfo.
            try
            {
                // Note that IntPtr.Zero on return should never happen unless the clib source is modified
                SDKErrorInfoStruct errorInfoStruct = (SDKErrorInfoStruct)Marshal.PtrToStructure(NativeAPI.GetLastError(), SDKErrorInfoStructType);
                // Copies the three fields into a managed SDKErrorInfo, so the result no longer
                // depends on the native record after this point.
                return new SDKErrorInfo(errorInfoStruct.SubCode, errorInfoStruct.ResponseCode, errorInfoStruct.ErrorStr);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorException("Failed to get Last error", ex);
                }
            }
            return null;
        }

        internal static void MResetLastError()
        {
            try
            {
                // Also logs and swallows exceptions, so resetting the error state cannot raise an
                // exception in a caller's cleanup path.
                NativeAPI.ResetLastError();
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorException("Failed to Reset Last error", ex);
                }
            }
        }

        internal static ReturnCode GetVersionInfo(ref VersionInfoStruct v)
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                // The native call sets ptr to a version record, which PtrToStructure copies into
                // v. GetVersion's own return value is not read, so OK is returned whenever no
                // exception occurs.
                NativeAPI.GetVersion(ref ptr);
                v = (VersionInfoStruct)Marshal.PtrToStructure(ptr, typeof(VersionInfoStruct));
                return ReturnCode.TALVOVIO_OK;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        //---------------------------------------------------------
        // Message Management APIs
        //---------------------------------------------------------

        internal static ReturnCode MMessageAllocate(out IntPtr opaqueMessagePtr)
        {
            try
            {
                // Allocates a native message whose handle comes back through the out parameter;
                // MMessageFree below releases it by reference.
                return NativeAPI.MessageAlloc(out opaqueMessagePtr);
            }
            catch (System.Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetADMessageId(IntPtr opaqueMessagePtr, ref UInt64 adMessageId)
        {
            try
            {
                // adMessageId is ref and receives the native id directly, with no conversion.
                return NativeAPI.MessageGetADMessageId(opaqueMessagePtr, ref adMessageId);
            }
            catch (System.Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetBinaryPayload(IntPtr opaqueMessagePtr, out byte[] _binaryPayload)
        {
            try
            {
                IntPtr ptr = IntPtr.Zero;
                UInt32 length = 0;
                // Reads a pointer into the message and copies the bytes into a new managed array,
                // so the result no longer depends on native memory. The array is created before
                // the code is checked, so a failed read gives an array sized from length, which
                // starts at 0, and never null.
                ReturnCode rc = NativeAPI.MessageGetBinaryAttachmentPtr(opaqueMessagePtr, out ptr, ref length);
                _binaryPayload = new byte[length];
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    Marshal.Copy(ptr, _binaryPayload, 0, (int)length);
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetCorrelationTag(IntPtr opaqueMessagePtr, out byte[] correlationTags)
        {
            try
            {
                IntPtr ptr = IntPtr.Zero;
                UInt32 length = 0;
                // Same copy-out pattern as the binary payload. A failed read yields an array sized
                // from whatever length holds, starting from 0.
                ReturnCode rc = NativeAPI.MessageGetCorrelationTagPtr(opaqueMessagePtr, out ptr, ref length);
                correlationTags = new byte[length];
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    Marshal.Copy(ptr, correlationTags, 0, (int)length);
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetDeliveryMode(IntPtr opaqueMessagePtr, out MessageDeliveryMode _deliveryMode)
        {
            try
            {
                UInt32 nativeDeliveryModeUInt32 = 0;
                // Direct is the value reported when the native read fails.
                _deliveryMode = MessageDeliveryMode.Direct;
                ReturnCode rc = NativeAPI.MessageGetDeliveryMode(opaqueMessagePtr, ref nativeDeliveryModeUInt32);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    // Enum.ToObject accepts any number, so a native value with no matching
                    // MessageDeliveryMode member comes back as an undefined enum value rather than
                    // as an error.
                    _deliveryMode = (MessageDeliveryMode)Enum.ToObject(typeof(MessageDeliveryMode), nativeDeliveryModeUInt32);
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetDeliveryMode(IntPtr opaqueMessagePtr, MessageDeliveryMode value)
        {
            try
            {
                // The enum's numeric value is sent as UInt32, so the managed members must keep the
                // same numbers as the native constants.
                return NativeAPI.MessageSetDeliveryMode(opaqueMessagePtr, (UInt32)value);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetReplyTo(IntPtr opaqueMessagePtr, IDestination value)
        {
            ReturnCode retVal;
            // A null destination deletes the reply-to field instead of setting an empty one.
            if (value == null)
            {
                try
                {
                    retVal = NativeAPI.MessageDeleteReplyToDestination(opaqueMessagePtr);
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
            }
            else
            {
                try
                {
                    DestinationStruct destinationStruct = InteropUtilities.CreateStructFromIDestination(value);
                    // Converted to the interop struct and passed by reference together with its
                    // marshalled size.
                    retVal = NativeAPI.MessageSetReplyToDestination(opaqueMessagePtr, ref destinationStruct, (UInt32)Marshal.SizeOf(typeof(DestinationStruct)));
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
            }
            return retVal;
        }

        internal static ReturnCode MMessageSetDestination(IntPtr opaqueMessagePtr, IDestination value)
        {
            try
            {
                // There is no null branch here, unlike MMessageSetReplyTo. A null destination goes
                // to CreateStructFromIDestination as is, and any exception it throws is rewrapped.
                DestinationStruct destinationStruct = InteropUtilities.CreateStructFromIDestination(value);
                return NativeAPI.MessageSetDestination(opaqueMessagePtr, ref destinationStruct, (UInt32)Marshal.SizeOf(typeof(DestinationStruct)));
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetReplyTo(IntPtr opaqueMessagePtr, out IDestination _destination)
        {
            // Set before the call, so it is null on every path that does not build a destination.
            _destination = null;

            try
            {
                DestinationStruct destinationStruct = new DestinationStruct();
                ReturnCode rc = NativeAPI.MessageGetReplyToDestination(opaqueMessagePtr,
                                                                            ref destinationStruct,
                                                                            (UInt32)Marshal.SizeOf(destinationStruct));

                // A successful read of an absent reply-to comes back as a NullDestination struct,
                // and that case stays null instead of becoming a destination object.
                if ((rc == ReturnCode.TALVOVIO_OK) && (destinationStruct.destType != DestType.NullDestination))
                {
                    _destination = InteropUtilities.CreateIDestinationFromStruct(destinationStruct);
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetDestination(IntPtr opaqueMessagePtr, out IDestination _destination)
        {
            _destination = null;

            try
            {
                DestinationStruct destinationStruct = new DestinationStruct();
                ReturnCode rc = NativeAPI.MessageGetDestination(opaqueMessagePtr,
                                                                      ref destinationStruct,
                                                                      (UInt32)Marshal.SizeOf(destinationStruct));

                // Only the return code is tested here, so whatever struct native fills is handed
                // to CreateIDestinationFromStruct.
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    _destination = InteropUtilities.CreateIDestinationFromStruct(destinationStruct);
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static bool MMessageGetDiscardIndication(IntPtr opaqueMessagePtr)
        {
            try
            {
                // Returns the native bool directly, with no return code to check.
                return NativeAPI.MessageIsDiscardIndication(opaqueMessagePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetUserCos(IntPtr opaqueMessagePtr, out UserCos _userCos)
        {
            try
            {
                UInt32 nativeCos = 0;
                // Cos1 is reported when the native read fails. The native number maps through
                // Enum.ToObject, as the delivery mode does.
                _userCos = UserCos.Cos1;
                ReturnCode rc = NativeAPI.MessageGetClassOfService(opaqueMessagePtr, ref nativeCos);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    _userCos = (UserCos)Enum.ToObject(typeof(UserCos), nativeCos);
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetUserCos(IntPtr opaqueMessagePtr, UserCos value)
        {
            try
            {
                return NativeAPI.MessageSetClassOfService(opaqueMessagePtr, (UInt32)value);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetUserData(IntPtr opaqueMessagePtr, out byte[] userDataPayload)
        {
            try
            {
                IntPtr ptr = IntPtr.Zero;
                UInt32 length = 0;
                ReturnCode rc = NativeAPI.MessageGetUserDataPtr(opaqueMessagePtr, out ptr, ref length);
                // Same copy-out pattern as the payload and correlation tag getters.
                userDataPayload = new byte[length];
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    Marshal.Copy(ptr, userDataPayload, 0, (int)length);
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetXmlContent(IntPtr opaqueMessagePtr, out byte[] xmlPayload)
        {
            try
            {
                IntPtr ptr = IntPtr.Zero;
                UInt32 length = 0;
                ReturnCode rc = NativeAPI.MessageGetXmlPtr(opaqueMessagePtr, out ptr, ref length);
                // XML content uses the same copy-out pattern, so a failed read gives an array
                // rather than null.
                xmlPayload = new byte[length];
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    Marshal.Copy(ptr, xmlPayload, 0, (int)length);
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetConsumerIdPtr(IntPtr opaqueMessagePtr, out byte[] consumerIdTags)
        {
            try
            {
                IntPtr ptr = IntPtr.Zero;
                UInt32 length = 0;
                ReturnCode rc = NativeAPI.MessageGetConsumerIdPtr(opaqueMessagePtr, out ptr, ref length);
                // The consumer id bytes are copied out in the same way, sized by the length the
                // native call reports.
                consumerIdTags = new byte[length];
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    Marshal.Copy(ptr, consumerIdTags, 0, (int)length);
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetConsumerIdAt(IntPtr opaqueMessagePtr, int index, out long consumerId)
        {
            try
            {
                UInt32 id = 0;
                ReturnCode rc = NativeAPI.MessageGetConsumerIAtIndex(opaqueMessagePtr, (UInt32)index, ref id);
                // The native UInt32 widens into long without loss. It is assigned whatever the
                // code, so a failed read reports 0 unless native wrote a value.
                consumerId = id;
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetConsumerIdCount(IntPtr opaqueMessagePtr, out long consumerIdCount)
        {
            try
            {
                UInt32 nativeCount = 0;
                ReturnCode rc = NativeAPI.MessageGetConsumerIdCount(opaqueMessagePtr, ref nativeCount);
                // Same widening as MMessageGetConsumerIdAt, and the count is assigned even when
                // the read fails.
                consumerIdCount = nativeCount;
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetCorrelationTag(IntPtr opaqueMessagePtr, byte[] correlationTagArray)
        {
            unsafe
            {
                // Pins the managed array for the native call instead of copying it. There is no
                // null substitution: a null array pins to a zero address, the Length read inside
                // the try then throws NullReferenceException, and that comes back as a
                // FatalErrorException.
                fixed (byte* fixedCorrelationTagArray = correlationTagArray)
                {
                    ReturnCode rc;
                    try
                    {
                        rc = NativeAPI.MessageSetCorrelationTag(opaqueMessagePtr, new IntPtr(fixedCorrelationTagArray), (UInt32)(correlationTagArray.Length));
                    }
                    catch (Exception ex)
                    {
                        throw HandleInteropException(ex);
                    }
                    return rc;
                }
            }
        }

        internal static ReturnCode MMessageSetBinaryPayload(IntPtr opaqueMessagePtr, byte[] binaryPayloadArray)
        {
            if (binaryPayloadArray == null)
            {
                // Null becomes the shared empty array, which pins to a zero address, so native
                // receives IntPtr.Zero with length 0.
                binaryPayloadArray = EMPTY_BYTE_ARRAY;
            }

            unsafe
            {
                // The array is pinned only until this block ends, so the pointer handed to native
                // is valid just for the duration of the call.
                fixed (byte* fixedBinaryPayloadArray = binaryPayloadArray)
                {
                    ReturnCode rc;
                    try
                    {
                        rc = NativeAPI.MessageSetBinaryAttachment(opaqueMessagePtr, new IntPtr(fixedBinaryPayloadArray), (UInt32)(binaryPayloadArray.Length));
                    }
                    catch (Exception ex)
                    {
                        throw HandleInteropException(ex);
                    }
                    return rc;
                }
            }
        }

        internal static ReturnCode MMessageSetUserData(IntPtr opaqueMessagePtr, byte[] userDataArray)
        {
            if (userDataArray == null)
            {
                // Same null-to-empty substitution and call-scoped pinning as the binary payload
                // setter.
                userDataArray = EMPTY_BYTE_ARRAY;
            }

            unsafe
            {
                fixed (byte* fixedUserDataArray = userDataArray)
                {
                    ReturnCode rc;
                    try
                    {
                        rc = NativeAPI.MessageSetUserData(opaqueMessagePtr, new IntPtr(fixedUserDataArray), (UInt32)(userDataArray.Length));
                    }
                    catch (Exception ex)
                    {
                        throw HandleInteropException(ex);
                    }

                    return rc;
                }
            }
        }

        internal static ReturnCode MMessageSetXmlContent(IntPtr opaqueMessagePtr, byte[] xmlContentArray)
        {
            if (xmlContentArray == null)
            {
                // XML content follows the same rule: null becomes an empty array pinned to a zero
                // address with length 0.
                xmlContentArray = EMPTY_BYTE_ARRAY;
            }

            unsafe
            {
                fixed (byte* fixedXmlContentArray = xmlContentArray)
                {
                    ReturnCode rc;
                    try
                    {
                        rc = NativeAPI.MessageSetXml(opaqueMessagePtr, new IntPtr(fixedXmlContentArray), (UInt32)(xmlContentArray.Length));
                    }
                    catch (Exception ex)
                    {
                        throw HandleInteropException(ex);
                    }
                    return rc;
                }
            }
        }

        internal static ReturnCode MMessageFree(ref IntPtr opaqueMessagePtr)
        {
            try
            {
                // By-reference handle, so any value the native free writes back lands in the
                // caller's variable.
                return NativeAPI.MessageFree(ref opaqueMessagePtr);
            }
            catch (System.Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static bool MMessageGetRedelivered(IntPtr opaqueMessagePtr)
        {
            try
            {
                // The native bool is returned directly; there is no separate return code.
                return NativeAPI.MessageIsRedelivered(opaqueMessagePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetApplicationMessageId(IntPtr ptr, out String str)
        {
            try
            {
                IntPtr retPtr = IntPtr.Zero;
                str = null;
                // The native call returns a pointer into the message. Its text is decoded into a
                // managed string only on OK, and str stays null otherwise.
                ReturnCode rc = NativeAPI.MessageGetApplicationMessageId(ptr, ref retPtr);
                if (rc == ReturnCode.TALVOVIO_OK)
                    str = Utilities.PtrToStringUTF8(retPtr);
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetCorrelationId(IntPtr ptr, out String str)
        {
            try
            {
                IntPtr retPtr = IntPtr.Zero;
                str = null;
                // Same pointer-to-string read as the application message id.
                ReturnCode rc = NativeAPI.MessageGetCorrelationId(ptr, ref retPtr);
                if (rc == ReturnCode.TALVOVIO_OK)
                    str = Utilities.PtrToStringUTF8(retPtr);
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetApplicationMessageId(IntPtr ptr, String value)
        {
            // Null removes the field through the delete call. Otherwise the string is copied to
            // UTF-8 for the call and freed in finally.
            if (value == null)
            {
                try
                {
                    return NativeAPI.MessageDeleteApplicationMessageId(ptr);
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
            }
            else
            {
                IntPtr valuePtr = IntPtr.Zero;
                try
                {
                    int length = 0;
                    valuePtr = Utilities.StringToHGlobalUTF8(value, out length);
                    return NativeAPI.MessageSetApplicationMessageId(ptr, valuePtr);
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
                finally
                {
                    if (valuePtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(valuePtr);
                    }
                }
            }
        }

        internal static ReturnCode MMessageGetApplicationMessageType(IntPtr ptr, out String str)
        {
            try
            {
                IntPtr retPtr = IntPtr.Zero;
                str = null;
                // Same pointer-to-string read, and str stays null on any non-OK code.
                ReturnCode rc = NativeAPI.MessageGetApplicationMessageType(ptr, ref retPtr);
                if (rc == ReturnCode.TALVOVIO_OK)
                    str = Utilities.PtrToStringUTF8(retPtr);
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetApplicationMessageType(IntPtr ptr, String value)
        {
            // Same null-means-delete rule as the application message id setter.
            if (value == null)
            {
                try
                {
                    return NativeAPI.MessageDeleteApplicationMessageType(ptr);
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
            }
            else
            {
                IntPtr valuePtr = IntPtr.Zero;
                try
                {
                    int length = 0;
                    valuePtr = Utilities.StringToHGlobalUTF8(value, out length);
                    return NativeAPI.MessageSetApplicationMessageType(ptr, valuePtr);
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
                finally
                {
                    if (valuePtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(valuePtr);
                    }
                }
            }
        }


        internal static ReturnCode MMessageGetSenderId(IntPtr ptr, out String str)
        {
            try
            {
                IntPtr retPtr = IntPtr.Zero;
                str = null;
                // Sender id read, with a decode only on OK.
                ReturnCode rc = NativeAPI.MessageGetSenderId(ptr, ref retPtr);
                if (rc == ReturnCode.TALVOVIO_OK)
                    str = Utilities.PtrToStringUTF8(retPtr);
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetDestinationTopicSuffix(IntPtr ptr, IntPtr sessionPtr, out String str)
        {
            try
            {
                IntPtr retPtr = IntPtr.Zero;
                str = null;
                // Unlike the other string getters, this read also passes the session handle to
                // native.
                ReturnCode rc = NativeAPI.MessageGetDestinationTopicSuffix(ptr, sessionPtr, ref retPtr);
                if (rc == ReturnCode.TALVOVIO_OK)
                    str = Utilities.PtrToStringUTF8(retPtr);
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetCacheRequestId(IntPtr opaqueMessagePtr, ref Int64 cacheRequestId)
        {
            try
            {
                // cacheRequestId is ref and is written by native directly.
                return NativeAPI.MessageGetCacheRequestId(opaqueMessagePtr, ref cacheRequestId);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static bool MMessageGetIsReplyMsg(IntPtr opaqueMessagePtr)
        {
            try
            {
                // The native result is a number; any non-zero value maps to true.
                return NativeAPI.MessageIsReply(opaqueMessagePtr) != 0;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetAsReplyMessage(IntPtr opaqueMessagePtr, bool isReplyMsg)
        {
            try
            {
                return NativeAPI.MessageSetAsReplyMsg(opaqueMessagePtr, isReplyMsg);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static MessageCacheStatus MMessageGetCacheStatus(IntPtr opaqueMessagePtr)
        {
            try
            {
                // Returns the native cache status enum directly, with no return code to check.
                return NativeAPI.MessageGetCacheMsgStatus(opaqueMessagePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetSequenceNumber(IntPtr opaqueMessagePtr, ref Int64 sequenceNumber)
        {
            try
            {
                UInt64 result = 0;
                ReturnCode rc = NativeAPI.MessageGetSequenceNumber(opaqueMessagePtr, ref result);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    // The UInt64 is cast to long, so under the default unchecked arithmetic a
                    // value above Int64.MaxValue appears negative, whereas MSDTGetUInt64 throws
                    // instead. On failure the caller's ref value is left untouched.
                    sequenceNumber = (long)result;
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetTopicSequenceNumber(IntPtr opaqueMessagePtr, ref Int64 topicSequenceNumber)
        {
            try
            {
                UInt64 result = 0;
                // Same conversion and same failure rule as the message sequence number.
                ReturnCode rc = NativeAPI.MessageGetTopicSequenceNumber(opaqueMessagePtr, ref result);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    topicSequenceNumber = (long)result;
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetSequenceNumber(IntPtr opaqueMessagePtr, Int64? value)
        {
            try
            {
                // null removes the sequence number, and any value is cast to UInt64, so
                // non-negative numbers pass unchanged.
                if (value == null)
                {
                    return NativeAPI.MessageDeleteSequenceNumber(opaqueMessagePtr);
                }
                else
                {
                    return NativeAPI.MessageSetSequenceNumber(opaqueMessagePtr, (UInt64)value);
                }
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetSenderTimestamp(IntPtr opaqueMessagePtr, Int64 value)
        {
            try
            {
                // -1 stands for "no timestamp" and removes the field. Every other value, other
                // negative numbers included, is set as given.
                if (value == -1)
                {
                    return NativeAPI.MessageDeleteSenderTimestamp(opaqueMessagePtr);
                }
                return NativeAPI.MessageSetSenderTimestamp(opaqueMessagePtr, value);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetSenderId(IntPtr opaqueMessagePtr, String value)
        {
            if (value == null)
            {
                try
                {
                    // Null deletes the sender id, in line with the other optional string setters.
                    return NativeAPI.MessageDeleteSenderId(opaqueMessagePtr);
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
            }
            else
            {
                IntPtr valuePtr = IntPtr.Zero;
                try
                {
                    int length = 0;
                    valuePtr = Utilities.StringToHGlobalUTF8(value, out length);
                    return NativeAPI.MessageSetSenderId(opaqueMessagePtr, valuePtr);
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
                finally
                {
                    if (valuePtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(valuePtr);
                    }
                }
            }
        }

        internal static ReturnCode MMessageSetReplyToSuffix(IntPtr opaqueMessagePtr, IntPtr opaqueSessionPtr, String value)
        {
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                int length = 0;
                // There is no null branch, unlike the neighbouring setters: a null value goes
                // straight to StringToHGlobalUTF8, and whatever that returns is passed on.
                valuePtr = Utilities.StringToHGlobalUTF8(value, out length);
                return NativeAPI.MessageSetReplyToSuffix(opaqueMessagePtr, opaqueSessionPtr, valuePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (valuePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(valuePtr);
                }
            }
        }

        internal static ReturnCode MMessageSetCorrelationId(IntPtr opaqueMessagePtr, String value)
        {
            if (value == null)
            {
                try
                {
                    return NativeAPI.MessageDeleteCorrelationId(opaqueMessagePtr);
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
            }
            else
            {
                IntPtr valuePtr = IntPtr.Zero;
                try
                {
                    int length = 0;
                    valuePtr = Utilities.StringToHGlobalUTF8(value, out length);
                    return NativeAPI.MessageSetCorrelationId(opaqueMessagePtr, valuePtr);
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
                finally
                {
                    if (valuePtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(valuePtr);
                    }
                }
            }
        }

        internal static ReturnCode MMessageSetDeliverToOne(IntPtr opaqueMessagePtr, bool value)
        {
            try
            {
                // The bool is sent as a byte, 1 for true and 0 for false.
                return NativeAPI.MessageSetDeliverToOne(opaqueMessagePtr, (byte)(value ? 1 : 0));
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static bool MMessageGetDeliverToOne(IntPtr opaqueMessagePtr)
        {
            try
            {
                // Any non-zero native byte maps to true.
                return NativeAPI.MessageIsDeliverToOne(opaqueMessagePtr) != 0;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetSenderTimestamp(IntPtr opaqueMessagePtr, ref Int64 timestamp)
        {
            try
            {
                Int64 result = 0;
                // Written into the ref argument only on OK, so the caller's earlier value survives
                // a failed read.
                ReturnCode rc = NativeAPI.MessageGetTxTimestamp(opaqueMessagePtr, ref result);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    timestamp = result;
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }

        }

        internal static ReturnCode MMessageGetReceiverTimestamp(IntPtr opaqueMessagePtr, ref Int64 timestamp)
        {
            try
            {
                Int64 result = 0;
                // Same OK-only write as the sender timestamp.
                ReturnCode rc = NativeAPI.MessageGetRxTimestamp(opaqueMessagePtr, ref result);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    timestamp = result;
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageReset(IntPtr opaqueMessagePtr)
        {
            try
            {
                // Forwards the handle only; the return code reports the outcome.
                return NativeAPI.MessageReset(opaqueMessagePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageDump(IntPtr opaqueMessagePtr, IntPtr unmanagedBufferPtr, uint unmanagedBufferSize)
        {
            try
            {
                // Writes a text dump into a caller-owned unmanaged buffer of the given size. This
                // wrapper neither allocates nor frees that buffer.
                return NativeAPI.MessageDump(opaqueMessagePtr, unmanagedBufferPtr, unmanagedBufferSize);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageDumpExt(IntPtr opaqueMessagePtr, IntPtr unmanagedBufferPtr, uint unmanagedBufferSize, MessageDump mode)
        {
            try
            {
                // Same caller-owned buffer, with the dump mode passed as its UInt32 value.
                return NativeAPI.MessageDumpExt(opaqueMessagePtr, unmanagedBufferPtr, unmanagedBufferSize, (UInt32)mode);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetHttpContentType(IntPtr ptr, out String str)
        {
            try
            {
                IntPtr retPtr = IntPtr.Zero;
                str = null;
                // Content type read, decoded only on OK.
                ReturnCode rc = NativeAPI.MessageGetHttpContentType(ptr, ref retPtr);
                if (rc == ReturnCode.TALVOVIO_OK)
                    str = Utilities.PtrToStringUTF8(retPtr);
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetHttpContentType(IntPtr opaqueMessagePtr, String value)
        {
            if (value == null)
            {
                try
                {
                    // Null removes the HTTP content type, and a non-null value is copied and freed
                    // around the setter.
                    return NativeAPI.MessageDeleteHttpContentType(opaqueMessagePtr);
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
            }
            else
            {
                IntPtr valuePtr = IntPtr.Zero;
                try
                {
                    int length = 0;
                    valuePtr = Utilities.StringToHGlobalUTF8(value, out length);
                    return NativeAPI.MessageSetHttpContentType(opaqueMessagePtr, valuePtr);
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
                finally
                {
                    if (valuePtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(valuePtr);
                    }
                }
            }
        }

        internal static ReturnCode MMessageGetHttpContentEncoding(IntPtr ptr, out String str)
        {
            try
            {
                IntPtr retPtr = IntPtr.Zero;
                str = null;
                // Content encoding read, with the same OK-only decode.
                ReturnCode rc = NativeAPI.MessageGetHttpContentEncoding(ptr, ref retPtr);
                if (rc == ReturnCode.TALVOVIO_OK)
                    str = Utilities.PtrToStringUTF8(retPtr);
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetHttpContentEncoding(IntPtr opaqueMessagePtr, String value)
        {
            if (value == null)
            {
                try
                {
                    return NativeAPI.MessageDeleteHttpContentEncoding(opaqueMessagePtr);
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
            }
            else
            {
                IntPtr valuePtr = IntPtr.Zero;
                try
                {
                    int length = 0;
                    valuePtr = Utilities.StringToHGlobalUTF8(value, out length);
                    return NativeAPI.MessageSetHttpContentEncoding(opaqueMessagePtr, valuePtr);
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
                finally
                {
                    if (valuePtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(valuePtr);
                    }
                }
            }
        }

        internal static ReturnCode MMessageGetDeliveryCount(IntPtr opaqueMessage, ref int deliveryCount)
        {
            try
            {
                // deliveryCount is ref and receives the native value directly.
                return NativeAPI.MessageGetDeliveryCount(opaqueMessage, ref deliveryCount);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetPriority(IntPtr opaqueMessagePtr, ref int priority)
        {
            try
            {
                // Priority read and set pass plain ints without range checks here.
                return NativeAPI.MessageGetPriority(opaqueMessagePtr, ref priority);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetPriority(IntPtr opaqueMessagePtr, int value)
        {
            try
            {
                return NativeAPI.MessageSetPriority(opaqueMessagePtr, value);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetReplicationGroupMessageId(IntPtr opaqueMessagePtr, ref ReplicationGroupMessageId_Struct rmid)
        {
            try
            {
                // The constant 16 is passed alongside the struct by every replication group
                // message id call in this class, so all of them must change together.
                return NativeAPI.MessageGetReplicationGroupMessageId(opaqueMessagePtr, ref rmid, 16);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MRMIDIsValid(ref ReplicationGroupMessageId_Struct rmid)
        {
            try
            {
                // Validity is reported only through the return code.
                return NativeAPI.RMIDIsValid(ref rmid);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MRMIDToString(ref ReplicationGroupMessageId_Struct rmid, out String strValue)
        {
            IntPtr strValuePtr = IntPtr.Zero;
            strValue = null;

            try
            {
                strValuePtr = Marshal.AllocHGlobal(42);   // Max length expected is 42 , if the S/R message ID changes this should be changed
                // The text is decoded only on OK, and the unmanaged buffer is freed in finally, so
                // the caller receives a managed copy.
                ReturnCode rc = NativeAPI.RMIDToString(ref rmid, 16, strValuePtr, 42);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    strValue = Utilities.PtrToStringUTF8(strValuePtr);
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (strValuePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(strValuePtr);
                }
            }
        }

        internal static ReturnCode MRMIDCompare(ref ReplicationGroupMessageId_Struct rmid, ref ReplicationGroupMessageId_Struct otherRmid, ref int compare)
        {
            try
            {
                // compare is ref, so the native ordering result lands in the caller's variable.
                // Its sign convention comes from the native call.
                return NativeAPI.RMIDCompare(ref rmid, ref otherRmid, ref compare);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MRMIDFromString(ref ReplicationGroupMessageId_Struct rmid, string rmidStr)
        {
            IntPtr rmidStrPtr = IntPtr.Zero;

            try
            {
                rmidStrPtr = Utilities.StringToHGlobalUTF8(rmidStr);
                // The string is converted to UTF-8 and parsed into rmid, which native fills in
                // place through the ref parameter.
                return NativeAPI.RMIDFromString(ref rmid, 16, rmidStrPtr);

            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (rmidStrPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(rmidStrPtr);
                }
            }
        }

        internal static ReturnCode MMessageSetTimeToLive(IntPtr opaqueMessagePtr, Int64 timeToLive)
        {
            try
            {
                // Time-to-live and expiration setters forward the Int64 unchanged.
                return NativeAPI.MessageSetTimeToLive(opaqueMessagePtr, timeToLive);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetExpiration(IntPtr opaqueMessagePtr, Int64 expiration)
        {
            try
            {
                return NativeAPI.MessageSetExpiration(opaqueMessagePtr, expiration);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetTimeToLive(IntPtr opaqueMessagePtr, out Int64 timeToLive)
        {
            try
            {
                Int64 nativeTimeToLive = 0;
                ReturnCode rc = NativeAPI.MessageGetTimeToLive(opaqueMessagePtr, ref nativeTimeToLive);
                // Assigned whatever the return code, so a failed read reports the initial 0.
                timeToLive = nativeTimeToLive;
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetExpiration(IntPtr opaqueMessagePtr, out Int64 expiration)
        {
            try
            {
                Int64 nativeExpiration = 0;
                ReturnCode rc = NativeAPI.MessageGetExpiration(opaqueMessagePtr, ref nativeExpiration);
                // Same rule: a failed read reports 0.
                expiration = nativeExpiration;
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static bool MMessageGetIsDMQEligible(IntPtr opaqueMessagePtr)
        {
            try
            {
                // Any non-zero native value maps to true.
                return NativeAPI.MessageIsDMQEligible(opaqueMessagePtr) != 0;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetDMQEligible(IntPtr opaqueMessagePtr, bool DMQEligible)
        {
            try
            {
                // The bool goes to native as declared in the native signature.
                return NativeAPI.MessageSetDMQEligible(opaqueMessagePtr, DMQEligible);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static bool MMessageGetIsElidingEligible(IntPtr opaqueMessagePtr)
        {
            try
            {
                // Any non-zero native value maps to true.
                return NativeAPI.MessageIsElidingEligible(opaqueMessagePtr) != 0;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetElidingEligible(IntPtr opaqueMessagePtr, bool elidingEligible)
        {
            try
            {
                return NativeAPI.MessageSetElidingEligible(opaqueMessagePtr, elidingEligible);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetAckImmediately(IntPtr opaqueMessagePtr, bool AckImmediately)
        {
            try
            {
                return NativeAPI.MessageSetAckImmediately(opaqueMessagePtr, AckImmediately);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }


        internal static bool MMessageGetIsAckImmediately(IntPtr opaqueMessagePtr)
        {
            try
            {
                // Any non-zero native value maps to true.
                return NativeAPI.MessageGetIsAckImmediately(opaqueMessagePtr) != 0;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        //---------------------------------------------------------
        // SDT APIs
        //---------------------------------------------------------

        //
        // Message Level
        //
        internal static ReturnCode MMessageGetUserPropertyMap(IntPtr ptr, out IMapContainer map)
        {
            // The returned native map handle is wrapped in SDTMapContainerImpl only on OK, and map
            // stays null otherwise.
            IntPtr retPtr = IntPtr.Zero;
            map = null;
            try
            {
                ReturnCode rc = NativeAPI.MessageGetUserPropertyMap(ptr, ref retPtr);
                if (rc == ReturnCode.TALVOVIO_OK)
                    map = new SDTMapContainerImpl(retPtr);
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageCreateUserPropertyMap(IntPtr ptr, out IMapContainer map)
        {
            IntPtr retPtr = IntPtr.Zero;
            map = null;
            try
            {
                // Creates a new property map on the message and, on OK, wraps its handle just as
                // the getter does.
                ReturnCode rc = NativeAPI.MessageCreateUserPropertyMap(ptr, ref retPtr, 1000);
                if (rc == ReturnCode.TALVOVIO_OK)
                    map = new SDTMapContainerImpl(retPtr);
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetUserPropertyMap(IntPtr ptr, IntPtr map)
        {
            try
            {
                // map is a raw native container handle here, not the managed wrapper.
                return NativeAPI.MessageSetUserPropertyMap(ptr, map);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        //
        // Delete
        //
        internal static ReturnCode MSDTDeleteField(IntPtr opaqueMapContainer, String name)
        {
            // Unlike the getters below, this method converts name without a null check.
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                namePtr = Utilities.StringToHGlobalUTF8(name);
                return NativeAPI.SDTDeleteField(opaqueMapContainer, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        //
        // Get Field
        //
        internal static ReturnCode MSDTGetField(IntPtr opaqueMapContainer, String name, out ISDTField field)
        {
            // A null name leaves namePtr at zero, which goes to the native lookup as is, and the
            // zero check in finally then skips the free.
            IntPtr namePtr = IntPtr.Zero;
            SDTField_Struct container = new SDTField_Struct();

            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // The native call fills container by reference with its marshalled size, and only
                // on OK is it wrapped as SDTFieldImpl.
                ReturnCode rc = NativeAPI.SDTGetFieldByName(opaqueMapContainer, ref container, (uint)Marshal.SizeOf(typeof(SDTField_Struct)), namePtr);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    field = new SDTFieldImpl(container);
                }
                else
                {
                    field = null;
                }
                return rc;

            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddInt32(IntPtr opaqueMapContainer, String name, Int32 value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                int length = 0;
                // length is filled but never read. The name is freed after the native add returns.
                namePtr = Utilities.StringToHGlobalUTF8(name, out length);
                return NativeAPI.SDTAddInt32(opaqueMapContainer, value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTContainerClose(ref IntPtr opaqueMapContainer)
        {
            try
            {
                // The container handle is passed by reference, so any value the native close
                // writes back reaches the caller.
                return NativeAPI.SDTCloseContainer(ref opaqueMapContainer);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        //
        // Optimized Container Management
        //
        internal static ReturnCode MSDTCreateMapContainerInMessage(IntPtr opaqueMessage, out IntPtr opaqueMapContainer, int expectedSize)
        {
            try
            {
                // Creates the map inside the message's binary attachment. The int expectedSize is
                // cast to UInt32, and opaqueMapContainer comes back from native.
                return NativeAPI.SDTCreateBinaryAttachmentMapInMessage(opaqueMessage, out opaqueMapContainer, (UInt32)expectedSize);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSDTCreateStreamContainerInMessage(IntPtr opaqueMessage, out IntPtr opaqueStreamContainer, int expectedSize)
        {
            try
            {
                // Stream counterpart of the in-message map creation, with the same size cast.
                return NativeAPI.SDTCreateBinaryAttachmentStreamInMessage(opaqueMessage, out opaqueStreamContainer, (UInt32)expectedSize);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSDTCreateStreamContainer(out IntPtr opaqueStreamContainer, IntPtr unmanagedByteBuffer, int unmanagedByteBufferSize)
        {
            try
            {
                // Builds a stream over a caller-supplied unmanaged buffer; this wrapper neither
                // allocates nor frees it.
                return NativeAPI.SDTCreateStream(out opaqueStreamContainer, unmanagedByteBuffer, (UInt32)unmanagedByteBufferSize);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSDTCreateMapContainer(out IntPtr opaqueMapContainer, IntPtr unmanagedByteBuffer, int unmanagedByteBufferSize)
        {
            try
            {
                // Map counterpart of MSDTCreateStreamContainer, with the same buffer ownership.
                return NativeAPI.SDTCreateMap(out opaqueMapContainer, unmanagedByteBuffer, (UInt32)unmanagedByteBufferSize);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSDTSetBinaryAttachmentContainer(IntPtr opaqueMessage, IntPtr opaqueContainer)
        {
            try
            {
                // Attaches an already built container as the message's binary attachment.
                return NativeAPI.SDTSetBinaryAttachmentContainer(opaqueMessage, opaqueContainer);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        //
        // Container Management
        //
        internal static ReturnCode MSDTCreateSubMap(IntPtr container, out IntPtr mapContainer, String name)
        {
            // The name is converted before the try, so a failure in StringToHGlobalUTF8 propagates
            // as is rather than as a FatalErrorException. A null name leaves the pointer at zero
            // for native and skips the free.
            IntPtr namePtr = IntPtr.Zero;
            if (name != null)
            {
                namePtr = Utilities.StringToHGlobalUTF8(name);
            }

            try
            {
                return NativeAPI.SDTOpenSubMap(container, out mapContainer, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTCreateSubStream(IntPtr container, out IntPtr streamContainer, String name)
        {
            // Same layout as MSDTCreateSubMap, opening a stream instead of a map.
            IntPtr namePtr = IntPtr.Zero;
            if (name != null)
            {
                namePtr = Utilities.StringToHGlobalUTF8(name);
            }

            try
            {
                return NativeAPI.SDTOpenSubStream(container, out streamContainer, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        //
        // Container Read
        //
        internal static ReturnCode MSDTGetUInt8(IntPtr opaqueContainer, String name, out byte value)
        {
            // The getters in this section share one shape: convert the name only when it is
            // non-null, call the typed native read, widen or map the native type where the managed
            // type differs, report a default on failure, and free the name in finally.
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                return NativeAPI.SDTGetUint8(opaqueContainer, out value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTGetInt8(IntPtr opaqueContainer, String name, out Int16 value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                sbyte nativeValue;
                ReturnCode rc = NativeAPI.SDTGetInt8(opaqueContainer, out nativeValue, namePtr);

                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    // The native signed byte widens into Int16, so the full range from -128 to 127
                    // is kept. A failed read reports 0.
                    value = nativeValue;
                }
                else
                {
                    value = 0;
                }
                return rc;

            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTGetUInt16(IntPtr opaqueContainer, String name, out Int32 value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                ushort nativeValue;
                ReturnCode rc = NativeAPI.SDTGetUint16(opaqueContainer, out nativeValue, namePtr);

                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    // ushort widens into Int32, covering 0 to 65535 without loss.
                    value = nativeValue;
                }
                else
                {
                    value = 0;
                }
                return rc;

            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTGetInt16(IntPtr opaqueContainer, String name, out Int16 value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // Int16 matches the native type, so value is written by native directly.
                return NativeAPI.SDTGetInt16(opaqueContainer, out value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }
        internal static ReturnCode MSDTGetUInt32(IntPtr opaqueContainer, String name, out Int64 value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                uint nativeValue;
                ReturnCode rc = NativeAPI.SDTGetUint32(opaqueContainer, out nativeValue, namePtr);

                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    // uint widens into Int64, covering 0 to 4294967295 without loss.
                    value = nativeValue;
                }
                else
                {
                    value = 0;
                }
                return rc;

            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }
        internal static ReturnCode MSDTGetInt32(IntPtr opaqueContainer, String name, out Int32 value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // Int32 and Int64 reads need no conversion and write straight into the out
                // parameter.
                return NativeAPI.SDTGetInt32(opaqueContainer, out value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }
        internal static ReturnCode MSDTGetInt64(IntPtr opaqueContainer, String name, out Int64 value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                return NativeAPI.SDTGetInt64(opaqueContainer, out value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }
        internal static ReturnCode MSDTGetUInt64(IntPtr opaqueContainer, String name, out Int64 value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                ulong nativeValue;
                ReturnCode rc = NativeAPI.SDTGetUint64(opaqueContainer, out nativeValue, namePtr);

                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    // An explicit range check, because Int64 cannot hold the top half of UInt64:
                    // 9223372036854775807 passes, while 9223372036854775808 throws.
                    if (nativeValue > Int64.MaxValue)
                    {
                        throw new OverflowException("Unable to safely cast a UInt64 of value: " + nativeValue.ToString() + " to Int64");
                    }
                    else
                    {
                        value = (Int64)nativeValue;
                    }
                }
                else
                {
                    value = 0;
                }
                return rc;

            }
            catch (Exception ex)
            {
                if (ex is OverflowException)
                {
                    // The overflow is rethrown as is rather than rewrapped, so callers see an
                    // OverflowException instead of a FatalErrorException.
                    throw;
                }

                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTGetChar(IntPtr opaqueContainer, String name, out char value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                int nativeValue;
                ReturnCode rc = NativeAPI.SDTGetIntWChar(opaqueContainer, out nativeValue, namePtr);

                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    // Convert.ToChar throws OverflowException for values outside 0 to 65535.
                    // Unlike in MSDTGetUInt64, the catch below rewraps that as a
                    // FatalErrorException.
                    value = Convert.ToChar(nativeValue);
                }
                else
                {
                    // '-' is the placeholder reported after a failed read.
                    value = '-';
                }
                return rc;

            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }
        internal static ReturnCode MSDTGetFloat(IntPtr opaqueContainer, String name, out float value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // Float and double reads need no conversion and are written by native directly.
                return NativeAPI.SDTGetFloat(opaqueContainer, out value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTGetDouble(IntPtr opaqueContainer, String name, out double value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                return NativeAPI.SDTGetDouble(opaqueContainer, out value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTGetString(IntPtr opaqueContainer, String name, out String value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                IntPtr ptr;
                ReturnCode rc = NativeAPI.SDTGetStringPtr(opaqueContainer, out ptr, namePtr);

                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    // The native read yields a pointer into the container, decoded into a managed
                    // string on OK; value is null otherwise.
                    value = Utilities.PtrToStringUTF8(ptr);
                }
                else
                {
                    value = null;
                }
                return rc;

            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTGetDestination(IntPtr opaqueContainer, String name, out IDestination value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                DestinationStruct destinationStruct = new DestinationStruct();
                // The struct is filled by reference with its marshalled size and becomes an
                // IDestination only on OK.
                ReturnCode rc = NativeAPI.SDTGetDestination(opaqueContainer,
                                                                 ref destinationStruct,
                                                                 (UInt32)Marshal.SizeOf(typeof(DestinationStruct)),
                                                                 namePtr);

                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    value = InteropUtilities.CreateIDestinationFromStruct(destinationStruct);
                }
                else
                {
                    value = null;
                }
                return rc;

            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTGetByteArray(IntPtr opaqueContainer, String name, out byte[] value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                IntPtr valuePtr;
                uint length = 0;
                ReturnCode rc = NativeAPI.SDTGetByteArrayPtr(opaqueContainer, out valuePtr, out length, namePtr);

                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    value = new byte[length];
                    // A zero length or a null data pointer gives an empty array without copying,
                    // while a failed read gives null, so callers can tell an empty value from a
                    // failed read.
                    if (length != 0 && valuePtr != IntPtr.Zero)
                    {
                        Marshal.Copy(valuePtr, value, 0, value.Length);
                    }
                }
                else
                {
                    value = null;
                }
                return rc;

            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTGetNull(IntPtr opaqueContainer, String name)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // Only the return code comes back; no value is read.
                return NativeAPI.SDTGetNull(opaqueContainer, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTGetSmfMsg(IntPtr opaqueContainer, String name, out ISmfMessage value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                IntPtr ptr = IntPtr.Zero;
                uint length = 0;
                ReturnCode rc = NativeAPI.SDTGetSmfPtr(opaqueContainer, out ptr, out length, namePtr);

                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    // The pointer and length go to SMFMessageImpl exactly as native returned them.
                    value = new SMFMessageImpl(ptr, length);
                }
                else
                {
                    value = null;
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTGetBool(IntPtr opaqueContainer, String name, out bool value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                byte nativeValue;
                ReturnCode rc = NativeAPI.SDTGetBoolean(opaqueContainer, out nativeValue, namePtr);

                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    // Any non-zero native byte counts as true, and a failed read reports false.
                    value = nativeValue != 0;
                }
                else
                {
                    value = false;
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        //
        // Add Container Field
        //
        internal static ReturnCode MSDTAddUInt8(IntPtr opaqueContainer, String name, byte value)
        {
            // The adders mirror the getters: an optional name, the value narrowed or reinterpreted
            // to the native type, and the name freed in finally.
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                return NativeAPI.SDTAddUint8(opaqueContainer, value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddUInt64(IntPtr opaqueContainer, String name, Int64 value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // The Int64 is reinterpreted as ulong, so under unchecked arithmetic a negative
                // argument reaches native as a large unsigned value; -1 becomes
                // 18446744073709551615.
                return NativeAPI.SDTAddUint64(opaqueContainer, (ulong)value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddUInt32(IntPtr opaqueContainer, String name, Int64 value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // The Int64 is narrowed to uint, so callers must keep it within 0 to 4294967295
                // for the stored value to equal the argument.
                return NativeAPI.SDTAddUint32(opaqueContainer, (uint)value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddUInt16(IntPtr opaqueContainer, String name, Int32 value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // The Int32 is narrowed to ushort, and values outside 0 to 65535 do not keep their
                // value; under unchecked arithmetic 70000 becomes 4464.
                return NativeAPI.SDTAddUint16(opaqueContainer, (ushort)value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddString(IntPtr opaqueContainer, String name, String value)
        {
            IntPtr namePtr = IntPtr.Zero;
            IntPtr valuePtr = IntPtr.Zero;

            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }
                // The value is converted without a null check, unlike the name.
                valuePtr = Utilities.StringToHGlobalUTF8(value);

                return NativeAPI.SDTAddString(opaqueContainer, valuePtr, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                // The two buffers are freed independently, so the name is still freed when the
                // value conversion or the native call fails after it.
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
                if (valuePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(valuePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddSmfMsg(IntPtr opaqueContainer, String name, ISmfMessage message)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // Casts to SMFMessageImpl to reach its raw pointer and length. Any other
                // ISmfMessage implementation raises InvalidCastException, which is rewrapped as a
                // FatalErrorException.
                return NativeAPI.SDTAddSmfMessage(opaqueContainer, ((SMFMessageImpl)message).SMFMessagePtr, ((SMFMessageImpl)message).SMFMessageLength, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddUnknownField(IntPtr opaqueContainer, String name, IUnknownSDTField field)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // Same concrete-type cast, here to UnknownSDTFieldImpl, with the same rewrapping
                // of a cast failure.
                return NativeAPI.SDTAddUnknownField(opaqueContainer, ((UnknownSDTFieldImpl)field).SDTFieldPtr, ((UnknownSDTFieldImpl)field).SDTFieldLength, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddSDTContainer(IntPtr opaqueContainer, String name, IntPtr subContainer)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // subContainer is a raw native container handle added under the given name.
                return NativeAPI.SDTAddContainer(opaqueContainer, subContainer, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTGetMap(IntPtr container, String name, out IMapContainer value)
        {
            IntPtr namePtr = IntPtr.Zero;
            IntPtr subContainer = IntPtr.Zero;
            value = null;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                ReturnCode rc = NativeAPI.SDTGetSubMap(container, out subContainer, namePtr);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    // The native sub-map handle is wrapped only on OK. value was set to null up
                    // front, so every failure path returns null.
                    value = new SDTMapContainerImpl(subContainer);
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTGetStream(IntPtr container, String name, out IStreamContainer value)
        {
            IntPtr namePtr = IntPtr.Zero;
            IntPtr subContainer = IntPtr.Zero;
            value = null;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                ReturnCode rc = NativeAPI.SDTGetSubStream(container, out subContainer, namePtr);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    // Stream twin of MSDTGetMap, with the same OK-only wrap.
                    value = new SDTStreamContainerImpl(subContainer);
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddNull(IntPtr opaqueContainer, String name)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // Adds a null entry; no value argument is involved.
                return NativeAPI.SDTAddNull(opaqueContainer, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddInt8(IntPtr opaqueContainer, String name, Int16 value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // The Int16 is narrowed to sbyte, so only -128 to 127 keep their value.
                return NativeAPI.SDTAddInt8(opaqueContainer, (sbyte)value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddInt64(IntPtr opaqueContainer, String name, Int64 value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // Int64, Int16, float and double match their native types and pass without
                // conversion.
                return NativeAPI.SDTAddInt64(opaqueContainer, value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddInt16(IntPtr opaqueContainer, String name, Int16 value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                return NativeAPI.SDTAddInt16(opaqueContainer, value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddFloat(IntPtr opaqueContainer, String name, float value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                return NativeAPI.SDTAddFloat(opaqueContainer, value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddDouble(IntPtr opaqueContainer, String name, double value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                return NativeAPI.SDTAddDouble(opaqueContainer, value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddDestination(IntPtr opaqueContainer, String name, IDestination destination)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                DestinationStruct dest = InteropUtilities.CreateStructFromIDestination(destination);
                // Marshal.SizeOf on the struct instance gives the same size as on its type, which
                // other calls here use.
                return NativeAPI.SDTAddDestination(opaqueContainer, ref dest, (UInt32)Marshal.SizeOf(dest), namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddChar(IntPtr opaqueContainer, String name, char value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // The char is passed as a wide character without conversion.
                return NativeAPI.SDTAddWChar(opaqueContainer, value, namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddByteArray(IntPtr opaqueContainer, String name, byte[] values)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // An empty array is sent as a zero pointer with length 0 without pinning. A null
                // array throws NullReferenceException on Length, which is rewrapped as a
                // FatalErrorException.
                if (values.Length == 0)
                {
                    return NativeAPI.SDTAddByteArray(opaqueContainer, IntPtr.Zero, 0, namePtr);
                }

                unsafe
                {
                    // Pinned only for the native call; returning from inside fixed releases the
                    // pin as the block exits.
                    fixed (byte* valuesFixed = values)
                    {
                        return NativeAPI.SDTAddByteArray(opaqueContainer, new IntPtr(valuesFixed), (UInt32)values.Length, namePtr);
                    }
                }
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        internal static ReturnCode MSDTAddBool(IntPtr opaqueContainer, String name, bool value)
        {
            IntPtr namePtr = IntPtr.Zero;
            try
            {
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name);
                }

                // The bool is sent as a byte, 1 for true and 0 for false.
                return NativeAPI.SDTAddBoolean(opaqueContainer, (byte)(value ? 1 : 0), namePtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }
            }
        }

        //
        // Misc APIs
        //

        internal static ReturnCode MSDTGetNextField(IntPtr opaqueMapContainer, out String name, out ISDTField field)
        {
            // Reads the container's next entry. On OK both the field and its name are returned,
            // the name decoded from the pointer native supplies; otherwise both are null.
            IntPtr retPtr = IntPtr.Zero;
            SDTField_Struct sdtFieldStruct = new SDTField_Struct();

            try
            {
                ReturnCode rc = NativeAPI.SDTGetNextField(opaqueMapContainer, ref sdtFieldStruct, (uint)Marshal.SizeOf(typeof(SDTField_Struct)), ref retPtr);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    field = new SDTFieldImpl(sdtFieldStruct);
                    name = Utilities.PtrToStringUTF8(retPtr);
                }
                else
                {
                    field = null;
                    name = null;
                }

                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSDTContainerRewind(IntPtr opaqueContainer)
        {
            try
            {
                // Rewind forwards only the handle, and its result comes back as a return code.
                return NativeAPI.SDTRewindContainer(opaqueContainer);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static bool MSDTContainerHasNext(IntPtr opaqueContainer)
        {
            try
            {
                // A non-zero native int maps to true.
                return NativeAPI.SDTContainerHasNext(opaqueContainer) != 0;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSDTGetFieldFromBinaryAttachment(IntPtr opaqueMessagePtr, out ISDTField field)
        {
            SDTField_Struct nativeField = new SDTField_Struct();

            try
            {
                // Reads the binary attachment as a single structured field, filled by reference
                // and wrapped only on OK.
                ReturnCode rc = NativeAPI.MessageGetBinaryAttachmentField(opaqueMessagePtr, ref nativeField, (uint)Marshal.SizeOf(typeof(SDTField_Struct)));
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    field = new SDTFieldImpl(nativeField);
                }
                else
                {
                    field = null;
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSDTGetTextFromBinaryAttachment(IntPtr message, ref IntPtr textPtr)
        {
            try
            {
                // textPtr is ref and receives a native pointer that this wrapper neither decodes
                // nor frees.
                return NativeAPI.MessageGetBinaryAttachmentString(message, ref textPtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MSDTSetTextToBinaryAttachment(IntPtr message, String s)
        {
            // Converted before the try, so a conversion failure is not rewrapped. The finally
            // frees the copy after the native setter returns.
            IntPtr textPtr = Utilities.StringToHGlobalUTF8(s);

            try
            {
                return NativeAPI.MessageSetBinaryAttachmentString(message, textPtr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (textPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(textPtr);
                }
            }
        }

        //---------------------------------------------------------
        // Cache ClientAPIs
        //---------------------------------------------------------

        // Cache session APIs
        internal static ReturnCode MCacheSessionCancelRequests(IntPtr opaqueCacheSession)
        {
            // Not throwing any exceptions at this point.
            return NativeAPI.SolcacheCancelCacheRequests(opaqueCacheSession);
        }

        internal static ReturnCode MCacheSessionSendRequest(IntPtr opaqueCacheSession, ulong cacheRequestId, ITopic topic,
            bool subscribeToo, CacheLiveDataAction action, SolCacheEventCallbackFunc callbackFunc, CacheRequestOptions reqOpts)
        {
            try
            {
                // Builds the request flags from the action's numeric value, plus NO_SUBSCRIBE when
                // subscribeToo is false and RETURN_EVERYTHING whenever a callback is supplied.
                // With subscribeToo false and a callback all three parts are set; with
                // subscribeToo true and no callback only the action remains.
                uint flags = (uint)action | (!subscribeToo ? (uint)RequestFlag.NO_SUBSCRIBE : 0) | (callbackFunc != null ? (uint)RequestFlag.RETURN_EVERYTHING : 0);
                // flags2 carries RETURN_TO_ALL_DELIVER_TO_ONE only when the topic asks for it and
                // is 0 otherwise.
                uint flags2 = topic.IsReceiveAllDeliverToOne ? (uint)RequestFlag.RETURN_TO_ALL_DELIVER_TO_ONE : 0;

                // reqOpts selects the call: null sends the plain request, and anything else sends
                // the sequence variant with its start and end numbers. Both casts require a
                // TopicImpl, and any other ITopic raises InvalidCastException, which is rewrapped.
                if (reqOpts == null)
                {
                    // Regular API
                    return NativeAPI.SolcacheSendCacheRequest(opaqueCacheSession, ((TopicImpl)topic).GetUnmanagedHandle(), cacheRequestId, callbackFunc, IntPtr.Zero, flags, flags2);
                }
                else
                {
                    // Sequence API
                    return NativeAPI.SolcacheSendCacheRequestSequence(opaqueCacheSession, ((TopicImpl)topic).GetUnmanagedHandle(), cacheRequestId, callbackFunc, IntPtr.Zero, flags, flags2,
                        reqOpts.startSeqNumber, reqOpts.endSeqNumber);
                }
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MCacheSessionCreate(IntPtr opaqueSession, IntPtr[] props, out IntPtr opaqueCacheSession)
        {
            try
            {
                // props goes first in the native call, as in flow creation, and opaqueCacheSession
                // comes back from native.
                return NativeAPI.SolcacheCreateSession(props, opaqueSession, out opaqueCacheSession);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MCacheSessionDestroy(ref IntPtr opaqueCacheSession)
        {
            try
            {
                // By-reference handle, like the other destroy wrappers.
                return NativeAPI.SolcacheDestroySession(ref opaqueCacheSession);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }


        //
        // Misc apis
        //
        internal static ReturnCode MTalvoVioAppendToVersion(IVersion v)
        {
            // Replaces the native version record with one that names both the .NET layer and the
            // native library. Each field becomes a new ANSI string combining the two, so a native
            // variant V becomes ".NET API / V". The struct is then marshalled into a fresh block
            // that goes to SetVersion.
            IntPtr ptr = IntPtr.Zero;

            // Nothing to append if the native variant already names the .NET API
            if (v.NativeTalvoVioVariant.Contains(".NET"))
            {
                return ReturnCode.TALVOVIO_OK;
            }

            try
            {
                VersionInfoStruct newVersion = new VersionInfoStruct();
                newVersion.dateTime = Marshal.StringToHGlobalAnsi(".NET API " + v.AssemblyBuildDate + " / C API " + v.NativeTalvoVioBuildDate);
                newVersion.version = Marshal.StringToHGlobalAnsi(".NET API " + v.AssemblyInformationalVersion + " / C API " + v.NatvieTalvoVioVersion);
                newVersion.variant = Marshal.StringToHGlobalAnsi(".NET API / " + v.NativeTalvoVioVariant);

                // Sized from the struct type. StructureToPtr gets false because the fresh block
                // holds no earlier structure to release.
                ptr = Marshal.AllocHGlobal(Marshal.SizeOf(newVersion.GetType()));
                Marshal.StructureToPtr(newVersion, ptr, false);

                return NativeAPI.SetVersion(ptr);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    // Frees the struct block once SetVersion has returned or thrown.
                    Marshal.FreeHGlobal(ptr);
                }
            }
        }

        internal static Int64 MGetMessageLevelStat(MessageLevelStatistic statEnum)
        {
            UInt64 result = 0;
            try
            {
                // Reads a message-level statistic with index 0. A non-OK code maps to -1, which is
                // the only failure signal; on success the UInt64 is cast to long.
                ReturnCode rc = NativeAPI.GetMessgeLevelStat((Int32)statEnum, 0, ref result);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    return (long)result;
                }
                return -1;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static Int64 MGetQuantaLevelStat(QuantaLevelStatistic statEnum, UInt32 index)
        {
            UInt64 result = 0;
            try
            {
                // Same native entry point as MGetMessageLevelStat, passing the quanta statistic's
                // number and the caller's index, with the same -1 on failure.
                ReturnCode rc = NativeAPI.GetMessgeLevelStat((Int32)statEnum, index, ref result);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    return (long)result;
                }
                return -1;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MCreateQueueNetworkName(string name, string virtualRouterName, IntPtr opaqueSession, bool durable, out string qnn)
        {
            IntPtr namePtr = IntPtr.Zero;
            IntPtr virtualRouterNamePtr = IntPtr.Zero;

            try
            {
                // One length variable receives both conversions' lengths and is not read
                // afterwards. A null name or router name leaves its pointer at zero, which goes to
                // native as is, and the finally frees only what was allocated.
                int length = 0;
                if (name != null)
                {
                    namePtr = Utilities.StringToHGlobalUTF8(name, out length);
                }

                if (virtualRouterName != null)
                {
                    virtualRouterNamePtr = Utilities.StringToHGlobalUTF8(virtualRouterName, out length);
                }

                // Both pointers are captured by the lambda and reused by every sized attempt, so
                // they are freed only after the helper returns.
                return GetStringPropertyWithRetry(
                    (bufferPtr, bufferSize) => NativeAPI.CreateQueueNetworkName(namePtr, virtualRouterNamePtr, opaqueSession, durable, bufferPtr, bufferSize),
                    out qnn);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (namePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(namePtr);
                }

                if (virtualRouterNamePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(virtualRouterNamePtr);
                }
            }
        }

        internal static ReturnCode MMessageGetBaggage(IntPtr msgPtr, out String str, out UInt64 baggageLen)
        {
            try
            {
                IntPtr resultPtr = IntPtr.Zero;
                str = null;
                baggageLen = 0;
                // baggageLen is an out parameter of the native call and reaches the caller
                // directly. The text is decoded only on OK, and the decode does not use that
                // length.
                ReturnCode rc = NativeAPI.MessageTracingGetBaggage(msgPtr, ref resultPtr, out baggageLen);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    str = Utilities.PtrToStringUTF8(resultPtr);
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetTraceId(IntPtr msgPtr, out byte[] traceIdByteArray, talvoVio_msg_tracing_context_type ctxtype)
        {
            IntPtr unmanagedBufferPtr = IntPtr.Zero;
            try
            {
                // Trace ids are read into a 16-byte array. Marshal.SizeOf of a byte is 1, so the
                // unmanaged buffer has the same byte count. Its contents are copied back only on
                // OK, and the array is null on failure.
                traceIdByteArray = new byte[16];
                int managedBufferSize = Marshal.SizeOf(traceIdByteArray[0]) * traceIdByteArray.Length;
                unmanagedBufferPtr = Marshal.AllocHGlobal(managedBufferSize);

                ReturnCode result = NativeAPI.MessageTracingGetTraceId(msgPtr, ctxtype, unmanagedBufferPtr, (uint)traceIdByteArray.Length);
                if (result == ReturnCode.TALVOVIO_OK)
                {
                    Marshal.Copy(unmanagedBufferPtr, traceIdByteArray, 0, managedBufferSize);
                }
                else
                {
                    traceIdByteArray = null;
                }

                return result;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (unmanagedBufferPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(unmanagedBufferPtr);
                }
            }
        }

        internal static ReturnCode MMessageGetSpanId(IntPtr msgPtr, out byte[] spanIdByteArray, talvoVio_msg_tracing_context_type ctxtype)
        {
            IntPtr unmanagedBufferPtr = IntPtr.Zero;
            try
            {
                // Span ids use an 8-byte array, and the 8 passed to native equals that array's
                // length.
                spanIdByteArray = new byte[8];
                int managedBufferSize = Marshal.SizeOf(spanIdByteArray[0]) * spanIdByteArray.Length;
                unmanagedBufferPtr = Marshal.AllocHGlobal(managedBufferSize);

                ReturnCode result = NativeAPI.MessageTracingGetSpanId(msgPtr, ctxtype, unmanagedBufferPtr, 8);
                if (result == ReturnCode.TALVOVIO_OK)
                {
                    Marshal.Copy(unmanagedBufferPtr, spanIdByteArray, 0, managedBufferSize);

                    // After a successful copy, a span id whose bytes are all zero is still turned
                    // into null. Null can therefore mean either a failed read or such a span id
                    // while the return code is OK.
                    if (!IsSpanIdValid(spanIdByteArray))
                    {
                        spanIdByteArray = null;
                    }
                }
                else
                {
                    spanIdByteArray = null;
                }

                return result;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (unmanagedBufferPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(unmanagedBufferPtr);
                }
            }
        }

        private static bool IsSpanIdValid(byte[] spanIdByteArray)
        {
            // Returns true at the first non-zero byte, and false only when every byte is zero,
            // which includes an empty array.
            foreach (byte b in spanIdByteArray)
            {
                if (b != 0x00)
                {
                    return true;
                }
            }

            return false;
        }

        internal static ReturnCode MMessageGetSampled(IntPtr msgPtr, out bool value, talvoVio_msg_tracing_context_type ctxtype)
        {
            try
            {
                byte result;
                // Any non-zero native byte counts as sampled, and a failed read reports false.
                ReturnCode rc = NativeAPI.MessageTracingIsSampled(msgPtr, ctxtype, out result);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    value = result != 0;
                }
                else
                {
                    value = false;
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageGetTraceState(IntPtr msgPtr, out String str, talvoVio_msg_tracing_context_type ctxtype, out UInt64 traceStateSize)
        {
            try
            {
                IntPtr resultPtr = IntPtr.Zero;
                str = null;
                traceStateSize = 0;
                ReturnCode rc = NativeAPI.MessageTracingGetTraceState(msgPtr, ctxtype, out resultPtr, out traceStateSize);
                if (rc == ReturnCode.TALVOVIO_OK)
                {
                    // Convert.ToInt32 throws OverflowException for a size above Int32.MaxValue,
                    // which the catch rewraps. Otherwise the text is decoded using the size native
                    // reported.
                    str = Utilities.PtrToStringUTF8(resultPtr, Convert.ToInt32(traceStateSize));
                }
                return rc;
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetBaggage(IntPtr msgPtr, string str)
        {
            IntPtr strPtr = IntPtr.Zero;
            // Null deletes the baggage. Otherwise a UTF-8 copy is set and freed after the call;
            // strPtr is declared outside both branches but only the non-null branch allocates it.
            if (str == null)
            {
                try
                {
                    return NativeAPI.MessageTracingDeleteBaggage(msgPtr);
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
            }
            else
            {
                try
                {
                    int length = 0;
                    strPtr = Utilities.StringToHGlobalUTF8(str, out length);

                    return NativeAPI.MessageTracingSetBaggage(msgPtr, strPtr);
                }
                catch (Exception ex)
                {
                    throw HandleInteropException(ex);
                }
                finally
                {
                    if (strPtr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(strPtr);
                    }
                }
            }
        }

        internal static ReturnCode MMessageSetTraceState(IntPtr msgPtr, string str, talvoVio_msg_tracing_context_type ctxtype)
        {
            IntPtr strPtr = IntPtr.Zero;

            try
            {
                strPtr = Utilities.StringToHGlobalUTF8(str);

                // There is no null branch: a null str goes to the converter as is, and the
                // null-conditional sends its length as 0.
                return NativeAPI.MessageTracingSetTraceStatePtr(msgPtr, ctxtype, strPtr, Convert.ToUInt64(str?.Length ?? 0));
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (strPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(strPtr);
                }
            }
        }

        internal static ReturnCode MMessageSetSampled(IntPtr msgPtr, bool value, talvoVio_msg_tracing_context_type ctxtype)
        {
            try
            {
                // The bool is sent as a byte, 1 for true and 0 for false.
                return NativeAPI.MessageTracingSetSampled(msgPtr, ctxtype, (byte)(value ? 1 : 0));
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
        }

        internal static ReturnCode MMessageSetSpanId(IntPtr msgPtr, byte[] spanIdByteArray, talvoVio_msg_tracing_context_type ctxtype)
        {
            IntPtr byteArr_p = IntPtr.Zero;

            try
            {
                // The id bytes are copied into a fresh unmanaged block of exactly their length,
                // passed with that length and freed in finally. No length check is made here, and
                // a null array throws NullReferenceException, which is rewrapped.
                byteArr_p = Marshal.AllocHGlobal(spanIdByteArray.Length);
                Marshal.Copy(spanIdByteArray, 0, byteArr_p, spanIdByteArray.Length);

                return NativeAPI.MessageTracingSetSpanId(msgPtr, ctxtype, byteArr_p, (uint)spanIdByteArray.Length);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (byteArr_p != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(byteArr_p);
                }
            }
        }

        internal static ReturnCode MMessageSetTraceId(IntPtr msgPtr, byte[] traceIdByteArray, talvoVio_msg_tracing_context_type ctxtype)
        {
            IntPtr byteArr_p = IntPtr.Zero;

            try
            {

                // Same copy-in pattern as MMessageSetSpanId, using the trace id array's own
                // length.
                byteArr_p = Marshal.AllocHGlobal(traceIdByteArray.Length);
                Marshal.Copy(traceIdByteArray, 0, byteArr_p, traceIdByteArray.Length);

                return NativeAPI.MessageTracingSetTraceId(msgPtr, ctxtype, byteArr_p, (uint)traceIdByteArray.Length);
            }
            catch (Exception ex)
            {
                throw HandleInteropException(ex);
            }
            finally
            {
                if (byteArr_p != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(byteArr_p);
                }
            }
        }
    }
}
