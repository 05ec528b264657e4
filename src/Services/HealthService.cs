/*
 * Exposes the service's health, system health, ping and telemetry endpoints as four parameterless
 * GET calls. Each method builds a request through the shared client and awaits that client's
 * ExecuteRequestAsync with the caller's cancellation token. Request creation, sending and
 * deserialization all stay in the client. ConfigureAwait(false) keeps each continuation off any
 * captured synchronization context.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Client;
using BridaRio.Models;
using Newtonsoft.Json.Linq;

namespace BridaRio.Services;

/// <summary>
/// Implementation of IHealthService for .NET Framework 4.8
/// </summary>
internal sealed class HealthService : IHealthService
{
    private readonly BaseCalrezoClient _client;

    public HealthService(BaseCalrezoClient client)
    {
        _client = client;
    }

    /// <inheritdoc />
    public async Task<HealthResponse> GetHealthAsync(CancellationToken cancellationToken = default)
    {
        var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/health");
        return await _client.ExecuteRequestAsync<HealthResponse>(request, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<SystemHealthResponse> GetSystemHealthAsync(CancellationToken cancellationToken = default)
    {
        var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/health/system");
        return await _client.ExecuteRequestAsync<SystemHealthResponse>(request, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<PingResponse> GetPingAsync(CancellationToken cancellationToken = default)
    {
        var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/ping");
        return await _client.ExecuteRequestAsync<PingResponse>(request, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<JObject> GetTelemetryAsync(CancellationToken cancellationToken = default)
    {
        var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/telemetry");
        // The result is typed as a JObject rather than a model class, so callers read telemetry
        // fields by name from the raw JSON.
        return await _client.ExecuteRequestAsync<JObject>(request, cancellationToken).ConfigureAwait(false);
    }
}
