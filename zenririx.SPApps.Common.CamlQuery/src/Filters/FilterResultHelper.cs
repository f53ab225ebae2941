/*
 * True only for a non-null list with at least one element, so null counts as empty.
 */
using System.Collections.Generic;

namespace zenririx.SPApps.Common.CamlQuery.Filters
{
    internal static class FilterResultHelper
    {
        public static bool Any<T>(List<T> filterResult)
        {
            return filterResult != null && filterResult.Count > 0;
        }
    }
}
