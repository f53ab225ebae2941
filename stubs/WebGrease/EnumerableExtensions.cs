// Stands in for WebGrease (not served by NuGet here): the one member the API calls, the ForEach extension of
// WebGrease.Css.Extensions over a sequence.
using System.Collections.Generic;

namespace WebGrease.Css.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> list, System.Action<T> action)
        {
            foreach (var item in list)
            {
                action(item);
            }
        }
    }
}
