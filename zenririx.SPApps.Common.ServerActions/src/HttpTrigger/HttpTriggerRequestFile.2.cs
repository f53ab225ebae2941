/*
 * Describes a file sent with an HTTP trigger request by its path, extension, name and size.
 */
using System.IO;
using System.Net.Http.Headers;

namespace zenririx.SPApps.Common.ServerActions.HttpTrigger
{
    public class HttpTriggerRequestFile
    {
        public HttpTriggerRequestFile() { }

        public string Path { get; set; }

        public string Extension { get; set; }

        public string Name { get; set; }

        public long Size { get; set; }

        /// <summary>
        /// Returns Path, so formatting the object as a string gives its path, or null if Path was
        /// never set.
        /// </summary>
        public override string ToString()
        {
            return this.Path;
        }
    }
}
