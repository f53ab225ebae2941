/*
 * Reads an embedded manifest resource from an assembly into a byte array, returning null instead
 * of throwing when no resource has that name.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace zenririx.SPApps.Common.ServerUtilities.Utilities
{
    public class ResourcesUtility
    {
        public byte[] GetResourceByteArray(Assembly assembly, string resourceName)
        {
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                // GetManifestResourceStream yields null for an unknown name, so callers must check
                // the result for null.
                if (stream == null)
                {
                    return null;
                }

                using (MemoryStream ms = new MemoryStream())
                {
                    // Copying into a MemoryStream gathers the whole resource without needing the
                    // stream's length.
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }
    }
}
