/* Stand-in for the native libtalvovio library: sessions on the in-process router (router.h):
   life cycle, properties, subscriptions and dispatch targets, sending, request/reply,
   statistics, capabilities and names. */
#define _GNU_SOURCE
#include "router.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

/* ---- properties ---- */

/* Every SESSION_* name of SessionProperties.CSDKPROPERTY, its kind (s string, b "1"/"0",
   i decimal, r read-only: learnt at connect) and the value it reads back when never set. */
typedef struct prop_def {
    const char *name;
    char kind;
    const char *dflt;
} prop_def_t;

static const prop_def_t k_props[] = {
    { "SESSION_USERNAME", 's', "" }, { "SESSION_PASSWORD", 's', "" }, { "SESSION_CLIENT_NAME", 's', "" },
    { "SESSION_HOST", 's', "" }, { "SESSION_PORT", 'i', "0" }, { "SESSION_BUFFER_SIZE", 'i', "90000" },
    { "SESSION_CONNECT_BLOCKING", 'b', "1" }, { "SESSION_SEND_BLOCKING", 'b', "1" },
    { "SESSION_SUBSCRIBE_BLOCKING", 'b', "1" }, { "SESSION_WRITE_TIMEOUT_MS", 'i', "100000" },
    { "SESSION_CONNECT_TIMEOUT_MS", 'i', "30000" }, { "SESSION_IGNORE_DUP_SUBSCRIPTION_ERROR", 'b', "1" },
    { "SESSION_TCP_NODELAY", 'b', "1" }, { "SESSION_SOCKET_SEND_BUF_SIZE", 'i', "90000" },
    { "SESSION_SOCKET_RCV_BUF_SIZE", 'i', "150000" }, { "SESSION_KEEP_ALIVE_INTERVAL_MS", 'i', "3000" },
    { "SESSION_KEEP_ALIVE_LIMIT", 'i', "3" }, { "SESSION_APPLICATION_DESCRIPTION", 's', "" },
    { "SESSION_CLIENT_MODE", 'b', "0" }, { "SESSION_BIND_IP", 's', "" }, { "SESSION_MAX_FLOWS", 'i', "100" },
    { "SESSION_PUB_WINDOW_SIZE", 'i', "50" }, { "SESSION_PUB_ACK_TIMER", 'i', "2000" },
    { "SESSION_BLOCK_WHILE_CONNECTING", 'b', "1" }, { "SESSION_SUBCONFIRM_TIMEOUT_MS", 'i', "10000" },
    { "SESSION_VPN_NAME", 's', "" }, { "SESSION_VPN_NAME_IN_USE", 'r', "" },
    { "SESSION_SUBSCRIBER_LOCAL_PRIORITY", 'i', "1" }, { "SESSION_SUBSCRIBER_NETWORK_PRIORITY", 'i', "1" },
    { "SESSION_COMPRESSION_LEVEL", 'i', "0" }, { "SESSION_RCV_TIMESTAMP", 'b', "0" },
    { "SESSION_SEND_TIMESTAMP", 'b', "0" }, { "SESSION_SEND_SENDER_ID", 'b', "0" },
    { "SESSION_SEND_SEQUENCE_NUMBER", 'b', "0" }, { "SESSION_CONNECT_RETRIES", 'i', "0" },
    { "SESSION_RECONNECT_RETRIES", 'i', "0" }, { "SESSION_RECONNECT_RETRY_WAIT_MS", 'i', "3000" },
    { "SESSION_USER_ID", 'r', "" }, { "SESSION_REPLY_TO_DEFAULT_DEST", 'r', "" },
    { "SESSION_REAPPLY_SUBSCRIPTIONS", 'b', "0" }, { "SESSION_PROVISION_TIMEOUT_MS", 'i', "3000" },
    { "SESSION_TOPIC_DISPATCH", 'b', "0" }, { "SESSION_CALCULATE_MESSAGE_EXPIRATION", 'b', "0" },
    { "SESSION_VIRTUAL_ROUTER_NAME", 'r', "" }, { "SESSION_CONNECT_RETRIES_PER_HOST", 'i', "0" },
    { "SESSION_NO_LOCAL", 'b', "0" }, { "SESSION_WEB_MAX_PAYLOAD", 'i', "1048576" },
    { "SESSION_TRANSPORT_SCHEME", 's', "" }, { "SESSION_WEB_USE_BROWSER_STACK", 'b', "0" },
    { "SESSION_MODIFYPROP_TIMEOUT_MS", 'i', "10000" }, { "SESSION_ACK_EVENT_MODE", 's', "SESSION_ACK_EVENT_MODE_PER_MSG" },
    { "SESSION_SSL_PROTOCOL", 's', "" }, { "SESSION_SSL_EXCLUDED_PROTOCOLS", 's', "" },
    { "SESSION_SSL_VALIDATE_CERTIFICATE", 'b', "1" }, { "SESSION_SSL_VALIDATE_CERTIFICATE_DATE", 'b', "1" },
    { "SESSION_SSL_VALIDATE_CERTIFICATE_HOST", 'b', "1" }, { "SESSION_SSL_CIPHER_SUITES", 's', "" },
    { "SESSION_SSL_TRUST_STORE_DIR", 's', "" }, { "SESSION_SSL_TRUSTED_COMMON_NAME_LIST", 's', "" },
    { "SESSION_SCHEME", 's', "" }, { "SESSION_AUTHENTICATION_SCHEME", 's', "SESSION_AUTHENTICATION_SCHEME_BASIC" },
    { "SESSION_SSL_CLIENT_CERTIFICATE_FILE", 's', "" }, { "SESSION_SSL_CLIENT_PRIVATE_KEY_FILE", 's', "" },
    { "SESSION_SSL_CLIENT_PRIVATE_KEY_FILE_PASSWORD", 's', "" }, { "SESSION_KRB_SERVICE_NAME", 's', "" },
    { "SESSION_GD_RECONNECT_FAIL_ACTION", 's', "SESSION_GD_RECONNECT_FAIL_AUTO_RETRY" },
    { "SESSION_SSL_CONNECTION_DOWNGRADE_TO", 's', "" }, { "SESSION_GUARANTEED_WITH_WEB_TRANSPORT", 'b', "0" },
    { "SESSION_OAUTH2_ACCESS_TOKEN", 's', "" }, { "SESSION_OAUTH2_ISSUER_IDENTIFIER", 's', "" },
    { "SESSION_OIDC_ID_TOKEN", 's', "" }, { "SESSION_PAYLOAD_COMPRESSION_LEVEL", 'i', "0" },
    { "SESSION_MINIMUM_TLS_PROTOCOL_VERSION", 's', "" }, { "SESSION_MAXIMUM_TLS_PROTOCOL_VERSION", 's', "" },
};

static const prop_def_t *prop_def(const char *name)
{
    for (size_t i = 0; name != NULL && i < sizeof k_props / sizeof k_props[0]; i++)
        if (strcmp(k_props[i].name, name) == 0)
            return &k_props[i];
    return NULL;
}

const char *tv_session_prop(const tv_session_t *s, const char *name)
{
    for (size_t i = 0; i < s->propCount; i++)
        if (strcmp(s->props[2 * i], name) == 0)
            return s->props[2 * i + 1];
    const prop_def_t *d = prop_def(name);
    return d != NULL ? d->dflt : NULL;
}

int tv_session_prop_on(const tv_session_t *s, const char *name)
{
    return strcmp(tv_session_prop(s, name), "1") == 0;
}

static void prop_set(tv_session_t *s, const char *name, const char *value)
{
    for (size_t i = 0; i < s->propCount; i++) {
        if (strcmp(s->props[2 * i], name) == 0) {
            tv_msg_set_str(&s->props[2 * i + 1], value);
            return;
        }
    }
    s->props = realloc(s->props, (s->propCount + 1) * 2 * sizeof *s->props);
    if (s->props == NULL)
        abort();
    s->props[2 * s->propCount] = tv_strdup(name);
    s->props[2 * s->propCount + 1] = tv_strdup(value);
    s->propCount++;
}

/* OK when every name of the list is a property that may be changed (only client info ones when
   clientInfo) to a value of its kind. */
static talvovio_returnCode_t props_check(talvovio_propertyArray_pt props, int clientInfo)
{
    for (size_t i = 0; props != NULL && props[i] != NULL && props[i + 1] != NULL; i += 2) {
        const prop_def_t *d = prop_def(props[i]);
        const char *v = props[i + 1];
        char *end = NULL;
        if (d != NULL && d->kind == 'i')
            strtoll(v, &end, 10);
        if (d == NULL || d->kind == 'r'
            || (clientInfo && strcmp(d->name, "SESSION_APPLICATION_DESCRIPTION") != 0 && strcmp(d->name, "SESSION_CLIENT_NAME") != 0)
            || (d->kind == 'b' && strcmp(v, "0") != 0 && strcmp(v, "1") != 0)
            || (d->kind == 'i' && (*v == '\0' || *end != '\0')))
            return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0,
                           "Session property '%s' cannot be set to '%s'", props[i], v);
    }
    return TALVOVIO_OK;
}

/* Applies a checked list. A new client name of an up session must be free in its VPN. */
static talvovio_returnCode_t props_apply(tv_session_t *s, talvovio_propertyArray_pt props)
{
    const char *name = tv_prop(props, "SESSION_CLIENT_NAME");
    if (name != NULL && s->state == TV_SESSION_UP && strcmp(name, s->clientName) != 0) {
        if (*name == '\0' || tv_router_find_client(s->vpn, name) != NULL)
            return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_CLIENT_NAME_ALREADY_IN_USE, 400,
                           "Client name '%s' is invalid or already in use", name);
        tv_msg_set_str(&s->clientName, name);
    }
    for (size_t i = 0; props != NULL && props[i] != NULL && props[i + 1] != NULL; i += 2)
        prop_set(s, props[i], props[i + 1]);
    return TALVOVIO_OK;
}

/* ---- handles, events ---- */

tv_session_t *tv_session_get(talvovio_session_pt h)
{
    return tv_handle_is(h, TV_KIND_SESSION) ? (tv_session_t *)h : NULL;
}

/* Takes the router lock and returns the session of h; or NULL (lock released, last error set). */
static tv_session_t *lock_session(talvovio_session_pt h)
{
    return tv_router_lock_handle(h, TV_KIND_SESSION, "session");
}

/* OK for a live session handle, else tv_bad_handle's FAIL; no lock is kept. */
static talvovio_returnCode_t check_session(talvovio_session_pt h)
{
    return tv_handle_is(h, TV_KIND_SESSION) ? TALVOVIO_OK : tv_bad_handle("session");
}

talvovio_returnCode_t tv_session_not_up(void)
{
    return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_SESSION_NOT_ESTABLISHED, 0, "The session is not connected");
}

typedef struct event_job {
    tv_session_t *s;
    talvovio_session_eventCallbackInfo_t info;
    char *text;
} event_job_t;

static void event_run(void *arg)
{
    event_job_t *j = arg;
    j->s->fn.eventCallback(j->s, &j->info, j->s->fn.eventUser);
    free(j->text);
    free(j);
}

static void event_drop(void *arg)
{
    event_job_t *j = arg;
    free(j->text);
    free(j);
}

void tv_session_post_event(tv_session_t *s, talvovio_sessionEvent_t event, int32_t responseCode,
                           const char *info, void *correlation)
{
    if (s->fn.eventCallback == NULL)
        return;
    event_job_t *j = tv_malloc(sizeof *j);
    j->s = s;
    j->text = tv_strdup(info);
    j->info.sessionEvent = event;
    j->info.responseCode = responseCode;
    j->info.info = j->text;
    j->info.correlation = correlation;
    tv_ctx_post(s->ctx, s, event_run, event_drop, j);
}

void tv_session_ack(tv_session_t *s, const tv_msg_t *m, int ok, int32_t responseCode, const char *info)
{
    uint64_t tag = 0;
    for (uint32_t i = 0; m->correlationTag.set && i < m->correlationTag.len && i < 8; i++)
        tag |= (uint64_t)m->correlationTag.data[i] << (8 * i);
    s->tx[ok ? TALVOVIO_STATS_TX_GUARANTEED_MSGS_ACKED : TALVOVIO_STATS_TX_GUARANTEED_MSGS_REJECTED]++;
    tv_session_post_event(s, ok ? TALVOVIO_SESSION_EVENT_ACKNOWLEDGEMENT : TALVOVIO_SESSION_EVENT_REJECTED_MESSAGE_ERROR,
                          responseCode, info, (void *)(uintptr_t)tag);
}

/* ---- children ---- */

void tv_session_add_child(tv_session_t *s, void *child, const tv_session_child_ops_t *ops)
{
    tv_session_child_t *c = tv_malloc(sizeof *c);
    c->child = child;
    c->ops = ops;
    c->next = s->children;
    s->children = c;
}

void tv_session_remove_child(tv_session_t *s, void *child)
{
    for (tv_session_child_t **pp = &s->children; *pp != NULL; pp = &(*pp)->next) {
        if ((*pp)->child == child) {
            tv_session_child_t *c = *pp;
            *pp = c->next;
            free(c);
            return;
        }
    }
}

/* Calls one operation of every child with no lock held (router lock held on entry and exit). */
static void children_call(tv_session_t *s, size_t op)
{
    size_t n = 0;
    for (tv_session_child_t *c = s->children; c != NULL; c = c->next)
        n++;
    tv_session_child_t *copy = tv_calloc(n, sizeof *copy);
    n = 0;
    for (tv_session_child_t *c = s->children; c != NULL; c = c->next)
        copy[n++] = *c;
    tv_router_unlock();
    for (size_t i = 0; i < n; i++) {
        void (*fn)(void *) = op == 0 ? copy[i].ops->disconnected : copy[i].ops->clear_stats;
        if (fn != NULL)
            fn(copy[i].child);
    }
    free(copy);
    tv_router_lock();
}

/* ---- life cycle ---- */

typedef struct tls_blob {
    uint32_t len;
    uint8_t data[];
} tls_blob_t;

/* The TLS arguments of SessionCreate, kept as given (nothing goes on the network). */
typedef struct tls_args {
    uint32_t chainCount, trustCount;
    int32_t pkeyType;
    tls_blob_t *pkey, **chain, **trust;
} tls_args_t;

static tls_blob_t *blob(const void *data, uint32_t len)
{
    tls_blob_t *b = tv_malloc(sizeof *b + len);
    b->len = len;
    if (len > 0)
        memcpy(b->data, data, len);
    return b;
}

static tls_blob_t **blobs(const void *const *bufs, const uint32_t *sizes, uint32_t count)
{
    tls_blob_t **list = tv_calloc(count, sizeof *list);
    for (uint32_t i = 0; bufs != NULL && sizes != NULL && i < count; i++)
        list[i] = blob(bufs[i], sizes[i]);
    return list;
}

static void tls_free(tls_args_t *t)
{
    for (uint32_t i = 0; i < t->chainCount; i++)
        free(t->chain[i]);
    for (uint32_t i = 0; i < t->trustCount; i++)
        free(t->trust[i]);
    free(t->chain);
    free(t->trust);
    free(t->pkey);
    free(t);
}

static void session_destroy_child(void *p);

talvovio_returnCode_t SessionCreate(talvovio_propertyArray_pt props, talvovio_context_pt opaqueContext,
                                    talvovio_session_pt *opaqueSession,
                                    talvovio_session_createFuncInfo_t *funcInfo, uint32_t funcInfoSize,
                                    const void *const *chainCertificateBuffers,
                                    const uint32_t *chainCertificateBufferSizes, uint32_t chainCertificateCount,
                                    int32_t pkeyType, const void *pkeyBuffer, uint32_t pkeyLength,
                                    const void *const *trustRootBuffers, const uint32_t *trustRootBufferSizes,
                                    uint32_t trustRootCount)
{
    if (opaqueSession == NULL || funcInfo == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "SessionCreate: NULL %s",
                       opaqueSession == NULL ? "session pointer" : "function info");
    tv_context_t *ctx = tv_ctx_from_handle(opaqueContext);
    if (ctx == NULL)
        return tv_bad_handle("context");

    tv_session_t *s = tv_calloc(1, sizeof *s);
    s->ctx = ctx;
    memcpy(&s->fn, funcInfo, funcInfoSize < sizeof s->fn ? funcInfoSize : sizeof s->fn);
    for (size_t i = 0; props != NULL && props[i] != NULL && props[i + 1] != NULL; i += 2)
        if (prop_def(props[i]) != NULL)
            prop_set(s, props[i], props[i + 1]);
    tls_args_t *tls = tv_calloc(1, sizeof *tls);
    tls->chainCount = chainCertificateCount;
    tls->chain = blobs(chainCertificateBuffers, chainCertificateBufferSizes, chainCertificateCount);
    tls->pkeyType = pkeyType;
    tls->pkey = pkeyBuffer != NULL ? blob(pkeyBuffer, pkeyLength) : NULL;
    tls->trustCount = trustRootCount;
    tls->trust = blobs(trustRootBuffers, trustRootBufferSizes, trustRootCount);
    s->tls = tls;

    tv_router_lock();
    tv_handle_add(s, TV_KIND_SESSION);
    tv_router_unlock();
    tv_ctx_add_child(ctx, s, session_destroy_child);
    *opaqueSession = s;
    tv_log(TALVOVIO_LOG_INFO, "Session %p created on context %p", (void *)s, (void *)ctx);
    return TALVOVIO_OK;
}

/* Joins the router (router lock held): VPN, client name, inbox. OK, or FAIL with the error set. */
static talvovio_returnCode_t join(tv_session_t *s)
{
    static uint64_t generated;
    const char *vpnName = tv_session_prop(s, "SESSION_VPN_NAME");
    tv_vpn_t *vpn = tv_router_vpn(*vpnName != '\0' ? vpnName : "default");
    char *name = tv_strdup(tv_session_prop(s, "SESSION_CLIENT_NAME"));
    if (*name != '\0' && tv_router_find_client(vpn, name) != NULL) {
        talvovio_returnCode_t rc = tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_CLIENT_NAME_ALREADY_IN_USE, 400,
                                           "Client name '%s' is already in use in VPN '%s'", name, vpn->name);
        free(name);
        return rc;
    }
    while (*name == '\0' || tv_router_find_client(vpn, name) != NULL) {
        char host[64] = "localhost";
        gethostname(host, sizeof host - 1);
        free(name);
        if (asprintf(&name, "%s/%d/%llu", host, (int)getpid(), (unsigned long long)++generated) < 0)
            abort();
    }
    const char *user = tv_session_prop(s, "SESSION_USERNAME");
    s->vpn = vpn;
    s->vpnNext = vpn->sessions;
    vpn->sessions = s;
    free(s->clientName);
    s->clientName = name;
    tv_msg_set_str(&s->vpnName, vpn->name);
    tv_msg_set_str(&s->userId, *user != '\0' ? user : "default");
    free(s->inboxBase);
    if (asprintf(&s->inboxBase, "#P2P/v:%s/%s", TV_ROUTER_NAME, name) < 0)
        abort();
    s->state = TV_SESSION_UP;
    return TALVOVIO_OK;
}

/* Leaves the router (router lock held): its subscriptions go; dispatch targets stay (local). */
static void leave(tv_session_t *s)
{
    if (s->state == TV_SESSION_UP) {
        for (tv_session_t **pp = &s->vpn->sessions; *pp != NULL; pp = &(*pp)->vpnNext) {
            if (*pp == s) {
                *pp = s->vpnNext;
                break;
            }
        }
    }
    s->state = TV_SESSION_IDLE;
    s->vpn = NULL;
    while (s->subs != NULL) {
        tv_sub_t *sub = s->subs;
        s->subs = sub->next;
        free(sub->topic);
        free(sub);
    }
    while (s->xpes != NULL) {
        tv_xpe_t *x = s->xpes;
        s->xpes = x->next;
        tv_xpe_free(x);
    }
}

static void up_notice(tv_session_t *s)
{
    char info[256];
    snprintf(info, sizeof info, "Session up: client '%s' in VPN '%s' on router '%s'", s->clientName, s->vpnName,
             TV_ROUTER_NAME);
    tv_session_post_event(s, TALVOVIO_SESSION_EVENT_UP_NOTICE, 0, info, NULL);
}

/* The job of a non-blocking connect. */
static void connect_run(void *arg)
{
    tv_session_t *s = arg;
    tv_router_lock();
    if (s->state == TV_SESSION_CONNECTING) {
        if (join(s) == TALVOVIO_OK) {
            up_notice(s);
        } else {
            s->state = TV_SESSION_IDLE;
            tv_session_post_event(s, TALVOVIO_SESSION_EVENT_CONNECT_FAILED_ERROR, GetLastError()->responseCode,
                                  GetLastError()->errorStr, NULL);
        }
    }
    tv_router_unlock();
}

talvovio_returnCode_t SessionConnect(talvovio_session_pt opaqueSession)
{
    tv_session_t *s = lock_session(opaqueSession);
    if (s == NULL)
        return TALVOVIO_FAIL;
    if (s->state != TV_SESSION_IDLE)
        return tv_router_unlock_rc(s->state == TV_SESSION_UP ? TALVOVIO_OK : TALVOVIO_IN_PROGRESS);
    if (!tv_session_prop_on(s, "SESSION_CONNECT_BLOCKING")) {
        s->state = TV_SESSION_CONNECTING;
        tv_ctx_post(s->ctx, s, connect_run, NULL, s);
        return tv_router_unlock_rc(TALVOVIO_IN_PROGRESS);
    }
    talvovio_returnCode_t rc = join(s);
    if (rc == TALVOVIO_OK)
        up_notice(s);
    return tv_router_unlock_rc(rc);
}

talvovio_returnCode_t SessionDisconnect(talvovio_session_pt opaqueSession)
{
    tv_session_t *s = lock_session(opaqueSession);
    if (s == NULL)
        return TALVOVIO_FAIL;
    leave(s);
    children_call(s, 0);
    return tv_router_unlock_rc(TALVOVIO_OK);
}

/* Destroys a session whose handle is already unregistered (no router lock held). */
static void teardown(tv_session_t *s, int fromContext)
{
    tv_router_lock();
    while (s->children != NULL) {
        tv_session_child_t *c = s->children;
        s->children = c->next;
        tv_router_unlock();
        c->ops->destroy(c->child);
        free(c);
        tv_router_lock();
    }
    leave(s);
    for (tv_request_t *q = s->requests; q != NULL; q = q->next) {
        q->linked = 0;
        q->aborted = 1;
        pthread_cond_signal(&q->done);
    }
    s->requests = NULL;
    tv_target_t *targets = s->targets;
    s->targets = NULL;
    tv_router_unlock();

    /* nothing of the session or its targets runs after this */
    tv_ctx_cancel(s->ctx, s);
    tv_targets_free(s->ctx, targets);
    if (s->dispatchDestroy != NULL)
        s->dispatchDestroy(s);
    if (!fromContext)
        tv_ctx_remove_child(s->ctx, s);
    tv_log(TALVOVIO_LOG_INFO, "Session %p destroyed", (void *)s);

    for (size_t i = 0; i < 2 * s->propCount; i++)
        free(s->props[i]);
    free(s->props);
    tls_free(s->tls);
    free(s->clientName);
    free(s->vpnName);
    free(s->userId);
    free(s->inboxBase);
    free(s);
}

/* ContextDestroy's destroy of a child session (unless SessionDestroy got it first). */
static void session_destroy_child(void *p)
{
    tv_router_lock();
    int mine = tv_handle_remove(p, TV_KIND_SESSION);
    tv_router_unlock();
    if (mine)
        teardown(p, 1);
}

talvovio_returnCode_t SessionDestroy(talvovio_session_pt *opaqueSession)
{
    if (opaqueSession == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "SessionDestroy: NULL session pointer");
    if (*opaqueSession == NULL)
        return TALVOVIO_OK;
    tv_router_lock();
    int mine = tv_handle_remove(*opaqueSession, TV_KIND_SESSION);
    tv_router_unlock();
    if (!mine)
        return tv_bad_handle("session");
    teardown(*opaqueSession, 0);
    *opaqueSession = NULL;
    return TALVOVIO_OK;
}

talvovio_returnCode_t SessionRegisterForTopicDispatchDestroy(talvovio_session_pt opaqueSession,
                                                             talvovio_session_dispatchDestroyCallback_ft callback)
{
    tv_session_t *s = lock_session(opaqueSession);
    if (s == NULL)
        return TALVOVIO_FAIL;
    s->dispatchDestroy = callback;
    return tv_router_unlock_rc(TALVOVIO_OK);
}

/* Implements msg.h's hook: the P2P inbox topic of an up session. */
int tv_session_p2p_inbox(talvovio_session_pt session, char *buf, size_t size)
{
    tv_router_lock();
    tv_session_t *s = tv_session_get(session);
    int n = s != NULL && s->state == TV_SESSION_UP ? snprintf(buf, size, "%s/#", s->inboxBase) : -1;
    tv_router_unlock();
    return n;
}

/* ---- properties ---- */

talvovio_returnCode_t SessionGetProperty(talvovio_session_pt opaqueSession, const char *propertyName, char *buffer,
                                         uint32_t bufferSize)
{
    tv_session_t *s = lock_session(opaqueSession);
    if (s == NULL)
        return TALVOVIO_FAIL;
    const prop_def_t *d = prop_def(propertyName);
    if (d == NULL)
        return tv_router_unlock_rc(tv_fail(TALVOVIO_NOT_FOUND, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0,
                                           "Unknown session property '%s'", propertyName != NULL ? propertyName : "(null)"));
    int up = s->state == TV_SESSION_UP;
    const char *value = tv_session_prop(s, d->name);
    if (strcmp(d->name, "SESSION_CLIENT_NAME") == 0 && up)
        value = s->clientName;
    else if (strcmp(d->name, "SESSION_VPN_NAME_IN_USE") == 0)
        value = up ? s->vpnName : "";
    else if (strcmp(d->name, "SESSION_USER_ID") == 0)
        value = up ? s->userId : "";
    else if (strcmp(d->name, "SESSION_REPLY_TO_DEFAULT_DEST") == 0)
        value = up ? s->inboxBase : "";
    else if (strcmp(d->name, "SESSION_VIRTUAL_ROUTER_NAME") == 0)
        value = up ? TV_ROUTER_NAME : "";
    return tv_router_unlock_rc(tv_copy_out(value, buffer, bufferSize));
}

talvovio_returnCode_t ModifyProperties(talvovio_session_pt opaqueSession, talvovio_propertyArray_pt props)
{
    tv_session_t *s = lock_session(opaqueSession);
    if (s == NULL)
        return TALVOVIO_FAIL;
    talvovio_returnCode_t rc = props_check(props, 0);
    return tv_router_unlock_rc(rc == TALVOVIO_OK ? props_apply(s, props) : rc);
}

talvovio_returnCode_t ModifyClientInfo(talvovio_session_pt opaqueSession, talvovio_propertyArray_pt props, uint32_t flags,
                                       void *correlationTag)
{
    tv_session_t *s = lock_session(opaqueSession);
    if (s == NULL)
        return TALVOVIO_FAIL;
    talvovio_returnCode_t rc = props_check(props, 1);
    if (rc == TALVOVIO_OK)
        rc = props_apply(s, props);
    if (rc != TALVOVIO_OK)
        return tv_router_unlock_rc(rc);
    if (correlationTag != NULL)
        tv_session_post_event(s, TALVOVIO_SESSION_EVENT_MODIFY_PROPERTY_OK, 0, "Client info modified", correlationTag);
    return tv_router_unlock_rc(flags & TALVOVIO_MODIFYPROP_FLAGS_WAITFORCONFIRM ? TALVOVIO_OK : TALVOVIO_IN_PROGRESS);
}

/* ---- subscriptions ---- */

static tv_sub_t **find_sub(tv_session_t *s, const char *topic)
{
    tv_sub_t **pp = &s->subs;
    while (*pp != NULL && strcmp((*pp)->topic, topic) != 0)
        pp = &(*pp)->next;
    return pp;
}

static talvovio_returnCode_t sub_add(tv_session_t *s, const char *topic, int receiveAll, int ignoreDup)
{
    tv_sub_t **pp = find_sub(s, topic);
    if (*pp != NULL) {
        (*pp)->receiveAll |= receiveAll;
        return ignoreDup ? TALVOVIO_OK : tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_SUBSCRIPTION_ALREADY_PRESENT, 400,
                                                 "Subscription '%s' already present", topic);
    }
    tv_sub_t *sub = tv_calloc(1, sizeof *sub);
    sub->topic = tv_strdup(topic);
    sub->receiveAll = receiveAll;
    *pp = sub;
    return TALVOVIO_OK;
}

void tv_session_subscribe(tv_session_t *s, const char *topic, int receiveAll)
{
    sub_add(s, topic, receiveAll, 1);
}

static talvovio_returnCode_t sub_remove(tv_session_t *s, const char *topic, int ignoreDup)
{
    tv_sub_t **pp = find_sub(s, topic);
    if (*pp == NULL)
        return ignoreDup ? TALVOVIO_OK : tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_SUBSCRIPTION_NOT_FOUND, 400,
                                                 "Subscription '%s' not found", topic);
    tv_sub_t *sub = *pp;
    *pp = sub->next;
    free(sub->topic);
    free(sub);
    return TALVOVIO_OK;
}

/* The result of a subscription change that was made: its confirmation event when asked for, and
   OK when the caller waits (WAITFORCONFIRM, or a plain call of a SESSION_SUBSCRIBE_BLOCKING
   session), IN_PROGRESS otherwise. */
static talvovio_returnCode_t confirmed(tv_session_t *s, uint32_t flags, void *correlation, int plain)
{
    if (correlation != NULL || (flags & TALVOVIO_SUBSCRIBE_FLAGS_REQUEST_CONFIRM))
        tv_session_post_event(s, TALVOVIO_SESSION_EVENT_SUBSCRIPTION_OK, 0, "Subscription confirmed", correlation);
    return (flags & TALVOVIO_SUBSCRIBE_FLAGS_WAITFORCONFIRM) || (plain && tv_session_prop_on(s, "SESSION_SUBSCRIBE_BLOCKING"))
               ? TALVOVIO_OK : TALVOVIO_IN_PROGRESS;
}

tv_target_t **tv_target_find(tv_target_t **pp, const char *topic, talvovio_session_rxMsgCallback_ft callback,
                             void *user)
{
    while (*pp != NULL && (strcmp((*pp)->topic, topic) != 0 || (*pp)->callback != callback || (*pp)->user != user))
        pp = &(*pp)->next;
    return pp;
}

void tv_target_add(tv_target_t **pp, const char *topic, talvovio_session_rxMsgCallback_ft callback, void *user)
{
    tv_target_t *t = tv_calloc(1, sizeof *t);
    t->topic = tv_strdup(topic);
    t->callback = callback;
    t->user = user;
    *pp = t;
}

int tv_targets_post(tv_target_t *targets, tv_msg_t *c, tv_target_post_ft post, void *arg)
{
    tv_target_t *last = NULL;
    for (tv_target_t *t = targets; c->dest != NULL && t != NULL; t = t->next) {
        if (tv_topic_match(t->topic, c->dest)) {
            if (last != NULL)
                post(last, tv_msg_dup(c), arg);
            last = t;
        }
    }
    if (last != NULL)
        post(last, c, arg);
    return last != NULL;
}

void tv_targets_free(tv_context_t *ctx, tv_target_t *targets)
{
    while (targets != NULL) {
        tv_target_t *t = targets;
        targets = t->next;
        tv_ctx_cancel(ctx, t);
        free(t->topic);
        free(t);
    }
}

/* Every topic subscribe/unsubscribe call: a router subscription and/or a dispatch target. */
static talvovio_returnCode_t topic_subscription(talvovio_session_pt h, uint32_t flags, const char *topic,
                                                const talvovio_session_rxMsgDispatchFuncInfo_t *fi, void *correlation,
                                                int add, int plain)
{
    if (tv_topic_check(topic) != TALVOVIO_OK)
        return TALVOVIO_FAIL;
    tv_session_t *s = lock_session(h);
    if (s == NULL)
        return TALVOVIO_FAIL;
    talvovio_session_rxMsgCallback_ft callback = fi != NULL ? fi->callback_p : NULL;
    void *user = fi != NULL ? fi->user_p : NULL;
    int local = (flags & TALVOVIO_SUBSCRIBE_FLAGS_LOCAL_DISPATCH_ONLY) != 0;
    int ignoreDup = tv_session_prop_on(s, "SESSION_IGNORE_DUP_SUBSCRIPTION_ERROR");
    if (s->state != TV_SESSION_UP && !(local && callback != NULL))
        return tv_router_unlock_rc(tv_session_not_up());

    talvovio_returnCode_t rc = TALVOVIO_OK;
    tv_target_t *gone = NULL;
    if (callback != NULL) {
        tv_target_t **pp = tv_target_find(&s->targets, topic, callback, user);
        if (add && *pp != NULL) {
            rc = ignoreDup ? TALVOVIO_OK : tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_SUBSCRIPTION_ALREADY_PRESENT, 400,
                                                   "Dispatch target for '%s' already present", topic);
        } else if (add) {
            tv_target_add(pp, topic, callback, user);
            if (!local)
                sub_add(s, topic, 0, 1);
        } else if (*pp == NULL) {
            rc = ignoreDup ? TALVOVIO_OK : tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_SUBSCRIPTION_NOT_FOUND, 400,
                                                   "No dispatch target for '%s'", topic);
        } else {
            gone = *pp;
            *pp = gone->next;
            gone->next = NULL;
            tv_target_t **other = &s->targets;
            while (*other != NULL && strcmp((*other)->topic, topic) != 0)
                other = &(*other)->next;
            if (!local && *other == NULL)
                sub_remove(s, topic, 1);
        }
    } else if (!local) {
        int receiveAll = (flags & TALVOVIO_SUBSCRIBE_FLAGS_RX_ALL_DELIVER_TO_ONE) != 0;
        rc = add ? sub_add(s, topic, receiveAll, ignoreDup) : sub_remove(s, topic, ignoreDup);
    }
    if (rc == TALVOVIO_OK)
        rc = confirmed(s, flags, correlation, plain);
    tv_context_t *ctx = s->ctx;
    tv_router_unlock();
    tv_targets_free(ctx, gone);
    return rc;
}

talvovio_returnCode_t SessionTopicSubscribeWithDispatch(talvovio_session_pt opaqueSession, uint32_t flags,
                                                        const char *topicSubscription,
                                                        talvovio_session_rxMsgDispatchFuncInfo_t *funcInfo,
                                                        void *correlationTag)
{
    return topic_subscription(opaqueSession, flags, topicSubscription, funcInfo, correlationTag, 1, 0);
}

talvovio_returnCode_t SessionTopicUnsubscribeWithDispatch(talvovio_session_pt opaqueSession, uint32_t flags,
                                                          const char *topicSubscription,
                                                          talvovio_session_rxMsgDispatchFuncInfo_t *funcInfo,
                                                          void *correlationTag)
{
    return topic_subscription(opaqueSession, flags, topicSubscription, funcInfo, correlationTag, 0, 0);
}

talvovio_returnCode_t TopicSubscribe(talvovio_session_pt opaqueSession, const char *topicSubscription)
{
    return topic_subscription(opaqueSession, 0, topicSubscription, NULL, NULL, 1, 1);
}

talvovio_returnCode_t TopicSubscribeExt(talvovio_session_pt opaqueSession, int32_t flags, const char *topicSubscription)
{
    return topic_subscription(opaqueSession, (uint32_t)flags, topicSubscription, NULL, NULL, 1, 0);
}

talvovio_returnCode_t TopicUnSubscribe(talvovio_session_pt opaqueSession, const char *topicSubscription)
{
    return topic_subscription(opaqueSession, 0, topicSubscription, NULL, NULL, 0, 1);
}

talvovio_returnCode_t TopicUnSubscribeExt(talvovio_session_pt opaqueSession, int32_t flags, const char *topicSubscription)
{
    return topic_subscription(opaqueSession, (uint32_t)flags, topicSubscription, NULL, NULL, 0, 0);
}

/* The subscription manager (ENDPOINT_ID CLIENT_NAME: the subscription is added to or removed from
   the up session of that client name in the caller's VPN); queues and topic endpoints go to the
   endpoint code. */
static talvovio_returnCode_t endpoint_subscription(talvovio_propertyArray_pt endpointProps, talvovio_session_pt h,
                                                   uint32_t flags, const char *topic, void *correlation, int add)
{
    if (tv_topic_check(topic) != TALVOVIO_OK)
        return TALVOVIO_FAIL;
    tv_session_t *s = tv_session_lock_up(h);
    if (s == NULL)
        return TALVOVIO_FAIL;
    if (tv_prop_int(endpointProps, "ENDPOINT_ID", 0) != TALVOVIO_ENDPOINT_ENTITY_CLIENT_NAME)
        return tv_router_unlock_rc(tv_router_endpoint_subscription(s, endpointProps, flags, topic, correlation, add));
    const char *name = tv_prop_str(endpointProps, "ENDPOINT_NAME", "");
    tv_session_t *client = tv_router_find_client(s->vpn, name);
    if (client == NULL)
        return tv_router_unlock_rc(tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_UNKNOWN_CLIENT_NAME, 403,
                                           "No client '%s' is connected in VPN '%s'", name, s->vpnName));
    int ignoreDup = tv_session_prop_on(s, "SESSION_IGNORE_DUP_SUBSCRIPTION_ERROR");
    talvovio_returnCode_t rc = add ? sub_add(client, topic, 0, ignoreDup) : sub_remove(client, topic, ignoreDup);
    return tv_router_unlock_rc(rc == TALVOVIO_OK ? confirmed(s, flags, correlation, 0) : rc);
}

talvovio_returnCode_t SessionTopicSubscribeToEndpoint(talvovio_propertyArray_pt endpointProps, talvovio_session_pt opaqueSession,
                                                      uint32_t flags, const char *topicSubscription, void *correlationTag)
{
    return endpoint_subscription(endpointProps, opaqueSession, flags, topicSubscription, correlationTag, 1);
}

talvovio_returnCode_t SessionTopicUnsubscribeFromEndpoint(talvovio_propertyArray_pt endpointProps,
                                                          talvovio_session_pt opaqueSession, uint32_t flags,
                                                          const char *topicSubscription, void *correlationTag)
{
    return endpoint_subscription(endpointProps, opaqueSession, flags, topicSubscription, correlationTag, 0);
}

static talvovio_returnCode_t xml_subscription(talvovio_session_pt h, const char *xpe, const char *const *namespaces,
                                              int32_t isFilter, uint32_t consumerId, int add)
{
    tv_session_t *s = tv_session_lock_up(h);
    if (s == NULL)
        return TALVOVIO_FAIL;
    int ignoreDup = tv_session_prop_on(s, "SESSION_IGNORE_DUP_SUBSCRIPTION_ERROR");
    tv_xpe_t **pp = &s->xpes;
    while (*pp != NULL && !tv_xpe_same(*pp, xpe, namespaces, isFilter, consumerId))
        pp = &(*pp)->next;
    if (add && *pp == NULL) {
        *pp = tv_xpe_new(xpe, namespaces, isFilter, consumerId);
        return tv_router_unlock_rc(*pp != NULL ? TALVOVIO_OK : TALVOVIO_FAIL);
    }
    if (!add && *pp != NULL) {
        tv_xpe_t *x = *pp;
        *pp = x->next;
        tv_xpe_free(x);
        return tv_router_unlock_rc(TALVOVIO_OK);
    }
    return tv_router_unlock_rc(ignoreDup ? TALVOVIO_OK
                               : tv_fail(TALVOVIO_FAIL, add ? TALVOVIO_SUBCODE_SUBSCRIPTION_ALREADY_PRESENT
                                                            : TALVOVIO_SUBCODE_SUBSCRIPTION_NOT_FOUND, 400,
                                         "XPE subscription '%s' %s", xpe != NULL ? xpe : "(null)",
                                         add ? "already present" : "not found"));
}

talvovio_returnCode_t XmlSubscribe(talvovio_session_pt opaqueSession, const char *xpe, const char *const *namespaces,
                                   int32_t isFilter, uint32_t consumerId)
{
    return xml_subscription(opaqueSession, xpe, namespaces, isFilter, consumerId, 1);
}

talvovio_returnCode_t XmlUnSubscribe(talvovio_session_pt opaqueSession, const char *xpe, const char *const *namespaces,
                                     int32_t isFilter, uint32_t consumerId)
{
    return xml_subscription(opaqueSession, xpe, namespaces, isFilter, consumerId, 0);
}

/* ---- sending ---- */

/* The router lock held by lock_session, the session up: OK; else FAIL released. */
tv_session_t *tv_session_lock_up(talvovio_session_pt h)
{
    tv_session_t *s = lock_session(h);
    if (s != NULL && s->state != TV_SESSION_UP) {
        tv_router_unlock();
        tv_session_not_up();
        return NULL;
    }
    return s;
}

/* Sends a copy of message handle h. Router lock held. */
static talvovio_returnCode_t send_copy(tv_session_t *s, talvovio_msg_pt h)
{
    tv_msg_t *m = tv_msg_dup(h);
    return m != NULL ? tv_router_send(s, m) : TALVOVIO_FAIL;
}

talvovio_returnCode_t SessionSendV2(talvovio_session_pt opaqueSession, talvovio_msg_pt opaqueMsg)
{
    tv_session_t *s = tv_session_lock_up(opaqueSession);
    return s != NULL ? tv_router_unlock_rc(send_copy(s, opaqueMsg)) : TALVOVIO_FAIL;
}

talvovio_returnCode_t SessionSendV2Multiple(talvovio_session_pt opaqueSession, const talvovio_msg_pt *opaqueMsgs,
                                            uint32_t count, uint32_t *messagesSent)
{
    if (messagesSent == NULL || (opaqueMsgs == NULL && count > 0))
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "SessionSendV2Multiple: NULL argument");
    *messagesSent = 0;
    tv_session_t *s = tv_session_lock_up(opaqueSession);
    if (s == NULL)
        return TALVOVIO_FAIL;
    talvovio_returnCode_t rc = TALVOVIO_OK;
    for (uint32_t i = 0; i < count && rc == TALVOVIO_OK; i++)
        if ((rc = send_copy(s, opaqueMsgs[i])) == TALVOVIO_OK)
            (*messagesSent)++;
    return tv_router_unlock_rc(rc);
}

talvovio_returnCode_t SessionSendRequest(talvovio_session_pt opaqueSession, talvovio_msg_pt opaqueMsg,
                                         talvovio_msg_pt *opaqueReplyMsg, uint32_t timeoutInMsecs)
{
    static uint64_t requests;
    if (opaqueReplyMsg == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "SessionSendRequest: NULL reply pointer");
    *opaqueReplyMsg = NULL;
    tv_session_t *s = tv_session_lock_up(opaqueSession);
    if (s == NULL)
        return TALVOVIO_FAIL;
    tv_msg_t *m = tv_msg_dup(opaqueMsg);
    if (m == NULL)
        return tv_router_unlock_rc(TALVOVIO_FAIL);
    if (m->replyTo == NULL) {
        char *inbox = NULL;
        if (asprintf(&inbox, "%s/#", s->inboxBase) < 0)
            abort();
        tv_msg_set_reply_to(m, TALVOVIO_TOPIC_DESTINATION, inbox);
        free(inbox);
    }
    if (m->correlationId == NULL) {
        char id[32];
        snprintf(id, sizeof id, "#REQ%llu", (unsigned long long)++requests);
        tv_msg_set_str(&m->correlationId, id);
    }
    /* the request waits in the session's list before the message leaves: a reply sent at once
       (from another thread) finds it */
    tv_request_t *q = tv_calloc(1, sizeof *q);
    q->correlationId = tv_strdup(m->correlationId);
    tv_cond_init(&q->done);
    q->linked = 1;
    q->next = s->requests;
    s->requests = q;
    talvovio_returnCode_t rc = tv_router_send(s, m);
    if (rc == TALVOVIO_OK) {
        s->tx[TALVOVIO_STATS_TX_REQUESTS_SENT]++;
        int64_t deadline = tv_now_ms() + timeoutInMsecs;
        while (q->linked && tv_router_wait(&q->done, deadline))
            ;
        /* the session may be gone now: it is touched only while q is still in its list */
        if (q->reply != NULL) {
            *opaqueReplyMsg = q->reply;
        } else if (q->aborted) {
            rc = tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "The session was destroyed during the request");
        } else {
            s->tx[TALVOVIO_STATS_TX_REQUESTS_TIMED_OUT]++;
            rc = tv_fail(TALVOVIO_INCOMPLETE, TALVOVIO_SUBCODE_TIMEOUT, 0, "No reply within %u ms", timeoutInMsecs);
        }
    }
    if (q->linked) {
        tv_request_t **pp = &s->requests;
        while (*pp != q)
            pp = &(*pp)->next;
        *pp = q->next;
    }
    pthread_cond_destroy(&q->done);
    free(q->correlationId);
    free(q);
    return tv_router_unlock_rc(rc);
}

talvovio_returnCode_t SessionSendReply(talvovio_session_pt opaqueSession, talvovio_msg_pt opaqueRequestMsg,
                                       talvovio_msg_pt opaqueReplyMsg)
{
    tv_session_t *s = tv_session_lock_up(opaqueSession);
    if (s == NULL)
        return TALVOVIO_FAIL;
    tv_msg_t *m = tv_msg_dup(opaqueReplyMsg);
    if (m == NULL)
        return tv_router_unlock_rc(TALVOVIO_FAIL);
    if (opaqueRequestMsg != NULL) {
        tv_msg_t *req = tv_msg_lock_handle(opaqueRequestMsg);
        if (req == NULL) {
            tv_msg_free(m);
            return tv_router_unlock_rc(TALVOVIO_FAIL);
        }
        talvovio_destinationType_t type;
        char *replyTo = tv_strdup(tv_msg_reply_to(req, &type));
        char *correlationId = tv_strdup(req->correlationId);
        tv_msg_unlock();
        if (replyTo == NULL) {
            tv_msg_free(m);
            free(correlationId);
            return tv_router_unlock_rc(tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_MISSING_REPLY_TO, 0, "The request has no reply-to"));
        }
        tv_msg_set_destination(m, type, replyTo);
        if (correlationId != NULL)
            tv_msg_set_str(&m->correlationId, correlationId);
        free(replyTo);
        free(correlationId);
    }
    m->isReply = 1;
    return tv_router_unlock_rc(tv_router_send(s, m));
}

talvovio_returnCode_t SessionStartADPublishing(talvovio_session_pt opaqueSession)
{
    return check_session(opaqueSession);
}

/* ---- statistics ---- */

static talvovio_returnCode_t get_stats(talvovio_session_pt h, int rx, uint64_t *stats, uint32_t statsCount)
{
    if (stats == NULL && statsCount > 0)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "NULL statistics array");
    tv_session_t *s = lock_session(h);
    if (s == NULL)
        return TALVOVIO_FAIL;
    uint32_t n = rx ? TALVOVIO_STATS_RX_NUM : TALVOVIO_STATS_TX_NUM;
    memcpy(stats, rx ? s->rx : s->tx, (statsCount < n ? statsCount : n) * sizeof *stats);
    return tv_router_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t SessionGetRxStats(talvovio_session_pt opaqueSession, uint64_t *stats, uint32_t statsCount)
{
    return get_stats(opaqueSession, 1, stats, statsCount);
}

talvovio_returnCode_t SessionGetTxStats(talvovio_session_pt opaqueSession, uint64_t *stats, uint32_t statsCount)
{
    return get_stats(opaqueSession, 0, stats, statsCount);
}

talvovio_returnCode_t SessionClearStats(talvovio_session_pt opaqueSession)
{
    tv_session_t *s = lock_session(opaqueSession);
    if (s == NULL)
        return TALVOVIO_FAIL;
    memset(s->rx, 0, sizeof s->rx);
    memset(s->tx, 0, sizeof s->tx);
    children_call(s, 1);
    return tv_router_unlock_rc(TALVOVIO_OK);
}

/* ---- capabilities ---- */

/* What this router does (the guaranteed ones through the endpoint code, see router.h). Kind
   b: boolean; u: uint32; v, d, p: the version, build date and variant of the built-in version
   record; n: the router name. */
static const struct capability {
    const char *name;
    char kind;
    uint32_t value;
} k_capabilities[] = {
    { "SESSION_PEER_SOFTWARE_VERSION", 'v', 0 }, { "SESSION_PEER_SOFTWARE_DATE", 'd', 0 },
    { "SESSION_PEER_PLATFORM", 'p', 0 }, { "SESSION_PEER_ROUTER_NAME", 'n', 0 },
    { "SESSION_PEER_PORT_SPEED", 'u', 0 }, { "SESSION_PEER_PORT_TYPE", 'u', 0 },
    { "SESSION_CAPABILITY_MAX_GUARANTEED_MSG_SIZE", 'u', UINT32_MAX },   /* no limit is enforced */
    { "SESSION_CAPABILITY_MAX_DIRECT_MSG_SIZE", 'u', UINT32_MAX },
    { "SESSION_CAPABILITY_TEMP_ENDPOINT", 'b', 1 }, { "SESSION_CAPABILITY_SUB_FLOW_GUARANTEED", 'b', 1 },
    { "SESSION_CAPABILITY_PUB_GUARANTEED", 'b', 1 }, { "SESSION_COMPRESSION", 'b', 0 },
    { "SESSION_CAPABILITY_JNDI", 'b', 0 }, { "SESSION_CAPABILITY_SUPPORTS_XPE_SUBSCRIPTIONS", 'b', 1 },
    { "SESSION_CAPABILITY_BROWSER", 'b', 1 }, { "SESSION_CAPABILITY_SELECTOR", 'b', 0 },
    { "SESSION_CAPABILITY_ENDPOINT_MANAGEMENT", 'b', 1 }, { "SESSION_CAPABILITY_QUEUE_SUBSCRIPTIONS", 'b', 1 },
    { "SESSION_CAPABILITY_ENDPOINT_MESSAGE_TTL", 'b', 1 }, { "SESSION_CAPABILITY_SUBSCRIPTION_MANAGER", 'b', 1 },
    { "SESSION_CAPABILITY_MESSAGE_ELIDING", 'b', 0 }, { "SESSION_CAPABILITY_NO_LOCAL", 'b', 1 },
    { "SESSION_CAPABILITY_PER_TOPIC_SEQUENCE_NUMBERING", 'b', 1 },
    { "SESSION_CAPABILITY_ENDPOINT_DISCARD_BEHAVIOR", 'b', 0 }, { "SESSION_CAPABILITY_ACTIVE_FLOW_INDICATION", 'b', 1 },
    { "SESSION_CAPABILITY_TRANSACTED_SESSION", 'b', 1 }, { "SESSION_CAPABILITY_MESSAGE_REPLAY", 'b', 1 },
    { "SESSION_CAPABILITY_COMPRESSED_SSL", 'b', 0 }, { "SESSION_CAPABILITY_LONG_SELECTORS", 'b', 0 },
    { "SESSION_CAPABILITY_SHARED_SUBSCRIPTIONS", 'b', 0 }, { "SESSION_CAPABILITY_AD_APP_ACK_FAILED", 'b', 1 },
};

static const struct capability *capability(const char *name)
{
    for (size_t i = 0; name != NULL && i < sizeof k_capabilities / sizeof k_capabilities[0]; i++)
        if (strcmp(k_capabilities[i].name, name) == 0)
            return &k_capabilities[i];
    return NULL;
}

talvovio_bool_t SessionIsCapable(talvovio_session_pt opaqueSession, const char *capabilityName)
{
    if (check_session(opaqueSession) != TALVOVIO_OK)
        return 0;
    const struct capability *c = capability(capabilityName);
    return c != NULL && c->kind == 'b' && c->value;
}

talvovio_returnCode_t SessionGetCapability(talvovio_session_pt opaqueSession, const char *capabilityName,
                                           talvovio_sdtField_t *field, uint32_t fieldSize)
{
    if (field == NULL || fieldSize < sizeof *field)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "SessionGetCapability: bad field");
    if (check_session(opaqueSession) != TALVOVIO_OK)
        return TALVOVIO_FAIL;
    const struct capability *c = capability(capabilityName);
    if (c == NULL)
        return tv_fail(TALVOVIO_NOT_FOUND, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0, "Unknown capability '%s'",
                       capabilityName != NULL ? capabilityName : "(null)");
    const talvovio_version_t *v = tv_version_builtin();
    memset(field, 0, sizeof *field);
    field->type = c->kind == 'b' ? TALVOVIO_SDT_BOOL : c->kind == 'u' ? TALVOVIO_SDT_UINT32 : TALVOVIO_SDT_STRING;
    if (c->kind == 'b') {
        field->length = 1;
        field->value.boolean = (uint8_t)c->value;
    } else if (c->kind == 'u') {
        field->length = 4;
        field->value.uint32 = c->value;
    } else {
        const char *text = c->kind == 'v' ? v->version : c->kind == 'd' ? v->dateTime
                         : c->kind == 'p' ? v->variant : TV_ROUTER_NAME;
        field->value.ptr = (void *)text;
        field->length = (uint32_t)strlen(text);
    }
    return TALVOVIO_OK;
}

/* ---- names ---- */

static uint64_t unique_number(void)
{
    static uint64_t counter;
    return __atomic_add_fetch(&counter, 1, __ATOMIC_RELAXED);
}

static talvovio_returnCode_t temporary_name(talvovio_session_pt h, const char *kind, char *buffer, uint32_t bufferSize)
{
    if (check_session(h) != TALVOVIO_OK)
        return TALVOVIO_FAIL;
    char name[128];
    snprintf(name, sizeof name, "#P2P/%s/%s/%d-%llu", kind, TV_ROUTER_NAME, (int)getpid(),
             (unsigned long long)unique_number());
    return tv_copy_out(name, buffer, bufferSize);
}

talvovio_returnCode_t SessionCreateTemporaryQueueName(talvovio_session_pt opaqueSession, char *buffer, uint32_t bufferSize)
{
    return temporary_name(opaqueSession, "QTMP", buffer, bufferSize);
}

talvovio_returnCode_t SessionCreateTemporaryTopicName(talvovio_session_pt opaqueSession, char *buffer, uint32_t bufferSize)
{
    return temporary_name(opaqueSession, "TTT", buffer, bufferSize);
}

talvovio_returnCode_t CreateQueueNetworkName(const char *name, const char *virtualRouterName, talvovio_session_pt opaqueSession,
                                             talvovio_bool_t durable, char *buffer, uint32_t bufferSize)
{
    (void)opaqueSession;   /* the session's router is this router */
    if (name == NULL || *name == '\0')
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "CreateQueueNetworkName: no queue name");
    if (durable)
        return tv_copy_out(name, buffer, bufferSize);
    char *temp = NULL;
    if (asprintf(&temp, TV_TEMP_QUEUE_PREFIX "%s/%s", virtualRouterName != NULL ? virtualRouterName : TV_ROUTER_NAME,
                 name) < 0)
        abort();
    talvovio_returnCode_t rc = tv_copy_out(temp, buffer, bufferSize);
    free(temp);
    return rc;
}

/* ---- topics ---- */

talvovio_returnCode_t SessionValidateTopic(talvovio_session_pt opaqueSession, const char *topic)
{
    if (check_session(opaqueSession) != TALVOVIO_OK)
        return TALVOVIO_FAIL;
    return tv_topic_check(topic);
}
