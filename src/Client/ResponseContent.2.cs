using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace BridaRio.Client
{
    internal static class ResponseContent
    {
        internal static async Task<string> ReadAsync(HttpContent content, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var readTask = content.ReadAsStringAsync();
            // Finished reads and uncancellable tokens skip the registration.
            if (readTask.IsCompleted || !cancellationToken.CanBeCanceled)
            {
                return await readTask.ConfigureAwait(false);
            }

            // Keeps continuations off the thread that calls Cancel.
            var cancellationSignal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            using var registration = cancellationToken.Register(static state => ((TaskCompletionSource<bool>)state!).TrySetResult(true), cancellationSignal);

            var completedTask = await Task.WhenAny(readTask, cancellationSignal.Task).ConfigureAwait(false);
            if (!ReferenceEquals(completedTask, readTask))
            {
                // The read takes no token, so the content is disposed to abandon it.
                content.Dispose();
                // Observes the abandoned read's fault so it is never left unobserved.
                readTask.ContinueWith(
                    static task => _ = task.Exception,
                    CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnRanToCompletion,
                    TaskScheduler.Default);
                // The signal is only set on cancellation, so this always throws.
                cancellationToken.ThrowIfCancellationRequested();
            }

            return await readTask.ConfigureAwait(false);
        }
    }
}
