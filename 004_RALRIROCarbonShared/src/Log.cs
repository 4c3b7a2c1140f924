/*
 * Routes log messages to subscribers through one static event: each Log method wraps level,
 * message and optional exception in a LogEventArgs and raises CarbonLog. With no subscriber, the
 * null-conditional invoke makes every call a no-op, so nothing is buffered or written by default.
 */
namespace RALRIRO.Carbon.Shared
{
    using System;

    /// <summary>
    /// Log callback event.
    /// </summary>
    public sealed class LogEventArgs
    {
        /// <summary>
        /// Initialise the event.
        /// </summary>
        /// <param name="level">Log level.</param>
        /// <param name="error">Error, when specified.</param>
        /// <param name="message">Message.</param>
        public LogEventArgs(LogLevel level, Exception error, string message)
        {
            // Stored as given; Error is null whenever the caller used an overload without an
            // exception.
            Level = level;
            Message = message;
            Error = error;
        }

        /// <summary>
        /// Log mesage.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Log level.
        /// </summary>
        public LogLevel Level { get; }

        /// <summary>
        /// When set, exception details.
        /// </summary>
        public Exception Error { get; }
    }

    /// <summary>
    /// Singleton log callback handler.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Static, so handlers stay attached for the life of the process unless unsubscribed.
        /// </summary>
        public static event LogEventHandler CarbonLog;

        public static void Trace(string message)
        {
            // The message string is also passed as the event sender, so handlers receive it twice.
            CarbonLog?.Invoke(message, new LogEventArgs(LogLevel.Trace, null, message));
        }

        public static void Debug(string message)
        {
            CarbonLog?.Invoke(message, new LogEventArgs(LogLevel.Debug, null, message));
        }

        public static void Info(string message)
        {
            CarbonLog?.Invoke(message, new LogEventArgs(LogLevel.Info, null, message));
        }

        public static void Warn(string message)
        {
            CarbonLog?.Invoke(message, new LogEventArgs(LogLevel.Warn, null, message));
        }

        /// <summary>
        /// Overloads taking an exception pass it through as Error; the others pass null.
        /// </summary>
        public static void Warn(string message, Exception error)
        {
            CarbonLog?.Invoke(message, new LogEventArgs(LogLevel.Warn, error, message));
        }

        public static void Error(string message)
        {
            CarbonLog?.Invoke(message, new LogEventArgs(LogLevel.Error, null, message));
        }

        public static void Error(string message, Exception error)
        {
            CarbonLog?.Invoke(message, new LogEventArgs(LogLevel.Error, error, message));
        }

        public static void Critical(string message)
        {
            CarbonLog?.Invoke(message, new LogEventArgs(LogLevel.Critical, null, message));
        }

        public static void Critical(string message, Exception error)
        {
            CarbonLog?.Invoke(message, new LogEventArgs(LogLevel.Critical, error, message));
        }
    }
}
