/*
 * Watches the command queue for signs of lag and reports them through CommandLagEvent, raised on
 * the main loop via MessageQueue. NetCommandHandler calls it when a command is queued, removed or
 * sent, and resets it along with its own resets.
 */
using BelsaNex.ClientFramework.Net.Event;
using BelsaNex.ClientFramework.Threading.Messaging;
using BelsaNex.ClientFramework.Time;

namespace BelsaNex.ClientFramework.Net.Command
{

    public class NetCommandLagModule
    {

        // Default lag
        private const int maxCommandLagSeconds = 5;
        // Default max tasks
        private const int maxCommandsQueued = 10;

        private readonly NetCommandHandler commandHandler;
        
        private long lastCommandSentAttemptTime;
        private bool lagged;

        public event System.EventHandler CommandLagEvent;
        
        public NetCommandLagModule(NetCommandHandler commandHandler)
        {
            this.commandHandler = commandHandler;
        }

        internal void OnCommandQueued()
        {
            // Command lag
            if(TimerManager.GetServerTimeSeconds() - lastCommandSentAttemptTime >= maxCommandLagSeconds)
            {
                lagged = true;
                FireEvent(CommandLagEventType.SendCommandLag);
            }

            // Lag if command queue is backlogged
            else if(commandHandler.GetCommandQueue().Count() >= maxCommandsQueued)
            {
                lagged = true;
                FireEvent(CommandLagEventType.CommandQueueBackLogged);
            }
        }

        /// <summary>
        /// LagResolved is raised once the waiting queue empties after lag was reported.
        /// </summary>
        internal void OnCommandRemoved()
        {
            // Lag resolved
            if(lagged && commandHandler.GetCommandQueue().Count() == 0)
            {
                lagged = false;
                FireEvent(CommandLagEventType.LagResolved);
            }
        }

        internal void OnCommandAttemptSent()
        {
            lastCommandSentAttemptTime = TimerManager.GetServerTimeSeconds();
        }

        internal void OnCommandRetry()
        {
        }

        public void Reset()
        {
            lastCommandSentAttemptTime = 0;
            lagged = false;
        }

        private void FireEvent(CommandLagEventType eventType)
        {
            MessageQueue.Invoke(CommandLagEvent, this, new CommandLagEventArgs(eventType));
        }

    }

}
