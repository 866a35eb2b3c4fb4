/*
 * Checks that BcLogger appends a line for a Log call to a file in the user logs folder under the
 * test home, holding the entry type, message and exception after a UTC timestamp ending in Z.
 */
using System;
using System.IO;
using Xunit;

namespace lanbevo.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LogAppendsADatedLineToTheLogFileInTheUserLogsFolder()
        {
            string marker = "marker " + Guid.NewGuid();
            BcLogger.Instance.Log(BcLogger.LogEntryType.Warning, new InvalidOperationException("boom"), marker);

            string path = BcLogger.Instance.LogFilePath;
            Assert.StartsWith(TestHome.Root, path);
            Assert.Equal(BcPathManager.Instance.UserLogsDir, Path.GetDirectoryName(path));
            string line = Array.Find(File.ReadAllLines(path), l => l.Contains(marker));
            Assert.NotNull(line);
            Assert.Contains("Warning: " + marker + ": System.InvalidOperationException: boom", line);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\dZ ", line);
        }
    }
}
