/*
 * Keeps one lazily created shared logger that forwards each static log call to a replaceable
 * ILogger sink when the call's level passes LogLevel. It starts with a DisabledLogger and level
 * All, so output appears only after SetLogger installs another sink. Each static method gets the
 * shared instance through Instance() and then calls the sink method for its own level.
 */
using System;

namespace BelsaNex.ClientFramework.Log
{
    public class FrameworkLogger
    {
        private static FrameworkLogger instance;

        public LogLevel LogLevel { get; set; } 
        private ILogger logger;

        public FrameworkLogger()
        {
            this.logger = new DisabledLogger();
            this.LogLevel = BelsaNex.ClientFramework.Log.LogLevel.All;
        }

        public static FrameworkLogger Instance()
        {
            if (instance == null)
                instance = new FrameworkLogger();
            return instance;
        }

        public ILogger GetLogger()
        {
            return logger;
        }

        public void SetLogger(ILogger logger)
        {
            this.logger = logger;
        }

        public static void Message(string message)
        {
            var frameworkLogger = Instance();
            // A call is forwarded only when LogLevel compares at or below this call's level, so
            // the enum's order decides which calls a given setting lets through.
            if (frameworkLogger.LogLevel <= LogLevel.Message)
                frameworkLogger.logger.MessageLog(message);
        }

        public static void Warning(string message)
        {
            var frameworkLogger = Instance();
            if (frameworkLogger.LogLevel <= LogLevel.Warning)
                frameworkLogger.logger.MessageLogWarning(message);
        }

        public static void Error(string message)
        {
            var frameworkLogger = Instance();
            if (frameworkLogger.LogLevel <= LogLevel.Error)
                frameworkLogger.logger.MessageLogError(message);
        }

        public static void Exception(Exception e)
        {
            var frameworkLogger = Instance();
            if (frameworkLogger.LogLevel <= LogLevel.Exception)
                frameworkLogger.logger.MessageLogException(e);
        }
    }

}
