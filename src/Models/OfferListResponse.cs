/*
 * JSON shape for one page of offers together with its pagination block. Both members start as
 * empty instances, so an absent "pagination" reads as page 0 with both flags false.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BridaRio.Models;

public sealed class PaginationMeta
{
    [JsonProperty("page")]
    public int Page { get; set; }

    [JsonProperty("per_page")]
    public int PerPage { get; set; }

    [JsonProperty("total_items")]
    public int TotalItems { get; set; }

    /// <summary>
    /// The counts and the has_prev and has_next flags are read as sent. Nothing here derives one
    /// from another, so they can disagree.
    /// </summary>
    [JsonProperty("total_pages")]
    public int TotalPages { get; set; }

    [JsonProperty("has_prev")]
    public bool HasPrev { get; set; }

    [JsonProperty("has_next")]
    public bool HasNext { get; set; }
}

public sealed class OfferListResponse
{
    [JsonProperty("offers")]
    public List<OfferResponse> Offers { get; set; } = new();

    [JsonProperty("pagination")]
    public PaginationMeta Pagination { get; set; } = new();
}
