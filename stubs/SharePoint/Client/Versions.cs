// Stands in for the version fields SharePoint serves on a list item (Microsoft.SharePoint.Client ListItem.FieldValues),
// under the names part 007's TriggerringActionsFieldConstants reads them (part 004's triggered actions compare item
// versions by them): _UIVersionNumber (the version id: label x 512, 1.0 = 512), _UIVersionLabel (the label, as
// _UIVersionString) and _ModerationStatus (0, approved, unless the item stores another status).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.SharePoint.Client
{
    internal static class VersionFields
    {
        internal static void Add(Dictionary<string, object> values)
        {
            if (values.TryGetValue("_UIVersionString", out var label) && label is string text)
            {
                values["_UIVersionLabel"] = text;
                values["_UIVersionNumber"] = (int)(decimal.Parse(text, CultureInfo.InvariantCulture) * 512);
            }

            if (!values.TryGetValue("_ModerationStatus", out var status) || status == null)
            {
                values["_ModerationStatus"] = 0;
            }
            else if (!(status is int))
            {
                values["_ModerationStatus"] = Convert.ToInt32(status, CultureInfo.InvariantCulture);
            }
        }
    }
}
