/*
 * Stand-in for SiUSBXp.dll, the USBXpress host library, and the boards behind it.
 * No hardware here: a few simulated boards, found by their serial numbers, each keeping
 * what it was last sent. A board answers each 64-byte request with one reply of the same
 * op-code (byte 0; byte 1 is the message size; the payload follows), built from what it
 * holds: an op-code a board has no rule for is answered with the last payload it was sent
 * under that op-code.
 *
 * The boards share one ink system: six tanks (cyan, magenta, yellow, black, white 1,
 * white 2) at 0-100 %, each filled by its pump from its bulk bottle (read by the bulk ink
 * sensor as ADC counts, full at 1000) and drawn down by purging. A tank's float reads dry
 * below 50 %.
 *   heater board: Get* read back the configs set; GetData gives each thermistor at the
 *     target of its heater while that heater is enabled: tanks at the ink heater targets,
 *     water loops at the supply targets less their offsets, head water at the supply
 *     targets (on the older 10 kohm divider of those two thermistors); pump, fan and
 *     enables as set; the tank floats. A switched-off heater's thermistors cool from where
 *     they were toward 25 C at COOLING_PER_SECOND, as a water loop does. The heads in the
 *     water loops (standin.c; addresses 0-7 in loop 0, 8-11 in loop 1) follow the head water.
 *   ink/vacuum board: each vacuum reads its target once set; pumps fill 40 % a second,
 *     purge groups (0 white, 2 CMYK) use 20 % a second, both at once.
 *   bulk ink sensor: the bulk bottle levels.
 *   motion-I/O board: keeps its five relays (left and right heater power, table vacuum
 *     zones 1 and 2, vacuum footswitch) as set; its status reads the e-stop released
 *     unless the environment variable SIUSBXP_ESTOP is set (and not "0"), the vacuum on
 *     while a table zone is, then the relays.
 *
 * The legacy ink boards pump001_pmp1 and pump001_pmp2 answer as the ink/vacuum board.
 *
 * Entry points: SI_GetNumDevices, SI_GetProductString, SI_Open, SI_Close, SI_Read,
 * SI_Write, SI_FlushBuffers, SI_SetTimeouts, SI_DeviceIOControl (code 1: the device
 * information block), and SI_EnableDevice, which stands for the device manager's
 * enable/disable of a board by serial number.
 */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define SI_SUCCESS 0x00
#define SI_INVALID_HANDLE 0x01
#define SI_READ_ERROR 0x02
#define SI_INVALID_PARAMETER 0x06
#define SI_DEVICE_IO_FAILED 0x08
#define SI_READ_TIMED_OUT 0x0D
#define SI_DEVICE_NOT_FOUND 0xFF

#define MSG_SIZE 64
#define INFO_SIZE 12

typedef struct board board;
typedef void (*handler)(board *b, const uint8_t *request, uint8_t *reply);

struct board {
    const char *serial;
    const char *description;
    uint8_t info[INFO_SIZE];  /* bootloader, library, application version; signature; device code; app running */
    handler answer;
    int disabled;
    int open;
    uint8_t held[256][MSG_SIZE];
    uint8_t outputs[8];
    uint8_t reply[MSG_SIZE];
    int replyReady;
};

static void answer_held(board *b, const uint8_t *request, uint8_t *reply)
{
    memcpy(b->held[request[0]], request, MSG_SIZE);
    memcpy(reply, b->held[request[0]], MSG_SIZE);
}

#define PAYLOAD 2
#define AMBIENT_COUNT 696  /* 25 C */

static double tankLevel[6] = { 100, 100, 100, 100, 100, 100 };
static double bulkLevel[10] = { 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000 };

extern double standinHeadCelsius[16];

/* A thermistor (10 kohm at 25 C, B 3950) on the low side of pullup into a 10-bit ADC on 3.3 V. */
static double count_celsius(int count, double pullup)
{
    double v = 3.3 * count / 1023.0;
    return 1.0 / (1.0 / 298.15 + log(pullup * v / (3.3 - v) / 10000.0) / 3950.0) - 273.15;
}

static int celsius_count(double celsius, double pullup)
{
    double r = 10000.0 * exp(3950.0 * (1.0 / (celsius + 273.15) - 1.0 / 298.15));
    return (int)lround(1023.0 * r / (r + pullup));
}

static int16_t get16(const uint8_t *p) { int16_t v; memcpy(&v, p, 2); return v; }
static void put16(uint8_t *p, int v) { int16_t w = (int16_t)v; memcpy(p, &w, 2); }

#define COOLING_PER_SECOND 0.02  /* degrees C */

/* Degrees C of what each heater warms (in the order of its enable: the CMYK tank, the white
   tank, water loops 0 and 1), as last answered. */
static double heatedCelsius[4] = { 25, 25, 25, 25 };
static struct timespec lastWarmed;

/* The heaters' thermistor counts at their targets, in the order of their enables. */
static void hot_counts(const uint8_t *heater, const uint8_t *supply, int hot[4])
{
    hot[0] = get16(heater + 4);
    hot[1] = get16(heater + 13);
    hot[2] = get16(supply + 4) ? get16(supply + 4) - get16(supply) : AMBIENT_COUNT;
    hot[3] = get16(supply + 15) ? get16(supply + 15) - get16(supply + 11) : AMBIENT_COUNT;
}

/* Each heater's thermistors, and the heads in its water loop, at its target while it is
   enabled and cooling toward 25 C since the last answer while it is not. */
static void warm(const uint8_t *heater, const uint8_t *supply, const uint8_t *enable)
{
    struct timespec now;
    int hot[4];
    clock_gettime(CLOCK_MONOTONIC, &now);
    double cooling = lastWarmed.tv_sec ? COOLING_PER_SECOND * (now.tv_sec - lastWarmed.tv_sec + (now.tv_nsec - lastWarmed.tv_nsec) / 1e9) : 0;
    lastWarmed = now;
    hot_counts(heater, supply, hot);
    for (int i = 0; i < 4; i++)
        heatedCelsius[i] = enable[i] ? count_celsius(hot[i], 4700) : fmax(25.0, heatedCelsius[i] - cooling);
    for (int i = 0; i < 12; i++) {
        int loop = i < 8 ? 0 : 1, target = get16(supply + (loop ? 15 : 4));
        standinHeadCelsius[i] = enable[2 + loop] && target ? count_celsius(target, 4700) : fmax(25.0, standinHeadCelsius[i] - cooling);
    }
}

/* Heater board op-codes: 2-4 set filter count, heater and supply configs, 5-7 get them,
   8 data, 9 output (index, on), 10 heater enables. */
static void answer_heater(board *b, const uint8_t *request, uint8_t *reply)
{
    const uint8_t *heater = b->held[3] + PAYLOAD, *supply = b->held[4] + PAYLOAD, *enable = b->held[10] + PAYLOAD;
    uint8_t *data = reply + PAYLOAD;
    switch (request[0]) {
    case 5: case 6: case 7:
        memcpy(reply, b->held[request[0] - 3], MSG_SIZE);
        break;
    case 8: {
        int hot[4], count[4];
        hot_counts(heater, supply, hot);
        for (int i = 0; i < 4; i++)
            count[i] = enable[i] ? hot[i] : celsius_count(heatedCelsius[i], 4700);
        put16(data + 0, count[1]);   /* white tank */
        put16(data + 2, count[0]);   /* CMYK tank */
        put16(data + 4, count[2]);
        put16(data + 6, count[2]);
        put16(data + 8, count[3]);
        put16(data + 10, count[3]);
        put16(data + 12, celsius_count(standinHeadCelsius[0], 10000));
        put16(data + 14, celsius_count(standinHeadCelsius[8], 10000));
        put16(data + 16, 800);
        for (int i = 0; i < 4; i++)
            data[18 + i] = enable[i] ? 50 : 0;
        data[24] = b->outputs[4];
        data[25] = b->outputs[5];
        put16(data + 27, hot[2]);
        put16(data + 29, hot[3]);
        int floats = 0;
        for (int i = 0; i < 6; i++)
            if (tankLevel[i] < 50) floats |= 1 << i;
        put16(data + 31, floats);
        break;
    }
    case 9:
        if (request[PAYLOAD] < 8)
            b->outputs[request[PAYLOAD]] = request[PAYLOAD + 1];
        /* fall through */
    default:
        answer_held(b, request, reply);
    }
    warm(heater, supply, enable);
}

/* Ink/vacuum board op-codes: 2 set vacuums, 3 vacuum status, 4 board status, 5 run pump and
   6 run purge group (index, milliseconds), 7 valve (index, open). */
static void answer_inkvac(board *b, const uint8_t *request, uint8_t *reply)
{
    double seconds, target, level;
    uint32_t ms;
    switch (request[0]) {
    case 3:
        memcpy(reply, b->held[2], MSG_SIZE);
        for (int v = 0; v < 2; v++) {
            memcpy(&target, reply + PAYLOAD + v * 26, 8);
            memcpy(reply + PAYLOAD + v * 26 + 18, &target, 8);
        }
        break;
    case 4:
        break;   /* no shutdown */
    case 5: case 6:
        memcpy(&ms, request + PAYLOAD + 1, 4);
        seconds = ms / 1000.0;
        for (int t = 0; t < 6; t++) {
            int pump = request[0] == 5 && request[PAYLOAD] == t;
            int purged = request[0] == 6 && ((request[PAYLOAD] == 0 && t >= 4) || (request[PAYLOAD] == 2 && t < 4));
            if (pump) {
                level = tankLevel[t] + 40 * seconds;
                tankLevel[t] = level > 100 ? 100 : level;
                level = bulkLevel[t] - 40 * seconds;
                bulkLevel[t] = level < 0 ? 0 : level;
            } else if (purged) {
                level = tankLevel[t] - 20 * seconds;
                tankLevel[t] = level < 0 ? 0 : level;
            }
        }
        /* fall through */
    default:
        answer_held(b, request, reply);
    }
}

/* Motion-I/O board op-codes: 2 relays (0x00 off, 0xFE on, 0xFF unchanged), 3 status. */
static void answer_motion(board *b, const uint8_t *request, uint8_t *reply)
{
    const char *estop = getenv("SIUSBXP_ESTOP");
    if (request[0] == 2) {
        for (int i = 0; i < 5; i++)
            if (request[PAYLOAD + i] != 0xFF)
                b->outputs[i] = request[PAYLOAD + i] == 0xFE;
        answer_held(b, request, reply);
    } else if (request[0] == 3) {
        memcpy(reply, request, MSG_SIZE);
        reply[PAYLOAD] = estop && *estop && strcmp(estop, "0") != 0;
        reply[PAYLOAD + 1] = b->outputs[2] || b->outputs[3];
        memcpy(reply + PAYLOAD + 2, b->outputs, 5);
    } else {
        answer_held(b, request, reply);
    }
}

/* Bulk ink sensor op-codes: 2 set config, 3 get config, 4 data (ten counts), 5 error frequency. */
static void answer_bulk(board *b, const uint8_t *request, uint8_t *reply)
{
    if (request[0] == 3)
        memcpy(reply, b->held[2], MSG_SIZE);
    else if (request[0] == 4)
        for (int i = 0; i < 10; i++)
            put16(reply + PAYLOAD + 2 * i, (int)(bulkLevel[i] + 0.5));
    else
        answer_held(b, request, reply);
}

static board boards[] = {
    { "irismotion_0001", "Motion I/O board", {1, 2, 3, 1, 2, 0, 0x78, 0x56, 0x34, 0x12, 1, 1}, answer_motion },
    { "ttec1000_ink_0001", "Heater double board", {1, 2, 3, 1, 1, 4, 0x78, 0x56, 0x34, 0x12, 2, 1}, answer_heater },
    { "pump_vac_0001", "Ink/vacuum double board", {1, 2, 3, 1, 1, 7, 0x78, 0x56, 0x34, 0x12, 3, 1}, answer_inkvac },
    { "bulk_ink_0001", "Bulk ink sensor", {1, 2, 3, 1, 1, 0, 0x78, 0x56, 0x34, 0x12, 4, 1}, answer_bulk },
    { "pump001_pmp1", "Legacy ink board 1", {1, 0, 3, 1, 1, 0, 0x78, 0x56, 0x34, 0x12, 5, 1}, answer_inkvac },
    { "pump001_pmp2", "Legacy ink board 2", {1, 0, 3, 1, 1, 0, 0x78, 0x56, 0x34, 0x12, 5, 1}, answer_inkvac },
};
#define BOARD_COUNT (int)(sizeof(boards) / sizeof(boards[0]))

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* The n-th enabled board, or NULL. */
static board *enumerated(unsigned n)
{
    for (int i = 0; i < BOARD_COUNT; i++)
        if (!boards[i].disabled && n-- == 0)
            return &boards[i];
    return NULL;
}

/* Handles are the board's position plus one; a disabled board's handle is dead. */
static board *from_handle(void *h)
{
    intptr_t i = (intptr_t)h - 1;
    if (i < 0 || i >= BOARD_COUNT || !boards[i].open || boards[i].disabled)
        return NULL;
    return &boards[i];
}

int SI_GetNumDevices(uint32_t *count)
{
    pthread_mutex_lock(&lock);
    uint32_t n = 0;
    while (enumerated(n))
        n++;
    *count = n;
    pthread_mutex_unlock(&lock);
    return SI_SUCCESS;
}

int SI_GetProductString(uint32_t n, char *text, uint32_t options)
{
    pthread_mutex_lock(&lock);
    board *b = enumerated(n);
    int status = SI_SUCCESS;
    if (!b)
        status = SI_DEVICE_NOT_FOUND;
    else if (options == 0)
        strcpy(text, b->serial);
    else if (options == 1)
        strcpy(text, b->description);
    else if (options == 3)
        strcpy(text, "10C4");
    else if (options == 4)
        strcpy(text, "EA61");
    else
        status = SI_INVALID_PARAMETER;
    pthread_mutex_unlock(&lock);
    return status;
}

int SI_Open(uint32_t n, void **handle)
{
    pthread_mutex_lock(&lock);
    board *b = enumerated(n);
    int status = SI_DEVICE_NOT_FOUND;
    if (b && !b->open) {
        b->open = 1;
        b->replyReady = 0;
        *handle = (void *)(intptr_t)(b - boards + 1);
        status = SI_SUCCESS;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

int SI_Close(void *h)
{
    pthread_mutex_lock(&lock);
    intptr_t i = (intptr_t)h - 1;
    int status = SI_INVALID_HANDLE;
    if (i >= 0 && i < BOARD_COUNT && boards[i].open) {
        boards[i].open = 0;
        status = SI_SUCCESS;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

int SI_Write(void *h, const uint8_t *buffer, uint32_t length, uint32_t *written, void *overlapped)
{
    pthread_mutex_lock(&lock);
    board *b = from_handle(h);
    int status = SI_DEVICE_IO_FAILED;
    if (b) {
        uint8_t request[MSG_SIZE] = {0};
        memcpy(request, buffer, length < MSG_SIZE ? length : MSG_SIZE);
        memset(b->reply, 0, MSG_SIZE);
        b->answer(b, request, b->reply);
        b->reply[0] = request[0];
        b->replyReady = 1;
        *written = length;
        status = SI_SUCCESS;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

int SI_Read(void *h, uint8_t *buffer, uint32_t length, uint32_t *read, void *overlapped)
{
    pthread_mutex_lock(&lock);
    board *b = from_handle(h);
    int status = SI_DEVICE_IO_FAILED;
    *read = 0;
    if (b && !b->replyReady) {
        status = SI_READ_TIMED_OUT;
    } else if (b) {
        uint32_t n = length < MSG_SIZE ? length : MSG_SIZE;
        memcpy(buffer, b->reply, n);
        *read = n;
        b->replyReady = 0;
        status = SI_SUCCESS;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

int SI_FlushBuffers(void *h, uint8_t flushTransmit, uint8_t flushReceive)
{
    pthread_mutex_lock(&lock);
    board *b = from_handle(h);
    if (b && flushReceive)
        b->replyReady = 0;
    pthread_mutex_unlock(&lock);
    return b ? SI_SUCCESS : SI_INVALID_HANDLE;
}

int SI_SetTimeouts(uint32_t readTimeout, uint32_t writeTimeout)
{
    return SI_SUCCESS;
}

int SI_DeviceIOControl(void *h, uint32_t code, uint8_t *in, uint32_t bytesToRead,
                       uint8_t *out, uint32_t bytesToWrite, uint32_t *succeeded)
{
    pthread_mutex_lock(&lock);
    board *b = from_handle(h);
    int status = SI_INVALID_HANDLE;
    if (b && code == 1 && bytesToRead >= INFO_SIZE) {
        memcpy(in, b->info, INFO_SIZE);
        *succeeded = INFO_SIZE;
        status = SI_SUCCESS;
    } else if (b) {
        status = SI_INVALID_PARAMETER;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

int SI_EnableDevice(const char *serial, int enable)
{
    pthread_mutex_lock(&lock);
    int status = SI_DEVICE_NOT_FOUND;
    for (int i = 0; i < BOARD_COUNT; i++) {
        if (strncmp(boards[i].serial, serial, strlen(serial)) == 0) {
            boards[i].disabled = !enable;
            if (!enable)
                boards[i].open = 0;
            status = SI_SUCCESS;
        }
    }
    pthread_mutex_unlock(&lock);
    return status;
}
