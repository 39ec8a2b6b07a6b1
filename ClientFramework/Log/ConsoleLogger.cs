/*
 * Writes log output to standard output with Console.WriteLine; messages and warnings print
 * unchanged, and errors get an "Error: " prefix.
 */
using System;

namespace BelsaNex.ClientFramework.Log
{
    public class ConsoleLogger : ILogger
    {
        public ConsoleLogger()
        {
        }

        public void MessageLog(string message)
        {
            System.Console.WriteLine(message);
        }

        public void MessageLogWarning(string message)
        {
            System.Console.WriteLine(message);
        }

        public void MessageLogError(string message)
        {
            System.Console.WriteLine("Error: " + message);
        }

        public void MessageLogException(Exception exception)
        {
            // Prints only the exception's Message text, without its type or stack trace.
            System.Console.WriteLine("Exception: " + exception.Message);
        }
    }
}
