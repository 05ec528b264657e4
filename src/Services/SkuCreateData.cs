namespace BridaRio.Services
{
    /// <summary>
    /// Internal response model for SKU create operations (not exposed in public API).
    /// </summary>
    internal sealed class SkuCreateResponse
    {
        /// <summary>
        /// Gets or sets the response data.
        /// </summary>
        public SkuCreateData Data { get; set; }

        /// <summary>
        /// Gets or sets the response message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets whether the operation was successful.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        public string Timestamp { get; set; }
    }

    /// <summary>
    /// Internal data model for SKU create response (not exposed in public API).
    /// </summary>
    internal sealed class SkuCreateData
    {
        /// <summary>
        /// Gets or sets the SKU ID.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the SKU IV ID.
        /// </summary>
        public string IvId { get; set; }
    }
}
