using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.Common
{
    /// <summary>
    /// Null-safe checks on collections.
    /// </summary>
    public static class CollectionHelper
    {
        /// <summary>
        /// True when the collection is not null and holds at least one element.
        /// </summary>
        public static bool HasContent<T>(IEnumerable<T> collection)
        {
            return collection != null && collection.Any();
        }
    }
}
