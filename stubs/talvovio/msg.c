/* Stand-in for the native libtalvovio library: the message object (msg.h) and the exported
   functions of the header section "Message" (the structured data of messages is in sdt.c, their
   tracing fields in tracing.c, replication group message ids in rmid.c). */
#define _GNU_SOURCE
#include "msg.h"

#include <pthread.h>
#include <stdarg.h>
#include <stddef.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* ---- lock, handles, shared helpers ---- */

static pthread_mutex_t g_msgLock = PTHREAD_MUTEX_INITIALIZER;

void tv_msg_lock(void)
{
    pthread_mutex_lock(&g_msgLock);
}

void tv_msg_unlock(void)
{
    pthread_mutex_unlock(&g_msgLock);
}

tv_msg_t *tv_msg_get(talvovio_msg_pt h)
{
    return tv_handle_is(h, TV_KIND_MSG) ? h : NULL;
}

tv_msg_t *tv_msg_lock_handle(talvovio_msg_pt h)
{
    tv_msg_lock();
    tv_msg_t *m = tv_msg_get(h);
    if (m == NULL) {
        tv_msg_unlock();
        tv_bad_handle("message");
    }
    return m;
}

talvovio_returnCode_t tv_msg_unlock_rc(talvovio_returnCode_t rc)
{
    tv_msg_unlock();
    return rc;
}

talvovio_returnCode_t tv_not_found(const char *what)
{
    return tv_fail(TALVOVIO_NOT_FOUND, TALVOVIO_SUBCODE_OK, 0, "%s not present", what);
}

talvovio_returnCode_t tv_null_arg(const char *what)
{
    return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "NULL %s", what);
}

static talvovio_returnCode_t out_of_range(const char *what, long long value)
{
    return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0, "%s %lld out of range", what, value);
}

/* Message structs count as memory in use, as data blocks do (core.c). */
static void mem_add(int64_t bytes)
{
    tv_stat_add(TALVOVIO_STAT_CURRENT_TOTAL_MEMORY_IN_BYTES, bytes);
    tv_stat_add(TALVOVIO_STAT_CURRENT_TOTAL_MEMORY_IN_USE, bytes);
}

void *tv_block_copy(const void *data, uint32_t len)
{
    uint8_t *block = tv_malloc((size_t)len + 1);
    if (len > 0)
        memcpy(block, data, len);
    block[len] = 0;
    tv_block_alloc(len);
    return block;
}

void tv_bytes_set(tv_bytes_t *b, const void *data, uint32_t len)
{
    tv_bytes_clear(b);
    b->data = tv_block_copy(data, len);
    b->len = len;
    b->set = 1;
}

void tv_bytes_clear(tv_bytes_t *b)
{
    if (b->set)
        tv_block_free(b->len);
    free(b->data);
    memset(b, 0, sizeof *b);
}

static void bytes_copy(tv_bytes_t *to, const tv_bytes_t *from)
{
    memset(to, 0, sizeof *to);
    if (from->set)
        tv_bytes_set(to, from->data, from->len);
}

void tv_msg_set_str(char **field, const char *value)
{
    char *old = *field;
    *field = tv_strdup(value);
    free(old);
}

void tv_msg_clear_att(tv_msg_t *m)
{
    tv_sdt_field_clear(&m->att);
    free(m->attEnc);
    m->attEnc = NULL;
    m->hasAtt = 0;
}

/* ---- life cycle ---- */

static void msg_init(tv_msg_t *m)
{
    memset(m, 0, sizeof *m);
    m->destType = m->replyToType = TALVOVIO_NULL_DESTINATION;
    m->deliveryMode = TALVOVIO_DELIVERY_MODE_DIRECT;
    m->cos = TALVOVIO_COS_1;
    m->priority = -1;
    m->cacheStatus = TALVOVIO_CACHE_STATUS_LIVE;
    m->att.type = TALVOVIO_SDT_NULL;
}

/* The string fields of message m, which msg_clear frees and tv_msg_dup copies. */
#define MSG_STRINGS(m)                                                                                     \
    { &(m)->dest, &(m)->replyTo, &(m)->correlationId, &(m)->appMsgId, &(m)->appMsgType, &(m)->senderId,   \
      &(m)->httpContentType, &(m)->httpContentEncoding, &(m)->baggage,                                    \
      &(m)->trace[TALVOVIO_TRACING_TRANSPORT_CONTEXT].traceState,                                         \
      &(m)->trace[TALVOVIO_TRACING_CREATION_CONTEXT].traceState }

/* Frees everything the message holds and leaves it as msg_init did. */
static void msg_clear(tv_msg_t *m)
{
    char **strings[] = MSG_STRINGS(m);
    for (size_t i = 0; i < sizeof strings / sizeof strings[0]; i++)
        free(*strings[i]);
    tv_bytes_clear(&m->correlationTag);
    tv_bytes_clear(&m->userData);
    tv_bytes_clear(&m->xml);
    tv_msg_clear_att(m);
    tv_sdt_free(m->userProps);
    free(m->consumerIds);
    msg_init(m);
}

static tv_msg_t *msg_new(talvovio_msgStat_t counter)
{
    tv_msg_t *m = tv_malloc(sizeof *m);
    msg_init(m);
    tv_handle_add(m, TV_KIND_MSG);
    tv_stat_add(counter, 1);
    tv_stat_add(TALVOVIO_STAT_CURRENT_NUM_OF_MESSAGES_ALLOCATED, 1);
    mem_add(sizeof *m);
    return m;
}

static void msg_delete(tv_msg_t *m)
{
    tv_handle_remove(m, TV_KIND_MSG);
    msg_clear(m);
    free(m);
    tv_stat_add(TALVOVIO_STAT_NUM_OF_MESSAGE_FREE_PERFORMED, 1);
    tv_stat_add(TALVOVIO_STAT_CURRENT_NUM_OF_MESSAGES_ALLOCATED, -1);
    mem_add(-(int64_t)sizeof *m);
}

tv_msg_t *tv_msg_alloc(void)
{
    tv_msg_lock();
    tv_msg_t *m = msg_new(TALVOVIO_STAT_NUM_OF_MESSAGE_ALLOCATION_PERFORMED);
    tv_msg_unlock();
    return m;
}

void tv_msg_free(tv_msg_t *m)
{
    tv_msg_lock();
    if (tv_msg_get(m) != NULL)
        msg_delete(m);
    tv_msg_unlock();
}

tv_msg_t *tv_msg_dup(const tv_msg_t *src)
{
    const tv_msg_t *s = tv_msg_lock_handle((talvovio_msg_pt)src);
    if (s == NULL)
        return NULL;
    tv_msg_t *d = msg_new(TALVOVIO_STAT_NUM_OF_MESSAGE_DUP_PERFORMED);
    *d = *s;
    char **strings[] = MSG_STRINGS(d);
    for (size_t i = 0; i < sizeof strings / sizeof strings[0]; i++)
        *strings[i] = tv_strdup(*strings[i]);
    bytes_copy(&d->correlationTag, &s->correlationTag);
    bytes_copy(&d->userData, &s->userData);
    bytes_copy(&d->xml, &s->xml);
    tv_sdt_field_copy(&d->att, &s->att);
    d->userProps = s->userProps != NULL ? tv_sdt_dup(s->userProps) : NULL;
    d->consumerIds = NULL;
    d->consumerIdCount = 0;
    tv_msg_set_consumer_ids(d, s->consumerIds, s->consumerIdCount);
    d->attEnc = NULL;
    tv_msg_unlock();
    return d;
}

talvovio_returnCode_t MessageAlloc(talvovio_msg_pt *opaqueMsg)
{
    if (opaqueMsg == NULL)
        return tv_null_arg("message pointer");
    *opaqueMsg = tv_msg_alloc();
    return TALVOVIO_OK;
}

talvovio_returnCode_t MessageFree(talvovio_msg_pt *opaqueMsg)
{
    if (opaqueMsg == NULL || *opaqueMsg == NULL)
        return TALVOVIO_OK;
    tv_msg_t *m = tv_msg_lock_handle(*opaqueMsg);
    if (m == NULL)
        return TALVOVIO_FAIL;
    msg_delete(m);
    *opaqueMsg = NULL;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageReset(talvovio_msg_pt h)
{
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    msg_clear(m);
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

/* ---- accessors for the router ---- */

static void set_dest(talvovio_destinationType_t *type, char **name, talvovio_destinationType_t t, const char *n)
{
    if (t == TALVOVIO_NULL_DESTINATION)
        n = NULL;
    tv_msg_set_str(name, n);
    *type = n != NULL ? t : TALVOVIO_NULL_DESTINATION;
}

void tv_msg_set_destination(tv_msg_t *m, talvovio_destinationType_t type, const char *name)
{
    set_dest(&m->destType, &m->dest, type, name);
}

void tv_msg_set_reply_to(tv_msg_t *m, talvovio_destinationType_t type, const char *name)
{
    set_dest(&m->replyToType, &m->replyTo, type, name);
}

void tv_msg_set_consumer_ids(tv_msg_t *m, const uint32_t *ids, uint32_t count)
{
    free(m->consumerIds);
    m->consumerIds = NULL;
    m->consumerIdCount = 0;
    if (count > 0) {
        m->consumerIds = tv_malloc(count * sizeof *ids);
        memcpy(m->consumerIds, ids, count * sizeof *ids);
        m->consumerIdCount = count;
    }
}

uint64_t tv_msg_payload_size(const tv_msg_t *m)
{
    uint64_t n = m->userData.len + m->xml.len;
    if (m->hasAtt && m->att.sub == NULL)
        n += m->att.len;
    else if (m->hasAtt) {
        uint32_t len;
        free(tv_sdt_encode(m->att.sub, &len));
        n += len;
    }
    return n;
}

/* ---- string fields ---- */

#define STRING_FIELD(Name, member, what)                                                   \
    talvovio_returnCode_t MessageGet##Name(talvovio_msg_pt h, const char **value)          \
    {                                                                                      \
        if (value == NULL)                                                                 \
            return tv_null_arg("value pointer");                                           \
        tv_msg_t *m = tv_msg_lock_handle(h);                                               \
        if (m == NULL)                                                                     \
            return TALVOVIO_FAIL;                                                          \
        *value = m->member;                                                                \
        return tv_msg_unlock_rc(m->member != NULL ? TALVOVIO_OK : tv_not_found(what));     \
    }                                                                                      \
    talvovio_returnCode_t MessageSet##Name(talvovio_msg_pt h, const char *value)           \
    {                                                                                      \
        if (value == NULL)                                                                 \
            return tv_null_arg(what);                                                      \
        tv_msg_t *m = tv_msg_lock_handle(h);                                               \
        if (m == NULL)                                                                     \
            return TALVOVIO_FAIL;                                                          \
        tv_msg_set_str(&m->member, value);                                                 \
        return tv_msg_unlock_rc(TALVOVIO_OK);                                              \
    }                                                                                      \
    talvovio_returnCode_t MessageDelete##Name(talvovio_msg_pt h)                           \
    {                                                                                      \
        tv_msg_t *m = tv_msg_lock_handle(h);                                               \
        if (m == NULL)                                                                     \
            return TALVOVIO_FAIL;                                                          \
        tv_msg_set_str(&m->member, NULL);                                                  \
        return tv_msg_unlock_rc(TALVOVIO_OK);                                              \
    }

STRING_FIELD(ApplicationMessageId, appMsgId, "application message id")
STRING_FIELD(ApplicationMessageType, appMsgType, "application message type")
STRING_FIELD(CorrelationId, correlationId, "correlation id")
STRING_FIELD(SenderId, senderId, "sender id")
STRING_FIELD(HttpContentType, httpContentType, "HTTP content type")
STRING_FIELD(HttpContentEncoding, httpContentEncoding, "HTTP content encoding")

/* ---- byte fields ---- */

#define BYTES_FIELD(GetName, SetName, member, what)                                                     \
    talvovio_returnCode_t GetName(talvovio_msg_pt h, const void **data, uint32_t *length)               \
    {                                                                                                   \
        if (data == NULL || length == NULL)                                                             \
            return tv_null_arg("data or length pointer");                                               \
        tv_msg_t *m = tv_msg_lock_handle(h);                                                            \
        if (m == NULL)                                                                                  \
            return TALVOVIO_FAIL;                                                                       \
        if (!m->member.set)                                                                             \
            return tv_msg_unlock_rc(tv_not_found(what));                                                \
        *data = m->member.data;                                                                         \
        *length = m->member.len;                                                                        \
        return tv_msg_unlock_rc(TALVOVIO_OK);                                                           \
    }                                                                                                   \
    talvovio_returnCode_t SetName(talvovio_msg_pt h, const void *data, uint32_t length)                 \
    {                                                                                                   \
        if (data == NULL && length > 0)                                                                 \
            return tv_null_arg(what);                                                                   \
        tv_msg_t *m = tv_msg_lock_handle(h);                                                            \
        if (m == NULL)                                                                                  \
            return TALVOVIO_FAIL;                                                                       \
        tv_bytes_set(&m->member, data, length);                                                         \
        return tv_msg_unlock_rc(TALVOVIO_OK);                                                           \
    }

BYTES_FIELD(MessageGetCorrelationTagPtr, MessageSetCorrelationTag, correlationTag, "correlation tag")
BYTES_FIELD(MessageGetUserDataPtr, MessageSetUserData, userData, "user data")
BYTES_FIELD(MessageGetXmlPtr, MessageSetXml, xml, "XML content")

/* ---- flags (get 0/1, set OK) ---- */

static int32_t get_flag(talvovio_msg_pt h, size_t offset)
{
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return 0;
    int32_t v = *(int *)((char *)m + offset) != 0;
    tv_msg_unlock();
    return v;
}

static talvovio_returnCode_t set_flag(talvovio_msg_pt h, size_t offset, int value)
{
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    *(int *)((char *)m + offset) = value != 0;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

#define FLAG(GetName, SetName, member, type)                                           \
    int32_t GetName(talvovio_msg_pt h)                                                 \
    {                                                                                  \
        return get_flag(h, offsetof(tv_msg_t, member));                                \
    }                                                                                  \
    talvovio_returnCode_t SetName(talvovio_msg_pt h, type value)                       \
    {                                                                                  \
        return set_flag(h, offsetof(tv_msg_t, member), value);                         \
    }

FLAG(MessageIsDMQEligible, MessageSetDMQEligible, dmqEligible, talvovio_bool_t)
FLAG(MessageIsElidingEligible, MessageSetElidingEligible, elidingEligible, talvovio_bool_t)
FLAG(MessageGetIsAckImmediately, MessageSetAckImmediately, ackImmediately, talvovio_bool_t)
FLAG(MessageIsDeliverToOne, MessageSetDeliverToOne, deliverToOne, uint8_t)
FLAG(MessageIsReply, MessageSetAsReplyMsg, isReply, talvovio_bool_t)

talvovio_bool_t MessageIsDiscardIndication(talvovio_msg_pt h)
{
    return get_flag(h, offsetof(tv_msg_t, discardIndication));
}

talvovio_bool_t MessageIsRedelivered(talvovio_msg_pt h)
{
    return get_flag(h, offsetof(tv_msg_t, redelivered));
}

/* ---- numeric fields ---- */

/* Optional 64-bit field: OK with the value, or NOT_FOUND. */
static talvovio_returnCode_t get_opt64(talvovio_msg_pt h, size_t hasOffset, size_t valueOffset, void *value,
                                       const char *what)
{
    if (value == NULL)
        return tv_null_arg("value pointer");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    if (!*(int *)((char *)m + hasOffset))
        return tv_msg_unlock_rc(tv_not_found(what));
    memcpy(value, (char *)m + valueOffset, 8);
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

static talvovio_returnCode_t set_opt64(talvovio_msg_pt h, size_t hasOffset, size_t valueOffset, const void *value)
{
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    *(int *)((char *)m + hasOffset) = value != NULL;
    if (value != NULL)
        memcpy((char *)m + valueOffset, value, 8);
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

#define OPT64(has, member) offsetof(tv_msg_t, has), offsetof(tv_msg_t, member)

talvovio_returnCode_t MessageGetSequenceNumber(talvovio_msg_pt h, uint64_t *sequenceNumber)
{
    return get_opt64(h, OPT64(hasSeqNum, seqNum), sequenceNumber, "sequence number");
}

talvovio_returnCode_t MessageSetSequenceNumber(talvovio_msg_pt h, uint64_t sequenceNumber)
{
    return set_opt64(h, OPT64(hasSeqNum, seqNum), &sequenceNumber);
}

talvovio_returnCode_t MessageDeleteSequenceNumber(talvovio_msg_pt h)
{
    return set_opt64(h, OPT64(hasSeqNum, seqNum), NULL);
}

talvovio_returnCode_t MessageGetTxTimestamp(talvovio_msg_pt h, int64_t *timestamp)
{
    return get_opt64(h, OPT64(hasSenderTs, senderTs), timestamp, "sender timestamp");
}

talvovio_returnCode_t MessageSetSenderTimestamp(talvovio_msg_pt h, int64_t timestamp)
{
    return set_opt64(h, OPT64(hasSenderTs, senderTs), &timestamp);
}

talvovio_returnCode_t MessageDeleteSenderTimestamp(talvovio_msg_pt h)
{
    return set_opt64(h, OPT64(hasSenderTs, senderTs), NULL);
}

talvovio_returnCode_t MessageGetRxTimestamp(talvovio_msg_pt h, int64_t *timestamp)
{
    return get_opt64(h, OPT64(hasRxTs, rxTs), timestamp, "receive timestamp");
}

talvovio_returnCode_t MessageGetTopicSequenceNumber(talvovio_msg_pt h, uint64_t *topicSequenceNumber)
{
    return get_opt64(h, OPT64(hasTopicSeq, topicSeq), topicSequenceNumber, "topic sequence number");
}

talvovio_returnCode_t MessageGetADMessageId(talvovio_msg_pt h, uint64_t *adMessageId)
{
    return get_opt64(h, OPT64(hasAdMsgId, adMsgId), adMessageId, "AD message id");
}

talvovio_returnCode_t MessageGetCacheRequestId(talvovio_msg_pt h, int64_t *cacheRequestId)
{
    return get_opt64(h, OPT64(hasCacheRequestId, cacheRequestId), cacheRequestId, "cache request id");
}

/* Plain 64-bit field (TTL, expiration): OK, 0 when unset. */
static talvovio_returnCode_t get64(talvovio_msg_pt h, size_t offset, int64_t *value)
{
    if (value == NULL)
        return tv_null_arg("value pointer");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    *value = *(int64_t *)((char *)m + offset);
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

static talvovio_returnCode_t set64(talvovio_msg_pt h, size_t offset, int64_t value)
{
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    *(int64_t *)((char *)m + offset) = value;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageGetTimeToLive(talvovio_msg_pt h, int64_t *timeToLive)
{
    return get64(h, offsetof(tv_msg_t, ttl), timeToLive);
}

talvovio_returnCode_t MessageSetTimeToLive(talvovio_msg_pt h, int64_t timeToLive)
{
    return set64(h, offsetof(tv_msg_t, ttl), timeToLive);
}

talvovio_returnCode_t MessageGetExpiration(talvovio_msg_pt h, int64_t *expiration)
{
    return get64(h, offsetof(tv_msg_t, expiration), expiration);
}

talvovio_returnCode_t MessageSetExpiration(talvovio_msg_pt h, int64_t expiration)
{
    return set64(h, offsetof(tv_msg_t, expiration), expiration);
}

/* 32-bit field with the allowed values lo..hi (and -1 = none for the priority). */
static talvovio_returnCode_t get32(talvovio_msg_pt h, size_t offset, void *value, int noneIsNotFound, const char *what)
{
    if (value == NULL)
        return tv_null_arg("value pointer");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    int32_t v = *(int32_t *)((char *)m + offset);
    if (noneIsNotFound && v == -1)
        return tv_msg_unlock_rc(tv_not_found(what));
    memcpy(value, &v, 4);
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

static talvovio_returnCode_t set32(talvovio_msg_pt h, size_t offset, int32_t value, int ok, const char *what)
{
    if (!ok)
        return out_of_range(what, value);
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    *(int32_t *)((char *)m + offset) = value;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageGetDeliveryMode(talvovio_msg_pt h, uint32_t *deliveryMode)
{
    return get32(h, offsetof(tv_msg_t, deliveryMode), deliveryMode, 0, "delivery mode");
}

talvovio_returnCode_t MessageSetDeliveryMode(talvovio_msg_pt h, uint32_t deliveryMode)
{
    return set32(h, offsetof(tv_msg_t, deliveryMode), (int32_t)deliveryMode,
                 deliveryMode == TALVOVIO_DELIVERY_MODE_DIRECT || deliveryMode == TALVOVIO_DELIVERY_MODE_PERSISTENT
                 || deliveryMode == TALVOVIO_DELIVERY_MODE_NON_PERSISTENT, "delivery mode");
}

talvovio_returnCode_t MessageGetClassOfService(talvovio_msg_pt h, uint32_t *cos)
{
    return get32(h, offsetof(tv_msg_t, cos), cos, 0, "class of service");
}

talvovio_returnCode_t MessageSetClassOfService(talvovio_msg_pt h, uint32_t cos)
{
    return set32(h, offsetof(tv_msg_t, cos), (int32_t)cos, cos <= TALVOVIO_COS_3, "class of service");
}

talvovio_returnCode_t MessageGetPriority(talvovio_msg_pt h, int32_t *priority)
{
    return get32(h, offsetof(tv_msg_t, priority), priority, 1, "priority");
}

talvovio_returnCode_t MessageSetPriority(talvovio_msg_pt h, int32_t priority)
{
    return set32(h, offsetof(tv_msg_t, priority), priority, priority >= -1 && priority <= 255, "priority");
}

talvovio_returnCode_t MessageGetDeliveryCount(talvovio_msg_pt h, int32_t *deliveryCount)
{
    if (deliveryCount == NULL)
        return tv_null_arg("delivery count pointer");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    if (!m->hasDeliveryCount)
        return tv_msg_unlock_rc(tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_DELIVERY_COUNT_NOT_SUPPORTED, 0,
                                        "Delivery count is only known for messages received on a flow"));
    *deliveryCount = m->deliveryCount;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_cacheStatus_t MessageGetCacheMsgStatus(talvovio_msg_pt h)
{
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_CACHE_STATUS_INVALID;
    talvovio_cacheStatus_t s = m->cacheStatus;
    tv_msg_unlock();
    return s;
}

/* ---- consumer ids ---- */

talvovio_returnCode_t MessageGetConsumerIdPtr(talvovio_msg_pt h, const void **data, uint32_t *length)
{
    if (data == NULL || length == NULL)
        return tv_null_arg("data or length pointer");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    if (m->consumerIdCount == 0)
        return tv_msg_unlock_rc(tv_not_found("consumer id list"));
    *data = m->consumerIds;
    *length = m->consumerIdCount * (uint32_t)sizeof *m->consumerIds;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageGetConsumerIAtIndex(talvovio_msg_pt h, uint32_t index, uint32_t *consumerId)
{
    if (consumerId == NULL)
        return tv_null_arg("consumer id pointer");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    if (index >= m->consumerIdCount)
        return tv_msg_unlock_rc(tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0,
                                        "Consumer id index %u, the message has %u", index, m->consumerIdCount));
    *consumerId = m->consumerIds[index];
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageGetConsumerIdCount(talvovio_msg_pt h, uint32_t *count)
{
    if (count == NULL)
        return tv_null_arg("count pointer");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    *count = m->consumerIdCount;
    return tv_msg_unlock_rc(m->consumerIdCount > 0 ? TALVOVIO_OK : tv_not_found("consumer id list"));
}

/* ---- destinations ---- */

static talvovio_returnCode_t get_dest(talvovio_msg_pt h, talvovio_destination_t *destination, uint32_t destinationSize,
                                      int replyTo)
{
    if (destination == NULL || destinationSize < sizeof *destination)
        return out_of_range("destination struct size", destinationSize);
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    const char *name = replyTo ? tv_msg_reply_to(m, &destination->destType) : tv_msg_destination(m, &destination->destType);
    destination->dest = name;
    return tv_msg_unlock_rc(name != NULL ? TALVOVIO_OK : tv_not_found(replyTo ? "reply-to" : "destination"));
}

static talvovio_returnCode_t set_dest_checked(talvovio_msg_pt h, const talvovio_destination_t *destination,
                                              uint32_t destinationSize, int replyTo)
{
    if (destination == NULL)
        return tv_null_arg("destination");
    if (destinationSize < sizeof *destination || destination->destType < TALVOVIO_NULL_DESTINATION
        || destination->destType > TALVOVIO_QUEUE_TEMP_DESTINATION)
        return out_of_range("destination type", destination->destType);
    if (destination->destType != TALVOVIO_NULL_DESTINATION && destination->dest == NULL)
        return tv_null_arg("destination name");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    if (replyTo)
        tv_msg_set_reply_to(m, destination->destType, destination->dest);
    else
        tv_msg_set_destination(m, destination->destType, destination->dest);
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageGetDestination(talvovio_msg_pt h, talvovio_destination_t *destination, uint32_t destinationSize)
{
    return get_dest(h, destination, destinationSize, 0);
}

talvovio_returnCode_t MessageSetDestination(talvovio_msg_pt h, const talvovio_destination_t *destination,
                                            uint32_t destinationSize)
{
    return set_dest_checked(h, destination, destinationSize, 0);
}

talvovio_returnCode_t MessageGetReplyToDestination(talvovio_msg_pt h, talvovio_destination_t *destination,
                                                   uint32_t destinationSize)
{
    return get_dest(h, destination, destinationSize, 1);
}

talvovio_returnCode_t MessageSetReplyToDestination(talvovio_msg_pt h, const talvovio_destination_t *destination,
                                                   uint32_t destinationSize)
{
    return set_dest_checked(h, destination, destinationSize, 1);
}

talvovio_returnCode_t MessageDeleteReplyToDestination(talvovio_msg_pt h)
{
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    tv_msg_set_reply_to(m, TALVOVIO_NULL_DESTINATION, NULL);
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

/* The session's inbox topic into buf (asked before the message lock is taken). */
static talvovio_returnCode_t inbox_of(talvovio_session_pt session, char *buf, size_t size)
{
    int n = tv_session_p2p_inbox(session, buf, size);
    if (n < 0 || (size_t)n >= size)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0,
                       "Bad session pointer, or the session has no P2P inbox (not connected)");
    return TALVOVIO_OK;
}

talvovio_returnCode_t MessageSetReplyToSuffix(talvovio_msg_pt h, talvovio_session_pt session, const char *suffix)
{
    char inbox[512];
    if (inbox_of(session, inbox, sizeof inbox) != TALVOVIO_OK)
        return TALVOVIO_FAIL;
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    char *topic = NULL;
    if (asprintf(&topic, "%s%s", inbox, suffix != NULL ? suffix : "") < 0)
        abort();
    tv_msg_set_reply_to(m, TALVOVIO_TOPIC_DESTINATION, topic);
    free(topic);
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageGetDestinationTopicSuffix(talvovio_msg_pt h, talvovio_session_pt session, const char **suffix)
{
    char inbox[512];
    if (suffix == NULL)
        return tv_null_arg("suffix pointer");
    if (inbox_of(session, inbox, sizeof inbox) != TALVOVIO_OK)
        return TALVOVIO_FAIL;
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    size_t n = strlen(inbox);
    int topic = m->destType == TALVOVIO_TOPIC_DESTINATION || m->destType == TALVOVIO_TOPIC_TEMP_DESTINATION;
    if (m->dest == NULL || !topic || strncmp(m->dest, inbox, n) != 0)
        return tv_msg_unlock_rc(tv_not_found("destination topic suffix"));
    *suffix = m->dest + n;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

/* ---- dump ---- */

void tv_text_add(tv_text_t *t, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(NULL, 0, fmt, ap);
    va_end(ap);
    if (n < 0)
        return;
    if (t->len + (size_t)n + 1 > t->cap) {
        t->cap = (t->len + (size_t)n + 1) * 2;
        t->s = realloc(t->s, t->cap);
        if (t->s == NULL)
            abort();
    }
    va_start(ap, fmt);
    vsnprintf(t->s + t->len, (size_t)n + 1, fmt, ap);
    va_end(ap);
    t->len += (size_t)n;
}

void tv_text_hex(tv_text_t *t, const uint8_t *p, size_t n, int indent)
{
    for (size_t at = 0; at < n; at += 16) {
        tv_text_add(t, "%*s", indent, "");
        for (size_t i = at; i < at + 16; i++) {
            if (i < n)
                tv_text_add(t, "%02x ", p[i]);
            else
                tv_text_add(t, "   ");
        }
        tv_text_add(t, "  ");
        for (size_t i = at; i < at + 16 && i < n; i++)
            tv_text_add(t, "%c", p[i] >= 0x20 && p[i] < 0x7f ? p[i] : '.');
        tv_text_add(t, "\n");
    }
}

#define LINE(t, label, ...)                     \
    do {                                        \
        tv_text_add(t, "%s:%*s", label, (int)(39 - strlen(label)), ""); \
        tv_text_add(t, __VA_ARGS__);            \
        tv_text_add(t, "\n");                   \
    } while (0)

static const char *dest_kind(talvovio_destinationType_t type)
{
    switch (type) {
    case TALVOVIO_QUEUE_DESTINATION: return "Queue";
    case TALVOVIO_QUEUE_TEMP_DESTINATION: return "Temporary Queue";
    case TALVOVIO_TOPIC_TEMP_DESTINATION: return "Temporary Topic";
    default: return "Topic";
    }
}

static void dump_bytes(tv_text_t *t, const char *label, const tv_bytes_t *b, int full)
{
    if (!b->set)
        return;
    LINE(t, label, "len=%u", b->len);
    if (full)
        tv_text_hex(t, b->data, b->len, 2);
}

static void dump_trace(tv_text_t *t, const char *label, const tv_trace_t *tr)
{
    if (!tr->hasTraceId && !tr->hasSpanId && !tr->sampled && tr->traceState == NULL)
        return;
    tv_text_add(t, "%s:\n", label);
    if (tr->hasTraceId) {
        tv_text_add(t, "  %-38s", "Trace Id:");
        for (int i = 0; i < 16; i++)
            tv_text_add(t, "%02x", tr->traceId[i]);
        tv_text_add(t, "\n");
    }
    if (tr->hasSpanId) {
        tv_text_add(t, "  %-38s", "Span Id:");
        for (int i = 0; i < 8; i++)
            tv_text_add(t, "%02x", tr->spanId[i]);
        tv_text_add(t, "\n");
    }
    tv_text_add(t, "  %-38s%s\n", "Sampled:", tr->sampled ? "yes" : "no");
    if (tr->traceState != NULL)
        tv_text_add(t, "  %-38s'%s'\n", "Trace State:", tr->traceState);
}

/* Brief: the header fields that are set, with payload sizes. Full: the payloads as well. */
static void dump(tv_text_t *t, const tv_msg_t *m, int full)
{
    static const char *const modes[] = { "DIRECT", "PERSISTENT", "NONPERSISTENT" };
    if (m->dest != NULL)
        LINE(t, "Destination", "%s '%s'", dest_kind(m->destType), m->dest);
    if (m->replyTo != NULL)
        LINE(t, "Reply To", "%s '%s'", dest_kind(m->replyToType), m->replyTo);
    LINE(t, "Delivery Mode", "%s", modes[m->deliveryMode >> 4]);
    LINE(t, "Class Of Service", "COS%u", m->cos + 1);
    const struct { const char *label, *value; } strings[] = {
        { "Correlation Id", m->correlationId }, { "Application Message Id", m->appMsgId },
        { "Application Message Type", m->appMsgType }, { "Sender Id", m->senderId },
        { "HTTP Content Type", m->httpContentType }, { "HTTP Content Encoding", m->httpContentEncoding },
    };
    for (size_t i = 0; i < sizeof strings / sizeof strings[0]; i++)
        if (strings[i].value != NULL)
            LINE(t, strings[i].label, "'%s'", strings[i].value);
    if (m->hasSenderTs)
        LINE(t, "Sender Timestamp", "%lld ms", (long long)m->senderTs);
    if (m->hasSeqNum)
        LINE(t, "Sequence Number", "%llu", (unsigned long long)m->seqNum);
    if (m->ttl != 0)
        LINE(t, "Time To Live", "%lld ms", (long long)m->ttl);
    if (m->expiration != 0)
        LINE(t, "Expiration", "%lld ms", (long long)m->expiration);
    if (m->priority != -1)
        LINE(t, "Priority", "%d", m->priority);
    const struct { const char *label; int on; } flags[] = {
        { "DMQ Eligible", m->dmqEligible }, { "Eliding Eligible", m->elidingEligible },
        { "Ack Immediately", m->ackImmediately }, { "Deliver To One", m->deliverToOne },
        { "Reply Message", m->isReply }, { "Redelivered", m->redelivered },
        { "Discard Indication", m->discardIndication },
    };
    for (size_t i = 0; i < sizeof flags / sizeof flags[0]; i++)
        if (flags[i].on)
            tv_text_add(t, "%s\n", flags[i].label);
    if (m->hasRxTs)
        LINE(t, "Receive Timestamp", "%lld ms", (long long)m->rxTs);
    if (m->hasAdMsgId)
        LINE(t, "Message Id", "%llu", (unsigned long long)m->adMsgId);
    if (m->hasDeliveryCount)
        LINE(t, "Delivery Count", "%d", m->deliveryCount);
    if (m->hasRmid) {
        char text[42];
        tv_rmid_format(&m->rmid, text);
        LINE(t, "Replication Group Message Id", "%s", text);
    }
    if (m->hasTopicSeq)
        LINE(t, "Topic Sequence Number", "%llu", (unsigned long long)m->topicSeq);
    if (m->cacheStatus == TALVOVIO_CACHE_STATUS_CACHED || m->cacheStatus == TALVOVIO_CACHE_STATUS_SUSPECT)
        LINE(t, "Cache Status", "%s", m->cacheStatus == TALVOVIO_CACHE_STATUS_CACHED ? "CACHED" : "SUSPECT");
    if (m->hasCacheRequestId)
        LINE(t, "Cache Request Id", "%lld", (long long)m->cacheRequestId);
    if (m->consumerIdCount > 0) {
        tv_text_add(t, "%-40s", "Consumer Ids:");
        for (uint32_t i = 0; i < m->consumerIdCount; i++)
            tv_text_add(t, "%s%u", i ? ", " : "", m->consumerIds[i]);
        tv_text_add(t, "\n");
    }
    dump_trace(t, "Creation Context", &m->trace[TALVOVIO_TRACING_CREATION_CONTEXT]);
    dump_trace(t, "Transport Context", &m->trace[TALVOVIO_TRACING_TRANSPORT_CONTEXT]);
    if (m->baggage != NULL)
        LINE(t, "Baggage", "'%s'", m->baggage);
    if (m->userProps != NULL) {
        LINE(t, "User Property Map", "%u fields", m->userProps->count);
        tv_sdt_dump(t, m->userProps, 2);
    }
    dump_bytes(t, "User Data", &m->userData, full);
    dump_bytes(t, "XML", &m->xml, full);
    if (!m->hasAtt)
        return;
    if (m->att.sub != NULL) {
        LINE(t, "Binary Attachment", "%s, %u fields", m->att.sub->isMap ? "map" : "stream", m->att.sub->count);
        if (full)
            tv_sdt_dump(t, m->att.sub, 2);
    } else if (m->att.type == TALVOVIO_SDT_STRING) {
        LINE(t, "Binary Attachment", "text, len=%u", m->att.len);
        if (full)
            tv_text_add(t, "  '%s'\n", (const char *)m->att.data);
    } else {
        LINE(t, "Binary Attachment", "len=%u", m->att.len);
        if (full)
            tv_text_hex(t, m->att.data, m->att.len, 2);
    }
}

talvovio_returnCode_t MessageDumpExt(talvovio_msg_pt h, char *buffer, uint32_t bufferSize, uint32_t mode)
{
    if (buffer == NULL || bufferSize == 0)
        return tv_null_arg("dump buffer");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    tv_text_t t = { NULL, 0, 0 };
    tv_text_add(&t, "%s", "");
    dump(&t, m, mode != TALVOVIO_MSGDUMP_BRIEF);
    tv_msg_unlock();
    size_t n = t.len < bufferSize - 1 ? t.len : bufferSize - 1;
    memcpy(buffer, t.s, n);
    buffer[n] = '\0';
    free(t.s);
    return TALVOVIO_OK;
}

talvovio_returnCode_t MessageDump(talvovio_msg_pt h, char *buffer, uint32_t bufferSize)
{
    return MessageDumpExt(h, buffer, bufferSize, TALVOVIO_MSGDUMP_FULL);
}
