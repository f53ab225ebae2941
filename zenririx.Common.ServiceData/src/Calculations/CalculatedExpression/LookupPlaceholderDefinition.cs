/*
 * A lookup placeholder that points at a list and a web. Besides the base setup, its constructor
 * sets ListId and WebUrl to empty strings rather than null and clears the three flags, while WebId
 * stays Guid.Empty.
 */
using System;

namespace zenririx.Common.ServiceData.Calculations.CalculatedExpression
{
    public class LookupPlaceholderDefinition : ExecutablePlaceHolderDefinition
    {

        public LookupPlaceholderDefinition(string displayName) : base(displayName)
        {
            ListId = string.Empty;
            WebUrl = string.Empty;
            IsDataConnector = false;
            IsDependentLookup = false;
            ExcludeSourceListFields = false;
        }

        /// <summary>
        /// Kept as a string, unlike WebId, and empty until assigned.
        /// </summary>
        public string ListId { get; set; }
        public Guid WebId { get; set; }
        public string WebUrl { get; set; }
        public bool IsDataConnector { get; set; }
        public bool IsDependentLookup { get; set; }
        public bool ExcludeSourceListFields { get; set; }
    }
}
