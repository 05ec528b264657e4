/*
 * Holds the branch service, error handler, optional logger and resilience policy that bulk branch
 * work is given; the only member is an internal constructor, so instances are created inside the
 * same assembly.
 */
using System;
using BridaRio.Exceptions;
using BridaRio.Logging;
using BridaRio.Services;

namespace BridaRio.Client;

/// <summary>
/// Builder for bulk operations on branches
/// </summary>
public sealed class BranchBulkBuilder
{
    private readonly IBranchService _service;
    private readonly ErrorHandler _errorHandler;
    private readonly ICalrezoLogger? _logger;
    private readonly IResiliencePolicy _resiliencePolicy;

    internal BranchBulkBuilder(
        IBranchService service,
        ErrorHandler errorHandler,
        ICalrezoLogger? logger,
        IResiliencePolicy resiliencePolicy)
    {
        // Service, error handler and policy are required and fail fast with ArgumentNullException;
        // the logger alone may be null.
        _service = service ?? throw new ArgumentNullException(nameof(service));
        _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
        _logger = logger;
        _resiliencePolicy = resiliencePolicy ?? throw new ArgumentNullException(nameof(resiliencePolicy));
    }
}
