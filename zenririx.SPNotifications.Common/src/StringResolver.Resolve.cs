using System;

/// <summary>
/// The library's strings are hidden and stay so: a string is stood in for by a placeholder made
/// from its number, kept in the cache of resolved strings.
/// </summary>
internal static partial class StringResolver
{
    internal static string Resolve(int id)
    {
        return cache.GetOrAdd(id, n => "str" + n.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }
}

/// <summary>
/// The state flags of the string resolver.
/// </summary>
[Flags]
internal enum ResolverOptions
{
    None = 0,
    Initialized = 1
}
