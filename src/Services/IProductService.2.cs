using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Models;

namespace BridaRio.Services
{
    /// <summary>
    /// Services for managing products
    /// </summary>
    public interface IProductService
    {
        /// <summary>
        /// Create a new product
        /// </summary>
        Task<ProductResponse> CreateAsync(
            ProductRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Get a product by IV ID
        /// </summary>
        /// <param name="ivId">The IV ID of the product</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Product details</returns>
        Task<ProductResponse> GetByIvIdAsync(
            string ivId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Update an existing product
        /// </summary>
        Task<ProductResponse> UpdateAsync(
            string ivId,
            ProductRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Delete a product
        /// </summary>
        Task DeleteAsync(
            string ivId,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// List products with pagination
        /// </summary>
        Task<ProductListResponse> ListAsync(
            ProductListRequest request,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// List all products (auto-pagination)
        /// </summary>
        Task<IEnumerable<ProductResponse>> ListAllAsync(
            ProductListRequest request = null,
            CancellationToken cancellationToken = default);
    }
}
