using Microsoft.IdentityModel.Tokens;
using zenririx.Common.SPAccessProvider;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;

namespace zenririx.SPNotifications.Common.Providers
{
    /// <summary>
    /// Provider for SharePoint App Only access tokens. Caches tokens per site.
    /// </summary>
    public static class SharePointAppTokenProvider
    {
        /// <summary>
        /// Buffer time before token expiry to prevent race conditions during active operations.
        /// </summary>
        private static readonly TimeSpan _tokenExpiryBuffer = TimeSpan.FromMinutes(30);
        
        /// <summary>
        /// Thread-safe cache for access tokens. Key is combination of site authority and site realm.
        /// </summary>
        private static readonly object _tokenLock = new object();
        /// <summary>
        /// Every access to the cache goes through _tokenLock, because Dictionary is not
        /// thread-safe.
        /// </summary>
        private static readonly Dictionary<string, CachedToken> _tokenCache = new Dictionary<string, CachedToken>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Indicates whether SharePoint App credentials are configured.
        /// </summary>
        public static bool IsConfigured 
        { 
            get 
            { 
                return AppConfig.SharePointApp.IsConfigured; 
            } 
        }

        /// <summary>
        /// Get an access token for the specified SharePoint site. Tokens are cached per site.
        /// </summary>
        /// <param name="siteUrl">The SharePoint site URL.</param>
        /// <returns>An access token for the specified site.</returns>
        public static string GetAccessToken(string siteUrl)
        {
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new ArgumentNullException("siteUrl");
            }

            if (!IsConfigured)
            {
                throw new InvalidOperationException(AppConfig.SharePointApp.ConfigurationWarning);
            }

            // Create cache key from site authority and site realm
            var siteUri = new Uri(siteUrl);
            string siteRealm = GetSiteRealm(siteUri);
            // Key example: "SPApp|contoso.sharepoint.com|<realm>". Sites on the same host and
            // realm share one token.
            string cacheKey = string.Format("{0}|{1}|{2}", "SPApp", siteUri.Authority, siteRealm);

            // Thread-safe access to cache
            lock (_tokenLock)
            {
                // Try to get cached token
                CachedToken cachedToken;
                if (_tokenCache.TryGetValue(cacheKey, out cachedToken))
                {
                    // With a 12-hour lifetime and a 30-minute buffer, a cached token is reused for
                    // about 11.5 hours and then rebuilt.
                    if (cachedToken.ExpiresAtUtc - _tokenExpiryBuffer > DateTime.UtcNow)
                    {
                        return cachedToken.AccessToken;
                    }
                }

                // Get configuration
                string clientId = AppConfig.SharePointApp.ClientId;
                string issuerId = AppConfig.SharePointApp.IssuerId;
                // Colons are stripped so a thumbprint copied with separators, such as "AB:CD:...",
                // still matches.
                string certificateThumbprint = AppConfig.SharePointApp.CertificateThumbprint.Replace(":", string.Empty).Trim();

                // Only the LocalMachine\My store is searched, even though the error message names
                // CurrentUser too.
                X509Certificate2 certificate = GetCertificateFromStore(certificateThumbprint);

                if (certificate == null)
                {
                    throw new InvalidOperationException(
                        "Certificate with thumbprint '" + certificateThumbprint + "' was not found. " +
                        "Ensure that the certificate is installed in the Local Machine certificate store (CurrentUser\\My or LocalMachine\\My).");
                }

                // A private key is needed to sign with RS256.
                if (!certificate.HasPrivateKey)
                {
                    throw new InvalidOperationException(
                        "Certificate with thumbprint '" + certificateThumbprint + "' does not have a private key. " +
                        "Ensure that the certificate includes its private key for token signing.");
                }

                // Generate new token
                var now = DateTime.UtcNow;
                // Creating the token inside the lock means concurrent callers for the same key
                // build only one token.
                string token = CreateJsonWebToken(certificate, clientId, issuerId, siteRealm,
                    "00000003-0000-0ff1-ce00-000000000000/" + siteUri.Authority + "@" + siteRealm, now);

                // Cache the token
                _tokenCache[cacheKey] = new CachedToken
                {
                    AccessToken = token,
                    ExpiresAtUtc = now.AddHours(12)
                };

                return token;
            }
        }

        /// <summary>
        /// Invalidate cached token for specified site. Call this if you get 401/403 errors.
        /// </summary>
        /// <param name="siteUrl">The SharePoint site URL.</param>
        public static void Invalidate(string siteUrl)
        {
            if (string.IsNullOrEmpty(siteUrl))
            {
                return;
            }

            // An unparsable URL or a failed realm lookup falls back to clearing the whole cache.
            try
            {
                var siteUri = new Uri(siteUrl);
                string siteRealm = GetSiteRealm(siteUri);
                string cacheKey = string.Format("{0}|{1}|{2}", 
                    "SPApp", siteUri.Authority, siteRealm);

                lock (_tokenLock)
                {
                    _tokenCache.Remove(cacheKey);
                }
            }
            catch (Exception)
            {
                // Clear all cached tokens instead
                lock (_tokenLock)
                {
                    _tokenCache.Clear();
                }
            }
        }

        /// <summary>
        /// Get the realm for the specified site URL.
        /// </summary>
        /// <param name="targetUrl">The site URL.</param>
        /// <returns>The realm for the site.</returns>
        private static string GetSiteRealm(Uri targetUrl)
        {
            // Get realm from configuration
            string realm = AppConfig.SharePointApp.Realm;
            
            // If no realm in configuration, get it from target URL
            if (string.IsNullOrEmpty(realm))
            {
                // The configured realm takes priority. Discovery is only used when none is set,
                // and it may make a network call.
                realm = TokenHelper.GetRealmFromTargetUrl(targetUrl);
            }
            
            if (string.IsNullOrEmpty(realm))
            {
                throw new InvalidOperationException(
                    "Could not determine realm for site: " + targetUrl?.ToString() + 
                    ". Ensure AppSettings:Realm is configured or site supports realm discovery.");
            }
            
            return realm;
        }

        /// <summary>
        /// Cache entry containing token and expiration information.
        /// </summary>
        private sealed class CachedToken
        {
            public string AccessToken;
            public DateTime ExpiresAtUtc;
        }

        private static string CreateJsonWebToken(X509Certificate2 certificate, string clientId, string issuerId, 
            string realm, string audience, DateTime timeToken)
        {
            string issuer = issuerId + "@" + realm;
            string principal = clientId + "@" + realm;

            // Clear the outbound claim type mapping so claim names are written as given
            JwtSecurityTokenHandler.DefaultOutboundClaimTypeMap.Clear();

            // Create token header
            var header = new JwtHeader(new X509SigningCredentials(certificate, "RS256"));
            // The "typ" header is removed, so the header holds only the algorithm and certificate
            // fields.
            header.Remove("typ");

            // Create token payload
            var payload = new JwtPayload(issuer, audience, 
                new List<Claim>() { new Claim("nameid", principal) }, timeToken, timeToken.AddHours(12));

            // Sign the token
            JwtSecurityTokenHandler tokenHandler = new JwtSecurityTokenHandler();
            var unsecuredJwt = new JwtSecurityToken(header, payload);
            return tokenHandler.WriteToken(unsecuredJwt);
        }

        private static X509Certificate2 GetCertificateFromStore(string thumbprint)
        {
            X509Store certificateStore = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                certificateStore.Open(OpenFlags.ReadOnly);
                var certificates = certificateStore.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                // Returns the first match; with validOnly false, expired or untrusted certificates
                // are also returned.
                return certificates.Count > 0 ? certificates[0] : null;
            }
            finally
            {
                certificateStore.Close();
            }
        }
    }
}
