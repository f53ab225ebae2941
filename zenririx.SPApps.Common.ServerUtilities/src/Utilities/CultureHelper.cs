/*
 * Switches both the process-wide defaults and the calling thread to the invariant culture, so
 * later formatting and parsing do not depend on machine settings.
 */
using System.Globalization;
using System.Threading;

namespace zenririx.SPApps.Common.ServerUtilities.Utilities
{
    public static class CultureHelper
    {
        public static void SetNeutralCulture()
        {
            var neutralCulture = CultureInfo.InvariantCulture;

            CultureInfo.DefaultThreadCurrentCulture = neutralCulture;
            CultureInfo.DefaultThreadCurrentUICulture = neutralCulture;

            // Assigning the calling thread directly makes it take the change at once.
            Thread.CurrentThread.CurrentCulture = neutralCulture;
            Thread.CurrentThread.CurrentUICulture = neutralCulture;
        }
    }
}
