using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/// <summary>
/// Hands Functions.Run every clean-up job of this part: one instance of each concrete CleanupJobBase
/// subclass in this assembly (found by reflection, as the part's factories find their handlers), in the
/// order of their type names. Written from its caller (Functions.Run).
/// </summary>
internal sealed class CleanupJobRegistry
{
    public IEnumerable<CleanupJobBase> GetProviders()
    {
        return Assembly.GetExecutingAssembly().GetTypes()
            .Where(t => typeof(CleanupJobBase).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters
                && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            .OrderBy(t => t.FullName, StringComparer.Ordinal)
            .Select(t => (CleanupJobBase)Activator.CreateInstance(t, true))
            .ToList();
    }
}
