/*
 * Declares async health calls: typed responses for health, system health and ping, and telemetry
 * returned as an untyped Newtonsoft JObject.
 */
namespace BridaRio.Services;

using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using BridaRio.Models;

/// <summary>
/// Interface for health and system monitoring operations.
/// </summary>
public interface IHealthService
{
    Task<HealthResponse> GetHealthAsync(CancellationToken cancellationToken = default);
    Task<SystemHealthResponse> GetSystemHealthAsync(CancellationToken cancellationToken = default);
    Task<PingResponse> GetPingAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Callers read telemetry fields from the JObject by name.
    /// </summary>
    Task<JObject> GetTelemetryAsync(CancellationToken cancellationToken = default);
}
