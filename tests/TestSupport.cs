using System;
using System.Collections.Generic;
using System.Threading;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Net;
using BelsaNex.ClientFramework.Threading.Messaging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelsaNex.Tests
{
    /// <summary>
    /// The game's main loop: processes the message queue until the condition holds.
    /// </summary>
    public static class Loop
    {
        public static void Until(Func<bool> condition, int timeoutMs = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                MessageQueue.Process();
                if (condition())
                    return;
                Assert.True(DateTime.UtcNow < end, "Timed out waiting");
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Runs the loop for a while, for things that must not happen.
        /// </summary>
        public static void For(int milliseconds)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < end)
            {
                MessageQueue.Process();
                Thread.Sleep(5);
            }
        }
    }

    /// <summary>
    /// Installs itself as the framework's logger and keeps every line; Dispose puts the disabled
    /// logger back.
    /// </summary>
    public class RecordingLogger : ILogger, IDisposable
    {
        public readonly List<string> Lines = new List<string>();

        public RecordingLogger()
        {
            FrameworkLogger.Instance().SetLogger(this);
        }

        public bool Has(string text)
        {
            lock (Lines)
                return Lines.Exists(line => line.Contains(text));
        }

        private void Add(string line)
        {
            lock (Lines)
                Lines.Add(line);
        }

        public void MessageLog(string message) { Add("message " + message); }
        public void MessageLogWarning(string message) { Add("warning " + message); }
        public void MessageLogError(string message) { Add("error " + message); }
        public void MessageLogException(Exception exception) { Add("exception " + exception.Message); }

        public void Dispose()
        {
            FrameworkLogger.Instance().SetLogger(new DisabledLogger());
            FrameworkLogger.Instance().LogLevel = LogLevel.All;
            NetLogger.LogLevel = LogLevel.All;
        }
    }
}
