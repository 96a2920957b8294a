/*
 * Exercises the client's icon overlay handlers against a per-run registry and data folder. The
 * tests cover which paths make a handler ask the overlay service, where the lock icon's file is
 * found, and how registration fills Explorer's overlay identifiers key. They also check that the
 * service's serialized answer reads back as the client's type. Log output is caught by a
 * MemoryAppender on the BoxIconOverlay logger.
 */
extern alias OverlayClient;
extern alias OverlayService;

using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Microsoft.Win32;
using OverlayClient::IconOverlayClient;
using SharpShell.Interop;
using SharpShell.ServerRegistration;
using Xunit;
using ClientInfo = OverlayClient::IconOverlayClient.RalleLinIconOverlayService.IconOverlayInfo;
using ClientOSUtil = OverlayClient::OSUtil.OSUtil;
using ServiceIcon = OverlayService::SyncIconOverlayService.SyncIconOverlayIcon;
using ServiceInfo = OverlayService::SyncIconOverlayService.IconOverlayInfo;

namespace Tests
{
    public class OverlayTests
    {
        const string IdentifiersKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";

        public OverlayTests()
        {
            // Touching TestHome runs its static constructor once per run, before any handler reads
            // the registry or data folder; Use itself does nothing.
            TestHome.Use();
        }

        static bool Asked(MemoryAppender log, string path)
        {
            // A query counts as made when any captured event's text holds this phrase followed by
            // the exact path.
            return log.GetEvents().Any(e => e.RenderedMessage.Contains("overlay service about " + path));
        }

        [Fact]
        public void OnlyAPathUnderTheRootIsAskedAbout()
        {
            string root = Path.Combine(TestHome.Folder, "SyncRoot");
            string inside = Path.Combine(root, "a.txt");
            string sibling = Path.Combine(TestHome.Folder, "SyncRootOld", "a.txt");
            Directory.CreateDirectory(ClientOSUtil.GetClientAppDataFolder());
            string rootFile = Path.Combine(ClientOSUtil.GetClientAppDataFolder(), "sync_root_folder.txt");
            var log = new MemoryAppender();
            // The handlers log through BoxIconOverlay's logger, so the appender is attached there
            // and removed again in finally.
            var logger = (Logger)LogManager.GetLogger(typeof(BoxIconOverlay)).Logger;
            logger.AddAppender(log);
            try
            {
                File.Delete(rootFile);
                Assert.False(new SyncedIconOverlay().IsMemberOf(inside, FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL));
                Assert.False(Asked(log, inside));

                // The root file holds the root path and a line break, and a fresh handler is made
                // only after the file is written.
                File.WriteAllText(rootFile, root + Environment.NewLine);
                var handler = new SyncedIconOverlay();
                // SyncRootOld begins with the same characters as SyncRoot, so this checks that a
                // mere text prefix does not count as lying under the root.
                Assert.False(handler.IsMemberOf(sibling, FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL));
                Assert.False(Asked(log, sibling));

                // No service answers here, and a failed call shows no overlay.
                Assert.False(handler.IsMemberOf(inside, FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL));
                Assert.True(Asked(log, inside));
            }
            finally
            {
                File.Delete(rootFile);
                logger.RemoveAppender(log);
            }
        }

        [Fact]
        public void TheIconFileLiesInTheInstallPath()
        {
            string installKey = ClientOSUtil.GetInstallRegKey();
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(installKey))
                {
                    // The expected icon path is this InstallPath value joined with SyncLock.ico.
                    key.SetValue("InstallPath", "/opt/sync");
                }

                Assert.Equal(Path.Combine("/opt/sync", "SyncLock.ico"), new LockedIconOverlay().GetOverlayInfo());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(installKey);
            }
        }

        [Fact]
        public void RegisteringWritesEachHandlersClassIdAndNeedsTheIdentifiersKey()
        {
            Assert.Null(Registry.LocalMachine.OpenSubKey(IdentifiersKey));
            // While the identifiers key is absent, registration throws an
            // InvalidOperationException that names it.
            var missing = Assert.Throws<InvalidOperationException>(() => ServerRegistrationManager.RegisterServer(typeof(SyncedIconOverlay), RegistrationType.OS64Bit));
            Assert.Contains("ShellIconOverlayIdentifiers", missing.Message);

            Registry.LocalMachine.CreateSubKey(IdentifiersKey).Close();
            try
            {
                // Each handler type is paired with its exact expected subkey name, four leading
                // spaces included.
                var handlers = new[]
                {
                    Tuple.Create(typeof(SyncedIconOverlay), "    RalleLinSynced"),
                    Tuple.Create(typeof(ProblemIconOverlay), "    RalleLinProblem"),
                    Tuple.Create(typeof(LockedIconOverlay), "    RalleLinFileLocked"),
                    Tuple.Create(typeof(LockedByOtherIconOverlay), "    RalleLinFileLockedByOther"),
                    Tuple.Create(typeof(NotSyncedIconOverlay), "    RalleLinNotSynced")
                };
                foreach (var handler in handlers)
                {
                    ServerRegistrationManager.RegisterServer(handler.Item1, RegistrationType.OS64Bit);
                }

                using (var identifiers = Registry.LocalMachine.OpenSubKey(IdentifiersKey))
                {
                    // The count shows that registration adds one subkey per handler and nothing
                    // more.
                    Assert.Equal(handlers.Length, identifiers.SubKeyCount);
                    foreach (var handler in handlers)
                    {
                        using (var key = identifiers.OpenSubKey(handler.Item2))
                        {
                            // The subkey's default value is the class id in braced form, as Guid's
                            // B format gives.
                            Assert.Equal(handler.Item1.GUID.ToString("B"), key.GetValue(null));
                        }
                    }
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(IdentifiersKey);
            }
        }

        [Fact]
        public void TheServicesAnswerReadsBackAsTheClientsWithTheSameIcon()
        {
            // The two enums are separate types in separate assemblies, so values are matched by
            // name through ToString, not by number.
            foreach (ServiceIcon icon in Enum.GetValues(typeof(ServiceIcon)))
            {
                var stream = new MemoryStream();
                new DataContractSerializer(typeof(ServiceInfo)).WriteObject(stream, new ServiceInfo() { IconToShow = icon });
                stream.Position = 0;

                // DataContractSerializer reads this only if both types share a contract name and
                // namespace, so each icon must both round-trip and keep its name.
                var read = (ClientInfo)new DataContractSerializer(typeof(ClientInfo)).ReadObject(stream);

                Assert.Equal(icon.ToString(), read.IconToShow.ToString());
            }
        }
    }
}
