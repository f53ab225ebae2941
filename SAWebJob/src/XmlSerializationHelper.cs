/*
 * Converts objects to and from XML strings with XmlSerializer. In both directions the data passes
 * through an in-memory stream encoded as UTF-8.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

internal static class XmlSerializationHelper
{
    internal static string SerializeToXml<T>(T value)
    {
        string xmlData = string.Empty;
        using (MemoryStream memStm = new MemoryStream())
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            XmlTextWriter xtw = new XmlTextWriter(memStm, UTF8Encoding.UTF8);
            serializer.Serialize(xtw, value);
            // The bytes are read back from the writer's underlying stream, which is memStm, and
            // decoded as UTF-8 into the returned string.
            xmlData = ToUTF8String(((MemoryStream)xtw.BaseStream).ToArray());
        }
        return xmlData;
    }

    internal static T DeserializeFromXml<T>(string xmlData)
    {
        T item = default(T);
        // XML that is malformed or does not match T makes Deserialize throw
        // InvalidOperationException.
        using (MemoryStream memStm = new MemoryStream(ToUTF8ByteArray(xmlData)))
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            item = (T)serializer.Deserialize(memStm);
        }
        return item;
    }

    private static string ToUTF8String(Byte[] data)
    {
        return new UTF8Encoding().GetString(data);
    }

    private static Byte[] ToUTF8ByteArray(string xmlString)
    {
        return new UTF8Encoding().GetBytes(xmlString);
    }
}
