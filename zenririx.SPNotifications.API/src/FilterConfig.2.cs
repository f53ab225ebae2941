/*
 * Adds MVC's HandleErrorAttribute to the global filter collection, so its error handling applies
 * to every MVC action.
 */
using System.Web.Mvc;

namespace zenririx.SPNotifications.API
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
