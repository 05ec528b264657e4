using Newtonsoft.Json;
using System.Collections.Generic;

namespace BridaRio.Models
{
    /// CALREZO v3 SKU listing response
    /// Strongly-typed response that wraps SKU listing with pagination and meta information
    public sealed class SkuListResponse
    {
        /// <summary>
        /// The list is exposed only as IReadOnlyList, so callers cannot add or remove items through
        /// Data.
        /// </summary>
        [JsonProperty("data")]
        private readonly List<SkuResponse> _data;

        /// List of SKUs in the response
        [JsonIgnore]
        public IReadOnlyList<SkuResponse> Data => _data;

        /// Current page number (1-based)
        [JsonProperty]
        public int Page { get; private set; }

        /// Number of items per page
        [JsonProperty]
        public int Limit { get; private set; }

        /// Number of items in the current page
        [JsonProperty]
        public int Count { get; private set; }

        /// Total number of items available
        [JsonProperty]
        public int TotalCount { get; private set; }

        /// Whether there is a next page available
        [JsonProperty]
        public bool HasNext { get; private set; }

        /// Meta information about the response
        [JsonProperty]
        public Dictionary<string, object> Meta { get; private set; }
    }
}
