/*
 * Stand-in for mpr.dll, Windows' network-connection API, which this machine lacks. It exports
 * WNetGetConnectionA alone. A drive such as "X:" counts as mapped when the environment variable
 * MPR_MAP_X holds its remote name, for instance \\srv\share; any other drive is not connected.
 */
#include <ctype.h>
#include <stdlib.h>
#include <string.h>

#define NO_ERROR 0
#define ERROR_MORE_DATA 234
#define ERROR_BAD_DEVICE 1200
#define ERROR_NOT_CONNECTED 2250

int WNetGetConnectionA(const char *lpszLocalName, char *lpszRemoteName, unsigned int *cbRemoteName)
{
    char sVariable[] = "MPR_MAP_?";
    const char *sRemote;
    size_t iLength;

    if (lpszLocalName == NULL || lpszLocalName[0] == '\0' || lpszLocalName[1] != ':')
        return ERROR_BAD_DEVICE;
    sVariable[8] = (char)toupper((unsigned char)lpszLocalName[0]);
    sRemote = getenv(sVariable);
    if (sRemote == NULL || sRemote[0] == '\0')
        return ERROR_NOT_CONNECTED;
    iLength = strlen(sRemote) + 1;
    if (iLength > *cbRemoteName) {
        *cbRemoteName = (unsigned int)iLength;
        return ERROR_MORE_DATA;
    }
    memcpy(lpszRemoteName, sRemote, iLength);
    return NO_ERROR;
}
