/*
 * JSON body for creating or updating one offer, and the element type of the bulk request list.
 * Only name and offer_type are marked Required.Always, so Newtonsoft throws if either is missing
 * or null when reading, and also when writing a null value. Every other member is nullable. Under
 * Newtonsoft's default null handling, unset members are written as JSON null rather than left out.
 * Dates, status, currency and all type codes are plain strings that pass through unchecked.
 */
using Newtonsoft.Json;

namespace BridaRio.Models;

public sealed class OfferRequest
{
    /// <summary>
    /// Because the initializer sets an empty string, a fresh instance serializes without error even
    /// if Name is never assigned, and an empty name is not rejected here.
    /// </summary>
    [JsonProperty("name", Required = Required.Always)]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("description")]
    public string? Description { get; set; }

    [JsonProperty("status")]
    public string? Status { get; set; }

    [JsonProperty("priority")]
    public int? Priority { get; set; }

    [JsonProperty("is_stackable")]
    public bool? IsStackable { get; set; }

    /// <summary>
    /// Start and end times are kept as raw strings. No format or start-before-end check happens in
    /// this class.
    /// </summary>
    [JsonProperty("start_at")]
    public string? StartAt { get; set; }

    [JsonProperty("end_at")]
    public string? EndAt { get; set; }

    /// <summary>
    /// Same rule as name: required on read and on write, but an empty string passes.
    /// </summary>
    [JsonProperty("offer_type", Required = Required.Always)]
    public string OfferType { get; set; } = string.Empty;

    [JsonProperty("currency")]
    public string? Currency { get; set; }

    [JsonProperty("organization_app_id")]
    public string? OrganizationAppId { get; set; }

    /// <summary>
    /// The target, buy and get groups each repeat the product, SKU, IV and barcode id fields. The
    /// class does not enforce any pairing among them.
    /// </summary>
    [JsonProperty("target_scope")]
    public string? TargetScope { get; set; }

    [JsonProperty("target_product_id")]
    public string? TargetProductId { get; set; }

    [JsonProperty("target_sku_id")]
    public string? TargetSkuId { get; set; }

    [JsonProperty("target_category_id")]
    public string? TargetCategoryId { get; set; }

    [JsonProperty("target_brand_id")]
    public string? TargetBrandId { get; set; }

    [JsonProperty("target_iv_id")]
    public string? TargetIvId { get; set; }

    [JsonProperty("target_barcode")]
    public string? TargetBarcode { get; set; }

    /// <summary>
    /// Quantities are nullable ints with no range check, so zero or negative values are sent as
    /// given.
    /// </summary>
    [JsonProperty("buy_qty")]
    public int? BuyQty { get; set; }

    [JsonProperty("get_qty")]
    public int? GetQty { get; set; }

    [JsonProperty("min_qty")]
    public int? MinQty { get; set; }

    [JsonProperty("max_qty")]
    public int? MaxQty { get; set; }

    [JsonProperty("discount_type")]
    public string? DiscountType { get; set; }

    /// <summary>
    /// Discount figures are doubles, so decimal amounts carry binary floating-point rounding.
    /// </summary>
    [JsonProperty("discount_value")]
    public double? DiscountValue { get; set; }

    [JsonProperty("get_discount_percent")]
    public double? GetDiscountPercent { get; set; }

    [JsonProperty("buy_product_id")]
    public string? BuyProductId { get; set; }

    [JsonProperty("buy_sku_id")]
    public string? BuySkuId { get; set; }

    [JsonProperty("buy_iv_id")]
    public string? BuyIvId { get; set; }

    [JsonProperty("buy_barcode")]
    public string? BuyBarcode { get; set; }

    [JsonProperty("get_product_id")]
    public string? GetProductId { get; set; }

    [JsonProperty("get_sku_id")]
    public string? GetSkuId { get; set; }

    [JsonProperty("get_iv_id")]
    public string? GetIvId { get; set; }

    [JsonProperty("get_barcode")]
    public string? GetBarcode { get; set; }

    [JsonProperty("cap_amount")]
    public double? CapAmount { get; set; }

    [JsonProperty("max_redemptions")]
    public int? MaxRedemptions { get; set; }

    [JsonProperty("remote_offer_id")]
    public string? RemoteOfferId { get; set; }
}
