/*
 * Stand-in for oleaut32, as far as GpsToolsNET's Error calls it: SysFreeString frees the error
 * text that the GpsLibCE stand-in's Error_ErrDesc handed out (a malloc'ed UTF-16 string).
 */
#include <stdlib.h>

int SysFreeString(void *bstr)
{
	free(bstr);
	return 0;
}
