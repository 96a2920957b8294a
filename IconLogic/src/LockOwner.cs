/*
 * Who holds a lock on an item: nobody, this client, or another.
 */
namespace IconLogic
{
    enum LockOwner
    {
        NONE = 0,
        SELF = 1,
        OTHER = 2
    }
}
