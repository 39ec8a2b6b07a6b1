/*
 * Drives the connection through its states. StartConnect posts device details over HTTP to the
 * auth endpoint, and the reply supplies a server host:port and a login code. The TCP connection is
 * then opened. The first JSON packet is treated as the version message, after which a login packet
 * carrying the code is written. A successful login reply moves the state to Ready and enables the
 * command handler. The version and login reply handlers sit on the JSON packet filter only while
 * those replies are awaited. When the socket drops while reconnecting is enabled, a one-shot timer
 * restarts the whole sequence, and DisableTcp stops this. Failures are raised as desyncs through
 * NetworkHandler.
 */
using System;
using System.Threading;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Net.Common;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Net.Http;
using BelsaNex.ClientFramework.Net.Http.Common;
using BelsaNex.ClientFramework.Net.Response;
using BelsaNex.ClientFramework.Net.Tcp;
using BelsaNex.ClientFramework.Net.Tcp.Filter;
using BelsaNex.ClientFramework.Net.Tcp.Packet;
using BelsaNex.ClientFramework.Threading.Messaging;
using BelsaNex.ClientFramework.Utils;
using LitJson;

namespace BelsaNex.ClientFramework.Net
{
    public class TcpConnectionStateHandler : IDisposable
    {
        //Private static data
        private const int connectionRetryDelay = 500;

        //Private final data
        private readonly object timerLock = new object();
        private readonly NetworkHandler networkHandler;

        //Private data
        private bool disposed;
        /// <summary>
        /// Non-null while a reconnect is scheduled. It is guarded by timerLock because both the
        /// timer thread and callers touch it. StartConnect and Connect return early while it is
        /// set, so a pending retry blocks a manual connect.
        /// </summary>
        private Timer retryTimer;
        private TcpConnectionState state;
        private bool authenticated;
        private string serverAddress;
        private int serverPort;
        private string loginCode;
        /// <summary>
        /// Set by EnableTcp inside Connect and cleared by DisableTcp. It decides whether a
        /// disconnect schedules a retry.
        /// </summary>
        private bool restoreConnection;
        /// <summary>
        /// Set through NetworkHandler's desync path. The next Connect or successful login then
        /// calls commandHandler.Reset instead of SoftReset and clears the flag.
        /// </summary>
        private bool forceHistoryClear;

        //External events
        public event EventHandler StateChangeEvent;

        public TcpConnectionStateHandler(NetworkHandler handler)
        {
            networkHandler = handler;
            state = TcpConnectionState.Disconnected;
            //Set up the packet state change update handlers.
            networkHandler.tcpHandler.Connection.ConnectedEvent += OnConnectedEvent;
            networkHandler.tcpHandler.Connection.DisconnectedEvent += OnDisconnectedEvent;
            networkHandler.tcpHandler.Connection.DeauthenticateEvent += OnDeauthenticateEvent;
            networkHandler.tcpHandler.PacketHandler.OnPacketError += OnTcpPacketError;
        }

        public bool IsEnabled()
        {
            return restoreConnection;
        }

        public void ForceCallHistoryClear()
        {
            forceHistoryClear = true;
        }

        public void Authenticate(string address, int port, string loginCode)
        {
            serverAddress = address;
            serverPort = port;
            this.loginCode = loginCode;
            authenticated = true;
        }

        /// <summary>
        /// Clears the login code but keeps serverAddress and serverPort. A Connect made after this
        /// still opens the socket, but Login then raises a desync because loginCode is null.
        /// </summary>
        public void DeAuthenticate()
        {
            authenticated = false;
            loginCode = null;
        }

        /// <summary>
        /// restoreConnection is cleared before Disconnect, so the DisconnectedEvent it raises does
        /// not schedule a new retry. Disposing the timer under the lock cancels any retry already
        /// pending.
        /// </summary>
        public void DisableTcp()
        {
            restoreConnection = false;
            lock (timerLock)
            {
                if (retryTimer != null)
                {
                    retryTimer.Dispose();
                    retryTimer = null;
                }
            }
            networkHandler.commandHandler.SetEnabled(false);
            networkHandler.tcpHandler.Connection.Disconnect(TcpDisconnectReason.ConnectionDisabled);
        }

        public void EnableTcp()
        {
            restoreConnection = true;
        }

        /// <summary>
        /// The event is raised only when the value actually changes, so setting the same state
        /// twice publishes once.
        /// </summary>
        private void SetState(TcpConnectionState state)
        {
            var stateChanged = this.state != state;

            this.state = state;

            if (stateChanged)
            {
                MessageQueue.Invoke(StateChangeEvent, state);
            }
        }

        public void StartConnect()
        {
            lock (timerLock)
            {
                if (retryTimer != null)
                {
                    return;
                }
            }

            // Ready only logs a warning and still re-runs authentication. Other states are reset
            // to Disconnected when the socket is down. A socket that is still connected in an
            // unexpected state is treated as a desync instead.
            if (state == TcpConnectionState.Ready)
            {
                NetLogger.Warning("Connection is already ready");
            }
            else if (state != TcpConnectionState.Disconnected)
            {
                if (networkHandler.tcpHandler.Connection.IsConnected())
                {
                    networkHandler.ThrowDesync();
                    NetLogger.Warning("Connection was not disconnected");
                    return;
                }

                NetLogger.Warning("Corrected connection state to Disconnected");
                // This assigns the field directly rather than calling SetState, so no
                // StateChangeEvent is raised for the correction. Auth then publishes
                // Authenticating.
                state = TcpConnectionState.Disconnected;
            }
            Auth();
        }

        private void Auth()
        {
            if (disposed)
            {
                return;
            }
            SetState(TcpConnectionState.Authenticating);

            var postParamBuilder = new HttpPostParamBuilder();
            var gameInfoProvider = networkHandler.GetGameInformationProvider();
            // These form fields become the body of the auth request. swrve_id is added only when
            // the provider returns one.
            postParamBuilder.AddParam("login_hwid", gameInfoProvider.GetDeviceUid());
            postParamBuilder.AddParam("login_key", gameInfoProvider.GetLoginKey());
            postParamBuilder.AddParam("device_agent", gameInfoProvider.GetUserAgent());
            postParamBuilder.AddParam("language", gameInfoProvider.GetUserLanguageCode());
            postParamBuilder.AddParam("platform", gameInfoProvider.GetPlatform());
            postParamBuilder.AddParam("client_version", gameInfoProvider.GetServerEnvironment().GetClientVersion());
            var swrveId = gameInfoProvider.GetSwrveId();
            if (swrveId != null)
            {
                postParamBuilder.AddParam("swrve_id", swrveId);
            }

#pragma warning disable
            var requestData = new HttpRequestData(gameInfoProvider.GetServerEnvironment().GetNetworkDestination() + CommandInterface.Auth + "device", FileUtils.GetBytes(postParamBuilder.ToString()));
#pragma warning restore
            requestData.ResponseEvent += AuthResponseReceived;
            networkHandler.httpHandler.QueueHttpRequest(requestData);
        }

        private void AuthResponseReceived(object sender, EventArgs e)
        {
            if (disposed)
            {
                return;
            }
            var args = (HttpEventArgs) e;
            // Replies that arrive after the state has left Authenticating are dropped, so a late
            // reply cannot start a second connect.
            if (state != TcpConnectionState.Authenticating)
            {
                NetLogger.Warning("Not authenticating");
                return;
            }
            var response = args.response;
            if (response == null || response.Result != NetworkResult.Success)
            {
                ThrowDesync(Error.ClientUnableToConnect);
                return;
            }
            var body = HttpEventArgs.GetText(e);
            var data = JsonUtils.ConvertToJsonData(body);
            if (data == null)
            {
                NetLogger.Error("Invalid auth response: " + body);
                ThrowDesync(Error.ClientUnableToConnect);
                return;
            }
            var jsonResponse = networkHandler.jsonResponseHandler.HandleResponse(data);
            if (jsonResponse == null || !jsonResponse.success)
            {
                ThrowDesync(Error.ClientUnableToConnect);
                return;
            }
            var dataToken = data.Get("data");
            var serverString = dataToken.Get("server").GetString(true);
            var loginCode = dataToken.Get("login_code").GetString(true);
            if (serverString == null)
            {
                ThrowDesync(Error.ClientUnableToConnect);
                return;
            }

            if (loginCode == null)
            {
                ThrowDesync(Error.ClientUnableToConnect);
                return;
            }

            // The last colon splits the host from the port. For example, "srv:7000" gives server
            // "srv" and port 7000, while a value with no colon is a desync.
            var colon = serverString.LastIndexOf(':');
            if (colon < 0)
            {
                ThrowDesync(Error.ClientUnableToConnect);
                return;
            }

            var server = serverString.Substring(0, colon);
            var port = int.Parse(serverString.Substring(colon + 1));
            Authenticate(server, port, loginCode);
            // Authenticate stores the server and the login code before Connect reads serverAddress
            // and Login later reads loginCode.
            Connect();
        }

        private void Connect()
        {
            if (disposed)
            {
                return;
            }
            // EnableTcp runs before the retry-timer check, so reconnecting is switched on even
            // when this call returns early because a retry is pending.
            EnableTcp();
            lock (timerLock)
            {
                if (retryTimer != null)
                {
                    return;
                }
            }

            if (!authenticated)
            {
                NetLogger.Error("Called connect, but we are not authenticated! Need to call /auth/device/ first!");
            }

            // Connect and a successful login both use up forceHistoryClear. Whichever runs first
            // after a desync does the full Reset, and the other does a SoftReset.
            if (forceHistoryClear)
            {
                forceHistoryClear = false;
                networkHandler.commandHandler.Reset();
            }
            else
            {
                networkHandler.commandHandler.SoftReset();
            }

            // Subscribed before connecting: the reader starts with the connection and may pass on
            // the version before OnConnectedEvent runs.
            // Removing the handler before adding it keeps repeated connects from subscribing it
            // twice. Removing a handler that is not subscribed does nothing.
            networkHandler.tcpHandler.PacketHandler.GetPacketFilter(TcpPacketType.Json).PacketReceived -= OnVersionResponse;
            networkHandler.tcpHandler.PacketHandler.GetPacketFilter(TcpPacketType.Json).PacketReceived += OnVersionResponse;

            if (serverAddress != null)
            {
                networkHandler.tcpHandler.Connection.Connect(serverAddress, serverPort);
            }
            else
            {
                NetLogger.Error("Server data not set.");
                ThrowDesync(Error.ClientUnableToConnect);
                return;
            }

            // State becomes Connecting only after Connect returns. Connect just starts DNS
            // resolution, and OnConnectedEvent warns if it finds any other state.
            SetState(TcpConnectionState.Connecting);
        }

        private void OnConnectedEvent(object sender, EventArgs e)
        {
            if (disposed)
            {
                return;
            }

            if (state != TcpConnectionState.Connecting)
            {
                NetLogger.Warning("State is not Connecting, is " + state + " instead.");
            }

            SetState(TcpConnectionState.Connected);
        }

        private void OnVersionResponse(object sender, EventArgs e)
        {
            if (disposed)
            {
                return;
            }

            if (state != TcpConnectionState.Connected)
            {
                NetLogger.Warning("State is not Connected, is " + state + " instead.");
            }
            // A packet that fails to parse is a fatal desync. A packet without a version field
            // that parses as a command reply (success, or a set error) logs a warning, then
            // unsubscribes and logs in just as a real version packet does. Any other packet
            // without a version is a fatal desync.
            var args = e as JsonEventArgs;
            if (args == null || args.json == null)
            {
                networkHandler.tcpHandler.PacketHandler.GetPacketFilter(TcpPacketType.Json).PacketReceived -= OnVersionResponse;
                ThrowDesync(Error.FatalSyncError);
                return; //We could not parse the json.
            }
            var data = args.json;
            if (data.Get("version").GetString(true) == null)
            {
                var response = new JsonResponse(data);
                if (response.success || response.error != Error.None)
                {
                    NetLogger.Warning("Received command response as version response, ignoring...");
                }
                else
                {
                    networkHandler.tcpHandler.PacketHandler.GetPacketFilter(TcpPacketType.Json).PacketReceived -= OnVersionResponse;
                    NetLogger.Warning("Not a valid version response");
                    ThrowDesync(Error.FatalSyncError);
                    return;
                }
            }
            networkHandler.tcpHandler.PacketHandler.GetPacketFilter(TcpPacketType.Json).PacketReceived -= OnVersionResponse;
            Login();
        }

        private void Login()
        {
            if (loginCode == null)
            {
                NetLogger.Error("Invalid login code");
                ThrowDesync(Error.FatalSyncError);
                return;
            }

            var postParamBuilder = new HttpPostParamBuilder();
            postParamBuilder.AddParam("login_code", loginCode);
            // Sends 1 when the command request queue's IsNew returns true, otherwise 0.
            postParamBuilder.AddParam("new", networkHandler.commandHandler.GetRequestQueue().IsNew() ? 1 : 0);

            // This uses the same remove-then-add pattern as Connect, because a RetryRequest reply
            // calls Login again.
            networkHandler.tcpHandler.PacketHandler.GetPacketFilter(TcpPacketType.Json).PacketReceived -= OnLoginResponse;
            networkHandler.tcpHandler.PacketHandler.GetPacketFilter(TcpPacketType.Json).PacketReceived += OnLoginResponse;

            // The login is queued on the writer as the text "login " followed by the builder's
            // encoded parameters.
            var packet = new TcpPacket("login " + postParamBuilder);
            networkHandler.tcpHandler.PacketWriter.Add(packet);
            SetState(TcpConnectionState.LoginRequest);
        }

        private void OnLoginResponse(object sender, EventArgs e)
        {
            if (disposed)
            {
                return;
            }

            // Packets queued with this handler before the login was answered are not login replies.
            if (state != TcpConnectionState.LoginRequest)
            {
                NetLogger.Warning("State is not LoginRequest, is " + state + " instead.");
                return;
            }
            networkHandler.tcpHandler.PacketHandler.GetPacketFilter(TcpPacketType.Json).PacketReceived -= OnLoginResponse;
            var args = e as JsonEventArgs;
            if (args == null || args.json == null)
            {
                NetLogger.Error("Invalid login response");
                ThrowDesync(Error.FatalSyncError);
                return; //We could not parse the json.
            }

            var data = args.json;
            // TcpCommandProtocolHandler hands this reply, which has no request_id, to
            // JsonResponseHandler, which raises the desync for a desync error.
            var response = new JsonResponse(data);
            if (!response.success)
            {
                // RetryRequest resends the login over the same socket. The handler was removed
                // above, and Login adds it back.
                if (response.error == Error.RetryRequest)
                {
                    if (networkHandler.tcpHandler.Connection.IsConnected())
                    {
                        Login();
                    }
                    else
                    {
                        NetLogger.Warning("Received a retry request, but no longer connected.");
                    }
                    return;
                }

                // Desync errors are skipped here because the response handler already raises them,
                // so each failure is reported once.
                if (!ErrorUtils.IsDesyncError(response.error))
                {
                    ThrowDesync(response.error);
                }
                return;
            }
            // The login code is cleared after success, so a reconnect through RetryConnectCallback
            // goes through StartConnect and fetches a new one over HTTP.
            loginCode = null;
            SetState(TcpConnectionState.Ready);
            if (forceHistoryClear)
            {
                forceHistoryClear = false;
                networkHandler.commandHandler.Reset();
            }
            else
            {
                networkHandler.commandHandler.SoftReset();
            }
            // This reverses the SetEnabled(false) done by DisableTcp, and it runs only after the
            // command history has been reset.
            networkHandler.commandHandler.SetEnabled(true);
            networkHandler.commandHandler.Ready();
        }

        private void OnDisconnectedEvent(object sender, EventArgs e)
        {
            if (disposed)
            {
                return;
            }

            // Both reply handlers are detached so a later connection starts with neither attached.
            // Connect and Login add them again when needed.
            var filter = networkHandler.tcpHandler.PacketHandler.GetPacketFilter(TcpPacketType.Json);

            filter.PacketReceived -= OnVersionResponse;
            filter.PacketReceived -= OnLoginResponse;

            SetState(TcpConnectionState.Disconnected);

            // An existing timer is kept, so a burst of disconnects schedules at most one retry.
            if (restoreConnection)
            {
                lock (timerLock)
                {
                    if (retryTimer == null)
                    {
                        // Fires once after connectionRetryDelay milliseconds.
                        retryTimer = new Timer(RetryConnectCallback, null, connectionRetryDelay, Timeout.Infinite);
                    }
                }
            }
        }

        private void OnTcpPacketError(object sender, EventArgs e)
        {
        }

        private void ThrowDesync(Error error)
        {
            networkHandler.ThrowDesync(error);
        }

        private void OnDeauthenticateEvent(object sender, EventArgs e)
        {
            DeAuthenticate();
        }

        /// <summary>
        /// The callback disposes its own timer first, because StartConnect and Connect return early
        /// while retryTimer is set. The retry is dropped if reconnecting was turned off in the
        /// meantime or the state is no longer Disconnected.
        /// </summary>
        private void RetryConnectCallback(object state)
        {
            lock (timerLock)
            {
                if (retryTimer != null)
                {
                    retryTimer.Dispose();
                    retryTimer = null;
                }
            }
            if (disposed || !restoreConnection || this.state != TcpConnectionState.Disconnected)
            {
                return;
            }
            StartConnect();
        }

        public TcpConnectionState GetConnectionState()
        {
            return state;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The event subscriptions are removed only when disposing. The timer is disposed on both
        /// the Dispose and the finalizer path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            // If disposing equals true, dispose all managed
            // and unmanaged resources.
            if (disposing)
            {
                // Dispose managed resources.
                networkHandler.tcpHandler.Connection.ConnectedEvent -= OnConnectedEvent;
                networkHandler.tcpHandler.Connection.DisconnectedEvent -= OnDisconnectedEvent;
                networkHandler.tcpHandler.Connection.DeauthenticateEvent -= OnDeauthenticateEvent;
                networkHandler.tcpHandler.PacketHandler.OnPacketError -= OnTcpPacketError;
            }
            // Call the appropriate methods to clean up
            // unmanaged resources here.
            // If disposing is false,
            // only the following code is executed.
            if (retryTimer != null)
            {
                retryTimer.Dispose();
                retryTimer = null;
            }
            // Note disposing has been done.
            disposed = true;
        }

        ~TcpConnectionStateHandler()
        {
            Dispose(false);
        }
    }
}
