using System;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Detailed system health information including component status and metrics.
    /// </summary>
    public sealed class SystemHealthResponse
    {
        /// <summary>
        /// Kept non-null by the setters; only the public constructor also rejects blank strings.
        /// </summary>
        private string _status;
        private string _version;
        private string _environment;

        /// <summary>
        /// Creates a SystemHealthResponse with required properties.
        /// </summary>
        public SystemHealthResponse(string status, string version, string environment)
        {
            // Null and blank are checked separately so each case throws its own exception type.
            if (status == null)
            {
                throw new ArgumentNullException(nameof(status));
            }

            if (string.IsNullOrWhiteSpace(status))
            {
                throw new ArgumentException("Status cannot be empty or whitespace.", nameof(status));
            }

            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            if (string.IsNullOrWhiteSpace(version))
            {
                throw new ArgumentException("Version cannot be empty or whitespace.", nameof(version));
            }

            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            if (string.IsNullOrWhiteSpace(environment))
            {
                throw new ArgumentException("Environment cannot be empty or whitespace.", nameof(environment));
            }

            _status = status;
            _version = version;
            _environment = environment;
        }

        /// <summary>
        /// JsonConstructor for deserialization.
        /// </summary>
        [JsonConstructor]
        private SystemHealthResponse()
        {
            // Placeholders; Required.Always makes deserialization fail if status, version or
            // environment is missing.
            _status = "unknown";
            _version = "0.0.0";
            _environment = "unknown";
        }

        /// <summary>
        /// Gets or sets the overall system status.
        /// </summary>
        [JsonProperty("status", Required = Required.Always)]
        public string Status
        {
            get => _status;
            // The setter rejects only null, so a blank status from JSON is accepted, unlike
            // through the constructor.
            set => _status = value ?? throw new ArgumentNullException(nameof(Status));
        }

        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        [JsonProperty("version", Required = Required.Always)]
        public string Version
        {
            get => _version;
            set => _version = value ?? throw new ArgumentNullException(nameof(Version));
        }

        /// <summary>
        /// Gets or sets the deployment environment.
        /// </summary>
        [JsonProperty("environment", Required = Required.Always)]
        public string Environment
        {
            get => _environment;
            set => _environment = value ?? throw new ArgumentNullException(nameof(Environment));
        }

        /// <summary>
        /// Gets or sets the system uptime in seconds.
        /// </summary>
        [JsonProperty("uptime_seconds")]
        public double UptimeSeconds { get; set; }

        /// <summary>
        /// Gets or sets the detailed system health information.
        /// </summary>
        [JsonProperty("system_health")]
        public SystemHealthDetails SystemHealth { get; set; }
    }
}
