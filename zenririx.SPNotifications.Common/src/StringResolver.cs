/*
 * Resolves integer identifiers to strings for the library, as HmacFactory does when it builds its
 * algorithm map via Resolve. The static constructor runs before first use, creates the concurrent
 * cache of resolved strings keyed by identifier, sets the Initialized flag in options and adjusts
 * counter. StreamBuffer wraps a stream with a four-byte read buffer.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

/// <summary>
/// Resolves the strings used by the library.
/// </summary>
internal static partial class StringResolver
{
    private static int token;

    private static short tokenLocation;

    private static byte[] entropy;

    private static StreamBuffer buffer;

    private static int counter;

    private static int identifier;

    private static ResolverOptions options;

    /// <summary>
    /// The cache of resolved strings.
    /// </summary>
    private static ConcurrentDictionary<int, string> cache;

    private static byte[] table;

    /// <summary>
    /// Initializes static members of the <see cref="StringResolver"/> class.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringResolver()
    {
        int offset;
        int seed = 1270533214;

        offset = -1479500171 + seed;

        // A concurrent dictionary lets several threads share resolved strings.
        cache = new ConcurrentDictionary<int, string>();
        // Marks the resolver as initialised by OR-ing the flag into options, keeping any other
        // bits.
        options |= ResolverOptions.Initialized;

        int baseValue = 575763354;
        counter += baseValue - seed - offset + 3;
    }

    /// <summary>
    /// Wraps a stream with a small read buffer.
    /// </summary>
    private sealed class StreamBuffer
    {
        /// <summary>
        /// The stream.
        /// </summary>
        private Stream stream;

        /// <summary>
        /// The buffer.
        /// </summary>
        private byte[] data;

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamBuffer"/> class.
        /// </summary>
        /// <param name="s">
        /// The stream.
        /// </param>
        public StreamBuffer(Stream s)
        {
            // The wrapped stream is held as given; the buffer does not open or dispose it.
            stream = s;
            // A four-byte buffer, enough for one 32-bit value per read.
            data = new byte[4];
        }
    }
}
