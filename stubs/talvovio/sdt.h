/* Stand-in for the native libtalvovio library: structured data (SDT maps and streams), kept as
   trees in memory (implemented in sdt.c).

   Representation. A container is a tv_sdt_t node: a map (named fields, in insertion order) or a
   stream (unnamed fields in order) with one read cursor. The node itself is the handle C# gets:
   every node is registered (TV_KIND_CONTAINER) while it lives, so a handle is valid exactly while
   its node exists. Each node has one owner and is freed with it:
     - a node made by SDTCreateMap/SDTCreateStream is independent: its handle owns it, and
       SDTCloseContainer frees it with everything below it;
     - every other node is owned by a field of its parent node, or by a message (its user property
       map, or a container binary attachment). Closing its handle releases nothing (the C#
       objects over such handles are never closed by a finalizer, and several C# objects may share
       one handle); the node is freed when its owner drops it: the message is freed, reset or
       gets another map/attachment, the parent field is replaced or deleted, or the parent is
       freed. Its handle is unregistered then, so later calls on it FAIL (PARAM_NULL_REFERENCE)
       and never touch freed memory.
   Nothing is shared between owners: adding a container to a container or a message, and copying
   a message (tv_msg_dup), copy the whole tree, so a copy reads the same as its original and no
   node ever has two owners (no reference counts needed, no double free).
   All access goes through the lock of msg.h (tv_msg_lock). */
#ifndef TV_SDT_H
#define TV_SDT_H

#include "talvovio.h"
#include <stddef.h>

typedef struct tv_sdt tv_sdt_t;

/* One field. `name` is set in maps only. Which value member is used follows `type`:
   numbers in `v`; STRING data = UTF-8 with its NUL (len = strlen); BYTEARRAY / SMF_MESSAGE /
   UNKNOWN data + len (data never NULL, even for len 0); DESTINATION data = name, v.i32 = the
   talvovio_destinationType_t; MAP / STREAM sub = the owned nested node; NULL no value. */
typedef struct tv_sdt_field {
    talvovio_sdtFieldType_t type;
    char *name;
    union {
        uint8_t u8;
        int8_t i8;
        uint16_t u16;
        int16_t i16;
        uint32_t u32;
        int32_t i32;
        uint64_t u64;
        int64_t i64;
        float f32;
        double f64;
    } v;
    void *data;
    uint32_t len;
    tv_sdt_t *sub;
} tv_sdt_field_t;

struct tv_sdt {
    int isMap;
    int independent;         /* made by SDTCreateMap/SDTCreateStream: closing the handle frees it */
    tv_sdt_field_t *fields;
    uint32_t count, cap;
    uint32_t cursor;         /* next field of SDTGetNextField and of the stream reads */
};

/* New empty container (registered; counted in the statistics). */
tv_sdt_t *tv_sdt_new(int isMap);
/* Frees the container, its fields and nested containers, and unregisters their handles. */
void tv_sdt_free(tv_sdt_t *c);
/* Deep copy (a new unregistered-owner tree with fresh handles, cursors at the start). */
tv_sdt_t *tv_sdt_dup(const tv_sdt_t *c);
/* Frees what a field holds (not the field itself) and leaves it a NULL field without a name. */
void tv_sdt_field_clear(tv_sdt_field_t *f);
/* Deep copy of a field into *to (name included). */
void tv_sdt_field_copy(tv_sdt_field_t *to, const tv_sdt_field_t *from);
/* Describes a field in the C# struct (pointers into the field's storage). */
void tv_sdt_field_out(const tv_sdt_field_t *f, talvovio_sdtField_t *out);
/* The container behind a handle, or NULL when the handle is not a live container. Lock held. */
tv_sdt_t *tv_sdt_get(talvovio_container_pt h);

/* Bytes of the stand-in's own encoding of a container, as MessageGetBinaryAttachmentPtr hands it
   out (malloc'ed; *len set). Format, all integers little-endian:
     container = kind (1 byte: 18 map, 19 stream), field count (4), fields
     field     = type (1 byte, talvovio_sdtFieldType_t), name with its NUL (maps only),
                 value length (4), value: numbers in their size; STRING UTF-8 and NUL;
                 DESTINATION type (1) then name and NUL; BYTEARRAY / SMF / UNKNOWN the bytes;
                 MAP / STREAM a nested container; NULL nothing. */
uint8_t *tv_sdt_encode(const tv_sdt_t *c, uint32_t *len);

/* Appends a readable listing of the fields (one per line, nested ones indented) to the dump
   buffer of msg.c. */
struct tv_text;
void tv_sdt_dump(struct tv_text *t, const tv_sdt_t *c, int indent);

#endif
