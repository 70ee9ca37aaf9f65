/*
 * Stand-in for the serial-port part of kernel32 (a device) that GpsToolsNET's Module imports:
 * CreateFile, CloseHandle, ReadFile, WriteFile, Get/SetCommState, Get/SetCommTimeouts,
 * EscapeCommFunction, PurgeComm, SetupComm, SetCommMask and GetOverlappedResult, with the 32-bit
 * Win32 layouts the imports pass.
 *
 * CreateFile opens "\\.\COMn" as the path in the environment variable GPSTOOLS_COMn: a file, a
 * FIFO or a tty (set to raw mode), read from its start and written at its end. Without the
 * variable it fails with ERROR_FILE_NOT_FOUND (2); a port that is open already fails with
 * ERROR_ACCESS_DENIED (5). Mono hands errno to the caller as GetLastError, so errno carries the
 * Windows code. Comm state, timeouts, escape and mask calls keep their values in memory; purge
 * discards nothing. Reads honour the read timeouts; overlapped calls complete at once, so
 * GetOverlappedResult reports the bytes of the call before.
 */
#define _DEFAULT_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

#define MAX_PORTS 64
#define HANDLE_BASE 0x100
#define MAXDWORD 0xFFFFFFFFu
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_GEN_FAILURE 31

typedef struct { uint32_t ReadIntervalTimeout, ReadTotalTimeoutMultiplier, ReadTotalTimeoutConstant,
	WriteTotalTimeoutMultiplier, WriteTotalTimeoutConstant; } COMMTIMEOUTS;
typedef struct { int32_t Internal, InternalHigh, Offset, OffsetHigh, hEvent; } OVERLAPPED;
typedef struct { uint32_t DCBlength; uint8_t rest[24]; } DCB;

typedef struct {
	int used;
	int rfd, wfd;
	char path[512];
	DCB dcb;
	COMMTIMEOUTS timeouts;
	uint32_t mask;
	uint32_t lines;		/* RTS 0x10, DTR 0x20, as escape calls left them */
	uint32_t last_bytes;
} port_t;

static port_t ports[MAX_PORTS];

static port_t *by_handle(int handle)
{
	int i = handle - HANDLE_BASE;
	if (i >= 0 && i < MAX_PORTS && ports[i].used)
		return &ports[i];
	return NULL;
}

static int fail(int code)
{
	errno = code;
	return 0;
}

int CreateFile(const char *name, uint32_t access, uint32_t share, void *sa, uint32_t disposition,
	uint32_t flags, int template_file)
{
	char var[32];
	const char *path;
	int i, n, slot = -1;
	(void)access; (void)share; (void)sa; (void)disposition; (void)flags; (void)template_file;

	if (name == NULL || sscanf(name, "\\\\.\\COM%d", &n) != 1) {
		errno = ERROR_FILE_NOT_FOUND;
		return -1;
	}
	snprintf(var, sizeof(var), "GPSTOOLS_COM%d", n);
	path = getenv(var);
	if (path == NULL || *path == 0) {
		errno = ERROR_FILE_NOT_FOUND;
		return -1;
	}
	for (i = 0; i < MAX_PORTS; i++) {
		if (ports[i].used && strcmp(ports[i].path, path) == 0) {
			errno = ERROR_ACCESS_DENIED;
			return -1;
		}
		if (!ports[i].used && slot < 0)
			slot = i;
	}
	if (slot < 0) {
		errno = ERROR_GEN_FAILURE;
		return -1;
	}
	port_t *p = &ports[slot];
	memset(p, 0, sizeof(port_t));
	p->rfd = open(path, O_RDONLY | O_NONBLOCK | O_NOCTTY);
	p->wfd = p->rfd < 0 ? -1 : open(path, O_WRONLY | O_APPEND | O_NOCTTY);
	if (p->rfd < 0 || p->wfd < 0) {
		int code = (errno == ENOENT) ? ERROR_FILE_NOT_FOUND
			: (errno == EACCES || errno == EBUSY) ? ERROR_ACCESS_DENIED : ERROR_GEN_FAILURE;
		if (p->rfd >= 0) close(p->rfd);
		errno = code;
		return -1;
	}
	if (isatty(p->rfd)) {
		struct termios tio;
		if (tcgetattr(p->rfd, &tio) == 0) {
			cfmakeraw(&tio);
			tcsetattr(p->rfd, TCSANOW, &tio);
		}
	}
	snprintf(p->path, sizeof(p->path), "%s", path);
	p->dcb.DCBlength = sizeof(DCB);
	p->used = 1;
	return HANDLE_BASE + slot;
}

int CloseHandle(int handle)
{
	port_t *p = by_handle(handle);
	if (!p)
		return fail(ERROR_INVALID_HANDLE);
	close(p->rfd);
	close(p->wfd);
	p->used = 0;
	return 1;
}

static long now_ms(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return ts.tv_sec * 1000L + ts.tv_nsec / 1000000L;
}

/*
 * The Win32 rules: interval MAXDWORD with no totals returns at once with what has arrived;
 * interval and multiplier MAXDWORD with a constant waits up to the constant for a first byte;
 * else the read ends when the buffer is full or after multiplier * n + constant ms (0: no limit).
 */
int ReadFile(int handle, void *buf, uint32_t n, uint32_t *nread, OVERLAPPED *ovr)
{
	port_t *p = by_handle(handle);
	COMMTIMEOUTS t;
	long limit, start = now_ms();
	int first_only = 0;
	uint32_t got = 0;
	(void)ovr;

	if (!p)
		return fail(ERROR_INVALID_HANDLE);
	t = p->timeouts;
	if (t.ReadIntervalTimeout == MAXDWORD && t.ReadTotalTimeoutMultiplier == 0 && t.ReadTotalTimeoutConstant == 0) {
		limit = 0;
		first_only = 1;
	} else if (t.ReadIntervalTimeout == MAXDWORD && t.ReadTotalTimeoutMultiplier == MAXDWORD
			&& t.ReadTotalTimeoutConstant != 0 && t.ReadTotalTimeoutConstant != MAXDWORD) {
		limit = t.ReadTotalTimeoutConstant;
		first_only = 1;
	} else {
		limit = (long)t.ReadTotalTimeoutMultiplier * n + t.ReadTotalTimeoutConstant;
		if (limit == 0)
			limit = -1;
	}
	while (got < n) {
		ssize_t r = read(p->rfd, (char *)buf + got, n - got);
		if (r > 0) {
			got += (uint32_t)r;
			if (first_only)
				break;
			continue;
		}
		if (r < 0 && errno != EAGAIN && errno != EWOULDBLOCK)
			return fail(ERROR_GEN_FAILURE);
		if (limit >= 0 && now_ms() - start >= limit)
			break;
		usleep(2000);
	}
	p->last_bytes = got;
	if (nread)
		*nread = got;
	return 1;
}

int WriteFile(int handle, const void *buf, uint32_t n, uint32_t *nwritten, OVERLAPPED *ovr)
{
	port_t *p = by_handle(handle);
	uint32_t done = 0;
	(void)ovr;

	if (!p)
		return fail(ERROR_INVALID_HANDLE);
	while (done < n) {
		ssize_t w = write(p->wfd, (const char *)buf + done, n - done);
		if (w < 0)
			return fail(ERROR_GEN_FAILURE);
		done += (uint32_t)w;
	}
	p->last_bytes = done;
	if (nwritten)
		*nwritten = done;
	return 1;
}

int GetOverlappedResult(int handle, OVERLAPPED *ovr, uint32_t *bytes, uint32_t wait)
{
	port_t *p = by_handle(handle);
	(void)ovr; (void)wait;
	if (!p)
		return fail(ERROR_INVALID_HANDLE);
	*bytes = p->last_bytes;
	return 1;
}

int GetCommState(int handle, DCB *dcb)
{
	port_t *p = by_handle(handle);
	if (!p)
		return fail(ERROR_INVALID_HANDLE);
	*dcb = p->dcb;
	return 1;
}

int SetCommState(int handle, const DCB *dcb)
{
	port_t *p = by_handle(handle);
	if (!p)
		return fail(ERROR_INVALID_HANDLE);
	p->dcb = *dcb;
	return 1;
}

int GetCommTimeouts(int handle, COMMTIMEOUTS *timeouts)
{
	port_t *p = by_handle(handle);
	if (!p)
		return fail(ERROR_INVALID_HANDLE);
	*timeouts = p->timeouts;
	return 1;
}

int SetCommTimeouts(int handle, const COMMTIMEOUTS *timeouts)
{
	port_t *p = by_handle(handle);
	if (!p)
		return fail(ERROR_INVALID_HANDLE);
	p->timeouts = *timeouts;
	return 1;
}

/* SETRTS 3, CLRRTS 4, SETDTR 5, CLRDTR 6 set or clear the RTS (0x10) and DTR (0x20) lines. */
int EscapeCommFunction(int handle, int function)
{
	port_t *p = by_handle(handle);
	if (!p)
		return fail(ERROR_INVALID_HANDLE);
	switch (function) {
	case 3: p->lines |= 0x10; break;
	case 4: p->lines &= ~0x10u; break;
	case 5: p->lines |= 0x20; break;
	case 6: p->lines &= ~0x20u; break;
	}
	return 1;
}

int PurgeComm(int handle, int flags)
{
	(void)flags;
	return by_handle(handle) ? 1 : fail(ERROR_INVALID_HANDLE);
}

int SetupComm(int handle, uint32_t in_queue, uint32_t out_queue)
{
	(void)in_queue; (void)out_queue;
	return by_handle(handle) ? 1 : fail(ERROR_INVALID_HANDLE);
}

int SetCommMask(int handle, uint32_t mask)
{
	port_t *p = by_handle(handle);
	if (!p)
		return fail(ERROR_INVALID_HANDLE);
	p->mask = mask;
	return 1;
}
