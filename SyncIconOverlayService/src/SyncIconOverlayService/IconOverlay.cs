/*
 * Exposes a WCF service that answers, for a file path, which sync overlay icon to show. Each
 * client session gets its own IconOverlayService instance, and calls within it may run
 * concurrently. Each new instance configures log4net from a config file in the install folder and
 * prunes old logs. It then, under a lock, sets up shared static state. Requests go through a
 * static delegate that a host can replace. By default that delegate returns None, because the
 * database-backed logic is switched off.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.IO;
using System.Reflection;

using Microsoft.Win32;

using SyncIconOverlayService;

using OSUtil;

using log4net;
using log4net.Config;
using log4net.Util;

namespace SyncIconOverlayService
{
    /// <summary>
    /// The enum is serialized by member name across the service boundary. Synced is 0 and the
    /// others follow in order, 1 to 5.
    /// </summary>
    [DataContract]
    public enum SyncIconOverlayIcon
    {
        [EnumMember]
        Synced = 0,
        [EnumMember]
        NotSynced,
        [EnumMember]
        Problem,
        [EnumMember]
        None,
        [EnumMember]
        Locked,
        [EnumMember]
        LockedByOther
    }

    [DataContract]
    public class IconOverlayInfo
    {
        [DataMember]
        public SyncIconOverlayIcon IconToShow { get; set; }
    }

    [ServiceContract]
    public interface IIconOverlayService
    {
        [OperationContract]
        IconOverlayInfo GetSyncIconOverlayInfo(String path);
    }

    public delegate void SetGetSyncIconOverlayInfoCallback(GetSyncIconOverlayInfoCallback callback);
    public delegate IconOverlayInfo GetSyncIconOverlayInfoCallback(String path);
    public delegate void LogCallback(String message);

    /// <summary>
    /// Because concurrency is Multiple, the static fields below are shared by every session and
    /// thread.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class IconOverlayService : IIconOverlayService
    {
        static IconLogic.IconLogic _logic = null;
        /// <summary>
        /// This field is static, so a callback set through any instance replaces it for all
        /// sessions.
        /// </summary>
        private static GetSyncIconOverlayInfoCallback _getSyncIconOverlayInfo = null;

        private static Object _lock = new Object();

        private static readonly ILog logger = LogManager.GetLogger(typeof(IconOverlayService));

        /// <summary>
        /// While this is false, _logic is never created and every flag-guarded branch is skipped.
        /// </summary>
        private static readonly bool USE_DB_FOR_OVERLAY = false;

        public IconOverlayService()
        {
            // This runs once per session, so log4net is reconfigured and old logs are pruned on
            // each new connection.
            InitLogging();

            logger.Info("Starting IconOverlayService");

            // The lock keeps concurrent constructors from racing on the check-then-set of the
            // shared fields.
            lock (_lock)
            {
                if (_logic == null && USE_DB_FOR_OVERLAY)
                {
                    _logic = new IconLogic.IconLogic();
                }

                // The null check preserves a callback that a host installed earlier. The default
                // is bound to whichever instance got here first.
                if(_getSyncIconOverlayInfo == null)
                {
                    _getSyncIconOverlayInfo = _GetSyncIconOverlayInfo;
                }
            }
        }

        private void InitLogging()
        {
            // The property is set before configuring, so it already exists when the appenders are
            // built.
            GlobalContext.Properties["LogsDir"] = OSUtil.OSUtil.GetLogsFolder();

            string boxAppPath = OSUtil.OSUtil.GetBoxAppInstallPathFromRegistry();
            var serviceDllPath = Assembly.GetAssembly(GetType()).Location;
            string fileName = System.IO.Path.GetFileName(serviceDllPath);

            // The paths are joined by plain concatenation, so InstallPath needs its trailing
            // separator. For example, C:\App\ plus Svc.dll plus .config gives
            // C:\App\Svc.dll.config. If the registry read failed, only the bare file name remains,
            // and it resolves relative to the current directory.
            var appConfigFilePath = boxAppPath + fileName + ".config";
            XmlConfigurator.Configure(new FileInfo(appConfigFilePath));

            logger.Info("Configured with: " + appConfigFilePath);

            // Pruning runs after configuring, because it inspects the appenders that configuration
            // created.
            Log4NetUtil.RemoveOldLog4NetLogs();
        }

        public IconOverlayInfo GetSyncIconOverlayInfo(String path)
        {
            return _getSyncIconOverlayInfo(path);
        }

        /// <summary>
        /// The first matching check wins, so an item that is both pending and locked shows
        /// NotSynced.
        /// </summary>
        protected IconOverlayInfo _GetSyncIconOverlayInfo(String path)
        {
            SyncIconOverlayIcon syncIcon = SyncIconOverlayIcon.None;

            if (USE_DB_FOR_OVERLAY)
            {
                if (_logic.DisplayItemSynced(path))
                {
                    syncIcon = SyncIconOverlayIcon.Synced;
                }
                else if (_logic.DisplayItemPending(path))
                {
                    syncIcon = SyncIconOverlayIcon.NotSynced;
                }
                else if (_logic.DisplayItemLocked(path))
                {
                    syncIcon = SyncIconOverlayIcon.Locked;
                }
                else if (_logic.DisplayItemLockedByOther(path))
                {
                    syncIcon = SyncIconOverlayIcon.LockedByOther;
                }
                else if (_logic.DisplayItemProblem(path))
                {
                    syncIcon = SyncIconOverlayIcon.Problem;
                }
            }

            return new IconOverlayInfo() { IconToShow = syncIcon };
        }

        public void SetGetSyncIconOverlayInfoCallback(GetSyncIconOverlayInfoCallback callback)
        {
            _getSyncIconOverlayInfo = callback;
        }

        /// <summary>
        /// Unlike the overlay callback, the log callback is per instance, so it affects only this
        /// session.
        /// </summary>
        protected LogCallback _log { get; set; }
        public void SetLogCallback(LogCallback callback)
        {
            _log = callback;
        }

        public void Log(String message)
        {
            if(_log != null)
            {
                _log(message);
            }
        }

        /// <summary>
        /// Both Start and Stop do nothing while USE_DB_FOR_OVERLAY is false.
        /// </summary>
        public void StartDisplayingIcons()
        {
            if (USE_DB_FOR_OVERLAY)
            {
                _logic.Refresh();
            }
        }

        public void StopDisplayingIcons()
        {
            if (USE_DB_FOR_OVERLAY)
            {
                _logic.Close();
            }
        }
    }
}
