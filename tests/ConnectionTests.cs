/*
 * Runs the client's networking against a local game server from BelsaNex.Stubs, mostly through
 * GameSession, and against plain TcpListeners. The tests cover the order of connection states and
 * the auth and login data sent. They also cover falling back across resolved addresses and
 * reporting a failed lookup, HTTP success and failure, and command ordering after login. Further
 * tests check ping and pong, reconnecting after a dropped socket, and the desync errors raised
 * when auth, login or a command's reply fails. Most tests start the exchange, wait on a condition
 * with Loop, and then assert on what the server recorded and on the states and desyncs the session
 * collected.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using BelsaNex.ClientFramework.Net;
using BelsaNex.ClientFramework.Net.Command;
using BelsaNex.ClientFramework.Net.Common;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Net.Http;
using BelsaNex.ClientFramework.Net.Http.Common;
using BelsaNex.ClientFramework.Net.Tcp;
using BelsaNex.ClientFramework.Net.Tcp.Packet;
using BelsaNex.ClientFramework.Utils;
using BelsaNex.ClientUnity.Net;
using LitJson;
using Xunit;

namespace BelsaNex.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void StartConnectAuthenticatesAndLogsIn()
        {
            using (var session = new GameSession())
            {
                session.Connect();

                // Auth over HTTP comes before the TCP connect, and the login request comes after
                // it, so Ready is reached only once both have succeeded.
                Assert.Equal(new[] { TcpConnectionState.Authenticating, TcpConnectionState.Connecting, TcpConnectionState.Connected, TcpConnectionState.LoginRequest, TcpConnectionState.Ready }, session.states);
                var auth = session.server.Auths[0];
                Assert.Equal("device-1", auth["login_hwid"]);
                Assert.Equal("key", auth["login_key"]);
                Assert.Equal("1.0", auth["client_version"]);
                Assert.False(auth.ContainsKey("swrve_id"));
                // The login line carries the login_code from the auth reply as 32 hex digits,
                // followed by new=1.
                Assert.Matches("^login login_code=[0-9a-f]{32}&new=1$", session.server.ReceivedLines[0]);
                Assert.Empty(session.desyncs);
            }
        }

        [Fact]
        public void ConnectTriesEachAddressAndReportsAFailedLookup()
        {
            using (var connection = new TcpConnection())
            {
                var events = new List<string>();
                connection.ConnectedEvent += (s, e) => events.Add("connected");
                connection.DisconnectedEvent += (s, e) => events.Add("disconnected " + ((TcpDisconnectedEventArgs) e).reason);
                // Names under .invalid never resolve (RFC 6761), and the failed lookup is reported
                // as a disconnect with reason UnableToConnect rather than thrown.
                connection.Connect("unknown.invalid", 80);
                Loop.Until(() => events.Count == 1);
                Assert.Equal("disconnected UnableToConnect", events[0]);

                // The machine's own name resolves to its loopback and interface addresses; only the
                // second one listens.
                var addresses = Dns.GetHostAddresses(Dns.GetHostName());
                // The listener is bound to the second address only, so the connect has to move
                // past the first address to succeed.
                var listener = new TcpListener(addresses[1], 0);
                listener.Start();
                connection.Connect(Dns.GetHostName(), ((IPEndPoint) listener.LocalEndpoint).Port);
                Loop.Until(() => events.Count == 2);
                Assert.Equal("connected", events[1]);
                listener.Stop();
            }
        }

        [Fact]
        public void DisposeWithoutAnHttpHandlerStillDisposesTheConnection()
        {
            var network = new NetworkHandler();
            network.Dispose();
            // The NetworkHandler never got an HTTP handler; the exception on Connect shows that
            // its TCP connection was still disposed.
            Assert.Throws<ObjectDisposedException>(() => network.tcpHandler.Connection.Connect("localhost", 80));
        }

        [Fact]
        public void UnityHttpHandlerPostsAndReportsErrors()
        {
            // Both ports are given as 0, and the URLs are built from Destination instead of from a
            // fixed port.
            using (var server = new BelsaNex.Stubs.GameServer(0, 0, null))
            using (var log = new RecordingLogger())
            {
                server.Start();
                var http = new UnityHttpHandler();
                var responses = new List<HttpResponse>();
                // The body is percent-encoded form data, and the auth the server records shows it
                // decoded as "a b".
                var request = new HttpRequestData(server.Destination + "auth/device", FileUtils.GetBytes("login_hwid=a%20b"));
                request.ResponseEvent += (s, e) => responses.Add(((HttpEventArgs) e).response);
                http.QueueHttpRequest(request);
                Loop.Until(() => responses.Count == 1);
                Assert.Equal(NetworkResult.Success, responses[0].Result);
                Assert.Contains("login_code", FileUtils.GetString(responses[0].Data));
                Assert.Equal("a b", server.Auths[0]["login_hwid"]);

                // Starting and then stopping a listener yields a port that has just been free and
                // now has no listener, so the POST below is refused.
                var closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                var port = ((IPEndPoint) closed.LocalEndpoint).Port;
                closed.Stop();
                var unreachable = new HttpRequestData("http://127.0.0.1:" + port + "/auth/device", new byte[1]);
                unreachable.ResponseEvent += (s, e) => responses.Add(((HttpEventArgs) e).response);
                http.QueueHttpRequest(unreachable);
                Loop.Until(() => responses.Count == 2);
                // A request that fails in transport gets the shared HttpResponse.Error instance
                // rather than a new response.
                Assert.Same(HttpResponse.Error, responses[1]);

                // A null request is logged as an error instead of being thrown.
                http.QueueHttpRequest(null);
                Assert.True(log.Has("error Invalid request as request data is null"));
            }
        }

        [Fact]
        public void CommandsGoOneAtATimeInOrderAfterLogin()
        {
            using (var session = new GameSession())
            {
                var replies = new List<JsonData>();
                foreach (var name in new[] { "build", "train" })
                {
                    var command = new NetCommand(name, "slot=" + name.Length, false);
                    command.ResponseReceived += (s, e) => replies.Add(((NetCommandRequest) s).JsonData);
                    session.network.commandHandler.QueueCommand(command);
                }
                // Even without a connection, the first command is already counted as processing,
                // while the second waits in the command queue.
                Assert.Equal(1, session.network.commandHandler.GetRequestQueue().NumRequestsProcessing());

                session.Connect();
                Loop.Until(() => replies.Count == 2);

                var lines = session.server.ReceivedLines;
                // The request made before the connection was dropped with the old stream, so the
                // calls after login carry the next IDs.
                Assert.Equal(new[] { "call 2 build?slot=5", "call 3 train?slot=5" }, lines.GetRange(1, 2));
                // The server's reply data echoes the command name and request ID, which is how the
                // replies are tied to "build" and "train".
                Assert.Equal("build", (string) replies[0]["data"]["command"]);
                Assert.Equal(3, (int) replies[1]["data"]["request_id"]);
            }
        }

        [Fact]
        public void PingFromTheServerIsAnsweredWithPong()
        {
            using (var session = new GameSession("ping"))
            {
                session.Connect();
                // Passes only once the server has recorded a "pong" line from the client.
                Loop.Until(() => session.server.ReceivedLines.Contains("pong"));
            }
        }

        [Fact]
        public void DroppedSocketReconnectsUntilTcpIsDisabled()
        {
            using (var session = new GameSession())
            {
                session.Connect();
                session.states.Clear();

                session.server.DropConnections();
                // After the drop, the recorded states start with Disconnected and must reach Ready
                // again.
                Loop.Until(() => session.states.Count > 1 && session.State == TcpConnectionState.Ready);
                Assert.Equal(TcpConnectionState.Disconnected, session.states[0]);
                Assert.Equal(2, session.server.Auths.Count);
                var logins = session.server.ReceivedLines.FindAll(line => line.StartsWith("login "));
                Assert.Equal(2, logins.Count);
                // Reconnecting repeats auth, so the second login carries a new code and differs
                // from the first.
                Assert.NotEqual(logins[0], logins[1]);

                session.network.connectionHandler.DisableTcp();
                Loop.Until(() => session.State == TcpConnectionState.Disconnected);
                // For a further second the state must stay Disconnected, with no third auth, which
                // shows that reconnecting stops once TCP is disabled.
                Loop.For(1000);
                Assert.Equal(TcpConnectionState.Disconnected, session.State);
                Assert.Equal(2, session.server.Auths.Count);
            }
        }

        [Fact]
        public void RefusedAuthOrNoServerEndsInDesyncWithoutRetry()
        {
            using (var session = new GameSession())
            {
                // An empty device ID makes auth fail, which ends in ClientUnableToConnect.
                session.game.deviceUid = "";
                session.network.connectionHandler.StartConnect();
                Loop.Until(() => session.desyncs.Count == 1);
                Assert.Equal(Error.ClientUnableToConnect, session.desyncs[0]);

                session.server.Dispose();
                session.network.connectionHandler.StartConnect();
                Loop.Until(() => session.desyncs.Count == 2);
                Assert.Equal(Error.ClientUnableToConnect, session.desyncs[1]);
                Loop.For(1000);
                Assert.Equal(2, session.desyncs.Count);
                // A single recorded auth shows that neither failure led to another attempt.
                Assert.Single(session.server.Auths);
            }
        }

        /// <summary>
        /// The game's HTTP handler here replays the first auth reply, so the reconnect logs in
        /// with a code the server already took.
        /// </summary>
        private class ReplayingHttpHandler : IHttpHandler
        {
            /// <summary>
            /// The first request is forwarded through a real UnityHttpHandler and its response is
            /// kept.
            /// </summary>
            private readonly UnityHttpHandler http = new UnityHttpHandler();
            private HttpResponse first;

            public void QueueHttpRequest(HttpRequestData request)
            {
                if (first != null)
                {
                    // Every later request is answered at once with the stored response, with no
                    // network round trip.
                    request.HandleResponse(first);
                    return;
                }
                var forward = new HttpRequestData(request.uri, request.postData);
                // The response is stored before the original request gets it, so a request made
                // from inside its handler is already answered from the stored response.
                forward.ResponseEvent += (s, e) => request.HandleResponse(first = ((HttpEventArgs) e).response);
                http.QueueHttpRequest(forward);
            }

            public void Dispose()
            {
                http.Dispose();
            }
        }

        [Fact]
        public void LoginWithAUsedCodeIsRefusedWithDesync()
        {
            using (var session = new GameSession())
            {
                // The handler is swapped before Connect, so the first auth is real and gets
                // stored.
                session.network.SetHttpHandler(new ReplayingHttpHandler());
                session.Connect();

                session.server.DropConnections();
                Loop.Until(() => session.desyncs.Count > 0);
                // The short wait lets any further desync show up, so the assertion below checks
                // for exactly one ReLoginRequired.
                Loop.For(200);
                Assert.Equal(new[] { Error.ReLoginRequired }, session.desyncs);
                var logins = session.server.ReceivedLines.FindAll(line => line.StartsWith("login "));
                // Both login lines are identical because the reconnect reused the stored code.
                Assert.Equal(logins[0], logins[1]);
            }
        }

        [Fact]
        public void UnansweredCommandIsSentOnceMoreThenDesyncs()
        {
            using (var session = new GameSession())
            {
                session.Connect();
                var timeouts = 0;
                session.network.commandHandler.CommandTimeoutEvent += (s, e) => timeouts++;
                // The low timeout makes the unanswered call time out within the test's wait.
                session.network.commandHandler.SetCommandResponseTimeout(200);
                // The server keeps recording calls but no longer replies to them.
                session.server.AnswerCalls = false;

                session.network.commandHandler.QueueCommand(new NetCommand("scout", null, false));
                // The pongs written meanwhile, as to a server's pings, don't restamp the call's sent
                // time.
                Loop.Until(() =>
                {
                    session.network.tcpHandler.PacketWriter.Add(new TcpPacket("pong"));
                    return session.desyncs.Count == 1;
                }, 6000);

                Assert.Equal(Error.ClientConnectionTimeout, session.desyncs[0]);
                // The call is sent twice under the same ID 1, with one timeout event per send.
                // After the second timeout the session raises ClientConnectionTimeout, clears the
                // processing queue and ends up disconnected.
                Assert.Equal(2, session.server.ReceivedLines.FindAll(line => line == "call 1 scout").Count);
                Assert.Equal(2, timeouts);
                Assert.Null(session.network.commandHandler.GetRequestQueue().GetProcessingRequests());
                Assert.Equal(TcpConnectionState.Disconnected, session.State);
            }
        }
    }
}
