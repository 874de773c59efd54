/*
 * Exercises the SQLite, process and logging helpers against real temporary databases, shell
 * scripts and the day's log file. Each ExecUtil test writes a throwaway sh script that gets the
 * argument string as $1, often a path it writes last, so the test can tell whether a call waited.
 * Megabyte floods on standard output or error, bounded by ten-second timeouts, check that an
 * unread pipe cannot stall a run.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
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
            // A fresh Guid name keeps a run from meeting an earlier database.
            string name = Path.Combine(Path.GetTempPath(), "sqliteutil_" + Guid.NewGuid().ToString("N"));
            Assert.True(SqliteUtil.CreateNewDatabase(name));
            Assert.True(SqliteUtil.ConnectToDatabase(name, out SQLiteConnection connection));

            Assert.True(SqliteUtil.CreateTable(connection, "config", "info text"));
            SqliteUtil.FillTable(connection, "config", "info", "first");
            SqliteUtil.FillTable(connection, "config", "info", "second");

            // With two rows filled, ReadInfo gives the later one.
            Assert.Equal("second", SqliteUtil.ReadInfo(connection, "config", "info"));
            // A table that does not exist yields an empty string.
            Assert.Equal("", SqliteUtil.ReadInfo(connection, "missing", "info"));
            SqliteUtil.CloseDatabase(connection);
        }
    }

    public class ExecUtilTests
    {
        /// <summary>
        /// Writes the body under a sh shebang and makes it owner-executable, so these tests need a
        /// Unix system.
        /// </summary>
        private static string Script(string body)
        {
            string path = Path.Combine(Path.GetTempPath(), "executil_" + Guid.NewGuid().ToString("N") + ".sh");
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }

        [Fact]
        public async Task ActionWaitsForTheProgramAndFailsForAMissingOne()
        {
            string done = Path.GetTempFileName() + ".done";
            // The script sleeps a second before writing done, so the file exists only if Action
            // waited.
            Assert.True(ExecUtil.Action(Script("sleep 1; echo ok > \"$1\""), done, true));
            Assert.True(File.Exists(done));

            // A path that cannot start returns false.
            Assert.False(ExecUtil.Action("/nonexistent/M4_F1.0_to_F1.9.exe", "", true));

            // More output than a pipe holds must not keep the program from ending.
            string loud = Script("head -c 1000000 /dev/zero; head -c 1000000 /dev/zero >&2");
            // WaitAsync turns a hang into a TimeoutException after ten seconds.
            Assert.True(await Task.Run(() => ExecUtil.Action(loud, "", true)).WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task ActionWithReturnGivesStandardOutputAndEmptyOnStandardError()
        {
            Assert.Equal("hello\n", ExecUtil.ActionWithReturn(Script("echo hello"), ""));
            // Any standard error output empties the result, even with text on standard output.
            Assert.Equal("", ExecUtil.ActionWithReturn(Script("echo hello; echo broken >&2"), ""));

            // More output than a pipe holds, on either stream, must not keep the program from ending.
            string large = await Task.Run(() => ExecUtil.ActionWithReturn(Script("head -c 1000000 /dev/zero | tr '\\0' x"), "")).WaitAsync(TimeSpan.FromSeconds(10));
            // tr makes the zero bytes printable, and the full million characters must come back.
            Assert.Equal(1000000, large.Length);
            Assert.Equal("", await Task.Run(() => ExecUtil.ActionWithReturn(Script("echo hello; head -c 1000000 /dev/zero >&2"), "")).WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void ActionWithNoWaitReturnsWhileTheProgramRuns()
        {
            string done = Path.GetTempFileName() + ".done";
            // The two-second sleep means done cannot exist yet when the call returns.
            ExecUtil.ActionWithNoWait(Script("sleep 2; head -c 1000000 /dev/zero; echo ok > \"$1\""), done);
            Assert.False(File.Exists(done));

            // Polls at most 100 times at 100 ms, about ten seconds.
            for (int i = 0; i < 100 && !File.Exists(done); i++) Thread.Sleep(100);
            Assert.True(File.Exists(done));
        }

        [Fact]
        public void KillProcessByNameEndsThatProcess()
        {
            // A name of its own, at most 15 characters, so that no other process on the machine matches.
            string name = "fwkill" + Environment.ProcessId % 100000;
            // Copying sleep under that name gives the process that name; a pid of 1234567 yields
            // fwkill34567.
            string copy = Path.Combine(Path.GetTempPath(), name);
            File.Copy("/bin/sleep", copy, true);
            File.SetUnixFileMode(copy, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            using Process process = Process.Start(copy, "60");

            ExecUtil.KillProcessByName(name);

            // The process must end within ten seconds rather than sleeping its full sixty.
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

            // The log name carries today's date as yyyyMMdd.
            string log = AppDomain.CurrentDomain.BaseDirectory + "\\logs\\log_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            string text = File.ReadAllText(log);
            // Each level must appear on its own line as a bracketed timestamp, the tag, the level
            // and the marker, separated by two spaces, with an optional carriage return.
            foreach (string level in new[] { "INFO", "WARN", "ERROR" })
                Assert.Matches(new Regex(@"^\[ \d{4}-\d\d-\d\d \d\d:\d\d:\d\d \] LogUtilTests  " + level + "  " + marker + "\r?$", RegexOptions.Multiline), text);
        }
    }
}
