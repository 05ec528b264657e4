using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BridaRio.Models
{
    /// <summary>
    /// Payment status
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PaymentStatus
    {
        /// <summary>Pending</summary>
        Pending,

        /// <summary>Processing</summary>
        Processing,

        /// <summary>Completed</summary>
        Completed,

        /// <summary>Failed</summary>
        Failed,

        /// <summary>Refunded</summary>
        Refunded
    }
}
