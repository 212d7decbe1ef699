/* Stand-in for the native libtalvovio library: the message object (implemented in msg.c, with
   its structured data in sdt.c, its tracing fields in tracing.c and replication group message ids
   in rmid.c).

   For the router and session code: a message handed to C# is a registered tv_msg_t
   (TV_KIND_MSG). Messages that C# passes in (send calls) are copied with tv_msg_dup under the
   message lock and only the copy is read. The fields of a copy that no C# object holds yet may be
   read and written directly (strings with tv_msg_set_str, which frees the old value); a copy is
   either handed to C# (which frees it with MessageFree) or freed with tv_msg_free. */
#ifndef TV_MSG_H
#define TV_MSG_H

#include "core.h"
#include "sdt.h"

/* A byte field: present when `set`; data is never NULL while set (one spare NUL byte follows the
   len bytes, so text fields can be read as strings). */
typedef struct tv_bytes {
    int set;
    uint8_t *data;
    uint32_t len;
} tv_bytes_t;

/* One trace context (creation or transport). */
typedef struct tv_trace {
    int hasTraceId, hasSpanId;
    uint8_t traceId[16];
    uint8_t spanId[8];
    uint8_t sampled;
    char *traceState;        /* NULL: none */
} tv_trace_t;

typedef struct tv_msg {
    /* ---- header fields a sender sets ---- */
    talvovio_destinationType_t destType, replyToType;
    char *dest, *replyTo;            /* NULL: none */
    uint32_t deliveryMode;           /* talvovio_deliveryMode_t */
    uint32_t cos;                    /* TALVOVIO_COS_1..3 */
    char *correlationId, *appMsgId, *appMsgType, *senderId, *httpContentType, *httpContentEncoding;
    tv_bytes_t correlationTag;       /* for the sender's ack events only: strip from deliveries */
    tv_bytes_t userData, xml;
    int hasSeqNum;
    uint64_t seqNum;
    int hasSenderTs;
    int64_t senderTs;                /* ms since 1970 */
    int64_t ttl, expiration;         /* 0: none */
    int32_t priority;                /* -1: none */
    int dmqEligible, elidingEligible, ackImmediately, deliverToOne, isReply;
    /* binary attachment: one field of type BYTEARRAY (raw bytes), STRING (text) or MAP / STREAM
       (a container owned by the message); hasAtt 0: none */
    int hasAtt;
    tv_sdt_field_t att;
    tv_sdt_t *userProps;             /* user property map, NULL: none */
    tv_trace_t trace[2];             /* indexed by talvovio_msgTracingContext_t */
    char *baggage;                   /* NULL: none */

    /* ---- fields only the router sets on the messages it delivers ---- */
    int hasAdMsgId;
    uint64_t adMsgId;                /* AD message id (FlowSendAck / FlowSettleMsg) */
    int redelivered;
    int hasDeliveryCount;            /* 0: MessageGetDeliveryCount FAILs (not from a flow) */
    int32_t deliveryCount;
    int hasRxTs;
    int64_t rxTs;                    /* receive timestamp, ms since 1970 */
    int hasTopicSeq;
    uint64_t topicSeq;
    talvovio_cacheStatus_t cacheStatus;  /* LIVE unless delivered by a cache request */
    int hasCacheRequestId;
    int64_t cacheRequestId;
    int discardIndication;
    int hasRmid;
    talvovio_rmid_t rmid;
    uint32_t *consumerIds;           /* XPE consumer ids matched, see tv_msg_set_consumer_ids */
    uint32_t consumerIdCount;

    /* ---- scratch: the encoding last handed out by MessageGetBinaryAttachmentPtr ---- */
    uint8_t *attEnc;
} tv_msg_t;

/* The lock of every message and container call (not held while C# runs). */
void tv_msg_lock(void);
void tv_msg_unlock(void);

/* New empty message, registered as a handle (Direct, COS_1, no fields). */
tv_msg_t *tv_msg_alloc(void);
/* Deep copy of a message handle (user property map and attachment trees included), registered
   and counted as a dup. Takes the lock; NULL (last error set) when m is not a live message. */
tv_msg_t *tv_msg_dup(const tv_msg_t *m);
/* Unregisters and frees a message (no-op for NULL or an already freed one). Takes the lock. */
void tv_msg_free(tv_msg_t *m);

/* Small accessors for the router (on a copy it holds). */
static inline const char *tv_msg_destination(const tv_msg_t *m, talvovio_destinationType_t *type)
{
    if (type != NULL)
        *type = m->dest != NULL ? m->destType : TALVOVIO_NULL_DESTINATION;
    return m->dest;
}
static inline const char *tv_msg_reply_to(const tv_msg_t *m, talvovio_destinationType_t *type)
{
    if (type != NULL)
        *type = m->replyTo != NULL ? m->replyToType : TALVOVIO_NULL_DESTINATION;
    return m->replyTo;
}
/* 1 when the destination is a queue (durable or temporary). */
static inline int tv_msg_to_queue(const tv_msg_t *m)
{
    return m->dest != NULL && (m->destType == TALVOVIO_QUEUE_DESTINATION || m->destType == TALVOVIO_QUEUE_TEMP_DESTINATION);
}
/* Replaces a string field of the message (value copied; NULL clears it). */
void tv_msg_set_str(char **field, const char *value);
/* Replaces the destination / reply-to (name NULL or type NULL_DESTINATION clears it). */
void tv_msg_set_destination(tv_msg_t *m, talvovio_destinationType_t type, const char *name);
void tv_msg_set_reply_to(tv_msg_t *m, talvovio_destinationType_t type, const char *name);
/* Replaces the consumer id list (count 0 clears it). */
void tv_msg_set_consumer_ids(tv_msg_t *m, const uint32_t *ids, uint32_t count);
/* Bytes of payload (attachment, XML, user data) for the byte counters. */
uint64_t tv_msg_payload_size(const tv_msg_t *m);

/* Implemented by the session code: writes the session's P2P inbox topic (reply-to base + "/#",
   see SessionConnect) into buf and returns its length, or -1 when `session` is not a live,
   connected session. */
int tv_session_p2p_inbox(talvovio_session_pt session, char *buf, size_t size);

/* ---- shared by msg.c, sdt.c, tracing.c (lock held) ---- */

/* The message behind a handle, or NULL when it is not a live message. */
tv_msg_t *tv_msg_get(talvovio_msg_pt h);
/* Takes the lock and returns the message of h; or releases the lock and returns NULL with the
   last error set (FAIL, PARAM_NULL_REFERENCE). */
tv_msg_t *tv_msg_lock_handle(talvovio_msg_pt h);
/* Releases the lock and returns rc. */
talvovio_returnCode_t tv_msg_unlock_rc(talvovio_returnCode_t rc);
/* NOT_FOUND with the last error set, for an absent field. */
talvovio_returnCode_t tv_not_found(const char *what);
/* FAIL PARAM_NULL_REFERENCE for a NULL argument. */
talvovio_returnCode_t tv_null_arg(const char *what);
/* The RMIDToString text of an id (buf of at least 42 bytes). */
void tv_rmid_format(const talvovio_rmid_t *rmid, char *buf);
/* Byte field helpers (data counted as a data block). */
/* A new data block: len bytes copied, with a NUL after them, counted by tv_block_alloc. */
void *tv_block_copy(const void *data, uint32_t len);
void tv_bytes_set(tv_bytes_t *b, const void *data, uint32_t len);
void tv_bytes_clear(tv_bytes_t *b);
/* Drops the binary attachment (a container attachment is freed with its handles). */
void tv_msg_clear_att(tv_msg_t *m);

/* Growable text of the dumps. */
typedef struct tv_text {
    char *s;
    size_t len, cap;
} tv_text_t;
void tv_text_add(tv_text_t *t, const char *fmt, ...) __attribute__((format(printf, 2, 3)));
/* Hex and printable characters of bytes, 16 per line, indented. */
void tv_text_hex(tv_text_t *t, const uint8_t *p, size_t n, int indent);

#endif
