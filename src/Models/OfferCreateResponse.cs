/*
 * JSON shapes for the reply to an offer create call, whose data block must carry an id. If "data"
 * is absent, Data keeps its default instance with an empty Id.
 */
using Newtonsoft.Json;

namespace BridaRio.Models;

public sealed class OfferCreateData
{
    /// <summary>
    /// Newtonsoft fails deserialization when a present data object has no id or a null id.
    /// </summary>
    [JsonProperty("id", Required = Required.Always)]
    public string Id { get; set; } = string.Empty;
}

public sealed class OfferCreateResponse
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
