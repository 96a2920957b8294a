/*
 * These tests run IconLogic against a real SQLite item_status.db, built in a fresh temporary
 * folder from the schema script copied beside the tests. A RecordingRefresher stands in for
 * Explorer repainting and records every request. Each test writes configuration and rows through
 * ItemStatusDb before or after calling Open. It then uses Shown to check which of IconLogic's five
 * Display predicates hold for a path, and which repaint calls were recorded. Refresh is called
 * explicitly whenever the database changes after Open, so IconLogic rereads it.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using global::IconLogic;
using SystemWrapper.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Records what IconLogic asks Explorer to repaint.
    /// </summary>
    class RecordingRefresher : IRefresher
    {
        /// <summary>
        /// Each call is stored as a prefixed string, so a test can compare both the kind and the
        /// order of calls with one list equality.
        /// </summary>
        public readonly List<string> Calls = new List<string>();

        public void SetRoot(string root) { Calls.Add("root " + root); }
        public void RefreshExplorerForPathAndDescendents(string path) { Calls.Add("tree " + path); }
        public void RefreshExplorerIconsSynchronously() { Calls.Add("all"); }
        public bool RefreshExplorerPath(string path) { Calls.Add("path " + path); return true; }
        public void RefreshExplorerPathAndParents(string path) { Calls.Add("parents " + path); }
    }

    /// <summary>
    /// An item_status.db made from IconLogic's schema, with its sync root folder beside it.
    /// </summary>
    sealed class ItemStatusDb : IDisposable
    {
        /// <summary>
        /// A new Guid per instance gives every test its own folder, database and root, so tests
        /// never see one another's rows.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "item-status-" + Guid.NewGuid().ToString("N"));
        public readonly string Root;
        public readonly string DbPath;
        public readonly RecordingRefresher Refresher = new RecordingRefresher();
        /// <summary>
        /// This is kept so that Dispose can dispose the IconLogic before the folder holding its
        /// database is deleted.
        /// </summary>
        global::IconLogic.IconLogic logic;

        /// <summary>
        /// With schema false the database starts without tables, which
        /// MissingTablesCloseUntilTheNextChange needs. The root folder is created in either case.
        /// </summary>
        public ItemStatusDb(bool schema = true)
        {
            Root = Path.Combine(Folder, "root");
            DbPath = Path.Combine(Folder, "item_status.db");
            Directory.CreateDirectory(Root);
            if (schema)
            {
                CreateTables();
            }
        }

        /// <summary>
        /// Runs IconLogic's schema, copied beside the tests.
        /// </summary>
        public void CreateTables()
        {
            // This reads item_status.sql from the test assembly's base directory, so the script
            // must be copied to the build output.
            Exec(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "item_status.sql")));
        }

        public void Exec(string sql, params object[] values)
        {
            // Each call opens and closes its own connection, and ExecuteNonQuery autocommits.
            // Every write is therefore finished before IconLogic's next Refresh reads the file.
            using (var connection = new SQLiteConnection("URI=file:" + DbPath))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Values bind by position: the first value is @0, the second @1. For
                        // example, Row binds path, status, lock owner and last_updated to @0
                        // through @3.
                        command.Parameters.Add(new SQLiteParameter("@" + i, values[i]));
                    }
                    command.ExecuteNonQuery();
                }
            }
        }

        public void SetRoot(string root)
        {
            Exec("INSERT OR REPLACE INTO item_status_configuration (name, value, last_updated) VALUES ('sync_root_sys_path', @0, 1)", root);
        }

        /// <summary>
        /// Paths are stored relative to the root with '/' separators, for example
        /// "docs/deep/a.txt". Full turns them into the absolute paths that the Display predicates
        /// are given.
        /// </summary>
        public void Row(string path, int status, int lockOwner, int lastUpdated)
        {
            Exec("INSERT OR REPLACE INTO item_status (path, status, lock_owner, last_updated) VALUES (@0, @1, @2, @3)", path, status, lockOwner, lastUpdated);
        }

        public global::IconLogic.IconLogic Open()
        {
            logic = new global::IconLogic.IconLogic(new FileWrap(), new DirectoryWrap(), DbPath, Refresher);
            return logic;
        }

        public string Full(string relative)
        {
            // For example, Full("docs/deep") gives Root, then "docs", then "deep", joined with the
            // platform separator.
            return Path.Combine(Root, relative.Replace('/', Path.DirectorySeparatorChar));
        }

        public void Dispose()
        {
            // This is null when a test never called Open.
            if (logic != null)
            {
                logic.Dispose();
            }
            Directory.Delete(Folder, true);
        }
    }

    public class IconLogicTests
    {
        /// <summary>
        /// All five predicates are checked rather than stopping at the first true one, so a path
        /// claimed by two icons shows up as, for example, "pending,locked". An empty string means
        /// no icon at all.
        /// </summary>
        static string Shown(global::IconLogic.IconLogic logic, string path)
        {
            var shown = new List<string>();
            if (logic.DisplayItemSynced(path)) shown.Add("synced");
            if (logic.DisplayItemPending(path)) shown.Add("pending");
            if (logic.DisplayItemProblem(path)) shown.Add("problem");
            if (logic.DisplayItemLocked(path)) shown.Add("locked");
            if (logic.DisplayItemLockedByOther(path)) shown.Add("locked by other");
            return string.Join(",", shown);
        }

        [Fact]
        public void EachRowShowsItsState()
        {
            using (var db = new ItemStatusDb())
            {
                db.SetRoot(db.Root);
                // The rows give each status and lock_owner value its own file, and the assertions
                // below give the icon each one is expected to show.
                db.Row("synced.txt", 0, 0, 1);
                db.Row("pending.txt", 1, 0, 2);
                db.Row("problem.txt", 2, 0, 3);
                db.Row("ignored.txt", 3, 0, 4);
                db.Row("mine.txt", 0, 1, 5);
                db.Row("theirs.txt", 0, 2, 6);
                db.Row("pending-and-locked.txt", 1, 2, 7);
                var logic = db.Open();

                Assert.Equal("synced", Shown(logic, db.Full("synced.txt")));
                // A path under the root with no row is expected to show as synced.
                Assert.Equal("synced", Shown(logic, db.Full("not-in-db.txt")));
                Assert.Equal("pending", Shown(logic, db.Full("pending.txt")));
                Assert.Equal("problem", Shown(logic, db.Full("problem.txt")));
                Assert.Equal("", Shown(logic, db.Full("ignored.txt")));
                Assert.Equal("locked", Shown(logic, db.Full("mine.txt")));
                Assert.Equal("locked by other", Shown(logic, db.Full("theirs.txt")));
                // Status 1 together with lock_owner 2 shows only pending, so the pending state is
                // expected to hide the lock.
                Assert.Equal("pending", Shown(logic, db.Full("pending-and-locked.txt")));
            }
        }

        [Fact]
        public void LocksAreNotShownOnVersion1()
        {
            using (var db = new ItemStatusDb())
            {
                // With user_version 1, lock_owner is expected to be ignored, and both locked rows
                // show plain synced.
                db.Exec("PRAGMA user_version = 1");
                db.SetRoot(db.Root);
                db.Row("mine.txt", 0, 1, 1);
                db.Row("theirs.txt", 0, 2, 2);
                var logic = db.Open();

                Assert.Equal("synced", Shown(logic, db.Full("mine.txt")));
                Assert.Equal("synced", Shown(logic, db.Full("theirs.txt")));
            }
        }

        [Fact]
        public void FolderIsPendingWhileADescendantIs()
        {
            using (var db = new ItemStatusDb())
            {
                db.SetRoot(db.Root);
                Directory.CreateDirectory(db.Full("docs/deep"));
                Directory.CreateDirectory(db.Full("docs2"));
                // "50%" and "50x" differ only where a LIKE pattern would read '%' as a wildcard. A
                // prefix match on "50%/" written as LIKE would wrongly catch the "50x/b.txt" row.
                Directory.CreateDirectory(db.Full("50%"));
                db.Row("docs/deep/a.txt", 1, 0, 1);
                db.Row("50x/b.txt", 1, 0, 2);
                var logic = db.Open();

                Assert.Equal("pending", Shown(logic, db.Full("docs")));
                Assert.Equal("pending", Shown(logic, db.Full("docs/deep")));
                // The root itself is expected to show pending, because a pending row lies two
                // folders below it.
                Assert.Equal("pending", Shown(logic, db.Root));
                // "docs2" has no rows below it, so it is expected to show synced even though its
                // name starts with "docs".
                Assert.Equal("synced", Shown(logic, db.Full("docs2")));
                // A '%' in a folder's name is no wildcard.
                Assert.Equal("synced", Shown(logic, db.Full("50%")));
            }
        }

        [Fact]
        public void NothingIsShownOutsideTheRootOrWithoutOne()
        {
            using (var db = new ItemStatusDb())
            {
                // Rows exist but no sync root is configured, so nothing is expected to show.
                db.Row("a.txt", 0, 0, 1);
                var logic = db.Open();
                Assert.Equal("", Shown(logic, db.Full("a.txt")));

                db.SetRoot(db.Root);
                // The root written after Open takes effect only once Refresh rereads the
                // configuration.
                logic.Refresh();
                Assert.Equal("synced", Shown(logic, db.Full("a.txt")));
                // Root + "2" shares the root as a string prefix but is a sibling folder, so it is
                // expected to count as outside.
                Assert.Equal("", Shown(logic, db.Root + "2" + Path.DirectorySeparatorChar + "a.txt"));
                Assert.Equal("", Shown(logic, db.Folder));
            }
        }

        [Fact]
        public void ARowChangedAfterConnectingIsRepaintedOnce()
        {
            using (var db = new ItemStatusDb())
            {
                db.SetRoot(db.Root);
                db.Row("old.txt", 0, 0, 1);
                var logic = db.Open();
                // Opening is expected to record exactly two calls, in this order: a repaint of the
                // whole root tree, then the root being set.
                Assert.Equal(new[] { "tree " + db.Root, "root " + db.Root }, db.Refresher.Calls);

                db.Row("dir/new.txt", 1, 0, 2);
                logic.Refresh();
                // The second Refresh finds no further change, so it must add no call. Skip(2)
                // drops the two calls made by Open.
                logic.Refresh();

                Assert.Equal(new[] { "parents " + db.Full("dir/new.txt") }, db.Refresher.Calls.Skip(2));
            }
        }

        [Fact]
        public void RemovingTheDatabaseTurnsTheIconsOffUntilItReturns()
        {
            using (var db = new ItemStatusDb())
            {
                db.SetRoot(db.Root);
                db.Row("a.txt", 2, 0, 1);
                var logic = db.Open();
                Assert.Equal("problem", Shown(logic, db.Full("a.txt")));

                File.Delete(db.DbPath);
                // After the file is gone, both the item and the root are expected to show nothing.
                logic.Refresh();

                Assert.Equal("", Shown(logic, db.Full("a.txt")));
                Assert.Equal("", Shown(logic, db.Root));

                db.CreateTables();
                db.SetRoot(db.Root);
                db.Row("a.txt", 2, 0, 1);
                // Recreating the tables, root and row, then calling Refresh, is expected to bring
                // the icon back on the same IconLogic instance.
                logic.Refresh();

                Assert.Equal("problem", Shown(logic, db.Full("a.txt")));
            }
        }

        [Fact]
        public void AnUnknownVersionUnloads()
        {
            using (var db = new ItemStatusDb())
            {
                db.Exec("PRAGMA user_version = 7");
                db.SetRoot(db.Root);
                var logic = db.Open();

                // An unknown user_version is expected to cause a single repaint of all icons, and
                // none of the tree or root calls.
                Assert.Equal(new[] { "all" }, db.Refresher.Calls);
                Assert.Equal("", Shown(logic, db.Full("a.txt")));
                // This checks that the database watcher is switched off, so the unloaded state is
                // expected to last.
                Assert.False(logic.dbFileWatcher.EnableRaisingEvents);
            }
        }

        [Fact]
        public void MissingTablesCloseUntilTheNextChange()
        {
            using (var db = new ItemStatusDb(schema: false))
            {
                // A recognized version with no tables is expected to leave no open connection and
                // to request no repaint.
                db.Exec("PRAGMA user_version = 2");
                var logic = db.Open();
                Assert.Null(logic.sqlConnection);
                Assert.Empty(db.Refresher.Calls);

                db.CreateTables();
                db.SetRoot(db.Root);
                db.Row("a.txt", 1, 0, 1);
                logic.Refresh();

                // Once the tables exist, one Refresh is expected to load them without reopening
                // IconLogic.
                Assert.Equal("pending", Shown(logic, db.Full("a.txt")));
            }
        }
    }
}
