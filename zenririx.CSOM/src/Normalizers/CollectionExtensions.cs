using System.Collections.Generic;
using System.Linq;

namespace zenririx.CSOM.Normalizers
{
    /// <summary>
    /// Null-safe checks used by the converters: a null collection counts as empty.
    /// </summary>
    public static class CollectionExtensions
    {
        public static bool HasItems<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        public static bool AnyNG<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }
    }
}
