using System;

namespace BridaRio.Logging;

/// <summary>
/// A typed logger that writes to another logger, so a service that takes an
/// <see cref="ICalrezoLogger{T}"/> writes to the logger of the configuration.
/// </summary>
/// <typeparam name="T">The type the logger is for.</typeparam>
internal sealed class ForwardingLogger<T> : ICalrezoLogger<T>
{
    private readonly ICalrezoLogger _inner;

    public ForwardingLogger(ICalrezoLogger inner) => _inner = inner;

    public bool IsEnabled(LogLevel level) => _inner.IsEnabled(level);

    public void Log<TState>(LogLevel level, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
        _inner.Log(level, eventId, state, exception, formatter);

    public IDisposable? BeginScope<TState>(TState state) where TState : class => _inner.BeginScope(state);
}
