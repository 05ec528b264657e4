namespace BridaRio.Client;

using System;

/// <summary>
/// Abstraction over client health monitoring: lifecycle and request metrics.
/// </summary>
internal interface IHealthMonitor
{
    void Start();
    void Stop();
    /// <summary>
    /// This is called once per request with its elapsed time and whether it failed.
    /// </summary>
    void RecordRequestMetrics(string endpoint, TimeSpan duration, bool failed);
}
