/*
 * Represents one send of a NetCommand under a numbered request ID, carrying its timing, reply JSON
 * and error state. A protocol handler sends the text from GetTcpCommandCall and calls PacketSent,
 * RequestFailed or RequestSucceeded as things happen; the last two pass the request to the
 * command's OnFailure or OnResponse. Disposing only sets a flag, after which those three calls do
 * nothing, which is how dropped or cleared requests ignore late callbacks.
 */
using BelsaNex.ClientFramework.Time;
using LitJson;
using System;
using BelsaNex.ClientFramework.Net.Command.Protocol;
using BelsaNex.ClientFramework.Net.Common;

namespace BelsaNex.ClientFramework.Net.Command
{
    public class NetCommandRequest : IDisposable
    {

        /// <summary>
        /// Stores reference to the JSON Response
        /// </summary>
        public JsonData JsonData { get; set; }
        /// <summary>
        /// Set by the protocol handler before RequestFailed; NetCommandHandler escalates a desynced
        /// failure instead of retrying it.
        /// </summary>
        public bool IsDesynced { get; set; }
        /// <summary>
        /// Read by NetCommandHandler to choose between dropping and retrying a failed command.
        /// </summary>
        public Error Error { get; set; }
        public string DesyncMessage { set { desyncMessage = value; }}
        private string desyncMessage;

        private NetRequestEvent OnRequestSent;
        private NetRequestEvent OnRequestFailed;
        private NetRequestEvent OnRequestReceived;

        private readonly int requestId;
        private NetCommand command;

        private bool disposed;
        private bool sent;
        private long createdTime;
        /// <summary>
        /// Client milliseconds of the latest confirmed send; 0 until the first one, and moved
        /// forward by each resend.
        /// </summary>
        private long sentTime;
        private long receivedTime;

        private string cachedCommandTcp;
        private string cachedParamsHttp;

        /// <summary>
        /// The Command associated with this request
        /// </summary>
        /// <value>The associated <c>NetCommand</c>.</value>
        public NetCommand NetCommand { get { return command; }}
        /// <summary>
        /// Request identifier used for asychronous response from server
        /// </summary>
        /// <value>Request identifier</value>
        public int RequestId { get { return requestId; }}
        /// <summary>
        /// Timeout count number
        /// </summary>
        /// <value>Timeout count int value.</value>
        public int TimeoutCount { get; set; }

        public NetCommandRequest(int requestId, NetCommand command)
        {
            createdTime = TimerManager.GetClientTimeMilliseconds();
            
            this.requestId = requestId;
            this.command = command;
            
        }

        ~NetCommandRequest()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only marks the request disposed, so calling it again or from the finalizer has no
        /// further effect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            disposed = true;

        }

        /// <summary>
        /// Builds "call &lt;id&gt; &lt;command&gt;", plus "?&lt;params&gt;" when params are
        /// non-empty, once and caches it; e.g. ID 7, command cmd and params a=1 give "call 7
        /// cmd?a=1". Because of the cache, a resend carries the same ID and text.
        /// </summary>
        public string GetTcpCommandCall()
        {
            if (cachedCommandTcp == null)
            {
                var rtn = new System.Text.StringBuilder();
                rtn.Append("call ");
                rtn.Append(requestId);
                rtn.Append(" ");
                rtn.Append(command.Command);
                var commandParams = command.Params;

                if (!string.IsNullOrEmpty(commandParams))
                {
                    rtn.Append("?");
                    rtn.Append(commandParams);
                }

                cachedCommandTcp = rtn.ToString();
            }
            return cachedCommandTcp;
        }

        public string GetApiCommand()
        {
            return command.Command;
        }

        /// <summary>
        /// Each confirmed send, including a resend, restarts the sent time that IsRequestTimedOut
        /// measures from.
        /// </summary>
        public void PacketSent(object source, EventArgs e)
        {
            if (disposed)
                return;

            sent = true;
            sentTime = TimerManager.GetClientTimeMilliseconds();
            if (OnRequestSent != null)
                OnRequestSent(this);
        }

        /// <summary>
        /// Does not dispose the request, so the handler can still read Error and IsDesynced and
        /// decide to retry.
        /// </summary>
        public void RequestFailed()
        {
            if (disposed)
                return;

            receivedTime = TimerManager.GetClientTimeMilliseconds();

            if (OnRequestFailed != null)
                OnRequestFailed(this);

            // Notify the command of the failure
            if (command != null)
                command.OnFailure(this);
        }

        /// <summary>
        /// Stores the received time, notifies the command, then disposes itself, so a duplicate
        /// reply for the same request does nothing.
        /// </summary>
        public void RequestSucceeded()
        {
            if (disposed)
                return;

            receivedTime = TimerManager.GetClientTimeMilliseconds();

            if (OnRequestReceived != null)
                OnRequestReceived(this);

            if (command != null)
                command.OnResponse(this);

            // Request Done
            Dispose();
        }

        /// <summary>
        /// 0 when no send was confirmed, and clamped so a received time earlier than the latest
        /// sent time gives 0.
        /// </summary>
        public long GetRoundTrip()
        {
            return sent ? Math.Max(receivedTime - sentTime, 0) : 0;
        }

        public long GetSentTime()
        {
            return sentTime;
        }
    }
}
