/*
 * A partial status change body: only status and is_active, each nullable.
 */
using Newtonsoft.Json;

namespace BridaRio.Models;

public sealed class OfferStatusUpdate
{
    [JsonProperty("status")]
    public string? Status { get; set; }

    [JsonProperty("is_active")]
    public bool? IsActive { get; set; }
}
