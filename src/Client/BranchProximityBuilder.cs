/*
 * Finds branches near a fixed point. The coordinates are captured when the builder is created,
 * WithinRadius can change the search distance, and executing the builder forwards all three values
 * in one FindNearbyAsync call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Models;
using BridaRio.Services;

namespace BridaRio.Client;

/// <summary>
/// Builder for proximity search
/// </summary>
public sealed class BranchProximityBuilder : BuilderBase<BranchProximityBuilder, List<BranchResponse>>
{
    private readonly double _lat;
    private readonly double _lon;
    private readonly IBranchService _service;
    private readonly IResiliencePolicy _resiliencePolicy;
    /// <summary>
    /// Radius in kilometres used when WithinRadius is never called.
    /// </summary>
    private double _radiusKm = 10;

    internal BranchProximityBuilder(
        double lat,
        double lon,
        IBranchService service,
        ErrorHandler errorHandler,
        ICalrezoLogger? logger,
        IResiliencePolicy resiliencePolicy)
        : base(errorHandler, logger)
    {
        _lat = lat;
        _lon = lon;
        _service = service;
        _resiliencePolicy = resiliencePolicy;
    }


    /// <summary>
    /// Sets search radius
    /// </summary>
    public BranchProximityBuilder WithinRadius(double radiusKm)
    {
        // Zero and negative radii are rejected: 0.5 passes, 0 throws.
        if (radiusKm <= 0)
            throw new ArgumentOutOfRangeException(nameof(radiusKm), "Radius must be positive");
        _radiusKm = radiusKm;
        return this;
    }

    /// <inheritdoc/>
    protected override Task<List<BranchResponse>> ExecuteInternalAsync(CancellationToken cancellationToken)
    {
        // The token is passed straight through, so cancelling the caller cancels the service call.
        return _service.FindNearbyAsync(_lat, _lon, _radiusKm, cancellationToken);
    }
}
