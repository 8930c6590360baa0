/*
 * Shared by the stand-ins for user32, kernel32 and ole32 (see README): the simulated Windows
 * shell state, kept as "key=value" lines in the file named by WIN_SHELL_STATE, so that a test or
 * a run can set it up and read it back. Keys: shell (1 when the taskbar exists), start (1 when
 * the Start screen is shown), app (1 when an app is shown on the monitor), leaving (an app is
 * being left), drives (the letters that can be opened), ejected (the letters ejected so far).
 * Without the file the shell shows the desktop.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define STATE_KEYS 8

static inline const char *state_path(void)
{
    const char *path = getenv("WIN_SHELL_STATE");
    return path && *path ? path : NULL;
}

/* Copies the value of key into value (at most size bytes); returns 0 when it isn't set. */
static inline int state_get(const char *key, char *value, size_t size)
{
    const char *path = state_path();
    FILE *f = path ? fopen(path, "r") : NULL;
    char line[512];
    size_t n = strlen(key);
    int found = 0;
    if (!f)
        return 0;
    while (!found && fgets(line, sizeof line, f)) {
        if (strncmp(line, key, n) == 0 && line[n] == '=') {
            line[strcspn(line, "\r\n")] = 0;
            snprintf(value, size, "%s", line + n + 1);
            found = 1;
        }
    }
    fclose(f);
    return found;
}

static inline int state_flag(const char *key, int fallback)
{
    char value[16];
    return state_get(key, value, sizeof value) ? atoi(value) : fallback;
}

/* Sets key to value and keeps every other line of the file. */
static inline void state_set(const char *key, const char *value)
{
    const char *path = state_path();
    char lines[STATE_KEYS * 4][512];
    int count = 0;
    size_t n = strlen(key);
    FILE *f;
    if (!path)
        return;
    if ((f = fopen(path, "r")) != NULL) {
        while (count < STATE_KEYS * 4 && fgets(lines[count], sizeof lines[count], f))
            if (!(strncmp(lines[count], key, n) == 0 && lines[count][n] == '='))
                count++;
        fclose(f);
    }
    if ((f = fopen(path, "w")) == NULL)
        return;
    for (int i = 0; i < count; i++) {
        lines[i][strcspn(lines[i], "\r\n")] = 0;
        fprintf(f, "%s\n", lines[i]);
    }
    fprintf(f, "%s=%s\n", key, value);
    fclose(f);
}
