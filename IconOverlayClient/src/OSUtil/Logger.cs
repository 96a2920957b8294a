/*
 * Appends timestamped lines to a log file inside the application data folder, rebuilding the
 * directory and file paths from the stored relative parts on each write. LogInfo forwards to Log.
 * Log writes only when the directory already exists, and it quietly drops any error from opening
 * or writing the file.
 */
using System;
using System.IO;
using System.Threading;

namespace OSUtil
{
    class Logger
    {
        private string logDirSysPath;
        private string logFilename;

        public Logger(string logDirSysPath, string logFilename)
        {
            this.logDirSysPath = logDirSysPath;
            this.logFilename = logFilename;
        }

        /// <summary>
        /// If logDirSysPath is rooted, Path.Combine ignores the app data folder and uses it as
        /// given.
        /// </summary>
        internal static string GetLogDirectorySysPath(string logDirSysPath)
        {
            string appDataFolder = OSUtil.GetAppDataFolder();
            return Path.Combine(appDataFolder, logDirSysPath);
        }

        internal static string GetLogFileSysPath(string logDirSysPath, string logFilename)
        {
            string logDirectorySysPath = GetLogDirectorySysPath(logDirSysPath);
            return Path.Combine(logDirectorySysPath, logFilename);
        }

        internal void Log(string message, DateTime? logTime)
        {
            // When the directory is missing, the message is dropped, because nothing here creates
            // the directory.
            if (Directory.Exists(GetLogDirectorySysPath(logDirSysPath)))
            {
                try
                {
                    using (StreamWriter w = File.AppendText(GetLogFileSysPath(logDirSysPath, logFilename)))
                    {
                        if (!logTime.HasValue)
                        {
                            // A null time is replaced by the local time of the write.
                            logTime = DateTime.Now;
                        }
                        // The line holds the version, a month/day/year stamp with 24-hour time and
                        // milliseconds, and the managed thread id, followed by the message.
                        w.WriteLine("v{0} {1:M/dd/yy HH:mm:ss.fff}: {2} {3}", OSUtil.assemblyVersion, logTime, Thread.CurrentThread.ManagedThreadId.ToString(), message);
                    }
                }
                catch
                {
                    //log writeing is closed fail quetly if the log is not availabe
                }
            }
        }

        public void LogInfo(string message, DateTime? logTime = null)
        {
            Log(message, logTime);
        }
    }
}
