// Stand-in for the game server (which can't be had): it speaks the client's wire protocol on
// loopback and keeps no game rules.

using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace BelsaNex.Stubs
{
    /// <summary>
    /// Stand-in for the game server: HTTP device auth that hands out login codes, and a TCP
    /// line/frame protocol that accepts logins, answers calls and pushes the lines of a file.
    /// </summary>
    public class GameServer : IDisposable
    {
        private const string VersionText = "stand-in";

        private static readonly UTF8Encoding Utf8 = new UTF8Encoding(false);

        private readonly object stateLock = new object();
        private readonly HashSet<string> unusedCodes = new HashSet<string>();
        private readonly List<Dictionary<string, string>> auths = new List<Dictionary<string, string>>();
        private readonly List<string> receivedLines = new List<string>();
        private readonly List<Connection> connections = new List<Connection>();
        private readonly string pushFile;

        private HttpListener httpListener;
        private TcpListener tcpListener;
        private Task httpTask;
        private Task tcpTask;
        private bool disposed;

        /// <summary>
        /// Creates the server; nothing is bound until Start. A port of 0 means any free port.
        /// </summary>
        /// <param name="httpPort">Port for the HTTP auth endpoint, or 0.</param>
        /// <param name="tcpPort">Port for the TCP game connection, or 0.</param>
        /// <param name="pushFile">File whose non-empty lines are sent after each login, or null.</param>
        public GameServer(int httpPort, int tcpPort, string pushFile)
        {
            HttpPort = httpPort;
            TcpPort = tcpPort;
            this.pushFile = pushFile;
        }

        /// <summary>
        /// The HTTP port; after Start it holds the port actually bound.
        /// </summary>
        public int HttpPort { get; private set; }

        /// <summary>
        /// The TCP port; after Start it holds the port actually bound.
        /// </summary>
        public int TcpPort { get; private set; }

        /// <summary>
        /// The network destination the client is given: "http://127.0.0.1:&lt;HttpPort&gt;/".
        /// </summary>
        public string Destination
        {
            get { return "http://127.0.0.1:" + HttpPort + "/"; }
        }

        /// <summary>
        /// While true, "call" lines are answered; while false they are only recorded.
        /// </summary>
        public bool AnswerCalls { get; set; } = true;

        /// <summary>
        /// A copy of the decoded form fields of each auth request, in the order received.
        /// </summary>
        public List<Dictionary<string, string>> Auths
        {
            get
            {
                lock (stateLock)
                {
                    return new List<Dictionary<string, string>>(auths);
                }
            }
        }

        /// <summary>
        /// A copy of every TCP line received from any client, in the order received.
        /// </summary>
        public List<string> ReceivedLines
        {
            get
            {
                lock (stateLock)
                {
                    return new List<string>(receivedLines);
                }
            }
        }

        /// <summary>
        /// Binds both listeners on 127.0.0.1 and starts serving.
        /// </summary>
        public void Start()
        {
            tcpListener = new TcpListener(IPAddress.Loopback, TcpPort);
            tcpListener.Start();
            TcpPort = ((IPEndPoint)tcpListener.LocalEndpoint).Port;

            if (HttpPort == 0)
            {
                HttpPort = FindFreePort();
            }
            httpListener = new HttpListener();
            httpListener.Prefixes.Add(Destination);
            httpListener.Start();

            tcpTask = Task.Run(AcceptTcpAsync);
            httpTask = Task.Run(AcceptHttpAsync);
        }

        /// <summary>
        /// Closes every open client socket; the server keeps listening.
        /// </summary>
        public void DropConnections()
        {
            List<Connection> open;
            lock (stateLock)
            {
                open = new List<Connection>(connections);
            }
            foreach (var connection in open)
            {
                connection.Client.Close();
            }
        }

        /// <summary>
        /// Stops both listeners, closes all sockets and waits for the serving tasks to end.
        /// Safe to call more than once.
        /// </summary>
        public void Dispose()
        {
            var tasks = new List<Task>();
            lock (stateLock)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                foreach (var connection in connections)
                {
                    if (connection.Task != null)
                    {
                        tasks.Add(connection.Task);
                    }
                }
            }
            if (tcpListener != null)
            {
                tcpListener.Stop();
            }
            if (httpListener != null)
            {
                httpListener.Close();
            }
            DropConnections();
            if (tcpTask != null)
            {
                tasks.Add(tcpTask);
            }
            if (httpTask != null)
            {
                tasks.Add(httpTask);
            }
            try
            {
                Task.WaitAll(tasks.ToArray(), TimeSpan.FromSeconds(5));
            }
            catch (AggregateException)
            {
                // The tasks end by failing on their closed listeners and sockets.
            }
        }

        private static int FindFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private bool IsDisposed()
        {
            lock (stateLock)
            {
                return disposed;
            }
        }

        private async Task AcceptHttpAsync()
        {
            while (!IsDisposed())
            {
                HttpListenerContext context;
                try
                {
                    context = await httpListener.GetContextAsync();
                }
                catch (Exception) when (IsDisposed())
                {
                    return;
                }
                try
                {
                    HandleHttp(context);
                }
                catch (Exception)
                {
                    // The requester went away; nothing to do.
                }
            }
        }

        private void HandleHttp(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/auth/device")
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }

            string body;
            using (var reader = new StreamReader(request.InputStream, Utf8))
            {
                body = reader.ReadToEnd();
            }
            var fields = ParseForm(body);

            string json;
            lock (stateLock)
            {
                auths.Add(fields);
                string hwid;
                if (!fields.TryGetValue("login_hwid", out hwid) || hwid.Length == 0)
                {
                    json = WriteJson(writer =>
                    {
                        writer.WriteBoolean("success", false);
                        writer.WriteNumber("error", 10003);
                    });
                }
                else
                {
                    var code = Guid.NewGuid().ToString("N");
                    unusedCodes.Add(code);
                    json = WriteJson(writer =>
                    {
                        writer.WriteBoolean("success", true);
                        writer.WriteStartObject("data");
                        writer.WriteString("server", "127.0.0.1:" + TcpPort);
                        writer.WriteString("login_code", code);
                        writer.WriteEndObject();
                    });
                }
            }

            var bytes = Utf8.GetBytes(json);
            response.StatusCode = 200;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static Dictionary<string, string> ParseForm(string text)
        {
            var fields = new Dictionary<string, string>();
            foreach (var pair in text.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                var equals = pair.IndexOf('=');
                var name = equals < 0 ? pair : pair.Substring(0, equals);
                var value = equals < 0 ? "" : pair.Substring(equals + 1);
                fields[WebUtility.UrlDecode(name)] = WebUtility.UrlDecode(value);
            }
            return fields;
        }

        private static string WriteJson(Action<Utf8JsonWriter> writeMembers)
        {
            var options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, options))
                {
                    writer.WriteStartObject();
                    writeMembers(writer);
                    writer.WriteEndObject();
                }
                return Utf8.GetString(stream.ToArray());
            }
        }

        private async Task AcceptTcpAsync()
        {
            while (!IsDisposed())
            {
                TcpClient client;
                try
                {
                    client = await tcpListener.AcceptTcpClientAsync();
                }
                catch (Exception) when (IsDisposed())
                {
                    return;
                }
                var connection = new Connection(client);
                lock (stateLock)
                {
                    if (disposed)
                    {
                        client.Close();
                        return;
                    }
                    connections.Add(connection);
                    connection.Task = Task.Run(() => ServeAsync(connection));
                }
            }
        }

        private async Task ServeAsync(Connection connection)
        {
            try
            {
                var stream = connection.Client.GetStream();
                SendFrame(connection, WriteJson(writer => writer.WriteString("version", VersionText)));
                using (var reader = new StreamReader(stream, Utf8))
                {
                    string line;
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        lock (stateLock)
                        {
                            receivedLines.Add(line);
                        }
                        HandleLine(connection, line);
                    }
                }
            }
            catch (Exception)
            {
                // The socket was closed by the client, DropConnections or Dispose.
            }
            finally
            {
                connection.Client.Close();
                lock (stateLock)
                {
                    connections.Remove(connection);
                }
            }
        }

        private void HandleLine(Connection connection, string line)
        {
            if (line.StartsWith("login ", StringComparison.Ordinal))
            {
                string code;
                ParseForm(line.Substring("login ".Length)).TryGetValue("login_code", out code);
                bool accepted;
                lock (stateLock)
                {
                    accepted = code != null && unusedCodes.Remove(code);
                }
                if (!accepted)
                {
                    SendFrame(connection, WriteJson(writer =>
                    {
                        writer.WriteBoolean("success", false);
                        writer.WriteNumber("error", 10006);
                    }));
                    return;
                }
                SendFrame(connection, WriteJson(writer => writer.WriteBoolean("success", true)));
                if (pushFile != null)
                {
                    foreach (var pushLine in File.ReadAllLines(pushFile))
                    {
                        if (pushLine.Length > 0)
                        {
                            SendFrame(connection, pushLine);
                        }
                    }
                }
            }
            else if (line.StartsWith("call ", StringComparison.Ordinal))
            {
                var rest = line.Substring("call ".Length);
                var space = rest.IndexOf(' ');
                long id;
                if (!AnswerCalls || space < 0 || !long.TryParse(rest.Substring(0, space), out id))
                {
                    return;
                }
                var target = rest.Substring(space + 1);
                var question = target.IndexOf('?');
                var command = question < 0 ? target : target.Substring(0, question);
                var parameters = question < 0 ? "" : target.Substring(question + 1);
                SendFrame(connection, WriteJson(writer =>
                {
                    writer.WriteBoolean("success", true);
                    writer.WriteStartObject("data");
                    writer.WriteNumber("request_id", id);
                    writer.WriteString("command", command);
                    writer.WriteString("params", parameters);
                    writer.WriteEndObject();
                }));
            }
        }

        private static void SendFrame(Connection connection, string text)
        {
            var payload = Utf8.GetBytes(text + "\n");
            var frame = new byte[4 + payload.Length];
            BinaryPrimitives.WriteInt32BigEndian(frame, payload.Length);
            Buffer.BlockCopy(payload, 0, frame, 4, payload.Length);
            lock (connection.WriteLock)
            {
                connection.Client.GetStream().Write(frame, 0, frame.Length);
            }
        }

        private sealed class Connection
        {
            public readonly TcpClient Client;
            public readonly object WriteLock = new object();
            public Task Task;

            public Connection(TcpClient client)
            {
                Client = client;
            }
        }
    }
}
