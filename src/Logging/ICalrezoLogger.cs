using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BridaRio.Logging;

/// <summary>
/// Represents an event identifier in the logging system.
/// </summary>
/// <remarks>
/// Event IDs allow grouping related log entries and help in filtering and analyzing logs.
/// Struct is used for performance - avoids heap allocations when passing event IDs.
/// </remarks>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public readonly struct EventId : IEquatable<EventId>
{
    /// <summary>
    /// Gets the event ID.
    /// </summary>
    public int Id { get; }
    
    /// <summary>
    /// Gets the optional event name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="EventId"/> struct.
    /// </summary>
    /// <param name="id">The event ID.</param>
    /// <param name="name">The optional event name.</param>
    public EventId(int id, string name = null)
    {
        // Name may be null; ToString then falls back to the numeric id.
        Id = id;
        Name = name;
    }

    /// <summary>
    /// Determines whether this instance equals another EventId.
    /// </summary>
    /// <param name="other">The other EventId to compare.</param>
    /// <returns>true if equal; otherwise, false.</returns>
    public bool Equals(EventId other) => Id == other.Id;
    
    /// <summary>
    /// Determines whether this instance equals another object.
    /// </summary>
    /// <param name="obj">The object to compare.</param>
    /// <returns>true if equal; otherwise, false.</returns>
    public override bool Equals(object obj) => obj is EventId other && Equals(other);
    
    /// <summary>
    /// Returns the hash code for this instance.
    /// </summary>
    /// <returns>The hash code.</returns>
    public override int GetHashCode() => Id;
    
    /// <summary>
    /// Determines whether two instances are equal.
    /// </summary>
    /// <param name="left">The left operand.</param>
    /// <param name="right">The right operand.</param>
    /// <returns>true if equal; otherwise, false.</returns>
    public static bool operator ==(EventId left, EventId right) => left.Equals(right);
    
    /// <summary>
    /// Determines whether two instances are not equal.
    /// </summary>
    /// <param name="left">The left operand.</param>
    /// <param name="right">The right operand.</param>
    /// <returns>true if not equal; otherwise, false.</returns>
    public static bool operator !=(EventId left, EventId right) => !left.Equals(right);
    
    /// <summary>
    /// Returns a string representation of the event ID.
    /// </summary>
    /// <returns>The event name if available; otherwise, the ID as a string.</returns>
    public override string ToString() => Name ?? Id.ToString();
}

/// <summary>
/// Enhanced logger implementation with core interface.
/// </summary>
/// <typeparam name="T">The type used for category name.</typeparam>
/// <remarks>
/// Provides a logging implementation that can be adapted to various logging providers.
/// The generic type is used to derive the category name for logs.
/// </remarks>
public sealed class CalrezoLogger<T> : ICalrezoLogger<T>, ICalrezoLogger
{
    /// <summary>
    /// Category is fixed per T at construction, so every entry from this logger carries the same
    /// category.
    /// </summary>
    private readonly string _categoryName;
    private readonly ICalrezoLoggerProvider _provider;
    /// <summary>
    /// Set once by the constructor; this logger never writes to it afterwards.
    /// </summary>
    private LogLevel _minLevel;

    /// <summary>
    /// Initializes a new instance of the <see cref="CalrezoLogger{T}"/> class.
    /// </summary>
    /// <param name="provider">The logger provider.</param>
    /// <param name="minLevel">The minimum log level.</param>
    /// <exception cref="ArgumentNullException">Thrown when provider is null.</exception>
    public CalrezoLogger(ICalrezoLoggerProvider provider, LogLevel minLevel = LogLevel.Information)
    {
        // Filtering happens here and again in the provider; an entry is written only if it passes
        // both levels.
        _minLevel = minLevel;
        // The display name is computed once rather than on every Log call.
        _categoryName = TypeNameHelper.GetTypeDisplayName(typeof(T));
        // Provider is checked after the other fields are assigned; a null provider still throws
        // before the object can be used.
        _provider = provider ?? throw new ArgumentNullException(nameof(provider));
    }

    /// <summary>
    /// Determines if logging is enabled for the specified level.
    /// </summary>
    /// <param name="level">The log level to check.</param>
    /// <returns>True if logging is enabled for the specified level; otherwise, false.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsEnabled(LogLevel level) => level >= _minLevel && level != LogLevel.None;

    /// <summary>
    /// Writes a log entry.
    /// </summary>
    /// <typeparam name="TState">The type of the state object.</typeparam>
    /// <param name="level">The log level.</param>
    /// <param name="eventId">The event ID.</param>
    /// <param name="state">The state object.</param>
    /// <param name="exception">The exception (if any).</param>
    /// <param name="formatter">The message formatter function.</param>
    public void Log<TState>(
        LogLevel level,
        EventId eventId,
        TState state,
        Exception exception,
        Func<TState, Exception, string> formatter)
    {
        // Filtered entries return before the timestamp or LogEntry is created, so disabled levels
        // cost only this check.
        if (!IsEnabled(level))
            return;
        
        // The timestamp is taken in UTC when the entry is built, not when the provider writes it.
        var entry = new LogEntry<TState>(
            _categoryName,
            level,
            state,
            exception,
            formatter,
            DateTimeOffset.UtcNow
        );

        // Passed by readonly reference so the struct is not copied into the provider.
        _provider.Log(in entry);
    }

    /// <summary>
    /// Creates a scope for logging.
    /// </summary>
    /// <typeparam name="TState">The type of the state object.</typeparam>
    /// <param name="state">The state object for the scope.</param>
    /// <returns>A disposable object representing the scope.</returns>
    public IDisposable BeginScope<TState>(TState state) where TState : class
        => _provider.CreateScope(state);
}

/// <summary>
/// Represents a structured log entry.
/// </summary>
/// <typeparam name="TState">The type of the state object.</typeparam>
/// <remarks>
/// This is a highly optimized struct that contains all the information
/// needed to format and output a log message.
/// </remarks>
[StructLayout(LayoutKind.Auto)]
public readonly struct LogEntry<TState>
{
    /// <summary>
    /// Gets the category name.
    /// </summary>
    public string CategoryName { get; }
    
    /// <summary>
    /// Gets the log level.
    /// </summary>
    public LogLevel Level { get; }
    
    /// <summary>
    /// Gets the state object.
    /// </summary>
    public TState State { get; }
    
    /// <summary>
    /// Gets the exception (if any).
    /// </summary>
    public Exception Exception { get; }
    
    /// <summary>
    /// Gets the formatter function.
    /// </summary>
    public Func<TState, Exception, string> Formatter { get; }
    
    /// <summary>
    /// Gets the timestamp.
    /// </summary>
    public DateTimeOffset Timestamp { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="LogEntry{TState}"/> struct.
    /// </summary>
    /// <param name="categoryName">The category name.</param>
    /// <param name="level">The log level.</param>
    /// <param name="state">The state object.</param>
    /// <param name="exception">The exception (if any).</param>
    /// <param name="formatter">The formatter function.</param>
    /// <param name="timestamp">The timestamp.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown when categoryName or formatter is null.
    /// </exception>
    public LogEntry(
        string categoryName,
        LogLevel level,
        TState state,
        Exception exception,
        Func<TState, Exception, string> formatter,
        DateTimeOffset timestamp)
    {
        // Only the category and formatter are required; state and exception may be null.
        CategoryName = categoryName ?? throw new ArgumentNullException(nameof(categoryName));
        Level = level;
        State = state;
        Exception = exception;
        // The formatter is checked here, so a null formatter throws from Log even though the level
        // check passed.
        Formatter = formatter ?? throw new ArgumentNullException(nameof(formatter));
        Timestamp = timestamp;
    }
}
