/*
 * Builds and parses string keys for actions: a tenant-plus-list-URL lock id, a configuration key,
 * and a RunTA key made from a list id and a hashed web URL. TryParseLockId reverses
 * GenerateLockId, and ParseListIdFromActionHashRunTA reads back the list id that
 * GenerateHashForRunTA puts first.
 */
using zenririx.SPNotifications.DataAccess.Entities;
using System;

namespace zenririx.SPNotifications.Common.Providers
{
    public static class ActionIdentityProvider
    {
        public static string GenerateLockId(Guid tenantId, string listUrl)
        {
            return $"{tenantId}#{listUrl}";
        }

        public static bool TryParseLockId(string lockId, out Guid tenantId, out string listUrl)
        {
            tenantId = Guid.Empty;
            listUrl = string.Empty;

            if (string.IsNullOrWhiteSpace(lockId))
            {
                return false;
            }

            var hashSignPosition = lockId.IndexOf('#');
            // Rejects a missing '#' (index -1), a leading '#' (empty tenant part) and a trailing
            // '#' (empty URL). Only the first '#' splits the id, so any later '#' characters stay
            // in the URL.
            if (hashSignPosition <= 0 || hashSignPosition == lockId.Length - 1)
            {
                return false; // Invalid format: must have a tenant ID followed by '#' and then the URL
            }

            // Extrahiere TenantId und Url
            var tenantIdPart = lockId.Substring(0, hashSignPosition);
            var urlPart = lockId.Substring(hashSignPosition + 1);

            // Prüfe ob der TenantId-Teil ein gültiges Guid ist
            if (!Guid.TryParse(tenantIdPart, out tenantId))
            {
                return false; // Invalid format: TenantId is not a valid GUID
            }

            listUrl = urlPart;
            return true;
        }

        public static string GenerateHashForConfiguration(int configurationId, ActionType type)
        {
            return $"{configurationId}#{type}";
        }

        public static string GenerateHashForRunTA(Guid listId, string webUrl)
        {
            var normalizedWebUrl = GenerateBase64HashString(webUrl.TrimEnd('/').ToLower());
            return $"{listId}|{normalizedWebUrl}|{ActionType.RunTA}";
        }

        public static Guid ParseListIdFromActionHashRunTA(string actionHash)
        {
            if (string.IsNullOrWhiteSpace(actionHash))
            {
                throw new ArgumentException("ActionHash for RunTA cannot be null or empty", nameof(actionHash));
            }

            // Splitting into at most two parts keeps the URL hash and the type suffix together in
            // parts[1]. Only the list id in parts[0] is validated.
            var parts = actionHash.Split(new[] { '|' }, 2);
            if (parts.Length < 2)
            {
                throw new FormatException("ActionHash for RunTA has invalid format. Expected format: '<ListId>|<WebUrlHash>'");
            }

            if (!Guid.TryParse(parts[0], out var listId))
            {
                throw new FormatException("ActionHash for RunTA contains an invalid ListId");
            }

            return listId;
        }

        private static string GenerateBase64HashString(string url)
        {
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                return Convert.ToBase64String(sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(url)))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
        }
    }
}
