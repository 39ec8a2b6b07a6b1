using System;
using System.Collections.Concurrent;

namespace BelsaNex.ClientFramework.Threading.Messaging
{
    /// <summary>
    /// Hands calls from socket, timer and HTTP threads to the game's main loop. Invoke may be
    /// called from any thread; Process runs the queued calls in order on the thread that calls it,
    /// once every frame.
    /// </summary>
    public static class MessageQueue
    {
        private static readonly ConcurrentQueue<MessageEvent> queue = new ConcurrentQueue<MessageEvent>();

        public static void Invoke(EventHandler handler, object sender = null, EventArgs e = null)
        {
            Invoke(MessageEvent.TryCreate(handler, sender, e));
        }

        public static void Invoke(MessageEvent message)
        {
            if (message != null)
                queue.Enqueue(message);
        }

        /// <summary>
        /// Calls queued while processing run in the same call, after the ones before them.
        /// </summary>
        public static void Process()
        {
            MessageEvent message;
            while (queue.TryDequeue(out message))
                message.Invoke();
        }
    }
}
