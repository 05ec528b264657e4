/*
 * Collects list filters, sort order and paging in fields; each fluent setter checks its input and
 * returns the same builder. On execution all fields are copied into one BranchListRequest that is
 * sent through IBranchService.ListAsync. Optional filters that were never set stay null, while
 * page, limit, sort and radius always carry a value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using BridaRio.Services;

namespace BridaRio.Client;

/// <summary>
/// Builder for querying branches with filters and pagination
/// </summary>
public sealed class BranchQueryBuilder : BuilderBase<BranchQueryBuilder, BranchListResponse>
{
    private readonly IBranchService _service;
    private readonly IResiliencePolicy _resiliencePolicy;

    /// <summary>
    /// Paging starts at page 1 with 20 items, which is inside the 1..100 range that Take enforces.
    /// </summary>
    private int _page = 1;
    private int _limit = 20;
    private string _sort = "-created";
    private string? _search;
    /// <summary>
    /// Null means the filter is not set. ActiveOnly can only set true, so this builder cannot ask
    /// for inactive branches alone.
    /// </summary>
    private bool? _active;
    private BranchStatus? _status;
    private double? _nearLat;
    private double? _nearLon;
    /// <summary>
    /// The radius is sent even when NearLocation was never called; in that case NearLat and NearLon
    /// stay null.
    /// </summary>
    private double _radiusKm = 10;

    internal BranchQueryBuilder(
        IBranchService service,
        ErrorHandler errorHandler,
        ICalrezoLogger? logger,
        IResiliencePolicy resiliencePolicy)
        : base(errorHandler, logger)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
        _resiliencePolicy = resiliencePolicy ?? throw new ArgumentNullException(nameof(resiliencePolicy));
    }

    /// <summary>
    /// Filters branches by search term
    /// </summary>
    public BranchQueryBuilder SearchFor(string searchTerm)
    {
        // The term is stored as given, with no check for null or blank values.
        _search = searchTerm;
        return this;
    }

    /// <summary>
    /// Filters only active branches
    /// </summary>
    public BranchQueryBuilder ActiveOnly()
    {
        _active = true;
        return this;
    }

    /// <summary>
    /// Filters by branch status
    /// </summary>
    public BranchQueryBuilder WithStatus(BranchStatus status)
    {
        _status = status;
        return this;
    }

    /// <summary>
    /// Orders results by specified field
    /// </summary>
    public BranchQueryBuilder OrderBy(string sort)
    {
        _sort = sort ?? throw new ArgumentNullException(nameof(sort));
        return this;
    }

    /// <summary>
    /// Sets page number for pagination
    /// </summary>
    public BranchQueryBuilder Page(int page)
    {
        if (page < 1)
            throw new ArgumentOutOfRangeException(nameof(page), "Page must be at least 1");
        _page = page;
        return this;
    }

    /// <summary>
    /// Sets items per page
    /// </summary>
    public BranchQueryBuilder Take(int limit)
    {
        // The bounds are inclusive: 1 and 100 are accepted, 0 and 101 throw.
        if (limit < 1 || limit > 100)
            throw new ArgumentOutOfRangeException(nameof(limit), "Limit must be between 1 and 100");
        _limit = limit;
        return this;
    }

    /// <summary>
    /// Filters branches near a location
    /// </summary>
    public BranchQueryBuilder NearLocation(double lat, double lon, double radiusKm = 10)
    {
        // The bounds are inclusive, so latitude 90 and longitude 180 are accepted, while 90.5
        // throws.
        if (lat < -90 || lat > 90)
            throw new ArgumentOutOfRangeException(nameof(lat));
        if (lon < -180 || lon > 180)
            throw new ArgumentOutOfRangeException(nameof(lon));
        if (radiusKm <= 0)
            throw new ArgumentOutOfRangeException(nameof(radiusKm), "Radius must be positive");

        // A later call overwrites the earlier point and radius; it does not add a second location.
        _nearLat = lat;
        _nearLon = lon;
        _radiusKm = radiusKm;
        return this;
    }

    /// <inheritdoc/>
    protected override async Task<BranchListResponse> ExecuteInternalAsync(CancellationToken cancellationToken)
    {
        // The request is built fresh on each execution from the current field values, so setters
        // called after one run change the next run.
        var request = new BranchListRequest
        {
            Page = _page,
            Limit = _limit,
            Sort = _sort,
            Search = _search,
            Active = _active,
            Status = _status,
            NearLat = _nearLat,
            NearLon = _nearLon,
            RadiusKm = _radiusKm
        };

        return await _service.ListAsync(request, cancellationToken).ConfigureAwait(false);
    }
}
