using System;
using System.Net;

namespace BridaRio.Exceptions
{
    /// <summary>
    /// Exception thrown when rate limit is exceeded.
    /// </summary>
    /// <remarks>
    /// This exception is thrown when the API returns a 429 Too Many Requests response,
    /// indicating that the rate limit for the request has been exceeded.
    /// </remarks>
    public sealed class CalrezoRateLimitException : CalrezoApiException
    {
        /// <summary>
        /// Gets the time to wait before retrying.
        /// </summary>
        /// <value>
        /// The duration to wait before the rate limit resets and additional requests can be made.
        /// </value>
        public TimeSpan RetryAfter { get; private set; }

        /// <summary>
        /// Gets or sets the rate limit remaining.
        /// </summary>
        /// <value>
        /// The number of requests remaining in the current rate limit window, if available.
        /// </value>
        public int? RemainingRequests { get; set; }

        /// <summary>
        /// Gets the absolute time when the rate limit will reset.
        /// </summary>
        /// <value>
        /// The UTC date and time when the rate limit window will reset and additional requests can be made.
        /// </value>
        public DateTime ResetsAt => Timestamp.UtcDateTime.Add(RetryAfter);

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoRateLimitException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="retryAfter">The time to wait before retrying (TimeSpan for type safety).</param>
        public CalrezoRateLimitException(string message, TimeSpan retryAfter)
            : base(message, (HttpStatusCode)429)
        {
            // A zero or negative span is stored unchanged.
            RetryAfter = retryAfter;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoRateLimitException"/> class with retry in seconds.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="retryAfterSeconds">The number of seconds to wait before retrying.</param>
        /// <param name="remainingRequests">The number of requests remaining.</param>
        [Obsolete("Use the TimeSpan overload for better type safety.")]
        public CalrezoRateLimitException(string message, int retryAfterSeconds, int? remainingRequests = null)
            : base(message, (HttpStatusCode)429)
        {
            // For example, 90 seconds gives a RetryAfter of 1 minute 30 seconds.
            RetryAfter = TimeSpan.FromSeconds(retryAfterSeconds);
            RemainingRequests = remainingRequests;
        }

        /// <summary>
        /// Gets a user-friendly error message suitable for displaying to end users.
        /// </summary>
        /// <returns>A sanitized error message without technical details.</returns>
        public override string GetUserFriendlyMessage()
        {
            // F0 rounds to whole seconds, so 1.5 seconds reads as "2 seconds".
            return $"Rate limit exceeded. Please wait {RetryAfter.TotalSeconds:F0} seconds before retrying.";
        }
    }
}
