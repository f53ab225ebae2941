/*
 * Access details for a solution service: its string id, name and description, a login name and
 * password, and separate URLs for creating, modifying and deleting the service.
 */
namespace zenririx.Common.ServiceData.SolutionManagement;

public class SolutionServiceAccessInfo
{
    public string ServiceId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string LoginName { get; set; }
    public string Password { get; set; }
    public string CreateServiceUrl { get; set; }
    public string ModifyServiceUrl { get; set; }
    public string DeleteServiceUrl { get; set; }
}
