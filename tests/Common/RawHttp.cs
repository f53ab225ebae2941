using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace zenririx.Tests.Common
{
    /// <summary>
    /// One HTTP/1.1 exchange on an accepted socket, read and written synchronously, for the tests' own small servers.
    /// Mono's HttpListener in the test process now and then left an accepted request unread for the whole run.
    /// </summary>
    internal static class RawHttp
    {
        /// <summary>Reads the request line, the headers and the body (sized or chunked); gives the request target.</summary>
        public static string ReadRequest(Stream stream, out Dictionary<string, string> headers)
        {
            headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string requestLine = ReadLine(stream);
            for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
            {
                int colon = line.IndexOf(':');
                if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            if (headers.TryGetValue("Content-Length", out var length))
            {
                var body = new byte[int.Parse(length)];
                for (int read = 0, n; read < body.Length && (n = stream.Read(body, read, body.Length - read)) > 0; read += n) { }
            }
            else if (headers.TryGetValue("Transfer-Encoding", out var encoding) && encoding.Contains("chunked"))
            {
                for (int size; (size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0; ReadLine(stream))
                {
                    for (int i = 0; i < size; i++) stream.ReadByte();
                }
                while (ReadLine(stream).Length > 0) { } // trailers, up to the closing empty line
            }
            var parts = requestLine.Split(' ');
            return parts.Length > 1 ? parts[1] : string.Empty;
        }

        public static void WriteResponse(Stream stream, int status, string contentType, string body)
        {
            var content = Encoding.UTF8.GetBytes(body);
            var head = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(status < 400 ? "OK" : "Error")}\r\nContent-Type: {contentType}\r\n" +
                $"Content-Length: {content.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(content, 0, content.Length);
            stream.Flush();
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
            {
                if (b != '\r') line.Append((char)b);
            }
            return line.ToString();
        }
    }
}
