namespace zenririx.SPNotifications.Common.TriggeringActions
{
    /// <summary>
    /// What part 004's ExecutionsManager calls on the versions map.
    /// </summary>
    public partial class VersionChangesMap
    {
        /// <summary>
        /// Adds the item's changes only when the item has none yet; false when it already had an entry.
        /// </summary>
        public bool TryAdd(int itemId, ItemVersionChanges changes)
        {
            if (ContainsKey(itemId))
            {
                return false;
            }

            Add(itemId, changes);
            return true;
        }
    }
}
