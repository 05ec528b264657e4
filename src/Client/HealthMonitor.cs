/*
 * Keeps per-endpoint request counts and durations and logs a summary for each endpoint once a
 * minute, resetting the counters after each report. Without a logger nothing is recorded and no
 * timer starts. RecordRequestMetrics and the timer callback share the per-endpoint objects and
 * lock on each one, since a counter update is several separate writes.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using BridaRio.Logging;

namespace BridaRio.Client;

internal  sealed class HealthMonitor(ICalrezoLogger? logger) : IHealthMonitor
{
    private readonly ConcurrentDictionary<string, EndpointMetrics> _metrics = new();

    private Timer? _reportingTimer;

    public void Start()
    {
        if (logger is null) return;

        // The first report fires one minute after Start, then every minute, on a thread-pool
        // thread.
        _reportingTimer = new Timer(ReportMetrics, null,
            TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
    }

    public void Stop()
    {
        _reportingTimer?.Dispose();
    }

    public void RecordRequestMetrics(string endpoint, TimeSpan duration, bool failed)
    {
        if (logger is null) return;

        var metrics = _metrics.GetOrAdd(endpoint, _ => new EndpointMetrics());

        lock (metrics)
        {
            metrics.TotalRequests++;
            metrics.TotalDuration = metrics.TotalDuration.Add(duration);

            if (failed) metrics.FailedRequests++;

            if (duration > metrics.MaxDuration)
                metrics.MaxDuration = duration;

            // Zero doubles as "no sample yet", so the first duration after creation or a reset
            // always becomes the minimum.
            if (metrics.MinDuration == TimeSpan.Zero || duration < metrics.MinDuration)
                metrics.MinDuration = duration;
        }
    }

    private void ReportMetrics(object? state)
    {
        if (_metrics.IsEmpty) return;

        // Iterates a snapshot so endpoints added during reporting cannot disturb the loop; they
        // are reported on the next tick.
        foreach (var kvp in _metrics.ToArray())
        {
            var endpoint = kvp.Key;
            var metrics = kvp.Value;

            lock (metrics)
            {
                if (metrics.TotalRequests == 0)
                    continue;

                // Example: 4 requests, 1 failed, 400 ms in total give Avg=100.0ms and
                // Success=75.0%.
                var avgDuration = metrics.TotalDuration.TotalMilliseconds / metrics.TotalRequests;
                var successRate = (double)(metrics.TotalRequests - metrics.FailedRequests)
                    / metrics.TotalRequests * 100;

                logger?.LogInformation(
                    "Endpoint metrics for {0}: Requests={1}, Success={2:F1}%, Avg={3:F1}ms, Min={4:F1}ms, Max={5:F1}ms",
                    endpoint,
                    metrics.TotalRequests,
                    successRate,
                    avgDuration,
                    metrics.MinDuration.TotalMilliseconds,
                    metrics.MaxDuration.TotalMilliseconds);

                // Entries are reset rather than removed, so an endpoint with no traffic in an
                // interval is skipped by the zero-count check above.
                metrics.Reset();
            }
        }
    }

    private class EndpointMetrics
    {
        public long TotalRequests { get; set; }
        public long FailedRequests { get; set; }
        public TimeSpan TotalDuration { get; set; }
        public TimeSpan MinDuration { get; set; }
        public TimeSpan MaxDuration { get; set; }

        public void Reset()
        {
            TotalRequests = 0;
            FailedRequests = 0;
            TotalDuration = TimeSpan.Zero;
            MinDuration = TimeSpan.Zero;
            MaxDuration = TimeSpan.Zero;
        }
    }
}
