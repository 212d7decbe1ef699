/* Stand-in for the native libtalvovio library: the in-process message router (one per process,
   partitioned by VPN name): topic rules, the send path and direct delivery. See router.h. */
#define _GNU_SOURCE
#include "router.h"

#include <stdlib.h>
#include <string.h>

static pthread_mutex_t g_routerMutex = PTHREAD_MUTEX_INITIALIZER;
static tv_vpn_t *g_vpns;

void tv_router_lock(void)
{
    pthread_mutex_lock(&g_routerMutex);
}

void tv_router_unlock(void)
{
    pthread_mutex_unlock(&g_routerMutex);
}

int tv_router_lock_remove(void *h, tv_kind_t kind)
{
    tv_router_lock();
    if (tv_handle_remove(h, kind))
        return 1;
    tv_router_unlock();
    return 0;
}

void *tv_router_lock_handle(void *h, tv_kind_t kind, const char *what)
{
    tv_router_lock();
    if (tv_handle_is(h, kind))
        return h;
    tv_router_unlock();
    tv_bad_handle(what);
    return NULL;
}

int tv_router_wait(pthread_cond_t *cond, int64_t deadlineMs)
{
    return tv_cond_wait_until(cond, &g_routerMutex, deadlineMs);
}

/* ---- topics ---- */

talvovio_returnCode_t tv_topic_check(const char *topic)
{
    if (topic == NULL || *topic == '\0')
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_INVALID_TOPIC_SYNTAX, 0, "Topic must have at least 1 character");
    size_t chars = 0;
    for (const char *p = topic; *p != '\0'; p++) {
        if (((unsigned char)*p & 0xC0) != 0x80)
            chars++;
        if (*p == '/' && (p == topic || p[1] == '\0' || p[1] == '/'))
            return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_INVALID_TOPIC_SYNTAX, 0, "Topic '%s' has an empty level", topic);
        if (*p == '*' && p[1] != '\0' && p[1] != '/')
            return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_INVALID_TOPIC_SYNTAX, 0,
                           "Topic '%s' has an illegal wildcard ('*' must end its level)", topic);
    }
    if (chars > 250)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_TOPIC_TOO_LARGE, 0, "Topic has %zu characters, at most 250", chars);
    return TALVOVIO_OK;
}

int tv_topic_match(const char *sub, const char *topic)
{
    for (;;) {
        size_t sl = strcspn(sub, "/"), tl = strcspn(topic, "/");
        int subLast = sub[sl] == '\0';
        if (subLast && sl == 1 && sub[0] == '>')
            return 1;                             /* one or more levels remain in topic */
        if (sl > 0 && sub[sl - 1] == '*') {
            if (tl < sl - 1 || memcmp(sub, topic, sl - 1) != 0)
                return 0;                         /* prefix wildcard within the level */
        } else if (sl != tl || memcmp(sub, topic, sl) != 0) {
            return 0;
        }
        int topicLast = topic[tl] == '\0';
        if (subLast || topicLast)
            return subLast && topicLast;
        sub += sl + 1;
        topic += tl + 1;
    }
}

/* ---- partitions ---- */

tv_vpn_t *tv_router_vpn(const char *name)
{
    for (tv_vpn_t *v = g_vpns; v != NULL; v = v->next)
        if (strcmp(v->name, name) == 0)
            return v;
    tv_vpn_t *v = tv_calloc(1, sizeof *v);
    v->name = tv_strdup(name);
    v->next = g_vpns;
    g_vpns = v;
    return v;
}

tv_session_t *tv_router_find_client(tv_vpn_t *vpn, const char *clientName)
{
    for (tv_session_t *s = vpn->sessions; s != NULL; s = s->vpnNext)
        if (strcmp(s->clientName, clientName) == 0)
            return s;
    return NULL;
}

/* ---- delivery ---- */

typedef struct rx_job {
    void *handle;                /* the session or flow the callback is called with */
    talvovio_session_rxMsgCallback_ft callback;
    void *user;
    tv_msg_t *msg;
} rx_job_t;

static void rx_run(void *arg)
{
    rx_job_t *j = arg;
    if (j->callback(j->handle, j->msg, j->user) != TALVOVIO_CALLBACK_TAKE_MSG)
        tv_msg_free(j->msg);
    free(j);
}

static void rx_drop(void *arg)
{
    rx_job_t *j = arg;
    tv_msg_free(j->msg);
    free(j);
}

void tv_router_post_rx(tv_context_t *ctx, void *handle, const void *owner,
                       talvovio_session_rxMsgCallback_ft callback, void *user, tv_msg_t *msg)
{
    rx_job_t *j = tv_malloc(sizeof *j);
    j->handle = handle;
    j->callback = callback;
    j->user = user;
    j->msg = msg;
    tv_ctx_post(ctx, owner, rx_run, rx_drop, j);
}

tv_msg_t *tv_router_copy_for(tv_session_t *r, tv_msg_t *m)
{
    tv_msg_t *c = tv_msg_dup(m);
    tv_bytes_clear(&c->correlationTag);
    tv_msg_set_consumer_ids(c, NULL, 0);
    c->hasRxTs = tv_session_prop_on(r, "SESSION_RCV_TIMESTAMP");
    c->rxTs = c->hasRxTs ? tv_wallclock_ms() : 0;
    return c;
}

static void count_rx(tv_session_t *r, const tv_msg_t *m)
{
    uint64_t bytes = tv_msg_payload_size(m);
    r->rx[TALVOVIO_STATS_RX_TOTAL_DATA_MSGS]++;
    r->rx[TALVOVIO_STATS_RX_TOTAL_DATA_BYTES] += bytes;
    r->rx[TALVOVIO_STATS_RX_DIRECT_MSGS]++;
    r->rx[TALVOVIO_STATS_RX_DIRECT_BYTES] += bytes;
}

/* Completes the request of r that reply m (which reaches r) answers; 1 when there was one. */
static int complete_request(tv_session_t *r, tv_msg_t *m)
{
    if (!m->isReply || m->correlationId == NULL)
        return 0;
    for (tv_request_t **pp = &r->requests; *pp != NULL; pp = &(*pp)->next) {
        tv_request_t *q = *pp;
        if (strcmp(q->correlationId, m->correlationId) == 0) {
            *pp = q->next;
            q->linked = 0;
            q->reply = tv_router_copy_for(r, m);
            count_rx(r, m);
            r->rx[TALVOVIO_STATS_RX_REPLIES_RECEIVED]++;
            pthread_cond_signal(&q->done);
            return 1;
        }
    }
    return 0;
}

/* tv_router_dispatch's post, its arguments, and the receiving session, for tv_targets_post. */
typedef struct dispatch {
    tv_session_t *r;
    tv_router_post_ft post;
    void *arg;
} dispatch_t;

static void post_to_target(tv_target_t *t, tv_msg_t *msg, void *arg)
{
    dispatch_t *d = arg;
    d->post(d->r, t, t->callback, t->user, msg, d->arg);
}

void tv_router_dispatch(tv_session_t *r, tv_msg_t *c, tv_router_post_ft post, void *arg)
{
    count_rx(r, c);
    dispatch_t d = { r, post, arg };
    if (tv_targets_post(r->targets, c, post_to_target, &d))
        return;
    if (r->fn.rxMsgCallback != NULL) {
        post(r, r, r->fn.rxMsgCallback, r->fn.rxMsgUser, c, arg);
    } else {
        r->rx[TALVOVIO_STATS_RX_DISCARDED_MSGS]++;
        tv_msg_free(c);
    }
}

/* tv_router_dispatch's post for direct delivery. */
static void post_rx(tv_session_t *s, const void *owner, talvovio_session_rxMsgCallback_ft callback, void *user,
                    tv_msg_t *msg, void *arg)
{
    (void)arg;
    tv_router_post_rx(s->ctx, s, owner, callback, user, msg);
}

/* Hands r's copy of m to the dispatch targets whose topic matches, or to the rx callback. */
static void deliver_to(tv_session_t *r, tv_msg_t *m, uint32_t *ids, uint32_t count)
{
    tv_msg_t *c = tv_router_copy_for(r, m);
    tv_msg_set_consumer_ids(c, ids, count);
    tv_router_dispatch(r, c, post_rx, NULL);
}

typedef struct match {
    tv_session_t *s;
    int receiveAll;
    uint32_t *ids;
    uint32_t count;
} match_t;

void tv_router_deliver(tv_session_t *sender, tv_msg_t *m)
{
    const char *dest = m->dest;
    int noLocal = tv_session_prop_on(sender, "SESSION_NO_LOCAL");
    match_t *found = NULL;
    size_t n = 0, cap = 0, others = 0;
    void *doc = NULL;
    for (tv_session_t *r = sender->vpn->sessions; r != NULL; r = r->vpnNext) {
        if (r == sender && noLocal)
            continue;
        match_t mt = { r, 0, NULL, 0 };
        size_t bl = strlen(r->inboxBase);
        int hit = strncmp(dest, r->inboxBase, bl) == 0 && dest[bl] == '/';
        for (tv_sub_t *sub = r->subs; sub != NULL; sub = sub->next) {
            if (tv_topic_match(sub->topic, dest)) {
                hit = 1;
                mt.receiveAll |= sub->receiveAll;
            }
        }
        if (r->xpes != NULL && m->xml.set && tv_xpe_deliver(r->xpes, m, &doc, &mt.ids, &mt.count))
            hit = 1;
        if (!hit || complete_request(r, m)) {
            free(mt.ids);
            continue;
        }
        if (n == cap) {
            cap = cap ? cap * 2 : 8;
            found = realloc(found, cap * sizeof *found);
            if (found == NULL)
                abort();
        }
        found[n++] = mt;
        others += !mt.receiveAll;
    }
    tv_xpe_doc_free(doc);

    /* deliver-to-one: every receive-all subscriber, and one other, round robin */
    size_t chosen = m->deliverToOne && others > 0 ? sender->vpn->rr++ % others : 0;
    for (size_t i = 0, other = 0; i < n; i++) {
        int give = !m->deliverToOne || found[i].receiveAll || other++ == chosen;
        if (give)
            deliver_to(found[i].s, m, found[i].ids, found[i].count);
        free(found[i].ids);
    }
    free(found);
}

/* ---- the send path ---- */

/* A router delivers what the sender set, never what some router set on an earlier delivery. */
static void clear_router_fields(tv_msg_t *m)
{
    m->hasAdMsgId = 0;
    m->redelivered = 0;
    m->hasDeliveryCount = 0;
    m->hasRxTs = 0;
    m->hasTopicSeq = 0;
    m->cacheStatus = TALVOVIO_CACHE_STATUS_LIVE;
    m->hasCacheRequestId = 0;
    m->discardIndication = 0;
    m->hasRmid = 0;
    tv_msg_set_consumer_ids(m, NULL, 0);
}

talvovio_returnCode_t tv_router_stamp(tv_session_t *s, tv_msg_t *m)
{
    const char *dest = tv_msg_destination(m, NULL);
    int toQueue = tv_msg_to_queue(m);
    talvovio_returnCode_t rc = TALVOVIO_OK;
    if (dest == NULL)
        rc = tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_TOPIC_MISSING, 0, "The message has no destination");
    else if (!toQueue)
        rc = tv_topic_check(dest);
    if (rc != TALVOVIO_OK)
        return rc;

    clear_router_fields(m);
    if (tv_session_prop_on(s, "SESSION_SEND_SENDER_ID") && m->senderId == NULL)
        tv_msg_set_str(&m->senderId, s->clientName);
    if (tv_session_prop_on(s, "SESSION_SEND_SEQUENCE_NUMBER") && !m->hasSeqNum) {
        m->hasSeqNum = 1;
        m->seqNum = ++s->nextSeq;
    }
    if (tv_session_prop_on(s, "SESSION_SEND_TIMESTAMP") && !m->hasSenderTs) {
        m->hasSenderTs = 1;
        m->senderTs = tv_wallclock_ms();
    }
    if (tv_session_prop_on(s, "SESSION_CALCULATE_MESSAGE_EXPIRATION") && m->ttl > 0)
        m->expiration = tv_wallclock_ms() + m->ttl;
    return TALVOVIO_OK;
}

int tv_router_count_tx(tv_session_t *s, const tv_msg_t *m)
{
    int toQueue = tv_msg_to_queue(m);
    uint64_t bytes = tv_msg_payload_size(m);
    int mode = m->deliveryMode == TALVOVIO_DELIVERY_MODE_PERSISTENT ? TALVOVIO_STATS_TX_PERSISTENT_MSGS
             : m->deliveryMode == TALVOVIO_DELIVERY_MODE_NON_PERSISTENT ? TALVOVIO_STATS_TX_NONPERSISTENT_MSGS
             : TALVOVIO_STATS_TX_DIRECT_MSGS;
    s->tx[TALVOVIO_STATS_TX_TOTAL_DATA_MSGS]++;
    s->tx[TALVOVIO_STATS_TX_TOTAL_DATA_BYTES] += bytes;
    s->tx[mode]++;
    s->tx[mode - 1] += bytes;    /* each *_BYTES counter precedes its *_MSGS */
    return mode != TALVOVIO_STATS_TX_DIRECT_MSGS || toQueue;
}

talvovio_returnCode_t tv_router_send(tv_session_t *s, tv_msg_t *m)
{
    talvovio_returnCode_t rc = tv_router_stamp(s, m);
    if (rc != TALVOVIO_OK) {
        tv_msg_free(m);
        return rc;
    }
    if (tv_router_count_tx(s, m))
        return tv_router_spool(s, m);
    tv_cachestore_put(s, m);
    tv_router_deliver(s, m);
    tv_msg_free(m);
    return TALVOVIO_OK;
}
