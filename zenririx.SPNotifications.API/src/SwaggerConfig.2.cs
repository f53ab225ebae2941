/*
 * WebActivatorEx runs Register before the application starts; Register has an empty body, so it
 * configures nothing.
 */
using System.Web.Http;
using WebActivatorEx;
using zenririx.SPNotifications.API;
using Swashbuckle.Application;

[assembly: PreApplicationStartMethod(typeof(SwaggerConfig), "Register")]

namespace zenririx.SPNotifications.API
{
    public class SwaggerConfig
    {
        public static void Register()
        {
        }
    }
}
