namespace BridaRio.Exceptions
{
    /// <summary>
    /// Specifies the severity level of a validation error.
    /// </summary>
    public enum ValidationSeverity
    {
        /// <summary>
        /// Represents a non-critical warning that does not prevent processing from continuing.
        /// </summary>
        Warning,

        /// <summary>
        /// Represents a regular validation error.
        /// </summary>
        Error,

        /// <summary>
        /// Represents a critical validation error.
        /// </summary>
        Critical
    }
}
