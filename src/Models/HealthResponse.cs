using System;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Response from health check endpoint indicating server operational status.
    /// </summary>
    public sealed class HealthResponse
    {
        /// <summary>
        /// Kept non-null by every setter and constructor; only the public constructor also rejects
        /// blank values.
        /// </summary>
        private string _status;
        private string _version;
        private string _environment;
        private string _timestamp;

        /// <summary>
        /// Initializes a new instance of the <see cref="HealthResponse"/> class.
        /// </summary>
        /// <param name="status">Health status (e.g., "healthy", "degraded", "unhealthy")</param>
        /// <param name="version">Application version</param>
        /// <param name="environment">Deployment environment</param>
        /// <param name="timestamp">ISO 8601 timestamp of the health check</param>
        /// <exception cref="ArgumentNullException">Thrown when required parameters are null</exception>
        /// <exception cref="ArgumentException">Thrown when required string parameters are empty or whitespace</exception>
        public HealthResponse(string status, string version, string environment, string timestamp)
        {
            // The public constructor rejects empty and whitespace values, which the setters below
            // still accept.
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

            if (timestamp == null)
            {
                throw new ArgumentNullException(nameof(timestamp));
            }

            if (string.IsNullOrWhiteSpace(timestamp))
            {
                throw new ArgumentException("Timestamp cannot be empty or whitespace.", nameof(timestamp));
            }

            // Fields are set only after all four arguments pass their checks.
            _status = status;
            _version = version;
            _environment = environment;
            _timestamp = timestamp;
        }

        /// <summary>
        /// JsonConstructor for deserialization.
        /// </summary>
        [JsonConstructor]
        private HealthResponse()
        {
            // Defaults stay only if Json.NET never sets the property, and Required.Always makes a
            // missing key fail, so these seldom reach callers.
            _status = "unknown";
            _version = "0.0.0";
            _environment = "unknown";
            // The "O" round-trip format gives ISO 8601 with offset, matching the documented
            // timestamp format.
            _timestamp = DateTime.UtcNow.ToString("O");
        }

        /// <summary>
        /// Gets or sets the current health status (e.g., "healthy", "degraded", "unhealthy").
        /// </summary>
        [JsonProperty("status", Required = Required.Always)]
        public string Status
        {
            get => _status;
            // Only null is rejected here, so "" or whitespace from JSON is stored; that is looser
            // than the public constructor.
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
        /// Gets or sets the deployment environment (e.g., "development", "staging", "production").
        /// </summary>
        [JsonProperty("environment", Required = Required.Always)]
        public string Environment
        {
            get => _environment;
            set => _environment = value ?? throw new ArgumentNullException(nameof(Environment));
        }

        /// <summary>
        /// Gets or sets the timestamp of the health check (ISO 8601 format).
        /// </summary>
        [JsonProperty("timestamp", Required = Required.Always)]
        public string Timestamp
        {
            get => _timestamp;
            set => _timestamp = value ?? throw new ArgumentNullException(nameof(Timestamp));
        }
    }
}
