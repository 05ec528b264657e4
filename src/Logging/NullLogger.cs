using System;
using System.Runtime.CompilerServices;

namespace BridaRio.Logging;

/// <summary>
/// Provides a null-object pattern implementation of ICalrezoLogger.
/// </summary>
/// <remarks>
/// This implementation discards all logging operations and is useful for testing
/// or when logging should be completely disabled.
/// </remarks>
public sealed class NullLogger : ICalrezoLogger
{
    /// <summary>
    /// Gets the singleton instance of the NullLogger.
    /// </summary>
    public static readonly NullLogger Instance = new();

    /// <summary>
    /// Prevents external instantiation.
    /// </summary>
    private NullLogger() { }

    /// <summary>
    /// Always returns false.
    /// </summary>
    /// <param name="level">The log level to check.</param>
    /// <returns>Always false.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsEnabled(LogLevel level) => false;

    /// <summary>
    /// Does nothing as this is a null logger.
    /// </summary>
    /// <typeparam name="TState">The type of the state object.</typeparam>
    /// <param name="level">The log level.</param>
    /// <param name="eventId">The event ID.</param>
    /// <param name="state">The state object.</param>
    /// <param name="exception">The exception.</param>
    /// <param name="formatter">The formatter function.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Log<TState>(LogLevel level, EventId eventId, TState state, Exception exception,
        Func<TState, Exception, string> formatter) { }

    /// <summary>
    /// Returns null as this is a null logger.
    /// </summary>
    /// <typeparam name="TState">The type of the state object.</typeparam>
    /// <param name="state">The state object for the scope.</param>
    /// <returns>Always null.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IDisposable BeginScope<TState>(TState state) where TState : class => null;
}
