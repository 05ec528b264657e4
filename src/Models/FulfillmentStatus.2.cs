using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BridaRio.Models
{
    /// <summary>
    /// Fulfillment status
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FulfillmentStatus
    {
        /// <summary>Pending</summary>
        Pending,

        /// <summary>Processing</summary>
        Processing,

        /// <summary>Shipped</summary>
        Shipped,

        /// <summary>Delivered</summary>
        Delivered,

        /// <summary>Cancelled</summary>
        Cancelled
    }
}
