/* Stand-in for kernel32.dll's GetShortPathName (QBLanShareSvc.exe.config maps kernel32.dll here).
   This file system has no short names: the long path is copied when it fits the buffer, and its
   length returned; else the buffer is left alone and the size needed is returned. */
#include <string.h>

unsigned int GetShortPathName(const char *longPath, char *shortPath, int bufferSize)
{
    size_t length = strlen(longPath);

    if (length >= (size_t)bufferSize)
        return (unsigned int)length + 1;
    memcpy(shortPath, longPath, length + 1);
    return (unsigned int)length;
}
