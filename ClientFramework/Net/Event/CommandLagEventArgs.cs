/*
 * Carries the kind of command lag event, fixed at construction, to the event's handlers.
 */
using System;

namespace BelsaNex.ClientFramework.Net.Event
{
    public class CommandLagEventArgs : EventArgs
    {
        public readonly CommandLagEventType eventType;

        public CommandLagEventArgs(CommandLagEventType eventType)
        {
            this.eventType = eventType;
        }
    }
}
