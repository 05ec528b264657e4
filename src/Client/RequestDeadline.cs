using System;
using System.Threading;
using System.Threading.Tasks;

namespace BridaRio.Client;

/// <summary>
/// One deadline per logical API operation, linked to the caller's token so
/// that a caller's cancellation always wins.
/// </summary>
internal static class RequestDeadline
{
    internal static CancellationTokenSource Start(int timeoutSeconds, CancellationToken caller)
    {
        // Linking makes either the caller's token or the timeout cancel the operation; an
        // uncancellable caller needs only a plain source.
        var source = caller.CanBeCanceled
            ? CancellationTokenSource.CreateLinkedTokenSource(caller)
            : new CancellationTokenSource();
        // The timeout covers every attempt and backoff delay of the operation, not each request
        // separately.
        source.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
        return source;
    }

    /// <summary>
    /// Awaits work that takes no token until the deadline fires: the caller's cancellation is
    /// thrown as cancellation, otherwise a TimeoutException with the given message; the work is
    /// left running either way.
    /// </summary>
    internal static async Task WaitAsync(Task work, CancellationToken deadline, CancellationToken caller, string timeoutMessage)
    {
        if (await Task.WhenAny(work, Task.Delay(Timeout.Infinite, deadline)).ConfigureAwait(false) != work)
        {
            caller.ThrowIfCancellationRequested();
            throw new TimeoutException(timeoutMessage);
        }

        await work.ConfigureAwait(false);
    }
}
