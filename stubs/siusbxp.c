/*
 * Stand-in for SiUSBXp.dll, the USBXpress host library, and the boards behind it.
 * No hardware here: a few simulated boards, found by their serial numbers, each keeping
 * what it was last sent. A board answers each 64-byte request with one reply of the same
 * op-code (byte 0), built from what it holds: a board with no handler of its own
 * answers an op-code with the last payload it was sent under that op-code.
 *
 * Entry points: SI_GetNumDevices, SI_GetProductString, SI_Open, SI_Close, SI_Read,
 * SI_Write, SI_FlushBuffers, SI_SetTimeouts, SI_DeviceIOControl (code 1: the device
 * information block), and SI_EnableDevice, which stands for the device manager's
 * enable/disable of a board by serial number.
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>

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
    uint8_t reply[MSG_SIZE];
    int replyReady;
};

static void answer_held(board *b, const uint8_t *request, uint8_t *reply)
{
    memcpy(b->held[request[0]], request, MSG_SIZE);
    memcpy(reply, b->held[request[0]], MSG_SIZE);
}

static board boards[] = {
    { "irismotion_0001", "Motion I/O board", {1, 2, 3, 1, 2, 0, 0x78, 0x56, 0x34, 0x12, 1, 1}, answer_held },
    { "ttec1000_ink_0001", "Heater double board", {1, 2, 3, 1, 1, 4, 0x78, 0x56, 0x34, 0x12, 2, 1}, answer_held },
    { "pump_vac_0001", "Ink/vacuum double board", {1, 2, 3, 1, 1, 7, 0x78, 0x56, 0x34, 0x12, 3, 1}, answer_held },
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
