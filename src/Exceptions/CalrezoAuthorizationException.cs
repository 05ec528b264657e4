using System;
using System.Net;

namespace BridaRio.Exceptions
{
    /// <summary>
    /// Exception thrown when authorization fails.
    /// </summary>
    /// <remarks>
    /// This exception is thrown when the API returns a 403 Forbidden response,
    /// indicating that the authenticated user doesn't have permission to perform the action.
    /// </remarks>
    public sealed class CalrezoAuthorizationException : CalrezoApiException
    {
        /// <summary>
        /// Gets or sets the required permission that was missing.
        /// </summary>
        public string RequiredPermission { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoAuthorizationException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public CalrezoAuthorizationException(string message)
            : base(message, HttpStatusCode.Forbidden)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoAuthorizationException"/> class with default message.
        /// </summary>
        public CalrezoAuthorizationException()
            : base("You do not have permission to perform this action.", HttpStatusCode.Forbidden)
        {
        }
    }
}
