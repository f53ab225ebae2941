/*
 * Defines expression placeholder functions that work with third-party API keys stored per tenant,
 * site URL and API type. A shared abstract base builds the lookup selector from the expression
 * data source and reads entries through ThirdPartyAPIKeysRepository. GenerateHMAC signs text with
 * the stored key and returns the signature as hex, SetApiKey stores a key with the current UserId,
 * and GetApiKey reads a key. The placeholder attributes register each function under the Functions
 * parent context for both server and browser evaluation.
 */
using zenririx.SPNotifications.DataAccess.Models;
using zenririx.SPNotifications.DataAccess.Repositories._3rdPartyAPI;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using zenririx.Common.ServiceData.Calculations;
using zenririx.SPApps.Common.ServerExpressions;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts;
using zenririx.SPApps.Common.ServerExpressions.PlaceHolders.CustomContexts.Functions;
using zenririx.SPNotifications.DataAccess.Entities._3rdPartyAPI;

namespace zenririx.SPNotifications.Common.Expressions.PlaceHolders.Functions
{
    /// <summary>
    /// Base for the API key functions; subclasses supply EvaluateFunction, and the helpers below
    /// turn a data source plus an API type name into a repository lookup.
    /// </summary>
    public abstract class FunctionBaseAPIKeyContext : FunctionV2PlaceHolderContext
    {
        /// <summary>
        /// Set by the caller before evaluation; SetApiKey passes it to the repository with the
        /// stored key.
        /// </summary>
        private string _userId;
        /// <summary>
        /// Gets or sets the function user Id
        /// </summary>
        public string UserId { get => _userId; set => _userId = value; }

        /// <summary>
        /// Builds an <see cref="ThirdPartyAPIKeySelector"/> object that contains ID of API key entry in database from <see cref="ThirdPartyAPIKeys"/> table
        /// </summary>
        /// <param name="dataSource">The <see cref="ExpressionDataSource"/> object</param>
        /// <param name="appType">A application identifier</param>
        /// <returns>an <see cref="ThirdPartyAPIKeySelector"/> object.</returns>
        protected ThirdPartyAPIKeySelector BuildAPIKeyIdentificator(ExpressionDataSource dataSource, string appType)
        {
            // An entry is identified by the tenant and web URL of the data source plus the API
            // type name given in the expression.
            return new ThirdPartyAPIKeySelector()
            {
                TenantId = dataSource.TenantId,
                SiteUrl = dataSource.WebUrl,
                ApiType = appType
            };
        }

        /// <summary>
        /// Gets <see cref="ThirdPartyAPIKey"/> API key entry from database from <see cref="ThirdPartyAPIKeys"/> table
        /// </summary>
        /// <param name="appKeyId">The <see cref="ThirdPartyAPIKeySelector"/> object</param>
        /// <returns>an <see cref="ThirdPartyAPIKey"/> object if found one, otherwise null</returns>
        protected ThirdPartyAPIKey GetAPIKeyEntry(ThirdPartyAPIKeySelector appKeyId)
        {
            // Returns whatever the repository finds, null when no entry matches.
            return ThirdPartyAPIKeysRepository.GetApiKey(appKeyId);
        }

        /// <summary>
        /// Evaluates with already-computed arguments and stores the result in Value, bypassing any
        /// argument evaluation of the base class.
        /// </summary>
        public void EvaluateClientSideFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            Value = EvaluateFunction(dataSource, evaluatedArguments);
        }
    }

    [PlaceHolderContextDefinition("GenerateHMAC('any_text_to_sign', 'apitype', 'SHA256')",
        Key = "[[@Functions.GenerateHMAC('any_text_to_sign', 'apitype', 'SHA256')]]",
        ClientSideFunctionName = "SecureTextByApiKey",
        ParentContext = typeof(FunctionsPlaceHolderContext),
        AcceleratorsToUseIn = CalculatedExpression.ExpressionAcceleratorType.Server | CalculatedExpression.ExpressionAcceleratorType.Browser) ]
    public class FunctionGenerateHMACContext : FunctionBaseAPIKeyContext
    {
        /// <summary>
        /// Arguments are text to sign, API type and algorithm name, in that order.
        /// </summary>
        protected override object EvaluateFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            ThirdPartyAPIKey apiKeyEntry;
            // The "as string" casts yield null for arguments that are not strings instead of
            // throwing.
            string signData = evaluatedArguments[0] as string;
            string appTypeName = evaluatedArguments[1] as string;
            string hashAlgorithm = evaluatedArguments[2] as string;
            
            ThirdPartyAPIKeySelector apiKeyIdentificator = BuildAPIKeyIdentificator(dataSource, appTypeName);
            //1. Get API key for calling Server
            apiKeyEntry = GetAPIKeyEntry(apiKeyIdentificator);

            // Fails the whole evaluation when no key is stored for this tenant, site and API type,
            // so no signature is produced without a key.
            if (apiKeyEntry == null)
                throw new Exception("Provided API type does not represent an application API key!");

            //2. Hash code
            return EvaluateFunction(signData, apiKeyEntry.APIKey, hashAlgorithm);
        }

        /// <summary>
        /// Both the key and the data are encoded as UTF-8 before hashing, so the same text always
        /// gives the same signature for a given key.
        /// </summary>
        private string EvaluateFunction(string data, string hashKey, string algorithm)
        {
            var hashString = string.Empty;
            var encoding = new UTF8Encoding();
            // The HMAC instance is disposed as soon as the hash is computed.
            using (HMAC hmac = CreateHMAC(algorithm, encoding.GetBytes(hashKey)))
            {
                //Compute Secured Datag
                hashString = GetStringFromHash(hmac.ComputeHash(encoding.GetBytes(data)));
            }
            return hashString;
        }

        /// <summary>
        /// Delegates the name lookup to HmacFactory and turns its null result into an exception.
        /// </summary>
        private static HMAC CreateHMAC(string hmacName, byte[] key)
        {
            HmacFactory algorithmProvider = new HmacFactory();

            HMAC result = algorithmProvider.CreateHmac(hmacName, key);

            // The message repeats the requested name (empty when null) and lists every name
            // HmacFactory supports.
            if (result == null)
                throw new NotSupportedException(string.Format("Unknown HMAC algorithm name \"{0}\". Supported names: {1}.",
                    string.IsNullOrEmpty(hmacName) ? string.Empty : hmacName,
                    string.Join(", ", algorithmProvider.GetSupportedAlgorithms())
                    ));


            return result;
        }

        /// <summary>
        /// Emits each byte as two lowercase hex digits, e.g. byte 0x0A becomes "0a", so a 32-byte
        /// hash becomes a 64-character string.
        /// </summary>
        private static string GetStringFromHash(byte[] hash)
        {
            StringBuilder result = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                // The x2 format pads to two digits, keeping every byte the same width.
                result.AppendFormat("{0:x2}", b);
            }
            return result.ToString();
        }
    }

    [PlaceHolderContextDefinition("GetApiKey('apitype')",
    Key = "[[@Functions.GetApiKey('apitype')]]",
    ParentContext = typeof(FunctionsPlaceHolderContext),
    AcceleratorsToUseIn = CalculatedExpression.ExpressionAcceleratorType.Server | CalculatedExpression.ExpressionAcceleratorType.Browser) ]
    public class FunctionGetAPIKeyContext : FunctionBaseAPIKeyContext
    {
        /// <summary>
        /// Masks a key for display: a key of 10 or more characters becomes "*****" followed by its
        /// last five, e.g. "abcdefghijkl" becomes "*****hijkl".
        /// </summary>
        private string EraseApiKey(string apiKey)
        {
            string erasedApiKey = string.Empty;
            if (apiKey.Length < 10)
                erasedApiKey = string.Join("", new string[apiKey.Length]);
            else
                erasedApiKey = string.Join("", "*****", apiKey.Substring(apiKey.Length - 5));
            return erasedApiKey;
        }

        /// <summary>
        /// Returns the stored key text, or an empty string when no entry matches the data source
        /// and API type.
        /// </summary>
        private string GetAPIKey(ExpressionDataSource dataSource, string appType)
        {
            string result = string.Empty;

            ThirdPartyAPIKeySelector apiKeyIdentificator = BuildAPIKeyIdentificator(dataSource, appType);
            ThirdPartyAPIKey apiKeyEntry = GetAPIKeyEntry(apiKeyIdentificator);

            if (apiKeyEntry != null)
                result = apiKeyEntry.APIKey;

            return result;
        }
    }

    [PlaceHolderContextDefinition("SetApiKey('apitype','secret_key')",
    Key = "[[@Functions.SetApiKey('apitype','secret_key')]]",
    ClientSideFunctionName = "SetApiKey",
    ParentContext = typeof(FunctionsPlaceHolderContext),
    AcceleratorsToUseIn = CalculatedExpression.ExpressionAcceleratorType.Server | CalculatedExpression.ExpressionAcceleratorType.Browser,
    Group = default(CalculatedExpression.PlaceholderGroup)) ]
    public class FunctionSetAPIKeyContext : FunctionBaseAPIKeyContext
    {
        /// <summary>
        /// Arguments are the API type name first, then the key value.
        /// </summary>
        protected override object EvaluateFunction(ExpressionDataSource dataSource, object[] evaluatedArguments)
        {
            string appTypeName = evaluatedArguments[0] as string;
            string apiKey = evaluatedArguments[1] as string;
            //Retrieve the API key entry
            ThirdPartyAPIKeySelector apiKeyIdentificator = BuildAPIKeyIdentificator(dataSource, appTypeName);

            // The entry is written for the tenant and site of the current data source.
            return SetSecretKey(apiKeyIdentificator, apiKey);
        }

        /// <summary>
        /// Sets API key for an application
        /// </summary>
        /// <param name="apiKeyIdentificator">An <see cref="ThirdPartyAPIKeySelector"/> object that identifies API key entry</param>
        /// <param name="secretKey">The API key value</param>
        /// <returns>true if succeed, otherwise false</returns>
        public bool SetSecretKey(ThirdPartyAPIKeySelector apiKeyIdentificator, string secretKey)
        {
            // The result is true whenever AddApiKey returns; any exception it throws propagates to
            // the caller.
            ThirdPartyAPIKeysRepository.AddApiKey(apiKeyIdentificator, secretKey, UserId);
            return true;
        }
    }
}
