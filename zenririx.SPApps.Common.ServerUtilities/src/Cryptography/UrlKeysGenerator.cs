/*
 * Makes a 32-byte key from the cryptographic random generator and returns it as URL-friendly
 * Base64: 44 characters, with '+' and '/' swapped for '-' and '_' and the final '=' kept.
 */
using System.Security.Cryptography;

namespace zenririx.SPApps.Common.ServerUtilities.Cryptography
{
    /// <summary>
    /// Used to generate random keys for the url
    /// </summary>
    public class UrlKeysGenerator
    {
        public static string GenerateBase64Key()
        {
            var data = new byte[32];

            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(data);
            return System.Convert.ToBase64String(data).Replace('+', '-').Replace('/', '_');
        }
    }
}
