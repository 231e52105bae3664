/*
 * Stand-in for the vendor's native CAN database (DBC) parser library, which is a Windows DLL that
 * cannot be had here. It exports the functions that 012's DbcInterface calls (can_db_read and the
 * attribute queries) with the structure layouts that DbcInterface declares for parsers before 3.2
 * (names and units as inline 33-character buffers): a library without a Windows version resource
 * takes that path. It parses DBC text for real: BU_, BO_, SG_ (with multiplexing), CM_, BA_DEF_,
 * BA_DEF_DEF_, BA_, VAL_ and SIG_VALTYPE_; other statements are skipped up to their ';'.
 * Built by DbcParser.targets with gcc into libcandb.so.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { M_CDB_OK = 0, M_CDB_YYERROR = 1, M_CDB_NO_MEMORY = 24, M_CDB_CAN_DB_OPEN = 16 };
enum { kObjDatabase = 0, kObjNode = 1, kObjMessage = 2, kObjSignal = 3, kObjEnvironment = 4 };
enum { kDtypInt = 0, kDtypFloat = 1, kDtypString = 2, kDtypEnum = 3, kDtypHex = 4 };
enum { ismotorola = 1, issigned = 2, ismode = 4, modeflag = 8 };

typedef union { char *sval; double dval; } can_db_attr_value_t;

typedef struct can_db_attr_def {
    uint32_t obj;
    char name[33];
    int32_t dtyp;
    struct { double min; double max; } range;
    can_db_attr_value_t defval;
    struct can_db_attr_def *next;
} can_db_attr_def_t;

typedef struct can_db_attr {
    can_db_attr_def_t *def;
    can_db_attr_value_t value;
    struct can_db_attr *next;
} can_db_attr_t;

typedef struct can_db_val {
    uint32_t value;
    char text[33];
    struct can_db_val *next;
} can_db_val_t;

typedef struct can_db_sig {
    char name[33];
    uint16_t bitstart;
    uint16_t bitcount;
    uint16_t bitflags;
    uint32_t mode;
    double offset;
    double factor;
    char unit[33];
    double min;
    double max;
    struct can_db_sig *next;
    uint16_t rxcount;
    void *rxlist;
    char *comment;
    can_db_attr_t *attr_list;
    can_db_val_t *value_list;
    void *sig_type;
    uint32_t val_type;
    struct can_db_msg *message;
} can_db_sig_t;

typedef struct can_db_msg {
    char name[33];
    uint32_t id;
    uint16_t bytcnt;
    uint16_t sigcnt;
    void *station;
    can_db_sig_t *siglist;
    struct can_db_msg *next;
    char *comment;
    can_db_attr_t *attr_list;
    void *category;
    void *siggrouplist;
    void *txlist;
} can_db_msg_t;

/* ---- tokens ---- */

typedef struct {
    char kind;      /* 'i' identifier, 'n' number, 's' string, or the punctuation character */
    int first;      /* the token is the first one on its line */
    char *text;
} token_t;

typedef struct {
    token_t *tokens;
    int count;
    int pos;
    can_db_msg_t *messages;
    can_db_attr_def_t *defs;
    can_db_attr_t *db_attrs;
    char *file_comment;
} parser_t;

static int tokenize(parser_t *p, const char *s)
{
    int capacity = 256, line_start = 1;
    p->tokens = malloc(capacity * sizeof(token_t));
    while (*s)
    {
        const char *start;
        token_t t;
        if (*s == '\n') { line_start = 1; s++; continue; }
        if (isspace((unsigned char)*s)) { s++; continue; }
        t.first = line_start;
        line_start = 0;
        start = s;
        if (*s == '"')
        {
            start = ++s;
            while (*s && *s != '"') { if (*s == '\\' && s[1]) s++; s++; }
            if (!*s) return 0;
            t.kind = 's';
            t.text = strndup(start, s - start);
            s++;
        }
        else if (isalpha((unsigned char)*s) || *s == '_')
        {
            while (isalnum((unsigned char)*s) || *s == '_') s++;
            t.kind = 'i';
            t.text = strndup(start, s - start);
        }
        else if (isdigit((unsigned char)*s) || ((*s == '-' || *s == '+' || *s == '.')
                 && (isdigit((unsigned char)s[1]) || s[1] == '.')))
        {
            strtod(s, (char **)&s);
            t.kind = 'n';
            t.text = strndup(start, s - start);
        }
        else
        {
            t.kind = *s++;
            t.text = strndup(start, 1);
        }
        if (p->count == capacity)
        {
            capacity *= 2;
            p->tokens = realloc(p->tokens, capacity * sizeof(token_t));
        }
        p->tokens[p->count++] = t;
    }
    return 1;
}

static token_t *peek(parser_t *p) { return p->pos < p->count ? &p->tokens[p->pos] : 0; }

static token_t *take(parser_t *p, char kind)
{
    token_t *t = peek(p);
    if (!t || t->kind != kind) return 0;
    p->pos++;
    return t;
}

static int take_word(parser_t *p, const char *word)
{
    token_t *t = peek(p);
    if (!t || t->kind != 'i' || strcmp(t->text, word) != 0) return 0;
    p->pos++;
    return 1;
}

static int take_number(parser_t *p, double *value)
{
    token_t *t = take(p, 'n');
    if (t) *value = strtod(t->text, 0);
    return t != 0;
}

/* Skips the rest of a statement: up to its ';', or up to the next token that starts a line. */
static void skip_statement(parser_t *p, int to_semicolon)
{
    while (p->pos < p->count)
    {
        token_t *t = &p->tokens[p->pos];
        if (to_semicolon && t->kind == ';') { p->pos++; return; }
        if (!to_semicolon && t->first) return;
        p->pos++;
    }
}

static void copy_name(char *target, const char *source)
{
    strncpy(target, source, 32);
    target[32] = 0;
}

static can_db_msg_t *find_message(parser_t *p, uint32_t id)
{
    can_db_msg_t *m;
    for (m = p->messages; m; m = m->next) if (m->id == id) return m;
    return 0;
}

static can_db_sig_t *find_signal(can_db_msg_t *m, const char *name)
{
    can_db_sig_t *s;
    for (s = m ? m->siglist : 0; s; s = s->next) if (strcmp(s->name, name) == 0) return s;
    return 0;
}

static can_db_attr_def_t *find_def(can_db_attr_def_t *defs, const char *name)
{
    for (; defs; defs = defs->next) if (strcmp(defs->name, name) == 0) return defs;
    return 0;
}

static can_db_attr_t *find_attr(can_db_attr_t *attrs, const char *name)
{
    for (; attrs; attrs = attrs->next) if (strcmp(attrs->def->name, name) == 0) return attrs;
    return 0;
}

/* ---- statements ---- */

static int parse_message(parser_t *p, can_db_msg_t **last)
{
    double id, dlc;
    token_t *name;
    can_db_msg_t *m;
    if (!take_number(p, &id) || !(name = take(p, 'i')) || !take(p, ':') || !take_number(p, &dlc)
        || !take(p, 'i'))
        return 0;
    m = calloc(1, sizeof *m);
    copy_name(m->name, name->text);
    m->id = (uint32_t)id;
    m->bytcnt = (uint16_t)dlc;
    if (*last) (*last)->next = m; else p->messages = m;
    *last = m;
    return 1;
}

static int parse_signal(parser_t *p, can_db_msg_t *m, can_db_sig_t **last)
{
    double start, size, order, factor, offset, min, max;
    token_t *name, *t, *unit;
    can_db_sig_t *s;
    if (!m || !(name = take(p, 'i'))) return 0;
    s = calloc(1, sizeof *s);
    copy_name(s->name, name->text);
    if ((t = take(p, 'i')))
    {
        /* "M" marks the multiplexor, "m<n>" a signal sent when the multiplexor holds n. */
        if (t->text[0] == 'm' && isdigit((unsigned char)t->text[1]))
        {
            s->bitflags |= ismode;
            s->mode = (uint32_t)strtoul(t->text + 1, 0, 10);
        }
        if (t->text[strlen(t->text) - 1] == 'M') s->bitflags |= modeflag;
        else if (!(s->bitflags & ismode)) return 0;
    }
    if (!take(p, ':') || !take_number(p, &start) || !take(p, '|') || !take_number(p, &size)
        || !take(p, '@') || !take_number(p, &order))
        return 0;
    if (take(p, '-')) s->bitflags |= issigned;
    else if (!take(p, '+')) return 0;
    if (order == 0) s->bitflags |= ismotorola;
    if (!take(p, '(') || !take_number(p, &factor) || !take(p, ',') || !take_number(p, &offset)
        || !take(p, ')') || !take(p, '[') || !take_number(p, &min) || !take(p, '|')
        || !take_number(p, &max) || !take(p, ']') || !(unit = take(p, 's')))
        return 0;
    s->bitstart = (uint16_t)start;
    s->bitcount = (uint16_t)size;
    s->factor = factor;
    s->offset = offset;
    s->min = min;
    s->max = max;
    copy_name(s->unit, unit->text);
    s->message = m;
    /* receivers: names separated by commas, up to the end of the line */
    while ((t = peek(p)) && !t->first && (t->kind == 'i' || t->kind == ','))
    {
        if (t->kind == 'i') s->rxcount++;
        p->pos++;
    }
    if (*last) (*last)->next = s; else m->siglist = s;
    *last = s;
    m->sigcnt++;
    return 1;
}

static int parse_comment(parser_t *p)
{
    double id;
    token_t *name, *text;
    char **target = &p->file_comment;
    if (take_word(p, "BO_"))
    {
        can_db_msg_t *m;
        if (!take_number(p, &id) || !(m = find_message(p, (uint32_t)id))) return 0;
        target = &m->comment;
    }
    else if (take_word(p, "SG_"))
    {
        can_db_sig_t *s;
        if (!take_number(p, &id) || !(name = take(p, 'i'))
            || !(s = find_signal(find_message(p, (uint32_t)id), name->text)))
            return 0;
        target = &s->comment;
    }
    else if (take_word(p, "BU_") || take_word(p, "EV_"))
    {
        static char *ignored;
        if (!take(p, 'i')) return 0;
        target = &ignored;
    }
    if (!(text = take(p, 's')) || !take(p, ';')) return 0;
    *target = text->text;
    return 1;
}

static int parse_attribute_definition(parser_t *p)
{
    can_db_attr_def_t *d = calloc(1, sizeof *d);
    token_t *name, *type;
    d->obj = kObjDatabase;
    if (take_word(p, "BU_")) d->obj = kObjNode;
    else if (take_word(p, "BO_")) d->obj = kObjMessage;
    else if (take_word(p, "SG_")) d->obj = kObjSignal;
    else if (take_word(p, "EV_")) d->obj = kObjEnvironment;
    if (!(name = take(p, 's')) || !(type = take(p, 'i'))) return 0;
    copy_name(d->name, name->text);
    if (strcmp(type->text, "INT") == 0 || strcmp(type->text, "HEX") == 0 || strcmp(type->text, "FLOAT") == 0)
    {
        d->dtyp = type->text[0] == 'I' ? kDtypInt : type->text[0] == 'H' ? kDtypHex : kDtypFloat;
        if (!take_number(p, &d->range.min) || !take_number(p, &d->range.max)) return 0;
    }
    else if (strcmp(type->text, "STRING") == 0) d->dtyp = kDtypString;
    else if (strcmp(type->text, "ENUM") == 0)
    {
        d->dtyp = kDtypEnum;
        while (take(p, 's')) if (!take(p, ',')) break;
    }
    else return 0;
    if (!take(p, ';')) return 0;
    d->next = p->defs;
    p->defs = d;
    return 1;
}

/* Numbers are kept as doubles; strings (and the default of an enumeration, given by its text)
   as strings. */
static int parse_value(parser_t *p, can_db_attr_value_t *value)
{
    token_t *t = take(p, 's');
    if (t) { value->sval = t->text; return 1; }
    return take_number(p, &value->dval);
}

static int parse_attribute_default(parser_t *p)
{
    token_t *name = take(p, 's');
    can_db_attr_def_t *d = name ? find_def(p->defs, name->text) : 0;
    return d && parse_value(p, &d->defval) && take(p, ';');
}

static int parse_attribute(parser_t *p)
{
    double id;
    token_t *name = take(p, 's'), *object;
    can_db_attr_t **list = &p->db_attrs, *a = calloc(1, sizeof *a);
    if (!name || !(a->def = find_def(p->defs, name->text))) return 0;
    if (take_word(p, "BO_"))
    {
        can_db_msg_t *m;
        if (!take_number(p, &id) || !(m = find_message(p, (uint32_t)id))) return 0;
        list = &m->attr_list;
    }
    else if (take_word(p, "SG_"))
    {
        can_db_sig_t *s;
        if (!take_number(p, &id) || !(object = take(p, 'i'))
            || !(s = find_signal(find_message(p, (uint32_t)id), object->text)))
            return 0;
        list = &s->attr_list;
    }
    else if (take_word(p, "BU_") || take_word(p, "EV_"))
    {
        static can_db_attr_t *ignored;
        if (!take(p, 'i')) return 0;
        list = &ignored;
    }
    if (!parse_value(p, &a->value) || !take(p, ';')) return 0;
    a->next = *list;
    *list = a;
    return 1;
}

static int parse_value_descriptions(parser_t *p)
{
    double id, value;
    token_t *name = 0, *text;
    can_db_sig_t *s;
    can_db_val_t **tail;
    if (!take_number(p, &id))
    {
        skip_statement(p, 1);   /* environment variable values */
        return 1;
    }
    if (!(name = take(p, 'i')) || !(s = find_signal(find_message(p, (uint32_t)id), name->text))) return 0;
    for (tail = &s->value_list; *tail; tail = &(*tail)->next) {}
    while (take_number(p, &value))
    {
        can_db_val_t *v;
        if (!(text = take(p, 's'))) return 0;
        v = calloc(1, sizeof *v);
        v->value = (uint32_t)(int64_t)value;
        copy_name(v->text, text->text);
        *tail = v;
        tail = &v->next;
    }
    return take(p, ';') != 0;
}

static int parse_value_type(parser_t *p)
{
    double id, type;
    token_t *name;
    can_db_sig_t *s;
    if (!take_number(p, &id) || !(name = take(p, 'i'))
        || !(s = find_signal(find_message(p, (uint32_t)id), name->text))
        || !take(p, ':') || !take_number(p, &type) || !take(p, ';'))
        return 0;
    s->val_type = (uint32_t)type;
    return 1;
}

static int parse(parser_t *p)
{
    can_db_msg_t *last_message = 0;
    can_db_sig_t *last_signal = 0;
    while (p->pos < p->count)
    {
        token_t *t = &p->tokens[p->pos++];
        int ok = 1;
        if (t->kind != 'i') return 0;
        if (strcmp(t->text, "VERSION") == 0) ok = take(p, 's') != 0;
        else if (strcmp(t->text, "NS_") == 0)
        {
            /* the list of new symbols runs up to the bit timing section */
            while (p->pos < p->count && strcmp(p->tokens[p->pos].text, "BS_") != 0) p->pos++;
        }
        else if (strcmp(t->text, "BS_") == 0 || strcmp(t->text, "BU_") == 0)
        {
            ok = take(p, ':') != 0;
            skip_statement(p, 0);
        }
        else if (strcmp(t->text, "BO_") == 0)
        {
            ok = parse_message(p, &last_message);
            last_signal = 0;
        }
        else if (strcmp(t->text, "SG_") == 0) ok = parse_signal(p, last_message, &last_signal);
        else if (strcmp(t->text, "CM_") == 0) ok = parse_comment(p);
        else if (strcmp(t->text, "BA_DEF_") == 0) ok = parse_attribute_definition(p);
        else if (strcmp(t->text, "BA_DEF_DEF_") == 0) ok = parse_attribute_default(p);
        else if (strcmp(t->text, "BA_") == 0) ok = parse_attribute(p);
        else if (strcmp(t->text, "VAL_") == 0) ok = parse_value_descriptions(p);
        else if (strcmp(t->text, "SIG_VALTYPE_") == 0) ok = parse_value_type(p);
        else skip_statement(p, 1);
        if (!ok) return 0;
    }
    return 1;
}

/* ---- exports ---- */

uint32_t can_db_read(const char *filename, void **sym_list, can_db_msg_t **msg_list, void **ev_list,
    void **btl_list, can_db_attr_def_t **attr_def_list, can_db_attr_t **attr_list, void **category_list,
    void *filter, char **file_comment, void **user_data, void **sigtype_list, void **valtable_list)
{
    FILE *file = fopen(filename, "rb");
    parser_t p;
    char *text;
    long size;
    if (!file) return M_CDB_CAN_DB_OPEN;
    fseek(file, 0, SEEK_END);
    size = ftell(file);
    fseek(file, 0, SEEK_SET);
    text = calloc(1, size + 1);
    if (!text) { fclose(file); return M_CDB_NO_MEMORY; }
    if (fread(text, 1, size, file) != (size_t)size) size = 0;
    fclose(file);
    memset(&p, 0, sizeof p);
    if (!tokenize(&p, text) || !parse(&p)) return M_CDB_YYERROR;
    if (msg_list) *msg_list = p.messages;
    if (attr_def_list) *attr_def_list = p.defs;
    if (attr_list) *attr_list = p.db_attrs;
    if (file_comment) *file_comment = p.file_comment;
    return M_CDB_OK;
}

/* The message has a value of its own for the attribute. */
int can_db_is_msg_attribute_defined(can_db_msg_t *msg, const char *name)
{
    return msg && find_attr(msg->attr_list, name) != 0;
}

int can_db_is_db_attribute_defined(can_db_attr_t *attr_list, const char *name)
{
    return find_attr(attr_list, name) != 0;
}

can_db_attr_value_t can_db_get_msg_attrval(can_db_msg_t *msg, const char *name)
{
    can_db_attr_t *a = msg ? find_attr(msg->attr_list, name) : 0;
    can_db_attr_value_t none = { 0 };
    return a ? a->value : none;
}

can_db_attr_value_t can_db_get_attrdefault(can_db_attr_def_t *attr_def_list, const char *name)
{
    can_db_attr_def_t *d = find_def(attr_def_list, name);
    can_db_attr_value_t none = { 0 };
    return d ? d->defval : none;
}

int can_db_is_attribute_defined_for_type(can_db_attr_def_t *attr_def_list, uint32_t obj, const char *name)
{
    can_db_attr_def_t *d = find_def(attr_def_list, name);
    return d && d->obj == obj;
}
