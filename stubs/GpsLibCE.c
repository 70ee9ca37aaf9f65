/*
 * Stand-in for GpsLibCE, the native map viewer (a renderer) behind GpsViewNET's Map, as far as
 * Map.cs and its wrappers, GpsToolsNET's Error and Position and GpsShapeNET's Shape and ShapeFile
 * call it. It keeps viewers, draw objects, points, positions, brushes, layers, map data, the map
 * library, refresh objects, shapes, shape files and errors by handle, stores what it is given and
 * draws nothing. Its rules:
 * - Handles count up from 1 and are never given twice; a freed handle, or one of another kind,
 *   finds nothing (0 back).
 * - Each Viewer_ call first clears the viewer's error. An argument of the wrong kind sets error
 *   10003; Viewer_Open and Viewer_Merge of a file that cannot be read set 10004.
 * - Points are library pixels (x to the right, y down). The view centre is (left + width / 2,
 *   top + height / 2), with left and top from the last Viewer_OnDraw and the size from the last
 *   Viewer_SetSize, Viewer_Update, Viewer_UpdateAsync or Viewer_OnDraw. The viewer's position
 *   lies at the view centre moved by (offset x, offset y), and the zoom is pixels per degree:
 *     longitude = position longitude + (x - centre x - offset x) / zoom
 *     latitude  = position latitude  - (y - centre y - offset y) / zoom
 *   and back the same way, rounded to the nearest pixel. The rotation is kept, not applied.
 * - Position records hold a WGS 84 latitude and longitude in degrees. Whoever is given one takes
 *   it over: a Viewer_ call deletes the records it is given once read, and the caller deletes
 *   the ones a Viewer_ call returns (GpsToolsNET's Position(int) does).
 * - A viewer's draw objects are kept in drawing order (index 0 first, the last on top). An
 *   object's ID is its handle and its type the number of GpsViewNET.ObjectType (1 icon ..
 *   7 map shape file). A new object gets a box of BOX pixels each way around the view centre.
 *   Viewer_GetByPoint finds the topmost object whose box holds the point; Viewer_GetByPosition
 *   the topmost below the given object (from the top when none is given) that holds the position.
 * - Viewer_ActiveLayer and Viewer_ActiveMapData hand out the viewer's layer or map data of that
 *   name, made on first use. ZoomByBoundingBox puts the position at the box's centre and sets the
 *   largest zoom that shows the box whole; the double form takes x as longitude, y as latitude.
 * - Viewer_Update and Viewer_UpdateAsync keep the size and signal the viewer's refresh object as
 *   a complete update (there is nothing to draw, so both are done at once); Viewer_CancelUpdate
 *   marks it incomplete. Refresh_Wait blocks until it is signalled or closed, Refresh_Release
 *   clears the signal. Viewer_Close signals it as an incomplete update (the view is redrawn
 *   empty); Viewer_Delete closes it for good, which wakes the waiter.
 */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define BOX 5
#define ERR_ARGUMENT 10003
#define ERR_OPEN 10004

enum { VIEWER = 1, DRAW, POINT, POSITION, BRUSH, LAYER, LAYERS, MAPDATA, MAPLIB, REFRESH, SHAPE,
	SHAPEFILE, ERROR };

typedef struct {
	int *h;
	int n, cap;
} list_t;

typedef struct {
	int kind;
	double lat, lon;                /* position; viewer's position */
	int x, y;                       /* point; draw object's box centre */
	int type, ref;                  /* draw object: ObjectType, shape or shape file */
	char *name;                     /* layer, map data */
	short err_num;                  /* error */
	const char *err_text;
	int signalled, complete, closed;        /* refresh */
	double zoom, rotation;          /* viewer */
	int offx, offy, left, top, width, height, interval;
	int err, refresh, brush, own_brush, layers;
	list_t items, named;            /* viewer: draw objects; layers and map data */
} obj_t;

static obj_t **table;
static int used, cap;
static int maplib;
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t cv = PTHREAD_COND_INITIALIZER;

static int new_obj(int kind)
{
	if (used == cap) {
		cap = cap ? 2 * cap : 256;
		table = realloc(table, cap * sizeof(obj_t *));
	}
	table[used] = calloc(1, sizeof(obj_t));
	table[used]->kind = kind;
	return ++used;
}

static obj_t *get(int h, int kind)
{
	return (h >= 1 && h <= used && table[h - 1] && table[h - 1]->kind == kind) ? table[h - 1] : NULL;
}

static void del(int h)
{
	if (h >= 1 && h <= used && table[h - 1]) {
		free(table[h - 1]->name);
		free(table[h - 1]->items.h);
		free(table[h - 1]->named.h);
		free(table[h - 1]);
		table[h - 1] = NULL;
	}
}

static void list_insert(list_t *l, int at, int h)
{
	if (l->n == l->cap) {
		l->cap = l->cap ? 2 * l->cap : 16;
		l->h = realloc(l->h, l->cap * sizeof(int));
	}
	memmove(l->h + at + 1, l->h + at, (l->n - at) * sizeof(int));
	l->h[at] = h;
	l->n++;
}

static void list_remove(list_t *l, int at)
{
	l->n--;
	memmove(l->h + at, l->h + at + 1, (l->n - at) * sizeof(int));
}

static char *utf8(const uint16_t *s)
{
	size_t n = 0, i;
	uint32_t c;
	char *out, *p;
	while (s && s[n])
		n++;
	p = out = malloc(3 * n + 1);
	for (i = 0; i < n; i++) {
		c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80) {
			*p++ = c;
		} else if (c < 0x800) {
			*p++ = 0xC0 | c >> 6;
			*p++ = 0x80 | (c & 63);
		} else if (c < 0x10000) {
			*p++ = 0xE0 | c >> 12;
			*p++ = 0x80 | (c >> 6 & 63);
			*p++ = 0x80 | (c & 63);
		} else {
			*p++ = 0xF0 | c >> 18;
			*p++ = 0x80 | (c >> 12 & 63);
			*p++ = 0x80 | (c >> 6 & 63);
			*p++ = 0x80 | (c & 63);
		}
	}
	*p = 0;
	return out;
}

static void set_err(obj_t *v, short num, const char *text)
{
	obj_t *e = get(v->err, ERROR);
	e->err_num = num;
	e->err_text = text;
}

/* Locks and finds the viewer, clearing its error; every caller ends with done(). */
static obj_t *viewer(int h)
{
	obj_t *v;
	pthread_mutex_lock(&mu);
	v = get(h, VIEWER);
	if (v)
		set_err(v, 0, NULL);
	return v;
}

static int done(int r)
{
	pthread_mutex_unlock(&mu);
	return r;
}

static int arg_err(obj_t *v)
{
	set_err(v, ERR_ARGUMENT, "Invalid argument.");
	return 0;
}

/* Reads and deletes a position record; 0 if h is none. */
static int take_position(int h, double *lat, double *lon)
{
	obj_t *p = get(h, POSITION);
	if (!p)
		return 0;
	*lat = p->lat;
	*lon = p->lon;
	del(h);
	return 1;
}

static int new_position(double lat, double lon)
{
	int h = new_obj(POSITION);
	table[h - 1]->lat = lat;
	table[h - 1]->lon = lon;
	return h;
}

static void to_position(obj_t *v, double x, double y, double *lat, double *lon)
{
	*lon = v->lon + (x - v->left - v->width / 2.0 - v->offx) / v->zoom;
	*lat = v->lat - (y - v->top - v->height / 2.0 - v->offy) / v->zoom;
}

static void to_point(obj_t *v, double lat, double lon, double *x, double *y)
{
	*x = v->left + v->width / 2.0 + v->offx + (lon - v->lon) * v->zoom;
	*y = v->top + v->height / 2.0 + v->offy - (lat - v->lat) * v->zoom;
}

static void signal_refresh(obj_t *v, int complete)
{
	obj_t *r = get(v->refresh, REFRESH);
	r->signalled = 1;
	r->complete = complete;
	pthread_cond_broadcast(&cv);
}

static void close_refresh(obj_t *v)
{
	get(v->refresh, REFRESH)->closed = 1;
	pthread_cond_broadcast(&cv);
}

int Viewer_New(void)
{
	int h;
	obj_t *v;
	pthread_mutex_lock(&mu);
	h = new_obj(VIEWER);
	v = table[h - 1];
	v->zoom = 1.0;
	v->err = new_obj(ERROR);
	v->refresh = new_obj(REFRESH);
	v->brush = v->own_brush = new_obj(BRUSH);
	v->layers = new_obj(LAYERS);
	return done(h);
}

void Viewer_Delete(int h)
{
	int i;
	obj_t *v = viewer(h);
	if (v) {
		close_refresh(v);
		for (i = 0; i < v->items.n; i++)
			del(v->items.h[i]);
		for (i = 0; i < v->named.n; i++)
			del(v->named.h[i]);
		del(v->err);
		del(v->refresh);
		del(v->own_brush);
		del(v->layers);
		del(h);
	}
	done(0);
}

int Viewer_Shutdown(void)
{
	pthread_mutex_lock(&mu);
	del(maplib);
	maplib = 0;
	return done(0);
}

short Error_ErrNum(int h)
{
	obj_t *e;
	pthread_mutex_lock(&mu);
	e = get(h, ERROR);
	return done(e ? e->err_num : 0);
}

void Error_ErrDesc(int h, uint16_t **msg)
{
	obj_t *e;
	const char *text;
	size_t i, n;
	pthread_mutex_lock(&mu);
	e = get(h, ERROR);
	text = (e && e->err_text) ? e->err_text : "";
	n = strlen(text);
	*msg = malloc((n + 1) * sizeof(uint16_t));
	for (i = 0; i <= n; i++)
		(*msg)[i] = (unsigned char)text[i];
	done(0);
}

int Viewer_GetErrHandle(int h) { obj_t *v = viewer(h); return done(v ? v->err : 0); }
int Viewer_GetRefreshObject(int h) { obj_t *v = viewer(h); return done(v ? v->refresh : 0); }
int Viewer_GetLayers(int h) { obj_t *v = viewer(h); return done(v ? v->layers : 0); }
int Viewer_GetBackground(int h) { obj_t *v = viewer(h); return done(v ? v->brush : 0); }
int Viewer_GetOffsetX(int h) { obj_t *v = viewer(h); return done(v ? v->offx : 0); }
int Viewer_GetOffsetY(int h) { obj_t *v = viewer(h); return done(v ? v->offy : 0); }
int Viewer_GetLeft(int h) { obj_t *v = viewer(h); return done(v ? v->left : 0); }
int Viewer_GetTop(int h) { obj_t *v = viewer(h); return done(v ? v->top : 0); }
int Viewer_GetUpdateInterval(int h) { obj_t *v = viewer(h); return done(v ? v->interval : 0); }
void Viewer_SetOffsetX(int h, int x) { obj_t *v = viewer(h); if (v) v->offx = x; done(0); }
void Viewer_SetOffsetY(int h, int y) { obj_t *v = viewer(h); if (v) v->offy = y; done(0); }
void Viewer_SetUpdateInterval(int h, int ms) { obj_t *v = viewer(h); if (v) v->interval = ms; done(0); }
void Viewer_GetZoom(int h, double *z) { obj_t *v = viewer(h); if (v) *z = v->zoom; done(0); }
void Viewer_GetRotation(int h, double *r) { obj_t *v = viewer(h); if (v) *r = v->rotation; done(0); }
void Viewer_SetRotation(int h, double *r) { obj_t *v = viewer(h); if (v) v->rotation = *r; done(0); }

/* The name only tells the viewer's window apart; nothing here reads it. */
int Viewer_SetControlName(int h, const uint16_t *name) { viewer(h); return done(0); }

void Viewer_SetZoom(int h, double *z)
{
	obj_t *v = viewer(h);
	if (v && *z > 0)
		v->zoom = *z;
	else if (v)
		arg_err(v);
	done(0);
}

int Viewer_SetBackground(int h, int brush)
{
	obj_t *v = viewer(h);
	if (v && get(brush, BRUSH))
		v->brush = brush;
	else if (v)
		arg_err(v);
	return done(0);
}

int Viewer_GetPosition(int h)
{
	obj_t *v = viewer(h);
	return done(v ? new_position(v->lat, v->lon) : 0);
}

void Viewer_SetPosition(int h, int pos)
{
	obj_t *v = viewer(h);
	if (v && !take_position(pos, &v->lat, &v->lon))
		arg_err(v);
	done(0);
}

static void open_file(int h, const uint16_t *path)
{
	obj_t *v = viewer(h);
	char *name = utf8(path);
	FILE *f = fopen(name, "rb");
	if (f)
		fclose(f);
	else if (v)
		set_err(v, ERR_OPEN, "Could not open the map file.");
	free(name);
	done(0);
}

/* The stand-in reads no map data, so a map or an encryption key only has to be there. */
void Viewer_Open(int h, const uint16_t *path, const uint16_t *key) { open_file(h, path); }
void Viewer_Merge(int h, const uint16_t *path, const uint16_t *key) { open_file(h, path); }

void Viewer_Close(int h)
{
	obj_t *v = viewer(h);
	if (v)
		signal_refresh(v, 0);
	done(0);
}

static int new_draw(obj_t *v, int type, int ref)
{
	int h = new_obj(DRAW);
	obj_t *o = table[h - 1];
	o->type = type;
	o->ref = ref;
	o->x = v->left + v->width / 2;
	o->y = v->top + v->height / 2;
	list_insert(&v->items, v->items.n, h);
	return h;
}

int Viewer_NewIcon(int h, const uint16_t *name) { obj_t *v = viewer(h); return done(v ? new_draw(v, 1, 0) : 0); }
int Viewer_NewLine(int h) { obj_t *v = viewer(h); return done(v ? new_draw(v, 2, 0) : 0); }
int Viewer_NewEllipse(int h) { obj_t *v = viewer(h); return done(v ? new_draw(v, 3, 0) : 0); }
int Viewer_NewRectangle(int h) { obj_t *v = viewer(h); return done(v ? new_draw(v, 4, 0) : 0); }
int Viewer_NewLabel(int h) { obj_t *v = viewer(h); return done(v ? new_draw(v, 5, 0) : 0); }

int Viewer_NewMapShape(int h, int shape)
{
	obj_t *v = viewer(h);
	if (!v)
		return done(0);
	return done(get(shape, SHAPE) ? new_draw(v, 6, shape) : arg_err(v));
}

/* The layer name picks where a real viewer draws the file; there is no drawing here. */
int Viewer_NewMapShapeFile(int h, int shapefile, const char *layer)
{
	obj_t *v = viewer(h);
	if (!v)
		return done(0);
	return done(get(shapefile, SHAPEFILE) ? new_draw(v, 7, shapefile) : arg_err(v));
}

/* The index of the viewer's draw object oh (of the type, unless type is 0), or -1. */
static int find_draw(obj_t *v, int oh, int type)
{
	int i;
	for (i = 0; i < v->items.n; i++)
		if (v->items.h[i] == oh && (type == 0 || table[oh - 1]->type == type))
			return i;
	return -1;
}

/* The topmost draw object from index i down whose box holds (x, y), with its type, or 0. */
static int hit(obj_t *v, int i, double x, double y, int *type)
{
	obj_t *o;
	for (; i >= 0; i--) {
		o = table[v->items.h[i] - 1];
		if (fabs(x - o->x) <= BOX && fabs(y - o->y) <= BOX) {
			*type = o->type;
			return v->items.h[i];
		}
	}
	return 0;
}

void Viewer_DeleteObject(int h, int oh, int type)
{
	obj_t *v = viewer(h);
	int i = v ? find_draw(v, oh, type) : -1;
	if (i >= 0) {
		list_remove(&v->items, i);
		del(oh);
	} else if (v) {
		arg_err(v);
	}
	done(0);
}

int Viewer_GetByID(int h, int id, int *type)
{
	obj_t *v = viewer(h);
	if (!v || find_draw(v, id, 0) < 0)
		return done(0);
	*type = table[id - 1]->type;
	return done(id);
}

int Viewer_GetByIndex(int h, int index, int *type)
{
	obj_t *v = viewer(h);
	if (!v || index < 0 || index >= v->items.n)
		return done(0);
	*type = table[v->items.h[index] - 1]->type;
	return done(v->items.h[index]);
}

int Viewer_GetIndex(int h, int oh, int type)
{
	obj_t *v = viewer(h);
	return done(v ? find_draw(v, oh, type) : -1);
}

void Viewer_SetIndex(int h, int oh, int type, int index)
{
	obj_t *v = viewer(h);
	int i = v ? find_draw(v, oh, type) : -1;
	if (i >= 0) {
		list_remove(&v->items, i);
		index = index < 0 ? 0 : index > v->items.n ? v->items.n : index;
		list_insert(&v->items, index, oh);
	} else if (v) {
		arg_err(v);
	}
	done(0);
}

int Viewer_GetByPoint(int h, int point, int *type)
{
	obj_t *v = viewer(h), *p = get(point, POINT);
	if (!v || !p)
		return done(v ? arg_err(v) : 0);
	return done(hit(v, v->items.n - 1, p->x, p->y, type));
}

int Viewer_GetByPosition(int h, int pos, int oh, int in_type, int *type)
{
	obj_t *v = viewer(h);
	double lat, lon, x, y;
	if (!take_position(pos, &lat, &lon) || !v)
		return done(v ? arg_err(v) : 0);
	to_point(v, lat, lon, &x, &y);
	return done(hit(v, oh ? find_draw(v, oh, in_type) - 1 : v->items.n - 1, x, y, type));
}

int Viewer_Point2Position(int h, int point)
{
	obj_t *v = viewer(h), *p = get(point, POINT);
	double lat, lon;
	if (!v || !p)
		return done(v ? arg_err(v) : 0);
	to_position(v, p->x, p->y, &lat, &lon);
	return done(new_position(lat, lon));
}

int Viewer_Position2Point(int h, int pos)
{
	obj_t *v = viewer(h), *p;
	double lat, lon, x, y;
	int ph;
	if (!take_position(pos, &lat, &lon) || !v)
		return done(v ? arg_err(v) : 0);
	to_point(v, lat, lon, &x, &y);
	ph = new_obj(POINT);
	p = table[ph - 1];
	p->x = x < 0 ? (int)(x - 0.5) : (int)(x + 0.5);
	p->y = y < 0 ? (int)(y - 0.5) : (int)(y + 0.5);
	return done(ph);
}

void Viewer_OnDraw(int h, int left, int top, int width, int height, int hdc)
{
	obj_t *v = viewer(h);
	if (v) {
		v->left = left;
		v->top = top;
		v->width = width;
		v->height = height;
	}
	done(0);
}

static int named(int h, int kind, const uint16_t *name)
{
	obj_t *v = viewer(h);
	char *s = utf8(name);
	int i, nh;
	if (!v) {
		free(s);
		return done(0);
	}
	for (i = 0; i < v->named.n; i++) {
		nh = v->named.h[i];
		if (table[nh - 1]->kind == kind && !strcmp(table[nh - 1]->name, s)) {
			free(s);
			return done(nh);
		}
	}
	nh = new_obj(kind);
	table[nh - 1]->name = s;
	list_insert(&v->named, v->named.n, nh);
	return done(nh);
}

int Viewer_ActiveLayer(int h, const uint16_t *name) { return named(h, LAYER, name); }
int Viewer_ActiveMapData(int h, const uint16_t *name) { return named(h, MAPDATA, name); }

int Viewer_GetMapLib(int h)
{
	obj_t *v = viewer(h);
	if (v && !maplib)
		maplib = new_obj(MAPLIB);
	return done(v ? maplib : 0);
}

int Viewer_SetSize(int h, int width, int height)
{
	obj_t *v = viewer(h);
	if (v) {
		v->width = width;
		v->height = height;
	}
	return done(0);
}

int Viewer_Update(int h, int width, int height)
{
	obj_t *v = viewer(h);
	if (v) {
		v->width = width;
		v->height = height;
		signal_refresh(v, 1);
	}
	return done(0);
}

int Viewer_UpdateAsync(int h, int width, int height)
{
	return Viewer_Update(h, width, height);
}

void Viewer_CancelUpdate(int h)
{
	obj_t *v = viewer(h);
	if (v)
		get(v->refresh, REFRESH)->complete = 0;
	done(0);
}

static void fit(obj_t *v, double lat0, double lon0, double lat1, double lon1)
{
	double dx = fabs(lon1 - lon0), dy = fabs(lat1 - lat0), z = 0;
	v->lat = (lat0 + lat1) / 2;
	v->lon = (lon0 + lon1) / 2;
	if (dx > 0)
		z = v->width / dx;
	if (dy > 0 && (z == 0 || v->height / dy < z))
		z = v->height / dy;
	if (z > 0)
		v->zoom = z;
}

int Viewer_ZoomByBoundingBoxPoint(int h, int upper_left, int lower_right)
{
	obj_t *v = viewer(h), *p0 = get(upper_left, POINT), *p1 = get(lower_right, POINT);
	double lat0, lon0, lat1, lon1;
	if (!v || !p0 || !p1)
		return done(v ? arg_err(v) : 0);
	to_position(v, p0->x, p0->y, &lat0, &lon0);
	to_position(v, p1->x, p1->y, &lat1, &lon1);
	fit(v, lat0, lon0, lat1, lon1);
	return done(0);
}

int Viewer_ZoomByBoundingBoxPosition(int h, int upper_left, int lower_right)
{
	obj_t *v = viewer(h);
	double lat0 = 0, lon0 = 0, lat1, lon1;
	int ok = take_position(upper_left, &lat0, &lon0);
	if (!take_position(lower_right, &lat1, &lon1) || !ok || !v)
		return done(v ? arg_err(v) : 0);
	fit(v, lat0, lon0, lat1, lon1);
	return done(0);
}

/* The template would give the datum and grid of x and y; its record holds none, so x and y are
 * longitude and latitude. */
int Viewer_ZoomByBoundingBoxDouble(int h, double *min_x, double *max_x, double *min_y,
	double *max_y, int template_pos)
{
	obj_t *v = viewer(h);
	double lat, lon;
	if (!take_position(template_pos, &lat, &lon) || !v)
		return done(v ? arg_err(v) : 0);
	fit(v, *min_y, *min_x, *max_y, *max_x);
	return done(0);
}

void Refresh_Wait(int h)
{
	obj_t *r;
	pthread_mutex_lock(&mu);
	while ((r = get(h, REFRESH)) && !r->signalled && !r->closed)
		pthread_cond_wait(&cv, &mu);
	done(0);
}

int Refresh_IsComplete(int h)
{
	obj_t *r;
	pthread_mutex_lock(&mu);
	r = get(h, REFRESH);
	return done(r ? r->complete : 0);
}

void Refresh_Release(int h)
{
	obj_t *r;
	pthread_mutex_lock(&mu);
	r = get(h, REFRESH);
	if (r)
		r->signalled = 0;
	done(0);
}

static int new_locked(int kind)
{
	pthread_mutex_lock(&mu);
	return done(new_obj(kind));
}

static void del_locked(int h, int kind)
{
	pthread_mutex_lock(&mu);
	if (get(h, kind))
		del(h);
	done(0);
}

int Point_New(int x, int y)
{
	int h;
	pthread_mutex_lock(&mu);
	h = new_obj(POINT);
	table[h - 1]->x = x;
	table[h - 1]->y = y;
	return done(h);
}

int Position_New(double lat, double lon)
{
	pthread_mutex_lock(&mu);
	return done(new_position(lat, lon));
}

void Position_Get(int h, double *lat, double *lon)
{
	obj_t *p;
	pthread_mutex_lock(&mu);
	p = get(h, POSITION);
	if (p) {
		*lat = p->lat;
		*lon = p->lon;
	}
	done(0);
}

void Point_Delete(int h) { del_locked(h, POINT); }
void Position_Delete(int h) { del_locked(h, POSITION); }
int Shape_New(void) { return new_locked(SHAPE); }
void Shape_Delete(int h) { del_locked(h, SHAPE); }
int ShapeFile_New(void) { return new_locked(SHAPEFILE); }
void ShapeFile_Delete(int h) { del_locked(h, SHAPEFILE); }
