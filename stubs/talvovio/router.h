/* Stand-in for the native libtalvovio library: the in-process message router (router.c) and the
   session object (session.c), with the extension points of the endpoint code (endpoint.c, see
   endpoint.h), the cache (cachestore.c) and XML subscriptions (xpe.c).

   The router. One per process, partitioned by VPN name (tv_vpn_t): each partition holds its
   connected sessions. A session's router subscriptions (tv_sub_t), XPE subscriptions (tv_xpe_t)
   and P2P inbox decide which direct messages reach it; its dispatch targets (tv_target_t) decide
   which callback gets them (see tv_router_deliver).

   Locking. One mutex, the router lock (tv_router_lock), guards every router and session field
   below except the immutable ones marked so. It is never held while C# runs: callbacks run as
   jobs on the session's context thread (tv_ctx_post), and jobs never take the router lock after
   their callback. Lock order: router lock -> message lock (tv_msg_*) -> context mutex, so under
   the router lock one may copy messages and post jobs, but must NOT call tv_ctx_cancel (it waits
   for a running job, which may be a job that takes the router lock) or any destroy of a context.

   Extension points for the endpoint code and the cache:
   - tv_router_spool (endpoint.c): every guaranteed message and every message sent to a queue
     ends there: spooled on the endpoints and acknowledged (tv_session_ack).
   - tv_router_endpoint_subscription (endpoint.c): SessionTopicSubscribeToEndpoint /
     UnsubscribeFromEndpoint of a queue or topic endpoint (ENDPOINT_ID 2 / 3).
   - tv_cachestore_put (cachestore.c, owned by the cache code): every direct topic message, before
     it is delivered. The cache store keeps recent ones per topic and numbers them (see cachestore.c,
     cache.h, cache.c).
   - Children of a session (flows, transacted and cache sessions): tv_session_add_child registers
     the child's operations; SessionDestroy destroys the children first, SessionDisconnect tells
     them the session went down, SessionClearStats clears their counters.
   - Delivery to a flow: the endpoint code posts the flow's message jobs on the session's context
     with the flow as owner (tv_ctx_post(s->ctx, flow, ...); the received copy made with
     tv_router_copy_for) and cancels them in FlowDestroy (tv_ctx_cancel(s->ctx, flow), router lock
     not held). Flow dispatch targets get theirs as sessions' do (tv_targets_post,
     tv_router_post_rx). Events go through
     tv_session_post_event (session events, e.g. ProvisionOk) or the flow's own event jobs. */
#ifndef TV_ROUTER_H
#define TV_ROUTER_H

#include "ctx.h"
#include "msg.h"

#include <pthread.h>

/* The router's name: SESSION_VIRTUAL_ROUTER_NAME, PEER_ROUTER_NAME, and part of the P2P inbox
   base "#P2P/v:" TV_ROUTER_NAME "/<client name>" and of temporary names. */
#define TV_ROUTER_NAME "talvovio-router"

/* Temporary endpoint names (SessionCreateTemporaryQueueName, CreateQueueNetworkName with durable
   0) start with this prefix; a durable queue's network name is the queue name itself. */
#define TV_TEMP_QUEUE_PREFIX "#P2P/QTMP/"

typedef struct tv_session tv_session_t;

/* A VPN partition: its connected sessions. Partitions live as long as the process. */
typedef struct tv_vpn {
    struct tv_vpn *next;
    char *name;
    tv_session_t *sessions;      /* linked by tv_session_t.vpnNext */
    unsigned rr;                 /* round robin of deliver-to-one messages */
} tv_vpn_t;

/* A router subscription of a session. */
typedef struct tv_sub {
    struct tv_sub *next;
    char *topic;
    int receiveAll;              /* made with TALVOVIO_SUBSCRIBE_FLAGS_RX_ALL_DELIVER_TO_ONE */
} tv_sub_t;

/* A dispatch target: messages the session receives whose topic matches go to callback instead
   of the session's rx callback. Its address is the owner of its delivery jobs. A flow's dispatch
   targets (endpoint.h) are of this type too, their callback a talvovio_flow_rxMsgCallback_ft (the
   same signature). */
typedef struct tv_target {
    struct tv_target *next;
    char *topic;
    talvovio_session_rxMsgCallback_ft callback;
    void *user;
} tv_target_t;

/* An XPE subscription (xpe.c). */
typedef struct tv_xpe {
    struct tv_xpe *next;
    char *expr;
    char **ns;                   /* prefix, URI, ..., NULL */
    int isFilter;
    uint32_t consumerId;         /* TV_XPE_NO_CONSUMER_ID: none */
    void *compiled;              /* xmlXPathCompExprPtr */
} tv_xpe_t;

#define TV_XPE_NO_CONSUMER_ID 0xFFFFFFFFu   /* XpeProperties.NULL_CONSUMERID */

/* A SessionSendRequest waiting for its reply (waits on `done` with the router lock). */
typedef struct tv_request {
    struct tv_request *next;
    char *correlationId;
    pthread_cond_t done;
    tv_msg_t *reply;             /* set by the router when the reply arrives */
    int linked;                  /* in its session's list: still waiting */
    int aborted;                 /* the session was destroyed meanwhile */
} tv_request_t;

/* What a child of a session (flow, transacted or cache session) lets the session do to it. Each
   is called with no lock held. destroy is required; the others may be NULL. */
typedef struct tv_session_child_ops {
    void (*destroy)(void *child);        /* SessionDestroy, before the session goes */
    void (*disconnected)(void *child);   /* SessionDisconnect */
    void (*clear_stats)(void *child);    /* SessionClearStats */
} tv_session_child_ops_t;

typedef struct tv_session_child {
    struct tv_session_child *next;
    void *child;
    const tv_session_child_ops_t *ops;
} tv_session_child_t;

typedef enum tv_session_state {
    TV_SESSION_IDLE = 0,
    TV_SESSION_CONNECTING,       /* non-blocking connect under way */
    TV_SESSION_UP
} tv_session_state_t;

/* The object behind a talvovio_session_pt (registered as TV_KIND_SESSION). */
struct tv_session {
    tv_context_t *ctx;                                   /* immutable */
    talvovio_session_createFuncInfo_t fn;                /* immutable: callbacks */
    talvovio_session_dispatchDestroyCallback_ft dispatchDestroy;
    char **props;                                        /* name, value, ... (propCount pairs) */
    size_t propCount;
    void *tls;                                           /* the TLS arguments, kept as given */

    tv_session_state_t state;
    tv_vpn_t *vpn;                                       /* while up */
    tv_session_t *vpnNext;
    char *clientName, *vpnName, *userId;                 /* learnt at connect */
    char *inboxBase;                                     /* "#P2P/v:<router>/<client>" */

    tv_sub_t *subs;
    tv_target_t *targets;
    tv_xpe_t *xpes;
    tv_request_t *requests;
    tv_session_child_t *children;

    uint64_t rx[TALVOVIO_STATS_RX_NUM];
    uint64_t tx[TALVOVIO_STATS_TX_NUM];
    uint64_t nextSeq;                                    /* SESSION_SEND_SEQUENCE_NUMBER */
};

/* ---- router.c ---- */

void tv_router_lock(void);
void tv_router_unlock(void);
/* Takes the router lock and returns h when it is a live handle of that kind; else NULL, the lock
   released and tv_bad_handle(what) recorded. */
void *tv_router_lock_handle(void *h, tv_kind_t kind, const char *what);
/* Takes the router lock and unregisters h: 1 (lock held) when it was registered under kind, else
   0 (lock released). */
int tv_router_lock_remove(void *h, tv_kind_t kind);
/* Releases the router lock and returns rc. */
static inline talvovio_returnCode_t tv_router_unlock_rc(talvovio_returnCode_t rc)
{
    tv_router_unlock();
    return rc;
}
/* tv_cond_wait_until with the router lock (held); cond made with tv_cond_init. */
int tv_router_wait(pthread_cond_t *cond, int64_t deadlineMs);

/* OK, or FAIL with the last error set (INVALID_TOPIC_SYNTAX, TOPIC_TOO_LARGE) by TopicUtil's
   rules: 1..250 characters, no empty level, '*' only at the end of a level. */
talvovio_returnCode_t tv_topic_check(const char *topic);
/* 1 when subscription `sub` matches `topic`: levels split by '/'; a level "*" or "abc*" matches
   one level (that starts with "abc"); ">" as the last level matches one or more levels. */
int tv_topic_match(const char *sub, const char *topic);

/* The VPN partition named `name` (created on first use). Router lock held. */
tv_vpn_t *tv_router_vpn(const char *name);
/* The up session of the partition with that client name, or NULL. Router lock held. */
tv_session_t *tv_router_find_client(tv_vpn_t *vpn, const char *clientName);

/* Sends m (a copy the router owns: it is freed or kept by the callee) from session s, which is up.
   Stamps the sender fields, counts it, hands guaranteed messages and messages for a queue to
   tv_router_spool, and delivers direct topic messages (tv_cachestore_put, tv_router_deliver).
   Router lock held. OK, or a failure with the last error set. */
talvovio_returnCode_t tv_router_send(tv_session_t *s, tv_msg_t *m);
/* tv_router_send's first steps, for messages sent later (transacted sessions): checks m's
   destination (OK, or FAIL with the last error set; m kept either way), then drops the fields an
   earlier router set and stamps the sender fields as s's properties ask. Router lock held. */
talvovio_returnCode_t tv_router_stamp(tv_session_t *s, tv_msg_t *m);
/* Counts m (stamped) in s's tx statistics as sent; 1 when it goes to the endpoint code
   (tv_router_spool), 0 when it is a direct topic message. Router lock held. */
int tv_router_count_tx(tv_session_t *s, const tv_msg_t *m);
/* Delivers the direct message m (not consumed) to the up sessions of sender's partition whose
   P2P inbox, subscriptions or XPEs match (the sender too unless its SESSION_NO_LOCAL is "1"): to
   each, or for a deliver-to-one message to those whose matching subscription was made receive-all
   and to one other chosen round robin. A reply reaching a session that waits for a request with
   the reply's correlation id completes that request instead. Router lock held. */
void tv_router_deliver(tv_session_t *sender, tv_msg_t *m);
/* The copy of m that receiver r gets: registered, no correlation tag, no consumer ids, the
   receive timestamp when r's SESSION_RCV_TIMESTAMP is "1". Router lock held. */
tv_msg_t *tv_router_copy_for(tv_session_t *r, tv_msg_t *m);
/* Posts a job that passes msg to callback(handle, msg, user) on ctx, the context thread of the
   session or flow `handle`, as a job of `owner` (it, or a target); the message is freed unless the
   callback takes it, or when the job is cancelled. Router lock held (or handle otherwise known
   alive). */
void tv_router_post_rx(tv_context_t *ctx, void *handle, const void *owner,
                       talvovio_session_rxMsgCallback_ft callback, void *user, tv_msg_t *msg);
/* How tv_router_dispatch hands a message to a callback of s: tv_router_post_rx's arguments and the
   caller's arg. */
typedef void (*tv_router_post_ft)(tv_session_t *s, const void *owner, talvovio_session_rxMsgCallback_ft callback,
                                  void *user, tv_msg_t *msg, void *arg);
/* Counts c, r's copy of a direct message, as received and hands it over with post: to each dispatch
   target of r whose topic matches (as a job of the target; each gets a copy of its own, the last
   one c), or else to r's rx callback (as a job of r); with neither, c is counted as discarded and
   freed. Router lock held. */
void tv_router_dispatch(tv_session_t *r, tv_msg_t *c, tv_router_post_ft post, void *arg);

/* ---- session.c ---- */

/* The live session behind a handle, or NULL. Router lock held. */
tv_session_t *tv_session_get(talvovio_session_pt h);
/* Takes the router lock and returns the up session of h; or NULL (lock released, last error set:
   a bad handle, or tv_session_not_up's). */
tv_session_t *tv_session_lock_up(talvovio_session_pt h);
/* FAIL / SESSION_NOT_ESTABLISHED "The session is not connected" (last error set). */
talvovio_returnCode_t tv_session_not_up(void);
/* The value of session property `name` (as set, or its default; NULL for an unknown name).
   Router lock held. */
const char *tv_session_prop(const tv_session_t *s, const char *name);
/* 1 when that (boolean) property is "1". Router lock held. */
int tv_session_prop_on(const tv_session_t *s, const char *name);
/* Raises a session event on s's context thread (info copied, may be NULL). Router lock held. */
void tv_session_post_event(tv_session_t *s, talvovio_sessionEvent_t event, int32_t responseCode,
                           const char *info, void *correlation);
/* The Acknowledgement (ok) or RejectedMessageError (responseCode, info: why) event of the
   guaranteed message m that s sent, carrying m's correlation tag, with the counters of it.
   Router lock held. */
void tv_session_ack(tv_session_t *s, const tv_msg_t *m, int ok, int32_t responseCode, const char *info);
/* Registers / unregisters a child (ops must outlive it). Router lock held. */
void tv_session_add_child(tv_session_t *s, void *child, const tv_session_child_ops_t *ops);
void tv_session_remove_child(tv_session_t *s, void *child);
/* Dispatch target lists (a session's or a flow's). The link of list *pp holding the target of
   topic, callback and user, or else the list's end (*result NULL). Router lock held. */
tv_target_t **tv_target_find(tv_target_t **pp, const char *topic, talvovio_session_rxMsgCallback_ft callback,
                             void *user);
/* Links a new target of topic (copied), callback and user at the end *pp. Router lock held. */
void tv_target_add(tv_target_t **pp, const char *topic, talvovio_session_rxMsgCallback_ft callback, void *user);
/* Hands c to each target of the list whose topic matches with post(target, message, arg): each
   gets a copy of its own, made before c is handed over (last). 1 when c was handed over. Router
   lock held. */
typedef void (*tv_target_post_ft)(tv_target_t *t, tv_msg_t *msg, void *arg);
int tv_targets_post(tv_target_t *targets, tv_msg_t *c, tv_target_post_ft post, void *arg);
/* Cancels on ctx the delivery jobs of each target of the list, unlinked from its owner, and frees
   it: its callback never runs again. No router lock held. */
void tv_targets_free(tv_context_t *ctx, tv_target_t *targets);
/* Adds router subscription `topic` to s without a confirmation (present already: no error), as a
   cache request does. Router lock held. */
void tv_session_subscribe(tv_session_t *s, const char *topic, int receiveAll);

/* ---- xpe.c ---- */

/* A new XPE subscription (namespaces copied), or NULL with FAIL XML_PARSE_ERROR recorded. */
tv_xpe_t *tv_xpe_new(const char *expr, const char *const *ns, int isFilter, uint32_t consumerId);
/* 1 when x was made with these arguments. */
int tv_xpe_same(const tv_xpe_t *x, const char *expr, const char *const *ns, int isFilter, uint32_t consumerId);
void tv_xpe_free(tv_xpe_t *x);
/* 1 when the XML content of m reaches a session with these XPEs: a non-filter XPE matches and so
   does every filter. The consumer ids of the matching non-filter XPEs are set on *ids (malloc'ed,
   *count of them). *doc caches the parsed XML across calls for the same m; tv_xpe_doc_free frees
   it. Router lock held. */
int tv_xpe_deliver(const tv_xpe_t *xpes, const tv_msg_t *m, void **doc, uint32_t **ids, uint32_t *count);
void tv_xpe_doc_free(void *doc);

/* ---- endpoint.c (the endpoint code's) ---- */

/* Takes the guaranteed message or message for a queue m (router-owned copy, correlation tag
   intact) that up session s sent. Router lock held. Returns what SessionSendV2 returns. */
talvovio_returnCode_t tv_router_spool(tv_session_t *s, tv_msg_t *m);
/* Adds (add 1) or removes topic subscription `topic` on the endpoint named by endpointProps
   (ENDPOINT_ID 2 / 3), for SessionTopicSubscribeToEndpoint / UnsubscribeFromEndpoint of up
   session s. Router lock held. Returns what they return (correlation rule of talvovio.h). */
talvovio_returnCode_t tv_router_endpoint_subscription(tv_session_t *s, talvovio_propertyArray_pt endpointProps,
                                                      uint32_t flags, const char *topic, void *correlation, int add);

/* ---- cachestore.c (the cache code's) ---- */

/* Sees every direct topic message m of session s before it is delivered; may set fields of m
   (e.g. its topic sequence number) and keep a copy (tv_msg_dup). Router lock held. */
void tv_cachestore_put(tv_session_t *s, tv_msg_t *m);

#endif
