/*
 * Works out per-installation locations from where the executing assembly sits. IsBelraTec's answer
 * picks the registry key, the application name and the layout of the app-data, data and logs
 * folders, and the folder methods build on one another up to GetLogsFolder. It also reads the
 * install path from the registry, tests whether a path lies at or under a sync root, and caches
 * the assembly version.
 */
using System;
using System.IO;
using System.Reflection;

namespace OSUtil
{
    internal class OSUtil
    {
        /// <summary>
        /// Cache for assemblyVersion; the empty value means it has not been read yet, so a failed
        /// read leaves it empty and the next access tries again.
        /// </summary>
        static String _assemblyVersion = "";
        const string CompanyName        = "Cloudshelf";
        const string SyncAppName        = "Cloudshelf Sync";
        const string SyncLogsFolderName = "Logs";
        const string BfDAppName         = "Cloudshelf";
        const string BfDAppDataFolderName = "data";
        const string BfDLogsFolderName    = "logs";

        static internal string assemblyVersion
        {
            
            get
            {
                if (_assemblyVersion == "")
                {
                    try 
                    {
                        // this should look like "  1.3.0.4"
                        _assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    }
                    catch {}
                }

                return _assemblyVersion;
            }
        }
        
        public static string GetInstallRegKey() 
        {
            if (IsBelraTec())
            {
                return "Software\\Cloudshelf\\Cloudshelf\\";    
            }
            else 
            {
                return "Software\\Cloudshelf\\CloudshelfSync\\";
            }
        }

        private static bool IsXP() 
        {
            return System.Environment.OSVersion.Version.Major == 5 && System.Environment.OSVersion.Version.Minor == 1;
        }

        /// <summary>
        /// On OS version 5.1 the roaming ApplicationData folder is used; on every other version,
        /// the non-roaming LocalApplicationData folder.
        /// </summary>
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

        /// <summary>
        /// Under IsBelraTec the result is appdata\CompanyName\BfDAppName, otherwise
        /// appdata\SyncAppName; GetAppName() with no path tests the same executing assembly, so the
        /// two checks agree.
        /// </summary>
        public static string GetClientBaseAppDataFolder() 
        {
            if (IsBelraTec())
            {
                return Path.Combine(GetAppDataFolder(), CompanyName, GetAppName());
            }
            else 
            {
                return Path.Combine(GetAppDataFolder(), GetAppName());
            }
        }

        public static string GetClientAppDataFolder()
        {
            string baseFolder = GetClientBaseAppDataFolder();
            if (IsBelraTec()) 
            {
                return Path.Combine(baseFolder, BfDAppDataFolderName);
            }
            else 
            {
                return baseFolder;
            }
        }

        /// <summary>
        /// The layouts differ: IsBelraTec gives base\logs beside base\data, while the other gives
        /// base\Logs inside the client folder, which there equals the base folder.
        /// </summary>
        public static string GetLogsFolder() 
        {
            if (IsBelraTec())
            {
                return Path.Combine(GetClientBaseAppDataFolder(), BfDLogsFolderName);
            }
            else 
            {
                return Path.Combine(GetClientAppDataFolder(), SyncLogsFolderName);
            }
        }

        /// <summary>
        /// Returns the InstallPath value under HKEY_LOCAL_MACHINE, or an empty string when the key
        /// or value is missing, the value is not a string, or the read throws.
        /// </summary>
        public static string GetBoxAppInstallPathFromRegistry()
        {
            Microsoft.Win32.RegistryKey hKeyApp = null;
            string sAppInstallPath = "";
            try 
            {
                hKeyApp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(OSUtil.GetInstallRegKey(), Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
                if (hKeyApp != null) 
                {
                    sAppInstallPath = (string)hKeyApp.GetValue("InstallPath");
                    hKeyApp.Close();
                }
            }
            catch (Exception)
            {
                // do nothing, we'll just return the empty string
            }
			return sAppInstallPath ?? "";
        }

        /// <summary>
        /// Case-insensitive test: a path counts when it equals the root or starts with the root
        /// plus a separator, so with root C:\Sync, C:\Sync\a matches but C:\Sync2 does not. An
        /// empty root gives false, and any exception is logged through info and also gives false.
        /// </summary>
        public static bool IsItemSyncableMinimal(string fullPath, string syncRootSysPath, Action<object> info) {
            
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
            
                if (fullPath.StartsWith(syncRootSysPath + Path.DirectorySeparatorChar, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            catch (Exception ex) 
            {
                info("IsItemSyncableMinimal exception. Exception info: " + ex.ToString());
                return false;
            }

			return false;        
        }

        public static string GetAppName(string path = null)
        {
            if (IsBelraTec(path))
            {
                return BfDAppName;
            }
            else 
            {
                return SyncAppName;
            }
        }

        /// <summary>
        /// With no path, the executing assembly's Location is tested; the result is true when the
        /// folder directly containing that file is named BfDAppName.
        /// </summary>
        public static bool IsBelraTec(string assemblyPath = null)
        {
            if (assemblyPath == null)
            {
                assemblyPath = Assembly.GetExecutingAssembly().Location;
            }
            return Directory.GetParent(assemblyPath).Name == BfDAppName;
        }
    }
}
