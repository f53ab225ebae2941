/*
 * Holds a resolved file's stream together with its name, extension, server-relative url and MIME
 * type; disposing the result disposes the stream.
 */
using System;
using System.IO;

namespace zenririx.SPApps.Common.ServerActions.Managers
{
    public class FileResult : IDisposable
    {
        public Stream Stream { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public string ServerRelativeUrl { get; set; }
        public string MimeType { get; set; }

        public void Dispose()
        {
            if (Stream != null)
            {
                Stream.Dispose();
                // Clearing the reference makes a second Dispose call do nothing.
                Stream = null;
            }
        }
    }
}
