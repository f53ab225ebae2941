/*
 * Explicit values keep SPApp at 0 and SPfx at 1.
 */
namespace zenririx.PartnerPortal.Shared.AddinConfigs
{
    public enum AddinType
    {
        SPApp = 0,
        SPfx = 1
    }
}
