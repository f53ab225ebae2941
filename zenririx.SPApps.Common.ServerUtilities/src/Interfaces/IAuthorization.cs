/*
 * Contract exposing a web URL and tenant id, plus a boolean request check.
 */
namespace zenririx.SPApps.Common.ServerUtilities.Interfaces
{
    public interface IAuthorization
    {
        string WebUrl { get; }
        string TenantId { get; }
        bool AuthorizeRequest();
    }
}
