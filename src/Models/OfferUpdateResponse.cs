/*
 * Reply to an offer update. It reuses the create reply's data block, so a present data object must
 * carry an id.
 */
using Newtonsoft.Json;

namespace BridaRio.Models;

public sealed class OfferUpdateResponse
{
    [JsonProperty("success")]
    public bool Success { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; } = string.Empty;

    [JsonProperty("data")]
    public OfferCreateData Data { get; set; } = new();

    [JsonProperty("timestamp")]
    public string? Timestamp { get; set; }
}
