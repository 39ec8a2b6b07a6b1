/*
 * Manages one TCP client. Connect starts asynchronous DNS resolution, and the callback then tries
 * each returned address in turn, blocking on each attempt until one connects. On success the
 * network stream is published through ConnectedEvent. A failed resolution, or running out of
 * addresses, ends in Disconnect with UnableToConnect, which raises DisconnectedEvent. An exception
 * during a connect attempt also raises DeauthenticateEvent. The client field is shared by these
 * callbacks, Disconnect and Dispose, and the disposed flag makes the callbacks return without
 * acting once the object is disposed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Threading.Messaging;

namespace BelsaNex.ClientFramework.Net.Tcp
{
    public class TcpConnection : IDisposable
    {
        //Private data
        protected TcpClient client;
        private bool disposed;

        //Public events
        public event EventHandler ConnectedEvent;
        public event EventHandler DisconnectedEvent;
        public event EventHandler DeauthenticateEvent;

        public TcpConnection() { }

        private void ResolveDns(string url, int port)
        {
            try
            {
#pragma warning disable
                // The port travels as the async state, so ReceiveDnsResponse can read it back from
                // result.AsyncState.
                Dns.BeginGetHostAddresses(url, ReceiveDnsResponse, port);
#pragma warning restore
            }
            catch (Exception e)
            {
                NetLogger.Exception(e);
                Disconnect(TcpDisconnectReason.UnableToConnect);
            }
        }

        private void ReceiveDnsResponse(IAsyncResult result)
        {
            if (disposed)
            {
                return;
            }
            IPAddress[] addresses = null;
            try
            {
                addresses = Dns.EndGetHostAddresses(result);
            }
            catch (Exception e)
            {
                NetLogger.Exception(e);
                Disconnect(TcpDisconnectReason.UnableToConnect);
                return;
            }

            // A null address array ends the attempt without raising DisconnectedEvent.
            if (addresses == null)
            {
                return;
            }

            var port = (int) result.AsyncState;
            // Addresses are tried in the order DNS returned them, and the first one that connects
            // ends the loop. For example, if the first of two addresses refuses, that client is
            // closed and set to null, and AttemptConnect builds a fresh client for the second.
            for (var i = 0; i < addresses.Length; i++)
            {
                var address = addresses[i];
                if (AttemptConnect(address, port))
                {
                    return;
                }
            }
            Disconnect(TcpDisconnectReason.UnableToConnect);
        }

        private bool AttemptConnect(IPAddress address, int port)
        {
            if (disposed)
            {
                return false;
            }
            // A client is reused only if its socket has the same address family as the target.
            // Moving between IPv4 and IPv6 addresses needs a new TcpClient created for that
            // family.
            if (client == null)
            {
                client = new TcpClient(address.AddressFamily);
            }
            else if (client.Client == null || client.Client.AddressFamily != address.AddressFamily)
            {
                client.Close();
                client = new TcpClient(address.AddressFamily);
            }
            try
            {
                // Blocks until the attempt completes. A refused attempt closes its client, which
                // can't connect again, and returns false, so the next address is tried.
                var attempt = client.BeginConnect(address, port, null, null);
                attempt.AsyncWaitHandle.WaitOne();
                if (!client.Connected)
                {
                    client.Close();
                    client = null;
                    return false;
                }
                ConnectResponse(attempt);
                return true;
            }
            catch (Exception e)
            {
                // An exception raises DeauthenticateEvent and returns false, so the loop in
                // ReceiveDnsResponse goes on to the next address.
                MessageQueue.Invoke(DeauthenticateEvent);
                NetLogger.Exception(e);
                return false;
            }
        }

        private void ConnectResponse(IAsyncResult result)
        {
            if (disposed)
            {
                return;
            }
            try
            {
                if (client == null)
                {
                    NetLogger.Error("Already disconnected. Not throwing a disconnect.");
                    return;
                }
                // EndConnect finishes the begun connect and rethrows its error, if any. The catch
                // below turns that error into a deauthenticate followed by an UnableToConnect
                // disconnect.
                client.EndConnect(result);
                var stream = client.GetStream();
                MessageQueue.Invoke(ConnectedEvent, this, new TcpConnectedEventArgs(stream));
            }
            catch (Exception e)
            {
                MessageQueue.Invoke(DeauthenticateEvent);
                NetLogger.Exception(e);
                Disconnect(TcpDisconnectReason.UnableToConnect);
            }
        }

        /// <summary>
        /// If the client is already connected, this does nothing. Otherwise the result arrives
        /// later as ConnectedEvent or DisconnectedEvent rather than as a return value.
        /// </summary>
        public void Connect(string url, int port)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(ToString());
            }
            if (client != null && client.Connected)
            {
                return;
            }
            ResolveDns(url, port);
        }

        public void Disconnect(TcpDisconnectReason reason)
        {
            if (disposed)
            {
                return;
            }
            try
            {
                // A failed connect is always reported, even before any client was made. Otherwise
                // the event fires only while a client exists, so repeated calls raise it at most
                // once per client.
                if (client != null || reason == TcpDisconnectReason.UnableToConnect)
                {
                    client?.Close();
                    client = null;
                    MessageQueue.Invoke(DisconnectedEvent, this, new TcpDisconnectedEventArgs(this, reason));
                }
            }
            catch (Exception) { return; }
        }

        /// <summary>
        /// This differs from !IsConnected: a client that exists but has lost its connection counts
        /// as not connected, yet not fully disconnected.
        /// </summary>
        public bool IsFullyDisconnected()
        {
            return disposed || client == null;
        }

        public bool IsConnected()
        {
            if (disposed)
            {
                return false;
            }
            return client != null && client.Connected;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The client is closed on both paths but the field stays set. The callbacks and Disconnect
        /// check disposed first, so they do not use it afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (client != null)
            {
                client.Close();
            }
            // Note disposing has been done.
            disposed = true;
        }

        ~TcpConnection()
        {
            Dispose(false);
        }
    }
}
