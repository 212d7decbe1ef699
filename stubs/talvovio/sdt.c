/* Stand-in for the native libtalvovio library: structured data (maps and streams, standalone or
   in a message's user property map and binary attachment) and the exported functions of the
   header section "Structured data (SDT)". The representation is described in sdt.h. */
#include "msg.h"

#include <stdlib.h>
#include <string.h>

/* ---- nodes and fields ---- */

tv_sdt_t *tv_sdt_new(int isMap)
{
    tv_sdt_t *c = tv_calloc(1, sizeof *c);
    c->isMap = isMap;
    tv_handle_add(c, TV_KIND_CONTAINER);
    tv_stat_add(TALVOVIO_STAT_CURRENT_NUM_OF_CONTAINERS_ALLOCATED, 1);
    return c;
}

void tv_sdt_free(tv_sdt_t *c)
{
    if (c == NULL)
        return;
    for (uint32_t i = 0; i < c->count; i++)
        tv_sdt_field_clear(&c->fields[i]);
    free(c->fields);
    tv_handle_remove(c, TV_KIND_CONTAINER);
    tv_stat_add(TALVOVIO_STAT_CURRENT_NUM_OF_CONTAINERS_ALLOCATED, -1);
    free(c);
}

void tv_sdt_field_clear(tv_sdt_field_t *f)
{
    if (f->data != NULL)
        tv_block_free(f->len);
    free(f->data);
    free(f->name);
    tv_sdt_free(f->sub);
    memset(f, 0, sizeof *f);
    f->type = TALVOVIO_SDT_NULL;
}

/* Copies len bytes into f->data with a NUL after them (never NULL). */
static void field_set_data(tv_sdt_field_t *f, const void *data, uint32_t len)
{
    f->data = tv_block_copy(data, len);
    f->len = len;
}

tv_sdt_t *tv_sdt_dup(const tv_sdt_t *c)
{
    tv_sdt_t *d = tv_sdt_new(c->isMap);
    d->fields = tv_calloc(c->count, sizeof *d->fields);
    d->cap = c->count;
    for (uint32_t i = 0; i < c->count; i++)
        tv_sdt_field_copy(&d->fields[i], &c->fields[i]);
    d->count = c->count;
    return d;
}

void tv_sdt_field_copy(tv_sdt_field_t *to, const tv_sdt_field_t *from)
{
    *to = *from;
    to->name = tv_strdup(from->name);
    to->data = NULL;
    to->sub = NULL;
    if (from->data != NULL)
        field_set_data(to, from->data, from->len);
    if (from->sub != NULL)
        to->sub = tv_sdt_dup(from->sub);
}

void tv_sdt_field_out(const tv_sdt_field_t *f, talvovio_sdtField_t *out)
{
    memset(out, 0, sizeof *out);
    out->type = f->type;
    switch (f->type) {
    case TALVOVIO_SDT_BOOL:
    case TALVOVIO_SDT_UINT8:  out->value.uint8 = f->v.u8; break;
    case TALVOVIO_SDT_INT8:   out->value.int8 = f->v.i8; break;
    case TALVOVIO_SDT_UINT16: out->value.uint16 = f->v.u16; break;
    case TALVOVIO_SDT_INT16:  out->value.int16 = f->v.i16; break;
    case TALVOVIO_SDT_UINT32: out->value.uint32 = f->v.u32; break;
    case TALVOVIO_SDT_INT32:
    case TALVOVIO_SDT_WCHAR:  out->value.int32 = f->v.i32; break;
    case TALVOVIO_SDT_UINT64: out->value.uint64 = f->v.u64; break;
    case TALVOVIO_SDT_INT64:  out->value.int64 = f->v.i64; break;
    case TALVOVIO_SDT_FLOAT:  out->value.float32 = f->v.f32; break;
    case TALVOVIO_SDT_DOUBLE: out->value.float64 = f->v.f64; break;
    case TALVOVIO_SDT_STRING:
    case TALVOVIO_SDT_BYTEARRAY:
    case TALVOVIO_SDT_SMF_MESSAGE:
    case TALVOVIO_SDT_UNKNOWN:
        out->value.ptr = f->data;
        out->length = f->len;
        break;
    case TALVOVIO_SDT_DESTINATION:
        out->value.dest.destType = (talvovio_destinationType_t)f->v.i32;
        out->value.dest.dest = f->data;
        out->length = f->len;
        break;
    case TALVOVIO_SDT_MAP:
    case TALVOVIO_SDT_STREAM:
        out->value.ptr = f->sub;
        out->length = f->sub->count;
        break;
    default:
        break;
    }
}

tv_sdt_t *tv_sdt_get(talvovio_container_pt h)
{
    return tv_handle_is(h, TV_KIND_CONTAINER) ? h : NULL;
}

/* ---- encoding (MessageGetBinaryAttachmentPtr) ---- */

static void enc_put(tv_text_t *t, const void *p, size_t n)
{
    if (t->len + n > t->cap) {
        t->cap = (t->len + n) * 2 + 64;
        t->s = realloc(t->s, t->cap);
        if (t->s == NULL)
            abort();
    }
    memcpy(t->s + t->len, p, n);
    t->len += n;
}

static void enc_u32(tv_text_t *t, uint32_t v)
{
    uint8_t b[4] = { v, v >> 8, v >> 16, v >> 24 };
    enc_put(t, b, 4);
}

static void enc_container(tv_text_t *t, const tv_sdt_t *c)
{
    uint8_t kind = c->isMap ? TALVOVIO_SDT_MAP : TALVOVIO_SDT_STREAM;
    enc_put(t, &kind, 1);
    enc_u32(t, c->count);
    for (uint32_t i = 0; i < c->count; i++) {
        const tv_sdt_field_t *f = &c->fields[i];
        uint8_t type = f->type;
        enc_put(t, &type, 1);
        if (c->isMap)
            enc_put(t, f->name, strlen(f->name) + 1);
        size_t lenAt = t->len;
        enc_u32(t, 0);
        size_t size = 0;
        switch (f->type) {
        case TALVOVIO_SDT_BOOL: case TALVOVIO_SDT_UINT8: case TALVOVIO_SDT_INT8: size = 1; break;
        case TALVOVIO_SDT_UINT16: case TALVOVIO_SDT_INT16: size = 2; break;
        case TALVOVIO_SDT_UINT32: case TALVOVIO_SDT_INT32: case TALVOVIO_SDT_WCHAR:
        case TALVOVIO_SDT_FLOAT: size = 4; break;
        case TALVOVIO_SDT_UINT64: case TALVOVIO_SDT_INT64: case TALVOVIO_SDT_DOUBLE: size = 8; break;
        case TALVOVIO_SDT_STRING: enc_put(t, f->data, f->len + 1); break;
        case TALVOVIO_SDT_DESTINATION:
            type = (uint8_t)f->v.i32;
            enc_put(t, &type, 1);
            enc_put(t, f->data, f->len + 1);
            break;
        case TALVOVIO_SDT_BYTEARRAY: case TALVOVIO_SDT_SMF_MESSAGE: case TALVOVIO_SDT_UNKNOWN:
            enc_put(t, f->data, f->len);
            break;
        case TALVOVIO_SDT_MAP: case TALVOVIO_SDT_STREAM: enc_container(t, f->sub); break;
        default: break;
        }
        if (size > 0) {     /* the value's bytes, little-endian on this target */
            enc_put(t, &f->v, size);
        }
        uint32_t vlen = (uint32_t)(t->len - lenAt - 4);
        uint8_t b[4] = { vlen, vlen >> 8, vlen >> 16, vlen >> 24 };
        memcpy(t->s + lenAt, b, 4);
    }
}

uint8_t *tv_sdt_encode(const tv_sdt_t *c, uint32_t *len)
{
    tv_text_t t = { NULL, 0, 0 };
    enc_container(&t, c);
    *len = (uint32_t)t.len;
    return (uint8_t *)t.s;
}

/* ---- dump ---- */

static const char *const typeNames[] = {
    "BOOL", "UINT8", "INT8", "UINT16", "INT16", "UINT32", "INT32", "INT64", "UINT64", "WCHAR",
    "FLOAT", "DOUBLE", "STRING", "DESTINATION", "BYTEARRAY", "NULL", "SMF_MESSAGE", "UNKNOWN",
    "MAP", "STREAM"
};

void tv_sdt_dump(tv_text_t *t, const tv_sdt_t *c, int indent)
{
    for (uint32_t i = 0; i < c->count; i++) {
        const tv_sdt_field_t *f = &c->fields[i];
        tv_text_add(t, "%*s", indent, "");
        if (c->isMap)
            tv_text_add(t, "Key '%s' ", f->name);
        tv_text_add(t, "(%s)", typeNames[f->type]);
        switch (f->type) {
        case TALVOVIO_SDT_BOOL:   tv_text_add(t, " %s\n", f->v.u8 ? "true" : "false"); break;
        case TALVOVIO_SDT_UINT8:  tv_text_add(t, " %u\n", f->v.u8); break;
        case TALVOVIO_SDT_INT8:   tv_text_add(t, " %d\n", f->v.i8); break;
        case TALVOVIO_SDT_UINT16: tv_text_add(t, " %u\n", f->v.u16); break;
        case TALVOVIO_SDT_INT16:  tv_text_add(t, " %d\n", f->v.i16); break;
        case TALVOVIO_SDT_UINT32: tv_text_add(t, " %u\n", f->v.u32); break;
        case TALVOVIO_SDT_INT32:  tv_text_add(t, " %d\n", f->v.i32); break;
        case TALVOVIO_SDT_UINT64: tv_text_add(t, " %llu\n", (unsigned long long)f->v.u64); break;
        case TALVOVIO_SDT_INT64:  tv_text_add(t, " %lld\n", (long long)f->v.i64); break;
        case TALVOVIO_SDT_WCHAR:  tv_text_add(t, " U+%04X\n", (unsigned)f->v.i32); break;
        case TALVOVIO_SDT_FLOAT:  tv_text_add(t, " %g\n", f->v.f32); break;
        case TALVOVIO_SDT_DOUBLE: tv_text_add(t, " %g\n", f->v.f64); break;
        case TALVOVIO_SDT_STRING: tv_text_add(t, " '%s'\n", (const char *)f->data); break;
        case TALVOVIO_SDT_DESTINATION:
            tv_text_add(t, " %s '%s'\n", f->v.i32 == TALVOVIO_QUEUE_DESTINATION || f->v.i32 == TALVOVIO_QUEUE_TEMP_DESTINATION
                        ? "Queue" : "Topic", (const char *)f->data);
            break;
        case TALVOVIO_SDT_BYTEARRAY: case TALVOVIO_SDT_SMF_MESSAGE: case TALVOVIO_SDT_UNKNOWN:
            tv_text_add(t, " len=%u\n", f->len);
            tv_text_hex(t, f->data, f->len, indent + 2);
            break;
        case TALVOVIO_SDT_MAP: case TALVOVIO_SDT_STREAM:
            tv_text_add(t, " %u fields\n", f->sub->count);
            tv_sdt_dump(t, f->sub, indent + 2);
            break;
        default:
            tv_text_add(t, "\n");
            break;
        }
    }
}

/* ---- exported: common read / add paths ---- */

/* The container of a handle, with the lock taken; NULL (lock released, error set) when stale. */
static tv_sdt_t *lock_container(talvovio_container_pt h)
{
    tv_msg_lock();
    tv_sdt_t *c = tv_sdt_get(h);
    if (c == NULL) {
        tv_msg_unlock();
        tv_bad_handle("container");
    }
    return c;
}

/* The field of map c named name, or NULL. */
static tv_sdt_field_t *field_named(tv_sdt_t *c, const char *name)
{
    for (uint32_t i = 0; i < c->count; i++)
        if (strcmp(c->fields[i].name, name) == 0)
            return &c->fields[i];
    return NULL;
}

/* The field a read addresses: by name in a map, at the cursor in a stream. With want >= 0 the
   field must be of that type (the cursor then stays on a mismatch). A stream read advances the
   cursor. */
static talvovio_returnCode_t find_field(tv_sdt_t *c, const char *name, int want, tv_sdt_field_t **out)
{
    tv_sdt_field_t *f = NULL;
    if (c->isMap) {
        if (name == NULL)
            return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "No field name given for a map");
        f = field_named(c, name);
        if (f == NULL)
            return tv_fail(TALVOVIO_NOT_FOUND, TALVOVIO_SUBCODE_OK, 0, "No field '%s' in the map", name);
    } else {
        if (c->cursor >= c->count)
            return tv_fail(TALVOVIO_EOS, TALVOVIO_SUBCODE_OK, 0, "End of stream");
        f = &c->fields[c->cursor];
    }
    if (want >= 0 && f->type != (talvovio_sdtFieldType_t)want)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_INVALID_STRUCTURED_DATA_CONVERSION, 0,
                       "Field%s%s%s is %s, not %s", name ? " '" : "", name ? name : "", name ? "'" : "",
                       typeNames[f->type], typeNames[want]);
    if (!c->isMap)
        c->cursor++;
    *out = f;
    return TALVOVIO_OK;
}

/* Typed read: copies the field's value (size bytes of its union) into value. */
static talvovio_returnCode_t get_value(talvovio_container_pt h, const char *name, talvovio_sdtFieldType_t type,
                                       void *value, size_t size)
{
    tv_sdt_t *c = lock_container(h);
    if (c == NULL)
        return TALVOVIO_FAIL;
    tv_sdt_field_t *f;
    talvovio_returnCode_t rc = find_field(c, name, type, &f);
    if (rc == TALVOVIO_OK && value != NULL)
        memcpy(value, &f->v, size);
    return tv_msg_unlock_rc(rc);
}

/* Adds *f (taken over) under name in a map (replacing a field of that name) or at the end of a
   stream. Lock held. */
static talvovio_returnCode_t put_field(tv_sdt_t *c, const char *name, tv_sdt_field_t *f)
{
    if (c->isMap) {
        if (name == NULL) {
            tv_sdt_field_clear(f);
            return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_NULL_REFERENCE, 0, "No field name given for a map");
        }
        f->name = tv_strdup(name);
        tv_sdt_field_t *old = field_named(c, name);
        if (old != NULL) {
            tv_sdt_field_clear(old);
            *old = *f;
            return TALVOVIO_OK;
        }
    }
    if (c->count == c->cap) {
        c->cap = c->cap ? c->cap * 2 : 8;
        c->fields = realloc(c->fields, c->cap * sizeof *c->fields);
        if (c->fields == NULL)
            abort();
    }
    c->fields[c->count++] = *f;
    return TALVOVIO_OK;
}

static talvovio_returnCode_t add_field(talvovio_container_pt h, const char *name, tv_sdt_field_t *f)
{
    tv_sdt_t *c = lock_container(h);
    if (c == NULL) {
        tv_sdt_field_clear(f);
        return TALVOVIO_FAIL;
    }
    return tv_msg_unlock_rc(put_field(c, name, f));
}

#define ADD_NUMBER(fn, ctype, member, sdtType)                                          \
    talvovio_returnCode_t fn(talvovio_container_pt h, ctype value, const char *name)    \
    {                                                                                    \
        tv_sdt_field_t f = { .type = sdtType };                                          \
        f.v.member = value;                                                              \
        return add_field(h, name, &f);                                                   \
    }

ADD_NUMBER(SDTAddBoolean, uint8_t, u8, TALVOVIO_SDT_BOOL)
ADD_NUMBER(SDTAddUint8, uint8_t, u8, TALVOVIO_SDT_UINT8)
ADD_NUMBER(SDTAddInt8, int8_t, i8, TALVOVIO_SDT_INT8)
ADD_NUMBER(SDTAddUint16, uint16_t, u16, TALVOVIO_SDT_UINT16)
ADD_NUMBER(SDTAddInt16, int16_t, i16, TALVOVIO_SDT_INT16)
ADD_NUMBER(SDTAddUint32, uint32_t, u32, TALVOVIO_SDT_UINT32)
ADD_NUMBER(SDTAddInt32, int32_t, i32, TALVOVIO_SDT_INT32)
ADD_NUMBER(SDTAddUint64, uint64_t, u64, TALVOVIO_SDT_UINT64)
ADD_NUMBER(SDTAddInt64, int64_t, i64, TALVOVIO_SDT_INT64)
ADD_NUMBER(SDTAddWChar, int32_t, i32, TALVOVIO_SDT_WCHAR)
ADD_NUMBER(SDTAddFloat, float, f32, TALVOVIO_SDT_FLOAT)
ADD_NUMBER(SDTAddDouble, double, f64, TALVOVIO_SDT_DOUBLE)

#define GET_NUMBER(fn, ctype, sdtType)                                                  \
    talvovio_returnCode_t fn(talvovio_container_pt h, ctype *value, const char *name)   \
    {                                                                                    \
        return get_value(h, name, sdtType, value, sizeof(ctype));                        \
    }

GET_NUMBER(SDTGetBoolean, uint8_t, TALVOVIO_SDT_BOOL)
GET_NUMBER(SDTGetUint8, uint8_t, TALVOVIO_SDT_UINT8)
GET_NUMBER(SDTGetInt8, int8_t, TALVOVIO_SDT_INT8)
GET_NUMBER(SDTGetUint16, uint16_t, TALVOVIO_SDT_UINT16)
GET_NUMBER(SDTGetInt16, int16_t, TALVOVIO_SDT_INT16)
GET_NUMBER(SDTGetUint32, uint32_t, TALVOVIO_SDT_UINT32)
GET_NUMBER(SDTGetInt32, int32_t, TALVOVIO_SDT_INT32)
GET_NUMBER(SDTGetUint64, uint64_t, TALVOVIO_SDT_UINT64)
GET_NUMBER(SDTGetInt64, int64_t, TALVOVIO_SDT_INT64)
GET_NUMBER(SDTGetIntWChar, int32_t, TALVOVIO_SDT_WCHAR)
GET_NUMBER(SDTGetFloat, float, TALVOVIO_SDT_FLOAT)
GET_NUMBER(SDTGetDouble, double, TALVOVIO_SDT_DOUBLE)

static talvovio_returnCode_t add_bytes(talvovio_container_pt h, talvovio_sdtFieldType_t type, const void *value,
                                       uint32_t length, const char *name)
{
    if (value == NULL && length > 0)
        return tv_null_arg("value");
    tv_sdt_field_t f = { .type = type };
    field_set_data(&f, value, length);
    return add_field(h, name, &f);
}

talvovio_returnCode_t SDTAddString(talvovio_container_pt h, const char *value, const char *name)
{
    if (value == NULL)
        return tv_null_arg("string value");
    return add_bytes(h, TALVOVIO_SDT_STRING, value, (uint32_t)strlen(value), name);
}

talvovio_returnCode_t SDTAddByteArray(talvovio_container_pt h, const void *value, uint32_t length, const char *name)
{
    return add_bytes(h, TALVOVIO_SDT_BYTEARRAY, value, length, name);
}

talvovio_returnCode_t SDTAddSmfMessage(talvovio_container_pt h, const void *value, uint32_t length, const char *name)
{
    return add_bytes(h, TALVOVIO_SDT_SMF_MESSAGE, value, length, name);
}

talvovio_returnCode_t SDTAddUnknownField(talvovio_container_pt h, const void *value, uint32_t length, const char *name)
{
    return add_bytes(h, TALVOVIO_SDT_UNKNOWN, value, length, name);
}

talvovio_returnCode_t SDTAddDestination(talvovio_container_pt h, const talvovio_destination_t *destination,
                                        uint32_t destinationSize, const char *name)
{
    if (destination == NULL || destination->dest == NULL)
        return tv_null_arg("destination");
    if (destinationSize < sizeof *destination || destination->destType < TALVOVIO_TOPIC_DESTINATION
        || destination->destType > TALVOVIO_QUEUE_TEMP_DESTINATION)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0, "Bad destination (size %u, type %d)",
                       destinationSize, (int)destination->destType);
    tv_sdt_field_t f = { .type = TALVOVIO_SDT_DESTINATION };
    f.v.i32 = destination->destType;
    field_set_data(&f, destination->dest, (uint32_t)strlen(destination->dest));
    return add_field(h, name, &f);
}

talvovio_returnCode_t SDTAddNull(talvovio_container_pt h, const char *name)
{
    tv_sdt_field_t f = { .type = TALVOVIO_SDT_NULL };
    return add_field(h, name, &f);
}

talvovio_returnCode_t SDTAddContainer(talvovio_container_pt h, talvovio_container_pt sub, const char *name)
{
    tv_sdt_t *c = lock_container(h);
    if (c == NULL)
        return TALVOVIO_FAIL;
    tv_sdt_t *s = tv_sdt_get(sub);
    if (s == NULL)
        return tv_msg_unlock_rc(tv_bad_handle("sub-container"));
    /* copied first, so adding a container to itself or to one of its own children is fine */
    tv_sdt_field_t f = { .type = s->isMap ? TALVOVIO_SDT_MAP : TALVOVIO_SDT_STREAM, .sub = tv_sdt_dup(s) };
    return tv_msg_unlock_rc(put_field(c, name, &f));
}

static talvovio_returnCode_t open_sub(talvovio_container_pt h, talvovio_container_pt *sub, const char *name, int isMap)
{
    if (sub == NULL)
        return tv_null_arg("sub-container pointer");
    tv_sdt_t *c = lock_container(h);
    if (c == NULL)
        return TALVOVIO_FAIL;
    tv_sdt_t *s = tv_sdt_new(isMap);
    tv_sdt_field_t f = { .type = isMap ? TALVOVIO_SDT_MAP : TALVOVIO_SDT_STREAM, .sub = s };
    talvovio_returnCode_t rc = put_field(c, name, &f);
    *sub = rc == TALVOVIO_OK ? s : NULL;
    return tv_msg_unlock_rc(rc);
}

talvovio_returnCode_t SDTOpenSubMap(talvovio_container_pt h, talvovio_container_pt *sub, const char *name)
{
    return open_sub(h, sub, name, 1);
}

talvovio_returnCode_t SDTOpenSubStream(talvovio_container_pt h, talvovio_container_pt *sub, const char *name)
{
    return open_sub(h, sub, name, 0);
}

static talvovio_returnCode_t get_sub(talvovio_container_pt h, talvovio_container_pt *sub, const char *name,
                                     talvovio_sdtFieldType_t type)
{
    if (sub == NULL)
        return tv_null_arg("sub-container pointer");
    tv_sdt_t *c = lock_container(h);
    if (c == NULL)
        return TALVOVIO_FAIL;
    tv_sdt_field_t *f;
    talvovio_returnCode_t rc = find_field(c, name, type, &f);
    *sub = rc == TALVOVIO_OK ? f->sub : NULL;
    return tv_msg_unlock_rc(rc);
}

talvovio_returnCode_t SDTGetSubMap(talvovio_container_pt h, talvovio_container_pt *sub, const char *name)
{
    return get_sub(h, sub, name, TALVOVIO_SDT_MAP);
}

talvovio_returnCode_t SDTGetSubStream(talvovio_container_pt h, talvovio_container_pt *sub, const char *name)
{
    return get_sub(h, sub, name, TALVOVIO_SDT_STREAM);
}

static talvovio_returnCode_t get_ptr(talvovio_container_pt h, const char *name, talvovio_sdtFieldType_t type,
                                     const void **value, uint32_t *length)
{
    if (value == NULL)
        return tv_null_arg("value pointer");
    tv_sdt_t *c = lock_container(h);
    if (c == NULL)
        return TALVOVIO_FAIL;
    tv_sdt_field_t *f;
    talvovio_returnCode_t rc = find_field(c, name, type, &f);
    if (rc == TALVOVIO_OK) {
        *value = f->data;
        if (length != NULL)
            *length = f->len;
    }
    return tv_msg_unlock_rc(rc);
}

talvovio_returnCode_t SDTGetStringPtr(talvovio_container_pt h, const char **value, const char *name)
{
    return get_ptr(h, name, TALVOVIO_SDT_STRING, (const void **)value, NULL);
}

talvovio_returnCode_t SDTGetByteArrayPtr(talvovio_container_pt h, const void **value, uint32_t *length, const char *name)
{
    return get_ptr(h, name, TALVOVIO_SDT_BYTEARRAY, value, length);
}

talvovio_returnCode_t SDTGetSmfPtr(talvovio_container_pt h, const void **value, uint32_t *length, const char *name)
{
    return get_ptr(h, name, TALVOVIO_SDT_SMF_MESSAGE, value, length);
}

talvovio_returnCode_t SDTGetDestination(talvovio_container_pt h, talvovio_destination_t *destination,
                                        uint32_t destinationSize, const char *name)
{
    if (destination == NULL || destinationSize < sizeof *destination)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0, "Bad destination struct (size %u)",
                       destinationSize);
    tv_sdt_t *c = lock_container(h);
    if (c == NULL)
        return TALVOVIO_FAIL;
    tv_sdt_field_t *f;
    talvovio_returnCode_t rc = find_field(c, name, TALVOVIO_SDT_DESTINATION, &f);
    if (rc == TALVOVIO_OK) {
        destination->destType = (talvovio_destinationType_t)f->v.i32;
        destination->dest = f->data;
    }
    return tv_msg_unlock_rc(rc);
}

talvovio_returnCode_t SDTGetNull(talvovio_container_pt h, const char *name)
{
    return get_value(h, name, TALVOVIO_SDT_NULL, NULL, 0);
}

/* ---- exported: containers, iteration ---- */

static talvovio_returnCode_t create(talvovio_container_pt *h, int isMap)
{
    if (h == NULL)
        return tv_null_arg("container pointer");
    tv_msg_lock();
    tv_sdt_t *c = tv_sdt_new(isMap);
    c->independent = 1;
    *h = c;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

/* The C# buffer is not used: the fields live in their own heap blocks. */
talvovio_returnCode_t SDTCreateMap(talvovio_container_pt *h, void *buffer, uint32_t bufferSize)
{
    (void)buffer;
    (void)bufferSize;
    return create(h, 1);
}

talvovio_returnCode_t SDTCreateStream(talvovio_container_pt *h, void *buffer, uint32_t bufferSize)
{
    (void)buffer;
    (void)bufferSize;
    return create(h, 0);
}

talvovio_returnCode_t SDTCloseContainer(talvovio_container_pt *h)
{
    if (h == NULL || *h == NULL)
        return TALVOVIO_OK;
    tv_sdt_t *c = lock_container(*h);
    if (c == NULL)
        return TALVOVIO_FAIL;
    if (c->independent)
        tv_sdt_free(c);
    *h = NULL;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t SDTRewindContainer(talvovio_container_pt h)
{
    tv_sdt_t *c = lock_container(h);
    if (c == NULL)
        return TALVOVIO_FAIL;
    c->cursor = 0;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

int32_t SDTContainerHasNext(talvovio_container_pt h)
{
    tv_sdt_t *c = lock_container(h);
    if (c == NULL)
        return 0;
    int32_t more = c->cursor < c->count;
    tv_msg_unlock();
    return more;
}

static talvovio_returnCode_t field_out_checked(const tv_sdt_field_t *f, talvovio_sdtField_t *field, uint32_t fieldSize)
{
    if (field == NULL || fieldSize < sizeof *field)
        return tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_OUT_OF_RANGE, 0, "Bad field struct (size %u)", fieldSize);
    tv_sdt_field_out(f, field);
    return TALVOVIO_OK;
}

talvovio_returnCode_t SDTGetNextField(talvovio_container_pt h, talvovio_sdtField_t *field, uint32_t fieldSize,
                                      const char **name)
{
    tv_sdt_t *c = lock_container(h);
    if (c == NULL)
        return TALVOVIO_FAIL;
    if (c->cursor >= c->count)
        return tv_msg_unlock_rc(tv_fail(TALVOVIO_EOS, TALVOVIO_SUBCODE_OK, 0, "No more fields in the container"));
    const tv_sdt_field_t *f = &c->fields[c->cursor];
    talvovio_returnCode_t rc = field_out_checked(f, field, fieldSize);
    if (rc == TALVOVIO_OK) {
        c->cursor++;
        if (name != NULL)
            *name = f->name;
    }
    return tv_msg_unlock_rc(rc);
}

talvovio_returnCode_t SDTGetFieldByName(talvovio_container_pt h, talvovio_sdtField_t *field, uint32_t fieldSize,
                                        const char *name)
{
    tv_sdt_t *c = lock_container(h);
    if (c == NULL)
        return TALVOVIO_FAIL;
    tv_sdt_field_t *f;
    talvovio_returnCode_t rc = find_field(c, name, -1, &f);
    if (rc == TALVOVIO_OK)
        rc = field_out_checked(f, field, fieldSize);
    return tv_msg_unlock_rc(rc);
}

talvovio_returnCode_t SDTDeleteField(talvovio_container_pt h, const char *name)
{
    tv_sdt_t *c = lock_container(h);
    if (c == NULL)
        return TALVOVIO_FAIL;
    if (!c->isMap || name == NULL)
        return tv_msg_unlock_rc(tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_CONFLICT, 0,
                                 "Fields are deleted by name from maps only"));
    tv_sdt_field_t *f = field_named(c, name);
    if (f != NULL) {
        uint32_t i = (uint32_t)(f - c->fields);
        tv_sdt_field_clear(f);
        memmove(f, f + 1, (c->count - i - 1) * sizeof *c->fields);
        c->count--;
        if (c->cursor > i)
            c->cursor--;
    }
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

/* ---- exported: structured data of messages ---- */

talvovio_returnCode_t MessageGetUserPropertyMap(talvovio_msg_pt h, talvovio_container_pt *map)
{
    if (map == NULL)
        return tv_null_arg("map pointer");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    *map = m->userProps;
    return tv_msg_unlock_rc(m->userProps != NULL ? TALVOVIO_OK : tv_not_found("user property map"));
}

talvovio_returnCode_t MessageCreateUserPropertyMap(talvovio_msg_pt h, talvovio_container_pt *map, uint32_t expectedSize)
{
    (void)expectedSize;
    if (map == NULL)
        return tv_null_arg("map pointer");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    tv_sdt_free(m->userProps);
    m->userProps = tv_sdt_new(1);
    *map = m->userProps;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageSetUserPropertyMap(talvovio_msg_pt h, talvovio_container_pt map)
{
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    tv_sdt_t *c = tv_sdt_get(map);
    if (c == NULL)
        return tv_msg_unlock_rc(tv_bad_handle("map"));
    if (!c->isMap)
        return tv_msg_unlock_rc(tv_fail(TALVOVIO_FAIL, TALVOVIO_SUBCODE_PARAM_CONFLICT, 0, "A user property map must be a map"));
    if (c != m->userProps) {
        tv_sdt_t *copy = tv_sdt_dup(c);
        tv_sdt_free(m->userProps);
        m->userProps = copy;
    }
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageGetBinaryAttachmentField(talvovio_msg_pt h, talvovio_sdtField_t *field, uint32_t fieldSize)
{
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    if (!m->hasAtt)
        return tv_msg_unlock_rc(tv_not_found("binary attachment"));
    return tv_msg_unlock_rc(field_out_checked(&m->att, field, fieldSize));
}

talvovio_returnCode_t MessageGetBinaryAttachmentString(talvovio_msg_pt h, const char **text)
{
    if (text == NULL)
        return tv_null_arg("text pointer");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    if (!m->hasAtt || m->att.type != TALVOVIO_SDT_STRING)
        return tv_msg_unlock_rc(tv_not_found("text attachment"));
    *text = m->att.data;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageSetBinaryAttachmentString(talvovio_msg_pt h, const char *text)
{
    if (text == NULL)
        return tv_null_arg("text");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    tv_msg_clear_att(m);
    m->att.type = TALVOVIO_SDT_STRING;
    field_set_data(&m->att, text, (uint32_t)strlen(text));
    m->hasAtt = 1;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

/* Makes c (taken over) the message's binary attachment. Lock held. */
static void set_att_container(tv_msg_t *m, tv_sdt_t *c)
{
    tv_msg_clear_att(m);
    m->att.type = c->isMap ? TALVOVIO_SDT_MAP : TALVOVIO_SDT_STREAM;
    m->att.sub = c;
    m->hasAtt = 1;
}

static talvovio_returnCode_t create_in_message(talvovio_msg_pt h, talvovio_container_pt *out, int isMap)
{
    if (out == NULL)
        return tv_null_arg("container pointer");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    tv_sdt_t *c = tv_sdt_new(isMap);
    set_att_container(m, c);
    *out = c;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t SDTCreateBinaryAttachmentMapInMessage(talvovio_msg_pt h, talvovio_container_pt *map, uint32_t expectedSize)
{
    (void)expectedSize;
    return create_in_message(h, map, 1);
}

talvovio_returnCode_t SDTCreateBinaryAttachmentStreamInMessage(talvovio_msg_pt h, talvovio_container_pt *stream,
                                                               uint32_t expectedSize)
{
    (void)expectedSize;
    return create_in_message(h, stream, 0);
}

talvovio_returnCode_t SDTSetBinaryAttachmentContainer(talvovio_msg_pt h, talvovio_container_pt container)
{
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    tv_sdt_t *c = tv_sdt_get(container);
    if (c == NULL)
        return tv_msg_unlock_rc(tv_bad_handle("container"));
    if (!(m->hasAtt && m->att.sub == c))
        set_att_container(m, tv_sdt_dup(c));
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

talvovio_returnCode_t MessageSetBinaryAttachment(talvovio_msg_pt h, const void *data, uint32_t length)
{
    if (data == NULL && length > 0)
        return tv_null_arg("data");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    tv_msg_clear_att(m);
    m->att.type = TALVOVIO_SDT_BYTEARRAY;
    field_set_data(&m->att, data, length);
    m->hasAtt = 1;
    return tv_msg_unlock_rc(TALVOVIO_OK);
}

/* Raw bytes as set, text as its UTF-8 bytes (no NUL), a container in the encoding of sdt.h. */
talvovio_returnCode_t MessageGetBinaryAttachmentPtr(talvovio_msg_pt h, const void **data, uint32_t *length)
{
    if (data == NULL || length == NULL)
        return tv_null_arg("data or length pointer");
    tv_msg_t *m = tv_msg_lock_handle(h);
    if (m == NULL)
        return TALVOVIO_FAIL;
    if (!m->hasAtt)
        return tv_msg_unlock_rc(tv_not_found("binary attachment"));
    if (m->att.sub != NULL) {
        free(m->attEnc);
        m->attEnc = tv_sdt_encode(m->att.sub, length);
        *data = m->attEnc;
    } else {
        *data = m->att.data;
        *length = m->att.len;
    }
    return tv_msg_unlock_rc(TALVOVIO_OK);
}
