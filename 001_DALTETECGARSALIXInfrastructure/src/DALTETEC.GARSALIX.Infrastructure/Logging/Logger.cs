using System;

namespace DALTETEC.GARSALIX.Infrastructure.Logging
{
    /// <summary>
    /// The logging facade: hands out the logger that the host sets, or one that drops the entries when none is set.
    /// </summary>
    public static class Logger
    {
        private static readonly ILogger EmptyLogger = new NullLogger();
        private static Func<ILogger> loggerProvider;

        public static ILogger Current
        {
            get { return (loggerProvider == null ? null : loggerProvider()) ?? EmptyLogger; }
        }

        public static void SetLoggerProvider(Func<ILogger> newLoggerProvider)
        {
            loggerProvider = newLoggerProvider;
        }

        private sealed class NullLogger : ILogger
        {
            public void Log(string message)
            {
            }

            public void Log(string message, Category category)
            {
            }

            public void Log(Exception exception)
            {
            }

            public void Log(Exception exception, Priority priority)
            {
            }

            public void Log(string message, Category category, Priority priority)
            {
            }
        }
    }
}
