// Namespaces that files import with a using directive while using nothing from them. Declaring
// them lets those directives resolve. Importer: Managers/NotificationsMailSender.cs.
namespace zenririx.SPNotifications.Common.Extensions
{
}

namespace zenririx.SPNotifications.Common.Helpers
{
}
