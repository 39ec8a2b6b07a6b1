using BelsaNex.ClientFramework.Net.Common;

namespace BelsaNex.ClientFramework.Utils
{
    /// <summary>
    /// Sorts server and client error codes into the groups the command handling acts on. None is
    /// in no group.
    /// </summary>
    public static class ErrorUtils
    {
        /// <summary>
        /// The session can't go on: the client has to reload.
        /// </summary>
        public static bool IsDesyncError(Error error)
        {
            switch (error)
            {
                case Error.FatalSyncError:
                case Error.SecurityLimit:
                case Error.ReLoginRequired:
                case Error.HwidKeyNotActive:
                case Error.CallHistoryLost:
                case Error.Suspended:
                case Error.Maintenance:
                case Error.PlayerMaintenance:
                case Error.ShutdownInProgress:
                case Error.ClientVersionMismatch:
                    return true;
            }
            // The 900xx server errors
            return error >= Error.PhpFatalError && (int) error < 91000;
        }

        /// <summary>
        /// Passing trouble: the same command may succeed when sent again.
        /// </summary>
        public static bool IsRetryError(Error error)
        {
            switch (error)
            {
                case Error.RetryRequest:
                case Error.WaitingOnCron:
                case Error.HttpError_InternalServerError:
                case Error.HttpError_ServiceUnavailable:
                case Error.HttpError_GatewayTimeout:
                case Error.ClientConnectionTimeout:
                case Error.NetworkError:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A game rule refused the command and nothing is out of sync, so it can be dropped.
        /// </summary>
        public static bool IsClientSafeError(Error error)
        {
            switch (error)
            {
                case Error.WaitingOnCron:
                case Error.CallHistoryLost:
                    return false;
                case Error.Sync:
                case Error.InvalidReceipt:
                case Error.PlayerChatMuted:
                    return true;
            }
            // Alliance, player, sale, receipt and lookup errors, then march and station errors
            return (error >= Error.AllianceTagTaken && error <= Error.FacebookSessionExpired)
                || (error >= Error.MarchComposition && error <= Error.LocationRequiresAlliance);
        }
    }
}
