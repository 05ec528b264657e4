using System;
using System.Net;

namespace BridaRio.Exceptions
{
    /// <summary>
    /// Exception thrown when server errors occur.
    /// </summary>
    /// <remarks>
    /// This exception is thrown when the API returns 5xx server error responses,
    /// indicating an error on the server side.
    /// </remarks>
    public sealed class CalrezoServerException : CalrezoApiException
    {
        /// <summary>
        /// Specifies the type of server error.
        /// </summary>
        public enum ServerErrorType
        {
            /// <summary>
            /// Unknown or unspecified server error.
            /// </summary>
            InternalError,

            /// <summary>
            /// Bad gateway error (502).
            /// </summary>
            BadGateway,

            /// <summary>
            /// Service unavailable error (503).
            /// </summary>
            ServiceUnavailable,

            /// <summary>
            /// Gateway timeout error (504).
            /// </summary>
            GatewayTimeout
        }

        /// <summary>
        /// Gets the type of server error that occurred.
        /// </summary>
        public ServerErrorType ErrorType { get; private set; }

        /// <summary>
        /// Gets or sets the diagnostic information from the server.
        /// </summary>
        /// <remarks>
        /// This may include stack traces or other diagnostic information
        /// if provided by the server.
        /// </remarks>
        public string ServerDiagnostics { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoServerException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public CalrezoServerException(string message)
            : base(message, HttpStatusCode.InternalServerError)
        {
            // This constructor always reports 500 and InternalError.
            ErrorType = ServerErrorType.InternalError;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoServerException"/> class with status code.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="statusCode">The HTTP status code.</param>
        public CalrezoServerException(string message, HttpStatusCode statusCode)
            : base(message, statusCode)
        {
            // Any status other than 502, 503 or 504, including 501 or a non-5xx code, maps to
            // InternalError while StatusCode keeps the code that was passed in.
            ErrorType = statusCode switch
            {
                HttpStatusCode.BadGateway => ServerErrorType.BadGateway,
                HttpStatusCode.ServiceUnavailable => ServerErrorType.ServiceUnavailable,
                HttpStatusCode.GatewayTimeout => ServerErrorType.GatewayTimeout,
                _ => ServerErrorType.InternalError
            };
        }
    }
}
