/*
 * Adds no members; its Url is what IncludeListPermissions matches against.
 */
namespace zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration
{
    public class ListPermissionsConfiguration:SolutionElementConfiguration
    {
    }
}
