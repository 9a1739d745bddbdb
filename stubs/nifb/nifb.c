/*
 * Stand-in for the National Instruments NI-FBUS interface card driver (nifb.dll).
 * This machine has no FF H1 card: this small library plays one interface and its H1 link for
 * the calls 002_MineLinDTM/src/CFFNIFB.cs makes, with the structures that file declares.
 * The interface and the devices come from a plain data file: $NIFB_DATA, else nifb.txt beside
 * this library (format at the top of stubs/nifb/nifb.txt). The file is read again when its
 * name, time or size changes; each reading is a new live-list revision and drops the values
 * written since the last one. Results are 0 or a negative code of enumNiErrorCodes.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stddef.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

enum { E_OK = 0, E_INVALID_DESCRIPTOR = -1, E_NOT_FOUND = -2, E_BAD_ARGUMENT = -5, E_BUF_TOO_SMALL = -7,
	E_OBSOLETE_DESC = -12, E_SERVER_NOT_RESPONDING = -13 };

/* The driver's structures as CFFNIFB.cs declares them (sequential, natural alignment) */
typedef struct { char interfaceName[66], deviceID[33]; } nifInterfaceInfo_t;
typedef struct { char deviceID[33], pdTag[33]; unsigned char nodeAddress; int flags; void *HseDeviceInfo; } nifDeviceInfo_t;
typedef struct { char fbTag[33]; unsigned short startIndex; unsigned int ddName, ddItem;
	unsigned short ddRev, profile, profileRev; unsigned int executionTime, periodExecution;
	unsigned short numParams, nextFb, startViewIndex; unsigned char numView3, numView4;
	unsigned short ordNum; unsigned char blockType; } nifBlockInfo_t;
typedef struct { char vfdTag[33], vendor[33], model[33], revision[33]; short ODVersion, numTransducerBlocks,
	numFunctionBlocks, numActionObjects, numLinkObjects, numAlertObjects, numTrendObjects, numDomainObjects,
	totalObjects; int flags; } nifVFDInfo_t;
_Static_assert(sizeof(nifInterfaceInfo_t) == 99 && offsetof(nifDeviceInfo_t, HseDeviceInfo) == 72
	&& sizeof(nifBlockInfo_t) == 72 && sizeof(nifVFDInfo_t) == 156, "layout of CFFNIFB.cs");

/* The simulated link. Every level starts with its tag. */
#define TAG 33
typedef struct { char tag[TAG]; int type, start; } Block;
typedef struct { char tag[TAG], vendor[TAG], model[TAG], rev[TAG]; int nblk; Block blk[32]; } Vfd;
typedef struct { char tag[TAG], id[TAG]; int node, flags, nvfd; Vfd vfd[4]; } Dev;
/* An object of a VFD (blk -1) or a block parameter, by the name the caller gives; desc: its description */
typedef struct { int dev, vfd, blk, desc, len; char name[TAG]; unsigned char data[128]; } Obj;

static char ifname[66], ifid[TAG];
static Dev dev[32];
static int ndev, nobj, loaded;
static Obj *obj;
static short revision;
static char path[4096];
static struct stat seen;

/* Descriptors, never reused; tag[] names the device, VFD and block in the current data */
enum { SESSION = 1, LINK, PD, VFD, BLOCK };
typedef struct Desc { struct Desc *next; int id, kind; char tag[3][TAG]; } Desc;
static Desc *descs;
static int lastId;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;

static int hex(const char *s, unsigned char *out)
{
	int n = 0, k;
	unsigned x;
	while (n < 128 && sscanf(s, " %2x%n", &x, &k) == 1)
	{
		out[n++] = (unsigned char)x;
		s += k;
	}
	return n;
}

/* Reads the data file when it is another one or has changed since the last reading */
static void load(void)
{
	char p[4096], line[1024], key[16];
	const char *env = getenv("NIFB_DATA");
	struct stat st;
	Dl_info info;
	int n, x, y;
	if (env && *env)
		snprintf(p, sizeof p, "%s", env);
	else
	{
		dladdr((void *)load, &info);
		char *s = strrchr(strcpy(p, info.dli_fname), '/');
		strcpy(s ? s + 1 : p, "nifb.txt");
	}
	int ok = stat(p, &st) == 0;
	if (loaded == ok && !strcmp(p, path) && (!ok || (st.st_mtim.tv_sec == seen.st_mtim.tv_sec
		&& st.st_mtim.tv_nsec == seen.st_mtim.tv_nsec && st.st_size == seen.st_size)))
		return;
	strcpy(path, p);
	seen = st;
	FILE *f = ok ? fopen(p, "r") : NULL;
	loaded = f != NULL;
	ndev = nobj = 0;
	ifname[0] = ifid[0] = 0;
	Dev *d = NULL;
	Vfd *v = NULL;
	while (f && fgets(line, sizeof line, f))
	{
		char *r = strchr(line, '#');
		if (r)
			*r = 0;
		if (sscanf(line, "%15s%n", key, &n) < 1)
			continue;
		r = line + n;
		if (!strcmp(key, "interface"))
			sscanf(r, "%65s %32s", ifname, ifid);
		else if (!strcmp(key, "device") && ndev < 32)
		{
			d = memset(&dev[ndev++], 0, sizeof *d);
			v = NULL;
			sscanf(r, "%i %32s %32s %i", &d->node, d->tag, d->id, &d->flags);
		}
		else if (!strcmp(key, "vfd") && d && d->nvfd < 4)
		{
			v = &d->vfd[d->nvfd++];
			v->nblk = 0;
			sscanf(r, "%32s %32s %32s %32s", v->tag, v->vendor, v->model, v->rev);
		}
		else if (!strcmp(key, "block") && v && v->nblk < 32)
		{
			Block *b = &v->blk[v->nblk++];
			sscanf(r, "%32s %i %i", b->tag, &b->type, &b->start);
		}
		else if ((!strcmp(key, "param") && v && v->nblk) || ((!strcmp(key, "od") || !strcmp(key, "desc")) && v))
		{
			if (!(nobj & 63))
				obj = realloc(obj, (nobj + 64) * sizeof *obj);
			Obj *o = memset(&obj[nobj++], 0, sizeof *obj);
			o->dev = d - dev;
			o->vfd = v - d->vfd;
			o->blk = key[0] == 'p' ? v->nblk - 1 : -1;
			o->desc = key[0] == 'd';
			n = 0;
			if (key[0] == 'p')
				sscanf(r, "%32s%n", o->name, &n);
			else if (sscanf(r, "%i.%i%n", &x, &y, &n) == 2)
				snprintf(o->name, TAG, "ni-fbus:s%d %d", x, y);
			else if (sscanf(r, "%i%n", &x, &n) == 1)
				snprintf(o->name, TAG, "ni-fbus:i%d", x);
			o->len = hex(r + n, o->data);
		}
	}
	if (f)
		fclose(f);
	revision = revision % 32767 + 1;
	pthread_cond_broadcast(&changed);
}

static void enter(void)
{
	pthread_mutex_lock(&mu);
	load();
}

static int leave(int r)
{
	pthread_mutex_unlock(&mu);
	return r;
}

/* Index of the entry tagged name in an array of tagged entries, -1 if none */
static int at(const void *arr, int n, size_t size, const char *name)
{
	for (int i = 0; name && i < n; i++)
		if (!strcmp((const char *)arr + i * size, name))
			return i;
	return -1;
}

/* Index of the device (PD), VFD or block (kind) tagged name under w = {device, VFD} */
static int child(int kind, const int *w, const char *name)
{
	if (kind == PD)
		return at(dev, ndev, sizeof *dev, name);
	Dev *d = &dev[w[0]];
	if (kind == VFD)
		return at(d->vfd, d->nvfd, sizeof *d->vfd, name);
	return at(d->vfd[w[1]].blk, d->vfd[w[1]].nblk, sizeof(Block), name);
}

/* The open descriptor id if its kind is one of kinds (bits), and w = {device, VFD, block} it names */
static int find(int id, int kinds, Desc **out, int *w)
{
	Desc *d = descs;
	while (d && d->id != id)
		d = d->next;
	if (!d || !(kinds & 1 << d->kind))
		return E_INVALID_DESCRIPTOR;
	w[0] = w[1] = w[2] = -1;
	for (int k = PD; k <= d->kind; k++)
		if ((w[k - PD] = child(k, w, d->tag[k - PD])) < 0)
			return E_OBSOLETE_DESC;
	*out = d;
	return E_OK;
}

/* Opens the interface (LINK), device, VFD or block (kind) called name under the descriptor parent */
static int opendesc(int parent, int kind, const char *name, int *out)
{
	Desc *p, *d;
	int w[3], r;
	enter();
	if (!(r = find(parent, 1 << (kind - 1), &p, w)))
		r = kind == LINK ? (name && !strcmp(name, ifname) ? E_OK : E_NOT_FOUND)
			: child(kind, w, name) < 0 ? E_NOT_FOUND : E_OK;
	if (!r)
	{
		d = malloc(sizeof *d);
		*d = *p;
		d->kind = kind;
		d->id = *out = ++lastId;
		if (kind >= PD)
			snprintf(d->tag[kind - PD], TAG, "%s", name);
		d->next = descs;
		descs = d;
	}
	return leave(r);
}

static Obj *object(const int *w, int desc, const char *name)
{
	for (int i = 0; name && i < nobj; i++)
		if (obj[i].dev == w[0] && obj[i].vfd == w[1] && obj[i].blk == w[2] && obj[i].desc == desc && !strcmp(obj[i].name, name))
			return &obj[i];
	return NULL;
}

/* Object or description (desc) name of a VFD or block; *len: the capacity in, the size out */
static int readobj(int id, const char *name, unsigned char *buf, unsigned char *len, int desc)
{
	Desc *d;
	Obj *o = NULL;
	int w[3], r;
	enter();
	if (!(r = find(id, 1 << VFD | 1 << BLOCK, &d, w)) && !(o = object(w, desc, name)))
		r = E_NOT_FOUND;
	if (o && o->len > *len)
		r = E_BUF_TOO_SMALL;
	else if (o)
		memcpy(buf, o->data, o->len);
	*len = o ? o->len : 0;
	return leave(r);
}

int nifOpenSession(void *reserved, int *ud)
{
	Desc *d;
	enter();
	if (!loaded)
		return leave(E_SERVER_NOT_RESPONDING);
	d = calloc(1, sizeof *d);
	d->kind = SESSION;
	d->id = *ud = ++lastId;
	d->next = descs;
	descs = d;
	return leave(E_OK);
}

int nifClose(int id)
{
	Desc **p = &descs, *d;
	int r = E_INVALID_DESCRIPTOR;
	enter();
	while (*p && (*p)->id != id)
		p = &(*p)->next;
	if ((d = *p))
	{
		*p = d->next;
		free(d);
		r = E_OK;
		pthread_cond_broadcast(&changed);
	}
	return leave(r);
}

int nifGetInterfaceList(int ud, short *num, nifInterfaceInfo_t *info)
{
	Desc *d;
	int w[3], r, n;
	enter();
	n = ifname[0] != 0;
	if (!(r = find(ud, 1 << SESSION, &d, w)) && n > *num)
		r = E_BUF_TOO_SMALL;
	else if (!r && n)
	{
		memset(info, 0, sizeof *info);
		strcpy(info->interfaceName, ifname);
		strcpy(info->deviceID, ifid);
	}
	if (!r || r == E_BUF_TOO_SMALL)
		*num = n;
	return leave(r);
}

int nifOpenLink(int session, unsigned char intfOrDevID, const char *name, short linkID, int *link)
{
	return opendesc(session, LINK, name, link);
}

int nifOpenPhysicalDevice(int link, unsigned char intfOrDevID, const char *name, int *pd)
{
	return opendesc(link, PD, name, pd);
}

int nifOpenVfd(int pd, const char *name, int *vfd)
{
	return opendesc(pd, VFD, name, vfd);
}

int nifOpenBlock(int vfd, const char *name, int *block)
{
	return opendesc(vfd, BLOCK, name, block);
}

/* The live list; called with the current revision it waits for a change, a second at most */
int nifGetDeviceList(int link, nifDeviceInfo_t *info, short *num, short *rev)
{
	Desc *d;
	int w[3], r;
	enter();
	if (!(r = find(link, 1 << LINK, &d, w)) && *rev == revision)
	{
		struct timespec t;
		clock_gettime(CLOCK_REALTIME, &t);
		t.tv_sec++;
		pthread_cond_timedwait(&changed, &mu, &t);
		load();
		r = find(link, 1 << LINK, &d, w);
	}
	if (!r && ndev > *num)
		r = E_BUF_TOO_SMALL;
	for (int i = 0; !r && i < ndev; i++)
	{
		memset(&info[i], 0, sizeof *info);
		strcpy(info[i].deviceID, dev[i].id);
		strcpy(info[i].pdTag, dev[i].tag);
		info[i].nodeAddress = (unsigned char)dev[i].node;
		info[i].flags = dev[i].flags;
	}
	if (!r)
		*rev = revision;
	if (!r || r == E_BUF_TOO_SMALL)
		*num = (short)ndev;
	return leave(r);
}

int nifGetVFDList(int pd, nifVFDInfo_t *info, short *num)
{
	Desc *d;
	int w[3], r;
	enter();
	Dev *p = (r = find(pd, 1 << PD, &d, w)) ? NULL : &dev[w[0]];
	if (p && p->nvfd > *num)
		r = E_BUF_TOO_SMALL;
	for (int i = 0; !r && i < p->nvfd; i++)
	{
		Vfd *v = &p->vfd[i];
		memset(&info[i], 0, sizeof *info);
		strcpy(info[i].vfdTag, v->tag);
		strcpy(info[i].vendor, v->vendor);
		strcpy(info[i].model, v->model);
		strcpy(info[i].revision, v->rev);
		for (int b = 0; b < v->nblk; b++)
		{
			info[i].numFunctionBlocks += v->blk[b].type == 1;
			info[i].numTransducerBlocks += v->blk[b].type == 2;
		}
	}
	if (p)
		*num = (short)p->nvfd;
	return leave(r);
}

/* The VFD's blocks whose type has a bit of whichTypes (0: all) */
int nifGetBlockList(int vfd, unsigned char whichTypes, nifBlockInfo_t *info, short *num)
{
	Desc *d;
	int w[3], r, n = 0;
	enter();
	Vfd *v = (r = find(vfd, 1 << VFD, &d, w)) ? NULL : &dev[w[0]].vfd[w[1]];
	for (int i = 0; v && i < v->nblk; i++)
	{
		Block *b = &v->blk[i];
		if (whichTypes && !(b->type & whichTypes))
			continue;
		if (n < *num)
		{
			memset(&info[n], 0, sizeof *info);
			strcpy(info[n].fbTag, b->tag);
			info[n].startIndex = (unsigned short)b->start;
			info[n].blockType = (unsigned char)b->type;
		}
		n++;
	}
	if (v && n > *num)
		r = E_BUF_TOO_SMALL;
	if (v)
		*num = (short)n;
	return leave(r);
}

int nifReadObject(int desc, const char *name, unsigned char *buf, unsigned char *len)
{
	return readobj(desc, name, buf, len, 0);
}

int nifGetObjectDescription(int desc, const char *name, unsigned char *buf, unsigned char *len)
{
	return readobj(desc, name, buf, len, 1);
}

int nifWriteObject(int desc, const char *name, const unsigned char *buf, unsigned char len)
{
	Desc *d;
	Obj *o;
	int w[3], r;
	enter();
	if (!(r = find(desc, 1 << VFD | 1 << BLOCK, &d, w)))
	{
		if (!(o = object(w, 0, name)))
			r = E_NOT_FOUND;
		else if (len > sizeof o->data)
			r = E_BAD_ARGUMENT;
		else
			memcpy(o->data, buf, o->len = len);
	}
	return leave(r);
}
