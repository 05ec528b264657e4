namespace BridaRio.Serialization
{
    /// <summary>
    /// Serialization mode
    /// </summary>
    public enum SerializationMode
    {
        /// <summary>Default serialization with standard settings</summary>
        Default,

        /// <summary>Strict serialization with validation</summary>
        Strict,

        /// <summary>Performance-optimized serialization</summary>
        Performance
    }
}
