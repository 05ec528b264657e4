namespace BridaRio.Client;

using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Abstraction over retry / backoff execution.
/// </summary>
public interface IResiliencePolicy
{
    /// <summary>
    /// Each operation gets a token so it can be cancelled; context may be null.
    /// </summary>
    Task<T> ExecuteAsync<T>(Func<CancellationToken, Task<T>> operation, CancellationToken cancellationToken, ResilienceContext? context);
}
