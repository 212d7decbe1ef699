/* Stand-in for the native libtalvovio library: the exported functions of the header section
   "Message tracing" (two trace contexts and the baggage, kept in the message, see msg.h). */
#include "msg.h"

#include <string.h>

/* The message and its trace context, with the lock taken; NULL (lock released, error set) for a
   bad handle or context type. */
static tv_trace_t *lock_trace(talvovio_msg_pt h, talvovio_msgTracingContext_t type)
{
    if (type != TALVOVIO_TRACING_TRANSPORT_CONTEXT && type != TALVOVIO_TRACING_CREATION_CONTEXT) {
        tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0, "Unknown trace context type %d", (int)type);
        return NULL;
    }
    tv_msg_t *m = tv_msg_lock_handle(h);
    return m != NULL ? &m->trace[type] : NULL;
}

/* The trace id (16 bytes) or span id (8 bytes) of a context. */
static talvovio_returnCode_t get_id(talvovio_msg_pt h, talvovio_msgTracingContext_t type, int span, void *buffer,
                                    uint32_t bufferSize)
{
    size_t size = span ? 8 : 16;
    if (buffer == NULL || bufferSize < size)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0, "Buffer of %u bytes for a %zu-byte id",
                       bufferSize, size);
    tv_trace_t *tr = lock_trace(h, type);
    if (tr == NULL)
        return TALVOVIO_FAIL;
    if (!(span ? tr->hasSpanId : tr->hasTraceId))
        return tv_msg_unlock_rc(tv_not_found(span ? "span id" : "trace id"));
    memcpy(buffer, span ? tr->spanId : tr->traceId, size);
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

static talvovio_returnCode_t set_id(talvovio_msg_pt h, talvovio_msgTracingContext_t type, int span, const void *id,
                                    uint32_t length)
{
    size_t size = span ? 8 : 16;
    if (id == NULL || length != size)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0, "A %s id has %zu bytes, not %u",
                       span ? "span" : "trace", size, length);
    tv_trace_t *tr = lock_trace(h, type);
    if (tr == NULL)
        return TALVOVIO_FAIL;
    memcpy(span ? tr->spanId : tr->traceId, id, size);
    *(span ? &tr->hasSpanId : &tr->hasTraceId) = 1;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageTracingGetTraceId(talvovio_msg_pt h, talvovio_msgTracingContext_t type, void *buffer,
                                               uint32_t bufferSize)
{
    return get_id(h, type, 0, buffer, bufferSize);
}

talvovio_returnCode_t MessageTracingSetTraceId(talvovio_msg_pt h, talvovio_msgTracingContext_t type, const void *traceId,
                                               uint32_t length)
{
    return set_id(h, type, 0, traceId, length);
}

talvovio_returnCode_t MessageTracingGetSpanId(talvovio_msg_pt h, talvovio_msgTracingContext_t type, void *buffer,
                                              uint32_t bufferSize)
{
    return get_id(h, type, 1, buffer, bufferSize);
}

talvovio_returnCode_t MessageTracingSetSpanId(talvovio_msg_pt h, talvovio_msgTracingContext_t type, const void *spanId,
                                              uint32_t length)
{
    return set_id(h, type, 1, spanId, length);
}

talvovio_returnCode_t MessageTracingIsSampled(talvovio_msg_pt h, talvovio_msgTracingContext_t type, uint8_t *sampled)
{
    if (sampled == NULL)
        return tv_null_arg("sampled pointer");
    tv_trace_t *tr = lock_trace(h, type);
    if (tr == NULL)
        return TALVOVIO_FAIL;
    *sampled = tr->sampled;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageTracingSetSampled(talvovio_msg_pt h, talvovio_msgTracingContext_t type, uint8_t sampled)
{
    tv_trace_t *tr = lock_trace(h, type);
    if (tr == NULL)
        return TALVOVIO_FAIL;
    tr->sampled = sampled != 0;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageTracingGetTraceState(talvovio_msg_pt h, talvovio_msgTracingContext_t type,
                                                  const char **traceState, uint64_t *traceStateLength)
{
    if (traceState == NULL || traceStateLength == NULL)
        return tv_null_arg("trace state or length pointer");
    tv_trace_t *tr = lock_trace(h, type);
    if (tr == NULL)
        return TALVOVIO_FAIL;
    if (tr->traceState == NULL)
        return tv_msg_unlock_rc(tv_not_found("trace state"));
    *traceState = tr->traceState;
    *traceStateLength = strlen(tr->traceState);
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

/* The length C# passes counts UTF-16 characters, not bytes: the NUL ends the text. An empty
   trace state is none. */
talvovio_returnCode_t MessageTracingSetTraceStatePtr(talvovio_msg_pt h, talvovio_msgTracingContext_t type,
                                                     const char *traceState, uint64_t traceStateLength)
{
    (void)traceStateLength;
    tv_trace_t *tr = lock_trace(h, type);
    if (tr == NULL)
        return TALVOVIO_FAIL;
    tv_msg_set_str(&tr->traceState, traceState != NULL && *traceState != '\0' ? traceState : NULL);
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageTracingGetBaggage(talvovio_msg_pt h, const char **baggage, uint64_t *baggageLength)
{
    if (baggage == NULL || baggageLength == NULL)
        return tv_null_arg("baggage or length pointer");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    if (m->baggage == NULL)
        return tv_msg_unlock_rc(tv_not_found("baggage"));
    *baggage = m->baggage;
    *baggageLength = strlen(m->baggage);
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageTracingSetBaggage(talvovio_msg_pt h, const char *baggage)
{
    if (baggage == NULL)
        return tv_null_arg("baggage");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    tv_msg_set_str(&m->baggage, baggage);
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageTracingDeleteBaggage(talvovio_msg_pt h)
{
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    tv_msg_set_str(&m->baggage, NULL);
    return tv_msg_unlock_rc(TALVOVIO_OK);
}
