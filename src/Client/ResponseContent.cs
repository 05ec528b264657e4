/*
 * Reads an HTTP body as a string while honouring a cancellation token that ReadAsStringAsync()
 * itself does not take. If the token fires first, the pending read is abandoned and its content
 * disposed.
 */
namespace BridaRio.Client;

using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

internal static class ResponseContent
{
    internal static async Task<string> ReadAsync(HttpContent content, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var readTask = content.ReadAsStringAsync();
        if (readTask.IsCompleted || !cancellationToken.CanBeCanceled)
        {
            return await readTask.ConfigureAwait(false);
        }

        var cancels = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The registration completes the signal task when the token fires, and it is disposed on
        // return.
        using var registration = cancellationToken.Register(static state => ((TaskCompletionSource<bool>)state!).TrySetResult(true), cancels);

        if (await Task.WhenAny(readTask, cancels.Task).ConfigureAwait(false) != readTask)
        {
            content.Dispose();

            // Runs only if the abandoned read faults, and reads its exception so that it is
            // observed.
            _ = readTask.ContinueWith(
                static task => _ = task.Exception,
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled |
                TaskContinuationOptions.NotOnRanToCompletion,
                TaskScheduler.Default);

            cancellationToken.ThrowIfCancellationRequested();
        }

        return await readTask.ConfigureAwait(false);
    }
}
