/*
 * Yields a tree's nodes depth-first, each node before its children. It recurses lazily through
 * getChildren, which must not return null, and can apply an optional filter.
 */
using System.Collections.Generic;
using System.Linq;

namespace zenririx.PartnerPortal.Shared.ServerUtilities
{
    public class TreeUtility
    {
        public static IEnumerable<T> Traverse<T>(T node, System.Func<T, IEnumerable<T>> getChildren, System.Func<T, bool> filter = null)
        {
            if (filter == null || filter(node))
            {
                yield return node;
            }

            foreach (var c in getChildren(node).SelectMany(child => Traverse(child, getChildren, filter)))
            {
                // This tests the current node, not the child. A node that fails the filter is left
                // out, and so are all of its descendants.
                if (filter == null || filter(node))
                {
                    yield return c;
                }
            }
        }
    }
}
