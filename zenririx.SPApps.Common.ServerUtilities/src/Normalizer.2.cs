/*
 * Replaces each character the current platform disallows in file names with the given character.
 * On Windows, "a/b:c" with '_' becomes "a_b_c".
 */
using System;
using System.IO;

namespace zenririx.SPApps.Common.ServerUtilities
{
    public class Normalizer
    {
        public Normalizer()
        {
        }

        public static string ReplaceInvalidFileNameChars(string fileName, char replaceWithChar)
        {
            foreach (var invalidFileNameChar in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(invalidFileNameChar, replaceWithChar);
            }
            return fileName;
        }
    }
}
