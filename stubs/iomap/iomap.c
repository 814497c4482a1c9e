/* Stand-in for the Windows file-name rules that lorlaVia's paths rely on (what MONO_IOMAP=all did
 * in older Mono): preloaded (LD_PRELOAD) into mono, it rewrites a path that holds a backslash or
 * starts with a drive letter ("D:\Jalmevik\x" -> "/Jalmevik/x"; the drive is the file-system root,
 * as Mono's Process.Start also strips it) and resolves each missing part of such a path, or of an
 * absolute path whose top folder is missing, case-insensitively against what is on disk.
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

/* Returns p itself or buf holding the mapped path. */
static const char *map(const char *p, char *buf)
{
	int marked, i, o;
	const char *q, *drive = NULL;
	char *s, *slash;
	if (!p) return p;
	/* a drive letter at the start, or after the current folder that Mono put before it */
	for (q = p; q; q = strchr(q + 1, '/'))
		if (((q == p ? q[0] : q[1]) | 32) >= 'a' && ((q == p ? q[0] : q[1]) | 32) <= 'z' && (q == p ? q[1] : q[2]) == ':'
			&& ((q == p ? q[2] : q[3]) == '\\' || (q == p ? q[2] : q[3]) == '/' || (q == p ? q[2] : q[3]) == 0))
			drive = q == p ? q : q + 1;
	marked = strchr(p, '\\') != NULL || drive != NULL;
	if (!marked && p[0] != '/') return p;
	if (strlen(p) >= PATH_MAX - 1) return p;
	i = 0; o = 0;
	if (drive) {
		p = drive;
		i = 2;
		buf[o++] = '/';
	}
	for (; p[i]; i++) {
		char c = p[i] == '\\' ? '/' : p[i];
		if (c == '/' && o > 0 && buf[o - 1] == '/') continue;
		buf[o++] = c;
	}
	buf[o] = 0;
	if (exists(buf)) return buf;
	if (!marked) {
		/* an absolute path: only when its top folder is missing */
		char top[PATH_MAX];
		slash = strchr(buf + 1, '/');
		if (slash) { memcpy(top, buf, slash - buf); top[slash - buf] = 0; } else strcpy(top, buf);
		if (exists(top)) return p;
	}
	/* resolve part by part, case-insensitively */
	s = buf[0] == '/' ? buf + 1 : buf;
	while (*s) {
		char save;
		slash = strchr(s, '/');
		save = slash ? *slash : 0;
		if (slash) *slash = 0;
		if (!exists(buf)) {
			DIR *d;
			struct dirent *e;
			char parent[PATH_MAX];
			int found = 0;
			if (s == buf) strcpy(parent, ".");
			else if (s == buf + 1) strcpy(parent, "/");
			else { memcpy(parent, buf, s - buf - 1); parent[s - buf - 1] = 0; }
			static DIR *(*real_opendir)(const char *);
			if (!real_opendir) real_opendir = dlsym(RTLD_NEXT, "opendir");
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
	return (marked || exists(buf)) ? buf : p;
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
