/*
 * Converts objects to and from XML text with XmlSerializer, passing the data through an in-memory
 * stream encoded as UTF-8 in both directions.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

internal static class XmlHelper
{
    internal static string SerializeToXml<T>(T objectToSerialize)
    {
        string retVal;
        using (var xmlStream = new MemoryStream())
        {
            var xmlserializer = new XmlSerializer(typeof(T));
            var xmldReader = new XmlTextWriter(xmlStream, Encoding.UTF8);
            xmlserializer.Serialize(xmldReader, objectToSerialize);
            // The bytes are taken from the stream the writer wrote into and turned back into a
            // string with UTF-8.
            retVal = Decode(((MemoryStream)xmldReader.BaseStream).ToArray());
        }
        return retVal;
    }

    internal static T DeserializeFromXml<T>(string xml)
    {
        T mInstance;
        mInstance = default(T);
        // The text is encoded to UTF-8 bytes, and the serializer then reads the object straight
        // from that stream.
        using (var xmlStream = new MemoryStream(Encode(xml)))
        {
            var xmlserializer = new XmlSerializer(typeof(T));
            var xmlr = new XmlTextWriter(xmlStream, Encoding.UTF8);
            mInstance = (T)xmlserializer.Deserialize(xmlStream);
        }
        return mInstance;
    }

    private static string Decode(byte[] buffer) => new UTF8Encoding().GetString(buffer);
    private static byte[] Encode(string value) => new UTF8Encoding().GetBytes(value);
}
