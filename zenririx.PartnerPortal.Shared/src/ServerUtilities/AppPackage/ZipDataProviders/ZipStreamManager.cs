/*
 * Reads and rewrites entries of a zip template opened lazily through ZipStream. Every public
 * operation except the entry-level overloads first makes sure the archive exists. Text is written
 * with StreamWriter defaults and read with StreamReader defaults. GetStream closes the archive, so
 * lookups and writes after it fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace zenririx.PartnerPortal.Shared.ServerUtilities.AppPackage.ZipDataProviders
{
    class ZipStreamManager : IDisposable
    {
        private ZipStream zipStream;
        private ZipArchive zipArchive;

        public byte[] SourceTemplate { get; }

        public ZipStreamManager(byte[] sourceTemplate)
        {
            SourceTemplate = sourceTemplate;
        }

        /// <summary>
        /// Matches names ignoring case. Any entry that is not found throws a plain Exception naming
        /// the path.
        /// </summary>
        private ZipArchiveEntry GetFile(string filePath)
        {
            EnsureZipArchiveExist();
            foreach (var file in zipArchive.Entries)
            {
                if (string.Equals(file.FullName, filePath, StringComparison.OrdinalIgnoreCase))
                {
                    return file;
                }
            }

            throw new Exception("No such file: " + filePath);
        }

        public List<ZipArchiveEntry> GetAllFiles()
        {
            EnsureZipArchiveExist();
            return zipArchive.Entries.ToList();
        }

        private void EnsureZipArchiveExist()
        {
            // Opening happens on the first call only. Later calls reuse the archive the first one
            // opened.
            if (zipStream == null)
            {
                this.zipStream = new ZipStream(SourceTemplate);
                this.zipArchive = zipStream.ReadZip();
            }
        }

        public Stream GetStream()
        {
            EnsureZipArchiveExist();
            return zipStream.GetStream();
        }

        public void AddFile(string filePath, string content)
        {
            EnsureZipArchiveExist();
            // CreateEntry does not check for an existing entry, so adding a path that is already
            // present leaves two entries with that name.
            var newFile = zipArchive.CreateEntry(filePath);
            WriteToStream(newFile, content);
        }

        public void WriteToStream(string filePath, string content)
        {
            // A missing path throws here, before anything is deleted.
            var file = GetFile(filePath);
            // Deleting and re-adding gives the file a fresh entry, which moves to the end of the
            // archive's entry list.
            file.Delete();
            AddFile(filePath, content);
        }

        public void WriteToStream(ZipArchiveEntry file, string content)
        {
            using (var entryStream = file.Open())
            {
                // Truncating first stops longer old text from being left behind the new text.
                entryStream.SetLength(0); //  Clear old content
                // StreamWriter's default encoding is UTF-8 without a byte order mark. Disposing it
                // also closes the entry stream.
                using (var sw = new StreamWriter(entryStream))
                {
                    sw.Write(content);
                }
            }
        }

        public void WriteToStream(string filePath, Stream stream)
        {
            // The entry is truncated first, so old content longer than the incoming stream
            // does not remain at the end of the entry.
            using (var entryStream = GetFile(filePath).Open())
            using (var fs = entryStream)
            {
                fs.SetLength(0);
                // Copying starts at the source stream's current position, so a caller that has
                // already read from it has to rewind first.
                stream.CopyTo(fs);
            }
        }

        public string ReadFileFromStream(string filePath)
        {
            var file = GetFile(filePath);
            return ReadFileFromStream(file);
        }

        public string ReadFileFromStream(ZipArchiveEntry file)
        {
            // StreamReader detects a byte order mark and otherwise reads UTF-8.
            using (var entryStream = file.Open())
            using (var sw = new StreamReader(entryStream))
            {
                return sw.ReadToEnd();
            }
        }

        public void Dispose()
        {
            // The archive held in zipArchive is disposed along with zipStream, because they are
            // the same object.
            this.zipStream?.Dispose();
        }
    }
}
