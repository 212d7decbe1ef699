/* Stand-in for the native libtalvovio library: transacted sessions. A transacted session is a
   child of a connected session (registered as TV_KIND_TXSESSION) with one open transaction at a
   time: the messages sent in it are kept, stamped as the router stamps sent messages, and only
   published by a commit; the messages its flows (tv_flow_create with it as txOwner) deliver are
   held by them until a commit removes them or a rollback makes them available again, redelivered
   (see the hooks at the end of endpoint.h). Everything is guarded by the router lock. */
#define _GNU_SOURCE
#include "endpoint.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* A message sent in the open transaction: a stamped router copy. */
typedef struct tv_txsent {
    struct tv_txsent *next;
    tv_msg_t *msg;
} tv_txsent_t;

typedef struct tv_txsession {
    tv_session_t *s;             /* immutable */
    char **props;                /* its TRANSACTEDSESSION_* properties as given */
    char *name;                  /* immutable, unique in the process */
    tv_txsent_t *sent;           /* in send order */
    int broken;                  /* the session went down with the transaction open */
} tv_txsession_t;

/* Takes the router lock and returns the transacted session of h; or NULL (lock released, error
   set). */
static tv_txsession_t *lock_tx(talvovio_transactedSession_pt h)
{
    return tv_router_lock_handle(h, TV_KIND_TXSESSION, "transacted session");
}

/* Ends the open transaction without publishing: drops what was sent, and what its flows
   delivered becomes available again, redelivered. */
static void rollback(tv_txsession_t *tx)
{
    while (tx->sent != NULL) {
        tv_txsent_t *t = tx->sent;
        tx->sent = t->next;
        tv_msg_free(t->msg);
        free(t);
    }
    tv_endpoint_tx_end(tx, 0);
    tx->broken = 0;
}

/* Destroys tx, whose handle was just unregistered (router lock held on entry, released on exit):
   rolls back, then destroys its flows. */
static void tx_destroy(tv_txsession_t *tx)
{
    tv_session_remove_child(tx->s, tx);
    rollback(tx);
    tv_router_unlock();
    tv_flow_destroy_owned(tx);
    tv_props_free(tx->props);
    free(tx->name);
    free(tx);
}

/* What the session does to its transacted sessions (no lock held). */
static void child_destroy(void *p)
{
    if (tv_router_lock_remove(p, TV_KIND_TXSESSION))
        tx_destroy(p);
}

/* The session went down: the open transaction is lost (its flows are unbound), so its next
   commit rolls back. */
static void child_disconnected(void *p)
{
    tv_router_lock();
    if (tv_handle_is(p, TV_KIND_TXSESSION)) {
        rollback(p);
        ((tv_txsession_t *)p)->broken = 1;
    }
    tv_router_unlock();
}

static const tv_session_child_ops_t k_childOps = { child_destroy, child_disconnected, NULL };

talvovio_returnCode_t SessionCreateTransactedSession(talvovio_propertyArray_pt props, talvovio_session_pt opaqueSession,
                                                     talvovio_transactedSession_pt *opaqueTransactedSession, void *rfu)
{
    static unsigned long long created;
    (void)rfu;
    if (opaqueTransactedSession == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0,
                       "SessionCreateTransactedSession: NULL transacted session pointer");
    *opaqueTransactedSession = NULL;
    tv_session_t *s = tv_session_lock_up(opaqueSession);
    if (s == NULL)
        return TALVOVIO_FAIL;
    tv_txsession_t *tx = tv_calloc(1, sizeof *tx);
    tx->s = s;
    tx->props = tv_props_copy(props, "TRANSACTEDSESSION_");
    if (asprintf(&tx->name, "%s/tx-%llu", s->clientName, ++created) < 0)
        abort();
    tv_handle_add(tx, TV_KIND_TXSESSION);
    tv_session_add_child(s, tx, &k_childOps);
    *opaqueTransactedSession = tx;
    return tv_router_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t TransactedSessionDestroy(talvovio_transactedSession_pt *opaqueTransactedSession)
{
    if (opaqueTransactedSession == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0,
                       "TransactedSessionDestroy: NULL transacted session pointer");
    if (*opaqueTransactedSession == NULL)
        return TALVOVIO_OK;
    if (!tv_router_lock_remove(*opaqueTransactedSession, TV_KIND_TXSESSION))
        return tv_bad_handle("transacted session");
    tx_destroy(*opaqueTransactedSession);
    *opaqueTransactedSession = NULL;
    return TALVOVIO_OK;
}

talvovio_returnCode_t TransactedSessionSend(talvovio_transactedSession_pt opaqueTransactedSession, talvovio_msg_pt opaqueMsg)
{
    tv_txsession_t *tx = lock_tx(opaqueTransactedSession);
    if (tx == NULL)
        return TALVOVIO_FAIL;
    if (tx->s->state != TV_SESSION_UP)
        return tv_router_unlock_rc(tv_session_not_up());
    if (!tv_prop_bool((talvovio_propertyArray_pt)tx->props, "TRANSACTEDSESSION_HAS_PUBLISHER", 1))
        return tv_router_unlock_rc(tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PUBLISHER_NOT_CREATED, 0,
                                           "The transacted session was created without a publisher"));
    tv_msg_t *m = tv_msg_dup(opaqueMsg);
    if (m == NULL)
        return tv_router_unlock_rc(TALVOVIO_FAIL);
    talvovio_returnCode_t rc = m->deliveryMode == TALVOVIO_DELIVERY_MODE_DIRECT
        ? tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_DELIVERY_MODE_UNSUPPORTED, 0, "A transacted session sends guaranteed messages only")
        : tv_router_stamp(tx->s, m);
    if (rc != TALVOVIO_OK) {
        tv_msg_free(m);
        return tv_router_unlock_rc(rc);
    }
    tv_txsent_t *t = tv_calloc(1, sizeof *t), **pp = &tx->sent;
    t->msg = m;
    while (*pp != NULL)
        pp = &(*pp)->next;
    *pp = t;
    return tv_router_unlock_rc(TALVOVIO_OK);
}

/* Rolls the transaction back and returns ROLLBACK with the error text prefixed by why it did. */
static talvovio_returnCode_t rolled_back(tv_txsession_t *tx, talvovio_subCode_t subCode, int32_t responseCode, const char *why)
{
    char text[512];
    snprintf(text, sizeof text, "%s", why);
    rollback(tx);
    return tv_fail(TALVOVIO_ROLLBACK, subCode, responseCode, "The transaction was rolled back: %s", text);
}

talvovio_returnCode_t TransactedSessionCommit(talvovio_transactedSession_pt opaqueTransactedSession)
{
    tv_txsession_t *tx = lock_tx(opaqueTransactedSession);
    if (tx == NULL)
        return TALVOVIO_FAIL;
    if (tx->broken)
        return tv_router_unlock_rc(rolled_back(tx, TALVOVIO_SUBCODE_TRANSACTION_FAILURE, 0, "the session went down"));
    tv_session_t *s = tx->s;
    if (s->state != TV_SESSION_UP)
        return tv_router_unlock_rc(tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_TRANSACTION_FAILURE, 0, "The session is not connected"));
    /* all or nothing: every message must be publishable before any is */
    for (tv_txsent_t *t = tx->sent; t != NULL; t = t->next) {
        if (tv_endpoint_check(s, t->msg) != TALVOVIO_OK) {
            const talvovio_errorInfo_t *err = GetLastError();
            return tv_router_unlock_rc(rolled_back(tx, err->subCode, err->responseCode, err->errorStr));
        }
    }
    tv_endpoint_tx_end(tx, 1);
    while (tx->sent != NULL) {
        tv_txsent_t *t = tx->sent;
        tx->sent = t->next;
        tv_router_count_tx(s, t->msg);
        tv_endpoint_publish(s, t->msg, 0);
        free(t);
    }
    return tv_router_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t TransactedSessionRollback(talvovio_transactedSession_pt opaqueTransactedSession)
{
    tv_txsession_t *tx = lock_tx(opaqueTransactedSession);
    if (tx == NULL)
        return TALVOVIO_FAIL;
    rollback(tx);
    return tv_router_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t TransactedSessionCreateFlow(talvovio_propertyArray_pt props, talvovio_transactedSession_pt opaqueTransactedSession,
                                                  talvovio_flow_pt *opaqueFlow, talvovio_flow_createFuncInfo_t *funcInfo,
                                                  uint32_t funcInfoSize)
{
    tv_txsession_t *tx = lock_tx(opaqueTransactedSession);
    if (tx == NULL)
        return TALVOVIO_FAIL;
    tv_session_t *s = tx->s;
    tv_router_unlock();
    talvovio_returnCode_t rc = tv_flow_create(props, s, tx, opaqueFlow, funcInfo, funcInfoSize);
    if (rc != TALVOVIO_OK && rc != TALVOVIO_IN_PROGRESS)
        return rc;
    /* destroyed meanwhile: the flow goes too */
    if (lock_tx(tx) == NULL) {
        tv_flow_destroy_owned(tx);
        *opaqueFlow = NULL;
        return TALVOVIO_FAIL;
    }
    return tv_router_unlock_rc(rc);
}

talvovio_returnCode_t TransactedSessionGetSessionName(talvovio_transactedSession_pt opaqueTransactedSession, char *buffer,
                                                      uint32_t bufferSize)
{
    tv_txsession_t *tx = lock_tx(opaqueTransactedSession);
    if (tx == NULL)
        return TALVOVIO_FAIL;
    return tv_router_unlock_rc(tv_copy_out(tx->name, buffer, bufferSize));
}
