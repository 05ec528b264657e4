namespace BridaRio.Services;

using System.Threading;
using System.Threading.Tasks;
using BridaRio.Models;

/// <summary>
/// Interface for org integration discovery and (metered / queued) execution.
/// </summary>
public interface IIntegrationService
{
    /// <summary>Lists the org's trusted integrations (slug → execute URL).</summary>
    Task<IntegrationListResponse> ListAsync(CancellationToken cancellationToken = default);

    /// <summary>Public integration config (name, description, schemas) for a slug.</summary>
    Task<IntegrationConfigResponse> GetConfigAsync(string orgId, string slug, CancellationToken cancellationToken = default);

    /// <summary>Executes a built-in integration. AI integrations return an operationId + statusUrl.</summary>
    Task<IntegrationExecuteResponse> ExecuteAsync(string orgId, string slug, IntegrationExecuteRequest? body = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes up to 50 built-in tasks in one call. Each task still meters and routes
    /// independently (per-task <c>statusUrl</c> / <c>operationId</c>); monthly request limits decrement
    /// per task. Task ids are unique per request.
    /// </summary>
    Task<BatchExecuteResponse> ExecuteBatchAsync(string orgId, BatchExecuteRequest body, CancellationToken cancellationToken = default);
}
