namespace BridaRio.DependencyInjection
{
    /// <summary>
    /// Represents the lifetime of a service
    /// </summary>
    public enum ServiceLifetime : byte
    {
        /// <summary>
        /// Singleton - single instance per container
        /// </summary>
        Singleton,

        /// <summary>
        /// Scoped - single instance per scope
        /// </summary>
        Scoped,

        /// <summary>
        /// Transient - new instance per request
        /// </summary>
        Transient
    }
}
