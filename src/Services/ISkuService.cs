/*
 * Declares typed SKU operations over request and response models. Create, read, update, delete and
 * stock update are keyed by ivId with an optional branchId, plus a paged list and a list-all.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Models;

namespace BridaRio.Services
{
    public interface ISkuService
    {
        Task<SkuResponse> CreateAsync(SkuRequest request, CancellationToken cancellationToken = default);
        Task<SkuResponse> GetByIvIdAsync(string ivId, string branchId = null, CancellationToken cancellationToken = default);
        Task<SkuResponse> UpdateAsync(string ivId, SkuRequest request, string branchId = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// DeleteAsync returns a plain Task, so no response object comes back.
        /// </summary>
        Task DeleteAsync(string ivId, string branchId = null, CancellationToken cancellationToken = default);
        Task<SkuResponse> UpdateStockAsync(string ivId, SkuStockUpdateRequest request, string branchId = null, CancellationToken cancellationToken = default);
        Task<SkuListResponse> ListAsync(SkuListRequest request, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike ListAsync, the request here may be omitted. The result is an IEnumerable of
        /// SkuResponse rather than a SkuListResponse.
        /// </summary>
        Task<IEnumerable<SkuResponse>> ListAllAsync(SkuListRequest request = null, CancellationToken cancellationToken = default);
    }
}
