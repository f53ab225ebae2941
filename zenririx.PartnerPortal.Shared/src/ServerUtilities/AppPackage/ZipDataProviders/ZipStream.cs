/*
 * Keeps a writable in-memory copy of a zip template. ReadZip copies the bytes into a MemoryStream
 * once and opens an update-mode archive over it. GetStream disposes the archive so that its
 * changes are written into that stream, then hands the stream out. The source byte array itself is
 * never modified.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace zenririx.PartnerPortal.Shared.ServerUtilities.AppPackage.ZipDataProviders
{
    class ZipStream : IDisposable
    {
        private readonly byte[] sourceTemplate;
        private ZipArchive archive;
        private MemoryStream memoryStream;

        public ZipStream(byte[] sourceTemplate)
        {
            this.sourceTemplate = sourceTemplate;
        }

        public ZipArchive ReadZip()
        {
            // Repeated calls return the same archive, so every edit lands in one copy.
            if (archive != null)
            {
                return archive;
            }
            
            memoryStream = new MemoryStream();
            memoryStream.Write(sourceTemplate, 0, sourceTemplate.Length);
            memoryStream.Seek(0, SeekOrigin.Begin);

            // leaveOpen true keeps the MemoryStream open after the archive is disposed, so
            // GetStream can still return it readable.
            this.archive = new ZipArchive(memoryStream, ZipArchiveMode.Update, true);
            return this.archive;
        }

        public Stream GetStream()
        {
            // Disposing the archive writes out its entries and directory. The archive cannot be
            // used after this.
            GiveAssessToReadModifiedData();
            return memoryStream;
        }

        private void GiveAssessToReadModifiedData()
        {
            this.archive?.Dispose();
        }

        public void Dispose()
        {
            // The archive is disposed first so that pending changes are flushed before the stream
            // is closed.
            this.archive?.Dispose();
            this.memoryStream?.Dispose();
        }
    }
}
