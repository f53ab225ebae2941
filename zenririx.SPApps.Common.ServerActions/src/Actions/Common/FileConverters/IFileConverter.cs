/*
 * Declares a converter that reads a file stream and returns converted bytes.
 */
using System.IO;

namespace zenririx.SPApps.Common.ServerActions.Actions.Common.FileConverters
{
    public interface IFileConverter
    {
        byte[] Convert(Stream fileStream);
    }
}
