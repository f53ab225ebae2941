/*
 * Bundles the retrievable configuration, logger and column data retriever provider that
 * GenericActionExecutingConfigRunner's constructor copies into its own members.
 */
using zenririx.CSOM.ColumnDataRetrievers;
using zenririx.SPApps.Common.ServerUtilities.Logger.ApplicationInsight;
using zenririx.SPNotifications.DataAccess.Entities;

namespace zenririx.SPNotifications.Common.TriggeringActions
{
    public class ActionExecutingConfigRunnerConfiguration
    {
	    public IRetrievableConfiguration RetrievableConfiguration { get; set; }
	    public ILogger Logger { get; set; }
	    public ColumnDataRetriversProvider ColumnDataRetriversProvider { get; set; }    
	}
}
