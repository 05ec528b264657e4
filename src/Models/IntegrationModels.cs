using Newtonsoft.Json;
using System.Collections.Generic;

namespace BridaRio.Models
{
    /// <summary>
    /// Request model for executing an integration
    /// </summary>
    public sealed class IntegrationExecuteRequest
    {
        /// <summary>
        /// Whether to run in dry-run mode (no actual writes)
        /// </summary>
        [JsonProperty("dry_run")]
        public bool DryRun { get; set; }
        
        /// <summary>
        /// Execution timeout in seconds
        /// </summary>
        [JsonProperty("timeout_seconds")]
        public uint TimeoutSeconds { get; set; }
        
        /// <summary>
        /// Whether to perform a full sync (default is incremental)
        /// </summary>
        [JsonProperty("full_sync")]
        public bool FullSync { get; set; }
        
        /// <summary>
        /// Reload integration configuration before this execution
        /// </summary>
        [JsonProperty("reload_config")]
        public bool ReloadConfig { get; set; }
    }

    /// <summary>
    /// Request model for executing multiple integrations in a batch
    /// </summary>
    public sealed class BatchExecuteRequest
    {
        /// <summary>
        /// Slugs of integrations to execute
        /// </summary>
        [JsonProperty("slugs")]
        public List<string> Slugs { get; set; } = new List<string>();
        
        /// <summary>
        /// Maximum number of concurrent executions
        /// </summary>
        [JsonProperty("max_concurrent")]
        public uint MaxConcurrent { get; set; }
        
        /// <summary>
        /// Whether to perform a full sync (default is incremental)
        /// </summary>
        [JsonProperty("full_sync")]
        public bool FullSync { get; set; }
    }

    /// <summary>
    /// Result of a single integration in a batch execution
    /// </summary>
    public sealed class BatchExecuteResult
    {
        /// <summary>
        /// Slug of the integration
        /// </summary>
        [JsonProperty("slug")]
        public string Slug { get; set; } = string.Empty;
        
        /// <summary>
        /// Whether the execution was successful
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }
        
        /// <summary>
        /// Error message if execution failed
        /// </summary>
        [JsonProperty("error")]
        public string Error { get; set; }
        
        /// <summary>
        /// Duration in milliseconds
        /// </summary>
        [JsonProperty("duration_ms")]
        public long DurationMs { get; set; }
        
        /// <summary>
        /// Execution start timestamp
        /// </summary>
        [JsonProperty("started_at")]
        public string StartedAt { get; set; } = string.Empty;
    }

    /// <summary>
    /// Response from batch execution
    /// </summary>
    public sealed class BatchExecuteResponse
    {
        /// <summary>
        /// Total number of requests
        /// </summary>
        [JsonProperty("total_requests")]
        public int TotalRequests { get; set; }
        
        /// <summary>
        /// Number of successful executions
        /// </summary>
        [JsonProperty("successful")]
        public int Successful { get; set; }
        
        /// <summary>
        /// Number of failed executions
        /// </summary>
        [JsonProperty("failed")]
        public int Failed { get; set; }
        
        /// <summary>
        /// Total duration in milliseconds
        /// </summary>
        [JsonProperty("total_duration_ms")]
        public long TotalDurationMs { get; set; }
        
        /// <summary>
        /// Results for each integration
        /// </summary>
        [JsonProperty("results")]
        public List<BatchExecuteResult> Results { get; set; } = new List<BatchExecuteResult>();
    }
}
