/*
 * Declares async branch operations addressed by ivId: create and update as plain or
 * multipart-with-images requests, get, delete, paged listing and a location search.
 */
namespace BridaRio.Services;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Models;

/// <summary>
/// Interface for Branch service operations.
/// </summary>
public interface IBranchService
{
    Task<BranchResponse> CreateAsync(BranchRequest request, CancellationToken cancellationToken = default);
    Task<BranchResponse> CreateWithImagesAsync(BranchMultipartRequest request, CancellationToken cancellationToken = default);
    Task<BranchResponse> GetByIvIdAsync(string ivId, CancellationToken cancellationToken = default);
    Task<BranchResponse> UpdateAsync(string ivId, BranchRequest request, CancellationToken cancellationToken = default);
    Task<BranchResponse> UpdateWithImagesAsync(string ivId, BranchMultipartRequest request, CancellationToken cancellationToken = default);
    Task DeleteAsync(string ivId, CancellationToken cancellationToken = default);
    Task<BranchListResponse> ListAsync(BranchListRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// The request may be omitted, and the result is a plain sequence of branches instead of the
    /// BranchListResponse wrapper that ListAsync returns.
    /// </summary>
    Task<IEnumerable<BranchResponse>> ListAllAsync(BranchListRequest? request = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes latitude and longitude, and radiusKm defaults to 10.0 when omitted.
    /// </summary>
    Task<List<BranchResponse>> FindNearbyAsync(double lat, double lon, double radiusKm = 10.0, CancellationToken cancellationToken = default);
}
