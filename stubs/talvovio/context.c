/* Stand-in for the native libtalvovio library: contexts (one dispatch thread each, running the
   posted jobs of its sessions, flows and cache sessions one at a time) and context timers. The
   internal job API is declared and documented in ctx.h. */
#define _GNU_SOURCE
#include "ctx.h"
#include "core.h"

#include <pthread.h>
#include <stdlib.h>

typedef struct tv_job {
    struct tv_job *next;
    const void *owner;
    tv_job_fn run;
    tv_job_fn drop;
    void *arg;
} tv_job_t;

typedef struct tv_timer {
    struct tv_timer *next;
    tv_context_t *ctx;
    uint32_t id;
    talvovio_timerMode_t mode;
    int64_t period;   /* ms */
    int64_t due;      /* tv_now_ms() time of the next firing */
    talvovio_context_timerCallback_ft callback;
    void *user;
    int queued;       /* its firing job is in the queue or running */
    int stopped;      /* unlinked by ContextStopTimer */
    int orphan;       /* stopped from inside its own callback: the firing job frees it */
} tv_timer_t;

typedef struct tv_child {
    struct tv_child *next;
    void *child;
    void (*destroy)(void *child);
} tv_child_t;

struct tv_context {
    pthread_mutex_t mutex;
    pthread_cond_t wake;        /* the thread: a job was posted, a timer changed, stop */
    pthread_cond_t idle;        /* cancel waiters: the running job returned */
    pthread_t thread;
    tv_job_t *head, *tail;      /* pending jobs */
    int busy;                   /* a job is running */
    const void *runningOwner;   /* its owner */
    tv_timer_t *timers;         /* active timers */
    uint32_t nextTimerId;       /* ids 1 .. nextTimerId - 1 were issued */
    int64_t timerRes;           /* CONTEXT_TIME_RES_MS */
    tv_child_t *children;
    int stopping;               /* ContextDestroy has begun dropping jobs: posts are dropped */
    int stop;                   /* the thread leaves its loop */
    int selfFree;               /* destroyed from its own thread: the thread frees the context */
};

/* ---- jobs ---- */

static void tv_drop_jobs(tv_job_t *list)
{
    while (list != NULL) {
        tv_job_t *next = list->next;
        if (list->drop != NULL)
            list->drop(list->arg);
        free(list);
        list = next;
    }
}

/* Unlinks the pending jobs of owner (all when all != 0); context mutex held. */
static tv_job_t *tv_take_jobs(tv_context_t *ctx, const void *owner, int all)
{
    tv_job_t *taken = NULL, **takenTail = &taken;
    tv_job_t **pp = &ctx->head;
    ctx->tail = NULL;
    while (*pp != NULL) {
        tv_job_t *j = *pp;
        if (all || j->owner == owner) {
            *pp = j->next;
            j->next = NULL;
            *takenTail = j;
            takenTail = &j->next;
        } else {
            ctx->tail = j;
            pp = &j->next;
        }
    }
    return taken;
}

static void tv_enqueue(tv_context_t *ctx, tv_job_t *j)
{
    j->next = NULL;
    if (ctx->tail != NULL)
        ctx->tail->next = j;
    else
        ctx->head = j;
    ctx->tail = j;
}

void tv_ctx_post(tv_context_t *ctx, const void *owner, tv_job_fn run, tv_job_fn drop, void *arg)
{
    tv_job_t *j = tv_malloc(sizeof *j);
    j->owner = owner;
    j->run = run;
    j->drop = drop;
    j->arg = arg;
    j->next = NULL;
    pthread_mutex_lock(&ctx->mutex);
    if (ctx->stopping) {
        pthread_mutex_unlock(&ctx->mutex);
        tv_drop_jobs(j);
        return;
    }
    tv_enqueue(ctx, j);
    pthread_cond_signal(&ctx->wake);
    pthread_mutex_unlock(&ctx->mutex);
}

int tv_ctx_on_thread(const tv_context_t *ctx)
{
    return ctx != NULL && pthread_equal(pthread_self(), ctx->thread);
}

void tv_ctx_cancel(tv_context_t *ctx, const void *owner)
{
    int onThread = tv_ctx_on_thread(ctx);
    pthread_mutex_lock(&ctx->mutex);
    for (;;) {
        tv_job_t *dropped = tv_take_jobs(ctx, owner, 0);
        int wait = !onThread && ctx->busy && ctx->runningOwner == owner;
        if (dropped == NULL && !wait)
            break;
        if (dropped != NULL) {
            pthread_mutex_unlock(&ctx->mutex);
            tv_drop_jobs(dropped);
            pthread_mutex_lock(&ctx->mutex);
        } else {
            /* the running job may post again for owner: take those too on the next round */
            pthread_cond_wait(&ctx->idle, &ctx->mutex);
        }
    }
    pthread_mutex_unlock(&ctx->mutex);
}

/* ---- children ---- */

void tv_ctx_add_child(tv_context_t *ctx, void *child, void (*destroy)(void *child))
{
    tv_child_t *c = tv_malloc(sizeof *c);
    c->child = child;
    c->destroy = destroy;
    pthread_mutex_lock(&ctx->mutex);
    c->next = ctx->children;
    ctx->children = c;
    pthread_mutex_unlock(&ctx->mutex);
}

void tv_ctx_remove_child(tv_context_t *ctx, void *child)
{
    tv_child_t *found = NULL;
    pthread_mutex_lock(&ctx->mutex);
    for (tv_child_t **pp = &ctx->children; *pp != NULL; pp = &(*pp)->next) {
        if ((*pp)->child == child) {
            found = *pp;
            *pp = found->next;
            break;
        }
    }
    pthread_mutex_unlock(&ctx->mutex);
    free(found);
}

tv_context_t *tv_ctx_from_handle(talvovio_context_pt p)
{
    return tv_handle_is(p, TV_KIND_CONTEXT) ? (tv_context_t *)p : NULL;
}

/* ---- timers ---- */

/* The firing job of a timer (owner: the timer). */
static void tv_timer_fire(void *arg)
{
    tv_timer_t *t = arg;
    tv_context_t *ctx = t->ctx;
    t->callback(ctx, t->user);

    pthread_mutex_lock(&ctx->mutex);
    if (t->orphan) {
        free(t);
    } else if (!t->stopped) {
        if (t->mode == TALVOVIO_TIMER_ONE_SHOT) {
            for (tv_timer_t **pp = &ctx->timers; *pp != NULL; pp = &(*pp)->next) {
                if (*pp == t) {
                    *pp = t->next;
                    break;
                }
            }
            free(t);
        } else {
            int64_t now = tv_now_ms();
            t->due += t->period;
            if (t->due < now)
                t->due = now;   /* fell behind: fire once now, not a burst */
            t->queued = 0;
            pthread_cond_signal(&ctx->wake);
        }
    }
    /* stopped from another thread: ContextStopTimer frees it once this job has returned */
    pthread_mutex_unlock(&ctx->mutex);
}

/* Queues the firing jobs of the due timers; returns the time of the next one not yet due, or -1.
   Context mutex held. */
static int64_t tv_timers_queue_due(tv_context_t *ctx)
{
    int64_t now = tv_now_ms(), next = -1;
    for (tv_timer_t *t = ctx->timers; t != NULL; t = t->next) {
        if (t->queued)
            continue;
        if (t->due <= now) {
            tv_job_t *j = tv_malloc(sizeof *j);
            j->owner = t;
            j->run = tv_timer_fire;
            j->drop = NULL;
            j->arg = t;
            tv_enqueue(ctx, j);
            t->queued = 1;
        } else if (next < 0 || t->due < next) {
            next = t->due;
        }
    }
    return next;
}

static void tv_timers_free(tv_timer_t *t)
{
    while (t != NULL) {
        tv_timer_t *next = t->next;
        free(t);
        t = next;
    }
}

/* ---- the context thread ---- */

static void tv_ctx_free(tv_context_t *ctx)
{
    tv_timers_free(ctx->timers);
    while (ctx->children != NULL) {   /* added while the destroy was under way: not ours to destroy */
        tv_child_t *c = ctx->children;
        ctx->children = c->next;
        free(c);
    }
    pthread_cond_destroy(&ctx->wake);
    pthread_cond_destroy(&ctx->idle);
    pthread_mutex_destroy(&ctx->mutex);
    free(ctx);
}

static void *tv_ctx_thread(void *arg)
{
    tv_context_t *ctx = arg;
    pthread_mutex_lock(&ctx->mutex);
    while (!ctx->stop) {
        int64_t next = tv_timers_queue_due(ctx);
        tv_job_t *j = ctx->head;
        if (j != NULL) {
            ctx->head = j->next;
            if (ctx->head == NULL)
                ctx->tail = NULL;
            ctx->busy = 1;
            ctx->runningOwner = j->owner;
            pthread_mutex_unlock(&ctx->mutex);
            j->run(j->arg);
            free(j);
            pthread_mutex_lock(&ctx->mutex);
            ctx->busy = 0;
            ctx->runningOwner = NULL;
            pthread_cond_broadcast(&ctx->idle);
        } else if (next >= 0) {
            tv_cond_wait_until(&ctx->wake, &ctx->mutex, next);
        } else {
            pthread_cond_wait(&ctx->wake, &ctx->mutex);
        }
    }
    int selfFree = ctx->selfFree;
    pthread_mutex_unlock(&ctx->mutex);
    if (selfFree)
        tv_ctx_free(ctx);
    return NULL;
}

/* ---- exported ---- */

talvovio_returnCode_t ContextCreate(talvovio_propertyArray_pt props, talvovio_context_pt *opaqueContext,
                                    talvovio_context_createFuncInfo_t *funcInfo, uint32_t funcInfoSize)
{
    (void)funcInfo;   /* fd hooks: always NULL, the context runs its own thread */
    (void)funcInfoSize;
    if (opaqueContext == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "ContextCreate: NULL context pointer");
    if (!tv_initialized())
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_FACTORY_INIT_NOT_CALLED, 0,
                       "ContextCreate: the library is not initialized (ClientInitialize not called, or cleaned up)");
    long long res = tv_prop_int(props, "CONTEXT_TIME_RES_MS", 50);
    if (res <= 0)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0,
                       "ContextCreate: CONTEXT_TIME_RES_MS must be > 0, got '%s'",
                       tv_prop_str(props, "CONTEXT_TIME_RES_MS", ""));

    tv_context_t *ctx = tv_calloc(1, sizeof *ctx);
    pthread_mutex_init(&ctx->mutex, NULL);
    tv_cond_init(&ctx->wake);
    tv_cond_init(&ctx->idle);
    ctx->nextTimerId = 1;
    ctx->timerRes = res;

    int err = pthread_create(&ctx->thread, NULL, tv_ctx_thread, ctx);
    if (err != 0) {
        tv_ctx_free(ctx);
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_OPERATING_SYSTEM_ERROR, 0,
                       "ContextCreate: cannot start the context thread (error %d)", err);
    }
    pthread_setname_np(ctx->thread, "talvovio-ctx");
    tv_handle_add(ctx, TV_KIND_CONTEXT);
    *opaqueContext = ctx;
    talvovio_version_t *v;
    GetVersion(&v);
    tv_log(TALVOVIO_LOG_INFO, "Context %p created (timer resolution %lld ms), library version %s, variant %s",
           (void *)ctx, res, v->version, v->variant);
    return TALVOVIO_OK;
}

talvovio_returnCode_t ContextDestroy(talvovio_context_pt *opaqueContext)
{
    if (opaqueContext == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "ContextDestroy: NULL context pointer");
    if (*opaqueContext == NULL)
        return TALVOVIO_OK;
    tv_context_t *ctx = *opaqueContext;
    /* Unregistering first makes this destroy the only one: a second caller is refused. */
    if (!tv_handle_remove(ctx, TV_KIND_CONTEXT))
        return tv_bad_handle("context");

    /* 1. the children (sessions), while the thread still runs their jobs */
    pthread_mutex_lock(&ctx->mutex);
    while (ctx->children != NULL) {
        tv_child_t *c = ctx->children;
        ctx->children = c->next;
        pthread_mutex_unlock(&ctx->mutex);
        c->destroy(c->child);
        free(c);
        pthread_mutex_lock(&ctx->mutex);
    }
    /* 2. refuse new jobs, drop the pending ones (timer firings have no drop) and stop the
       thread: join it, or, from the thread itself (a callback destroys its own context), let it
       free the context once the running job has returned */
    int onThread = tv_ctx_on_thread(ctx);
    ctx->stopping = 1;
    ctx->stop = 1;
    ctx->selfFree = onThread;
    tv_job_t *dropped = tv_take_jobs(ctx, NULL, 1);
    pthread_cond_signal(&ctx->wake);
    pthread_mutex_unlock(&ctx->mutex);
    tv_drop_jobs(dropped);
    tv_log(TALVOVIO_LOG_INFO, "Context %p destroyed", (void *)ctx);
    if (onThread) {
        pthread_detach(ctx->thread);
    } else {
        pthread_join(ctx->thread, NULL);
        tv_ctx_free(ctx);
    }
    *opaqueContext = NULL;
    return TALVOVIO_OK;
}

talvovio_returnCode_t ContextStartTimer(talvovio_context_pt opaqueContext, talvovio_timerMode_t timerMode,
                                        uint32_t durationInMsecs, talvovio_context_timerCallback_ft callback,
                                        void *user, uint32_t *timerId)
{
    tv_context_t *ctx = tv_ctx_from_handle(opaqueContext);
    if (ctx == NULL)
        return tv_bad_handle("context");
    if (callback == NULL || timerId == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0,
                       "ContextStartTimer: NULL %s", callback == NULL ? "callback" : "timer id pointer");
    if (timerMode != TALVOVIO_TIMER_ONE_SHOT && timerMode != TALVOVIO_TIMER_REPEAT)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0,
                       "ContextStartTimer: invalid timer mode %d", (int)timerMode);
    if (durationInMsecs == 0)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0,
                       "ContextStartTimer: the duration must be at least 1 ms");

    tv_timer_t *t = tv_calloc(1, sizeof *t);
    t->ctx = ctx;
    t->mode = timerMode;
    t->callback = callback;
    t->user = user;
    pthread_mutex_lock(&ctx->mutex);
    /* durations are rounded up to the context's timer resolution */
    int64_t period = ((int64_t)durationInMsecs + ctx->timerRes - 1) / ctx->timerRes * ctx->timerRes;
    t->period = period;
    t->due = tv_now_ms() + period;
    t->id = ctx->nextTimerId++;
    if (ctx->nextTimerId == 0)
        ctx->nextTimerId = 1;
    t->next = ctx->timers;
    ctx->timers = t;
    *timerId = t->id;
    pthread_cond_signal(&ctx->wake);
    pthread_mutex_unlock(&ctx->mutex);
    /* t may have fired and been freed by now: the local period is logged */
    tv_log(TALVOVIO_LOG_DEBUG, "Context %p: %s timer %u started, %lld ms", (void *)ctx,
           timerMode == TALVOVIO_TIMER_ONE_SHOT ? "one-shot" : "repeating", *timerId, (long long)period);
    return TALVOVIO_OK;
}

talvovio_returnCode_t ContextStopTimer(talvovio_context_pt opaqueContext, uint32_t *timerId)
{
    tv_context_t *ctx = tv_ctx_from_handle(opaqueContext);
    if (ctx == NULL)
        return tv_bad_handle("context");
    if (timerId == NULL)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "ContextStopTimer: NULL timer id pointer");
    uint32_t id = *timerId;

    pthread_mutex_lock(&ctx->mutex);
    tv_timer_t *t = NULL;
    for (tv_timer_t **pp = &ctx->timers; *pp != NULL; pp = &(*pp)->next) {
        if ((*pp)->id == id) {
            t = *pp;
            *pp = t->next;
            break;
        }
    }
    if (t == NULL) {
        /* a one-shot that has fired, or a timer stopped before: nothing left to stop */
        int issued = id != 0 && id < ctx->nextTimerId;
        pthread_mutex_unlock(&ctx->mutex);
        if (!issued)
            return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0,
                           "ContextStopTimer: no timer %u was started on this context", id);
        *timerId = 0;
        return TALVOVIO_OK;
    }
    t->stopped = 1;
    pthread_mutex_unlock(&ctx->mutex);

    /* drops its queued firing; waits for a running one unless that is the caller itself */
    tv_ctx_cancel(ctx, t);
    pthread_mutex_lock(&ctx->mutex);
    int inOwnCallback = tv_ctx_on_thread(ctx) && ctx->busy && ctx->runningOwner == t;
    if (inOwnCallback)
        t->orphan = 1;
    pthread_mutex_unlock(&ctx->mutex);
    if (!inOwnCallback)
        free(t);
    *timerId = 0;
    tv_log(TALVOVIO_LOG_DEBUG, "Context %p: timer %u stopped", (void *)ctx, id);
    return TALVOVIO_OK;
}
