/* Stand-in for the boards' Windows driver stack (kernel32, setupapi, advapi32) and their board library, for Mono on Linux. */
/*
 * The boards are described by the data file named by OLBOARD_DATA (format: see sample.board).
 * Outputs written to the boards are rewritten to the file named by OLBOARD_OUTPUT after each change.
 * Continuous operation: inputs stream samples made from the data file's inputs at the configured clock; the
 * samples taken out of output buffers are appended to the file named by OLBOARD_STREAM.
 * Names the library reads through its string table are matched by token: "%08x-0000-0000-0000-000000000000" of the id.
 * Waits on the library's managed handles go through Mono's own runtime (looked up with dlsym), in slices of
 * at most 10 ms; pended requests sit in a due-time queue that whichever managed thread next enters here fires.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))
typedef int BOOL;

/* Win32 error codes set in errno (Marshal.GetLastWin32Error reads errno under Mono). */
enum { E_OK = 0, E_FUNC = 1, E_NOFILE = 2, E_HANDLE = 6, E_SHARING = 32, E_NOTSUP = 50, E_PARAM = 87,
       E_INSUFF = 122, E_MOD = 126, E_PROC = 127, E_MORE = 234, E_NOMORE = 259, E_ABORTED = 995,
       E_INCOMPLETE = 996, E_PENDING = 997 };
/* Driver status codes written to ssErrStatus (ErrorCode in OpenLayers.Base). */
enum { OL_OK = 0, OL_INVALID_CHANNEL = 7, OL_INVALID_DATAFLOW = 18, OL_NOT_SUPPORTED = 36,
       OL_WRONG_COUNTER_MODE = 82, OL_INVALID_GAIN = 86, OL_INVALID_VALUE = 134 };
enum { AI, AO, DI, DO, QD, CT, TACH, NTYPES };
static const char *type_names[NTYPES] = { "AI", "AO", "DI", "DO", "QD", "CT", "TACH" };
/* Element path pieces, in the order of DtIoctl.devStrings (indexed by the subsystem type). */
static const char *path_pieces[NTYPES] = { "USB-1408FS", "USB-1608FS", "USB-1608G", "USB-1608HS", "Unknown", "Unknown", "USB-2405" };
static const unsigned char class_guid[16] = { 0x4d,0x61,0x93,0xa0, 0x6d,0x01, 0x6b,0x43, 0xab,0x8f,0x86,0xd2,0x53,0x66,0x7a,0x7d };

/* Request codes (0x220000 + (0x900 + n) * 4). */
enum { IO_READEVENTS = 0x222408, IO_SETSINGLEVALUE = 0x22240C, IO_GETSINGLEVALUE = 0x222410, IO_CONFIG = 0x222414,
       IO_START = 0x222418, IO_STOP = 0x22241C, IO_PAUSE = 0x222420, IO_CONTINUE = 0x222424, IO_RESET = 0x222428,
       IO_ABORT = 0x22242C, IO_PRESTART = 0x222434, IO_SIMULSTART = 0x222438, IO_WRITEREG = 0x22243C,
       IO_READREG = 0x222440, IO_SET_HW_INFO = 0x222444, IO_GET_HW_INFO = 0x222448, IO_PEND_EVENT = 0x22244C,
       IO_WRITE_CAL_POT = 0x222464, IO_READ_CAL_POT = 0x222468, IO_GETSINGLEVALUES = 0x22246C,
       IO_IEPECONFIG = 0x222470, IO_GETSINGLEFLOAT = 0x222474, IO_GETSINGLEFLOATS = 0x222478,
       IO_GETCJCVOLTAGE = 0x22247C, IO_GETCJCVOLTAGES = 0x222480, IO_CONFIG_THERM = 0x222484,
       IO_SETSINGLEVALUES = 0x222488, IO_AUTOCAL = 0x22248C, IO_READ_HW_PARAM = 0x222498,
       IO_WRITE_HW_PARAM = 0x22249C, IO_MUTE = 0x2224A0, IO_UNMUTE = 0x2224A4,
       IO_FLUSHINPROCESS = 0x222452, IO_READBUF = 0x22245C, IO_WRITEBUF = 0x222460 };
enum { HW_COUPLING, HW_CURRENT_SOURCE, HW_POWER_SOURCE, HW_STATE, HW_STRAIN_GAGE, HW_TEDS, HW_CJC_CAL_OFFSET,
       HW_INPUT_TERMINATION, HW_TIMESTAMPS };
#define CFG_SIZE 352          /* DEVICE_CFG on 64-bit; channel list entries of 24 bytes follow it */
#define MAXCH 96
#define UNSET_RAW 0x40808080  /* AnalogOutputSubsystem.UnsetRawValue: channel left unchanged */
#define NEVER 1e300

/* ---- data ---- */
enum { V_BOOL, V_INT, V_DBL, V_BOOLS, V_INTS, V_DBLS, V_CHBOOL, V_CHINTS };
typedef struct { int kind, ch, cmd, n; int32_t *i; double *d; unsigned char *b; } Val;
typedef struct { uint32_t key[3]; uint32_t value; } Reg;

typedef struct Elem {
    int ss, el;                       /* ss: type as declared (QD has its own numbering), el -1: board-level answers */
    int32_t cap[128];                 /* capability table (personality slot 5) */
    double gains[32], rmin[16], rmax[16], res[16], clock[7];
    double *rminp, *rmaxp;            /* slots 1 and 2 point at these */
    int ngains, nranges, nres;
    int32_t (*map)[4]; int nmap;      /* channel map records {type, v1, v2, v3} */
    Val *vals; int nvals;
    double volts[MAXCH], temp[MAXCH], cjc[MAXCH], ohms[MAXCH], amps[MAXCH];
    unsigned char *teds[MAXCH]; int tedslen[MAXCH];
    uint32_t input; double rate, step;
    /* run-time state */
    int open, configured, running, reads, muted;
    unsigned char cfg[CFG_SIZE + 24 * 256];
    int32_t aoraw[MAXCH]; uint32_t dout;
    double iepe[MAXCH]; int niepe;    /* excitation currents of the last IEPE configuration */
    int32_t therm[MAXCH]; unsigned char sensors[MAXCH][56]; int nsensors;
    double t0, frozen;
    /* streaming: the configuration's extension block, the data file's run-time inputs and the run state */
    unsigned char cfgex[72];
    double ramp[MAXCH], trig[16], toggle_hz; uint32_t toggle_mask; int ntrig;
    struct { double at; uint32_t msg, data; int sent; } inject[16]; int ninject;
    long long made, taken, written, limit, pretrig, toggles, beats; uint32_t reported; double last_ready;
    uint32_t mq[64][2]; int nmq, ended, pre_sent;
    long long rec_at[16]; int nrec;   /* multi-record: the trigger sample of each record taken in the run */
    const unsigned char *wrap_at[8], *write_end; int nwrap, nreuse; long long reuse[16];   /* single wrap: see IO_WRITEBUF */
} Elem;

typedef struct Board {
    char name[128], driver[128], model[128], version[128], path[256];
    long long instance; int has_power; unsigned char power;
    unsigned char hwinfo[148];
    Reg *regs; int nregs; Reg *pots; int npots;
    unsigned char coupling[256], cursrc[256];
    Elem *els; int nels;
    uint32_t counts[8];
} Board;

static Board *boards; static int nboards;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int loaded; static char loaded_name[4096]; static struct timespec loaded_mtime;

/* ---- handles ---- */
enum { H_FREE, H_DEVSET, H_KEY_IF, H_KEY_DEV, H_BOARD, H_ELEM, H_LIB };
typedef struct { int kind; Board *b; Elem *e; int ours; } Handle;
#define NHANDLES 1024
#define HBASE 0x51000
static Handle handles[NHANDLES];

static void *new_handle(int kind, Board *b, Elem *e)
{
    for (int i = 0; i < NHANDLES; i++)
        if (handles[i].kind == H_FREE) {
            handles[i].kind = kind; handles[i].b = b; handles[i].e = e; handles[i].ours = 0;
            return (void *)(uintptr_t)(HBASE + i * 4);
        }
    return NULL;
}
static Handle *get_handle(void *h, int kind)
{
    uintptr_t v = (uintptr_t)h;
    if (v < HBASE || v >= HBASE + NHANDLES * 4 || (v - HBASE) % 4) return NULL;
    Handle *p = &handles[(v - HBASE) / 4];
    return (p->kind != H_FREE && (kind < 0 || p->kind == kind)) ? p : NULL;
}

static const char *token(int id)
{
    static __thread char buf[8][40]; static __thread int k;
    char *s = buf[k++ & 7];
    snprintf(s, 40, "%08x-0000-0000-0000-000000000000", id);
    return s;
}
static double now(void) { struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return t.tv_sec + t.tv_nsec / 1e9; }

/* ---- data file ---- */
static void add_val(Elem *e, int kind, int ch, int cmd, char *rest)
{
    double v[256]; int n = 0; char *tok;
    while (n < 256 && (tok = strtok(rest, " \t\r\n")) != NULL) { rest = NULL; v[n++] = strtod(tok, NULL); }
    e->vals = realloc(e->vals, (e->nvals + 1) * sizeof(Val));
    Val *p = &e->vals[e->nvals++];
    memset(p, 0, sizeof *p);
    p->kind = kind; p->ch = ch; p->cmd = cmd; p->n = n;
    p->i = calloc(n + 1, sizeof(int32_t)); p->d = calloc(n + 1, sizeof(double)); p->b = calloc(n + 1, 1);
    for (int k = 0; k < n; k++) { p->i[k] = (int32_t)v[k]; p->d[k] = v[k]; p->b[k] = v[k] != 0; }
}

static char *rest_of(char *s) { while (*s == ' ' || *s == '\t') s++; char *e = s + strlen(s); while (e > s && (e[-1] == '\n' || e[-1] == '\r' || e[-1] == ' ')) *--e = 0; return s; }

static void load(void)
{
    if (loaded) return;
    loaded = 1;
    const char *fn = getenv("OLBOARD_DATA");
    struct stat st;
    snprintf(loaded_name, sizeof loaded_name, "%s", fn ? fn : "");
    if (fn && !stat(fn, &st)) loaded_mtime = st.st_mtim;
    FILE *f = fn ? fopen(fn, "r") : NULL;
    if (!f) { if (fn) fprintf(stderr, "olboard: cannot read %s\n", fn); return; }
    char line[4096]; int ln = 0; Board *b = NULL; Elem *e = NULL;
    while (fgets(line, sizeof line, f)) {
        ln++;
        char *hash = strchr(line, '#'); if (hash) *hash = 0;
        char key[64]; int off = 0;
        if (sscanf(line, "%63s %n", key, &off) != 1) continue;
        char *arg = line + off; double a, c; int i1, i2, i3, i4;
        if (!strcmp(key, "board")) {
            boards = realloc(boards, (nboards + 1) * sizeof(Board));
            b = &boards[nboards]; memset(b, 0, sizeof *b); e = NULL;
            snprintf(b->name, sizeof b->name, "%s", rest_of(arg));
            snprintf(b->driver, sizeof b->driver, "%s", b->name);
            snprintf(b->model, sizeof b->model, "%s", b->name);
            b->instance = nboards;
            snprintf(b->path, sizeof b->path, "\\\\?\\olboard#%d#{a093614d-016d-436b-ab8f-86d253667a7d}", nboards);
            nboards++;
            continue;
        }
        if (!b) { fprintf(stderr, "olboard: %s:%d: '%s' before any board\n", fn, ln, key); continue; }
        if (!strcmp(key, "driver")) snprintf(b->driver, sizeof b->driver, "%s", rest_of(arg));
        else if (!strcmp(key, "model")) snprintf(b->model, sizeof b->model, "%s", rest_of(arg));
        else if (!strcmp(key, "version")) snprintf(b->version, sizeof b->version, "%s", rest_of(arg));
        else if (!strcmp(key, "instance")) b->instance = strtoll(arg, NULL, 0);
        else if (!strcmp(key, "power")) { b->has_power = 1; b->power = (unsigned char)strtol(arg, NULL, 0); }
        else if (!strcmp(key, "hwinfo") && sscanf(arg, "%i %i %i %i %lf", &i1, &i2, &i3, &i4, &a) == 5) {
            int32_t bus = i1; uint16_t w[3] = { (uint16_t)i2, (uint16_t)i3, (uint16_t)i4 }; uint32_t sn = (uint32_t)(long long)a;
            memcpy(b->hwinfo, &bus, 4); memcpy(b->hwinfo + 4, w, 6); memcpy(b->hwinfo + 12, &sn, 4);
        } else if (!strcmp(key, "register") || !strcmp(key, "calpot")) {
            int pot = key[0] == 'c'; unsigned long v[4] = { 0 }; char *s = arg;
            for (int k = 0; k < (pot ? 4 : 2); k++) v[k] = strtoul(s, &s, 0);
            Reg **list = pot ? &b->pots : &b->regs; int *n = pot ? &b->npots : &b->nregs;
            *list = realloc(*list, (*n + 1) * sizeof(Reg));
            Reg r = { { (uint32_t)v[0], pot ? (uint32_t)v[1] : 0, pot ? (uint32_t)v[2] : 0 }, (uint32_t)v[pot ? 3 : 1] };
            (*list)[(*n)++] = r;
        } else if (!strcmp(key, "element")) {
            char t[16]; int ss = -1;
            if (sscanf(arg, "%15s %d", t, &i1) != 2) { fprintf(stderr, "olboard: %s:%d: element TYPE N\n", fn, ln); continue; }
            for (int k = 0; k < NTYPES; k++) if (!strcasecmp(t, type_names[k])) ss = k;
            if (ss < 0) { fprintf(stderr, "olboard: %s:%d: unknown type %s\n", fn, ln, t); continue; }
            b->els = realloc(b->els, (b->nels + 1) * sizeof(Elem));
            e = &b->els[b->nels++]; memset(e, 0, sizeof *e);
            e->ss = ss; e->el = i1;
            if (ss == QD) e->cap[89] = 1;   /* a counter/timer element that is a quadrature decoder */
            if (i1 >= 0) b->counts[ss]++;
        } else if (!e) fprintf(stderr, "olboard: %s:%d: '%s' outside an element\n", fn, ln, key);
        else if (!strcmp(key, "cap") && sscanf(arg, "%i %i", &i1, &i2) == 2 && i1 >= 0 && i1 < 128) e->cap[i1] = i2;
        else if (!strcmp(key, "gains") || !strcmp(key, "resolutions")) {
            int g = key[0] == 'g'; double *dst = g ? e->gains : e->res; int *n = g ? &e->ngains : &e->nres; char *s = arg, *t;
            for (*n = 0; *n < 16; (*n)++) { double v = strtod(s, &t); if (t == s) break; dst[*n] = v; s = t; }
            e->cap[g ? 4 : 10] = *n;
        } else if (!strcmp(key, "range") && sscanf(arg, "%lf %lf", &a, &c) == 2 && e->nranges < 16) {
            e->rmin[e->nranges] = a; e->rmax[e->nranges++] = c; e->cap[5] = e->nranges;
        } else if (!strcmp(key, "clock")) { char *s = arg; for (int k = 0; k < 7; k++) e->clock[k] = strtod(s, &s); }
        else if (!strcmp(key, "bool") || !strcmp(key, "int") || !strcmp(key, "double") || !strcmp(key, "bools")
                 || !strcmp(key, "ints") || !strcmp(key, "doubles")) {
            int kind = !strcmp(key, "bool") ? V_BOOL : !strcmp(key, "int") ? V_INT : !strcmp(key, "double") ? V_DBL
                     : !strcmp(key, "bools") ? V_BOOLS : !strcmp(key, "ints") ? V_INTS : V_DBLS;
            char *s = arg; i1 = (int)strtol(s, &s, 0); add_val(e, kind, -1, i1, s);
        } else if (!strcmp(key, "chbool") || !strcmp(key, "chints")) {
            char *s = arg; i1 = (int)strtol(s, &s, 0); i2 = (int)strtol(s, &s, 0);
            add_val(e, key[2] == 'b' ? V_CHBOOL : V_CHINTS, i1, i2, s);
        } else if (!strcmp(key, "map") && sscanf(arg, "%i %i %i %i", &i1, &i2, &i3, &i4) == 4) {
            e->map = realloc(e->map, (e->nmap + 1) * sizeof *e->map);
            e->map[e->nmap][0] = i1; e->map[e->nmap][1] = i2; e->map[e->nmap][2] = i3; e->map[e->nmap++][3] = i4;
        } else if (sscanf(arg, "%i %lf", &i1, &a) == 2 && i1 >= 0 && i1 < MAXCH
                   && (!strcmp(key, "volts") || !strcmp(key, "temp") || !strcmp(key, "cjc") || !strcmp(key, "ohms") || !strcmp(key, "amps"))) {
            double *dst = key[0] == 'v' ? e->volts : key[0] == 't' ? e->temp : key[0] == 'c' ? e->cjc : key[0] == 'o' ? e->ohms : e->amps;
            dst[i1] = a;
        } else if (!strcmp(key, "teds") && sscanf(arg, "%i %n", &i1, &off) >= 1 && i1 >= 0 && i1 < MAXCH) {
            char *s = arg + off, *t; e->teds[i1] = calloc(256, 1); e->tedslen[i1] = 0;
            while (e->tedslen[i1] < 256) { unsigned long v = strtoul(s, &t, 16); if (t == s) break; e->teds[i1][e->tedslen[i1]++] = (unsigned char)v; s = t; }
        } else if (!strcmp(key, "input")) e->input = (uint32_t)strtoul(arg, NULL, 0);
        else if (!strcmp(key, "rate")) e->rate = strtod(arg, NULL);
        else if (!strcmp(key, "step")) e->step = strtod(arg, NULL);
        else if (!strcmp(key, "ramp") && sscanf(arg, "%i %lf", &i1, &a) == 2 && i1 >= 0 && i1 < MAXCH) e->ramp[i1] = a;
        else if (!strcmp(key, "trigger")) { char *s = arg, *t; for (e->ntrig = 0; e->ntrig < 16; e->ntrig++) { double v = strtod(s, &t); if (t == s) break; e->trig[e->ntrig] = v; s = t; } }
        else if (!strcmp(key, "toggle") && sscanf(arg, "%lf %i", &a, &i1) == 2) { e->toggle_hz = a; e->toggle_mask = (uint32_t)i1; }
        else if (!strcmp(key, "message") && e->ninject < 16) {
            char *s = arg; a = strtod(s, &s); unsigned long m = strtoul(s, &s, 0), d = strtoul(s, &s, 0);
            e->inject[e->ninject].at = a; e->inject[e->ninject].msg = (uint32_t)m; e->inject[e->ninject++].data = (uint32_t)d;
        }
        else fprintf(stderr, "olboard: %s:%d: cannot read '%s'\n", fn, ln, key);
    }
    fclose(f);
    for (int i = 0; i < nboards; i++) {
        Board *bb = &boards[i];
        bb->counts[CT] += bb->counts[QD];     /* the library reads one combined counter/timer count */
        for (int k = 0; k < bb->nels; k++) {
            Elem *x = &bb->els[k];
            x->rminp = x->rmin; x->rmaxp = x->rmax;
            for (int c = 0; c < MAXCH; c++) x->therm[c] = 0x5DC;   /* ThermocoupleType.None */
        }
        memset(bb->cursrc, 2, sizeof bb->cursrc);              /* ExcitationCurrentSource.Disabled */
    }
}

static Board *board_by_name(const char *name) { for (int i = 0; name && i < nboards; i++) if (!strcmp(boards[i].name, name)) return &boards[i]; return NULL; }
static Board *board_by_type(uint32_t t, const char *name)
{
    Board *b = board_by_name(name);
    for (int i = 0; !b && i < nboards; i++) if ((uint32_t)boards[i].instance == t) b = &boards[i];
    Handle *h = b ? NULL : get_handle((void *)(uintptr_t)t, H_BOARD);   /* some callers pass the board handle */
    return b ? b : h ? h->b : NULL;
}
/* Counter/timer elements come first; element numbers past them are the quadrature decoders. */
static Elem *find_elem(Board *b, int ss, int el)
{
    if (!b) return NULL;
    if (ss == CT && el >= 0 && el >= (int)(b->counts[CT] - b->counts[QD])) { ss = QD; el -= b->counts[CT] - b->counts[QD]; }
    for (int i = 0; i < b->nels; i++) if (b->els[i].ss == ss && b->els[i].el == el) return &b->els[i];
    return NULL;
}
static Val *find_val(Elem *e, int kind, int ch, int cmd)
{
    for (int i = 0; e && i < e->nvals; i++)
        if (e->vals[i].kind == kind && e->vals[i].cmd == cmd && (ch < 0 || e->vals[i].ch == ch)) return &e->vals[i];
    return NULL;
}
static int flag(Elem *e, int cmd) { Val *v = find_val(e, V_BOOL, -1, cmd); return v && v->n && v->i[0]; }

/* ---- outputs ---- */
static double fixed(const unsigned char *p) { uint32_t lo; int32_t hi; memcpy(&lo, p, 4); memcpy(&hi, p + 4, 4); return hi + lo / 4294967295.0; }
static int cfg16(Elem *e, int off) { uint16_t v; memcpy(&v, e->cfg + off, 2); return v; }
static int resolution(Elem *e) { int r = e->configured ? cfg16(e, 28) : 0; return r > 0 ? r : e->nres ? (int)e->res[0] : 16; }
static int twos(Elem *e) { return e->configured ? cfg16(e, 26) == 0xC9 : e->cap[15] > 0; }
/* The range the configuration selects: matched against the supported ranges, both as the library encodes
   a double into its 8-byte fixed-point form (truncating, so negative fractions wrap) and as plainly decoded. */
static uint64_t lib_fixed(double a) { int32_t h = (int32_t)a; uint32_t l = (uint32_t)(int64_t)((a - h) * 4294967295.0); return (uint64_t)(uint32_t)h << 32 | l; }
static void range(Elem *e, double *lo, double *hi)
{
    *lo = e->nranges ? e->rmin[0] : -10; *hi = e->nranges ? e->rmax[0] : 10;
    if (!e->configured) return;
    uint64_t cmin, cmax; memcpy(&cmin, e->cfg + 88, 8); memcpy(&cmax, e->cfg + 104, 8);
    for (int i = 0; i < e->nranges; i++)
        if ((lib_fixed(e->rmin[i]) == cmin && lib_fixed(e->rmax[i]) == cmax)
            || (fabs(fixed(e->cfg + 88) - e->rmin[i]) < 1e-6 && fabs(fixed(e->cfg + 104) - e->rmax[i]) < 1e-6)) {
            *lo = e->rmin[i]; *hi = e->rmax[i]; return;
        }
    if (fixed(e->cfg + 104) > fixed(e->cfg + 88)) { *lo = fixed(e->cfg + 88); *hi = fixed(e->cfg + 104); }
}
static int nchannels(Elem *e)
{
    int diff = e->configured && cfg16(e, 24) == 101, n = diff ? e->cap[1] : e->cap[0];
    return n > 0 ? n : e->cap[7];
}
static int32_t volts_to_raw(Elem *e, double v)
{
    double lo, hi; range(e, &lo, &hi);
    int res = resolution(e); double codes = ldexp(1.0, res);
    if (twos(e)) {
        double c = floor((v - (hi + lo) / 2) / (hi - lo) * codes);
        if (c > codes / 2 - 1) c = codes / 2 - 1;
        if (c < -codes / 2) c = -codes / 2;
        return (int32_t)c;
    }
    double c = floor((v - lo) / (hi - lo) * codes);
    if (c > codes - 1) c = codes - 1;
    if (c < 0) c = 0;
    return (int32_t)(uint32_t)c;
}
static double raw_to_volts(Elem *e, int32_t raw)
{
    double lo, hi; range(e, &lo, &hi); int res = resolution(e); double codes = ldexp(1.0, res);
    if (!twos(e)) return lo + (uint32_t)raw * (hi - lo) / codes;
    int64_t s = raw & (int64_t)(codes - 1); if (s >= codes / 2) s -= (int64_t)codes;
    return (hi + lo) / 2 + s * (hi - lo) / codes;
}
static uint32_t port_mask(Elem *e) { int r = resolution(e); return r >= 32 ? 0xFFFFFFFFu : (1u << r) - 1; }

static void dump_outputs(void)
{
    const char *fn = getenv("OLBOARD_OUTPUT");
    FILE *f = fn ? fopen(fn, "w") : NULL;
    if (!f) return;
    for (int i = 0; i < nboards; i++)
        for (int k = 0; k < boards[i].nels; k++) {
            Elem *e = &boards[i].els[k];
            if (e->ss == AO && e->el >= 0)
                for (int c = 0; c < nchannels(e) && c < MAXCH; c++)
                    fprintf(f, "%s AO %d %d %d %.6f%s\n", boards[i].name, e->el, c, e->aoraw[c],
                            e->muted ? 0.0 : raw_to_volts(e, e->aoraw[c]), e->muted ? " muted" : "");
            if (e->ss == DO && e->el >= 0) fprintf(f, "%s DO %d %u\n", boards[i].name, e->el, e->dout);
            for (int c = 0; e->ss == AI && c < e->niepe; c++)   /* channel, coupling, current source, current */
                fprintf(f, "%s AI %d %d IEPE %d %d %.6f\n", boards[i].name, e->el, c, boards[i].coupling[c], boards[i].cursrc[c], e->iepe[c]);
        }
    for (int i = 0; i < nboards; i++)
        for (int k = 0; k < boards[i].nregs; k++)
            fprintf(f, "%s REG 0x%x 0x%x\n", boards[i].name, boards[i].regs[k].key[0], boards[i].regs[k].value);
    fclose(f);
}

/* ---- Mono: waits and event signals on the library's managed handles ---- */
static void *(*m_corlib)(void); static void *(*m_class)(void *, const char *, const char *);
static void *(*m_method)(void *, const char *, int); static void *(*m_invoke)(void *, void *, void **, void **);
static void *(*m_unbox)(void *); static void *(*m_enter)(void **); static void (*m_leave)(void *, void **);
static void *m_wait, *m_set;

static int mono_ready(void)
{
    if (m_wait && m_set) return 1;
    m_corlib = dlsym(RTLD_DEFAULT, "mono_get_corlib"); m_class = dlsym(RTLD_DEFAULT, "mono_class_from_name");
    m_method = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name"); m_invoke = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    m_unbox = dlsym(RTLD_DEFAULT, "mono_object_unbox");
    m_enter = dlsym(RTLD_DEFAULT, "mono_threads_enter_gc_unsafe_region"); m_leave = dlsym(RTLD_DEFAULT, "mono_threads_exit_gc_unsafe_region");
    if (!m_corlib || !m_class || !m_method || !m_invoke || !m_unbox || !m_enter || !m_leave) return 0;
    void *img = m_corlib();
    m_wait = m_method(m_class(img, "System.Threading", "WaitHandle"), "Wait_internal", 4);
    m_set = m_method(m_class(img, "System.Threading", "NativeEventCalls"), "SetEvent_internal", 1);
    return m_wait && m_set;
}
/* WaitHandle.Wait_internal(IntPtr* handles, int count, bool waitAll, int ms): index, or 258 on timeout. */
static uint32_t mono_wait(void **hs, int n, int all, int ms)
{
    if (!mono_ready() || n <= 0) return 0xFFFFFFFFu;
    for (int i = 0; i < n; i++) if (!hs[i] || get_handle(hs[i], -1)) return 0xFFFFFFFFu;   /* only Mono's own handles */
    void *sd, *cookie = m_enter(&sd), *exc = NULL;
    unsigned char a = (unsigned char)(all != 0);
    void *params[4] = { (void *)hs, &n, &a, &ms };
    void *r = m_invoke(m_wait, NULL, params, &exc);
    uint32_t v = (exc || !r) ? 0xFFFFFFFFu : *(uint32_t *)m_unbox(r);
    m_leave(cookie, &sd);
    return v;
}
static void mono_set(void *h)
{
    if (!h || get_handle(h, -1) || !mono_ready()) return;
    void *sd, *cookie = m_enter(&sd), *exc = NULL, *params[1] = { &h };
    m_invoke(m_set, NULL, params, &exc);
    m_leave(cookie, &sd);
}

/* ---- pended requests: completed when due by whichever managed thread next enters ---- */
/* A due driver-event request gets its message {message, data} written at +16 of its buffer. */
typedef struct { unsigned char *ovl, *buf; Elem *e; double due; uint32_t status, bytes, msg, data; } Pending;
static Pending pend[256]; static int npend;
#define OVL_EVENT(o) (*(void **)((o) + 24))

static void complete(unsigned char *ovl, uint32_t status, uint32_t bytes, void **sig, int *nsig)
{
    uint64_t st = status, by = bytes;
    memcpy(ovl, &st, 8); memcpy(ovl + 8, &by, 8);
    if (OVL_EVENT(ovl)) sig[(*nsig)++] = OVL_EVENT(ovl);
}
/* Call with the lock held; signals are sent after it is released. */
static int take_due(Elem *cancel_for, void **sig)
{
    int nsig = 0; double t = now();
    for (int i = 0; i < npend; ) {
        Pending *p = &pend[i];
        if (p->due <= t || (cancel_for && p->e == cancel_for)) {
            if (p->due <= t && p->buf) { memcpy(p->buf + 16, &p->msg, 4); memcpy(p->buf + 20, &p->data, 4); }
            complete(p->ovl, p->due <= t ? p->status : 0xC0000120u /* STATUS_CANCELLED */, p->bytes, sig, &nsig);
            pend[i] = pend[--npend];
        } else i++;
    }
    return nsig;
}

/* ---- streaming: samples made from the inputs at the configured clock, driver messages for the pended
   event request (DATA_READY 0 with the bytes held or the room, the DT_* codes) ---- */
enum { MSG_DATA_READY = 0, MSG_PRE_TRIGGER = 4, MSG_EVENT_DONE = 5, MSG_BUFFER_REUSED = 6, MSG_EVENT_DATA = 7, MSG_IO_COMPLETE = 8 };
static float float_value(Elem *e, int ch);
static Board *board_of_elem(Elem *e) { for (int i = 0; i < nboards; i++) if (e >= boards[i].els && e < boards[i].els + boards[i].nels) return &boards[i]; return NULL; }
static int list_len(Elem *e) { int n = cfg16(e, 20); return n > 0 && n <= 256 ? n : 1; }
static int list_ch(Elem *e, long long k) { int16_t c; memcpy(&c, e->cfg + CFG_SIZE + 24 * (k % list_len(e)), 2); return c >= 0 && c < MAXCH ? c : 0; }
static double list_gain(Elem *e, long long k) { double g = fixed(e->cfg + CFG_SIZE + 24 * (k % list_len(e)) + 8); return g > 0 ? g : 1; }
static int sample_size(Elem *e) { return resolution(e) > 16 ? 4 : 2; }
static double run_freq(Elem *e) { double f = fixed(e->cfg + 56); return f > 0 ? f : e->clock[0] > 0 ? e->clock[0] : 1000; }
static int streams_in(Elem *e) { return e->ss == AI; }
static int streams_out(Elem *e) { return e->ss == AO || e->ss == DO; }
static long long fifo_samples(Elem *e) { return e->cap[86] > 0 ? e->cap[86] : 4096; }
static double volts_at(Elem *e, int ch, long long scan) { return e->volts[ch] + e->ramp[ch] * (double)scan; }

/* Input sample k of the run: the channel-list entry k mod the list length, at its gain; floats on
   inputs that return floats. */
static void make_sample(Elem *e, long long k, unsigned char *dst, int size)
{
    int ch = list_ch(e, k);
    if (flag(e, 13)) { float v = float_value(e, ch); memcpy(dst, &v, 4); return; }
    int32_t raw = volts_to_raw(e, volts_at(e, ch, k / list_len(e)) * list_gain(e, k));
    for (int i = 0; i < e->nmap; i++)   /* a tachometer channel of the input: the period in counts of its clock */
        if (e->map[i][0] == TACH && e->map[i][3] == ch) {
            Elem *t = find_elem(board_of_elem(e), TACH, e->map[i][1]);
            raw = t && t->rate > 0 ? (int32_t)llround(t->clock[6] / t->rate) : 0;
        }
    if (size == 2) { uint16_t r = (uint16_t)raw; memcpy(dst, &r, 2); } else memcpy(dst, &raw, 4);
}
/* Output samples taken from the library's buffers are appended to the file named by OLBOARD_STREAM. */
static void record_output(Elem *e, const unsigned char *src, long long n, int size)
{
    const char *fn = getenv("OLBOARD_STREAM"); Board *b = board_of_elem(e);
    FILE *f = fn && b ? fopen(fn, "a") : NULL;
    if (!f) return;
    for (long long i = 0; i < n; i++) {
        int32_t raw; uint16_t w;
        if (size == 2) { memcpy(&w, src + i * 2, 2); raw = twos(e) ? (int16_t)w : w; } else memcpy(&raw, src + i * 4, 4);
        fprintf(f, "%s %s %d %d %d %.6f\n", b->name, type_names[e->ss], e->el, list_ch(e, e->written + i), raw, raw_to_volts(e, raw));
    }
    fclose(f);
}
static void queue_msg(Elem *e, uint32_t msg, uint32_t data) { if (e->nmq < 64) { e->mq[e->nmq][0] = msg; e->mq[e->nmq++][1] = data; } }

/* Multi-record acquisition: a record is the multiscan count of scans (one scan without it). Each trigger of the data
   file that comes once the last record and the retrigger delay are over takes one record, the trigger delay later,
   until the records asked for are taken; returns the samples the records hold at clock sample s. */
static long long record_len(Elem *e) { return (cfg16(e, 72) > 0 ? cfg16(e, 72) : 1) * (long long)list_len(e); }
static long long records(Elem *e, long long s)
{
    int32_t want, delay, retrig; long long n = list_len(e), len = record_len(e), made = 0, free_at = 0;
    memcpy(&want, e->cfgex + 59, 4); memcpy(&delay, e->cfgex + 63, 4); memcpy(&retrig, e->cfgex + 67, 4);
    e->nrec = 0;
    for (int i = 0; i < e->ntrig && e->nrec < want; i++) {
        long long at = (long long)floor(e->trig[i] * run_freq(e) / n) * n, k = s - (at + delay);   /* the scan it comes in */
        if (at > s) break;
        if (at < free_at) continue;
        e->rec_at[e->nrec++] = at;
        free_at = at + delay + len > at + retrig ? at + delay + len : at + retrig;
        made += k < 0 ? 0 : k > len ? len : k;
    }
    return made;
}

/* A run starts (START, or SIMULSTART after PRESTART): the reference trigger, when one is configured,
   sets where the input ends: the scans before the trigger and the post-trigger scan count. */
static void begin_stream(Elem *e)
{
    e->made = e->taken = 0; e->reported = 0; e->last_ready = 0; e->limit = e->pretrig = -1;
    e->toggles = e->beats = 0; e->nmq = 0; e->ended = e->pre_sent = 0; e->nrec = 0;
    for (int i = 0; i < e->ninject; i++) e->inject[i].sent = 0;
    uint16_t type, src; double level; int32_t post, want; long long trig = -1; int n = list_len(e);
    memcpy(&type, e->cfgex + 30, 2); memcpy(&src, e->cfgex + 32, 2); memcpy(&level, e->cfgex + 34, 8); memcpy(&post, e->cfgex + 42, 4);
    memcpy(&want, e->cfgex + 59, 4);
    if (streams_in(e) && e->cfgex[58]) { e->limit = want * record_len(e); return; }   /* multi-record: the records end the run */
    if (!streams_in(e) || type == 0 || type == 0x12C) return;
    if (type == 0x4B0 || type == 0x4B1) {          /* threshold: the first scan at or beyond the level */
        int ch = src < MAXCH ? src : 0; double v = e->volts[ch], r = e->ramp[ch], d = type == 0x4B0 ? level - v : v - level;
        if (d <= 0) trig = 0;
        else if ((type == 0x4B0 ? r : -r) > 0) trig = (long long)ceil(d / fabs(r));
    } else if (e->ntrig) trig = (long long)floor(e->trig[0] * run_freq(e) / n);
    if (trig < 0) return;
    int flow = cfg16(e, 32);   /* pre-trigger flows end the first part at the trigger; ContinuousPreTrigger stops there */
    e->limit = (trig + (flow == 804 || post < 0 ? 0 : post)) * n;
    if (flow == 804 || flow == 805) e->pretrig = trig * n;
}
/* The input samples the driver hands out: the pre-trigger part is told apart by its own message first. */
static long long visible(Elem *e) { return e->pretrig >= 0 && e->pre_sent < 2 && e->made > e->pretrig ? e->pretrig : e->made; }
static void end_stream(Elem *e) { e->nmq = 0; e->written = 0; e->reported = 0; e->made = e->taken; }

/* Called with the lock held by every managed thread that enters: moves the running elements on to now. */
static void advance(Elem *e)
{
    if (!e->running) return;
    double t = now() - e->t0;
    for (int i = 0; i < e->ninject; i++)
        if (!e->inject[i].sent && t >= e->inject[i].at) { e->inject[i].sent = 1; queue_msg(e, e->inject[i].msg, e->inject[i].data); }
    if (e->ss == DI && e->toggle_hz > 0) {          /* edges of the input: interrupt on change of the masked bits */
        Board *b = board_of_elem(e); uint32_t ioc = 0xFFFFFFFFu;
        for (int i = 0; b && i < b->nregs; i++) if (b->regs[i].key[0] == 0x4000) ioc = b->regs[i].value;
        long long n = (long long)floor(t * e->toggle_hz);
        for (; e->toggles < n; e->toggles++) { e->input ^= e->toggle_mask; if (e->toggle_mask & ioc) queue_msg(e, MSG_EVENT_DATA, e->input & port_mask(e)); }
    }
    if (e->ss == CT && e->rate > 0) {               /* one-shot and measure once, their repeating forms at each edge */
        int mode = cfg16(e, 294), once = mode == 0x2BE || mode == 0x2C1;
        double clk = fixed(e->cfg + 56) > 0 ? fixed(e->cfg + 56) : e->clock[6];
        long long n = (long long)floor(t * e->rate);
        if (once && n > 1) n = 1;
        for (; e->beats < n; e->beats++)
            if (mode == 0x2BE || mode == 0x2BF) queue_msg(e, MSG_EVENT_DONE, (uint32_t)(e->beats + 1));
            else if (mode == 0x2C1 || mode == 0x2C2) queue_msg(e, MSG_EVENT_DATA, (uint32_t)llround(clk / e->rate));
    }
    if (streams_in(e)) {
        long long s = (long long)floor(t * run_freq(e)), n = list_len(e);
        if (e->cfgex[58]) s = records(e, s);
        else if (e->cfg[18]) {                       /* triggered scan: the multiscan count at each retrigger */
            double rf = fixed(e->cfg + 80); int count = cfg16(e, 72) > 0 ? cfg16(e, 72) : 1;
            long long bursts = rf > 0 ? (long long)floor(t * rf) + 1 : 1;
            if (s > bursts * count * n) s = bursts * count * n;
        }
        if (e->limit >= 0 && s > e->limit) s = e->limit;
        if (s > e->made) e->made = s;
        if (e->pretrig >= 0 && !e->pre_sent && e->made >= e->pretrig) { e->pre_sent = 1; queue_msg(e, MSG_PRE_TRIGGER, 0); }
    }
    for (; e->nreuse && floor(t * run_freq(e)) >= e->reuse[0]; memmove(e->reuse, e->reuse + 1, sizeof e->reuse[0] * --e->nreuse))
        queue_msg(e, MSG_BUFFER_REUSED, 0);
    if (streams_out(e) && !e->ended && floor(t * run_freq(e)) >= e->written) {
        e->ended = 1; e->running = 0;               /* every sample taken has been played out */
        queue_msg(e, MSG_IO_COMPLETE, (uint32_t)e->written);
        e->written = 0;                             /* the next run's preload, written before its START, counts anew */
    }
}
/* The message for an element's pended event request, if it has one now. */
static int next_message(Elem *e, uint32_t *msg, uint32_t *data)
{
    double t = now();
    if (e->nmq) {
        *msg = e->mq[0][0]; *data = e->mq[0][1];
        if (*msg == MSG_PRE_TRIGGER) { e->pre_sent = 2; *data = (uint32_t)((e->pretrig - e->taken) * sample_size(e)); }
        memmove(e->mq[0], e->mq[1], sizeof e->mq[0] * --e->nmq);
        return 1;
    }
    if (!e->running && !(streams_in(e) && e->taken < e->made)) return 0;
    if (streams_in(e)) {
        uint32_t held = (uint32_t)((visible(e) - e->taken) * sample_size(e));
        if (held > e->reported && t - e->last_ready >= 0.005) { *msg = MSG_DATA_READY; *data = e->reported = held; e->last_ready = t; return 1; }
        if (e->limit >= 0 && e->made >= e->limit && !e->ended && held <= e->reported) {
            e->ended = 1; e->running = 0; *msg = MSG_IO_COMPLETE; *data = (uint32_t)e->made; return 1;
        }
    }
    if (streams_out(e) && e->running) {
        long long played = (long long)floor((t - e->t0) * run_freq(e));
        uint32_t room = (uint32_t)((fifo_samples(e) - (e->written - (played < e->written ? played : e->written))) * sample_size(e));
        if (room > e->reported && t - e->last_ready >= 0.005) { *msg = MSG_DATA_READY; *data = e->reported = room; e->last_ready = t; return 1; }
    }
    return 0;
}
static void stream_step(void)
{
    for (int i = 0; i < nboards; i++) for (int k = 0; k < boards[i].nels; k++) advance(&boards[i].els[k]);
    for (int i = 0; i < npend; i++)
        if (pend[i].buf && pend[i].due == NEVER && next_message(pend[i].e, &pend[i].msg, &pend[i].data)) pend[i].due = 0;
}

static void enter(void)
{
    void *sig[256]; int n;
    pthread_mutex_lock(&lock); load(); stream_step(); n = take_due(NULL, sig); pthread_mutex_unlock(&lock);
    for (int i = 0; i < n; i++) mono_set(sig[i]);
}
static void cancel_pending(Elem *e)   /* lock held on entry, released on return */
{
    void *sig[256]; int n = take_due(e, sig);
    pthread_mutex_unlock(&lock);
    for (int i = 0; i < n; i++) mono_set(sig[i]);
}

static uint32_t wait_handles(void **hs, uint32_t n, int all, uint32_t ms)
{
    double end = ms == 0xFFFFFFFFu ? NEVER : now() + ms / 1000.0;
    for (;;) {
        enter();
        double left = end - now();
        int slice = left >= 0.010 ? 10 : left > 0 ? (int)(left * 1000) : 0;
        uint32_t r = mono_wait(hs, (int)n, all, slice);
        if (r != 258 || now() >= end) { errno = r == 0xFFFFFFFFu ? E_HANDLE : 0; return r; }
    }
}

/* ================= kernel32 ================= */
EXPORT uint32_t WaitForSingleObject(void *h, int ms) { return wait_handles(&h, 1, 0, (uint32_t)ms); }
EXPORT uint32_t WaitForMultipleObjectsEx(uint32_t n, void **hs, BOOL all, uint32_t ms, BOOL alertable)
{
    (void)alertable;
    return wait_handles(hs, n, all, ms);
}

EXPORT void *CreateFile(const char *name, uint32_t access, uint32_t share, void *sec, uint32_t disp, uint32_t flags, void *tmpl)
{
    (void)access; (void)share; (void)sec; (void)disp; (void)flags; (void)tmpl;
    enter();
    pthread_mutex_lock(&lock);
    void *h = NULL; int err = E_NOFILE;
    for (int i = 0; name && i < nboards; i++) {
        Board *b = &boards[i]; size_t n = strlen(b->path);
        if (strncmp(name, b->path, n)) continue;
        const char *sep = token(546), *rest = name + n;
        if (!*rest) { h = new_handle(H_BOARD, b, NULL); break; }   /* the board itself: any number of opens */
        if (strncmp(rest, sep, strlen(sep))) break;
        rest += strlen(sep);
        for (int t = 0; t < NTYPES && !h && err == E_NOFILE; t++) {
            size_t m = strlen(path_pieces[t]);
            if (t == QD || strncmp(rest, path_pieces[t], m) || rest[m] != '_') continue;
            char *end; long el = strtol(rest + m + 1, &end, 10);
            Elem *e = *end ? NULL : find_elem(b, t, (int)el);
            if (!e || el < 0) continue;
            if (e->open) err = E_SHARING; else { e->open = 1; h = new_handle(H_ELEM, b, e); }
        }
        break;
    }
    pthread_mutex_unlock(&lock);
    errno = h ? 0 : err;
    return h ? h : (void *)(intptr_t)-1;
}

EXPORT BOOL CloseHandle(void *h)
{
    enter();
    pthread_mutex_lock(&lock);
    Handle *p = get_handle(h, -1);
    if (!p) { pthread_mutex_unlock(&lock); errno = E_HANDLE; return 0; }
    Elem *e = p->kind == H_ELEM ? p->e : NULL;
    if (e) { e->open = 0; e->running = 0; e->configured = 0; }
    p->kind = H_FREE;
    cancel_pending(e);
    errno = 0;
    return 1;
}

EXPORT BOOL GetOverlappedResult(void *h, unsigned char *ovl, uint32_t *bytes, BOOL wait)
{
    (void)h;
    if (!ovl) { errno = E_PARAM; return 0; }
    for (;;) {
        enter();
        pthread_mutex_lock(&lock);
        uint64_t st, by; memcpy(&st, ovl, 8); memcpy(&by, ovl + 8, 8);
        pthread_mutex_unlock(&lock);
        if (st != 0x103) {
            if (bytes) *bytes = (uint32_t)by;
            errno = st == 0 ? 0 : st == 0xC0000120u ? E_ABORTED : E_FUNC;
            return st == 0;
        }
        if (!wait) { errno = E_INCOMPLETE; return 0; }
        void *ev = OVL_EVENT(ovl);
        if (ev) mono_wait(&ev, 1, 0, 10); else { struct timespec t = { 0, 2000000 }; nanosleep(&t, NULL); }
    }
}

/* ---- board library, reached through LoadLibrary/GetProcAddress ---- */
static int32_t lib_board_name(uint32_t type, const char *name, const char **model, uint32_t **counts)
{
    enter(); pthread_mutex_lock(&lock);
    Board *b = board_by_type(type, name);
    static uint32_t none[8];
    *model = b ? b->model : ""; *counts = b ? b->counts : none;
    pthread_mutex_unlock(&lock);
    return b != NULL;
}
static unsigned char lib_value(int kind, uint32_t type, int ss, uint32_t el, int ch, int cmd, void *out, int *n, void **arr)
{
    enter(); pthread_mutex_lock(&lock);
    Val *v = find_val(find_elem(board_by_type(type, NULL), ss, (int)el), kind, ch, cmd);
    if (v) {
        if (kind == V_BOOL || kind == V_CHBOOL) *(int32_t *)out = v->n && v->i[0];
        else if (kind == V_INT) *(int32_t *)out = v->n ? v->i[0] : 0;
        else if (kind == V_DBL) *(double *)out = v->n ? v->d[0] : 0;
        else { *n = v->n; *arr = kind == V_BOOLS ? (void *)v->b : kind == V_DBLS ? (void *)v->d : (void *)v->i; }
    }
    pthread_mutex_unlock(&lock);
    return v != NULL;
}
static unsigned char lib_get_bool(uint32_t t, int ss, uint32_t el, int cmd, int32_t *v) { return lib_value(V_BOOL, t, ss, el, -1, cmd, v, NULL, NULL); }
static unsigned char lib_get_ch_bool(uint32_t t, int ss, uint32_t el, uint32_t ch, int cmd, int32_t *v) { return lib_value(V_CHBOOL, t, ss, el, (int)ch, cmd, v, NULL, NULL); }
static unsigned char lib_get_double(uint32_t t, int ss, uint32_t el, int cmd, double *v) { return lib_value(V_DBL, t, ss, el, -1, cmd, v, NULL, NULL); }
static unsigned char lib_get_int(uint32_t t, int ss, uint32_t el, int cmd, int32_t *v) { return lib_value(V_INT, t, ss, el, -1, cmd, v, NULL, NULL); }
static unsigned char lib_get_bools(uint32_t t, int ss, uint32_t el, int cmd, int *n, void **d) { return lib_value(V_BOOLS, t, ss, el, -1, cmd, NULL, n, d); }
static unsigned char lib_get_doubles(uint32_t t, int ss, uint32_t el, int cmd, int *n, void **d) { return lib_value(V_DBLS, t, ss, el, -1, cmd, NULL, n, d); }
static unsigned char lib_get_ints(uint32_t t, int ss, uint32_t el, int cmd, int *n, void **d) { return lib_value(V_INTS, t, ss, el, -1, cmd, NULL, n, d); }
static unsigned char lib_get_ch_ints(uint32_t t, int ss, uint32_t el, uint32_t ch, int cmd, int *n, void **d) { return lib_value(V_CHINTS, t, ss, el, (int)ch, cmd, NULL, n, d); }
static int lib_channel_map(uint32_t t, const char *name, int ss, uint32_t el, void *out)
{
    enter(); pthread_mutex_lock(&lock);
    Elem *e = find_elem(board_by_type(t, name), ss, (int)el);
    int ok = e && e->nmap > 0;
    if (ok) { int32_t n = e->nmap; void *p = e->map; memcpy(out, &n, 4); memcpy((char *)out + 8, &p, 8); }
    pthread_mutex_unlock(&lock);
    return ok;
}
static int lib_personality(uint32_t t, const char *name, int ss, uint32_t el, void **slots)
{
    static int32_t nocaps[128]; static double noclock[7];
    enter(); pthread_mutex_lock(&lock);
    Elem *e = find_elem(board_by_type(t, name), ss, (int)el);
    slots[0] = e ? e->gains : NULL; slots[1] = e ? &e->rminp : NULL; slots[2] = e ? &e->rmaxp : NULL; slots[3] = NULL;
    slots[4] = e ? e->res : NULL; slots[5] = e ? e->cap : nocaps; slots[6] = e ? e->clock : noclock;
    pthread_mutex_unlock(&lock);
    return e != NULL;
}

static const struct { int id64, id32; void *fn; } exports_table[] = {
    { 6633, 7038, (void *)lib_board_name }, { 6664, 7077, (void *)lib_get_bool }, { 6701, 7122, (void *)lib_get_double },
    { 6736, 7165, (void *)lib_get_int }, { 6765, 7202, (void *)lib_get_bools }, { 6804, 7249, (void *)lib_get_doubles },
    { 6841, 7294, (void *)lib_get_ints }, { 6872, 7333, (void *)lib_channel_map }, { 6907, 7376, (void *)lib_personality },
    { 6942, 7419, (void *)lib_get_ch_ints }, { 6987, 7472, (void *)lib_get_ch_bool } };

/* The board library is this library: one module handle for every driver's library name. */
static void *lib_handle;
EXPORT void *LoadLibrary(const char *name)
{
    enter(); pthread_mutex_lock(&lock);
    int known = 0;
    for (int i = 0; name && i < nboards; i++)
        if (*boards[i].driver && !strncasecmp(name, boards[i].driver, strlen(boards[i].driver))) known = 1;
    if (known && !lib_handle) lib_handle = new_handle(H_LIB, NULL, NULL);
    void *h = known ? lib_handle : NULL;
    pthread_mutex_unlock(&lock);
    errno = h ? 0 : E_MOD;
    return h;
}
EXPORT void *GetProcAddress(void *lib, const char *proc)
{
    enter();
    if (!get_handle(lib, H_LIB) || !proc) { errno = E_PROC; return NULL; }
    for (size_t i = 0; i < sizeof exports_table / sizeof exports_table[0]; i++)
        if (!strcmp(proc, token(exports_table[i].id64)) || !strcmp(proc, token(exports_table[i].id32))) { errno = 0; return exports_table[i].fn; }
    errno = E_PROC;
    return NULL;
}
EXPORT BOOL FreeLibrary(void *lib)
{
    enter();
    errno = get_handle(lib, H_LIB) ? 0 : E_HANDLE;
    return errno == 0;
}

/* ---- driver requests ---- */
static double edges(Elem *e) { return e->running ? floor(e->rate * (now() - e->t0) + e->step * e->reads) : e->frozen; }

static int temperature_config(Elem *e, unsigned char *buf, int size)
{
    if (!flag(e, 5) && !flag(e, 19) && !flag(e, 46) && !flag(e, 20) && !flag(e, 47)) return OL_NOT_SUPPORTED;
    int32_t doread, n; memcpy(&doread, buf + 24, 4); memcpy(&n, buf + 416, 4);
    if (n < 0 || n > MAXCH || 424 + n * 56 > size) n = (size - 424) / 56 < 0 ? 0 : (size - 424) / 56;
    if (n > MAXCH) n = MAXCH;
    if (doread) {
        memcpy(buf + 28, e->therm, 96 * 4);
        for (int i = 0; i < n; i++) memcpy(buf + 424 + i * 56, e->sensors[i], 56);
    } else {
        memcpy(e->therm, buf + 28, 96 * 4);
        for (int i = 0; i < n; i++) memcpy(e->sensors[i], buf + 424 + i * 56, 56);
        e->nsensors = n;
    }
    return OL_OK;
}
/* What a float read returns for a channel: on multi-sensor inputs the sensor type set for the channel
   decides, elsewhere the thermocouple type (or an input that only takes RTDs or thermistors). */
static float float_value(Elem *e, int ch)
{
    int32_t io = 0; if (ch < e->nsensors) memcpy(&io, e->sensors[ch], 4);
    int tc = e->therm[ch] > 0x5DC && e->therm[ch] <= 0x5E4;        /* a ThermocoupleType other than None */
    if (flag(e, 50)) {
        if (io == 9 || io == 13 || (io == 8 && tc)) return (float)e->temp[ch];   /* RTD, thermistor, thermocouple */
        if (io == 14) return (float)e->ohms[ch];
        if (io == 7) return (float)e->amps[ch];
        return (float)e->volts[ch];
    }
    if (tc || (!flag(e, 5) && (flag(e, 19) || flag(e, 46)))) return (float)e->temp[ch];
    return (float)e->volts[ch];
}
static int gain_ok(Elem *e, double g) { for (int i = 0; i < e->ngains; i++) if (fabs(e->gains[i] - g) < 1e-6) return 1; return e->ngains == 0; }

static int element_request(Elem *e, uint32_t code, unsigned char *buf, int size, unsigned char *ovl, unsigned char *out, int outsize, int *nret)
{
    int32_t ch; memcpy(&ch, buf + 16, 4);
    int n = nchannels(e); if (n > MAXCH) n = MAXCH;
    int analog_in = e->ss == AI;
    switch (code) {
    case IO_CONFIG: {
        int flow = size >= 34 ? (buf[32] | buf[33] << 8) : 0;
        if ((flow == 801 && !e->cap[36]) || (flow == 800 && !e->cap[35])) return OL_INVALID_DATAFLOW;
        memset(e->cfg, 0, sizeof e->cfg);
        memcpy(e->cfg, buf, size < (int)sizeof e->cfg ? size : (int)sizeof e->cfg);
        unsigned char *ex = NULL; if (size >= 344) memcpy(&ex, buf + 336, sizeof ex);   /* pDeviceConfigEx */
        memset(e->cfgex, 0, sizeof e->cfgex); if (ex) memcpy(e->cfgex, ex, 71);
        e->configured = 1; end_stream(e);
        return OL_OK;
    }
    case IO_GETSINGLEVALUE:
        if (e->ss == DI) { int32_t v = (int32_t)(e->input & port_mask(e)); memcpy(buf + 20, &v, 4); return OL_OK; }
        if (e->ss == DO) { memcpy(buf + 20, &e->dout, 4); return OL_OK; }
        if (!analog_in && e->ss != AO) return OL_NOT_SUPPORTED;
        if (ch < 0 || ch >= n) return OL_INVALID_CHANNEL;
        if (e->ss == AO) { memcpy(buf + 20, &e->aoraw[ch], 4); return OL_OK; }
        if (!gain_ok(e, fixed(buf + 24))) return OL_INVALID_GAIN;
        { int32_t v = volts_to_raw(e, e->volts[ch] * fixed(buf + 24)); memcpy(buf + 20, &v, 4); }
        return OL_OK;
    case IO_GETSINGLEVALUES:
        if (!analog_in) return OL_NOT_SUPPORTED;
        if (!gain_ok(e, fixed(buf + 16))) return OL_INVALID_GAIN;
        for (int c = 0; c < n && 24 + 4 * c + 4 <= size; c++) { int32_t v = volts_to_raw(e, e->volts[c] * fixed(buf + 16)); memcpy(buf + 24 + 4 * c, &v, 4); }
        return OL_OK;
    case IO_GETSINGLEFLOAT: case IO_GETCJCVOLTAGE:
        if (!analog_in || !flag(e, 13) || (code == IO_GETCJCVOLTAGE && !flag(e, 5))) return OL_NOT_SUPPORTED;
        if (ch < 0 || ch >= n) return OL_INVALID_CHANNEL;
        { float v = code == IO_GETCJCVOLTAGE ? (float)e->cjc[ch] : float_value(e, ch); memcpy(buf + 20, &v, 4); }
        return OL_OK;
    case IO_GETSINGLEFLOATS: case IO_GETCJCVOLTAGES:
        if (!analog_in || !flag(e, 13) || (code == IO_GETCJCVOLTAGES && !flag(e, 5))) return OL_NOT_SUPPORTED;
        for (int c = 0; c < n && 24 + 4 * c + 4 <= size; c++) { float v = code == IO_GETCJCVOLTAGES ? (float)e->cjc[c] : float_value(e, c); memcpy(buf + 24 + 4 * c, &v, 4); }
        return OL_OK;
    case IO_SETSINGLEVALUE:
        if (e->ss == DO) { memcpy(&e->dout, buf + 20, 4); e->dout &= port_mask(e); dump_outputs(); return OL_OK; }
        if (e->ss != AO) return OL_NOT_SUPPORTED;
        if (ch < 0 || ch >= n) return OL_INVALID_CHANNEL;
        memcpy(&e->aoraw[ch], buf + 20, 4); dump_outputs();
        return OL_OK;
    case IO_SETSINGLEVALUES:
        if (e->ss != AO || !flag(e, 15)) return OL_NOT_SUPPORTED;
        for (int c = 0; c < n && 24 + 4 * c + 4 <= size; c++) { int32_t v; memcpy(&v, buf + 24 + 4 * c, 4); if (v != UNSET_RAW) e->aoraw[c] = v; }
        dump_outputs();
        return OL_OK;
    case IO_MUTE: case IO_UNMUTE:
        if (e->ss != AO || !flag(e, 23)) return OL_NOT_SUPPORTED;   /* ChannelIndex 23: can mute */
        e->muted = code == IO_MUTE; dump_outputs();
        return OL_OK;
    case IO_CONFIG_THERM: return analog_in ? temperature_config(e, buf, size) : OL_NOT_SUPPORTED;
    case IO_IEPECONFIG: {   /* count @16, entries {coupling, current source, current} of 56 bytes from @24; the board keeps them per channel */
        if (!analog_in || !flag(e, 52)) return OL_NOT_SUPPORTED;
        Board *b = board_of_elem(e); int32_t k; memcpy(&k, buf + 16, 4);
        for (e->niepe = 0; b && e->niepe < k && e->niepe < MAXCH && 24 + 56 * (e->niepe + 1) <= size; e->niepe++) {
            unsigned char *p = buf + 24 + 56 * e->niepe;
            b->coupling[e->niepe] = p[0]; b->cursrc[e->niepe] = p[4]; memcpy(&e->iepe[e->niepe], p + 8, 8);
        }
        dump_outputs();
        return OL_OK;
    }
    case IO_AUTOCAL: return analog_in && flag(e, 18) ? OL_OK : OL_NOT_SUPPORTED;
    case IO_READEVENTS: {
        uint32_t count;
        if (e->ss == TACH) { double base = e->clock[6]; count = e->rate > 0 ? (uint32_t)llround(base / e->rate) : 0; }
        else if (e->ss == QD) count = (uint32_t)(int64_t)(edges(e) * (e->cfg[285] ? 4 : 1));
        else if (e->ss == CT) {
            int mode = cfg16(e, 294);
            if (mode == 0x2BC || mode == 0x2C0 || !e->configured) count = (uint32_t)(int64_t)edges(e);
            else if (mode == 0x2C1 || mode == 0x2C2) {
                double clk = fixed(e->cfg + 56) > 0 ? fixed(e->cfg + 56) : e->clock[6];
                count = e->rate > 0 ? (uint32_t)llround(clk / e->rate) : 0;
            } else return OL_WRONG_COUNTER_MODE;
        } else return OL_NOT_SUPPORTED;
        if (e->running) e->reads++;
        memcpy(buf + 16, &count, 4);
        return OL_OK;
    }
    case IO_SIMULSTART:   /* the simultaneous start of a prestarted element */
        if (!e->cap[35]) return OL_NOT_SUPPORTED;
        /* fall through */
    case IO_START:
        e->running = 1; e->t0 = now(); e->reads = 0; e->frozen = 0;
        begin_stream(e);
        return OL_OK;
    case IO_STOP: case IO_ABORT: case IO_RESET:
        if (e->running) e->frozen = edges(e);
        e->running = 0; end_stream(e);
        if (code == IO_RESET) e->configured = 0;
        return OL_OK;
    case IO_PRESTART: case IO_PAUSE: case IO_CONTINUE:
        return e->cap[35] ? OL_OK : OL_NOT_SUPPORTED;
    case IO_READBUF: {    /* input samples the driver holds, up to the size asked for; the bytes moved go back */
        if (!streams_in(e) || !out) return OL_NOT_SUPPORTED;
        int ss = sample_size(e); long long k = outsize / ss, held = visible(e) - e->taken;
        if (k > held) k = held;
        for (long long i = 0; i < k; i++) make_sample(e, e->taken + i, out + i * ss, ss);
        e->taken += k; *nret = (int)(k * ss);
        e->reported = (uint32_t)((visible(e) - e->taken) * ss);
        return OL_OK;
    }
    case IO_WRITEBUF: {   /* output samples taken into the FIFO as far as it has room */
        if (!streams_out(e) || !out) return OL_NOT_SUPPORTED;
        int ss = sample_size(e); long long k = outsize / ss;
        /* Single wrap: a write that does not go on from the last one starts a buffer; one at a start written
           before gives that buffer again, which is reused when its first sample plays. */
        if (e->written == 0) e->nwrap = e->nreuse = 0;
        if (cfg16(e, 30) == 0x3EA && (e->written == 0 || out != e->write_end)) {
            int seen = 0;
            for (int i = 0; i < e->nwrap; i++) seen |= e->wrap_at[i] == out;
            if (seen && e->nreuse < 16) e->reuse[e->nreuse++] = e->written;
            else if (!seen && e->nwrap < 8) e->wrap_at[e->nwrap++] = out;
        }
        long long played = e->running ? (long long)floor((now() - e->t0) * run_freq(e)) : 0;
        long long room = fifo_samples(e) - (e->written - (played < e->written ? played : e->written));
        if (k > room) k = room;
        if (k < 0) k = 0;
        record_output(e, out, k, ss);
        e->written += k; *nret = (int)(k * ss); e->write_end = out + k * ss;
        e->reported = (uint32_t)((room - k) * ss);
        return OL_OK;
    }
    case IO_FLUSHINPROCESS: {   /* copies the latest whole scans the driver holds, which stay held */
        if (!streams_in(e) || !out) return OL_NOT_SUPPORTED;
        int ss = sample_size(e), nl = list_len(e);
        long long end = visible(e) - visible(e) % nl, k = outsize / ss;
        if (k > end - e->taken) k = end - e->taken;
        if (k < 0) k = 0;
        k -= k % nl;
        for (long long i = 0; i < k; i++) make_sample(e, end - k + i, out + i * ss, ss);
        *nret = (int)(k * ss);
        return OL_OK;
    }
    case IO_PEND_EVENT:   /* a driver message request: stays pending until the element is closed */
        if (!ovl || npend >= 256) return OL_NOT_SUPPORTED;
        pend[npend++] = (Pending){ ovl, buf, e, NEVER, 0, 0, 0, 0 };
        return -1;
    default:
        return OL_NOT_SUPPORTED;
    }
}

/* Board-level requests. Returns the driver status, or -2 for a Win32 failure (E_NOTSUP). */
static int board_request(Board *b, uint32_t code, unsigned char *buf, int size, int *ret)
{
    uint32_t key[3]; memcpy(key, buf + 16, 12);
    switch (code) {
    case IO_GET_HW_INFO: memcpy(buf + 16, b->hwinfo, 148); return OL_OK;
    case IO_SET_HW_INFO: memcpy(b->hwinfo, buf + 16, 148); return OL_OK;
    case IO_READREG: case IO_WRITEREG: case IO_READ_CAL_POT: case IO_WRITE_CAL_POT: {
        int pot = code == IO_READ_CAL_POT || code == IO_WRITE_CAL_POT, write = code == IO_WRITEREG || code == IO_WRITE_CAL_POT;
        Reg **list = pot ? &b->pots : &b->regs; int *n = pot ? &b->npots : &b->nregs;
        uint32_t k[3] = { key[0], pot ? key[1] : 0, pot ? key[2] : 0 }, data; memcpy(&data, buf + (pot ? 28 : 20), 4);
        uint32_t size_mask = pot ? 0xFFFFFFFFu : key[2] == 1 ? 0xFF : key[2] == 2 ? 0xFFFF : 0xFFFFFFFFu;
        Reg *r = NULL;
        for (int i = 0; i < *n; i++) if (!memcmp((*list)[i].key, k, 12)) r = &(*list)[i];
        if (write) {
            if (!r) { *list = realloc(*list, (*n + 1) * sizeof(Reg)); r = &(*list)[(*n)++]; memcpy(r->key, k, 12); }
            r->value = data & size_mask;
            if (!pot) dump_outputs();
        } else {
            data = r ? r->value & size_mask : 0;
            memcpy(buf + (pot ? 28 : 20), &data, 4);
        }
        return OL_OK;
    }
    case IO_READ_HW_PARAM: case IO_WRITE_HW_PARAM: {
        int32_t ss, el, param; uint32_t count;
        memcpy(&ss, buf, 4); memcpy(&el, buf + 4, 4); memcpy(&param, buf + 8, 4); memcpy(&count, buf + 12, 4);
        if (count > (uint32_t)(size - 16 > 0 ? size - 16 : 0)) count = size - 16 > 0 ? size - 16 : 0;
        unsigned char *data = buf + 16; Elem *e = find_elem(b, ss, el);
        *ret = 16 + 4 + count;
        switch (param) {
        case HW_COUPLING: case HW_CURRENT_SOURCE: {   /* per channel: byte 0 the channel, byte 1 the value written */
            unsigned char *store = param == HW_COUPLING ? b->coupling : b->cursrc;
            if (count < 1) return -2;
            if (code == IO_WRITE_HW_PARAM) { if (count < 2) return -2; store[data[0]] = data[1]; }
            else buf[0] = store[data[0]];
            return OL_OK;
        }
        case HW_POWER_SOURCE: if (!b->has_power) return -2; buf[0] = b->power; return OL_OK;
        case HW_STATE: {
            if (!e) return -2;
            uint32_t s = e->running ? 5 : e->configured ? 2 : 1;
            if (count >= 4) memcpy(buf, &s, 4);
            return OL_OK;
        }
        case HW_TEDS: {
            int c = data[0];
            if (!e || c >= MAXCH || !e->teds[c]) return -2;
            uint32_t m = (uint32_t)e->tedslen[c] < count ? (uint32_t)e->tedslen[c] : count;
            memset(buf, 0, count); memcpy(buf, e->teds[c], m);
            *ret = 20 + m;
            return OL_OK;
        }
        case HW_STRAIN_GAGE: return e && flag(e, 36) ? OL_OK : -2;
        case HW_TIMESTAMPS: {   /* asks from record data[0] for data[4] records: the index reached, the count, the samples */
            int32_t first, want; if (!e || count < 8) return -2;
            memcpy(&first, data, 4); memcpy(&want, data + 4, 4);
            int32_t from = first < e->nrec ? first : e->nrec, k = e->nrec - from;
            if (k > want) k = want;
            if (k > (int32_t)(count - 8) / 8) k = (int32_t)(count - 8) / 8;
            memcpy(buf, &from, 4); memcpy(buf + 4, &k, 4);
            for (int i = 0; i < k; i++) { uint64_t v = (uint64_t)e->rec_at[from + i]; memcpy(buf + 8 + 8 * i, &v, 8); }
            return OL_OK;
        }
        case HW_INPUT_TERMINATION: {
            for (int i = 0; e && i < MAXCH; i++) { Val *v = find_val(e, V_CHBOOL, i, 53); if (v && v->n && v->i[0]) return OL_OK; }
            return -2;
        }
        default: return -2;
        }
    }
    default: return OL_NOT_SUPPORTED;
    }
}

EXPORT BOOL DeviceIoControl(void *h, uint32_t code, unsigned char *in, int insize, unsigned char *out, int outsize, int *ret, unsigned char *ovl)
{
    enter();
    pthread_mutex_lock(&lock);
    Handle *p = get_handle(h, -1);
    if (!p || (p->kind != H_BOARD && p->kind != H_ELEM) || !in || insize < 16) {
        pthread_mutex_unlock(&lock); errno = p ? E_PARAM : E_HANDLE; return 0;
    }
    int nret = insize, st;
    if (p->kind == H_ELEM && code != IO_READ_HW_PARAM && code != IO_WRITE_HW_PARAM) st = element_request(p->e, code, in, insize, ovl, out, outsize, &nret);
    else st = board_request(p->b, code, in, insize, &nret);
    if (st == -2) { pthread_mutex_unlock(&lock); errno = E_NOTSUP; return 0; }
    if (st == -1) {   /* pended */
        uint64_t pending = 0x103; memcpy(ovl, &pending, 8);
        pthread_mutex_unlock(&lock); errno = E_PENDING; return 0;
    }
    if (code != IO_READ_HW_PARAM && code != IO_WRITE_HW_PARAM) memcpy(in + 12, &st, 4);
    if (ret) *ret = nret;
    void *sig[1]; int nsig = 0;
    if (ovl) complete(ovl, 0, (uint32_t)nret, sig, &nsig);
    pthread_mutex_unlock(&lock);
    if (nsig) mono_set(sig[0]);
    errno = 0;
    return 1;
}

/* ================= setupapi ================= */
/* Interface data: cbSize @0, class Guid @4, flags @20, reserved @24 (the board number + 1). */
static Board *board_of(const unsigned char *data)
{
    uintptr_t r; if (!data) return NULL; memcpy(&r, data + 24, 8);
    return r >= 1 && r <= (uintptr_t)nboards ? &boards[r - 1] : NULL;
}
/* A new enumeration rereads the data file when OLBOARD_DATA names another file or the file changed,
   provided nothing of the old boards is open. */
static void reload_if_changed(void)
{
    const char *fn = getenv("OLBOARD_DATA"); struct stat st; struct timespec m = { 0, 0 };
    if (fn && !stat(fn, &st)) m = st.st_mtim;
    if (!strcmp(fn ? fn : "", loaded_name) && m.tv_sec == loaded_mtime.tv_sec && m.tv_nsec == loaded_mtime.tv_nsec) return;
    for (int i = 0; i < NHANDLES; i++)
        if (handles[i].kind != H_FREE && handles[i].kind != H_LIB && handles[i].kind != H_DEVSET) { fprintf(stderr, "olboard: %s changed while boards are open; not reread\n", fn ? fn : "OLBOARD_DATA"); return; }
    for (int i = 0; i < nboards; i++) {
        for (int k = 0; k < boards[i].nels; k++) {
            Elem *e = &boards[i].els[k];
            for (int v = 0; v < e->nvals; v++) { free(e->vals[v].i); free(e->vals[v].d); free(e->vals[v].b); }
            for (int c = 0; c < MAXCH; c++) free(e->teds[c]);
            free(e->vals); free(e->map);
        }
        free(boards[i].els); free(boards[i].regs); free(boards[i].pots);
    }
    free(boards); boards = NULL; nboards = 0; npend = 0; loaded = 0;
    load();
}
EXPORT void *SetupDiGetClassDevsA(const unsigned char *guid, uint32_t enumerator, void *parent, uint32_t flags)
{
    (void)enumerator; (void)parent; (void)flags;
    enter(); pthread_mutex_lock(&lock);
    reload_if_changed();
    void *h = new_handle(H_DEVSET, NULL, NULL);
    if (h) get_handle(h, H_DEVSET)->ours = guid && !memcmp(guid, class_guid, 16);
    pthread_mutex_unlock(&lock);
    errno = h ? 0 : E_PARAM;
    return h ? h : (void *)(intptr_t)-1;
}
EXPORT BOOL SetupDiDestroyDeviceInfoList(void *set)
{
    enter(); pthread_mutex_lock(&lock);
    Handle *p = get_handle(set, H_DEVSET); if (p) p->kind = H_FREE;
    pthread_mutex_unlock(&lock);
    errno = p ? 0 : E_HANDLE;
    return p != NULL;
}
EXPORT BOOL SetupDiEnumDeviceInterfaces(void *set, void *devinfo, const unsigned char *guid, int index, unsigned char *data)
{
    (void)devinfo;
    enter();
    Handle *p = get_handle(set, H_DEVSET);
    if (!p || !data) { errno = E_PARAM; return 0; }
    if (!p->ours || !guid || memcmp(guid, class_guid, 16) || index < 0 || index >= nboards) { errno = E_NOMORE; return 0; }
    uintptr_t r = (uintptr_t)index + 1; uint32_t fl = 1;
    memcpy(data + 4, class_guid, 16); memcpy(data + 20, &fl, 4); memcpy(data + 24, &r, 8);
    errno = 0;
    return 1;
}
EXPORT BOOL SetupDiGetDeviceInterfaceDetail(void *set, unsigned char *ifdata, unsigned char *detail, int size, int *required, unsigned char *devinfo)
{
    enter();
    Board *b = get_handle(set, H_DEVSET) ? board_of(ifdata) : NULL;
    if (!b) { errno = E_PARAM; return 0; }
    int need = 4 + (int)strlen(b->path) + 1;
    if (required) *required = need;
    if (!detail || size < need) { errno = E_INSUFF; return 0; }
    strcpy((char *)detail + 4, b->path);
    if (devinfo) memcpy(devinfo + 24, ifdata + 24, 8);
    errno = 0;
    return 1;
}
static void *open_key(unsigned char *data, int kind)
{
    enter(); pthread_mutex_lock(&lock);
    Board *b = board_of(data); void *h = b ? new_handle(kind, b, NULL) : NULL;
    pthread_mutex_unlock(&lock);
    errno = h ? 0 : E_NOFILE;
    return h ? h : (void *)(intptr_t)-1;
}
EXPORT void *SetupDiOpenDeviceInterfaceRegKey(void *set, unsigned char *ifdata, int reserved, int sam) { (void)set; (void)reserved; (void)sam; return open_key(ifdata, H_KEY_IF); }
EXPORT void *SetupDiOpenDevRegKey(void *set, unsigned char *devinfo, int scope, int profile, int keytype, int sam) { (void)set; (void)scope; (void)profile; (void)keytype; (void)sam; return open_key(devinfo, H_KEY_DEV); }

/* ================= advapi32 ================= */
EXPORT int RegQueryValueEx(void *key, const char *name, int reserved, uint32_t *type, unsigned char *data, int *size)
{
    (void)reserved;
    enter();
    Handle *p = get_handle(key, H_KEY_IF); if (!p) p = get_handle(key, H_KEY_DEV);
    if (!p || !name) return errno = E_HANDLE;
    Board *b = p->b; const char *s = NULL; int64_t num = 0; int is_num = 0;
    if (p->kind == H_KEY_IF) {
        if (!strcmp(name, token(5073)) || !strcmp(name, "DriverName")) s = b->name;
        else if (!strcmp(name, "DeviceName")) s = b->driver;
        else if (!strcmp(name, "InstanceNumber")) { num = b->instance; is_num = 1; }
    } else if (!strcmp(name, "Version") && *b->version) s = b->version;
    if (!s && !is_num) return errno = E_NOFILE;
    int need = is_num ? 8 : (int)strlen(s) + 1;
    if (type) *type = is_num ? 11 : 1;
    if (!size) return errno = E_PARAM;
    if (!data || *size < need) { *size = need; return errno = data ? E_MORE : 0; }
    if (is_num) memcpy(data, &num, 8); else memcpy(data, s, need);
    *size = need;
    return errno = 0;
}
EXPORT int RegCloseKey(void *key)
{
    enter(); pthread_mutex_lock(&lock);
    Handle *p = get_handle(key, H_KEY_IF); if (!p) p = get_handle(key, H_KEY_DEV);
    if (p) p->kind = H_FREE;
    pthread_mutex_unlock(&lock);
    return errno = p ? 0 : E_HANDLE;
}
