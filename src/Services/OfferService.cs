/*
 * Maps offer create, read, update, status change, delete, list and bulk upsert onto the offers
 * REST endpoints. Each id-based method validates the id, escapes it into the path and passes the
 * request to the shared client, which sends it and deserializes the response. Listing turns an
 * optional query object into a query string whose parameters always begin with page and limit,
 * followed by whichever filters are set.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Client;
using BridaRio.Models;

namespace BridaRio.Services;

/// <summary>
/// Implementation of IOfferService for .NET Framework 4.8
/// </summary>
internal sealed class OfferService : IOfferService
{
    private readonly BaseCalrezoClient _client;

    public OfferService(BaseCalrezoClient client)
    {
        _client = client;
    }

    /// <inheritdoc />
    public async Task<OfferCreateResponse> CreateAsync(OfferRequest request, CancellationToken cancellationToken = default)
    {
        var httpRequest = _client.CreateRequest(HttpMethod.Post, "/api/v1/offers", request);
        return await _client.ExecuteRequestAsync<OfferCreateResponse>(httpRequest, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<OfferResponse> GetByIdAsync(string id, CancellationToken cancellationToken = default)
    {
        ValidateId(id);
        var httpRequest = _client.CreateRequest(HttpMethod.Get, $"/api/v1/offers/{Uri.EscapeDataString(id)}");
        return await _client.ExecuteRequestAsync<OfferResponse>(httpRequest, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<OfferUpdateResponse> UpdateAsync(string id, OfferRequest request, CancellationToken cancellationToken = default)
    {
        ValidateId(id);
        var httpRequest = _client.CreateRequest(HttpMethod.Put, $"/api/v1/offers/{Uri.EscapeDataString(id)}", request);
        return await _client.ExecuteRequestAsync<OfferUpdateResponse>(httpRequest, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<OfferUpdateResponse> UpdateStatusAsync(string id, OfferStatusUpdate update, CancellationToken cancellationToken = default)
    {
        ValidateId(id);
        // Status changes go out as PATCH to the status sub-route, while full updates use PUT on
        // the offer itself.
        var httpRequest = _client.CreateRequest(PatchMethod, $"/api/v1/offers/{Uri.EscapeDataString(id)}/status", update);
        return await _client.ExecuteRequestAsync<OfferUpdateResponse>(httpRequest, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task DeleteAsync(string id, CancellationToken cancellationToken = default)
    {
        ValidateId(id);
        var httpRequest = _client.CreateRequest(HttpMethod.Delete, $"/api/v1/offers/{Uri.EscapeDataString(id)}");
        // Uses the client overload without a type argument, so nothing is returned to the caller
        // once the request completes.
        await _client.ExecuteRequestAsync(httpRequest, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<OfferListResponse> ListAsync(OfferListQuery? query = null, CancellationToken cancellationToken = default)
    {
        // A null query is replaced by a fresh OfferListQuery, so page and limit still come from
        // that type's defaults. The whole path plus query string is then passed as the endpoint.
        var queryString = BuildListQueryString(query ?? new OfferListQuery());
        var httpRequest = _client.CreateRequest(HttpMethod.Get, queryString);
        return await _client.ExecuteRequestAsync<OfferListResponse>(httpRequest, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<OfferBulkResponse> BulkUpsertAsync(OfferBulkRequest request, CancellationToken cancellationToken = default)
    {
        var httpRequest = _client.CreateRequest(HttpMethod.Post, "/api/v1/offers/bulk", request);
        return await _client.ExecuteRequestAsync<OfferBulkResponse>(httpRequest, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// HttpMethod has no Patch property on .NET Framework, so the method is built from its name
    /// once and shared by every call.
    /// </summary>
    private static readonly HttpMethod PatchMethod = new HttpMethod("PATCH");

    private static void ValidateId(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            throw new ArgumentException("Offer ID cannot be null or empty", nameof(id));
        }
    }

    /// <summary>
    /// Parameters appear in a fixed order; for example Page 2, Limit 50, Status "active" and
    /// IsActive true yield
    /// "/api/v1/offers?page=2&amp;limit=50&amp;status=active&amp;is_active=true". Page and limit
    /// are written without escaping.
    /// </summary>
    private static string BuildListQueryString(OfferListQuery query)
    {
        var parameters = new List<string>
        {
            $"page={query.Page}",
            $"limit={query.Limit}"
        };

        AppendIfNotEmpty(parameters, "sort", query.Sort);
        AppendIfNotEmpty(parameters, "status", query.Status);
        AppendIfNotEmpty(parameters, "offer_type", query.OfferType);
        AppendIfNotEmpty(parameters, "target_scope", query.TargetScope);
        AppendIfNotEmpty(parameters, "organization_app_id", query.OrganizationAppId);
        AppendIfNotEmpty(parameters, "target_iv_id", query.TargetIvId);
        AppendIfNotEmpty(parameters, "target_barcode", query.TargetBarcode);
        AppendIfNotEmpty(parameters, "search", query.Search);
        AppendIfNotEmpty(parameters, "from", query.From);
        AppendIfNotEmpty(parameters, "to", query.To);

        if (query.IsActive.HasValue)
        {
            // bool.ToString gives "True" or "False", so it is lowercased to "true" or "false"; a
            // null flag is left out entirely rather than sent as false.
            parameters.Add($"is_active={query.IsActive.Value.ToString().ToLowerInvariant()}");
        }

        if (query.Synced.HasValue)
        {
            parameters.Add($"synced={query.Synced.Value.ToString().ToLowerInvariant()}");
        }

        return $"/api/v1/offers?{string.Join("&", parameters)}";
    }

    private static void AppendIfNotEmpty(ICollection<string> parameters, string key, string? value)
    {
        // Null, empty and whitespace-only filters are skipped, so no bare "key=" pair is added for
        // them.
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        // Values are escaped so separators inside them stay data; for example, "a b&c" becomes
        // "a%20b%26c" and cannot start a new parameter.
        parameters.Add($"{key}={Uri.EscapeDataString(value)}");
    }
}
