using System.Threading;
using System.Threading.Tasks;
using BridaRio.Models;

namespace BridaRio.Services
{
    /// <summary>
    /// Service for managing offers
    /// </summary>
    public interface IOfferService
    {
        /// <summary>
        /// Create a new offer
        /// </summary>
        Task<OfferCreateResponse> CreateAsync(
            OfferRequest request,
            CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Get an offer by ID
        /// </summary>
        Task<OfferResponse> GetByIdAsync(
            string id,
            CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Update an existing offer
        /// </summary>
        Task<OfferUpdateResponse> UpdateAsync(
            string id,
            OfferRequest request,
            CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Update offer status
        /// </summary>
        Task<OfferUpdateResponse> UpdateStatusAsync(
            string id,
            OfferStatusUpdate update,
            CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Delete an offer
        /// </summary>
        Task DeleteAsync(
            string id,
            CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Query offers with pagination
        /// </summary>
        Task<OfferListResponse> ListAsync(
            OfferListQuery query = null,
            CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Create/update offers in bulk
        /// </summary>
        Task<OfferBulkResponse> BulkUpsertAsync(
            OfferBulkRequest request,
            CancellationToken cancellationToken = default);
    }
}
