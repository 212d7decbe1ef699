/*
 * Writes trace context fields of a message through native setters. For each field it asks the
 * message for the TraceContextImpl found under that field's key, and that context's type decides
 * where the native call writes. The message is checked for disposal before its handle is used. IDs
 * are first checked for exact byte length, and setting the trace ID of the outgoing context also
 * clears that context's trace state.
 */
using System;

using BrireRen.Talvovio.Utils.Types;
using BrireRen.Talvovio.Messaging.Trace.Propagation;

namespace BrireRen.Talvovio.Messaging.Native
{
    internal class TraceContextSetterImpl : ITraceContextSetter
    {
        /// <summary>
        /// Required lengths are 16 bytes for a trace ID and 8 for a span ID. Null, or any other
        /// length such as a 15- or 17-byte array, raises ArgumentException before the message is
        /// touched.
        /// </summary>
        private const Int32 TRACE_ID_BYTES_LENGTH = 16;
        private const Int32 SPAN_ID_BYTES_LENGTH = 8;

        static readonly string MESSAGE_DISPOSED_ERRMSG = "Cannot access a disposed message";
        BasicMessageImpl _messageImpl;

        internal TraceContextSetterImpl(BasicMessageImpl basicMessageImpl)
        {
            _messageImpl = basicMessageImpl;
        }

        public byte[] TraceId
        {
            set
            {
                // retCode starts as TALVOVIO_FAIL so that a missing context reaches
                // GuardAgainstFail as a failure with "Failed to get context".
                ReturnCode retCode = ReturnCode.TALVOVIO_FAIL;
                
                if (value == null || value.Length != TRACE_ID_BYTES_LENGTH) 
                {
                    throw new ArgumentException("TraceId size should be 16 bytes");
                }
                // The "traceId" key selects which of the message's contexts receives the value;
                // the other setters use their own keys the same way.
                TraceContextImpl ctx = _messageImpl.findContext("traceId");
                if (ctx == null) {
                    Utilities.GuardAgainstFail(retCode, "Failed to get context");
                }

                Utilities.GuardAgainstAlreadyDisposed(_messageImpl._IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

                retCode = MAdapter.MMessageSetTraceId(_messageImpl.GetUnmanagedHandle(), value, ctx.GetContextType());
                if (retCode == ReturnCode.TALVOVIO_OK)
                {
                    if (ctx.GetContextType() == talvoVio_msg_tracing_context_type.TALVOVIO_MSG_TRACING_CONTEXT_OUTGOING)
                    {
                        // Assume outgoing tracecontext for our purposes might have offered tracestate earlier.
                        // Any 'set' tracecontext will implicitly reset the incoming tracestate in SDK
                        // So betetr to reset here.
                        retCode = MAdapter.MMessageSetTraceState(_messageImpl.GetUnmanagedHandle(), null, ctx.GetContextType());
                    }
                    // retCode is still OK here unless clearing the outgoing trace state returned
                    // another code, which is then reported with the reset message.
                    if (retCode == ReturnCode.TALVOVIO_OK)
                    {
                        return; // no errors
                    }
                    Utilities.GuardAgainstFail(retCode, "Failed to reset TraceState in TransportContext");
                    return;
                }
                Utilities.GuardAgainstFail(retCode, "Failed to set TraceId");
                return;
            }
        }

        public byte[] SpanId
        {
            set
            {
                ReturnCode retCode = ReturnCode.TALVOVIO_FAIL;
                
                if (value == null || value.Length != SPAN_ID_BYTES_LENGTH) 
                {
                    throw new ArgumentException("SpanId size should be 8 bytes");
                }
                TraceContextImpl ctx = _messageImpl.findContext("spanId");
                if (ctx == null) {
                    Utilities.GuardAgainstFail(retCode, "Failed to get context");
                }

                Utilities.GuardAgainstAlreadyDisposed(_messageImpl._IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

                // Unlike the TraceId setter, setting the span ID leaves the trace state as it is.
                retCode = MAdapter.MMessageSetSpanId(_messageImpl.GetUnmanagedHandle(), value, ctx.GetContextType());
                if (retCode == ReturnCode.TALVOVIO_OK)
                {
                    return; // no errors
                }
                Utilities.GuardAgainstFail(retCode, "Failed to set SpanId");
                return;
            }
        }

        public Boolean Sampled
        {
            set
            {
                ReturnCode retCode = ReturnCode.TALVOVIO_FAIL;
 
                // Sampled has no value check; only the context lookup and the disposal check come
                // before the native call.
                TraceContextImpl ctx = _messageImpl.findContext("sampled");
                if (ctx == null) {
                    Utilities.GuardAgainstFail(retCode, "Failed to get context");
                }

                Utilities.GuardAgainstAlreadyDisposed(_messageImpl._IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

                retCode = MAdapter.MMessageSetSampled(_messageImpl.GetUnmanagedHandle(), value, ctx.GetContextType());
                if (retCode == ReturnCode.TALVOVIO_OK)
                {
                    return; // no errors
                }
                Utilities.GuardAgainstFail(retCode, "Failed to set Sampled");
                return;
            }
        }

        public string TraceState
        {
            set
            {
                ReturnCode retCode = ReturnCode.TALVOVIO_FAIL;
               
                TraceContextImpl ctx = _messageImpl.findContext("traceState");
                if (ctx == null) {
                    Utilities.GuardAgainstFail(retCode, "Failed to get context");
                }

                Utilities.GuardAgainstAlreadyDisposed(_messageImpl._IsDisposed(), MESSAGE_DISPOSED_ERRMSG);

                // The value is passed through as given, including null; the TraceId setter uses
                // null the same way to clear the outgoing trace state.
                retCode = MAdapter.MMessageSetTraceState(_messageImpl.GetUnmanagedHandle(), value, ctx.GetContextType());
                if (retCode == ReturnCode.TALVOVIO_OK)
                {
                    return; // no errors
                }
                Utilities.GuardAgainstFail(retCode, "Failed to set TraceState");
                return;
            }
        }
    }
}
