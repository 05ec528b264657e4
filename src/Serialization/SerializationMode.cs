namespace BridaRio.Serialization;

/// <summary>
/// Serialization modes for different use cases.
/// </summary>
public enum SerializationMode
{
    /// <summary>
    /// Default mode - balanced behavior.
    /// </summary>
    Default,
    /// <summary>
    /// Strict mode - ignore unknown properties, fail on missing required properties.
    /// </summary>
    Strict,
    /// <summary>
    /// Performance mode - minimal checks, fastest serialization.
    /// </summary>
    Performance
}
