/***********************************************************************
Customer-facing interface to get icon state.
***********************************************************************/
namespace IconLogic
{
    using System;
    using System.IO;
    using SystemInterface.IO;
    using System.Data.SQLite;
    using System.Threading;

    public sealed partial class IconLogic : System.MarshalByRefObject
    {
        internal const char DBPathDelimiter = '/'; // Required by client because item_status.path is persisted to DB file

        [Flags]
        public enum TraitsFlags : uint
        {
            TRAIT_FLAG_COLLAB = (1 << 0),
            TRAIT_FLAG_CUSTOM_LINK = (1 << 1),
            TRAIT_FLAG_LOCK = (1 << 2)
        }

        private const char DBWildcardChar = '%'; // Required by client because item_status.path is persisted to DB file
        /// <summary>
        /// The ESCAPE character in descendentItemOfStatusCommand. It differs from the wildcard,
        /// which SQLite would otherwise no longer treat as one.
        /// </summary>
        private const char DBEscapeChar = '\\';
        private const string ItemStatusDB = "item_status.db"; // Required by client because item_status.path is persisted to DB file
        internal const string ItemStatusTableName =	"item_status"; // Required by client because item_status.path is persisted to DB file
        internal const string ItemStatusConfigurationTableName = "item_status_configuration"; // Required by client because item_status.path is persisted to DB file

        private const string CollabIconInstructions = "collab.ini";
        private const string CustomlinkIconInstructions = "customlink.ini";
        private const string FolderInstructionLocation = "desktop.ini";

        internal DataBaseVersion dbVersion;

        private bool isDisposed;

        internal SQLiteConnection sqlConnection;
        private SQLiteCommand lookupPathIconCommand;
        private SQLiteCommand lookupChangedIconsCommand;
        private SQLiteCommand lookupSysInfoCommand;
        private SQLiteCommand descendentItemOfStatusCommand;

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(IconLogic));

        internal string dbSysPath = "";

        private string syncRootSysPath = "";
        /// <summary>
        /// -1 makes the first sys info row always count as a change. Closing the database sets it
        /// back, so the root is read again when the file returns.
        /// </summary>
        private int syncDirVersion = -1;
        /// <summary>
        /// This is the highest item_status.last_updated already painted.
        /// </summary>
        private int paintVersion;

        internal IRefresher iconRefresher = new Refresher();
        internal IDirectory wrapDirectory = new SystemWrapper.IO.DirectoryWrap();
        internal IFile wrapFile = new SystemWrapper.IO.FileWrap();
        internal FileInfoFactory fileInfoFactory = new FileInfoFactory();
        internal FileSystemWatcher dbFileWatcher = new FileSystemWatcher();

        /// <summary>
        /// Callers take iconLogicLock first and sqlLock second (OnDBChanged and the Display*
        /// methods). Keeping this order avoids deadlock between the watcher thread and explorer
        /// queries.
        /// </summary>
        private object sqlLock = new object();
        private object iconLogicLock = new object();


        public IconLogic()
        {
            this.dbSysPath = this.GetDBSysPath();
            this.Init();
        }

        internal IconLogic(IFile wrapFile, IDirectory wrapDirectory, String dbSysPath, IRefresher refresher)
        {
            this.wrapFile = wrapFile;
            this.wrapDirectory = wrapDirectory;
            this.dbSysPath = dbSysPath;
            this.iconRefresher = refresher;

            this.Init();
            // This constructor loads the database state at once. The public constructor waits for
            // the first file event or for Refresh.
            this.OnDBChanged(this, null);
        }

        /*****
         * Init DBSQLite database, setup a file watcher to notify us of changes.
         */
        private void Init()
        {
            logger.Info("IconLogic initializing");

            // Events stay off while Path, Filter and the handlers are set, so no event fires on a
            // half-configured watcher.
            this.dbFileWatcher.EnableRaisingEvents = false;

            string path = Util.GetDirectoryName(this.dbSysPath);
            // FileSystemWatcher rejects a Path whose directory does not exist, so the directory is
            // created first.
            this.wrapDirectory.CreateDirectory(path);

            this.dbFileWatcher.Path = path;
            this.dbFileWatcher.Filter = System.IO.Path.GetFileName(this.dbSysPath);
            // Deletion uses the same handler, which sees the file missing and turns the icons off.
            this.dbFileWatcher.Changed += new FileSystemEventHandler(this.OnDBChanged);
            this.dbFileWatcher.Deleted += new FileSystemEventHandler(this.OnDBChanged);
            this.dbFileWatcher.EnableRaisingEvents = true;
        } //end - Init


        internal void GetAndCheckDBVersion()
        {
            SQLiteCommand versionCommand = this.sqlConnection.CreateCommand();
            versionCommand.CommandText = "PRAGMA user_version";
            using (var versionReader = versionCommand.ExecuteReader())
            {
                if (versionReader.Read())
                {
                    this.dbVersion = Int32toDataBaseVersion(versionReader.GetInt32(0));
                    if (this.dbVersion == DataBaseVersion.UNITIALIZED)
                    {
                        // A version value not defined in DataBaseVersion also maps to UNITIALIZED,
                        // so an unknown schema fails here as well. OnDBChanged catches this and
                        // unloads.
                        throw new DbVersionCheckFailure(String.Format("Database version found {0}", this.dbVersion));
                    }
                }
            }
        }

        internal void CheckDBTablesOK()
        {
            bool isItemStatusConfigTablePresent = this.DoesTableExist(ItemStatusConfigurationTableName);
            bool isItemStatusTablePresent = this.DoesTableExist(ItemStatusTableName);

            if (!isItemStatusTablePresent || !isItemStatusConfigTablePresent)
            {
                throw new DbTableCheckFailure(String.Format("Database missing tables.  Item_status table exists {0}, Item_status_configuration table exists {1}",
                                                            isItemStatusTablePresent,
                                                            isItemStatusConfigTablePresent));
            }
        }

        internal bool DoesTableExist(String tableName)
        {
            bool tableExists = false;

            SQLiteCommand lookupTableExistCommand = this.sqlConnection.CreateCommand();
            lookupTableExistCommand.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=@name;";
            lookupTableExistCommand.Parameters.Add(new SQLiteParameter("@name", tableName));
            using (SQLiteDataReader tableExistsReader = lookupTableExistCommand.ExecuteReader())
            {
                // A matching row in sqlite_master means the table exists; its contents are not
                // read.
                tableExists = tableExistsReader.HasRows;
            }

            return tableExists;
        }

        /********************************************************************
         * Connect to the item status database, lookup various sync related items.
         */
        internal void ConnectToDatabase()
        {
            logger.Debug("IconLogic ConnectToDatabase");
            lock (this.sqlLock)
            {
                // Open connection
                String connectionString = "URI=file:" + this.dbSysPath;
                this.sqlConnection = new SQLiteConnection(connectionString);
                this.sqlConnection.Open();

                this.GetAndCheckDBVersion();
                this.CheckDBTablesOK();

                // Setup Path lookup
                this.lookupPathIconCommand = this.sqlConnection.CreateCommand();
                // The prepared commands and their parameters are created once per connection and
                // shared. Parameter values are set and the command is run while sqlLock is held.
                this.lookupPathIconCommand.Parameters.Add(new SQLiteParameter("@path"));
                this.lookupPathIconCommand.CommandText = "SELECT item_status.lock_owner, item_status.status " +
                                                         "FROM item_status " +
                                                         "WHERE path = @path LIMIT 1";

                // system info lookup
                this.lookupSysInfoCommand = this.sqlConnection.CreateCommand();
                this.lookupSysInfoCommand.CommandText = "SELECT " +
                                                            "item_status_configuration.value, " +
                                                            "item_status_configuration.last_updated " +
                                                            "FROM item_status_configuration " +
                                                            "WHERE item_status_configuration.name == 'sync_root_sys_path'";

                // Setup changed icons lookup (to refresh based on updated sync state changes)
                this.lookupChangedIconsCommand = this.sqlConnection.CreateCommand();
                this.lookupChangedIconsCommand.Parameters.Add(new SQLiteParameter("@update_version"));
                this.lookupChangedIconsCommand.CommandText = "SELECT item_status.path, item_status.last_updated, item_status.status " +
                                                             "FROM item_status " +
                                                             "WHERE last_updated > @update_version";

                this.descendentItemOfStatusCommand = this.sqlConnection.CreateCommand();
                this.descendentItemOfStatusCommand.Parameters.Add(new SQLiteParameter("@match_string"));
                this.descendentItemOfStatusCommand.Parameters.Add(new SQLiteParameter("@status"));
                this.descendentItemOfStatusCommand.CommandText = "SELECT item_status.path " +
                                                                 "FROM item_status " +
                                                                 "WHERE item_status.path LIKE @match_string ESCAPE '" + DBEscapeChar + "' " +
                                                                 "AND item_status.status == @status" +
                                                                 " LIMIT 1";


                // Get the paint version
                SQLiteCommand lookupVersionCommand = this.sqlConnection.CreateCommand();
                // ifnull turns an empty table into 0 instead of NULL, which GetInt32 could not
                // read. Starting from the current maximum means rows already present at connect
                // are not refreshed one by one; only later changes are.
                lookupVersionCommand.CommandText = "SELECT ifnull(max(item_status.last_updated), 0) FROM item_status";
                logger.Debug("IconLogic finding highest value paint version");
                this.paintVersion = 0;
                using (SQLiteDataReader versionReader = lookupVersionCommand.ExecuteReader())
                {
                    if (versionReader.Read())
                    {
                        this.paintVersion = versionReader.GetInt32(0);
                    }
                }
                logger.Debug("IconLogic highest value paint version=" + this.paintVersion);
            }
            logger.Debug("IconLogic ConnectToDatabase complete");
        } //end - connectToDatabase


        /*****
         * Read the sys info from our database.
         * If our local value has changed, we clear ourselves out and refresh, then use the new info.
         *
         * Database must be locked before calling.
         */
        private void ReadSysInfo()
        {
            // Read the root path
            lock (this.sqlLock)
            {
                using (SQLiteDataReader sysInfoReader = this.lookupSysInfoCommand.ExecuteReader())
                {
                    if (sysInfoReader.Read())
                    {
                        String newSyncPath = sysInfoReader.GetString(0);
                        int newSyncDirVersion = sysInfoReader.GetInt32(1);
                        // syncDirVersion starts at -1, so the first read that finds a row always
                        // applies it. The old root is refreshed before the new one, so icons under
                        // a root that is no longer synced are repainted as well.
                        if (newSyncDirVersion != this.syncDirVersion)
                        {
                            String oldSyncPath = this.syncRootSysPath;
                            this.syncRootSysPath = newSyncPath;
                            this.syncDirVersion = newSyncDirVersion;

                            // An empty string means no root is known; there is nothing to refresh
                            // for it.
                            if (oldSyncPath != "")
                            {
                                logger.Debug("IconLogic refresh old path: " + oldSyncPath);
                                this.iconRefresher.RefreshExplorerForPathAndDescendents(oldSyncPath);
                            }
                            if (this.syncRootSysPath != "")
                            {
                                logger.Debug("IconLogic refresh new path: " + this.syncRootSysPath);
                                this.iconRefresher.RefreshExplorerForPathAndDescendents(this.syncRootSysPath);
                                this.iconRefresher.SetRoot(this.syncRootSysPath);
                            }
                        }
                    } //end, we read a value from the DB
                } //end -- reading SysInfo
            }
        } //end - ReadSysInfo


        /*******
         * Tell the explorer about the paths which have changed
         */
        private void UpdateChangedPaths()
        {
            lock (this.sqlLock)
            {
                logger.Debug("UpdateChangedPaths above paint:" + this.paintVersion);
                // Only rows with last_updated strictly greater than the last painted version are
                // returned.
                this.lookupChangedIconsCommand.Parameters["@update_version"].Value = this.paintVersion;
                using (SQLiteDataReader changedIconsReader = this.lookupChangedIconsCommand.ExecuteReader())
                {
                    while (changedIconsReader.Read())
                    {
                        // Convert to a sys path
                        String relativeSysPathForChangedIconPath = this.DBPathToRelativeSysPath(changedIconsReader.GetString(0));
                        String fullSysPathForChangedIconPath = this.RelativeSysPathToFullSysPath(relativeSysPathForChangedIconPath);

                        // A path that Path.Combine rejects is skipped and does not advance
                        // paintVersion, so the row comes back on later queries unless a newer row
                        // raises the version past it.
                        if (fullSysPathForChangedIconPath != null)
                        {
                            int updatedVersion = changedIconsReader.GetInt32(1);
                            logger.Debug( "updated path=" + relativeSysPathForChangedIconPath + ", version=" + updatedVersion );
                            ItemSyncStatus status = this.Int32toItemSyncStatus(changedIconsReader.GetInt32(2));
                            // Rows can come back in any order, so the highest last_updated seen is
                            // kept. The next query then returns only rows changed after it.
                            if (updatedVersion > this.paintVersion)
                            {
                                this.paintVersion = updatedVersion;
                            } //end, we got a high value

                            // Tell the explorer to update the icon.
                            if( ! OSUtil.OSUtil.IsBelraTec( null ))
                            {
                                logger.Debug("RefreshExplorerPathAndParents path=" + relativeSysPathForChangedIconPath + ", version=" + updatedVersion);
                                this.iconRefresher.RefreshExplorerPathAndParents(fullSysPathForChangedIconPath);
                            }
                            else
                            {
                                logger.Debug("RefreshExplorerPath path=" + relativeSysPathForChangedIconPath + ", version=" + updatedVersion);
                                this.iconRefresher.RefreshExplorerPath(fullSysPathForChangedIconPath);
                            }
                        }//end -- got a path.
                    } //end - checking each changed path
                } //end - Reding a changed path
            }
        } //end - updateChangedPaths


        /*****
         * Called when the database file is written to (or we request an update of our state).
         * Read the database information, update our local cache.
         */
        internal void OnDBChanged(Object source, FileSystemEventArgs e)
        {
            try
            {
                // Only one worker thread may run at a time.
                lock (this.iconLogicLock)
                {
                    // If the database file is gone, the connection is closed and the root cleared,
                    // so every lookup returns IGNORED until the file reappears.
                    if ( this.wrapFile.Exists( this.dbSysPath ) )
                    {
                        // Setup connection to DB
                        if (this.sqlConnection == null)
                        {
                            this.ConnectToDatabase();
                        }

                        // Read DB state
                        this.ReadSysInfo();
                        this.UpdateChangedPaths();
                    }
                    else
                    {
                        this.CloseDbAndTurnOffIcons();
                    }

                } //end - lock, handle one event at a time

            } //end - try
            catch (DbVersionCheckFailure dvcf)
            {
                logger.Info( "DB version mismatch, unloading. Exception info: " + dvcf.ToString() );
                // The connection is created before the version check, so a failed check in
                // ConnectToDatabase still leaves it set and leads to unloading.
                if( this.sqlConnection != null)
                {
                    this.AskToUnload();
                }
            }
            catch (DbTableCheckFailure dbTcf)
            {
                // Closing resets the connection to null, so the next file event reconnects and
                // rechecks the version and tables.
                logger.Info("DB missing tables, closing DB connection and disabling icons. Exception info: " + dbTcf.ToString());
                // Assume the upgrade is in progress, odds are the database is replaced in a bad state.  Wait for the next event.
                this.CloseDbAndTurnOffIcons();
            }
            catch (System.Threading.ThreadAbortException tae)
            {
                // Rethrown here to keep it out of the general handler below, which would unload.
                logger.Info("Thread aborted. Exception info: " + tae.ToString());
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure unloads, but only when a connection was ever made.
                logger.Info("Encountered an exception while processing a DB change, unloading. Exception info: " + ex.ToString());
                if (this.sqlConnection != null)
                {
                    this.AskToUnload();
                }
            }
        } //end - onDBChanged


        /*****
         * Ask the main thread to process all database events right now.
         * Should be called by unit tests after modifying the DB to force 
         * the iconLogi thread to update before the test continues, 
         * otherwise unit tests are racy.
         * For example:
         *  1) Write item_status.status (dbchanged event),
         *  2) read status (before the worker thread had handled the event) - will see the old value.
         */
        public void Refresh()
        {
            // Runs on the caller's thread and waits on iconLogicLock, so pending processing
            // finishes before this returns.
            this.OnDBChanged(this, null);
        }

        /*****
         * Ask the idle thread to die, unloading us
         */
        public void Close()
        {
            this.AskToUnload();
        }

        private void CloseDbAndTurnOffIcons()
        {
            lock (this.sqlLock)
            {
                // close existing connection
                if (this.sqlConnection != null)
                {
                    this.sqlConnection.Close();
                    this.sqlConnection = null;
                }
                this.syncRootSysPath = "";
                this.syncDirVersion = -1;
            }
        }

        /*****
         * Tell the client to unload and remove the icons that depend on this process.
         */
        private void AskToUnload()
        {
            // The watcher is stopped first, so no new change event starts while the object is
            // being torn down.
            if (this.dbFileWatcher != null)
            {
                this.dbFileWatcher.EnableRaisingEvents = false;
            }
            if (this.iconRefresher != null)
            {
                // run it in the main thread, to block here waiting for it to get called before
                // we are unloaded.
                this.iconRefresher.RefreshExplorerIconsSynchronously();
            }
            this.Dispose(true);
        } //end - AskToUnload


        private void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    // Free our listeners
                    this.CloseDbAndTurnOffIcons();
                    this.iconRefresher = null;
                }
                // The watcher is disposed whether or not disposing is set.
                this.dbFileWatcher.Dispose();

                // Force cleanup
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();

                // Once set, later Dispose calls do nothing.
                this.isDisposed = true;
            } //end - if we haven't been disposed yet
        } //end - dispose

        // C# compatibility
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        } //end - C# compatible dispose


        // Returns the item status DB path in the client's app data folder
        internal string GetDBSysPath()
        {
            return Path.Combine(OSUtil.OSUtil.GetClientAppDataFolder(), ItemStatusDB);
        } //end - GetDBSysPath

        /* 
         * return a path with which to search the database for items in this directory only.
         */
        private string SQLMatchDirectoryDescendents(string dbPath)
        {
            // An empty path is the sync root, and a bare "%" matches every row, so the root shows
            // pending while anything below it is pending.
            if (dbPath.Length <= 0)
            {
                return DBWildcardChar.ToString();
            }

            // The delimiter goes before the wildcard so a sibling with the same prefix is not
            // matched. For example, "docs" gives "docs/%", which matches "docs/x" but not
            // "docs2/x".
            return dbPath + DBPathDelimiter + DBWildcardChar;
        } //end - SQLMatchDirectoryDescendents

        private string RelativeSysPathToDBPath(string relativeSysPath)
        {
            // The database stores paths with '/', while system paths use the platform separator.
            return relativeSysPath.Replace(Path.DirectorySeparatorChar, DBPathDelimiter);
        } //end - RelativeSysPathToDBPath

        private string DBPathToRelativeSysPath(string dbPath)
        {
            return dbPath.Replace(DBPathDelimiter, Path.DirectorySeparatorChar);
        }


        /// <summary>
        /// A status value not defined in the enum is shown as SYNCED.
        /// </summary>
        private ItemSyncStatus Int32toItemSyncStatus(int val)
        {
            if (Enum.IsDefined(typeof(ItemSyncStatus), val))
            {
                return (ItemSyncStatus)val;
            }

            return ItemSyncStatus.SYNCED;
        }

        private DataBaseVersion Int32toDataBaseVersion(int val)
        {
            if (Enum.IsDefined(typeof(DataBaseVersion), val))
            {
                return (DataBaseVersion)val;
            }

            return DataBaseVersion.UNITIALIZED;
        }

        /// <summary>
        /// A lock owner value not defined in the enum is treated as NONE.
        /// </summary>
        private LockOwner Int32toLockOwner(int val)
        {
            if (Enum.IsDefined(typeof(LockOwner), val))
            {
                return (LockOwner)val;
            }

            return LockOwner.NONE;
        }

        // remove the sync root from the beginning of the full path
        private string GetRelativePath(string fullSysPath)
        {
            // Make sure we won't blank the relative path on 100% match (only if path is longer than just the sync root do we return a relative path of anything)
            if (fullSysPath.Length != this.syncRootSysPath.Length)
            {
                // The +1 skips the separator after the root. For example, root "C:\Sync" (7 chars)
                // and "C:\Sync\a\b.txt" give "a\b.txt". The caller must pass the root itself or a
                // path under it; a shorter path makes Substring throw.
                return fullSysPath.Substring(this.syncRootSysPath.Length + 1);
            }

            return "";
        }

        /*
         * slap the root on the front of the relative path.
         * return null and error if we encounter problems.
         * (Catch cases where the explorer doesn't set the path on top.)
         */
        private string RelativeSysPathToFullSysPath(string relativeSysPath)
        {
            try
            {
                return Path.Combine(this.syncRootSysPath, relativeSysPath);
            }
            catch (ArgumentException ae)
            {
                logger.Info("file path contains invalid characters: " + relativeSysPath + ". Exception info: " + ae.ToString());
                return null;
            }
        } //end - RelativeSysPathToFullSysPath

        private bool RelativeIsRoot(string relativePath)
        {
            return relativePath == "";
        }

        /*****
         * return the icon state based on the current status from the database.
         * 
         * If we haven't got a root path in our DB (very brief startup time), 
         * we fail back to the "ignored" state, so we don't mess around in the box tree.
         *
         * if the path doesn't exist in the database, it is treated as synced,
         * and a directory shows pending while any of its descendents are pending.
         */
        private DisplayIcon GetIconForPath(string fullPath)
        {
            logger.Debug("IconLogic lookup: " + fullPath);
            // This runs before the root check, but when no root is known its result is never used,
            // because IGNORED is returned first.
            String relativeSysPath = this.GetRelativePath(fullPath);
            String dbPath = this.RelativeSysPathToDBPath(relativeSysPath);

            ItemSyncStatus syncStatus = ItemSyncStatus.SYNCED;
            LockOwner lockOwner = LockOwner.NONE;

            // Get the SQLite lock.
            lock (this.sqlLock)
            {
                // Without a root path, we ignore everything.
                if (this.syncRootSysPath == "")
                {
                    return DisplayIcon.IGNORED;
                }
                else if (!this.RelativeIsRoot(dbPath))
                {
                    this.lookupPathIconCommand.Parameters["@path"].Value = dbPath;

                    using (SQLiteDataReader lookupPathIconReader = this.lookupPathIconCommand.ExecuteReader())
                    {
                        if (lookupPathIconReader.Read())
                        {
                            lockOwner  = this.Int32toLockOwner(lookupPathIconReader.GetInt32(0));
                            syncStatus = this.Int32toItemSyncStatus(lookupPathIconReader.GetInt32(1));
                        }
                        // Else: Not found
                    } //end, database reader
                }

                // Only an item that still looks SYNCED gets the descendant search; a row with any
                // other status keeps it. A directory with any PENDING descendant is shown as
                // PENDING, which is why parents are refreshed when a path changes.
                if (syncStatus == ItemSyncStatus.SYNCED &&
                    this.wrapDirectory.Exists(fullPath))
                {
                    // Fix Path To Escape Wildcard Characters
                    dbPath = dbPath.Replace( DBWildcardChar.ToString(), DBEscapeChar.ToString() + DBWildcardChar.ToString());

                    // Search for all paths where item status is not synced.
                    // If those are found, block to find them.
                    // Get search match string
                    this.descendentItemOfStatusCommand.Parameters["@match_string"].Value = this.SQLMatchDirectoryDescendents(dbPath);
                    this.descendentItemOfStatusCommand.Parameters["@status"].Value = ItemSyncStatus.PENDING;
                    using (SQLiteDataReader descendentItemOfStatusReader = this.descendentItemOfStatusCommand.ExecuteReader())
                    {
                        if (descendentItemOfStatusReader.Read())
                        {
                            syncStatus = ItemSyncStatus.PENDING;
                        }
                    }
                }

            }//end - got db lock

            DisplayIcon displayIcon = this.ConvertLockAndStatusToIcon(lockOwner, syncStatus);

            logger.Debug("IconLogic lookup: " + fullPath + " returning " + displayIcon);
            return displayIcon;
        }//end - getIconForPath


        /*
         * convert the db state to something the client understands about icons.
         */
        private DisplayIcon ConvertLockAndStatusToIcon( LockOwner lockOwner, ItemSyncStatus syncStatus)
        {
            // Status is checked before lock owner, so IGNORED, PENDING and PROBLEM take priority
            // over a lock.
            if (syncStatus == ItemSyncStatus.IGNORED)
            {
                return DisplayIcon.IGNORED;
            }
            else if (syncStatus == ItemSyncStatus.PENDING)
            {
                return DisplayIcon.PENDING;
            }
            else if (syncStatus == ItemSyncStatus.PROBLEM)
            {
                return DisplayIcon.PROBLEM;
            }
            else if (this.dbVersion >= DataBaseVersion.ALLOW_LOCK_OWNER && lockOwner == LockOwner.SELF)
            {
                return DisplayIcon.LOCKED;
            }
            else if (this.dbVersion >= DataBaseVersion.ALLOW_LOCK_OWNER && lockOwner == LockOwner.OTHER)
            {
                return DisplayIcon.LOCKED_BY_OTHER;
            }
            else
            {
                return DisplayIcon.SYNCED;
            }
        } //end - convertLockAndStatusToIcon

        // Returns true if item is synced or should be ignored.
        public bool DisplayItemSynced(String path)
        {
            lock (this.iconLogicLock)
            {
                // If IsItemSyncableMinimal returns false, no database lookup is made and the
                // result is false.
                return (this.IsItemSyncableMinimal(path) &&
                        this.GetIconForPath(path) == DisplayIcon.SYNCED);
            }
        }

        public bool DisplayItemPending(String path)
        {
            lock (this.iconLogicLock)
            {
                return (this.IsItemSyncableMinimal(path) &&
                         this.GetIconForPath(path) == DisplayIcon.PENDING);
            }
        }

        public bool DisplayItemLocked(String path)
        {
            lock (this.iconLogicLock)
            {
                return (this.IsItemSyncableMinimal(path) && 
                        this.GetIconForPath(path) == DisplayIcon.LOCKED);
            }
        }

        public bool DisplayItemLockedByOther(String path)
        {
            lock (this.iconLogicLock)
            {
                return ( this.IsItemSyncableMinimal(path) && 
                         this.GetIconForPath(path) == DisplayIcon.LOCKED_BY_OTHER);
            }
        }
        
        public bool DisplayItemProblem(String path)
        {
            lock (this.iconLogicLock)
            {
                return ( this.IsItemSyncableMinimal(path) && 
                         this.GetIconForPath(path) == DisplayIcon.PROBLEM);
            }
        }

    } //end - class IconLogic

} //end - namespace IconLogic
