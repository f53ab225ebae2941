/*
 * Carries a Korto tenant URL and API key, both settable.
 */
namespace zenririx.SPApps.Common.ServerActions.Actions.Korto
{
    public interface IKortoActionData
    {
        string KortoTenantUrl { get; set; }

        string ApiKey { get; set; }
    }
}
