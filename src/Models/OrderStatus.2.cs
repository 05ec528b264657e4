using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BridaRio.Models
{
    /// <summary>
    /// Order status
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum OrderStatus
    {
        /// <summary>Pending</summary>
        Pending,

        /// <summary>Confirmed</summary>
        Confirmed,

        /// <summary>Processing</summary>
        Processing,

        /// <summary>Completed</summary>
        Completed,

        /// <summary>Cancelled</summary>
        Cancelled
    }
}
