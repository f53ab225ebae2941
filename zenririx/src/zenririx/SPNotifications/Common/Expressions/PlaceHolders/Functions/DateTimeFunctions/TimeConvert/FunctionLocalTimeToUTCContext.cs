/*
 * Converts a date and time from the web's regional time zone to UTC. The conversion is queued on
 * the server's time zone object as a ClientResult, and the base class executes the query and
 * unwraps the value.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;

namespace zenririx.SPNotifications.Common.Expressions.PlaceHolders.Functions.DateTimeFunctions.TimeConvert
{
    [PlaceHolderContextDefinition("LocalTimeToUTC('DateTime object or string')", Key = "[[@Functions.LocalTimeToUTC('DateTime object or string')]]",
        ParentContext = typeof(FunctionsPlaceHolderContext), AcceleratorsToUseIn = zenririx.Common.ServiceData.Calculations.CalculatedExpression.ExpressionAcceleratorType.All)]
    public class FunctionLocalTimeToUTCContext : FunctionTimeConvertBaseContext
    {
        /// <summary>
        /// Returns null when no date could be read from the argument, so the base class returns
        /// null instead of a value.
        /// </summary>
        protected override ClientResult<System.DateTime> ConvertFunction(RegionalSettings regionalSettings, System.DateTime? dateTimeObject)
        {
            if (!dateTimeObject.HasValue)
            {
                return null;
            }

            return regionalSettings.TimeZone.LocalTimeToUTC(dateTimeObject.Value);
        }
    }
}
