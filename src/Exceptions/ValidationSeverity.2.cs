namespace BridaRio.Exceptions
{
    /// <summary>
    /// Severity levels for validation errors
    /// </summary>
    public enum ValidationSeverity
    {
        /// <summary>Informational message</summary>
        Info,
        /// <summary>Warning - not blocking</summary>
        Warning,
        /// <summary>Error - blocking validation</summary>
        Error,
        /// <summary>Critical error - must be fixed immediately</summary>
        Critical
    }
}
