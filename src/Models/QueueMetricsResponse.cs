using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Queue metrics and statistics for monitoring async processing health.
    /// </summary>
    public sealed class QueueMetricsResponse
    {
        /// <summary>
        /// Gets or sets the number of pending jobs.
        /// </summary>
        [JsonProperty("pending")]
        public long Pending { get; set; }

        /// <summary>
        /// Gets or sets the number of jobs currently enqueued.
        /// </summary>
        [JsonProperty("enqueued")]
        public long Enqueued { get; set; }

        /// <summary>
        /// Gets or sets the total number of processed jobs.
        /// </summary>
        [JsonProperty("processed")]
        public long Processed { get; set; }

        /// <summary>
        /// Gets or sets the total number of failed jobs.
        /// </summary>
        [JsonProperty("failed")]
        public long Failed { get; set; }

        /// <summary>
        /// Gets or sets the number of jobs currently in progress.
        /// </summary>
        [JsonProperty("in_progress")]
        public long InProgress { get; set; }

        /// <summary>
        /// Gets or sets the queue capacity.
        /// </summary>
        [JsonProperty("capacity")]
        public long Capacity { get; set; }
    }
}
