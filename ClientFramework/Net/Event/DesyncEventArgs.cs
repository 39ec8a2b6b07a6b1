/*
 * Carries a desync error code to handlers; JsonResponseHandler raises it with forceInstantReload
 * false for failed replies with a desync error.
 */
using System;
using BelsaNex.ClientFramework.Net.Common;

namespace BelsaNex.ClientFramework.Net.Event
{
    public class DesyncEventArgs : EventArgs
    {
        public readonly Error error;
        public readonly bool forceInstantReload;

        public DesyncEventArgs(Error error, bool forceInstantReload)
        {
            this.error = error;
            this.forceInstantReload = forceInstantReload;
        }
    }
}
