/*
 * Creates and owns the client's networking parts and lets them reach one another through this
 * object's public fields. The constructor builds the TCP transport first, then the JSON response
 * handler, the command handler and the connection-state handler, each of which is given this
 * instance. Desync and deauthentication reported by the JSON response handler are routed into the
 * connection-state handler. Desync, kick and shutdown notifications reach listeners through
 * MessageQueue.Invoke. The HTTP handler and the game-information provider come in later through
 * setters, and authentication dereferences both, so they must be set before connecting starts.
 */
using System;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Net.Command;
using BelsaNex.ClientFramework.Net.Common;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Net.Http;
using BelsaNex.ClientFramework.Net.Response;
using BelsaNex.ClientFramework.Net.Tcp;
using BelsaNex.ClientFramework.Threading.Messaging;

namespace BelsaNex.ClientFramework.Net
{
    public class NetworkHandler : IDisposable
    {
        private bool disposed;

        private IGameInformationProvider provider;
        public readonly TcpHandler tcpHandler;
        public readonly TcpConnectionStateHandler connectionHandler;
        public readonly NetCommandHandler commandHandler;
        public readonly JsonResponseHandler jsonResponseHandler;
        public IHttpHandler httpHandler;

        public static readonly int NetworkTimeout = 10000;
        public static readonly int CommandHttpTimeout = 30000;

        public event EventHandler DesyncEvent;
        public event EventHandler ServerKickEvent;
        public event EventHandler ServerShutdownEvent;

        public NetworkHandler()
        {
            // This must be created first, because the TcpConnectionStateHandler constructor
            // subscribes to events on tcpHandler.Connection and tcpHandler.PacketHandler and would
            // find a null field otherwise.
            tcpHandler = new TcpHandler();
            jsonResponseHandler = new JsonResponseHandler(this);
            jsonResponseHandler.OnDesyncDelegate += OnDesyncDelegate;
            jsonResponseHandler.OnDeauthenticateDelegate += Deauthenticate;
            commandHandler = new NetCommandHandler(this);
            connectionHandler = new TcpConnectionStateHandler(this);
        }

        public TcpConnectionStateHandler GetConnectionStateHandler()
        {
            return connectionHandler;
        }

        public void SetGameInformationProvider(IGameInformationProvider provider)
        {
            this.provider = provider;
        }

        public IGameInformationProvider GetGameInformationProvider()
        {
            return provider;
        }

        private void Deauthenticate()
        {
            connectionHandler.DeAuthenticate();
        }

        public void SetHttpHandler(IHttpHandler handler)
        {
            httpHandler = handler;
        }

        /// <summary>
        /// A desync from response handling disables TCP, which stops retries, disables commands and
        /// disconnects. It also flags the command history for a full Reset on the next connect or
        /// login, then passes the same event args on to DesyncEvent listeners.
        /// </summary>
        private void OnDesyncDelegate(object source, DesyncEventArgs eventArgs)
        {
            connectionHandler.DisableTcp();
            connectionHandler.ForceCallHistoryClear();
            MessageQueue.Invoke(DesyncEvent, this, eventArgs);
        }

        public void ThrowDesync(bool forceInstantReload = false)
        {
            ThrowDesync(Error.FatalSyncError, forceInstantReload);
        }

        /// <summary>
        /// Unlike the response-handler path, this does not request a history clear, so the next
        /// connect does a SoftReset unless a clear is already pending.
        /// </summary>
        public void ThrowDesync(Error error, bool forceInstantReload = false)
        {
            connectionHandler.DisableTcp();
            MessageQueue.Invoke(DesyncEvent, this, new DesyncEventArgs(error, forceInstantReload));
        }

        public void FireKickEvent(object source, EventArgs e)
        {
            MessageQueue.Invoke(ServerKickEvent, source, e);
        }

        public void FireShutdownEvent(object source, EventArgs e)
        {
            MessageQueue.Invoke(ServerShutdownEvent, source, e);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes later calls do nothing. DisableTcp runs on both the Dispose and
        /// the finalizer path, before any child object is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (disposed)
            {
                return;
            }

            connectionHandler.DisableTcp();

            // If disposing equals true, dispose all managed
            // and unmanaged resources.
            if (disposing)
            {
                // Dispose managed resources.
                commandHandler.Dispose();
                // httpHandler is assigned only through SetHttpHandler or the public field, so it
                // may still be null here.
                if (httpHandler != null)
                {
                    httpHandler.Dispose();
                }
                tcpHandler.Dispose();
                connectionHandler.Dispose();
            }
            // Note disposing has been done.
            disposed = true;
        }

        ~NetworkHandler()
        {
            Dispose(false);
        }
    }

    /// <summary>
    /// Each method forwards to FrameworkLogger only when the shared static LogLevel is at or below
    /// that method's own level in the enum's ordering. Setting LogLevel once therefore filters
    /// every network log call.
    /// </summary>
    public static class NetLogger
    {
        public static LogLevel LogLevel;

        public static void Message(string message)
        {
            if (LogLevel <= LogLevel.Message)
            {
                FrameworkLogger.Message(message);
            }
        }

        public static void Warning(string message)
        {
            if (LogLevel <= LogLevel.Warning)
            {
                FrameworkLogger.Warning(message);
            }
        }

        public static void Error(string message)
        {
            if (LogLevel <= LogLevel.Error)
            {
                FrameworkLogger.Error(message);
            }
        }

        public static void Exception(Exception e)
        {
            if (LogLevel <= LogLevel.Exception)
            {
                FrameworkLogger.Exception(e);
            }
        }
    }
}
