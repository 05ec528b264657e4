/*
 * JSON shape of an offer as returned by the service. It adds id, created and updated times,
 * organization_id, is_active and the synced flag with its time. It carries only the target IV id
 * and barcode and the basic discount fields, not the request's buy, get, quantity or cap members.
 * Under Newtonsoft's default settings, any other JSON members are ignored on read. The id, name
 * and offer_type members are Required.Always. All time values stay as strings.
 */
using Newtonsoft.Json;

namespace BridaRio.Models;

public sealed class OfferResponse
{
    /// <summary>
    /// Deserialization fails if id is absent or null, but an empty string is accepted.
    /// </summary>
    [JsonProperty("id", Required = Required.Always)]
    public string Id { get; set; } = string.Empty;

    [JsonProperty("created")]
    public string? Created { get; set; }

    [JsonProperty("updated")]
    public string? Updated { get; set; }

    [JsonProperty("organization_id")]
    public string? OrganizationId { get; set; }

    [JsonProperty("organization_app_id")]
    public string? OrganizationAppId { get; set; }

    [JsonProperty("name", Required = Required.Always)]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("description")]
    public string? Description { get; set; }

    [JsonProperty("status")]
    public string? Status { get; set; }

    [JsonProperty("priority")]
    public int? Priority { get; set; }

    /// <summary>
    /// Nullable, so a reply that omits is_active is distinguishable from one that sends false.
    /// </summary>
    [JsonProperty("is_active")]
    public bool? IsActive { get; set; }

    [JsonProperty("is_stackable")]
    public bool? IsStackable { get; set; }

    [JsonProperty("start_at")]
    public string? StartAt { get; set; }

    [JsonProperty("end_at")]
    public string? EndAt { get; set; }

    [JsonProperty("offer_type", Required = Required.Always)]
    public string OfferType { get; set; } = string.Empty;

    [JsonProperty("currency")]
    public string? Currency { get; set; }

    [JsonProperty("target_scope")]
    public string? TargetScope { get; set; }

    [JsonProperty("target_iv_id")]
    public string? TargetIvId { get; set; }

    [JsonProperty("target_barcode")]
    public string? TargetBarcode { get; set; }

    [JsonProperty("discount_type")]
    public string? DiscountType { get; set; }

    [JsonProperty("discount_value")]
    public double? DiscountValue { get; set; }

    /// <summary>
    /// synced and synced_at are independent members. Nothing here keeps them consistent.
    /// </summary>
    [JsonProperty("synced")]
    public bool? Synced { get; set; }

    [JsonProperty("synced_at")]
    public string? SyncedAt { get; set; }
}
