/* Stand-in for the Windows Service Control Manager's advapi32.dll, for running NorraVel off Windows.
 * Only the calls that NativeMethods declares. The service database is the folder named by
 * SCM_DATABASE, one sub-folder a service; ChangeServiceConfigW writes "type start errorControl"
 * into the service's file `config`. Errors are Win32 codes left in errno. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_INVALID_HANDLE 6
#define ERROR_SERVICE_DOES_NOT_EXIST 1060
#define ERROR_DATABASE_DOES_NOT_EXIST 1065

static int is_folder(const char *path) {
	struct stat st;
	return path != NULL && stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

/* The handles are the folders' paths. */
void *OpenSCManagerW(const uint16_t *machine, const uint16_t *database, uint32_t access) {
	const char *path = getenv("SCM_DATABASE");
	if (!is_folder(path)) {
		errno = ERROR_DATABASE_DOES_NOT_EXIST;
		return NULL;
	}
	return strdup(path);
}

void *OpenServiceW(void *scm, const uint16_t *name, uint32_t access) {
	if (scm == NULL) {
		errno = ERROR_INVALID_HANDLE;
		return NULL;
	}
	size_t n = 0;
	while (name[n]) n++;
	char *path = malloc(strlen(scm) + 2 + 3 * n), *p = path + sprintf(path, "%s/", (char *) scm);
	for (size_t i = 0; i < n; i++) { /* UTF-16 to UTF-8, within the Basic Multilingual Plane */
		uint16_t c = name[i];
		if (c < 0x80) *p++ = c;
		else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
		else { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
	}
	*p = 0;
	if (!is_folder(path)) {
		free(path);
		errno = ERROR_SERVICE_DOES_NOT_EXIST;
		return NULL;
	}
	return path;
}

int ChangeServiceConfigW(void *service, uint32_t type, uint32_t start, uint32_t errorControl,
		const uint16_t *binaryPath, const uint16_t *loadOrderGroup, uint32_t *tagId, const uint16_t *dependencies,
		const uint16_t *startName, const uint16_t *password, const uint16_t *displayName) {
	if (service == NULL) {
		errno = ERROR_INVALID_HANDLE;
		return 0;
	}
	char path[4096];
	snprintf(path, sizeof path, "%s/config", (char *) service);
	FILE *f = fopen(path, "w");
	if (f == NULL) return 0;
	fprintf(f, "%u %u %u\n", type, start, errorControl);
	return fclose(f) == 0;
}

int CloseServiceHandle(void *handle) {
	if (handle == NULL) {
		errno = ERROR_INVALID_HANDLE;
		return 0;
	}
	free(handle);
	return 1;
}
