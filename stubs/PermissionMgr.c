/* Stand-in for PermissionMgr.dll's SetServiceUserRWPermission: gives the path's owner and group read
   and write (chmod). The path may come with Windows separators, which are read as '/'. */
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

int SetServiceUserRWPermission(const char *filePath, const char *serviceUsername, char **ownerName,
                               int bufLen, int *errorOccurred)
{
    char *path = strdup(filePath);
    struct stat info;
    int ok;

    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    ok = stat(path, &info) == 0 && chmod(path, info.st_mode | S_IRUSR | S_IWUSR | S_IRGRP | S_IWGRP) == 0;
    free(path);
    if (!ok)
        *errorOccurred = 1;
    return ok;
}
