namespace IconLogic
{
    public sealed partial class IconLogic
    {
        /// <summary>
        /// True when the path is the current sync root or lies under it. With no root known yet,
        /// nothing is syncable.
        /// </summary>
        private bool IsItemSyncableMinimal(string path)
        {
            return OSUtil.OSUtil.IsItemSyncableMinimal(path, this.syncRootSysPath, logger.Info);
        }
    }
}
