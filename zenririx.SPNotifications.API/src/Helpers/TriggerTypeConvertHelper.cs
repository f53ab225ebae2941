using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;
using System.Collections.Generic;
using System.Linq;

namespace zenririx.SPNotifications.API.Helpers
{
    /// <summary>
    /// Helper class for converting <seealso cref="TriggerType"/> to display string.
    /// </summary>
    internal class TriggerTypeConvertHelper
    {
        /// <summary>
        /// Dictionary with display names for <seealso cref="TriggerType"/> values.
        /// </summary>
        private static readonly Dictionary<TriggerType, string> _displayNames = new Dictionary<TriggerType, string>
        {
            { TriggerType.ItemAdded, "Item Added" },
            { TriggerType.ItemUpdated, "Item Updated" },
            { TriggerType.FolderAdded, "Folder Added" },
            { TriggerType.HTTPRequest, "HTTP Request" }
        };

        /// <summary>
        /// Converts given <seealso cref="TriggerType"/> object to display string.
        /// </summary>
        /// <param name="trigger">Trigger flags.</param>
        /// <returns>Display names of the set flags joined with " &amp; ", or "None" if no flag is set.</returns>
        public static string ConvertToDisplayString(TriggerType trigger)
        {
            // An empty flag set gets an explicit "None" label instead of going through the join
            // below.
            if (trigger == TriggerType.None)
            {
                return "None";
            }

            // Combined flags such as ItemAdded | ItemUpdated give "Item Added & Item Updated". Set
            // flags with no entry in _displayNames add no text.
            IEnumerable<string> displayNames = _displayNames.Where(kvp => trigger.HasFlag(kvp.Key)).Select(kvp => kvp.Value);
            return string.Join(" & ", displayNames);
        }
    }
}
