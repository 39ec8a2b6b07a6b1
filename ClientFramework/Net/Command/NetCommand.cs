using System;
using BelsaNex.ClientFramework.Threading.Messaging;

namespace BelsaNex.ClientFramework.Net.Command
{
    /// <summary>
    /// A server command and its form parameters. Its events reach the main loop through
    /// MessageQueue, with the NetCommandRequest that carried it as sender.
    /// </summary>
    public class NetCommand
    {
        private readonly string command;
        private readonly string commandParams;
        private readonly bool recoverableSyncError;

        public string Command { get { return command; } }
        public string Params { get { return commandParams; } }
        /// <summary>
        /// A Sync error for this command is a plain failure instead of a desync.
        /// </summary>
        public bool RecoverableSyncError { get { return recoverableSyncError; } }
        /// <summary>
        /// When set and not met, the command waits in the queue until it is.
        /// </summary>
        public IPrerequisite Prerequisite { get; set; }

        public event EventHandler ResponseReceived;
        public event EventHandler ResponseFailed;

        public NetCommand(string command, string commandParams, bool recoverableSyncError)
        {
            this.command = command;
            this.commandParams = commandParams;
            this.recoverableSyncError = recoverableSyncError;
        }

        public void OnResponse(NetCommandRequest request)
        {
            MessageQueue.Invoke(ResponseReceived, request);
        }

        public void OnFailure(NetCommandRequest request)
        {
            MessageQueue.Invoke(ResponseFailed, request);
        }

        public void ClearEvents()
        {
            ResponseReceived = null;
            ResponseFailed = null;
        }
    }
}
