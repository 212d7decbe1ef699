/* Stand-in for the native libtalvovio library: the router's endpoints (endpoint.c) and the flows
   bound to them (flow.c), with the hooks of the transacted-session code at the end.

   Endpoints. Queues and topic endpoints (TEs) live in the VPN partition of the session that
   provisioned them (durable) or whose flow bind created them (temporary: FLOW_BIND_ENTITY_DURABLE
   "0"; they are children of that session and go with its destroy or disconnect). A subscriber
   endpoint (FLOW_BIND_ENTITY_ID 1) is a nameless temporary TE of one flow, gone with its unbind.
   An endpoint spools the guaranteed messages sent to it (a queue by name) or to a topic one of its
   subscriptions matches (a queue's SessionTopicSubscribeToEndpoint topics, a TE's FLOW_TOPIC, a
   flow's FlowTopicSubscribeWithDispatch topics), keeps them until they are settled, and keeps a
   replay log of every message it spooled (at most TV_REPLAY_LOG_MAX, oldest dropped first).

   Messages. Each spooled message has an AD message id (unique in the process; the same on every
   delivery) and the RMID the router gave it (the same on every endpoint it was spooled on). It is
   available, or held by the flow it was handed to until that flow settles it: acknowledged
   (FlowSendAck, FlowSettleMsg ACCEPTED, auto ack once its delivery job runs, a browser's ack, a
   commit) or REJECTED it is removed; settled FAILED, rolled back, or left unsettled when its flow
   unbinds it becomes available again, marked redelivered when the application had seen it.
   Messages are handed over in spool order, on an exclusive endpoint (ENDPOINT_ACCESSTYPE "1") to
   its active flow (the first consumer bound; the next one takes over when it unbinds), otherwise
   round robin, to started flows with room in their window (FLOW_WINDOWSIZE,
   FLOW_MAX_UNACKED_MESSAGES). Browser flows (FLOW_BROWSER "1") are shown every message once and
   hold none.

   Locking: every function below runs with the router lock held unless it says otherwise; flow
   callbacks run as jobs of the flow (or of a flow dispatch target) on the session's context,
   which take the router lock only before the callback (see router.h). */
#ifndef TV_ENDPOINT_H
#define TV_ENDPOINT_H

#include "router.h"

#define TV_REPLAY_LOG_MAX 10000

typedef struct tv_flow tv_flow_t;

/* A message on an endpoint. */
typedef struct tv_spooled {
    struct tv_spooled *next;
    tv_msg_t *msg;               /* router copy: RMID set, no correlation tag */
    uint64_t id;                 /* AD message id */
    uint64_t seq;                /* spool order on the endpoint (browsers) */
    int64_t expiry;              /* wall clock ms, 0: none (ENDPOINT_RESPECTS_MSG_TTL "1" only) */
    tv_flow_t *flow;             /* the flow holding it, NULL: available */
    uint32_t gen;                /* bumped at every hand-over: a stale delivery job sees it */
    int seen;                    /* the holder's application got it */
    int redelivered;
    int32_t deliveries;          /* times an application got it */
} tv_spooled_t;

/* A record of the replay log. */
typedef struct tv_logged {
    struct tv_logged *next;
    tv_msg_t *msg;
    int64_t spooledAt;           /* wall clock ms */
} tv_logged_t;

typedef struct tv_endpoint {
    struct tv_endpoint *next;    /* every endpoint of the process */
    tv_vpn_t *vpn;
    int kind;                    /* TALVOVIO_FLOW_BIND_ENTITY_QUEUE / _TE / _SUB */
    char *name;
    int durable;
    tv_session_t *owner;         /* temporary queue or TE: the session it belongs to */
    tv_flow_t *ownerFlow;        /* subscriber endpoint: its flow */
    char **props;                /* its ENDPOINT_* attributes as given, name/value/.../NULL */
    char **topics;               /* subscriptions, NULL-terminated */
    tv_spooled_t *head;
    uint64_t nextSeq;
    tv_logged_t *log;
    size_t logCount;
    tv_flow_t *flows;            /* bound flows in bind order (tv_flow_t.epNext) */
    unsigned rr;                 /* round robin of a non-exclusive endpoint */
} tv_endpoint_t;

/* A message waiting for FlowReceiveMsg (flows without rxMsgCallback). */
typedef struct tv_pulled {
    struct tv_pulled *next;
    tv_msg_t *msg;
    uint64_t id;
    uint32_t gen;
} tv_pulled_t;

/* The object behind a talvovio_flow_pt (registered as TV_KIND_FLOW, a child of its session). */
struct tv_flow {
    tv_flow_t *next;                                     /* every flow of the process */
    tv_session_t *s;                                     /* immutable */
    tv_context_t *ctx;                                   /* immutable: s->ctx */
    void *txOwner;                                       /* immutable: see tv_flow_create */
    talvovio_flow_createFuncInfo_t fn;                   /* immutable */
    talvovio_flow_dispatchDestroyCallback_ft dispatchDestroy;
    char **props;                                        /* as given, name/value/.../NULL */
    int clientAck, browser, activeInd, outcomeFailed, outcomeRejected;
    uint32_t window;                                     /* most messages held at once */
    int started, active, dead;
    uint32_t outstanding;                                /* messages it holds */
    tv_endpoint_t *ep;                                   /* while bound */
    tv_flow_t *epNext;
    uint64_t browseSeq;                                  /* browser: last message shown */
    tv_pulled_t *pulled;
    pthread_cond_t arrived;                              /* FlowReceiveMsg waits on it */
    int waiters;
    tv_target_t *targets;                                /* dispatch targets (router.h) */
    uint64_t rx[TALVOVIO_STATS_RX_NUM];
};

/* ---- endpoint.c ---- */

/* A NULL-terminated copy of the name/value pairs of props whose name starts with prefix (all when
   NULL); read with tv_prop. */
char **tv_props_copy(talvovio_propertyArray_pt props, const char *prefix);
void tv_props_free(char **props);
/* Endpoint attribute `name` (ENDPOINT_* of FlowProperties): ep's, or for an unbound flow as given
   in props, or its default. NULL for another name. */
const char *tv_endpoint_attr(const tv_endpoint_t *ep, talvovio_propertyArray_pt props, const char *name);
/* Binds f (its session up, f->props set) to the endpoint of its FLOW_* properties, creating a
   temporary or subscriber endpoint, applying FLOW_TOPIC and FLOW_REPLAY_START_LOCATION; raises
   UpNotice and FlowActive/FlowInactive and hands messages over. OK, or FAIL (error set, nothing
   raised): UNKNOWN_QUEUE_NAME / UNKNOWN_TE_NAME, INVALID_SELECTOR, UNKNOWN_START_LOCATION,
   REPLAY_START_MESSAGE_UNAVAILABLE. */
talvovio_returnCode_t tv_endpoint_bind(tv_flow_t *f);
/* Unbinds f: what it holds becomes available, a subscriber endpoint goes. */
void tv_endpoint_unbind(tv_flow_t *f);
/* Hands the available messages of ep over to its flows. */
void tv_endpoint_dispatch(tv_endpoint_t *ep);
/* The message that f holds with that id (and hand-over gen, unless gen is 0), or NULL. */
tv_spooled_t *tv_endpoint_held(tv_flow_t *f, uint64_t id, uint32_t gen);
/* f's application gets c, its copy of e: delivery count, redelivered flag, counters; an auto-ack
   flow's message is acknowledged. */
void tv_endpoint_seen(tv_flow_t *f, tv_spooled_t *e, tv_msg_t *c);
/* Settles e (held by f, or any message of a browser's endpoint): ACCEPTED and REJECTED remove it,
   FAILED makes it available again. */
void tv_endpoint_settle(tv_flow_t *f, tv_spooled_t *e, talvovio_msgOutcome_t outcome);
/* The message of ep with that AD message id, or NULL. */
tv_spooled_t *tv_endpoint_find_msg(tv_endpoint_t *ep, uint64_t id);
/* Adds / removes a subscription of ep: OK, or FAIL SUBSCRIPTION_ALREADY_PRESENT / _NOT_FOUND
   (OK when ignoreDup). */
talvovio_returnCode_t tv_endpoint_topic(tv_endpoint_t *ep, const char *topic, int add, int ignoreDup);
/* The outcome rc (last error set unless OK) of an endpoint request of s. wait: the caller gets rc,
   and an OK raises okEvent when events; otherwise, when events, the call returns IN_PROGRESS and
   raises okEvent or errEvent; else it returns IN_PROGRESS for OK, rc for a failure. */
talvovio_returnCode_t tv_endpoint_outcome(tv_session_t *s, talvovio_returnCode_t rc, int wait, int events,
                                          void *correlation, talvovio_sessionEvent_t okEvent,
                                          talvovio_sessionEvent_t errEvent);

/* ---- flow.c ---- */

/* Hands e over to f (e->flow = f): its copy goes to f's delivery job or FlowReceiveMsg. browse:
   only shows it (a browser flow; e stays as it is). */
void tv_flow_hand(tv_flow_t *f, tv_spooled_t *e, int browse);
/* Raises a flow event on f's context thread (info copied, may be NULL). */
void tv_flow_event(tv_flow_t *f, talvovio_flowEvent_t event, int32_t responseCode, const char *info);

/* ---- hooks of the transacted-session code ----
   A transacted session creates its flows with tv_flow_create, passing itself as txOwner. Such a
   flow holds every message it delivers for the transaction (FlowSendAck and FlowSettleMsg do
   nothing on it); tv_endpoint_tx_end settles them on commit or rollback. Messages sent in the
   transaction are checked with tv_endpoint_check and spooled with tv_endpoint_publish at commit. */

/* FlowCreate (which is tv_flow_create(..., NULL, ...)) for a flow owned by txOwner (NULL: none).
   No lock held. */
talvovio_returnCode_t tv_flow_create(talvovio_propertyArray_pt props, talvovio_session_pt session, void *txOwner,
                                     talvovio_flow_pt *opaqueFlow, talvovio_flow_createFuncInfo_t *funcInfo,
                                     uint32_t funcInfoSize);
/* Destroys every flow owned by txOwner, as FlowDestroy (their handles become stale). No lock
   held; not from inside one of their callbacks. */
void tv_flow_destroy_owned(void *txOwner);
/* Commit (1): the messages that txOwner's flows delivered to the application since the last end
   are removed from their endpoints. Rollback (0): they become available again, marked
   redelivered (and are delivered again). Messages handed over but not yet delivered stay. */
void tv_endpoint_tx_end(void *txOwner, int commit);
/* OK when s may spool m (a message for a topic, or for a queue that exists); else FAIL
   UNKNOWN_QUEUE_NAME (error set). */
talvovio_returnCode_t tv_endpoint_check(tv_session_t *s, const tv_msg_t *m);
/* Spools m (a router copy, consumed; direct ones are dropped) from up session s as SessionSendV2
   does (tv_router_spool is tv_endpoint_publish(s, m, 1)). notify 0: no Acknowledgement or
   RejectedMessageError event; a message for a missing queue is then FAIL UNKNOWN_QUEUE_NAME. The
   sender fields (tv_router_send's stamping and tx counters) are the caller's. */
talvovio_returnCode_t tv_endpoint_publish(tv_session_t *s, tv_msg_t *m, int notify);

#endif
