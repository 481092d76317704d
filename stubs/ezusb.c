/*
 * Stand-in for the EZ-USB driver that CUSBCore calls (EzUsbDriver.dll).
 * No hardware here: a few simulated boards of vendor 0x0FBB, each with a 256-byte
 * EEPROM (a 16-byte ID at 0x20, a 4-byte revision at 0x30) that writes change, and an
 * FPGA that accepts a configuration load and keeps the registers it is sent.
 *
 * Vendor requests: 0xA2 EEPROM read/write at address value; 0xB0 a piece of the FPGA
 * configuration (value 1 starts a new load); 0xB1 reads the FPGA done flag (set once a
 * load has carried data; reading it ends the load); 0xB2 writes register value to
 * register index.
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>

#define EEPROM_SIZE 256

typedef struct {
    uint16_t vendorId;
    uint16_t productId;
    const char *serial;
    const char *eepromId;
    uint8_t revision[4];
    int open;
    int initialised;
    uint8_t eeprom[EEPROM_SIZE];
    long fpgaBytes;
    uint8_t registers[256];
} board;

static board boards[] = {
    { 0x0FBB, 0x3225, "T660-0001", "T660 CARRIAGE", {1, 4, 0x01, 0x2C} },
    { 0x0FBB, 0x3214, "FPGA-0002", "FPGA TESTER", {2, 0, 0x00, 0x07} },
    { 0x0FBB, 0x3301, "UNKN-0003", "", {0, 1, 0x00, 0x01} },
};
#define BOARD_COUNT (int)(sizeof(boards) / sizeof(boards[0]))

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static board *from_handle(void *h)
{
    intptr_t i = (intptr_t)h - 1;
    if (i < 0 || i >= BOARD_COUNT || !boards[i].open)
        return NULL;
    return &boards[i];
}

int EZ_DeviceCount(void)
{
    return BOARD_COUNT;
}

int EZ_Open(int index, void **handle)
{
    if (index < 0 || index >= BOARD_COUNT)
        return -1;
    pthread_mutex_lock(&lock);
    board *b = &boards[index];
    if (!b->initialised) {
        strncpy((char *)b->eeprom + 0x20, b->eepromId, 16);
        memcpy(b->eeprom + 0x30, b->revision, 4);
        b->initialised = 1;
    }
    b->open++;
    *handle = (void *)(intptr_t)(index + 1);
    pthread_mutex_unlock(&lock);
    return 0;
}

void EZ_Close(void *h)
{
    pthread_mutex_lock(&lock);
    board *b = from_handle(h);
    if (b)
        b->open--;
    pthread_mutex_unlock(&lock);
}

int EZ_GetDeviceInfo(void *h, uint16_t *vendorId, uint16_t *productId, uint8_t *maxPacketSize,
                     char *serial, int serialLength)
{
    board *b = from_handle(h);
    if (!b)
        return -1;
    *vendorId = b->vendorId;
    *productId = b->productId;
    *maxPacketSize = 64;
    strncpy(serial, b->serial, serialLength - 1);
    return 0;
}

int EZ_ControlTransfer(void *h, int directionIn, uint8_t request, uint16_t value, uint16_t index,
                       uint8_t *buffer, int length, int *transferred)
{
    pthread_mutex_lock(&lock);
    board *b = from_handle(h);
    int status = -1;
    *transferred = 0;
    if (b && request == 0xA2 && value + length <= EEPROM_SIZE) {
        if (directionIn)
            memcpy(buffer, b->eeprom + value, length);
        else
            memcpy(b->eeprom + value, buffer, length);
        *transferred = length;
        status = 0;
    } else if (b && request == 0xB0 && !directionIn) {
        if (value == 1)
            b->fpgaBytes = 0;
        b->fpgaBytes += length;
        *transferred = length;
        status = 0;
    } else if (b && request == 0xB1 && directionIn && length >= 1) {
        buffer[0] = b->fpgaBytes > 0;
        b->fpgaBytes = 0;
        *transferred = 1;
        status = 0;
    } else if (b && request == 0xB2 && !directionIn) {
        b->registers[value & 0xFF] = (uint8_t)index;
        status = 0;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

int EZ_ResetEndpoint(void *h, uint8_t address)
{
    return from_handle(h) ? 0 : -1;
}

int EZ_AbortEndpoint(void *h, uint8_t address)
{
    return from_handle(h) ? 0 : -1;
}
