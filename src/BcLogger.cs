using System;
using System.IO;

namespace lanbevo
{
    /// <summary>
    /// Logger singleton: appends a dated line per entry to the log file in the user's logs folder.
    /// It is called from catch blocks and static constructors, so it never throws.
    /// </summary>
    internal class BcLogger
    {
        public enum LogEntryType { Info, Warning, Error };

        public static BcLogger Instance { get { return instance; } }
        private static readonly BcLogger instance = new BcLogger();

        const string LOGFILE = "battchron.log";
        private readonly object fileLock = new object();

        private BcLogger()
        {
        }

        /// <summary>
        /// the log file, or null while the user folders are not set up
        /// </summary>
        public string LogFilePath
        {
            get
            {
                BcPathManager pm = BcPathManager.Instance;
                if (pm == null || pm.UserLogsDir == null)
                    return null;
                return Path.Combine(pm.UserLogsDir, LOGFILE);
            }
        }

        public void Log(LogEntryType type, string message)
        {
            try
            {
                string path = LogFilePath;
                if (path == null)
                    return;
                string line = String.Format("{0:u} {1}: {2}{3}", DateTime.Now, type, message, Environment.NewLine);
                lock (fileLock)
                {
                    File.AppendAllText(path, line);
                }
            }
            catch
            {
                // logging must never fail its caller
            }
        }

        public void Log(LogEntryType type, Exception ex)
        {
            Log(type, ex, null);
        }

        public void Log(LogEntryType type, Exception ex, string message)
        {
            string text = (ex == null) ? "" : ex.ToString();
            if (!String.IsNullOrEmpty(message))
                text = message + ": " + text;
            Log(type, text);
        }
    }
}
