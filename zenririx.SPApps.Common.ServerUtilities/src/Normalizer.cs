/*
 * Replaces every character the current platform forbids in file names with a chosen character.
 */
using System.IO;

namespace zenririx.SPApps.Common.ServerUtilities;

public class Normalizer
{
    public Normalizer() { }

    public static string ReplaceInvalidFileNameChars(string fileName, char replaceWithChar)
    {
        foreach (char c in Path.GetInvalidFileNameChars())
        {
            // On Windows, "a:b?.txt" with '_' becomes "a_b_.txt"; the forbidden set depends on the
            // platform.
            fileName = fileName.Replace(c, replaceWithChar);
        }
        return fileName;
    }
}
