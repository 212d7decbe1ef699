/* Stand-in for the native libtalvovio library: cache sessions (Solcache*), answered by the router's
   cache store (cachestore.c) in place of a cache server. See cache.h and talvovio.h.

   A cache session is a child of its session (tv_session_add_child); its CACHESESSION_MAX_MSGS,
   MAX_AGE and RR_TIMEOUT_MS are used, its CACHE_NAME is not (the router has one store). A
   request first subscribes the session to the topic (unless NO_SUBSCRIBE), then, under the same
   router lock, takes the matching messages from the store and posts copies of them (cache status
   CACHED, the request id) as delivery jobs of the session or of its matching dispatch targets, as
   tv_router_deliver would.
   Every live message the router delivers afterwards is queued behind them:
   - Queue: live messages come after the cached ones, by construction.
   - FlowThru: live messages are delivered as they arrive; none can arrive before the answer.
   - Fulfill: a live message of the topic reaching the session before the request completes
     (tv_cache_live) completes it: OK with subcode CACHE_LIVE_DATA_FULFILL, and its cached
     messages not yet delivered are dropped.
   Completion:
   - with a callback: IN_PROGRESS; a job of the cache session queued behind the cached messages
     calls the callback once: OK, INCOMPLETE CACHE_NO_DATA, OK CACHE_LIVE_DATA_FULFILL, or
     INCOMPLETE CACHE_REQUEST_CANCELLED after SolcacheCancelCacheRequests.
   - blocking, off the context thread: returns once a marker job queued behind the cached messages
     has run (they have been delivered), within CACHESESSION_RR_TIMEOUT_MS (else INCOMPLETE
     CACHE_OPERATION_REQUEST_TIMEOUT, the undelivered ones dropped); INCOMPLETE
     CACHE_REQUEST_CANCELLED when cancelled or destroyed meanwhile.
   - blocking, on the context thread: the jobs cannot run before it returns, so it returns OK at
     once; the cached messages are delivered as soon as the running callback returns, before any
     later message.
   - blocking with nothing cached: INCOMPLETE CACHE_NO_DATA at once.
   A cancelled or destroyed request's cached messages not yet delivered are dropped.

   Locking: router lock -> g_reqMutex, a leaf (never held while taking the router lock, posting or
   running C#). The router lock guards the cache sessions and their lists of outstanding requests;
   g_reqMutex the state and references of each request, as job drop functions may run with or
   without the router lock held. */
#include "cache.h"

#include <stdlib.h>
#include <string.h>

typedef struct tv_cache_session tv_cache_session_t;

typedef enum req_state {
    REQ_PENDING = 0,             /* outstanding */
    REQ_DONE,                    /* answered (cached messages delivered or being delivered) */
    REQ_FULFILLED,               /* completed by live data */
    REQ_CANCELLED,               /* cancelled, or its cache session destroyed */
    REQ_TIMEDOUT                 /* a blocking request whose messages were not delivered in time */
} req_state_t;

typedef struct req {
    struct req *next;            /* router lock: in cs->outstanding while linked */
    tv_cache_session_t *cs;      /* router lock: valid while linked */
    int linked;
    const void *handle;          /* the cache session, as its callback gets it */
    char *topic;
    uint64_t id;
    uint32_t flags;
    talvovio_cacheEventCallback_ft callback;
    void *user;
    talvovio_returnCode_t rc;    /* the store's answer: OK or INCOMPLETE */
    talvovio_subCode_t subCode;
    req_state_t state;           /* g_reqMutex */
    int refs;                    /* g_reqMutex: the sender, each job, the link */
    pthread_cond_t done;         /* g_reqMutex: the blocking sender waits on it */
} req_t;

struct tv_cache_session {
    tv_cache_session_t *next;    /* g_sessions */
    tv_session_t *s;             /* immutable, alive while the cache session is */
    tv_context_t *ctx;           /* immutable */
    long long maxMsgs, maxAgeSec, timeoutMs;
    req_t *outstanding;
};

static pthread_mutex_t g_reqMutex = PTHREAD_MUTEX_INITIALIZER;
static tv_cache_session_t *g_sessions;   /* router lock */

/* ---- requests ---- */

static void req_ref(req_t *q)
{
    pthread_mutex_lock(&g_reqMutex);
    q->refs++;
    pthread_mutex_unlock(&g_reqMutex);
}

/* g_reqMutex held. */
static void req_unref_locked(req_t *q)
{
    if (--q->refs > 0)
        return;
    pthread_cond_destroy(&q->done);
    free(q->topic);
    free(q);
}

static void req_unref(req_t *q)
{
    pthread_mutex_lock(&g_reqMutex);
    req_unref_locked(q);
    pthread_mutex_unlock(&g_reqMutex);
}

/* Ends q with `state` unless it has ended, wakes its blocking sender and drops a reference. */
static void req_end(req_t *q, req_state_t state)
{
    pthread_mutex_lock(&g_reqMutex);
    if (q->state == REQ_PENDING)
        q->state = state;
    pthread_cond_signal(&q->done);
    req_unref_locked(q);
    pthread_mutex_unlock(&g_reqMutex);
}

/* Unlinks outstanding request q, which ends with `state` unless it has ended. Router lock held. */
static void req_finish(req_t *q, req_state_t state)
{
    req_t **pp = &q->cs->outstanding;
    while (*pp != q)
        pp = &(*pp)->next;
    *pp = q->next;
    q->linked = 0;
    q->cs = NULL;
    req_end(q, state);
}

/* A cached message on its way to a callback of the session. */
typedef struct cached_job {
    req_t *q;
    tv_session_t *s;
    talvovio_session_rxMsgCallback_ft callback;
    void *user;
    tv_msg_t *msg;
} cached_job_t;

static void cached_run(void *arg)
{
    cached_job_t *j = arg;
    pthread_mutex_lock(&g_reqMutex);
    int give = j->q->state == REQ_PENDING || j->q->state == REQ_DONE;
    req_unref_locked(j->q);
    pthread_mutex_unlock(&g_reqMutex);
    if (!give || j->callback(j->s, j->msg, j->user) != TALVOVIO_CALLBACK_TAKE_MSG)
        tv_msg_free(j->msg);
    free(j);
}

static void cached_drop(void *arg)
{
    cached_job_t *j = arg;
    req_unref(j->q);
    tv_msg_free(j->msg);
    free(j);
}

/* tv_router_dispatch's post for request q. */
static void post_cached(tv_session_t *s, const void *owner, talvovio_session_rxMsgCallback_ft callback, void *user,
                        tv_msg_t *msg, void *q)
{
    cached_job_t *j = tv_malloc(sizeof *j);
    j->q = q;
    j->s = s;
    j->callback = callback;
    j->user = user;
    j->msg = msg;
    req_ref(q);
    tv_ctx_post(s->ctx, owner, cached_run, cached_drop, j);
}

/* Delivers s's copy of stored message m for request q as the router delivers (dispatch targets
   whose topic matches, else the rx callback), counted as received. Router lock held. */
static void deliver_cached(req_t *q, tv_session_t *s, tv_msg_t *m)
{
    tv_msg_t *c = tv_router_copy_for(s, m);
    c->cacheStatus = TALVOVIO_CACHE_STATUS_CACHED;
    c->hasCacheRequestId = 1;
    c->cacheRequestId = (int64_t)q->id;
    tv_router_dispatch(s, c, post_cached, q);
}

/* The completion job of an asynchronous request (owner: the cache session). */
static void complete_run(void *arg)
{
    req_t *q = arg;
    tv_router_lock();
    if (q->linked)
        req_finish(q, REQ_DONE);
    tv_router_unlock();
    talvovio_cacheEventInfo_t info = { TALVOVIO_CACHE_REQUEST_COMPLETED_NOTICE, q->topic, q->rc, q->subCode, q->id };
    pthread_mutex_lock(&g_reqMutex);
    if (q->state == REQ_FULFILLED) {
        info.rc = TALVOVIO_OK;
        info.subCode = TALVOVIO_SUBCODE_CACHE_LIVE_DATA_FULFILL;
    } else if (q->state == REQ_CANCELLED) {
        info.rc = TALVOVIO_INCOMPLETE;
        info.subCode = TALVOVIO_SUBCODE_CACHE_REQUEST_CANCELLED;
    }
    pthread_mutex_unlock(&g_reqMutex);
    q->callback((talvovio_cacheSession_pt)q->handle, &info, q->user);
    req_unref(q);
}

/* The marker job of a blocking request (owner: the cache session): the cached messages are
   delivered. Dropped: they were not. */
static void marker_run(void *arg)
{
    req_end(arg, REQ_DONE);
}

static void marker_drop(void *arg)
{
    req_end(arg, REQ_CANCELLED);
}

static void complete_drop(void *arg)
{
    req_unref(arg);
}

static talvovio_returnCode_t send_request(talvovio_cacheSession_pt h, const char *topic, uint64_t id,
                                          talvovio_cacheEventCallback_ft callback, void *user, uint32_t flags,
                                          uint32_t flags2, int ranged, int64_t first, int64_t last)
{
    if (tv_topic_check(topic) != TALVOVIO_OK)
        return TALVOVIO_FAIL;
    tv_cache_session_t *cs = tv_router_lock_handle(h, TV_KIND_CACHESESSION, "cache session");
    if (cs == NULL)
        return TALVOVIO_FAIL;
    tv_session_t *s = cs->s;
    if (s->state != TV_SESSION_UP) {
        tv_router_unlock();
        return tv_session_not_up();
    }
    if (!(flags & TALVOVIO_CACHEREQUEST_FLAGS_NO_SUBSCRIBE))
        tv_session_subscribe(s, topic, (flags2 & TALVOVIO_CACHEREQUEST_FLAGS2_RETURN_TO_ALL_DELIVER_TO_ONE) != 0);
    tv_cache_query_t query = { topic, cs->maxMsgs, cs->maxAgeSec * 1000, ranged, first, last };
    size_t n = 0;
    tv_msg_t **found = tv_cachestore_get(s->vpn, &query, &n);
    int onThread = tv_ctx_on_thread(cs->ctx);
    if (callback == NULL && n == 0) {
        free(found);
        tv_router_unlock();
        return tv_fail(TALVOVIO_INCOMPLETE, TALVOVIO_SUBCODE_CACHE_NO_DATA, 0, "Nothing cached for topic '%s'", topic);
    }

    req_t *q = tv_calloc(1, sizeof *q);
    q->handle = cs;
    q->topic = tv_strdup(topic);
    q->id = id;
    q->flags = flags;
    q->callback = callback;
    q->user = user;
    q->rc = n > 0 ? TALVOVIO_OK : TALVOVIO_INCOMPLETE;
    q->subCode = n > 0 ? TALVOVIO_SUBCODE_OK : TALVOVIO_SUBCODE_CACHE_NO_DATA;
    q->state = callback == NULL && onThread ? REQ_DONE : REQ_PENDING;
    q->refs = 1;
    tv_cond_init(&q->done);
    for (size_t i = 0; i < n; i++)
        deliver_cached(q, s, found[i]);
    free(found);
    if (q->state == REQ_PENDING) {
        q->cs = cs;
        q->linked = 1;
        q->next = cs->outstanding;
        cs->outstanding = q;
        req_ref(q);
        req_ref(q);
        tv_ctx_post(cs->ctx, cs, callback != NULL ? complete_run : marker_run,
                    callback != NULL ? complete_drop : marker_drop, q);
    }
    long long timeoutMs = cs->timeoutMs;
    int64_t deadline = tv_now_ms() + timeoutMs;
    tv_router_unlock();
    if (callback != NULL || onThread) {
        req_unref(q);
        return callback != NULL ? TALVOVIO_IN_PROGRESS : TALVOVIO_OK;
    }

    pthread_mutex_lock(&g_reqMutex);
    while (q->state == REQ_PENDING && tv_cond_wait_until(&q->done, &g_reqMutex, deadline))
        ;
    if (q->state == REQ_PENDING)
        q->state = REQ_TIMEDOUT;
    req_state_t state = q->state;
    pthread_mutex_unlock(&g_reqMutex);
    tv_router_lock();
    if (q->linked)
        req_finish(q, REQ_TIMEDOUT);
    tv_router_unlock();
    req_unref(q);
    if (state == REQ_CANCELLED)
        return tv_fail(TALVOVIO_INCOMPLETE, TALVOVIO_SUBCODE_CACHE_REQUEST_CANCELLED, 0, "The cache request was cancelled");
    if (state == REQ_TIMEDOUT)
        return tv_fail(TALVOVIO_INCOMPLETE, TALVOVIO_SUBCODE_CACHE_OPERATION_REQUEST_TIMEOUT, 0,
                       "The cached messages of '%s' were not delivered within %lld ms", topic, timeoutMs);
    return TALVOVIO_OK;
}

talvovio_returnCode_t SolcacheSendCacheRequest(talvovio_cacheSession_pt opaqueCacheSession, const char *topic,
                                               uint64_t cacheRequestId, talvovio_cacheEventCallback_ft callback,
                                               void *user, uint32_t flags, uint32_t flags2)
{
    return send_request(opaqueCacheSession, topic, cacheRequestId, callback, user, flags, flags2, 0, 0, 0);
}

talvovio_returnCode_t SolcacheSendCacheRequestSequence(talvovio_cacheSession_pt opaqueCacheSession, const char *topic,
                                                       uint64_t cacheRequestId, talvovio_cacheEventCallback_ft callback,
                                                       void *user, uint32_t flags, uint32_t flags2,
                                                       int64_t startSequenceNumber, int64_t endSequenceNumber)
{
    return send_request(opaqueCacheSession, topic, cacheRequestId, callback, user, flags, flags2, 1,
                        startSequenceNumber, endSequenceNumber);
}

talvovio_returnCode_t SolcacheCancelCacheRequests(talvovio_cacheSession_pt opaqueCacheSession)
{
    tv_cache_session_t *cs = tv_router_lock_handle(opaqueCacheSession, TV_KIND_CACHESESSION, "cache session");
    if (cs == NULL)
        return TALVOVIO_FAIL;
    while (cs->outstanding != NULL)
        req_finish(cs->outstanding, REQ_CANCELLED);
    return tv_router_unlock_rc(TALVOVIO_OK);
}

void tv_cache_live(tv_session_t *sender, const tv_msg_t *m)
{
    int noLocal = tv_session_prop_on(sender, "SESSION_NO_LOCAL");
    for (tv_cache_session_t *cs = g_sessions; cs != NULL; cs = cs->next) {
        tv_session_t *r = cs->s;
        if (cs->outstanding == NULL || r->state != TV_SESSION_UP || r->vpn != sender->vpn || (r == sender && noLocal))
            continue;
        int reaches = 0;
        for (tv_sub_t *sub = r->subs; sub != NULL && !reaches; sub = sub->next)
            reaches = tv_topic_match(sub->topic, m->dest);
        for (req_t *q = cs->outstanding, *next; reaches && q != NULL; q = next) {
            next = q->next;
            if ((q->flags & TALVOVIO_CACHEREQUEST_FLAGS_LIVEDATA_FULFILL) && tv_topic_match(q->topic, m->dest))
                req_finish(q, REQ_FULFILLED);
        }
    }
}

/* ---- cache sessions ---- */

/* Destroys cs, whose handle is unregistered: its outstanding requests are cancelled and no job
   of it runs afterwards. Router lock held on entry, released on return. */
static void teardown(tv_cache_session_t *cs)
{
    while (cs->outstanding != NULL)
        req_finish(cs->outstanding, REQ_CANCELLED);
    tv_session_remove_child(cs->s, cs);
    for (tv_cache_session_t **pp = &g_sessions; *pp != NULL; pp = &(*pp)->next) {
        if (*pp == cs) {
            *pp = cs->next;
            break;
        }
    }
    tv_context_t *ctx = cs->ctx;
    tv_router_unlock();
    tv_ctx_cancel(ctx, cs);
    free(cs);
}

/* SessionDestroy's destroy of a child (unless SolcacheDestroySession got it first). */
static void destroy_child(void *p)
{
    if (tv_router_lock_remove(p, TV_KIND_CACHESESSION))
        teardown(p);
}

static const tv_session_child_ops_t k_childOps = { destroy_child, NULL, NULL };

talvovio_returnCode_t SolcacheCreateSession(talvovio_propertyArray_pt props, talvovio_session_pt opaqueSession,
                                            talvovio_cacheSession_pt *opaqueCacheSession)
{
    if (opaqueCacheSession == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "SolcacheCreateSession: NULL cache session pointer");
    tv_session_t *s = tv_router_lock_handle(opaqueSession, TV_KIND_SESSION, "session");
    if (s == NULL)
        return TALVOVIO_FAIL;
    tv_cache_session_t *cs = tv_calloc(1, sizeof *cs);
    cs->s = s;
    cs->ctx = s->ctx;
    cs->maxMsgs = tv_prop_int(props, "CACHESESSION_MAX_MSGS", 1);
    cs->maxAgeSec = tv_prop_int(props, "CACHESESSION_MAX_AGE", 0);
    cs->timeoutMs = tv_prop_int(props, "CACHESESSION_RR_TIMEOUT_MS", 10000);
    cs->next = g_sessions;
    g_sessions = cs;
    tv_handle_add(cs, TV_KIND_CACHESESSION);
    tv_session_add_child(s, cs, &k_childOps);
    tv_router_unlock();
    *opaqueCacheSession = cs;
    return TALVOVIO_OK;
}

talvovio_returnCode_t SolcacheDestroySession(talvovio_cacheSession_pt *opaqueCacheSession)
{
    if (opaqueCacheSession == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "SolcacheDestroySession: NULL cache session pointer");
    if (*opaqueCacheSession == NULL)
        return TALVOVIO_OK;
    if (!tv_router_lock_remove(*opaqueCacheSession, TV_KIND_CACHESESSION))
        return tv_bad_handle("cache session");
    teardown(*opaqueCacheSession);
    *opaqueCacheSession = NULL;
    return TALVOVIO_OK;
}
