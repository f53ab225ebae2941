/*
 * Maps HMAC algorithm names to .NET HMAC types and creates keyed instances on request, returning
 * null for unknown names so callers decide how to fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

internal sealed class HmacFactory
{
    /// <summary>
    /// Name to HMAC type map; the names are resolved once per factory instance.
    /// </summary>
    private Dictionary<string, System.Type> algorithms;

    /// <summary>
    /// Initializes a new instance of the <see cref="HmacFactory" /> class.
    /// </summary>
    internal HmacFactory()
    {
        // Each entry pairs a name obtained from StringResolver.Resolve with one HMAC
        // implementation type.
        algorithms = new Dictionary<string, System.Type>
        {
            { StringResolver.Resolve(-99878341), typeof(HMACSHA1) },
            { StringResolver.Resolve(-99878352), typeof(HMACSHA256) },
            { StringResolver.Resolve(-99878397), typeof(HMACSHA384) },
            { StringResolver.Resolve(-99878378), typeof(HMACSHA512) },
            { StringResolver.Resolve(-99878167), typeof(HMACMD5) },
            { StringResolver.Resolve(-99878145), typeof(HMACRIPEMD160) }
        };
    }

    /// <summary>
    /// Creates HMAC instance by algorithm name.
    /// </summary>
    /// <param name="hmacName">Name of the hmac.</param>
    /// <param name="key">The key.</param>
    /// <returns>
    /// New <see cref="HMAC" />, or null if the name is unknown
    /// </returns>
    public HMAC CreateHmac(string hmacName, byte[] key)
    {
        HMAC result = null;
        var type = default(Type);
        // The requested name is upper-cased before lookup; null, empty or unmatched names leave
        // result null.
        if (!string.IsNullOrEmpty(hmacName) && algorithms.TryGetValue(hmacName.ToUpper(), out type) && type != null)
        {
            // Activator picks the type's constructor that takes the key as a byte array.
            result = Activator.CreateInstance(type, key) as HMAC;
        }

        return result;
    }

    /// <summary>
    /// Gets supported HMAC algorithms.
    /// </summary>
    /// <returns>Array of supported HMAC-algorithms</returns>
    public string[] GetSupportedAlgorithms()
    {
        // Returns a copy of the registered names, used in the unsupported-algorithm message.
        return algorithms.Keys.ToArray();
    }
}
