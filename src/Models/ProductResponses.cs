using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// Internal wrapper for CALREZO v3 Product creation response
    internal sealed class ProductCreateResponse
    {
        /// <summary>
        /// All setters are private, so these values are filled only during deserialization and not
        /// by callers.
        /// </summary>
        public ProductCreateData Data { get; private set; }

        public string Message { get; private set; }

        public bool Success { get; private set; }

        public string Timestamp { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 Product creation data
    internal sealed class ProductCreateData
    {
        public string Id { get; private set; }

        /// <summary>
        /// Creation returns both Id and IvId, while the update response below carries only IvId.
        /// </summary>
        public string IvId { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 Product update response
    internal sealed class ProductUpdateResponse
    {
        public ProductUpdateData Data { get; private set; }

        public string Message { get; private set; }

        public bool Success { get; private set; }

        public string Timestamp { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 Product update data
    internal sealed class ProductUpdateData
    {
        /// <summary>
        /// Update data has no Id field, so callers must keep the ID they sent.
        /// </summary>
        public string IvId { get; private set; }
    }
}
