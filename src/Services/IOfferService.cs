namespace BridaRio.Services;

using System.Threading;
using System.Threading.Tasks;
using BridaRio.Models;

/// <summary>
/// Interface for Offer service operations.
/// </summary>
public interface IOfferService
{
    /// <summary>
    /// Creating returns OfferCreateResponse, while both update methods return OfferUpdateResponse.
    /// </summary>
    Task<OfferCreateResponse> CreateAsync(OfferRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Offers use id, whereas products and branches use ivId.
    /// </summary>
    Task<OfferResponse> GetByIdAsync(string id, CancellationToken cancellationToken = default);
    Task<OfferUpdateResponse> UpdateAsync(string id, OfferRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// This changes only the status through OfferStatusUpdate, apart from the full UpdateAsync.
    /// </summary>
    Task<OfferUpdateResponse> UpdateStatusAsync(string id, OfferStatusUpdate update, CancellationToken cancellationToken = default);
    Task DeleteAsync(string id, CancellationToken cancellationToken = default);
    /// <summary>
    /// The query is optional and may be null.
    /// </summary>
    Task<OfferListResponse> ListAsync(OfferListQuery? query = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Create/update/delete up to 50 offers in a single API call. Items without an <c>id</c> are created (with
    /// the organisation-scoped <c>reference</c> rules); items with an <c>id</c> update the client's existing
    /// offer. Items with a failing <c>delete: true</c> come back in <c>batchResponse.errorItems</c> with the
    /// call still returning 200 — check <c>errorCount</c> / <c>allSucceeded</c>.
    /// </summary>
    Task<OfferBulkResponse> BulkUpsertAsync(OfferBulkRequest request, CancellationToken cancellationToken = default);
}
