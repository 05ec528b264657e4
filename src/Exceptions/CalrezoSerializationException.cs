using System;

namespace BridaRio.Exceptions
{
    /// <summary>
    /// Exception thrown when serialization or deserialization fails.
    /// </summary>
    /// <remarks>
    /// This exception is thrown when the SDK encounters issues converting
    /// objects to/from JSON format, typically due to incompatible types,
    /// missing required fields, or corrupted data.
    /// </remarks>
    public sealed class CalrezoSerializationException : CalrezoException
    {
        /// <summary>
        /// Gets or sets the type that was being serialized when the exception occurred.
        /// </summary>
        public Type TargetType { get; private set; }

        /// <summary>
        /// Gets or sets the JSON content that failed to deserialize.
        /// </summary>
        /// <remarks>
        /// This can be useful for debugging deserialization issues.
        /// </remarks>
        public string JsonContent { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoSerializationException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public CalrezoSerializationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalrezoSerializationException"/> class with an inner exception.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception that caused this exception.</param>
        public CalrezoSerializationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Sets the target type that was being serialized.
        /// </summary>
        /// <param name="targetType">The type that was being serialized.</param>
        /// <returns>The exception instance for fluent chaining.</returns>
        public CalrezoSerializationException WithTargetType(Type targetType)
        {
            // A null type is stored as is; this method does not check its argument.
            TargetType = targetType;
            return this;
        }

        /// <summary>
        /// Sets the JSON content that failed to deserialize.
        /// </summary>
        /// <param name="jsonContent">The JSON content.</param>
        /// <returns>The exception instance for fluent chaining.</returns>
        public CalrezoSerializationException WithJsonContent(string jsonContent)
        {
            // The full content is kept as given, so large payloads stay in memory as long as the
            // exception does.
            JsonContent = jsonContent;
            return this;
        }
    }
}
