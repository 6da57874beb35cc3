/*
 * Stand-in for DRALERIA_PMG1.dll, the driver of the PMGTI programming device, which can't be had
 * here. It exports the functions that Draleria.TVSPro.Pmgti/ProgrammingDevice.cs imports and
 * plays a device in memory: the memory modules of a receiver (one-time data, relays A-D, password,
 * 2048 transmitter slots read and written in blocks of 64) and of an RFID reader (relays A-B,
 * 2048 transponder slots), the virtual serial range of a module, a transmitter and an RFID tag
 * lying on the device, the status (always idle) and the last error. What is written is kept and
 * read back until the process ends; a module keeps its own id, whatever id is written to it or
 * when it is cleared.
 *
 * What lies on the device is set through environment variables; a changed value is taken at the
 * next PmgtiOpen, as if the thing were placed on the device then:
 *   PMGTI_STUB_MODULE       radio[:ID] | rfid[:ID] | virtual:START,COUNT | none (also when unset);
 *                           ID is the module's id (0 when left out)
 *   PMGTI_STUB_TRANSMITTER  SERIAL,LOSTINDEX,ORIGINALSERIAL,BATTERY (unset: no transmitter)
 *   PMGTI_STUB_TAG          SERIAL,LOSTINDEX,ORIGINALSERIAL (unset: no tag)
 * Memory calls for a module that isn't in the device fail with the device's error numbers
 * (ProgrammingDevice.Errors), as do transmitter and tag calls with nothing on the device.
 *
 * Ownership follows the runtime's marshalling: by-value classes are returned in fresh malloc'd
 * memory, which the runtime frees; strings and IntPtr returns point to buffers owned here. bool is
 * a 4-byte BOOL.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t BOOL;

enum { ERROR_READING_TRANSMITTER = 5, ERROR_WRITING_TRANSMITTER = 6, ERROR_CHECKING = 7,
       ERROR_READING_EEPROM = 8, ERROR_WRITING_EEPROM = 9, RFID_NO_TAG = 14 };
enum Module { NONE, RADIO, RFID, VIRTUAL, UNKNOWN };
#define SLOTS 2048
#define BLOCK 64

/* Layouts of the C# classes and structs in Draleria.TVSPro.Pmgti, field by field. */
typedef struct { int32_t speicherModulId; BOOL locked; uint32_t lastUsed; char deviceKey[17]; } Receiver;
typedef struct { int32_t speicherModulId; BOOL locked; uint32_t lastUsed; } Reader;
typedef struct { uint32_t sltRel; uint8_t ba, rSperre; uint32_t rZeit; } Relais;
typedef struct { int32_t serialNo; uint8_t lostIndex, resync, tcode[8]; } ReceiverTransmitter;
typedef struct { int32_t serialNo; uint16_t lostIndex; uint8_t relaisA, relaisB; } ReaderTransponder;
typedef struct { BOOL rfid, radio, noModule, virtualNumbers; } MemoryType;
typedef struct { uint32_t start, count; } VirtualSerial;
typedef struct { uint32_t serialNo, lostIndex, originalSerialNo, batteryStatus; } Transmitter;
typedef struct { uint32_t serialNo; int32_t lostIndex; uint32_t originalSerialNo; } RfidTransponder;
typedef struct { char password[5]; } Password;

static Receiver receiver;
static Relais relais[4];
static ReceiverTransmitter senders[SLOTS];
static char password[5] = "0000";
static Reader reader;
static Relais rfidRelais[2];
static ReaderTransponder tags[SLOTS];
static char rfidPassword[5] = "0000";

static enum Module module;
static MemoryType memoryType;
static VirtualSerial virtualSerial;
static Transmitter transmitter;
static BOOL transmitterPresent;
static uint32_t anlage[2];
static RfidTransponder tag;
static BOOL tagPresent;
static uint32_t lastError;

static void *copy(const void *data, size_t size)
{
    void *p = malloc(size);
    memcpy(p, data, size);
    return p;
}

/* Returns the variable's value when it differs from the one seen before, else NULL. */
static const char *changed(const char *name, char **seen)
{
    const char *value = getenv(name);
    if (!value)
        value = "";
    if (*seen && strcmp(*seen, value) == 0)
        return NULL;
    free(*seen);
    *seen = strdup(value);
    return value;
}

static void place(void)
{
    static char *seenModule, *seenTransmitter, *seenTag;
    const char *v;
    if ((v = changed("PMGTI_STUB_MODULE", &seenModule))) {
        char kind[6] = "";
        int32_t id = 0;
        int end = 0;
        memset(&virtualSerial, 0, sizeof virtualSerial);
        sscanf(v, "%5[a-z]%n:%d%n", kind, &end, &id, &end);
        module = !*v || !strcmp(v, "none") ? NONE
            : sscanf(v, "virtual:%u,%u", &virtualSerial.start, &virtualSerial.count) == 2 ? VIRTUAL
            : v[end] ? UNKNOWN : !strcmp(kind, "radio") ? RADIO : !strcmp(kind, "rfid") ? RFID : UNKNOWN;
        if (module == RADIO)
            receiver.speicherModulId = id;
        if (module == RFID)
            reader.speicherModulId = id;
    }
    if ((v = changed("PMGTI_STUB_TRANSMITTER", &seenTransmitter))) {
        memset(anlage, 0, sizeof anlage);
        transmitterPresent = sscanf(v, "%u,%u,%u,%u", &transmitter.serialNo, &transmitter.lostIndex,
                                    &transmitter.originalSerialNo, &transmitter.batteryStatus) == 4;
    }
    if ((v = changed("PMGTI_STUB_TAG", &seenTag)))
        tagPresent = sscanf(v, "%u,%d,%u", &tag.serialNo, &tag.lostIndex, &tag.originalSerialNo) == 3;
}

/* True when the given module is in the device; else sets the error. */
static int need(enum Module m, uint32_t error)
{
    if (module != m)
        lastError = error;
    return module == m;
}

static BOOL fail(uint32_t error)
{
    lastError = error;
    return 0;
}

/* Virtual serial numbers */

VirtualSerial *PmgtiVirtRead(void) { return module == VIRTUAL ? &virtualSerial : NULL; }

BOOL PmgtiVirtDelete(void)
{
    if (!need(VIRTUAL, ERROR_WRITING_EEPROM))
        return 0;
    memset(&virtualSerial, 0, sizeof virtualSerial);
    return 1;
}

/* Receiver memory module */

Receiver *PmgtiMemReadEinmal(void)
{
    static const Receiver empty;
    return copy(need(RADIO, ERROR_READING_EEPROM) ? &receiver : &empty, sizeof receiver);
}

uint32_t PmgtiMemWriteEinmal(const Receiver *r)
{
    if (need(RADIO, ERROR_WRITING_EEPROM)) {
        int32_t id = receiver.speicherModulId;
        receiver = *r;
        receiver.speicherModulId = id;
    }
    return lastError;
}

BOOL PmgtiMemChkPass(const Password *p) { return need(RADIO, ERROR_CHECKING) && !strncmp(p->password, password, 5); }

BOOL PmgtiMemSetPass(const Password *p)
{
    if (!need(RADIO, ERROR_WRITING_EEPROM))
        return 0;
    memcpy(password, p->password, 5);
    return 1;
}

Relais *PmgtiMemReadRelais(uint8_t n)
{
    static const Relais empty;
    return copy(need(RADIO, ERROR_READING_EEPROM) ? &relais[n] : &empty, sizeof empty);
}

uint32_t PmgtiMemWriteRelais(uint8_t n, const Relais *r)
{
    if (need(RADIO, ERROR_WRITING_EEPROM))
        relais[n] = *r;
    return lastError;
}

/* first is the first slot of the block (0, 64, 128 …); a block holds 64 slots. */
ReceiverTransmitter *PmgtiMemReadSender64(uint32_t first)
{
    static ReceiverTransmitter empty[BLOCK];
    return need(RADIO, ERROR_READING_EEPROM) ? &senders[first] : empty;
}

uint32_t PmgtiMemWriteSender64(uint32_t first, const ReceiverTransmitter *data)
{
    if (need(RADIO, ERROR_WRITING_EEPROM))
        memcpy(&senders[first], data, BLOCK * sizeof *data);
    return lastError;
}

ReceiverTransmitter *PmgtiMemReadSender(uint32_t i)
{
    static const ReceiverTransmitter empty;
    return copy(need(RADIO, ERROR_READING_EEPROM) ? &senders[i] : &empty, sizeof empty);
}

uint32_t PmgtiMemWriteSender(uint32_t i, const ReceiverTransmitter *data)
{
    if (need(RADIO, ERROR_WRITING_EEPROM))
        senders[i] = *data;
    return lastError;
}

uint32_t PmgtiMemClear(void)
{
    if (need(RADIO, ERROR_WRITING_EEPROM)) {
        int32_t id = receiver.speicherModulId;
        memset(&receiver, 0, sizeof receiver);
        receiver.speicherModulId = id;
        memset(relais, 0, sizeof relais);
        memset(senders, 0, sizeof senders);
    }
    return lastError;
}

/* The device frees its transfer memory; the data stays in the module. */
uint32_t PmgtiMemFree(void) { return 0; }

/* Reader memory module */

Reader *PmgtiRfidMemReadEinmal(void)
{
    static const Reader empty;
    return copy(need(RFID, ERROR_READING_EEPROM) ? &reader : &empty, sizeof reader);
}

uint32_t PmgtiRfidMemWriteEinmal(const Reader *r)
{
    if (need(RFID, ERROR_WRITING_EEPROM)) {
        int32_t id = reader.speicherModulId;
        reader = *r;
        reader.speicherModulId = id;
    }
    return lastError;
}

BOOL PmgtiRfidMemChkPass(const Password *p) { return need(RFID, ERROR_CHECKING) && !strncmp(p->password, rfidPassword, 5); }

BOOL PmgtiRfidMemSetPass(const Password *p)
{
    if (!need(RFID, ERROR_WRITING_EEPROM))
        return 0;
    memcpy(rfidPassword, p->password, 5);
    return 1;
}

Relais *PmgtiRfidMemReadRelais(uint8_t n)
{
    static const Relais empty;
    return copy(need(RFID, ERROR_READING_EEPROM) ? &rfidRelais[n] : &empty, sizeof empty);
}

uint32_t PmgtiRfidMemWriteRelais(uint8_t n, const Relais *r)
{
    if (need(RFID, ERROR_WRITING_EEPROM))
        rfidRelais[n] = *r;
    return lastError;
}

ReaderTransponder *PmgtiRfidMemReadTag64(uint32_t first)
{
    static ReaderTransponder empty[BLOCK];
    return need(RFID, ERROR_READING_EEPROM) ? &tags[first] : empty;
}

uint32_t PmgtiRfidMemWriteTag64(uint32_t first, const ReaderTransponder *data)
{
    if (need(RFID, ERROR_WRITING_EEPROM))
        memcpy(&tags[first], data, BLOCK * sizeof *data);
    return lastError;
}

uint32_t PmgtiRfidMemClear(void)
{
    if (need(RFID, ERROR_WRITING_EEPROM)) {
        int32_t id = reader.speicherModulId;
        memset(&reader, 0, sizeof reader);
        reader.speicherModulId = id;
        memset(rfidRelais, 0, sizeof rfidRelais);
        memset(tags, 0, sizeof tags);
    }
    return lastError;
}

uint32_t PmgtiRfidMemFree(void) { return 0; }

/* Device */

BOOL PmgtiOpen(uint32_t systemProgDevice, uint32_t systemRadio, uint32_t systemRfid, BOOL logging)
{
    place();
    lastError = 0;
    return 1;
}

BOOL PmgtiTestRfid(void) { return module == RFID; }
BOOL PmgtiTestFunk(void) { return module == RADIO; }
BOOL PmgtiClose(BOOL logging) { return 1; }

char *PmgtiGetStatus(uint32_t *status)
{
    *status = 0;
    return "bereit";
}

MemoryType *PmgtiMemChk(void)
{
    memoryType.radio = module == RADIO;
    memoryType.rfid = module == RFID;
    memoryType.noModule = module == NONE;
    memoryType.virtualNumbers = module == VIRTUAL;
    return &memoryType;
}

char *PmgtiGetError(uint32_t *error)
{
    static char text[32];
    *error = lastError;
    snprintf(text, sizeof text, lastError ? "Fehler %u" : "kein Fehler", lastError);
    return text;
}

uint32_t PmgtiCancel(void) { return 0; }

uint32_t PmgtiResetError(void)
{
    lastError = 0;
    return 0;
}

char *PmgtiGetDllVersion(void) { return "DRALERIA_PMG1 stand-in"; }

/* The stand-in device's own serial number: low part 1, high part 0. */
uint32_t PmgtiSerial(BOOL high) { return high ? 0 : 1; }

/* Transmitter and RFID tag on the device */

BOOL PmgtiTxReadAll(void) { return transmitterPresent ? 1 : fail(ERROR_READING_TRANSMITTER); }
BOOL PmgtiTxReadCfgSer(void) { return PmgtiTxReadAll(); }
BOOL PmgtiTxReadTasBatt(void) { return PmgtiTxReadAll(); }

Transmitter *PmgtiTxGetData(void) { return transmitterPresent ? &transmitter : NULL; }

RfidTransponder *PmgtiRfidTagRead(BOOL logging) { return tagPresent ? &tag : NULL; }

/* Writes serial number and lost index; the original serial number stays. */
BOOL PmgtiTxWriteKeyCfgSer(const Transmitter *t)
{
    if (!transmitterPresent)
        return fail(ERROR_WRITING_TRANSMITTER);
    transmitter.serialNo = t->serialNo;
    transmitter.lostIndex = t->lostIndex;
    return 1;
}

BOOL PmgtiTxWriteSync(const Transmitter *t) { return PmgtiTxWriteKeyCfgSer(t); }
BOOL PmgtiTxWriteSyncKeyCfgSer(const Transmitter *t) { return PmgtiTxWriteKeyCfgSer(t); }

BOOL PmgtiRfidTagWrite(const RfidTransponder *t)
{
    if (!tagPresent)
        return fail(RFID_NO_TAG);
    tag.serialNo = t->serialNo;
    tag.lostIndex = t->lostIndex;
    return 1;
}

/* high: false writes the low part of the Anlagenschlüssel, true the high part. The part is kept
 * for the transmitter or tag written next, so it needs no transmitter on the device. */
BOOL PmgtiTxSetAnlage(BOOL high, uint32_t part)
{
    anlage[high != 0] = part;
    return 1;
}
