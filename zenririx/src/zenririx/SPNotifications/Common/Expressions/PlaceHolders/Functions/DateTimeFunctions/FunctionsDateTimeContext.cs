using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;

namespace zenririx.SPNotifications.Common.Expressions.PlaceHolders.Functions.DateTimeFunctions
{
    /// <summary>
    /// Common base for the date and time functions.
    /// </summary>
    public abstract class FunctionsDateTimeContext : FunctionV2PlaceHolderContext
    {
        /// <summary>
        /// The first argument as a date and time: a date is taken as it is, text is parsed
        /// (invariant culture, e.g. "2024-05-01T10:00:00Z"); nothing, empty text or text that is
        /// no date gives null.
        /// </summary>
        protected System.DateTime? GetDateTimeObject(object[] evaluatedArguments)
        {
            object argument = evaluatedArguments != null && evaluatedArguments.Length > 0 ? evaluatedArguments[0] : null;
            if (argument is System.DateTime)
            {
                return (System.DateTime)argument;
            }
            if (argument is System.DateTimeOffset)
            {
                return ((System.DateTimeOffset)argument).UtcDateTime;
            }
            System.DateTime parsed;
            if (argument is string && System.DateTime.TryParse((string)argument, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out parsed))
            {
                return parsed;
            }
            return null;
        }
    }
}
