using System;
using System.Net;
using System.Net.Http.Headers;

namespace BridaRio.Exceptions
{
    /// <summary>
    /// Exception thrown when authentication fails.
    /// </summary>
    /// <remarks>
    /// This exception is thrown when the API returns a 401 Unauthorized response,
    /// indicating that the request could not be authenticated.
    /// </remarks>
    public sealed class CalrezoAuthenticationException : CalrezoApiException
    {
        /// <summary>
        /// Gets or sets the authentication scheme that was expected.
        /// </summary>
        public string AuthScheme { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoAuthenticationException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public CalrezoAuthenticationException(string message)
            : base(message, HttpStatusCode.Unauthorized)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoAuthenticationException"/> class with default message.
        /// </summary>
        public CalrezoAuthenticationException()
            : base("Authentication failed. Please check your credentials.", HttpStatusCode.Unauthorized)
        {
        }
    }
}
