/*
 * Contract for log writers: each overload takes a message or an exception, optionally with a
 * Category and a Priority.
 */
using System;

namespace DALTETEC.GARSALIX.Infrastructure.Logging
{
    /// <summary>
    /// Writes log entries.
    /// </summary>
    public interface ILogger
    {
        void Log(string message);

        void Log(string message, Category category);

        void Log(Exception exception);

        void Log(Exception exception, Priority priority);

        void Log(string message, Category category, Priority priority);
    }
}
