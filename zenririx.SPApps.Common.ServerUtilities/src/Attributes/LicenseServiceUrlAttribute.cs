/*
 * Carries a license service URL as an assembly-level attribute, storing the constructor string
 * unchanged; without AllowMultiple it can appear only once per assembly.
 */
using System;

namespace zenririx.SPApps.Common.ServerUtilities.Attributes
{
    /// <summary>
    /// Allows to set the main license URL
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class LicenseServiceUrlAttribute : Attribute
    {
        public LicenseServiceUrlAttribute(string serviceUrl)
        {
            LicenseServiceUrl = serviceUrl;
        }

        public string LicenseServiceUrl { get; set; }
    }
}
