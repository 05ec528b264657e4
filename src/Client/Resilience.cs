/*
 * ResilienceContext carries an operation key, an optional timeout and retry limit, and metadata
 * into a resilience policy; DefaultResiliencePolicy accepts that context but runs the operation
 * once with the caller's token and never reads it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BridaRio.Client;

#region Resilience Types

/// <summary>
/// Resilience context for metadata propagation
/// </summary>
public sealed class ResilienceContext
{
    public string? OperationKey { get; set; }
    public TimeSpan? Timeout { get; set; }
    public int? MaxRetries { get; set; }
    public Dictionary<string, object> Metadata { get; set; } = [];
}

/// <summary>
/// Default no-op resilience policy
/// </summary>
internal sealed class DefaultResiliencePolicy : IResiliencePolicy
{
    public async Task<T> ExecuteAsync<T>(
        Func<CancellationToken, Task<T>> operation,
        CancellationToken cancellationToken,
        ResilienceContext? context)
    {
        // No retry or timeout is added here, so any exception from the operation reaches the
        // caller unchanged.
        return await operation(cancellationToken).ConfigureAwait(false);
    }
}
#endregion
