/*
 * Edits files inside a zip package held in memory. It opens the archive from a byte array through
 * ZipStreamManager, reads, rewrites or renames entries, replaces placeholders with XML-encoded
 * values, and returns the rebuilt archive as a stream. The manager opens the archive on first use.
 * GetStream finishes the archive, so every edit has to come before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using zenririx.PartnerPortal.Shared.ServerUtilities.AppPackage.ZipDataProviders;

namespace zenririx.PartnerPortal.Shared.ServerUtilities.AppPackage
{
    public class Adapter : IDisposable
    {
        private readonly ZipStreamManager manager;

        public Adapter(byte[] sourceTemplate)
        {
            this.manager = new ZipStreamManager(sourceTemplate);
        }

        /// <summary>
        /// The file has to exist already, or the lookup throws. It is replaced by a new entry with
        /// the same name that holds the mapped text.
        /// </summary>
        public void AdaptFile(string fileName, List<PlaceholderMapping> mappings)
        {
            var content = manager.ReadFileFromStream(fileName);
            content = ApplyMappings(content, mappings);
            manager.WriteToStream(fileName, content);
        }

        /// <summary>
        /// The target entry has to exist already. It is truncated and then filled from the stream's
        /// current position.
        /// </summary>
        public void CopyFile(string targetName, Stream stream)
        {
            manager.WriteToStream(targetName, stream);
        }

        /// <summary>
        /// Once this is called the archive is closed, and later reads or edits through this adapter
        /// fail.
        /// </summary>
        public Stream GetStream()
        {
            return manager.GetStream();
        }

        public void Dispose()
        {
            manager.Dispose();
        }

        public string ReadFileContent(string fileName)
        {
            return manager.ReadFileFromStream(fileName);
        }

        public void WriteFileContent(string fileName, string content)
        {
            manager.WriteToStream(fileName, content);
        }

        /// <summary>
        /// Works on a snapshot of the entry list, so entries created during the loop are not
        /// visited again.
        /// </summary>
        internal void ChangeInAllFiles(List<PlaceholderMapping> mappings)
        {
            foreach (var file in manager.GetAllFiles())
            {
                var originalContent = manager.ReadFileFromStream(file);
                var newContent = ApplyMappings(originalContent, mappings);
                var newPath = ApplyMappings(file.FullName, mappings);

                // A mapping that changes the path replaces the entry: the old one is deleted and a
                // new one is added under the new name with the mapped text.
                if (file.FullName != newPath)
                {
                    file.Delete();
                    manager.AddFile(newPath, newContent);
                }
                else if (originalContent != newContent)
                {
                    // An entry whose text does not change is not rewritten.
                    manager.WriteToStream(file, newContent);
                }
            }
        }

        /// <summary>
        /// Mappings are applied one after another, so a later placeholder can match text inserted
        /// by an earlier value. For example, placeholder $n$ with value A&amp;B turns "x $n$" into
        /// "x A&amp;amp;B". An empty Placeholder makes Replace throw, and a null Value makes
        /// XmlEncode throw.
        /// </summary>
        private static string ApplyMappings(string text, List<PlaceholderMapping> mappings)
        {
            return mappings.Aggregate(text, (current, mapping) => current.Replace(mapping.Placeholder, XmlUtility.XmlEncode(mapping.Value)));
        }
    }
}
