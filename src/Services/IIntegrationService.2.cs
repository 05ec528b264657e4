using System.Threading;
using System.Threading.Tasks;
using BridaRio.Models;

namespace BridaRio.Services
{
    /// <summary>
    /// Service for managing integrations and batch execution
    /// </summary>
    public interface IIntegrationService
    {
        /// <summary>
        /// List all integrations
        /// </summary>
        Task<IntegrationListResponse> ListAsync(CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Get integration configuration
        /// </summary>
        Task<IntegrationConfigResponse> GetConfigAsync(
            string orgId,
            string slug,
            CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Execute an integration
        /// </summary>
        Task<IntegrationExecuteResponse> ExecuteAsync(
            string orgId,
            string slug,
            IntegrationExecuteRequest body = null,
            CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Execute batch operations
        /// </summary>
        Task<BatchExecuteResponse> ExecuteBatchAsync(
            string orgId,
            BatchExecuteRequest body,
            CancellationToken cancellationToken = default);
    }
}
