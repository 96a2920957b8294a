/*
 * Contract for sending Explorer refresh notifications for single paths, for a path and its
 * parents, or for the whole shell, relative to a root set with SetRoot.
 */
namespace IconLogic
{
    public interface IRefresher
    {
        void SetRoot(string root);
        void RefreshExplorerForPathAndDescendents(string path);
        void RefreshExplorerIconsSynchronously();
        bool RefreshExplorerPath(string path);
        void RefreshExplorerPathAndParents(string path);
    }
}
