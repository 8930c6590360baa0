/*
 * Stand-in for LogDll.dll, the native logger that LogDebug.Log wraps (see README); Mono loads it
 * as libLogDll.so. A message is written, with its time and level, to a log file in the folder set
 * by SetLogFilePath, and only when its level's bit (T=1, V=2, D=4, I=8, W=16, E=32) is in the
 * mask. A file that would grow past the maximum file size is closed and a new one started; past
 * the maximum total size the oldest log files of the folder are removed. Sizes are in bytes.
 */
#include <dirent.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/time.h>
#include <time.h>

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int level_mask = 63;
static char *folder = NULL;
static int max_file_size = 1024 * 1024;
static int max_total_size = 10 * 1024 * 1024;
static FILE *file = NULL;
static long file_size = 0;
static unsigned sequence = 0;

static int is_log_file(const char *name)
{
    size_t n = strlen(name);
    return strncmp(name, "Log_", 4) == 0 && n > 8 && strcmp(name + n - 4, ".log") == 0;
}

static int compare_names(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

/* Removes the oldest log files (their names sort by creation) while the folder holds too much. */
static void prune(void)
{
    DIR *dir = opendir(folder);
    if (!dir)
        return;
    char **names = NULL;
    size_t count = 0;
    long total = 0;
    struct dirent *entry;
    while ((entry = readdir(dir)) != NULL) {
        if (!is_log_file(entry->d_name))
            continue;
        char path[4096];
        struct stat st;
        snprintf(path, sizeof path, "%s/%s", folder, entry->d_name);
        if (stat(path, &st) != 0)
            continue;
        total += st.st_size;
        names = realloc(names, (count + 1) * sizeof *names);
        names[count++] = strdup(entry->d_name);
    }
    closedir(dir);
    qsort(names, count, sizeof *names, compare_names);
    /* The newest file is the one being written: it is never removed. */
    for (size_t i = 0; i + 1 < count && total > max_total_size; i++) {
        char path[4096];
        struct stat st;
        snprintf(path, sizeof path, "%s/%s", folder, names[i]);
        if (stat(path, &st) == 0 && remove(path) == 0)
            total -= st.st_size;
    }
    for (size_t i = 0; i < count; i++)
        free(names[i]);
    free(names);
}

static void open_new_file(void)
{
    char path[4096], stamp[32];
    time_t now = time(NULL);
    if (file)
        fclose(file);
    strftime(stamp, sizeof stamp, "%Y%m%d_%H%M%S", localtime(&now));
    snprintf(path, sizeof path, "%s/Log_%s_%06u.log", folder, stamp, ++sequence);
    file = fopen(path, "a");
    file_size = 0;
}

static void write_log(int bit, char tag, const char *message)
{
    pthread_mutex_lock(&lock);
    if (folder && (level_mask & bit) && message) {
        char line[64];
        struct timeval tv;
        gettimeofday(&tv, NULL);
        strftime(line, sizeof line, "%Y-%m-%d %H:%M:%S", localtime(&tv.tv_sec));
        /* date, ".mmm", " [X] ", message and newline */
        long length = (long)strlen(line) + 4 + 5 + (long)strlen(message) + 1;
        if (!file || (file_size > 0 && file_size + length > max_file_size))
            open_new_file();
        if (file) {
            fprintf(file, "%s.%03ld [%c] %s\n", line, (long)tv.tv_usec / 1000, tag, message);
            fflush(file);
            file_size += length;
            prune();
        }
    }
    pthread_mutex_unlock(&lock);
}

void LogT(const char *s) { write_log(1, 'T', s); }
void LogV(const char *s) { write_log(2, 'V', s); }
void LogD(const char *s) { write_log(4, 'D', s); }
void LogI(const char *s) { write_log(8, 'I', s); }
void LogW(const char *s) { write_log(16, 'W', s); }
void LogE(const char *s) { write_log(32, 'E', s); }

void SetLogLevel(int level) { level_mask = level; }
int GetLogLevel(void) { return level_mask; }

void SetLogFilePath(const char *path)
{
    pthread_mutex_lock(&lock);
    if (file)
        fclose(file);
    file = NULL;
    free(folder);
    folder = path ? strdup(path) : NULL;
    if (folder) {
        char partial[4096];
        for (size_t i = 1; i <= strlen(folder); i++) {
            if (folder[i] == '/' || folder[i] == '\0') {
                snprintf(partial, sizeof partial, "%.*s", (int)i, folder);
                mkdir(partial, 0755);
            }
        }
    }
    pthread_mutex_unlock(&lock);
}

const char *GetLogFilePath(void) { return folder; }

void SetMaxTotalFileSize(int size) { max_total_size = size; }
int GetMaxTotalFileSize(void) { return max_total_size; }
void SetMaxFileSize(int size) { max_file_size = size; }
int GetMaxFileSize(void) { return max_file_size; }
