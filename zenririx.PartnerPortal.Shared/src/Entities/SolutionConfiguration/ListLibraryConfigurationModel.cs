/*
 * Adds no members; these are the ListsLibraries entries, walked after case files.
 */
namespace zenririx.PartnerPortal.Shared.Entities.SolutionConfiguration
{
    public class ListLibraryConfigurationModel : ListConfiguration
    {
    }
}
