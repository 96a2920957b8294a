/*
 * Batches Explorer refresh requests: each path is queued once in a sorted list, the first entry
 * starts a one-shot timer, and when it fires the list is swapped out under refreshLock and each
 * path goes to the notifier as a single-item update. Requests arriving after the swap start a new
 * batch and timer. Whole-shell refreshes bypass the queue.
 */
using System;
using System.Collections;
using System.Timers;
using log4net;

namespace IconLogic
{
    public class Refresher : IRefresher
    {
        internal ArrayList refreshList;
        /// <summary>
        /// Guards refreshList, which RefreshElapsed replaces, so every thread locks the same object.
        /// </summary>
        readonly object refreshLock = new object();
        internal IShellNotifier notifier;
        string syncDirSysPath = "";
        /// <summary>
        /// Window in milliseconds during which requests gather before one batch is sent.
        /// </summary>
        int refreshDelayInMS = 200;

        const int SHCNF_IDLIST = 0;   // SHChangeNotify treats this as a PIDL.  
        const int SHCNF_PATHW = 5;    // SHChangeNotify treats this as a Unicode path.  
        const int SHCNF_UPDATEDIR = 4096;
        const int SHCNF_FLUSHNOWAIT = 12288;
        const int SHCNF_NOTIFYRECURSIVE = 65536;

        public Refresher()
        {
            this.refreshList = new ArrayList();
            this.notifier = new ShellNotifier();
        }

        /// <summary>
        /// A null root is ignored and the previous root kept.
        /// </summary>
        public void SetRoot(string newSyncDirSysPath)
        {
            if (newSyncDirSysPath != null)
            {
                syncDirSysPath = newSyncDirSysPath;
            }
        }


        bool IsSyncRunning() {
            return syncDirSysPath.Length > 0;
        }

        

        /// <summary>
        /// Queues the path and then its parents, stopping once a path was already queued or the
        /// path just queued is shorter than the root; with root C:\Sync, C:\Sync\a\b queues
        /// C:\Sync\a\b, C:\Sync\a, C:\Sync and C:. Does nothing until a root is set.
        /// </summary>
        public void RefreshExplorerPathAndParents(string sysPath) {
            if (IsSyncRunning()) {
                while (RefreshExplorerPath(sysPath) && sysPath.Length >= syncDirSysPath.Length)
                {
                    sysPath = Util.GetDirectoryName(sysPath);
                }
            }
        }

        /// <summary>
        /// Returns false when the path is already queued and true when it is added; only the step
        /// from empty to one entry starts a timer, so each batch has one timer.
        /// </summary>
        public bool RefreshExplorerPath(string sysPath)
        {
            lock (refreshLock)
            {
                if (refreshList.BinarySearch(sysPath) >= 0)
                {
                    return false;
                }

                Util.AddToSortedList(sysPath, refreshList);
           
                if (refreshList.Count == 1)
                {
                    System.Timers.Timer timer = new System.Timers.Timer(this.refreshDelayInMS);
                    timer.Elapsed += RefreshElapsed;
                    timer.AutoReset = false;
                    timer.Enabled = true;
                }
            }
            return true;
        }

        private void RefreshElapsed(object sender, ElapsedEventArgs e)
        {
            ArrayList list;
            lock (refreshLock)
            {
                list = refreshList;
                refreshList = new ArrayList();
            }
            foreach (string sysPath in list)
            {
                this.RefreshExplorerForSinglePath(sysPath);
            }
        }

        private void RefreshExplorerForSinglePath(string sysPath)
        {
            notifier.NotifyItem(SHCNF_PATHW | SHCNF_FLUSHNOWAIT, sysPath);
        }

        public void RefreshExplorerIconsSynchronously()
        {
            notifier.NotifyAll(true);
        }

        public void RefreshExplorerForPathAndDescendents(string sysPath)
        {
            notifier.NotifyAll(false);
        }
    }
    
}
