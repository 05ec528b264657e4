/*
 * Wraps the integration endpoints: listing integrations, reading one integration's config,
 * executing one integration and executing a batch for an organization. Methods that take an
 * organization id or slug check them before building anything. They then escape those values into
 * the path and hand the request to the shared client to send and deserialize.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Client;
using BridaRio.Models;

namespace BridaRio.Services;

internal sealed class IntegrationService : IIntegrationService
{
    private readonly BaseCalrezoClient _client;

    public IntegrationService(BaseCalrezoClient client)
    {
        // A missing client fails here at construction with ArgumentNullException instead of on the
        // first call.
        _client = client ?? throw new ArgumentNullException(nameof(client));
    }

    /// <inheritdoc />
    public async Task<IntegrationListResponse> ListAsync(CancellationToken cancellationToken = default)
    {
        var request = _client.CreateRequest(HttpMethod.Get, "/api/v1/integrations");
        return await _client.ExecuteRequestAsync<IntegrationListResponse>(request, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<IntegrationConfigResponse> GetConfigAsync(
        string orgId,
        string slug,
        CancellationToken cancellationToken = default)
    {
        ValidateOrgAndSlug(orgId, slug);

        // Each id is escaped as a whole path segment, so an org id "a/b" becomes "a%2Fb" and
        // cannot add extra segments to the route.
        var endpoint = $"/api/v1/integrations/{Uri.EscapeDataString(orgId)}/{Uri.EscapeDataString(slug)}/config";
        var request = _client.CreateRequest(HttpMethod.Get, endpoint);
        return await _client.ExecuteRequestAsync<IntegrationConfigResponse>(request, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<IntegrationExecuteResponse> ExecuteAsync(
        string orgId,
        string slug,
        IntegrationExecuteRequest? body = null,
        CancellationToken cancellationToken = default)
    {
        ValidateOrgAndSlug(orgId, slug);

        var endpoint = $"/api/v1/integrations/{Uri.EscapeDataString(orgId)}/{Uri.EscapeDataString(slug)}/execute";

        // With no body given, an empty anonymous object is passed instead of null, so the POST
        // request is built with a body in both branches.
        var request = body == null
            ? _client.CreateRequest<object>(HttpMethod.Post, endpoint, new { })
            : _client.CreateRequest(HttpMethod.Post, endpoint, body);

        return await _client.ExecuteRequestAsync<IntegrationExecuteResponse>(request, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<BatchExecuteResponse> ExecuteBatchAsync(
        string orgId,
        BatchExecuteRequest body,
        CancellationToken cancellationToken = default)
    {
        // Only the organization id is checked, since the batch route has no slug. Because the
        // method is async, these exceptions reach the caller through the returned task rather than
        // being thrown at the call itself.
        if (string.IsNullOrWhiteSpace(orgId))
        {
            throw new ArgumentException("Organization ID cannot be null or empty", nameof(orgId));
        }

        if (body == null)
        {
            throw new ArgumentNullException(nameof(body));
        }

        var endpoint = $"/api/v1/integrations/{Uri.EscapeDataString(orgId)}/execute-batch";
        var request = _client.CreateRequest(HttpMethod.Post, endpoint, body);
        return await _client.ExecuteRequestAsync<BatchExecuteResponse>(request, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Whitespace-only values count as empty, so "  " is rejected just like null or "".
    /// </summary>
    private static void ValidateOrgAndSlug(string orgId, string slug)
    {
        if (string.IsNullOrWhiteSpace(orgId))
        {
            throw new ArgumentException("Organization ID cannot be null or empty", nameof(orgId));
        }

        if (string.IsNullOrWhiteSpace(slug))
        {
            throw new ArgumentException("Integration slug cannot be null or empty", nameof(slug));
        }
    }
}
