/*
 * Sync states of an item; their numbers match DisplayIcon's first four.
 */
namespace IconLogic
{
    enum ItemSyncStatus
    {
        SYNCED = 0,
        PENDING = 1,
        PROBLEM = 2,
        IGNORED = 3
    }
}
