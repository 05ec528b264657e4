using System;

namespace BridaRio.Logging
{
    /// <summary>
    /// Represents a type capable of providing loggers
    /// </summary>
    public interface ICalrezoLoggerProvider : IDisposable
    {
        /// <summary>
        /// Create a logger with the specified category
        /// </summary>
        ICalrezoLogger CreateLogger(string categoryName);

        /// <summary>
        /// Log a log entry
        /// </summary>
        void Log<TState>(in LogEntry<TState> entry);

        /// <summary>
        /// Create a scope
        /// </summary>
        IDisposable? CreateScope<TState>(TState state) where TState : class;
    }
}
