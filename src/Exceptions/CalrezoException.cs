using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace BridaRio.Exceptions
{
    /// <summary>
    /// Base exception class for all Calrezo SDK exceptions.
    /// </summary>
    /// <remarks>
    /// This exception serves as the foundation for all SDK-specific exceptions,
    /// providing consistent error handling, request correlation, and diagnostic capabilities.
    /// </remarks>
    public class CalrezoException : Exception
    {
        /// <summary>
        /// Gets or sets the request ID for correlation and tracing.
        /// </summary>
        /// <value>
        /// The unique identifier for the request that caused the exception.
        /// </value>
        public string RequestId { get; set; }

        /// <summary>
        /// Gets the exception timestamp in UTC.
        /// </summary>
        public DateTimeOffset Timestamp { get; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// Gets a unique identifier for this exception instance.
        /// </summary>
        /// <remarks>
        /// Useful for correlating exceptions in logs and monitoring systems.
        /// </remarks>
        public string ExceptionId { get; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Gets additional context data associated with the exception.
        /// </summary>
        /// <remarks>
        /// This can be used to store contextual information that doesn't fit
        /// into the exception message but is useful for debugging or logging.
        /// </remarks>
        public ConcurrentDictionary<string, object> ContextData { get; } = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public CalrezoException(string message)
            : base(message)
        {
            // Capture stack trace and thread info immediately
            Data["StackTraceAtCreation"] = Environment.StackTrace;
            // ThreadId and MachineName must be set by every constructor, because ToErrorReport
            // reads them from Data by key and the lookup yields null for a missing key.
            Data["ThreadId"] = Thread.CurrentThread.ManagedThreadId;
            Data["MachineName"] = Environment.MachineName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoException"/> class with an inner exception.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception that caused this exception.</param>
        public CalrezoException(string message, Exception innerException)
            : base(message, innerException)
        {
            // Capture stack trace and thread info immediately
            Data["StackTraceAtCreation"] = Environment.StackTrace;
            Data["ThreadId"] = Thread.CurrentThread.ManagedThreadId;
            Data["MachineName"] = Environment.MachineName;

            // Propagate context from inner exception if it's a CalrezoException
            if (innerException is CalrezoException calrezoInner)
            {
                // Inner keys get an "Inner_" prefix so they never clash with keys added later
                // through WithContext on this exception; TryAdd keeps the first value if the
                // prefixed key already exists.
                foreach (var kvp in calrezoInner.ContextData)
                {
                    ContextData.TryAdd($"Inner_{kvp.Key}", kvp.Value);
                }

                // The request ID is inherited from a wrapped SDK exception, so wrapping keeps
                // correlation without passing the ID again.
                RequestId = calrezoInner.RequestId;
            }
        }

        /// <summary>
        /// Adds or updates context data for diagnostic purposes.
        /// </summary>
        /// <param name="key">The key for the context data.</param>
        /// <param name="value">The value to store.</param>
        /// <returns>The exception instance for fluent chaining.</returns>
        public TException WithContext<TException>(string key, object value) where TException : CalrezoException
        {
            // Validate inputs without throwing - graceful handling
            if (!string.IsNullOrWhiteSpace(key))
            {
                // Blank or null keys are ignored rather than thrown on, and an existing key is
                // overwritten with the new value.
                ContextData.AddOrUpdate(key, value, (k, v) => value);
            }
            
            // The cast throws InvalidCastException when TException is not the runtime type of this
            // exception or one of its bases.
            return (TException)this;
        }

        /// <summary>
        /// Sets the request ID for correlation.
        /// </summary>
        /// <param name="requestId">The request ID to set.</param>
        /// <returns>The exception instance for fluent chaining.</returns>
        public TException WithRequestId<TException>(string requestId) where TException : CalrezoException
        {
            RequestId = requestId;
            return (TException)this;
        }

        /// <summary>
        /// Creates a detailed error message including all diagnostic information.
        /// </summary>
        /// <returns>A comprehensive error message with all available diagnostic data.</returns>
        protected virtual string GetDetailedMessage()
        {
            // Lines are appended in a fixed order so derived classes can add their own sections
            // after the base block.
            var builder = new StringBuilder();
            builder.AppendLine($"Exception: {GetType().Name}");
            builder.AppendLine($"ID: {ExceptionId}");
            builder.AppendLine($"Timestamp: {Timestamp:O}");
            builder.AppendLine($"Message: {Message}");

            if (!string.IsNullOrEmpty(RequestId))
            {
                builder.AppendLine($"Request ID: {RequestId}");
            }

            if (ContextData.Count > 0)
            {
                builder.AppendLine("Context:");
                // Context keys are sorted so that the output is stable even though
                // ConcurrentDictionary enumeration order is unspecified.
                foreach (var kvp in ContextData.OrderBy(x => x.Key))
                {
                    builder.AppendLine($"  {kvp.Key}: {kvp.Value}");
                }
            }

            if (InnerException != null)
            {
                // Only the type and message of the direct inner exception are shown, not its whole
                // chain.
                builder.AppendLine($"Inner Exception: {InnerException.GetType().Name}: {InnerException.Message}");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Creates a serializable error report for logging or monitoring systems.
        /// </summary>
        /// <returns>A dictionary containing error information suitable for serialization.</returns>
        public Dictionary<string, object> ToErrorReport()
        {
            // MachineName and ThreadId are read from Data as captured at construction, not from
            // the thread that builds the report.
            var report = new Dictionary<string, object>
            {
                ["ExceptionType"] = GetType().FullName,
                ["ExceptionId"] = ExceptionId,
                ["Timestamp"] = Timestamp,
                ["Message"] = Message,
                ["RequestId"] = RequestId,
                ["MachineName"] = Data["MachineName"],
                ["ThreadId"] = Data["ThreadId"]
            };

            if (ContextData.Count > 0)
            {
                // The context is copied into a plain dictionary so that later WithContext calls do
                // not change a report already handed out.
                report["Context"] = new Dictionary<string, object>(ContextData);
            }

            if (InnerException != null)
            {
                // The inner exception is kept as an anonymous object, so consumers must read it by
                // reflection or through a serializer.
                report["InnerException"] = new
                {
                    Type = InnerException.GetType().FullName,
                    Message = InnerException.Message
                };
            }

            return report;
        }
    }
}
