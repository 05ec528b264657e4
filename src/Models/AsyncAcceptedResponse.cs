using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Response for successful asynchronous job submission.
    /// </summary>
    public sealed class AsyncAcceptedResponse
    {
        /// <summary>
        /// Gets or sets the unique job identifier for tracking.
        /// </summary>
        [JsonProperty("job_id")]
        public string JobId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the initial job status (always "pending" for new jobs).
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the accepted message describing the job submission.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the URL to poll for job status updates.
        /// </summary>
        [JsonProperty("status_url")]
        public string StatusUrl { get; set; } = string.Empty;
    }
}
