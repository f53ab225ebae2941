using System.Collections.Generic;
using zenririx.SPNotifications.Common.TriggeringActions;

namespace zenririx.SPApps.Common.ServerUtilities.Extensions
{
    /// <summary>
    /// Reads a list item's loaded field values (ListItemVersionHandler).
    /// </summary>
    public static class ListItemFieldValuesExtensions
    {
        /// <summary>
        /// The item's version label ("1.0"), or an empty string when it was not loaded.
        /// </summary>
        public static string GetVersionValue(this IDictionary<string, object> fieldValues)
        {
            object label;
            return fieldValues.TryGetValue(TriggerringActionsFieldConstants.FIELD_UIVersionLabel, out label) && label != null
                ? label.ToString()
                : string.Empty;
        }
    }
}
