/*
 * Icon states to display; values 0 to 3 share their numbers with ItemSyncStatus, and two more
 * cover locks.
 */
namespace IconLogic
{
    enum DisplayIcon
    {
        SYNCED = 0,
        PENDING = 1,
        PROBLEM = 2,
        IGNORED = 3,
        LOCKED = 4,
        LOCKED_BY_OTHER = 5
    };
}
