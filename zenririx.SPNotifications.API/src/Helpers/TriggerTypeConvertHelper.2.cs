/*
 * Turns a TriggerType value, possibly a combination of flags, into readable text for display.
 */
using System.Collections.Generic;
using System.Linq;
using zenririx.Common.ServiceData.TriggeringActions.TriggeredActions;

namespace zenririx.SPNotifications.API.Helpers
{
    internal class TriggerTypeConvertHelper
    {
        private static readonly Dictionary<TriggerType, string> _displayNames =
            new Dictionary<TriggerType, string>()
        {
            { TriggerType.ItemAdded,  "Item Added" },
            { TriggerType.ItemUpdated,  "Item Updated" },
            { TriggerType.FolderAdded,  "Folder Added" },
            { TriggerType.HttpRequest, "HTTP Request" }
        };

        public static string ConvertToDisplayString(TriggerType trigger)
        {
            if (trigger == TriggerType.Undefined)
            {
                return "None";
            }
            // Every dictionary key whose flags are all set in the trigger adds its label, and the
            // labels are joined with " & ". For example, ItemAdded combined with HttpRequest gives
            // "Item Added & HTTP Request". If no listed flag matches, the result is an empty
            // string.
            var triggerTypes = _displayNames
                .Where(kvp => trigger.HasFlag(kvp.Key))
                .Select(kvp => kvp.Value);

            return string.Join(" & ", triggerTypes);
        }
    }
}
