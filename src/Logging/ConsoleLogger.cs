using System;
using System.Runtime.CompilerServices;

namespace BridaRio.Logging;

/// <summary>
/// A simple console-based logger provider that implements the logging interface.
/// </summary>
public sealed class ConsoleLoggerProvider : ICalrezoLoggerProvider, IDisposable
{
    private LogLevel _minLevel;
    /// <summary>
    /// Guards the whole colour-change-and-write sequence, so lines from different threads do not
    /// interleave or mix colours.
    /// </summary>
    private readonly object _lock = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="ConsoleLoggerProvider"/> class.
    /// </summary>
    /// <param name="minLevel">The minimum log level.</param>
    public ConsoleLoggerProvider(LogLevel minLevel = LogLevel.Information)
    {
        _minLevel = minLevel;
    }

    /// <summary>
    /// Creates a logger instance.
    /// </summary>
    /// <param name="categoryName">The category name.</param>
    /// <returns>A logger instance.</returns>
    public ICalrezoLogger CreateLogger(string categoryName) =>
        new ConsoleLogger(categoryName, _minLevel, this);

    /// <summary>
    /// Writes a log entry to the console.
    /// </summary>
    /// <typeparam name="TState">The type of the state object.</typeparam>
    /// <param name="entry">The log entry.</param>
    public void Log<TState>(in LogEntry<TState> entry)
    {
        // A second level check at the provider; unlike the loggers it does not exclude None, so
        // None passes only if the minimum is None.
        if (entry.Level < _minLevel)
            return;

        // Formatting and string building run outside the lock to keep the locked section short.
        var formattedMessage = entry.Formatter(entry.State, entry.Exception);
        // Time of day only, with milliseconds, e.g. "14:03:07.215"; the date and offset are not
        // written.
        var timestamp = entry.Timestamp.ToString("HH:mm:ss.fff");
        var levelString = GetLogLevelString(entry.Level);
        var categoryName = GetShortCategoryName(entry.CategoryName);

        lock (_lock)
        {
            // The current colour is restored after the level tag and again after the exception, so
            // later console output keeps the prior colour.
            var originalColor = Console.ForegroundColor;
            Console.ForegroundColor = GetLogLevelColor(entry.Level);
            Console.Write($"[{timestamp}] {levelString} ");
            // The category is always grey whatever the level.
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.Write($"{categoryName}: ");
            Console.ForegroundColor = originalColor;
            Console.WriteLine(formattedMessage);

            // The exception is printed with Exception.ToString, on its own line, in red.
            if (entry.Exception != null)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(entry.Exception);
                Console.ForegroundColor = originalColor;
            }
        }
    }

    /// <summary>
    /// Creates a scope for logging.
    /// </summary>
    /// <typeparam name="TState">The type of the state object.</typeparam>
    /// <param name="state">The state object.</param>
    /// <returns>Null (scopes not supported in console logger).</returns>
    public IDisposable CreateScope<TState>(TState state) where TState : class => null;

    /// <summary>
    /// Disposes the logger provider.
    /// </summary>
    public void Dispose() { }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static string GetLogLevelString(LogLevel level) => level switch
    {
        LogLevel.Trace => "TRACE",
        LogLevel.Debug => "DEBUG",
        LogLevel.Information => "INFO",
        LogLevel.Warning => "WARN",
        LogLevel.Error => "ERROR",
        LogLevel.Critical => "CRITICAL",
        _ => "NONE"
    };

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static ConsoleColor GetLogLevelColor(LogLevel level) => level switch
    {
        LogLevel.Trace => ConsoleColor.Gray,
        LogLevel.Debug => ConsoleColor.Gray,
        LogLevel.Information => ConsoleColor.White,
        LogLevel.Warning => ConsoleColor.Yellow,
        LogLevel.Error => ConsoleColor.Red,
        LogLevel.Critical => ConsoleColor.DarkRed,
        _ => ConsoleColor.White
    };

    /// <summary>
    /// Keeps only the text after the last dot, e.g. "BridaRio.Models.Foo" becomes "Foo"; a name
    /// ending in a dot gives an empty string, and a null name throws.
    /// </summary>
    private static string GetShortCategoryName(string categoryName)
    {
        var lastDot = categoryName.LastIndexOf('.');
        return lastDot >= 0 ? categoryName.Substring(lastDot + 1) : categoryName;
    }

    /// <summary>
    /// Simple console logger implementation.
    /// </summary>
    private sealed class ConsoleLogger : ICalrezoLogger
    {
        private readonly string _categoryName;
        private readonly LogLevel _minLevel;
        private readonly ConsoleLoggerProvider _provider;

        /// <summary>
        /// Each logger copies the provider's minimum level at creation.
        /// </summary>
        public ConsoleLogger(string categoryName, LogLevel minLevel, ConsoleLoggerProvider provider)
        {
            _categoryName = categoryName;
            _minLevel = minLevel;
            _provider = provider;
        }

        /// <summary>
        /// None is excluded so a None entry is never forwarded.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsEnabled(LogLevel level) => level >= _minLevel && level != LogLevel.None;

        public void Log<TState>(LogLevel level, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(level))
                return;

            var entry = new LogEntry<TState>(_categoryName, level, state, exception, formatter, DateTimeOffset.UtcNow);
            _provider.Log(in entry);
        }

        /// <summary>
        /// Scopes are not supported; callers receive null and must not dispose it without a null
        /// check.
        /// </summary>
        public IDisposable BeginScope<TState>(TState state) where TState : class => null;
    }
}
