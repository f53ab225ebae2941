/*
 * Produces GUID identifiers, either a new random value or the given value, with Guid.Empty
 * replaced by a new one.
 */
using System;

namespace zenririx.SPApps.Common.ServerUtilities.Utilities
{
    public class GuidIdUtility
    {        
        public static Guid GenerateGuiId()
        {
               return Guid.NewGuid();
        }

        public static Guid EnsureGuidId(Guid value)
        {
            Guid guid = value;
            // For example, Guid.Empty returns a new GUID, and any other GUID comes back unchanged.
            if (value == Guid.Empty)
            {
                guid = GuidIdUtility.GenerateGuiId();
            }

            return guid;
        }
    }
}
