using System.Web;
using System.Web.Mvc;

namespace zenririx.SPNotifications.API
{
    /// <summary>
    /// Defines the <see cref="FilterConfig" />
    /// </summary>
    public class FilterConfig
    {
        /// <summary>
        /// The RegisterGlobalFilters
        /// </summary>
        /// <param name="filters">The filters<see cref="GlobalFilterCollection"/></param>
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            // Applies to every MVC controller, so unhandled action exceptions render the Error
            // view when custom errors are enabled.
            filters.Add(new HandleErrorAttribute());
        }
    }
}
