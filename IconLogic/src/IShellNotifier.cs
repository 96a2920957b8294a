/*
 * Sends shell change notices for one path with caller flags, or for everything.
 */
namespace IconLogic
{
    public interface IShellNotifier
    {
        void NotifyAll(bool synchronously);
        void NotifyItem(uint uFlags, string path);
    }
}
