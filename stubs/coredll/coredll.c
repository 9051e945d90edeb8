/*
 * Stand-in for Windows CE's coredll.dll on a ConnectCore board, for running the drivers here.
 * Mono loads it as libcoredll.so for DllImport("coredll.dll"). It plays the board's devices:
 *   "PIO1:"          a table of GPIO pins (the driver's 24-byte message: pin, mode, block, flags, value)
 *   "I2C1:"          a bus with an 8-bit IO expander at 0x20 (input, output, inversion, config registers)
 *   "SPI1:".."SPI4:" SPI ports wired as loopbacks
 * plus the clock, CeRunAppAtTime, the watchdog timers and LocalAlloc/LocalFree below 4 GB.
 * Pin levels are shared with the outside through the file named by BOARD_STATE, one "pin level"
 * line a pin: input pins are read from it (a missing pin reads High), output levels written to it.
 * The expander's input pins 0 to 7 are lines 256 to 263 there, past the PIO pin numbers.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <sys/mman.h>
#include <sys/time.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;
#define TRUE 1
#define FALSE 0
#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)

/* ---- handles ---- */
enum { DEV_NONE, DEV_PIO, DEV_I2C, DEV_SPI };
#define MAX_HANDLES 64
#define HANDLE_BASE 0x1000
static struct { int dev; int port; } handles[MAX_HANDLES];

#define SPI_PORTS 4
#define DCB_MAX 128
static struct spi_port {
	int open;
	uint32_t clock_mode, bit_order, cs_pol;
	unsigned char dcb[DCB_MAX];
	unsigned char timeouts[20];
} spi[SPI_PORTS];

static int handle_slot(void *h)
{
	intptr_t i = (intptr_t)h - HANDLE_BASE;
	if (i < 0 || i >= MAX_HANDLES || handles[i].dev == DEV_NONE)
		return -1;
	return (int)i;
}

static void narrow(const WCHAR *w, char *out, size_t n)
{
	size_t i = 0;
	for (; w && w[i] && i + 1 < n; i++)
		out[i] = (char)w[i];
	out[i] = 0;
}

void *CreateFileW(const WCHAR *name, DWORD access, DWORD share, void *sec, DWORD disp, DWORD flags, void *tmpl)
{
	char n[32];
	int dev = DEV_NONE, port = 0, i;
	narrow(name, n, sizeof n);
	if (!strcmp(n, "PIO1:"))
		dev = DEV_PIO;
	else if (!strcmp(n, "I2C1:"))
		dev = DEV_I2C;
	else if (!strncmp(n, "SPI", 3) && n[3] >= '1' && n[3] <= '4' && !strcmp(n + 4, ":")) {
		dev = DEV_SPI;
		port = n[3] - '1';
		if (spi[port].open)
			return INVALID_HANDLE_VALUE; /* no sharing */
	}
	if (dev == DEV_NONE)
		return INVALID_HANDLE_VALUE;
	for (i = 0; i < MAX_HANDLES; i++)
		if (handles[i].dev == DEV_NONE) {
			handles[i].dev = dev;
			handles[i].port = port;
			if (dev == DEV_SPI)
				spi[port].open = 1;
			return (void *)(intptr_t)(HANDLE_BASE + i);
		}
	return INVALID_HANDLE_VALUE;
}

BOOL CloseHandle(void *h)
{
	int i = handle_slot(h);
	if (i < 0)
		return FALSE;
	if (handles[i].dev == DEV_SPI)
		spi[handles[i].port].open = 0;
	handles[i].dev = DEV_NONE;
	return TRUE;
}

/* ---- GPIO pins ---- */
#define PINS 256
#define EXPANDER_LINE PINS /* the state file's line of the IO expander's pin 0 */
#define STATE_LINES (PINS + 8)
enum { GPIO_UNCONFIG, GPIO_INPUT, GPIO_OUTPUT, GPIO_IRQ };
#define FLAG_INTR_LEVEL 1 /* set: edge */
#define FLAG_INTR_INVER 2 /* set: low / falling */
static struct { uint32_t mode, block, flags, level; } pins[PINS];

static uint32_t rd32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static void wr32(unsigned char *p, uint32_t v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }

/* Reads the state file into levels[] (-1 where a pin has no line). */
static void read_state(int *levels)
{
	const char *path = getenv("BOARD_STATE");
	unsigned pin;
	int level;
	FILE *f;
	for (pin = 0; pin < STATE_LINES; pin++)
		levels[pin] = -1;
	if (!path || !(f = fopen(path, "r")))
		return;
	while (fscanf(f, "%u %d", &pin, &level) == 2)
		if (pin < STATE_LINES)
			levels[pin] = level ? 1 : 0;
	fclose(f);
}

static void write_state(unsigned pin, uint32_t level)
{
	const char *path = getenv("BOARD_STATE");
	char tmp[4096];
	int levels[STATE_LINES];
	unsigned i;
	FILE *f;
	if (!path)
		return;
	read_state(levels);
	levels[pin] = level ? 1 : 0;
	snprintf(tmp, sizeof tmp, "%s.%d", path, (int)getpid());
	if (!(f = fopen(tmp, "w")))
		return;
	for (i = 0; i < STATE_LINES; i++)
		if (levels[i] >= 0)
			fprintf(f, "%u %d\n", i, levels[i]);
	fclose(f);
	rename(tmp, path);
}

static uint32_t pin_level(unsigned pin)
{
	int levels[STATE_LINES];
	if (pins[pin].mode == GPIO_OUTPUT)
		return pins[pin].level;
	read_state(levels);
	return levels[pin] < 0 ? 1 : (uint32_t)levels[pin];
}

static void pin_message(unsigned char *m, unsigned pin)
{
	wr32(m + 4, pins[pin].mode);
	wr32(m + 8, pins[pin].block);
	wr32(m + 12, pins[pin].flags);
	wr32(m + 16, pin_level(pin));
}

/* Blocks until the pin's level meets its IRQ mode: a level, or an edge seen after its start. */
static BOOL wait_irq(unsigned pin)
{
	uint32_t want = (pins[pin].flags & FLAG_INTR_INVER) ? 0 : 1;
	int edge = pins[pin].flags & FLAG_INTR_LEVEL, armed = !edge;
	for (;;) {
		uint32_t level;
		if (pins[pin].mode != GPIO_IRQ)
			return FALSE;
		level = pin_level(pin);
		if (level != want)
			armed = 1;
		else if (armed)
			return TRUE;
		usleep(10000);
	}
}

static BOOL pio_ioctl(DWORD func, unsigned char *m, DWORD size)
{
	unsigned pin;
	if (!m || size < 20 || (pin = rd32(m)) >= PINS)
		return FALSE;
	switch (func) {
	case 2050: /* IOCTL_GPIO_CONFIG */
		if (rd32(m + 4) < GPIO_INPUT || rd32(m + 4) > GPIO_IRQ || rd32(m + 16) > 1)
			return FALSE;
		pins[pin].mode = rd32(m + 4);
		pins[pin].flags = rd32(m + 12);
		if (pins[pin].mode == GPIO_OUTPUT) {
			pins[pin].level = rd32(m + 16);
			write_state(pin, pins[pin].level);
		}
		return TRUE;
	case 2051: /* IOCTL_GPIO_WAIT_FOR_IRQ */
		return wait_irq(pin);
	case 2052: /* IOCTL_GPIO_RELEASE */
		pins[pin].mode = GPIO_UNCONFIG;
		return TRUE;
	case 2053: /* IOCTL_GPIO_BLOCK */
		pins[pin].block = rd32(m + 8) ? 1 : 0;
		return TRUE;
	}
	return FALSE;
}

/* ---- I2C bus with the IO expander at 0x20 ---- */
enum { REG_INPUT, REG_OUTPUT, REG_POL_INVERT, REG_CONFIG };
static unsigned char expander[4] = { 0, 0xFF, 0x00, 0xFF }; /* all inputs at reset */

static unsigned char expander_input(void)
{
	unsigned char config = expander[REG_CONFIG], expander_pins = 0;
	int levels[STATE_LINES], i;
	read_state(levels);
	for (i = 0; i < 8; i++) /* the levels outside on the input pins; one without a line is pulled up */
		expander_pins |= (levels[EXPANDER_LINE + i] != 0) << i;
	unsigned char inputs = (expander_pins ^ expander[REG_POL_INVERT]) & config;
	return inputs | (expander[REG_OUTPUT] & ~config);
}

/* The message: chip, addr, alen, a 4-byte address of the data block, count. */
static BOOL i2c_ioctl(DWORD func, unsigned char *m, DWORD size)
{
	unsigned char *data;
	uint32_t reg, count, i;
	if (!m || size < 20 || rd32(m) != 0x20)
		return FALSE; /* no chip answers at another address */
	reg = rd32(m + 4);
	data = (unsigned char *)(uintptr_t)rd32(m + 12);
	count = rd32(m + 16);
	if (!data || reg + count > 4)
		return FALSE;
	for (i = 0; i < count; i++) {
		if (func == 2049) /* IOCTL_I2C_READ */
			data[i] = reg + i == REG_INPUT ? expander_input() : expander[reg + i];
		else if (func == 2048) { /* IOCTL_I2C_WRITE */
			if (reg + i != REG_INPUT)
				expander[reg + i] = data[i];
		} else
			return FALSE;
	}
	return TRUE;
}

/* ---- SPI ports ---- */
static BOOL spi_ioctl(struct spi_port *p, DWORD func, unsigned char *in, DWORD nin, unsigned char *out,
		      DWORD nout, DWORD *returned)
{
	uint32_t *field = func == 2048 || func == 2049 ? &p->clock_mode
			: func == 2050 || func == 2051 ? &p->bit_order
			: func == 2052 || func == 2053 ? &p->cs_pol : NULL;
	uint32_t limit = func <= 2049 ? 3 : 1;
	if (field && func % 2 == 0) { /* set */
		if (!in || nin < 4 || rd32(in) > limit)
			return FALSE;
		*field = rd32(in);
		return TRUE;
	}
	if (field) { /* get: into the output buffer, or back into the input one */
		unsigned char *to = out && nout >= 4 ? out : in && nin >= 4 ? in : NULL;
		if (!to)
			return FALSE;
		wr32(to, *field);
		*returned = 4;
		return TRUE;
	}
	if (func != 2054) /* IOCTL_SERIAL_SPI_TRANSFER: what goes out comes back */
		return FALSE;
	if (nin && !in || nout && !out)
		return FALSE;
	if (nout > nin)
		nout = nin;
	memmove(out, in, nout);
	*returned = nout;
	return TRUE;
}

BOOL DeviceIoControl(void *h, DWORD code, void *in, DWORD nin, void *out, DWORD nout, DWORD *returned, void *ov)
{
	int i = handle_slot(h);
	DWORD func = (code >> 2) & 0xFFF, type = code >> 16, dummy;
	if (!returned)
		returned = &dummy;
	*returned = 0;
	if (i < 0)
		return FALSE;
	switch (handles[i].dev) {
	case DEV_PIO:
		return type == 0x2A && pio_ioctl(func, in, nin);
	case DEV_I2C:
		return type == 0x8000 && i2c_ioctl(func, in, nin);
	case DEV_SPI:
		return type == 0x1B && spi_ioctl(&spi[handles[i].port], func, in, nin, out, nout, returned);
	}
	return FALSE;
}

/* ReadFile on "PIO1:" fills the message of the pin it names. */
BOOL ReadFile(void *h, void *buf, DWORD n, DWORD *read, void *ov)
{
	int i = handle_slot(h);
	unsigned char *m = buf;
	if (read)
		*read = 0;
	if (i < 0 || handles[i].dev != DEV_PIO || !m || n < 20 || rd32(m) >= PINS)
		return FALSE;
	pin_message(m, rd32(m));
	if (read)
		*read = n;
	return TRUE;
}

/* WriteFile on "PIO1:" drives an output pin to the message's level. */
BOOL WriteFile(void *h, const void *buf, DWORD n, DWORD *written, void *ov)
{
	int i = handle_slot(h);
	const unsigned char *m = buf;
	unsigned pin;
	if (written)
		*written = 0;
	if (i < 0 || handles[i].dev != DEV_PIO || !m || n < 20 || (pin = rd32(m)) >= PINS)
		return FALSE;
	if (pins[pin].mode != GPIO_OUTPUT || rd32(m + 16) > 1)
		return FALSE;
	pins[pin].level = rd32(m + 16);
	write_state(pin, pins[pin].level);
	if (written)
		*written = n;
	return TRUE;
}

/* ---- serial port state, kept per SPI port ---- */
static struct spi_port *spi_of(void *h)
{
	int i = handle_slot(h);
	return i >= 0 && handles[i].dev == DEV_SPI ? &spi[handles[i].port] : NULL;
}

static DWORD dcb_size(const void *dcb)
{
	DWORD n = rd32(dcb);
	return n > DCB_MAX ? DCB_MAX : n;
}

BOOL GetCommState(void *h, void *dcb)
{
	struct spi_port *p = spi_of(h);
	DWORD n;
	if (!p || !dcb || (n = dcb_size(dcb)) < 8)
		return FALSE;
	if (rd32(p->dcb))
		memcpy((char *)dcb + 4, p->dcb + 4, n - 4);
	return TRUE;
}

BOOL SetCommState(void *h, const void *dcb)
{
	struct spi_port *p = spi_of(h);
	DWORD n;
	if (!p || !dcb || (n = dcb_size(dcb)) < 8 || rd32((const unsigned char *)dcb + 4) == 0)
		return FALSE;
	memcpy(p->dcb, dcb, n);
	return TRUE;
}

BOOL GetCommTimeouts(void *h, void *t)
{
	struct spi_port *p = spi_of(h);
	if (!p || !t)
		return FALSE;
	memcpy(t, p->timeouts, sizeof p->timeouts);
	return TRUE;
}

BOOL SetCommTimeouts(void *h, const void *t)
{
	struct spi_port *p = spi_of(h);
	if (!p || !t)
		return FALSE;
	memcpy(p->timeouts, t, sizeof p->timeouts);
	return TRUE;
}

/* ---- clock: the host clock plus an offset that a set moves ---- */
typedef struct {
	uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

static long long offset_ms;

static long long now_ms(void)
{
	struct timeval tv;
	gettimeofday(&tv, NULL);
	return tv.tv_sec * 1000LL + tv.tv_usec / 1000 + offset_ms;
}

static void to_systemtime(long long ms, int local, SYSTEMTIME *st)
{
	time_t s = (time_t)(ms / 1000);
	struct tm tm;
	if (local)
		localtime_r(&s, &tm);
	else
		gmtime_r(&s, &tm);
	st->wYear = tm.tm_year + 1900;
	st->wMonth = tm.tm_mon + 1;
	st->wDayOfWeek = tm.tm_wday;
	st->wDay = tm.tm_mday;
	st->wHour = tm.tm_hour;
	st->wMinute = tm.tm_min;
	st->wSecond = tm.tm_sec;
	st->wMilliseconds = ms % 1000;
}

/* Sets *ms to the milliseconds since 1970 of st; FALSE where a field is out of range. */
static BOOL from_systemtime(const SYSTEMTIME *st, int local, long long *ms)
{
	static const int days[] = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
	int leap, mdays;
	struct tm tm = { 0 };
	time_t s;
	if (!st || st->wYear < 1601 || st->wYear > 30827 || st->wMonth < 1 || st->wMonth > 12)
		return FALSE;
	leap = (st->wYear % 4 == 0 && st->wYear % 100 != 0) || st->wYear % 400 == 0;
	mdays = days[st->wMonth - 1] + (st->wMonth == 2 && leap);
	if (st->wDay < 1 || st->wDay > mdays || st->wHour > 23 || st->wMinute > 59 || st->wSecond > 59 ||
	    st->wMilliseconds > 999)
		return FALSE;
	tm.tm_year = st->wYear - 1900;
	tm.tm_mon = st->wMonth - 1;
	tm.tm_mday = st->wDay;
	tm.tm_hour = st->wHour;
	tm.tm_min = st->wMinute;
	tm.tm_sec = st->wSecond;
	tm.tm_isdst = -1;
	s = local ? mktime(&tm) : timegm(&tm);
	*ms = s * 1000LL + st->wMilliseconds;
	return TRUE;
}

static BOOL set_time(const SYSTEMTIME *st, int local)
{
	long long ms;
	if (!from_systemtime(st, local, &ms))
		return FALSE;
	offset_ms += ms - now_ms();
	return TRUE;
}

void GetSystemTime(SYSTEMTIME *st) { to_systemtime(now_ms(), 0, st); }
void GetLocalTime(SYSTEMTIME *st) { to_systemtime(now_ms(), 1, st); }
BOOL SetSystemTime(const SYSTEMTIME *st) { return set_time(st, 0); }
BOOL SetLocalTime(const SYSTEMTIME *st) { return set_time(st, 1); }

/* ---- CeRunAppAtTime: a table of applications and their times ---- */
#define APPS 16
static struct { char name[260]; SYSTEMTIME at; } apps[APPS];

BOOL CeRunAppAtTime(const WCHAR *app, const SYSTEMTIME *at)
{
	char n[260];
	int i, free_slot = -1;
	long long ms;
	narrow(app, n, sizeof n);
	if (!n[0] || (at && !from_systemtime(at, 1, &ms)))
		return FALSE;
	for (i = 0; i < APPS; i++) {
		if (apps[i].name[0] && !strcmp(apps[i].name, n)) {
			if (at)
				apps[i].at = *at;
			else
				apps[i].name[0] = 0; /* cleared */
			return TRUE;
		}
		if (!apps[i].name[0] && free_slot < 0)
			free_slot = i;
	}
	if (!at)
		return TRUE;
	if (free_slot < 0)
		return FALSE;
	strcpy(apps[free_slot].name, n);
	apps[free_slot].at = *at;
	return TRUE;
}

/* ---- watchdog timers ---- */
#define WATCHDOGS 16
#define WATCHDOG_BASE 0x2000
static struct { int used, started; } dogs[WATCHDOGS];

void *CreateWatchDogTimer(const WCHAR *name, DWORD period, DWORD wait, DWORD action, DWORD param, DWORD flags)
{
	int i;
	if (!name || !name[0] || period == 0 || action > 2)
		return INVALID_HANDLE_VALUE;
	for (i = 0; i < WATCHDOGS; i++)
		if (!dogs[i].used) {
			dogs[i].used = 1;
			dogs[i].started = 0;
			return (void *)(intptr_t)(WATCHDOG_BASE + i);
		}
	return INVALID_HANDLE_VALUE;
}

static int dog_of(void *h)
{
	intptr_t i = (intptr_t)h - WATCHDOG_BASE;
	return i >= 0 && i < WATCHDOGS && dogs[i].used ? (int)i : -1;
}

BOOL StartWatchDogTimer(void *h, DWORD flags)
{
	int i = dog_of(h);
	if (i < 0)
		return FALSE;
	dogs[i].started = 1;
	return TRUE;
}

BOOL StopWatchDogTimer(void *h, DWORD flags)
{
	int i = dog_of(h);
	if (i < 0)
		return FALSE;
	dogs[i].started = 0;
	return TRUE;
}

BOOL RefreshWatchDogTimer(void *h, DWORD flags)
{
	int i = dog_of(h);
	return i >= 0 && dogs[i].started;
}

/* ---- memory the board's 32-bit drivers can address ---- */
void *LocalAlloc(DWORD flags, DWORD bytes)
{
	size_t total = (size_t)bytes + 16;
	char *p = mmap(NULL, total, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT, -1, 0);
	if (p == MAP_FAILED)
		return NULL;
	*(size_t *)p = total; /* mmap memory comes zeroed, as LMEM_ZEROINIT asks */
	return p + 16;
}

void *LocalFree(void *mem)
{
	if (mem) {
		char *p = (char *)mem - 16;
		munmap(p, *(size_t *)p);
	}
	return NULL;
}
