/* Stand-in for the native libtalvovio library: flows (see endpoint.h): creation and bind,
   events, delivery jobs and dispatch targets, FlowReceiveMsg, acknowledgement and settlement,
   start/stop, properties and statistics. */
#define _GNU_SOURCE
#include "endpoint.h"

#include <stdlib.h>
#include <string.h>

static tv_flow_t *g_flows;

/* FLOW_* properties (and FLOW_BROWSER) with the value they read back when never set. */
static const char *const k_flowProps[] = {
    "FLOW_BIND_BLOCKING", "1", "FLOW_BIND_TIMEOUT_MS", "10000", "FLOW_BIND_ENTITY_ID", "1", "FLOW_BIND_NAME", "",
    "FLOW_WINDOWSIZE", "255", "FLOW_AUTOACK", "1", "FLOW_TOPIC", "", "FLOW_MAX_BIND_TRIES", "3",
    "FLOW_ACK_TIMER_MS", "1000", "FLOW_ACK_THRESHOLD", "60", "FLOW_BIND_ENTITY_DURABLE", "1",
    "FLOW_START_STATE", "1", "FLOW_SELECTOR", "", "FLOW_ACKMODE", "1", "FLOW_NO_LOCAL", "0",
    "FLOW_ACTIVE_FLOW_IND", "0", "FLOW_MAX_UNACKED_MESSAGES", "-1", "FLOW_REPLAY_START_LOCATION", "",
    "FLOW_MAX_RECONNECT_TRIES", "-1", "FLOW_RECONNECT_RETRY_INTERVAL_MS", "3000",
    "FLOW_REQUIRED_OUTCOME_FAILED", "0", "FLOW_REQUIRED_OUTCOME_REJECTED", "0", "FLOW_BROWSER", "0", NULL
};

static const char *flow_prop(const tv_flow_t *f, const char *name)
{
    return tv_prop_str((talvovio_propertyArray_pt)f->props, name, tv_prop(k_flowProps, name));
}

static int flow_on(const tv_flow_t *f, const char *name)
{
    return strcmp(flow_prop(f, name), "1") == 0;
}

/* Takes the router lock and returns the flow of h; or NULL (lock released, error set). */
static tv_flow_t *lock_flow(talvovio_flow_pt h)
{
    return tv_router_lock_handle(h, TV_KIND_FLOW, "flow");
}

/* ---- events ---- */

typedef struct event_job {
    tv_flow_t *f;
    talvovio_flow_eventCallbackInfo_t info;
    char *text;
} event_job_t;

static void event_drop(void *arg)
{
    event_job_t *j = arg;
    free(j->text);
    free(j);
}

static void event_run(void *arg)
{
    event_job_t *j = arg;
    j->f->fn.eventCallback(j->f, &j->info, j->f->fn.eventUser);
    event_drop(j);
}

void tv_flow_event(tv_flow_t *f, talvovio_flowEvent_t event, int32_t responseCode, const char *info)
{
    if (f->fn.eventCallback == NULL)
        return;
    event_job_t *j = tv_malloc(sizeof *j);
    j->f = f;
    j->text = tv_strdup(info);
    j->info.flowEvent = event;
    j->info.responseCode = responseCode;
    j->info.info = j->text;
    tv_ctx_post(f->ctx, f, event_run, event_drop, j);
}

/* ---- delivery ---- */

typedef struct rx_job {
    tv_flow_t *f;
    tv_msg_t *msg;
    uint64_t id;
    uint32_t gen;                /* 0: shown by a browser */
} rx_job_t;

static void rx_drop(void *arg)
{
    rx_job_t *j = arg;
    tv_msg_free(j->msg);
    free(j);
}

/* tv_targets_post's post for flow f: msg to target t, as a job of t. */
static void post_to_target(tv_target_t *t, tv_msg_t *msg, void *f)
{
    tv_router_post_rx(((tv_flow_t *)f)->ctx, f, t, t->callback, t->user, msg);
}

/* The job of a message handed to a flow: dropped when the message was taken back or settled
   meanwhile; else seen, and passed to the dispatch targets whose topic matches (each as a job
   of the target) or to the rx callback. */
static void rx_run(void *arg)
{
    rx_job_t *j = arg;
    tv_flow_t *f = j->f;
    tv_router_lock();
    tv_spooled_t *e = j->gen != 0 ? tv_endpoint_held(f, j->id, j->gen) : NULL;
    if (j->gen != 0 && e == NULL) {
        tv_router_unlock();
        rx_drop(j);
        return;
    }
    tv_endpoint_seen(f, e, j->msg);
    if (tv_targets_post(f->targets, j->msg, post_to_target, f))
        j->msg = NULL;
    talvovio_flow_rxMsgCallback_ft callback = f->fn.rxMsgCallback;
    void *user = f->fn.rxMsgUser;
    tv_router_unlock();
    if (j->msg != NULL && callback(f, j->msg, user) != TALVOVIO_CALLBACK_TAKE_MSG)
        tv_msg_free(j->msg);
    free(j);
}

void tv_flow_hand(tv_flow_t *f, tv_spooled_t *e, int browse)
{
    tv_msg_t *c = tv_router_copy_for(f->s, e->msg);
    c->hasAdMsgId = 1;
    c->adMsgId = e->id;
    uint32_t gen = 0;
    if (browse) {
        c->hasDeliveryCount = 1;
        c->deliveryCount = e->deliveries + 1;
        c->redelivered = e->redelivered;
    } else {
        e->flow = f;
        e->seen = 0;
        gen = ++e->gen;
        f->outstanding++;
    }
    if (f->fn.rxMsgCallback == NULL) {
        tv_pulled_t *p = tv_calloc(1, sizeof *p), **pp = &f->pulled;
        p->msg = c;
        p->id = e->id;
        p->gen = gen;
        while (*pp != NULL)
            pp = &(*pp)->next;
        *pp = p;
        pthread_cond_broadcast(&f->arrived);
        return;
    }
    rx_job_t *j = tv_calloc(1, sizeof *j);
    j->f = f;
    j->msg = c;
    j->id = e->id;
    j->gen = gen;
    tv_ctx_post(f->ctx, f, rx_run, rx_drop, j);
}

talvovio_returnCode_t FlowReceiveMsg(talvovio_flow_pt opaqueFlow, talvovio_msg_pt *opaqueMsg, int32_t timeoutInMsecs)
{
    if (opaqueMsg == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "FlowReceiveMsg: NULL message pointer");
    *opaqueMsg = NULL;
    tv_flow_t *f = lock_flow(opaqueFlow);
    if (f == NULL)
        return TALVOVIO_FAIL;
    if (f->fn.rxMsgCallback != NULL)
        return tv_router_unlock_rc(tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_INVALID_FLOW_OPERATION, 0,
                                           "The flow has a message callback: FlowReceiveMsg is for flows without one"));
    /* messages reach f->pulled under the router lock, not through the context: no deadlock on
       a context thread */
    int64_t deadline = tv_now_ms() + (timeoutInMsecs > 0 ? timeoutInMsecs : 0);
    f->waiters++;
    for (;;) {
        while (f->pulled == NULL && !f->dead && tv_router_wait(&f->arrived, deadline))
            ;
        tv_pulled_t *p = f->dead ? NULL : f->pulled;
        if (p == NULL)
            break;
        f->pulled = p->next;
        tv_spooled_t *e = p->gen != 0 ? tv_endpoint_held(f, p->id, p->gen) : NULL;
        if (p->gen == 0 || e != NULL) {
            tv_endpoint_seen(f, e, p->msg);
            *opaqueMsg = p->msg;
        } else {
            tv_msg_free(p->msg);
        }
        free(p);
        if (*opaqueMsg != NULL)
            break;
    }
    int dead = f->dead;
    if (--f->waiters == 0 && dead)
        pthread_cond_broadcast(&f->arrived);
    if (*opaqueMsg != NULL)
        return tv_router_unlock_rc(TALVOVIO_OK);
    return tv_router_unlock_rc(dead ? tv_bad_handle("flow")
                               : tv_fail(TALVOVIO_INCOMPLETE, TALVOVIO_SUBCODE_TIMEOUT, 0, "No message within %d ms", timeoutInMsecs));
}

/* ---- life cycle ---- */

/* Destroys f, whose handle was just unregistered (router lock held on entry, released on exit):
   unbinds it, then cancels its jobs and those of its targets, and calls its dispatch-destroy
   hook. */
static void flow_destroy(tv_flow_t *f)
{
    tv_flow_t **pp = &g_flows;
    while (*pp != f)
        pp = &(*pp)->next;
    *pp = f->next;
    tv_session_remove_child(f->s, f);
    tv_endpoint_unbind(f);
    f->dead = 1;
    pthread_cond_broadcast(&f->arrived);
    while (f->waiters > 0)
        tv_router_wait(&f->arrived, tv_now_ms() + 100);
    tv_target_t *targets = f->targets;
    f->targets = NULL;
    tv_router_unlock();

    tv_ctx_cancel(f->ctx, f);
    tv_targets_free(f->ctx, targets);
    if (f->dispatchDestroy != NULL)
        f->dispatchDestroy(f);
    tv_props_free(f->props);
    pthread_cond_destroy(&f->arrived);
    free(f);
}

/* What the session does to its flows (no lock held). */
static void child_destroy(void *p)
{
    if (tv_router_lock_remove(p, TV_KIND_FLOW))
        flow_destroy(p);
}

static void child_disconnected(void *p)
{
    tv_router_lock();
    if (tv_handle_is(p, TV_KIND_FLOW)) {
        tv_endpoint_unbind(p);
        tv_flow_event(p, TALVOVIO_FLOW_EVENT_PARENT_SESSION_DOWN, 0, "The session was disconnected");
    }
    tv_router_unlock();
}

static void child_clear_stats(void *p)
{
    tv_router_lock();
    if (tv_handle_is(p, TV_KIND_FLOW))
        memset(((tv_flow_t *)p)->rx, 0, sizeof ((tv_flow_t *)p)->rx);
    tv_router_unlock();
}

static const tv_session_child_ops_t k_childOps = { child_destroy, child_disconnected, child_clear_stats };

talvovio_returnCode_t tv_flow_create(talvovio_propertyArray_pt props, talvovio_session_pt session, void *txOwner,
                                     talvovio_flow_pt *opaqueFlow, talvovio_flow_createFuncInfo_t *funcInfo,
                                     uint32_t funcInfoSize)
{
    if (opaqueFlow == NULL || funcInfo == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "FlowCreate: NULL %s",
                       opaqueFlow == NULL ? "flow pointer" : "function info");
    *opaqueFlow = NULL;
    tv_session_t *s = tv_session_lock_up(session);
    if (s == NULL)
        return TALVOVIO_FAIL;
    tv_flow_t *f = tv_calloc(1, sizeof *f);
    f->s = s;
    f->ctx = s->ctx;
    f->txOwner = txOwner;
    memcpy(&f->fn, funcInfo, funcInfoSize < sizeof f->fn ? funcInfoSize : sizeof f->fn);
    f->props = tv_props_copy(props, NULL);
    f->clientAck = strcmp(flow_prop(f, "FLOW_ACKMODE"), "2") == 0 || strcmp(flow_prop(f, "FLOW_AUTOACK"), "0") == 0;
    f->browser = flow_on(f, "FLOW_BROWSER");
    f->activeInd = flow_on(f, "FLOW_ACTIVE_FLOW_IND");
    f->outcomeFailed = flow_on(f, "FLOW_REQUIRED_OUTCOME_FAILED");
    f->outcomeRejected = flow_on(f, "FLOW_REQUIRED_OUTCOME_REJECTED");
    f->started = flow_on(f, "FLOW_START_STATE");
    long long window = atoll(flow_prop(f, "FLOW_WINDOWSIZE")), unacked = atoll(flow_prop(f, "FLOW_MAX_UNACKED_MESSAGES"));
    if (window <= 0 || (unacked > 0 && unacked < window))
        window = unacked > 0 ? unacked : 0;
    f->window = (uint32_t)window;
    tv_cond_init(&f->arrived);
    tv_handle_add(f, TV_KIND_FLOW);
    tv_session_add_child(s, f, &k_childOps);
    f->next = g_flows;
    g_flows = f;
    /* set before a callback may run: C# passes the address of the field that keeps the handle */
    *opaqueFlow = f;

    int blocking = flow_on(f, "FLOW_BIND_BLOCKING");
    talvovio_returnCode_t rc = tv_endpoint_bind(f);
    if (rc != TALVOVIO_OK && blocking) {
        *opaqueFlow = NULL;
        tv_handle_remove(f, TV_KIND_FLOW);
        flow_destroy(f);
        return rc;
    }
    if (rc != TALVOVIO_OK)
        tv_flow_event(f, TALVOVIO_FLOW_EVENT_BIND_FAILED_ERROR, GetLastError()->responseCode, GetLastError()->errorStr);
    return tv_router_unlock_rc(blocking ? TALVOVIO_OK : TALVOVIO_IN_PROGRESS);
}

talvovio_returnCode_t FlowCreate(talvovio_propertyArray_pt props, talvovio_session_pt opaqueSession,
                                 talvovio_flow_pt *opaqueFlow, talvovio_flow_createFuncInfo_t *funcInfo, uint32_t funcInfoSize)
{
    return tv_flow_create(props, opaqueSession, NULL, opaqueFlow, funcInfo, funcInfoSize);
}

talvovio_returnCode_t FlowDestroy(talvovio_flow_pt *opaqueFlow)
{
    if (opaqueFlow == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "FlowDestroy: NULL flow pointer");
    if (*opaqueFlow == NULL)
        return TALVOVIO_OK;
    if (!tv_router_lock_remove(*opaqueFlow, TV_KIND_FLOW))
        return tv_bad_handle("flow");
    flow_destroy(*opaqueFlow);
    *opaqueFlow = NULL;
    return TALVOVIO_OK;
}

void tv_flow_destroy_owned(void *txOwner)
{
    for (;;) {
        tv_router_lock();
        tv_flow_t *f = g_flows;
        while (f != NULL && (txOwner == NULL || f->txOwner != txOwner))
            f = f->next;
        if (f == NULL) {
            tv_router_unlock();
            return;
        }
        tv_handle_remove(f, TV_KIND_FLOW);
        flow_destroy(f);
    }
}

talvovio_returnCode_t FlowRegisterForTopicDispatchDestroy(talvovio_flow_pt opaqueFlow,
                                                          talvovio_flow_dispatchDestroyCallback_ft callback)
{
    tv_flow_t *f = lock_flow(opaqueFlow);
    if (f == NULL)
        return TALVOVIO_FAIL;
    f->dispatchDestroy = callback;
    return tv_router_unlock_rc(TALVOVIO_OK);
}

static talvovio_returnCode_t start_stop(talvovio_flow_pt h, int start)
{
    tv_flow_t *f = lock_flow(h);
    if (f == NULL)
        return TALVOVIO_FAIL;
    f->started = start;
    if (start && f->ep != NULL)
        tv_endpoint_dispatch(f->ep);
    return tv_router_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t FlowStart(talvovio_flow_pt opaqueFlow)
{
    return start_stop(opaqueFlow, 1);
}

talvovio_returnCode_t FlowStop(talvovio_flow_pt opaqueFlow)
{
    return start_stop(opaqueFlow, 0);
}

/* ---- settlement ---- */

static talvovio_returnCode_t settle(talvovio_flow_pt h, uint64_t msgId, talvovio_msgOutcome_t outcome)
{
    tv_flow_t *f = lock_flow(h);
    if (f == NULL)
        return TALVOVIO_FAIL;
    if (outcome != TALVOVIO_OUTCOME_ACCEPTED && outcome != TALVOVIO_OUTCOME_FAILED && outcome != TALVOVIO_OUTCOME_REJECTED)
        return tv_router_unlock_rc(tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0, "Unknown outcome %d", (int)outcome));
    if ((outcome == TALVOVIO_OUTCOME_FAILED && !f->outcomeFailed) || (outcome == TALVOVIO_OUTCOME_REJECTED && !f->outcomeRejected))
        return tv_router_unlock_rc(tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_INVALID_FLOW_OPERATION, 0,
                                           "The flow was not created with FLOW_REQUIRED_OUTCOME_%s \"1\"",
                                           outcome == TALVOVIO_OUTCOME_FAILED ? "FAILED" : "REJECTED"));
    /* a transacted flow's messages are settled by the transaction; an unknown id is done */
    tv_spooled_t *e = f->txOwner != NULL || f->ep == NULL ? NULL
                      : f->browser ? tv_endpoint_find_msg(f->ep, msgId) : tv_endpoint_held(f, msgId, 0);
    if (e != NULL)
        tv_endpoint_settle(f, e, outcome);
    return tv_router_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t FlowSendAck(talvovio_flow_pt opaqueFlow, uint64_t msgId)
{
    return settle(opaqueFlow, msgId, TALVOVIO_OUTCOME_ACCEPTED);
}

talvovio_returnCode_t FlowSettleMsg(talvovio_flow_pt opaqueFlow, uint64_t msgId, talvovio_msgOutcome_t outcome)
{
    return settle(opaqueFlow, msgId, outcome);
}

/* ---- statistics and properties ---- */

talvovio_returnCode_t FlowGetRxStats(talvovio_flow_pt opaqueFlow, uint64_t *stats, uint32_t statsCount)
{
    if (stats == NULL && statsCount > 0)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "NULL statistics array");
    tv_flow_t *f = lock_flow(opaqueFlow);
    if (f == NULL)
        return TALVOVIO_FAIL;
    memcpy(stats, f->rx, (statsCount < TALVOVIO_STATS_RX_NUM ? statsCount : TALVOVIO_STATS_RX_NUM) * sizeof *stats);
    return tv_router_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t FlowClearStats(talvovio_flow_pt opaqueFlow)
{
    tv_flow_t *f = lock_flow(opaqueFlow);
    if (f == NULL)
        return TALVOVIO_FAIL;
    memset(f->rx, 0, sizeof f->rx);
    return tv_router_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t FlowGetProperty(talvovio_flow_pt opaqueFlow, const char *propertyName, char *buffer, uint32_t bufferSize)
{
    tv_flow_t *f = lock_flow(opaqueFlow);
    if (f == NULL)
        return TALVOVIO_FAIL;
    const char *name = propertyName != NULL ? propertyName : "(null)";
    const char *value = tv_endpoint_attr(f->ep, (talvovio_propertyArray_pt)f->props, name);
    if (value == NULL && tv_prop(k_flowProps, name) == NULL)
        return tv_router_unlock_rc(tv_fail(TALVOVIO_NOT_FOUND, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0, "Unknown flow property '%s'", name));
    if (value == NULL) {
        if (strcmp(name, "FLOW_ACTIVE_FLOW_IND") == 0)
            value = f->activeInd && f->active ? "1" : "0";
        else if (strcmp(name, "FLOW_START_STATE") == 0)
            value = f->started ? "1" : "0";
        else if (strcmp(name, "FLOW_ACKMODE") == 0)
            value = f->clientAck ? "2" : "1";
        else if (strcmp(name, "FLOW_AUTOACK") == 0)
            value = f->clientAck ? "0" : "1";
        else if (strcmp(name, "FLOW_BIND_NAME") == 0 && f->ep != NULL && f->ep->ownerFlow == NULL)
            value = f->ep->name;   /* a temporary endpoint's name when the router made it up */
        else
            value = flow_prop(f, name);
    }
    return tv_router_unlock_rc(tv_copy_out(value, buffer, bufferSize));
}

/* ---- dispatch targets ---- */

static talvovio_returnCode_t flow_subscription(talvovio_flow_pt h, uint32_t flags, const char *topic,
                                               const talvovio_flow_rxMsgDispatchFuncInfo_t *fi, void *correlation, int add)
{
    if (tv_topic_check(topic) != TALVOVIO_OK)
        return TALVOVIO_FAIL;
    tv_flow_t *f = lock_flow(h);
    if (f == NULL)
        return TALVOVIO_FAIL;
    talvovio_flow_rxMsgCallback_ft callback = fi != NULL ? fi->callback_p : NULL;
    void *user = fi != NULL ? fi->user_p : NULL;
    int ignoreDup = tv_session_prop_on(f->s, "SESSION_IGNORE_DUP_SUBSCRIPTION_ERROR");
    talvovio_returnCode_t rc = TALVOVIO_OK;
    tv_target_t *gone = NULL;
    if (!(flags & TALVOVIO_SUBSCRIBE_FLAGS_LOCAL_DISPATCH_ONLY) && f->ep != NULL)
        tv_endpoint_topic(f->ep, topic, add, 1);
    if (callback != NULL) {
        tv_target_t **pp = tv_target_find(&f->targets, topic, callback, user);
        if (add == (*pp != NULL)) {
            rc = ignoreDup ? TALVOVIO_OK
                 : tv_fail(TALVOVIO_FAIL, add ? TALVOVIO_SUBCODE_SUBSCRIPTION_ALREADY_PRESENT : TALVOVIO_SUBCODE_SUBSCRIPTION_NOT_FOUND,
                           400, "Flow dispatch target for '%s' %s", topic, add ? "already present" : "not found");
        } else if (add) {
            tv_target_add(pp, topic, callback, user);
        } else {
            gone = *pp;
            *pp = gone->next;
            gone->next = NULL;
        }
    }
    rc = tv_endpoint_outcome(f->s, rc, (flags & TALVOVIO_SUBSCRIBE_FLAGS_WAITFORCONFIRM) != 0,
                             correlation != NULL || (flags & TALVOVIO_SUBSCRIBE_FLAGS_REQUEST_CONFIRM), correlation,
                             TALVOVIO_SESSION_EVENT_SUBSCRIPTION_OK, TALVOVIO_SESSION_EVENT_SUBSCRIPTION_ERROR);
    tv_context_t *ctx = f->ctx;
    tv_router_unlock();
    tv_targets_free(ctx, gone);
    return rc;
}

talvovio_returnCode_t FlowTopicSubscribeWithDispatch(talvovio_flow_pt opaqueFlow, uint32_t flags, const char *topicSubscription,
                                                     talvovio_flow_rxMsgDispatchFuncInfo_t *funcInfo, void *correlationTag)
{
    return flow_subscription(opaqueFlow, flags, topicSubscription, funcInfo, correlationTag, 1);
}

talvovio_returnCode_t FlowTopicUnsubscribeWithDispatch(talvovio_flow_pt opaqueFlow, uint32_t flags, const char *topicSubscription,
                                                       talvovio_flow_rxMsgDispatchFuncInfo_t *funcInfo, void *correlationTag)
{
    return flow_subscription(opaqueFlow, flags, topicSubscription, funcInfo, correlationTag, 0);
}
