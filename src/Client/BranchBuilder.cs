using System;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Services;

namespace BridaRio.Client;

/// <summary>
///     Builder for branch operations with support for flexible authentication and areas
/// </summary>
public sealed class BranchBuilder
{
    private readonly IBranchService _service;
    private readonly ErrorHandler _errorHandler;
    private readonly ICalrezoLogger? _logger;
    private readonly IResiliencePolicy _resiliencePolicy;

    internal BranchBuilder(IBranchService service, ErrorHandler errorHandler,
        ICalrezoLogger? logger, IResiliencePolicy? resiliencePolicy = null)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
        _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
        _logger = logger;
        // When no policy is supplied, every builder falls back to a default policy.
        _resiliencePolicy = resiliencePolicy ?? new DefaultResiliencePolicy();
    }

    /// <summary>
    ///     Creates a new branch
    /// </summary>
    public BranchCreateBuilder Create()
    {
        return new BranchCreateBuilder(_service, _errorHandler, _logger, _resiliencePolicy);
    }


    /// <summary>
    ///     Updates a branch by ID
    /// </summary>
    public BranchUpdateBuilder Update(string ivId)
    {
        // The ID is passed through unchecked, and any validation happens in the update builder.
        return new BranchUpdateBuilder(ivId, _service, _errorHandler, _logger, _resiliencePolicy);
    }

    /// <summary>
    ///     Queries branches with filters
    /// </summary>
    public BranchQueryBuilder Query()
    {
        return new BranchQueryBuilder(_service, _errorHandler, _logger, _resiliencePolicy);
    }

    /// <summary>
    ///     Finds nearby branches
    /// </summary>
    public BranchProximityBuilder FindNearby(double lat, double lon)
    {
        return new BranchProximityBuilder(lat, lon, _service, _errorHandler, _logger, _resiliencePolicy);
    }

    /// <summary>
    ///     Performs bulk create/update operations
    /// </summary>
    public BranchBulkBuilder Bulk()
    {
        return new BranchBulkBuilder(_service, _errorHandler, _logger, _resiliencePolicy);
    }

    /// <summary>
    ///     Queries branches as an async stream
    /// </summary>
    public BranchStreamBuilder Stream()
    {
        return new BranchStreamBuilder(_service, _errorHandler, _logger, _resiliencePolicy);
    }

    /// <summary>
    ///     Deletes a branch by ID
    /// </summary>
    public BranchDeleteBuilder Delete(string ivId)
    {
        return new BranchDeleteBuilder(ivId, _service, _errorHandler, _logger, _resiliencePolicy);
    }
}
