using System;
using System.Diagnostics;

namespace BelsaNex.ClientFramework.Time
{
    /// <summary>
    /// The client clock in milliseconds and the server time in UTC seconds.
    /// </summary>
    public class TimerManager
    {
        private static TimerManager instance;

        public static TimerManager Instance()
        {
            if (instance == null)
                instance = new TimerManager();
            return instance;
        }

        /// <summary>
        /// Monotonic and always above 0, since a sent time of 0 means "not sent".
        /// </summary>
        public static long GetClientTimeMilliseconds()
        {
            return Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000) + 1;
        }

        public static long GetServerTimeSeconds()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public bool HasTime()
        {
            return true;
        }

        public long GetTime()
        {
            return GetServerTimeSeconds();
        }
    }
}
