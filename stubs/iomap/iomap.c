/* Stand-in for the Windows file-name rules that lorlaVia's paths rely on (what MONO_IOMAP=all did
 * in older Mono): preloaded (LD_PRELOAD) into mono, it rewrites a path that holds a backslash or
 * a drive letter ("D:\Jalmevik\x" -> "$IOMAP_DRIVE/Jalmevik/x"; every drive is the folder named by
 * IOMAP_DRIVE, or the file-system root when it is unset) and resolves each missing part of such a path
 * case-insensitively against what is on disk. An absolute path whose top folder is missing (Mono's
 * Process.Start strips the drive letter) is looked for on the drive the same way.
 * mkdir of such a path makes the missing parents, as Directory.CreateDirectory does on Windows.
 * Other paths pass through unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/statfs.h>
#include <sys/statvfs.h>
#include <sys/time.h>
#include <sys/types.h>
#include <unistd.h>
#include <utime.h>

#define REAL(name) static __typeof__(name) *real_##name; if (!real_##name) real_##name = dlsym(RTLD_NEXT, #name)

static int exists(const char *p)
{
	static int (*real_lstat)(const char *, struct stat *);
	struct stat st;
	if (!real_lstat) real_lstat = dlsym(RTLD_NEXT, "lstat");
	return real_lstat(p, &st) == 0;
}

/* Resolves each missing part of path in place, case-insensitively; tells whether its first n
 * characters now name a folder that exists. */
static int resolve(char *path, size_t n)
{
	static DIR *(*real_opendir)(const char *);
	char *s = path[0] == '/' ? path + 1 : path, *slash;
	if (!real_opendir) real_opendir = dlsym(RTLD_NEXT, "opendir");
	while (*s) {
		char save;
		slash = strchr(s, '/');
		save = slash ? *slash : 0;
		if (slash) *slash = 0;
		if (!exists(path)) {
			DIR *d;
			struct dirent *e;
			char parent[PATH_MAX];
			int found = 0;
			if (s == path) strcpy(parent, ".");
			else if (s == path + 1) strcpy(parent, "/");
			else { memcpy(parent, path, s - path - 1); parent[s - path - 1] = 0; }
			d = real_opendir(parent);
			while (d && (e = readdir(d)) != NULL) {
				if (strcasecmp(e->d_name, s) == 0 && strlen(e->d_name) == strlen(s)) {
					memcpy(s, e->d_name, strlen(s));
					found = 1;
					break;
				}
			}
			if (d) closedir(d);
			if (!found) { if (slash) *slash = save; break; }
		}
		if (!slash) break;
		*slash = save;
		s = slash + 1;
	}
	if (strlen(path) < n) return 0;
	{
		char top[PATH_MAX];
		memcpy(top, path, n);
		top[n] = 0;
		return exists(top);
	}
}

/* the path itself when it exists, else when its folder exists */
static int usable(char *path)
{
	char *slash;
	int ok;
	if (exists(path)) return 1;
	slash = strrchr(path, '/');
	if (!slash || slash == path) return 0;
	*slash = 0;
	ok = exists(path);
	*slash = '/';
	return ok;
}

/* Returns p itself or buf holding the mapped path. */
static const char *map(const char *p, char *buf)
{
	int marked, i, o;
	size_t n;
	const char *drive = NULL, *root;
	char *slash;
	if (!p) return p;
	/* a drive letter at the start, or after the current folder that Mono put before it */
	for (i = 0; p[i]; i++)
		if ((i == 0 || p[i - 1] == '/') && ((p[i] | 32) >= 'a' && (p[i] | 32) <= 'z') && p[i + 1] == ':'
			&& (p[i + 2] == '\\' || p[i + 2] == '/' || p[i + 2] == 0))
			drive = p + i;
	marked = strchr(p, '\\') != NULL || drive != NULL;
	if (!marked && p[0] != '/') return p;
	root = getenv("IOMAP_DRIVE");
	if (!root) root = "";
	if (strlen(p) + strlen(root) >= PATH_MAX - 2) return p;
	o = 0;
	if (drive) {
		p = drive + 2;
		o = sprintf(buf, "%s/", root);
	}
	for (i = 0; p[i]; i++) {
		char c = p[i] == '\\' ? '/' : p[i];
		if (c == '/' && o > 0 && buf[o - 1] == '/') continue;
		buf[o++] = c;
	}
	buf[o] = 0;
	if (exists(buf)) return buf;
	if (marked) {
		resolve(buf, 0);
		return buf;
	}
	/* an absolute path that is missing, as Process.Start leaves a path on the drive once it has
	 * stripped the letter: look for its top folder on the drive, then in the root */
	slash = strchr(buf + 1, '/');
	n = slash ? (size_t)(slash - buf) : strlen(buf);
	if (*root) {
		char on[PATH_MAX];
		sprintf(on, "%s%s", root, buf);
		if (resolve(on, strlen(root) + n) && usable(on)) { strcpy(buf, on); return buf; }
	}
	{
		char top[PATH_MAX];
		memcpy(top, buf, n);
		top[n] = 0;
		if (exists(top)) return p;
	}
	return resolve(buf, n) && usable(buf) ? buf : p;
}

static void make_parents(const char *path)
{
	char tmp[PATH_MAX];
	char *s;
	static int (*real_mkdir)(const char *, mode_t);
	if (!real_mkdir) real_mkdir = dlsym(RTLD_NEXT, "mkdir");
	strcpy(tmp, path);
	for (s = tmp + 1; *s; s++) {
		if (*s != '/') continue;
		*s = 0;
		if (!exists(tmp)) real_mkdir(tmp, 0777);
		*s = '/';
	}
}

#define MODE_ARG(flags) mode_t mode = 0; if ((flags) & (O_CREAT | O_TMPFILE)) { va_list ap; va_start(ap, flags); mode = va_arg(ap, mode_t); va_end(ap); }

int open(const char *path, int flags, ...) { char b[PATH_MAX]; MODE_ARG(flags); REAL(open); return real_open(map(path, b), flags, mode); }
int open64(const char *path, int flags, ...) { char b[PATH_MAX]; MODE_ARG(flags); REAL(open64); return real_open64(map(path, b), flags, mode); }
FILE *fopen(const char *path, const char *m) { char b[PATH_MAX]; REAL(fopen); return real_fopen(map(path, b), m); }
int stat(const char *path, struct stat *st) { char b[PATH_MAX]; REAL(stat); return real_stat(map(path, b), st); }
int lstat(const char *path, struct stat *st) { char b[PATH_MAX]; REAL(lstat); return real_lstat(map(path, b), st); }
int access(const char *path, int m) { char b[PATH_MAX]; REAL(access); return real_access(map(path, b), m); }
int chdir(const char *path) { char b[PATH_MAX]; REAL(chdir); return real_chdir(map(path, b)); }
int chmod(const char *path, mode_t m) { char b[PATH_MAX]; REAL(chmod); return real_chmod(map(path, b), m); }
int rmdir(const char *path) { char b[PATH_MAX]; REAL(rmdir); return real_rmdir(map(path, b)); }
int unlink(const char *path) { char b[PATH_MAX]; REAL(unlink); return real_unlink(map(path, b)); }
DIR *opendir(const char *path) { char b[PATH_MAX]; REAL(opendir); return real_opendir(map(path, b)); }
ssize_t readlink(const char *path, char *o, size_t n) { char b[PATH_MAX]; REAL(readlink); return real_readlink(map(path, b), o, n); }
char *realpath(const char *path, char *o) { char b[PATH_MAX]; REAL(realpath); return real_realpath(map(path, b), o); }
int utime(const char *path, const struct utimbuf *t) { char b[PATH_MAX]; REAL(utime); return real_utime(map(path, b), t); }
int utimes(const char *path, const struct timeval t[2]) { char b[PATH_MAX]; REAL(utimes); return real_utimes(map(path, b), t); }
int statfs(const char *path, struct statfs *st) { char b[PATH_MAX]; REAL(statfs); return real_statfs(map(path, b), st); }
int statvfs(const char *path, struct statvfs *st) { char b[PATH_MAX]; REAL(statvfs); return real_statvfs(map(path, b), st); }
int link(const char *a, const char *n) { char b1[PATH_MAX], b2[PATH_MAX]; REAL(link); return real_link(map(a, b1), map(n, b2)); }
int symlink(const char *a, const char *n) { char b[PATH_MAX]; REAL(symlink); return real_symlink(a, map(n, b)); }
int rename(const char *a, const char *n) { char b1[PATH_MAX], b2[PATH_MAX]; REAL(rename); return real_rename(map(a, b1), map(n, b2)); }
int execve(const char *path, char *const argv[], char *const envp[]) { char b[PATH_MAX]; REAL(execve); return real_execve(map(path, b), argv, envp); }
int execv(const char *path, char *const argv[]) { char b[PATH_MAX]; REAL(execv); return real_execv(map(path, b), argv); }

int mkdir(const char *path, mode_t m)
{
	char b[PATH_MAX];
	const char *p = map(path, b);
	REAL(mkdir);
	if (p != path) make_parents(p);
	return real_mkdir(p, m);
}
