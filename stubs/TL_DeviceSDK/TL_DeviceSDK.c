/*
 * Stand-in for the vendor's native TL_DeviceSDK.dll, with simulated controllers. Written for this
 * project's tests and examples from the C# wrapper's declarations, the plug-in's calls and
 * shared/device-model.md; TL_DeviceSDK.targets builds it into libTL_DeviceSDK.so beside the test
 * assemblies, where Mono finds it for DllImport("TL_DeviceSDK.dll").
 *
 * Devices: the environment variable TL_SDK_DEVICES names them, read again on every scan
 * (OpenPluginManager, NumAvailablePluginModules, NumDevices), so a test can change it:
 *
 *     TL_SDK_DEVICES="SERIAL:COMPORT:FIRMWARE;SERIAL2:COMPORT2:FIRMWARE2"
 *
 * e.g. "S0001:COM3:1.2.0;S0002:COM4:1.3.0". COMPORT and FIRMWARE may be left out (then COM<n>
 * and 1.0.0). Unset: one device "SIM0001:COM1:1.0.0"; set but empty: no device. All devices sit
 * in one plug-in module with vendor id "0x1313" and product id "0x100E". A device keeps its handle
 * and its state for the whole process, keyed by serial, also while it is not listed; only listed
 * devices can be opened. Device-change callbacks hear of arrivals and removals seen by a scan.
 *
 * Each device holds the 69 parameters and 10 arrays of device-model.md (tables below). Values
 * move as raw little-endian bytes of the parameter's width; reads return what was last written.
 * Value and array access need the device open. Writes mark their status bit; while start_polling
 * is 1, a thread hands the subscribed callback the 64-character status every polling_interval ms
 * (bit 0 is the last character) and clears the marks. profile_op on CHANNELn (slot n) loads (0)
 * or saves (1) a profile, clear_profile = n empties slot n, restore_factory_profile = 0 restores
 * the starting settings; each marks bit 27.
 *
 * COM port (after OpenComPort): "<name>?" answers the value of a parameter or array,
 * "<name>=<value>" sets it and answers the new value, "<name>[<channel>]..." addresses a channel,
 * e.g. "enable_channel[2]=1". Anything else answers "ERROR: <reason>". Each answer ends in CR LF.
 *
 * Errors: a failing call leaves one pending error on the object the caller checks next (the
 * manager for NULL, else the module, device or parameter handle); GetError reports it once.
 */
#ifndef _GNU_SOURCE
#define _GNU_SOURCE
#endif
#include <dlfcn.h>
#include <locale.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define ENV_DEVICES "TL_SDK_DEVICES"
#define DEFAULT_DEVICES "SIM0001:COM1:1.0.0"
#define MAX_DEVICES 64
#define MAX_CH 5                 /* highest channel used: profile slots 1..5 */
#define SLOTS 5
#define TEXT 64
#define ERR_LEN 256
#define EMPTY_SLOT "-----"
#define BIT(b) (1ull << (b))
#define PROFILE_BIT 27

/* ---------------------------------------------------------------- the device's definitions */

enum { T_U8, T_U16, T_U32, T_F32 };
static const char *const TYPE_NAME[] = { "unsigned char", "unsigned short", "unsigned int", "float" };
static const int WIDTH[] = { 1, 2, 4, 4 };

typedef struct {
    const char *name;
    int type;
    int channels;        /* 0: NO_CHANNEL only; n: CHANNEL1..n */
    const char *unit;
    double min, max, start;
    int bit1, bit2;      /* status bit written on CHANNEL1 (or NO_CHANNEL) and on CHANNEL2; -1 none */
    bool profile;        /* a setting: kept by profiles, reset by restore_factory_profile */
} ParamDef;

static const ParamDef PARAMS[] = {
    /* name                                type  ch unit   min  max         start bit1 bit2 profile */
    { "internal_mode_signal_type",         T_U8,  2, "",    0,   1,          0,    36,  37,  true },
    { "internal_mode_frequency",           T_F32, 2, "Hz",  0,   255,        1,    38,  39,  true },
    { "internal_mode_dutycycle",           T_F32, 2, "%",   0,   100,        50,   40,  41,  true },
    { "internal_mode_open_time",           T_F32, 2, "",    0,   99999,      100,  38,  39,  true },
    { "internal_mode_open_time_unit",      T_U8,  2, "",    0,   1,          0,    38,  39,  true },
    { "internal_mode_close_time",          T_F32, 2, "",    0,   99999,      100,  40,  41,  true },
    { "internal_mode_close_time_unit",     T_U8,  2, "",    0,   1,          0,    40,  41,  true },
    { "internal_mode_cycle_count",         T_U32, 2, "",    0,   4294967295, 0,    42,  43,  true },
    { "triggered_mode_signal_type",        T_U8,  2, "",    0,   1,          0,    44,  45,  true },
    { "triggered_mode_frequency",          T_F32, 2, "Hz",  0,   255,        1,    46,  47,  true },
    { "triggered_mode_dutycycle",          T_F32, 2, "%",   0,   100,        50,   48,  49,  true },
    { "triggered_mode_open_time",          T_F32, 2, "",    0,   99999,      100,  46,  47,  true },
    { "triggered_mode_open_time_unit",     T_U8,  2, "",    0,   1,          0,    46,  47,  true },
    { "triggered_mode_close_time",         T_F32, 2, "",    0,   99999,      100,  48,  49,  true },
    { "triggered_mode_close_time_unit",    T_U8,  2, "",    0,   1,          0,    48,  49,  true },
    { "triggered_mode_cycle_count",        T_U32, 2, "",    0,   4294967295, 1,    50,  51,  true },
    { "triggered_mode_trigger_source",     T_U8,  2, "",    0,   2,          0,    52,  53,  true },
    { "triggered_mode_trigger_delay",      T_F32, 2, "",    0,   99999,      0,    54,  55,  true },
    { "triggered_mode_trigger_delay_unit", T_U8,  2, "",    0,   1,          0,    54,  55,  true },
    { "enable_channel",                    T_U8,  2, "",    0,   1,          0,    3,   4,   false },
    { "channel_software_trigger",          T_U8,  2, "",    0,   1,          0,    -1,  -1,  false },
    { "channel_shutter_state",             T_U8,  2, "",    0,   1,          0,    6,   7,   false },
    { "channel_trigger_state",             T_U8,  2, "",    0,   1,          0,    -1,  -1,  false },
    { "active_shutter_type",               T_U8,  0, "",    0,   1,          0,    -1,  -1,  false },
    { "shutter_error",                     T_U16, 2, "",    0,   511,        0,    10,  11,  false },
    { "double_tap_timeout",                T_U16, 0, "ms",  100, 1000,       250,  26,  -1,  true },
    { "enable_displaying_parameters",      T_U8,  0, "",    0,   1,          1,    24,  -1,  true },
    { "knob_timeout",                      T_U16, 0, "min", 0,   60,         10,   26,  -1,  true },
    { "knob_led_enable",                   T_U8,  0, "",    0,   1,          1,    26,  -1,  true },
    { "knob_brightness_percent",           T_U8,  0, "%",   0,   100,        80,   26,  -1,  true },
    { "knob_dimming_enable",               T_U8,  0, "",    0,   1,          1,    26,  -1,  true },
    { "knob_dimming_timeout",              T_U16, 0, "min", 1,   60,         30,   26,  -1,  true },
    { "knob_dimming_brightness_percent",   T_U8,  0, "%",   0,   100,        50,   26,  -1,  true },
    /* the profile operations mark bit 27 themselves, when they succeed */
    { "restore_factory_profile",           T_U8,  0, "",    0,   1,          1,    -1,  -1,  false },
    { "startup_profile_op",                T_U8,  0, "",    0,   1,          0,    -1,  -1,  false },
    { "profile_op",                        T_U8,  5, "",    0,   1,          0,    -1,  -1,  false },
    { "clear_profile",                     T_U8,  0, "",    0,   5,          0,    -1,  -1,  false },
    { "active_mode",                       T_U8,  0, "",    0,   3,          0,    0,   -1,  true },
    { "sync_enabled_state",                T_U8,  0, "",    0,   1,          0,    18,  -1,  true },
    { "manual_sync_mode",                  T_U8,  0, "",    0,   2,          0,    19,  -1,  true },
    { "manual_sync_delay",                 T_F32, 0, "",    0,   100000,     0,    19,  -1,  true },
    { "manual_sync_delay_max",             T_F32, 0, "",    0,   100000,     1000, 19,  -1,  true },
    { "manual_sync_delay_unit",            T_U8,  0, "",    0,   1,          0,    19,  -1,  true },
    { "external_sync_mode",                T_U8,  0, "",    0,   2,          0,    20,  -1,  true },
    { "external_sync_delay",               T_F32, 0, "",    0,   100000,     0,    20,  -1,  true },
    { "external_sync_delay_max",           T_F32, 0, "",    0,   100000,     1000, 20,  -1,  true },
    { "external_sync_delay_unit",          T_U8,  0, "",    0,   1,          0,    20,  -1,  true },
    { "internal_sync_mode",                T_U8,  0, "",    0,   2,          0,    21,  -1,  true },
    { "internal_sync_delay",               T_F32, 0, "",    0,   100000,     10,   21,  -1,  true },
    { "internal_sync_delay_max",           T_F32, 0, "",    0,   100000,     1000, 21,  -1,  true },
    { "internal_sync_delay_unit",          T_U8,  0, "",    0,   1,          0,    21,  -1,  true },
    { "triggered_sync_mode",               T_U8,  0, "",    0,   2,          0,    22,  -1,  true },
    { "triggered_sync_delay",              T_F32, 0, "",    0,   100000,     0,    22,  -1,  true },
    { "triggered_sync_delay_max",          T_F32, 0, "",    0,   100000,     1000, 22,  -1,  true },
    { "triggered_sync_delay_unit",         T_U8,  0, "",    0,   1,          0,    22,  -1,  true },
    { "io_manual_mode_trigger1",           T_U8,  0, "",    0,   6,          1,    56,  -1,  true },
    { "io_manual_mode_trigger2",           T_U8,  0, "",    0,   6,          2,    57,  -1,  true },
    { "io_external_mode_trigger1",         T_U8,  0, "",    0,   6,          1,    56,  -1,  true },
    { "io_external_mode_trigger2",         T_U8,  0, "",    0,   6,          2,    57,  -1,  true },
    { "io_internal_mode_trigger1",         T_U8,  0, "",    0,   6,          1,    56,  -1,  true },
    { "io_internal_mode_trigger2",         T_U8,  0, "",    0,   6,          2,    57,  -1,  true },
    { "io_triggered_mode_trigger1",        T_U8,  0, "",    0,   6,          1,    56,  -1,  true },
    { "io_triggered_mode_trigger2",        T_U8,  0, "",    0,   6,          2,    57,  -1,  true },
    { "enable_interlock_state",            T_U8,  0, "",    0,   1,          0,    23,  -1,  true },
    { "polling_interval",                  T_U16, 0, "ms",  10,  10000,      50,   -1,  -1,  false },
    { "start_polling",                     T_U8,  0, "",    0,   1,          0,    -1,  -1,  false },
    { "num_commands",                      T_U8,  0, "",    0,   255,        20,   -1,  -1,  false },
    { "interlock_state",                   T_U8,  0, "",    0,   1,          0,    25,  -1,  false },
    { "unlocked_state",                    T_U8,  0, "",    0,   1,          0,    5,   -1,  false },
};
#define NP ((int)(sizeof PARAMS / sizeof PARAMS[0]))

/* Arrays are UTF-8 text of Size1 bytes ending in NUL. */
enum { A_SERIAL, A_FIRMWARE, A_FRIENDLY, A_LAST_LOADED, A_PROFILE_NAME, A_SAVE_NAME,
       A_CONNECTED, A_SHUTTER, A_INFO, A_MINMAX };
typedef struct { const char *name; int channels; int size1; bool writable; int bit1, bit2; } ArrayDef;
static const ArrayDef ARRAYS[] = {
    [A_SERIAL]       = { "serial_number",            0, 64,  false, -1, -1 },
    [A_FIRMWARE]     = { "firmware_version",         0, 64,  false, -1, -1 },
    [A_FRIENDLY]     = { "friendly_name",            0, 64,  true,  -1, -1 },
    [A_LAST_LOADED]  = { "last_loaded_profile",      0, 64,  false, -1, -1 },
    [A_PROFILE_NAME] = { "profile_name",             5, 64,  true,  PROFILE_BIT, PROFILE_BIT },
    [A_SAVE_NAME]    = { "profile_name_for_save_op", 0, 64,  true,  -1, -1 },
    [A_CONNECTED]    = { "type_shutter_connected",   2, 16,  false, 16, 17 },
    [A_SHUTTER]      = { "selected_shutter",         2, 32,  true,  1,  2 },
    [A_INFO]         = { "active_shutter_info",      2, 128, false, -1, -1 },
    [A_MINMAX]       = { "active_shutter_minmax",    2, 512, false, -1, -1 },
};
#define NA ((int)(sizeof ARRAYS / sizeof ARRAYS[0]))
#define MAX_SIZE1 512

/* Shutters a channel can drive; the limits give active_shutter_info and active_shutter_minmax. */
typedef struct { const char *name; bool diaphragm; int max_hz, min_close_ms, min_open_ms; } Shutter;
static const Shutter SHUTTERS[] = {
    { "SH05R", false, 15, 10, 10 }, { "SH1", false, 10, 15, 15 },
    { "SHB025", true, 20, 8, 5 }, { "SHB05", true, 15, 10, 8 }, { "SHB1", true, 10, 15, 12 },
};

/* ---------------------------------------------------------------- objects behind the handles */

enum { M_MANAGER = 0x534b4d31, M_MODULE, M_DEVICE, M_PARAM, M_ARRAY };
typedef struct { uint32_t magic; bool has_error; char error[ERR_LEN]; } Handle;

struct Device;
typedef struct { Handle h; struct Device *dev; int index; } Item;   /* a parameter or array handle */

typedef struct {
    char name[TEXT];                       /* EMPTY_SLOT when nothing is saved */
    uint8_t val[NP][MAX_CH + 1][4];
    char shutter[2][TEXT];
} Profile;

typedef struct Device {
    Handle h;
    char serial[TEXT], port[TEXT], firmware[TEXT];
    bool listed, open, com_open;
    uint8_t val[NP][MAX_CH + 1][4];        /* raw little-endian value per channel (0 = NO_CHANNEL) */
    char friendly[TEXT], last_loaded[TEXT + 8], save_name[TEXT], connected[2][TEXT], shutter[2][TEXT];
    Profile profile[SLOTS];
    uint64_t changed;                      /* status bits written since the last report */
    void (*poll_cb)(const char *status);
    uint32_t poll_id;
    double last_poll;
    void (*hid_cb)(uint32_t report_id);
    uint32_t hid_id;
    Item params[NP], arrays[NA];
} Device;

typedef struct { int notification; void *module; void *device; } NotificationParam;
typedef void (*ChangeCallback)(void *notification_param);

static pthread_mutex_t mx = PTHREAD_MUTEX_INITIALIZER;
static Handle manager = { M_MANAGER, false, "" };
static Handle module = { M_MODULE, false, "" };
static Device *devices[MAX_DEVICES];      /* every device ever listed, kept for the process */
static int ndevices;
static Device *listed[MAX_DEVICES];       /* the devices of the last scan, in order */
static int nlisted;
static struct { ChangeCallback cb; uint32_t id; } watchers[8];
static NotificationParam notes[32];       /* outlive the callback: the plug-in reads them later */
static unsigned note_next;
static uint32_t next_id = 1;
static bool poll_running;
static Device *in_callback;               /* the device whose status callback runs now */
static locale_t c_locale;
static int P_ACTIVE_MODE, P_ENABLE_CHANNEL, P_SHUTTER_STATE, P_PROFILE_OP, P_CLEAR_PROFILE,
           P_RESTORE_FACTORY, P_START_POLLING, P_POLLING_INTERVAL;

/* ---------------------------------------------------------------- helpers */

static int find_param(const char *name)
{
    for (int i = 0; name && i < NP; i++)
        if (strcmp(PARAMS[i].name, name) == 0) return i;
    return -1;
}

static int find_array(const char *name)
{
    for (int i = 0; name && i < NA; i++)
        if (strcmp(ARRAYS[i].name, name) == 0) return i;
    return -1;
}

__attribute__((constructor)) static void init(void)
{
    P_ACTIVE_MODE = find_param("active_mode");
    P_ENABLE_CHANNEL = find_param("enable_channel");
    P_SHUTTER_STATE = find_param("channel_shutter_state");
    P_PROFILE_OP = find_param("profile_op");
    P_CLEAR_PROFILE = find_param("clear_profile");
    P_RESTORE_FACTORY = find_param("restore_factory_profile");
    P_START_POLLING = find_param("start_polling");
    P_POLLING_INTERVAL = find_param("polling_interval");
    c_locale = newlocale(LC_ALL_MASK, "C", (locale_t)0);   /* '.' decimals whatever the host set */
}

static int fail(char *err, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(err, ERR_LEN, fmt, ap);
    va_end(ap);
    return -1;
}

static void set_error(Handle *h, const char *msg)
{
    h->has_error = true;
    snprintf(h->error, sizeof h->error, "%s", msg);
}

static void put_text(char *buf, int *size, const char *s)
{
    if (!buf || !size || *size <= 0) return;
    snprintf(buf, (size_t)*size, "%s", s);
    *size = (int)strlen(buf);
}

static char *trim(char *s)
{
    while (*s == ' ' || *s == '\t' || *s == '\r' || *s == '\n') s++;
    size_t n = strlen(s);
    while (n && (s[n - 1] == ' ' || s[n - 1] == '\t' || s[n - 1] == '\r' || s[n - 1] == '\n')) s[--n] = 0;
    return s;
}

static double now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1e3 + t.tv_nsec / 1e6;
}

static void encode(int type, double x, uint8_t *out)
{
    if (type == T_F32) {
        float f = (float)x;
        memcpy(out, &f, 4);
        return;
    }
    uint32_t v = (uint32_t)x;
    for (int i = 0; i < WIDTH[type]; i++) out[i] = (uint8_t)(v >> (8 * i));
}

static double decode(int type, const uint8_t *in)
{
    if (type == T_F32) {
        float f;
        memcpy(&f, in, 4);
        return f;
    }
    uint32_t v = 0;
    for (int i = 0; i < WIDTH[type]; i++) v |= (uint32_t)in[i] << (8 * i);
    return v;
}

static void format_number(char *out, size_t n, double v)
{
    locale_t old = uselocale(c_locale);
    snprintf(out, n, "%.9g", v);
    uselocale(old);
}

static double pval(const Device *d, int i, int ch) { return decode(PARAMS[i].type, d->val[i][ch]); }
static void pset(Device *d, int i, int ch, double x) { encode(PARAMS[i].type, x, d->val[i][ch]); }

static void mark(Device *d, int bit1, int bit2, int ch)
{
    int b = ch == 2 ? bit2 : bit1;
    if (b >= 0) d->changed |= BIT(b);
}

static int check_channel(const char *kind, const char *name, int channels, int ch, char *err)
{
    if (channels == 0 ? ch == 0 : ch >= 1 && ch <= channels) return 0;
    if (channels == 0) return fail(err, "%s '%s' has no channels: use NO_CHANNEL, not %d", kind, name, ch);
    return fail(err, "%s '%s' has channels 1..%d, not %d", kind, name, channels, ch);
}

static const Shutter *find_shutter(const char *name)
{
    for (size_t i = 0; i < sizeof SHUTTERS / sizeof SHUTTERS[0]; i++)
        if (strcasecmp(SHUTTERS[i].name, name) == 0) return &SHUTTERS[i];
    return NULL;
}

static void shutter_info(const char *name, char *out, size_t n)
{
    const Shutter *s = find_shutter(name);
    snprintf(out, n, "Name: %s\rType: %d\rMax Frequency: %d", s ? s->name : "None",
             s && s->diaphragm, s ? s->max_hz : 0);
}

/* "0,<max Hz>,<min close ms>,<min open ms>", then min and max duty % for 0..max Hz */
static void shutter_minmax(const char *name, char *out, size_t n)
{
    const Shutter *s = find_shutter(name);
    int max_hz = s ? s->max_hz : 0, close_ms = s ? s->min_close_ms : 0, open_ms = s ? s->min_open_ms : 0;
    size_t len = (size_t)snprintf(out, n, "0,%d,%d,%d", max_hz, close_ms, open_ms);
    for (int f = 0; f <= max_hz && len < n; f++) {
        int min_tenths = open_ms * f, max_tenths = 1000 - close_ms * f;   /* ms * Hz / 10 = % */
        len += (size_t)snprintf(out + len, n - len, ",%d.%d,%d.%d", min_tenths / 10, min_tenths % 10,
                                max_tenths / 10, max_tenths % 10);
    }
}

/* ---------------------------------------------------------------- device state */

static void default_settings(Device *d)
{
    for (int i = 0; i < NP; i++)
        if (PARAMS[i].profile)
            for (int ch = PARAMS[i].channels ? 1 : 0; ch <= PARAMS[i].channels; ch++)
                pset(d, i, ch, PARAMS[i].start);
    snprintf(d->shutter[0], TEXT, "SH05R");
    snprintf(d->shutter[1], TEXT, "SHB05");
    snprintf(d->last_loaded, sizeof d->last_loaded, "0,%s", EMPTY_SLOT);
}

static Device *new_device(const char *serial)
{
    Device *d = calloc(1, sizeof *d);
    if (!d) return NULL;
    d->h.magic = M_DEVICE;
    snprintf(d->serial, TEXT, "%s", serial);
    for (int i = 0; i < NP; i++) {
        for (int ch = PARAMS[i].channels ? 1 : 0; ch <= PARAMS[i].channels; ch++)
            pset(d, i, ch, PARAMS[i].start);
        d->params[i] = (Item){ { M_PARAM, false, "" }, d, i };
    }
    for (int a = 0; a < NA; a++) d->arrays[a] = (Item){ { M_ARRAY, false, "" }, d, a };
    default_settings(d);
    snprintf(d->friendly, TEXT, "Shutter Controller");
    snprintf(d->connected[0], TEXT, "1,0");   /* blade shutter on channel 1 */
    snprintf(d->connected[1], TEXT, "0,1");   /* diaphragm shutter on channel 2 */
    for (int s = 0; s < SLOTS; s++) snprintf(d->profile[s].name, TEXT, EMPTY_SLOT);
    return d;
}

static int profile_op(Device *d, int slot, int op, char *err)
{
    Profile *p = &d->profile[slot - 1];
    if (op == 1) {
        if (!d->save_name[0]) return fail(err, "write profile_name_for_save_op before saving profile %d", slot);
        snprintf(p->name, TEXT, "%s", d->save_name);
        memcpy(p->val, d->val, sizeof p->val);
        memcpy(p->shutter, d->shutter, sizeof p->shutter);
    } else if (op == 0) {
        if (strcmp(p->name, EMPTY_SLOT) == 0) return fail(err, "profile %d is empty", slot);
        for (int i = 0; i < NP; i++)
            if (PARAMS[i].profile) memcpy(d->val[i], p->val[i], sizeof d->val[i]);
        memcpy(d->shutter, p->shutter, sizeof d->shutter);
        snprintf(d->last_loaded, sizeof d->last_loaded, "%d,%s", slot, p->name);
    } else {
        return fail(err, "profile_op %d is unknown: 0 loads, 1 saves", op);
    }
    d->changed |= BIT(PROFILE_BIT);
    return 0;
}

/* What a written parameter does beyond holding its value. */
static int param_effect(Device *d, int i, int ch, char *err)
{
    int v = (int)pval(d, i, ch);
    if (i == P_PROFILE_OP) return profile_op(d, ch, v, err);
    if (i == P_CLEAR_PROFILE && v != 0) {
        if (v > SLOTS) return fail(err, "clear_profile %d: slots are 1..%d", v, SLOTS);
        snprintf(d->profile[v - 1].name, TEXT, EMPTY_SLOT);
        if (atoi(d->last_loaded) == v) snprintf(d->last_loaded, sizeof d->last_loaded, "0,%s", EMPTY_SLOT);
        d->changed |= BIT(PROFILE_BIT);
    }
    if (i == P_RESTORE_FACTORY && v == 0) {
        default_settings(d);
        d->changed |= BIT(PROFILE_BIT);
    }
    if (i == P_ENABLE_CHANNEL && pval(d, P_ACTIVE_MODE, 0) == 0) {   /* manual mode: the shutter follows */
        pset(d, P_SHUTTER_STATE, ch, v == 1);
        mark(d, PARAMS[P_SHUTTER_STATE].bit1, PARAMS[P_SHUTTER_STATE].bit2, ch);
    }
    if (i == P_START_POLLING) d->last_poll = now_ms();
    return 0;
}

static int param_read(Device *d, int i, int ch, void *dst, int size, char *err)
{
    const ParamDef *p = &PARAMS[i];
    if (check_channel("parameter", p->name, p->channels, ch, err)) return -1;
    if (size != WIDTH[p->type])
        return fail(err, "parameter '%s' is %s (%d bytes), not %d bytes", p->name, TYPE_NAME[p->type], WIDTH[p->type], size);
    memcpy(dst, d->val[i][ch], (size_t)size);
    return 0;
}

static int param_write(Device *d, int i, int ch, const void *src, int size, char *err)
{
    const ParamDef *p = &PARAMS[i];
    if (check_channel("parameter", p->name, p->channels, ch, err)) return -1;
    if (size != WIDTH[p->type])
        return fail(err, "parameter '%s' is %s (%d bytes), not %d bytes", p->name, TYPE_NAME[p->type], WIDTH[p->type], size);
    memcpy(d->val[i][ch], src, (size_t)size);
    mark(d, p->bit1, p->bit2, ch);
    return param_effect(d, i, ch, err);
}

static void array_text(const Device *d, int a, int ch, char *out, size_t n)
{
    switch (a) {
    case A_SERIAL:       snprintf(out, n, "%s", d->serial); break;
    case A_FIRMWARE:     snprintf(out, n, "Main v%s: Disp v%s", d->firmware, d->firmware); break;
    case A_FRIENDLY:     snprintf(out, n, "%s", d->friendly); break;
    case A_LAST_LOADED:  snprintf(out, n, "%s", d->last_loaded); break;
    case A_PROFILE_NAME: snprintf(out, n, "%s", d->profile[ch - 1].name); break;
    case A_SAVE_NAME:    snprintf(out, n, "%s", d->save_name); break;
    case A_CONNECTED:    snprintf(out, n, "%s", d->connected[ch - 1]); break;
    case A_SHUTTER:      snprintf(out, n, "%s", d->shutter[ch - 1]); break;
    case A_INFO:         shutter_info(d->shutter[ch - 1], out, n); break;
    case A_MINMAX:       shutter_minmax(d->shutter[ch - 1], out, n); break;
    }
}

/* Fills exactly Size1 bytes: the text, then NULs. */
static int array_read(const Device *d, int a, int ch, char *dst, char *err)
{
    if (check_channel("array", ARRAYS[a].name, ARRAYS[a].channels, ch, err)) return -1;
    memset(dst, 0, (size_t)ARRAYS[a].size1);
    array_text(d, a, ch, dst, (size_t)ARRAYS[a].size1);
    return 0;
}

/* Takes the text from src, at most len bytes (the API passes Size1 bytes), ending at its NUL. */
static int array_write(Device *d, int a, int ch, const char *src, size_t len, char *err)
{
    const ArrayDef *def = &ARRAYS[a];
    if (check_channel("array", def->name, def->channels, ch, err)) return -1;
    if (!def->writable) return fail(err, "array '%s' is read-only", def->name);
    char text[TEXT];
    size_t n = strnlen(src, len < (size_t)def->size1 ? len : (size_t)def->size1);
    if (n >= (size_t)def->size1) n = (size_t)def->size1 - 1;
    memcpy(text, src, n);
    text[n] = 0;
    if (a == A_FRIENDLY) snprintf(d->friendly, TEXT, "%s", text);
    if (a == A_SAVE_NAME) snprintf(d->save_name, TEXT, "%s", text);
    if (a == A_PROFILE_NAME) {
        if (!text[0]) return fail(err, "profile_name needs a name; clear_profile empties a slot");
        snprintf(d->profile[ch - 1].name, TEXT, "%s", text);
    }
    if (a == A_SHUTTER) {
        const Shutter *s = find_shutter(text);
        const char *c = d->connected[ch - 1], *comma = strchr(c, ',');
        bool blade = c[0] == '1', diaphragm = comma && comma[1] == '1';
        if (strcasecmp(text, "None") != 0 && !s)
            return fail(err, "shutter '%s' is unknown", text);
        if (s && !(s->diaphragm ? diaphragm : blade))
            return fail(err, "no %s shutter is connected on channel %d", s->diaphragm ? "diaphragm" : "blade", ch);
        snprintf(d->shutter[ch - 1], TEXT, "%s", s ? s->name : "None");
    }
    mark(d, def->bit1, def->bit2, ch);
    return 0;
}

/* ---------------------------------------------------------------- handles from callers */

static Device *as_device(void *h) { return h && ((Handle *)h)->magic == M_DEVICE ? h : NULL; }
static Item *as_item(void *h, uint32_t magic) { return h && ((Handle *)h)->magic == magic ? h : NULL; }

/* The device for a call whose result the wrapper checks with GetError on the device handle. */
static Device *checked_device(void *h, bool must_be_open)
{
    Device *d = as_device(h);
    if (!d) {   /* GetError on an unknown non-NULL handle reports "invalid handle" by itself */
        if (!h) set_error(&manager, "invalid device handle: NULL");
        return NULL;
    }
    if (must_be_open && !d->open) {
        char err[ERR_LEN];
        fail(err, "device %s is not open", d->serial);
        set_error(&d->h, err);
        return NULL;
    }
    return d;
}

/* ---------------------------------------------------------------- scan */

static Device *find_or_add_device(const char *serial)
{
    for (int i = 0; i < ndevices; i++)
        if (strcmp(devices[i]->serial, serial) == 0) return devices[i];
    Device *d = ndevices < MAX_DEVICES ? new_device(serial) : NULL;
    if (d) devices[ndevices++] = d;
    return d;
}

/* Reads TL_SDK_DEVICES again; tells the device-change callbacks who arrived or left. */
static void scan(void)
{
    NotificationParam *fired[2 * MAX_DEVICES];
    ChangeCallback callbacks[8];
    int nfired = 0, ncallbacks = 0;

    pthread_mutex_lock(&mx);
    const char *env = getenv(ENV_DEVICES);
    char spec[4096];
    snprintf(spec, sizeof spec, "%s", env ? env : DEFAULT_DEVICES);
    int known = ndevices;
    bool was[MAX_DEVICES];
    for (int i = 0; i < known; i++) {
        was[i] = devices[i]->listed;
        devices[i]->listed = false;
    }
    nlisted = 0;
    char *save = NULL;
    for (char *tok = strtok_r(spec, ";", &save); tok; tok = strtok_r(NULL, ";", &save)) {
        char *field[3] = { tok, NULL, NULL };
        for (int k = 1; k < 3; k++)
            if (field[k - 1] && (field[k] = strchr(field[k - 1], ':'))) *field[k]++ = 0;
        for (int k = 0; k < 3; k++)
            if (field[k]) field[k] = trim(field[k]);
        Device *d = *field[0] ? find_or_add_device(field[0]) : NULL;
        if (!d || d->listed) continue;
        if (field[1] && *field[1]) snprintf(d->port, TEXT, "%s", field[1]);
        else snprintf(d->port, TEXT, "COM%d", nlisted + 1);
        snprintf(d->firmware, TEXT, "%s", field[2] && *field[2] ? field[2] : "1.0.0");
        d->listed = true;
        listed[nlisted++] = d;
    }
    for (int i = 0; i < ndevices; i++) {
        bool before = i < known && was[i];
        if (before == devices[i]->listed || !watchers[0].cb) continue;
        NotificationParam *n = &notes[note_next++ % (sizeof notes / sizeof notes[0])];
        *n = (NotificationParam){ devices[i]->listed ? 0 : 1, &module, devices[i] };
        fired[nfired++] = n;
    }
    for (size_t w = 0; w < sizeof watchers / sizeof watchers[0]; w++)
        if (watchers[w].cb) callbacks[ncallbacks++] = watchers[w].cb;
    pthread_mutex_unlock(&mx);

    for (int n = 0; n < nfired; n++)
        for (int c = 0; c < ncallbacks; c++) callbacks[c](fired[n]);
}

/* ---------------------------------------------------------------- status polling */

static void status_text(Device *d, char out[65])
{
    uint64_t m = d->changed;
    if ((m & BIT(6)) && pval(d, P_SHUTTER_STATE, 1) == 1) m |= BIT(8);   /* shutter open, ch1 */
    if ((m & BIT(7)) && pval(d, P_SHUTTER_STATE, 2) == 1) m |= BIT(9);   /* shutter open, ch2 */
    for (int b = 0; b < 64; b++) out[63 - b] = (m >> b) & 1 ? '1' : '0';
    out[64] = 0;
    d->changed = 0;
}

static void *poll_thread(void *arg)
{
    (void)arg;
    for (;;) {
        void (*cb)(const char *) = NULL;
        char status[65];
        pthread_mutex_lock(&mx);
        bool any = false;
        double now = now_ms();
        for (int i = 0; i < ndevices && !cb; i++) {
            Device *d = devices[i];
            if (!d->poll_cb) continue;
            any = true;
            double interval = pval(d, P_POLLING_INTERVAL, 0);
            if (d->open && pval(d, P_START_POLLING, 0) == 1 && now - d->last_poll >= (interval < 10 ? 10 : interval)) {
                status_text(d, status);
                d->last_poll = now;
                cb = d->poll_cb;
                in_callback = d;
            }
        }
        if (!any) poll_running = false;
        pthread_mutex_unlock(&mx);
        if (!any) return NULL;
        if (cb) {
            cb(status);   /* outside the lock: the callback may call back into the SDK */
            pthread_mutex_lock(&mx);
            in_callback = NULL;
            pthread_mutex_unlock(&mx);
        } else {
            nanosleep(&(struct timespec){ 0, 2 * 1000 * 1000 }, NULL);
        }
    }
}

/* ---------------------------------------------------------------- COM port */

static int com_value(Device *d, int i, int a, int ch, char *out, size_t n, char *err)
{
    if (a >= 0) {
        char buf[MAX_SIZE1];
        if (array_read(d, a, ch, buf, err)) return -1;
        snprintf(out, n, "%s", buf);
        return 0;
    }
    uint8_t raw[4];
    if (param_read(d, i, ch, raw, WIDTH[PARAMS[i].type], err)) return -1;
    format_number(out, n, decode(PARAMS[i].type, raw));
    return 0;
}

static int com_set_param(Device *d, int i, int ch, const char *text, char *err)
{
    const ParamDef *p = &PARAMS[i];
    char *end = NULL;
    uint8_t raw[4];
    locale_t old = uselocale(c_locale);
    double x = p->type == T_F32 ? strtod(text, &end) : (double)strtoul(text, &end, 10);
    uselocale(old);
    double limit = (double)((1ull << (8 * WIDTH[p->type])) - 1);
    if (!*text || *end || (p->type != T_F32 && (strchr(text, '-') || x > limit)))
        return fail(err, "'%s' is no value for %s '%s'", text, TYPE_NAME[p->type], p->name);
    encode(p->type, x, raw);
    return param_write(d, i, ch, raw, WIDTH[p->type], err);
}

static void com_answer(Device *d, const char *tx, char *rx, size_t cap)
{
    char line[512], err[ERR_LEN], value[MAX_SIZE1];
    snprintf(line, sizeof line, "%s", tx ? tx : "");
    char *name = trim(line), *text = NULL, *bracket;
    size_t n = strlen(name);
    bool query = n && name[n - 1] == '?';
    int rc = 0, ch = 0, i = -1, a = -1;
    if (query) name[n - 1] = 0;
    else if ((text = strchr(name, '='))) *text++ = 0;
    if (!query && !text) {
        rc = fail(err, "'%s' is no command: send <name>? or <name>=<value>", name);
    } else {
        name = trim(name);
        if ((bracket = strchr(name, '['))) {
            *bracket = 0;
            ch = (int)strtol(bracket + 1, NULL, 10);
        }
        i = find_param(name);
        a = i < 0 ? find_array(name) : -1;
        if (i < 0 && a < 0) rc = fail(err, "unknown parameter '%s'", name);
    }
    if (rc == 0 && text) {
        text = trim(text);
        rc = a >= 0 ? array_write(d, a, ch, text, strlen(text) + 1, err) : com_set_param(d, i, ch, text, err);
    }
    if (rc == 0) rc = com_value(d, i, a, ch, value, sizeof value, err);
    if (rc) snprintf(rx, cap, "ERROR: %s\r\n", err);
    else snprintf(rx, cap, "%s\r\n", value);
}

/* ---------------------------------------------------------------- XML export */

static void xml_attr(FILE *f, const char *key, const char *s)
{
    fprintf(f, " %s=\"", key);
    for (; *s; s++) {
        if (*s == '&') fputs("&amp;", f);
        else if (*s == '<') fputs("&lt;", f);
        else if (*s == '"') fputs("&quot;", f);
        else fputc(*s, f);
    }
    fputc('"', f);
}

static void export_xml(const Device *d, FILE *f)
{
    char min[32], max[32];
    fprintf(f, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<DeviceDefinition");
    xml_attr(f, "serial_number", d->serial);
    xml_attr(f, "firmware_version", d->firmware);
    fprintf(f, " configuration_version=\"1.0\">\n  <Parameters count=\"%d\">\n", NP);
    for (int i = 0; i < NP; i++) {
        const ParamDef *p = &PARAMS[i];
        format_number(min, sizeof min, p->min);
        format_number(max, sizeof max, p->max);
        fprintf(f, "    <Parameter name=\"%s\" type=\"%s\" size=\"%d\" unit=\"%s\" channels=\"%d\" "
                   "access=\"read/write\" min=\"%s\" max=\"%s\" />\n",
                p->name, TYPE_NAME[p->type], WIDTH[p->type], p->unit, p->channels, min, max);
    }
    fprintf(f, "  </Parameters>\n  <Arrays count=\"%d\">\n", NA);
    for (int a = 0; a < NA; a++)
        fprintf(f, "    <Array name=\"%s\" type=\"char\" unit=\"\" channels=\"%d\" access=\"%s\" "
                   "dimensions=\"1\" size1=\"%d\" />\n",
                ARRAYS[a].name, ARRAYS[a].channels, ARRAYS[a].writable ? "read/write" : "read", ARRAYS[a].size1);
    fprintf(f, "  </Arrays>\n  <Commands count=\"0\" />\n</DeviceDefinition>\n");
}

/* ================================================================ exports: PluginManager */

void OpenPluginManager(void) { scan(); }

int NumAvailablePluginModules(void)
{
    scan();
    return 1;
}

void *GetPluginModule(int index)
{
    if (index == 1) return &module;
    pthread_mutex_lock(&mx);
    char err[ERR_LEN];
    fail(err, "no plug-in module %d: there is 1 module", index);
    set_error(&manager, err);
    pthread_mutex_unlock(&mx);
    return NULL;
}

void RegisterDeviceChangeNotification(ChangeCallback cb, uint32_t *handlerID)
{
    pthread_mutex_lock(&mx);
    for (size_t w = 0; w < sizeof watchers / sizeof watchers[0]; w++)
        if (!watchers[w].cb) {
            watchers[w].cb = cb;
            watchers[w].id = next_id++;
            if (handlerID) *handlerID = watchers[w].id;
            break;
        }
    pthread_mutex_unlock(&mx);
}

void UnregisterDeviceChangeNotification(uint32_t handlerID)
{
    pthread_mutex_lock(&mx);
    size_t n = sizeof watchers / sizeof watchers[0], w = 0;
    while (w < n && watchers[w].id != handlerID) w++;
    if (w < n) {   /* keep the registered ones at the front */
        memmove(&watchers[w], &watchers[w + 1], (n - w - 1) * sizeof watchers[0]);
        watchers[n - 1].cb = NULL;
        watchers[n - 1].id = 0;
    }
    pthread_mutex_unlock(&mx);
}

void GetSDKPropertyString(int sel, char *buf, int *size)
{
    put_text(buf, size, sel == 0 ? "1" : sel == 1 ? "0" : "");
}

void GetAppDirectory(char *buf, int *size)
{
    Dl_info info;
    char dir[1024] = ".";
    if (dladdr(&module, &info) && info.dli_fname) {
        snprintf(dir, sizeof dir, "%s", info.dli_fname);
        char *slash = strrchr(dir, '/');
        if (slash) *slash = 0;
    }
    put_text(buf, size, dir);
}

/* ================================================================ exports: PluginModule */

void GetModuleProperty(void *hModule, int sel, char *buf, int *size)
{
    Dl_info info;
    const char *path = dladdr(&module, &info) && info.dli_fname ? info.dli_fname : "";
    const char *values[] = { "Simulated shutter controllers", path, "0x1313", "0x100E", "1", "0" };
    put_text(buf, size, hModule == &module && sel >= 0 && sel < 6 ? values[sel] : "");
}

int NumDevices(void *hModule)
{
    if (hModule != &module) return 0;
    scan();
    pthread_mutex_lock(&mx);
    int n = nlisted;
    pthread_mutex_unlock(&mx);
    return n;
}

void *GetPluginDevice(void *hModule, int index)
{
    Device *d = NULL;
    pthread_mutex_lock(&mx);
    if (hModule == &module && index >= 1 && index <= nlisted) {
        d = listed[index - 1];
    } else {
        char err[ERR_LEN];
        fail(err, "no device %d: the module lists %d", index, nlisted);
        set_error(hModule == &module ? &module : &manager, err);
    }
    pthread_mutex_unlock(&mx);
    return d;
}

/* ================================================================ exports: devices */

void GetDeviceProperty(void *hDev, int sel, char *buf, int *size)
{
    pthread_mutex_lock(&mx);
    Device *d = as_device(hDev);
    char path[TEXT + 8] = "";
    if (d) snprintf(path, sizeof path, "\\\\.\\%s", d->port);
    const char *values[] = { "0x1313", "0x100E", "", path, d ? d->port : "", d ? d->serial : "",
                             "Two-channel shutter controller (simulated)", "Simulated",
                             d ? d->firmware : "", d ? d->firmware : "", "", "1.0" };
    put_text(buf, size, d && sel >= 0 && sel < 12 ? values[sel] : "");
    pthread_mutex_unlock(&mx);
}

int GetError(void *handle, char *buf, int size)
{
    pthread_mutex_lock(&mx);
    Handle *h = handle ? handle : &manager;
    int status = 0;
    if (h->magic < M_MANAGER || h->magic > M_ARRAY) {
        if (buf && size > 0) snprintf(buf, (size_t)size, "invalid handle");
        status = 1;
    } else {
        if (buf && size > 0) snprintf(buf, (size_t)size, "%s", h->has_error ? h->error : "");
        status = h->has_error ? 1 : 0;
        h->has_error = false;
    }
    pthread_mutex_unlock(&mx);
    return status;
}

bool OpenDevice(void *hDev)
{
    pthread_mutex_lock(&mx);
    Device *d = checked_device(hDev, false);
    bool ok = d && d->listed;
    if (d && !ok) {
        char err[ERR_LEN];
        fail(err, "device %s is not connected", d->serial);
        set_error(&d->h, err);
    }
    if (ok) d->open = true;
    pthread_mutex_unlock(&mx);
    return ok;
}

bool CloseDevice(void *hDev)
{
    pthread_mutex_lock(&mx);
    Device *d = checked_device(hDev, false);
    if (d) d->open = d->com_open = false;
    pthread_mutex_unlock(&mx);
    return d != NULL;
}

void ExportConfigurationToFile(void *hDev, const char *fileName)
{
    pthread_mutex_lock(&mx);
    Device *d = as_device(hDev);
    FILE *f = d && fileName ? fopen(fileName, "w") : NULL;
    if (f) {
        locale_t old = uselocale(c_locale);
        export_xml(d, f);
        uselocale(old);
        fclose(f);
    } else if (d) {   /* the wrapper checks the device for this error */
        char err[ERR_LEN];
        fail(err, "cannot write the export file %s", fileName ? fileName : "(none)");
        set_error(&d->h, err);
    }
    pthread_mutex_unlock(&mx);
}

static void *item_handle(void *hDev, const char *name, bool array)
{
    pthread_mutex_lock(&mx);
    void *h = NULL;
    Device *d = checked_device(hDev, false);
    if (d) {
        int i = array ? find_array(name) : find_param(name);
        if (i >= 0) {
            h = array ? &d->arrays[i] : &d->params[i];
        } else {
            char err[ERR_LEN];
            fail(err, "%s '%s' not found on device %s", array ? "array" : "parameter", name ? name : "", d->serial);
            set_error(&d->h, err);
        }
    }
    pthread_mutex_unlock(&mx);
    return h;
}

void *GetParameterHandle(void *hDev, const char *name) { return item_handle(hDev, name, false); }
void *GetArrayHandle(void *hDev, const char *name) { return item_handle(hDev, name, true); }

/* Get/Set of parameter values and array data: errors go to the device, which the wrapper checks. */
static void transfer(void *hDev, void *hItem, bool array, bool write, int channel, void *data, int size)
{
    pthread_mutex_lock(&mx);
    char err[ERR_LEN];
    int rc = 0;
    Device *d = checked_device(hDev, true);
    Item *it = as_item(hItem, array ? M_ARRAY : M_PARAM);
    if (d && !it) rc = fail(err, "invalid %s handle", array ? "array" : "parameter");
    else if (d && !data) rc = fail(err, "no data buffer");
    else if (d && array) rc = write ? array_write(d, it->index, channel, data, (size_t)ARRAYS[it->index].size1, err)
                                    : array_read(d, it->index, channel, data, err);
    else if (d) rc = write ? param_write(d, it->index, channel, data, size, err)
                           : param_read(d, it->index, channel, data, size, err);
    if (d && rc) set_error(&d->h, err);
    pthread_mutex_unlock(&mx);
}

void SetParameterValueToDevice(void *hDev, void *hParam, int channel, void *in, int32_t size)
{
    transfer(hDev, hParam, false, true, channel, in, size);
}

void GetParameterValueFromDevice(void *hDev, void *hParam, int channel, void *out, int32_t size)
{
    transfer(hDev, hParam, false, false, channel, out, size);
}

void SetArrayDataToDevice(void *hDev, void *hArray, int channel, void *src)
{
    transfer(hDev, hArray, true, true, channel, src, 0);
}

void GetArrayDataFromDevice(void *hDev, void *hArray, int channel, void *dst)
{
    transfer(hDev, hArray, true, false, channel, dst, 0);
}

void GetParameterProperty(void *hParam, char *name, char *unit, char *type, int *access, int *size, int *channels)
{
    Item *it = as_item(hParam, M_PARAM);
    const ParamDef *p = it ? &PARAMS[it->index] : NULL;
    if (name) snprintf(name, 32, "%s", p ? p->name : "");   /* 32-byte buffers: longer names are cut */
    if (unit) snprintf(unit, 32, "%s", p ? p->unit : "");
    if (type) snprintf(type, 32, "%s", p ? TYPE_NAME[p->type] : "");
    if (access) *access = p ? 1 : 0;
    if (size) *size = p ? WIDTH[p->type] : 0;
    if (channels) *channels = p ? p->channels : 0;
}

void GetParameterRange(void *hParam, int channel, void *min, void *max, int size)
{
    pthread_mutex_lock(&mx);
    Item *it = as_item(hParam, M_PARAM);
    char err[ERR_LEN];
    if (it) {
        const ParamDef *p = &PARAMS[it->index];
        int rc = check_channel("parameter", p->name, p->channels, channel, err);
        if (rc == 0 && size != WIDTH[p->type])
            rc = fail(err, "parameter '%s' is %s (%d bytes), not %d bytes", p->name, TYPE_NAME[p->type], WIDTH[p->type], size);
        if (rc == 0 && min && max) {   /* min and max in the parameter's own width */
            encode(p->type, p->min, min);
            encode(p->type, p->max, max);
        }
        if (rc) set_error(&it->h, err);   /* only GetError on this parameter reports it */
    }
    pthread_mutex_unlock(&mx);
}

void GetArrayProperty(void *hArray, char *name, char *unit, char *type, int *access, int *dims,
                      int *s1, int *s2, int *s3, int *channels)
{
    Item *it = as_item(hArray, M_ARRAY);
    const ArrayDef *a = it ? &ARRAYS[it->index] : NULL;
    if (name) snprintf(name, 32, "%s", a ? a->name : "");
    if (unit) unit[0] = 0;
    if (type) snprintf(type, 32, "%s", a ? "char" : "");
    if (access) *access = a && a->writable ? 1 : 0;
    if (dims) *dims = a ? 1 : 0;
    if (s1) *s1 = a ? a->size1 : 0;
    if (s2) *s2 = 0;
    if (s3) *s3 = 0;
    if (channels) *channels = a ? a->channels : 0;
}

/* ================================================================ exports: commands (none exist) */

void *GetCommandHandle(void *hDev, const char *name)
{
    pthread_mutex_lock(&mx);
    Device *d = checked_device(hDev, false);
    if (d) {
        char err[ERR_LEN];
        fail(err, "command '%s' not found: device %s has no commands", name ? name : "", d->serial);
        set_error(&d->h, err);
    }
    pthread_mutex_unlock(&mx);
    return NULL;
}

void ExecuteCommand(void *hDev, void *hCmd, int channel)
{
    (void)hCmd, (void)channel;
    pthread_mutex_lock(&mx);
    Device *d = checked_device(hDev, false);
    if (d) set_error(&d->h, "invalid command handle: this device has no commands");
    pthread_mutex_unlock(&mx);
}

void GetCommandProperty(void *hCmd, char *name, int *id, int *inputs, int *outputs)
{
    (void)hCmd;
    if (name) name[0] = 0;
    if (id) *id = 0;
    if (inputs) *inputs = 0;
    if (outputs) *outputs = 0;
}

void GetCommandIO(void *hCmd, int io_type, int index, char *name)
{
    (void)hCmd, (void)io_type, (void)index;
    if (name) name[0] = 0;
}

/* ================================================================ exports: COM port and events */

bool OpenComPort(void *hDev)
{
    pthread_mutex_lock(&mx);
    Device *d = checked_device(hDev, true);
    if (d) d->com_open = true;
    pthread_mutex_unlock(&mx);
    return d != NULL;
}

void WriteComPort(void *hDev, char *tx, char *rx, int *rxLength)
{
    if (!rx || !rxLength || *rxLength <= 0) return;
    pthread_mutex_lock(&mx);
    Device *d = as_device(hDev);
    if (d && d->com_open) com_answer(d, tx, rx, (size_t)*rxLength);
    else snprintf(rx, (size_t)*rxLength, "ERROR: the COM port is not open\r\n");
    *rxLength = (int)strlen(rx);
    pthread_mutex_unlock(&mx);
}

void CloseComPort(void *hDev)
{
    pthread_mutex_lock(&mx);
    Device *d = as_device(hDev);
    if (d) d->com_open = false;
    pthread_mutex_unlock(&mx);
}

void SubscribeToCommPortEvent(void *hDev, void (*cb)(const char *status), uint32_t *handlerID)
{
    pthread_mutex_lock(&mx);
    Device *d = checked_device(hDev, false);
    if (d && cb) {
        d->poll_cb = cb;
        d->poll_id = next_id++;
        d->last_poll = now_ms();
        if (handlerID) *handlerID = d->poll_id;
        pthread_t t;
        if (!poll_running && pthread_create(&t, NULL, poll_thread, NULL) == 0) {
            pthread_detach(t);
            poll_running = true;
        }
    }
    pthread_mutex_unlock(&mx);
}

void UnsubscribeToCommPortEvent(void *hDev, uint32_t handlerID)
{
    pthread_mutex_lock(&mx);
    Device *d = checked_device(hDev, false);
    if (d && d->poll_cb && d->poll_id == handlerID) {
        d->poll_cb = NULL;
        d->poll_id = 0;
    } else if (d) {
        char err[ERR_LEN];
        fail(err, "no status subscription %u on device %s", handlerID, d->serial);
        set_error(&d->h, err);
    }
    pthread_mutex_unlock(&mx);
}

/* True once no subscription is left and no status callback is still running. */
bool IsCommPortEventUnsubscribed(void *hDev)
{
    pthread_mutex_lock(&mx);
    Device *d = as_device(hDev);
    bool done = !d || (!d->poll_cb && in_callback != d);
    pthread_mutex_unlock(&mx);
    return done;
}

/* HID: a subscription is kept, but this device sends no reports. */
void SubscribeToHIDEvent(void *hDev, void (*cb)(uint32_t reportId), uint32_t *handlerID)
{
    pthread_mutex_lock(&mx);
    Device *d = as_device(hDev);
    if (d && cb) {
        d->hid_cb = cb;
        d->hid_id = next_id++;
        if (handlerID) *handlerID = d->hid_id;
    }
    pthread_mutex_unlock(&mx);
}

void UnsubscribeToHIDEvent(void *hDev, uint32_t handlerID)
{
    pthread_mutex_lock(&mx);
    Device *d = as_device(hDev);
    if (d && d->hid_id == handlerID) {
        d->hid_cb = NULL;
        d->hid_id = 0;
    }
    pthread_mutex_unlock(&mx);
}

bool IsHIDEventUnsubscribed(void *hDev)
{
    pthread_mutex_lock(&mx);
    Device *d = as_device(hDev);
    bool done = !d || !d->hid_cb;
    pthread_mutex_unlock(&mx);
    return done;
}
