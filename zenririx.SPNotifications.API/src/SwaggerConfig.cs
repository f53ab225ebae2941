using WebActivatorEx;
using zenririx.SPNotifications.API;

[assembly: PreApplicationStartMethod(typeof(SwaggerConfig), "Register")]

namespace zenririx.SPNotifications.API
{
    /// <summary>
    /// Defines the <see cref="SwaggerConfig" />
    /// </summary>
    public class SwaggerConfig
    {
        /// <summary>
        /// The Register
        /// </summary>
        public static void Register()
        {
        }
    }
}
