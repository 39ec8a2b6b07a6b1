using System;

namespace BelsaNex.ClientFramework.Threading.Messaging
{
    /// <summary>
    /// One queued call: the handler and the sender and arguments it is called with.
    /// </summary>
    public class MessageEvent
    {
        private readonly EventHandler handler;
        private readonly object sender;
        private readonly EventArgs e;

        public MessageEvent(EventHandler handler, object sender, EventArgs e)
        {
            this.handler = handler;
            this.sender = sender;
            this.e = e;
        }

        /// <summary>
        /// Null for a null handler, so an event nobody listens to queues nothing.
        /// </summary>
        public static MessageEvent TryCreate(EventHandler handler, object sender, EventArgs e)
        {
            if (handler == null)
                return null;
            return new MessageEvent(handler, sender, e);
        }

        public void Invoke()
        {
            handler(sender, e);
        }
    }
}
