/*
 * Builds the client's per-user data, log and install paths and decides whether a path lies under
 * the sync root. Every path method branches on IsBelraTec, which looks only at the name of the
 * folder holding an assembly, so the same code gives two folder layouts. GetLogsFolder and
 * GetClientAppDataFolder both build on GetClientBaseAppDataFolder, which builds on
 * GetAppDataFolder and GetAppName.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Reflection;

namespace OSUtil
{
    class OSUtil
    {
        //---------------- Path Construction Utilities ----------------
        #region path-construction

        const string CompanyName = "Contoso";
        const string SyncAppName = "Contoso Sync";
        const string SyncLogsFolderName = "Logs";

        const string BfDAppName = "Contoso";
        const string BfDAppDataFolderName = "data";
        const string BfDLogsFolderName = "logs";

        public static string GetInstallRegKey()
        {
            // The install key is picked by the same folder-name test as the paths, so registry
            // lookups and folder paths follow the same layout.
            return IsBelraTec() ? @"Software\Contoso\Contoso\" : @"Software\Contoso\RalleLin\";
        }

        private static bool IsXP()
        {
            // Only major version 5 with minor version 1 uses the roaming ApplicationData folder;
            // every other version uses LocalApplicationData.
            return Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1;
        }

        public static string GetAppDataFolder()
        {
            string folder = "";
            if (IsXP())
            {
                folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            }
            else
            {
                folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            }
            return folder;
        }

        public static string GetClientBaseAppDataFolder()
        {
            // With the test true the result is AppData\CompanyName\AppName; otherwise it is
            // AppData\AppName, one level shallower.
            return IsBelraTec() ?
                Path.Combine(GetAppDataFolder(), CompanyName, GetAppName()) :
                Path.Combine(GetAppDataFolder(), GetAppName());
        }

        public static string GetClientAppDataFolder()
        {
            string root = OSUtil.GetClientBaseAppDataFolder();
            // Only the IsBelraTec layout adds the data subfolder; otherwise the base folder itself
            // is returned.
            return IsBelraTec() ? Path.Combine(root, BfDAppDataFolderName) : root;
        }

        public static string GetLogsFolder()
        {
            // In the IsBelraTec layout the logs folder sits beside data rather than inside it.
            return IsBelraTec() ?
                Path.Combine(GetClientBaseAppDataFolder(), BfDLogsFolderName) :
                Path.Combine(GetClientAppDataFolder(), SyncLogsFolderName);
        }


        public static string GetBoxAppInstallPathFromRegistry()
        {
            RegistryKey OurKey = null;
            string BoxAppInstallPath = "";
            try
            {
                OurKey = Registry.LocalMachine.OpenSubKey(GetInstallRegKey(), RegistryKeyPermissionCheck.ReadSubTree);
                if (OurKey != null)
                {
                    // A missing value reads as null and is turned into an empty string below; an
                    // exception also leaves the empty string, so Path.Combine with an icon name
                    // then yields just that name.
                    BoxAppInstallPath = (string)OurKey.GetValue("InstallPath");
                    OurKey.Close();
                }
            }
            catch (Exception)
            { }

            return BoxAppInstallPath == null ? "" : BoxAppInstallPath;
        }

        public static bool IsItemSyncableMinimal(string fullPath, string syncRootSysPath, Action<object> info)
        {
            // An empty root would match every absolute path in the prefix test below, so it is
            // rejected first.
            if (syncRootSysPath == "")
            {
                return false;
            }
            try
            {
                //is this at the root
                if (fullPath.Equals(syncRootSysPath, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
                //is this a child of root
                else if (fullPath.StartsWith(syncRootSysPath + Path.DirectorySeparatorChar, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // A null fullPath throws in Equals; it is logged through the callback and falls
                // through to false.
                info("IsItemSyncableMinimal exception. Exception info: " + ex.ToString());
            }
            return false;
        }


        #endregion  path-construction
        //----------------- File Utilities ---------------------------
        #region file-utils

        static string _assemblyVersion = "";

        internal static string assemblyVersion
        {
            get
            {
                //the first time we access the version, get it. assume it doesn't change.
                if (_assemblyVersion =="")
                {
                    try
                    {
                        _assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    }
                    catch
                    {
                        //ignore, this is only for display purposes
                    }
                }
                return _assemblyVersion;
            }
        }


        public static string GetAppName(string path = null)
        {
            return IsBelraTec(path) ? BfDAppName : SyncAppName;
        }


        public static bool IsBelraTec(string assemblyPath = null)
        {
            if (assemblyPath == null)
            {
                assemblyPath = Assembly.GetExecutingAssembly().Location;
            }
            // The assembly's parent directory is compared by name only, so any folder whose name
            // equals BfDAppName selects that layout.
            return System.IO.Directory.GetParent(assemblyPath).Name == BfDAppName;
        }

        #endregion file-utils
    }
}
