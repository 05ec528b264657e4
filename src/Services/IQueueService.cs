using System.Threading;
using System.Threading.Tasks;
using BridaRio.Models;

namespace BridaRio.Services
{
    /// <summary>
    /// Typed view of the background job queue, for calls that answer 202 with a job id instead of a
    /// result.
    /// </summary>
    public interface IQueueService
    {
        /// <summary>
        /// Get the status and result of an asynchronous job by its ID.
        /// </summary>
        Task<QueueJobStatusResponse> GetJobAsync(string id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Poll job status until it reaches a terminal state (completed, failed, cancelled).
        /// </summary>
        Task<QueueJobStatusResponse> PollJobAsync(string id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Get metrics for the job queue.
        /// </summary>
        Task<QueueMetricsResponse> GetMetricsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Enqueue an async operation that returns 202 Accepted with a job ID.
        /// </summary>
        Task<AsyncAcceptedResponse> EnqueueAsync(string path, object body, CancellationToken cancellationToken = default);
    }
}
