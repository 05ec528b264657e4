using System;

namespace BridaRio.Exceptions
{
    /// <summary>
    /// Exception thrown when a Calrezo operation fails.
    /// </summary>
    /// <remarks>
    /// This exception is thrown when business operations fail at the application level,
    /// such as invalid state transitions, missing prerequisites, or other operational constraints.
    /// </remarks>
    public sealed class CalrezoOperationException : CalrezoException
    {
        /// <summary>
        /// Gets or sets the name of the operation that failed.
        /// </summary>
        public string OperationName { get; set; }

        /// <summary>
        /// Gets or sets the duration of the failed operation.
        /// </summary>
        public TimeSpan? OperationDuration { get; internal set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoOperationException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public CalrezoOperationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoOperationException"/> class with an inner exception.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception that caused this exception.</param>
        public CalrezoOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Sets the operation name.
        /// </summary>
        /// <param name="operationName">The name of the operation.</param>
        /// <returns>The exception instance for fluent chaining.</returns>
        public CalrezoOperationException WithOperationName(string operationName)
        {
            // OperationName also has a public setter, so this is a fluent shortcut for the same
            // assignment.
            OperationName = operationName;
            return this;
        }

        /// <summary>
        /// Sets the operation duration.
        /// </summary>
        /// <param name="operationDuration">The duration of the operation.</param>
        /// <returns>The exception instance for fluent chaining.</returns>
        public CalrezoOperationException WithOperationDuration(TimeSpan operationDuration)
        {
            // The duration becomes non-null only through this method or an internal setter;
            // otherwise it stays null.
            OperationDuration = operationDuration;
            return this;
        }
    }
}
