using System.Collections;

namespace zenririx.PartnerPortal.Connectors.Helpers
{
    /// <summary>
    /// Checks on values the actions read from their settings.
    /// </summary>
    public static class ObjectUtility
    {
        /// <summary>True when the list is not null and holds at least one element.</summary>
        public static bool IsListNotEmpty(IList list)
        {
            return list != null && list.Count > 0;
        }
    }
}
