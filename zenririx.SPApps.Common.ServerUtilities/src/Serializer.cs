/*
 * Converts objects to and from XML strings with XmlSerializer. Deserialize catches any failure,
 * writes its message in red to the console, and returns default(T), which is null for reference
 * types, so callers must check the result.
 */
using System.IO;
using System.Xml.Serialization;

namespace zenririx.SPApps.Common.ServerUtilities;

public static class Serializer
{
    public static string Serialize<T>(T obj) where T : new ()
    {
        // A serializer built for T throws here if T cannot be XML-serialized.
        var ser = new XmlSerializer(typeof(T));
        using (var writer = new StringWriter())
        {
            ser.Serialize(writer, obj);
            return writer.ToString();
        }
    }

    public static T Deserialize<T>(string xml) where T : new()
    {
        var ser = new XmlSerializer(typeof(T));
        using (var reader = new StringReader(xml))
        {
            try
            {
                return (T)ser.Deserialize(reader);
            }
            // In case of exception, just display the issue in the console.
            catch (System.Exception e)
            {
                System.Console.ForegroundColor = System.ConsoleColor.Red;
                System.Console.WriteLine(e.Message);
                return default(T);
            }
        }
    }
}
