// Stand-in for the management server, written from this program's calls (the real one commands
// other machines and is not rebuilt). This file: HTTPS on 127.0.0.1 (TcpListener + SslStream with
// the certificate made for it, cert/server.pfx, password "stub"), HTTP/1.1, one request per connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ManagementServer
{
    public class Server : IDisposable
    {
        public const string CertPassword = "stub";

        /// <summary>What the answers come from; lock it when changing it while the server runs.</summary>
        public Store Store { get; private set; } = new Store();
        /// <summary>The JSON file the store is kept in (null: memory only). Set before Start.</summary>
        public string StoreFile;
        /// <summary>One line per request, when set.</summary>
        public Action<string> Log;
        public int Port { get; private set; }
        /// <summary>The baseDomain of sys.endpoint.json: the client calls https://{BaseDomain}/prod-api/….</summary>
        public string BaseDomain => "127.0.0.1:" + Port;

        TcpListener _listener;
        X509Certificate2 _cert;
        DateTime _storeStamp;
        readonly object _gate = new object();

        /// <summary>Listens on 127.0.0.1:port (0: a free port, then read Port).</summary>
        public void Start(int port)
        {
            using (var s = typeof(Server).Assembly.GetManifestResourceStream("server.pfx"))
            using (var m = new MemoryStream())
            {
                s.CopyTo(m);
                _cert = new X509Certificate2(m.ToArray(), CertPassword, X509KeyStorageFlags.Exportable);
            }
            if (StoreFile != null) ReloadIfChanged(true);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "ManagementServer" }.Start();
        }

        public void Stop()
        {
            _listener?.Stop();
            _listener = null;
        }

        public void Dispose() => Stop();

        /// <summary>The text of a sys.endpoint.json (Base64 of UTF-8 JSON, as EndpointConfig reads it) that points the client here.</summary>
        public static string EndpointFileText(string baseDomain, string version = "1.0.0.0")
        {
            var json = new JObject
            {
                ["baseDomain"] = baseDomain,
                ["vendors"] = new JObject { [baseDomain] = new JObject { ["vendorName"] = "ManagementServer stand-in", ["baseDomain"] = baseDomain, ["version"] = version, ["features"] = new JObject() } },
            };
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None)));
        }

        void Accept()
        {
            var listener = _listener;
            while (true)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); }
                catch { return; } // stopped
                Task.Run(() => Serve(c));
            }
        }

        void Serve(TcpClient c)
        {
            string line = null;
            try
            {
                c.ReceiveTimeout = c.SendTimeout = 30000;
                using (c)
                using (var ssl = new SslStream(c.GetStream(), false))
                {
                    ssl.AuthenticateAsServer(_cert, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                    var head = ReadHead(ssl);
                    if (head == null) return;
                    line = head[0];
                    var parts = line.Split(' ');
                    var req = new Request { Method = parts[0].ToUpperInvariant() };
                    for (int i = 1; i < head.Length; i++)
                    {
                        int colon = head[i].IndexOf(':');
                        if (colon > 0) req.Headers[head[i].Substring(0, colon).Trim()] = head[i].Substring(colon + 1).Trim();
                    }
                    // The /prod-api prefix is left out of the routes. A repeated slash (…/prod-api//api/…) is an empty segment, which
                    // no route has: it is refused, as a strict server does.
                    var path = parts[1].Split('?')[0].TrimStart('/');
                    req.Path = path.StartsWith("prod-api/", StringComparison.OrdinalIgnoreCase) ? path.Substring(9) : path;
                    if (string.Equals(req.Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase)) Write(ssl, "HTTP/1.1 100 Continue\r\n\r\n");
                    req.Body = ReadBody(ssl, req);
                    Reply reply;
                    lock (_gate)
                    {
                        if (StoreFile != null) ReloadIfChanged(false);
                        var s = Store;
                        var text = Encoding.UTF8.GetString(req.Body);
                        try { req.Json = text.Trim().Length > 0 ? JToken.Parse(text) : null; } catch { req.Json = null; }
                        req.Record = new Received { Time = DateTime.Now, Method = req.Method, Path = req.Path, Range = req.Header("Range"), Body = req.Json ?? (text.Length > 0 && !(req.Header("Content-Type") ?? "").StartsWith("multipart") ? text : null) };
                        lock (s)
                        {
                            reply = Routes.Dispatch(s, req);
                            s.Received.Add(req.Record);
                            if (s.Received.Count > 2000) s.Received.RemoveAt(0);
                        }
                        if (StoreFile != null) { Store.Save(StoreFile); _storeStamp = File.GetLastWriteTimeUtc(StoreFile); }
                    }
                    Log?.Invoke($"{req.Method} /{req.Path} -> {reply.Status}");
                    var sb = new StringBuilder($"HTTP/1.1 {reply.Status} {Reason(reply.Status)}\r\nContent-Type: {reply.ContentType}\r\nContent-Length: {reply.Body.Length}\r\nConnection: close\r\n");
                    foreach (var h in reply.Headers) sb.Append(h).Append("\r\n");
                    Write(ssl, sb.Append("\r\n").ToString());
                    if (reply.CutAfter > 0 && reply.CutAfter < reply.Body.Length)
                    {
                        ssl.Write(reply.Body, 0, (int)reply.CutAfter);
                        ssl.Flush();
                        // Left time to read what was sent, then reset (not a clean end, which Mono would take for one).
                        Thread.Sleep(1000);
                        c.Client.LingerState = new LingerOption(true, 0);
                        c.Client.Close();
                        return;
                    }
                    ssl.Write(reply.Body, 0, reply.Body.Length);
                    ssl.Flush();
                }
            }
            catch (Exception ex)
            {
                Log?.Invoke($"{line ?? "(no request)"}: {ex.GetType().Name}: {ex.Message}");
            }
        }

        void ReloadIfChanged(bool first)
        {
            var stamp = File.Exists(StoreFile) ? File.GetLastWriteTimeUtc(StoreFile) : DateTime.MinValue;
            if (!first && stamp == _storeStamp) return;
            try { Store = Store.Load(StoreFile); }
            catch (Exception ex) { Log?.Invoke("store not read, the last one stays: " + ex.Message); }
            if (first) Store.Save(StoreFile);
            _storeStamp = File.Exists(StoreFile) ? File.GetLastWriteTimeUtc(StoreFile) : stamp;
        }

        static string[] ReadHead(Stream s)
        {
            var buf = new List<byte>();
            while (buf.Count < 65536)
            {
                int b = s.ReadByte();
                if (b < 0) return null;
                buf.Add((byte)b);
                int n = buf.Count;
                if (n >= 4 && buf[n - 4] == '\r' && buf[n - 3] == '\n' && buf[n - 2] == '\r' && buf[n - 1] == '\n')
                    return Encoding.GetEncoding(28591).GetString(buf.ToArray(), 0, n - 4).Split(new[] { "\r\n" }, StringSplitOptions.None);
            }
            return null;
        }

        static byte[] ReadBody(Stream s, Request req)
        {
            var m = new MemoryStream();
            if (string.Equals(req.Header("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase))
            {
                for (int size; (size = Convert.ToInt32(ReadLine(s).Split(';')[0].Trim(), 16)) > 0; ReadLine(s)) Copy(s, m, size);
                while (ReadLine(s).Length > 0) { } // trailers
            }
            else if (long.TryParse(req.Header("Content-Length"), out var length)) Copy(s, m, length);
            return m.ToArray();
        }

        static string ReadLine(Stream s)
        {
            var sb = new StringBuilder();
            for (int b; (b = s.ReadByte()) >= 0 && b != '\n';) if (b != '\r') sb.Append((char)b);
            return sb.ToString();
        }

        static void Copy(Stream from, Stream to, long count)
        {
            var buf = new byte[81920];
            while (count > 0)
            {
                int n = from.Read(buf, 0, (int)Math.Min(buf.Length, count));
                if (n <= 0) throw new EndOfStreamException();
                to.Write(buf, 0, n);
                count -= n;
            }
        }

        static void Write(Stream s, string text)
        {
            var bytes = Encoding.GetEncoding(28591).GetBytes(text);
            s.Write(bytes, 0, bytes.Length);
        }

        static string Reason(int status) =>
            status == 200 ? "OK" : status == 206 ? "Partial Content" : status == 404 ? "Not Found" : status == 416 ? "Range Not Satisfiable" : "Error";
    }
}
