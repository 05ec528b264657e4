using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace BridaRio.Exceptions
{
    /// <summary>
    /// Extension methods for Calrezo exceptions.
    /// </summary>
    /// <remarks>
    /// Provides convenience methods for working with Calrezo exceptions,
    /// including retry logic, error categorization, and diagnostic helpers.
    /// </remarks>
    public static class CalrezoExceptionExtensions
    {
        /// <summary>
        /// Determines if an exception is transient and could succeed on retry.
        /// </summary>
        /// <param name="exception">The exception to check.</param>
        /// <returns>True if the exception is transient; otherwise, false.</returns>
        public static bool IsTransient(this Exception exception)
        {
            // The specific subclasses must come before CalrezoApiException, because a more
            // general pattern placed first would match them and make the later arms unreachable.
            return exception switch
            {
                CalrezoServerException _ => true, // 5xx errors are generally transient
                CalrezoRateLimitException _ => true, // Rate limit errors are transient
                CalrezoApiException apiEx => apiEx.StatusCode switch
                {
                    HttpStatusCode.RequestTimeout => true,
                    HttpStatusCode.GatewayTimeout => true,
                    _ => false
                },
                HttpRequestException _ => true, // Network errors are often transient
                TimeoutException _ => true, // The client's own operation timeout
                TaskCanceledException tcEx when !tcEx.CancellationToken.IsCancellationRequested => true, // Timeout
                _ => false
            };
        }

        /// <summary>
        /// Gets the recommended retry delay for transient exceptions.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="attemptNumber">The current attempt number (1-based).</param>
        /// <returns>The recommended delay before retry, or null if not retryable.</returns>
        public static TimeSpan? GetRetryDelay(this Exception exception, int attemptNumber = 1)
        {
            // The order matters: the rate-limit delay from the server wins over any computed
            // backoff.
            return exception switch
            {
                CalrezoRateLimitException rateLimitEx => rateLimitEx.RetryAfter,
                CalrezoServerException _ => TimeSpan.FromSeconds(Math.Min(Math.Pow(2, attemptNumber - 1), 30)), // Capped exponential backoff
                _ when exception.IsTransient() => TimeSpan.FromSeconds(Math.Min(Math.Pow(2, attemptNumber - 1), 30)), // Capped exponential backoff
                _ => null
            };
        }

        /// <summary>
        /// Gets validation errors from an exception if it contains any.
        /// </summary>
        /// <param name="exception">The exception to check.</param>
        /// <returns>Validation errors or empty list.</returns>
        public static IEnumerable<ValidationError> GetAllValidationErrors(this Exception exception)
        {
            var errors = new List<ValidationError>();

            var current = exception;
            // The whole InnerException chain is walked, and errors from every level are collected
            // in outer-to-inner order.
            while (current != null)
            {
                if (current is CalrezoValidationException validationEx)
                {
                    errors.AddRange(validationEx.ValidationErrors);
                }
                else if (current is CalrezoConflictException conflictEx && conflictEx.ValidationErrors != null)
                {
                    errors.AddRange(conflictEx.ValidationErrors);
                }

                // Only InnerException is followed, so an AggregateException's other inner
                // exceptions are not searched.
                current = current.InnerException;
            }

            return errors;
        }

        /// <summary>
        /// Converts any exception to a user-friendly message.
        /// </summary>
        /// <param name="exception">The exception to convert.</param>
        /// <param name="includeDetails">Whether to include technical details.</param>
        /// <returns>A user-friendly error message.</returns>
        public static string ToUserFriendlyMessage(this Exception exception, bool includeDetails = false)
        {
            // Validation must be matched before CalrezoApiException, which would otherwise catch
            // it and give the generic 400 text.
            return exception switch
            {
                CalrezoValidationException validationEx => includeDetails ? validationEx.GetErrorSummary() : "Please check your input and try again.",
                CalrezoApiException apiEx => apiEx.GetUserFriendlyMessage(),
                CalrezoInitializationException _ => "Unable to connect to the service. Please try again later.",
                CalrezoSerializationException _ => "Unable to process the data format. Please contact support.",
                _ => "An unexpected error occurred. Please try again later."
            };
        }
    }
}
