/*
 * JSON shapes for a bulk offer reply: success flag, message, timestamp and a data block with
 * processed and failed counts, the returned offer ids and per-offer errors. Every list and the
 * data block start as empty instances, so a reply that omits them reads as empty collections and
 * zero counts, not null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BridaRio.Models;

public sealed class OfferBulkError
{
    [JsonProperty("error")]
    public string Error { get; set; } = string.Empty;

    [JsonProperty("offer_id")]
    public string? OfferId { get; set; }

    /// <summary>
    /// A plain int, so an error that arrives without "index" reads as 0, the same as an explicit 0.
    /// </summary>
    [JsonProperty("index")]
    public int Index { get; set; }
}

public sealed class OfferBulkResponseData
{
    [JsonProperty("processed")]
    public int Processed { get; set; }

    [JsonProperty("failed")]
    public int Failed { get; set; }

    [JsonProperty("offer_ids")]
    public List<string> OfferIds { get; set; } = new();

    [JsonProperty("errors")]
    public List<OfferBulkError> Errors { get; set; } = new();
}

public sealed class OfferBulkResponse
{
    [JsonProperty("success")]
    public bool Success { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; } = string.Empty;

    [JsonProperty("data")]
    public OfferBulkResponseData Data { get; set; } = new();

    [JsonProperty("timestamp")]
    public string? Timestamp { get; set; }
}
