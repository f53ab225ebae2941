/*
 * Converts objects of type T to XML text and back with XmlSerializer.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace zenririx.SPApps.Common.ServerUtilities
{
    public static class Serializer
    {
        public static string Serialize<T>(T obj) where T : new()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringWriter textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, obj);
                // StringWriter reports UTF-16, so the XML declaration names utf-16 even though a
                // .NET string is returned.
                return textWriter.ToString();
            }
        }

        public static T Deserialize<T>(string xml) where T : new()
        {
            XmlSerializer xs = new XmlSerializer(typeof(T));
            using (StringReader textReader = new StringReader(xml))
            {
                try
                {
                    return (T)xs.Deserialize(textReader);
                }
                catch (Exception e)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(e.Message);
                    // For reference types this returns null, so callers must check the result
                    // rather than expect an exception.
                    return default(T);
                }

            }
        }
    }
}
