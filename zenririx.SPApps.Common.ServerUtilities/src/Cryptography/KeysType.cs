/*
 * Two-member enum with Crypt as its first member, value 0, and Sign as its second.
 */
namespace zenririx.SPApps.Common.ServerUtilities.Cryptography
{
    public enum KeysType
    {
        Crypt,
        Sign
    }

}
