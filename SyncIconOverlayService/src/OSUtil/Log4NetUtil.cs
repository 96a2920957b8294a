using log4net;
using log4net.Appender;
using log4net.Repository;
using OSUtil;
using System;


using System.IO;


namespace OSUtil
{
    /// <summary>
    /// Removes expired log files for date-rolling file appenders; other appender kinds are left
    /// alone.
    /// </summary>
    public static class Log4NetUtil
    {
        /// <summary>
        /// Remove old log4net logs based on each rolling date file appender's MaxSizeRollBackups setting (in days)
        /// </summary>
        public static void RemoveOldLog4NetLogs()
        {
            var loggerRepos = LogManager.GetAllRepositories();
            foreach (ILoggerRepository repo in loggerRepos)
            {
                foreach (IAppender appender in repo.GetAppenders())
                {
                    // Exact type match, so subclasses of RollingFileAppender are skipped.
                    if (appender != null && appender.GetType() == typeof(RollingFileAppender))
                    {
                        RollingFileAppender rfa = appender as RollingFileAppender;

                        // We expect a rolling date appender since we put the date in the pattern.
                        // 0 (the default) and -1 (unlimited) backups keep every file.
                        if (rfa.RollingStyle == RollingFileAppender.RollingMode.Date && rfa.File != null && rfa.MaxSizeRollBackups > 0)
                        {
                            String currLogFile = rfa.File;
                            // Today's date formatted with the appender's pattern, used to strip
                            // the date from the current file name.
                            String todayString = DateTime.Now.ToString(rfa.DatePattern);
                            String logDirectory = System.IO.Path.GetDirectoryName(currLogFile);
                            // For a file named app20240101.log with that date as suffix, the
                            // prefix becomes app; if the name does not end with today's date, the
                            // whole name is kept as the prefix.
                            String logPrefix = RemoveFromEnd(System.IO.Path.GetFileNameWithoutExtension(currLogFile), todayString);
                            int daysBack = rfa.MaxSizeRollBackups; // Reuse this setting since it's not used by date rolling file appender
                            RemoveLogFiles(logDirectory, logPrefix, daysBack);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Deletes *.log files in the folder whose names start with the prefix and that were last
        /// written more than daysBack days ago.
        /// </summary>
        private static void RemoveLogFiles(String logDirectory, String logPrefix, Int32 daysBack)
        {
            DirectoryInfo logDirInfo = new DirectoryInfo(logDirectory);
            if (!logDirInfo.Exists)
            {
                return;
            }

            FileInfo[] logFiles = logDirInfo.GetFiles("*.log");
            if (logFiles.Length == 0)
            {
                return;
            }

            DateTime expired = DateTime.Now.AddDays(-daysBack);
            foreach (FileInfo logFile in logFiles)
            {
                // Prefix matching is ordinal and case-sensitive, so files of other appenders
                // sharing the prefix are also removed.
                if (logFile.Name.StartsWith(logPrefix) && logFile.LastWriteTime < expired)
                {
                    // A file still open or locked fails to delete and is left for a later run.
                    try
                    {
                        // Delete the log
                        logFile.Delete();
                    }
                    catch { }   // For a log? nahh.
                }
            }
        }

        /// <summary>
        /// Strips the suffix only when present; an empty suffix leaves the string unchanged.
        /// </summary>
        private static string RemoveFromEnd(this string s, string suffix)
        {
            if (s.EndsWith(suffix))
            {
                return s.Substring(0, s.Length - suffix.Length);
            }
            else
                return s;
        }
    }
}
