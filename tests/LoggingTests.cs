/*
 * Tests the level filtering of FrameworkLogger and NetLogger, read as RecordingLogger's "level
 * text" lines. It also checks what ConsoleLogger and DisabledLogger write, captured by redirecting
 * Console.Out.
 */
using System;
using System.IO;
using BelsaNex.ClientFramework.Log;
using BelsaNex.ClientFramework.Net;
using Xunit;

namespace BelsaNex.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void FrameworkAndNetLoggerPassOnlyTheirLevelAndAbove()
        {
            using (var log = new RecordingLogger())
            {
                // At Warning the plain message is dropped, while warning, error and exception
                // pass. NetLogger has its own level, so at Error its warning is dropped.
                FrameworkLogger.Instance().LogLevel = LogLevel.Warning;
                FrameworkLogger.Message("plain");
                FrameworkLogger.Warning("careful");
                FrameworkLogger.Error("broken");
                FrameworkLogger.Exception(new InvalidOperationException("thrown"));

                NetLogger.LogLevel = LogLevel.Error;
                NetLogger.Warning("net careful");
                NetLogger.Error("net broken");

                Assert.Equal(new[] { "warning careful", "error broken", "exception thrown", "error net broken" }, log.Lines);
            }
        }

        [Fact]
        public void ConsoleLoggerWritesAndDisabledLoggerDrops()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // The output is restored in the finally block even if a logging call throws.
            Console.SetOut(output);
            try
            {
                FrameworkLogger.Instance().SetLogger(new ConsoleLogger());
                FrameworkLogger.Warning("low fuel");
                FrameworkLogger.Error("engine out");
                FrameworkLogger.Exception(new Exception("crash"));

                FrameworkLogger.Instance().SetLogger(new DisabledLogger());
                FrameworkLogger.Error("unseen");
            }
            finally
            {
                Console.SetOut(console);
            }

            var nl = Environment.NewLine;
            // Warnings print bare, errors and exceptions get a prefix, and the disabled logger
            // adds nothing.
            Assert.Equal("low fuel" + nl + "Error: engine out" + nl + "Exception: crash" + nl, output.ToString());
        }
    }
}
