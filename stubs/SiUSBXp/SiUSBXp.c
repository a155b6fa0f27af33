/*
 * Stand-in for the Silicon Labs USBXpress driver (SiUSBXp.dll) with USB programming cables plugged in (one
 * by default) and a CombiB30 lock behind them. Built into libSiUSBXp.so, which Mono loads for DllImport("SiUSBXp.dll").
 *
 * It exports the SI_* functions that DeviceFinder and SiUsbXpConnection call. Each request frame
 * ("$", 4 CRC chars, payload, CR) is answered with "$", 4 CRC chars, the source char 'B', the answer and
 * CR, computed from the state the lock keeps: written factory values are read back, the master code is
 * compared, writing the factory state leaves factory mode. A frame with a wrong CRC or an unknown request
 * gets no answer. An answer arrives over the serial line a piece at a time: each SI_CheckRXQueue finds up to
 * LINE_BYTES_PER_CHECK more bytes of it, about what 19200 baud carries between two checks of the connection.
 * Tests change anything else only through the SIStub_* functions at the end.
 */
#include <pthread.h>
#include <stdio.h>
#include <string.h>

#define SI_SUCCESS 0x00
#define SI_DEVICE_NOT_FOUND 0xFF
#define SI_WRITE_ERROR 0x04
#define SI_RX_EMPTY 0x00
#define SI_RX_READY 0x02
#define LINE_BYTES_PER_CHECK 16

static pthread_mutex_t mutex = PTHREAD_MUTEX_INITIALIZER;

static int plugged, silent;
static char master_code[9];
static char lock_state;
static char factory_state[3];
/* factory values as the lock stores them, in the form they are read: A wsa, B bgr, C version, D week, E year, F software id, V verifier id, Z inhibition factor */
static const char value_functions[] = "ABCDEFVZ";
static const int value_lengths[] = { 6, 4, 6, 2, 2, 2, 2, 8 };
static char values[8][9];
static char info_flash[4][4][33];
static char rx[128];
static unsigned int rx_length, rx_arrived;

static void reset(void)
{
    static const char *initial_values[] = { "00303A", "0012", "000002", "15", "09", "11", "07", "CCCCCCC0" };
    int i, row, b;

    plugged = 1;
    silent = 0;
    strcpy(master_code, "00123456");
    lock_state = 'C';
    strcpy(factory_state, "FF");
    for (i = 0; i < 8; i++)
        strcpy(values[i], initial_values[i]);
    /* segments A - D, 4 rows of 16 bytes: each byte holds its offset in the info flash */
    for (i = 0; i < 4; i++)
        for (row = 0; row < 4; row++)
            for (b = 0; b < 16; b++)
                sprintf(&info_flash[i][row][b * 2], "%02X", i * 64 + row * 16 + b);
    rx_length = 0;
    rx_arrived = 0;
}

static void ensure_initialized(void)
{
    static int initialized;
    if (!initialized)
    {
        reset();
        initialized = 1;
    }
}

/* The CRC of the frames, as Connection.SiUsbXp.Crc16 computes it, in 4 ASCII hex chars. */
static void crc16(const char *data, unsigned int length, char *out)
{
    unsigned short crc = 0, temp;
    unsigned int i;
    char text[5];

    for (i = 0; i < length; i++)
    {
        temp = (unsigned short)((unsigned char)data[i] ^ (crc >> 8));
        temp ^= (unsigned short)(temp >> 4);
        temp ^= (unsigned short)(temp >> 2);
        temp ^= (unsigned short)(temp >> 1);
        crc = (unsigned short)((crc << 8) ^ (temp << 15) ^ (temp << 2) ^ temp);
    }
    sprintf(text, "%04X", crc);
    memcpy(out, text, 4);
}

static void answer(const char *text)
{
    char body[64];
    unsigned int length;

    length = (unsigned int)snprintf(body, sizeof body, "B%s", text);
    rx[0] = '$';
    crc16(body, length, &rx[1]);
    memcpy(&rx[5], body, length);
    rx[5 + length] = '\r';
    rx_length = 6 + length;
    rx_arrived = 0;
}

static int value_index(char function)
{
    const char *found = strchr(value_functions, function);
    return function != 0 && found != NULL ? (int)(found - value_functions) : -1;
}

/* Answers one request payload (the frame without "$", CRC and CR). */
static void answer_request(const char *payload, unsigned int length)
{
    char text[64];
    int index;

    if (length == 1 && payload[0] == 'C')
        answer("L");
    else if (length == 10 && strncmp(payload, "AP", 2) == 0)
        answer(strncmp(payload + 2, master_code, 8) == 0 ? "C" : "E");
    else if (length == 3 && payload[0] == 'R' && payload[2] == 'U')
    {
        snprintf(text, sizeof text, "U%c", lock_state);
        answer(text);
    }
    else if (length == 3 && payload[0] == 'R' && payload[2] == 'H')
    {
        snprintf(text, sizeof text, "H%s", factory_state);
        answer(text);
    }
    else if (length == 3 && payload[0] == 'R' && (index = value_index(payload[2])) >= 0)
    {
        snprintf(text, sizeof text, "%c%s", payload[2], values[index]);
        answer(text);
    }
    else if (length == 5 && strncmp(payload, "RBI", 3) == 0 && payload[3] >= 'A' && payload[3] <= 'D' && payload[4] >= '0' && payload[4] <= '3')
    {
        snprintf(text, sizeof text, "I%s", info_flash[payload[3] - 'A'][payload[4] - '0']);
        answer(text);
    }
    else if (length == 5 && payload[0] == 'W' && payload[2] == 'H')
    {
        memcpy(factory_state, payload + 3, 2);
        answer("A");
    }
    else if (length > 3 && payload[0] == 'W' && (index = value_index(payload[2])) >= 0 && length - 3 == (unsigned int)value_lengths[index])
    {
        memcpy(values[index], payload + 3, length - 3);
        answer("A");
    }
}

int SI_GetNumDevices(unsigned int *numDevices)
{
    pthread_mutex_lock(&mutex);
    ensure_initialized();
    *numDevices = (unsigned int)plugged;
    pthread_mutex_unlock(&mutex);
    return SI_SUCCESS;
}

int SI_GetProductString(unsigned int deviceNum, char *deviceString, unsigned int flags)
{
    int status = SI_SUCCESS;

    pthread_mutex_lock(&mutex);
    ensure_initialized();
    if (deviceNum >= (unsigned int)plugged)
        status = SI_DEVICE_NOT_FOUND;
    else if (flags == 0)
        sprintf(deviceString, "cb30a%03u", deviceNum + 1);
    else
        strcpy(deviceString, "USBXpress Device");
    pthread_mutex_unlock(&mutex);
    return status;
}

int SI_Open(unsigned int device, void **handle)
{
    int status = SI_SUCCESS;

    pthread_mutex_lock(&mutex);
    ensure_initialized();
    if (device >= (unsigned int)plugged)
        status = SI_DEVICE_NOT_FOUND;
    else
    {
        *handle = (void *)1;
        rx_length = 0;
        rx_arrived = 0;
    }
    pthread_mutex_unlock(&mutex);
    return status;
}

int SI_Close(void *handle)
{
    return SI_SUCCESS;
}

int SI_SetTimeouts(unsigned int readTimeout, unsigned int writeTimeout)
{
    return SI_SUCCESS;
}

int SI_SetBaudRate(void *handle, unsigned int baudRate)
{
    return SI_SUCCESS;
}

int SI_SetLineControl(void *handle, unsigned short lineControl)
{
    return SI_SUCCESS;
}

int SI_Write(void *handle, const char *buffer, unsigned int bytesToWrite, unsigned int *bytesWritten, void *overlapped)
{
    char crc[4];
    int status = SI_SUCCESS;

    pthread_mutex_lock(&mutex);
    ensure_initialized();
    if (!plugged)
        status = SI_WRITE_ERROR;
    else
    {
        *bytesWritten = bytesToWrite;
        if (bytesToWrite >= 6 && buffer[0] == '$' && buffer[bytesToWrite - 1] == '\r' && !silent)
        {
            crc16(buffer + 5, bytesToWrite - 6, crc);
            if (memcmp(crc, buffer + 1, 4) == 0)
                answer_request(buffer + 5, bytesToWrite - 6);
        }
    }
    pthread_mutex_unlock(&mutex);
    return status;
}

int SI_CheckRXQueue(void *handle, unsigned int *numBytesInQueue, unsigned int *queueStatus)
{
    pthread_mutex_lock(&mutex);
    rx_arrived = rx_length - rx_arrived > LINE_BYTES_PER_CHECK ? rx_arrived + LINE_BYTES_PER_CHECK : rx_length;
    *numBytesInQueue = rx_arrived;
    *queueStatus = rx_arrived > 0 ? SI_RX_READY : SI_RX_EMPTY;
    pthread_mutex_unlock(&mutex);
    return SI_SUCCESS;
}

int SI_Read(void *handle, char *buffer, unsigned int bytesToRead, unsigned int *bytesReturned, void *overlapped)
{
    unsigned int count;

    pthread_mutex_lock(&mutex);
    count = bytesToRead < rx_arrived ? bytesToRead : rx_arrived;
    memcpy(buffer, rx, count);
    memmove(rx, rx + count, rx_length - count);
    rx_length -= count;
    rx_arrived -= count;
    *bytesReturned = count;
    pthread_mutex_unlock(&mutex);
    return SI_SUCCESS;
}

/* Test controls: the state of cable and lock as it was plugged in. */
void SIStub_Reset(void)
{
    pthread_mutex_lock(&mutex);
    reset();
    pthread_mutex_unlock(&mutex);
}

/* Test controls: the number of cables plugged in (0 pulls them all out); cable n has the serial number cb30a00n. */
void SIStub_SetPlugged(int cables)
{
    pthread_mutex_lock(&mutex);
    ensure_initialized();
    plugged = cables;
    pthread_mutex_unlock(&mutex);
}

/* Test controls: a lock that answers nothing (1) or answers again (0). */
void SIStub_SetSilent(int isSilent)
{
    pthread_mutex_lock(&mutex);
    ensure_initialized();
    silent = isSilent;
    pthread_mutex_unlock(&mutex);
}

/* Test controls: the master code the lock accepts (8 digits). */
void SIStub_SetMasterCode(const char *code)
{
    pthread_mutex_lock(&mutex);
    ensure_initialized();
    snprintf(master_code, sizeof master_code, "%s", code);
    pthread_mutex_unlock(&mutex);
}
