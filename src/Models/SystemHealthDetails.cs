using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Detailed system health metrics for application startup and initialization status.
    /// </summary>
    public sealed class SystemHealthDetails
    {
        /// <summary>
        /// Kept non-null by the constructor and the setter.
        /// </summary>
        private string _status;

        /// <summary>
        /// Creates a SystemHealthDetails with required properties.
        /// </summary>
        public SystemHealthDetails(string status)
        {
            // Blank status is rejected here but not by the setter, so deserialized values can
            // still be blank.
            if (status == null)
            {
                throw new ArgumentNullException(nameof(status));
            }

            if (string.IsNullOrWhiteSpace(status))
            {
                throw new ArgumentException("Status cannot be empty or whitespace.", nameof(status));
            }

            _status = status;
        }

        /// <summary>
        /// JsonConstructor for deserialization.
        /// </summary>
        [JsonConstructor]
        private SystemHealthDetails()
        {
            // Stays "unknown" only until Json.NET sets the required "status" field.
            _status = "unknown";
        }

        /// <summary>
        /// Gets or sets the health status.
        /// </summary>
        [JsonProperty("status", Required = Required.Always)]
        public string Status
        {
            get => _status;
            // Only null throws; an empty string is stored as is.
            set => _status = value ?? throw new ArgumentNullException(nameof(Status));
        }

        /// <summary>
        /// Gets or sets whether the application has started.
        /// </summary>
        [JsonProperty("started")]
        public bool Started { get; set; }

        /// <summary>
        /// Gets or sets whether the application has been initialized.
        /// </summary>
        [JsonProperty("initialized")]
        public bool Initialized { get; set; }

        /// <summary>
        /// Gets or sets the total number of registered apps.
        /// </summary>
        [JsonProperty("total_apps")]
        public int TotalApps { get; set; }

        /// <summary>
        /// Gets or sets the number of currently active apps.
        /// </summary>
        [JsonProperty("active_apps")]
        public int ActiveApps { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of the health check.
        /// </summary>
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        /// <summary>
        /// Gets or sets additional health details.
        /// </summary>
        [JsonProperty("details")]
        public Dictionary<string, object> Details { get; set; }
    }
}
