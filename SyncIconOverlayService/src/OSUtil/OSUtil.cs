/*
 * Works out where the sync client lives on this machine: its registry install key and install
 * path, its app-data, data and logs folders, and its app name. Every path choice turns on
 * IsBelraTec, which looks at the name of the folder holding the running assembly. Results are
 * recomputed on each call rather than cached, except the assembly version. IsItemSyncableMinimal
 * separately decides whether a path lies at or under a sync root.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Reflection;

namespace OSUtil
{
    class OSUtil
    {
        static string _assemblyVersion = "";
        /// <summary>
        /// The version is read on first access and kept in the field. If reading throws, the field
        /// keeps its previous value and a later access tries again.
        /// </summary>
        internal static string assemblyVersion
        {
            get
            {
                if (_assemblyVersion == "")
                {
                    try
                    {
                        _assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    }
                    catch { }
                }
                return _assemblyVersion;
            }
        }

        private const String CompanyName = "Nimbus";
        private const String SyncAppName = "Nimbus Sync";
        private const String SyncLogsFolderName = "Logs";
        private const String BfDAppName = CompanyName;
        private const String BfDAppDataFolderName = "data";
        private const String BfDLogsFolderName = "logs";

        /// <summary>
        /// Both key paths are relative to a registry hive. GetBoxAppInstallPathFromRegistry opens
        /// this key under LocalMachine.
        /// </summary>
        public static String GetInstallRegKey()
        {
            return (IsBelraTec()) ? "Software\\Nimbus\\Nimbus\\" : "Software\\Nimbus\\NimbusSync\\";
        }      

        /// <summary>
        /// 5.1 is the Windows XP version number.
        /// </summary>
        private static bool IsXP()
        {
            return Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1;
        }

        /// <summary>
        /// On XP this returns the roaming application data folder; on every other version it
        /// returns the local one.
        /// </summary>
        public static String GetAppDataFolder()
        {
            var path = "";
            if ( IsXP() )
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            else
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }
            return path;
        }

        public static String GetClientBaseAppDataFolder()
        {
            // When IsBelraTec is true, GetAppName also returns CompanyName, so the folder name is
            // nested twice: <AppData>\<CompanyName>\<CompanyName>.
            return IsBelraTec() ? Path.Combine(GetAppDataFolder(), CompanyName, GetAppName()) :
                                    Path.Combine(GetAppDataFolder(), GetAppName());
        }

        public static String GetClientAppDataFolder()
        {
            String baseFolder = GetClientBaseAppDataFolder();
            // Only the IsBelraTec layout adds a "data" subfolder. Otherwise the client folder is
            // the base folder itself.
            return IsBelraTec() ? Path.Combine(baseFolder, BfDAppDataFolderName) : 
                                    baseFolder;
        }

        public static String GetLogsFolder()
        {
            // Logs go beside "data" in the IsBelraTec layout, and inside the base folder
            // otherwise.
            return IsBelraTec() ? Path.Combine(GetClientBaseAppDataFolder(), BfDLogsFolderName) :
                                    Path.Combine(GetClientAppDataFolder(), SyncLogsFolderName);
        }

        public static String GetBoxAppInstallPathFromRegistry()
        {
            RegistryKey rk = null;
            string registryValue = "";
            try
            {
                rk = Registry.LocalMachine.OpenSubKey(GetInstallRegKey(), RegistryKeyPermissionCheck.ReadSubTree);
                if (rk != null)
                {
                    registryValue = (string)rk.GetValue("InstallPath");
                    rk.Close();
                }

            }
            catch (Exception)
            {
            }
            // A missing key, a missing value or any exception all give an empty string rather than
            // null.
            return registryValue ?? "";
        }

        public static String GetAppName(string path = null)
        {
            return IsBelraTec(path) ? CompanyName : SyncAppName;
        }

        public static bool IsBelraTec(string assemblyPath = null)
        {
            if (assemblyPath == null)
            {
                assemblyPath = Assembly.GetExecutingAssembly().Location;
            }
            // GetParent of a file path is its containing folder. The comparison is exact and
            // case-sensitive.
            return Directory.GetParent(assemblyPath).Name == CompanyName;
        }

        public static bool IsItemSyncableMinimal(string fullPath, string syncRootSysPath, Action<Object> info)
        {
            if (syncRootSysPath == "")
            {
                return false;
            }

            try
            {
                if (fullPath.Equals(syncRootSysPath, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }

                if (!fullPath.StartsWith(syncRootSysPath + Path.DirectorySeparatorChar, StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                info("IsItemSyncableMinimal exception. Exception info: " + e.ToString());
                return false;
            }
        }
    }
}
