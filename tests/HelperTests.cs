using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Mouse_Firmware_Multiple_Update.Common;
using Xunit;

// The device stand-in reads GmLedLib.txt from the working directory, and every helper logs to one file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mouse_Firmware_Multiple_Update.Tests
{
    public class SqliteUtilTests
    {
        [Fact]
        public void ReadInfoGivesTheLastRowAndEmptyForAMissingTable()
        {
            string name = Path.Combine(Path.GetTempPath(), "sqliteutil_" + Guid.NewGuid().ToString("N"));
            Assert.True(SqliteUtil.CreateNewDatabase(name));
            Assert.True(SqliteUtil.ConnectToDatabase(name, out SQLiteConnection connection));

            Assert.True(SqliteUtil.CreateTable(connection, "config", "info text"));
            SqliteUtil.FillTable(connection, "config", "info", "first");
            SqliteUtil.FillTable(connection, "config", "info", "second");

            Assert.Equal("second", SqliteUtil.ReadInfo(connection, "config", "info"));
            Assert.Equal("", SqliteUtil.ReadInfo(connection, "missing", "info"));
            SqliteUtil.CloseDatabase(connection);
        }
    }

    public class ExecUtilTests
    {
        private static string Script(string body)
        {
            string path = Path.Combine(Path.GetTempPath(), "executil_" + Guid.NewGuid().ToString("N") + ".sh");
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }

        [Fact]
        public void ActionWaitsForTheProgramAndFailsForAMissingOne()
        {
            string done = Path.GetTempFileName() + ".done";
            Assert.True(ExecUtil.Action(Script("sleep 1; echo ok > \"$1\""), done, true));
            Assert.True(File.Exists(done));

            Assert.False(ExecUtil.Action("/nonexistent/M4_F1.0_to_F1.9.exe", "", true));
        }

        [Fact]
        public void ActionWithReturnGivesStandardOutputAndEmptyOnStandardError()
        {
            Assert.Equal("hello\n", ExecUtil.ActionWithReturn(Script("echo hello"), ""));
            Assert.Equal("", ExecUtil.ActionWithReturn(Script("echo hello; echo broken >&2"), ""));
        }

        [Fact]
        public void ActionWithNoWaitReturnsWhileTheProgramRuns()
        {
            string done = Path.GetTempFileName() + ".done";
            ExecUtil.ActionWithNoWait(Script("sleep 2; echo ok > \"$1\""), done);
            Assert.False(File.Exists(done));

            for (int i = 0; i < 100 && !File.Exists(done); i++) Thread.Sleep(100);
            Assert.True(File.Exists(done));
        }

        [Fact]
        public void KillProcessByNameEndsThatProcess()
        {
            // A name of its own, at most 15 characters, so that no other process on the machine matches.
            string name = "fwkill" + Environment.ProcessId % 100000;
            string copy = Path.Combine(Path.GetTempPath(), name);
            File.Copy("/bin/sleep", copy, true);
            File.SetUnixFileMode(copy, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            using Process process = Process.Start(copy, "60");

            ExecUtil.KillProcessByName(name);

            Assert.True(process.WaitForExit(10000));
        }
    }

    public class LogUtilTests
    {
        [Fact]
        public void EachLevelAppendsALineToTheDaysLog()
        {
            string marker = Guid.NewGuid().ToString("N");
            LogUtil.Info("LogUtilTests", marker);
            LogUtil.Warn("LogUtilTests", marker);
            LogUtil.Error("LogUtilTests", marker);

            string log = AppDomain.CurrentDomain.BaseDirectory + "\\logs\\log_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            string text = File.ReadAllText(log);
            foreach (string level in new[] { "INFO", "WARN", "ERROR" })
                Assert.Matches(new Regex(@"^\[ \d{4}-\d\d-\d\d \d\d:\d\d:\d\d \] LogUtilTests  " + level + "  " + marker + "\r?$", RegexOptions.Multiline), text);
        }
    }
}
