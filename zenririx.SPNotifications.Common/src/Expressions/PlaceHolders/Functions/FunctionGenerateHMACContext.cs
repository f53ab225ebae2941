/*
 * Expression function that signs text with a stored API key. The first argument is the text, the
 * second the API type used to look up the key, and the third the HMAC algorithm name. The key and
 * the text are UTF-8 encoded, hashed by an HMAC made by HmacAlgorithmFactory, and returned as
 * lowercase hex. A missing key or an unknown algorithm raises an exception instead of returning a
 * value.
 */
namespace zenririx.SPNotifications.Common.Expressions.PlaceHolders.Functions
{
    using System;
    using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
    using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;
    using zenririx.Common.ServiceData.Calculations.CalculatedExpression;
    using System.Security.Cryptography;
    using zenririx.SPApps.Common.ServerExpressions;    
    using zenririx.SPNotifications.DataAccess.Entities._3rdPartyAPI;
    using zenririx.SPNotifications.DataAccess.Models;
    using zenririx.SPNotifications.DataAccess.Repositories._3rdPartyAPI;

    /// <summary>
    /// Signs a text with the stored API key using an HMAC algorithm
    /// </summary>
    [PlaceHolderContextDefinition("GenerateHMAC('any_text_to_sign', 'apitype', 'SHA256')", Key = "[[@Functions.GenerateHMAC('any_text_to_sign', 'apitype', 'SHA256')]]",
        ClientSideFunctionName = "SecureTextByApiKey",
        ParentContext = typeof(FunctionsPlaceHolderContext),
        AcceleratorsToUseIn = ExpressionAcceleratorType.NodeJS | ExpressionAcceleratorType.CSharp)]
    public class FunctionGenerateHMACContext : FunctionBaseAPIKeyContext
    {
        public FunctionGenerateHMACContext()
        {
        }

        protected override object EvaluateFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            ThirdPartyAPIKey apiKeyEntry;
            // Arguments are read by position with "as string", so a non-string argument becomes
            // null.
            string textToSign = evaluatedArguments[0] as string;
            string apiKeyId = evaluatedArguments[1] as string;
            string hmacAlgorithm = evaluatedArguments[2] as string;

            ThirdPartyAPIKeySelector apiKeyIdentificator = this.BuildAPIKeyIdentificator(dataSource, apiKeyId);
            apiKeyEntry = this.GetAPIKeyEntry(apiKeyIdentificator);

            // A missing key stops the evaluation here, before any hashing.
            if (apiKeyEntry == null)
            {
                throw new Exception("No api key found");
            }

            return this.BuildHMACToken(textToSign, apiKeyEntry.APIKey, hmacAlgorithm);
        }

        /// <summary>
        /// The HMAC is disposed by the using block once the hash is computed. For SHA256 the hash
        /// has 32 bytes, which gives a 64-character token.
        /// </summary>
        private string BuildHMACToken(string text, string apiKey, string hmacAlgorithm)
        {
            string hmacToken = string.Empty;
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            using (HMAC hmac = GetCryptoProvider(hmacAlgorithm, encoding.GetBytes(apiKey)))
            {
                hmacToken = GetStringHash(hmac.ComputeHash(encoding.GetBytes(text)));
            }

            return hmacToken;
        }

        /// <summary>
        /// When the factory returns null, the exception lists every supported name. A null name is
        /// shown as empty text in the message.
        /// </summary>
        private static HMAC GetCryptoProvider(string cryptoProvider, byte[] key)
        {
            HmacAlgorithmFactory hmacSupporttype = new HmacAlgorithmFactory();
            HMAC hmac = hmacSupporttype.CreateHmac(cryptoProvider, key);

            if (hmac == null)
            {
                var cryptoProvidersNames = hmacSupporttype.GetAlgorithmNames();
                throw new NotSupportedException(string.Format(
                    "Hmac type {0} is not supported or not exist. Select a valid Hmac Algorithm: {1}",
                    string.IsNullOrEmpty(cryptoProvider) ? string.Empty : cryptoProvider,
                    string.Join(", ", cryptoProvidersNames)));
            }

            return hmac;
        }

        /// <summary>
        /// Each byte becomes two lowercase hex digits, so byte 10 becomes "0a" and byte 255 becomes
        /// "ff". The builder is sized to exactly twice the byte count.
        /// </summary>
        private static string GetStringHash(byte[] bytes)
        {
            var stringBuilder = new System.Text.StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                stringBuilder.AppendFormat("{0:x2}", b);
            }

            return stringBuilder.ToString();
        }
    }
}
