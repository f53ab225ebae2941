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
    }
}
