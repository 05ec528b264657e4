/*
 * Checks that the client logs per-endpoint request metrics on its own schedule. ListLogger records
 * each formatted line in a ConcurrentQueue, so lines written from another thread while the test
 * polls can be read safely. Its IsEnabled lets every level through. The test makes two successful
 * pings and one failing job lookup, then waits for the periodic report.
 */
using System.Collections.Concurrent;
using BridaRio.Client;
using BridaRio.Exceptions;
using BridaRio.Logging;

namespace BridaRio.Tests;

/// <summary>Keeps every line it is given, for tests that read what the client logged.</summary>
internal sealed class ListLogger : ICalrezoLogger
{
    public readonly ConcurrentQueue<string> Lines = new();
    public bool IsEnabled(LogLevel level) => true;
    public void Log<TState>(LogLevel level, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
        Lines.Enqueue(formatter(state, exception));
    public IDisposable? BeginScope<TState>(TState state) where TState : class => null;
}

/// <summary>Its own stand-in, so its minute-long wait runs beside the other tests.</summary>
public sealed class HealthMonitorTests(StandInFixture server) : IClassFixture<StandInFixture>
{
    [Fact]
    public async Task Client_reports_per_endpoint_metrics_every_minute()
    {
        var logger = new ListLogger();
        using var client = await server.ClientAsync(logger);
        var api = client.GetUnderlyingClient();

        await api.Health.GetPingAsync();
        await api.Health.GetPingAsync();
        await Assert.ThrowsAsync<CalrezoNotFoundException>(() => api.Queue.GetJobAsync("missing"));
        // Reports come once a minute, so the test polls for up to 75 seconds, until the line for
        // the failing endpoint appears.
        var deadline = DateTime.UtcNow.AddSeconds(75);
        while (DateTime.UtcNow < deadline && !logger.Lines.Any(l => l.StartsWith("Endpoint metrics for GET /api/v1/jobs/missing")))
            await Task.Delay(500);

        // Two pings that both succeed give 100.0%, while the single not-found lookup gives 0.0%.
        Assert.Contains(logger.Lines, l => l.StartsWith("Endpoint metrics for GET /api/v1/ping: Requests=2, Success=100.0%"));
        Assert.Contains(logger.Lines, l => l.StartsWith("Endpoint metrics for GET /api/v1/jobs/missing: Requests=1, Success=0.0%"));
    }
}
