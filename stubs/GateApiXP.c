/*
 * Stand-in for GateApiXP, the gate program's native library, as far as GpsToolsNET calls it for
 * licence registration: L_New, L_GetErrHandle, L_Reg, L_Delete, Error_ErrNum, Error_ErrDesc.
 * It stands in for a licence server that cannot be reached here, so L_Reg always refuses: the
 * licence object's error gets a number and a text, which GpsToolsNET raises as an exception.
 * Error_ErrDesc hands out the text as a malloc'ed UTF-16 string.
 */
#include <stdlib.h>
#include <stdint.h>
#include <string.h>

#define MAX_OBJECTS 256
#define REFUSED_NUM 1001
#define REFUSED_TEXT "The licence was refused: no licence server is reachable."

typedef struct {
	int used;
	short err_num;
	const char *err_text;
} licence_t;

/* Licence handle n (1..MAX_OBJECTS) and its error handle n + MAX_OBJECTS share slot n - 1. */
static licence_t licences[MAX_OBJECTS];

static licence_t *by_handle(int handle)
{
	if (handle >= 1 && handle <= MAX_OBJECTS && licences[handle - 1].used)
		return &licences[handle - 1];
	return NULL;
}

static licence_t *by_err_handle(int handle)
{
	return by_handle(handle - MAX_OBJECTS);
}

int L_New(void)
{
	int i;
	for (i = 0; i < MAX_OBJECTS; i++) {
		if (!licences[i].used) {
			memset(&licences[i], 0, sizeof(licence_t));
			licences[i].used = 1;
			return i + 1;
		}
	}
	return 0;
}

int L_GetErrHandle(int handle)
{
	return by_handle(handle) ? handle + MAX_OBJECTS : 0;
}

void L_Reg(int handle, const uint16_t *email, const uint16_t *key, int days)
{
	licence_t *l = by_handle(handle);
	(void)email; (void)key; (void)days;
	if (l) {
		l->err_num = REFUSED_NUM;
		l->err_text = REFUSED_TEXT;
	}
}

void L_Delete(int handle)
{
	licence_t *l = by_handle(handle);
	if (l)
		l->used = 0;
}

short Error_ErrNum(int handle)
{
	licence_t *l = by_err_handle(handle);
	return l ? l->err_num : 0;
}

void Error_ErrDesc(int handle, uint16_t **msg)
{
	licence_t *l = by_err_handle(handle);
	const char *text = (l && l->err_text) ? l->err_text : "";
	size_t i, n = strlen(text);
	uint16_t *out = malloc((n + 1) * sizeof(uint16_t));
	for (i = 0; i <= n; i++)
		out[i] = (unsigned char)text[i];
	*msg = out;
}
