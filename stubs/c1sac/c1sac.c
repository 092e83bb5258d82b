/*
 * Stand-in for c1sac.dll, the outside activation library that can't be had.
 * It exports the one function that the installer's C1SacWrapper calls and
 * fills in an authorization number of 24 digits computed from this machine:
 * its computer name and the serial number of the system volume.
 */
#include <windows.h>

static unsigned long long Mix(unsigned long long hash, const unsigned char *data, size_t length)
{
    size_t i;

    for (i = 0; i < length; i++)
    {
        hash = (hash ^ data[i]) * 1099511628211ULL;
    }
    return hash;
}

__declspec(dllexport) BOOL GetAuthenticationNumberEx(DWORD dwSize, char *strAuthenticationNumber,
    DWORD *nCIDType, DWORD dwCID)
{
    char computerName[MAX_COMPUTERNAME_LENGTH + 1];
    DWORD nameLength = sizeof(computerName);
    char root[MAX_PATH];
    DWORD volumeSerial = 0;
    unsigned long long hash = 14695981039346656037ULL;
    int part;
    int digit;

    if (strAuthenticationNumber == NULL || dwSize < 25 ||
        !GetComputerNameA(computerName, &nameLength) ||
        GetWindowsDirectoryA(root, MAX_PATH) < 3)
    {
        return FALSE;
    }

    root[3] = '\0';
    if (!GetVolumeInformationA(root, NULL, 0, &volumeSerial, NULL, NULL, NULL, 0))
    {
        return FALSE;
    }

    hash = Mix(hash, (const unsigned char *)computerName, nameLength);
    hash = Mix(hash, (const unsigned char *)&volumeSerial, sizeof(volumeSerial));

    /* Three rounds of eight digits each. */
    for (part = 0; part < 3; part++)
    {
        unsigned long long value;

        hash = Mix(hash, (const unsigned char *)&part, sizeof(part));
        value = hash;
        for (digit = 7; digit >= 0; digit--)
        {
            strAuthenticationNumber[part * 8 + digit] = (char)('0' + value % 10);
            value /= 10;
        }
    }
    strAuthenticationNumber[24] = '\0';
    return TRUE;
}
