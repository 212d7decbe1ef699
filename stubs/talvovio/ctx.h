/* Stand-in for the native libtalvovio library: the internal API of contexts (context.c), used by
   the session, flow, transacted and cache session code to run work on a context's thread. */
#ifndef TV_CTX_H
#define TV_CTX_H

#include "talvovio.h"

/* A context: one dispatch thread that runs the jobs posted to it, one at a time, in the order
   posted (timers are jobs too). The opaque talvovio_context_pt handed to C# points to it.

   Locking: each context has one internal mutex, held only for queue bookkeeping and never while
   a job, a drop or a child's destroy function runs. So any caller may hold its own locks while
   calling tv_ctx_post / tv_ctx_add_child / tv_ctx_remove_child / tv_ctx_on_thread, but must NOT
   hold a lock that a job of the context takes while calling tv_ctx_cancel (it waits for a running
   job of the owner) or ContextDestroy. Lock order: caller's locks -> context mutex. */
typedef struct tv_context tv_context_t;

typedef void (*tv_job_fn)(void *arg);

/* Queues the job run(arg) for the context thread, as a job of `owner` (any pointer identifying
   the object the job belongs to, e.g. a session or flow; NULL is allowed too). Jobs run one at a time, in posting order, with no native lock held.
   If the job is cancelled before it runs (tv_ctx_cancel of its owner, or ContextDestroy), then
   drop(arg) runs instead (drop may be NULL), on the cancelling thread, to free what arg holds.
   Once ContextDestroy has destroyed the children and begun stopping the thread, a post drops
   the job at once (drop(arg) on the calling thread). May be called from any thread, including
   the context thread and from within a job. */
void tv_ctx_post(tv_context_t *ctx, const void *owner, tv_job_fn run, tv_job_fn drop, void *arg);

/* Drops every pending job of `owner` (their drop functions run on the calling thread) and, unless
   called on the context thread, waits until a job of owner that is running right now has
   returned. Afterwards nothing of owner runs, until owner posts again. Call it from a destroy of
   owner before freeing owner. */
void tv_ctx_cancel(tv_context_t *ctx, const void *owner);

/* 1 when the calling thread is the context's dispatch thread. */
int tv_ctx_on_thread(const tv_context_t *ctx);

/* Children (sessions): ContextDestroy calls destroy(child) for each child still registered,
   before it stops the thread, on the destroying thread (which may be the context thread), one at
   a time, with no context lock held, after removing it from the list (so a tv_ctx_remove_child of
   it from inside destroy is a harmless no-op). The child's destroy must cancel its own jobs
   (tv_ctx_cancel) like any destroy. A child destroyed on its own calls tv_ctx_remove_child. */
void tv_ctx_add_child(tv_context_t *ctx, void *child, void (*destroy)(void *child));
void tv_ctx_remove_child(tv_context_t *ctx, void *child);

/* The context behind a C# handle: NULL unless p is a live context (registered, not destroyed). */
tv_context_t *tv_ctx_from_handle(talvovio_context_pt p);

/* 1 between ClientInitialize and the matching last ClientCleanup (core.c). ContextCreate is
   refused outside that span; objects that exist stay usable. */
int tv_initialized(void);

#endif
