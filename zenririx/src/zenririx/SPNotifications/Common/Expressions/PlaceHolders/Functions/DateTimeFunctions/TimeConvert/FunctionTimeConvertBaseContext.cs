/*
 * Shared evaluation for time-zone conversions: it reads the first argument as a date, lets a
 * subclass queue a conversion against the web's regional settings, then executes the query and
 * returns the converted value.
 */
using Microsoft.SharePoint.Client;
using zenririx.SPApps.Common.ServerExpressions;

namespace zenririx.SPNotifications.Common.Expressions.PlaceHolders.Functions.DateTimeFunctions.TimeConvert
{
    public abstract class FunctionTimeConvertBaseContext : FunctionsDateTimeContext
    {
        protected override object EvaluateFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            System.DateTime? dateTimeObject = GetDateTimeObject(evaluatedArguments);

            var regionalSettings = ClientContext.Web.RegionalSettings;

            ClientResult<System.DateTime> convertedTime = ConvertFunction(regionalSettings, dateTimeObject);

            // Runs even when no conversion was queued; a null result then makes the method return
            // null.
            ClientContext.ExecuteQuery();

            if (convertedTime == null)
            {
                return null;
            }

            return convertedTime.Value;
        }

        protected abstract ClientResult<System.DateTime> ConvertFunction(RegionalSettings regionalSettings,
            System.DateTime? dateTimeObject);
    }
}
