namespace BridaRio.Exceptions;

/// <summary>
/// Severity rating for validation issues.
/// </summary>
public enum ValidationSeverity
{
    /// <summary>
    /// Members are declared in rising severity, so numeric comparison follows severity.
    /// </summary>
    Info,
    Warning,
    Error,
    Critical
}
