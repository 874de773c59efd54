/*
 * Drives LedApi against a text file that stands in for connected devices, one firmware version per
 * line, then checks that Init fails once the file is gone.
 */
using System.Collections.Generic;
using System.IO;
using Mouse_Firmware_Multiple_Update.Api;
using Xunit;

namespace Mouse_Firmware_Multiple_Update.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void InitListsTheConnectedDevicesAndTheirFirmwareVersions()
        {
            File.WriteAllText("GmLedLib.txt", "1.5\n1.10\n");
            List<int> lstDeviceLedId = new List<int>();

            Assert.True(LedApi.Init(ref lstDeviceLedId));
            Assert.Equal(2, lstDeviceLedId.Count);
            Assert.Equal("1.5", LedApi.GetDeviceFWVersion(lstDeviceLedId[0]));
            Assert.Equal("1.10", LedApi.GetDeviceFWVersion(lstDeviceLedId[1]));
            // An id past the last device reads back as 0.0.
            Assert.Equal("0.0", LedApi.GetDeviceFWVersion(lstDeviceLedId[1] + 1));

            // Without the file, Init returns false.
            File.Delete("GmLedLib.txt");
            Assert.False(LedApi.Init(ref lstDeviceLedId));
        }
    }
}
