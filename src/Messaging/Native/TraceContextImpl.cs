/*
 * Reads one trace context of a message, chosen by the context type given at construction, through
 * native getters on the message's unmanaged handle. Each property checks that the message isn't
 * disposed, resets its backing field and uses that field as the out target of the native call. For
 * the IDs and the state, NOT_FOUND yields null and other non-OK codes go to GuardAgainstFail.
 */
using System;

using BrireRen.Talvovio.Utils.Types;
using BrireRen.Talvovio.Messaging.Trace.Propagation;
using BrireRen.Talvovio.Messaging.Native.Interop;

namespace BrireRen.Talvovio.Messaging.Native
{
    internal class TraceContextImpl : ITraceContext
    {
        public readonly string MESSAGE_DISPOSED_ERRMSG = "Cannot access a disposed message";
        private BasicMessageImpl _message;

        private string _traceState;
        private byte[] _traceId;
        private byte[] _spanId;
        private bool _sampled;
        /// <summary>
        /// Selects which of the message's contexts every getter reads. TraceContextSetterImpl reads
        /// it through GetContextType to choose the context it writes.
        /// </summary>
        private talvoVio_msg_tracing_context_type contextType;

        internal TraceContextImpl(BasicMessageImpl message, talvoVio_msg_tracing_context_type ctxType)
        {
            _message = message;
            contextType = ctxType;
        }

        public talvoVio_msg_tracing_context_type GetContextType()
        {
            return contextType;
        }

        public byte[] TraceId
        {
            get
            {
                Utilities.GuardAgainstAlreadyDisposed(_message._IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
                this._traceId = null;
                // The backing field is overwritten on every read, so it only ever holds the latest
                // result from the native getter.
                ReturnCode retCode = MAdapter.MMessageGetTraceId(_message.GetUnmanagedHandle(), out this._traceId, this.contextType);
                if (retCode == ReturnCode.TALVOVIO_OK)
                {
                    return this._traceId;

                }
                else if (retCode == ReturnCode.TALVOVIO_NOT_FOUND)
                {
                    return null;
                }
                else
                {
                    Utilities.GuardAgainstFail(retCode, "Failed to get TraceId");
                    return null;
                }
            }
        }

        public byte[] SpanId
        {
            get
            {
                Utilities.GuardAgainstAlreadyDisposed(_message._IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
                this._spanId = null;
                // Same pattern as TraceId, reading the span ID bytes of this context.
                ReturnCode retCode = MAdapter.MMessageGetSpanId(_message.GetUnmanagedHandle(), out this._spanId, this.contextType);
                if (retCode == ReturnCode.TALVOVIO_OK)
                {
                    return this._spanId;

                }
                else if (retCode == ReturnCode.TALVOVIO_NOT_FOUND)
                {
                    return null;
                }
                else
                {
                    Utilities.GuardAgainstFail(retCode, "Failed to get SpanId");
                    return null;
                }
            }
        }

        public bool Sampled
        {
            get
            {
                Utilities.GuardAgainstAlreadyDisposed(_message._IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
                this._sampled = false;
                // The return code of MMessageGetSampled is not examined; the property returns the
                // out value left by the call.
                MAdapter.MMessageGetSampled(_message.GetUnmanagedHandle(), out this._sampled, this.contextType);
                return this._sampled;
            }
        }

        public string TraceState
        {
            get
            {
                Utilities.GuardAgainstAlreadyDisposed(_message._IsDisposed(), MESSAGE_DISPOSED_ERRMSG);
                this._traceState = null;
                UInt64 stateSize = 0;
                ReturnCode retCode = MAdapter.MMessageGetTraceState(_message.GetUnmanagedHandle(), out this._traceState, this.contextType, out stateSize);
                // An OK code with a reported size of 0 also gives null, so an empty trace state
                // reads the same as a missing one.
                if (retCode == ReturnCode.TALVOVIO_OK)
                {
                   if (stateSize > 0)
                    {
                        return this._traceState;
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (retCode == ReturnCode.TALVOVIO_NOT_FOUND)
                {
                    return null;
                }
                else
                {
                    Utilities.GuardAgainstFail(retCode, "Failed to get TraceState");
                    return null;
                }
            }
        }
    }
}
