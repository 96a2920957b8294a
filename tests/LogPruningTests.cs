/*
 * Checks that the client's and the service's copies of Log4NetUtil.RemoveOldLog4NetLogs, told
 * apart by the two extern aliases, delete a rolling appender's dated logs once they are older than
 * its backup count in days. Each test builds a throwaway folder, a log4net repository and a
 * date-named appender. It then seeds three files with set ages, runs one prune and compares the
 * names left against a fixed list.
 */
extern alias OverlayClient;
extern alias OverlayService;

using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using log4net.Repository;
using Xunit;

namespace Tests
{
    public class LogPruningTests
    {
        /// <summary>
        /// Old and new .log files of an appender keeping the given backups as days, beside an old
        /// one of another name; prune runs Log4NetUtil, and the files left are returned.
        /// </summary>
        static string[] Prune(RollingFileAppender.RollingMode rollingStyle, int backups, Action prune)
        {
            string folder = Path.Combine(Path.GetTempPath(), "logs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The repository takes the folder's unique name, so each call gets a repository of its
            // own.
            ILoggerRepository repository = LogManager.CreateRepository(Path.GetFileName(folder));
            try
            {
                var appender = new RollingFileAppender
                {
                    File = Path.Combine(folder, "app_.log"),
                    RollingStyle = rollingStyle,
                    DatePattern = "yyyyMMdd",
                    StaticLogFileName = false,
                    PreserveLogFileNameExtension = true,
                    MaxSizeRollBackups = backups,
                    Layout = new SimpleLayout()
                };
                // Activating creates the appender's current file: app_ plus today's date plus
                // .log, since the name is not static and the extension is kept. That file is the
                // dated one in Kept.
                appender.ActivateOptions();
                BasicConfigurator.Configure(repository, appender);

                // With 3 backups, the 10-day-old app_ file goes and the 1-day-old one stays. The
                // other_ file is just as old but stays, because its name does not match the
                // appender's.
                Write(folder, "app_20200101.log", 10);
                Write(folder, "app_20200102.log", 1);
                Write(folder, "other_20200101.log", 10);
                prune();

                // The finally block shuts down again, so the appender's file is closed before the
                // folder is deleted even when prune throws.
                repository.Shutdown();
                return Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName);
            }
            finally
            {
                repository.Shutdown();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Listed in sorted order, because the tests compare against sorted names; today's date
        /// sorts after 20200102.
        /// </summary>
        static readonly string[] Kept = { "app_20200102.log", "app_" + DateTime.Now.ToString("yyyyMMdd") + ".log", "other_20200101.log" };
        static readonly string[] All = new[] { "app_20200101.log" }.Concat(Kept).ToArray();

        static void Write(string folder, string name, int daysOld)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, name);
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysOld));
        }

        [Fact]
        public void OverlayClientPrunesACompositeAppendersOldLogs()
        {
            string[] left = Prune(RollingFileAppender.RollingMode.Composite, 3, OverlayClient::OSUtil.Log4NetUtil.RemoveOldLog4NetLogs);

            Assert.Equal(Kept, left.OrderBy(name => name));
        }

        [Fact]
        public void OverlayServicePrunesADateAppendersOldLogs()
        {
            string[] left = Prune(RollingFileAppender.RollingMode.Date, 3, OverlayService::OSUtil.Log4NetUtil.RemoveOldLog4NetLogs);

            Assert.Equal(Kept, left.OrderBy(name => name));
        }

        [Fact]
        public void NoOrUnlimitedBackupsKeepEveryLog()
        {
            Assert.Equal(All, Prune(RollingFileAppender.RollingMode.Composite, 0, OverlayClient::OSUtil.Log4NetUtil.RemoveOldLog4NetLogs).OrderBy(name => name));
            // A backup count of 0 or -1 leaves every file, the oldest app_ file included.
            Assert.Equal(All, Prune(RollingFileAppender.RollingMode.Date, -1, OverlayService::OSUtil.Log4NetUtil.RemoveOldLog4NetLogs).OrderBy(name => name));
        }
    }
}
