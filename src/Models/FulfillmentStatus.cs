/*
 * Fulfillment states, written to JSON as member-name strings.
 */
namespace BridaRio.Models;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[JsonConverter(typeof(StringEnumConverter))]
public enum FulfillmentStatus
{
    Pending,
    Processing,
    Shipped,
    Delivered,
    Cancelled
}
