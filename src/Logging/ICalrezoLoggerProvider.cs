namespace BridaRio.Logging;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

/// <summary>
/// Represents a logger.
/// </summary>
public interface ICalrezoLogger
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    bool IsEnabled(LogLevel level);
    void Log<TState>(LogLevel level, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter);
    /// <summary>
    /// Scope state must be a reference type, and disposing the returned handle ends the scope.
    /// </summary>
    IDisposable? BeginScope<TState>(TState state) where TState : class;
}

/// <summary>
/// A logger whose category is the name of <typeparamref name="T"/>.
/// </summary>
public interface ICalrezoLogger<out T> : ICalrezoLogger
{
}

public interface ICalrezoLoggerProvider : IDisposable
{
    ICalrezoLogger CreateLogger(string categoryName);
    /// <summary>
    /// The in modifier passes the entry by read-only reference, so the callee cannot reassign it.
    /// </summary>
    void Log<TState>(in LogEntry<TState> entry);
    IDisposable? CreateScope<TState>(TState state) where TState : class;
}

/// <summary>
/// Logging levels for Calrezo SDK logging infrastructure.
/// </summary>
[Flags]
public enum LogLevel : byte
{
    /// <summary>
    /// Values rise with severity, and None, the highest, sits above every real level.
    /// </summary>
    Trace = 0,
    Debug = 1,
    Information = 2,
    Warning = 3,
    Error = 4,
    Critical = 5,
    None = 6
}
