using BridaRio;
using BridaRio.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BridaRio.Services
{
    /// Internal Queue service implementation
    /// This service handles all queue-related operations for monitoring async jobs and queue metrics.
    internal sealed class QueueService : IQueueService
    {
        /// <summary>
        /// All requests are built and sent through this shared client; the service holds no HTTP
        /// state of its own.
        /// </summary>
        private readonly Client.BaseCalrezoClient _client;

        /// Initializes a new instance of the <see cref="QueueService"/> class
        /// The base CALREZO client
        /// One or more parameters are null
        public QueueService(Client.BaseCalrezoClient client)
        {
            // Failing here keeps every later call from dereferencing a null client.
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        /// Get the status of a specific async job
        /// Retrieve the current status and result of a job that was queued for async processing.
        /// Use this to poll for job completion when operations return HTTP 202 responses.
        /// Job ID returned from an async operation
        /// Cancellation token for the operation
        /// Job status information including state and result if completed
        /// Job ID is null or empty
        public async Task<QueueJobStatusResponse> GetJobAsync(string id, CancellationToken cancellationToken = default)
        {
            // Whitespace-only IDs are rejected too, because an empty segment would turn the URL
            // into "/api/v1/jobs/".
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentException("Job ID cannot be null or empty", nameof(id));

            // Escaping keeps an ID containing "/" or "?" inside one path segment rather than
            // changing the route.
            var request = _client.CreateRequest(HttpMethod.Get, $"/api/v1/jobs/{Uri.EscapeDataString(id)}");
            // ConfigureAwait(false) avoids resuming on a captured synchronization context, which
            // keeps callers that block on the task from deadlocking.
            return await _client.ExecuteRequestAsync<QueueJobStatusResponse>(request, cancellationToken)
                .ConfigureAwait(false);
        }

        /// Get the status of a specific async job
        /// Reads the job again, waiting between reads, until it is completed, failed or cancelled.
        /// Job ID returned from an async operation
        /// Cancellation token for the operation
        /// Job status information including state and result if completed
        /// Job ID is null or empty
        public async Task<QueueJobStatusResponse> PollJobAsync(string id, CancellationToken cancellationToken = default)
        {
            var job = await GetJobAsync(id, cancellationToken).ConfigureAwait(false);
            while (job.Status != "completed" && job.Status != "failed" && job.Status != "cancelled")
            {
                await Task.Delay(100, cancellationToken).ConfigureAwait(false);
                job = await GetJobAsync(id, cancellationToken).ConfigureAwait(false);
            }
            return job;
        }

        /// Get queue metrics and current state
        /// Retrieve current queue metrics showing job counts by state and processing statistics.
        /// Useful for monitoring queue health and workload distribution.
        /// Cancellation token for the operation
        /// Queue metrics with job counts and processing statistics
        public async Task<QueueMetricsResponse> GetMetricsAsync(CancellationToken cancellationToken = default)
        {
            // This call takes no parameters, so the same request is built on every call.
            var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/queue/metrics");
            return await _client.ExecuteRequestAsync<QueueMetricsResponse>(request, cancellationToken)
                .ConfigureAwait(false);
        }

        /// Generic method for async POST operations
        /// API endpoint path
        /// Request body object
        /// Cancellation token for the operation
        /// Acceptance response with job ID for status polling
        /// Path is null or empty
        public async Task<AsyncAcceptedResponse> EnqueueAsync(string path, object body, CancellationToken cancellationToken = default)
        {
            // Only the path is checked; a null body is passed on to the client unchanged.
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("Path cannot be null or empty", nameof(path));

            // The request is built by the client's async POST helper rather than by CreateRequest,
            // and the result is read as an acceptance carrying a job ID to poll.
            var request = _client.CreateAsyncPostRequest<object>(path, body);
            return await _client.ExecuteRequestAsync<AsyncAcceptedResponse>(request, cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
