using System;

namespace BridaRio.Client
{
    /// <summary>
    /// Interface for health monitoring
    /// </summary>
    internal interface IHealthMonitor
    {
        /// <summary>
        /// Start monitoring
        /// </summary>
        void Start();
        
        /// <summary>
        /// Stop monitoring
        /// </summary>
        void Stop();
        
        /// <summary>
        /// Record request metrics
        /// </summary>
        void RecordRequestMetrics(string endpoint, TimeSpan duration, bool failed);
    }
}
