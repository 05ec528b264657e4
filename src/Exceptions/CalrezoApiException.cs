using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace BridaRio.Exceptions
{
    /// <summary>
    /// Exception thrown when the API returns an error response.
    /// </summary>
    /// <remarks>
    /// This is the main exception type for API-related errors. It captures
    /// the HTTP status code and any error details returned by the API.
    /// </remarks>
    public class CalrezoApiException : CalrezoException
    {
        /// <summary>
        /// Gets the HTTP status code of the error response.
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }

        /// <summary>
        /// Gets or sets the error code from the API response.
        /// </summary>
        /// <value>
        /// A machine-readable error code that identifies the specific error type.
        /// </value>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets additional error details from the API.
        /// </summary>
        /// <value>
        /// A dictionary containing any additional error information returned by the API.
        /// </value>
        public Dictionary<string, object> Details { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoApiException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="statusCode">The HTTP status code.</param>
        /// <param name="requestId">The request ID for correlation.</param>
        public CalrezoApiException(string message, HttpStatusCode statusCode, string requestId = null)
            : base(message)
        {
            // The request ID is assigned after the base constructor runs, so a null here leaves
            // RequestId null.
            StatusCode = statusCode;
            RequestId = requestId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoApiException"/> class with an inner exception.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="statusCode">The HTTP status code.</param>
        /// <param name="innerException">The inner exception.</param>
        public CalrezoApiException(string message, HttpStatusCode statusCode, Exception innerException)
            : base(message, innerException)
        {
            // RequestId is not set here, but the base constructor copies it when the inner
            // exception is a CalrezoException.
            StatusCode = statusCode;
        }

        /// <summary>
        /// Gets a user-friendly error message suitable for displaying to end users.
        /// </summary>
        /// <returns>A sanitized error message without technical details.</returns>
        public virtual string GetUserFriendlyMessage()
        {
            // The message depends only on StatusCode, never on Message, so server text is not
            // shown to users.
            switch (StatusCode)
            {
                case HttpStatusCode.BadRequest:
                    return "The request was invalid. Please check your input and try again.";
                case HttpStatusCode.Unauthorized:
                    return "Authentication failed. Please check your credentials.";
                case HttpStatusCode.Forbidden:
                    return "You don't have permission to perform this action.";
                case HttpStatusCode.NotFound:
                    return "The requested resource was not found.";
                case HttpStatusCode.Conflict:
                    return "The request conflicts with the current state of the resource.";
                // 429 is cast from an integer because HttpStatusCode in .NET Framework 4.8 has no
                // named TooManyRequests member.
                case (HttpStatusCode)429:
                    return "Too many requests. Please try again later.";
                case HttpStatusCode.InternalServerError:
                    return "An internal server error occurred. Please try again later.";
                case HttpStatusCode.ServiceUnavailable:
                    return "The service is temporarily unavailable. Please try again later.";
                // Any status not listed, such as 502 or 504, falls back to a generic message.
                default:
                    return "An error occurred while processing your request.";
            }
        }

        /// <summary>
        /// Creates a detailed error message for API errors.
        /// </summary>
        /// <returns>A detailed error message including API-specific information.</returns>
        protected override string GetDetailedMessage()
        {
            var builder = new StringBuilder(base.GetDetailedMessage());
            // The status is written both by name and by number, for example "NotFound (404)".
            builder.AppendLine($"Status Code: {StatusCode} ({(int)StatusCode})");
            
            if (!string.IsNullOrEmpty(ErrorCode))
            {
                builder.AppendLine($"Error Code: {ErrorCode}");
            }

            // The null-conditional comparison is false when Details is null, so that section is
            // skipped.
            if (Details?.Count > 0)
            {
                builder.AppendLine("Additional Details:");
                foreach (var kvp in Details)
                {
                    builder.AppendLine($"  {kvp.Key}: {kvp.Value}");
                }
            }

            return builder.ToString();
        }
    }
}
