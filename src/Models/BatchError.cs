using System;
using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Represents an error that occurred during batch operation execution.
    /// </summary>
    public sealed class BatchError
    {
        /// <summary>
        /// Kept non-null and non-blank by the constructor and the setter.
        /// </summary>
        private string _error;

        /// <summary>
        /// Creates a BatchError with required properties.
        /// </summary>
        public BatchError(BatchOperationType operationType, string error)
        {
            if (error == null)
            {
                throw new ArgumentNullException(nameof(error));
            }

            if (string.IsNullOrWhiteSpace(error))
            {
                throw new ArgumentException("Error message cannot be empty or whitespace.", nameof(error));
            }

            // Timestamp is taken at construction; RecordError then overwrites it with its own
            // UtcNow.
            OperationType = operationType;
            _error = error;
            Timestamp = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// JsonConstructor for deserialization.
        /// </summary>
        [JsonConstructor]
        private BatchError()
        {
            // Placeholder only; Required.Always makes a missing "error" key fail, and the setter
            // rejects blank values.
            _error = "Unknown error";
            Timestamp = DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// Gets or sets the type of operation that failed.
        /// </summary>
        [JsonProperty("operation_type")]
        public BatchOperationType OperationType { get; set; }

        /// <summary>
        /// Gets or sets the error message describing what went wrong.
        /// </summary>
        [JsonProperty("error", Required = Required.Always)]
        public string Error
        {
            get => _error;
            set
            {
                // Runs during deserialization as well, so a blank "error" in the JSON throws while
                // reading.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(Error));
                }

                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("Error message cannot be empty or whitespace.", nameof(Error));
                }

                _error = value;
            }
        }

        /// <summary>
        /// Gets or sets the exception that occurred, if available.
        /// </summary>
        [JsonIgnore]
        public Exception Exception { get; set; }

        /// <summary>
        /// Gets or sets the timestamp when the error occurred.
        /// </summary>
        [JsonProperty("timestamp")]
        public DateTimeOffset Timestamp { get; set; }
    }
}
