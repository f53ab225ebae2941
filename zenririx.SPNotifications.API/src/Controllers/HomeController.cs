/*
 * Serves the landing page. Unless the azure:AutomaticMigrationDisabled app setting is exactly "1",
 * it first opens a UnitOfWork and runs a connector settings lookup whose result is discarded, so
 * the data store is touched before the view is returned.
 */
using System;
using System.Configuration;
using System.Web.Mvc;
using zenririx.Common.SPAccessProvider;
using zenririx.SPNotifications.API.Services;
using zenririx.SPNotifications.DataAccess;
using zenririx.SPNotifications.DataAccess.Connector;
using zenririx.SPNotifications.WebJob.Conectors;

namespace zenririx.SPNotifications.API.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            if (ConfigurationManager.AppSettings["azure:AutomaticMigrationDisabled"] != "1")
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    unitOfWork.ConnectorSettings.GetByTenantId(Guid.Empty);
                }
            }

            return View();
        }
    }
}
