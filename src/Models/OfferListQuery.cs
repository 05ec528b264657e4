/*
 * Query options for listing offers, held as plain values with no JSON mapping. Page starts at 1,
 * Limit at 50, and each filter stays null until set.
 */
namespace BridaRio.Models;

public sealed class OfferListQuery
{
    /// <summary>
    /// Callers that never set these get page 1 with 50 items. Nothing here rejects zero or negative
    /// values.
    /// </summary>
    public int Page { get; set; } = 1;
    public int Limit { get; set; } = 50;
    public string? Sort { get; set; }
    public string? Status { get; set; }
    public string? OfferType { get; set; }
    public string? TargetScope { get; set; }
    public string? OrganizationAppId { get; set; }
    public string? TargetIvId { get; set; }
    public string? TargetBarcode { get; set; }
    public string? Search { get; set; }
    public string? From { get; set; }
    public string? To { get; set; }
    public bool? IsActive { get; set; }
    public bool? Synced { get; set; }
}
