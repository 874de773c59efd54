/*
 * Stand-in for GmLedLib.dll, the device maker's Windows library, which can't be had here.
 * It is not the device: it reports the devices listed in GmLedLib.txt in the working directory,
 * a line a device, holding its firmware version as major.minor (such as 1.5 or 1.10).
 * Exports the two functions that src/Invoke/LedDll.cs imports; 0 means success.
 */
#include <stdio.h>

#define MAX_DEVICES 100

static int deviceCount = 0;
static int majorVersions[MAX_DEVICES];
static int minorVersions[MAX_DEVICES];

unsigned int dllexp_GvLedInitial2(int *iDeviceCount, int *iDeviceIdArray, int iInitType, int iK7InitLater)
{
    FILE *file = fopen("GmLedLib.txt", "r");
    deviceCount = 0;
    if (file == NULL) return 1;

    while (deviceCount < MAX_DEVICES
           && fscanf(file, "%d.%d", &majorVersions[deviceCount], &minorVersions[deviceCount]) == 2)
    {
        iDeviceIdArray[deviceCount] = deviceCount;
        deviceCount++;
    }
    fclose(file);

    *iDeviceCount = deviceCount;
    return 0;
}

unsigned int dllexp_GvLedGetDeviceFWVersion(int nDeviceLedId, int *iMajorVersion, int *iMinorVersion)
{
    if (nDeviceLedId < 0 || nDeviceLedId >= deviceCount) return 1;

    *iMajorVersion = majorVersions[nDeviceLedId];
    *iMinorVersion = minorVersions[nDeviceLedId];
    return 0;
}
