/*
 * Stand-in for the native SelviVik user library and the cards behind it (not the maker's library).
 * It exports the functions that src/Native/PInvoke.cs imports, written from those callers, and
 * simulates two cards in this process. All state is guarded by one mutex; every call returns 0 on
 * success, else (source << 31) | (domain << 24) | (function << 8) | reason, and a failing call leaves
 * a message for CallaLorGetLastError on the calling thread.
 */
#include <pthread.h>
#include <stdarg.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <time.h>

/* ---- structs mirroring src/Native ------------------------------------------------------------ */

typedef struct {
    uint8_t number_inputs, number_outputs, number_of_ports;
    uint32_t interrupt_mask;
} DIGITAL_INFORMATIONS;

typedef struct { /* the timer's and the watchdog's */
    uint8_t number;
    uint16_t max_reload_value[4];
    uint32_t valid_options;
    uint16_t min_reload_value[4];
} TIMER_INFORMATIONS;

typedef struct {
    uint8_t number_counters;
    uint32_t max_reload_value, valid_options;
} COUNTER_INFORMATIONS;

typedef struct {
    DIGITAL_INFORMATIONS digital;
    TIMER_INFORMATIONS timer, watchdog;
    COUNTER_INFORMATIONS counter;
} CALLALOR_FUNCTION_INFORMATIONS;

typedef struct {
    char serial_number[256], product_name[256], firmware_version[256];
    char library_version[256], driver_version[256], device_path[256];
    uint16_t custom_id[256];
    int32_t device_type;
} CALLALOR_GENERAL_INFORMATIONS;

typedef struct {
    uint16_t vendor_id, device_id;
    uint32_t number, device_number, bus_number;
    uint64_t base_address_register[6];
    uint8_t interrupt_number, is_pcie;
} CALLALOR_PCI_BUS_INFORMATIONS;

typedef struct {
    char id[256];
    CALLALOR_GENERAL_INFORMATIONS general;
    CALLALOR_FUNCTION_INFORMATIONS functions;
    CALLALOR_PCI_BUS_INFORMATIONS bus;
} CALLALOR_DEVICE;

typedef struct {
    uint32_t interrupt_source, interrupt_mask, arg_count, args[32];
} INTERRUPT_DATA;

_Static_assert(sizeof(CALLALOR_DEVICE) == 2448, "CALLALOR_DEVICE size");
_Static_assert(offsetof(CALLALOR_DEVICE, functions) == 2308, "functions offset");
_Static_assert(offsetof(CALLALOR_DEVICE, bus) == 2376, "bus offset");
_Static_assert(sizeof(CALLALOR_GENERAL_INFORMATIONS) == 2052, "general informations size");
_Static_assert(sizeof(CALLALOR_FUNCTION_INFORMATIONS) == 68, "function informations size");
_Static_assert(sizeof(CALLALOR_PCI_BUS_INFORMATIONS) == 72, "PCI bus informations size");
_Static_assert(sizeof(TIMER_INFORMATIONS) == 24, "timer informations size");
_Static_assert(sizeof(COUNTER_INFORMATIONS) == 12, "counter informations size");
_Static_assert(sizeof(DIGITAL_INFORMATIONS) == 8, "digital informations size");
_Static_assert(sizeof(INTERRUPT_DATA) == 140, "interrupt data size");

/* ---- values of the enums in src/Native ------------------------------------------------------- */

enum { PCI, PCIE };
enum { UNUSED, ON_ZERO, ON_ONE, FALLING_EDGE, RISING_EDGE, ANY_EDGE };
enum { OR, AND };
enum { COUNT_DIRECTION_UP = 1, SINGLE_CYCLE = 2, COUNTER_FALLING_EDGE_COUNT = 16, COUNTER_RISING_EDGE_COUNT = 32 };
enum { CALLALOR_API = 1 };
enum { D_GENERIC = 0, D_COUNTER = 1, D_DIGIO = 2, D_TIMER = 3, D_WATCHDOG = 4, D_INTERRUPTS = 5, D_DIG_EVENT = 8 };
enum {
    F_READ = 1, F_INTERRUPT_CALLBACK = 2, F_ENABLE_INTERRUPT = 5, F_CHECK_RELOAD_VALUE = 11, F_CHECK_TIMEBASE = 12, F_CHANNEL_RANGE = 16,
    F_INIT = 18, F_START = 19, F_TRIGGER = 20, F_CONVERT_FREQ = 21, F_STOP = 22, F_READ_VALUE = 23,
    F_READ_STATUS = 24, F_WRITE_DIGOUT = 25, F_INTERRUPT_EVENT = 26, F_INTERRUPT_LOGIC = 27,
    F_UPDATE_DIGITAL_INTERRUPT = 28, F_GET_DIGOUT_STATUS = 29, F_ENSURE_ID = 30, F_TEST = 31,
    F_SET_OUTPUT_MEMORY = 35, F_DISABLE_INTERRUPT = 39, F_GET_DEVICES = 40, F_OUTPUT_INTERRUPT = 44,
    F_GET_PORT_DIRECTION = 45, F_PORT_RANGE = 46,
};
enum {
    R_NOT_INITIALIZED = 1, R_INVALID_PARAMETER = 3, R_OUT_OF_BOUNDS = 4, R_NOT_SUPPORTED = 5,
    R_INVALID_STATE = 9, R_CONFIG_ERROR = 10, R_UNKNOWN = 12, R_INVALID_ID = 16, R_INVALID_OPTION = 17,
    R_INVALID_TIMEBASE = 18,
};

/* ---- the simulated cards --------------------------------------------------------------------- */

/* A timer, the watchdog or a counter. Timers and the watchdog count real time in counts of tick_ns,
 * from t0, and have run `periods` whole counts since; a counter counts edges of its digital input. */
typedef struct {
    uint8_t init, started, trigger, expired, irq;
    uint32_t reload, options, value;
    uint64_t tick_ns, t0, periods;
} unit_t;

#define FIFO_SIZE 64

typedef struct {
    CALLALOR_DEVICE info;
    uint32_t outputs;    /* inputs read the outputs back (loopback) */
    uint32_t directions; /* bit p set: port p is an output port */
    uint8_t memory, vcc, cc;
    uint32_t custom_hz;
    unit_t timer[3], watchdog[1], counter[3];
    uint8_t events[32], logic[4], digital_irq; /* digital input events, per input and per port */
    void (*callback)(CALLALOR_DEVICE, INTERRUPT_DATA);
    uint8_t irq_on;    /* card interrupts enabled: the delivery thread runs */
    unsigned irq_run;  /* which delivery thread is the current one */
    pthread_t thread;
    INTERRUPT_DATA fifo[FIFO_SIZE];
    unsigned head, queued;
} card_t;

#define NCARDS 2
static card_t cards[NCARDS] = {
    { .info = {
        .id = "sv-pcie-0",
        .general = { "SV16-0001", "SelviVik PCIe-1616 Zeitgeber", "fw 3.2.1", "lib 1.4.0", "drv 5.10.2",
                     "/dev/selvivik0", u"Prüfstand-A", PCIE },
        .functions = {
            .digital = { 16, 16, 2, 0xFFFF },
            .timer = { 3, { 65535, 65535, 3600, 65535 }, COUNT_DIRECTION_UP | SINGLE_CYCLE, { 20, 1, 1, 1 } },
            .watchdog = { 1, { 65535, 65535, 3600, 65535 }, 0, { 20, 1, 1, 1 } },
            .counter = { 3, 0xFFFFFFFFu, COUNT_DIRECTION_UP | SINGLE_CYCLE | COUNTER_FALLING_EDGE_COUNT
                                             | COUNTER_RISING_EDGE_COUNT },
        },
        .bus = { 0x5356, 0x1616, 1, 3, 2, { 0xF7C00000, 0x3000000000ull, 0, 0, 0xE000, 0 }, 17, 1 },
      }, .directions = 0x3 },
    { .info = {
        .id = "sv-pci-1",
        .general = { "SV08-0002", "SelviVik PCI-0808", "fw 1.0.7", "lib 1.4.0", "drv 5.10.2",
                     "/dev/selvivik1", u"bench-B", PCI },
        .functions = { .digital = { 8, 8, 1, 0 } },
        .bus = { 0x5356, 0x0808, 2, 5, 4, { 0xFE800000, 0, 0xD000, 0, 0, 0 }, 19, 0 },
      }, .directions = 0x1 },
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t wake = PTHREAD_COND_INITIALIZER; /* something was queued, or delivery must stop */

/* ---- errors ---------------------------------------------------------------------------------- */

static __thread char last_error[512];
static __thread struct { const char *name; int domain, function; } cur; /* the call being run */

static uint32_t fail(int function, int reason, const char *fmt, ...)
{
    int n = snprintf(last_error, sizeof last_error, "%s: ", cur.name);
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(last_error + n, sizeof last_error - n, fmt, ap);
    va_end(ap);
    return (uint32_t)CALLALOR_API << 31 | (uint32_t)cur.domain << 24 | (uint32_t)function << 8 | (uint32_t)reason;
}

static void advance(card_t *c);

/* Names the call for its errors, takes the lock, finds the card and brings its timers up to now;
 * NULL (lock released) if there is no such card. */
static card_t *enter(const char *name, int domain, int function, const char *id, uint32_t *rc)
{
    cur.name = name, cur.domain = domain, cur.function = function;
    pthread_mutex_lock(&lock);
    for (card_t *c = cards; c < cards + NCARDS; c++)
        if (strcmp(c->info.id, id) == 0) {
            advance(c);
            return c;
        }
    *rc = fail(F_ENSURE_ID, R_INVALID_ID, "no card with id '%s'", id);
    pthread_mutex_unlock(&lock);
    return NULL;
}

#define ENTER_AS(name, domain, function, id) \
    uint32_t rc = 0; card_t *c = enter(name, domain, function, id, &rc); if (!c) return rc
#define ENTER(domain, function, id) ENTER_AS(__func__, domain, function, id)
#define LEAVE do { pthread_mutex_unlock(&lock); return rc; } while (0)

size_t CallaLorGetLastError(char *error_message, size_t max_len)
{
    if (max_len == 0) return 0;
    size_t n = strnlen(last_error, max_len - 1);
    memcpy(error_message, last_error, n);
    error_message[n] = '\0';
    return n;
}

uint32_t CallaLorPrintLastError(void)
{
    fprintf(stderr, "%s\n", last_error);
    return 0;
}

uint32_t CallaLorTestError(const char *device_id)
{
    ENTER(D_GENERIC, F_TEST, device_id);
    rc = fail(F_TEST, R_UNKNOWN, "artificial test error on card %s", c->info.id);
    LEAVE;
}

/* ---- discovery ------------------------------------------------------------------------------- */

uint32_t CallaLorGetNumberOfDevices(uint8_t *number_of_devices)
{
    *number_of_devices = NCARDS;
    return 0;
}

uint32_t CallaLorGetDeviceList(CALLALOR_DEVICE *device_list)
{
    for (int i = 0; i < NCARDS; i++) device_list[i] = cards[i].info;
    return 0;
}

uint32_t CallaLorGetDeviceStructFromDeviceName(const char *device_id, CALLALOR_DEVICE *device)
{
    ENTER(D_GENERIC, F_GET_DEVICES, device_id);
    *device = c->info;
    LEAVE;
}

/* ---- digital I/O ----------------------------------------------------------------------------- */

static const DIGITAL_INFORMATIONS *digital(const card_t *c) { return &c->info.functions.digital; }
static uint32_t bits(unsigned n) { return n >= 32 ? 0xFFFFFFFFu : (1u << n) - 1; }
static uint32_t inputs(const card_t *c) { return c->outputs & bits(digital(c)->number_inputs); }
static void inputs_changed(card_t *c, uint32_t before);

/* Output write: with output memory on, only the channels in mask change; off, the channels set become
 * the whole output state. A channel of an input port can't be written. */
static uint32_t write_outputs(card_t *c, uint32_t mask, uint8_t value)
{
    if (mask & ~bits(digital(c)->number_outputs))
        return fail(F_CHANNEL_RANGE, R_OUT_OF_BOUNDS, "channel mask 0x%X out of bounds, card %s has %u outputs",
                    mask, c->info.id, digital(c)->number_outputs);
    for (unsigned p = 0; p < digital(c)->number_of_ports; p++)
        if ((mask >> 8 * p & 0xFF) && !(c->directions >> p & 1))
            return fail(F_WRITE_DIGOUT, R_CONFIG_ERROR, "port %u of card %s is an input port", p, c->info.id);
    uint32_t before = inputs(c);
    if (c->memory) c->outputs = value ? c->outputs | mask : c->outputs & ~mask;
    else c->outputs = value ? mask : 0;
    if (inputs(c) != before) inputs_changed(c, before);
    return 0;
}

static uint32_t check_channel(const card_t *c, uint8_t channel, uint8_t count, const char *what)
{
    if (channel < count) return 0;
    return fail(F_CHANNEL_RANGE, R_OUT_OF_BOUNDS, "channel %u out of bounds, card %s has %u %s",
                channel, c->info.id, count, what);
}

static uint32_t check_port(const card_t *c, uint8_t port)
{
    if (port < digital(c)->number_of_ports) return 0;
    return fail(F_PORT_RANGE, R_OUT_OF_BOUNDS, "port %u out of bounds, card %s has %u ports",
                port, c->info.id, digital(c)->number_of_ports);
}

uint32_t CallaLorWriteSingleDigitalOutput(const char *device_id, uint8_t channel, uint8_t value)
{
    ENTER(D_DIGIO, F_WRITE_DIGOUT, device_id);
    if (!(rc = check_channel(c, channel, digital(c)->number_outputs, "outputs")))
        rc = write_outputs(c, 1u << channel, value);
    LEAVE;
}

uint32_t CallaLorWriteAllDigitalOutputs(const char *device_id, uint32_t channels, uint8_t value)
{
    ENTER(D_DIGIO, F_WRITE_DIGOUT, device_id);
    rc = write_outputs(c, channels, value);
    LEAVE;
}

uint32_t CallaLorGetDigitalOutputsStatus(const char *device_id, uint32_t *output_status)
{
    ENTER(D_DIGIO, F_GET_DIGOUT_STATUS, device_id);
    *output_status = c->outputs;
    LEAVE;
}

uint32_t CallaLorReadSingleDigitalInput(const char *device_id, uint8_t channel, uint8_t *value)
{
    ENTER(D_DIGIO, F_READ, device_id);
    if (!(rc = check_channel(c, channel, digital(c)->number_inputs, "inputs")))
        *value = inputs(c) >> channel & 1;
    LEAVE;
}

uint32_t CallaLorReadAllDigitalInputs(const char *device_id, uint32_t *channel_values)
{
    ENTER(D_DIGIO, F_READ, device_id);
    *channel_values = inputs(c);
    LEAVE;
}

uint32_t CallaLorSetOutputMemory(const char *device_id, uint8_t enable)
{
    ENTER(D_DIGIO, F_SET_OUTPUT_MEMORY, device_id);
    c->memory = enable != 0;
    LEAVE;
}

/* The simulated card has no supply or short-circuit faults, so the flags are only stored. */
uint32_t CallaLorSetDigitalOutputInterrupt(const char *device_id, uint8_t enable_vcc, uint8_t enable_cc)
{
    ENTER(D_DIGIO, F_OUTPUT_INTERRUPT, device_id);
    c->vcc = enable_vcc != 0, c->cc = enable_cc != 0;
    LEAVE;
}

/* ---- ports: port p is channels 8p..8p+7 ------------------------------------------------------ */

uint32_t CallaLorSetAllDigitalPortsDirection(const char *device_id, uint32_t direction_mask)
{
    ENTER(D_DIGIO, F_GET_PORT_DIRECTION, device_id);
    if (direction_mask & ~bits(digital(c)->number_of_ports))
        rc = fail(F_PORT_RANGE, R_OUT_OF_BOUNDS, "direction mask 0x%X out of bounds, card %s has %u ports",
                  direction_mask, c->info.id, digital(c)->number_of_ports);
    else c->directions = direction_mask;
    LEAVE;
}

uint32_t CallaLorGetAllDigitalPortDirections(const char *device_id, uint32_t *configuration)
{
    ENTER(D_DIGIO, F_GET_PORT_DIRECTION, device_id);
    *configuration = c->directions;
    LEAVE;
}

uint32_t CallaLorReadAllDigitalInputsFromPort(const char *device_id, uint8_t port_number, uint8_t *value)
{
    ENTER(D_DIGIO, F_READ, device_id);
    if (!(rc = check_port(c, port_number))) *value = inputs(c) >> 8 * port_number & 0xFF;
    LEAVE;
}

uint32_t CallaLorWriteSingleDigitalOutputOnPort(const char *device_id, uint8_t channel, uint8_t value,
                                                uint8_t port_number)
{
    ENTER(D_DIGIO, F_WRITE_DIGOUT, device_id);
    if (!(rc = check_port(c, port_number)) && !(rc = check_channel(c, channel, 8, "channels per port")))
        rc = write_outputs(c, 1u << (8 * port_number + channel), value);
    LEAVE;
}

uint32_t CallaLorWriteAllDigitalOutputsOnPort(const char *device_id, uint8_t channels_mask, uint8_t value,
                                              uint8_t port_number)
{
    ENTER(D_DIGIO, F_WRITE_DIGOUT, device_id);
    if (!(rc = check_port(c, port_number))) rc = write_outputs(c, (uint32_t)channels_mask << 8 * port_number, value);
    LEAVE;
}

uint32_t CallaLorGetDigitalOutputsStatusOnPort(const char *device_id, uint8_t port_number, uint8_t *output_status)
{
    ENTER(D_DIGIO, F_GET_DIGOUT_STATUS, device_id);
    if (!(rc = check_port(c, port_number))) *output_status = c->outputs >> 8 * port_number & 0xFF;
    LEAVE;
}

/* ---- timers, the watchdog and counters ------------------------------------------------------- */

static uint64_t now_ns(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (uint64_t)t.tv_sec * 1000000000u + (uint64_t)t.tv_nsec;
}

static int counts_up(const unit_t *u) { return u->options & COUNT_DIRECTION_UP; }
static uint32_t start_value(const unit_t *u) { return counts_up(u) ? 0 : u->reload; }
static uint32_t end_value(const unit_t *u) { return counts_up(u) ? u->reload : 0; }

static void restart(unit_t *u)
{
    u->t0 = now_ns(), u->periods = 0, u->value = start_value(u);
}

/* Queues an interrupt while card interrupts are enabled and the FIFO has room. */
static void queue_interrupt(card_t *c, uint32_t source, uint32_t mask, uint32_t arg_count, uint32_t arg0, uint32_t arg1)
{
    if (!c->irq_on || c->queued == FIFO_SIZE) return;
    c->fifo[(c->head + c->queued++) % FIFO_SIZE] = (INTERRUPT_DATA){ source, mask, arg_count, { arg0, arg1 } };
    pthread_cond_broadcast(&wake);
}

/* A count reached its end. */
static void expire(card_t *c, unit_t *u, int domain, unsigned index)
{
    u->expired = 1;
    if (u->irq) queue_interrupt(c, domain, 1u << index, 2, index, end_value(u));
}

/* Brings a running timer or watchdog up to now: it expires at the end of each count and counts
 * again, unless it is single-cycle (the watchdog always is) and stops at the end value. */
static void run_clock(card_t *c, unit_t *u, int domain, unsigned index, uint64_t now)
{
    if (!u->started) return;
    uint64_t n = (now - u->t0) / u->tick_ns;
    if ((domain == D_WATCHDOG || u->options & SINGLE_CYCLE) && n >= u->reload) {
        u->started = 0, u->value = end_value(u);
        expire(c, u, domain, index);
        return;
    }
    uint64_t due = n / u->reload;
    if (due - u->periods > FIFO_SIZE) u->periods = due - FIFO_SIZE; /* more would not fit the FIFO */
    for (; u->periods < due; u->periods++) expire(c, u, domain, index);
    n %= u->reload;
    u->value = counts_up(u) ? (uint32_t)n : u->reload - (uint32_t)n;
}

static void advance(card_t *c)
{
    uint64_t now = now_ns();
    for (unsigned i = 0; i < c->info.functions.timer.number; i++) run_clock(c, &c->timer[i], D_TIMER, i, now);
    for (unsigned i = 0; i < c->info.functions.watchdog.number; i++) run_clock(c, &c->watchdog[i], D_WATCHDOG, i, now);
}

/* Counter i counts the edges of digital input i that its options name (rising by default). */
static void count_edges(card_t *c, uint32_t before, uint32_t after)
{
    for (unsigned i = 0; i < c->info.functions.counter.number_counters; i++) {
        unit_t *u = &c->counter[i];
        if (!u->started || !((before ^ after) >> i & 1)) continue;
        uint32_t edges = u->options & (COUNTER_FALLING_EDGE_COUNT | COUNTER_RISING_EDGE_COUNT);
        uint32_t edge = after >> i & 1 ? COUNTER_RISING_EDGE_COUNT : COUNTER_FALLING_EDGE_COUNT;
        if (!(edges ? edges & edge : edge == COUNTER_RISING_EDGE_COUNT)) continue;
        u->value += counts_up(u) ? 1 : -1;
        if (u->value != end_value(u)) continue;
        expire(c, u, D_COUNTER, i);
        if (u->options & SINGLE_CYCLE) u->started = 0;
        else u->value = start_value(u);
    }
}

static int event_matches(int type, unsigned was, unsigned is)
{
    switch (type) {
    case ON_ZERO: return !is;
    case ON_ONE: return is;
    case FALLING_EDGE: return was && !is;
    case RISING_EDGE: return !was && is;
    case ANY_EDGE: return was != is;
    }
    return 0;
}

/* Each port with input events fires when any of them matches (OR) or all of them do (AND). */
static void digital_events(card_t *c, uint32_t before, uint32_t after)
{
    for (unsigned p = 0; p < digital(c)->number_of_ports; p++) {
        uint32_t used = 0, hit = 0;
        for (unsigned i = 8 * p; i < 8 * p + 8; i++) {
            if (c->events[i] == UNUSED) continue;
            used |= 1u << i;
            if (event_matches(c->events[i], before >> i & 1, after >> i & 1)) hit |= 1u << i;
        }
        if (hit && (c->logic[p] == OR || hit == used)) queue_interrupt(c, D_DIGIO, hit, 2, p, after);
    }
}

static void inputs_changed(card_t *c, uint32_t before)
{
    count_edges(c, before, inputs(c));
    if (c->digital_irq) digital_events(c, before, inputs(c));
}

/* Unit `index` of the kind that the call's domain names; NULL, with *rc set, if the card has no such
 * unit or it must be initialized and is not. */
static unit_t *unit(card_t *c, uint8_t index, int need_init, uint32_t *rc)
{
    const CALLALOR_FUNCTION_INFORMATIONS *f = &c->info.functions;
    int d = cur.domain;
    const char *what = d == D_TIMER ? "timer" : d == D_WATCHDOG ? "watchdog" : "counter";
    unsigned n = d == D_TIMER ? f->timer.number : d == D_WATCHDOG ? f->watchdog.number : f->counter.number_counters;
    if (index >= n) {
        *rc = fail(cur.function, R_OUT_OF_BOUNDS, "%s %u out of bounds, card %s has %u %ss", what, index, c->info.id, n, what);
        return NULL;
    }
    unit_t *u = (d == D_TIMER ? c->timer : d == D_WATCHDOG ? c->watchdog : c->counter) + index;
    if (need_init && !u->init) {
        *rc = fail(cur.function, R_NOT_INITIALIZED, "%s %u of card %s is not initialized", what, index, c->info.id);
        return NULL;
    }
    return u;
}

static uint32_t init_unit(unit_t *u, uint32_t reload, uint32_t options, uint32_t valid_options, uint64_t tick_ns)
{
    if (options & ~valid_options)
        return fail(F_INIT, R_INVALID_OPTION, "options 0x%X not within the valid options 0x%X", options, valid_options);
    *u = (unit_t){ .init = 1, .irq = u->irq, .reload = reload, .options = options, .tick_ns = tick_ns };
    u->value = start_value(u);
    return 0;
}

static uint32_t init_clock(const char *name, int domain, const char *device_id, uint8_t index, int timebase,
                           uint16_t reload, uint32_t options)
{
    ENTER_AS(name, domain, F_INIT, device_id);
    const TIMER_INFORMATIONS *info = domain == D_TIMER ? &c->info.functions.timer : &c->info.functions.watchdog;
    static const uint64_t tick_ns[] = { 1000, 1000000, 1000000000 };
    unit_t *u = unit(c, index, 0, &rc);
    if (!u) LEAVE;
    if (timebase < 0 || timebase > 3)
        rc = fail(F_CHECK_TIMEBASE, R_INVALID_TIMEBASE, "timebase %d unknown", timebase);
    else if (timebase == 3 && !c->custom_hz)
        rc = fail(F_CHECK_TIMEBASE, R_INVALID_TIMEBASE, "the custom timebase needs CallaLorSetCustomTimerFrequency first");
    else if (reload < info->min_reload_value[timebase] || reload > info->max_reload_value[timebase])
        rc = fail(F_CHECK_RELOAD_VALUE, R_OUT_OF_BOUNDS, "reload %u out of bounds %u..%u for timebase %d", reload,
                  info->min_reload_value[timebase], info->max_reload_value[timebase], timebase);
    else
        rc = init_unit(u, reload, options, info->valid_options,
                       timebase == 3 ? (c->custom_hz > 1000000000u ? 1 : 1000000000u / c->custom_hz) : tick_ns[timebase]);
    LEAVE;
}

/* Start, stop, trigger, read and interrupt switches of one unit, all behind its init. */
static uint32_t unit_call(const char *name, int domain, int function, const char *device_id, uint8_t index,
                          uint32_t *value, uint8_t *is_started, uint8_t *software_trigger, uint8_t *has_expired)
{
    ENTER_AS(name, domain, function, device_id);
    unit_t *u = unit(c, index, 1, &rc);
    if (u) switch (function) {
    case F_START: restart(u), u->started = 1, u->trigger = 0, u->expired = 0; break;
    case F_STOP: u->started = 0; break;
    case F_TRIGGER: restart(u), u->trigger = 1; break;
    case F_ENABLE_INTERRUPT: u->irq = 1; break;
    case F_DISABLE_INTERRUPT: u->irq = 0; break;
    case F_READ_STATUS: *is_started = u->started, *software_trigger = u->trigger, *has_expired = u->expired;
    /* fall through */
    case F_READ_VALUE: *value = u->value; break;
    }
    LEAVE;
}

#define UNIT_CALL(domain, function, device_id, index) unit_call(__func__, domain, function, device_id, index, 0, 0, 0, 0)
#define UNIT_READ(domain, function, device_id, index, ...) unit_call(__func__, domain, function, device_id, index, __VA_ARGS__)

uint32_t CallaLorSetCustomTimerFrequency(const char *device_id, uint32_t frequency)
{
    ENTER(D_TIMER, F_CONVERT_FREQ, device_id);
    if (frequency == 0) rc = fail(F_CONVERT_FREQ, R_INVALID_PARAMETER, "frequency 0 Hz");
    else c->custom_hz = frequency;
    LEAVE;
}

uint32_t CallaLorInitTimer(const char *device_id, uint8_t timer_id, int timebase, uint16_t reload_value, uint32_t options)
{
    return init_clock(__func__, D_TIMER, device_id, timer_id, timebase, reload_value, options);
}

uint32_t CallaLorStartTimer(const char *device_id, uint8_t timer_id) { return UNIT_CALL(D_TIMER, F_START, device_id, timer_id); }
uint32_t CallaLorStopTimer(const char *device_id, uint8_t timer_id) { return UNIT_CALL(D_TIMER, F_STOP, device_id, timer_id); }
uint32_t CallaLorTriggerTimer(const char *device_id, uint8_t timer_id) { return UNIT_CALL(D_TIMER, F_TRIGGER, device_id, timer_id); }
uint32_t CallaLorEnableTimerInterrupt(const char *device_id, uint8_t timer_id)
{
    return UNIT_CALL(D_TIMER, F_ENABLE_INTERRUPT, device_id, timer_id);
}
uint32_t CallaLorDisableTimerInterrupt(const char *device_id, uint8_t timer_id)
{
    return UNIT_CALL(D_TIMER, F_DISABLE_INTERRUPT, device_id, timer_id);
}
uint32_t CallaLorReadTimerValue(const char *device_id, uint8_t timer_id, uint32_t *read_value)
{
    return UNIT_READ(D_TIMER, F_READ_VALUE, device_id, timer_id, read_value, 0, 0, 0);
}
uint32_t CallaLorReadTimerStatus(const char *device_id, uint8_t timer_id, uint32_t *read_value, uint8_t *is_started,
                                 uint8_t *software_trigger, uint8_t *has_expired)
{
    return UNIT_READ(D_TIMER, F_READ_STATUS, device_id, timer_id, read_value, is_started, software_trigger, has_expired);
}

uint32_t CallaLorInitWatchdog(const char *device_id, uint8_t watchdog_id, int timebase, uint16_t reload_value,
                              uint32_t options)
{
    return init_clock(__func__, D_WATCHDOG, device_id, watchdog_id, timebase, reload_value, options);
}

uint32_t CallaLorStartWatchdog(const char *device_id, uint8_t watchdog_id)
{
    return UNIT_CALL(D_WATCHDOG, F_START, device_id, watchdog_id);
}
uint32_t CallaLorStopWatchdog(const char *device_id, uint8_t watchdog_id)
{
    return UNIT_CALL(D_WATCHDOG, F_STOP, device_id, watchdog_id);
}
uint32_t CallaLorTriggerWatchdog(const char *device_id, uint8_t watchdog_id)
{
    return UNIT_CALL(D_WATCHDOG, F_TRIGGER, device_id, watchdog_id);
}
uint32_t CallaLorEnableWatchdogInterrupt(const char *device_id, uint8_t watchdog_id)
{
    return UNIT_CALL(D_WATCHDOG, F_ENABLE_INTERRUPT, device_id, watchdog_id);
}
uint32_t CallaLorDisableWatchdogInterrupt(const char *device_id, uint8_t watchdog_id)
{
    return UNIT_CALL(D_WATCHDOG, F_DISABLE_INTERRUPT, device_id, watchdog_id);
}
uint32_t CallaLorReadWatchdogValue(const char *device_id, uint8_t watchdog_id, uint32_t *value)
{
    return UNIT_READ(D_WATCHDOG, F_READ_VALUE, device_id, watchdog_id, value, 0, 0, 0);
}
uint32_t CallaLorReadWatchdogStatus(const char *device_id, uint8_t watchdog_id, uint32_t *read_value,
                                    uint8_t *is_started, uint8_t *software_trigger, uint8_t *has_expired)
{
    return UNIT_READ(D_WATCHDOG, F_READ_STATUS, device_id, watchdog_id, read_value, is_started, software_trigger,
                     has_expired);
}

uint32_t CallaLorInitCounter(const char *device_id, uint8_t counter_id, uint32_t reload_value, uint32_t options)
{
    ENTER(D_COUNTER, F_INIT, device_id);
    const COUNTER_INFORMATIONS *info = &c->info.functions.counter;
    unit_t *u = unit(c, counter_id, 0, &rc);
    if (!u) LEAVE;
    if (reload_value < 1 || reload_value > info->max_reload_value)
        rc = fail(F_CHECK_RELOAD_VALUE, R_OUT_OF_BOUNDS, "reload %u out of bounds 1..%u", reload_value,
                  info->max_reload_value);
    else
        rc = init_unit(u, reload_value, options, info->valid_options, 0);
    LEAVE;
}

uint32_t CallaLorStartCounter(const char *device_id, uint8_t counter_id)
{
    return UNIT_CALL(D_COUNTER, F_START, device_id, counter_id);
}
uint32_t CallaLorStopCounter(const char *device_id, uint8_t counter_id)
{
    return UNIT_CALL(D_COUNTER, F_STOP, device_id, counter_id);
}
uint32_t CallaLorEnableCounterInterrupt(const char *device_id, uint8_t counter_id)
{
    return UNIT_CALL(D_COUNTER, F_ENABLE_INTERRUPT, device_id, counter_id);
}
uint32_t CallaLorDisableCounterInterrupt(const char *device_id, uint8_t counter_id)
{
    return UNIT_CALL(D_COUNTER, F_DISABLE_INTERRUPT, device_id, counter_id);
}
uint32_t CallaLorReadCounterValue(const char *device_id, uint8_t counter_id, uint32_t *read_value)
{
    return UNIT_READ(D_COUNTER, F_READ_VALUE, device_id, counter_id, read_value, 0, 0, 0);
}
uint32_t CallaLorReadCounterStatus(const char *device_id, uint8_t counter_id, uint32_t *read_value, uint8_t *is_started,
                                   uint8_t *software_trigger, uint8_t *has_expired)
{
    return UNIT_READ(D_COUNTER, F_READ_STATUS, device_id, counter_id, read_value, is_started, software_trigger,
                     has_expired);
}

/* ---- digital input events -------------------------------------------------------------------- */

static uint32_t check_events(const card_t *c)
{
    if (digital(c)->interrupt_mask) return 0;
    return fail(cur.function, R_NOT_SUPPORTED, "card %s has no digital input interrupts", c->info.id);
}

static uint32_t set_events(card_t *c, uint64_t channels, int event_type)
{
    uint32_t rc = check_events(c);
    if (rc) return rc;
    if (channels & ~(uint64_t)digital(c)->interrupt_mask)
        return fail(F_CHANNEL_RANGE, R_OUT_OF_BOUNDS, "channels 0x%llX out of the interrupt mask 0x%X of card %s",
                    (unsigned long long)channels, digital(c)->interrupt_mask, c->info.id);
    if (event_type < UNUSED || event_type > ANY_EDGE)
        return fail(F_INTERRUPT_EVENT, R_INVALID_PARAMETER, "event type %d unknown", event_type);
    for (unsigned i = 0; i < 32; i++)
        if (channels >> i & 1) c->events[i] = (uint8_t)event_type;
    return 0;
}

uint32_t CallaLorSetInterruptEventForInputs(const char *device_id, uint32_t channels, int event_type)
{
    ENTER(D_DIG_EVENT, F_INTERRUPT_EVENT, device_id);
    rc = set_events(c, channels, event_type);
    LEAVE;
}

uint32_t CallaLorSetInterruptEventForOneInput(const char *device_id, uint8_t channel, int event_type)
{
    ENTER(D_DIG_EVENT, F_INTERRUPT_EVENT, device_id);
    rc = set_events(c, channel < 64 ? 1ull << channel : ~0ull, event_type);
    LEAVE;
}

uint32_t CallaLorSetInterruptLogicForPort(const char *device_id, uint8_t port_number, int event_logic)
{
    ENTER(D_DIG_EVENT, F_INTERRUPT_LOGIC, device_id);
    if (!(rc = check_events(c)) && !(rc = check_port(c, port_number))) {
        if (event_logic != OR && event_logic != AND)
            rc = fail(F_INTERRUPT_LOGIC, R_INVALID_PARAMETER, "event logic %d unknown", event_logic);
        else c->logic[port_number] = (uint8_t)event_logic;
    }
    LEAVE;
}

uint32_t CallaLorEnableDigitalInterrupt(const char *device_id)
{
    ENTER(D_DIG_EVENT, F_UPDATE_DIGITAL_INTERRUPT, device_id);
    if (!(rc = check_events(c))) c->digital_irq = 1;
    LEAVE;
}

uint32_t CallaLorDisableDigitalInterrupt(const char *device_id)
{
    ENTER(D_DIG_EVENT, F_UPDATE_DIGITAL_INTERRUPT, device_id);
    if (!(rc = check_events(c))) c->digital_irq = 0;
    LEAVE;
}

/* ---- interrupt delivery ---------------------------------------------------------------------- */

/* The card's delivery thread: hands queued interrupts to the callback one at a time, holding no
 * lock, and brings the card's timers up to date at least every millisecond. */
static void *deliver(void *arg)
{
    card_t *c = arg;
    pthread_mutex_lock(&lock);
    for (unsigned run = c->irq_run; c->irq_on && c->irq_run == run;) {
        advance(c);
        if (c->queued) {
            INTERRUPT_DATA data = c->fifo[c->head];
            CALLALOR_DEVICE info = c->info;
            void (*callback)(CALLALOR_DEVICE, INTERRUPT_DATA) = c->callback;
            c->head = (c->head + 1) % FIFO_SIZE, c->queued--;
            pthread_mutex_unlock(&lock);
            if (callback) callback(info, data);
            pthread_mutex_lock(&lock);
        } else {
            struct timespec t;
            clock_gettime(CLOCK_REALTIME, &t);
            t.tv_nsec += 1000000;
            if (t.tv_nsec >= 1000000000) t.tv_sec++, t.tv_nsec -= 1000000000;
            pthread_cond_timedwait(&wake, &lock, &t);
        }
    }
    pthread_mutex_unlock(&lock);
    return NULL;
}

uint32_t CallaLorSetDeviceInterruptCallback(const char *device_id, void (*interrupt_callback)(CALLALOR_DEVICE, INTERRUPT_DATA))
{
    ENTER(D_INTERRUPTS, F_INTERRUPT_CALLBACK, device_id);
    c->callback = interrupt_callback;
    LEAVE;
}

uint32_t CallaLorEnableDeviceInterrupts(const char *device_id)
{
    ENTER(D_INTERRUPTS, F_ENABLE_INTERRUPT, device_id);
    if (!c->callback)
        rc = fail(F_ENABLE_INTERRUPT, R_NOT_INITIALIZED, "card %s has no interrupt callback", c->info.id);
    else if (!c->irq_on) {
        c->irq_on = 1, c->irq_run++;
        pthread_create(&c->thread, NULL, deliver, c);
    }
    LEAVE;
}

/* Stops delivery and waits for the thread, unless the callback itself calls this. */
uint32_t CallaLorDisableDeviceInterrupts(const char *device_id)
{
    ENTER(D_INTERRUPTS, F_DISABLE_INTERRUPT, device_id);
    if (!c->irq_on) LEAVE;
    pthread_t thread = c->thread;
    c->irq_on = 0;
    pthread_cond_broadcast(&wake);
    pthread_mutex_unlock(&lock);
    if (pthread_equal(thread, pthread_self())) pthread_detach(thread);
    else pthread_join(thread, NULL);
    return 0;
}

uint32_t CallaLorTestDeviceInterrupts(const char *device_id)
{
    ENTER(D_INTERRUPTS, F_TEST, device_id);
    if (!c->irq_on) rc = fail(F_TEST, R_INVALID_STATE, "interrupts of card %s are disabled", c->info.id);
    else queue_interrupt(c, D_INTERRUPTS, 0, 0, 0, 0);
    LEAVE;
}

uint32_t CallaLorClearInterruptFifo(const char *device_id)
{
    ENTER(D_INTERRUPTS, F_INTERRUPT_CALLBACK, device_id);
    c->queued = 0;
    LEAVE;
}
