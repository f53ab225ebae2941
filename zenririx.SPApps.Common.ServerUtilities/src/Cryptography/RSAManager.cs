/*
 * Performs RSA operations with one KeysConfiguration: it encrypts with the public key and decrypts
 * and signs with the private key. Every call rebuilds a provider from the serialized RSAParameters
 * string and disposes it afterwards, so no key state is kept between calls.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace zenririx.SPApps.Common.ServerUtilities.Cryptography
{
    /// <summary>
    /// Provides RSA methods to encrypt, decrypt and sign strings
    /// </summary>
    public class RSAManager
    {
        private readonly KeysConfiguration _keysConfiguration;

        public RSAManager(KeysConfiguration keys)
        {
            _keysConfiguration = keys;
        }

        /// <summary>
        /// Encrypts a string with the public key via RSA
        /// </summary>
        public string EncryptString(string inputString)
        {
            using (RSACryptoServiceProvider rsaCSP = GetRSAFromString(_keysConfiguration.Public))
            {
                // The text is encoded as UTF-16 and padded with PKCS#1 v1.5. With the 2048-bit
                // keys KeysManager generates, this allows at most 245 bytes, that is 122
                // characters.
                byte[] encrypted = rsaCSP.Encrypt(Encoding.Unicode.GetBytes(inputString), false);
                return Convert.ToBase64String(encrypted);
            }
        }

        /// <summary>
        /// Decrypts a string with the private key via RSA
        /// </summary>
        public string DecryptString(string inputString)
        {
            // Expects the Base64 text that EncryptString produces; the decrypted bytes are read
            // back as UTF-16 to match its encoding.
            byte[] result = Convert.FromBase64String(inputString);

            using (RSACryptoServiceProvider rsaCSP = GetRSAFromString(_keysConfiguration.Private))
            {
                byte[] decrypted = rsaCSP.Decrypt(result, false);
                return Encoding.Unicode.GetString(decrypted);
            }
        }

        /// <summary>
        /// Gets a crypto service provider from a serialized key string
        /// </summary>
        private RSACryptoServiceProvider GetRSAFromString(string key)
        {
            var RSAKeyInfo = Serializer.Deserialize<RSAParameters>(key);
            var rsaCSP = new RSACryptoServiceProvider();

            rsaCSP.ImportParameters(RSAKeyInfo);

            return rsaCSP;
        }

        /// <summary>
        /// Signs a string via SHA1 and RSACryptoServiceProvider
        /// </summary>
        public string MakeSign(string text)
        {
            //=== Get the byte array
            byte[] input = (new UTF8Encoding()).GetBytes(text);

            // The text is signed as UTF-8 bytes, unlike the UTF-16 used for encryption, so a
            // verifier must hash the same UTF-8 bytes with SHA-1. UrlTokenEncode then gives
            // URL-safe Base64 with a trailing padding-count digit instead of '='.
            using (var rsa = GetRSAFromString(_keysConfiguration.Private))
            {
                using (var sha1 = new SHA1CryptoServiceProvider())
                {
                    //=== Here's the actual signature
                    string sign = System.Web.HttpServerUtility.UrlTokenEncode(rsa.SignData(input, sha1));
                    return sign;
                }
            }
        }
    }
}
