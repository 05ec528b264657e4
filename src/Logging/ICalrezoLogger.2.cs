using System;
using System.Runtime.CompilerServices;

namespace BridaRio.Logging
{
    /// <summary>
    /// Core logging interface
    /// </summary>
    public interface ICalrezoLogger
    {
        /// <summary>
        /// Check if a log level is enabled (with aggressive inlining for performance)
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        bool IsEnabled(LogLevel level);

        /// <summary>
        /// Log with structured data (state-based)
        /// </summary>
        void Log<TState>(
            LogLevel level,
            EventId eventId,
            TState state,
            Exception? exception,
            Func<TState, Exception?, string> formatter);

        /// <summary>
        /// Begin a logging scope
        /// </summary>
        IDisposable? BeginScope<TState>(TState state) where TState : class;
    }
}
