using System;
using System.Threading;
using System.Threading.Tasks;

namespace BridaRio.Hosting;

/// <summary>
/// A semaphore with a maximum count of 1 coalesces ticks: ticks that arrive while no one is waiting
/// collapse into one pending tick and are not queued.
/// </summary>
public sealed class PeriodicTimer : IDisposable
{
    private readonly Timer _timer;
    private readonly SemaphoreSlim _semaphore;
    private readonly TimeSpan _period;
    private bool _disposed;
    private volatile int _pendingReleases;
    private readonly object _lock = new object();

    public PeriodicTimer(TimeSpan period)
    {
        if (period <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(period), "Period must be positive");
        }
        
        _period = period;
        _semaphore = new SemaphoreSlim(0, 1);
        _timer = new Timer(TimerCallback, null, period, period);
    }

    private void TimerCallback(object? state)
    {
        lock (_lock)
        {
            if (_disposed)
            {
                return;
            }

            // Only one release is outstanding at a time. The flag is cleared by the waiter after
            // it consumes the release.
            if (Interlocked.CompareExchange(ref _pendingReleases, 1, 0) != 0)
            {
                return;
            }

            try
            {
                _semaphore.Release();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SemaphoreFullException)
            {
            }
        }
    }

    /// <summary>
    /// Returns false rather than throwing on cancellation, and also when the timer is disposed
    /// while waiting. It throws only if the timer is already disposed on entry.
    /// </summary>
    public async Task<bool> WaitForNextTickAsync(CancellationToken cancellationToken = default)
    {
        lock (_lock)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(PeriodicTimer));
            }
        }

        try
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            // Clearing the flag after the wait lets the next timer callback release again.
            Interlocked.Exchange(ref _pendingReleases, 0);
            // Dispose releases a waiter that would otherwise wait forever; it gets false.
            return !_disposed;
        }
        catch (OperationCanceledException)
        {
            return false;
        }
        catch (ObjectDisposedException)
        {
            return false;
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            if (_disposed)
            {
                return;
            }
            
            // Setting the flag under the lock stops later callbacks from releasing the semaphore.
            // Disposal itself happens outside the lock.
            _disposed = true;
        }

        try
        {
            _timer?.Dispose();
        }
        catch (ObjectDisposedException)
        {
        }

        try
        {
            // SemaphoreSlim.Dispose does not wake a pending WaitAsync, so a waiter is released first.
            if (_semaphore?.CurrentCount == 0) _semaphore.Release();
            _semaphore?.Dispose();
        }
        catch (ObjectDisposedException)
        {
        }
    }
}
