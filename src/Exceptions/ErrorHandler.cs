/*
 * Wraps an async operation with a consecutive-failure circuit breaker, per-exception callbacks and
 * a fallback callback, all configured fluently beforehand. ExecuteWithHandlingAsync refuses to run
 * while the breaker is open and resets the failure count on success. On failure it counts the
 * error, runs the callbacks and rethrows the original exception, so callbacks observe failures
 * without swallowing them. Shared state is guarded by _gate, and callbacks run on snapshots
 * outside it. Retry settings are only stored here and copied into a RetryPolicy by
 * ApplyRetryPolicy.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using BridaRio.Configuration;
using BridaRio.Logging;

namespace BridaRio.Exceptions;

public sealed class ErrorHandler
{
    private readonly ICalrezoLogger? _logger;
    private readonly object _gate = new();
    private readonly List<(Type ExceptionType, Func<Exception, Task<bool>> Callback)> _handlers = new();
    private Func<Exception, Task>? _defaultHandler;
    /// <summary>
    /// Stays null until WithRetryPolicy runs, which is how ApplyRetryPolicy tells a configured
    /// handler from an unconfigured one.
    /// </summary>
    private int? _maxRetries;
    private TimeSpan _retryDelay;
    /// <summary>
    /// The breaker is active with these defaults even if WithCircuitBreaker is never called.
    /// </summary>
    private int _failureThreshold = 5;
    private TimeSpan _resetTimeout = TimeSpan.FromMinutes(1);
    private int _failures;
    private DateTime _lastFailure;

    public ErrorHandler(ICalrezoLogger? logger = null)
    {
        _logger = logger;
    }

    public ErrorHandler OnException<TException>(Func<TException, Task<bool>> handler) where TException : Exception
    {
        if (handler is null) throw new ArgumentNullException(nameof(handler));

        lock (_gate)
        {
            // The cast cannot fail, because the wrapper is called only after IsInstanceOfType has
            // matched TException.
            _handlers.Add((typeof(TException), error => handler((TException)error)));
        }

        return this;
    }

    public ErrorHandler WithDefaultHandler(Func<Exception, Task> handler)
    {
        if (handler is null) throw new ArgumentNullException(nameof(handler));

        lock (_gate)
        {
            _defaultHandler = handler;
        }

        return this;
    }

    public ErrorHandler WithRetryPolicy(int maxRetries, TimeSpan retryDelay)
    {
        if (maxRetries < 0) throw new ArgumentOutOfRangeException(nameof(maxRetries));
        if (retryDelay < TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(retryDelay));

        lock (_gate)
        {
            _maxRetries = maxRetries;
            _retryDelay = retryDelay;
        }

        return this;
    }

    internal void ApplyRetryPolicy(RetryPolicy policy)
    {
        lock (_gate)
        {
            if (_maxRetries is null)
            {
                return;
            }

            policy.MaxRetries = _maxRetries.Value;
            policy.InitialDelay = _retryDelay;
        }
    }

    public ErrorHandler WithCircuitBreaker(int failureThreshold = 5, TimeSpan resetTimeout = default)
    {
        if (failureThreshold <= 0) throw new ArgumentOutOfRangeException(nameof(failureThreshold));
        if (resetTimeout < TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(resetTimeout));

        lock (_gate)
        {
            _failureThreshold = failureThreshold;
            // A zero or default timeout means one minute, so a zero reset window cannot be set.
            _resetTimeout = resetTimeout == TimeSpan.Zero ? TimeSpan.FromMinutes(1) : resetTimeout;
        }

        return this;
    }

    internal async Task<T> ExecuteWithHandlingAsync<T>(
        Func<Task<T>> operation,
        [System.Runtime.CompilerServices.CallerMemberName] string operationName = "")
    {
        if (operation is null) throw new ArgumentNullException(nameof(operation));

        lock (_gate)
        {
            // Example with the defaults: after five straight failures, calls within a minute of
            // the last one throw here without running or being counted. The first call after that
            // minute runs, and if it fails the count rises to six and the breaker reopens for
            // another minute.
            if (_failures >= _failureThreshold &&
                DateTime.UtcNow - _lastFailure < _resetTimeout)
            {
                throw new InvalidOperationException(
                    $"Circuit breaker is open for operation: {operationName}");
            }
        }

        try
        {
            var result = await operation().ConfigureAwait(false);

            lock (_gate)
            {
                _failures = 0;
            }

            return result;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown without being counted and without running callbacks.
            throw;
        }
        catch (Exception error)
        {
            (Type ExceptionType, Func<Exception, Task<bool>> Callback)[] handlers;
            Func<Exception, Task>? fallback;

            lock (_gate)
            {
                _failures++;
                _lastFailure = DateTime.UtcNow;
                // Copied under the lock because await cannot appear inside a lock block, and so
                // that registrations made while callbacks run do not disturb the loop.
                handlers = _handlers.ToArray();
                fallback = _defaultHandler;
            }

            var handled = false;

            // Matching callbacks run in registration order until one returns true; a callback that
            // throws is logged and the next one is tried.
            foreach (var handler in handlers)
            {
                if (!handler.ExceptionType.IsInstanceOfType(error))
                {
                    continue;
                }

                try
                {
                    handled = await handler.Callback(error).ConfigureAwait(false);

                    if (handled)
                    {
                        break;
                    }
                }
                catch (Exception callbackError)
                {
                    _logger?.LogError(callbackError, $"Exception callback for {handler.ExceptionType.Name} failed");
                }
            }

            if (!handled && fallback is not null)
            {
                try
                {
                    await fallback(error).ConfigureAwait(false);
                }
                catch (Exception defaultError)
                {
                    _logger?.LogError(defaultError, "Default exception callback failed");
                }
            }

            _logger?.LogError(error, $"Operation {operationName} failed");
            // Rethrows with the original stack trace whether or not a callback reported the error
            // as handled.
            throw;
        }
    }
}
