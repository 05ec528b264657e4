using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Result of executing a batch of API operations.
    /// </summary>
    public sealed class BatchResult
    {
        /// <summary>
        /// Concurrent collections and Interlocked counters let operations record outcomes from
        /// several threads at once.
        /// </summary>
        private readonly ConcurrentBag<object> _results = new();
        private readonly ConcurrentBag<BatchError> _errors = new();
        private int _successfulOperations;
        private int _failedOperations;

        /// <summary>
        /// Gets or sets the timestamp when the batch execution started.
        /// </summary>
        [JsonProperty("started_at")]
        public DateTimeOffset StartedAt { get; set; }

        /// <summary>
        /// Gets or sets the timestamp when the batch execution completed.
        /// </summary>
        [JsonProperty("completed_at")]
        public DateTimeOffset CompletedAt { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether all operations completed successfully.
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the batch was cancelled.
        /// </summary>
        [JsonProperty("was_cancelled")]
        public bool WasCancelled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the batch was configured to stop on first error.
        /// </summary>
        [JsonProperty("stop_on_first_error")]
        public bool StopOnFirstError { get; set; }

        /// <summary>
        /// Gets the count of operations that completed successfully.
        /// </summary>
        [JsonProperty("successful_operations")]
        public int SuccessfulOperations => _successfulOperations;

        /// <summary>
        /// Gets the count of operations that failed.
        /// </summary>
        [JsonProperty("failed_operations")]
        public int FailedOperations => _failedOperations;

        /// <summary>
        /// Gets the list of errors that occurred during batch execution.
        /// </summary>
        [JsonProperty("errors")]
        public IReadOnlyCollection<BatchError> Errors => _errors.ToList().AsReadOnly();

        /// <summary>
        /// Gets the list of results from operations that completed successfully.
        /// </summary>
        [JsonProperty("results")]
        public IReadOnlyCollection<object> Results => _results.ToList().AsReadOnly();

        /// <summary>
        /// Gets the total duration of the batch execution.
        /// </summary>
        [JsonProperty("duration")]
        public TimeSpan Duration => CompletedAt - StartedAt;

        /// <summary>
        /// Records the result of an operation that completed successfully.
        /// </summary>
        internal void RecordSuccess(BatchOperationType operationType, object result)
        {
            // operationType is not stored with the result, so Results cannot be grouped by type.
            _results.Add(result);
            Interlocked.Increment(ref _successfulOperations);
        }

        /// <summary>
        /// Records an error that occurred during batch execution.
        /// </summary>
        internal void RecordError(BatchOperationType operationType, Exception exception)
        {
            // Throws if exception is null, and also if its Message is blank, since BatchError
            // rejects empty text.
            _errors.Add(new BatchError(operationType, exception.Message)
            {
                Exception = exception,
                Timestamp = DateTimeOffset.UtcNow
            });
            Interlocked.Increment(ref _failedOperations);
        }

        /// <summary>
        /// Creates an empty batch result to start execution.
        /// </summary>
        public static BatchResult Create(bool stopOnFirstError = false)
        {
            // Success starts true and is recomputed only by Complete, so reading it earlier shows
            // true even after failures.
            return new BatchResult
            {
                StartedAt = DateTimeOffset.UtcNow,
                StopOnFirstError = stopOnFirstError,
                Success = true
            };
        }

        /// <summary>
        /// Marks the batch result as complete.
        /// </summary>
        public void Complete()
        {
            CompletedAt = DateTimeOffset.UtcNow;
            // One failure or a cancellation makes the batch unsuccessful; with 5 successes and 0
            // failures it is true.
            Success = _failedOperations == 0 && !WasCancelled;
        }
    }
}
