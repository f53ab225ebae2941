/*
 * A node in a placeholder tree: each definition has a display name and a list of child
 * definitions, plus a group, a sort order, arbitrary data and an enabled flag.
 */
using System.Collections.Generic;

namespace zenririx.Common.ServiceData.Calculations.CalculatedExpression
{
    public class PlaceholderDefinition
    {
        public PlaceholderDefinition(string displayName)
        {
            DisplayName = displayName;
            // Children start as an empty list, not null, so callers can add to it directly.
            PlaceHolders = new List<PlaceholderDefinition>();
            // Uses the runtime type, so new LookupPlaceholderDefinition("x") gets the TypeName
            // "LookupPlaceholderDefinition", not "PlaceholderDefinition".
            TypeName = this.GetType().Name;
        }

        public string DisplayName { get; set; }
        public bool ExpandedByDefault { get; set; }
        public List<PlaceholderDefinition> PlaceHolders { get; set; }
        public string TypeName { get; set; }
        public PlaceholderGroup Group { get; set; }
        public object Data { get; set; }
        public int SortOrder { get; set; }
        /// <summary>
        /// Offered to the user unless switched off.
        /// </summary>
        public bool Enabled { get; set; } = true;
    }
}
