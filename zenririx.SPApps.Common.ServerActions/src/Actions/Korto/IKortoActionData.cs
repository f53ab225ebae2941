/*
 * Declares the tenant URL and API key that implementing data carries.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.Korto
{
    public interface IKortoActionData
    {
        string KortoTenantUrl { get; set;}
        string ApiKey { get; set; }
    }
}
