using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Queue job status information for async operation tracking.
    /// </summary>
    public sealed class QueueJobStatusResponse
    {
        /// <summary>
        /// Gets or sets the unique job identifier.
        /// </summary>
        [JsonProperty("job_id")]
        public string JobId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the current job status (pending, processing, completed, failed).
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the job type (video, image, integration, archive, compress).
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the job creation timestamp.
        /// </summary>
        [JsonProperty("created")]
        public string Created { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the job start timestamp (null if not started).
        /// </summary>
        [JsonProperty("started_at")]
        public string StartedAt { get; set; }

        /// <summary>
        /// Gets or sets the job completion timestamp (null if not completed).
        /// </summary>
        [JsonProperty("completed_at")]
        public string CompletedAt { get; set; }

        /// <summary>
        /// Gets or sets the job result data (null if not completed successfully).
        /// </summary>
        [JsonProperty("result")]
        public Dictionary<string, object> Result { get; set; }

        /// <summary>
        /// Gets or sets the error message (null if successful).
        /// </summary>
        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
