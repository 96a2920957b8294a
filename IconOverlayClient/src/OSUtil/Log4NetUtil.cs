using log4net;
using log4net.Appender;
using System;
using System.IO;
using log4net.Config;
using log4net.Repository;

namespace OSUtil
{
    public static class Log4NetUtil
    {
        static public void RemoveOldLog4NetLogs()
        {
            //used by us and potentially other apps at init time to clean up log directories to avoid filling up the disk
            foreach (ILoggerRepository repository in LogManager.GetAllRepositories())
            {
                foreach (IAppender appender in repository.GetAppenders())
                {
                    if (appender != null && appender.GetType() == typeof(RollingFileAppender))
                    {
                        RollingFileAppender fileAppender = appender as RollingFileAppender;
                        // Only Composite-rolled appenders with a file set are pruned; a positive
                        // size-backup count is read as a number of days. 0 (the default) and -1
                        // (unlimited) keep every file.
                        if (fileAppender.RollingStyle == RollingFileAppender.RollingMode.Composite && fileAppender.File != null && fileAppender.MaxSizeRollBackups > 0)
                        {
                            // If we do not remove the date in the current log file name, we will never remove the current log file
                            string logFileName = fileAppender.File;
                            // The appender file name can carry today's date, so it is formatted
                            // with the appender's own pattern and then stripped to get a prefix
                            // shared by every day's log.
                            string datePattern = System.DateTime.Now.ToString(fileAppender.DatePattern);
                            string logDirectory = Path.GetDirectoryName(logFileName);
                            string logPrefix = RemoveFromEnd(Path.GetFileNameWithoutExtension(logFileName), datePattern);
                            int daysBack = fileAppender.MaxSizeRollBackups;
                            RemoveLogFiles(logDirectory, logPrefix, daysBack);
                        }
                    }
                }
            }
        }

        private static void RemoveLogFiles(string logDirectory, string logPrefix, int daysBack)
        {
            DirectoryInfo logDirInfo = new DirectoryInfo(logDirectory);

            if (!logDirInfo.Exists)
            {
                return;
            }

            // Only *.log files in that folder are considered.
            FileInfo[] logFiles = logDirInfo.GetFiles("*.log");

            if (logFiles.Length == 0)
            {
                return;
            }

            DateTime daysAgo = System.DateTime.Now.AddDays(-daysBack);

            foreach (FileInfo file in logFiles)
            {
                // Files matching the prefix and last written more than daysBack days ago are
                // deleted.
                if (file.Name.StartsWith(logPrefix) && file.LastWriteTime < daysAgo)
                {
                    try
                    {
                        // A file still in use or locked is skipped and not retried.
                        file.Delete();
                    }
                    catch
                    {

                    }
                }
            }
        }

        private static string RemoveFromEnd(this string s, string suffix)
        {
            if (s.EndsWith(suffix))
            {
                // For example "app2024-01-01" with the suffix "2024-01-01" gives "app".
                return s.Substring(0, s.Length - suffix.Length);
            }
            return s;
        }
    }
}
