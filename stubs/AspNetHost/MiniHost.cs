// Stands in for IIS (which can't run here; Debian's xsp4 crashes on Mono 6.8): MiniHost hosts one ASP.NET application
// (the API, programs/API) on 127.0.0.1:<port> through Mono.WebServer2's ApplicationServer from Mono's GAC.
// usage: MONO_PATH=stubs/AspNetHost/bin mono stubs/AspNetHost/bin/MiniHost.exe <port> <physicalRoot>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Mono.Unix;
using Mono.Unix.Native;
using Mono.WebServer;

namespace MiniHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port)) { Console.Error.WriteLine("usage: mono MiniHost.exe <port> <physicalRoot>"); return 2; }
            string root = Path.GetFullPath(args[1]);
            // Unlike IIS, which binds its sites to whatever addresses, ports and host names it is
            // configured with, this host listens only on the loopback address and serves the one
            // application at "/".
            var server = new ApplicationServer(new Source(IPAddress.Loopback, port), root);
            server.AddApplication(null, port, "/", root);        // vhost null = any Host header
            // create the app's AppDomain now (fails here if MiniHost.exe is not loadable from <root>/bin, the GAC or MONO_PATH)
            VPathToHost app = server.GetApplicationForPath(null, port, "/", true);
            if (!server.Start(true, 128)) return 1;              // accept loop on a background thread
            Console.WriteLine($"MiniHost: http://127.0.0.1:{port}/ -> {root}");

            var stop = new ManualResetEvent(false);
            new Thread(() => { UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGTERM), new UnixSignal(Signum.SIGINT) }); stop.Set(); }) { IsBackground = true }.Start();
            if (Syscall.fstat(0, out Stat st) == 0 && (st.st_mode & FilePermissions.S_IFMT) == FilePermissions.S_IFIFO)   // stdin is a pipe: EOF = stop
                new Thread(() => { try { while (Console.In.Read() >= 0) { } } catch { } stop.Set(); }) { IsBackground = true }.Start();
            stop.WaitOne();

            Console.WriteLine("MiniHost: stopping");
            server.Stop();                                       // async: closes the socket, unloads the AppDomain
            for (int i = 0; i < 100 && app.AppHost != null; i++) Thread.Sleep(100);   // let Application_End etc. finish
            return 0;
        }
    }

    // main AppDomain: listening socket, one Worker per connection, broker = BaseRequestBroker
    public class Source : WebSource
    {
        readonly IPEndPoint ep;
        public Source(IPAddress addr, int port) { ep = new IPEndPoint(addr, port); }
        /// <summary>
        /// Plain TCP only: unlike IIS, this offers no TLS binding, so the application only ever
        /// receives http requests.
        /// </summary>
        public override Socket CreateSocket()
        {
            var s = new Socket(ep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            s.Bind(ep);
            return s;
        }
        public override Worker CreateWorker(Socket client, ApplicationServer server) => new Conn(client, server);
        public override Type GetApplicationHostType() => typeof(Host);
        public override IRequestBroker CreateRequestBroker() => new BaseRequestBroker();
    }

    public class Conn : Worker
    {
        readonly Socket sock; readonly NetworkStream ns; readonly ApplicationServer server;
        public Conn(Socket s, ApplicationServer srv) { sock = s; server = srv; ns = new NetworkStream(s, true); }

        public override void Run(object state)
        {
            try
            {
                var iwr = new InitialWorkerRequest(ns);
                iwr.ReadRequestData();                           // request line + whatever else arrived
                RequestData rd = iwr.RequestData;
                if (rd == null) { Close(); return; }
                var local = (IPEndPoint)sock.LocalEndPoint; var remote = (IPEndPoint)sock.RemoteEndPoint;
                VPathToHost app = server.GetApplicationForPath(null, local.Port, rd.Path, true);   // creates the AppDomain on first use
                if (app == null) { Close(); return; }
                int id = ((BaseRequestBroker)app.RequestBroker).RegisterRequest(this);
                ((Host)app.AppHost).Handle(id, rd.Verb, rd.Path, rd.QueryString, rd.Protocol, rd.InputBuffer,
                    local.Address.ToString(), local.Port, remote.Address.ToString(), remote.Port);
            }
            catch (Exception e) { Console.Error.WriteLine(e); Close(); }
        }
        public override int Read(byte[] buffer, int position, int size) => ns.Read(buffer, position, size);
        public override void Write(byte[] buffer, int position, int size) => ns.Write(buffer, position, size);
        public override void Flush() => ns.Flush();
        public override bool IsConnected() => sock.Connected;
        public override void Close() { try { sock.Shutdown(SocketShutdown.Both); } catch { } ns.Close(); }
    }

    // app AppDomain (created by System.Web.Hosting.ApplicationHost): so this assembly must be loadable there
    public class Host : BaseApplicationHost
    {
        public void Handle(int id, string verb, string path, string query, string proto, byte[] input,
                           string localAddr, int localPort, string remoteAddr, int remotePort)
            => ProcessRequest(new Req(this, id, verb, path, query, proto, input, localAddr, localPort, remoteAddr, remotePort));
    }

    public class Req : MonoWorkerRequest
    {
        readonly BaseRequestBroker broker; readonly int id;
        readonly string verb, path, filePath, pathInfo, query, proto, localAddr, remoteAddr; readonly int localPort, remotePort;
        byte[] input; int inputLen;                              // bytes after the request line, until headers are parsed
        readonly string[] known = new string[RequestHeaderMaximum];
        readonly List<string[]> unknown = new List<string[]>();
        byte[] preloaded = new byte[0]; long contentLength;
        readonly StringBuilder head = new StringBuilder(); bool headersSent;
        readonly MemoryStream body = new MemoryStream();

        public Req(Host host, int id, string verb, string path, string query, string proto, byte[] input,
                   string localAddr, int localPort, string remoteAddr, int remotePort) : base(host)
        {
            broker = (BaseRequestBroker)host.RequestBroker; this.id = id;
            this.verb = verb; this.path = path; this.query = query ?? ""; this.proto = proto ?? "HTTP/1.0";
            int dot = path.IndexOf('.'), slash = dot < 0 ? -1 : path.IndexOf('/', dot);   // "/x.aspx/more" -> file "/x.aspx", pathinfo "/more"
            filePath = slash < 0 ? path : path.Substring(0, slash); pathInfo = slash < 0 ? "" : path.Substring(slash);
            this.input = input ?? new byte[0]; inputLen = this.input.Length;
            this.localAddr = localAddr; this.localPort = localPort; this.remoteAddr = remoteAddr; this.remotePort = remotePort;
        }

        public override int RequestId => id;

        /// <summary>
        /// Unlike IIS, the body length comes only from Content-Length: a chunked request body is
        /// not decoded, so a request without Content-Length is treated as having no body. A request
        /// whose headers are still unfinished past 64 KiB gets false.
        /// </summary>
        protected override bool GetRequestData()                 // parse headers; the rest of the buffer is preloaded body
        {
            int end;
            while ((end = IndexOfBlankLine(input, inputLen)) < 0)
            {
                if (inputLen > 65536 || broker.Read(id, 8192, out byte[] more) <= 0 || more == null || more.Length == 0) return false;
                Array.Resize(ref input, inputLen + more.Length); Buffer.BlockCopy(more, 0, input, inputLen, more.Length); inputLen += more.Length;
            }
            foreach (string line in Encoding.ASCII.GetString(input, 0, end).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int c = line.IndexOf(':'); if (c <= 0) continue;
                string name = line.Substring(0, c).Trim(), value = line.Substring(c + 1).Trim();
                int k = GetKnownRequestHeaderIndex(name);
                if (k >= 0) known[k] = known[k] == null ? value : known[k] + "," + value; else unknown.Add(new[] { name, value });
            }
            long.TryParse(known[HeaderContentLength], out contentLength);
            int pre = (int)Math.Min(contentLength, inputLen - end);
            preloaded = new byte[pre]; Buffer.BlockCopy(input, end, preloaded, 0, pre);
            if (pre < contentLength && (known[HeaderExpect] ?? "").IndexOf("100-continue", StringComparison.OrdinalIgnoreCase) >= 0)
            { byte[] cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"); broker.Write(id, cont, 0, cont.Length); }
            return true;
        }
        static int IndexOfBlankLine(byte[] b, int len)           // index just past the first CRLF CRLF (headers may be empty)
        {
            if (len >= 2 && b[0] == '\r' && b[1] == '\n') return 2;
            for (int i = 0; i + 3 < len; i++) if (b[i] == '\r' && b[i + 1] == '\n' && b[i + 2] == '\r' && b[i + 3] == '\n') return i + 4;
            return -1;
        }

        // request side
        public override string GetHttpVerbName() => verb;
        public override string GetHttpVersion() => proto;
        public override string GetUriPath() => path;
        public override string GetFilePath() => filePath;       // base class would answer "/" for everything
        public override string GetPathInfo() => pathInfo;
        public override string GetFilePathTranslated() => MapPath(filePath);
        public override string GetQueryString() => query;
        public override byte[] GetQueryStringRawBytes() => Encoding.ASCII.GetBytes(query);
        public override string GetRawUrl() => query.Length > 0 ? path + "?" + query : path;
        public override string GetLocalAddress() => localAddr;
        public override int GetLocalPort() => localPort;
        public override string GetRemoteAddress() => remoteAddr;
        public override string GetRemoteName() => remoteAddr;
        public override int GetRemotePort() => remotePort;
        public override string GetServerName() => (known[HeaderHost] ?? localAddr).Split(':')[0];
        public override string GetKnownRequestHeader(int index) => known[index];
        public override string GetUnknownRequestHeader(string name) => unknown.Find(h => string.Equals(h[0], name, StringComparison.OrdinalIgnoreCase))?[1];
        public override string[][] GetUnknownRequestHeaders() => unknown.ToArray();
        public override byte[] GetPreloadedEntityBody() => preloaded;
        public override int GetPreloadedEntityBodyLength() => preloaded.Length;
        public override int GetPreloadedEntityBody(byte[] buffer, int offset) { Buffer.BlockCopy(preloaded, 0, buffer, offset, preloaded.Length); return preloaded.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() => preloaded.Length >= contentLength;
        public override int GetTotalEntityBodyLength() => (int)contentLength;
        public override int ReadEntityBody(byte[] buffer, int size) => ReadEntityBody(buffer, 0, size);
        public override int ReadEntityBody(byte[] buffer, int offset, int size)
        {
            int n = broker.Read(id, size, out byte[] data);
            if (n > 0) Buffer.BlockCopy(data, 0, buffer, offset, n);
            return Math.Max(n, 0);
        }
        public override bool IsClientConnected() => broker.IsConnected(id);

        // response side: status + headers are buffered until the first flush; System.Web adds Content-Length/chunking itself
        public override void SendStatus(int statusCode, string statusDescription) { head.Clear(); head.Append(proto).Append(' ').Append(statusCode).Append(' ').Append(statusDescription).Append("\r\n"); }
        public override void SendKnownResponseHeader(int index, string value) => SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        public override void SendUnknownResponseHeader(string name, string value) { if (!headersSent) head.Append(name).Append(": ").Append(value).Append("\r\n"); }
        public override bool HeadersSent() => headersSent;
        public override void SendResponseFromMemory(byte[] data, int length) => body.Write(data, 0, length);
        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var f = File.OpenRead(filename)) { f.Seek(offset, SeekOrigin.Begin); var b = new byte[length]; int n = f.Read(b, 0, b.Length); body.Write(b, 0, n); }
        }
        public override void FlushResponse(bool finalFlush)
        {
            if (!headersSent)
            {
                if (head.Length == 0) SendStatus(200, "OK");
                head.Append("Connection: close\r\n\r\n");       // one request per connection keeps this simple
                byte[] h = Encoding.ASCII.GetBytes(head.ToString());
                broker.Write(id, h, 0, h.Length); headersSent = true;
            }
            if (body.Length > 0) { broker.Write(id, body.GetBuffer(), 0, (int)body.Length); body.SetLength(0); }
            broker.Flush(id);
        }
        public override void CloseConnection() => broker.Close(id);   // called by BaseApplicationHost.EndOfRequest
    }
}
