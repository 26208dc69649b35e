/* Stand-in for the handheld desktop's user library (UserData.dll): the calls PalmUserData imports.
 * InstallHelper.exe.config maps UserData.dll to this library (libuserdata.so).
 * Everything lives under the root directory named by the environment variable USERDATA_ROOT:
 *   users      one line per handheld user: "<id> <directory> <name>" (the name may hold spaces)
 *   syncprefs  one line per sync preference: "<id> <creator ID> <perm|temp> <action>"
 * A user's directory is <root>/<directory>. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define NOT_FOUND -1

typedef struct { int id; char dir[256]; char name[256]; } user_t;

static const char *root(void) { return getenv("USERDATA_ROOT"); }

static FILE *open_file(const char *file, const char *mode)
{
    char path[1024];
    if (!root()) return NULL;
    snprintf(path, sizeof path, "%s/%s", root(), file);
    return fopen(path, mode);
}

/* Finds the user whose id, name or directory (the last part of a path) matches; 0 when found. */
static int find_user(int id, const char *name, const char *path, user_t *user)
{
    FILE *f = open_file("users", "r");
    char line[600];
    int found = 0;
    if (!f) return NOT_FOUND;
    while (!found && fgets(line, sizeof line, f)) {
        user->name[0] = 0;
        if (sscanf(line, "%d %255s %255[^\r\n]", &user->id, user->dir, user->name) < 2) continue;
        found = name ? !strcasecmp(name, user->name) : path ? !strcasecmp(path, user->dir) : id == user->id;
    }
    fclose(f);
    return found ? 0 : NOT_FOUND;
}

static int copy_out(const char *text, char *buffer, short *size)
{
    int length = strlen(text);
    if (length + 1 > *size) return 0;
    strcpy(buffer, text);
    *size = length + 1;
    return length;
}

int UmGetIDFromName(const char *name, int *userID)
{
    user_t user;
    int err = find_user(0, name, NULL, &user);
    if (!err) *userID = user.id;
    return err;
}

int UmGetIDFromPath(const char *path, int *userID)
{
    char last[256];
    const char *p = path + strlen(path);
    user_t user;
    int err;
    while (p > path && (p[-1] == '/' || p[-1] == '\\')) p--;
    int end = p - path;
    while (p > path && p[-1] != '/' && p[-1] != '\\') p--;
    snprintf(last, sizeof last, "%.*s", (int)(path + end - p), p);
    err = find_user(0, NULL, last, &user);
    if (!err) *userID = user.id;
    return err;
}

int UmGetUserName(int userID, char *buffer, short *size)
{
    user_t user;
    return find_user(userID, NULL, NULL, &user) ? 0 : copy_out(user.name, buffer, size);
}

int UmGetUserDirectory(int userID, char *buffer, short *size)
{
    user_t user;
    return find_user(userID, NULL, NULL, &user) ? 0 : copy_out(user.dir, buffer, size);
}

int UmGetRootDirectory(char *buffer, short *size)
{
    return root() ? copy_out(root(), buffer, size) : 0;
}

/* Rewrites syncprefs without the user's preference of this kind for this creator, then appends the
 * new one unless action is NULL. Returns how many lines it dropped, or -1 when it cannot write. */
static int replace_pref(int userID, int creatorID, const char *kind, const int *action)
{
    char lines[256][64], line[64], k[8];
    int n = 0, dropped = 0, id, creator, i;
    FILE *f = open_file("syncprefs", "r");
    while (f && n < 256 && fgets(line, sizeof line, f)) {
        if (sscanf(line, "%d %d %7s", &id, &creator, k) == 3 && id == userID && creator == creatorID && !strcmp(k, kind))
            dropped++;
        else
            strcpy(lines[n++], line);
    }
    if (f) fclose(f);
    if (!(f = open_file("syncprefs", "w"))) return -1;
    for (i = 0; i < n; i++) fputs(lines[i], f);
    if (action) fprintf(f, "%d %d %s %d\n", userID, creatorID, kind, *action);
    fclose(f);
    return dropped;
}

static int set_pref(int userID, int creatorID, const char *kind, int action)
{
    user_t user;
    return !find_user(userID, NULL, NULL, &user) && replace_pref(userID, creatorID, kind, &action) >= 0;
}

int UmSetUserPermSyncPreferences(int userID, int creatorID, int action)
{
    return set_pref(userID, creatorID, "perm", action);
}

int UmSetUserTempSyncPreferences(int userID, int creatorID, int action)
{
    return set_pref(userID, creatorID, "temp", action);
}

int UmRemoveUserTempSyncPreferences(int userID, int creatorID)
{
    return replace_pref(userID, creatorID, "temp", NULL) > 0 ? 0 : NOT_FOUND;
}
