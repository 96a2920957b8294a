using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.ServiceModel;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;
using Microsoft.Win32;
using IconOverlayClient.RalleLinIconOverlayService;
using OSUtil;
using SharpShell.Attributes;
using SharpShell.Interop;
using SharpShell.ServerRegistration;
using SharpShell.SharpIconOverlayHandler;

namespace IconOverlayClient
{
    /// <summary>
    /// Each concrete handler only binds one SyncIconOverlayIcon value, one registry key name and
    /// one fallback .ico file to the shared base class.
    /// </summary>
    [ComVisible(true)]
    public class SyncedIconOverlay : BoxIconOverlay
    {
        /// <summary>
        /// The leading spaces in the key name are kept as written, because the name becomes the
        /// registry subkey created and deleted below, and the unregister match is exact.
        /// </summary>
        public SyncedIconOverlay() : base(SyncIconOverlayIcon.Synced, "    RalleLinSynced", "Synced.ico") { }
    }

    [ComVisible(true)]
    public class ProblemIconOverlay : BoxIconOverlay
    {
        public ProblemIconOverlay() : base(SyncIconOverlayIcon.Problem, "    RalleLinProblem", "Problem.ico") { }
    }

    [ComVisible(true)]
    public class LockedIconOverlay : BoxIconOverlay
    {
        public LockedIconOverlay() : base(SyncIconOverlayIcon.Locked, "    RalleLinFileLocked", "SyncLock.ico") { }
    }

    [ComVisible(true)]
    public class LockedByOtherIconOverlay : BoxIconOverlay
    {
        public LockedByOtherIconOverlay() : base(SyncIconOverlayIcon.LockedByOther, "    RalleLinFileLockedByOther", "SyncLockByOther.ico") { }
    }

    [ComVisible(true)]
    public class NotSyncedIconOverlay : BoxIconOverlay
    {
        public NotSyncedIconOverlay() : base(SyncIconOverlayIcon.NotSynced, "    RalleLinNotSynced", "Syncing.ico") { }
    }

    /// <summary>
    /// The sync overlay handler.
    /// </summary>
    [ComVisible(false)]
    public abstract class BoxIconOverlay : SharpIconOverlayHandler
    {
        #region SharedResources
        /// <summary>
        /// The named-pipe address of the local status service; the client below connects to it with
        /// transport security.
        /// </summary>
        private const string _endpointAddress = "net.pipe://localhost/RalleLinIconOverlayService/service/";
        /// <summary>
        /// Shared by every handler instance in the process, and only replaced inside CreateClient
        /// while holding the creation lock.
        /// </summary>
        private static IconOverlayServiceClient _client;
        private static string _path;
        /// <summary>
        /// Per instance, so each handler caches its own copy of the root path and file time.
        /// </summary>
        private string lastSyncAppRootDirectory = null;
        private DateTime lastSyncAppRootFileModTime = DateTime.MinValue;
        private static IconOverlayInfo _info;
        private static int _cacheHits = 0;
        /// <summary>
        /// Counts constructed handlers across all types; it is incremented without a lock.
        /// </summary>
        private static int _numOverlays = 0;
        private SyncIconOverlayIcon _overlayIcon;
        private string _overlayName;
        private Icon _defaultIcon;

        const string IconOverlaySyncRootDirFile = "sync_root_folder.txt";
        #endregion

        #region Logger impl

        private static ILog logger;

        private string iconOverlayPath;

        #endregion

        protected SyncIconOverlayIcon OverlayIcon { get { return _overlayIcon; } }
        protected string OverlayName { get { return _overlayName; } }
        protected Icon DefaultIcon { get { return _defaultIcon; } }
        private static object _IconOverlayServiceClientCreationLock = new object();
        private static object _IconOverlayInfoCacheLock = new object();
        private object _IconOverlayRootPathLock = new object();

        /// <summary>
        /// Logging is set up first so the "creating" line and later failures are written through
        /// the configured logger.
        /// </summary>
        protected BoxIconOverlay(SyncIconOverlayIcon overlayIcon, string overlayName, string defaultIcon)
        {
            InitLogging();
            logger.Debug("creating " + overlayName);
            _overlayIcon = overlayIcon;
            _overlayName = overlayName;

            // If the install path is missing from the registry, this becomes just the file name,
            // and the icon is loaded only if that relative path exists.
            string iconPath = Path.Combine(OSUtil.OSUtil.GetBoxAppInstallPathFromRegistry(), defaultIcon);
            if (File.Exists(iconPath))
            {
                _defaultIcon = new Icon(iconPath);
            }
            // The path is kept even when the file is absent, so GetIconFilePath can still return
            // it.
            iconOverlayPath = iconPath;
            _numOverlays++;
        }

        public override string ToString()
        {
            return String.Format("{0}: {1}", this.GetType().ToString(), this.OverlayName);
        }

        protected override Icon GetOverlayIcon()
        {
            logger.Info(string.Format("{0} setting up its icon", this.ToString()));
            // This may return null when the .ico file was not found at construction.
            return DefaultIcon;
        }

        protected override int GetPriority()
        {
            // Every overlay reports the same priority, 0.
            return 0;
        }

        /// <summary>
        /// Explorer asks every handler about the same path in turn, so the service's answer for a
        /// path is kept in _path and _info and shared by one such round: the handler that asked the
        /// service, then at most _numOverlays - 1 further handlers, counted in _cacheHits. The next
        /// question, even about the same path, asks the service again.
        /// </summary>
        protected override bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes)
        {
            // Without a known root, or outside it, the service is not asked.
            string syncRoot = GetSyncAppRootDirectory();
            if (syncRoot == null || !OSUtil.OSUtil.IsItemSyncableMinimal(path, syncRoot, logger.Info))
            {
                return false;
            }

            IconOverlayInfo info = null;
            lock (_IconOverlayInfoCacheLock)
            {
                if (path == _path && _cacheHits < _numOverlays - 1)
                {
                    info = _info;
                    _cacheHits++;
                }
            }

            if (info == null)
            {
                CreateClient();
                IconOverlayServiceClient client = _client;
                try
                {
                    info = client.GetSyncIconOverlayInfo(path);
                }
                catch (Exception e)
                {
                    // Aborting leaves the client Closed, so the next CreateClient makes a new one.
                    logger.Info("Exception raised asking the overlay service about " + path + ": " + e.ToString());
                    if (client != null)
                    {
                        client.Abort();
                    }
                    return false;
                }

                lock (_IconOverlayInfoCacheLock)
                {
                    _path = path;
                    _info = info;
                    _cacheHits = 0;
                }
            }

            return info != null && info.IconToShow == OverlayIcon;
        }

        /// <summary>
        /// The following is in a lock to serialize access to globals shared between different handler instances
        /// </summary>
        private void CreateClient()
        {
            // The null checks and the replacement of _client must happen under one lock, so two
            // threads cannot each build a client.
            lock (_IconOverlayServiceClientCreationLock)
            {
                //dump and possibly create a new IconOverlayServiceClient for threads on this instance
                if (_client != null)
                {
                    if (_client.State == CommunicationState.Closed)
                    {
                        logger.Info("Contoso Overlay Service Client is in state " + _client.State.ToString());
                        _client = null;
                    }
                    else if (_client.State == CommunicationState.Faulted)
                    {
                        logger.Info("Aborting Contoso Overlay Service Client in state " + _client.State.ToString());
                        // A faulted channel cannot be closed normally, so it is aborted and then
                        // dropped.
                        _client.Abort();
                        _client = null;
                    }
                    else
                    {
                        //Our client is still valid, no need to start a new client
                        logger.Debug("using existing client");
                    }
                }
                if (_client == null)
                {
                    logger.Info("Starting Contoso Overlay Service Client");

                    // Transport security on the named pipe; the binding and address are rebuilt on
                    // every recreation.
                    NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
                    EndpointAddress address = new EndpointAddress(_endpointAddress);
                    try
                    {
                        //try and init the global static client that will be used for all threads on this instance
                        _client = new IconOverlayServiceClient(binding, address);
                        // Calls time out after 100 seconds (days, hours, minutes, seconds = 0, 0,
                        // 0, 100).
                        _client.InnerChannel.OperationTimeout = new TimeSpan(0, 0, 0, 100);
                        logger.Info("Started Contoso Overlay Service Client");
                    }
                    catch (Exception createClientEx)
                    {
                        // On failure _client stays null, and the next call to CreateClient tries
                        // again.
                        logger.Info("Exception raised trying to create the client: " + createClientEx.ToString());
                    }
                }
            }
        }

        #region logging util

        private void InitLogging()
        {
            // Logging is configured only once per process, on first construction, because logger
            // is static.
            if (logger == null)
            {
                logger = LogManager.GetLogger(typeof(BoxIconOverlay));

                // Configure log4net
                log4net.GlobalContext.Properties["LogsDir"] = OSUtil.OSUtil.GetLogsFolder();
                Assembly execAssembly = Assembly.GetAssembly(typeof(BoxIconOverlay));
                string overlayPath = execAssembly.Location;
                // The config file sits next to the DLL, for example Overlay.dll plus ".config"
                // gives Overlay.dll.config.
                string configPath = overlayPath + ".config";
                log4net.Config.XmlConfigurator.Configure(new FileInfo(configPath));

                string current_ver = execAssembly.GetName().Version.ToString();
                logger.Info("version " + current_ver + " configured with: " + configPath);

                // Old log files are pruned only after log4net has been configured, since the
                // pruning reads the configured appenders.
                OSUtil.Log4NetUtil.RemoveOldLog4NetLogs();
            }
        }

        #endregion logging util

        /// <summary>
        /// Returns the sync root directory read from the file written by the service.
        /// The file is only read again when its last write time has changed.
        /// </summary>
        private string GetSyncAppRootDirectory()
        {
            // This file name is resolved fresh on each call, so install-type detection is repeated
            // every time.
            var syncRootDirFilePath = Path.Combine(OSUtil.OSUtil.GetClientAppDataFolder(), IconOverlaySyncRootDirFile);
            // For a missing file this returns a fixed placeholder time rather than throwing, so
            // the cached value simply stays as it is.
            DateTime mtime = File.GetLastWriteTime(syncRootDirFilePath);

            // if the file has not changed since the last time the overlay thread
            // read it, don't attempt a read, we already have the current value.
            // This avoids a lock.
            if (lastSyncAppRootFileModTime != mtime)
            {
                lock (_IconOverlayRootPathLock)
                {
                    // The check is repeated inside the lock, so only one thread re-reads the file
                    // after a change.
                    if (lastSyncAppRootFileModTime != mtime)
                    { 
                        try
                        {
                            using (StreamReader sr = new StreamReader(syncRootDirFilePath))
                            {
                                lastSyncAppRootDirectory = sr.ReadLine();
                                // The time is recorded only after a successful read, so a failed
                                // read will be retried on the next call.
                                lastSyncAppRootFileModTime = mtime;
                            }
                            logger.Debug(syncRootDirFilePath + " written at " + mtime.ToString() + " had path " + lastSyncAppRootDirectory);
                        }
                        catch
                        {
                            logger.Info("Error reading root path from " + syncRootDirFilePath);
                        }
                        //paths will never be shorter than a drive identifier and separator e.g. C:\
                        if (lastSyncAppRootDirectory != null && lastSyncAppRootDirectory.Length < 4)
                        {
                            logger.Debug("lastSyncAppRootDirectory too short: " + lastSyncAppRootDirectory);
                            lastSyncAppRootDirectory = null;
                        }
                    }
                }
            }

            return lastSyncAppRootDirectory;
        }

        /// <summary>
        /// This function implements CustomRegisterFunctionAttribute.
        /// It is called when the shell extension is registered with regsvr32.exe.
        /// It adds the overlay to the shell icon overlay identifiers.
        /// </summary>
        /// <param name="serverType">The type of the registering server.</param>
        /// <param name="registrationType">The type of registration, either 32 bit or 64 bit.</param>
        /// <exception cref="System.InvalidOperationException"/>
        [CustomRegisterFunctionAttribute]
        protected static void CustomRegisterFunction(
            Type serverType, RegistrationType registrationType)
        {
            // An instance is created only to read its OverlayName, so the constructor's logging
            // and icon loading run during registration as well.
            var overlayInstance = Activator.CreateInstance(serverType) as BoxIconOverlay;

            // We will use the 64bit registry if we're registering the x64 DLL, otherwise
            // the 32 bit DLL.
            using (var hive = registrationType == RegistrationType.OS64Bit
                ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                // Open the base icon overlay identifiers key.
                using (var iconOverlayKey = hive.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers",
                    RegistryKeyPermissionCheck.ReadWriteSubTree,
                    RegistryRights.EnumerateSubKeys | RegistryRights.QueryValues | RegistryRights.CreateSubKey))
                {
                    // The icon overlay identifiers open must exist.
                    if (iconOverlayKey == null)
                    {
                        throw new InvalidOperationException("Cannot open the ShellIconOverlayIdentifiers key.");
                    }

                    // Now we'll actually create and set the registry keys
                    using (var overlayServerKey = iconOverlayKey.CreateSubKey(overlayInstance.OverlayName))
                    {
                        // The overlay server key must exist.
                        if (overlayServerKey == null)
                        {
                            throw new InvalidOperationException("Cannot create the key for the overlay server.");
                        }

                        // Set the (default) value to the overlay server's class id.
                        overlayServerKey.SetValue(null, serverType.GUID.ToString("B"));
                    }
                }
            }
        }

        /// <summary>
        /// This function implements CustomUnregisterFunctionAttribute.
        /// It is called when the shell extension is unregistered from regsvr32.exe.
        /// It removes the overlay from the shell icon overlay identifiers.
        /// </summary>
        /// <param name="serverType">The type of the unregistering server.</param>
        /// <param name="registrationType">The type of unregistration, either 32 bit or 64 bit.</param>
        /// <exception cref="System.InvalidOperationException"/>
        [CustomUnregisterFunctionAttribute]
        protected static void CustomUnregisterFunction(Type serverType, RegistrationType registrationType)
        {
            // This function reverts anything that the CustomRegisterFunction does.

            var instance = Activator.CreateInstance(serverType) as BoxIconOverlay;

            // We will use the 64bit registry if we're unregistering the x64 DLL, otherwise
            // the 32 bit DLL.
            using (var hive = registrationType == RegistrationType.OS64Bit
                ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                // Open the base icon overlay identifiers key.
                using (var iconOverlayKey = hive.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers",
                    RegistryKeyPermissionCheck.ReadWriteSubTree,
                    RegistryRights.EnumerateSubKeys | RegistryRights.Delete | RegistryRights.Notify |
                    RegistryRights.ReadPermissions | RegistryRights.QueryValues))
                {
                    // The icon overlay identifiers open must exist.
                    if (iconOverlayKey == null)
                    {
                        throw new InvalidOperationException("Cannot open the ShellIconOverlayIdentifiers key.");
                    }

                    // If the overlay exists, we remove it.
                    var exists = iconOverlayKey.GetSubKeyNames().Any(skn => skn == instance.OverlayName);
                    if (exists)
                        iconOverlayKey.DeleteSubKey(instance.OverlayName);
                }
            }
        }

        /// <summary>
        /// The shell takes the icon from this file path; the icon index out-parameter is left null.
        /// </summary>
        protected override string GetIconFilePath(out int? unusedParameter)
        {
            unusedParameter = null;
            return iconOverlayPath;
        }
    }

}
