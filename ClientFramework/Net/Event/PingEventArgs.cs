using System;

namespace BelsaNex.ClientFramework.Net.Event
{
    /// <summary>
    /// ping is true for a "ping" from the server, false for a "pong".
    /// </summary>
    public class PingEventArgs : EventArgs
    {
        public readonly bool ping;

        public PingEventArgs(bool ping)
        {
            this.ping = ping;
        }
    }
}
