/*
 * Wraps a Teams app package zip around an Adapter. It exposes placeholder replacement across all
 * files, the finished archive as a stream or bytes, and disposal.
 */
using System;
using System.IO;

namespace zenririx.PartnerPortal.Shared.ServerUtilities.AppPackage
{
    public class TeamsAppBuilder : IDisposable
    {
        private Adapter _packageAdapter;

        protected Adapter Adapter
        {
            get { return this._packageAdapter; }
        }

        public TeamsAppBuilder(byte[] appBytes)
        {
            this._packageAdapter = new Adapter(appBytes);
        }

        public Stream GetStream()
        {
            // Rewinds the stream, because the finished archive leaves its position at the end.
            // After this call no further edits can be made.
            Stream stream = this._packageAdapter.GetStream();
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        public byte[] GetAllBytes()
        {
            var readStream = this.GetStream();

            using (var ms = new MemoryStream())
            {
                readStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public void Dispose()
        {
            this._packageAdapter.Dispose();
        }

        /// <summary>
        /// Replaces placeholders in file text and in entry paths alike. A path that changes
        /// produces a renamed entry.
        /// </summary>
        protected void ReplaceInAllFiles(System.Collections.Generic.List<PlaceholderMapping> mappings)
        {
            this._packageAdapter.ChangeInAllFiles(mappings);
        }
    }
}
