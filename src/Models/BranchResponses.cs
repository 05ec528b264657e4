using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// Internal wrapper for CALREZO v3 Branch creation response
    internal sealed class BranchCreateResponse
    {
        /// <summary>
        /// Same shape as the product wrappers; the setters are private, so only deserialization
        /// fills them.
        /// </summary>
        public BranchCreateData Data { get; private set; }

        public string Message { get; private set; }

        public bool Success { get; private set; }

        public string Timestamp { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 Branch creation data
    internal sealed class BranchCreateData
    {
        public string Id { get; private set; }

        /// <summary>
        /// Creation returns both Id and IvId, while the update response carries only IvId.
        /// </summary>
        public string IvId { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 Branch update response
    internal sealed class BranchUpdateResponse
    {
        public BranchUpdateData Data { get; private set; }

        public string Message { get; private set; }

        public bool Success { get; private set; }

        public string Timestamp { get; private set; }
    }

    /// Internal wrapper for CALREZO v3 Branch update data
    internal sealed class BranchUpdateData
    {
        /// <summary>
        /// Update data carries IvId alone, with no Id.
        /// </summary>
        public string IvId { get; private set; }
    }
}
