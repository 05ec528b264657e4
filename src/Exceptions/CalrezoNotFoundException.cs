using System;
using System.Net;

namespace BridaRio.Exceptions
{
    /// <summary>
    /// Exception thrown when a requested resource is not found.
    /// </summary>
    /// <remarks>
    /// This exception is thrown when the API returns a 404 Not Found response,
    /// indicating that the requested resource does not exist.
    /// </remarks>
    public sealed class CalrezoNotFoundException : CalrezoApiException
    {
        /// <summary>
        /// Gets or sets the resource type that was not found.
        /// </summary>
        public string ResourceType { get; private set; }

        /// <summary>
        /// Gets or sets the resource identifier that was not found.
        /// </summary>
        public string ResourceId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoNotFoundException"/> class.
        /// </summary>
        /// <param name="resourceType">The type of resource that was not found.</param>
        /// <param name="resourceId">The ID of the resource that was not found.</param>
        public CalrezoNotFoundException(string resourceType, string resourceId)
            : base($"{resourceType ?? "Resource"} with ID '{resourceId ?? "unknown"}' not found", HttpStatusCode.NotFound)
        {
            // The raw arguments are stored, so these properties may be null even though the
            // message shows the "Resource" or "unknown" fallbacks.
            ResourceType = resourceType;
            ResourceId = resourceId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoNotFoundException"/> class with a custom message.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public CalrezoNotFoundException(string message)
            : base(message, HttpStatusCode.NotFound)
        {
        }
    }
}
