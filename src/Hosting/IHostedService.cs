namespace BridaRio.Hosting;

using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Represents a hosted service that runs in the background.
/// </summary>
public interface IHostedService
{
    /// <summary>
    /// Both take a token so that starting or stopping can be given up early.
    /// </summary>
    Task StartAsync(CancellationToken cancellationToken);
    Task StopAsync(CancellationToken cancellationToken);
}
