/* Stand-in for the native libtalvovio library: helpers shared by its C files (implemented in
   core.c): last error, logging, the registry of live handles, global statistics, properties. */
#ifndef TV_CORE_H
#define TV_CORE_H

#include "talvovio.h"
#include <pthread.h>
#include <stddef.h>

/* Records the calling thread's last error (sub code, router response code, printf-style text)
   and returns rc. Every non-OK return of an exported function goes through it. */
talvovio_returnCode_t tv_fail(talvovio_returnCode_t rc, talvovio_subCode_t subCode,
                              int32_t responseCode, const char *fmt, ...)
    __attribute__((format(printf, 4, 5)));

/* Emits one SDK log line through the log callback when `level` passes the SDK filter level.
   Called with no lock of the caller's held (the callback runs C#). */
void tv_log(talvovio_logLevel_t level, const char *fmt, ...) __attribute__((format(printf, 2, 3)));

/* Live handles. Every object handed to C# is registered under its kind while it lives, so that
   stale, foreign or already-freed handles (finalizers may call late, in any order, even after
   ClientCleanup) are refused with FAIL / PARAM_NULL_REFERENCE instead of crashing. */
typedef enum tv_kind {
    TV_KIND_CONTEXT = 1,
    TV_KIND_SESSION,
    TV_KIND_FLOW,
    TV_KIND_MSG,
    TV_KIND_CONTAINER,
    TV_KIND_TXSESSION,
    TV_KIND_CACHESESSION
} tv_kind_t;

void tv_handle_add(const void *p, tv_kind_t kind);
/* 1 when p is registered under kind. */
int tv_handle_is(const void *p, tv_kind_t kind);
/* Unregisters p; 1 when it was registered under kind. */
int tv_handle_remove(const void *p, tv_kind_t kind);
/* FAIL / PARAM_NULL_REFERENCE naming `what`, for a handle that tv_handle_is refused. */
talvovio_returnCode_t tv_bad_handle(const char *what);

/* Global statistics (GetMessgeLevelStat). */
void tv_stat_add(talvovio_msgStat_t stat, int64_t delta);
/* A data block (payload, attachment, text field) of `bytes` allocated or freed: counted in the
   quanta size class of its size (0: <= 10 B, 1: <= 100 B, 2: <= 1 KB, 3: <= 10 KB, 4: larger). */
void tv_block_alloc(size_t bytes);
void tv_block_free(size_t bytes);

/* Property lists: the value of `name` in a NULL-terminated name/value array, or NULL. */
const char *tv_prop(talvovio_propertyArray_pt props, const char *name);
/* The same, with a default; and as a decimal integer / "1" boolean. */
const char *tv_prop_str(talvovio_propertyArray_pt props, const char *name, const char *dflt);
long long tv_prop_int(talvovio_propertyArray_pt props, const char *name, long long dflt);
int tv_prop_bool(talvovio_propertyArray_pt props, const char *name, int dflt);

/* Writes the NUL-terminated value into a caller buffer: OK, or FAIL ("buffer too small", which
   makes C# retry with a larger one). */
talvovio_returnCode_t tv_copy_out(const char *value, char *buffer, uint32_t bufferSize);

/* strdup that keeps NULL; aborts on out of memory. */
char *tv_strdup(const char *s);
void *tv_malloc(size_t n);
void *tv_calloc(size_t count, size_t n);

/* The version record this library was built with (GetVersion's until SetVersion replaces it):
   the router reports it as its peer software version, date and platform. */
const talvovio_version_t *tv_version_builtin(void);

/* Milliseconds of CLOCK_MONOTONIC, and of the wall clock since 1970. */
int64_t tv_now_ms(void);
int64_t tv_wallclock_ms(void);

/* A condition variable on CLOCK_MONOTONIC, for tv_cond_wait_until. */
void tv_cond_init(pthread_cond_t *cond);
/* Waits on cond with mutex (held) until signalled or until deadlineMs (tv_now_ms time); 0 once
   the deadline has passed. */
int tv_cond_wait_until(pthread_cond_t *cond, pthread_mutex_t *mutex, int64_t deadlineMs);

#endif
