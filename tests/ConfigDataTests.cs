/*
 * Checks the config database shipped beside the test binaries: its info row must name firmware
 * F1.9 and exactly nine updater programs, each ending in .exe.
 */
using System;
using System.Data.SQLite;
using Mouse_Firmware_Multiple_Update.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mouse_Firmware_Multiple_Update.Tests
{
    public class ConfigDataTests
    {
        [Fact]
        public void ShippedConfigNamesTheTargetVersionAndEveryUpdater()
        {
            Assert.True(SqliteUtil.ConnectToDatabase(AppDomain.CurrentDomain.BaseDirectory + "config", out SQLiteConnection connection));
            string info = SqliteUtil.ReadInfo(connection, "config", "info");
            SqliteUtil.CloseDatabase(connection);

            // The info column holds JSON whose Info member is parsed again as a JSON object.
            JObject fileJson = JObject.Parse(JObject.Parse(info)["Info"].ToString());
            Assert.Equal("F1.9", fileJson["FWVer"].ToString());
            int programCount = int.Parse(fileJson["ProgramCount"].ToString());
            Assert.Equal(9, programCount);
            // Updater entries are keyed Program0 through Program8 for a count of nine.
            for (int count = 0; count < programCount; count++)
                Assert.EndsWith(".exe", fileJson["Program" + count].ToString());
        }
    }
}
