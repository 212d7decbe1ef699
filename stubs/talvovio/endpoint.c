/* Stand-in for the native libtalvovio library: the router's endpoints (see endpoint.h):
   provision and deprovision, endpoint subscriptions, DTE unsubscribe, spooling with its
   acknowledgements, temporary endpoints, the replay log, and the hand-over of messages to flows
   with their settlement. It holds the router's endpoint extension points (router.h). */
#define _GNU_SOURCE
#include "endpoint.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* This router's replication group: the suid of every RMID it gives. */
#define TV_RMID_SUID UINT64_C(0x7a1f00000001)

static tv_endpoint_t *g_endpoints;
static uint64_t g_adIds, g_rmids;

/* ---- properties ---- */

char **tv_props_copy(talvovio_propertyArray_pt props, const char *prefix)
{
    size_t n = 0;
    for (size_t i = 0; props != NULL && props[i] != NULL && props[i + 1] != NULL; i += 2)
        n += 2;
    char **copy = tv_calloc(n + 1, sizeof *copy);
    n = 0;
    for (size_t i = 0; props != NULL && props[i] != NULL && props[i + 1] != NULL; i += 2) {
        if (prefix == NULL || strncmp(props[i], prefix, strlen(prefix)) == 0) {
            copy[n++] = tv_strdup(props[i]);
            copy[n++] = tv_strdup(props[i + 1]);
        }
    }
    return copy;
}

void tv_props_free(char **props)
{
    for (size_t i = 0; props != NULL && props[i] != NULL; i++)
        free(props[i]);
    free(props);
}

/* The endpoint attributes of FlowProperties and what they read back when never set. */
static const char *const k_attrs[] = {
    "ENDPOINT_PERMISSION", "c", "ENDPOINT_ACCESSTYPE", "0", "ENDPOINT_QUOTA_MB", "4000",
    "ENDPOINT_MAXMSG_SIZE", "10000000", "ENDPOINT_RESPECTS_MSG_TTL", "0", "ENDPOINT_DISCARD_BEHAVIOR", "2",
    "ENDPOINT_MAXMSG_REDELIVERY", "0", NULL
};

const char *tv_endpoint_attr(const tv_endpoint_t *ep, talvovio_propertyArray_pt props, const char *name)
{
    const char *dflt = tv_prop(k_attrs, name);
    if (dflt == NULL)
        return NULL;
    return tv_prop_str(ep != NULL ? (talvovio_propertyArray_pt)ep->props : props, name, dflt);
}

static int exclusive(const tv_endpoint_t *ep)
{
    return strcmp(tv_endpoint_attr(ep, NULL, "ENDPOINT_ACCESSTYPE"), "1") == 0;
}

static const char *kind_text(int kind)
{
    return kind == TALVOVIO_FLOW_BIND_ENTITY_QUEUE ? "queue" : "topic endpoint";
}

/* ---- endpoints ---- */

static tv_endpoint_t *find(tv_vpn_t *vpn, int kind, const char *name)
{
    for (tv_endpoint_t *ep = g_endpoints; ep != NULL; ep = ep->next)
        if (ep->vpn == vpn && ep->kind == kind && strcmp(ep->name, name) == 0)
            return ep;
    return NULL;
}

static tv_endpoint_t *ep_new(tv_vpn_t *vpn, int kind, const char *name, int durable, talvovio_propertyArray_pt props)
{
    tv_endpoint_t *ep = tv_calloc(1, sizeof *ep);
    ep->vpn = vpn;
    ep->kind = kind;
    ep->name = tv_strdup(name);
    ep->durable = durable;
    ep->props = tv_props_copy(props, "ENDPOINT_");
    ep->topics = tv_calloc(1, sizeof *ep->topics);
    ep->next = g_endpoints;
    g_endpoints = ep;
    return ep;
}

static void entry_free(tv_spooled_t *e)
{
    tv_msg_free(e->msg);
    free(e);
}

/* Unlinks and frees e; its holder holds one less. */
static void entry_remove(tv_endpoint_t *ep, tv_spooled_t *e)
{
    tv_spooled_t **pp = &ep->head;
    while (*pp != e)
        pp = &(*pp)->next;
    *pp = e->next;
    if (e->flow != NULL)
        e->flow->outstanding--;
    entry_free(e);
}

/* Makes the held e available again. */
static void entry_release(tv_spooled_t *e)
{
    e->flow->outstanding--;
    e->flow = NULL;
    e->redelivered |= e->seen;
    e->seen = 0;
}

/* Appends a message made from m (kept; stamped by the router, so without fields of earlier
   deliveries), its correlation tag left out. */
static tv_spooled_t *entry_add(tv_endpoint_t *ep, const tv_msg_t *m)
{
    tv_spooled_t *e = tv_calloc(1, sizeof *e);
    tv_msg_t *c = e->msg = tv_msg_dup(m);
    tv_bytes_clear(&c->correlationTag);
    e->id = ++g_adIds;
    e->seq = ++ep->nextSeq;
    if (strcmp(tv_endpoint_attr(ep, NULL, "ENDPOINT_RESPECTS_MSG_TTL"), "1") == 0)
        e->expiry = c->expiration != 0 ? c->expiration : c->ttl > 0 ? tv_wallclock_ms() + c->ttl : 0;
    tv_spooled_t **pp = &ep->head;
    while (*pp != NULL)
        pp = &(*pp)->next;
    *pp = e;
    return e;
}

/* Detaches f from its endpoint: what it holds becomes available, what waits for FlowReceiveMsg
   is dropped. */
static void detach(tv_flow_t *f)
{
    tv_endpoint_t *ep = f->ep;
    for (tv_spooled_t *e = ep->head; e != NULL; e = e->next)
        if (e->flow == f)
            entry_release(e);
    while (f->pulled != NULL) {
        tv_pulled_t *p = f->pulled;
        f->pulled = p->next;
        tv_msg_free(p->msg);
        free(p);
    }
    tv_flow_t **pp = &ep->flows;
    while (*pp != f)
        pp = &(*pp)->epNext;
    *pp = f->epNext;
    f->ep = NULL;
    f->active = 0;
    f->outstanding = 0;
}

/* Deletes ep with its messages; its flows are unbound (with a DownError event when notify, except
   the owner's own flows once the owner is down). */
static void ep_delete(tv_endpoint_t *ep, int notify)
{
    while (ep->flows != NULL) {
        tv_flow_t *f = ep->flows;
        detach(f);
        if (notify && (f->s != ep->owner || ep->owner->state == TV_SESSION_UP))
            tv_flow_event(f, TALVOVIO_FLOW_EVENT_DOWN_ERROR, 503, "The endpoint was deleted");
    }
    tv_endpoint_t **pp = &g_endpoints;
    while (*pp != ep)
        pp = &(*pp)->next;
    *pp = ep->next;
    if (ep->owner != NULL)
        tv_session_remove_child(ep->owner, ep);
    while (ep->head != NULL) {
        tv_spooled_t *e = ep->head;
        ep->head = e->next;
        entry_free(e);
    }
    while (ep->log != NULL) {
        tv_logged_t *l = ep->log;
        ep->log = l->next;
        tv_msg_free(l->msg);
        free(l);
    }
    tv_props_free(ep->topics);
    tv_props_free(ep->props);
    free(ep->name);
    free(ep);
}

/* A temporary queue or TE goes with its session (destroy or disconnect; no lock held). */
static void temp_gone(void *p)
{
    tv_router_lock();
    for (tv_endpoint_t *ep = g_endpoints; ep != NULL; ep = ep->next) {
        if (ep == p) {
            ep_delete(ep, 1);
            break;
        }
    }
    tv_router_unlock();
}

static const tv_session_child_ops_t k_tempOps = { temp_gone, temp_gone, NULL };

talvovio_returnCode_t tv_endpoint_topic(tv_endpoint_t *ep, const char *topic, int add, int ignoreDup)
{
    size_t n = 0, at = SIZE_MAX;
    for (; ep->topics[n] != NULL; n++)
        if (strcmp(ep->topics[n], topic) == 0)
            at = n;
    if (add == (at != SIZE_MAX))
        return ignoreDup ? TALVOVIO_OK
               : tv_fail(TALVOVIO_FAIL, add ? TALVOVIO_SUBCODE_SUBSCRIPTION_ALREADY_PRESENT : TALVOVIO_SUBCODE_SUBSCRIPTION_NOT_FOUND,
                         400, "Subscription '%s' %s on %s '%s'", topic, add ? "already present" : "not found",
                         kind_text(ep->kind), ep->name);
    if (add) {
        ep->topics = realloc(ep->topics, (n + 2) * sizeof *ep->topics);
        if (ep->topics == NULL)
            abort();
        ep->topics[n] = tv_strdup(topic);
        ep->topics[n + 1] = NULL;
    } else {
        free(ep->topics[at]);
        memmove(&ep->topics[at], &ep->topics[at + 1], (n - at) * sizeof *ep->topics);
    }
    return TALVOVIO_OK;
}

static int matches(const tv_endpoint_t *ep, const char *topic)
{
    for (char **t = ep->topics; *t != NULL; t++)
        if (tv_topic_match(*t, topic))
            return 1;
    return 0;
}

/* ---- hand-over and settlement ---- */

static int can_take(const tv_flow_t *f)
{
    return f->started && !f->browser && (f->window == 0 || f->outstanding < f->window);
}

/* The flow that gets ep's next message: the active one of an exclusive endpoint, else the next
   consumer round robin that has room; NULL when none. */
static tv_flow_t *pick(tv_endpoint_t *ep)
{
    size_t n = 0;
    for (tv_flow_t *f = ep->flows; f != NULL; f = f->epNext) {
        if (!f->browser && exclusive(ep))
            return can_take(f) ? f : NULL;
        n += !f->browser;
    }
    for (size_t i = 0; i < n; i++) {
        size_t k = (ep->rr + i) % n, j = 0;
        tv_flow_t *f = ep->flows;
        while (f->browser || j++ != k)
            f = f->epNext;
        if (can_take(f)) {
            ep->rr = (unsigned)(k + 1);
            return f;
        }
    }
    return NULL;
}

void tv_endpoint_dispatch(tv_endpoint_t *ep)
{
    int64_t now = tv_wallclock_ms();
    for (tv_spooled_t *e = ep->head, *next; e != NULL; e = next) {
        next = e->next;
        if (e->flow != NULL)
            continue;
        if (e->expiry != 0 && now > e->expiry) {
            entry_remove(ep, e);
            continue;
        }
        tv_flow_t *f = pick(ep);
        if (f == NULL)
            break;
        tv_flow_hand(f, e, 0);
    }
    for (tv_flow_t *b = ep->flows; b != NULL; b = b->epNext) {
        for (tv_spooled_t *e = ep->head; b->browser && b->started && e != NULL; e = e->next) {
            if (e->seq > b->browseSeq) {
                b->browseSeq = e->seq;
                tv_flow_hand(b, e, 1);
            }
        }
    }
}

tv_spooled_t *tv_endpoint_find_msg(tv_endpoint_t *ep, uint64_t id)
{
    for (tv_spooled_t *e = ep->head; e != NULL; e = e->next)
        if (e->id == id)
            return e;
    return NULL;
}

tv_spooled_t *tv_endpoint_held(tv_flow_t *f, uint64_t id, uint32_t gen)
{
    tv_spooled_t *e = f->ep != NULL ? tv_endpoint_find_msg(f->ep, id) : NULL;
    return e != NULL && e->flow == f && (gen == 0 || e->gen == gen) ? e : NULL;
}

void tv_endpoint_seen(tv_flow_t *f, tv_spooled_t *e, tv_msg_t *c)
{
    if (e != NULL) {
        e->seen = 1;
        c->hasDeliveryCount = 1;
        c->deliveryCount = ++e->deliveries;
        c->redelivered = e->redelivered;
    }
    uint64_t bytes = tv_msg_payload_size(c);
    int persistent = c->deliveryMode == TALVOVIO_DELIVERY_MODE_PERSISTENT;
    uint64_t *counters[] = { f->rx, f->s->rx };
    for (int i = 0; i < 2; i++) {
        uint64_t *rx = counters[i];
        rx[TALVOVIO_STATS_RX_TOTAL_DATA_MSGS]++;
        rx[TALVOVIO_STATS_RX_TOTAL_DATA_BYTES] += bytes;
        rx[persistent ? TALVOVIO_STATS_RX_PERSISTENT_MSGS : TALVOVIO_STATS_RX_NONPERSISTENT_MSGS]++;
        rx[persistent ? TALVOVIO_STATS_RX_PERSISTENT_BYTES : TALVOVIO_STATS_RX_NONPERSISTENT_BYTES] += bytes;
        rx[TALVOVIO_STATS_RX_REDELIVERED_MSGS] += c->redelivered != 0;
    }
    if (e != NULL && !f->clientAck && f->txOwner == NULL)
        tv_endpoint_settle(f, e, TALVOVIO_OUTCOME_ACCEPTED);
}

void tv_endpoint_settle(tv_flow_t *f, tv_spooled_t *e, talvovio_msgOutcome_t outcome)
{
    tv_endpoint_t *ep = f->ep;
    if (outcome == TALVOVIO_OUTCOME_FAILED) {
        if (e->flow != NULL)
            entry_release(e);
    } else {
        f->rx[TALVOVIO_STATS_RX_ACKNOWLEDGED_MSGS] += outcome == TALVOVIO_OUTCOME_ACCEPTED;
        entry_remove(ep, e);
    }
    tv_endpoint_dispatch(ep);
}

static void update_active(tv_endpoint_t *ep)
{
    int first = 1;
    for (tv_flow_t *f = ep->flows; f != NULL; f = f->epNext) {
        if (f->browser)
            continue;
        int active = first || !exclusive(ep);
        first = 0;
        if (active != f->active) {
            f->active = active;
            if (f->activeInd)
                tv_flow_event(f, active ? TALVOVIO_FLOW_EVENT_FLOW_ACTIVE : TALVOVIO_FLOW_EVENT_FLOW_INACTIVE, 0, NULL);
        }
    }
}

/* ---- replay ---- */

/* The first replay log record to replay from location loc: "BEGINNING", "DATE:<seconds>" (the
   messages spooled from then on) or an RMID (the messages after that one). */
static talvovio_returnCode_t replay_from(const tv_endpoint_t *ep, const char *loc, tv_logged_t **from)
{
    tv_logged_t *l = ep->log;
    talvovio_rmid_t id;
    char *end;
    if (strcmp(loc, "BEGINNING") == 0) {
        *from = l;
        return TALVOVIO_OK;
    }
    if (strncmp(loc, "DATE:", 5) == 0) {
        long long seconds = strtoll(loc + 5, &end, 10);
        if (loc[5] != '\0' && *end == '\0') {
            while (l != NULL && l->spooledAt < seconds * 1000)
                l = l->next;
            *from = l;
            return TALVOVIO_OK;
        }
    } else if (RMIDFromString(&id, sizeof id, loc) == TALVOVIO_OK) {
        for (; l != NULL; l = l->next) {
            if (l->msg->rmid.suid == id.suid && l->msg->rmid.messageId == id.messageId) {
                *from = l->next;
                return TALVOVIO_OK;
            }
        }
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_REPLAY_START_MESSAGE_UNAVAILABLE, 503,
                       "Replay start message '%s' is not in the replay log of %s '%s'", loc, kind_text(ep->kind), ep->name);
    }
    return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_UNKNOWN_START_LOCATION, 400, "Unknown replay start location '%s'", loc);
}

/* ---- binding ---- */

/* Removes the messages of ep that no flow holds. */
static void drop_available(tv_endpoint_t *ep)
{
    for (tv_spooled_t *e = ep->head, *next; e != NULL; e = next) {
        next = e->next;
        if (e->flow == NULL)
            entry_remove(ep, e);
    }
}

static talvovio_returnCode_t unknown(int kind, const char *name)
{
    return tv_fail(TALVOVIO_FAIL, kind == TALVOVIO_FLOW_BIND_ENTITY_QUEUE ? TALVOVIO_SUBCODE_UNKNOWN_QUEUE_NAME
                                                                         : TALVOVIO_SUBCODE_UNKNOWN_TE_NAME,
                   503, "Unknown %s '%s'", kind_text(kind), name);
}

talvovio_returnCode_t tv_endpoint_bind(tv_flow_t *f)
{
    static uint64_t temporaries;
    talvovio_propertyArray_pt props = (talvovio_propertyArray_pt)f->props;
    int kind = (int)tv_prop_int(props, "FLOW_BIND_ENTITY_ID", TALVOVIO_FLOW_BIND_ENTITY_SUB);
    const char *name = tv_prop_str(props, "FLOW_BIND_NAME", "");
    const char *topic = tv_prop_str(props, "FLOW_TOPIC", "");
    const char *replay = tv_prop_str(props, "FLOW_REPLAY_START_LOCATION", "");
    const char *selector = tv_prop_str(props, "FLOW_SELECTOR", "");
    if (*selector != '\0')
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_INVALID_SELECTOR, 400,
                       "Selectors are not supported: cannot bind with selector '%s'", selector);
    if (*topic != '\0' && tv_topic_check(topic) != TALVOVIO_OK)
        return TALVOVIO_FAIL;
    if (kind != TALVOVIO_FLOW_BIND_ENTITY_QUEUE && kind != TALVOVIO_FLOW_BIND_ENTITY_TE)
        kind = TALVOVIO_FLOW_BIND_ENTITY_SUB;

    tv_endpoint_t *ep = kind != TALVOVIO_FLOW_BIND_ENTITY_SUB ? find(f->s->vpn, kind, name) : NULL;
    int created = ep == NULL;
    if (created && kind != TALVOVIO_FLOW_BIND_ENTITY_SUB && tv_prop_bool(props, "FLOW_BIND_ENTITY_DURABLE", 1))
        return unknown(kind, name);
    if (created) {
        char *generated = NULL;
        if (*name == '\0' && asprintf(&generated, TV_TEMP_QUEUE_PREFIX "%s/flow-%llu", TV_ROUTER_NAME,
                                      (unsigned long long)++temporaries) < 0)
            abort();
        ep = ep_new(f->s->vpn, kind, generated != NULL ? generated : name, 0, props);
        free(generated);
        if (kind == TALVOVIO_FLOW_BIND_ENTITY_SUB) {
            ep->ownerFlow = f;
        } else {
            ep->owner = f->s;
            tv_session_add_child(f->s, ep, &k_tempOps);
        }
    }
    tv_logged_t *from = NULL;
    if (*replay != '\0' && replay_from(ep, replay, &from) != TALVOVIO_OK) {
        if (created)
            ep_delete(ep, 0);
        return TALVOVIO_FAIL;
    }

    /* a TE follows the topic of the flow bound to it: a new topic starts it afresh */
    if (kind != TALVOVIO_FLOW_BIND_ENTITY_QUEUE && *topic != '\0'
        && (ep->topics[0] == NULL || ep->topics[1] != NULL || strcmp(ep->topics[0], topic) != 0)) {
        while (ep->topics[0] != NULL)
            tv_endpoint_topic(ep, ep->topics[0], 0, 1);
        tv_endpoint_topic(ep, topic, 1, 1);
        drop_available(ep);
    }
    /* a replay replaces the available messages by those of the log */
    if (*replay != '\0') {
        drop_available(ep);
        for (; from != NULL; from = from->next)
            entry_add(ep, from->msg);
    }

    char info[300];
    snprintf(info, sizeof info, "Flow bound to %s '%s'", kind_text(kind), ep->name);
    tv_flow_event(f, TALVOVIO_FLOW_EVENT_UP_NOTICE, 0, info);
    tv_flow_t **pp = &ep->flows;
    while (*pp != NULL)
        pp = &(*pp)->epNext;
    *pp = f;
    f->ep = ep;
    update_active(ep);
    if (f->activeInd && !f->active && !f->browser)
        tv_flow_event(f, TALVOVIO_FLOW_EVENT_FLOW_INACTIVE, 0, NULL);
    tv_endpoint_dispatch(ep);
    return TALVOVIO_OK;
}

void tv_endpoint_unbind(tv_flow_t *f)
{
    tv_endpoint_t *ep = f->ep;
    if (ep == NULL)
        return;
    detach(f);
    if (ep->ownerFlow == f) {
        ep_delete(ep, 0);
    } else {
        update_active(ep);
        tv_endpoint_dispatch(ep);
    }
}

/* ---- spooling ---- */

talvovio_returnCode_t tv_endpoint_check(tv_session_t *s, const tv_msg_t *m)
{
    const char *dest = tv_msg_destination(m, NULL);
    if (tv_msg_to_queue(m) && find(s->vpn, TALVOVIO_FLOW_BIND_ENTITY_QUEUE, dest) == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_UNKNOWN_QUEUE_NAME, 503, "Unknown queue '%s'", dest);
    return TALVOVIO_OK;
}

/* Spools m (kept) on ep, in its replay log too, and hands it over. */
static void spool(tv_endpoint_t *ep, const tv_msg_t *m)
{
    tv_spooled_t *e = entry_add(ep, m);
    tv_logged_t *l = tv_calloc(1, sizeof *l), **pp = &ep->log;
    l->msg = tv_msg_dup(e->msg);
    l->spooledAt = tv_wallclock_ms();
    while (*pp != NULL)
        pp = &(*pp)->next;
    *pp = l;
    if (++ep->logCount > TV_REPLAY_LOG_MAX) {
        l = ep->log;
        ep->log = l->next;
        ep->logCount--;
        tv_msg_free(l->msg);
        free(l);
    }
    tv_endpoint_dispatch(ep);
}

talvovio_returnCode_t tv_endpoint_publish(tv_session_t *s, tv_msg_t *m, int notify)
{
    talvovio_returnCode_t rc = TALVOVIO_OK;
    if (m->deliveryMode != TALVOVIO_DELIVERY_MODE_DIRECT) {
        const char *dest = tv_msg_destination(m, NULL);
        rc = tv_endpoint_check(s, m);
        if (rc == TALVOVIO_OK) {
            m->hasRmid = 1;
            m->rmid.suid = TV_RMID_SUID;
            m->rmid.messageId = ++g_rmids;
            if (tv_msg_to_queue(m)) {
                spool(find(s->vpn, TALVOVIO_FLOW_BIND_ENTITY_QUEUE, dest), m);
            } else {
                for (tv_endpoint_t *ep = g_endpoints; ep != NULL; ep = ep->next)
                    if (ep->vpn == s->vpn && matches(ep, dest))
                        spool(ep, m);
            }
        }
        if (notify) {
            tv_session_ack(s, m, rc == TALVOVIO_OK, rc == TALVOVIO_OK ? 0 : GetLastError()->responseCode,
                           rc == TALVOVIO_OK ? NULL : GetLastError()->errorStr);
            rc = TALVOVIO_OK;
        }
    }
    tv_msg_free(m);
    return rc;
}

/* A guaranteed message is spooled and acknowledged (rejected for a queue that does not exist); a
   direct message for a queue is dropped. */
talvovio_returnCode_t tv_router_spool(tv_session_t *s, tv_msg_t *m)
{
    return tv_endpoint_publish(s, m, 1);
}

/* ---- requests of sessions ---- */

talvovio_returnCode_t tv_endpoint_outcome(tv_session_t *s, talvovio_returnCode_t rc, int wait, int events,
                                          void *correlation, talvovio_sessionEvent_t okEvent,
                                          talvovio_sessionEvent_t errEvent)
{
    if (events && (rc == TALVOVIO_OK || !wait)) {
        const talvovio_errorInfo_t *err = GetLastError();
        tv_session_post_event(s, rc == TALVOVIO_OK ? okEvent : errEvent, rc == TALVOVIO_OK ? 0 : err->responseCode,
                              rc == TALVOVIO_OK ? NULL : err->errorStr, correlation);
        if (!wait)
            return TALVOVIO_IN_PROGRESS;
    }
    return rc == TALVOVIO_OK && !wait ? TALVOVIO_IN_PROGRESS : rc;
}

static int endpoint_kind(talvovio_propertyArray_pt props)
{
    return tv_prop_int(props, "ENDPOINT_ID", TALVOVIO_ENDPOINT_ENTITY_TE) == TALVOVIO_ENDPOINT_ENTITY_QUEUE
               ? TALVOVIO_FLOW_BIND_ENTITY_QUEUE : TALVOVIO_FLOW_BIND_ENTITY_TE;
}

static talvovio_returnCode_t provision(talvovio_propertyArray_pt props, talvovio_session_pt h, uint32_t flags,
                                       void *correlation, int add, char *networkName, uint32_t networkNameSize)
{
    tv_session_t *s = tv_session_lock_up(h);
    if (s == NULL)
        return TALVOVIO_FAIL;
    int kind = endpoint_kind(props);
    const char *name = tv_prop_str(props, "ENDPOINT_NAME", "");
    int ignore = (flags & TALVOVIO_PROVISION_FLAGS_IGNORE_EXIST_ERRORS) != 0;
    int wait = (flags & TALVOVIO_PROVISION_FLAGS_WAITFORCONFIRM) != 0;
    tv_endpoint_t *ep = find(s->vpn, kind, name);
    talvovio_returnCode_t rc = TALVOVIO_OK;
    if (add && ep != NULL && !ignore)
        rc = tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_ENDPOINT_ALREADY_EXISTS, 400, "The %s '%s' already exists",
                     kind_text(kind), name);
    else if (add && ep == NULL)
        ep_new(s->vpn, kind, name, 1, props);
    else if (!add && ep == NULL && !ignore)
        rc = unknown(kind, name);
    else if (!add && ep != NULL)
        ep_delete(ep, 1);
    if (rc == TALVOVIO_OK && networkName != NULL)
        tv_copy_out(name, networkName, networkNameSize);
    rc = tv_endpoint_outcome(s, rc, wait, correlation != NULL || !wait, correlation, TALVOVIO_SESSION_EVENT_PROVISION_OK,
                             TALVOVIO_SESSION_EVENT_PROVISION_ERROR);
    return tv_router_unlock_rc(rc);
}

talvovio_returnCode_t SessionProvision(talvovio_propertyArray_pt endpointProps, talvovio_session_pt opaqueSession,
                                       uint32_t flags, void *correlationTag, char *queueNetworkName,
                                       uint32_t queueNetworkNameSize)
{
    return provision(endpointProps, opaqueSession, flags, correlationTag, 1, queueNetworkName, queueNetworkNameSize);
}

talvovio_returnCode_t SessionDeprovision(talvovio_propertyArray_pt endpointProps, talvovio_session_pt opaqueSession,
                                         uint32_t flags, void *correlationTag)
{
    return provision(endpointProps, opaqueSession, flags, correlationTag, 0, NULL, 0);
}

talvovio_returnCode_t SessionDTEUnsubscribe(talvovio_session_pt opaqueSession, const char *teName, uint32_t correlationTag)
{
    tv_session_t *s = tv_session_lock_up(opaqueSession);
    if (s == NULL)
        return TALVOVIO_FAIL;
    const char *name = teName != NULL ? teName : "";
    tv_endpoint_t *ep = find(s->vpn, TALVOVIO_FLOW_BIND_ENTITY_TE, name);
    talvovio_returnCode_t rc = ep != NULL ? TALVOVIO_OK : unknown(TALVOVIO_FLOW_BIND_ENTITY_TE, name);
    if (ep != NULL)
        ep_delete(ep, 1);
    rc = tv_endpoint_outcome(s, rc, correlationTag == 0, correlationTag != 0, (void *)(uintptr_t)correlationTag,
                             TALVOVIO_SESSION_EVENT_TE_UNSUBSCRIBE_OK, TALVOVIO_SESSION_EVENT_TE_UNSUBSCRIBE_ERROR);
    return tv_router_unlock_rc(rc);
}

talvovio_returnCode_t tv_router_endpoint_subscription(tv_session_t *s, talvovio_propertyArray_pt endpointProps,
                                                      uint32_t flags, const char *topic, void *correlation, int add)
{
    int kind = endpoint_kind(endpointProps);
    const char *name = tv_prop_str(endpointProps, "ENDPOINT_NAME", "");
    tv_endpoint_t *ep = find(s->vpn, kind, name);
    talvovio_returnCode_t rc = ep == NULL ? unknown(kind, name)
                               : tv_endpoint_topic(ep, topic, add, tv_session_prop_on(s, "SESSION_IGNORE_DUP_SUBSCRIPTION_ERROR"));
    return tv_endpoint_outcome(s, rc, (flags & TALVOVIO_SUBSCRIBE_FLAGS_WAITFORCONFIRM) != 0,
                               correlation != NULL || (flags & TALVOVIO_SUBSCRIBE_FLAGS_REQUEST_CONFIRM), correlation,
                               TALVOVIO_SESSION_EVENT_SUBSCRIPTION_OK, TALVOVIO_SESSION_EVENT_SUBSCRIPTION_ERROR);
}

/* ---- transactions (see endpoint.h) ---- */

void tv_endpoint_tx_end(void *txOwner, int commit)
{
    for (tv_endpoint_t *ep = g_endpoints; txOwner != NULL && ep != NULL; ep = ep->next) {
        int touched = 0;
        for (tv_spooled_t *e = ep->head, *next; e != NULL; e = next) {
            next = e->next;
            if (e->flow == NULL || e->flow->txOwner != txOwner || !e->seen)
                continue;
            touched = 1;
            if (commit) {
                e->flow->rx[TALVOVIO_STATS_RX_ACKNOWLEDGED_MSGS]++;
                entry_remove(ep, e);
            } else {
                entry_release(e);
            }
        }
        if (touched)
            tv_endpoint_dispatch(ep);
    }
}
