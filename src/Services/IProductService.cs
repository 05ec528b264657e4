/*
 * Declares async product operations addressed by ivId: create, get, update, delete, single-page
 * listing and a listing whose request is optional.
 */
namespace BridaRio.Services;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Models;

/// <summary>
/// Interface for Product service operations.
/// </summary>
public interface IProductService
{
    Task<ProductResponse> CreateAsync(ProductRequest request, CancellationToken cancellationToken = default);
    Task<ProductResponse> GetByIvIdAsync(string ivId, CancellationToken cancellationToken = default);
    Task<ProductResponse> UpdateAsync(string ivId, ProductRequest request, CancellationToken cancellationToken = default);
    Task DeleteAsync(string ivId, CancellationToken cancellationToken = default);
    Task<ProductListResponse> ListAsync(ProductListRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Passing null for the request is allowed, and the result is a plain sequence of products
    /// rather than the ProductListResponse wrapper.
    /// </summary>
    Task<IEnumerable<ProductResponse>> ListAllAsync(ProductListRequest? request = null, CancellationToken cancellationToken = default);
}
