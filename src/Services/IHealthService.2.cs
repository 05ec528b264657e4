using System.Threading;
using System.Threading.Tasks;
using BridaRio.Models;
using Newtonsoft.Json.Linq;

namespace BridaRio.Services
{
    /// <summary>
    /// Service for API health monitoring and telemetry
    /// </summary>
    public interface IHealthService
    {
        /// <summary>
        /// Get overall system health status
        /// </summary>
        Task<HealthResponse> GetHealthAsync(CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Get detailed system health status
        /// </summary>
        Task<SystemHealthResponse> GetSystemHealthAsync(CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Quick ping endpoint
        /// </summary>
        Task<PingResponse> GetPingAsync(CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Get client telemetry metrics
        /// </summary>
        Task<JObject> GetTelemetryAsync(CancellationToken cancellationToken = default);
    }
}
