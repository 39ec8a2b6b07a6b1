/*
 * Shared reply handling for command protocol handlers: turns a raw JSON reply into success or
 * failure on its NetCommandRequest, which NetCommandHandler then acts on.
 */
using BelsaNex.ClientFramework.Net.Common;
using BelsaNex.ClientFramework.Utils;

namespace BelsaNex.ClientFramework.Net.Command.Protocol
{
    public abstract class BaseCommandProtocolHandler : ICommandProtocolHandler
    {

        private bool destroyed;
        protected NetworkHandler networkHandler;

        public abstract bool Send(NetCommandRequest request);

        public bool IsDestroyed { get { return destroyed; } }

        public BaseCommandProtocolHandler(NetworkHandler networkHandler)
        {
            this.networkHandler = networkHandler;
        }

        /// <summary>
        /// A reply the response handler cannot translate fails the request without setting Error.
        /// On success the JSON is stored before RequestSucceeded so the command can read it.
        /// Otherwise the request is flagged desynced for desync errors, or for a Sync error on a
        /// command not marked RecoverableSyncError. Error is set in both of those failure cases
        /// before RequestFailed, since NetCommandHandler reads it and the desync flag to pick
        /// desync, drop or retry.
        /// </summary>
        protected virtual void HandleRequestResponse(NetCommandRequest request, LitJson.JsonData jsonData)
        {
            var response = networkHandler.jsonResponseHandler.HandleResponse(jsonData);

            // Failed to translate
            if (response == null)
            {
                request.RequestFailed();
                return;
            }

            // Success
            if (response.success)
            {
                request.JsonData = jsonData;
                request.RequestSucceeded();
                return;
            }

            // Check for desync
            if (ErrorUtils.IsDesyncError(response.error))
            {
                request.IsDesynced = true;
                request.DesyncMessage = response.errorMessage;
            }
                
            // Sync Error: Desync unless command is marked as recoverable
            else if (response.error == Error.Sync && !request.NetCommand.RecoverableSyncError)
            {
                NetLogger.Warning("Encountered a desync SYNC error for command: " + request.NetCommand.Command);
                request.IsDesynced = true;
                request.DesyncMessage = response.errorMessage;
            }
            request.Error = response.error;
            request.RequestFailed();
        }



    }
}
