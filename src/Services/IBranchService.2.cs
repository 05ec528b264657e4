using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Models;

namespace BridaRio.Services
{
    /// <summary>
    /// Service for managing branches
    /// </summary>
    public interface IBranchService
    {
        /// <summary>
        /// Create a new branch
        /// </summary>
        Task<BranchResponse> CreateAsync(
            BranchRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Create a new branch with images using multipart/form-data
        /// </summary>
        Task<BranchResponse> CreateWithImagesAsync(
            BranchMultipartRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Get a branch by IV ID (branch ID)
        /// </summary>
        Task<BranchResponse> GetByIvIdAsync(
            string ivId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Update an existing branch
        /// </summary>
        Task<BranchResponse> UpdateAsync(
            string ivId,
            BranchRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Update an existing branch with images using multipart/form-data
        /// </summary>
        Task<BranchResponse> UpdateWithImagesAsync(
            string ivId,
            BranchMultipartRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Delete a branch
        /// </summary>
        Task DeleteAsync(
            string ivId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// List branches with pagination
        /// </summary>
        Task<BranchListResponse> ListAsync(
            BranchListRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// List all branches (auto-pagination)
        /// </summary>
        Task<IEnumerable<BranchResponse>> ListAllAsync(
            BranchListRequest request = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Find branches near a location
        /// </summary>
        Task<List<BranchResponse>> FindNearbyAsync(
            double lat,
            double lon,
            double radiusKm = 10,
            CancellationToken cancellationToken = default);
    }
}
