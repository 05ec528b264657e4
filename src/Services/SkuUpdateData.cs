namespace BridaRio.Services
{
    /// <summary>
    /// Internal response model for SKU update operations.
    /// </summary>
    internal sealed class SkuUpdateResponse
    {
        /// <summary>
        /// This is deserialized from the update response, and the service discards it in favour of
        /// a fresh GetByIvIdAsync read.
        /// </summary>
        public SkuUpdateData Data { get; set; }

        public string Message { get; set; }

        public bool Success { get; set; }

        public string Timestamp { get; set; }
    }

    /// <summary>
    /// Internal data model for SKU update response.
    /// </summary>
    internal sealed class SkuUpdateData
    {
        public string IvId { get; set; }
    }
}
