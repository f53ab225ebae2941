/*
 * Carries a CDN base path string as an assembly-level attribute; since AllowMultiple is not set,
 * an assembly can declare it only once.
 */
using System;

namespace zenririx.SPApps.Common.ServerUtilities.Attributes
{
    /// <summary>
    /// Provides the base path where CDN files are deployed
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class CDNFilesBasePathAttribute : Attribute
    {
        public CDNFilesBasePathAttribute(string filesBasePath)
        {
            FilesBasePath = filesBasePath;
        }

        public string FilesBasePath { get; set; }
    }
}
