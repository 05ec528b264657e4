using System;
using System.Collections.Generic;
using System.Net.Http;

namespace BridaRio.Configuration;

/// <summary>
/// Central configuration class for the SDK on .NET Framework 4.8,
/// holding client settings, timeouts, retry policy and callbacks.
/// </summary>
public sealed class CalrezoConfiguration
    {
        // Core Configuration Properties
        
        /// <summary>
        /// Logging implementation for structured logging and debugging
        /// </summary>
        public Logging.ICalrezoLogger Logger { get; set; } = null!;

        /// <summary>
        /// Base URL for the API (default: https://api.example/api/v1)
        /// </summary>
        public string BaseUrl { get; set; } = "https://api.example/api/v1";

        /// <summary>
        /// Request timeout in seconds (default: 30)
        /// </summary>
        public int TimeoutSeconds { get; set; } = 30;

        /// <summary>
        /// Maximum number of concurrent requests (default: 10)
        /// </summary>
        public int MaxConcurrentRequests { get; set; } = 10;

        /// <summary>
        /// Whether to dispose the HttpClient (default: true)
        /// </summary>
        public bool DisposeHttpClient { get; set; } = true;

        /// <summary>
        /// Default headers to include with all requests
        /// </summary>
        public Dictionary<string, string> DefaultHeaders { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Retry policy configuration
        /// </summary>
        public RetryPolicy RetryPolicy { get; private set; } = new RetryPolicy();

        /// <summary>
        /// Callback for handling SDK errors, receiving the error message
        /// </summary>
        public Action<string>? OnError { get; set; }

        /// <summary>
        /// Callback before request is sent
        /// </summary>
        public Action<HttpRequestMessage>? OnBeforeRequest { get; set; }

        /// <summary>
        /// Callback after response is received
        /// </summary>
        public Action<HttpResponseMessage>? OnAfterResponse { get; set; }

        /// <summary>
        /// Callback when the client is fully initialized
        /// </summary>
        public Action? OnInitialized { get; set; }

        /// <summary>
        /// Creates a default configuration
        /// 
        /// Default Configuration:
        /// - BaseUrl: https://api.example/api/v1
        /// - Timeout: 30 seconds
        /// - Concurrency: 10
        /// - Retry policy: default retry policy
        /// </summary>
        public static CalrezoConfiguration Default => new CalrezoConfiguration();

        /// <summary>
        /// Creates a configuration for high-throughput environments
        /// 
        /// High-Throughput Configuration:
        /// - Increased concurrency: 50
        /// - Extended timeout: 60 seconds
        /// - Retry policy: 5 retries, 100 ms initial delay, 1.5 backoff multiplier
        /// </summary>
        public static CalrezoConfiguration HighThroughput => new CalrezoConfiguration
        {
            MaxConcurrentRequests = 50,
            TimeoutSeconds = 60,
            RetryPolicy = new RetryPolicy
            {
                MaxRetries = 5,
                InitialDelay = TimeSpan.FromMilliseconds(100),
                BackoffMultiplier = 1.5
            }
        };

        /// <summary>
        /// Creates a minimal configuration for development and testing scenarios
        /// 
        /// Development Configuration:
        /// - Lower concurrency: 5
        /// - Extended timeout: 120 seconds
        /// - Minimal retry: 1 retry with 1 second initial delay
        /// </summary>
        public static CalrezoConfiguration Development => new CalrezoConfiguration
        {
            MaxConcurrentRequests = 5,
            TimeoutSeconds = 120, // Extended timeout for testing
            RetryPolicy = new RetryPolicy
            {
                MaxRetries = 1,
                InitialDelay = TimeSpan.FromSeconds(1)
            }
        };
    }
