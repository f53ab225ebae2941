// Namespaces that files import with a using directive while using nothing from them. Declaring
// them lets those directives resolve. Importers: zenririx/SPNotifications/WebJob/Functions.cs (this
// part) and 003 zenririx/SPNotifications/SAWebJob/Functions.cs.
namespace zenririx.SPNotifications.WebJob.Common
{
}
