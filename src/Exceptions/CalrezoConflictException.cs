using System;
using System.Collections.Generic;
using System.Net;

namespace BridaRio.Exceptions
{
    /// <summary>
    /// Exception thrown when a conflict occurs.
    /// </summary>
    /// <remarks>
    /// This exception is thrown when the API returns a 409 Conflict response,
    /// indicating that the request conflicts with the current state of the resource.
    /// </remarks>
    public sealed class CalrezoConflictException : CalrezoApiException
    {
        /// <summary>
        /// Gets or sets the validation errors that caused the conflict.
        /// </summary>
        public List<ValidationError> ValidationErrors { get; private set; }

        /// <summary>
        /// Gets or sets the conflict type (e.g., "DuplicateEmail", "DuplicateUsername").
        /// </summary>
        public string ConflictType { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoConflictException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="validationErrors">Optional validation errors.</param>
        public CalrezoConflictException(string message, List<ValidationError> validationErrors = null)
            : base(message, HttpStatusCode.Conflict)
        {
            // This list may be null; GetAllValidationErrors checks for null before reading it.
            ValidationErrors = validationErrors;
        }
    }
}
