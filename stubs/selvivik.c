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
enum { COUNT_DIRECTION_UP = 1, SINGLE_CYCLE = 2, COUNTER_FALLING_EDGE_COUNT = 16, COUNTER_RISING_EDGE_COUNT = 32 };
enum { CALLALOR_API = 1 };
enum { D_GENERIC = 0, D_COUNTER = 1, D_DIGIO = 2, D_TIMER = 3, D_WATCHDOG = 4, D_INTERRUPTS = 5, D_DIG_EVENT = 8 };
enum {
    F_READ = 1, F_ENABLE_INTERRUPT = 5, F_CHECK_RELOAD_VALUE = 11, F_CHECK_TIMEBASE = 12, F_CHANNEL_RANGE = 16,
    F_INFO = 17, F_INIT = 18, F_START = 19, F_TRIGGER = 20, F_CONVERT_FREQ = 21, F_STOP = 22, F_READ_VALUE = 23,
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

typedef struct {
    CALLALOR_DEVICE info;
    uint32_t outputs;    /* inputs read the outputs back (loopback) */
    uint32_t directions; /* bit p set: port p is an output port */
    uint8_t memory, vcc, cc;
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

/* Names the call for its errors, takes the lock and finds the card; NULL (lock released) if none. */
static card_t *enter(const char *name, int domain, int function, const char *id, uint32_t *rc)
{
    cur.name = name, cur.domain = domain, cur.function = function;
    pthread_mutex_lock(&lock);
    for (card_t *c = cards; c < cards + NCARDS; c++)
        if (strcmp(c->info.id, id) == 0) return c;
    *rc = fail(F_ENSURE_ID, R_INVALID_ID, "no card with id '%s'", id);
    pthread_mutex_unlock(&lock);
    return NULL;
}

#define ENTER(domain, function, id) \
    uint32_t rc = 0; card_t *c = enter(__func__, domain, function, id, &rc); if (!c) return rc
#define LEAVE pthread_mutex_unlock(&lock); return rc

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
    if (c->memory) c->outputs = value ? c->outputs | mask : c->outputs & ~mask;
    else c->outputs = value ? mask : 0;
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
