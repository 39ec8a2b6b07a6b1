/*
 * Drives sending of queued network commands, one in-flight request at a time, and reacts to their
 * outcomes. QueueCommand adds to the NetCommandQueue, and PushNextRequests moves commands with met
 * prerequisites into the NetCommandProcessQueue and hands them to the TCP protocol handler.
 * Replies and failures return through each command's events into OnRequestReceived and
 * OnRequestFailed, which remove, retry, drop or escalate to a desync through the NetworkHandler. A
 * repeating poll timer and a one-shot retry timer marshal their callbacks onto the main loop
 * through MessageQueue.Invoke, and retry state is shared by the failure, success and reset paths.
 */
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Net.Command.Protocol;
using BelsaNex.ClientFramework.Net.Common;
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Net.Tcp;
using BelsaNex.ClientFramework.Threading.Messaging;
using BelsaNex.ClientFramework.Time;
using BelsaNex.ClientFramework.Utils;
using System;
using System.Collections.Generic;

namespace BelsaNex.ClientFramework.Net.Command
{
    public class NetCommandHandler : IDisposable
    {

        public static readonly int ReconnectTimeoutSeconds = 120;
        private readonly NetworkHandler networkHandler;
        /// <summary>
        /// True while a retry delay runs; PushNextRequests sends nothing until OnRetryCallback
        /// clears it.
        /// </summary>
        private bool delayCommands;
        private System.Threading.Timer retryTimer;
        private System.Threading.Timer pollTimer;

        private long lastCommandSentTime;
        private long lastCommandReceivedTime;
        private NetCommandQueue commandQueue;
        private NetCommandProcessQueue requestQueue;
        public readonly NetCommandLagModule lagModule;

        private int retryCount = 0;
        private NetCommand lastRetryCommand;
        /// <summary>
        /// Server-time second after which failures stop being retried; 0 means no retry window is
        /// open.
        /// </summary>
        private long retryTimeout;

        private Dictionary<NetCommandProtocol, ICommandProtocolHandler> protocolHandlers;

        private bool enabled = true;

        /// <summary>
        /// Retry window length in seconds; the response timeout below is in milliseconds and is
        /// checked by the poll timer.
        /// </summary>
        private long commandTimeoutDurationSeconds = 20;
        private long commandResponseTimeoutDurationMs = 30000;
        private int pollDelayMs = 1000;

        private bool pollEnabled = true;

        public NetCommandHandler(NetworkHandler networkHandler)
        {
            this.networkHandler = networkHandler;
            requestQueue = new NetCommandProcessQueue();
            commandQueue = new NetCommandQueue(this);
            lagModule = new NetCommandLagModule(this);
            // Ticks every pollDelayMs (1000 ms) for the life of the handler on a thread-pool
            // thread, and hands OnNetworkPoll to the main loop, where the queues are used.
            pollTimer = new System.Threading.Timer(delegate { MessageQueue.Invoke(OnNetworkPoll); }, null, pollDelayMs, pollDelayMs);
            // Only TCP is registered, matching GetCurrentConnectionProtocol, so the lookups in
            // Send and OnNetworkPoll find it.
            protocolHandlers = new Dictionary<NetCommandProtocol, ICommandProtocolHandler>(new NetProtocolComparer());
            protocolHandlers.Add(NetCommandProtocol.Tcp, new TcpCommandProtocolHandler(networkHandler));
        }

        /// <summary>
        /// A zero or negative value turns polling off; a later positive value does not turn it back
        /// on, so EnablePoll must be called.
        /// </summary>
        public void SetCommandResponseTimeout(long timeout)
        {
            if (timeout <= 0)
                DisablePoll();
            commandResponseTimeoutDurationMs = timeout;
        }

        public void EnablePoll()
        {
            pollEnabled = true;
        }

        public void DisablePoll()
        {
            pollEnabled = false;
        }

        /// <summary>
        /// ReceiveRequestEvent is raised for failed replies as well as successful ones.
        /// </summary>
        public event System.EventHandler ReceiveRequestEvent;
        public event System.EventHandler CommandTimeoutEvent;
        private event System.EventHandler SendRequestEvent;

        /// <summary>
        /// A command counts, by ordinal text match, while it waits or while its request is in
        /// flight.
        /// </summary>
        public bool ContainsCommand(string commandText)
        {
            return commandQueue.ContainsCommand(commandText)
                || requestQueue.ContainsCommand(commandText);
        }

        public NetCommandProcessQueue GetRequestQueue()
        {
            return requestQueue;
        }

        public NetCommandQueue GetCommandQueue()
        {
            return commandQueue;
        }

        public NetCommandProtocol GetCurrentConnectionProtocol()
        {
            return NetCommandProtocol.Tcp;
        }

        public bool NeedsToReconnect()
        {
            return false;
        }

        public bool IsEnabled()
        {
            return enabled;
        }

        public void SetEnabled(bool enabled)
        {
            if (this.enabled != enabled)
                this.enabled = enabled;
        }

        /// <summary>
        /// While disabled, the command is dropped without being subscribed to. The push runs before
        /// the lag check, so a command sent at once has already refreshed the last send-attempt
        /// time.
        /// </summary>
        public void QueueCommand(NetCommand command)
        {
            if (!enabled)
                return;

            // Listen for events
            command.ResponseFailed += OnRequestFailed;
            command.ResponseReceived += OnRequestReceived;

            // Add prerequisite event if not met
            if (command.Prerequisite != null && !command.Prerequisite.IsMet())
                command.Prerequisite.AddListener(OnPrerequisiteCompleted);

            // Add to the queue
            commandQueue.Add(command);

            // Push
            PushNextRequests();

            // Update lag
            lagModule.OnCommandQueued();
        }

        /// <summary>
        /// For a command already sent, the waiting list no longer holds it, so its count is
        /// untouched; the lag module may then report lag resolved.
        /// </summary>
        private void RemoveCommand(NetCommand command)
        {
            command.ResponseFailed -= OnRequestFailed;
            command.ResponseReceived -= OnRequestReceived;

            // Remove prerequisite event
            if (command.Prerequisite != null)
                command.Prerequisite.RemoveListener(OnPrerequisiteCompleted);

            commandQueue.Remove(command);
            lagModule.OnCommandRemoved();
        }

        /// <summary>
        /// A prerequisite becoming met may unblock a waiting command.
        /// </summary>
        private void OnPrerequisiteCompleted(object sender, System.EventArgs e)
        {
            PushNextRequests();
        }
                
        /// <summary>
        /// Sends nothing while disabled, during a retry delay, or while the in-flight queue is
        /// full; that queue holds one request.
        /// </summary>
        private void PushNextRequests()
        {
            if (!enabled)
                return;

            // Run only when we need to
            if (requestQueue.IsFull() || delayCommands)
                return;

            // Reconnect if possible
            if (NeedsToReconnect())
            {
                var state = networkHandler.GetConnectionStateHandler().GetConnectionState();
                // Disconnect we no longer can receive response from the server
                if (state == TcpConnectionState.Ready)
                {
                    NetLogger.Warning("No command received in a while...reconnecting");
                    networkHandler.tcpHandler.Connection.Disconnect(TcpDisconnectReason.TimeOut);
                    // Request IDs restart from 1 after the disconnect.
                    requestQueue.ResetCallID();
                }
                return;
            }

            // Fetch next requests in commandQueue
            var commands = commandQueue.Get(requestQueue.Space());
            if (commands == null)
                return;

            // Send each request
            NetCommandProtocol protocol = GetCurrentConnectionProtocol();
            for (var i = 0; i < commands.Length; i++)
            {
                var command = commands[i];
                if (command == null)
                    continue;

                // A refused or duplicate send ends the loop.
                var sentRequest = Send(command, protocol);
                if (sentRequest == null)
                    break;
            }
        }

        /// <summary>
        /// The request is registered in the in-flight queue before sending so its reply can be
        /// found by request ID. A refused send takes it back out and puts the command back at the
        /// front of the queue. Returns null also when the same command is already in flight.
        /// </summary>
        private NetCommandRequest Send(NetCommand command, NetCommandProtocol protocol)
        {
            ICommandProtocolHandler handler = null;
            protocolHandlers.TryGetValue(protocol, out handler);

            var request = requestQueue.CreateRequest(command);
            if(request != null)
            {
                if(!handler.Send(request))
                {
                    requestQueue.Remove(request);
                    commandQueue.Insert(command);
                	return null;
                }

                lagModule.OnCommandAttemptSent();
                MessageQueue.Invoke(SendRequestEvent, request, new NetRequestEventArgs(request, protocol));
                lastCommandSentTime = TimerManager.GetServerTimeSeconds();
            }
            else
            {
                FrameworkLogger.Error("Command is already sending, ignoring command.");
            }
            return request;
        }

        /// <summary>
        /// Expects the failed NetCommandRequest as sender. The check order decides the outcome: a
        /// desync flag escalates at once, a client-safe error drops the command, and any other
        /// error is retried while the window opened by the first failure lasts.
        /// </summary>
        private void OnRequestFailed(object sender, System.EventArgs e)
        {
            if (!enabled)
                return;

            var request = sender as NetCommandRequest;
            if (request == null)
                return;

            // Add time
            var currentTime = TimerManager.GetServerTimeSeconds();
            lastCommandReceivedTime = currentTime;

            // Trigger command failed event
            MessageQueue.Invoke(ReceiveRequestEvent, request);

            // Desynced, throw a desync
            if (request.IsDesynced)
            {
                ThrowDesync(request.Error, false);
                return;
            }

            // Safe error, drop the command
            if (ErrorUtils.IsClientSafeError(request.Error))
            {
                HandleSafeFail(request);
                return;
            }

            // Check for safe retry state
            if(!ErrorUtils.IsRetryError(request.Error))
                NetLogger.Warning("This error is not a retry error, retrying anyway: " + request.Error);

            // Setup a retry timeout
            if (retryTimeout == 0)
            {
                // E.g. a first failure at server time 100 s sets 120, and a failure at 121 s
                // escalates to a desync.
                retryTimeout = currentTime + commandTimeoutDurationSeconds;
            }

            // Timeout
            if (currentTime > retryTimeout || request.NetCommand == null)
            {
                NetLogger.Error("Timeout reached for a command");
                ThrowDesync(Common.Error.None, false);
                return;
            }

            // Requeue
            retryCount++;
            NetLogger.Warning("Retrying net command... Attempt #" + retryCount);
            lastRetryCommand = request.NetCommand;
            // The retried command goes to the front and gets a new request ID when resent; a late
            // reply to the old ID matches nothing.
            requestQueue.Remove(request);
            commandQueue.Insert(request.NetCommand);
            request.Dispose();

            // Retry after a little bit
            RetryAfterDelay();

            // Update lag
            lagModule.OnCommandRetry();
        }

        /// <summary>
        /// Blocks pushes for pollDelayMs (1000 ms) using a one-shot timer (period Timeout.Infinite)
        /// that is reused, not recreated, and hands OnRetryCallback to the main loop. A failure
        /// during the delay does not extend it.
        /// </summary>
        private void RetryAfterDelay()
        {
            if (delayCommands)
                return;

            delayCommands = true;

            if (retryTimer != null)
                retryTimer.Change(pollDelayMs, System.Threading.Timeout.Infinite);
            else
                retryTimer = new System.Threading.Timer(delegate { MessageQueue.Invoke(OnRetryCallback); }, null, pollDelayMs, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// If any in-flight request has outlived the response timeout, every in-flight request gets
        /// one resend with its cached call text, and so with its same request ID. A second timeout,
        /// or a refused resend, resets all queues and reports ClientConnectionTimeout.
        /// </summary>
        private void OnNetworkPoll(object sender, System.EventArgs e)
        {
            if (!enabled || !pollEnabled)
                return;

            if (commandResponseTimeoutDurationMs > 0 && requestQueue.IsRequestTimedOut(commandResponseTimeoutDurationMs))
            {
                FrameworkLogger.Error("Request timed out");

                // Request timed out
                var timedOutRequests = requestQueue.GetProcessingRequests();
                for (var i = 0; i < timedOutRequests.Length; i++)
                {
                    var request = timedOutRequests[i];
                    // Notify about the timeout, then resend unless it already timed out before
                    MessageQueue.Invoke(CommandTimeoutEvent, request);
                    if (request.TimeoutCount >= 1)
                    {
                        Reset();
                        networkHandler.ThrowDesync(Error.ClientConnectionTimeout, false);
                        return;
                    }
                    // PacketSent moves the sent time on the resend, so the next timeout counts
                    // from there; with 30000 ms, a request sent at 10000 ms times out on the first
                    // poll at or after 40000 ms.
                    request.TimeoutCount++;

                    // Resend request
                    ICommandProtocolHandler handler = null;
                    protocolHandlers.TryGetValue(GetCurrentConnectionProtocol(), out handler);
                    if (!handler.Send(request))
                    {
                        Reset();
                        networkHandler.ThrowDesync(Error.ClientConnectionTimeout, false);
                        return;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Pushes again from the front of the queue, where the retried command was put back.
        /// </summary>
        private void OnRetryCallback(object sender, System.EventArgs e)
        {
            delayCommands = false;
            PushNextRequests();
        }

        /// <summary>
        /// Expects the request as sender. Retry state is cleared only when no retry is open or this
        /// reply is for the retried command, so another command's success cannot close a retry
        /// window.
        /// </summary>
        private void OnRequestReceived(object sender, System.EventArgs e)
        {
            var request = sender as NetCommandRequest;
            if (request == null)
                return;

            // Add time
            lastCommandReceivedTime = TimerManager.GetServerTimeSeconds();

            // Trigger request received event
            MessageQueue.Invoke(ReceiveRequestEvent, request);

            var command = request.NetCommand;

            // Reset retry state
            if (lastRetryCommand == null || lastRetryCommand == command)
            {
                retryTimeout = 0;
                retryCount = 0;
                lastRetryCommand = null;
            }

            // Remove
            requestQueue.Remove(request);
            RemoveCommand(command);

            // Push
            PushNextRequests();
        }

        /// <summary>
        /// Drops a command whose failure is client-safe, with the same cleanup and push as a
        /// successful reply.
        /// </summary>
        private void HandleSafeFail(NetCommandRequest request)
        {
            var command = request.NetCommand;

            // Reset retry state
            if (lastRetryCommand == null || lastRetryCommand == command)
            {
                retryTimeout = 0;
                retryCount = 0;
                lastRetryCommand = null;
            }

            // Remove
            requestQueue.Remove(request);
            RemoveCommand(command);

            // Push
            PushNextRequests();
        }

        /// <summary>
        /// Walking backwards keeps order: in-flight [A, B] inserts B then A, giving [A, B, ...].
        /// Commands stay subscribed, and their disposed requests ignore any late callbacks.
        /// </summary>
        public void CancelRequests()
        {
            // Readd requests back into the command queue
            var requests = requestQueue.ClearProcessingRequests();
            if (requests != null)
            {
                for (var i = requests.Length - 1; i >= 0; i--)
                {
                    var request = requests[i];
                    commandQueue.Insert(request.NetCommand);
                }
            }
        }

        /// <summary>
        /// Clears the received time and starts sending whatever is waiting.
        /// </summary>
        public void Ready()
        {
            lastCommandReceivedTime = 0;
            lastCommandSentTime = TimerManager.GetServerTimeSeconds();
            PushNextRequests();
        }

        private void ThrowDesync(Error error, bool instantReload)
        {
            networkHandler.ThrowDesync(error, instantReload);
        }

        /// <summary>
        /// Stops both timers so no further ticks are marshalled, then drops all commands and
        /// requests.
        /// </summary>
        public void Dispose()
        {
            if (retryTimer != null)
            {
                retryTimer.Dispose();
                retryTimer = null;
            }
            if (pollTimer != null)
            {
                pollTimer.Dispose();
                pollTimer = null;
            }
            Reset();
        }

        /// <summary>
        /// Keeps every command, putting in-flight ones back at the front, and keeps request IDs
        /// counting; delayCommands and enabled are left as they are.
        /// </summary>
        public void SoftReset()
        {
            CancelRequests();
            lagModule.Reset();

            retryCount = 0;
            retryTimeout = 0;
            lastCommandReceivedTime = 0;
            lastCommandSentTime = 0;
            lastRetryCommand = null;
        }

        /// <summary>
        /// Drops all waiting commands, clearing their events, and all in-flight requests, and
        /// restarts request IDs from 1.
        /// </summary>
        public void Reset()
        {
            commandQueue.Clear();
            requestQueue.Clear();
            requestQueue.ResetCallID();
            lagModule.Reset();
            retryCount = 0;
            retryTimeout = 0;
            lastCommandReceivedTime = 0;
            lastCommandSentTime = 0;
            lastRetryCommand = null;
        }

    }
}
