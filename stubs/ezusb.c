/*
 * Stand-in for the EZ-USB driver that CUSBCore calls (EzUsbDriver.dll).
 * No hardware here: a few simulated boards of vendor 0x0FBB, each with a 256-byte
 * EEPROM (a 16-byte ID at 0x20, a 4-byte revision at 0x30) that writes change, and an
 * FPGA that accepts a configuration load and keeps the registers it is sent.
 *
 * Vendor requests: 0xA2 EEPROM read/write at address value; 0xB0 a piece of the FPGA
 * configuration (value 1 starts a new load); 0xB1 reads the FPGA done flag (set once a
 * load has carried data; reading it ends the load); 0xB2 writes register value to
 * register index; 0xB3 reads register value.
 *
 * The carriage side (register map in IrisCarriageController.cs): the head voltage
 * controller keeps the 16 DAC words request 0xC2 sends; a supply's output falls as its
 * word rises, volts = (3000 - counts) / 50 between 0 and 60 (the V39 channel's words are
 * scaled by 0.3749 on the way in), and 0xC1 reads the outputs back through the 4700 /
 * 104700 divider into a 2.5 V, 12-bit ADC, 0 on channels whose power bit (register 0x18)
 * is off, followed by 16 head thermistor
 * words at each head's temperature (standin.c: 40 C until the heater board heats the water
 * loops, or EZ_SetHeadTemperature, a stand-in-only export, sets one). Registers 0x04-0x07 (the
 * position counter) read the count last written plus the carriage's linear-encoder travel
 * since then (standin.c, from axis Z of dmc.c); reading 0x04 latches the count that 0x05-0x07
 * then read. Swaths come through endpoint 0x02 into an image FIFO of 8: raising timed fire
 * (control bit 0) fires the oldest at once, and while automatic head reset or PLL fire
 * (bits 1, 2) is on one is printed every 200 ms; strobe 0x01 bit 0 empties it, register
 * 0x48 counts it. A shutter's status (0x21, 0x31) follows its mode (0x20, 0x30): the
 * interlock is always fine, the lamp is cool unless standby or high power is on, and the
 * shutter is open with its open bit.
 */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <time.h>

extern double standinHeadCelsius[16];
extern double standinCarriageMicrons;

#define FIFO_SWATHS 8
#define PASS_MS 200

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
    uint16_t dac[16];
    int fifo;
    long fifoSince;
    double positionSetAt;  /* the carriage's linear encoder when the position counter was written */
    uint32_t positionLatched;
} board;

static board boards[] = {
    { 0x0FBB, 0x3225, "T660-0001", "T660 CARRIAGE", {1, 4, 0x01, 0x2C} },
    { 0x0FBB, 0x3214, "FPGA-0002", "FPGA TESTER", {2, 0, 0x00, 0x07} },
    { 0x0FBB, 0x3301, "UNKN-0003", "", {0, 1, 0x00, 0x01} },
};
#define BOARD_COUNT (int)(sizeof(boards) / sizeof(boards[0]))

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static long now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000L + t.tv_nsec / 1000000L;
}

/* Prints the swaths whose pass time has passed while head reset or PLL fire is on. */
static void fifo_update(board *b)
{
    long now = now_ms();
    if (!(b->registers[0x00] & 0x06) || b->fifo == 0) {
        b->fifoSince = now;
        return;
    }
    while (b->fifo > 0 && now - b->fifoSince >= PASS_MS) {
        b->fifo--;
        b->fifoSince += PASS_MS;
    }
}

static uint16_t thermistor_count(double celsius)
{
    double r = 10000.0 * exp(3950.0 * (1.0 / (celsius + 273.15) - 1.0 / 298.15));
    return (uint16_t)lround(4095.0 * r / (r + 4700.0));
}

static uint16_t output_count(board *b, int channel)
{
    double counts = channel == 15 ? b->dac[channel] / 0.37490627343164207 : b->dac[channel];
    double volts = fmin(60.0, fmax(0.0, (3000.0 - counts) / 50.0));
    return (uint16_t)lround(volts * 4700.0 / 104700.0 / 2.5 * 4095.0);
}

static int channel_powered(board *b, int channel)
{
    uint8_t power = b->registers[0x18];
    if (channel < 12)
        return power & (1 << (channel / 2));
    return channel == 15 && (power & 0x40);
}

static void write_register(board *b, uint8_t reg, uint8_t value)
{
    fifo_update(b);
    if (reg == 0x00 && (value & 0x01) && !(b->registers[0x00] & 0x01) && b->fifo > 0)
        b->fifo--;
    if (reg == 0x01 && (value & 0x01))
        b->fifo = 0;
    else if (reg != 0x01)
        b->registers[reg] = value;
    if (reg >= 0x04 && reg <= 0x07)
        b->positionSetAt = standinCarriageMicrons;
    fifo_update(b);
}

static uint8_t read_register(board *b, uint8_t reg)
{
    if (reg == 0x21 || reg == 0x31) {
        uint8_t mode = b->registers[reg - 1];
        return 0x01 | ((mode & 0x90) ? 0 : 0x02) | ((mode & 0x02) ? 0x04 : 0x08);
    }
    if (b->productId == 0x3225 && reg >= 0x04 && reg <= 0x07) {
        if (reg == 0x04) {
            uint32_t set = b->registers[4] | b->registers[5] << 8 | b->registers[6] << 16 | (uint32_t)b->registers[7] << 24;
            b->positionLatched = set + (uint32_t)lround(standinCarriageMicrons - b->positionSetAt);
        }
        return (uint8_t)(b->positionLatched >> (8 * (reg - 0x04)));
    }
    if (reg == 0x48) {
        fifo_update(b);
        return (uint8_t)b->fifo;
    }
    return b->registers[reg];
}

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
        write_register(b, value & 0xFF, (uint8_t)index);
        status = 0;
    } else if (b && request == 0xB3 && directionIn && length >= 1) {
        buffer[0] = read_register(b, value & 0xFF);
        *transferred = 1;
        status = 0;
    } else if (b && request == 0xC2 && !directionIn && length >= 32) {
        for (int i = 0; i < 16; i++)
            b->dac[i] = (uint16_t)(buffer[2 * i] << 8 | buffer[2 * i + 1]);
        *transferred = 32;
        status = 0;
    } else if (b && request == 0xC1 && directionIn && length >= 64) {
        for (int i = 0; i < 16; i++) {
            uint16_t volts = channel_powered(b, i) ? output_count(b, i) : 0;
            uint16_t temp = thermistor_count(standinHeadCelsius[i]);
            buffer[2 * i] = volts >> 8;
            buffer[2 * i + 1] = volts & 0xFF;
            buffer[32 + 2 * i] = temp >> 8;
            buffer[32 + 2 * i + 1] = temp & 0xFF;
        }
        *transferred = 64;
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

/* One transfer through an endpoint; a transfer to 0x02 is one swath for the image FIFO. */
int EZ_BulkTransfer(void *h, uint8_t address, uint8_t *buffer, int length, int *transferred)
{
    pthread_mutex_lock(&lock);
    board *b = from_handle(h);
    int status = -1;
    *transferred = 0;
    if (b && address == 0x02) {
        fifo_update(b);
        if (b->fifo < FIFO_SWATHS) {
            b->fifo++;
            *transferred = length;
            status = 0;
        }
    }
    pthread_mutex_unlock(&lock);
    return status;
}

/* Stand-in only: what the thermistor of a voltage-controller channel reads. */
void EZ_SetHeadTemperature(int channel, double celsius)
{
    if (channel >= 0 && channel < 16)
        standinHeadCelsius[channel] = celsius;
}
