using System;

namespace BridaRio.Exceptions
{
    /// <summary>
    /// Exception thrown when the Calrezo client fails to initialize.
    /// </summary>
    /// <remarks>
    /// This exception is thrown during client construction when the SDK
    /// cannot properly initialize, typically due to configuration issues,
    /// connectivity problems, or resource loading failures.
    /// </remarks>
    public sealed class CalrezoInitializationException : CalrezoException
    {
        /// <summary>
        /// Gets or sets the initialization step that failed.
        /// </summary>
        /// <value>
        /// A description of which initialization step caused the failure.
        /// Examples: "Configuration", "HTTP Client Setup", "Service Registration".
        /// </value>
        public string FailedStep { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoInitializationException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public CalrezoInitializationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoInitializationException"/> class with an inner exception.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception that caused this exception.</param>
        public CalrezoInitializationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Sets the initialization step that failed.
        /// </summary>
        /// <param name="failedStep">The step that failed during initialization.</param>
        /// <returns>The exception instance for fluent chaining.</returns>
        public CalrezoInitializationException WithFailedStep(string failedStep)
        {
            // A later call replaces the step; a null clears it.
            FailedStep = failedStep;
            return this;
        }
    }
}
