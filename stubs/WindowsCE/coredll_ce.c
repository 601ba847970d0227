/* Stand-in for the Windows CE native libraries that MMICommon.dll calls through DllImport: coredll.dll,
 * iphlpapi.dll (GetAdaptersInfo), fatutil.dll (ScanVolumeEx) and the maker's CEMMIAPI.dll (breakpoint line search).
 * Each entry point does what the CE call does, on this machine where it can, and otherwise answers as a device
 * without that hardware would. Built by WindowsCE.csproj with gcc; MMICommon.dll.config maps the DLL names here.
 * Strings: a DllImport without CharSet or with CharSet.Auto hands Mono's UTF-8 (char *), [MarshalAs(LPWStr)] UTF-16.
 * C# bool is a 4-byte BOOL. Last error: after a SetLastError=true call Mono keeps errno as the Win32 last error
 * (Marshal.GetLastWin32Error), so every entry point leaves a Win32 error code in errno (0 on success).
 * Handles are small multiples of 4 that fit in 32 bits, as some declarations pass them as int. */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <fnmatch.h>
#include <ifaddrs.h>
#include <limits.h>
#include <malloc.h>
#include <net/if.h>
#include <net/if_arp.h>
#include <netinet/in.h>
#include <netpacket/packet.h>
#include <pthread.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/resource.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

#define API __attribute__((visibility("default")))
typedef int32_t BOOL;
typedef void *HANDLE;
#define INVALID_HANDLE ((HANDLE)(intptr_t)-1)

enum { E_FILE_NOT_FOUND = 2, E_PATH_NOT_FOUND = 3, E_ACCESS_DENIED = 5, E_INVALID_HANDLE = 6, E_NOT_ENOUGH_MEMORY = 8,
	E_WRITE_PROTECT = 19, E_GEN_FAILURE = 31, E_SHARING_VIOLATION = 32, E_NOT_SUPPORTED = 50, E_FILE_EXISTS = 80,
	E_INVALID_PARAMETER = 87, E_BUFFER_OVERFLOW = 111, E_DISK_FULL = 112, E_ALREADY_EXISTS = 183,
	E_BAD_EXE_FORMAT = 193, E_FILENAME_EXCED_RANGE = 206, E_NO_DATA = 232, E_NO_MORE_ITEMS = 259, E_NOT_OWNER = 288,
	E_NO_NETWORK = 1222, E_REQUEST_ABORTED = 1235, E_PRIVILEGE_NOT_HELD = 1314, E_INVALID_WINDOW_HANDLE = 1400,
	E_CANNOT_FIND_WND_CLASS = 1407, E_RESOURCE_TYPE_NOT_FOUND = 1813 };

static int win_err(int e)
{
	switch (e) {
	case ENOENT: return E_FILE_NOT_FOUND;
	case ENOTDIR: return E_PATH_NOT_FOUND;
	case EACCES: case EPERM: case EISDIR: return E_ACCESS_DENIED;
	case EEXIST: return E_FILE_EXISTS;
	case ENOSPC: case EDQUOT: return E_DISK_FULL;
	case EROFS: return E_WRITE_PROTECT;
	case EBUSY: case ETXTBSY: return E_SHARING_VIOLATION;
	case ENAMETOOLONG: return E_FILENAME_EXCED_RANGE;
	case EINVAL: return E_INVALID_PARAMETER;
	case ENOMEM: return E_NOT_ENOUGH_MEMORY;
	default: return E_GEN_FAILURE;
	}
}

static int fail(int code) { errno = code; return 0; }
static int ok(void) { errno = 0; return 1; }

/* ---- paths and strings ---- */

/* A CE path ("\DiskC\x") as a path of this machine: backslashes become slashes and, as with MONO_IOMAP=all, a
 * component that does not exist as written is matched case-insensitively. */
static void host_path(const char *in, char *out, size_t n)
{
	char res[PATH_MAX], cand[PATH_MAX], comp[NAME_MAX + 1];
	struct stat st;
	size_t i;
	snprintf(out, n, "%s", in ? in : "");
	for (i = 0; out[i]; i++)
		if (out[i] == '\\') out[i] = '/';
	if (!out[0] || lstat(out, &st) == 0) return;
	strcpy(res, out[0] == '/' ? "/" : "");
	for (const char *p = out; *p;) {
		while (*p == '/') p++;
		if (!*p) break;
		size_t cl = strcspn(p, "/");
		if (cl > NAME_MAX) return;
		memcpy(comp, p, cl);
		comp[cl] = 0;
		p += cl;
		const char *sep = res[0] && res[strlen(res) - 1] != '/' ? "/" : "";
		snprintf(cand, sizeof cand, "%s%s%s", res, sep, comp);
		if (lstat(cand, &st) != 0) {
			DIR *d = opendir(res[0] ? res : ".");
			struct dirent *de;
			while (d && (de = readdir(d)))
				if (!strcasecmp(de->d_name, comp)) {
					snprintf(cand, sizeof cand, "%s%s%s", res, sep, de->d_name);
					break;
				}
			if (d) closedir(d);
		}
		memcpy(res, cand, sizeof res);
	}
	snprintf(out, n, "%s", res);
}

static void utf16_to_utf8(const uint16_t *w, char *out, size_t n)
{
	size_t o = 0;
	while (w && *w && o + 5 < n) {
		uint32_t c = *w++;
		if (c >= 0xD800 && c < 0xDC00 && *w >= 0xDC00 && *w < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*w++ - 0xDC00);
		if (c < 0x80) out[o++] = (char)c;
		else if (c < 0x800) { out[o++] = (char)(0xC0 | c >> 6); out[o++] = (char)(0x80 | (c & 63)); }
		else if (c < 0x10000) { out[o++] = (char)(0xE0 | c >> 12); out[o++] = (char)(0x80 | (c >> 6 & 63)); out[o++] = (char)(0x80 | (c & 63)); }
		else { out[o++] = (char)(0xF0 | c >> 18); out[o++] = (char)(0x80 | (c >> 12 & 63)); out[o++] = (char)(0x80 | (c >> 6 & 63)); out[o++] = (char)(0x80 | (c & 63)); }
	}
	out[o] = 0;
}

static void utf8_to_utf16(const char *s, uint16_t *w, size_t n)
{
	const unsigned char *p = (const unsigned char *)s;
	size_t o = 0;
	while (*p && o + 2 < n) {
		uint32_t c = *p++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		c &= more ? 0x3F >> more : 0x7F;
		while (more-- && (*p & 0xC0) == 0x80) c = c << 6 | (*p++ & 63);
		if (c >= 0x10000) { c -= 0x10000; w[o++] = (uint16_t)(0xD800 + (c >> 10)); c = 0xDC00 + (c & 0x3FF); }
		w[o++] = (uint16_t)c;
	}
	w[o] = 0;
}

/* ---- kernel objects: events, mutexes, processes, find and file handles ---- */

enum { T_EVENT = 1, T_MUTEX, T_PROCESS, T_FIND, T_FILE };
typedef struct obj {
	int type, refs;
	char *name;          /* named event or mutex */
	int lockfd;          /* lock file that makes a named object visible to other processes */
	int manual, signaled; /* event */
	pthread_t owner;     /* mutex, owned while count > 0 */
	int count;
	pid_t pid;           /* process */
	int exited, code;
	int fd;              /* file */
	struct obj *next;
} obj;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_cond = PTHREAD_COND_INITIALIZER;
static obj **g_handles, *g_named;
static size_t g_nhandles;

static obj *o_new(int type)
{
	obj *o = calloc(1, sizeof *o);
	if (o) { o->type = type; o->lockfd = o->fd = -1; }
	return o;
}

/* the callers of these hold g_lock */
static HANDLE h_new(obj *o)
{
	size_t i;
	for (i = 0; i < g_nhandles && g_handles[i]; i++);
	if (i == g_nhandles) {
		size_t n = g_nhandles ? g_nhandles * 2 : 64;
		obj **t = realloc(g_handles, n * sizeof *t);
		if (!t) return NULL;
		memset(t + g_nhandles, 0, (n - g_nhandles) * sizeof *t);
		g_handles = t;
		g_nhandles = n;
	}
	g_handles[i] = o;
	o->refs++;
	return (HANDLE)(uintptr_t)((i + 1) << 2);
}

static long h_index(intptr_t h)
{
	uint32_t v = (uint32_t)h;
	if (!v || (v & 3) || (v >> 2) > g_nhandles || !g_handles[(v >> 2) - 1]) return -1;
	return (long)(v >> 2) - 1;
}

static obj *h_get(intptr_t h, int type)
{
	long i = h_index(h);
	return i < 0 || (type && g_handles[i]->type != type) ? NULL : g_handles[i];
}

static void o_release(obj *o)
{
	if (--o->refs > 0) return;
	if (o->name) {
		obj **pp = &g_named;
		while (*pp != o) pp = &(*pp)->next;
		*pp = o->next;
		free(o->name);
	}
	if (o->lockfd >= 0) close(o->lockfd);
	if (o->fd >= 0) close(o->fd);
	free(o);
}

API BOOL CloseHandle(intptr_t h)
{
	pthread_mutex_lock(&g_lock);
	long i = h_index(h);
	if (i >= 0) {
		obj *o = g_handles[i];
		g_handles[i] = NULL;
		o_release(o);
	}
	pthread_mutex_unlock(&g_lock);
	return i >= 0 ? ok() : fail(E_INVALID_HANDLE);
}

/* Named objects are seen by other processes through a lock file per name, held shared by every process that has
 * the object open: a process that can lock it exclusively is the first. */
static int name_lock(const char *name, int *existed)
{
	char path[PATH_MAX];
	int len = snprintf(path, sizeof path, "/tmp/coredll_ce-%u", (unsigned)getuid());
	mkdir(path, 0700);
	snprintf(path + len, sizeof path - len, "/%s", name);
	for (char *c = path + len + 1; *c; c++)
		if (*c == '/') *c = '_';
	int fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0600);
	*existed = 0;
	if (fd < 0) return -1;
	if (flock(fd, LOCK_EX | LOCK_NB) != 0) *existed = 1;
	flock(fd, LOCK_SH);
	return fd;
}

static HANDLE create_named(int type, const char *name, int manual, int initial)
{
	obj *o = NULL;
	int existed = 0;
	HANDLE h = NULL;
	pthread_mutex_lock(&g_lock);
	if (name && *name)
		for (o = g_named; o && strcmp(o->name, name); o = o->next);
	if (o && o->type != type) {
		pthread_mutex_unlock(&g_lock);
		errno = E_INVALID_HANDLE;
		return NULL;
	}
	if (o) existed = 1;
	else if ((o = o_new(type))) {
		o->manual = manual;
		if (type == T_EVENT) o->signaled = initial;
		else if (initial) { o->owner = pthread_self(); o->count = 1; }
		if (name && *name) {
			o->name = strdup(name);
			o->lockfd = name_lock(name, &existed);
			o->next = g_named;
			g_named = o;
		}
	}
	if (o && !(h = h_new(o)) && !o->refs) { o->refs = 1; o_release(o); }
	pthread_mutex_unlock(&g_lock);
	errno = !h ? E_NOT_ENOUGH_MEMORY : existed ? E_ALREADY_EXISTS : 0;
	return h;
}

API HANDLE CreateEvent(void *attr, BOOL manualReset, BOOL initialState, const char *name)
{
	return create_named(T_EVENT, name, manualReset, initialState);
}

API HANDLE CreateMutex(void *attr, BOOL initialOwner, const char *name)
{
	return create_named(T_MUTEX, name, 0, initialOwner);
}

API int32_t ReleaseMutex(HANDLE h)
{
	int err = 0;
	pthread_mutex_lock(&g_lock);
	obj *o = h_get((intptr_t)h, T_MUTEX);
	if (!o) err = E_INVALID_HANDLE;
	else if (!o->count || !pthread_equal(o->owner, pthread_self())) err = E_NOT_OWNER;
	else if (--o->count == 0) pthread_cond_broadcast(&g_cond);
	pthread_mutex_unlock(&g_lock);
	return err ? fail(err) : ok();
}

static int try_take(obj *o)
{
	switch (o->type) {
	case T_EVENT:
		if (!o->signaled) return 0;
		if (!o->manual) o->signaled = 0;
		return 1;
	case T_MUTEX:
		if (o->count && !pthread_equal(o->owner, pthread_self())) return 0;
		o->owner = pthread_self();
		o->count++;
		return 1;
	default:
		return o->exited;
	}
}

/* WAIT_OBJECT_0 (0), WAIT_TIMEOUT (258) or WAIT_FAILED; a negative time (INFINITE) waits for ever */
API int32_t WaitForSingleObject(HANDLE h, int32_t ms)
{
	struct timespec dl;
	int r = 258;
	clock_gettime(CLOCK_REALTIME, &dl);
	if (ms > 0) {
		dl.tv_sec += ms / 1000;
		dl.tv_nsec += (long)(ms % 1000) * 1000000;
		if (dl.tv_nsec >= 1000000000) { dl.tv_sec++; dl.tv_nsec -= 1000000000; }
	}
	pthread_mutex_lock(&g_lock);
	obj *o = h_get((intptr_t)h, 0);
	if (!o || o->type == T_FIND || o->type == T_FILE) {
		pthread_mutex_unlock(&g_lock);
		errno = E_INVALID_HANDLE;
		return -1;
	}
	o->refs++;
	for (;;) {
		if (try_take(o)) { r = 0; break; }
		if (ms == 0) break;
		if (ms < 0) pthread_cond_wait(&g_cond, &g_lock);
		else if (pthread_cond_timedwait(&g_cond, &g_lock, &dl) == ETIMEDOUT) {
			if (try_take(o)) r = 0;
			break;
		}
	}
	o_release(o);
	pthread_mutex_unlock(&g_lock);
	errno = 0;
	return r;
}

/* ---- processes: a .exe is started under mono ---- */

typedef struct { HANDLE hProcess, hThread; int32_t dwProcessId, dwThreadId; } PROCESS_INFORMATION;

static void *reaper(void *arg)
{
	obj *o = arg;
	int st = 0;
	pid_t r;
	do r = waitpid(o->pid, &st, 0); while (r < 0 && errno == EINTR);
	pthread_mutex_lock(&g_lock);
	o->exited = 1;
	o->code = r < 0 ? -1 : WIFEXITED(st) ? WEXITSTATUS(st) : 128 + WTERMSIG(st);
	pthread_cond_broadcast(&g_cond);
	o_release(o);
	pthread_mutex_unlock(&g_lock);
	return NULL;
}

API BOOL CreateProcess(const char *image, const char *cmdLine, void *psaProcess, void *psaThread, int32_t inherit,
	int32_t flags, void *env, void *curDir, void *startInfo, PROCESS_INFORMATION *pi)
{
	extern char **environ;
	char path[PATH_MAX], *argv[64], *args, *p;
	struct stat st;
	int argc = 0, r;
	pid_t pid;
	if (!image) return fail(E_INVALID_PARAMETER);
	host_path(image, path, sizeof path);
	if (stat(path, &st) != 0) return fail(win_err(errno));
	size_t len = strlen(path);
	if (!S_ISREG(st.st_mode) || len < 4 || strcasecmp(path + len - 4, ".exe")) return fail(E_BAD_EXE_FORMAT);
	if (!(args = strdup(cmdLine ? cmdLine : ""))) return fail(E_NOT_ENOUGH_MEMORY);
	argv[argc++] = "mono";
	argv[argc++] = path;
	for (p = args; *p && argc < 63;) {
		while (*p == ' ' || *p == '\t') p++;
		if (!*p) break;
		char *tok = p, *q = p;
		int quoted = 0;
		for (; *p && (quoted || (*p != ' ' && *p != '\t')); p++)
			if (*p == '"') quoted = !quoted;
			else *q++ = *p;
		if (*p) p++;
		*q = 0;
		argv[argc++] = tok;
	}
	argv[argc] = NULL;
	r = posix_spawnp(&pid, "mono", NULL, NULL, argv, environ);
	free(args);
	if (r) return fail(win_err(r));
	obj *o = o_new(T_PROCESS);
	pthread_t t;
	pthread_attr_t at;
	if (!o) return fail(E_NOT_ENOUGH_MEMORY);
	o->pid = pid;
	o->refs = 1; /* the reaper's */
	pthread_mutex_lock(&g_lock);
	if (pi) {
		pi->hProcess = h_new(o);
		pi->hThread = h_new(o);
		pi->dwProcessId = pi->dwThreadId = pid;
	}
	pthread_mutex_unlock(&g_lock);
	pthread_attr_init(&at);
	pthread_attr_setdetachstate(&at, PTHREAD_CREATE_DETACHED);
	pthread_create(&t, &at, reaper, o);
	pthread_attr_destroy(&at);
	return ok();
}

API BOOL GetExitCodeProcess(HANDLE h, int32_t *exitCode)
{
	pthread_mutex_lock(&g_lock);
	obj *o = h_get((intptr_t)h, T_PROCESS);
	if (o && exitCode) *exitCode = o->exited ? o->code : 259 /* STILL_ACTIVE */;
	pthread_mutex_unlock(&g_lock);
	return o ? ok() : fail(E_INVALID_HANDLE);
}

/* ---- memory ---- */

#define LMEM_MOVEABLE 2u
#define LMEM_ZEROINIT 0x40u

API void *LocalAlloc(uint32_t flags, int32_t bytes)
{
	if (bytes < 0) return NULL;
	return flags & LMEM_ZEROINIT ? calloc(1, bytes ? bytes : 1) : malloc(bytes ? bytes : 1);
}

API void *LocalFree(void *mem)
{
	free(mem);
	return NULL;
}

/* Without LMEM_MOVEABLE the block may only change in place, as on CE. */
API void *LocalReAlloc(void *mem, int32_t bytes, uint32_t flags)
{
	if (!mem || bytes < 0) return NULL;
	size_t old = malloc_usable_size(mem);
	if ((size_t)bytes <= old) return mem;
	if (!(flags & LMEM_MOVEABLE)) return NULL;
	char *p = realloc(mem, bytes);
	if (p && (flags & LMEM_ZEROINIT)) memset(p + old, 0, bytes - old);
	return p;
}

static uint64_t proc_value(const char *file, const char *key)
{
	char line[256];
	unsigned long long v = 0;
	size_t kl = strlen(key);
	FILE *f = fopen(file, "r");
	while (f && fgets(line, sizeof line, f))
		if (!strncmp(line, key, kl) && line[kl] == ':') { sscanf(line + kl + 1, "%llu", &v); break; }
	if (f) fclose(f);
	return (uint64_t)v * 1024; /* the values are in kB */
}

static uint32_t clamp32(uint64_t v) { return v > 0xFFFFFFFFu ? 0xFFFFFFFFu : (uint32_t)v; }

typedef struct { uint32_t dwLength, dwMemoryLoad, dwTotalPhys, dwAvailPhys, dwTotalPageFile, dwAvailPageFile,
	dwTotalVirtual, dwAvailVirtual; } MEMORYSTATUS;

/* From /proc; as on Windows, a count past 4 GB reads 0xFFFFFFFF. */
API void GlobalMemoryStatus(MEMORYSTATUS *ms)
{
	uint64_t total = proc_value("/proc/meminfo", "MemTotal"), avail = proc_value("/proc/meminfo", "MemAvailable");
	uint64_t vm = proc_value("/proc/self/status", "VmSize"), vtotal = UINT64_MAX;
	struct rlimit rl;
	if (!ms) return;
	if (getrlimit(RLIMIT_AS, &rl) == 0 && rl.rlim_cur != RLIM_INFINITY) vtotal = rl.rlim_cur;
	ms->dwLength = sizeof *ms;
	ms->dwMemoryLoad = total ? (uint32_t)(100 - avail * 100 / total) : 0;
	ms->dwTotalPhys = clamp32(total);
	ms->dwAvailPhys = clamp32(avail);
	ms->dwTotalPageFile = clamp32(total + proc_value("/proc/meminfo", "SwapTotal"));
	ms->dwAvailPageFile = clamp32(avail + proc_value("/proc/meminfo", "SwapFree"));
	ms->dwTotalVirtual = clamp32(vtotal);
	ms->dwAvailVirtual = clamp32(vtotal > vm ? vtotal - vm : 0);
}

/* CE splits RAM between the object store (storage) and program memory; here the RAM file system is /dev/shm. */
API BOOL GetSystemMemoryDivision(int32_t *storagePages, int32_t *ramPages, int32_t *pageSize)
{
	long page = sysconf(_SC_PAGESIZE);
	struct statvfs sv;
	uint64_t shm = statvfs("/dev/shm", &sv) == 0 ? (uint64_t)sv.f_blocks * sv.f_frsize : 0;
	if (!storagePages || !ramPages || !pageSize) return fail(E_INVALID_PARAMETER);
	*pageSize = (int32_t)page;
	*storagePages = (int32_t)(shm / page > INT32_MAX ? INT32_MAX : shm / page);
	*ramPages = (int32_t)(proc_value("/proc/meminfo", "MemTotal") / page > INT32_MAX ? INT32_MAX : proc_value("/proc/meminfo", "MemTotal") / page);
	return ok();
}

/* The division of this machine's memory cannot be changed: SYSMEM_FAILED. */
API int32_t SetSystemMemoryDivision(int32_t storagePages)
{
	errno = E_NOT_SUPPORTED;
	return 3;
}

/* ---- time ---- */

typedef struct { uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds; } SYSTEMTIME;
typedef struct { uint32_t dwLowDateTime, dwHighDateTime; } FILETIME;
#define DAYS_1601_1970 134774
#define SECS_1601_1970 11644473600LL

static int64_t days_from_civil(int y, unsigned m, unsigned d)
{
	y -= m <= 2;
	int64_t era = (y >= 0 ? y : y - 399) / 400;
	unsigned yoe = (unsigned)(y - era * 400), doy = (153 * (m > 2 ? m - 3 : m + 9) + 2) / 5 + d - 1;
	return era * 146097 + (int64_t)(yoe * 365 + yoe / 4 - yoe / 100 + doy) - 719468;
}

static void civil_from_days(int64_t z, int *y, unsigned *m, unsigned *d)
{
	z += 719468;
	int64_t era = (z >= 0 ? z : z - 146096) / 146097;
	unsigned doe = (unsigned)(z - era * 146097), yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
	unsigned doy = doe - (365 * yoe + yoe / 4 - yoe / 100), mp = (5 * doy + 2) / 153;
	*d = doy - (153 * mp + 2) / 5 + 1;
	*m = mp < 10 ? mp + 3 : mp - 9;
	*y = (int)(yoe + era * 400 + (*m <= 2));
}

static int st_valid(const SYSTEMTIME *s)
{
	static const unsigned char mdays[] = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
	if (!s || s->wYear < 1601 || s->wYear > 30827 || s->wMonth < 1 || s->wMonth > 12 || s->wHour > 23 ||
		s->wMinute > 59 || s->wSecond > 59 || s->wMilliseconds > 999) return 0;
	int leap = s->wYear % 4 == 0 && (s->wYear % 100 != 0 || s->wYear % 400 == 0);
	return s->wDay >= 1 && s->wDay <= mdays[s->wMonth - 1] + (s->wMonth == 2 && leap);
}

static uint64_t ft_get(const FILETIME *f) { return (uint64_t)f->dwHighDateTime << 32 | f->dwLowDateTime; }
static void ft_set(FILETIME *f, uint64_t v) { f->dwLowDateTime = (uint32_t)v; f->dwHighDateTime = (uint32_t)(v >> 32); }
static uint64_t ft_from_timespec(struct timespec t) { return (uint64_t)(t.tv_sec + SECS_1601_1970) * 10000000 + t.tv_nsec / 100; }

/* The clock of this machine is not the program's to set: SetLocalTime keeps the set time as an offset (in
 * 100 ns) from this machine's local time, which GetLocalTime adds; the offset lives as long as the process. */
static volatile int64_t clock_offset;

static int64_t local_now(void)
{
	struct timespec ts;
	struct tm tm;
	clock_gettime(CLOCK_REALTIME, &ts);
	localtime_r(&ts.tv_sec, &tm);
	return (int64_t)ft_from_timespec(ts) + (int64_t)tm.tm_gmtoff * 10000000;
}

API BOOL FileTimeToSystemTime(const FILETIME *in, SYSTEMTIME *s);
API BOOL SystemTimeToFileTime(const SYSTEMTIME *s, int64_t *ft);

API BOOL GetLocalTime(SYSTEMTIME *s)
{
	FILETIME ft;
	if (!s) return fail(E_INVALID_PARAMETER);
	ft_set(&ft, (uint64_t)(local_now() + clock_offset));
	return FileTimeToSystemTime(&ft, s);
}

API BOOL SetLocalTime(const SYSTEMTIME *s)
{
	int64_t ft;
	if (!SystemTimeToFileTime(s, &ft)) return 0;
	clock_offset = ft - local_now();
	return ok();
}

API BOOL SystemTimeToFileTime(const SYSTEMTIME *s, int64_t *ft)
{
	if (!st_valid(s) || !ft) return fail(E_INVALID_PARAMETER);
	int64_t days = days_from_civil(s->wYear, s->wMonth, s->wDay) + DAYS_1601_1970;
	*ft = (((days * 24 + s->wHour) * 60 + s->wMinute) * 60 + s->wSecond) * 10000000 + (int64_t)s->wMilliseconds * 10000;
	return ok();
}

/* with the zone's present bias, as on Windows */
API BOOL FileTimeToLocalFileTime(const FILETIME *in, FILETIME *out)
{
	time_t now = time(NULL);
	struct tm tm;
	if (!in || !out) return fail(E_INVALID_PARAMETER);
	localtime_r(&now, &tm);
	ft_set(out, ft_get(in) + (uint64_t)((int64_t)tm.tm_gmtoff * 10000000));
	return ok();
}

API BOOL FileTimeToSystemTime(const FILETIME *in, SYSTEMTIME *s)
{
	if (!in || !s || ft_get(in) >> 63) return fail(E_INVALID_PARAMETER);
	uint64_t ms = ft_get(in) / 10000, days = ms / 86400000, rem = ms % 86400000;
	int y;
	unsigned m, d;
	civil_from_days((int64_t)days - DAYS_1601_1970, &y, &m, &d);
	s->wYear = (uint16_t)y;
	s->wMonth = (uint16_t)m;
	s->wDay = (uint16_t)d;
	s->wDayOfWeek = (uint16_t)((days + 1) % 7); /* 1601-01-01 was a Monday */
	s->wHour = (uint16_t)(rem / 3600000);
	s->wMinute = (uint16_t)(rem / 60000 % 60);
	s->wSecond = (uint16_t)(rem / 1000 % 60);
	s->wMilliseconds = (uint16_t)(rem % 1000);
	return ok();
}

/* ---- files ---- */

typedef struct { uint32_t dwFileAttributes; FILETIME ftCreationTime, ftLastAccessTime, ftLastWriteTime;
	uint32_t nFileSizeHigh, nFileSizeLow, dwOID; uint16_t cFileName[260]; } WIN32_FIND_DATAW;

#define ATTR_READONLY 0x1
#define ATTR_HIDDEN 0x2
#define ATTR_DIRECTORY 0x10
#define ATTR_ARCHIVE 0x20

static void fill_find(WIN32_FIND_DATAW *fd, const char *name, const struct stat *st)
{
	memset(fd, 0, sizeof *fd);
	fd->dwFileAttributes = (S_ISDIR(st->st_mode) ? ATTR_DIRECTORY : ATTR_ARCHIVE) |
		(st->st_mode & 0222 ? 0 : ATTR_READONLY) | (name[0] == '.' ? ATTR_HIDDEN : 0);
	ft_set(&fd->ftCreationTime, ft_from_timespec(st->st_ctim));
	ft_set(&fd->ftLastAccessTime, ft_from_timespec(st->st_atim));
	ft_set(&fd->ftLastWriteTime, ft_from_timespec(st->st_mtim));
	fd->nFileSizeHigh = (uint32_t)((uint64_t)st->st_size >> 32);
	fd->nFileSizeLow = (uint32_t)st->st_size;
	utf8_to_utf16(name, fd->cFileName, 260);
}

/* The first entry that matches the pattern (wildcards * and ? in the last part, case-insensitive); as on CE,
 * "." and ".." are not listed. FindNextFile is not declared by the program, so the handle only needs closing. */
API HANDLE FindFirstFileW(const char *pattern, WIN32_FIND_DATAW *fd)
{
	char path[PATH_MAX], full[PATH_MAX + NAME_MAX + 2];
	struct stat st;
	int found = 0, err = E_FILE_NOT_FOUND;
	if (!pattern || !fd) { errno = E_INVALID_PARAMETER; return INVALID_HANDLE; }
	host_path(pattern, path, sizeof path);
	char *slash = strrchr(path, '/'), *base = slash ? slash + 1 : path;
	if (!strpbrk(base, "*?")) {
		if (stat(path, &st) == 0) { fill_find(fd, base, &st); found = 1; }
		else err = win_err(errno);
	} else {
		const char *dir = slash == path ? "/" : slash ? (*slash = 0, path) : ".";
		const char *pat = strcmp(base, "*.*") ? base : "*";
		DIR *d = opendir(dir);
		struct dirent *de;
		if (!d) err = E_PATH_NOT_FOUND;
		while (d && !found && (de = readdir(d))) {
			if (!strcmp(de->d_name, ".") || !strcmp(de->d_name, "..") || fnmatch(pat, de->d_name, FNM_CASEFOLD)) continue;
			snprintf(full, sizeof full, "%s/%s", dir, de->d_name);
			if (stat(full, &st) == 0) { fill_find(fd, de->d_name, &st); found = 1; }
		}
		if (d) closedir(d);
	}
	if (!found) { errno = err; return INVALID_HANDLE; }
	pthread_mutex_lock(&g_lock);
	obj *o = o_new(T_FIND);
	HANDLE h = o ? h_new(o) : NULL;
	if (o && !h) free(o);
	pthread_mutex_unlock(&g_lock);
	errno = h ? 0 : E_NOT_ENOUGH_MEMORY;
	return h ? h : INVALID_HANDLE;
}

API BOOL FindClose(HANDLE h)
{
	pthread_mutex_lock(&g_lock);
	obj *o = h_get((intptr_t)h, T_FIND);
	pthread_mutex_unlock(&g_lock);
	return o ? CloseHandle((intptr_t)h) : fail(E_INVALID_HANDLE);
}

/* A read-only file (no write permission) is refused, as CE refuses to delete a read-only file. */
API BOOL DeleteFile(const char *name)
{
	char path[PATH_MAX];
	struct stat st;
	host_path(name, path, sizeof path);
	if (!name || lstat(path, &st) != 0) return fail(win_err(errno));
	if (S_ISDIR(st.st_mode) || !(st.st_mode & 0222)) return fail(E_ACCESS_DENIED);
	return unlink(path) == 0 ? ok() : fail(win_err(errno));
}

/* FILE_ATTRIBUTE_READONLY is the file's write permission; the other attributes have no counterpart here. */
API BOOL SetFileAttributes(const char *name, int32_t attrs)
{
	char path[PATH_MAX];
	struct stat st;
	host_path(name, path, sizeof path);
	if (!name || stat(path, &st) != 0) return fail(win_err(errno));
	mode_t mode = attrs & ATTR_READONLY ? st.st_mode & ~0222 : st.st_mode | 0200;
	return chmod(path, mode & 07777) == 0 ? ok() : fail(win_err(errno));
}

typedef int32_t (*PROGRESS_ROUTINE)(int64_t total, int64_t done, int64_t streamSize, int64_t streamDone,
	int32_t stream, int32_t reason, void *src, void *dst, void *data);
#define COPY_FILE_FAIL_IF_EXISTS 1

/* Copies in 64 KB chunks, reporting each to the progress routine (PROGRESS_CONTINUE 0, CANCEL 1, STOP 2, QUIET 3);
 * a failed or cancelled copy leaves no destination behind, except after PROGRESS_STOP. */
API BOOL CopyFileEx(const char *from, const char *to, PROGRESS_ROUTINE progress, void *data, BOOL *cancel, int32_t flags)
{
	char src[PATH_MAX], dst[PATH_MAX], buf[65536];
	struct stat st;
	int in, out, err = 0, keep = 0;
	int64_t done = 0;
	host_path(from, src, sizeof src);
	host_path(to, dst, sizeof dst);
	if (!from || !to || (in = open(src, O_RDONLY | O_CLOEXEC)) < 0) return fail(from && to ? win_err(errno) : E_INVALID_PARAMETER);
	if (fstat(in, &st) != 0 || S_ISDIR(st.st_mode)) { close(in); return fail(E_ACCESS_DENIED); }
	out = open(dst, O_WRONLY | O_CREAT | O_CLOEXEC | (flags & COPY_FILE_FAIL_IF_EXISTS ? O_EXCL : O_TRUNC), st.st_mode & 0777);
	if (out < 0) { err = win_err(errno); close(in); return fail(err); }
	for (int32_t reason = 1 /* CALLBACK_STREAM_SWITCH */;; reason = 0 /* CALLBACK_CHUNK_FINISHED */) {
		if (progress) {
			int32_t r = progress(st.st_size, done, st.st_size, done, 1, reason, NULL, NULL, data);
			if (r == 1 || r == 2) { err = E_REQUEST_ABORTED; keep = r == 2; break; }
			if (r == 3) progress = NULL;
		}
		if (cancel && *cancel) { err = E_REQUEST_ABORTED; break; }
		ssize_t n = read(in, buf, sizeof buf);
		if (n < 0) { err = win_err(errno); break; }
		if (n == 0) break;
		for (ssize_t w, off = 0; off < n; off += w)
			if ((w = write(out, buf + off, n - off)) < 0) { err = win_err(errno); break; }
		if (err) break;
		done += n;
	}
	if (!err) {
		struct timespec times[2] = { st.st_atim, st.st_mtim };
		futimens(out, times);
	}
	if (close(out) != 0 && !err) err = win_err(errno);
	close(in);
	if (err && !keep) unlink(dst);
	return err ? fail(err) : ok();
}

/* A CE device name ("NDS0:", "COM1:") names a driver that this machine does not have. */
API int32_t CreateFile(const char *name, uint32_t access, uint32_t share, uint32_t sa, uint32_t disposition,
	uint32_t attrs, uint32_t templ)
{
	static const int dispo[] = { 0, O_CREAT | O_EXCL, O_CREAT | O_TRUNC, 0, O_CREAT, O_TRUNC };
	char path[PATH_MAX];
	size_t len = name ? strlen(name) : 0;
	if (!len || disposition < 1 || disposition > 5) { errno = E_INVALID_PARAMETER; return -1; }
	if (name[len - 1] == ':' && !strpbrk(name, "\\/")) { errno = E_FILE_NOT_FOUND; return -1; }
	int mode = (access & 0x40000000u) ? ((access & 0x80000000u) ? O_RDWR : O_WRONLY) : O_RDONLY;
	host_path(name, path, sizeof path);
	int fd = open(path, mode | dispo[disposition] | O_CLOEXEC, attrs & ATTR_READONLY ? 0444 : 0666);
	if (fd < 0) { errno = win_err(errno); return -1; }
	pthread_mutex_lock(&g_lock);
	obj *o = o_new(T_FILE);
	HANDLE h = o ? h_new(o) : NULL;
	if (o) o->fd = fd;
	if (o && !h) { o->refs = 1; o_release(o); }
	else if (!o) close(fd);
	pthread_mutex_unlock(&g_lock);
	errno = h ? 0 : E_NOT_ENOUGH_MEMORY;
	return h ? (int32_t)(intptr_t)h : -1;
}

/* No driver here answers a control code. */
API BOOL DeviceIoControl(int32_t h, int32_t code, void *in, int32_t inSize, void *out, int32_t outSize,
	int32_t bytesReturned, int32_t overlapped)
{
	pthread_mutex_lock(&g_lock);
	obj *o = h_get(h, T_FILE);
	pthread_mutex_unlock(&g_lock);
	return fail(o ? E_NOT_SUPPORTED : E_INVALID_HANDLE);
}

API BOOL GetDiskFreeSpaceEx(const char *dir, uint64_t *availToCaller, uint64_t *total, uint64_t *totalFree)
{
	char path[PATH_MAX];
	struct statvfs sv;
	host_path(dir && *dir ? dir : "/", path, sizeof path);
	if (statvfs(path, &sv) != 0) return fail(win_err(errno));
	if (availToCaller) *availToCaller = (uint64_t)sv.f_bavail * sv.f_frsize;
	if (total) *total = (uint64_t)sv.f_blocks * sv.f_frsize;
	if (totalFree) *totalFree = (uint64_t)sv.f_bfree * sv.f_frsize;
	return ok();
}

/* Files here carry no Win32 version resource. */
API int32_t GetFileVersionInfoSize(const char *name, int32_t *handle)
{
	char path[PATH_MAX];
	struct stat st;
	if (handle) *handle = 0;
	host_path(name, path, sizeof path);
	return fail(name && stat(path, &st) == 0 ? E_RESOURCE_TYPE_NOT_FOUND : E_FILE_NOT_FOUND);
}

API BOOL GetFileVersionInfo(const char *name, int32_t handle, int32_t len, void *buffer)
{
	return GetFileVersionInfoSize(name, NULL);
}

API BOOL VerQueryValue(void *buffer, const char *subBlock, void **value, int32_t *len)
{
	if (len) *len = 0;
	return fail(E_RESOURCE_TYPE_NOT_FOUND);
}

/* ---- fonts: AddFontResource makes a font file known to the process through fontconfig (used by libgdiplus) ---- */

static int (*fc_add)(void *, const unsigned char *);
static void (*fc_clear)(void *);
static char *g_fonts[64];

static int fc_load(void)
{
	static void *lib;
	if (!lib && (lib = dlopen("libfontconfig.so.1", RTLD_NOW))) {
		fc_add = (int (*)(void *, const unsigned char *))dlsym(lib, "FcConfigAppFontAddFile");
		fc_clear = (void (*)(void *))dlsym(lib, "FcConfigAppFontClear");
	}
	return fc_add && fc_clear;
}

/* returns the number of fonts added */
API int32_t AddFontResource(const uint16_t *file)
{
	char name[PATH_MAX], path[PATH_MAX];
	struct stat st;
	int i, r = 0;
	utf16_to_utf8(file, name, sizeof name);
	host_path(name, path, sizeof path);
	if (!file || stat(path, &st) != 0) return fail(E_FILE_NOT_FOUND);
	pthread_mutex_lock(&g_lock);
	if (fc_load() && fc_add(NULL, (const unsigned char *)path)) {
		for (i = 0; i < 64 && g_fonts[i] && strcmp(g_fonts[i], path); i++);
		if (i < 64 && !g_fonts[i]) g_fonts[i] = strdup(path);
		r = 1;
	}
	pthread_mutex_unlock(&g_lock);
	errno = r ? 0 : E_NOT_SUPPORTED;
	return r;
}

API BOOL RemoveFontResource(const uint16_t *file)
{
	char name[PATH_MAX], path[PATH_MAX];
	int i, found = 0;
	utf16_to_utf8(file, name, sizeof name);
	host_path(name, path, sizeof path);
	pthread_mutex_lock(&g_lock);
	for (i = 0; i < 64; i++)
		if (g_fonts[i] && !strcmp(g_fonts[i], path)) { free(g_fonts[i]); g_fonts[i] = NULL; found = 1; }
	if (found && fc_load()) {
		fc_clear(NULL);
		for (i = 0; i < 64; i++)
			if (g_fonts[i]) fc_add(NULL, (const unsigned char *)g_fonts[i]);
	}
	pthread_mutex_unlock(&g_lock);
	return found ? ok() : fail(E_FILE_NOT_FOUND);
}

/* ---- windows and input: the program's windows are Mono's, not CE windows, so no CE window is ever found ---- */

#define HWND_BROADCAST ((intptr_t)0xFFFF)

API int32_t PostMessage(intptr_t hwnd, int32_t msg, intptr_t w, intptr_t l)
{
	return hwnd == HWND_BROADCAST ? ok() : fail(E_INVALID_WINDOW_HANDLE);
}

API intptr_t SendMessageW(intptr_t hwnd, int32_t msg, intptr_t w, intptr_t l) { return 0; }
API HANDLE GetWindow(HANDLE hwnd, int32_t cmd) { return NULL; }
API HANDLE FindWindowW(const char *cls, const char *title) { return NULL; }
API HANDLE GetForegroundWindow(void) { return NULL; }
API int32_t SetForegroundWindow(HANDLE hwnd) { return 0; }
API intptr_t GetWindowLong(HANDLE hwnd, int32_t index) { return fail(E_INVALID_WINDOW_HANDLE); }
API intptr_t SetWindowLong(HANDLE hwnd, int32_t index, intptr_t value) { return fail(E_INVALID_WINDOW_HANDLE); }
API int32_t SetWindowPos(HANDLE hwnd, HANDLE after, int32_t x, int32_t y, int32_t cx, int32_t cy, uint32_t flags) { return fail(E_INVALID_WINDOW_HANDLE); }

API int32_t GetWindowTextW(HANDLE hwnd, char *text, int32_t max)
{
	if (text && max > 0) text[0] = 0;
	return fail(E_INVALID_WINDOW_HANDLE);
}

API HANDLE CreateWindowExW(int32_t exStyle, const char *cls, const char *title, uint32_t style, int32_t x, int32_t y,
	int32_t w, int32_t h, HANDLE parent, int32_t menu, int32_t instance, void *param)
{
	errno = E_CANNOT_FIND_WND_CLASS;
	return NULL;
}

/* keybd_event puts the key into this machine's X display (XTEST), as the device's keyboard driver puts it into the
   input queue: the keys the code sends (letters, Backspace, Ctrl). No mouse input is injected here; the cursor count
   is kept as CE keeps it. */
static void *g_dpy;
static int (*x_fake_key)(void *, unsigned int, int, unsigned long);
static unsigned char (*x_keycode)(void *, unsigned long);
static int (*x_flush)(void *);

static unsigned long vk_keysym(int32_t vk)
{
	if (vk >= 'A' && vk <= 'Z') return vk + 'a' - 'A';
	if (vk == 0x08) return 0xff08; /* VK_BACK: BackSpace */
	if (vk == 0x11) return 0xffe3; /* VK_CONTROL: Control_L */
	return 0;
}

API void keybd_event(int32_t vk, int32_t scan, int32_t flags, int32_t extra)
{
	static int tried;
	unsigned long ks = vk_keysym(vk);
	pthread_mutex_lock(&g_lock);
	if (!tried++) {
		void *x11 = dlopen("libX11.so.6", RTLD_NOW), *xtst = dlopen("libXtst.so.6", RTLD_NOW);
		void *(*open_display)(const char *) = x11 ? (void *(*)(const char *))dlsym(x11, "XOpenDisplay") : NULL;
		x_keycode = x11 ? (unsigned char (*)(void *, unsigned long))dlsym(x11, "XKeysymToKeycode") : NULL;
		x_flush = x11 ? (int (*)(void *))dlsym(x11, "XFlush") : NULL;
		x_fake_key = xtst ? (int (*)(void *, unsigned int, int, unsigned long))dlsym(xtst, "XTestFakeKeyEvent") : NULL;
		if (open_display && x_keycode && x_flush && x_fake_key) g_dpy = open_display(NULL);
	}
	if (g_dpy && ks) {
		x_fake_key(g_dpy, x_keycode(g_dpy, ks), !(flags & 2 /* KEYEVENTF_KEYUP */), 0);
		x_flush(g_dpy);
	}
	pthread_mutex_unlock(&g_lock);
}
API void mouse_event(int32_t flags, int32_t dx, int32_t dy, int32_t data, void *extra) { }
API BOOL SetCursorPos(int32_t x, int32_t y) { return fail(E_NOT_SUPPORTED); }

API int32_t ShowCursor(BOOL show)
{
	static int count;
	pthread_mutex_lock(&g_lock);
	int r = show ? ++count : --count;
	pthread_mutex_unlock(&g_lock);
	return r;
}

/* ---- system ---- */

/* the kernel debug output goes to stderr */
API void NKDbgPrintfW(const char *msg)
{
	if (msg) { fputs(msg, stderr); fflush(stderr); }
}

/* This program may not reset or suspend the machine: returns the error code, as CE does. */
API int32_t SetSystemPowerState(const char *state, int32_t flags, int32_t options) { return E_ACCESS_DENIED; }

/* Touch calibration: no touch panel here, so it answers as absent hardware (FALSE, ERROR_NOT_SUPPORTED). */
API BOOL TouchCalibrate(void) { return fail(E_NOT_SUPPORTED); }

/* No CE network redirector here: both answer ERROR_NO_NETWORK. */
API int32_t WNetAddConnection3(HANDLE owner, void *netResource, const char *password, const char *user, int32_t flags) { return E_NO_NETWORK; }
API int32_t WNetCancelConnection2(const char *name, int32_t flags, BOOL force) { return E_NO_NETWORK; }

/* ---- storage manager and fatutil: no CE store or partition exists here ---- */

API HANDLE OpenStore(const char *device) { errno = E_FILE_NOT_FOUND; return INVALID_HANDLE; }
API HANDLE FindFirstStore(void *info) { errno = E_NO_MORE_ITEMS; return INVALID_HANDLE; }
API BOOL FindNextStore(HANDLE h, void *info) { return fail(E_INVALID_HANDLE); }
API BOOL FindCloseStore(HANDLE h) { return fail(E_INVALID_HANDLE); }
API BOOL DismountStore(HANDLE h) { return fail(E_INVALID_HANDLE); }
API BOOL FormatStore(HANDLE h) { return fail(E_INVALID_HANDLE); }
API HANDLE OpenPartition(HANDLE store, const char *name) { errno = E_INVALID_HANDLE; return INVALID_HANDLE; }
API HANDLE FindFirstPartition(HANDLE store, void *info) { errno = E_INVALID_HANDLE; return INVALID_HANDLE; }
API BOOL FindNextPartition(HANDLE h, void *info) { return fail(E_INVALID_HANDLE); }
API BOOL FindClosePartition(HANDLE h) { return fail(E_INVALID_HANDLE); }
API BOOL CreatePartition(HANDLE store, const char *name, int64_t sectors) { return fail(E_INVALID_HANDLE); }
API BOOL MountPartition(HANDLE h) { return fail(E_INVALID_HANDLE); }
API BOOL DismountPartition(HANDLE h) { return fail(E_INVALID_HANDLE); }
API int32_t ScanVolumeEx(HANDLE volume, void *params) { return E_INVALID_HANDLE; }

/* ---- iphlpapi: this machine's own adapters (getifaddrs), loopback left out as Windows does ---- */

typedef struct IP_ADDR_STRING { struct IP_ADDR_STRING *Next; char IpAddress[16], IpMask[16]; int32_t Context; } IP_ADDR_STRING;
typedef struct IP_ADAPTER_INFO {
	struct IP_ADAPTER_INFO *Next;
	int32_t ComboIndex;
	char AdapterName[260], Description[132];
	uint32_t AddressLength;
	uint8_t Address[8];
	int32_t Index;
	uint32_t Type, DhcpEnabled;
	IP_ADDR_STRING *CurrentIpAddress, IpAddressList, GatewayList, DhcpServer;
	BOOL HaveWins;
	IP_ADDR_STRING PrimaryWinsServer, SecondaryWinsServer;
	int32_t LeaseObtained, LeaseExpires;
} IP_ADAPTER_INFO;

static void gateway_of(const char *ifname, char *out)
{
	char line[256], name[64];
	unsigned dest, gw;
	FILE *f = fopen("/proc/net/route", "r");
	strcpy(out, "0.0.0.0");
	while (f && fgets(line, sizeof line, f))
		if (sscanf(line, "%63s %x %x", name, &dest, &gw) == 3 && !strcmp(name, ifname) && dest == 0) {
			inet_ntop(AF_INET, &gw, out, 16);
			break;
		}
	if (f) fclose(f);
}

static int is_adapter(const struct ifaddrs *a)
{
	return a->ifa_addr && a->ifa_addr->sa_family == AF_PACKET && !(a->ifa_flags & IFF_LOOPBACK);
}

static int is_ipv4_of(const struct ifaddrs *b, const char *name)
{
	return b->ifa_addr && b->ifa_addr->sa_family == AF_INET && !strcmp(b->ifa_name, name);
}

/* One IP_ADAPTER_INFO per adapter, then the IP_ADDR_STRINGs of any further IPv4 addresses, all in the buffer. */
API int32_t GetAdaptersInfo(IP_ADAPTER_INFO *buf, int32_t *size)
{
	struct ifaddrs *ifs, *a, *b;
	size_t nad = 0, nextra = 0, need;
	if (!size) return E_INVALID_PARAMETER;
	if (getifaddrs(&ifs) != 0) return E_NOT_SUPPORTED;
	for (a = ifs; a; a = a->ifa_next) {
		if (!is_adapter(a)) continue;
		size_t k = 0;
		for (b = ifs; b; b = b->ifa_next) k += is_ipv4_of(b, a->ifa_name);
		nad++;
		nextra += k > 1 ? k - 1 : 0;
	}
	need = nad * sizeof(IP_ADAPTER_INFO) + nextra * sizeof(IP_ADDR_STRING);
	if (!nad || !buf || (size_t)*size < need) {
		freeifaddrs(ifs);
		if (!nad) return E_NO_DATA;
		*size = (int32_t)need;
		return E_BUFFER_OVERFLOW;
	}
	IP_ADAPTER_INFO *ad = buf;
	IP_ADDR_STRING *extra = (IP_ADDR_STRING *)(buf + nad);
	for (a = ifs; a; a = a->ifa_next) {
		if (!is_adapter(a)) continue;
		struct sockaddr_ll *ll = (struct sockaddr_ll *)a->ifa_addr;
		memset(ad, 0, sizeof *ad);
		ad->Next = ad + 1;
		ad->ComboIndex = ad->Index = (int32_t)if_nametoindex(a->ifa_name);
		snprintf(ad->AdapterName, sizeof ad->AdapterName, "%s", a->ifa_name);
		snprintf(ad->Description, sizeof ad->Description, "%s", a->ifa_name);
		ad->AddressLength = ll->sll_halen > 8 ? 8 : ll->sll_halen;
		memcpy(ad->Address, ll->sll_addr, ad->AddressLength);
		ad->Type = ll->sll_hatype == ARPHRD_ETHER ? 6 /* MIB_IF_TYPE_ETHERNET */ : 1 /* MIB_IF_TYPE_OTHER */;
		strcpy(ad->IpAddressList.IpAddress, "0.0.0.0");
		strcpy(ad->IpAddressList.IpMask, "0.0.0.0");
		gateway_of(a->ifa_name, ad->GatewayList.IpAddress);
		strcpy(ad->GatewayList.IpMask, "255.255.255.255");
		IP_ADDR_STRING *s = NULL;
		for (b = ifs; b; b = b->ifa_next) {
			if (!is_ipv4_of(b, a->ifa_name)) continue;
			if (!s) s = &ad->IpAddressList;
			else { memset(extra, 0, sizeof *extra); s->Next = extra; s = extra++; }
			inet_ntop(AF_INET, &((struct sockaddr_in *)b->ifa_addr)->sin_addr, s->IpAddress, 16);
			if (b->ifa_netmask) inet_ntop(AF_INET, &((struct sockaddr_in *)b->ifa_netmask)->sin_addr, s->IpMask, 16);
		}
		ad++;
	}
	ad[-1].Next = NULL;
	freeifaddrs(ifs);
	return 0;
}

/* ---- CEMMIAPI: breakpoint search, the byte position where the given (0-based) line of an NC file starts ---- */

static pthread_mutex_t g_bp = PTHREAD_MUTEX_INITIALIZER;
static int g_bpPercent, g_bpPos = -1, g_bpBusy, g_bpExit;

/* Runs the search on the calling thread; returns 0 when the line was found, -1 otherwise. */
API int32_t CEMMI_BreakPointSearch(const char *fileName, int32_t lineNo)
{
	char path[PATH_MAX], buf[65536];
	struct stat st;
	long long off = 0, pos = -1;
	int line = 0;
	size_t n;
	pthread_mutex_lock(&g_bp);
	if (g_bpBusy) { pthread_mutex_unlock(&g_bp); return -1; }
	g_bpBusy = 1;
	g_bpExit = 0;
	g_bpPercent = 0;
	g_bpPos = -1;
	pthread_mutex_unlock(&g_bp);
	host_path(fileName, path, sizeof path);
	FILE *f = fileName && lineNo >= 0 ? fopen(path, "rb") : NULL;
	if (f && fstat(fileno(f), &st) == 0 && st.st_size > 0) {
		if (lineNo == 0) pos = 0;
		while (pos < 0 && (n = fread(buf, 1, sizeof buf, f)) > 0) {
			for (size_t i = 0; i < n; i++)
				if (buf[i] == '\n' && ++line == lineNo) { pos = off + (long long)i + 1; break; }
			off += n;
			pthread_mutex_lock(&g_bp);
			g_bpPercent = (int)(off * 99 / st.st_size);
			int stop = g_bpExit;
			pthread_mutex_unlock(&g_bp);
			if (stop) break;
		}
		if (pos >= st.st_size || pos > INT32_MAX) pos = -1;
	}
	int opened = f != NULL;
	if (f) fclose(f);
	pthread_mutex_lock(&g_bp);
	if (!g_bpExit) { g_bpPercent = 100; g_bpPos = (int)pos; }
	g_bpBusy = 0;
	pthread_mutex_unlock(&g_bp);
	errno = pos >= 0 ? 0 : opened ? E_INVALID_PARAMETER : E_FILE_NOT_FOUND;
	return pos >= 0 ? 0 : -1;
}

static int bp_get(const int *v)
{
	pthread_mutex_lock(&g_bp);
	int r = *v;
	pthread_mutex_unlock(&g_bp);
	return r;
}

API int32_t CEMMI_BreakPointSearchPercent(void) { return bp_get(&g_bpPercent); }
API int32_t CEMMI_BreakPointIsBusy(void) { return bp_get(&g_bpBusy); }
API int32_t CEMMI_GetBreakPointSearchDataPosition(void) { return bp_get(&g_bpPos); }

API void CEMMI_ExitBreakPointSearch(void)
{
	pthread_mutex_lock(&g_bp);
	if (g_bpBusy) g_bpExit = 1;
	pthread_mutex_unlock(&g_bp);
}
