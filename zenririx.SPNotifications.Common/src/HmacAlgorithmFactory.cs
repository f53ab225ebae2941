/*
 * Maps algorithm names to .NET HMAC types and creates a keyed instance on request. Lookups are
 * case-insensitive because the name is uppercased before matching against the uppercase keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

/// <summary>
/// Creates HMAC providers by algorithm name.
/// </summary>
internal sealed class HmacAlgorithmFactory
{
    private readonly Dictionary<string, Type> algorithms;

    internal HmacAlgorithmFactory()
    {
        this.algorithms = new Dictionary<string, Type>()
        {
            { "SHA1", typeof(HMACSHA1) },
            { "SHA256", typeof(HMACSHA256) },
            { "SHA384", typeof(HMACSHA384) },
            { "SHA512", typeof(HMACSHA512) },
            { "MD5", typeof(HMACMD5) },
            { "RIPEMD160", typeof(HMACRIPEMD160) }
        };
    }

    /// <summary>
    /// A null, empty or unknown name returns null rather than throwing. For example, "sha256"
    /// matches "SHA256" and creates an HMACSHA256 built on the given key.
    /// </summary>
    public HMAC CreateHmac(string algorithmName, byte[] key)
    {
        HMAC hmac = null;
        Type algorithmType;
        if (!string.IsNullOrEmpty(algorithmName) && this.algorithms.TryGetValue(algorithmName.ToUpper(), out algorithmType) && algorithmType != null)
        {
            hmac = Activator.CreateInstance(algorithmType, new object[] { key }) as HMAC;
        }

        return hmac;
    }

    public string[] GetAlgorithmNames()
    {
        return this.algorithms.Keys.ToArray();
    }
}
