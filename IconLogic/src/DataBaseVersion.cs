/*
 * Named database version levels, numbered upward from UNITIALIZED at zero.
 */
namespace IconLogic
{
    enum DataBaseVersion
    {
        UNITIALIZED        = 0,
        SYNC_BASE_VERSION  = 1,
        ALLOW_LOCK_OWNER   = 2
    }
}
